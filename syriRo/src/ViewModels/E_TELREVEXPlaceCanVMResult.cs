/*
 * Place-can outcomes; Undefined is zero, so unset results are neither Ok nor Cancel.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXPlaceCanVMResult
    {
        Undefined,
        Ok,
        Cancel
    }
}
