/*
 * Steps of the speed calibration; ContainerLoaded aliases Undefined, so both are zero.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXGravimetricSpeedCalibrationVMStatus
    {
        Undefined,
        EmptyCanRequired,
        RefillCanisterRequest,
        RefillCanisterOperation,
        Dispense,
        ContainerLoaded = Undefined,
    }
}
