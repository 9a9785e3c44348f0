// Tests of the syriRo driver's pages (027 ViewModels) as the driver creates them, on the TELREVEX board stand-in (stubs/TelrevexBoard).
using System;
using System.Collections.Generic;
using System.Linq;
using hDispenserInterfaces;
using syriRo.Dispenser;
using syriRo.Protocol;
using syriRo.ViewModels;
using TelrevexBoardStandIn;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// Drives the driver's pages as `_Drv.GetViewModel` returns them, executing their commands as a
    /// user would. Each test then checks the board objects in `_Boards` (RAM bytes, pump steps,
    /// counters, status bits) and the driver's settings and local data. Production and purge tests
    /// go through `DrivePages`, which polls the pages shown, hands each new one to the test's
    /// callback and answers the place and remove pages itself. Other tests open one page, change
    /// settings or board state, and execute commands. They then assert on `Result`,
    /// `CloseRequired`, `PopupViewModel` and the board. `_Drv` and `_Boards` are built by
    /// `MakeDriver`, and most tests call `Connect` before opening a page; the connection page tests
    /// skip it because that page does the connecting.
    /// </summary>
    public class SyriRoPagesTests : SyriRoDriverTestBase
    {
        /// <summary>
        /// Runs the production page of the can as the driver makes it: hands every page shown (the host's and the
        /// dispense page's) once to pOnPage, then places the can and removes it when their commands are enabled;
        /// returns the pages shown.
        /// </summary>
        private List<object> RunProduction(hDispensingCan pCan, Action<object> pOnPage)
        {
            // The production page gets an `hDispensingProduction` holding only this can.
            // `Terminated` is subscribed before `Start`, so the flag is set however soon the host
            // ends.
            TELREVEXDispenseProductionPageHostVM host = (TELREVEXDispenseProductionPageHostVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Production, new hDispensingProduction { pCan });
            bool terminated = false;
            host.Terminated += (sender, args) => terminated = true;
            host.Start();
            // The host is fixed here, so the getter always returns it. `DrivePages` takes a getter
            // so that `RunPurge` can re-read a popup that disappears when the job ends.
            return DrivePages(() => host, pOnPage, () => terminated);
        }

        /// <summary>
        /// Polls through `WaitUntil` with a timeout argument of 120000 until `pEnded` returns true,
        /// and fails the test if it never does. `shown` keeps pages in order of first appearance,
        /// so callers can count them by type. `done` makes sure each page instance has its command
        /// executed at most once. A second place page is a new instance, so it is answered again.
        /// </summary>
        private static List<object> DrivePages(Func<TELREVEXDispenseProductionPageHostVM> pHost, Action<object> pOnPage, Func<bool> pEnded)
        {
            List<object> shown = new List<object>();
            HashSet<object> done = new HashSet<object>();
            Assert.True(WaitUntil(() =>
            {
                TELREVEXDispenseProductionPageHostVM host = pHost();
                // Looks at the host's page and, when that page is a `TELREVEXDispenseCanVM`, at
                // its inner page too. When the host getter returns null, both entries are null and
                // are skipped below.
                foreach (object page in new[] { host?.CurrentViewModel, (host?.CurrentViewModel as TELREVEXDispenseCanVM)?.CurrentViewModel })
                {
                    if (page == null) continue;
                    if (!shown.Contains(page))
                    {
                        shown.Add(page);
                        pOnPage(page);
                    }
                    // The place page is answered once it has prepared the can (PlaceCan): an Ok before would race its own prepare.
                    System.Windows.Input.ICommand command = ((page as TELREVEXPlaceCanVM)?.CurrentStatus == E_TELREVEXPlaceCanVMStatus.PlaceCan ? (page as TELREVEXPlaceCanVM).OkCommand : null)
                        ?? (page as TELREVEXRemoveCanVM)?.ProceedCommand;
                    // While `CanExecute` is false, the page is left alone and retried on the next
                    // poll. This is how a place page waits for a matching barcode or a filled
                    // canister. The test's own callback has already run by then.
                    if (command != null && !done.Contains(page) && command.CanExecute(null))
                    {
                        done.Add(page);
                        command.Execute(null);
                    }
                }
                // The end condition is checked after the pages of this poll were handled, so pages
                // shown just before the end still reach `pOnPage`.
                return pEnded();
            }, 120000));
            return shown;
        }

        /// <summary>Connects one board with canisters 1 and 2 on circuits 1 and 2, each with the default purge program; circuit 2 dispensed just now.</summary>
        private TELREVEXCanistersVM ConnectWithTwoPurgeableCanisters()
        {
            // One board is made, connected, and its cap opened. The next step waits until the
            // driver's status for board 0 reports the `CapOpenedDispenseEnable` flag.
            MakeDriver(1);
            Assert.True(Connect());
            OpenCap();
            Assert.True(WaitUntil(() => _Drv.Status.GeneralStatus.LogicalStatus.GetFlag(0, E_TELREVEXStatusFlags.CapOpenedDispenseEnable)));
            for (int i = 0; i < 2; i++)
            {
                AssociatedCanister(i, 7 + i, "W" + i);
                ((TELREVEXDispenserSpecificCircuitSettings)_Drv.Circuits[i].Settings.DispenserSpecificSettings).PurgeSettings.CreateDefaultSettings();
            }
            ((hCircuitLocalData)_Drv.Circuits[1].LocalData).LastDispenseDateTime = DateTime.Now;
            // Circuit index 1 was stamped as dispensed just now, while circuit index 0 was not.
            // The in-alarm purge test relies on this difference.
            return (TELREVEXCanistersVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Canisters);
        }

        /// <summary>
        /// Executing the purge command must put a production host into `PopupViewModel`.
        /// `DrivePages` reads that popup on each poll and stops once the page clears it. The empty
        /// callback works because place and remove pages are answered automatically.
        /// </summary>
        private void RunPurge(TELREVEXCanistersVM pVM, System.Windows.Input.ICommand pCommand)
        {
            Assert.True(pCommand.CanExecute(null));
            pCommand.Execute(null);
            Assert.IsType<TELREVEXDispenseProductionPageHostVM>(pVM.PopupViewModel);
            DrivePages(() => pVM.PopupViewModel as TELREVEXDispenseProductionPageHostVM, page => { }, () => pVM.PopupViewModel == null);
        }

        [Fact]
        public void PurgeAllOnTheCanistersPagePurgesEveryCircuit()
        {
            TELREVEXCanistersVM vm = ConnectWithTwoPurgeableCanisters();

            RunPurge(vm, vm.PurgeAllCommand);

            // Pumps 0 and 1 both report dispensed steps, so both circuits were purged.
            Assert.True(_Boards[0].PumpDispensedSteps(0) > 0);
            Assert.True(_Boards[0].PumpDispensedSteps(1) > 0);
            Assert.False(vm.IsPopupVisible);
        }

        [Fact]
        public void PurgeInAlarmOnTheCanistersPagePurgesOnlyTheCircuitsThatNeedIt()
        {
            TELREVEXCanistersVM vm = ConnectWithTwoPurgeableCanisters();

            RunPurge(vm, vm.PurgeAllInAlarmCommand);

            // Only circuit index 0 moved. Index 1 had its last dispense set to now and did not
            // need a purge. Afterwards no circuit is left needing one, so the command is disabled.
            Assert.True(_Boards[0].PumpDispensedSteps(0) > 0);
            Assert.Equal(0u, _Boards[0].PumpDispensedSteps(1));
            Assert.False(vm.PurgeAllInAlarmCommand.CanExecute(null));
        }

        [Fact]
        public void RefillAllOnTheCanistersPageSetsTheAmountOfEveryAssociatedCanister()
        {
            TELREVEXCanistersVM vm = ConnectWithTwoPurgeableCanisters();
            // Canister 0 starts at 10, so reaching 1500 shows the refill changed it.
            _Drv.Canisters[0].LocalData.CurrentLevel = 10;

            vm.RefillAllCommand.Execute(null);
            TELREVEXSetCanistersAmountVM popup = Assert.IsType<TELREVEXSetCanistersAmountVM>(vm.PopupViewModel);
            popup.FillAmount = 1500;
            popup.SaveCommand.Execute(null);
            popup.SaveCommand.Execute(null);

            Assert.Null(vm.PopupViewModel);
            // The third argument of `Assert.Equal` on doubles is the number of decimal places
            // compared.
            Assert.Equal(1500, _Drv.Canisters[0].LocalData.CurrentLevel, 3);
            Assert.Equal(1500, _Drv.Canisters[1].LocalData.CurrentLevel, 3);
        }

        [Fact]
        public void SaveAllOnTheCanistersPageSavesTheCanistersAndCloses()
        {
            TELREVEXCanistersVM vm = ConnectWithTwoPurgeableCanisters();
            bool closed = false;
            vm.CloseRequired += (sender, args) => closed = true;
            // Canister 1 starts with unsaved changes, so its cleared `SaveNeeded` below shows that
            // Save wrote it.
            Assert.True(_Drv.Canisters[1].LocalData.SaveNeeded);

            vm.SaveCommand.Execute(null);

            Assert.True(closed);
            Assert.Equal(E_TELREVEXCanistersVMResult.Ok, vm.Result);
            Assert.False(_Drv.Canisters[0].LocalData.SaveNeeded);
            Assert.False(_Drv.Canisters[1].LocalData.SaveNeeded);
        }

        [Fact]
        public void AFailedDispenseIgnoredOnTheProductionPageEndsTheJob()
        {
            hDispensingCan can = ConnectWithACan();
            // With `HoldDispense` set, the callback waits for the board's `VolumetricDispensing`
            // bit before aborting, so the abort lands during a running dispense.
            _Boards[0].HoldDispense = true;

            List<object> pages = RunProduction(can, page =>
            {
                if (page is TELREVEXDispensingVM dispensing)
                {
                    Assert.True(WaitUntil(() => _Boards[0].GetBit(TelrevexBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.VolumetricDispensing)));
                    dispensing.AbortDispenseCommand.Execute(null);
                }
                if (page is TELREVEXDispenseFailedVM failed) failed.IgnoreCommand.Execute(null);
            });

            // Ignoring the failure leaves 0 ml dispensed and the can page's `Result` at `Failed`.
            // Exactly one remove page is still shown.
            Assert.Equal(0, can[0].Sum(circuit => circuit.Amount.DispensedAmount.Ml), 3);
            Assert.Equal(E_TELREVEXDispenseCanVMResult.Failed, pages.OfType<TELREVEXDispenseCanVM>().Single().Result);
            Assert.Single(pages.OfType<TELREVEXRemoveCanVM>());
        }

        [Fact]
        public void AFailedDispenseCompletedOnTheProductionPageDispensesTheRestOnTheSameCan()
        {
            hDispensingCan can = ConnectWithACan();
            _Boards[0].HoldDispense = true;

            RunProduction(can, page =>
            {
                // The `HoldDispense` guard stops the test from aborting the completion's own
                // dispensing page. `HoldDispense` is cleared before the completion starts.
                if (page is TELREVEXDispensingVM dispensing && _Boards[0].HoldDispense)
                {
                    Assert.True(WaitUntil(() => _Boards[0].GetBit(TelrevexBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.VolumetricDispensing)));
                    dispensing.AbortDispenseCommand.Execute(null);
                }
                if (page is TELREVEXDispenseFailedVM failed)
                {
                    // The completion command becomes enabled only some time after the failed page
                    // appears, hence the wait. `HoldDispense` is cleared first so the completion
                    // dispense runs to the end.
                    Assert.True(WaitUntil(() => failed.DoFormulaCompletationCommand.CanExecute(null)));
                    _Boards[0].HoldDispense = false;
                    failed.DoFormulaCompletationCommand.Execute(null);
                }
            });

            // The board counts one volumetric dispense. The can records one completion, and its
            // circuits add up to 2 ml.
            Assert.Equal(1, _Boards[0].VolumetricDispenses);
            Assert.Equal(1, can.CompletationCounter);
            Assert.Equal(2, can[0].Sum(circuit => circuit.Amount.DispensedAmount.Ml), 3);
        }

        [Fact]
        public void ACanisterFoundEmptyByTheFormulaCompletionIsFilledOnTheSameCansPlacePage()
        {
            hDispensingCan can = ConnectWithACan();
            ICanister canister = _Drv.Canisters[0];
            _Boards[0].HoldDispense = true;

            List<object> pages = RunProduction(can, page =>
            {
                if (page is TELREVEXDispensingVM dispensing && _Boards[0].HoldDispense)
                {
                    Assert.True(WaitUntil(() => _Boards[0].GetBit(TelrevexBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.VolumetricDispensing)));
                    dispensing.AbortDispenseCommand.Execute(null);
                }
                if (page is TELREVEXDispenseFailedVM failed)
                {
                    Assert.True(WaitUntil(() => failed.DoFormulaCompletationCommand.CanExecute(null)));
                    // The canister is emptied before the completion starts. The completion must
                    // then stop on a new place page until the canister is filled.
                    canister.LocalData.CurrentLevel = 0;
                    _Boards[0].HoldDispense = false;
                    failed.DoFormulaCompletationCommand.Execute(null);
                }
                if (page is TELREVEXPlaceCanVM place && canister.LocalData.CurrentLevel == 0)
                {
                    // The canister list is loaded after the place page appears, hence the wait. Ok
                    // stays disabled while the canister is at 0.
                    Assert.True(WaitUntil(() => place.InvolvedCanistersVM != null));
                    Assert.False(place.OkCommand.CanExecute(null));
                    place.InvolvedCanistersVM.Canisters.First(item => item.Parent == canister).FillCommand.Execute(null);
                    TELREVEXFillUpCanisterVM fill = Assert.IsType<TELREVEXFillUpCanisterVM>(place.InvolvedCanistersVM.PopupViewModel);
                    fill.FillAmount = 1000;
                    fill.SaveCommand.Execute(null);
                    fill.SaveCommand.Execute(null);
                }
            });

            // Two place pages were shown: one for the first dispense and one for the completion. A
            // fill of 1000 ml less the 2 ml dispensed afterwards leaves 998.
            Assert.Equal(2, pages.OfType<TELREVEXPlaceCanVM>().Count());
            Assert.Equal(1, _Boards[0].VolumetricDispenses);
            Assert.Equal(2, can[0].Sum(circuit => circuit.Amount.DispensedAmount.Ml), 3);
            Assert.Equal(998, canister.LocalData.CurrentLevel, 3);
        }

        [Fact]
        public void AFailedDispenseOfAnXFDispenserRefillsTheReservedCanisterAndCompletesTheFormula()
        {
            hDispensingCan can = ConnectWithACan(true);
            can[0].Amount.RequiredAmount.Ml = 150;
            ICanister canister = _Drv.Canisters[0];
            // 3000 ml, minimum 300, warning 450: at 400 ml the dispense stops 40 ml on, at the refill point.
            canister.LocalData.CurrentLevel = 400;
            // Reserves a 500 ml fill of this canister for `can[0]` during the dispense.
            canister.LocalData.AddFillUpDuringDispenseReservation(new hCanisterFillUpDuringDispenseReservation
            {
                ReservedCanItem = can[0],
                AmountType = E_FillUpDuringDispenseReservationAmountType.Volume,
                FillUpStaticAmount = 500
            });

            RunProduction(can, page =>
            {
                if (page is TELREVEXDispenseFailedVM failed)
                {
                    // The failed page opens an `XFFillUpCanisterVM` popup itself. After `Next`,
                    // the test waits for the popup to go and the completion to be enabled.
                    Assert.True(WaitUntil(() => failed.PopupViewModel is XFFillUpCanisterVM));
                    (failed.PopupViewModel as XFFillUpCanisterVM).NextCommand.Execute(null);
                    Assert.True(WaitUntil(() => failed.PopupViewModel == null && failed.DoFormulaCompletationCommand.CanExecute(null)));
                    failed.DoFormulaCompletationCommand.Execute(null);
                }
            });

            // The reservation was used up. The board ran two volumetric dispenses, the stopped one
            // and the completion, adding up to the 150 ml required: 40 ml, then 110 ml.
            Assert.Empty(canister.LocalData.GetFillUpDuringDispenseReservations());
            Assert.Equal(2, _Boards[0].VolumetricDispenses);
            Assert.Equal(150, can[0].Sum(circuit => circuit.Amount.DispensedAmount.Ml), 3);
        }

        [Fact]
        public void ALabelIsRequestedForTheCanAfterItsDispense()
        {
            hDispensingCan can = ConnectWithACan();
            // With `AfterDispensing`, `PrintLabelRequired` is raised once, and its `DispensedCan`
            // is the same can instance.
            _Drv.PrintLabelMode = E_PrintLabelMode.AfterDispensing;
            List<PrintLabelEventArgs> labels = new List<PrintLabelEventArgs>();
            _Drv.PrintLabelRequired += (sender, args) => labels.Add(args);

            RunProduction(can, page => { });

            Assert.Same(can, labels.Single().DispensedCan);
        }

        [Fact]
        public void ThePlaceCanPageWaitsForABarcodeOfTheCansList()
        {
            hDispensingCan can = ConnectWithACan();
            // With barcodes managed, the place page's Ok depends on the barcode typed.
            _Drv.CastedDispenserFeatures.IsBarcodeManaged = true;
            can.Info.BarcodeList = new List<string> { "8001234" };

            RunProduction(can, page =>
            {
                if (page is TELREVEXPlaceCanVM place)
                {
                    // A barcode not in the can's list keeps Ok disabled. The listed one enables
                    // it, and `DrivePages` then executes Ok once the page status is `PlaceCan`.
                    place.Barcode = "999";
                    Assert.False(place.OkCommand.CanExecute(null));
                    place.Barcode = "8001234";
                }
            });

            // The page prepares the can when shown and again on Ok: the formula is dispensed once.
            Assert.Equal(1, _Boards[0].VolumetricDispenses);
            Assert.Equal(2, can[0].Amount.DispensedAmount.Ml, 3);
            // The can still holds a single item, dispensed to 2 ml.
            Assert.Single(can[0]);
        }

        private TELREVEXCircuitsVM CircuitsPage()
        {
            MakeDriver(1);
            Assert.True(Connect());
            return (TELREVEXCircuitsVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Circuits);
        }

        [Fact]
        public void TheCircuitGeneralSettingsAreAppliedAndUndoReloadsTheAppliedValue()
        {
            TELREVEXCircuitsVM vm = CircuitsPage();
            // The general settings page and the test edit the selected circuit's dispenser
            // specific settings.
            TELREVEXCircuitGeneralSettingsVM general = new TELREVEXCircuitGeneralSettingsVM(vm.SelectedCircuit);
            TELREVEXDispenserSpecificCircuitSettings settings = (TELREVEXDispenserSpecificCircuitSettings)general.Circuit.Settings.DispenserSpecificSettings;
            bool closed = false;
            vm.CloseRequired += (sender, args) => closed = true;

            settings.LevelSensorTargetPerc = 12;
            Assert.True(vm.ApplyCommand.CanExecute(null));
            vm.ApplyCommand.Execute(null);
            // After Apply, the command is disabled until the next change.
            Assert.False(vm.ApplyCommand.CanExecute(null));
            settings.LevelSensorTargetPerc = 30;
            // Undo after changing to 30 closes the page with `Result` false and leaves the applied
            // 12.
            vm.UndoCommand.Execute(null);

            Assert.True(closed);
            Assert.False(vm.Result);
            Assert.Equal(12, ((TELREVEXDispenserSpecificCircuitSettings)general.Circuit.Settings.DispenserSpecificSettings).LevelSensorTargetPerc, 3);
        }

        [Fact]
        public void ThePumpSettingsOfACircuitReachTheBoardWhenTheAdvancedSettingsAreApplied()
        {
            TELREVEXCircuitsVM vm = CircuitsPage();
            TELREVEXDispenserSettingsVM advanced = (TELREVEXDispenserSettingsVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.AdvDispenserSettings);
            // The pump page works on the selected circuit's pump settings. Changing
            // `AccelerationRamp` enables the advanced page's Apply.
            TELREVEXPumpSettingsVM pump = new TELREVEXPumpSettingsVM(((TELREVEXDispenserSpecificCircuitSettings)vm.SelectedCircuit.Settings.DispenserSpecificSettings).PumpSettings, _Drv);

            pump.PumpSettings.AccelerationRamp = 900;
            Assert.True(advanced.ApplyCommand.CanExecute(null));
            advanced.ApplyCommand.Execute(null);

            // Reads RAM bytes 229 and 230 as a little-endian 16-bit value. For 900 = 0x0384 these
            // are 0x84 and 0x03.
            Assert.True(WaitUntil(() => (short)(_Boards[0].Ram[229] | _Boards[0].Ram[230] << 8) == 900));
            Assert.False(vm.SelectedCircuit.Settings.SaveNeeded);
        }

        [Fact]
        public void APurgeProgramAddedOnTheCircuitPageIsSavedWithItsStep()
        {
            TELREVEXCircuitsVM vm = CircuitsPage();
            TELREVEXCircuit circuit = vm.SelectedCircuit;
            TELREVEXPurgeSettingsVM purge = new TELREVEXPurgeSettingsVM(((TELREVEXDispenserSpecificCircuitSettings)circuit.Settings.DispenserSpecificSettings).PurgeSettings);
            // Counts the programs before the add. A null `Childs` counts as 0.
            int programs = purge.Parent.Childs?.Count ?? 0;

            purge.AddPurgeSettingsItemCommand.Execute(null);
            Assert.True(purge.AddPurgeStepCommand.CanExecute(null));
            purge.AddPurgeStepCommand.Execute(null);
            purge.SelectedPurgeSettingsItemStep.ForwardMl = 3;
            // Ok saves and sets `Result` true. `Load` then reloads the settings, so the assertions
            // below check what was saved.
            vm.OkCommand.Execute(null);
            Assert.True(vm.Result);
            circuit.Settings.Load();

            TELREVEXPurgeSettingsItem saved = ((TELREVEXDispenserSpecificCircuitSettings)circuit.Settings.DispenserSpecificSettings).PurgeSettings.Childs.Last();
            Assert.Equal(programs + 1, saved.Parent.Childs.Count);
            // A newly added program is named "New", and its single step keeps the 3 ml forward
            // amount.
            Assert.Equal("New", saved.Name);
            Assert.Equal(3, saved.Childs.Single().ForwardMl, 3);
        }

        [Fact]
        public void ACapTaskOnTheMaintenancePageOpensTheCapAndClosesItWhenDone()
        {
            MakeDriver(1);
            // `HasCap` is set before `Connect`.
            _Drv.CastedDispenserFeatures.HasCap = true;
            Assert.True(Connect());
            TELREVEXMaintenanceVM vm = (TELREVEXMaintenanceVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Maintenance);
            TELREVEXMaintenanceOperation operation = vm.Operations.First(item => item.Type == E_TELREVEXMaintenanceOperationType.CleanCap);

            vm.SelectedOperation = operation;
            vm.ExecuteOperationCommand.Execute(null);
            TELREVEXCapMaintenanceOperationVM cap = Assert.IsType<TELREVEXCapMaintenanceOperationVM>(vm.PopupViewModel);
            Assert.True(vm.IsPopupVisible);
            // Running the `CleanCap` operation opens a popup and sets the board's
            // `CapOpenedDispenseEnable` bit. `OperationDoneCommand` clears the bit, closes the
            // popup and stamps `LastExecutionDT` with the current time.
            Assert.True(_Boards[0].GetBit(TelrevexBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.CapOpenedDispenseEnable));
            cap.OperationDoneCommand.Execute(null);

            Assert.Equal(E_TELREVEXCapMaintenanceOperationVMResult.Ok, cap.Result);
            Assert.False(_Boards[0].GetBit(TelrevexBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.CapOpenedDispenseEnable));
            Assert.Null(vm.PopupViewModel);
            Assert.True((DateTime.Now - operation.LastExecutionDT).TotalMinutes < 1);
        }

        [Fact]
        public void TheServicePageSavesTheBoardsSettingsOnEEPromAndResetsTheBoards()
        {
            MakeDriver(1);
            Assert.True(Connect());
            TELREVEXServiceVM vm = (TELREVEXServiceVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Service);
            Assert.NotEmpty(vm.BoardsVersions.Single());

            vm.SaveOnEEPromCommand.Execute(null);
            // Sections may be saved more than once, so they are de-duplicated and sorted before
            // being compared with 1 to 7.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7 }, _Boards[0].SavedSections.Distinct().OrderBy(section => section));
            vm.ResetBoardsCommand.Execute(null);

            // Reset Boards resets board 0 exactly once.
            Assert.Equal(1, _Boards[0].ResetCount);
        }

        /// <summary>Opens the connection page as the driver makes it and waits for the connection problem popup.</summary>
        private TELREVEXConnectionVM ConnectionPageWithAProblem()
        {
            // The connection page starts connecting by itself, so no `Connect` is called. The
            // helper waits up to 60000 for the problem popup.
            TELREVEXConnectionVM vm = (TELREVEXConnectionVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Connection);
            Assert.True(WaitUntil(() => vm.PopupViewModel is TELREVEXManageConnectionProblemsVM, 60000));
            return vm;
        }

        [Fact]
        public void AConnectionProblemRetriedConnectsOnceTheBoardAnswers()
        {
            MakeDriver(1);
            // `MuteNextRequests` is changed under the board's `Sync` lock. With `int.MaxValue` the
            // board stays silent, and the connection fails.
            lock (_Boards[0].Sync) _Boards[0].MuteNextRequests = int.MaxValue;
            TELREVEXConnectionVM vm = ConnectionPageWithAProblem();
            bool closed = false;
            vm.CloseRequired += (sender, args) => closed = true;

            // Unmuting before Retry lets the retry connect.
            lock (_Boards[0].Sync) _Boards[0].MuteNextRequests = 0;
            (vm.PopupViewModel as TELREVEXManageConnectionProblemsVM).RetryCommand.Execute(null);

            Assert.True(WaitUntil(() => closed, 60000));
            Assert.Equal(E_TELREVEXConnectingVMResult.Connected, vm.Result);
            Assert.False(_Drv.ConnectionSettings.IsDemoMode);
            // The board version read by the driver carries the board's MAC address.
            Assert.Equal(_Boards[0].MacAddress, _Drv.BoardCmdDrv.SPDrv[0].Version.MACAddress);
        }

        [Fact]
        public void TheSettingsOfAConnectionProblemPointTheBoardAtItsPortAndConnect()
        {
            MakeDriver(1);
            TELREVEXBoardConnectionSettings board = _Drv.ConnectionSettings.BoardSettings[0];
            int port = board.EthernetSettings.TCPPort;
            // A listener on port 0 takes a free port from the system. It is stopped at once, so
            // nothing answers on that port and the connection fails.
            System.Net.Sockets.TcpListener unused = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            unused.Start();
            board.EthernetSettings.TCPPort = ((System.Net.IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();
            TELREVEXConnectionVM vm = ConnectionPageWithAProblem();
            bool closed = false;
            vm.CloseRequired += (sender, args) => closed = true;

            (vm.PopupViewModel as TELREVEXManageConnectionProblemsVM).OpenSettingsPageCommand.Execute(null);
            Assert.True(WaitUntil(() => vm.PopupViewModel is TELREVEXDispenserConnectionSettingsVM));
            // The real port is restored on the connection settings before Retry from the settings
            // popup.
            board.EthernetSettings.TCPPort = port;
            (vm.PopupViewModel as TELREVEXDispenserConnectionSettingsVM).RetryCommand.Execute(null);

            Assert.True(WaitUntil(() => closed, 60000));
            Assert.Equal(E_TELREVEXConnectingVMResult.Connected, vm.Result);
            // The restored port reaches the dispenser features and is saved, leaving nothing
            // unsaved.
            Assert.Equal(port, _Drv.CastedDispenserFeatures.BoardSettings[0].EthernetSettings.TCPPort);
            Assert.False(_Drv.ConnectionSettings.SaveNeeded);
        }

        [Fact]
        public void AnAbortedConnectionProblemClosesTheConnectionPageAsFailed()
        {
            MakeDriver(1);
            // With board 0 disposed, the connection cannot succeed. Abort then closes the page as
            // `Failed` and clears the popup.
            _Boards[0].Dispose();
            TELREVEXConnectionVM vm = ConnectionPageWithAProblem();
            bool closed = false;
            vm.CloseRequired += (sender, args) => closed = true;

            (vm.PopupViewModel as TELREVEXManageConnectionProblemsVM).AbortCommand.Execute(null);

            Assert.True(WaitUntil(() => closed));
            Assert.Equal(E_TELREVEXConnectingVMResult.Failed, vm.Result);
            Assert.Null(vm.PopupViewModel);
        }

        [Fact]
        public void TheBaseDispenserSettingsOkIsEnabledByAChangeAndWritesItToTheBoard()
        {
            MakeDriver(1);
            Assert.True(Connect());
            // Saving first clears `SaveNeeded`, so Ok starts disabled and only the change below
            // enables it.
            _Drv.CastedDispenserFeatures.Save();
            TELREVEXDispenserSettingsVM vm = (TELREVEXDispenserSettingsVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.StdDispenserSettings);
            bool closed = false;
            vm.CloseRequired += (sender, args) => closed = true;
            Assert.False(vm.OkCommand.CanExecute(null));

            _Drv.CastedDispenserFeatures.CastedCapSettings.MovementTimeoutDSec = 222;
            Assert.True(vm.OkCommand.CanExecute(null));
            vm.OkCommand.Execute(null);

            Assert.True(closed);
            // Bytes 199 and 200 read little-endian must give 222, that is 0xDE and 0x00.
            Assert.True(WaitUntil(() => (_Boards[0].Ram[199] | _Boards[0].Ram[200] << 8) == 222));
            Assert.False(_Drv.CastedDispenserFeatures.SaveNeeded);
        }

        [Fact]
        public void ABoardsConnectionSettingsSavedFromTheSettingsPageAskForARestart()
        {
            MakeDriver(1);
            Assert.True(Connect());
            // Saving the connection settings first leaves the connection page's Save disabled
            // until the port change.
            _Drv.ConnectionSettings.Save();
            TELREVEXDispenserSettingsVM vm = (TELREVEXDispenserSettingsVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.StdDispenserSettings);
            bool restart = false;
            _Drv.RestartApplicationRequired += (sender, args) => restart = true;

            vm.ShowConnectionSettingsCommand.Execute(null);
            TELREVEXDispenserConnectionSettingsVM page = Assert.IsType<TELREVEXDispenserConnectionSettingsVM>(vm.PopupViewModel);
            Assert.False(page.SaveCommand.CanExecute(null));
            _Drv.ConnectionSettings.BoardSettings[0].EthernetSettings.TCPPort = 5123;
            Assert.True(page.SaveCommand.CanExecute(null));
            page.SaveCommand.Execute(null);
            // Choosing Restart Now sets the page's `Result` to `RestartNow`. It also closes the
            // popup and raises `RestartApplicationRequired`.
            Assert.IsType<TELREVEXConnectionSettingsChangedVM>(page.PopupViewModel).RestartNowCommand.Execute(null);

            Assert.Equal(E_TELREVEXDispenserConnectionSettingsVMResult.RestartNow, page.Result);
            Assert.Null(vm.PopupViewModel);
            Assert.True(restart);
            Assert.Equal(5123, _Drv.CastedDispenserFeatures.BoardSettings[0].EthernetSettings.TCPPort);
            Assert.False(_Drv.ConnectionSettings.SaveNeeded);
        }

        [Fact]
        public void ConnectionSettingsThatNeedTheDispenserRestartedStopTheRefreshAndAskForIt()
        {
            MakeDriver(1);
            Assert.True(Connect());
            // The page is built directly with a null second argument, outside any parent page.
            TELREVEXDispenserConnectionSettingsVM page = new TELREVEXDispenserConnectionSettingsVM(_Drv, null, E_TELREVEXDispenserConnectionSettingsVMPurpose.DispenserSettingsVMRequest);
            bool closed = false;
            page.CloseRequired += (sender, args) => closed = true;

            _Drv.ConnectionSettings.BoardSettings[0].EthernetSettings.TCPPort = 5125;
            page.SaveCommand.Execute(null);
            ((TELREVEXConnectionSettingsChangedVM)page.PopupViewModel).RestartNowAndAskRestartDispenserCommand.Execute(null);
            // Asking for a dispenser restart keeps the page open and turns off the status refresh
            // and the reconnect attempts. The page closes only after Ok on the ask page.
            Assert.False(closed);
            Assert.False(_Drv.Status.AutomaticRefreshEnabled);
            Assert.False(_Drv.Status.TryToRestoreConnectionEnabled);
            Assert.IsType<TELREVEXAskDispenserRestartVM>(page.PopupViewModel).OkCommand.Execute(null);

            Assert.True(closed);
            Assert.Equal(E_TELREVEXDispenserConnectionSettingsVMResult.RestartNow, page.Result);
        }

        [Fact]
        public void TwoEthernetBoardsOnOneIPAddressCannotBeSaved()
        {
            // Two boards are made, so board 1 can clash with board 0.
            MakeDriver(2);
            TELREVEXDispenserConnectionSettingsVM page = new TELREVEXDispenserConnectionSettingsVM(_Drv, null, E_TELREVEXDispenserConnectionSettingsVMPurpose.DispenserSettingsVMRequest);
            _Drv.ConnectionSettings.BoardSettings[1].EthernetSettings.TCPPort = 5124;
            // A port change alone is not enough for Save while both boards share an IP address.
            // Giving board 1 its own address enables it.
            Assert.False(page.SaveCommand.CanExecute(null));

            _Drv.ConnectionSettings.BoardSettings[1].EthernetSettings.IPAddress = "127.0.0.2";

            Assert.True(page.SaveCommand.CanExecute(null));
        }

        [Fact]
        public void AChangedNumberOfCircuitsIsSavedThroughTheBoardsConfigurationAndAsksForARestart()
        {
            MakeDriver(1);
            Assert.True(Connect());
            TELREVEXDispenserSettingsVM vm = (TELREVEXDispenserSettingsVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.AdvDispenserSettings);
            bool restart = false;
            _Drv.RestartApplicationRequired += (sender, args) => restart = true;

            // A new circuit count makes Ok open the boards configuration popup rather than finish.
            // The restart is asked only when that popup is saved.
            _Drv.CastedDispenserFeatures.NOfCircuits = 12;
            vm.OkCommand.Execute(null);
            TELREVEXDispenserBoardsConfigurationVM boards = Assert.IsType<TELREVEXDispenserBoardsConfigurationVM>(vm.PopupViewModel);
            Assert.False(restart);
            boards.SaveCommand.Execute(null);

            Assert.True(restart);
            Assert.False(_Drv.CastedDispenserFeatures.SaveNeeded);
            Assert.Equal(12, _Drv.CastedDispenserFeatures.NOfCircuits);
        }


        [Fact]
        public void TheMaintenancePageEndsAsDoneOnlyWhenNoTaskIsDueAnyMore()
        {
            MakeDriver(1);
            Assert.True(Connect());
            TELREVEXMaintenanceVM vm = (TELREVEXMaintenanceVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Maintenance);
            // Marking `CleanCap` as required makes the page needed. Ok then ends as `Failed`.
            vm.Operations.First(item => item.Type == E_TELREVEXMaintenanceOperationType.CleanCap).ExecutionRequired = true;
            Assert.True(vm.IsNeeded);
            vm.OkCommand.Execute(null);
            Assert.Equal(E_TELREVEXMaintenanceVMResult.Failed, vm.Result);

            // Each operation still required is executed, and its popup is marked done.
            foreach (TELREVEXMaintenanceOperation operation in vm.Operations.Where(item => item.ExecutionRequired).ToList())
            {
                vm.ExecuteOperation(operation);
                ((TELREVEXCapMaintenanceOperationVM)vm.PopupViewModel).OperationDoneCommand.Execute(null);
            }
            vm.OkCommand.Execute(null);

            Assert.False(_Drv.Maintenance.IsNeeded);
            // Once nothing is due, Ok ends with `doOnlyFurtherOperationRequest`, and the driver's
            // maintenance is no longer needed.
            Assert.Equal(E_TELREVEXMaintenanceVMResult.doOnlyFurtherOperationRequest, vm.Result);
        }

        [Fact]
        public void TheManualCommandsPageResetsTheBoardsAlarms()
        {
            MakeDriver(1);
            Assert.True(Connect());
            TELREVEXManualCommandsVM vm = (TELREVEXManualCommandsVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.ManualCommands);
            // The alarm byte is written under the board's `Sync` lock. The test then waits for the
            // driver's status to report alarms.
            lock (_Boards[0].Sync) _Boards[0].Ram[TelrevexBoard.Alarms] = 0x05;
            Assert.True(WaitUntil(() => _Drv.IsInAlarms(true)));

            vm.ResetAlarmsCommand.Execute(null);

            // Reset Alarms clears the board's alarm byte to 0, and the driver no longer reports
            // alarms.
            Assert.Equal(0, _Boards[0].Ram[TelrevexBoard.Alarms]);
            Assert.False(_Drv.IsInAlarms(true));
        }
    }
}
