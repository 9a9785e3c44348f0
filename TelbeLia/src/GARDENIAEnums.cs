/*
 * Shared enumerations for the GARDENIA and TELREVEX driver code, plus the handler delegate for a
 * failed TELREVEX firmware update. They cover board types, the bit positions of the board status
 * word, ModBus NACK exception codes, the blocks a volumetric dispense is split into,
 * combined-dispense step shapes and the modes of the PCP settings form. No member has an explicit
 * value, so each member's number is its position counted from zero. Any code that stores, sends or
 * masks these values depends on that order.
 */
using System;

namespace TelbeLia
{
    public enum E_TelrevexGardeniaBoardType
    {
        SMSW01_1,
        SMSW01_2,
        SMSW03,
        MSM01,
        TELREVEX_ARC1216A,
        TELREVEX_ARC1216N,
        TELREVEX_ARC1216V,
        TELREVEX_EUR16A,
        TELREVEX_EUR16V,
        TELREVEX_PCPPumpDriver,
        TELREVEX_USBATEX_10V
    }

    /// <summary>Bits of the board's status word (low 24 bits used).</summary>
    public enum E_GARDENIAStatusWordFlags
    {
        /// <summary>
        /// CanSensor is bit 0 and each later member is the next bit, up to bit 25 for the last one.
        /// Inserting or reordering members shifts every flag read from the status word.
        /// </summary>
        CanSensor,
        CupSensor,
        CupOpenedSensor,
        CupClosedSensor,
        ElevatorUpSensor,
        ElevatorDownSensor,
        CanSensorEnabled,
        CupSensorEnabled,
        CupOpening,
        CupClosing,
        ElevatorMovingUp,
        ElevatorMovingDown,
        AutomaticDosing,
        GravimetricDosing,
        AutomaticAgitationEnabled,
        DispenserInStop,
        InitializzationNeeded,
        Presence24Vdc,
        TemperatureSensorDetected,
        CupCanSensorAlarm,
        TimeOutOpeningCupAlarm,
        TimeOutElevatorUpAlarm,
        TimeOutClosingCupAlarm,
        TimeOutElevatorDownAlarm,
        GravimetricDispensingAlarm,
        AnomalyDuringGravimetricDispense
    }

    /// <summary>ModBus exception codes carried by a NACK reply.</summary>
    public enum E_ModBusNackErrorCodes
    {
        /// <summary>
        /// By position NoError is 0 and the exception codes run from 1 to 6 in this order.
        /// </summary>
        NoError,
        IllegalFunction,
        IllegalDataAddress,
        IllegalDataValue,
        SlaveDeviceFailure,
        Acknowledge,
        SlaveDeviceBusy
    }

    /// <summary>The three word blocks of a GARDENIA volumetric dispense.</summary>
    public enum E_GARDENIAVolumetricDispenseWordAreaIndex
    {
        ControlWords,
        StepsAndWaitingTime,
        SuckBackSpeeds
    }

    /// <summary>The two byte blocks of a TELREVEX volumetric dispense.</summary>
    public enum E_TELREVEXVolumetricDispenseWordAreaIndex
    {
        ControlWordsAndSteps,
        SuckBackInfo
    }

    public enum E_PCPCombinedDispenseType
    {
        OneStep,
        TwoStepsWithoutDropSpeed,
        TwoStepsWithDropSpeed,
        ThreeSteps
    }

    public enum E_PCPfrmSettingsMode
    {
        Normal,
        OnlyPumpSettings,
        OnlyScaleConnection,
        WorkingWithCTM,
        GoToPCPSettings,
        OpenCTMPCPDedicatedForm
    }

    public delegate void TELREVEXUpdateFirmwareFailedEventHendler(object sender, TELREVEXUpdateFirmwareFailedEventArgs e);
}
