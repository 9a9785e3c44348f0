/*
 * Threshold calibration outcomes; Undefined is zero and Completed is eight, with seven other
 * values, NotInLine among them, between.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXVolumetricThresholdCalibrationVMResult
    {
        Undefined,
        RunTimeError,
        EmptyCanFailed,
        RefillCanisterFailed,
        TareFailed,
        DispenseFailed,
        GetSteadyWeightFailed,
        NotInLine,
        Completed
    }
}
