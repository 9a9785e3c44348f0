using System;

namespace HERO_MPUSBDrv
{
    /// <summary>
    /// A board memory area: 24-bit starting address and its length in bytes.
    /// </summary>
    public class MPUSBAreaAddressDefinition
    {
        private int _StartingAddress;
        private int _NOfBytes;

        public MPUSBAreaAddressDefinition() { }

        public MPUSBAreaAddressDefinition(int pStartingAddress, int pNOfBytes)
        {
            _StartingAddress = pStartingAddress;
            _NOfBytes = pNOfBytes;
        }

        public int StartingAddress
        {
            get { return _StartingAddress; }
            set { _StartingAddress = value; }
        }

        public int NOfBytes
        {
            get { return _NOfBytes; }
            set { _NOfBytes = value; }
        }
    }

    public class MPUSBReadAreaArgs : MPUSBAreaAddressDefinition
    {
        public MPUSBReadAreaArgs() { }

        public MPUSBReadAreaArgs(int pStartingAddress, int pNOfBytes) : base(pStartingAddress, pNOfBytes) { }
    }

    /// <summary>The bytes of an area from its starting address.</summary>
    public abstract class MPUSBAreaBytes
    {
        protected int _StartingAddress;
        protected byte[] _ByteArray = new byte[0];

        public int StartingAddress
        {
            get { return _StartingAddress; }
            set { _StartingAddress = value; }
        }

        public byte[] ByteArray
        {
            get { return _ByteArray; }
            set { _ByteArray = value; }
        }
    }

    /// <summary>
    /// Bytes read from an area; multi-byte values are stored least significant byte first, as on
    /// the board.
    /// </summary>
    public class MPUSBReadAreaResult : MPUSBAreaBytes
    {
        private bool _Successful;

        public int NOfBytes
        {
            get { return _ByteArray.Length; }
        }

        public bool Successful
        {
            get { return _Successful; }
            set { _Successful = value; }
        }

        public int GetIntFromSubByteArray(int pStart, int pNOfBytes)
        {
            int vValue = 0;
            for (int i = pNOfBytes - 1; i >= 0; i--)
                vValue = (vValue << 8) | _ByteArray[pStart + i];
            return vValue;
        }
    }

    /// <summary>
    /// Bytes to write to an area; NOfBytes resizes the byte array.
    /// </summary>
    public class MPUSBWriteAreaArgs : MPUSBAreaBytes
    {
        public MPUSBWriteAreaArgs() { }

        public MPUSBWriteAreaArgs(int pStartingAddress, int pNOfBytes)
        {
            _StartingAddress = pStartingAddress;
            _ByteArray = new byte[pNOfBytes];
        }

        public int NOfBytes
        {
            get { return _ByteArray.Length; }
            set { Array.Resize(ref _ByteArray, value); }
        }

        public void SetIntInSubByteArray(int pValue, int pStart, int pNOfBytes)
        {
            for (int i = 0; i < pNOfBytes; i++)
                _ByteArray[pStart + i] = (byte)(pValue >> (8 * i));
        }
    }
}
