/*
 * Two distinct modes; Simple aliases Base, so both compare equal as zero.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXDispenserSettingsVMMode
    {
        Base,
        Advanced,
        Simple = Base,
    }
}
