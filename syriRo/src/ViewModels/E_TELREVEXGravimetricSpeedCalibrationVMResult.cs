/*
 * Outcomes of the whole speed calibration; Undefined is zero and Completed, the last, is seven.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXGravimetricSpeedCalibrationVMResult
    {
        Undefined,
        RunTimeError,
        EmptyCanFailed,
        RefillCanisterFailed,
        ScaleConnectionError,
        ScaleTareError,
        DispenseFailed,
        Completed
    }
}
