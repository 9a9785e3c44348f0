using System;
using System.Collections.Generic;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines an Alarm
    /// </summary>
    public interface IAlarm : IBaseAlarm
    {
        /// <summary>
        /// If True, the Manager will raise an event when an alarm event is generated.
        /// </summary>
        bool RaiseAlarmEventOnChanges { get; set; }

        /// <summary>
        /// Adds a flag source.
        /// </summary>
        /// <param name="pSource">The source.</param>
        void AddFlagSource(IAlarmFlagSource pSource);

        /// <summary>
        /// Clears the flags on sources.
        /// </summary>
        void ClearFlagOnSources();

        /// <summary>
        /// Gets the flag sources.
        /// </summary>
        /// <returns></returns>
        IEnumerable<IAlarmFlagSource> GetFlagSources();

        /// <summary>
        /// Creates an alarm event and sets the DateTime.
        /// </summary>
        /// <returns></returns>
        IAlarmEvent CreateAlarmEvent();

        /// <summary>
        /// Creates an alarm event and sets the DateTime.
        /// </summary>
        /// <returns></returns>
        IAlarmEvent CreateAlarmEvent(DateTime pEventDateTime);

        /// <summary>
        /// Check flag sources.
        /// </summary>
        /// <returns></returns>
        bool CheckFlagSources();

        /// <summary>
        /// Returns a clone of the IAlarm object.
        /// </summary>
        /// <returns></returns>
        object Clone();

        /// <summary>
        /// Defines the method used to check if the alarm is blocking
        /// </summary>
        /// <param name="pIsBlockingFunction"></param>
        void SetIsBlockingMethod(Func<IAlarm, bool> pIsBlockingFunction);

        /// <summary>
        /// Defines the method used to check if the alarm is critical
        /// </summary>
        /// <param name="pIsCriticalFunction"></param>
        void SetIsCriticalMethod(Func<IAlarm, bool> pIsCriticalFunction);

        /// <summary>
        /// Defines the method used to check if the alarm is critical and blocking
        /// </summary>
        /// <param name="pIsCriticalAndBlockingFunction"></param>
        void SetIsCriticalAndBlockingMethod(Func<IAlarm, bool> pIsCriticalAndBlockingFunction);

        /// <summary>
        /// Add An Action to be called when IAlarm becomes On
        /// </summary>
        /// <param name="pIsOnAction"></param>
        void AddIsOnMethod(Action<IAlarm> pIsOnAction);

        /// <summary>
        /// Add An Action to be called when IAlarm becomes Off
        /// </summary>
        /// <param name="pIsOffAction"></param>
        void AddIsOffMethod(Action<IAlarm> pIsOffAction);

        /// <summary>
        /// Remove an action previously set with AddIsOnMethod
        /// </summary>
        /// <param name="pIsOnAction"></param>
        void RemoveIsOnMethod(Action<IAlarm> pIsOnAction);

        /// <summary>
        /// Remove an action previously set with AddIsOffMethod
        /// </summary>
        /// <param name="pIsOffAction"></param>
        void RemoveIsOffMethod(Action<IAlarm> pIsOffAction);

        /// <summary>
        /// Raised by the Alarm when IsOn changes
        /// </summary>
        event EventHandler IsOnChanged;
    }
}
