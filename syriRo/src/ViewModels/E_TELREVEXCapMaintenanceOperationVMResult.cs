/*
 * Outcomes of a cap maintenance operation: completed, aborted or failed.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXCapMaintenanceOperationVMResult
    {
        Ok,
        Aborted,
        Failed,
    }
}
