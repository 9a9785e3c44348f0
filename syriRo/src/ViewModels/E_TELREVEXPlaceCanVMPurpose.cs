/*
 * Five purposes for a place-can step; TestColorant aliases DispenseTest, and both equal two.
 */
namespace syriRo.ViewModels
{
    public enum E_TELREVEXPlaceCanVMPurpose
    {
        StandardDispense,
        Calibration,
        DispenseTest,
        AutoSettingCanPosition,
        ColorantReplaceControl,
        TestColorant = DispenseTest,
    }
}
