/*
 * Holds the result, status and mode values used by the calibration view models and by the overall
 * calibration process. Several enums declare aliases that share a value with another member, and
 * in some of them the zero default is not the first-looking state. Both matter when comparing
 * values, writing switch statements or relying on default values.
 */
namespace syriRo.ViewModels
{
    using hDispenserInterfaces;
    using syriRo.Dispenser;
    using hStorageManagementPCL;

    public enum E_TELREVEXCalibrationCheckGlobalFactorVMResult
    {
        Save,
        Undo,
        /// <summary>
        /// This alias has the same value as Save (0), so a switch cannot list both names, and
        /// converting the value to a name may return either one.
        /// </summary>
        ConfirmGlobalFactor = Save,
    }

    public enum E_TELREVEXCalibrationCheckThresholdsFactorVMResult
    {
        UndoCalibration,
        SaveAll,
        RepeatWrongThresholds,
    }

    public enum E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMResult
    {
        Ok,
        OkAndRefilled,
        Cancel,
    }

    public enum E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMStatus
    {
        EmptyCan,
        FillConfirm,
    }

    public enum E_TELREVEXCalibrationFillCanisterRequiredVMResult
    {
        Proceed,
        Cancel,
        /// <summary>
        /// Ok and Refill both equal Proceed (0), so all three compare equal and only one of them
        /// can appear as a switch case.
        /// </summary>
        Ok = Proceed,
        Refill = Proceed,
    }

    /// <summary>
    /// <c>TELREVEXCalibrationGetSteadyWeightFailedStepVM</c> available result values.
    /// </summary>
    public enum E_TELREVEXCalibrationGetSteadyWeightFailedStepVMResult
    {
        Retry,
        Abort,
        /// <summary>
        /// Undefined has the value 2. The zero default of this enum is therefore Retry, not
        /// Undefined.
        /// </summary>
        Undefined,
    }

    /// <summary>
    /// <c>TELREVEXCalibrationGetWeightStepVM</c> available operation mode.
    /// </summary>
    public enum E_TELREVEXCalibrationGetWeightMode
    {
        /// <summary>
        /// The explicit values make Undefined the zero default.
        /// </summary>
        Undefined = 0,

        Automatic = 1,
        Manual = 2,
    }

    /// <summary>
    /// <c>TELREVEXCalibrationGetWeightStepVM</c> available result values.
    /// </summary>
    public enum E_TELREVEXCalibrationGetWeightStepVMResult
    {
        Ok,
        Failed,
        DataError,
    }

    public enum E_TELREVEXCalibrationOptionsVMResult
    {
        Proceed,
        Cancel,
    }

    public enum E_TELREVEXCalibrationProcessStatus
    {
        Undefined = 0,

        ManualScaleConfirmation = 1,

        InitialPurge = 2,

        InsertCan = 3,

        VolumetricDropCalibration = 4,

        GlobalVolumetricCalibration = 5,

        CheckGlobalFactor = 6,
        CheckThresholdsFactor = 7,

        FastVolumetricSpecificThresholdCalibration = 8,
        AdvancedVolumetricSpecificThresholdCalibration = 9,

        GravimetricSpeedsCalibration = 10,

        /// <summary>
        /// The explicit values keep the numbering fixed no matter where members are placed.
        /// </summary>
        DummyStatus = 11,

        CheckIfOperatorRefillCanister = 12,

        RemoveCan = 13,

        ShowResult = 14,
        /// <summary>
        /// FirstStatus is an alias of Undefined, so both equal 0 and compare equal.
        /// </summary>
        FirstStatus = Undefined,
    }

    /// <summary>
    /// <c>TELREVEXCalibrationProcessVM</c> available result values.
    /// </summary>
    public enum E_TELREVEXCalibrationProcessVMResult
    {
        /// <summary>
        /// CanSizeError is the zero value, so a default-initialized result reads as CanSizeError,
        /// not Completed.
        /// </summary>
        CanSizeError,

        CanisterCapacityError,

        ScaleRequiredButNotAllocated,
        ScaleConnectionError,

        EmptyCanOperationFailed,
        InitialPurgeFailed,
        InsertCanCanceled,

        VolumetricDropCalibrationFailed,
        VolumetricThresholdsCalibrationFailed,

        GravimetricSpeedCalibrationFailed,

        /// <summary>
        /// Completed has the value 10, the last in the list.
        /// </summary>
        Completed,
    }

    public enum E_TELREVEXCalibrationSettingsRequiredTab
    {
        Drops,
        Volumetric,
        Gravimetric,
        VolumetricThresholds,
    }

    public enum E_TELREVEXCalibrationSettingsVMResult
    {
        Proceed,
        Cancel,
    }

    /// <summary>
    /// <c>TELREVEXCalibrationTareFailedStepVM</c> available result values.
    /// </summary>
    public enum E_TELREVEXCalibrationTareFailedStepVMResult
    {
        /// <summary>
        /// Retry is the zero default.
        /// </summary>
        Retry,
        Abort,
    }

    /// <summary>
    /// <c>TELREVEXCalibrationTareStepVM</c> available result values.
    /// </summary>
    public enum E_TELREVEXCalibrationTareStepVMResult
    {
        Ok,
        Failed,
    }

    /// <summary>
    /// <c>TELREVEXCalibrationTareStepVM</c> available status values.
    /// </summary>
    public enum E_TELREVEXCalibrationTareStepVMStatus
    {
        /// <summary>
        /// The explicit values make Undefined the zero default.
        /// </summary>
        Undefined = 0,

        AutomaticTareInProgress = 1,

        ManualTareInProgress = 2,
    }

    public enum E_TELREVEXCalibrationTerminatedCanManagementVMResult
    {
        /// <summary>
        /// FilledUp is the zero default, and None has the value 1.
        /// </summary>
        FilledUp,
        None,
    }
}
