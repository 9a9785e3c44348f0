// Stand-in for the TELREVEX STM board: the device that the TelrevexSTM protocol (007) talks to over
// TCP and serial. It keeps a RAM byte map and an EEPROM copy and answers every frame from them.
// Frame (both ways, 64 bytes): 0 command, 1 error code, 2-3 address (low first), 4 length,
// 5 unused, 6-61 data, 62-63 CRC16 (0xA001, start 0xFFFF, low first) of bytes 0-61.
// What the board does as a dispenser (OnRamWritten, called after every WRITE_RAM) is in Dispenser.cs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TelrevexBoardStandIn
{
    public partial class TelrevexBoard : IDisposable
    {
        public const int FrameLength = 64, DataOffset = 6, MaxData = 56, CrcOffset = 62;
        public const byte READ_VERSION = 0x00, READ_RAM = 0x10, WRITE_RAM = 0x20, SAVE_DATA = 0x30, BOOT_EN = 0x40,
            WRITE_CAN = 0x50, READ_CAN = 0x60, FPGA_CMD = 0x70, FPGA_DATA = 0x71, RESET_BOARD = 0xFF;
        public const byte Ok = 0, CRCError = 1, UnrecognizedCommand = 2, DataFormatError = 3;

        public readonly object Sync = new object();
        public byte[] Ram = new byte[4096];
        public byte[] EEProm = new byte[4096];

        // Version area: SW major/minor, PCB revision, HW major/minor, board type (1 sequential,
        // 2 simultaneous), MAC, FPGA revision (bit 15 user image, low 14 bits the number).
        public byte SWMajor = 0, SWMinor = 16, PCBRevision = 2, HWMajor = 1, HWMinor = 0, BoardType = 2;
        public byte[] MacAddress = { 0x02, 0x00, 0x5E, 0x10, 0x20, 0x30 };
        public ushort FPGARevision = 7;
        /// <summary>The FPGA revision reads 0 until this long after start or reset.</summary>
        public int FpgaBootMSec = 0;
        private DateTime _BootTime = DateTime.Now;

        public List<byte> SavedSections = new List<byte>();
        public bool BootloaderEnabled;
        public int ResetCount;
        public int RequestCount;
        /// <summary>The next this many requests get no answer.</summary>
        public int MuteNextRequests;
        /// <summary>The next this many replies carry address + 1.</summary>
        public int WrongEchoNextReplies;

        // CAN: per device (0-9) the last command payload and the queue of status messages
        // (5 id bytes + 8 payload bytes) waiting to be read.
        public Dictionary<int, Queue<byte[]>> CanOutbox = new Dictionary<int, Queue<byte[]>>();
        public List<byte[]> CanSent = new List<byte[]>();

        // FPGA: the user image written page by page.
        public bool FpgaUpdating;
        public byte[] FpgaPageBuffer = new byte[256];
        public SortedDictionary<int, byte[]> FpgaUserImage = new SortedDictionary<int, byte[]>();

        private TcpListener _Listener;
        private Process _Socat;
        private FileStream _Serial;
        private volatile bool _Stopped;
        private readonly List<Thread> _Threads = new List<Thread>();

        #region transports
        /// <summary>Listens on 127.0.0.1; port 0 takes a free one. Returns the port.</summary>
        public int StartTcp(int pPort)
        {
            _Listener = new TcpListener(IPAddress.Loopback, pPort);
            _Listener.Start();
            Run(() =>
            {
                while (!_Stopped)
                {
                    TcpClient l_Client;
                    try { l_Client = _Listener.AcceptTcpClient(); }
                    catch { return; }
                    Run(() => Serve(l_Client.GetStream(), l_Client));
                }
            });
            return ((IPEndPoint)_Listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Makes a socat pty pair in pDir and serves one end. Returns the other end's path, for the
        /// code's serial port setting.
        /// </summary>
        public string StartSerial(string pDir)
        {
            Directory.CreateDirectory(pDir);
            string l_Board = Path.Combine(pDir, "board"), l_Code = Path.Combine(pDir, "code");
            _Socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={l_Board} pty,raw,echo=0,link={l_Code}") { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(l_Board) && File.Exists(l_Code)); i++) Thread.Sleep(50);
            Thread.Sleep(100);
            _Serial = new FileStream(l_Board, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            Run(() => Serve(_Serial, null));
            return l_Code;
        }

        private void Run(ThreadStart pStart)
        {
            Thread l_T = new Thread(pStart) { IsBackground = true };
            lock (_Threads) _Threads.Add(l_T);
            l_T.Start();
        }

        private void Serve(Stream pStream, IDisposable pOwner)
        {
            byte[] l_Frame = new byte[FrameLength];
            int l_Got = 0;
            try
            {
                while (!_Stopped)
                {
                    int n = pStream.Read(l_Frame, l_Got, FrameLength - l_Got);
                    if (n <= 0) break;
                    l_Got += n;
                    if (l_Got < FrameLength) continue;
                    l_Got = 0;
                    byte[] l_Reply = Answer(l_Frame);
                    if (l_Reply != null)
                    {
                        pStream.Write(l_Reply, 0, l_Reply.Length);
                        pStream.Flush();
                    }
                }
            }
            catch { }
            if (pOwner != null) pOwner.Dispose();
        }

        public void Dispose()
        {
            _Stopped = true;
            try { _Listener?.Stop(); } catch { }
            try { if (_Socat != null && !_Socat.HasExited) _Socat.Kill(); } catch { }
            try { _Serial?.Dispose(); } catch { }
        }
        #endregion

        #region frames
        public static ushort Crc16(byte[] pBytes, int pCount)
        {
            ushort l_Crc = 0xFFFF;
            for (int i = 0; i < pCount; i++)
            {
                l_Crc ^= pBytes[i];
                for (int b = 0; b < 8; b++)
                    l_Crc = (ushort)((l_Crc & 1) != 0 ? (l_Crc >> 1) ^ 0xA001 : l_Crc >> 1);
            }
            return l_Crc;
        }

        /// <summary>Answers one request frame; null when the board stays silent.</summary>
        public byte[] Answer(byte[] pRequest)
        {
            lock (Sync)
            {
                RequestCount++;
                if (MuteNextRequests > 0) { MuteNextRequests--; return null; }
                byte l_Cmd = pRequest[0];
                ushort l_Address = (ushort)(pRequest[2] | (pRequest[3] << 8));
                byte l_Length = pRequest[4];
                List<byte> l_ReplyData = new List<byte>();
                byte l_ReplyLength = l_Length;
                byte l_Error;
                if (Crc16(pRequest, CrcOffset) != (ushort)(pRequest[CrcOffset] | (pRequest[CrcOffset + 1] << 8)))
                    l_Error = CRCError;
                else if (l_Length > MaxData)
                    l_Error = DataFormatError;
                else
                {
                    byte[] l_Data = new byte[l_Length];
                    Array.Copy(pRequest, DataOffset, l_Data, 0, l_Length);
                    l_Error = OnCommand(l_Cmd, l_Address, l_Data, l_ReplyData, ref l_ReplyLength);
                }
                if (WrongEchoNextReplies > 0) { WrongEchoNextReplies--; l_Address++; }
                byte[] l_Reply = new byte[FrameLength];
                l_Reply[0] = l_Cmd;
                l_Reply[1] = l_Error;
                l_Reply[2] = (byte)l_Address;
                l_Reply[3] = (byte)(l_Address >> 8);
                l_Reply[4] = l_ReplyLength;
                l_ReplyData.Take(MaxData).ToArray().CopyTo(l_Reply, DataOffset);
                ushort l_Crc = Crc16(l_Reply, CrcOffset);
                l_Reply[CrcOffset] = (byte)l_Crc;
                l_Reply[CrcOffset + 1] = (byte)(l_Crc >> 8);
                return l_Reply;
            }
        }

        /// <summary>
        /// Carries out one command. pReplyData receives the reply's data, pReplyLength its length
        /// (the request's length unless changed). Returns the error code for the reply.
        /// </summary>
        protected virtual byte OnCommand(byte pCmd, ushort pAddress, byte[] pData, List<byte> pReplyData, ref byte pReplyLength)
        {
            switch (pCmd)
            {
                case READ_VERSION:
                    {
                        byte[] l_Version = GetVersionArea();
                        if (pAddress + pData.Length > l_Version.Length) return DataFormatError;
                        pReplyData.AddRange(l_Version.Skip(pAddress).Take(pData.Length));
                        return Ok;
                    }
                case READ_RAM:
                    if (pAddress + pData.Length > Ram.Length) return DataFormatError;
                    pReplyData.AddRange(Ram.Skip(pAddress).Take(pData.Length));
                    return Ok;
                case WRITE_RAM:
                    if (pAddress + pData.Length > Ram.Length) return DataFormatError;
                    Array.Copy(pData, 0, Ram, pAddress, pData.Length);
                    OnRamWritten(pAddress, pData.Length);
                    return Ok;
                case SAVE_DATA:
                    if (pData.Length < 1 || pData[0] < 1 || pData[0] > 7) return DataFormatError;
                    Array.Copy(Ram, EEProm, Ram.Length);
                    SavedSections.Add(pData[0]);
                    return Ok;
                case BOOT_EN:
                    BootloaderEnabled = true;
                    return Ok;
                case RESET_BOARD:
                    Array.Copy(EEProm, Ram, Ram.Length);
                    BootloaderEnabled = false;
                    ResetCount++;
                    _BootTime = DateTime.Now;
                    return Ok;
                case WRITE_CAN:
                    return OnWriteCan(pData, pReplyData, ref pReplyLength);
                case READ_CAN:
                    return OnReadCan(pData, pReplyData, ref pReplyLength);
                case FPGA_CMD:
                    return OnFpgaCommand(pData, pReplyData, ref pReplyLength);
                case FPGA_DATA:
                    if (pAddress * 56 + pData.Length > FpgaPageBuffer.Length) return DataFormatError;
                    Array.Copy(pData, 0, FpgaPageBuffer, pAddress * 56, pData.Length);
                    return Ok;
                default:
                    return UnrecognizedCommand;
            }
        }

        public byte[] GetVersionArea()
        {
            ushort l_Fpga = (DateTime.Now - _BootTime).TotalMilliseconds < FpgaBootMSec ? (ushort)(FPGARevision & 0xC000) : FPGARevision;
            return new byte[] { SWMajor, SWMinor, PCBRevision, HWMajor, HWMinor, BoardType }
                .Concat(MacAddress).Concat(new[] { (byte)l_Fpga, (byte)(l_Fpga >> 8) }).ToArray();
        }
        #endregion

        #region CAN and FPGA
        // CAN id: 4 bytes little-endian (bits 0-3 device, 4-9 message type, 10 command category)
        // and a length byte. A device keeps the payload of each command it gets and answers it with
        // a status message of the same type carrying that payload.
        private byte OnWriteCan(byte[] pData, List<byte> pReplyData, ref byte pReplyLength)
        {
            if (pData.Length < 5) return DataFormatError;
            int l_Id = BitConverter.ToInt32(pData, 0);
            int l_Device = l_Id & 15, l_Type = (l_Id >> 4) & 63;
            byte l_Len = pData[4];
            if (l_Device > 9 || pData.Length < 5 + l_Len) return DataFormatError;
            byte[] l_Payload = new byte[8];
            Array.Copy(pData, 5, l_Payload, 0, Math.Min(8, (int)l_Len));
            CanSent.Add(pData.ToArray());
            if (!CanOutbox.ContainsKey(l_Device)) CanOutbox[l_Device] = new Queue<byte[]>();
            CanOutbox[l_Device].Enqueue(BitConverter.GetBytes(l_Device + (l_Type << 4)).Concat(new byte[] { 8 }).Concat(l_Payload).ToArray());
            pReplyData.AddRange(pData.Take(5));
            pReplyLength = 5;
            return Ok;
        }

        // READ_CAN: data byte 0 is 0 for the ready flags (one bit a device) or 1 followed by device
        // indices for their oldest waiting messages.
        private byte OnReadCan(byte[] pData, List<byte> pReplyData, ref byte pReplyLength)
        {
            byte l_Sub = pData.Length > 0 ? pData[0] : (byte)0;
            pReplyData.Add(l_Sub);
            if (l_Sub == 0)
            {
                int l_Flags = 0;
                foreach (var l_Item in CanOutbox)
                    if (l_Item.Value.Count > 0) l_Flags |= 1 << l_Item.Key;
                pReplyData.Add((byte)l_Flags);
                pReplyData.Add((byte)(l_Flags >> 8));
            }
            else if (l_Sub == 1)
            {
                foreach (byte l_Device in pData.Skip(1))
                    if (CanOutbox.ContainsKey(l_Device) && CanOutbox[l_Device].Count > 0)
                        pReplyData.AddRange(CanOutbox[l_Device].Dequeue());
            }
            else return DataFormatError;
            pReplyLength = (byte)pReplyData.Count;
            return Ok;
        }

        // FPGA_CMD: data byte 0 the command (1 request update, 2 erase user image, 3 check busy,
        // 4 write page, with the page index in bytes 1-2, 5 re-init); the reply is the command and
        // an ack byte (1 done, 0 refused).
        private byte OnFpgaCommand(byte[] pData, List<byte> pReplyData, ref byte pReplyLength)
        {
            if (pData.Length < 1) return DataFormatError;
            bool l_Ack = true;
            switch (pData[0])
            {
                case 1: FpgaUpdating = true; break;
                case 2: l_Ack = FpgaUpdating; if (l_Ack) FpgaUserImage.Clear(); break;
                case 3: break;
                case 4:
                    l_Ack = FpgaUpdating && pData.Length >= 3;
                    if (l_Ack)
                    {
                        FpgaUserImage[pData[1] | (pData[2] << 8)] = FpgaPageBuffer.ToArray();
                        FpgaPageBuffer = new byte[256];
                    }
                    break;
                case 5:
                    l_Ack = FpgaUpdating;
                    if (l_Ack) { FpgaUpdating = false; FPGARevision |= 0x8000; _BootTime = DateTime.Now; }
                    break;
                default: return DataFormatError;
            }
            pReplyData.Add(pData[0]);
            pReplyData.Add(l_Ack ? (byte)1 : (byte)0);
            pReplyLength = 2;
            return Ok;
        }
        #endregion
    }
}
