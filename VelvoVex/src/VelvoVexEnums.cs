/*
 * Declares the value sets the driver passes around: message and dispense outcomes, frame checks,
 * communication modes, queue and alarm display kinds, PLC areas, dialog choices and login roles.
 * Members take implicit values from 0 in declaration order. Each alias is only another name for an
 * earlier member's value, so reordering members changes the stored numbers.
 */
namespace VelvoVex
{
    /// <summary>
    /// Result of a message exchange with a slave. Success and run-time error are written under
    /// several names by the callers: those are aliases of one value.
    /// </summary>
    public enum E_MessageResult
    {
        /// <summary>
        /// Ok is 0, the default value of an unset field of this type. Its aliases below compare
        /// equal to it, so a switch statement can hold only one of them as a case label.
        /// </summary>
        Ok,
        RunTimeError,
        NoAnswer,
        CRCError,
        NACKResponse,
        InvalidEcho,
        InvalidNumberOfBytesRead,
        InvalidMessageSelected,
        InvalidParameterForTheGivenMessage,
        IOPortNotOpened,
        SPNotAvailable,
        SlaveNotDetected,
        BadConnection,
        OtherFailed,
        OK = Ok,
        NoError = Ok,
        NoErrors = Ok,
        ExecutedOk = Ok,
        MsgDoneWithoutErrors = Ok,
        Successful = Ok,
        RunRimeError = RunTimeError,
        InvalidChecksum = CRCError,
        NackError = NACKResponse
    }

    /// <summary>Frame check of SerialMasterDrv. A ModBus frame carries the CRC16 (0xA001).</summary>
    public enum E_CrcType
    {
        NoCRC,
        CRCXor,
        Sum16,
        CRC16,
        /// <summary>
        /// ModBus equals CRC16, so a type set as ModBus compares equal to CRC16.
        /// </summary>
        ModBus = CRC16
    }

    public enum E_CommunicationMode
    {
        SerialPort,
        Socket
    }

    public enum E_CommunicationErrorStatus
    {
        Error,
        Restored
    }

    public enum E_SPMessageStringMode
    {
        Normal,
        HexView,
        Hex = HexView
    }

    public enum E_ConfirmRequestType
    {
        PlaceCan,
        ManualPlace,
        AutomaticPlace
    }

    public enum E_SMSPLiftArg
    {
        Up,
        Down,
        MoveUp = Up,
        MoveDown = Down
    }

    public enum E_DispensingQueueElementChangedTypes
    {
        Added,
        Modified,
        Removed
    }

    public enum E_AlarmGridItemType
    {
        PCAlarm,
        PLCAlarm,
        CanisterStatusAlarm
    }

    public enum E_AlarmGridItemIcon
    {
        None,
        Information,
        Warning,
        Error
    }

    public enum E_PLCAreaType
    {
        DM,
        CIO,
        WR,
        HR
    }

    public enum E_StartingTerminatedDispensing
    {
        Starting,
        TerminatingCurrentCan,
        Terminated
    }

    public enum E_DispenseResult
    {
        /// <summary>
        /// Ok is 0, so default(E_DispenseResult) and NoError both read as success.
        /// </summary>
        Ok,
        Aborted,
        InterruptedByUser,
        CommunicationError,
        CommunicationWithScaleError,
        DispenserDriverError,
        DispenserModeNotValid,
        DispenserNotReady,
        DispensingTypeNotValid,
        IHERODrvException,
        ScaleDisabled,
        ScaleIsInTareMode,
        ScaleNotPresent,
        UnKnown,
        NoError = Ok
    }

    /// <summary>Ordered by severity: a check only raises it.</summary>
    public enum E_ControlFormulaResult
    {
        /// <summary>
        /// Severity follows the numeric value, from Ok at 0 to DataError at 4, so raising the
        /// result means keeping the larger value. DispensingOk is the same value as Ok.
        /// </summary>
        Ok,
        NotOptimized,
        NotAvailable,
        InPurgeAlarm,
        DataError,
        DispensingOk = Ok
    }

    public enum E_DispensigFormulaControlFailed
    {
        Cancel,
        Retry,
        DispenseAnyway
    }

    public enum E_CanHeighItemCheckFailedResult
    {
        Cancel,
        Retry,
        IgnoreCanSensor,
        GotoCanSensor,
        CalibrateCanHeight
    }

    public enum E_MoveElevatorToCanHeightResult
    {
        Failed,
        Done,
        Cancel
    }

    public enum E_LoginType
    {
        CTMOperator,
        CustomerAdministrator,
        GARDENIASupervisor,
        ServiceLogin
    }
}
