/*
 * Tests serial framing, dispenser formula control, canister and calibration persistence, purge
 * alarms and two settings forms. FrameSlave runs two threads per link: a reader pushes incoming
 * bytes into a blocking queue, and a server assembles frames from that queue, checks address and
 * frame check, and answers from its register memory. The SerialMasterDrv tests reach it over a
 * socat pty pair or loopback TCP. TestDispenser supplies the device half for tests that need no
 * board; those tests share one temporary data folder per test-class instance, deleted in Dispose.
 * The form tests arm a polling timer before opening a modal dialog, so the timer can act on the
 * dialog once it is visible.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using TelbeLia;
using hDispenserInterfaces;
using VelvoVex;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// Stand-in for a slave board on a SerialMasterDrv link (test helper): it listens on one end
    /// of a socat pty pair or on 127.0.0.1 TCP, checks the frame check of each request with its own
    /// CRC code, and answers from a 256-byte register memory: [start][addr]['W' reg value] writes,
    /// [start][addr]['R' reg 0] reads; the reply is [start][addr][cmd reg value][check].
    /// </summary>
    sealed class FrameSlave : IDisposable
    {
        /// <summary>
        /// Frame start byte, written by the master via MsgStart and by every reply; Serve discards
        /// input bytes until one of these opens a frame.
        /// </summary>
        public const byte Start = 0x02;
        private readonly E_CrcType _Crc;
        private readonly E_SPMessageStringMode _Mode;
        private readonly byte _Address;
        /// <summary>
        /// Register memory indexed by the one-byte register field, so any register value 0..255 is
        /// in range.
        /// </summary>
        private readonly byte[] _Memory = new byte[256];
        /// <summary>
        /// Hand-off between the reader thread in Run and the Serve thread; Serve's 100 ms TryTake
        /// timeout on it is what detects silence between frames.
        /// </summary>
        private readonly BlockingCollection<byte> _In = new BlockingCollection<byte>();
        /// <summary>
        /// Read side of the link; on TCP it is the same NetworkStream as _Out.
        /// </summary>
        private Stream _Stream;
        private Stream _Out;
        private Process _Socat;
        private TcpListener _Listener;
        /// <summary>
        /// Volatile so the reader and Serve threads see Dispose's stop request without locking.
        /// </summary>
        private volatile bool _Stop;
        /// <summary>
        /// Private temporary folder holding the socat pty links; Dispose deletes it.
        /// </summary>
        private readonly string _Dir;

        /// <summary>Requests to swallow without answering (set by a test to force a retry).</summary>
        public int DropNextRequests;
        /// <summary>When set, the check bytes of every reply are spoiled.</summary>
        public bool SpoilReplyCheck;
        /// <summary>
        /// Counts frames that passed the check and address test, including ones later dropped by
        /// DropNextRequests.
        /// </summary>
        public int RequestsSeen;

        /// <summary>
        /// Path of the pty end that SerialMasterDrv opens; set only by OnPty.
        /// </summary>
        public string MasterPort { get; private set; }
        /// <summary>
        /// Ephemeral loopback port picked by the listener; set only by OnTcp.
        /// </summary>
        public int TcpPort { get; private set; }

        /// <summary>
        /// Read-only view of the register memory so tests can assert what a write stored.
        /// </summary>
        public byte this[int pReg] { get { return _Memory[pReg]; } }

        private FrameSlave(E_CrcType pCrc, byte pAddress, E_SPMessageStringMode pMode = E_SPMessageStringMode.HexView)
        {
            _Crc = pCrc;
            _Mode = pMode;
            _Address = pAddress;
            _Dir = Path.Combine(Path.GetTempPath(), "vvslave" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Dir);
        }

        /// <summary>
        /// Starts socat linking two raw, non-echoing ptys, waits up to 100 polls of 50 ms (5 s) for
        /// both links to appear, then opens the slave end and starts serving.
        /// </summary>
        public static FrameSlave OnPty(E_CrcType pCrc, byte pAddress, E_SPMessageStringMode pMode = E_SPMessageStringMode.HexView)
        {
            FrameSlave s = new FrameSlave(pCrc, pAddress, pMode);
            string m = Path.Combine(s._Dir, "master"), sl = Path.Combine(s._Dir, "slave");
            s._Socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + m + " pty,raw,echo=0,link=" + sl) { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(m) && File.Exists(sl)); i++) Thread.Sleep(50);
            // The master end is only reported here; the master driver opens it itself.
            s.MasterPort = m;
            // One stream reads while the other writes: a FileStream is not used from two threads.
            s._Stream = new FileStream(sl, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            // Buffer size 1 keeps writes and reads unbuffered so each frame byte passes straight
            // through the pty.
            s._Out = new FileStream(sl, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            s.Run();
            return s;
        }

        /// <summary>
        /// Listens on port 0 so the OS assigns a free port, then accepts exactly one client on a
        /// background thread; serving starts only once that client connects.
        /// </summary>
        public static FrameSlave OnTcp(E_CrcType pCrc, byte pAddress)
        {
            FrameSlave s = new FrameSlave(pCrc, pAddress);
            s._Listener = new TcpListener(IPAddress.Loopback, 0);
            s._Listener.Start();
            s.TcpPort = ((IPEndPoint)s._Listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    TcpClient c = s._Listener.AcceptTcpClient();
                    c.NoDelay = true;
                    // A NetworkStream supports one reader and one writer at once, so one stream
                    // serves both roles here.
                    s._Stream = s._Out = c.GetStream();
                    s.Run();
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return s;
        }

        /// <summary>
        /// Starts the byte reader and the frame server as background threads so neither keeps the
        /// test process alive.
        /// </summary>
        private void Run()
        {
            new Thread(() =>
            {
                byte[] b = new byte[256];
                try
                {
                    int n;
                    // The loop ends on a zero-byte read (peer closed) or on an exception when
                    // Dispose closes the stream under a blocked Read.
                    while (!_Stop && (n = _Stream.Read(b, 0, b.Length)) > 0)
                        for (int i = 0; i < n; i++) _In.Add(b[i]);
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Check bytes per frame: 0 for NoCRC, 1 for XOR in a non-Normal mode, 2 otherwise (two
        /// bytes of CRC16 or Sum16, or XOR as two ASCII hex digits in Normal mode).
        /// </summary>
        private int CheckLength { get { return _Crc == E_CrcType.NoCRC ? 0 : _Crc == E_CrcType.CRCXor && _Mode != E_SPMessageStringMode.Normal ? 1 : 2; } }

        /// <summary>Frame check over the bytes after the start byte (XOR also folds in the start byte; as text in Normal mode).</summary>
        public byte[] Check(IList<byte> pBody)
        {
            switch (_Crc)
            {
                case E_CrcType.CRC16:
                    // CRC16 here starts at 0xFFFF and shifts right with the reflected polynomial
                    // 0xA001, low byte sent first.
                    ushort crc = 0xFFFF;
                    foreach (byte x in pBody)
                    {
                        crc ^= x;
                        for (int k = 0; k < 8; k++) crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
                    }
                    return new[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };
                case E_CrcType.Sum16:
                    // Sum16 adds the byte count to the byte sum and sends the high byte first: for
                    // body 7, 'W'(0x57), 0x10, 0x5A the sum is 4 + 7 + 87 + 16 + 90 = 204, giving
                    // 0x00, 0xCC.
                    int sum = pBody.Count + pBody.Sum(x => (int)x);
                    return new[] { (byte)((sum >> 8) & 0xFF), (byte)(sum & 0xFF) };
                case E_CrcType.CRCXor:
                    // Seeding with Start folds the start byte into the XOR. For 7, 'R'(0x52),
                    // 0x10, 0 the result is 0x02^0x07^0x52^0x10 = 0x47, sent as one byte, or as
                    // the ASCII digits '4','7' in Normal mode.
                    byte xor = Start;
                    foreach (byte x in pBody) xor ^= x;
                    return _Mode == E_SPMessageStringMode.Normal ? System.Text.Encoding.ASCII.GetBytes(xor.ToString("X2")) : new[] { xor };
                default:
                    return new byte[0];
            }
        }

        /// <summary>
        /// Serve assembles fixed-length frames, checks them, and writes a reply for each valid W or
        /// R request; invalid, misaddressed, dropped or unknown-command frames get no reply, so the
        /// master times out.
        /// </summary>
        private void Serve()
        {
            List<byte> frame = new List<byte>();
            // Start, address, command, register and value, plus the check bytes: 7 bytes with
            // CRC16, 6 with single-byte XOR.
            int length = 1 + 1 + 3 + CheckLength;
            while (!_Stop)
            {
                byte x;
                if (!_In.TryTake(out x, 100))
                {
                    frame.Clear(); // silence: a partial frame is dropped
                    continue;
                }
                // Bytes before a start byte are skipped, so noise between frames does not shift
                // the frame boundary.
                if (frame.Count == 0 && x != Start) continue;
                frame.Add(x);
                if (frame.Count < length) continue;

                // Body is address, command, register and value; the check is computed over it
                // without the start byte, except that XOR seeds with Start itself.
                List<byte> body = frame.GetRange(1, 4);
                byte[] check = frame.GetRange(5, CheckLength).ToArray();
                // The frame is cleared before validation, so a bad frame is dropped whole rather
                // than resynchronised byte by byte.
                frame.Clear();
                if (!check.SequenceEqual(Check(body)) || body[0] != _Address) continue;
                RequestsSeen++;
                // A dropped request is still counted in RequestsSeen, so the master sees a timeout
                // for a frame the slave did accept.
                if (DropNextRequests > 0) { DropNextRequests--; continue; }

                byte cmd = body[1], reg = body[2];
                // A write stores the value and then falls through to the reply, so it is answered
                // with the freshly stored register value like a read.
                if (cmd == (byte)'W') _Memory[reg] = body[3];
                else if (cmd != (byte)'R') continue;
                // The reply echoes address, command and register with the current register value;
                // tests compare this four-byte body with MsgDataSlaveResponse.
                List<byte> reply = new List<byte> { _Address, cmd, reg, _Memory[reg] };
                byte[] rc = Check(reply);
                // Flipping bits of the first check byte makes every reply fail the master's check
                // while the data bytes stay correct.
                if (SpoilReplyCheck && rc.Length > 0) rc[0] ^= 0x55;
                List<byte> full = new List<byte> { Start };
                full.AddRange(reply);
                full.AddRange(rc);
                _Out.Write(full.ToArray(), 0, full.Count);
                _Out.Flush();
            }
        }

        /// <summary>
        /// Sets the stop flag first, then closes the streams to unblock the reader, stops the
        /// listener, kills socat and removes the link folder; each step is guarded so one failure
        /// does not skip the rest.
        /// </summary>
        public void Dispose()
        {
            _Stop = true;
            try { _Stream?.Dispose(); _Out?.Dispose(); } catch (Exception) { }
            try { _Listener?.Stop(); } catch (Exception) { }
            try { if (_Socat != null && !_Socat.HasExited) _Socat.Kill(); } catch (Exception) { }
            try { Directory.Delete(_Dir, true); } catch (Exception) { }
        }
    }

    /// <summary>
    /// The smallest subclass VDispenser allows, for the canister, calibration, purge and form tests
    /// that need no board (the dispenser jobs run through GARDENIADispenser below): it gives the
    /// device half, dispensing a formula by taking each line's millilitres off its canister.
    /// </summary>
    class TestDispenser : VDispenser
    {
        /// <summary>
        /// Sets the volumetric calibration list and the PlaceCan confirmation type after the base
        /// initialisation.
        /// </summary>
        protected override void OnInitializeClass()
        {
            base.OnInitializeClass();
            _Calibration = new VolumetricCalibrationDataList(this);
            _ConfirmPlaceType = E_ConfirmRequestType.PlaceCan;
        }

        /// <summary>
        /// Lets tests set the dispenser mode directly, since no connection runs here.
        /// </summary>
        public void SetMode(E_DispenserMode pMode) { _Mode = pMode; }

        /// <summary>
        /// Dispenses instantly: each report line gets exactly its requested grams, and its canister
        /// level drops by the line's millilitres, so level assertions follow from the formula
        /// alone.
        /// </summary>
        public override DispensingFormulaReport DispenseFormula(DispensingFormula pFormula)
        {
            ManageDispensingType(pFormula);
            ManageTolerances(pFormula);
            DispensingFormulaReport r = new DispensingFormulaReport(pFormula);
            foreach (DispensingFormulaComp c in r)
            {
                c.DispG = c.ReqG;
                Canisters.GetItemFromCircuit(c.Circuit).LocalData.HaveDispensed(c.DispMl);
            }
            r.eResult = E_DispenseResult.Ok;
            return r;
        }

        /// <summary>
        /// Always succeeds and puts the dispenser in StandBy, whatever port or demo flag is given.
        /// </summary>
        public override bool OpenConnection(int pPortNumber, bool pDemoMode)
        {
            _Mode = E_DispenserMode.StandBy;
            return true;
        }

        public override bool OpenConnectionWithAutodetect(int pPortNumber, bool pDemoMode) { return OpenConnection(pPortNumber, pDemoMode); }
        public override void CloseConnection() { }
        public override bool RefreshStatus() { return true; }
        public override bool IsReadyToDispense(bool pRefreshStatus) { return true; }
        public override bool IsInAlarm(bool pRefreshStatus) { return false; }
        public override bool RestoreAlarm() { return true; }
        /// <summary>
        /// Only records that an abort was sent.
        /// </summary>
        public override bool Abort() { _AbortSent = true; return true; }
        public override bool WaitForStandBy() { return true; }
        public override SPDiagnostic CommunicationDiagnostic { get { return new SPDiagnostic(); } }
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own _Data folder.
    /// </summary>
    public class VelvoVexTests : IDisposable
    {
        private readonly string _Data = Path.Combine(Path.GetTempPath(), "vvdata" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(_Data, true); } catch (Exception) { }
        }

        /// <summary>
        /// Builds a master whose start byte and address (7) match what FrameSlave expects; the test
        /// reads TimeOutOnReceive = 300 before counting a no-answer.
        /// </summary>
        private static SerialMasterDrv Master(E_CrcType pCrc, E_SPMessageStringMode pMode)
        {
            SerialMasterDrv m = new SerialMasterDrv();
            m.SPStringMode = pMode;
            m.CRCType = pCrc;
            m.MsgStart = new SPMessage(new byte[] { FrameSlave.Start });
            m.MsgAddress = new SPMessage(new byte[] { 7 });
            m.TimeOutOnReceive = 300;
            return m;
        }

        /// <summary>
        /// Sends command, register and value; the driver adds start, address and check around them.
        /// </summary>
        private static SendMessageResult Send(SerialMasterDrv m, char cmd, byte reg, byte value)
        {
            return m.SendMessage(new SPMessage(new byte[] { (byte)cmd, reg, value }), true);
        }

        // ---- Conversion ----

        [Fact]
        public void Conversion_encodes_two_decimal_values_and_text_for_the_PLC_in_full()
        {
            // 1.15 is sent as 115 (0x0073) in two bytes, high byte first, which the test name
            // calls two decimals.
            Assert.Equal(new byte[] { 0x00, 0x73 }, Conversion.DoubleToByteArray(1.15));
            Assert.Equal("630E6930", Conversion.StringToPLCCommunicationString("c\u000Ei0", 2));
        }

        // ---- SerialMasterDrv ----

        [Theory]
        [InlineData(E_CrcType.ModBus, E_SPMessageStringMode.HexView)]
        [InlineData(E_CrcType.Sum16, E_SPMessageStringMode.HexView)]
        [InlineData(E_CrcType.CRCXor, E_SPMessageStringMode.Normal)]
        [InlineData(E_CrcType.CRCXor, E_SPMessageStringMode.HexView)]
        public void SerialMaster_writes_and_reads_back_a_register_with_each_frame_check(E_CrcType pCrc, E_SPMessageStringMode pMode)
        {
            // The slave uses the same check type and string mode as the master, so every frame
            // should pass.
            using (FrameSlave slave = FrameSlave.OnPty(pCrc, 7, pMode))
            using (SerialMasterDrv m = Master(pCrc, pMode))
            {
                Assert.True(m.OpenConnection(slave.MasterPort));
                SendMessageResult w = Send(m, 'W', 0x10, 0x5A);
                Assert.Equal(E_MessageResult.Ok, w.eResult);
                Assert.Equal(0x5A, slave[0x10]);
                SendMessageResult r = Send(m, 'R', 0x10, 0);
                Assert.Equal(E_MessageResult.Ok, r.eResult);
                Assert.Equal(new byte[] { 7, (byte)'R', 0x10, 0x5A }, r.MsgDataSlaveResponse.MsgByteArray);
                // One write and one read give two sent and two executed messages.
                Assert.Equal(2, m.MSGDiagnostic.SentMSG);
                Assert.Equal(2, m.MSGDiagnostic.ExecutedMSG);
            }
        }

        [Fact]
        public void SerialMaster_retries_when_the_slave_does_not_answer_and_counts_it()
        {
            using (FrameSlave slave = FrameSlave.OnPty(E_CrcType.CRC16, 7))
            using (SerialMasterDrv m = Master(E_CrcType.CRC16, E_SPMessageStringMode.HexView))
            {
                Assert.True(m.OpenConnection(slave.MasterPort));
                // The first two requests go unanswered, so the third send gets the reply.
                slave.DropNextRequests = 2;
                SendMessageResult w = Send(m, 'W', 3, 9);
                Assert.Equal(E_MessageResult.Ok, w.eResult);
                // Three sends for one message: two timeouts, one answer.
                Assert.Equal(3, w.NumberOfSends);
                Assert.Equal(9, slave[3]);
                Assert.Equal(2, m.MSGDiagnostic.NoAnswerErrors);
                Assert.Equal(1, m.MSGDiagnostic.ExecutedMSG);

                // Ten drops cover every attempt of the read, so it ends as NoAnswer after
                // RepeatSend sends.
                slave.DropNextRequests = 10;
                SendMessageResult lost = Send(m, 'R', 3, 0);
                Assert.Equal(E_MessageResult.NoAnswer, lost.eResult);
                Assert.Equal(m.RepeatSend, lost.NumberOfSends);
            }
        }

        [Fact]
        public void SerialMaster_rejects_a_reply_with_a_bad_check()
        {
            using (FrameSlave slave = FrameSlave.OnPty(E_CrcType.Sum16, 7))
            using (SerialMasterDrv m = Master(E_CrcType.Sum16, E_SPMessageStringMode.HexView))
            {
                Assert.True(m.OpenConnection(slave.MasterPort));
                // Every reply then fails its check, so each of the RepeatSend attempts counts one
                // CRC error and nothing is executed.
                slave.SpoilReplyCheck = true;
                SendMessageResult r = Send(m, 'R', 1, 0);
                Assert.Equal(E_MessageResult.CRCError, r.eResult);
                Assert.Equal(m.RepeatSend, m.MSGDiagnostic.CRCErrors);
                Assert.Equal(0, m.MSGDiagnostic.ExecutedMSG);
            }
        }

        [Fact]
        public void SerialMaster_talks_over_TCP_from_connection_settings()
        {
            using (FrameSlave slave = FrameSlave.OnTcp(E_CrcType.CRC16, 7))
            using (SerialMasterDrv m = Master(E_CrcType.CRC16, E_SPMessageStringMode.HexView))
            {
                VConnectionSettings cs = new VConnectionSettings();
                cs.CommunicationMode = E_CommunicationMode.Socket;
                cs.SocketSettings = new VSocketSettings { socketType = SocketType.Stream, protocolType = ProtocolType.Tcp, ServerIPAddressString = "127.0.0.1", port = slave.TcpPort };
                Assert.True(m.OpenConnection(cs));
                Assert.Equal(E_MessageResult.Ok, Send(m, 'W', 0x20, 0x33).eResult);
                SendMessageResult r = Send(m, 'R', 0x20, 0);
                Assert.Equal(E_MessageResult.Ok, r.eResult);
                Assert.Equal(0x33, r.MsgDataSlaveResponse.MsgByteArray[3]);
            }

            // Nothing listens on that port any more: the open is reported as failed.
            using (SerialMasterDrv m = Master(E_CrcType.CRC16, E_SPMessageStringMode.HexView))
            {
                // Binding port 0 and stopping at once yields a port that was free a moment ago,
                // with nothing listening on it.
                TcpListener l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int free = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                VConnectionSettings cs = new VConnectionSettings();
                cs.CommunicationMode = E_CommunicationMode.Socket;
                cs.SocketSettings = new VSocketSettings { socketType = SocketType.Stream, protocolType = ProtocolType.Tcp, ServerIPAddressString = "127.0.0.1", port = free };
                Assert.False(m.OpenConnection(cs));
            }
        }

        // ---- VDispenser through its GARDENIA driver, on the GARDENIA board stand-in ----

        /// <summary>Runs pTest on a GARDENIA dispenser open on a new board stand-in, 4 canisters set; closes after.</summary>
        private static void WithGardenia(Action<GARDENIADispenser> pTest)
        {
            // Opens the dispenser with a fresh data path and sets circuits 1..4 to 100 capacity,
            // 10 minimum and 50 filled, each tied to colorant C1..C4 with factor 1.0.
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            {
                GARDENIADispenser d = new GARDENIADispenser();
                Assert.True(d.OpenConnection(board.PortNumber, false, GardeniaTests.NewDataPath()));
                for (int i = 1; i <= 4; i++)
                {
                    Canister c = d.Canisters.GetItemFromCircuit(i);
                    c.Settings.Capacity = 100;
                    c.Settings.MinimumLevel = 10;
                    c.Association.SetAssociation(i, "C" + i, "Colorant " + i, 1.0);
                    c.LocalData.FillUp(50);
                    c.LocalData.LastMovement = DateTime.Now;   // just purged: no purge alarm
                }
                // Every confirmation request is answered yes, so dispensing never waits on a user.
                d.Mode = E_DispenserMode.Dispensing;
                d.ConfirmRequest += (s, e) => e.ConfirmResult = true;
                try { pTest(d); }
                finally { d.CloseConnection(); }
            }
        }

        /// <summary>
        /// One-line volumetric formula requesting pG grams of colorant pCode.
        /// </summary>
        private static DispensingFormula Formula(string pCode, double pG)
        {
            DispensingFormula f = new DispensingFormula(E_DispensingType.Volumetric);
            f.Add(new DispensingFormulaComp { ColorantCode = pCode, ReqG = pG });
            return f;
        }

        [Fact]
        public void Dispenser_controls_a_formula_against_canister_levels_and_refuses_what_a_canister_cannot_serve()
        {
            WithGardenia(d =>
            {
                // Circuit 2 gets a 0.7 absolute maximum tolerance, which the dispensed report line
                // must carry.
                d.Calibration.GetItemFromCircuit(2).MaximumTolerance = new DispensingTolerance(0.7, true, 0, false, 2);
                List<E_ControlFormulaResult> refused = new List<E_ControlFormulaResult>();
                d.DispensigFormulaControlFailed += (s, e) => refused.Add(e.ControlResult.eResult);
                List<E_StartingTerminatedDispensing> steps = new List<E_StartingTerminatedDispensing>();
                d.StartingTerminatedDispensing += (s, e) => steps.Add(e.Operation);

                ControlAndDispenseFormulaResult ok = d.ControlAndDispenseFormula(new ControlAndDispenseFormulaArgs(Formula("C2", 30), 1));
                Assert.True(ok.AllDispensed);
                Assert.Equal(2, ok[0][0].Circuit);
                Assert.Equal(0.7, ok[0][0].MaximumTolerance.Absolute);
                Assert.True(d.BoardCmdDrv.GetPumpSteps(0).PumpSteps(2) > 0);
                // With factor 1.0, 30 g is 30 ml, taking circuit 2 from 50 to 20.
                Assert.Equal(20, d.Canisters.GetItemFromCircuit(2).LocalData.CurrentLevel, 2);
                Assert.Equal(new List<E_StartingTerminatedDispensing> { E_StartingTerminatedDispensing.Starting, E_StartingTerminatedDispensing.Terminated }, steps);

                // 20 ml left over a 10 ml minimum: another 30 g can't come from that canister.
                ControlFormulaResult check = d.ControlFormula(Formula("C2", 30));
                // 20 ml left less the 10 ml minimum leaves 10 ml, short of the 30 ml asked, so the
                // check refuses it and names circuit 2.
                Assert.Equal(E_ControlFormulaResult.NotAvailable, check.eResult);
                Assert.Equal(new List<int> { 2 }, check.CircuitsInLevelAlarm);
                ControlAndDispenseFormulaResult no = d.ControlAndDispenseFormula(new ControlAndDispenseFormulaArgs(Formula("C2", 30), 1));
                // A refused formula dispenses nothing and raises DispensigFormulaControlFailed
                // with NotAvailable.
                Assert.Equal(0, no.TotalDispensed);
                Assert.False(no.AllDispensed);
                Assert.Equal(new List<E_ControlFormulaResult> { E_ControlFormulaResult.NotAvailable }, refused);

                // A colorant no canister holds is a data error.
                Assert.Equal(E_ControlFormulaResult.DataError, d.ControlFormula(Formula("XX", 1)).eResult);
            });
        }

        [Fact]
        public void Dispenser_splits_a_colorant_over_canisters_holding_it_when_one_is_not_enough()
        {
            WithGardenia(d =>
            {
                // Circuit 3 now also holds C2, so two canisters of 50 ml, 10 ml minimum each, can
                // serve C2.
                d.Canisters.GetItemFromCircuit(3).Association.SetAssociation(2, "C2", "Colorant 2", 1.0);
                DispensingFormula f = Formula("C2", 60);
                ControlFormulaResult check = d.ControlFormula(f);
                Assert.Equal(E_ControlFormulaResult.Ok, check.eResult);
                Assert.True(f[0].IsMultiCanister);
                // 60 ml over two canisters with 40 ml usable each is split evenly, 30 ml per
                // canister.
                Assert.Equal(new[] { 30.0, 30.0 }, f[0].CanisterList.Select(c => c.ReqMl));
            });
        }

        [Fact]
        public void Dispenser_queue_runs_its_elements_with_start_and_terminate_events()
        {
            WithGardenia(d =>
            {
                List<string> events = new List<string>();
                d.DispensingQueue.ElementAdded += (s, e) => events.Add("added");
                d.DispensingQueueStarting += (s, e) => events.Add("queue start");
                d.DispensingQueueElementStarting += (s, e) => events.Add("start " + e.QueueElement.ID);
                d.DispensingQueueElementTerminated += (s, e) => events.Add("end " + e.QueueElement.ID + " " + e.Result.AllDispensed);
                d.DispensingQueueTerminated += (s, e) => events.Add("queue end");

                // Queue element IDs follow enqueue order, starting at 1.
                d.DispensingQueue.Enqueue(new ControlAndDispenseFormulaArgs(Formula("C1", 10), 1));
                d.DispensingQueue.Enqueue(new ControlAndDispenseFormulaArgs(Formula("C3", 5), 1));
                d.DispenseQueue();

                Assert.Empty(d.DispensingQueue);
                Assert.Equal(new[] { "added", "added", "queue start", "start 1", "end 1 True", "start 2", "end 2 True", "queue end" }, events);
                // C1 loses 10 ml (50 to 40) and C3 loses 5 ml (50 to 45).
                Assert.Equal(40, d.Canisters.GetItemFromCircuit(1).LocalData.CurrentLevel, 2);
                Assert.Equal(45, d.Canisters.GetItemFromCircuit(3).LocalData.CurrentLevel, 2);
            });
        }

        [Fact]
        public void Dispenser_opens_its_connection_from_Connection_xml()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            {
                // Connection.xml is written under the data path's Connection folder before the
                // dispenser reads it.
                string data = GardeniaTests.NewDataPath();
                VConnectionSettings saved = new VConnectionSettings(Path.Combine(data, "Connection"));
                saved.ComPortNumber = board.PortNumber;
                saved.CommunicationMode = E_CommunicationMode.Socket;
                Assert.True(saved.Save());

                GARDENIADispenser d = new GARDENIADispenser();
                // OpenConnectionWithSettings reads the saved port and mode from that file and
                // opens the board on them.
                Assert.True(d.OpenConnectionWithSettings(data));
                try
                {
                    Assert.True(d.BoardCmdDrv.IsConnected);
                    Assert.Equal(board.PortNumber, d.ComPortNumber);
                    Assert.False(d.DemoMode);
                    Assert.Equal(E_MessageResult.Ok, d.BoardCmdDrv.GetStatus().eResult);
                }
                finally { d.CloseConnection(); }
                // This driver has no socket link: the settings are turned to serial and saved so.
                Assert.Equal(E_CommunicationMode.SerialPort, new VConnectionSettings(Path.Combine(data, "Connection"), "Connection.xml").CommunicationMode);
            }

            // No board on the port: a failed open asks the ConnectionFailed handlers whether to retry.
            string none = GardeniaTests.NewDataPath();
            VConnectionSettings nothing = new VConnectionSettings(Path.Combine(none, "Connection"));
            nothing.ComPortNumber = 999;
            nothing.AutodetectSerialPort = false;   // else it finds the boards of tests running beside it
            Assert.True(nothing.Save());
            GARDENIADispenser f = new GARDENIADispenser();
            int asked = 0;
            // Each failed open raises ConnectionFailed; the handler asks for a retry on the first
            // two calls only, so the open is tried three times and then fails.
            f.ConnectionFailed += (s, e) => { asked++; e.Retry = asked < 3; };
            Assert.False(f.OpenConnectionWithSettings(none));
            Assert.Equal(3, asked);
        }

        // ---- Canisters and calibration ----

        private TestDispenser Dispenser()
        {
            // Builds a TestDispenser on the test's _Data folder with 4 canisters, capacity 1000,
            // minimum 100, filled to 500, each tied to C1..C4, then loads calibration and sets
            // StandBy.
            TestDispenser d = new TestDispenser();
            d.DataPath = _Data;
            d.NumberOfCanisters = 4;
            for (int i = 1; i <= 4; i++)
            {
                Canister c = d.Canisters.GetItemFromCircuit(i);
                c.Settings.Capacity = 1000;
                c.Settings.MinimumLevel = 100;
                c.Association.SetAssociation(i, "C" + i, "Colorant " + i, 1.0);
                c.LocalData.FillUp(500);
            }
            d.Calibration.LoadAll();
            d.SetMode(E_DispenserMode.StandBy);
            return d;
        }

        [Fact]
        public void Canister_list_saves_settings_and_local_data_per_circuit_and_loads_them_back()
        {
            TestDispenser d = Dispenser();
            // 500 less 120 leaves 380 on circuit 3, which must survive the save and reload.
            d.Canisters.GetItemFromCircuit(3).LocalData.HaveDispensed(120);
            Assert.True(d.Canisters.SaveAll());

            TestDispenser again = new TestDispenser();
            again.DataPath = _Data;
            again.ManageCanisters = true; // reads the count from Settings\Settings.xml
            Assert.Equal(4, again.NumberOfCanisters);
            Canister c = again.Canisters.GetItemFromCircuit(3);
            Assert.Equal(380, c.LocalData.CurrentLevel, 6);
            Assert.Equal(100, c.Settings.MinimumLevel);
            Assert.Equal("C3", c.Association.ColorantCode);
            // Circuit 3 is at zero-based index 2, which is what GetAssociatedCanisters returns for
            // C3.
            Assert.Equal(new List<int> { 2 }, again.Canisters.GetAssociatedCanisters("C3"));
        }

        [Fact]
        public void Canister_files_that_do_not_load_are_let_go_to_be_put_right()
        {
            TestDispenser d = Dispenser();
            Assert.True(d.Canisters.SaveAll());
            Canister c = d.Canisters.GetItemFromCircuit(1);
            string[] files = { c.GetXmlFullFileName(E_CanisterDataType.CanisterSettings), c.GetXmlFullFileName(E_CanisterDataType.CanisterAssociation) };
            // The valid contents are kept so the files can be restored after the failed loads.
            string[] good = files.Select(File.ReadAllText).ToArray();
            foreach (string f in files) File.WriteAllText(f, "<Canister");   // cut short
            // A broken Settings.xml makes InitCanisters fail along with the canister files.
            File.WriteAllText(Path.Combine(_Data, "Settings", "Settings.xml"), "<int>");
            Assert.False(c.Settings.Load());
            Assert.False(c.Association.Load());
            Assert.False(d.Canisters.InitCanisters());

            // Put right, the files read again, and the count saves over its file.
            for (int i = 0; i < files.Length; i++) File.WriteAllText(files[i], good[i]);
            Assert.True(c.Settings.Load());
            Assert.True(c.Association.Load());
            Assert.True(d.Canisters.SaveAll());
        }

        [Fact]
        public void Cloning_a_linked_canister_leaves_the_primary_its_external_data()
        {
            TestDispenser d = Dispenser();
            // The primary's external-data object is kept to check its identity after the clone.
            CanisterExternalData primary = d.Canisters[0].Settings.ExtData;
            d.Canisters[1].Settings.LinkedCanisterIndex = 0;
            d.Canisters[1].Clone();
            Assert.Same(primary, d.Canisters[0].Settings.ExtData);
        }

        [Fact]
        public void Calibration_list_saves_thresholds_and_tolerances_per_circuit_and_loads_them_back()
        {
            TestDispenser d = Dispenser();
            // Circuit 5 is outside the 4 canisters, and the list still returns an entry for it
            // that can be saved and loaded.
            IVolumetricCalibrationData cal = d.Calibration.GetItemFromCircuit(5);
            cal.AdviseTolerance = new DispensingTolerance(0.3, true, 0.01, true, 1.5);
            // The test reads the second argument (80) back as SpeedPerc.
            VolumetricThresholdData thr = new VolumetricThresholdData(50, 80, 1, 1.0, true);
            thr.Points.Add(new VolumetricCalibrationPoint(10, 1000));
            thr.Points.Add(new VolumetricCalibrationPoint(20, 2100));
            cal.VolumetricThresholds.Add(thr);
            Assert.True(d.Calibration.SaveAll());

            VolumetricCalibrationDataList back = new VolumetricCalibrationDataList(d);
            Assert.True(back.LoadAll());
            IVolumetricCalibrationData c5 = back.GetItemFromCircuit(5);
            Assert.Equal(1.5, c5.AdviseTolerance.Percent);
            IVolumetricThresholdData t = c5.VolumetricThresholds.GetThresholdFromML(15);
            Assert.Equal(80, t.SpeedPerc);
            // 15 ml is halfway between the points at 10 and 20 ml, so steps are 1000 + (2100 -
            // 1000) / 2 = 1550.
            Assert.Equal(1550, t.CalculateSteps(15));
        }

        [Fact]
        public void Threshold_steps_between_points_of_falling_steps_leave_the_points_as_they_are()
        {
            VolumetricThresholdData thr = new VolumetricThresholdData(50, 80, 1, 1.0, true);
            thr.Points.Add(new VolumetricCalibrationPoint(10, 2000));
            thr.Points.Add(new VolumetricCalibrationPoint(20, 1000));
            // Falling steps interpolate the same way: halfway between 2000 and 1000 is 1500, and
            // the stored points stay in their original order and values.
            Assert.Equal(1500, thr.CalculateSteps(15));
            Assert.Equal(new[] { 2000.0, 1000.0 }, thr.Points.Select(p => p.Steps));
        }

        [Fact]
        public void Purge_settings_put_a_still_canister_in_purge_alarm_and_the_formula_check_reports_it()
        {
            TestDispenser d = Dispenser();
            // Purge settings for 4 circuits; the first entry belongs to circuit 1.
            PurgeSettingsList purges = new PurgeSettingsList(d, 4);
            d.PurgeSettings = purges;
            PurgeStepList due = new PurgeStepList { Name = "daily", AlertTimeMinutes = 60 };
            due.Add(new PurgeStep { Name = "p", Ml = 5, Times = 2 });
            purges[0].Add(due);
            Assert.True(purges[0].Save());
            // 10 minutes since the last movement is under the 60-minute alert time, so no alarm.
            d.Canisters.GetItemFromCircuit(1).LocalData.LastMovement = DateTime.Now.AddMinutes(-10);
            Assert.False(purges.GetItemFromCircuit(1).IsInAlarm());

            // Two hours exceed 60 minutes, so circuit 1 is in purge alarm, and a formula using C1
            // is refused with InPurgeAlarm.
            d.Canisters.GetItemFromCircuit(1).LocalData.LastMovement = DateTime.Now.AddHours(-2);
            Assert.True(purges.GetItemFromCircuit(1).IsInAlarm());
            ControlFormulaResult check = d.ControlFormula(Formula("C1", 10));
            Assert.Equal(E_ControlFormulaResult.InPurgeAlarm, check.eResult);
            // The test expects two lines for the one step set to Times = 2.
            Assert.Equal(2, purges.GetItemFromCircuit(1).GetDispensingFormula().Count);

            // A new list built for the same dispenser reads the saved purge steps back from disk.
            PurgeSettingsList back = new PurgeSettingsList(d, 4);
            Assert.Equal(60, back[0][0].AlertTimeMinutes);
            Assert.Equal(5, back[0][0][0].Ml);
        }

        // ---- Forms on Xvfb ----

        private static void WhenShown<T>(Action<Form> pAct) where T : Form
        {
            // A WinForms timer ticks on the UI thread, including inside a modal dialog's message
            // loop, so it can reach the dialog opened after this call.
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                // Takes the latest open form of type T and waits until it is visible before
                // acting.
                Form f = Application.OpenForms.OfType<T>().LastOrDefault();
                if (f == null || !f.Visible) return;
                // The timer is stopped and disposed before the action, so the action runs once
                // even if it opens or closes forms.
                t.Stop();
                t.Dispose();
                pAct(f);
            };
            t.Start();
        }

        /// <summary>
        /// Yields every descendant control depth first, each parent before its children.
        /// </summary>
        private static IEnumerable<Control> All(Control c)
        {
            foreach (Control x in c.Controls)
            {
                yield return x;
                foreach (Control y in All(x)) yield return y;
            }
        }

        [Fact]
        public void Connection_settings_form_opens_and_saves_the_port_to_Connection_xml()
        {
            TestDispenser d = new TestDispenser();
            d.DataPath = _Data;
            // Points the connection file at the test folder so the form saves where the test reads
            // it back.
            d.ConnectionSettings.XmlPath = Path.Combine(_Data, "Connection");
            WhenShown<frmConnectionSettings>(f =>
            {
                // The test treats the first NumericUpDown as the port number and the last CheckBox
                // as demo mode, as the assertions below read them.
                All(f).OfType<NumericUpDown>().First().Value = 12;
                All(f).OfType<CheckBox>().Last().Checked = true;
                ((Button)f.AcceptButton).PerformClick();
            });
            // The show call blocks until the timer's click closes the form with OK.
            Assert.Equal(DialogResult.OK, d.ShowConnectionSettings());
            VConnectionSettings back = new VConnectionSettings(Path.Combine(_Data, "Connection"), "Connection.xml");
            Assert.Equal(12, back.ComPortNumber);
            Assert.True(back.DemoMode);
        }

        [Fact]
        public void Can_height_calibration_form_opens_with_the_known_cans()
        {
            TestDispenser d = Dispenser();
            // Can height management is marked supported and enabled with a 400 mm sensor height,
            // and one 1 L can 150 mm high is added.
            d.CanHeightManagementSettings = new VCanHeightManagementSettings(Path.Combine(_Data, "Settings")) { IsSupported = true, Enabled = true, CanSensorHeightMm = 400 };
            d.CanHeightManagementSettings.AddCan(new CanHeightItem { CanCode = "1L", CanCapacity = 1, CanHeight = 150 });
            int rows = -1;
            WhenShown<frmCanHeightCalibration>(f =>
            {
                // The row count is read while the form is open, before cancelling closes it.
                rows = All(f).OfType<ListView>().First().Items.Count;
                ((Button)f.CancelButton).PerformClick();
            });
            Assert.Equal(DialogResult.OK, d.ShowCanHeightCalibration());
            Assert.Equal(1, rows);
        }
    }
}
