/*
 * Outcome codes of a license check; NotChecked means none has run.
 */
namespace HERO_License
{
    public enum E_CheckLicenseResult
    {
        FirstTime=0,
        Normal=1,
        UnexpectedDataFixed=2,
        UnexpectedDataUnfixed=3,
        NotChecked=4,
        BadProtection=5
    }
}
