/*
 * Remove-can outcome; only Ok, value one, differs from the default Undefined.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXRemoveCanVMResult
    {
        Undefined,
        Ok,
    }
}
