/*
 * Two status values, with Connecting as zero and the default.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXDriverOpeningConnectionVMStatus
    {
        Connecting,
        InfoMsg
    }
}
