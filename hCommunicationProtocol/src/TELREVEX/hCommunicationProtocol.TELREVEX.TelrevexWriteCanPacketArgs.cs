using System;
using System.Collections.Generic;
using System.Linq;
using hCommunicationProtocol.Virtual;


namespace hCommunicationProtocol.TELREVEX
{
    /// <summary>
    /// TELREVEX Argument for writing packet to CAN (on UD).
    /// Write CAN command adds transmission packets to the MB queue.
    /// It returns an error if there is not enough space in the queue.
    /// </summary>
    public class TelrevexWriteCanPacketArgs
        : TelrevexSTMSendPacketArgs
    {
        #region Constructors
        public TelrevexWriteCanPacketArgs()
            : base()
        {
            CanId = new TelrevexCanPacketId();
            // The payload length follows the default id length of 8, so Lenght starts at 5 + 8 =
            // 13.
            CanMessage = new byte[CanId.MessageDataLenght];
            for (int i = 0; i < CanId.MessageDataLenght; i++)
            {
                CanMessage[i] = 0;
            }
            Command = E_TelrevexSTMCmds.WRITE_CAN;
            Address = 0;
            // Lenght is set only here; if CanId or CanMessage are replaced later, it has to be
            // updated to match.
            Lenght = (byte)(TelrevexCanPacketId.NOfBytes + CanId.MessageDataLenght);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Information about the CAN Packet
        /// </summary>
        public TelrevexCanPacketId CanId { get; set; }

        /// <summary>
        /// Contents of the CAN Packet
        /// </summary>
        public byte[] CanMessage { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Gets te STM32 Message from the Version STM32, CAN Packet Id and CAN Packet Message info
        /// </summary>
        /// <param name="pVersion">Version of the STM32 Communication Language</param>
        /// <returns>byte list of the STM32 Message</returns>
        public override List<byte> GetFullByteList(TelrevexSTMGetVersionResult pVersion)
        {
            try
            {
                // Data must be rebuilt as the id bytes followed by the payload before the base
                // class frames it, because the base serialises Data.
                Data = new List<byte>();
                Data.AddRange(CanId.GetByteList());
                Data.AddRange(CanMessage);
                return base.GetFullByteList(pVersion);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Generates the Message data from a STM32 byte array.
        /// </summary>
        /// <param name="pReceivedByteArray">Byte array of the full command</param>
        /// <param name="pVersion">Version of the STM32</param>
        /// <returns>Error Code - Null Completation in case of the Command has been processed properly.</returns>
        public override E_TelrevexSTMErrorCodes GetFromFullByteList(IEnumerable<byte> pReceivedByteArray, TelrevexSTMGetVersionResult pVersion)
        {
            try
            {
                // The base parse fills Data, and only a NormalCompletation result is then split
                // into id and payload.
                var base_result = base.GetFromFullByteList(pReceivedByteArray, pVersion);

                //Get the bytes of the CAN message and packet identifier
                if (base_result == E_TelrevexSTMErrorCodes.NormalCompletation)
                {
                    CanId = new TelrevexCanPacketId();
                    // The first five bytes of Data are the id; the payload follows, and its length
                    // comes from the length byte in the id.
                    CanId.GetFromByteList(Data.Take(TelrevexCanPacketId.NOfBytes));
                    // GetRange throws if Data is shorter than 5 + the declared length, and the
                    // exception is passed on to the caller.
                    CanMessage = Data.GetRange(TelrevexCanPacketId.NOfBytes, CanId.MessageDataLenght).ToArray();
                }
                return base_result;
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
