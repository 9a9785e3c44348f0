/*
 * Choices offered after a failed dispense. None is the zero default.
 */
namespace syriRo.ViewModels
{
    using hDispenserInterfaces;
    using syriRo;
    using syriRo.Dispenser;

    public enum E_TELREVEXDispenseFailedVMResult
    {
        None,

        Ignore,
        DoFormulaCompletation,
        JumpHalfOrCompleteDispensing,
    }
}
