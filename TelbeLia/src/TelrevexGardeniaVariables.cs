/*
 * Declares enums for GARDENIA controller status, alarms, pump and canister levels and control-word
 * fields, plus the handler delegate for DropsNumberRequestEventArgs.
 */
using System.Windows.Forms;

namespace TelbeLia
{
    #region ----------- ENUMERATIONS -----------
    public enum E_GARDENIAStatus
    {
        StandBy,
        CupClosing,
        CupOpening,
        ElevatorMovingUp,
        ElevatorMovingDown,
        VolumetricDispensing,
        Alarm,
        GravimetricDispensing,
        /// <summary>
        /// Unknown is the last implicit value, 8.
        /// </summary>
        Unknown
    }

    public enum E_GARDENIASettingsControlWord
    {
        /// <summary>
        /// Values are explicit, from 4 to 14, so 0 to 3 have no named member in this enum.
        /// </summary>
        CanSensorEnabled = 4,
        CupSensorEnabled = 5,
        ValidateReceivedData = 6,
        AlarmReset = 7,
        DispenserInStop = 8,
        UnlockingPumpsEnabled = 9,

        CupOpenCmd = 10,
        ElevatorUpCmd = 11,
        ElevatorDownCmd = 12,
        ElevatorEncoderEnabled = 13,
        ElevatorGoToCmd = 14
    }

    public enum E_GARDENIAAlarmFlags
    {
        CupCanSensor,
        DispenserInStop,
        TimeOutOpeningCup,
        TimeOutElevatorUp,
        TimeOutClosingCup,
        TimeOutElevatorDown,
        GravimetricDispensingAlarm
    }

    public enum E_GARDENIAPumpsLevelsStatusWord
    {
        /// <summary>
        /// Implicit values run from 0 to 31: the sixteen canister levels take 0 to 15, and Pump01
        /// to Pump16 take 16 to 31.
        /// </summary>
        CanisterLevel01,
        CanisterLevel02,
        CanisterLevel03,
        CanisterLevel04,
        CanisterLevel05,
        CanisterLevel06,
        CanisterLevel07,
        CanisterLevel08,
        CanisterLevel09,
        CanisterLevel10,
        CanisterLevel11,
        CanisterLevel12,
        CanisterLevel13,
        CanisterLevel14,
        CanisterLevel15,
        CanisterLevel16,
        Pump01,
        Pump02,
        Pump03,
        Pump04,
        Pump05,
        Pump06,
        Pump07,
        Pump08,
        Pump09,
        Pump10,
        Pump11,
        Pump12,
        Pump13,
        Pump14,
        Pump15,
        Pump16
    }

    public enum E_GARDENIADispensingCompControlWord
    {
        /// <summary>
        /// Sel0 to Sel3 are 0 to 3, Speed0 to Speed11 are 4 to 15, and PumpDirection is 16.
        /// </summary>
        Sel0,
        Sel1,
        Sel2,
        Sel3,
        Speed0,
        Speed1,
        Speed2,
        Speed3,
        Speed4,
        Speed5,
        Speed6,
        Speed7,
        Speed8,
        Speed9,
        Speed10,
        Speed11,
        PumpDirection
    }

    public enum E_GARDENIAManualPumpControlWord
    {
        /// <summary>
        /// Sel0 to Sel3 are 0 to 3, PumpMovement is 4 and PumpDirection is 5, so the Sel members
        /// match the dispensing enum's Sel values.
        /// </summary>
        Sel0,
        Sel1,
        Sel2,
        Sel3,
        PumpMovement,
        PumpDirection
    }

    public enum E_GARDENIAMotorDirection
    {
        Forward,
        Reverse
    }

    public enum E_GARDENIAAgitationControlWord
    {
        IsInAutomaticMode,
        ManualEnabled,
        AutomaticEnabled,
        UnlockPumpUtilityEnabled
    }

    #endregion ----------- ENUMERATIONS -----------

    public delegate void DropsNumberRequestEventHandler(object sender, DropsNumberRequestEventArgs e);

}
