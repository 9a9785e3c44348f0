/*
 * Result and status values for dispensing into a can. Start is an alias of None, so both equal
 * zero and compare equal, and a switch can list only one of them.
 */
namespace syriRo.ViewModels
{
    using hDispenserInterfaces;
    using syriRo;
    using syriRo.Dispenser;
    using hTELREVEXConnectionHelper;
    using hStorageManagementPCL;
    using hTimers;

    public enum E_TELREVEXDispenseCanVMResult
    {
        Proceed,
        CheckCanistersAndCompleteFormula,
        Failed,
    }

    public enum E_TELREVEXDispenseCanVMStatus
    {
        None,
        Dispensing,
        DispenseFailed,
        RemoveCan,
        Start = None,
    }
}
