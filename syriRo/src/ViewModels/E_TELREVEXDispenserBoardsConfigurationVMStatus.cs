/*
 * Load state of the boards configuration view: loading, initialized or modified.
 */
namespace syriRo.ViewModels
{
    using hDispenserInterfaces;
    using hStorageManagementPCL;

    public enum E_TELREVEXDispenserBoardsConfigurationVMStatus
    {
        Loading,
        Initialized,
        Modified,
    }
}
