/*
 * Talks to the board over USB. OpenInstance opens an out pipe and an in pipe for one device index.
 * SendPacket, under a lock, writes one 64-byte request and reads one reply. ReadArea and WriteArea
 * split an area into chunks of at most MaxDataLenght bytes, send each chunk as a READ or WRITE
 * packet built by AreaPacket, and stop at the first failed chunk. ProgramDevice parses an Intel
 * HEX file and sends its data records as PROGRAM packets. A device must be opened before any
 * transfer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace HERO_MPUSBDrv
{
    /// <summary>
    /// Driver of a TELREVEX board on USB through the board's native USB library (mpusbapi.dll):
    /// each request is one packet on the out pipe and the answer one packet on the in pipe.
    /// Instance is the 0-based index of the device among those attached.
    /// </summary>
    public class MPUSBDrv
    {
        #region Native USB library...
        /// <summary>
        /// These native entry points use the cdecl convention, and their strings are marshalled as
        /// ANSI, the DllImport default.
        /// </summary>
        [DllImport("mpusbapi.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint _MPUSBGetDeviceCount(string pVID_PID);

        [DllImport("mpusbapi.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr _MPUSBOpen(uint pInstance, string pVID_PID, string pEP, uint pDir, uint pReserved);

        [DllImport("mpusbapi.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint _MPUSBWrite(IntPtr pHandle, byte[] pData, uint pLength, ref uint pSentLength, uint pMilliseconds);

        [DllImport("mpusbapi.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint _MPUSBRead(IntPtr pHandle, byte[] pData, uint pLength, ref uint pReceivedLength, uint pMilliseconds);

        [DllImport("mpusbapi.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool _MPUSBClose(IntPtr pHandle);

        /// <summary>
        /// IsOpened and Close treat a pipe holding this value as not open.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        #endregion

        #region Protected & private variables...
        /// <summary>
        /// Open uses this index, and OpenInstance overwrites it even when opening fails.
        /// </summary>
        protected int _Instance = 0;
        /// <summary>
        /// The board stores multi-byte values least significant byte first.
        /// </summary>
        protected bool _IsDeviceLittleEndian = true;
        /// <summary>
        /// Both pipes start closed, and Close resets them to this value.
        /// </summary>
        private IntPtr _OutPipe = INVALID_HANDLE_VALUE;
        private IntPtr _InPipe = INVALID_HANDLE_VALUE;
        /// <summary>
        /// The lock keeps one request's write and read from interleaving with another thread's in
        /// SendPacket.
        /// </summary>
        private readonly object _Lock = new object();
        #endregion

        #region Properties...
        public int Instance
        {
            get { return _Instance; }
            set { _Instance = value; }
        }

        /// <summary>
        /// This is true only when both pipes are open.
        /// </summary>
        public bool IsOpened
        {
            get { return _OutPipe != INVALID_HANDLE_VALUE && _InPipe != INVALID_HANDLE_VALUE; }
        }
        #endregion

        #region Connection...
        public int GetDeviceCount()
        {
            // This counts the attached devices with the board's VID and PID. Valid instance
            // indexes run from 0 to that count minus 1.
            return (int)_MPUSBGetDeviceCount(MPUSBConstants.VID_PID);
        }

        public bool OpenInstance(int pInstance)
        {
            // Any pipes already open are closed first, so reopening does not leave old handles
            // behind.
            Close();
            _Instance = pInstance;
            // A negative index leaves the device closed, though Instance still stores it.
            if (pInstance < 0)
                return false;

            _OutPipe = _MPUSBOpen((uint)pInstance, MPUSBConstants.VID_PID, MPUSBConstants.OUT_PIPE, MPUSBConstants.MP_WRITE, 0);
            _InPipe = _MPUSBOpen((uint)pInstance, MPUSBConstants.VID_PID, MPUSBConstants.IN_PIPE, MPUSBConstants.MP_READ, 0);
            // If only one pipe opened, it is closed as well, so the driver never holds half a
            // connection.
            if (!IsOpened)
                Close();
            return IsOpened;
        }

        public bool Open()
        {
            return OpenInstance(_Instance);
        }

        /// <summary>
        /// This always returns true, and on a closed driver it does nothing.
        /// </summary>
        public bool Close()
        {
            if (_OutPipe != INVALID_HANDLE_VALUE)
                _MPUSBClose(_OutPipe);
            if (_InPipe != INVALID_HANDLE_VALUE)
                _MPUSBClose(_InPipe);
            _OutPipe = INVALID_HANDLE_VALUE;
            _InPipe = INVALID_HANDLE_VALUE;
            return true;
        }
        #endregion

        #region Packets and areas...
        /// <summary>
        /// A closed device or a failed transfer gives a result with Successful false.
        /// </summary>
        public MPUSBSendPacketResult SendPacket(MPUSBSendPacketArgs pArgs)
        {
            lock (_Lock)
            {
                if (!IsOpened)
                    return new MPUSBSendPacketResult();

                // ToPacket throws for a DataLenght outside 0 to MaxDataLenght, before anything is
                // written to the board.
                byte[] vPacket = pArgs.ToPacket();
                uint vSent = 0;
                // A write that reports success but sends fewer than 64 bytes also counts as a
                // failure.
                if (_MPUSBWrite(_OutPipe, vPacket, (uint)vPacket.Length, ref vSent, MPUSBConstants.TimeOutMSec) == 0 ||
                    vSent != vPacket.Length)
                    return new MPUSBSendPacketResult();

                // The buffer holds one full packet and is trimmed to what the board sent, so the
                // result checks the real reply length.
                byte[] vReply = new byte[MPUSBConstants.PacketSize];
                uint vReceived = 0;
                if (_MPUSBRead(_InPipe, vReply, (uint)vReply.Length, ref vReceived, MPUSBConstants.TimeOutMSec) == 0)
                    return new MPUSBSendPacketResult();

                Array.Resize(ref vReply, (int)vReceived);
                // The result decides success by comparing the reply's header with the request.
                return new MPUSBSendPacketResult(pArgs, vReply);
            }
        }

        /// <summary>
        /// Reads the area in packets of at most MaxDataLenght bytes.
        /// </summary>
        public MPUSBReadAreaResult ReadArea(MPUSBReadAreaArgs pArgs)
        {
            MPUSBReadAreaResult vResult = new MPUSBReadAreaResult();
            vResult.StartingAddress = pArgs.StartingAddress;
            vResult.ByteArray = new byte[pArgs.NOfBytes];
            vResult.Successful = true;

            // Take 130 bytes from 0x1000 with MaxDataLenght 59: chunks of 59 bytes at 0x1000, 59
            // at 0x103B and 12 at 0x1076. A zero-length area sends nothing and stays successful.
            for (int vDone = 0; vDone < pArgs.NOfBytes && vResult.Successful; vDone += MPUSBConstants.MaxDataLenght)
            {
                MPUSBSendPacketResult vPacket = SendPacket(
                    AreaPacket(E_MPUSBCmd.READ, pArgs.StartingAddress + vDone, Math.Min(MPUSBConstants.MaxDataLenght, pArgs.NOfBytes - vDone)));
                // A failed chunk ends the loop, and the later bytes of ByteArray stay zero.
                vResult.Successful = vPacket.Successful;
                // The result has already matched DataLenght to the requested length, so the copy
                // fills exactly this chunk's slice.
                if (vPacket.Successful)
                    Array.Copy(vPacket.Data, 0, vResult.ByteArray, vDone, vPacket.DataLenght);
            }
            return vResult;
        }

        /// <summary>
        /// Writes the area in packets of at most MaxDataLenght bytes.
        /// </summary>
        public bool WriteArea(MPUSBWriteAreaArgs pArgs)
        {
            bool vRet = true;
            // The loop stops at the first refused chunk, and chunks sent before it are not undone.
            for (int vDone = 0; vDone < pArgs.NOfBytes && vRet; vDone += MPUSBConstants.MaxDataLenght)
            {
                int vLenght = Math.Min(MPUSBConstants.MaxDataLenght, pArgs.NOfBytes - vDone);
                MPUSBSendPacketArgs vPacket = AreaPacket(E_MPUSBCmd.WRITE, pArgs.StartingAddress + vDone, vLenght);
                // Each packet gets its own copy of its slice of the caller's bytes.
                vPacket.RightLenghtDataArray = new byte[vLenght];
                Array.Copy(pArgs.ByteArray, vDone, vPacket.RightLenghtDataArray, 0, vLenght);
                vRet = SendPacket(vPacket).Successful;
            }
            return vRet;
        }

        private static MPUSBSendPacketArgs AreaPacket(E_MPUSBCmd pCommand, int pAddress, int pLenght)
        {
            MPUSBSendPacketArgs vPacket = new MPUSBSendPacketArgs();
            vPacket.Command = pCommand;
            // The address is split into a 16-bit part (bytes L and H) and an upper byte U. For
            // 0x012345, Address is 0x2345 and AddressU is 0x01, and bits above 24 are dropped.
            vPacket.Address = pAddress & 0xFFFF;
            vPacket.AddressU = (byte)((pAddress >> 16) & 0xFF);
            vPacket.DataLenght = pLenght;
            return vPacket;
        }

        /// <summary>
        /// Asks the board to copy its working memory to its EEPROM.
        /// </summary>
        public bool SaveOnEEProm()
        {
            // This sends a header-only packet with DataLenght 0 and address 0. Success requires
            // the board to echo that header.
            MPUSBSendPacketArgs vPacket = new MPUSBSendPacketArgs();
            vPacket.Command = E_MPUSBCmd.SAVE_EEPROM;
            return SendPacket(vPacket).Successful;
        }
        #endregion

        #region Firmware...
        /// <summary>
        /// Asks the user to turn the dispenser off, programs it, and asks to turn it on again; an
        /// empty message is not shown.
        /// </summary>
        public bool ProgramDevice(string pHexFileFullPath, string pTurnOffDispenserMessage,
            string pTurnOnDispenserMessage, string pMessageTitle)
        {
            // The file check comes before the first message, so a missing file never shows a
            // prompt.
            if (!File.Exists(pHexFileFullPath))
                throw new FileNotFoundException("Firmware file not found", pHexFileFullPath);
            if (!string.IsNullOrEmpty(pTurnOffDispenserMessage))
                MessageBox.Show(pTurnOffDispenserMessage, pMessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            // The turn-on message appears whether programming succeeded or not, but an exception
            // thrown here skips it.
            bool vRet = ProgramDevice(pHexFileFullPath);
            if (!string.IsNullOrEmpty(pTurnOnDispenserMessage))
                MessageBox.Show(pTurnOnDispenserMessage, pMessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return vRet;
        }

        /// <summary>
        /// Sends the data records of an Intel HEX file to the board's program memory. A missing
        /// file or a closed device throws; a bad record or a refused packet gives false.
        /// </summary>
        public bool ProgramDevice(string pHexFileFullPath)
        {
            if (!File.Exists(pHexFileFullPath))
                throw new FileNotFoundException("Firmware file not found", pHexFileFullPath);
            if (!IsOpened)
                throw new InvalidOperationException("No TELREVEX USB device is open");

            // This holds the upper 16 address bits, set by type 04 records and applied to every
            // data record after them.
            int vUpperAddress = 0;
            foreach (string vLine in File.ReadAllLines(pHexFileFullPath))
            {
                string vRecord = vLine.Trim();
                if (vRecord.Length == 0)
                    continue;
                // A record is ':' followed by an even number of hex digits forming at least five
                // bytes: length, address H and L, type, and checksum. Such text always has odd
                // length of at least 11.
                if (vRecord[0] != ':' || vRecord.Length < 11 || vRecord.Length % 2 == 0)
                    return false;

                byte[] vBytes = new byte[(vRecord.Length - 1) / 2];
                byte vSum = 0;
                for (int i = 0; i < vBytes.Length; i++)
                {
                    // A non-hex digit makes byte.Parse throw FormatException out of this method
                    // rather than return false.
                    vBytes[i] = byte.Parse(vRecord.Substring(1 + 2 * i, 2), NumberStyles.HexNumber);
                    vSum += vBytes[i];
                }
                // All bytes, checksum included, must sum to zero modulo 256, and the length byte
                // must equal the number of data bytes present. In :020000040001F9, the bytes
                // 02+04+01+F9 sum to 0x100, which is 0, and the length byte 2 matches the two data
                // bytes.
                if (vSum != 0 || vBytes[0] != vBytes.Length - 5)
                    return false;

                int vAddress = (vUpperAddress << 16) | (vBytes[1] << 8) | vBytes[2];
                // Record types other than 00, 01 and 04 are ignored.
                switch (vBytes[3])
                {
                    case 0x00:
                        // A data record holds up to 255 bytes starting at byte 4, so it may need
                        // several PROGRAM packets.
                        for (int vDone = 0; vDone < vBytes[0]; vDone += MPUSBConstants.MaxDataLenght)
                        {
                            int vLenght = Math.Min(MPUSBConstants.MaxDataLenght, vBytes[0] - vDone);
                            MPUSBSendPacketArgs vPacket = AreaPacket(E_MPUSBCmd.PROGRAM, vAddress + vDone, vLenght);
                            vPacket.RightLenghtDataArray = new byte[vLenght];
                            Array.Copy(vBytes, 4 + vDone, vPacket.RightLenghtDataArray, 0, vLenght);
                            if (!SendPacket(vPacket).Successful)
                                return false;
                        }
                        break;
                    // The end-of-file record finishes with success, and any lines after it are
                    // never read.
                    case 0x01:
                        return true;
                    case 0x04:
                        // After :020000040001F9 the upper part is 0x0001, so a later data record
                        // at 0x0010 goes to 0x10010.
                        vUpperAddress = (vBytes[4] << 8) | vBytes[5];
                        break;
                }
            }
            // A file with no end record still counts as success once every line has been sent.
            return true;
        }
        #endregion
    }
}
