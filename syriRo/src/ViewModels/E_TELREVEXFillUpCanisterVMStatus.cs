/*
 * Five distinct statuses; Save is an alias equal to SaveAvailable, value two.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXFillUpCanisterVMStatus
    {
        Undefined,
        FillUpAmountInserted,
        SaveAvailable,
        FillUpAll,
        FillUpSelected,
        Save = SaveAvailable
    }
}
