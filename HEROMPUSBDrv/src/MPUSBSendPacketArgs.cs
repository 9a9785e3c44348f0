/*
 * Describes one request to the board and turns it into the fixed 64-byte packet that SendPacket
 * writes. The packet has a five-byte header, then the data. Data is copied only for commands other
 * than READ, and only up to the shorter of DataLenght and the array. The rest of the packet stays
 * zero.
 */
using System;

namespace HERO_MPUSBDrv
{
    /// <summary>
    /// One packet to the board; only the first DataLenght bytes of RightLenghtDataArray are sent.
    /// </summary>
    public class MPUSBSendPacketArgs
    {
        private E_MPUSBCmd _Command = E_MPUSBCmd.READ;
        private int _Address;
        private byte _AddressU;
        private int _DataLenght;
        private byte[] _RightLenghtDataArray = new byte[0];

        public E_MPUSBCmd Command
        {
            get { return _Command; }
            set { _Command = value; }
        }

        /// <summary>
        /// The 16-bit address (bytes L and H).
        /// </summary>
        public int Address
        {
            get { return _Address; }
            set { _Address = value; }
        }

        public byte AddressU
        {
            get { return _AddressU; }
            set { _AddressU = value; }
        }

        public int DataLenght
        {
            get { return _DataLenght; }
            set { _DataLenght = value; }
        }

        public byte[] RightLenghtDataArray
        {
            get { return _RightLenghtDataArray; }
            set { _RightLenghtDataArray = value; }
        }

        public byte[] ToPacket()
        {
            // The header stores the length in one byte, and the data must fit after the header, so
            // the length is limited here.
            if (_DataLenght < 0 || _DataLenght > MPUSBConstants.MaxDataLenght)
                throw new ArgumentOutOfRangeException("DataLenght");

            byte[] vPacket = new byte[MPUSBConstants.PacketSize];
            vPacket[0] = (byte)_Command;
            vPacket[1] = (byte)_DataLenght;
            // Address bytes go low byte first, and bits of Address above 16 are dropped. The upper
            // byte comes only from AddressU.
            vPacket[2] = (byte)(_Address & 0xFF);
            vPacket[3] = (byte)((_Address >> 8) & 0xFF);
            vPacket[4] = _AddressU;
            // A READ packet carries no data; ReadArea uses DataLenght to ask for that many bytes.
            if (_Command != E_MPUSBCmd.READ && _RightLenghtDataArray != null)
                Array.Copy(_RightLenghtDataArray, 0, vPacket, MPUSBConstants.HeaderSize,
                    Math.Min(_DataLenght, _RightLenghtDataArray.Length));
            return vPacket;
        }
    }
}
