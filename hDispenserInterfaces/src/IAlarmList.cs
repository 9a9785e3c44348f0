using System.Collections.Generic;
using velveVex;
using System.Collections.Specialized;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines a list of IAlarm objects list definition is managed by the user, not by the device.
    /// This is why this defines a collection, but not if using an internal (device generated) generic collection.
    /// </summary>
    public interface IAlarmList : IList<IAlarm>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Clears volatile alarms
        /// </summary>
        void ResetVolatileItems();
    }
}
