/*
 * Two license duration enums that give the same names different numbers.
 */
namespace HERO_License
{
    public enum E_LicenseType { JustFlags = 0, Period=1, ForEver=2 }
    public enum E_LicenseValidityType { Period = 0, ForEver = 1 }
}
