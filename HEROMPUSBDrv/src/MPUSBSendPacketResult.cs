/*
 * Judges the board's reply to one request by checking it against that request. The reply counts
 * only if it has a full header and echoes the same command, the same data length and the same low
 * 16 address bits. Then its data is copied out and Successful is set. Any mismatch leaves
 * Successful false and Data empty.
 */
using System;

namespace HERO_MPUSBDrv
{
    /// <summary>
    /// The board's answer to one packet: it echoes the command, length and address, with the data
    /// read; a refused request comes back with bit 7 of the command set.
    /// </summary>
    public class MPUSBSendPacketResult
    {
        protected int _Address;
        protected E_MPUSBCmd _Command;
        protected int _DataLenght;
        protected byte[] _Data = new byte[0];
        private bool _Successful;

        /// <summary>
        /// This gives an unsuccessful result with no data, the form SendPacket returns for a closed
        /// device or a failed transfer.
        /// </summary>
        public MPUSBSendPacketResult() { }

        public MPUSBSendPacketResult(MPUSBSendPacketArgs pArgs, byte[] pReply)
        {
            _Command = pArgs.Command;
            _Address = pArgs.Address;
            // The upper address byte is not compared. A request to 0x1234 matches a reply whose
            // address bytes are 0x34 and 0x12.
            if (pReply != null && pReply.Length >= MPUSBConstants.HeaderSize && pReply[0] == (byte)pArgs.Command &&
                pReply[1] == pArgs.DataLenght && pReply[2] + 256 * pReply[3] == (pArgs.Address & 0xFFFF))
            {
                _DataLenght = pReply[1];
                _Data = new byte[_DataLenght];
                // A reply shorter than the header plus the length fills only what it holds, and
                // the rest of Data stays zero.
                Array.Copy(pReply, MPUSBConstants.HeaderSize, _Data, 0, Math.Min(_DataLenght, pReply.Length - MPUSBConstants.HeaderSize));
                _Successful = true;
            }
        }

        public int Address
        {
            get { return _Address; }
            set { _Address = value; }
        }

        public E_MPUSBCmd Command
        {
            get { return _Command; }
        }

        public int DataLenght
        {
            get { return _DataLenght; }
        }

        public byte[] Data
        {
            get { return _Data; }
        }

        public bool Successful
        {
            get { return _Successful; }
            set { _Successful = value; }
        }
    }
}
