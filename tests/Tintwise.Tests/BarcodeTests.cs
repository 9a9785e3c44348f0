/*
 * Drives BarCodeController's dialogs end to end: each test calls the controller inside WithSteps,
 * whose timer feeds scripted keys, clicks and answers to the topmost modal dialog while the call
 * blocks. The test then asserts the returned E_BarCodeResult and the files written under the data
 * path. The constructor points PData at a fresh folder and clears the static rejected-list cache
 * before each test; Dispose removes both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AlbeVel;
using Microsoft.Win32;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// BarCodeController and the real frmCheckBarCode on Xvfb; the scanner in keyboard-wedge mode
    /// is key presses sent to the form, in serial mode a socat pseudo-terminal. The data path
    /// (HKLM\Software\HERO_SW\Path\PData) is a temporary folder.
    /// </summary>
    [Collection("HERO_SW registry")]
    public class BarcodeTests : IDisposable
    {
        /// <summary>
        /// A new GUID per class instance, and xUnit builds one instance per test, so no two tests
        /// share a folder.
        /// </summary>
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "twbarcode" + Guid.NewGuid().ToString("N"));

        public BarcodeTests()
        {
            Directory.CreateDirectory(_Dir);
            using (RegistryKey vKey = Registry.LocalMachine.CreateSubKey(@"Software\HERO_SW\Path"))
                vKey.SetValue("PData", _Dir);
            // The rejected list is read once per process: each test starts as a new process would.
            CheckBarCodeArgs.ListExcludeBarcode = null;
        }

        public void Dispose()
        {
            // false: no exception when the value is already gone; the key itself stays.
            using (RegistryKey vKey = Registry.LocalMachine.CreateSubKey(@"Software\HERO_SW\Path"))
                vKey.DeleteValue("PData", false);
            // A failed delete, e.g. of a file still held open, must not fail the test.
            try { Directory.Delete(_Dir, true); } catch { }
        }

        /// <summary>
        /// The two files the tests expect the controller to write, both under TmpBarcode in the
        /// data folder.
        /// </summary>
        private string RejectedList { get { return Path.Combine(_Dir, "TmpBarcode", "BarcodeList.txt"); } }
        private string CustomReport { get { return Path.Combine(_Dir, "TmpBarcode", "BarcodeListForCustomReport.txt"); } }

        /// <summary>
        /// Runs the steps in turn, one a timer tick on the UI thread, while the dialog is open; each
        /// step gets the topmost open dialog.
        /// </summary>
        private static T WithSteps<T>(Func<T> pShow, params Action<Form>[] pSteps)
        {
            Queue<Action<Form>> vSteps = new Queue<Action<Form>>(pSteps);
            int vIdle = 0;
            bool vLeftOpen = false;
            // Each 700 ms tick runs one step; ticks keep arriving while pShow blocks because the
            // modal dialog's own message loop dispatches them.
            System.Windows.Forms.Timer vTimer = new System.Windows.Forms.Timer { Interval = 700 };
            vTimer.Tick += (s, e) =>
            {
                // The last modal visible form is taken as the dialog on top, e.g. a message box
                // opened over the reader dialog.
                Form vTop = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                // Ticks with no dialog open do nothing; once the steps run out, each tick that
                // still finds a dialog counts up.
                if (vTop != null && vSteps.Count > 0)
                    vSteps.Dequeue()(vTop);
                else if (vTop != null && ++vIdle > 10)
                {
                    // A dialog still open well after the last step: the test fails instead of hanging.
                    vLeftOpen = true;
                    vTop.Close();
                }
            };
            vTimer.Start();
            T vResult;
            // pShow blocks until the dialog closes; the finally stops the timer even when it
            // throws, so no tick reaches a later test.
            try { vResult = pShow(); }
            finally { vTimer.Stop(); }
            // The eleventh idle tick, 11 × 700 ms = 7.7 s after the last step, forces the close
            // that trips this.
            Assert.False(vLeftOpen, "a dialog was left open");
            // Leftover steps mean the dialog closed before the script ended, e.g. an earlier scan
            // was already accepted.
            Assert.Empty(vSteps);
            return vResult;
        }

        /// <summary>
        /// Hands a window message to the control as its message loop would, after the current
        /// timer tick (a modal dialog the message opens then runs its own loop).
        /// </summary>
        private static void Post(Control pControl, int pMsg, int pWParam, int pLParam)
        {
            // WndProc is protected, so only reflection reaches it; calling it directly skips the
            // real message queue.
            MethodInfo vWndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            Message vMessage = Message.Create(pControl.Handle, pMsg, (IntPtr)pWParam, (IntPtr)pLParam);
            pControl.BeginInvoke((Action)(() => vWndProc.Invoke(pControl, new object[] { vMessage })));
        }

        /// <summary>
        /// The scanner in keyboard-wedge mode, or the user typing: a character message a key.
        /// </summary>
        private static void KeyIn(Control pControl, string pChars)
        {
            // One WM_CHAR per character with lParam 1, a repeat count of one; no Enter key follows
            // the last character.
            foreach (char vChar in pChars)
                Post(pControl, 0x0102, vChar, 1); // WM_CHAR
        }

        private static void PressKey(Control pControl, Keys pKey)
        {
            Post(pControl, 0x0100, (int)pKey, 1); // WM_KEYDOWN
            Post(pControl, 0x0101, (int)pKey, 1); // WM_KEYUP
        }

        /// <summary>
        /// A mouse click on a button: press, then release inside it.
        /// </summary>
        private static void Click(Form pForm, string pButton)
        {
            Control vButton = pForm.Controls.Find(pButton, true).Single();
            // lParam holds y in the high word and x in the low: (5 << 16) | 5 = 327685, the point
            // (5, 5) inside the button; wParam 1 marks the left button held, 0 on release.
            Post(vButton, 0x0201, 1, (5 << 16) | 5); // WM_LBUTTONDOWN
            Post(vButton, 0x0202, 0, (5 << 16) | 5); // WM_LBUTTONUP
        }

        private static void Answer(Form pMessageBox, string pButton)
        {
            // Matches by caption without the '&' mnemonic, e.g. "&No" as "No"; PerformClick runs
            // at once inside the tick, not through the queue.
            pMessageBox.Controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == pButton).PerformClick();
        }

        [Fact]
        public void AScanOfTheSecondExpectedCodeIsRecognised()
        {
            // The space after the semicolon is expected not to stop "222" from matching, and an
            // accepted exact scan writes no rejected list.
            E_BarCodeResult vResult = WithSteps(() => new BarCodeController().CheckBarCode("111; 222", "Base A"),
                f => KeyIn(f, "222"));
            Assert.Equal(E_BarCodeResult.SCAN_DETECTED_OK, vResult);
            Assert.False(File.Exists(RejectedList));
        }

        [Fact]
        public void AWrongScanIsRejectedAndListedAndTheListIsCut()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(RejectedList));
            // 160 old entries; the check is expected to keep the last 100, old61 to old160, then
            // append the two bad scans: 102 lines, old61 first.
            File.WriteAllLines(RejectedList, Enumerable.Range(1, 160).Select(i => "old" + i));

            string vMessage = null;
            E_BarCodeResult vResult = WithSteps(() => new BarCodeController().CheckBarCode("A1;B2", "Base A"),
                f => KeyIn(f, "999"),
                // The whole list is no code either.
                f => KeyIn(f, "A1;B2"),
                f => { vMessage = f.Controls.Find("lblMessage", true).Single().Text; Click(f, "btn_Stop"); });

            Assert.Equal(E_BarCodeResult.FAILED, vResult);
            Assert.Equal("Invalid bar code...", vMessage);
            string[] vLines = File.ReadAllLines(RejectedList);
            Assert.Equal(102, vLines.Length);
            Assert.Equal("old61", vLines[0]);
            Assert.Equal(new[] { "999", "A1;B2" }, vLines.Skip(100));
        }

        [Fact]
        public void AScanWithATrailingSuffixIsMatchedWithoutIt()
        {
            // Expected "ABC123", scanned "ABC123X45": the scan still counts as a match, yet the
            // full scan goes to the rejected list and starts the report line.
            E_BarCodeResult vResult = WithSteps(() => new BarCodeController().CheckBarCode("ABC123", "Base A"),
                f => KeyIn(f, "ABC123X45"));
            Assert.Equal(E_BarCodeResult.SCAN_DETECTED_OK, vResult);
            Assert.Equal(new[] { "ABC123X45" }, File.ReadAllLines(RejectedList));
            Assert.StartsWith("ABC123X45|", File.ReadAllLines(CustomReport).Single());
        }

        [Fact]
        public void ACodeTypedManuallyIsCheckedUntilItIsRight()
        {
            string vMessage = null;
            // btnChangeBarCode opens a second dialog on top, so the next steps act on it; "333" is
            // refused with "Invalid BarCode" before "111" is accepted.
            E_BarCodeResult vResult = WithSteps(() => new BarCodeController().CheckBarCode("111;222", "Base A"),
                f => Click(f, "btnChangeBarCode"),
                f => KeyIn(f.Controls["txtBarCode"], "333"),
                f => Click(f, "btnOK"),
                f => { vMessage = f.Controls["lblMessage"].Text; KeyIn(f.Controls["txtBarCode"], "111"); },
                f => Click(f, "btnOK"));
            Assert.Equal("Invalid BarCode", vMessage);
            Assert.Equal(E_BarCodeResult.MANUAL_DETECTED_OK, vResult);
            Assert.StartsWith("111|", File.ReadAllLines(CustomReport).Single());
        }

        [Fact]
        public void F12OverridesAfterConfirmation()
        {
            string vOpenAfterNo = null;
            // The first F12 asks for confirmation; No leaves the reader dialog on top (caption
            // "Bar code reader"), then a second F12 answered Yes overrides, and the report line
            // has an empty code.
            E_BarCodeResult vResult = WithSteps(() => new BarCodeController().CheckBarCode("111", "Base A"),
                f => PressKey(f, Keys.F12),
                f => Answer(f, "No"),
                f => { vOpenAfterNo = f.Text; PressKey(f, Keys.F12); },
                f => Answer(f, "Yes"));
            Assert.Equal("Bar code reader", vOpenAfterNo);
            Assert.Equal(E_BarCodeResult.OVERRIDEN, vResult);
            Assert.StartsWith("|", File.ReadAllLines(CustomReport).Single());
        }

        [Fact]
        public void UndoFailsTheCheckAndWritesNoReportLine()
        {
            // Stopping alone ends with FAILED and no report file at all.
            E_BarCodeResult vResult = WithSteps(() => new BarCodeController().CheckBarCode("111", "Base A"),
                f => Click(f, "btn_Stop"));
            Assert.Equal(E_BarCodeResult.FAILED, vResult);
            Assert.False(File.Exists(CustomReport));
        }

        [Fact]
        public void GetBarCodeReturnsTheCodeReadAndACheckWritesTheReportLine()
        {
            Assert.Equal("4711", WithSteps(() => new BarCodeController().GetBarCode(), f => KeyIn(f, "4711")));

            // Report lines are code|OLE Automation date; the date must fall between just before
            // and just after the check.
            double vBefore = DateTime.Now.ToOADate();
            Assert.Equal(E_BarCodeResult.SCAN_DETECTED_OK,
                WithSteps(() => new BarCodeController().CheckBarCode("4711"), f => KeyIn(f, "4711")));
            string[] vLine = File.ReadAllLines(CustomReport).Single().Split('|');
            Assert.Equal("4711", vLine[0]);
            Assert.InRange(double.Parse(vLine[1]), vBefore, DateTime.Now.ToOADate());
        }

        [Fact]
        public void AScanShorterThanTheMinimumIsIgnored()
        {
            // A two-character scan of "12" is expected to be ignored even though it is in the
            // list; the empty step leaves one tick with nothing sent before "111" is scanned.
            E_BarCodeResult vResult = WithSteps(() => new BarCodeController().CheckBarCode("12;111", "Base A"),
                f => KeyIn(f, "12"),
                f => { },
                f => KeyIn(f, "111"));
            Assert.Equal(E_BarCodeResult.SCAN_DETECTED_OK, vResult);
            Assert.Equal("111|", File.ReadAllLines(CustomReport).Single().Substring(0, 4));
        }

        [Fact]
        public void ASerialScannerCodeIsReadAtThePortsDefaults()
        {
            // The scanner on one end of a socat pseudo-terminal pair; the reader's port opens the other.
            string vScanner = Path.Combine(_Dir, "scanner"), vPort = Path.Combine(_Dir, "port");
            // socat links two pseudo-terminals: bytes written to the scanner link arrive on the
            // port link.
            using (Process vSocat = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,link=" + vScanner + " pty,raw,echo=0,link=" + vPort) { UseShellExecute = false }))
            using (Form vForm = new Form())
            {
                // Waits up to 50 × 100 ms = 5 s for socat to create both links.
                for (int i = 0; i < 50 && !(File.Exists(vScanner) && File.Exists(vPort)); i++)
                    Thread.Sleep(100);
                DrvBarCodeReader vReader = new DrvBarCodeReader(vForm, "111;4711");
                List<NewBarCodeEventArgs> vCodes = new List<NewBarCodeEventArgs>();
                // The event can come from the pump thread, so the list is locked while adding.
                vReader.NewBarCode += (s, e) => { lock (vCodes) vCodes.Add(e); };
                // Only the port name changes; the other port settings stay as the reader's port
                // already has them.
                vReader.SP.PortName = vPort;
                vReader.BarCodeMode = DrvBarCodeReader.E_BarCodeReaderMode.SeriaPort;
                vReader.Enabled = true;
                bool vStop = false;
                Thread vPump = DataReceivedPump(vReader.SP, () => vStop);
                try
                {
                    using (FileStream vScan = new FileStream(vScanner, FileMode.Open, FileAccess.Write))
                    {
                        vScan.Write(new byte[] { (byte)'4', (byte)'7', (byte)'1', (byte)'1' }, 0, 4);
                        vScan.Flush();
                        for (int i = 0; i < 50 && vCodes.Count == 0; i++)
                            Thread.Sleep(100);
                    }
                    NewBarCodeEventArgs vCode = vCodes.Single();
                    Assert.Equal("4711", vCode.Sbuffer);
                    Assert.Equal(4711L, vCode.Lbuffer);
                    Assert.True(vReader.Result);
                }
                finally
                {
                    // The pump is stopped and joined before the reader is disabled, so no raised
                    // DataReceived runs while the port goes away; socat is killed last.
                    vStop = true;
                    vPump.Join();
                    vReader.Enabled = false;
                    vSocat.Kill();
                }
            }
        }

        /// <summary>
        /// Mono's SerialPort never raises DataReceived (on Windows the port's own event thread
        /// does): this thread stands in for it while bytes wait.
        /// </summary>
        private static Thread DataReceivedPump(SerialPort pPort, Func<bool> pStop)
        {
            // The protected OnDataReceived(SerialDataReceivedEventArgs) raises the event to its
            // handlers, and only reflection can reach it.
            MethodInfo vRaise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance,
                null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
            // The args type has no public constructor; one instance carrying SerialData.Chars is
            // built and reused for every raise.
            object vArgs = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance,
                null, new object[] { SerialData.Chars }, null);
            Thread vPump = new Thread(() =>
            {
                while (!pStop())
                {
                    // Raises the event on each 10 ms poll that finds the port open with unread
                    // bytes, so it keeps coming until the handler has read them.
                    if (pPort.IsOpen && pPort.BytesToRead > 0)
                        vRaise.Invoke(pPort, new[] { vArgs });
                    Thread.Sleep(10);
                }
            }) { IsBackground = true };
            vPump.Start();
            return vPump;
        }
    }
}
