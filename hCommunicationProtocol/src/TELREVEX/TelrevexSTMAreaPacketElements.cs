/*
 * Pairs an area address with the raw bytes for that area; the address starts as a new default
 * instance, while Data stays null until it is assigned.
 */
using velveVex;

namespace hCommunicationProtocol.TELREVEX
{
    #region TelrevexSTMAreaPacketElements
    public class TelrevexSTMAreaPacketElements
    {
        TelrevexSTMAreaAddressDefinition _Address = new TelrevexSTMAreaAddressDefinition();
        byte[] _Data = null;

        public TelrevexSTMAreaAddressDefinition Address { get => _Address; set => _Address = value; }
        public byte[] Data { get => _Data; set => _Data = value; }        
    }
    #endregion    
}
