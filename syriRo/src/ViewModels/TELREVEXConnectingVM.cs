/*
 * Result and status values for connecting: opening the connection, failure, and opening the
 * settings page.
 */
namespace syriRo.ViewModels
{
    using hDispenserInterfaces;
    using syriRo;
    using syriRo.Dispenser;

    public enum E_TELREVEXConnectingVMResult
    {
        Connected,
        Failed,
    }

    public enum E_TELREVEXConnectingVMStatus
    {
        None,
        DriverOpeningConnection,
        ConnectionFailed,
        OpeningSettingsPage,
    }
}
