using System;
using velveVex;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines an Alarm Event. Contains the flag of the alarm when the event has been stored and a datetime.
    /// </summary>
    public interface IAlarmEvent : IBaseAlarm
    {
        /// <summary>
        /// Status of the event
        /// </summary>
        E_AlarmStatus Status { get; set; }

        /// <summary>
        /// Recognize this event and update status.
        /// </summary>
        void Recognize();

        /// <summary>
        /// Additional details about this event.
        /// </summary>
        string Details { get; set; }

        /// <summary>
        /// Datetime of the event
        /// </summary>
        DateTime DateTime { get; set; }

        /// <summary>
        /// True if the event is the last event for the alarm.
        /// </summary>
        bool IsLastEventForThisAlarm { get; set; }

        /// <summary>
        /// The related alarm
        /// </summary>
        IAlarm BaseAlarm { get; set; }
    }
}
