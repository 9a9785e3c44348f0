/*
 * Five outcome values; Undefined is zero, the value of any unset result.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXManageConnectionProblemsVMResult
    {
        Undefined,
        Retry,
        RetryDemoMode,
        OpenSettingsPage,
        Abort
    }
}
