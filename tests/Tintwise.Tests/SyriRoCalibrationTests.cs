// Tests of the syriRo calibration (027): the driver on the TELREVEX board stand-in, weighed by the stand-in serial scale (stubs/SerialScale).
using System;
using System.Collections.Generic;
using System.Linq;
using hDispenserInterfaces;
using syriRo.Dispenser;
using syriRo.Protocol;
using syriRo.ViewModels;
using TelrevexBoardStandIn;
using Xunit;
using ZalbeTro.Scales;

namespace Tintwise.Tests
{
    /// <summary>
    /// Calibration of the circuit of canister 1 (colorant SW 1.2): what the board's pumps dispense lands on the
    /// stand-in scale as steps x MlPerStep x SW grams.
    /// </summary>
    public class SyriRoCalibrationTests : SyriRoDriverTestBase, IDisposable
    {
        /// <summary>
        /// Grams on the scale = steps × 0.002 ml × 1.2. For example, 400 steps are 0.8 ml, or 0.96
        /// g.
        /// </summary>
        private const double MlPerStep = 0.002, SW = 1.2;
        private ScaleStandIn _Scale;
        /// <summary>
        /// Running total the scale is loaded with. Each dispense adds to it, and nothing resets it
        /// within a test.
        /// </summary>
        private double _LoadG;
        private TELREVEXCircuit _Circuit;

        private TELREVEXCalibrationVM _Page;

        private void Ready(bool pConnectScale = true)
        {
            // Order: build and connect the driver, enable dispensing in the board status under the
            // board's lock, associate canister 1, switch to Automatic, then fetch the calibration
            // page.
            MakeDriver(1);
            Assert.True(Connect());
            lock (_Boards[0].Sync)
                _Boards[0].SetBit(TelrevexBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.CapOpenedDispenseEnable, true);
            _Circuit = Associate(0);
            Assert.True(_Drv.ChangeDispenserMode(E_DispenserMode.Automatic));
            _Page = (TELREVEXCalibrationVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Calibration, null);

            // A model on 8N1: under Mono a pty opened once at 7E1 (Mettler's) cannot be opened again, and the process reconnects.
            _Scale = new ScaleStandIn("radwag");
            RadwagScale scale = new RadwagScale();
            _Scale.Attach(scale);
            _Drv.CalibrationScaleDrv = scale;
            // With pConnectScale false, Connect is never called here and the scale is left for the
            // code under test to connect.
            Assert.True(!pConnectScale || scale.Connect());
            // The board's gravimetric dispense pours into a file the scale follows.
            _Boards[0].PouredFile = System.IO.Path.Combine(_DataPath, "poured");
            _Scale.Send("follow " + _Boards[0].PouredFile);
            _Boards[0].Dispensed += (pump, steps) =>
            {
                _LoadG += steps * MlPerStep * SW;
                // The invariant culture keeps a decimal point in the load command whatever the
                // machine's locale.
                _Scale.Send("load " + _LoadG.ToString(System.Globalization.CultureInfo.InvariantCulture));
                _Scale.Status(); // the scale holds the load before the board flags the dispense ended
            };
        }

        /// <summary>Gives canister n+1 circuit n and a colorant, and fills it.</summary>
        private TELREVEXCircuit Associate(int n)
        {
            ICanister canister = _Drv.Canisters[n];
            TELREVEXCircuit circuit = (TELREVEXCircuit)_Drv.Circuits[n];
            // Links circuit and canister both ways, gives the colorant specific weight SW, and
            // starts the canister full.
            canister.Settings.Circuits.Add(circuit);
            circuit.ParentCanister = canister;
            canister.Association.SetAssociation(7 + n, "W" + n, "White", SW);
            canister.LocalData.CurrentLevel = canister.Settings.Capacity;
            return circuit;
        }

        public new void Dispose()
        {
            try { _Drv?.CalibrationScaleDrv?.Disconnect(); } catch { }
            try { _Drv?.DispenseScaleDrv?.Disconnect(); } catch { }
            _Scale?.Dispose();
            base.Dispose();
        }

        /// <summary>Waits for the host's current step to be a T and hands it back.</summary>
        private static T Step<T>(Func<object> pCurrent) where T : class
        {
            // Polls up to 30 s. The failure message names the wanted step and the one showing.
            Assert.True(WaitUntil(() => pCurrent() is T, 30000), "step " + typeof(T).Name + ", at " + pCurrent());
            return (T)pCurrent();
        }

        /// <summary>
        /// Plays the operator of a calibration process until it asks to close: places and removes the can, confirms the
        /// drops steps (counting 20 drops), does not refill, confirms the result.
        /// </summary>
        private static void Operate(TELREVEXCalibrationProcessVM pProcess)
        {
            bool closed = false;
            pProcess.CloseRequired += (sender, args) => closed = true;
            // The poll revisits the same page until it changes, so done lets each page's command
            // run only once.
            HashSet<object> done = new HashSet<object>();
            Action<object, System.Windows.Input.ICommand> answer = (page, command) =>
            {
                if (done.Add(page)) command.Execute(null);
            };
            Assert.True(WaitUntil(() =>
            {
                object page = pProcess.CurrentViewModel;
                // The drops calibration nests its own steps, so its inner page is the one
                // answered.
                if (page is TELREVEXVolumetricDropsCalibrationVM drops)
                    page = drops.CurrentViewModel;
                if (page is TELREVEXPlaceCanVM place && place.CurrentStatus == E_TELREVEXPlaceCanVMStatus.PlaceCan && place.OkCommand != null && place.OkCommand.CanExecute(null)) answer(page, place.OkCommand);
                if (page is TELREVEXVolumetricDropsCalibrationInformOperatorStepVM inform) answer(page, inform.OkCommand);
                // The reported 20 drops divide the weighed volume. For example, 400 steps × 0.002
                // ml / 20 = 0.04 ml per drop.
                if (page is TELREVEXVolumetricDropsCalibrationReportRequestStepVM report) { report.Drops = 20; answer(page, report.OkCommand); }
                if (page is TELREVEXCalibrationRefillCanisterAtTheEndOfProcessVM refill) answer(page, refill.IgnoreCommand);
                if (page is TELREVEXRemoveCanVM remove && remove.ProceedCommand != null && remove.ProceedCommand.CanExecute(null)) answer(page, remove.ProceedCommand);
                if (page is TELREVEXShowCalibrationResultVM result) answer(page, result.OkCommand);
                // Stops as soon as CloseRequired has been raised. The limit is 120 s.
                return closed;
            }, 120000), "calibration process at " + pProcess.CurrentStatus);
        }

        [Fact]
        public void AGlobalThresholdCalibrationSavesTheFactorWeighedOnTheScale()
        {
            Ready();
            TELREVEXCalibrationOptions options = _Circuit.CastedCalibrationOptions;
            options.CanCapacity = 1;
            // Only the global volumetric threshold step runs, on a 5 ml fast calibration.
            options.InitialPurgeRequired = options.VolumetricDropsCalibrationRequired = options.GravimetricHighSpeedCalibrationRequired = options.GravimetricLowSpeedCalibrationRequired = false;
            options.VolumetricThresholdsCalibrationRequired = true;
            options.IsGlobalModeRequired = true;
            options.CalibrationData.VolumetricThresholds.GlobalFastCalibrationMl = 5;
            TELREVEXCalibrationProcessVM process = new TELREVEXCalibrationProcessVM(_Drv, options, null);
            process.Start();

            Operate(process);

            Assert.Equal(E_TELREVEXCalibrationProcessVMResult.Completed, process.Result);
            double factor = MlPerStep * TELREVEXDefault.DefaultVolumetricCalibration;
            Assert.Equal(factor, options.CalibrationData.VolumetricThresholds.GlobalThreshold.Factor, 2);
            // Overwriting the factor in memory and then calling Load proves the weighed factor was
            // stored, for every threshold.
            options.CalibrationData.VolumetricThresholds.GlobalThreshold.Factor = 1;
            Assert.True(_Circuit.CastedCalibration.Load());
            Assert.All(_Circuit.CastedCalibration.VolumetricThresholds.Childs, threshold => Assert.Equal(factor, threshold.Factor, 2));
        }

        [Fact]
        public void ACalibrationOnTheBorrowedDispenseScaleLeavesItConnectedForDispensing()
        {
            Ready();
            _Drv.DispenseScaleDrv = _Drv.CalibrationScaleDrv;
            // The process must find its scale through DispenseScaleDrv and HasScale, and must
            // leave it Connected afterwards.
            _Drv.CalibrationScaleDrv = null;
            _Drv.CastedDispenserFeatures.HasScale = true;
            TELREVEXCalibrationOptions options = _Circuit.CastedCalibrationOptions;
            options.CanCapacity = 1;
            options.InitialPurgeRequired = options.VolumetricDropsCalibrationRequired = options.GravimetricHighSpeedCalibrationRequired = options.GravimetricLowSpeedCalibrationRequired = false;
            options.VolumetricThresholdsCalibrationRequired = options.IsGlobalModeRequired = true;
            options.CalibrationData.VolumetricThresholds.GlobalFastCalibrationMl = 5;
            TELREVEXCalibrationProcessVM process = new TELREVEXCalibrationProcessVM(_Drv, options, null);
            process.Start();

            Operate(process);

            Assert.Equal(E_TELREVEXCalibrationProcessVMResult.Completed, process.Result);
            Assert.Equal(hDefaultScalePCL.E_ScaleMode.Connected, _Drv.DispenseScaleDrv.ScaleMode);
        }

        [Fact]
        public void TheCalibrationPageRunsTheDropsAThresholdAndAGravimetricSpeedThroughTheirStepsAndSavesThem()
        {
            // The scale is not connected here, so the process connects it itself.
            Ready(false);
            _Drv.CastedDispenserFeatures.HasScale = true;
            _Page.SelectedCircuit = _Circuit;
            TELREVEXCalibrationOptionsVM page = _Page.SelectedCircuitOptions;
            TELREVEXCalibrationOptions options = page.CalibrationOptions;
            options.CanCapacity = 1;
            options.InitialPurgeRequired = options.GravimetricLowSpeedCalibrationRequired = false;
            options.GravimetricHighSpeedCalibrationRequired = true;
            TELREVEXGravimetricSpeedInfo speed = options.CalibrationData.GravimetricCalibration.MaxSpeed;
            speed.CalibrationAmountMl = 5;
            options.VolumetricDropsCalibrationRequired = options.VolumetricThresholdsCalibrationRequired = options.IsSpecificModeRequired = true;
            foreach (TELREVEXVolumetricCalibrationThreshold item in options.CalibrationData.VolumetricThresholds.Childs)
                item.Options.Selected = item.Ml == 3;
            TELREVEXVolumetricCalibrationThreshold threshold = options.CalibrationData.VolumetricThresholds.Childs.Single(item => item.Ml == 3);
            Assert.True(page.ProceedCommand.CanExecute(null));

            page.ProceedCommand.Execute(null);
            TELREVEXCalibrationProcessVM process = (TELREVEXCalibrationProcessVM)page.PopupViewModel;
            // The page disables circuit selection while the popup process runs, and re-enables it
            // once the popup closes.
            Assert.False(_Page.CircuitsEnabled);
            Operate(process);

            Assert.Equal(E_TELREVEXCalibrationProcessVMResult.Completed, process.Result);
            Assert.True(WaitUntil(() => _Page.CircuitsEnabled && !page.IsPopupVisible));
            // One drops round: 400 steps × 0.002 / 20 = 0.04 ml.
            Assert.Equal(400 * MlPerStep / 20, _Circuit.CastedCalibration.DropCalibration.Ml, 4);
            double factor = MlPerStep * TELREVEXDefault.DefaultVolumetricCalibration;
            Assert.Equal(factor, threshold.Factor, 2);
            Assert.Equal(E_VolumetricCalibrationType.ThresholdFastCalibration, threshold.CalibrationType);
            Assert.Equal(1, _Boards[0].GravimetricDispenses);
            double tail = speed.TailG;
            double poured = double.Parse(System.IO.File.ReadAllText(_Boards[0].PouredFile), System.Globalization.CultureInfo.InvariantCulture);
            // Tail = grams poured past the 5 ml target (5 × 1.2 = 6 g), floored at 0.01 g. For
            // example, 6.8 g poured gives 0.8 g.
            Assert.Equal(Math.Max(poured - 5 * SW, 0.01), tail, 1);
            // Drops, threshold and gravimetric speed make three executed operations.
            Assert.Equal(3, _Drv.CalibrationSessions.CurrentSession.ExecutedOperations.Count);
            threshold.Factor = speed.TailG = 1;
            Assert.True(_Circuit.CastedCalibration.Load());
            Assert.Equal(factor, _Circuit.CastedCalibration.VolumetricThresholds.Childs.Single(item => item.Ml == 3).Factor, 2);
            Assert.Equal(tail, _Circuit.CastedCalibration.GravimetricCalibration.MaxSpeed.TailG, 3);
        }

        [Fact]
        public void AGravimetricSpeedCalibrationSavesTheTailPouredPastTheStopPoint()
        {
            Ready(false);
            // The speed calibration runs without the process, so the dispense scale's reservation
            // is set to Calibration by hand first.
            _Drv.DispenseScaleReservationService.Status = E_ScaleReservationServiceStatus.Calibration;
            TELREVEXCalibrationOptions options = _Circuit.CastedCalibrationOptions;
            options.CanCapacity = 1;
            TELREVEXGravimetricSpeedInfo speed = options.CalibrationData.GravimetricCalibration.MaxSpeed;
            speed.CalibrationAmountMl = 5;
            TELREVEXGravimetricSpeedCalibrationVM vm = new TELREVEXGravimetricSpeedCalibrationVM(speed, _Drv, options, null);
            vm.Start();

            Assert.True(WaitUntil(() => vm.HasResult, 60000));
            Assert.Equal(E_TELREVEXGravimetricSpeedCalibrationVMResult.Completed, vm.Result);
            Assert.Equal(1, _Boards[0].GravimetricDispenses);
            double poured = double.Parse(System.IO.File.ReadAllText(_Boards[0].PouredFile), System.Globalization.CultureInfo.InvariantCulture);
            Assert.Equal(Math.Max(poured - 5 * SW, 0.01), speed.TailG, 1);
            double tail = speed.TailG;
            // 99 is overwritten by Load only if the measured tail was saved.
            speed.TailG = 99;
            Assert.True(_Circuit.CastedCalibration.Load());
            Assert.Equal(tail, _Circuit.CastedCalibration.GravimetricCalibration.MaxSpeed.TailG, 3);
        }

        [Fact]
        public void TheCalibrationPageCopiesPastesAndAppliesACircuitsCalibrationToAll()
        {
            MakeDriver(1);
            Assert.True(Connect());
            TELREVEXCircuit[] circuits = { Associate(0), Associate(1), Associate(2) };
            TELREVEXCalibrationVM page = (TELREVEXCalibrationVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Calibration, null);
            Assert.Equal(circuits, page.Circuits);
            // The other circuits keep their 0.02 ml drop volume.
            circuits[0].CastedCalibration.DropCalibration.Ml = 0.05;

            page.SelectedCircuit = circuits[0];
            Assert.True(page.CopyToClipboard());
            page.SelectedCircuit = circuits[1];
            Assert.True(page.IsPasteEnabled);
            Assert.True(page.PasteFromClipboard());
            Assert.Equal(0.05, circuits[1].CastedCalibration.DropCalibration.Ml, 6);
            Assert.Equal(0.02, circuits[2].CastedCalibration.DropCalibration.Ml, 6);

            circuits[1].CastedCalibration.VolumetricThresholds.Childs[1].Factor = 1.3;
            // Circuit 1 is still selected, so its drop volume and factor are copied to circuits 0
            // and 2. Load shows they were saved.
            Assert.True(page.ApplyToAll());
            foreach (TELREVEXCircuit circuit in new[] { circuits[0], circuits[2] })
            {
                Assert.True(circuit.CastedCalibration.Load());
                Assert.Equal(0.05, circuit.CastedCalibration.DropCalibration.Ml, 6);
                Assert.Equal(1.3, circuit.CastedCalibration.VolumetricThresholds.Childs[1].Factor, 6);
            }
        }

        [Fact]
        public void ASmallCalibrationAmountIsRepeatedAsTheSmallestStepAboveItAsks()
        {
            TELREVEXVolumetricCalibrationMultipleSteps steps = new TELREVEXVolumetricCalibrationMultipleSteps(null);
            // Thresholds 0.25 ml → 2 dispenses and 0.1 ml → 4. An amount takes the count of the
            // smallest threshold above it: 0.05 → 4, 0.2 → 2, and 3 ml, above both, → 1.
            steps.AddChild(new TELREVEXVolumetricCalibrationMultipleStepParameters(null) { RequiredDispensesNumber = 2, ThresholdMl = 0.25 });
            steps.AddChild(new TELREVEXVolumetricCalibrationMultipleStepParameters(null) { RequiredDispensesNumber = 4, ThresholdMl = 0.1 });

            Assert.Equal(4, steps.GetRepetitionsNumberFromMl(0.05));
            Assert.Equal(2, steps.GetRepetitionsNumberFromMl(0.2));
            Assert.Equal(1, steps.GetRepetitionsNumberFromMl(3));
        }

        [Fact]
        public void ADropsCalibrationWeighsTheDispensedDropsAndSavesTheDropVolume()
        {
            Ready();
            // Two rounds of 400 steps: 800 steps, then 800 × 0.002 / 20 = 0.08 ml per drop and 800
            // / 20 = 40 steps per drop.
            _Circuit.CastedCalibration.DropCalibration.CalibrationRounds = 2;
            TELREVEXVolumetricDropsCalibrationVM vm = new TELREVEXVolumetricDropsCalibrationVM(_Drv, _Circuit.CastedCalibrationOptions, null);
            vm.Start();

            Step<TELREVEXVolumetricDropsCalibrationInformOperatorStepVM>(() => vm.CurrentViewModel).OkCommand.Execute(null);
            TELREVEXVolumetricDropsCalibrationReportRequestStepVM report = Step<TELREVEXVolumetricDropsCalibrationReportRequestStepVM>(() => vm.CurrentViewModel);
            report.Drops = 20;
            report.OkCommand.Execute(null);

            Assert.True(WaitUntil(() => vm.HasResult, 30000));
            Assert.Equal(E_TELREVEXVolumetricDropsCalibrationVMResult.Completed, vm.Result);
            TELREVEXVolumetricDropCalibration drop = _Circuit.CastedCalibration.DropCalibration;
            Assert.Equal(800u, _Boards[0].PumpDispensedSteps(0));
            Assert.Equal(800 * MlPerStep / 20, drop.Ml, 4);
            Assert.Equal(40, drop.CalculatedSteps, 3);
            Assert.Contains(_Drv.CalibrationSessions.CurrentSession.ExecutedOperations, op => op.InvolvedElement == E_CalibrationSessionInvolvedElement.DropCalibration);
            // Load must bring back the weighed 0.08 ml over this 1.
            drop.Ml = 1;
            Assert.True(_Circuit.CastedCalibration.Load());
            Assert.Equal(800 * MlPerStep / 20, _Circuit.CastedCalibration.DropCalibration.Ml, 4);
        }

        [Fact]
        public void StepsWorkedOutOnAFallingSegmentLeaveTheCalibrationPointsAsTheyAre()
        {
            TELREVEXVolumetricCalibrationThreshold threshold = new TELREVEXVolumetricCalibrationThreshold(null);
            threshold.AddChild(new TELREVEXVolumetricCalibrationPoint(10, 1000));
            threshold.AddChild(new TELREVEXVolumetricCalibrationPoint(20, 1900));
            threshold.AddChild(new TELREVEXVolumetricCalibrationPoint(30, 1800));
            // Linear interpolation: 15 lies midway between 1000 and 1900, giving 1450. 25 lies
            // midway between 1900 and 1800, giving 1850 on the falling segment.
            Assert.Equal(1450, threshold.CalculateDefaultPumpSteps(15), 3);
            Assert.Equal(1850, threshold.CalculateDefaultPumpSteps(25), 3);

            // Computing steps does not reorder or change the points, so the first result repeats.
            Assert.Equal(new double[] { 1000, 1900, 1800 }, threshold.Points.Select(point => point.DefaultPumpSteps));
            Assert.Equal(1450, threshold.CalculateDefaultPumpSteps(15), 3);
        }
    }
}
