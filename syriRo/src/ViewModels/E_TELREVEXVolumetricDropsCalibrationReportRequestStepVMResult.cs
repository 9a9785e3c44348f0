/*
 * Two-valued report-request step outcome; Ok is zero and the default.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXVolumetricDropsCalibrationReportRequestStepVMResult
    {
        Ok,
        Cancel
    }
}
