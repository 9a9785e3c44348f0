/*
 * Ok-or-Failed dispense step outcome; the default value is Ok, zero.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXVolumetricDropsCalibrationDispenseStepVMResult
    {
        Ok,
        Failed,
    }
}
