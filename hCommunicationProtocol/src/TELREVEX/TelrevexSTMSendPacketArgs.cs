using System;
using System.Collections.Generic;
using System.Linq;

namespace hCommunicationProtocol.TELREVEX
{
    #region TelrevexSTMSendPacketArgs
    /// <summary>
    /// One TelrevexSTM packet. On the wire every packet, request or reply, is a frame of 64 bytes:
    /// 0 command, 1 error code (0 in a request, the board's E_TelrevexSTMErrorCodes in a reply),
    /// 2-3 address (low byte first), 4 data length, 5 unused (0), 6-61 data (at most 56 bytes,
    /// zero padded), 62-63 CRC16 (polynomial 0xA001, start 0xFFFF, low byte first) of bytes 0-61.
    /// A reply repeats the request's command, address and length.
    /// </summary>
    public class TelrevexSTMSendPacketArgs
    {
        public const int FrameLength = 64;
        public const int DataOffset = 6;
        public const int MaxDataBytes = 56;
        public const int CrcOffset = DataOffset + MaxDataBytes;

        public TelrevexSTMSendPacketArgs()
        {
            Data = new List<byte>();
        }

        /// <summary>
        /// A request for an area: the length is the area's byte count and no data is sent.
        /// </summary>
        public TelrevexSTMSendPacketArgs(E_TelrevexSTMCmds pCmd, TelrevexSTMAreaAddressDefinition pArea) : this()
        {
            Command = pCmd;
            Address = (ushort)pArea.TELREVEXAddress;
            Lenght = (byte)pArea.SAETNOfBytes;
        }

        /// <summary>
        /// A request carrying data: the length is the area's byte count, the data follow it.
        /// </summary>
        public TelrevexSTMSendPacketArgs(E_TelrevexSTMCmds pCmd, TelrevexSTMAreaPacketElements pElements) : this(pCmd, pElements.Address)
        {
            if (pElements.Data != null)
            {
                Data.AddRange(pElements.Data);
            }
        }

        public E_TelrevexSTMCmds Command { get; set; }
        public ushort Address { get; set; }
        public byte Lenght { get; set; }
        public List<byte> Data { get; set; }

        /// <summary>
        /// Builds the 64-byte frame of this packet.
        /// </summary>
        public virtual List<byte> GetFullByteList(TelrevexSTMGetVersionResult pVersion)
        {
            if (Data.Count > MaxDataBytes)
            {
                throw new ArgumentOutOfRangeException("Data", "A packet carries at most 56 data bytes");
            }
            byte[] l_Frame = new byte[FrameLength];
            l_Frame[0] = (byte)Command;
            l_Frame[2] = (byte)(Address & 0xFF);
            l_Frame[3] = (byte)(Address >> 8);
            l_Frame[4] = Lenght;
            Data.CopyTo(l_Frame, DataOffset);
            ushort l_Crc = GetCrc16(l_Frame, CrcOffset);
            l_Frame[CrcOffset] = (byte)(l_Crc & 0xFF);
            l_Frame[CrcOffset + 1] = (byte)(l_Crc >> 8);
            return l_Frame.ToList();
        }

        /// <summary>
        /// Reads a received frame into Command, Address, Lenght and Data. Returns DataFormatError
        /// for a short frame or a length above 56, CRCError for a wrong CRC, and otherwise the
        /// error code the board put in byte 1.
        /// </summary>
        public virtual E_TelrevexSTMErrorCodes GetFromFullByteList(IEnumerable<byte> pReceivedByteArray, TelrevexSTMGetVersionResult pVersion)
        {
            byte[] l_Frame = pReceivedByteArray.ToArray();
            if (l_Frame.Length < FrameLength || l_Frame[4] > MaxDataBytes)
            {
                return E_TelrevexSTMErrorCodes.DataFormatError;
            }
            if (GetCrc16(l_Frame, CrcOffset) != (ushort)(l_Frame[CrcOffset] | (l_Frame[CrcOffset + 1] << 8)))
            {
                return E_TelrevexSTMErrorCodes.CRCError;
            }
            Command = (E_TelrevexSTMCmds)l_Frame[0];
            Address = (ushort)(l_Frame[2] | (l_Frame[3] << 8));
            Lenght = l_Frame[4];
            Data = l_Frame.Skip(DataOffset).Take(Lenght).ToList();
            return (E_TelrevexSTMErrorCodes)l_Frame[1];
        }

        /// <summary>
        /// CRC16 (polynomial 0xA001, start 0xFFFF) of the first pCount bytes.
        /// </summary>
        public static ushort GetCrc16(IList<byte> pBytes, int pCount)
        {
            ushort l_Crc = 0xFFFF;
            for (int i = 0; i < pCount; i++)
            {
                l_Crc ^= pBytes[i];
                for (int b = 0; b < 8; b++)
                {
                    l_Crc = (ushort)(((l_Crc & 1) != 0) ? ((l_Crc >> 1) ^ 0xA001) : (l_Crc >> 1));
                }
            }
            return l_Crc;
        }
    }
    #endregion

    #region TelrevexSTMSendPacketResult
    /// <summary>
    /// A received packet and the outcome of the exchange.
    /// </summary>
    public class TelrevexSTMSendPacketResult : TelrevexSTMSendPacketArgs
    {
        public E_TelrevexSTMErrorCodes ErrorCode { get; set; } = E_TelrevexSTMErrorCodes.Undefined;

        public bool Successful
        {
            get { return ErrorCode == E_TelrevexSTMErrorCodes.NormalCompletation; }
        }
    }
    #endregion
}
