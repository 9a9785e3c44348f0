/*
 * Turns the custom area's stored bytes into write arguments, taking the length from the array
 * itself instead of SAETNOfBytes, so a null ByteArray throws, is logged and rethrown.
 */
using System;
using hCommunicationProtocol.TELREVEX;

namespace syriRo.Protocol
{
    public class TELREVEXCustomWriteableArea : TELREVEXCustomReadableArea, ISAETWriteableArea
    {
        public TelrevexSTMWriteAreaArgs ToTELREVEXWriteAreaArgs()
        {
            try
            {
                return new TelrevexSTMWriteAreaArgs(TELREVEXAddress, ByteArray.Length, ByteArray);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
    }
}
