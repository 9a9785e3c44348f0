/*
 * Two-valued step outcome: Proceed, which is zero and the default, or Abort.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXVolumetricDropsCalibrationInformOperatorStepVMResult
    {
        Proceed,
        Abort
    }
}
