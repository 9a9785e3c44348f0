/*
 * Readable PLC area that supplies read arguments and loads itself from either result type,
 * returning bool, while also carrying the IVCdmResult outcome fields.
 */
namespace VelvoVex{
    public interface IOmronReadableArea : IOmronGetAddress, IVCdmResult {
        OmronReadAreaArgs GetReadAreaArgs();
        bool FromReadAreaResult(OmronReadAreaResult pReadAreaResult);
        bool FromSendMessageResult(SendMessageResult pSendMessageResult);
    }
}
