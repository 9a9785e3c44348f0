/*
 * Page states for a production dispense: place can, dispense, remove can and terminated. Undefined
 * is the zero default.
 */
namespace syriRo.ViewModels
{
    using hDispenserInterfaces;
    using syriRo;
    using syriRo.Dispenser;
    using hStorageManagementPCL;

    public enum E_TELREVEXDispenseProductionPageHostVMStatus
    {
        Undefined,

        PlaceCan,

        Dispense,

        RemoveCan,

        Terminated,
    }
}
