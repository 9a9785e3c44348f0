/*
 * Ok-or-Cancel outcome; an unset value defaults to Ok, which is zero.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXFillUpCanisterVMResult
    {
        Ok,
        Cancel
    }
}
