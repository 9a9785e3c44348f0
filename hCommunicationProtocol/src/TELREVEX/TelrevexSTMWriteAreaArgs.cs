/*
 * Holds an area of board memory as a byte buffer and supplies what the packet code needs.
 * GetPacketAreaElements cuts packet pIndex out of the buffer, and the Get/Set helpers read and
 * write little-endian integers at any offset. Every typed getter goes through GetValue and every
 * setter through SetValue, so they differ only in the cast. TelrevexSTMReadAreaResult adds the
 * outcome of a read and grows its buffer as replies arrive.
 */
using System;
using System.Linq;

namespace hCommunicationProtocol.TELREVEX
{
    #region TelrevexSTMWriteAreaArgs
    /// <summary>
    /// An area of board memory with its bytes. Values inside the area are little-endian, as the
    /// board stores them.
    /// </summary>
    public class TelrevexSTMWriteAreaArgs : TelrevexSTMAreaAddressDefinition
    {
        public TelrevexSTMWriteAreaArgs() { }

        /// <summary>
        /// The buffer starts zero-filled at the area's size.
        /// </summary>
        public TelrevexSTMWriteAreaArgs(int pStartingAddress, int pNOfBytes) : this(pStartingAddress, pNOfBytes, new byte[pNOfBytes]) { }

        public TelrevexSTMWriteAreaArgs(int pStartingAddress, int pNOfBytes, byte[] pByteArray) : base(pStartingAddress, pNOfBytes)
        {
            // The array is kept by reference, so the setters write into the caller's array.
            ByteArray = pByteArray;
        }

        public byte[] ByteArray { get; set; }

        /// <summary>
        /// The address and bytes of packet pIndex of pSendPacketCount.
        /// </summary>
        public TelrevexSTMAreaPacketElements GetPacketAreaElements(int pSendPacketCount, int pIndex)
        {
            TelrevexSTMAreaPacketElements l_Ret = new TelrevexSTMAreaPacketElements();
            l_Ret.Address = GetPacketAreaAddressDefinition(pIndex, pSendPacketCount);
            // Data start at pIndex * 56 in the buffer, so packet 0 takes bytes 0-55 and packet 2
            // starts at 112; the byte count comes from the address definition of that packet.
            l_Ret.Data = GetSubByteArray(pIndex * TelrevexSTMSendPacketArgs.MaxDataBytes, l_Ret.Address.SAETNOfBytes);
            return l_Ret;
        }

        public byte[] GetSubByteArray(int pStart, int pNOfBytes)
        {
            byte[] l_Ret = new byte[pNOfBytes];
            // Array.Copy throws when the range runs past the end of ByteArray.
            Array.Copy(ByteArray, pStart, l_Ret, 0, pNOfBytes);
            return l_Ret;
        }

        public int GetIntFromSubByteArray(int pStart, int pNOfBytes)
        {
            // The cast keeps the low bits, so the sign only comes back when pNOfBytes matches the
            // type: bytes FF FF read as 65535 here but as -1 through GetInt16FromSubByteArray.
            return (int)GetValue(pStart, pNOfBytes);
        }

        public Int16 GetInt16FromSubByteArray(int pStart, int pNOfBytes)
        {
            return (Int16)GetValue(pStart, pNOfBytes);
        }

        public UInt32 GetUIntFromSubByteArray(int pStart, int pNOfBytes)
        {
            return (UInt32)GetValue(pStart, pNOfBytes);
        }

        public void SetIntInSubByteArray(long pValue, int pStart, int pNOfBytes)
        {
            // A negative value is stored in two's complement, so -1 in 2 bytes becomes FF FF.
            SetValue(pValue, pStart, pNOfBytes);
        }

        public void SetInt16InSubByteArray(long pValue, int pStart, int pNOfBytes)
        {
            SetValue(pValue, pStart, pNOfBytes);
        }

        public void SetUIntInSubByteArray(long pValue, int pStart, int pNOfBytes)
        {
            SetValue(pValue, pStart, pNOfBytes);
        }

        private ulong GetValue(int pStart, int pNOfBytes)
        {
            ulong l_Ret = 0;
            // Walking from the last byte down makes the first byte the lowest, so bytes 34 12 give
            // 0x1234.
            for (int i = pNOfBytes - 1; i >= 0; i--)
            {
                l_Ret = (l_Ret << 8) | ByteArray[pStart + i];
            }
            return l_Ret;
        }

        private void SetValue(long pValue, int pStart, int pNOfBytes)
        {
            for (int i = 0; i < pNOfBytes; i++)
            {
                // Bits above pNOfBytes are dropped, so 0x12345 in 2 bytes is stored as 45 23.
                ByteArray[pStart + i] = (byte)(pValue >> (8 * i));
            }
        }
    }
    #endregion

    #region TelrevexSTMReadAreaResult
    /// <summary>
    /// An area read from the board, with the outcome of the read.
    /// </summary>
    public class TelrevexSTMReadAreaResult : TelrevexSTMWriteAreaArgs
    {
        public TelrevexSTMReadAreaResult() { }

        public TelrevexSTMReadAreaResult(int pStartingAddress, int pNOfBytes) : base(pStartingAddress, pNOfBytes) { }

        public TelrevexSTMReadAreaResult(int pStartingAddress, int pNOfBytes, byte[] pByteArray) : base(pStartingAddress, pNOfBytes, pByteArray) { }

        /// <summary>
        /// Undefined until set, so Successful is false for a result that was never filled in.
        /// </summary>
        public E_TelrevexSTMErrorCodes ErrorCode { get; set; } = E_TelrevexSTMErrorCodes.Undefined;

        public bool Successful
        {
            get { return ErrorCode == E_TelrevexSTMErrorCodes.NormalCompletation; }
        }

        /// <summary>
        /// Appends the bytes to the area, which grows by their count.
        /// </summary>
        public void AddByteArray(byte[] pByteArray)
        {
            // A null buffer, as left by the parameterless constructor, counts as empty;
            // SAETNOfBytes follows the new length, so 56 bytes and then 8 give 64.
            ByteArray = (ByteArray ?? new byte[0]).Concat(pByteArray).ToArray();
            SAETNOfBytes = ByteArray.Length;
        }
    }
    #endregion
}
