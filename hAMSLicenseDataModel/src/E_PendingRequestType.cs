/*
 * Lists the ways a pending request is submitted, each with a fixed integer code.
 */
namespace hAMSLicenseDataModel
{
    public enum E_PendingRequestType
    {
        Online = 0x00,
        ByMail = 0x10,
        Manual = 0x20
    }
}
