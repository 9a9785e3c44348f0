/*
 * Outcome of one dispense step: success or one of three failures.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXGravimetricSpeedCalibrationDispenseStepVMResult
    {
        Ok,
        ScaleConnectionError,
        ScaleTareError,
        DispenseFailed
    }
}
