/*
 * Tests drive GARDENIADispenser through a purge, an import of older calibration and INI files, a
 * refused volumetric calibration and a drop calibration. Tests that run pumps open the connection
 * on a GardeniaBoardStandIn's port and set Dispensing mode before issuing commands. The others
 * open port 950 with true as the second argument and use no board object. Every test opens with a
 * fresh data path from GardeniaTests.NewDataPath and closes the connection in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TelbeLia;
using VelvoVex;
using hDispenserInterfaces;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>GARDENIA jobs beyond GardeniaTests: purge, import of older calibration files, gravimetric dispense.</summary>
    public class GardeniaMoreTests
    {
        [Fact]
        public void Dispenser_purges_a_canister_through_the_board()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            {
                GARDENIADispenser d = new GARDENIADispenser();
                Assert.True(d.OpenConnection(board.PortNumber, false, GardeniaTests.NewDataPath()));
                try
                {
                    d.Mode = E_DispenserMode.Dispensing;
                    // Circuit 3's purge settings hold three entries, and the first purge call must
                    // succeed.
                    GARDENIAPurgeSettings purge = (GARDENIAPurgeSettings)d.PurgeSettings.GetItemFromCircuit(3);
                    Assert.Equal(3, purge.Count);   // Normal, Advanced, Restore
                    Assert.True(purge.Purge(false, 0));
                    GARDENIAGetPumpStepsResult steps = d.BoardCmdDrv.GetPumpSteps(0);
                    GARDENIACalibrationData c = d.Calibration.GetItemFromCircuit(3);
                    int s = c.VolumetricThresholds.GetThresholdFromML(0.5).CalculateSteps(0.5);
                    // Circuit 3 must have run at least the steps for 0.5 ml from its first
                    // threshold plus the suck-back steps, while circuit 4 stays at zero.
                    Assert.True(steps.PumpSteps(3) >= s + c.SuckBackSteps);
                    Assert.Equal(0, steps.PumpSteps(4));
                }
                finally { d.CloseConnection(); }
            }
        }

        [Fact]
        public void Older_calibration_files_and_INI_are_imported()
        {
            // The older program's CAL folder: C<circuit>\Circuit.cal, Threshold<n>.CAL (text) and
            // Cal.mdb (Jet, not on this machine: threshold 2 names it and it is absent); its INI in ..\Settings.
            string root = GardeniaTests.NewDataPath(), cal = Path.Combine(root, "CAL");
            Directory.CreateDirectory(Path.Combine(cal, "C3"));
            Directory.CreateDirectory(Path.Combine(root, "Settings"));
            // Values written with commas, as in 0,05 and 1,1, are read as 0.05 and 1.1.
            File.WriteAllText(Path.Combine(cal, "C3", "Circuit.cal"), "DropMl=0,05\r\nDropSteps=10\r\nAntiDropTimes=3\r\nMinMl=0.01\r\nNThresholds=3\r\n");
            File.WriteAllText(Path.Combine(cal, "C3", "Threshold1.CAL"), "Ml=1\r\nFactor=1,1\r\nSpeed=80\r\nTollPerc=2\r\nAntiDropWaitTime=200\r\nEKind=0\r\n");
            File.WriteAllText(Path.Combine(cal, "C3", "Threshold2.CAL"), "Ml=10\r\nFactor=0\r\nSpeed=100\r\nEKind=1\r\n");
            File.WriteAllText(Path.Combine(root, "Settings", "NIT_MLArchimede.INI"), "[Parameters]\r\nGravimetricDose=1\r\nGravDoseTollAbs=0,05\r\nGravDoseThreshold=2.5\r\nGravDoseSecurity=12\r\n");

            GARDENIADispenser d = new GARDENIADispenser();
            Assert.True(d.OpenConnection(950, true, GardeniaTests.NewDataPath()));
            try
            {
                GARDENIACalibrationData c = d.Calibration.GetItemFromCircuit(3);
                // Import accepts only the CAL folder itself, not its parent.
                Assert.False(c.ImportFromTintWise(root));   // only a folder named CAL
                Assert.True(c.ImportFromTintWise(cal));
                Assert.Equal(0.05, c.OneDropMl);
                Assert.Equal(10, c.OneDropSteps);
                // 30 matches DropSteps 10 times AntiDropTimes 3.
                Assert.Equal(30, c.SuckBackSteps);
                // NThresholds asks for 3, but only two threshold files exist, so two are imported.
                Assert.Equal(2, c.VolumetricThresholds.Count);   // Threshold3.CAL is missing
                Assert.Equal(1.1, c.VolumetricThresholds[0].Factor, 6);
                Assert.Equal(200, c.VolumetricThresholds[0].SuckBackWaitingTimeMSec);
                Assert.True(c.VolumetricThresholds[0].RoundCalibrationAtDrop);
                // Threshold 2's Factor of 0 comes back as 1.0, and it has no points.
                Assert.Equal(1.0, c.VolumetricThresholds[1].Factor);
                Assert.False(c.VolumetricThresholds[1].HasPoints);
                // The INI's GravDoseTollAbs, GravDoseThreshold and GravDoseSecurity feed the
                // absolute tolerance, the auto-calibration threshold and the security percentage.
                Assert.Equal(0.05, c.MaximumTolerance.Absolute, 6);
                Assert.Equal(2.5, c.GravimetricAutoCalibrationThrG, 6);
                Assert.Equal(12, c.GravimetricVolumetricSecurityPerc, 6);
            }
            finally { d.CloseConnection(); }
        }

        [Fact]
        public void Volumetric_calibration_ends_when_the_full_can_is_not_emptied()
        {
            GARDENIADispenser d = new GARDENIADispenser();
            Assert.True(d.OpenConnection(950, true, GardeniaTests.NewDataPath()));
            try
            {
                GARDENIACalibrationData c = d.Calibration.GetItemFromCircuit(3);
                // The 1 ml can capacity is below the 5 ml expected. The call runs on Task.Run with
                // a 10 s limit, so a hang fails the test instead of blocking it, and declining
                // must make it return false.
                c.CalibrationCanCapacityML = 1;
                c.CalibrationCan += (s, e) => e.UndoCalibration = true;   // the operator declines
                SingleVolumetricDispensingArgs args = new SingleVolumetricDispensingArgs { ThrData = c.VolumetricThresholds[0], ExpML = 5, Steps = 1000 };
                System.Threading.Tasks.Task<bool> run = System.Threading.Tasks.Task.Run(() => c.SingleVolumetricDispensing(args, true));
                Assert.True(run.Wait(10000), "the dispensing call returns");
                Assert.False(run.Result);
            }
            finally { d.CloseConnection(); }
        }

        [Fact]
        public void Drop_calibration_dispenses_400_steps_and_derives_the_drop_from_the_weight()
        {
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            {
                GARDENIADispenser d = new GARDENIADispenser();
                Assert.True(d.OpenConnection(board.PortNumber, false, GardeniaTests.NewDataPath()));
                try
                {
                    d.Mode = E_DispenserMode.Dispensing;
                    GARDENIACalibrationData c = d.Calibration.GetItemFromCircuit(3);
                    // No scale enabled: the operator tares, weighs and counts the drops (the UI's handlers).
                    const int PumpStepsAECV = 136;   // the board's step counter of pump 0 (circuit 1)
                    // Both handlers read register PumpStepsAECV + 2 on the board. Their difference
                    // is the steps poured between tare and weighing.
                    long stepsAtTare = -1, stepsWeighed = -1;
                    int dropsAsked = 0;
                    c.TareScaleRequest += (s, e) => { stepsAtTare = board.Reg(PumpStepsAECV + 2); e.eventResult.Succesful = true; };
                    c.SteadyWeightRequest += (s, e) => { stepsWeighed = board.Reg(PumpStepsAECV + 2) - stepsAtTare; e.eventResult.Weight = 0.5; e.eventResult.Succesful = true; };
                    c.DropsNumberRequest += (s, e) => { dropsAsked++; e.DropsNumber = 20; e.Succesful = true; };
                    bool ok = c.CalibrateDrop(1.25);
                    Assert.True(stepsAtTare >= 0, "tare asked");
                    Assert.Equal(400, stepsWeighed);   // weighed what 400 steps gave
                    Assert.Equal(1, dropsAsked);
                    Assert.True(ok);
                    // 0.5 g divided by the 1.25 passed to CalibrateDrop gives 0.4 ml, and over 20
                    // drops that is 0.02 ml a drop. 400 steps over 20 drops gives 20 steps a drop.
                    Assert.Equal(0.02, c.OneDropMl, 6);
                    Assert.Equal(20, c.OneDropSteps, 6);
                    // Priming (suck-back steps), the 400 weighed, then 1000 with a suck-back (forward steps include it).
                    Assert.Equal(c.SuckBackSteps + 400 + 1000 + c.SuckBackSteps, d.BoardCmdDrv.GetPumpSteps(0).PumpSteps(3));
                }
                finally { d.CloseConnection(); }
            }
        }
    }
}
