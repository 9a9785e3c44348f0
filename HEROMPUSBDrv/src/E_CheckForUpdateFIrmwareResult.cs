/*
 * Lists the three outcomes of a firmware update check, with failure as zero.
 */
namespace HERO_MPUSBDrv
{
    public enum E_CheckForUpdateFirmwareResult
    {
        CheckFailed = 0,
        CurrentVersionOk,
        UpdateRequired,
    }
}
