/*
 * Two result values; Ok is zero, so an unset result reads as Ok.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXDispenserConnectionSettingsVMResult
    {
        Ok,
        RestartNow
    }
}
