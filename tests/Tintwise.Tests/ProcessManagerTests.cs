/*
 * Runs HERO_ProcessManager.ProcessManager on /bin/sleep and records its ProcessStarted,
 * ProcessExited and ProcessStatusChanged events in _Events, so the tests can compare the exact
 * order of transitions. Each test instance gets its own temp folder for the Busy.sts status file;
 * Chattr switches the folder's append-only attribute, and Dispose clears it before deleting the
 * folder. StandIn loads libwinapi.so with dlopen and turns its hook exports into delegates, so
 * window state and foreground window can be read back after Hide and Show.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using HERO_ProcessManager;
using static HERO_ProcessManager.E_ProcessStatus;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// ProcessManager on real processes (/bin/sleep). Windows keeps a status file that its program
    /// holds open from being deleted; here the status folder is made append-only (chattr +a) while
    /// the program is busy. Window calls go to the user32 stand-in (stubs/WinApi), read back
    /// through its test hooks.
    /// </summary>
    public class ProcessManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets a fresh folder and event list.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "pm-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Event handlers may run on other threads, so every add and the final read lock the list.
        /// </summary>
        private readonly List<string> _Events = new List<string>();

        /// <summary>
        /// Mode 2 is RTLD_NOW: all symbols are resolved when the library loads.
        /// </summary>
        [DllImport("libdl.so.2")] private static extern IntPtr dlopen(string pFile, int pMode);
        [DllImport("libdl.so.2")] private static extern IntPtr dlsym(IntPtr pHandle, string pName);
        private delegate int StateOf(int pHwnd);
        private delegate int Foreground();

        public ProcessManagerTests() { Directory.CreateDirectory(_Folder); }

        public void Dispose()
        {
            // Clears append-only first; while it is set, files in the folder cannot be deleted and
            // the cleanup would fail.
            Chattr("-a");
            try { Directory.Delete(_Folder, true); } catch { }
        }

        private void Chattr(string pFlag)
        {
            Process p = Process.Start(new ProcessStartInfo("chattr", pFlag + " \"" + _Folder + "\"") { UseShellExecute = false });
            p.WaitForExit();
        }

        private static T StandIn<T>(string pName)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Tintwise.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            IntPtr lib = dlopen(Path.Combine(dir, "stubs", "WinApi", "libwinapi.so"), 2);
            // The double cast is needed because C# has no direct conversion from Delegate to an
            // unconstrained type parameter.
            return (T)(object)Marshal.GetDelegateForFunctionPointer(dlsym(lib, pName), typeof(T));
        }

        private ProcessManager Manager()
        {
            ProcessManager manager = new ProcessManager("/bin/sleep", Path.Combine(_Folder, "Busy.sts"), 1);
            manager.ProcessStarted += (s, e) => { lock (_Events) _Events.Add("started"); };
            manager.ProcessExited += (s, e) => { lock (_Events) _Events.Add("exited"); };
            // Status changes are recorded as "Previous>Current" by T, so they compare as plain
            // strings.
            manager.ProcessStatusChanged += (s, e) => { lock (_Events) _Events.Add(T(e.PreviousStatus, e.CurrentStatus)); };
            return manager;
        }

        private static string T(E_ProcessStatus pPrevious, E_ProcessStatus pCurrent) { return pPrevious + ">" + pCurrent; }

        /// <summary>
        /// Polls every 20 ms for up to 10 seconds; the final Assert reports the status actually
        /// reached if it times out.
        /// </summary>
        private static void WaitFor(ProcessManager pManager, E_ProcessStatus pStatus)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (pManager.Status != pStatus && watch.ElapsedMilliseconds < 10000) Thread.Sleep(20);
            Assert.Equal(pStatus, pManager.Status);
        }

        [Fact]
        public void Start_BusyFromTheStatusFile_HideShow_Close()
        {
            ProcessManager manager = Manager();
            // A 30-second sleep keeps the process alive for the whole test.
            Assert.True(manager.Start("30"));
            WaitFor(manager, E_ProcessStatus.StandBy);
            Assert.True(manager.IsRunning);

            // The program marks itself busy: its status file appears and cannot be deleted.
            Chattr("+a");
            // In an append-only folder the file can still be created, but not deleted.
            File.WriteAllText(manager.BusyFullFileName, "busy");
            WaitFor(manager, E_ProcessStatus.Busy);
            // Hiding while Busy changes nothing and raises no status event.
            manager.Hide();
            Assert.Equal(E_ProcessStatus.Busy, manager.Status);

            // No longer busy: a status file that can be deleted is cleared away.
            Chattr("-a");
            // With the attribute cleared, Refresh can delete the status file, and the manager
            // returns to StandBy.
            manager.Refresh();
            Assert.Equal(E_ProcessStatus.StandBy, manager.Status);
            Assert.False(File.Exists(manager.BusyFullFileName));

            int hwnd = (int)manager.ExeProcess.MainWindowHandle;
            manager.Hide();
            Assert.Equal(E_ProcessStatus.Hidden, manager.Status);
            Assert.Equal(0, StandIn<StateOf>("StandInWindowState")(hwnd));
            manager.Show(true);
            Assert.Equal(3, StandIn<StateOf>("StandInWindowState")(hwnd));
            Assert.Equal(hwnd, StandIn<Foreground>("StandInForegroundWindow")());
            Assert.Equal(E_ProcessStatus.StandBy, manager.Status);

            Assert.True(manager.Close());
            WaitFor(manager, E_ProcessStatus.Exited);
            Assert.False(manager.IsRunning);
            // The expected list holds every transition in order; "exited" comes before the
            // StandBy>Exited change.
            lock (_Events)
                Assert.Equal(new[] { "started", T(NeverStarted, StandBy), T(StandBy, Busy), T(Busy, StandBy), T(StandBy, Hidden), T(Hidden, StandBy),
                    "exited", T(StandBy, Exited) }, _Events.ToArray());
        }

        [Fact]
        public void Kill_EndsTheProcess_AndItCanStartAgain()
        {
            ProcessManager manager = Manager();
            Assert.True(manager.Start("30"));
            WaitFor(manager, E_ProcessStatus.StandBy);
            int firstId = manager.ExeProcess.Id;

            Assert.True(manager.Kill());
            WaitFor(manager, E_ProcessStatus.Exited);
            // A second Kill after the process has exited returns false.
            Assert.False(manager.Kill());
            Assert.True(manager.Start("30"));
            WaitFor(manager, E_ProcessStatus.StandBy);
            // Starting again launches a new process rather than reusing the ended one.
            Assert.NotEqual(firstId, manager.ExeProcess.Id);
            manager.Kill();
            WaitFor(manager, E_ProcessStatus.Exited);
            lock (_Events)
                Assert.Equal(new[] { "started", T(NeverStarted, StandBy),
                    "exited", T(StandBy, Exited), "started", T(Exited, StandBy),
                    "exited", T(StandBy, Exited) }, _Events.ToArray());
        }

        [Fact]
        public void Start_RefusedWhileTheFirstRunIsNotYetRefreshed()
        {
            ProcessManager manager = Manager();
            // For 2000 ms after a start, a second Start is refused and the first process is kept.
            manager.RefreshDelayAfterStarted = 2000;
            Assert.True(manager.Start("30"));
            int firstId = manager.ExeProcess.Id;
            Assert.False(manager.Start("30"));
            Assert.Equal(firstId, manager.ExeProcess.Id);
            WaitFor(manager, E_ProcessStatus.StandBy);
            Assert.True(manager.Kill());
            WaitFor(manager, E_ProcessStatus.Exited);
        }

        [Fact]
        public void Start_RefusedForAMissingExe()
        {
            // A path that does not exist is refused without starting anything, so the status stays
            // NeverStarted.
            ProcessManager manager = new ProcessManager(Path.Combine(_Folder, "missing.exe"), "", 0);
            Assert.False(manager.Start());
            Assert.False(manager.IsRunning);
            Assert.Equal(E_ProcessStatus.NeverStarted, manager.Status);
        }
    }
}
