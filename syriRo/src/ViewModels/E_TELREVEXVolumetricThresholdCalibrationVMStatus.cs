/*
 * Seven threshold calibration steps, zero to six; None aliases Undefined, so both name the default
 * zero.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXVolumetricThresholdCalibrationVMStatus
    {
        Undefined,
        EmptyCanRequired,
        RefillCanisterRequest,
        RefillCanisterOperation,
        Tare,
        Dispense,
        GetScaleWeight,
        None = Undefined,
    }
}
