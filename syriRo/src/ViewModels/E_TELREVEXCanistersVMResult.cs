/*
 * Result of the canisters view model. Ok is its only value.
 */
namespace syriRo.ViewModels
{
    using hDispenserInterfaces;

    public enum E_TELREVEXCanistersVMResult
    {
        Ok,
    }
}
