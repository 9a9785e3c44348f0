using System;
using System.Linq;

namespace hCommunicationProtocol.TELREVEX
{
    /// <summary>
    /// Class used to parse request for message ready flags.
    /// One of the bit is associated to each device;
    /// if bit = 1, there is at last one message for the device ready to be sent.
    /// </summary>
    public class TelrevexReadCanMessageReadyFlagsResult
    {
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
        /// Flag word that stores info on which device has messages ready to be read
        /// </summary>
        public int FlagsWord
        {
            get { return _FlagsWord; }
            set { _FlagsWord = value; }
        }
        private int _FlagsWord = 0;
        #endregion

        #region Methods

        /// <summary>
        /// Checks if the message is ready for the device
        /// </summary>
        /// <param name="pDeviceIndex">Device Index</param>
        /// <returns>true if there is at least one message ready.</returns>
        public bool IsMessageReadyForDevice(int pDeviceIndex)
        {
            try
            {
                // Bit n of FlagsWord stands for device n. Indexes from 16 to 31 always read false,
                // because only two bytes are filled, and the shift uses only the low five bits of
                // the index.
                return ((FlagsWord & (1 << pDeviceIndex)) != 0);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Gets information of the flag from a received packet
        /// </summary>
        /// <param name="pReceivedPacket">Received packet</param>
        public void GetFromReceivedPacket(TelrevexSTMSendPacketResult pReceivedPacket)
        {
            try
            {
                // The error code is copied first, and the flags are read only on success;
                // otherwise FlagsWord keeps its earlier value.
                ErrorCode = pReceivedPacket.ErrorCode;
                if (Successful)
                {
                    // Data[0] is skipped. Data[1] and Data[2] form the low and high flag bytes,
                    // padded with zeros to make a four-byte int in machine byte order.
                    byte[] flagBytes = { pReceivedPacket.Data[1], pReceivedPacket.Data[2], 0, 0 };
                    FlagsWord = BitConverter.ToInt32(flagBytes, 0);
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
