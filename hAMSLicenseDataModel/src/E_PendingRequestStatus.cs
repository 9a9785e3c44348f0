/*
 * Lists the states a pending request can be in, each with an explicit integer code.
 */
namespace hAMSLicenseDataModel
{
    public enum E_PendingRequestStatus
    {
        Created = 0x00,
        InProgressByHero = 0x10,
        ActivationCreated = 0x20,
        ActivationFailed = 0x30,
        TemporaryActivationCreated = 0x40,
        Terminated = 0xFF,
    }
}
