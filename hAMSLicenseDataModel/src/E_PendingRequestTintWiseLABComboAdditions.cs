/*
 * Lists the TintWiseLAB add-on choices for a pending request as fixed codes, not bit flags you can
 * combine.
 */
namespace hAMSLicenseDataModel
{
    public enum E_PendingRequestTintWiseLABComboAdditions
    {
        TintWiseLAB_FinishedColor = 0x01,
        TintWiseLAB_Barcode = 0x02,
        TintWiseLAB_DbPublisher = 0x03,
        TintWiseLAB_FinishedColor_Barcode = 0x12,
        TintWiseLAB_FinishedColor_Publisher = 0x13,
        TintWiseLAB_All = 0xFF
    }
}
