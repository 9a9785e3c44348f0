/*
 * Ok-or-Failed threshold dispense step outcome; the default value is Ok.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXVolumetricThresholdCalibrationDispenseStepVMResult
    {
        Ok,
        Failed,
    }
}
