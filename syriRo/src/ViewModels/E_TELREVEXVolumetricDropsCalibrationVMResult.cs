/*
 * Drops calibration outcomes: Undefined is zero, Completed is seven, and six failure or abort
 * values lie between.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXVolumetricDropsCalibrationVMResult
    {
        Undefined,
        RunTimeError,
        CountDropsRequestAborted,
        TareFailed,
        DispenseFailed,
        GetSteadyWeightFailed,
        DispensedDropsNumberInputAborted,
        Completed
    }
}
