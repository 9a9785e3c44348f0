/*
 * Three purpose values; ConnectionFailedCheckParameters is zero, so default-initialized values
 * select it.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXDispenserConnectionSettingsVMPurpose
    {
        ConnectionFailedCheckParameters,
        DispenserSettingsVMRequest,
        BoardsConfigurationChanged
    }
}
