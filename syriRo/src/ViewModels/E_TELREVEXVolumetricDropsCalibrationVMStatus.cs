/*
 * Drops calibration steps, numbered zero to five in declared order.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXVolumetricDropsCalibrationVMStatus
    {
        Undefined, 
        InformOperator,
        Tare,
        Dispense,
        GetScaleWeight,
        ReportRequest
    }
}
