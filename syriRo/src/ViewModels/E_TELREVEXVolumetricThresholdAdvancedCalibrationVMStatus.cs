/*
 * Nine steps; inserting TareFailed shifts Dispense to six, one past its value in the basic
 * threshold status.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus
    {
        Undefined,
        EmptyCanRequired,
        RefillCanisterRequest,
        RefillCanisterOperation,
        Tare,
        TareFailed,
        Dispense,
        GetScaleWeight,
        CheckScale
    }
}
