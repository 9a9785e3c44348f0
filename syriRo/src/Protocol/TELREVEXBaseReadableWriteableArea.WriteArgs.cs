/*
 * Builds the write-command arguments for an area that can be read and written.
 * ToTELREVEXWriteAreaArgs sizes the arguments from the area's address and byte count, then passes
 * them to PopulateWriteAreaByteArray; its default body adds no payload, so a subclass must
 * override it to supply the bytes.
 */
using System;
using hCommunicationProtocol.TELREVEX;

namespace syriRo.Protocol
{
    public abstract partial class TELREVEXBaseReadableWriteableArea : TELREVEXBaseReadableArea, ISAETWriteableArea
    {
        /// <summary>
        /// Fills the payload bytes of the write arguments; each writeable area lays out its own.
        /// </summary>
        public virtual void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
        }

        public virtual TelrevexSTMWriteAreaArgs ToTELREVEXWriteAreaArgs()
        {
            try
            {
                var telrevexWriteAreaArgs = new TelrevexSTMWriteAreaArgs(TELREVEXAddress, SAETNOfBytes);
                PopulateWriteAreaByteArray(telrevexWriteAreaArgs);
                return telrevexWriteAreaArgs;
            }
            catch (Exception ex)
            {
                // An error from construction or from the override is logged, then passed on to the
                // caller.
                _Log.Error("Runtime error", ex);
                throw ex;
            }
        }
    }
}
