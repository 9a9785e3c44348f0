/*
 * Describes an area to read by passing a starting address and byte count to its base class.
 */
namespace hCommunicationProtocol.TELREVEX
{
    public class TelrevexSTMReadAreaArgs : TelrevexSTMAreaAddressDefinition
    {
        public TelrevexSTMReadAreaArgs() { }
        public TelrevexSTMReadAreaArgs(int pStartingAddress, int pNOfBytes) : base(pStartingAddress, pNOfBytes){ }
    }
}
