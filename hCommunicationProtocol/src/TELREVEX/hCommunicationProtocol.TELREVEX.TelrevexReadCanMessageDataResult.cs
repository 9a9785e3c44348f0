/*
 * Parses a reply packet into a list of fixed-size CAN messages. GetFromReceivedPacket copies the
 * packet's error code. Only on normal completion does it split Data, after its first byte, into
 * chunks of TelrevexCanPacketMessage.NOfBytes. Each chunk is decoded by its own
 * TelrevexCanPacketMessage, which carries the same error code. Successful is derived from
 * ErrorCode alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace hCommunicationProtocol.TELREVEX
{
    /// <summary>
    /// Class used ot parse a response to CAN packet request
    /// </summary>
    public class TelrevexReadCanMessageDataResult
    {
        #region Fields
        private int _FlagsWord = 0;
        #endregion

        #region Properties
        /// <summary>
        /// Normal completation or not
        /// </summary>
        public bool Successful
        {
            get
            {
                return _ErrorCode == E_TelrevexSTMErrorCodes.NormalCompletation;
            }
        }

        /// <summary>
        /// Error code
        /// </summary>
        public E_TelrevexSTMErrorCodes ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }
        private E_TelrevexSTMErrorCodes _ErrorCode = E_TelrevexSTMErrorCodes.Undefined;

        /// <summary>
        /// List of CAN message packets.
        /// </summary>
        public List<TelrevexCanPacketMessage> MessageData
        {
            get { return _MessageData; }
            set { _MessageData = value; }
        }
        private List<TelrevexCanPacketMessage> _MessageData;
        #endregion

        #region Methods

        /// <summary>
        /// Gets response information from the received packet
        /// </summary>
        /// <param name="pReceivedPacket">Received packet</param>
        public void GetFromReceivedPacket(TelrevexSTMSendPacketResult pReceivedPacket)
        {
            try
            {
                // Cleared first so that a failed reply leaves MessageData null, not holding
                // messages from an earlier call.
                MessageData = null;
                ErrorCode = pReceivedPacket.ErrorCode;
                if (Successful)
                {
                    MessageData = new List<TelrevexCanPacketMessage>();
                    // The first byte is skipped and any trailing partial chunk is dropped by the
                    // floor. If NOfBytes were 12, Lenght 25 gives floor(24/12) = 2 messages and
                    // Lenght 24 gives 1. Lenght 0 gives a negative count, so no messages.
                    var np = (int)Math.Floor(((double)(pReceivedPacket.Lenght - 1) / TelrevexCanPacketMessage.NOfBytes));
                    for (int i = 0; i < np; i++)
                    {
                        TelrevexCanPacketMessage r = new TelrevexCanPacketMessage()
                        {
                            ErrorCode = ErrorCode
                        };
                        // Chunk i starts at 1 + i * NOfBytes. GetRange throws if Data is shorter
                        // than Lenght implies.
                        r.GetFromByteList(pReceivedPacket.Data.GetRange(1 + i * TelrevexCanPacketMessage.NOfBytes, (int)TelrevexCanPacketMessage.NOfBytes));
                        MessageData.Add(r);
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
