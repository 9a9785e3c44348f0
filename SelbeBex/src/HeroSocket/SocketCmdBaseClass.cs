using System;
using System.Collections.Generic;

namespace SelbeBex.HeroSocket
{
    /// <summary>
    /// Packet type flags: what the sender asks for, or which answer the packet is.
    /// </summary>
    [Flags]
    public enum E_SocketPacketType : byte
    {
        Command = 0,
        AckRequired = 1,
        ReplyRequired = 2,
        AckResponse = 4,
        ReplyResponse = 8
    }

    /// <summary>
    /// A command packet of the socket exchange. On the wire: packet type (1 byte), packet id
    /// (1 byte), command code (2 bytes), data length (4 bytes), data; numbers little-endian.
    /// Command codes from 0xFF00 up are reserved (Alive, Leaving).
    /// </summary>
    public class SocketCmdBaseClass
    {
        public const int HeaderLength = 8;
        public const ushort FirstReservedCommandCode = 0xFF00;
        public const ushort AliveCommandCode = 0xFFFE;
        public const ushort LeavingCommandCode = 0xFFFF;

        private readonly List<byte> _Received = new List<byte>();

        public SocketCmdBaseClass()
        {
            Data = new byte[0];
            ReplyTimeOut = 5000;
        }

        public SocketCmdBaseClass(ushort pCommandCode, byte[] pData, E_SocketPacketType pPacketType)
            : this()
        {
            CommandCode = pCommandCode;
            Data = pData ?? new byte[0];
            PacketType = pPacketType;
        }

        public E_SocketPacketType PacketType { get; set; }

        public Byte PacketID { get; set; }

        public ushort CommandCode { get; set; }

        public byte[] Data { get; set; }

        /// <summary>Milliseconds the sender waits for the reply of a ReplyRequired command.</summary>
        public int ReplyTimeOut { get; set; }

        public bool AckRequired
        {
            get { return CheckPacketTypeFlag(E_SocketPacketType.AckRequired); }
            set { PacketType = value ? PacketType | E_SocketPacketType.AckRequired : PacketType & ~E_SocketPacketType.AckRequired; }
        }

        public bool CheckPacketTypeFlag(E_SocketPacketType pFlag)
        {
            return (PacketType & pFlag) == pFlag;
        }

        public bool IsReservedCommand
        {
            get { return CommandCode >= FirstReservedCommandCode; }
        }

        public bool IsAliveReservedCommand
        {
            get { return CommandCode == AliveCommandCode; }
        }

        public bool IsLeavingReservedCommand
        {
            get { return CommandCode == LeavingCommandCode; }
        }

        /// <summary>Alive: asks the other side for an acknowledge.</summary>
        public static SocketCmdBaseClass GetBaseAliveCmd()
        {
            return new SocketCmdBaseClass(AliveCommandCode, null, E_SocketPacketType.AckRequired);
        }

        /// <summary>Leaving: tells the other side that this one disconnects; no answer.</summary>
        public static SocketCmdBaseClass GetBaseLeavingCmd()
        {
            return new SocketCmdBaseClass(LeavingCommandCode, null, E_SocketPacketType.Command);
        }

        public SocketCmdBaseClass GetAckResponse()
        {
            SocketCmdBaseClass vAck = new SocketCmdBaseClass(CommandCode, null, E_SocketPacketType.AckResponse);
            vAck.PacketID = PacketID;
            return vAck;
        }

        /// <summary>The reply to this command, carrying pData.</summary>
        public SocketCmdBaseClass GetReplyResponse(byte[] pData)
        {
            SocketCmdBaseClass vReply = new SocketCmdBaseClass(CommandCode, pData, E_SocketPacketType.ReplyResponse);
            vReply.PacketID = PacketID;
            return vReply;
        }

        public byte[] GetSendByteArray()
        {
            byte[] vResult = new byte[HeaderLength + Data.Length];
            vResult[0] = (byte)PacketType;
            vResult[1] = PacketID;
            BitConverter.GetBytes(CommandCode).CopyTo(vResult, 2);
            BitConverter.GetBytes(Data.Length).CopyTo(vResult, 4);
            Data.CopyTo(vResult, HeaderLength);
            return vResult;
        }

        /// <summary>Bytes still missing to complete the header, then the data.</summary>
        public int MissingBytes
        {
            get
            {
                if (_Received.Count < HeaderLength)
                    return HeaderLength - _Received.Count;
                return HeaderLength + BitConverter.ToInt32(_Received.ToArray(), 4) - _Received.Count;
            }
        }

        public bool ReceptionComplete
        {
            get { return MissingBytes <= 0; }
        }

        /// <summary>Adds received bytes; once the packet is complete its fields are set.</summary>
        public void AddReceivedBytes(byte[] pBuffer, int pCount)
        {
            for (int i = 0; i < pCount; i++)
                _Received.Add(pBuffer[i]);
            if (ReceptionComplete)
            {
                byte[] vPacket = _Received.ToArray();
                PacketType = (E_SocketPacketType)vPacket[0];
                PacketID = vPacket[1];
                CommandCode = BitConverter.ToUInt16(vPacket, 2);
                Data = new byte[vPacket.Length - HeaderLength];
                Array.Copy(vPacket, HeaderLength, Data, 0, Data.Length);
            }
        }
    }
}
