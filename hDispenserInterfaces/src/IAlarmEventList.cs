using System.Collections.Generic;
using velveVex;
using System.Collections.Specialized;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines a list of events related to alarms
    /// </summary>
    public interface IAlarmEventList : IList<IAlarmEvent>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Set all alarms events to recognized by operator
        /// </summary>
        void RecognizeAll();

        /// <summary>
        /// Removes all items that are in IAlarmEvent.Status = Recognized and IsLastEventForThisAlarm is True and IsOn = False.
        /// </summary>
        void RemoveRecognizedOffItems();

        /// <summary>
        /// This is a method that the parent BaseAlarm calls when the BaseAlarm.IsOn property changes.
        /// This methods manage IsLastEventForThisAlarm and IsCurrent flags.
        /// </summary>
        void ManageBaseAlarmIsOnChanged(IAlarm pBaseAlarm);

        /// <summary>
        /// True if there is a blocking alarm with status on or recognized without remove.
        /// </summary>
        bool HasBlockingAlarmsOn { get; }
    }
}
