/*
 * Result and status values for the prompt shown when connection settings change. Undefined is the
 * zero default result.
 */
namespace syriRo.ViewModels
{
    using hDispenserInterfaces;
    using syriRo;
    using syriRo.Dispenser;

    public enum E_TELREVEXConnectionSettingsChangedVMResult
    {
        Undefined,

        RestartNow,

        RestartNowAndAskRestartDispenser,
    }

    public enum E_TELREVEXConnectionSettingsChangedVMStatus
    {
        AskForRestart,
        AskForWriteEth,
    }
}
