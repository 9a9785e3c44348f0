/*
 * Lists the TintWisePOS add-on choices for a pending request; 0x01 | 0x02 equals 0x03, which is
 * another member, so these are not flags.
 */
namespace hAMSLicenseDataModel
{
    public enum E_PendingRequestTintWisePOSComboAdditions
    {
        TintWisePos_DemoOnly = 0x01,
        TintWisePos_DatabaseAutomaticUpdate = 0x02,
        TintWisePos_SoftwareAutomaticUpdate = 0x03,
        TintWisePos_DemoAndDBUpdate = 0x12,
        TintWisePos_DemoAndSoftwareUpdate = 0x13,
        TintWisePos_Demo_DB_Software_Update = 0xFF
    }
}
