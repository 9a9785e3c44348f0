using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using hDefaultScalePCL;
using Xunit;
using ZalbeTro;
using ZalbeTro.Scales;

namespace Tintwise.Tests
{
    /// <summary>
    /// Starts stubs/SerialScale (a model's line protocol on one end of a socat pty pair) and gives
    /// the other end, which the scale class opens through its Port.PortName.
    /// </summary>
    sealed class ScaleStandIn : IDisposable
    {
        private readonly Process _Process;
        /// <summary>
        /// One pump thread per Attach call; Dispose joins them all before it stops the process.
        /// </summary>
        private readonly List<Thread> _Pumps = new List<Thread>();
        /// <summary>
        /// Volatile so each pump thread sees the flag Dispose sets without any lock.
        /// </summary>
        private volatile bool _Stop;

        public ScaleStandIn(string pModel)
        {
            // Walks up from the test output folder to the folder holding Tintwise.sln, which also
            // holds stubs/SerialScale.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Tintwise.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            // The script path is quoted so a folder with spaces stays one argument, and the model
            // key follows as the next argument. UseShellExecute must be false for the stdin/stdout
            // redirection.
            _Process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "SerialScale", "serialscale.py") + "\" " + pModel)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // Blocks until the script's first line, "READY <pty path>". The prefix is cut by
            // length, not checked, so a different first line gives a wrong name or an exception.
            Port = _Process.StandardOutput.ReadLine().Substring("READY ".Length);
        }

        /// <summary>
        /// The device path of the pty end the scale opens, set once from the READY line.
        /// </summary>
        public string Port { get; private set; }

        // Mono's SerialPort never raises DataReceived (on Windows the port's own event thread
        // does). This stands in for that thread: while bytes wait, it raises the port's event.
        private static readonly MethodInfo _RaiseDataReceived = typeof(SerialPort).GetMethod("OnDataReceived",
            BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);

        /// <summary>
        /// Points the scale's port at this stand-in.
        /// </summary>
        public void Attach(VSerialScale pScale)
        {
            SerialPort port = pScale.Port;
            // Must come before Connect, since the scale opens the port under this name.
            port.PortName = Port;
            if (_RaiseDataReceived == null)
                return;
            // The event args type has no public constructor, so one instance carrying
            // SerialData.Chars is built by reflection and reused for every raise.
            object args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance,
                null, new object[] { SerialData.Chars }, null);
            Thread pump = new Thread(() =>
            {
                while (!_Stop)
                {
                    try
                    {
                        // Raises only while the port is open and has unread bytes, so after
                        // Disconnect the thread just idles. Exceptions, including handler failures
                        // that Invoke wraps, are swallowed so the pump keeps running.
                        if (port.IsOpen && port.BytesToRead > 0)
                            _RaiseDataReceived.Invoke(port, new[] { args });
                    }
                    catch (Exception) { }
                    // The 10 ms poll bounds how late a reading reaches the scale's handler.
                    Thread.Sleep(10);
                }
            }) { IsBackground = true };
            pump.Start();
            _Pumps.Add(pump);
        }

        public void Send(string pCommand)
        {
            _Process.StandardInput.WriteLine(pCommand);
            // Flushing at once lets the script act on each command before the test's next step or
            // sleep.
            _Process.StandardInput.Flush();
        }

        public string Status()
        {
            Send("status");
            // Returns only the single next stdout line. Tests read it as "gross=… tare=… tares=…
            // sir=…".
            return _Process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // Order matters: set the flag and join the pumps (each exits within about 10 ms), then
            // ask the script to quit. An IOException means the pipe is already gone. After 5 s the
            // process is killed.
            _Stop = true;
            _Pumps.ForEach(pump => pump.Join());
            try { Send("quit"); } catch (IOException) { }
            if (!_Process.WaitForExit(5000))
                _Process.Kill();
            _Process.Dispose();
        }
    }

    public class ScalesTests
    {
        private static VSerialScale NewScale(string pModel)
        {
            switch (pModel)
            {
                case "mettler": return new MettlerScale();
                case "radwag": return new RadwagScale();
                case "sartorius": return new SartoriusEntrisScale();
                case "kern": return new KernScale();
                default: return new BacsaBS1100Scale();
            }
        }

        private static VSerialScale Connected(ScaleStandIn pStandIn, string pModel)
        {
            VSerialScale scale = NewScale(pModel);
            // Attach first: the port name must be set before Connect opens it. A failed handshake
            // fails the test right here.
            pStandIn.Attach(scale);
            Assert.True(scale.Connect());
            return scale;
        }

        /// <summary>Runs pTest on a connected scale of the model, its stand-in loaded first; disconnects after.</summary>
        private static void WithConnected(string pModel, string pLoad, Action<ScaleStandIn, VSerialScale> pTest)
        {
            using (ScaleStandIn standIn = new ScaleStandIn(pModel))
            {
                // Loading before Connect means the first reading the scale sees is already this
                // weight.
                standIn.Send(pLoad);
                VSerialScale scale = Connected(standIn, pModel);
                try
                {
                    pTest(standIn, scale);
                }
                finally
                {
                    scale.Disconnect();
                }
            }
        }

        [Theory]
        [InlineData("mettler")]
        [InlineData("radwag")]
        [InlineData("sartorius")]
        [InlineData("kern")]
        [InlineData("bacsa")]
        public void EachModelConnectsReadsItsWeightAndSteadyMarkAndDisconnects(string pModel)
        {
            using (ScaleStandIn standIn = new ScaleStandIn(pModel))
            {
                standIn.Send("load 123.45");
                VSerialScale scale = Connected(standIn, pModel);
                try
                {
                    Assert.Equal(E_ScaleMode.WithDevice, scale.ScaleMode);
                    Assert.Equal(E_ScaleStatus.Ready, scale.ScaleStatus);
                    WeightReceivedArgs last = null;
                    // Subscribed after Connect, so last holds the newest reading after the -7.5
                    // load. It stays null if no reading arrives.
                    scale.WeightReceived += (s, e) => last = e;

                    standIn.Send("load -7.5");
                    // 300 ms after the change the readings are still new, so not steady. After
                    // another 1200 ms the same value has held long enough.
                    Thread.Sleep(300);
                    Assert.False(scale.IsFromScaleSteady());
                    Thread.Sleep(1200);
                    Assert.True(scale.IsFromScaleSteady());
                    Assert.Equal(-7.5, scale.CurrentWeight.ScaleWeight, 2);
                    Assert.Equal(-7.5, last.PCWeight, 2);
                    Assert.Equal(2, scale.ScaleDigits);
                }
                finally
                {
                    // Disconnect is asserted inside finally. The checks after it show a
                    // disconnected scale has a closed port, NotConnected mode and Unknow status.
                    Assert.True(scale.Disconnect());
                }
                Assert.False(scale.Port.IsOpen);
                Assert.Equal(E_ScaleMode.NotConnected, scale.ScaleMode);
                Assert.Equal(E_ScaleStatus.Unknow, scale.ScaleStatus);
            }
        }

        [Fact]
        public void SilentScaleFailsToConnectOrTimesOutAndErrorLinesGiveDataError()
        {
            using (ScaleStandIn standIn = new ScaleStandIn("kern"))
            {
                standIn.Send("load 20");
                standIn.Send("silent");
                VSerialScale scale = NewScale("kern");
                standIn.Attach(scale);
                scale.ConnectionTimeOut = 1000;
                scale.CommunicationTimeOut = 1000;
                Assert.False(scale.Connect());
                Assert.False(scale.Port.IsOpen);
                Assert.Equal(E_ScaleStatus.Unknow, scale.ScaleStatus);

                standIn.Send("talk");
                Assert.True(scale.Connect());
                List<E_ScaleStatus> statuses = new List<E_ScaleStatus>();
                // Subscribed after this Connect, so only later changes are recorded. The lock is
                // there because the event comes from the port's thread while the test thread reads
                // the list.
                scale.ScaleStatusChanged += (s, e) => { lock (statuses) statuses.Add(e.Status); };
                Thread.Sleep(1000);
                Assert.True(scale.IsSteady);

                standIn.Send("silent");
                // 2.5 s of silence exceeds CommunicationTimeOut (1000 ms): the status becomes
                // COMunication_Error and the weight is no longer steady.
                Thread.Sleep(2500);
                Assert.Equal(E_ScaleStatus.COMunication_Error, scale.ScaleStatus);
                Assert.False(scale.CurrentWeight.IsSteady);

                standIn.Send("error 6");
                standIn.Send("talk");
                Thread.Sleep(1500);
                scale.Disconnect();
                // The expected list has no repeats, so each status change is raised once.
                // Disconnect adds the final Unknow.
                lock (statuses)
                    Assert.Equal(new[] { E_ScaleStatus.COMunication_Error, E_ScaleStatus.Data_Error, E_ScaleStatus.Ready, E_ScaleStatus.Unknow }, statuses.ToArray());
            }
        }

        [Fact]
        public void RealTareResendsUntilZeroAndFailsWhenTheScaleNeverZeroes()
        {
            WithConnected("mettler", "load 100", (standIn, scale) =>
            {
                Assert.Contains("sir=1", standIn.Status());
                scale.DefaultSteadyMinTime = 500;
                scale.DefaultSteadyMinCount = 4;
                // Steady needs 4 readings over 500 ms. An unanswered tare is resent every 700 ms.
                // The 1 s sleep lets the window fill first.
                scale.TareReSendInterval = 700;
                Thread.Sleep(1000);

                standIn.Send("droptare 1");
                Assert.Equal(E_TareResult.Ok, scale.Tare());
                Assert.Equal("gross=100.00 tare=100.00 tares=2 sir=1", standIn.Status());
                Assert.Equal(0, scale.CurrentWeight.ScaleWeight, 2);
                Assert.Equal(100, scale.CurrentTotalWeight.ScaleWeight, 2);
                Assert.Equal(E_ScaleStatus.Ready, scale.ScaleStatus);

                standIn.Send("droptare 100");
                standIn.Send("load 150");
                scale.TareTimeOut = 2500;
                Assert.Equal(E_TareResult.Failed, scale.Tare());
                string status = standIn.Status();
                Assert.StartsWith("gross=150.00 tare=100.00", status);
                // Field 2 of the space-split status line is "tares=N".
                Assert.True(int.Parse(status.Split(' ')[2].Substring("tares=".Length)) >= 4, status);
                // A failed tare leaves the status Ready.
                Assert.Equal(E_ScaleStatus.Ready, scale.ScaleStatus);
            });
        }

        [Fact]
        public void VirtualTareIsKeptInSoftwareAndSubtractedFromLaterReadings()
        {
            WithConnected("bacsa", "load 250", (standIn, scale) =>
            {
                Assert.Equal(E_TareMode.Virtual, scale.TareMode);
                scale.DefaultSteadyMinTime = 500;
                scale.DefaultSteadyMinCount = 4;
                Thread.Sleep(1000);
                Assert.Equal(E_TareResult.Ok, scale.Tare());
                Assert.Equal(250, scale.CurrentTareWeight.ScaleWeight, 2);
                Assert.Contains("tare=0.00", standIn.Status());

                standIn.Send("load 290");
                Thread.Sleep(1200);
                // The net is the reading minus the software tare: 290 - 250 = 40. The total stays
                // the raw 290.
                Assert.Equal(40, scale.CurrentWeight.ScaleWeight, 2);
                Assert.Equal(290, scale.CurrentTotalWeight.ScaleWeight, 2);
            });
        }

        [Fact]
        public void TareOfADisconnectedScaleFailsAndLeavesItDisconnected()
        {
            WithConnected("bacsa", "load 0", (standIn, scale) =>
            {
                scale.DefaultSteadyMinTime = 500;
                scale.DefaultSteadyMinCount = 4;
                // Polls up to 50 × 100 ms = 5 s for the zero load to turn steady.
                for (int i = 0; i < 50 && !scale.CurrentWeight.IsSteady; i++) Thread.Sleep(100);
                Assert.True(scale.CurrentWeight.IsSteady);
                scale.Disconnect();
                // The last steady zero reading is stale: it must not make the tare succeed.
                Assert.Equal(E_TareResult.Failed, scale.Tare());
                // Tare does not reconnect: the scale stays disconnected with status Unknow.
                Assert.Equal(E_ScaleStatus.Unknow, scale.ScaleStatus);
                Assert.False(scale.IsConnected);
            });
        }

        [Fact]
        public void SteadyWeightComesFromTheScalesFlagAndNotFromErrorLines()
        {
            // 5 g is under the Radwag threshold, so only the scale's own steady flag counts.
            WithConnected("radwag", "load 5", (standIn, vscale) =>
            {
                // Called through IDefaultScale, so the interface's GetCurrentSteadyWeight is what
                // gets tested.
                IDefaultScale scale = vscale;
                vscale.SteadyTimeOut = 1500;
                IGetSteadyWeightResult result = scale.GetCurrentSteadyWeight(0.01, 500, 4, 4);
                Assert.True(result.IsSteady);
                Assert.Equal(5, result.Weight, 2);

                standIn.Send("error 1000");
                Thread.Sleep(300);
                // After the error lines the same call reports not steady, while the status stays
                // Ready.
                Assert.False(scale.GetCurrentSteadyWeight(0.01, 500, 4, 4).IsSteady);
                Assert.Equal(E_ScaleStatus.Ready, scale.ScaleStatus);
            });
        }

        [Fact]
        public void SteadyWeightFromTheTimeAndCountWindowIsNotTakenWhileTheWeightMoves()
        {
            WithConnected("mettler", "load 50", (standIn, scale) =>
            {
                scale.SteadyTimeOut = 1500;
                SteadyWeight steady = scale.GetSteadyWeight(0.01, 500, 4);
                Assert.True(steady.IsSteady);
                Assert.Equal(50, steady.ScaleWeight, 2);

                standIn.Send("flow 5");
                Thread.Sleep(300);
                Assert.False(scale.GetSteadyWeight(0.01, 500, 4).IsSteady);
            });
        }

        [Fact]
        public void FlowRateAndSteadyFlowRateAreDetectedWhileTheWeightGrows()
        {
            WithConnected("sartorius", "load 10", (standIn, scale) =>
            {
                standIn.Send("flow 6");
                scale.StartDetectSteadyFlowRate(1.0);
                Thread.Sleep(4000);
                // The bounds are 360 ± 60 per minute. The kg bounds are the same values divided by
                // 1000, and the litre bounds match the kg ones.
                Assert.InRange(scale.CurrentScaleUnitPerMinuteFlowRate, 300, 420);
                Assert.InRange(scale.KgPerMinuteFlowRate, 0.3, 0.42);
                Assert.True(scale.DetectedSteadyFlowRate.IsCurrentlySteady);
                Assert.True(scale.StopDetectSteadyFlowRate());
                Assert.InRange(scale.DetectedSteadyFlowRate.SteadyFlowRate.LtPerMinuteFlowRate, 0.3, 0.42);
            });
        }

        [Fact]
        public void PluginSelectorListsTheFoldersScalesAndTheChosenOneDrivesItsModel()
        {
            // A fresh folder under a unique GUID name holds only the two copied plugin DLLs, so
            // the selector finds nothing else.
            string folder = Path.Combine(Path.GetTempPath(), "twscales" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string dll in new[] { "HERODefaultScalesPlugin.dll", "NorleNor.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll), Path.Combine(folder, dll));

            SerialScalePluginSelector selector = new SerialScalePluginSelector() { PluginPath = folder };
            List<AvailableScalePlugin> scales = selector.GetAvailableScales();
            // Exactly these four codes, compared after sorting, since the selector's order is not
            // asserted.
            Assert.Equal(new[] { "Kern Scale", "Mettler Toledo Standard Scale", "Radwag Scale", "Sartorius Entris Scale" },
                scales.Select(item => item.Scale.ScaleCode).OrderBy(code => code));

            // ?. yields null when no Kern entry is listed, and the next assert then fails.
            VSerialScale chosen = scales.FirstOrDefault(item => item.Scale.ScaleCode.Equals("Kern Scale"))?.Scale as VSerialScale;
            Assert.IsAssignableFrom<KernScale>(chosen);
            using (ScaleStandIn standIn = new ScaleStandIn("kern"))
            {
                standIn.Send("load 42");
                standIn.Attach(chosen);
                Assert.True(chosen.Connect());
                // Waits for readings to arrive before CurrentScaleWeight is read.
                Thread.Sleep(800);
                Assert.Equal(42, chosen.CurrentScaleWeight, 2);
                chosen.Disconnect();
            }
        }
    }

    /// <summary>
    /// Runs in one collection with the other tests that answer WinForms dialogs (BarcodeTests):
    /// Application.OpenForms is shared by all threads.
    /// </summary>
    [Collection("HERO_SW registry")]
    public class ManualScaleTests
    {
        /// <summary>
        /// Answers the next dialog the calling thread shows (a timer ticks inside its modal loop).
        /// A dialog that can't be answered, or none found in 10 s, is closed, so no test is left
        /// waiting on a window.
        /// </summary>
        private static System.Windows.Forms.Timer AnswerDialog(Action<Form> pAnswer)
        {
            // A WinForms timer ticks on the creating thread's message loop, which keeps running
            // inside ShowDialog, so the handler runs while the test thread is blocked in Tare or
            // GetCurrentSteadyWeight.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 200 };
            int ticks = 0;
            timer.Tick += (s, e) =>
            {
                // !InvokeRequired keeps only forms owned by this thread, and LastOrDefault takes
                // the newest matching one. Message boxes are recognised by type name.
                Form[] mine = Application.OpenForms.Cast<Form>().Where(item => item.Visible && !item.InvokeRequired).ToArray();
                Form form = mine.LastOrDefault(item => item.Controls.OfType<Button>().Count() >= 2
                    && (item is frmGetWeight || item.GetType().FullName.StartsWith("System.Windows.Forms.MessageBox")));
                if (form != null)
                {
                    timer.Stop();
                    try { pAnswer(form); }
                    catch (Exception) { form.Close(); }
                }
                else if (++ticks > 50)
                {
                    timer.Stop();
                    Array.ForEach(mine, item => item.Close());
                }
            };
            timer.Start();
            // Callers dispose it in a using block, which also stops a timer that never found its
            // dialog.
            return timer;
        }

        private static void Click(Form pForm, DialogResult pResult)
        {
            // Matches a button whose text equals the enum name, e.g. "OK" or "Cancel". If none
            // matches, First throws and AnswerDialog closes the form.
            pForm.Controls.OfType<Button>().First(button => button.Text == pResult.ToString()).PerformClick();
        }

        [Fact]
        public void ManualScaleAsksToTareAndForTheWeightAndTakesATypedTare()
        {
            ManualScale scale = new ManualScale();
            Assert.True(scale.Connect());
            using (AnswerDialog(form => Click(form, DialogResult.Cancel)))
                Assert.Equal(E_TareResult.Failed, scale.Tare());
            using (AnswerDialog(form => Click(form, DialogResult.OK)))
                Assert.Equal(E_TareResult.Ok, scale.Tare());

            using (AnswerDialog(form =>
            {
                // The comma decimal is read as 250.5, per the assert below. The checked box makes
                // this typed weight the next tare.
                form.Controls["txtWeight"].Text = "250,5";
                ((CheckBox)form.Controls["chkTareManagement"]).Checked = true;
                Click(form, DialogResult.OK);
            }))
            {
                IGetSteadyWeightResult typed = scale.GetCurrentSteadyWeight();
                Assert.True(typed.IsSteady);
                Assert.Equal(250.5, typed.Weight, 2);
            }

            // The typed weight becomes the tare, with no message to answer.
            using (AnswerDialog(form => Click(form, DialogResult.Cancel)))
                Assert.Equal(E_TareResult.Ok, scale.Tare());
            using (AnswerDialog(form =>
            {
                form.Controls["txtWeight"].Text = "290.5";
                Click(form, DialogResult.OK);
            }))
                Assert.Equal(40, scale.GetCurrentSteadyWeight().Weight, 2);
            using (AnswerDialog(form => Click(form, DialogResult.Cancel)))
                Assert.Equal(40, scale.GetCurrentSteadyWeight().Weight, 2);
        }
    }
}
