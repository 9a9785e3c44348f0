using System.ComponentModel;
using System.Threading.Tasks;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines a "manager" of the alarms.
    /// </summary>
    public interface IAlarmsManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the parent.
        /// </summary>
        IDispenser Parent { get; }

        /// <summary>
        /// Gets the base alarms.
        /// </summary>
        IAlarmList BaseAlarms { get; }

        /// <summary>
        /// Gets the alarm events.
        /// </summary>
        IAlarmEventList AlarmEvents { get; }

        /// <summary>
        /// Recognizes the alarm events asynchronous.
        /// </summary>
        /// <returns></returns>
        Task RecognizeAlarmEventsAsync();

        /// <summary>
        /// Recognizes the alarm events.
        /// </summary>
        void RecognizeAlarmEvents();

        /// <summary>
        /// Resets the alarm events asynchronous.
        /// </summary>
        /// <returns></returns>
        Task ResetAlarmEventsAsync();

        /// <summary>
        /// Resets the alarm events.
        /// </summary>
        void ResetAlarmEvents();

        /// <summary>
        /// Clears the alarm events.
        /// </summary>
        void ClearAlarmEvents();

        /// <summary>
        /// Initializes the alarm events.
        /// </summary>
        void InitializeAlarmEvents();
    }
}
