/*
 * Software license states; Paid and Demo alias Registered and Expired.
 */
namespace HERO_License
{
    public enum E_SoftwareLicenseType { Trial = 0, Expired = 1, Registered = 2,
        Paid = Registered, Demo = Expired }
}
