/*
 * Describes a device address range as a start address plus a byte count, and splits it into
 * consecutive per-packet sub-ranges. SendPacketCount gives the number of packets, and
 * GetPacketAreaAddressDefinition builds the sub-range for one packet index from the start address
 * and TelrevexSTMSendPacketArgs.MaxDataBytes.
 */
using System;

namespace hCommunicationProtocol.TELREVEX
{
    public class TelrevexSTMAreaAddressDefinition
    {
        /// <summary>
        /// Leaves the address and byte count at zero; the packet splitter sets both after
        /// construction.
        /// </summary>
        public TelrevexSTMAreaAddressDefinition() { }

        public TelrevexSTMAreaAddressDefinition(int pStartingAddress, int pNOfBytes)
        {
            TELREVEXAddress = pStartingAddress;
            SAETNOfBytes = pNOfBytes;           
        }

        private int _TELREVEXAddress;
        public virtual int TELREVEXAddress
        {
            get
            {
                return _TELREVEXAddress;
            }
            set
            {
                _TELREVEXAddress = value;
            }
        }

        private int _SAETNOfBytes;
        public virtual int SAETNOfBytes
        {
            get
            {
                return _SAETNOfBytes;
            }
            set
            {
                _SAETNOfBytes = value;
            }
        }


        public int SendPacketCount
        {
            get
            {
                try
                {
                    int xSendPacketCount = 0;
                    if (SAETNOfBytes > 0)
                    {
                        // Ceiling division by 56 without a remainder test: for 120 bytes,
                        // floor(119 / 56) + 1 = 3 packets; zero or negative byte counts give 0
                        // packets.
                        xSendPacketCount = (int)Math.Floor((SAETNOfBytes - 1) / 56d) + 1;
                    }

                    return xSendPacketCount;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public TelrevexSTMAreaAddressDefinition GetPacketAreaAddressDefinition(int pIndex)
        {
            return GetPacketAreaAddressDefinition(pIndex, SendPacketCount);
        }
        /// <summary>
        /// Takes the packet count from the caller, so a loop over every packet can compute
        /// SendPacketCount once.
        /// </summary>
        public TelrevexSTMAreaAddressDefinition GetPacketAreaAddressDefinition(int pIndex, int pSendPacketCount)
        {
            try
            {
                int xSendPacketCount = pSendPacketCount;
                // An index outside 0 to count minus one throws, which includes every index when
                // the count is 0.
                if (pIndex >= 0 && pIndex < xSendPacketCount)
                {
                    TelrevexSTMAreaAddressDefinition xPAAD = new TelrevexSTMAreaAddressDefinition();

                    // Packets are contiguous, so packet i starts i full packets past the range
                    // start.
                    xPAAD.TELREVEXAddress = TELREVEXAddress + pIndex * TelrevexSTMSendPacketArgs.MaxDataBytes;


                    if (pIndex < xSendPacketCount - 1)
                    {
                        xPAAD.SAETNOfBytes = TelrevexSTMSendPacketArgs.MaxDataBytes;
                    }
                    else
                    {
                        // The last packet takes the remainder: with 3 packets it gets SAETNOfBytes
                        // minus twice MaxDataBytes.
                        xPAAD.SAETNOfBytes = SAETNOfBytes - (xSendPacketCount - 1) * TelrevexSTMSendPacketArgs.MaxDataBytes;
                    }

                    return xPAAD;
                }
                else
                {
                    throw new IndexOutOfRangeException();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }       
    }
}
