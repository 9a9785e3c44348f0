using System;
using velveVex;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines the properties of an alarm.
    /// </summary>
    public interface IBaseAlarm : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// ID of the Alarm
        /// </summary>
        int ID { get; set; }

        /// <summary>
        /// Alarm code
        /// </summary>
        string Code { get; set; }

        /// <summary>
        /// Alarm name
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// Alarm type
        /// </summary>
        E_AlarmType Type { get; set; }

        /// <summary>
        /// Logic Status of the alarm.
        /// </summary>
        bool IsOn { get; set; }

        /// <summary>
        /// Date and time of the last IsOnChange event.
        /// </summary>
        DateTime LastIsOnChanged { get; }

        /// <summary>
        /// True if the alarm is critical
        /// </summary>
        bool IsBlocking { get; set; }

        /// <summary>
        /// Notes About the Alarm
        /// </summary>
        string Note { get; set; }

        /// <summary>
        /// True if this alarm has a note
        /// </summary>
        bool HasNote { get; }

        /// <summary>
        /// Gets or sets the type of the source.
        /// </summary>
        E_AlarmSourceType SourceType { get; set; }
    }
}
