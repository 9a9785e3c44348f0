/*
 * Ok-or-Failed outcome; a default-initialized value reads as Ok, which is zero.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXDispensingVMResult
    {
        Ok,
        Failed,
    }
}
