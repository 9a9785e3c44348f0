/*
 * Enumerations for dispenser configuration and calibration: calibration sessions and data status,
 * pump types, purge and suckback amounts, cap, connection and agitation-sync settings, dispense
 * tests and silent command results. Most enums fix their numbers explicitly, and several add alias
 * members that share a number with an earlier member, so one stored integer can map to more than
 * one name. The members carry no behavior; whatever reads these values decides what each one
 * means.
 */
namespace syriRo.Dispenser
{
    using System;

    public enum E_AnalogicInputValueManagementMode
    {
        Interpolation = 0,
        FromCsv = 1,
    }

    /// <summary>
    /// With no explicit numbers, the members are 0, 1 and 2 in order, so
    /// default(E_CalibrationDataStatus) and an unset field read as NeverCalibrated.
    /// </summary>
    public enum E_CalibrationDataStatus
    {
        NeverCalibrated,
        WorkInProgress,
        ConfirmedByUser,
    }

    public enum E_CalibrationSessionExecutedOperation
    {
        /// <summary>
        /// Undefined is 0, so an uninitialised field or default value reads as Undefined rather
        /// than as a real operation.
        /// </summary>
        Undefined = 0,

        DataModified = 1,
        Calibrated = 2,
        CalibrationFailed = 3,
        ConfirmCircuitStatus = 4,
        VolumetricTest = 5,
        GravimetricTest = 6,
        /// <summary>
        /// Calibration and CalibrationPerformed are second names for 2, so ToString or Enum.GetName
        /// on 2 may return any of the three names; compare values rather than strings.
        /// </summary>
        Calibration = Calibrated,
        CalibrationPerformed = Calibrated,
        VolumetricDispenseTest = VolumetricTest,
        GravimetricDispenseTest = GravimetricTest,
    }

    public enum E_CalibrationSessionInvolvedElement
    {
        Undefined = 0,

        DropCalibration = 1,
        VolumetricCalibration = 2,
        GravimetricCalibration = 3,
        CircuitStatus = 4,
        DispenseTest = 5,
    }

    public enum E_CalibrationSessionOperationStatus
    {
        Undefined = 0,

        Modified = 1,
        Calibrated = 2,
        LastCalibrationFailed = 3,
    }

    public enum E_CanisterAgitationGroupsAssociationMode
    {
        DefaultFromCircuit,
        Custom,
    }

    public enum E_DispenseTestResultType
    {
        None = 0,

        Dispense = 1,
        Pause = 2,
        /// <summary>
        /// Valid shares 1 with Dispense, so the two cannot be told apart once stored.
        /// </summary>
        Valid = Dispense,
    }

    public enum E_DispenseTestSaveType
    {
        None = 0,

        CsvWin = 1,
        CsvComma = 2,
    }

    public enum E_DispensedMlOperation
    {
        Update = 0,
        Reset = 1,
    }

    public enum E_GravimetricDispenseStartMode
    {
        Undefined = 0,

        HighSpeed = 1,
        InRamp = 2,
        LowSpeed = 3,
        Drops = 4,
        AlreadyInTolerance = 5,
    }

    /// <summary>
    /// Values from 4 upward are the Warning and Error outcomes. Lower non-zero values are the OK
    /// outcomes.
    /// </summary>
    public enum E_LocalDataCheckResult
    {
        NotChecked = 0,

        Ok = 1,
        OkDemo = 2,
        MultiBoardNotMatch = 3,
        
        /// <summary>
        /// For example, MultiBoardSynchError (6) passes a check of value &gt;= Warning, while
        /// OkDemo (2) does not.
        /// </summary>
        Warning = 4,
        Error = 5,
        MultiBoardSynchError = 6,
    }

    public enum E_PumpsType
    {
        Undefined = 0,
        Std_Water_ELROVAN_TP1 = 1,
        Std_Water_ELROVAN_F1 = 2,
        Std_Solvent_ELROVAN_XF1 = 3,
        HF_Water_ELROVAN_TP1 = 4,
        HF_Water_ELROVAN_F1 = 5,
        HF_Solvent_ELROVAN_XF1 = 6,
        /// <summary>
        /// These six members reuse values 1 to 6 of the six above, in the same order, so either
        /// naming stores the same integer, and a switch can hold only one label of each pair
        /// because a duplicate case value does not compile.
        /// </summary>
        Std_Water_HEROFENE_TP1 = Std_Water_ELROVAN_TP1,
        Std_Water_HEROFENE_F1 = Std_Water_ELROVAN_F1,
        Std_Solvent_HEROFENE_XF1 = Std_Solvent_ELROVAN_XF1,
        HF_Water_HEROFENE_TP1 = HF_Water_ELROVAN_TP1,
        HF_Water_HEROFENE_F1 = HF_Water_ELROVAN_F1,
        HF_Solvent_HEROFENE_XF1 = HF_Solvent_ELROVAN_XF1,
    }

    public enum E_PurgeBackwardAmountType
    {
        Steps = 0,
        Ml = 1,
        RecoverForwardAmount = 2,
        UseSuckback = 3,
    }

    public enum E_PurgeForwardAmountType
    {
        /// <summary>
        /// Steps (0) and Ml (1) match the same names in E_PurgeBackwardAmountType and
        /// E_SuckbackAmountType, so a numeric cast between these enums keeps those two choices.
        /// </summary>
        Steps = 0,
        Ml = 1,
    }

    public enum E_RecirculationValveElectricalDefaultPosition
    {
        /// <summary>
        /// With implicit numbering, DispenseDefaultPosition is 0 and is the default value.
        /// </summary>
        DispenseDefaultPosition,
        RecirculationDefaultPosition,
    }

    public enum E_TELREVEXCapCommandBehaviour
    {
        NeverKeepCommand = 0,
        AlwaysKeepCommand = 1,
        KeepCommandAfterOpened = 2,
        KeepCommandAfterClosed = 3,
    }

    public enum E_TELREVEXConnectionType
    {
        VirtualSerialPort = 0,
        Ethernet = 1,
    }

    public enum E_TELREVEXDropMlSettingsType
    {
        Drop = 0,
        Ml = 1,
    }

    public enum E_TELREVEXDropStepsSettingsType
    {
        Drop = 0,
        Steps = 1,
    }

    public enum E_TELREVEXGravimetricItemCircuitType
    {
        StandardPrimaryCircuit = 0,
        StandardSecondaryCircuit = 1,
        HighFlowSecondaryCircuit = 2,
    }

    public enum E_TELREVEXMaintenanceOperationType
    {
        Undefined = 0,
        WetCapSponge = 1,
        CleanCap = 2,
        Custom = 3,
    }

    public enum E_TELREVEXMultiBoardAgitationSynchBehaviour
    {
        /// <summary>
        /// Implicitly numbered 0 to 3, so AllBoardsTogether is the default.
        /// </summary>
        AllBoardsTogether,
        AgitationSynch,
        AgitationAndExtOutSynch,
        CustomWaitingTime,
    }

    /// <summary>
    /// Callers 1-2 are maintenance, 3-5 are user actions and 6 is a formula dispense.
    /// </summary>
    public enum E_TELREVEXPurgeCaller
    {
        Undefined = 0,

        Maintenance_AllCanisters = 1,
        Maintenance_OnlyInAlmCanisters = 2,

        User_SingleCanister = 3,
        User_AllCanisters = 4,
        User_OnlyInAlmCanisters = 5,

        Formula = 6,
        /// <summary>
        /// Values 7 and 8 lie outside the caller ranges that group 1 to 6.
        /// </summary>
        CanisterDispensingFailure = 7,
        CanisterManagementWindow = 8,
    }

    public enum E_TelrevexCombinedMode
    {
        MaxSpeed = 0,
        WithRamps = 1,
    }

    public enum E_TelrevexCombinedOnRefillMode
    {
        KeepAlways = 0,
        DeleteOnRefill = 1,
        DeleteOnBatchChanged = 2,
    }

    public enum E_ScaleReservationServiceStatus
    {
        Dispense = 0,
        Calibration = 1,
        Test = 2,
    }

    /// <summary>
    /// Ok is 0, meaning no bit is set. The other values combine as bits, and 64 is not assigned.
    /// </summary>
    [Flags]
    public enum E_SilentCommandResult
    {
        /// <summary>
        /// Because Ok is 0, HasFlag(Ok) is true for any value, so test for Ok with ==; a result
        /// such as AlarmOrError | CapSensor is 5.
        /// </summary>
        Ok = 0,
        AlarmOrError = 1,
        CanSensor = 2,
        CapSensor = 4,
        NoFormula = 8,
        StoppedByUser = 16,
        NotDefinedError = 32,
        NotSupported = 128,
        /// <summary>
        /// The lower-case names are second names for existing values, so only outOfTolerance (256)
        /// adds a new bit.
        /// </summary>
        commandExecuted = Ok,
        internalError = NotDefinedError,
        commandFormatNotValid = NotSupported,
        wrongData = NoFormula,
        outOfTolerance = 256,
    }

    public enum E_SuckbackAmountType
    {
        Steps = 0,
        Ml = 1,
        Drops = 2,
    }

    public enum E_TestItemInTolerance
    {
        Undefined = 0,

        Yes = 1,
        No = 2,
        /// <summary>
        /// yes is a second name for Yes (1).
        /// </summary>
        yes = Yes,
    }

    public enum E_VolumetricCalibrationThresholdsMode
    {
        Global = 0,
        Specific = 1,
    }

    public enum E_VolumetricCalibrationType
    {
        /// <summary>
        /// NeverCalibrated is 0, so an unset value reads as never calibrated.
        /// </summary>
        NeverCalibrated = 0,
        GlobalFastCalibration = 1,
        ThresholdFastCalibration = 2,
        ThresholdAdvancedCalibration = 3,
    }

    public enum E_VolumetricThCalibrationResult
    {
        Ok = 0,
        Failed = 1,
    }

    public enum E_VolumetricThCalibrationSpecificModeType
    {
        Fast = 0,
        Advanced = 1,
    }
}
