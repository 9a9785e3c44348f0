/*
 * Tests the GARDENIA board command driver and GARDENIADispenser against a Python script that
 * emulates the ModBus board on a pseudo-terminal, which is reached through a "COMn" symlink. Each
 * test starts its own board process with a random port number and usually a fresh data folder. It
 * opens a connection and closes it in a finally block, while the using block ends the process and
 * removes the link and EEPROM file. Besides going through the driver, tests act on the board
 * directly: Command injects events such as an alarm, and Reg reads a register back to check what
 * the driver wrote.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TelbeLia;
using VelvoVex;
using hDispenserInterfaces;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// Runs stubs/GardeniaBoard/gardeniaboard.py (the GARDENIA ModBus board on a socat pty) and links
    /// its port as "COM<n>" in the working directory, where Mono's SerialPort opens the driver's "COMn".
    /// </summary>
    sealed class GardeniaBoardStandIn : IDisposable
    {
        /// <summary>
        /// The script process: its standard input takes commands, and its standard output gives the
        /// port line at start and one line per Reg query.
        /// </summary>
        private readonly Process _Proc;
        /// <summary>
        /// Symlink in the current directory pointing at the script's pty; Dispose deletes it.
        /// </summary>
        private readonly string _Link;
        public readonly int PortNumber;
        /// <summary>
        /// A GUID keeps each board's EEPROM file unique in the temp folder, so parallel boards
        /// never share saved data.
        /// </summary>
        public readonly string EEPromFile = Path.Combine(Path.GetTempPath(), "gardenia" + Guid.NewGuid().ToString("N") + ".eep");

        /// <summary>A board reporting pBoardIndex (AECV 3), the second of a two-board dispenser when 1.</summary>
        public GardeniaBoardStandIn(int pBoardIndex = 0)
        {
            // Only a nonzero index seeds the EEPROM file; for index 0 no file exists until the
            // board saves, which Board_keeps_what_is_saved_to_EEPROM relies on.
            if (pBoardIndex != 0) File.WriteAllText(EEPromFile, "{\"1007\": " + pBoardIndex + "}");
            // First guess assumes the usual bin/<config>/<framework> depth below the test project;
            // the loop below searches upward when that guess is missing.
            string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/GardeniaBoard/gardeniaboard.py"));
            // Each pass tries <dir>/stubs/GardeniaBoard/gardeniaboard.py and climbs one parent;
            // the loop ends at the first existing file or past the root, leaving the last
            // candidate.
            for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null && !File.Exists(script); d = d.Parent)
                script = Path.Combine(d.FullName, "stubs/GardeniaBoard/gardeniaboard.py");
            // The script gets the mode "board" and the EEPROM path, both quoted for paths with
            // spaces; redirecting the streams requires UseShellExecute to be false.
            ProcessStartInfo psi = new ProcessStartInfo("python3", "\"" + script + "\" board \"" + EEPromFile + "\"")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            _Proc = Process.Start(psi);
            // Blocks until the script prints its first line; the pty path is taken after a
            // 6-character prefix.
            string port = _Proc.StandardOutput.ReadLine().Substring(6);
            // Random port in 200..899, giving link names COM200 to COM899.
            PortNumber = 200 + new Random().Next(700);
            _Link = Path.Combine(Environment.CurrentDirectory, "COM" + PortNumber);
            // ln -s will not replace an existing name, so a leftover link from an earlier run is
            // removed first; File.Delete does nothing when the file is absent.
            File.Delete(_Link);
            // Waiting for ln to exit ensures the link exists before any driver tries to open COMn.
            Process.Start("ln", "-s " + port + " " + _Link).WaitForExit();
        }

        /// <summary>
        /// Writes a command with no reply expected, then sleeps 100 ms so the board has acted
        /// before the caller's next query, as the alarm tests assume.
        /// </summary>
        public void Command(string pCommand) { _Proc.StandardInput.WriteLine(pCommand); _Proc.StandardInput.Flush(); Thread.Sleep(100); }

        /// <summary>The board's double word at an AECV address.</summary>
        public long Reg(int pAECV) { _Proc.StandardInput.WriteLine("reg " + pAECV); _Proc.StandardInput.Flush(); return long.Parse(_Proc.StandardOutput.ReadLine()); }

        /// <summary>
        /// Asks the script to quit and waits up to 2 s, then kills it if it is still running; each
        /// step swallows exceptions so the link and EEPROM file are always deleted.
        /// </summary>
        public void Dispose()
        {
            try { _Proc.StandardInput.WriteLine("quit"); _Proc.StandardInput.Flush(); _Proc.WaitForExit(2000); } catch (Exception) { }
            try { if (!_Proc.HasExited) _Proc.Kill(); } catch (Exception) { }
            File.Delete(_Link);
            File.Delete(EEPromFile);
        }
    }

    /// <summary>
    /// Tests of the raw board driver, the dispenser, its calibration and settings persistence, and
    /// its forms; each test opens a new board.
    /// </summary>
    public class GardeniaTests
    {
        /// <summary>
        /// Opens the command driver on the board's COM number with the second argument false,
        /// failing the test at once if the connection is refused.
        /// </summary>
        private static GARDENIABoardCmdDrv Open(GardeniaBoardStandIn pBoard)
        {
            GARDENIABoardCmdDrv drv = new GARDENIABoardCmdDrv();
            Assert.True(drv.OpenConnection(pBoard.PortNumber, false));
            return drv;
        }

        /// <summary>
        /// Polls the status up to 100 times at 100 ms (about 10 s) until a read succeeds and pUntil
        /// holds. It returns the last status even on timeout, so callers assert on the result.
        /// </summary>
        private static GARDENIAGetStatusResult WaitStatus(GARDENIABoardCmdDrv pDrv, Func<GARDENIAGetStatusResult, bool> pUntil)
        {
            GARDENIAGetStatusResult s = null;
            for (int i = 0; i < 100; i++)
            {
                s = pDrv.GetStatus();
                // A failed read never counts as a match, even if its StatusEnum would pass pUntil.
                if (s.eResult == E_MessageResult.Ok && pUntil(s)) break;
                Thread.Sleep(100);
            }
            return s;
        }

        [Fact]
        public void Board_connection_reads_the_version_and_status_and_closes()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            {
                GARDENIABoardCmdDrv drv = Open(board);
                try
                {
                    GARDENIAGetVersionResult v = drv.GetVersion();
                    Assert.Equal(E_MessageResult.Ok, v.eResult);
                    // The script reports an MSM01 board with version 2 release 3.
                    Assert.Equal(E_TelrevexGardeniaBoardType.MSM01, v.BoardType);
                    Assert.Equal(2, v.VersionNumber);
                    Assert.Equal(3, v.VersionRelease);

                    GARDENIAGetStatusResult s = drv.GetStatus();
                    Assert.Equal(E_MessageResult.Ok, s.eResult);
                    Assert.True(s.GetStatusWordFlag(E_GARDENIAStatusWordFlags.Presence24Vdc));
                    Assert.Equal(E_GARDENIAStatus.StandBy, s.StatusEnum);
                }
                finally { drv.CloseConnection(); }
                // After CloseConnection the driver reports disconnected, and a status query gives
                // a non-Ok result instead of throwing.
                Assert.False(drv.IsConnected);
                Assert.NotEqual(E_MessageResult.Ok, drv.GetStatus().eResult);
            }
        }

        [Fact]
        public void Board_dispenses_volumetric_components_when_started_and_levels_fall()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            {
                GARDENIABoardCmdDrv drv = Open(board);
                try
                {
                    // Slots 0 and 1 are filled: circuit 3 with 199500 steps and circuit 5 with
                    // 2000, both at speed 2000.
                    GARDENIAWriteVolumetricDispenseDataArgs d = new GARDENIAWriteVolumetricDispenseDataArgs(0, 2);
                    d.CompControlWord[0].Circuit = 3;
                    d.CompControlWord[0].Speed = 2000;
                    d.Steps[0] = 199500;
                    d.CompControlWord[1].Circuit = 5;
                    d.CompControlWord[1].Speed = 2000;
                    d.Steps[1] = 2000;
                    Assert.Equal(E_MessageResult.Ok, drv.WriteVolumetricDispenseData(d).eResult);
                    Assert.Equal(E_MessageResult.Ok, drv.WriteStartDispensing(new GARDENIAWriteStartDispensingArgs(true, 0)).eResult);

                    GARDENIAGetStatusResult s = WaitStatus(drv, r => r.StatusEnum == E_GARDENIAStatus.VolumetricDispensing);
                    Assert.True(s.GetStatusWordFlag(E_GARDENIAStatusWordFlags.AutomaticDosing));
                    GARDENIAGetPumpsStatusWordResult pumps = drv.GetPumpsStatusWord();
                    Assert.True(pumps.GetPumpStatus(3));
                    // Only one pump runs at a time, since circuit 5 has not started while circuit
                    // 3 pumps.
                    Assert.Equal(1, pumps.GetPumpsRunningCount(0));
                    s = WaitStatus(drv, r => r.StatusEnum == E_GARDENIAStatus.StandBy);
                    Assert.Equal(E_GARDENIAStatus.StandBy, s.StatusEnum);

                    GARDENIAGetActualDispensingPumpStepsResult steps = drv.GetActualDispensingPumpSteps(0);
                    // After standby the board still reports the last component (index 1) and its
                    // 2000 steps.
                    Assert.Equal(2000, steps.ActualDispensingPumpSteps);
                    Assert.Equal(1, drv.GetActualDispensingComp(0).ActualDispensingComp);
                    GARDENIAGetPumpStepsResult pumpSteps = drv.GetPumpSteps(0);
                    Assert.Equal(199500, pumpSteps.PumpSteps(3));
                    Assert.Equal(2000, pumpSteps.PumpSteps(5));
                    // Circuit 4 was never in the formula, so its counter stays 0.
                    Assert.Equal(0, pumpSteps.PumpSteps(4));
                    GARDENIAGetLevelsStatusWordResult levels = drv.GetLevelsStatusWord();
                    Assert.Equal(E_MessageResult.Ok, levels.eResult);
                    // Level flags are indexed from 0, so index 2 is circuit 3; its 199500 steps
                    // set the flag, while circuit 5 (index 4) with 2000 steps does not.
                    Assert.True(levels.GetLevelStatus(2));   // circuit 3 ran low
                    Assert.False(levels.GetLevelStatus(4));
                }
                finally { drv.CloseConnection(); }
            }
        }

        [Fact]
        public void Board_alarm_stops_the_dispense_and_the_reset_restores_it()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            {
                GARDENIABoardCmdDrv drv = Open(board);
                try
                {
                    // The injected alarm is visible on the next status read because Command waits
                    // 100 ms.
                    board.Command("alarm");
                    GARDENIAGetStatusResult s = drv.GetStatus();
                    Assert.Equal(E_GARDENIAStatus.Alarm, s.StatusEnum);
                    Assert.True(s.GetAlarmFlag(E_GARDENIAAlarmFlags.DispenserInStop));

                    GARDENIAWriteSettingsControlWordArgs reset = new GARDENIAWriteSettingsControlWordArgs();
                    reset[E_GARDENIASettingsControlWord.AlarmReset] = true;
                    // Setting only the AlarmReset bit of the control word brings the board back to
                    // StandBy.
                    Assert.Equal(E_MessageResult.Ok, drv.WriteSettingsControlWord(reset).eResult);
                    Assert.Equal(E_GARDENIAStatus.StandBy, drv.GetStatus().StatusEnum);
                }
                finally { drv.CloseConnection(); }
            }
        }

        [Fact]
        public void Board_keeps_what_is_saved_to_EEPROM()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            {
                GARDENIABoardCmdDrv drv = Open(board);
                try
                {
                    GARDENIAWriteTimeOutArgs t = new GARDENIAWriteTimeOutArgs();
                    t.BoardIndex = -1;
                    t.CupTimeOut = 12345;
                    t.ElevatorTimeOut = 54321;
                    Assert.Equal(E_MessageResult.Ok, drv.WriteTimeOut(t).eResult);
                    // Writing the timeouts changes only the board's live registers; the EEPROM
                    // file appears only after SaveDataOnEEProm.
                    Assert.False(File.Exists(board.EEPromFile));
                    Assert.Equal(E_MessageResult.Ok, drv.SaveDataOnEEProm().eResult);
                    string saved = File.ReadAllText(board.EEPromFile);
                    Assert.Contains("12345", saved);
                }
                finally { drv.CloseConnection(); }
            }
        }

        /// <summary>
        /// A new GUID-named folder per call keeps settings, calibration and canister files from
        /// leaking between tests; the folders are not removed.
        /// </summary>
        internal static string NewDataPath()
        {
            string d = Path.Combine(Path.GetTempPath(), "gardeniadata" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        [Fact]
        public void Dispenser_opens_the_connection_loading_and_writing_its_settings()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            {
                GARDENIADispenser d = new GARDENIADispenser();
                string data = NewDataPath();
                // Opening with a data path loads the dispenser's settings and writes them to the
                // board, which the register checks against 28, 29 and 24 confirm.
                Assert.True(d.OpenConnection(board.PortNumber, false, data));
                try
                {
                    Assert.Equal(2, d.BoardVersion.VersionNumber);
                    Assert.Equal(E_TelrevexGardeniaBoardType.MSM01, d.BoardVersion.BoardType);
                    Assert.Equal(d.Settings.CupTimeOut, board.Reg(28));
                    Assert.Equal(d.Settings.ElevatorTimeOut, board.Reg(29));
                    Assert.Equal(d.Agitation.TimeOnMSec, board.Reg(24));
                    Assert.True(d.Calibration.Count >= 16);
                    Assert.True(d.Canisters.Count > 0);
                }
                finally { d.CloseConnection(); }
                Assert.False(d.BoardCmdDrv.IsConnected);
            }
        }

        [Fact]
        public void Dispenser_refreshes_status_raises_and_restores_the_alarm()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            {
                GARDENIADispenser d = new GARDENIADispenser();
                Assert.True(d.OpenConnection(board.PortNumber, false, NewDataPath()));
                try
                {
                    Assert.True(d.RefreshStatus());
                    // With the mode not yet set to Dispensing, a healthy board is still not ready.
                    Assert.False(d.IsReadyToDispense(true));   // ready only in the dispensing mode
                    d.Mode = E_DispenserMode.Dispensing;
                    Assert.True(d.IsReadyToDispense(true));
                    Assert.False(d.IsInAlarm(true));
                    board.Command("alarm");
                    // The alarm set on the board is read back by IsInAlarm(true) and also blocks
                    // readiness.
                    Assert.True(d.IsInAlarm(true));
                    Assert.False(d.IsReadyToDispense(true));
                    Assert.True(d.RestoreAlarm());
                    Assert.False(d.IsInAlarm(true));
                    Assert.True(d.WaitForStandBy());
                }
                finally { d.CloseConnection(); }
            }
        }

        [Fact]
        public void Dispenser_dispenses_a_formula_volumetrically_and_reports_it_and_an_abort_stops_the_pumps()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            {
                GARDENIADispenser d = new GARDENIADispenser();
                Assert.True(d.OpenConnection(board.PortNumber, false, NewDataPath()));
                try
                {
                    // Dispensing needs this mode; see the readiness test above.
                    d.Mode = E_DispenserMode.Dispensing;
                    DispensingFormula f = new DispensingFormula();
                    f.Add(new DispensingFormulaComp(3, 2.0, false));
                    f.Add(new DispensingFormulaComp(5, 1.0, false));
                    DispensingFormulaReport r = d.DispenseFormula(f);
                    Assert.Equal(E_DispenseResult.Ok, r.eResult);
                    GARDENIAGetPumpStepsResult steps = d.BoardCmdDrv.GetPumpSteps(0);
                    int s3 = d.Calibration.GetItemFromCircuit(3).VolumetricThresholds.GetThresholdFromML(2.0).CalculateSteps(2.0);
                    // 2 ml at 576 steps per ml gives 1152 steps.
                    Assert.Equal(1152, s3);   // an uncalibrated pump: 576 steps a ml
                    // The board counts the suck-back steps on top of the dispense steps for
                    // circuit 3.
                    Assert.Equal(s3 + d.Calibration.GetItemFromCircuit(3).SuckBackSteps, steps.PumpSteps(3));
                    Assert.True(steps.PumpSteps(5) > 0);
                    Assert.Equal(2.0, r[0].DispG, 2);
                    Assert.Equal(1.0, r[1].DispG, 2);

                    // The abort clears the start command: the board's pumps stop short of the formula.
                    int before = d.BoardCmdDrv.GetPumpSteps(0).PumpSteps(3);
                    f = new DispensingFormula();
                    // 300 ml × 576 steps/ml = 172800 steps.
                    f.Add(new DispensingFormulaComp(3, 300.0, false));   // 172800 steps: about 9 s of pumping
                    // The dispense blocks, so it runs on another thread while this one aborts; the
                    // lambda overwrites r with the aborted report.
                    Thread t = new Thread(() => r = d.DispenseFormula(f));
                    t.Start();
                    // Polls register 1 up to 100 times at 100 ms until it is nonzero, which the
                    // tests treat as a pump running.
                    for (int i = 0; i < 100 && board.Reg(1) == 0; i++) Thread.Sleep(100);   // a pump runs
                    Assert.True(d.Abort());
                    t.Join();
                    Assert.Equal(E_DispenseResult.Aborted, r.eResult);
                    Assert.Equal(0, board.Reg(1));
                    // The pump moved at least 1 step but fewer than the 172800 asked for, so it
                    // stopped mid-formula.
                    Assert.InRange(d.BoardCmdDrv.GetPumpSteps(0).PumpSteps(3) - before, 1, 172800 - 1);
                }
                finally { d.CloseConnection(); }
            }
        }

        [Fact]
        public void Dispenser_stops_the_other_board_when_one_board_alarms_during_a_volumetric_round()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            using (GardeniaBoardStandIn board2 = new GardeniaBoardStandIn(1))
            {
                GARDENIADispenser d = new GARDENIADispenser();
                // This overload takes a port list and no data path, so the path is set beforehand.
                d.DataPath = NewDataPath();
                Assert.True(d.OpenConnection(new List<int> { board.PortNumber, board2.PortNumber }, false));
                try
                {
                    // Canisters are set to 32 so that circuit 19, on the second board, has one.
                    Assert.True(d.Canisters.InitCanisters(32));
                    d.Mode = E_DispenserMode.Dispensing;
                    DispensingFormula f = new DispensingFormula();
                    f.Add(new DispensingFormulaComp(3, 300.0, false));    // board 0
                    f.Add(new DispensingFormulaComp(19, 300.0, false));   // board 1; about 9 s of pumping each
                    DispensingFormulaReport r = null;
                    Thread t = new Thread(() => r = d.DispenseFormula(f));
                    t.Start();
                    // Waits until both boards report a running pump, so the alarm hits a round in
                    // progress on each.
                    for (int i = 0; i < 100 && (board.Reg(1) == 0 || board2.Reg(1) == 0); i++) Thread.Sleep(100);   // both pumps run
                    board.Command("alarm");
                    t.Join();
                    // Any failure result is accepted; the test only needs the dispense to end.
                    Assert.NotEqual(E_DispenseResult.NoError, r.eResult);
                    // Gives the second board up to 2 s to stop its pump after the dispense
                    // returns.
                    for (int i = 0; i < 20 && board2.Reg(1) != 0; i++) Thread.Sleep(100);
                    Assert.Equal(0, board2.Reg(1));   // the second board's pump stopped too
                }
                finally { d.CloseConnection(); }
            }
        }

        [Fact]
        public void Calibration_data_is_saved_to_XML_and_loaded_back()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            {
                string data = NewDataPath();
                GARDENIADispenser d = new GARDENIADispenser();
                Assert.True(d.OpenConnection(board.PortNumber, false, data));
                GARDENIACalibrationData c = d.Calibration.GetItemFromCircuit(3);
                c.SuckBackSteps = 40;
                c.SuckBackSpeedPerc = 35;
                c.VolumetricThresholds[1].Factor = 1.25;
                c.VolumetricThresholds[1].SuckBackWaitingTimeMSec = 300;
                c.VolumetricThresholds[1].GravimetricCalibrationData.Tail = 0.42;
                // Only circuit 3 and the multi-canister settings are written to disk; the circuit
                // 4 change stays in memory.
                Assert.True(c.Save());
                d.Calibration.GetItemFromCircuit(4).SuckBackSteps = 99;   // not saved
                d.Calibration.MultiCanister.GravimetricThresholdML = 1.75;
                Assert.True(d.Calibration.MultiCanister.Save());

                // Setting DataPath reloads the calibration, so circuit 3 comes back as a new
                // object with the saved values.
                d.DataPath = data;   // the program reloads the calibration from the data path
                try
                {
                    GARDENIACalibrationData c2 = d.Calibration.GetItemFromCircuit(3);
                    Assert.NotSame(c, c2);
                    Assert.Equal(40, c2.SuckBackSteps);
                    Assert.Equal(35, c2.SuckBackSpeedPerc);
                    Assert.Equal(1.25, c2.VolumetricThresholds[1].Factor);
                    Assert.Equal(300, c2.VolumetricThresholds[1].SuckBackWaitingTimeMSec);
                    Assert.Equal(0.42, c2.VolumetricThresholds[1].GravimetricCalibrationData.Tail);
                    // Circuit 4 reverts to 25 because its change of 99 was never saved.
                    Assert.Equal(25, d.Calibration.GetItemFromCircuit(4).SuckBackSteps);
                    // A separate instance loads from the file, proving the 1.75 value was saved
                    // and not just kept in memory.
                    MultiCanisterSettings m = new MultiCanisterSettings(d.Calibration);
                    Assert.True(m.Load());
                    Assert.Equal(1.75, m.GravimetricThresholdML);
                }
                finally { d.CloseConnection(); }
            }
        }

        [Fact]
        public void Canisters_and_manual_commands_forms_open_with_the_driver_data_and_save_changes()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            {
                GARDENIADispenser d = new GARDENIADispenser();
                Assert.True(d.OpenConnection(board.PortNumber, false, NewDataPath()));
                try
                {
                    using (frmGARDENIACanisters f = new frmGARDENIACanisters(d, true))
                    {
                        f.Show();
                        Assert.Equal(d.Canisters.Count, f.grid.Rows.Count);
                        // Rows are indexed from 0 and circuits from 1, so row 2 holds circuit 3.
                        Assert.Equal(3, Convert.ToInt32(f.grid.Rows[2].Cells[0].Value));
                        f.grid.Rows[2].Cells[1].Value = "Oxide red";
                        f.grid.Rows[2].Cells[2].Value = 1000.0;
                        Assert.True(f.SaveData());
                    }
                    // Reloading from disk shows that SaveData persisted the edited name and
                    // capacity.
                    Assert.True(d.Canisters.LoadAll());
                    Assert.Equal("Oxide red", d.Canisters[2].CanisterName);
                    Assert.Equal(1000.0, d.Canisters[2].Settings.Capacity);

                    using (frmGARDENIAManualCommands f = new frmGARDENIAManualCommands(d, d.Canisters.Count, null))
                    {
                        f.Show();
                        f.chkCupOpen.Checked = true;
                        // Checking the box sends CupOpenCmd to the board at once: bit CupOpenCmd
                        // of register 22 is set.
                        Assert.Equal(1L << (int)E_GARDENIASettingsControlWord.CupOpenCmd, board.Reg(22) & (1L << (int)E_GARDENIASettingsControlWord.CupOpenCmd));
                        f.Close();
                    }
                    // Closing the form clears the cup open command, both in ManualCommands and in
                    // register 22.
                    Assert.False(d.ManualCommands.CupOpenCmd);
                    Assert.Equal(0, board.Reg(22) & (1L << (int)E_GARDENIASettingsControlWord.CupOpenCmd));
                }
                finally { d.CloseConnection(); }
            }
        }

        [Fact]
        public void Dispenser_in_demo_mode_opens_without_a_board_and_the_mode_can_be_left()
        {
            GARDENIADispenser d = new GARDENIADispenser();
            // In demo mode port 950 is not linked to any board, yet status reads still return Ok.
            Assert.True(d.OpenConnection(950, true, NewDataPath()));
            Assert.True(d.DemoMode);
            Assert.Equal(E_MessageResult.Ok, d.BoardCmdDrv.GetStatus().eResult);
            d.DemoMode = false;
            Assert.False(d.DemoMode);
            // Leaving demo mode sends queries to the unopened real port, which then fail.
            Assert.NotEqual(E_MessageResult.Ok, d.BoardCmdDrv.GetStatus().eResult);
            d.CloseConnection();
        }

        /// <summary>
        /// Reads a private instance field of a form by name through reflection; a wrong name makes
        /// GetField return null and GetValue throw.
        /// </summary>
        private static T Field<T>(object pForm, string pName)
        {
            return (T)pForm.GetType().GetField(pName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pForm);
        }

        [Fact]
        public void Settings_form_opens_with_the_driver_settings_and_saves_and_writes_a_change()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            {
                string data = NewDataPath();
                GARDENIADispenser d = new GARDENIADispenser();
                Assert.True(d.OpenConnection(board.PortNumber, false, data));
                try
                {
                    using (frmSettings f = new frmSettings(d))
                    {
                        f.Show();
                        HERO_UnitText.UnitRichTextBox cup = Field<HERO_UnitText.UnitRichTextBox>(f, "txtCupTimeOut");
                        Assert.Equal(d.Settings.CupTimeOut, (int)cup.Number);
                        cup.Number = 15000;
                        // Clicking Save stores the new cup timeout in Settings, writes it to
                        // register 28, and saves it to the data path, as the three checks after
                        // the form closes show.
                        Field<System.Windows.Forms.Button>(f, "btnSave").PerformClick();
                    }
                    Assert.Equal(15000, d.Settings.CupTimeOut);
                    Assert.Equal(15000, board.Reg(28));
                    // A fresh settings object loading from the same data path confirms the value
                    // reached disk.
                    GARDENIASettings saved = new GARDENIASettings(d);
                    Assert.True(saved.Load());
                    Assert.Equal(15000, saved.CupTimeOut);
                }
                finally { d.CloseConnection(); }
            }
        }

        [Fact]
        public void Dispenser_moves_the_elevator_through_the_settings_control_word()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            {
                GARDENIADispenser d = new GARDENIADispenser();
                Assert.True(d.OpenConnection(board.PortNumber, false, NewDataPath()));
                try
                {
                    // Masking both elevator bits shows that each move leaves exactly one of them
                    // set: moving down clears the up bit.
                    long up = 1L << (int)E_GARDENIASettingsControlWord.ElevatorUpCmd, down = 1L << (int)E_GARDENIASettingsControlWord.ElevatorDownCmd;
                    d.Settings.ElevatorEnabled = true;
                    Assert.True(d.MoveElevator(E_SMSPLiftArg.MoveUp, true));
                    Assert.Equal(up, board.Reg(22) & (up | down));
                    Assert.True(d.MoveElevator(E_SMSPLiftArg.MoveDown, false));
                    Assert.Equal(down, board.Reg(22) & (up | down));
                }
                finally { d.CloseConnection(); }
            }
        }
    }
}
