/*
 * Three statuses; NotInitialized aliases Undefined, and both are zero and the default.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXPlaceCanVMStatus
    {
        Undefined,
        Initializing,
        PlaceCan,
        NotInitialized = Undefined,
    }
}
