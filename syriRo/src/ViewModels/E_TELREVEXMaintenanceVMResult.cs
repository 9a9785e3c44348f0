/*
 * Three maintenance outcomes, numbered zero to two in declared order.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXMaintenanceVMResult
    {
        Ok,
        Failed,
        doOnlyFurtherOperationRequest,
    }
}
