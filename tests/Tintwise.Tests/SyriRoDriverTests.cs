// Tests of the syriRo driver (027) on the TELREVEX board stand-in (stubs/TelrevexBoard).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using hDispenserInterfaces;
using hTELREVEXConnectionHelper;
using hWinStoreableStreamService;
using syriRo.Dispenser;
using syriRo.Protocol;
using syriRo.ViewModels;
using TelrevexBoardStandIn;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// Shared by the syriRo test classes: boards started on 127.0.0.1, the driver made as 029's manager makes it.
    /// </summary>
    public abstract class SyriRoDriverTestBase : IDisposable
    {
        /// <summary>
        /// Runs the syriRo driver against TelrevexBoard instances listening on loopback TCP, so
        /// each test can check the driver's results and the board's registers, counters and flags.
        /// MakeDriver must come first: it sets the stream manager, builds the driver on a fresh
        /// data folder and points one board settings entry at each board's port. Connect then opens
        /// the connection through the opening view model, and the other helpers open the cap,
        /// associate canisters and build cans. Board state is changed under its Sync lock while the
        /// driver polls it, and WaitUntil waits for the driver to catch up.
        /// </summary>
        protected readonly string _DataPath = Path.Combine(Path.GetTempPath(), "syriro" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every board MakeDriver started, in the order of the driver's board settings; index 0 is
        /// the board that most helpers and tests act on.
        /// </summary>
        protected readonly List<TelrevexBoard> _Boards = new List<TelrevexBoard>();
        /// <summary>
        /// The driver MakeDriver built last; it stays null until then, which Dispose allows for.
        /// </summary>
        protected SAETPCPRev1Dispenser _Drv;

        /// <summary>
        /// Closes the driver before disposing its boards, then deletes the data folder recursively.
        /// The close and the delete swallow their exceptions, so a test that failed half-way or a
        /// folder still in use doesn't stop the rest of the cleanup.
        /// </summary>
        public void Dispose()
        {
            try { _Drv?.CloseConnection(); } catch { }
            foreach (TelrevexBoard board in _Boards) board.Dispose();
            try { Directory.Delete(_DataPath, true); } catch { }
        }

        /// <summary>
        /// Starts the boards, makes the driver as 029's manager does and points its connection
        /// settings at the boards.
        /// </summary>
        protected SAETPCPRev1Dispenser MakeDriver(int pBoards, bool pXF = false)
        {
            // Set before the driver is constructed; the driver receives _DataPath for its files.
            hStorageManagementPCL.Common.SetSpecificPlatformStreamManager(new hWinStreamManager());
            _Drv = pXF ? new XFDispenser(_DataPath, new TELREVEXConnectionHelper_Win()) : new SAETPCPRev1Dispenser(_DataPath, new TELREVEXConnectionHelper_Win());
            for (int i = 0; i < pBoards; i++)
            {
                TelrevexBoard board = new TelrevexBoard();
                _Boards.Add(board);
                // Port 0 lets the system pick a free port, and StartTcp returns the one it picked.
                // That port is stored in the board's settings, so tests never depend on a fixed
                // port.
                int port = board.StartTcp(0);
                // An entry is added only for an index past the end of the driver's existing board
                // settings; existing entries are reused and overwritten. If the driver starts with
                // one entry and two boards are asked for, i = 0 reuses that entry and i = 1 adds
                // one with its Parent set.
                if (i >= _Drv.ConnectionSettings.BoardSettings.Count)
                    _Drv.ConnectionSettings.BoardSettings.Add(new TELREVEXBoardConnectionSettings { Parent = _Drv.ConnectionSettings });
                TELREVEXBoardConnectionSettings settings = _Drv.ConnectionSettings.BoardSettings[i];
                settings.ConnectionType = E_TELREVEXConnectionType.Ethernet;
                settings.EthernetSettings.IPAddress = "127.0.0.1";
                settings.EthernetSettings.TCPPort = port;
            }
            return _Drv;
        }

        /// <summary>
        /// Opens the connection the way the opening view model does and reports whether the driver
        /// ended up connected. The bool returned by the 60 s Wait is ignored, so a start still
        /// running at the timeout reads as whatever IsDriverConnected holds then.
        /// </summary>
        protected bool Connect()
        {
            TELREVEXDriverOpeningConnectionVM vm = new TELREVEXDriverOpeningConnectionVM(_Drv);
            vm.Start().Wait(60000);
            return vm.IsDriverConnected;
        }

        /// <summary>
        /// Polls pCondition every 50 ms and returns true once it holds, or false once pTimeoutMSec
        /// has passed. The condition is checked before the clock, so a condition that is already
        /// true returns at once, even with a zero timeout.
        /// </summary>
        protected static bool WaitUntil(Func<bool> pCondition, int pTimeoutMSec = 30000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(pTimeoutMSec);
            while (!pCondition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        protected void OpenCap()
        {
            // Raises the cap-opened flag in board 0's logical status. The driver learns of it only
            // on a later status refresh, which callers wait for.
            lock (_Boards[0].Sync)
                _Boards[0].SetBit(TelrevexBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.CapOpenedDispenseEnable, true);
        }

        protected ICanister AssociatedCanister(int pIndex, int pColorantID, string pCode)
        {
            // Links canister pIndex and circuit pIndex in both directions and associates the
            // colorant, using pCode as both code and name. The canister is then filled to its
            // capacity so its level doesn't limit a dispense.
            ICanister canister = _Drv.Canisters[pIndex];
            canister.Settings.Circuits.Add(_Drv.Circuits[pIndex]);
            _Drv.Circuits[pIndex].ParentCanister = canister;
            canister.Association.SetAssociation(pColorantID, pCode, pCode, 1.2);
            canister.LocalData.CurrentLevel = canister.Settings.Capacity;
            return canister;
        }

        protected static hDispensingCan OneItemCan(int pColorantID, string pCode, E_DispensingType pType, double pMl, double pG = 0)
        {
            // Builds a can of one item for one colorant. The gram amount is set only when pG is
            // positive, so a volumetric can carries only its ml amount.
            hDispensingCan can = new hDispensingCan();
            hDispensingCanItem item = new hDispensingCanItem();
            item.ComponentInfo.ColorantID = pColorantID;
            item.ComponentInfo.ColorantCode = pCode;
            item.Amount.RequiredAmount.Ml = pMl;
            if (pG > 0) item.Amount.RequiredAmount.G = pG;
            item.DispensingType = pType;
            can.Add(item);
            return can;
        }

        /// <summary>Connects one board with the cap open and canister 1 (circuit 1) holding colorant W1; returns a can of 2 ml of it.</summary>
        protected hDispensingCan ConnectWithACan(bool pXF = false)
        {
            MakeDriver(1, pXF);
            // The test fails at once if the connection or the cap flag doesn't come through, so
            // callers always start from a connected driver with the cap seen open.
            Assert.True(Connect());
            OpenCap();
            Assert.True(WaitUntil(() => _Drv.Status.GeneralStatus.LogicalStatus.GetFlag(0, E_TELREVEXStatusFlags.CapOpenedDispenseEnable)));
            AssociatedCanister(0, 7, "W1");
            hDispensingCan can = OneItemCan(7, "W1", E_DispensingType.VolumetricLimitedToCan, 2);
            can.Info.TotalCan = 1;
            return can;
        }
    }

    /// <summary>
    /// The syriRo driver (027) as 029's manager creates it, on the stand-in board over TCP.
    /// </summary>
    public class SyriRoDriverTests : SyriRoDriverTestBase
    {
        [Fact]
        public void OpensTheConnectionReadsTheVersionAndClosesIt()
        {
            MakeDriver(1);
            Assert.True(Connect());
            // The MAC address the driver read must match the board's own. More than one request
            // must have reached the board, so the connection did more than a single exchange.
            Assert.Equal(_Boards[0].MacAddress, _Drv.BoardCmdDrv.SPDrv[0].Version.MACAddress);
            Assert.True(_Boards[0].RequestCount > 1);
            _Drv.CloseConnection();
        }

        [Fact]
        public void OpensTheConnectionToTwoBoards()
        {
            MakeDriver(2);
            Assert.True(Connect());
            // Each board gets its own SPDrv entry, and each one answered more than one request.
            Assert.Equal(2, _Drv.BoardCmdDrv.SPDrv.Count);
            Assert.True(_Boards[0].RequestCount > 1);
            Assert.True(_Boards[1].RequestCount > 1);
        }

        [Fact]
        public void AnAreaNeverRefreshedIsDueForItsTimedRefresh()
        {
            // DateTime.MinValue as the last refresh time is as old as a DateTime can be, so the
            // area is due at once whatever its interval, here 500 ms.
            Assert.True(new TELREVEXAutomaticRefreshRequest { IntervalMSec = 500 }.IsRefreshNeeded(DateTime.MinValue));
        }

        [Fact]
        public void ARoundedUpWeightKeepsAnExactWholeValue()
        {
            // At 2 decimals, 1.234 g is 123.4 hundredths and rounds up to 124. The first assertion
            // requires an exact 1.1 g to give 110 with rounding up on, never 111.
            Assert.Equal(110, TELREVEXDefault.ConvertGToBoardWeight(1.1, 2, true));
            Assert.Equal(124, TELREVEXDefault.ConvertGToBoardWeight(1.234, 2, true));
        }

        [Fact]
        public void TheTimerRefreshesTheStatusFromTheBoard()
        {
            MakeDriver(1);
            Assert.True(Connect());
            // The flag is clear right after connecting. After the bits are set, the test sends no
            // command, so only the timer-driven status refresh can bring both flags to the driver.
            Assert.False(_Drv.Status.GeneralStatus.LogicalStatus.GetFlag(0, E_TELREVEXStatusFlags.CapOpenedDispenseEnable));
            lock (_Boards[0].Sync)
            {
                _Boards[0].SetBit(TelrevexBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.CapOpenedDispenseEnable, true);
                _Boards[0].SetBit(TelrevexBoard.PhysicalInputs, (int)E_TELREVEXPhysicalInputStatusFlags.ICapOpened, true);
            }
            Assert.True(WaitUntil(() => _Drv.Status.GeneralStatus.LogicalStatus.GetFlag(0, E_TELREVEXStatusFlags.CapOpenedDispenseEnable)));
            Assert.True(WaitUntil(() => _Drv.Status.GeneralStatus.PhysicalInput.GetFlag(0, E_TELREVEXPhysicalInputStatusFlags.ICapOpened)));
        }

        [Fact]
        public void AnAlarmStandingOnTheBoardBeforeTheConnectionIsShownOnceConnected()
        {
            MakeDriver(1);
            // The alarm is raised before Connect, so it must be the reads made while connecting,
            // or just after, that report it.
            lock (_Boards[0].Sync) _Boards[0].SetBit(TelrevexBoard.Alarms, (int)E_TELREVEXAlarmFlags.TimeOutOpeningCap, true);

            Assert.True(Connect());

            Assert.True(_Drv.IsInAlarms(false));
            Assert.Contains(_Drv.AlarmsManager.AlarmEvents, item => item.Code == "B1_TimeOutOpeningCap");
        }

        [Fact]
        public void DispensesAVolumetricFormulaAndReportsTheStepsDone()
        {
            MakeDriver(1);
            Assert.True(Connect());
            OpenCap();
            // Two components, on circuits 3 and 5. The later assertions read them on pumps 2 and
            // 4, so the board's pumps are counted from zero while circuits are counted from one.
            TELREVEXWriteVolumetricDispenseDataArgs formula = new TELREVEXWriteVolumetricDispenseDataArgs { BoardIndex = 0, NumberOfComponents = 2 };
            formula.CompsControlWord[0].Circuit = 3;
            formula.CompsControlWord[0].DispenseSteps = 1200;
            formula.CompsControlWord[0].DispenseSpeedPerc = 50;
            formula.CompsControlWord[0].SuckBackSteps = 30;
            formula.CompsControlWord[1].Circuit = 5;
            formula.CompsControlWord[1].DispenseSteps = 400;
            formula.CompsControlWord[1].DispenseSpeedPerc = 20;

            // Result blocks the test until the dispense task has finished.
            E_DispenserOperationResult result = _Drv.CastedDispenserCommands.DispenseSingleBoardVolumetricFormulaAsync(formula).Result;

            Assert.Equal(E_DispenserOperationResult.Ok, result);
            Assert.Equal(1, _Boards[0].VolumetricDispenses);
            Assert.Equal(1200u, _Boards[0].PumpDispensedSteps(2));
            Assert.Equal(400u, _Boards[0].PumpDispensedSteps(4));
            // The driver copies the steps the board reports back into each component's
            // DispensedSteps.
            Assert.Equal(1200u, formula.CompsControlWord[0].DispensedSteps);
            Assert.Equal(400u, formula.CompsControlWord[1].DispensedSteps);
        }

        [Fact]
        public void AnXFDispenserListsXFCanisters()
        {
            MakeDriver(1, true);
            Assert.True(Connect());
            Assert.NotEmpty(_Drv.Canisters);
            Assert.All(_Drv.Canisters, canister => Assert.IsType<XFCanister>(canister));
        }

        /// <summary>
        /// Starts a 5000-step dispense on circuit 1 that the board holds in progress through
        /// HoldDispense. It returns the running task only once the board shows
        /// VolumetricDispensing, so the caller can interrupt the dispense mid-way.
        /// </summary>
        private Task<E_DispenserOperationResult> StartHeldDispense()
        {
            lock (_Boards[0].Sync)
            {
                _Boards[0].HoldDispense = true;
                _Boards[0].SetBit(TelrevexBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.CapOpenedDispenseEnable, true);
            }
            TELREVEXWriteVolumetricDispenseDataArgs formula = new TELREVEXWriteVolumetricDispenseDataArgs { BoardIndex = 0, NumberOfComponents = 1 };
            formula.CompsControlWord[0].Circuit = 1;
            formula.CompsControlWord[0].DispenseSteps = 5000;
            formula.CompsControlWord[0].DispenseSpeedPerc = 50;
            Task<E_DispenserOperationResult> dispense = _Drv.CastedDispenserCommands.DispenseSingleBoardVolumetricFormulaAsync(formula);
            Assert.True(WaitUntil(() => _Boards[0].GetBit(TelrevexBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.VolumetricDispensing)));
            return dispense;
        }

        [Fact]
        public void AbortStopsADispenseInProgress()
        {
            MakeDriver(1);
            Assert.True(Connect());
            Task<E_DispenserOperationResult> dispense = StartHeldDispense();

            // Abort is sent while the board is still holding the dispense.
            _Drv.Commands.Abort();

            Assert.True(dispense.Wait(15000));
            Assert.Equal(E_DispenserOperationResult.Aborted, dispense.Result);
            // After the abort, the board's start-volumetric-dispense command bit has been cleared.
            Assert.False(_Boards[0].GetBit(TelrevexBoard.CommandWord, (int)E_TELREVEXCmdFlags.StartVolumetricDispense));
        }

        [Fact]
        public void AnAlarmDuringTheDispenseBlocksIt()
        {
            MakeDriver(1);
            Assert.True(Connect());
            Task<E_DispenserOperationResult> dispense = StartHeldDispense();

            lock (_Boards[0].Sync)
                _Boards[0].SetBit(TelrevexBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.CumulativeBlockingAlarms, true);

            Assert.True(dispense.Wait(15000));
            Assert.Equal(E_DispenserOperationResult.BlockedByGeneralAlarm, dispense.Result);
        }

        [Fact]
        public void SettingsAreWrittenToTheBoardAndSavedOnEEProm()
        {
            MakeDriver(1);
            Assert.True(Connect());
            // The test expects the value 250 at RAM bytes 199 and 200, read low byte first.
            _Drv.CastedDispenserFeatures.CastedCapSettings.MovementTimeoutDSec = 250;

            // With true, the test expects both the RAM write and the general configuration section
            // in the board's saved EEPROM sections.
            _Drv.CastedDispenserFeatures.UpdateDispenserConfiguration(true);

            Assert.Equal(250, _Boards[0].Ram[199] | _Boards[0].Ram[200] << 8);
            Assert.Contains((byte)hCommunicationProtocol.TELREVEX.E_TelrevexSTMEEPromSections.General_TELREVEX_STM_Configurations, _Boards[0].SavedSections);
        }

        [Fact]
        public void ABoardThatStopsAnsweringIsReportedAsALostConnection()
        {
            MakeDriver(1);
            Assert.True(Connect());
            Assert.True(_Drv.ChangeDispenserMode(E_DispenserMode.Automatic));
            bool lost = false;
            // The handler records the loss and sets TryToRestore to false, so no restore is
            // attempted.
            _Drv.ConnectionLostDetected += (sender, args) => { lost = true; args.TryToRestore = false; };

            // int.MaxValue muted requests keep the board silent for the rest of the test.
            lock (_Boards[0].Sync) _Boards[0].MuteNextRequests = int.MaxValue;

            Assert.True(WaitUntil(() => lost, 30000));
        }

        [Fact]
        public void ALostConnectionNotRestoredIsReportedAgainOnceReopened()
        {
            MakeDriver(1);
            Assert.True(Connect());
            Assert.True(_Drv.ChangeDispenserMode(E_DispenserMode.Automatic));
            int lost = 0;
            _Drv.ConnectionLostDetected += (sender, args) => { lost++; args.TryToRestore = false; };
            lock (_Boards[0].Sync) _Boards[0].MuteNextRequests = int.MaxValue;
            // A loss that is not restored leaves the driver Offline, and the wait requires both
            // that state and a single event.
            Assert.True(WaitUntil(() => lost == 1 && _Drv.DispenserMode == E_DispenserMode.Offline));

            // After unmuting, reconnecting and going back to Automatic, a second silence must
            // raise the event again and take lost to 2. This shows the detection is re-armed by
            // the reconnection.
            lock (_Boards[0].Sync) _Boards[0].MuteNextRequests = 0;
            Assert.True(Connect());
            Assert.True(_Drv.ChangeDispenserMode(E_DispenserMode.Automatic));
            lock (_Boards[0].Sync) _Boards[0].MuteNextRequests = int.MaxValue;

            Assert.True(WaitUntil(() => lost == 2));
        }

        [Fact]
        public void TheConnectionPageConnectsTheDriver()
        {
            MakeDriver(1);
            // The test calls no start method. It only waits for CloseRequired and then reads
            // Result, with null passed as the second argument.
            TELREVEXConnectionVM vm = new TELREVEXConnectionVM(_Drv, null);
            bool closed = false;
            vm.CloseRequired += (sender, args) => closed = true;

            Assert.True(WaitUntil(() => closed, 60000));
            Assert.Equal(E_TELREVEXConnectingVMResult.Connected, vm.Result);
            Assert.True(_Boards[0].RequestCount > 1);
        }

        [Fact]
        public void AConnectionProblemOffersARetryInDemoMode()
        {
            MakeDriver(1);
            // Disposing the only board before connecting makes the connection attempt fail, which
            // brings up the connection-problems popup.
            _Boards[0].Dispose();
            TELREVEXConnectionVM vm = new TELREVEXConnectionVM(_Drv, null);
            bool closed = false;
            vm.CloseRequired += (sender, args) => closed = true;

            // Retrying in demo mode lets the page finish as Connected without a board, with
            // IsDemoMode left set.
            Assert.True(WaitUntil(() => vm.PopupViewModel is TELREVEXManageConnectionProblemsVM, 60000));
            (vm.PopupViewModel as TELREVEXManageConnectionProblemsVM).RetryDemoModeCommand.Execute(null);

            Assert.True(WaitUntil(() => closed, 60000));
            Assert.Equal(E_TELREVEXConnectingVMResult.Connected, vm.Result);
            Assert.True(_Drv.ConnectionSettings.IsDemoMode);
        }

        [Fact]
        public void DispensesACanOfTwoColorantsAndPurgesACanisterUnderTheCapItOpensAndCloses()
        {
            MakeDriver(1);
            // HasCap is turned on before connecting, ahead of the cap commands below.
            _Drv.CastedDispenserFeatures.HasCap = true;
            Assert.True(Connect());
            Assert.Equal(E_DispenserOperationResult.Success, _Drv.Commands.OpenCapAsync().Result);
            Assert.True(_Boards[0].GetBit(TelrevexBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.CapOpenedDispenseEnable));
            // Once the cap is open, the board's OpenCap command bit is clear again.
            Assert.False(_Boards[0].GetBit(TelrevexBoard.CommandWord, (int)E_TELREVEXCmdFlags.OpenCap));
            ICanister canister = AssociatedCanister(0, 7, "W1");
            AssociatedCanister(1, 8, "B1");
            hDispensingCan can = OneItemCan(7, "W1", E_DispensingType.VolumetricLimitedToCan, 2);
            // The second can's only item is moved into the first, giving one can of 2 ml of W1 and
            // 3 ml of B1.
            can.Add(OneItemCan(8, "B1", E_DispensingType.VolumetricLimitedToCan, 3)[0]);

            Assert.Equal(E_PrepareCanToDispenseResult.Ok, _Drv.PrepareCanToDispense(can));
            Assert.True(_Drv.ChangeDispenserMode(E_DispenserMode.Automatic));
            _Drv.Commands.DispenseCanAsync(can).Wait(30000);

            Assert.Equal(E_DispensingCanStatus.eSuccess, can.Status);
            // Both colorants go out in a single volumetric dispense on pumps 0 and 1, and each
            // dispensed amount matches its required ml to three decimals.
            Assert.Equal(1, _Boards[0].VolumetricDispenses);
            Assert.True(_Boards[0].PumpDispensedSteps(0) > 0 && _Boards[0].PumpDispensedSteps(1) > 0);
            Assert.Equal(2, can[0][0].Amount.DispensedAmount.Ml, 3);
            Assert.Equal(3, can[1][0].Amount.DispensedAmount.Ml, 3);

            // Canister 1 purged with its purge program.
            ((TELREVEXDispenserSpecificCircuitSettings)_Drv.Circuits[0].Settings.DispenserSpecificSettings).PurgeSettings.CreateDefaultSettings();
            // The purge can is built from the purge program just created for circuit 1. It is
            // dispensed like any can, and it adds at least one more volumetric dispense on the
            // board.
            TELREVEXPurgeDispensingCan purge = ((TELREVEXCircuits)_Drv.Circuits).GetCanisterPurgeDispensingCan(canister);
            _Drv.PrepareCanToDispense(purge);
            _Drv.Commands.DispenseCanAsync(purge).Wait(30000);
            Assert.Equal(E_DispensingCanStatus.eSuccess, purge.Status);
            Assert.True(_Boards[0].VolumetricDispenses > 1);

            // Closing the cap must clear the board's cap-opened flag.
            Assert.Equal(E_DispenserOperationResult.Success, _Drv.Commands.CloseCapAsync().Result);
            Assert.False(_Boards[0].GetBit(TelrevexBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.CapOpenedDispenseEnable));
        }

        [Fact]
        public void SetCanistersAmountSetsTheLevelOfTheAssociatedCanistersAndSavesThem()
        {
            MakeDriver(1);
            Assert.True(Connect());
            ICanister canister = _Drv.Canisters[0];
            canister.Association.SetAssociation(7, "W1", "White", 1.2);
            TELREVEXSetCanistersAmountVM vm = new TELREVEXSetCanistersAmountVM(null) { Owner = _Drv.Canisters };
            bool closed = false;
            vm.CloseRequired += (sender, args) => closed = true;

            // The first Save applies 1234 to the associated canister's level, which is checked
            // before the second Save. After the second Save the page has asked to close and the
            // canister has nothing left to save.
            vm.FillAmount = 1234;
            vm.SaveCommand.Execute(null);
            Assert.Equal(1234, canister.LocalData.CurrentLevel, 3);
            vm.SaveCommand.Execute(null);

            Assert.True(closed);
            Assert.False(canister.LocalData.SaveNeeded);
        }

        [Fact]
        public void DispenserSettingsApplyWritesTheBoardAndUndoReloadsTheSavedValue()
        {
            MakeDriver(1);
            Assert.True(Connect());
            TELREVEXDispenserSettingsVM vm = (TELREVEXDispenserSettingsVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.AdvDispenserSettings, null);

            // The value 321 is changed on the features object the page edits. Apply must write it
            // to RAM bytes 199 and 200, low byte first, and leave SaveNeeded false.
            _Drv.CastedDispenserFeatures.CastedCapSettings.MovementTimeoutDSec = 321;
            Assert.True(vm.ApplyCommand.CanExecute(null));
            vm.ApplyCommand.Execute(null);
            Assert.True(WaitUntil(() => (_Boards[0].Ram[199] | _Boards[0].Ram[200] << 8) == 321));
            Assert.False(_Drv.CastedDispenserFeatures.SaveNeeded);

            bool closed = false;
            vm.CloseRequired += (sender, args) => closed = true;
            // 99 is an unapplied change. Undo reloads 321, the last applied value, and closes the
            // page.
            _Drv.CastedDispenserFeatures.CastedCapSettings.MovementTimeoutDSec = 99;
            vm.UndoCommand.Execute(null);
            Assert.True(closed);
            Assert.Equal(321, _Drv.CastedDispenserFeatures.CastedCapSettings.MovementTimeoutDSec);
        }

        [Fact]
        public void ManualCommandsStartAndStopAPumpAtItsManualSpeed()
        {
            MakeDriver(1);
            Assert.True(Connect());
            TELREVEXManualCommandsVM vm = (TELREVEXManualCommandsVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.ManualCommands, null);
            // Pump 2 at 120 rpm in reverse: the board must show bit 2 set at address 772, and -120
            // as a signed 16-bit value at bytes 779 and 780, low byte first. Stopping the pump
            // clears that bit.
            vm.PumpManualSpeeds[2].SpeedRpm = 120;
            vm.PumpManualSpeeds[2].Direction = E_TELREVEXMotorDirection.Reverse;

            vm.StartPumpCommand.Execute(2);
            Assert.True(_Boards[0].GetBit(772, 2));
            Assert.Equal(-120, (short)(_Boards[0].Ram[775 + 4] | _Boards[0].Ram[775 + 5] << 8));

            vm.StopPumpCommand.Execute(2);
            Assert.False(_Boards[0].GetBit(772, 2));
        }

        [Fact]
        public void AnAgitationGroupStartedFromTheCanistersPageStopsAfterItsTime()
        {
            MakeDriver(1);
            Assert.True(Connect());
            TELREVEXAgitationItemConfiguration group = _Drv.CastedDispenserFeatures.AgitationGroups.First();
            // RequiredTimerValueS = 1 gives a one-second run. The board bit checked for this group
            // is Index + 1 at address 11.
            TELREVEXAgitationGroupBindableItem item = new TELREVEXAgitationGroupBindableItem(_Drv, group, true) { RequiredTimerValueS = 1 };
            int flag = group.Index + 1;

            item.StartCmd.Execute(null);
            Assert.True(_Boards[0].GetBit(11, flag));
            Assert.True(item.BindingBool.IsWorking);

            // The stop timer writes the board first, then clears IsWorking.
            Assert.True(WaitUntil(() => !_Boards[0].GetBit(11, flag) && !item.BindingBool.IsWorking));
            // Disposed at the end, after its timer has stopped the group.
            item.Dispose();
        }

        [Fact]
        public void AMaintenanceOperationIsHandedToTheHostAndRecordedAsDone()
        {
            MakeDriver(1);
            Assert.True(Connect());
            TELREVEXMaintenanceVM vm = (TELREVEXMaintenanceVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Maintenance, null);
            TELREVEXMaintenanceOperation operation = new TELREVEXMaintenanceOperation(_Drv.Maintenance) { Type = E_TELREVEXMaintenanceOperationType.Custom };
            _Drv.Maintenance.Add(operation);
            operation.ExecutionRequired = true;
            TELREVEXMaintenanceOperation handed = null;
            vm.MaintenanceOperationRequired += (sender, args) => handed = args.Operation;

            vm.SelectedOperation = operation;
            // Executing hands the same operation to the host through MaintenanceOperationRequired,
            // clears ExecutionRequired and stamps LastExecutionDT with the current time.
            vm.ExecuteOperationCommand.Execute(null);

            Assert.Same(operation, handed);
            Assert.False(operation.ExecutionRequired);
            Assert.True((DateTime.Now - operation.LastExecutionDT).TotalMinutes < 1);
        }

        [Fact]
        public void FillingUpACanisterAddsTheAmountToItsLevelAndSavesIt()
        {
            MakeDriver(1);
            Assert.True(Connect());
            ICanister canister = _Drv.Canisters[0];
            canister.Association.SetAssociation(7, "W1", "White", 1.2);
            canister.LocalData.CurrentLevel = 1000;
            // Here Owner is a single canister, whereas the set-amounts page takes the whole
            // canister list.
            TELREVEXFillUpCanisterVM vm = new TELREVEXFillUpCanisterVM(null) { Owner = canister };

            // 500 ml on a level of 1000 gives 1500, so filling up adds to the level instead of
            // replacing it. A second Save leaves nothing to save.
            vm.FillAmount = 500;
            vm.SaveCommand.Execute(null);
            Assert.Equal(1500, canister.LocalData.CurrentLevel, 3);
            vm.SaveCommand.Execute(null);

            Assert.False(canister.LocalData.SaveNeeded);
        }

        [Fact]
        public void ACircuitIsAssociatedWithAnotherCanisterAndSaved()
        {
            MakeDriver(1);
            Assert.True(Connect());
            TELREVEXCircuit circuit = (TELREVEXCircuit)_Drv.Circuits[0];
            TELREVEXChangeCircuitAssociationVM vm = new TELREVEXChangeCircuitAssociationVM(_Drv, circuit, null);
            bool closed = false;
            vm.CloseRequired += (sender, args) => closed = true;

            // CurrentAssociation is text, and "2" becomes the circuit's ParentCanisterNumber once
            // saved.
            vm.CurrentAssociation = "2";
            vm.SaveCommand.Execute(null);

            Assert.True(closed);
            Assert.Equal(2, circuit.Settings.ParentCanisterNumber);
            Assert.False(circuit.Settings.SaveNeeded);
        }

        [Fact]
        public void ABoardThatServesNoCircuitCannotBeSavedUntilItIsRemoved()
        {
            MakeDriver(1);
            Assert.True(Connect());
            TELREVEXDispenserBoardsConfigurationVM vm = new TELREVEXDispenserBoardsConfigurationVM(_Drv, null);
            Assert.Single(vm.Boards);

            // A board added with no circuit disables Save. Removing it enables Save again, and
            // saving leaves one board in both the features and the connection settings.
            vm.AddBoardCommand.Execute(null);
            Assert.Equal(2, vm.Boards.Count);
            Assert.False(vm.SaveEnabled);

            vm.RemoveBoardCommand.Execute(null);
            Assert.Single(vm.Boards);
            Assert.True(vm.SaveEnabled);
            vm.SaveCommand.Execute(null);
            Assert.Equal(1, _Drv.CastedDispenserFeatures.NOfBoards);
            Assert.Single(_Drv.ConnectionSettings.BoardSettings);
        }

        [Fact]
        public void TheOnlyBoardCanBeRemovedAndTheRemoveCommandIsThenDisabled()
        {
            MakeDriver(1);
            Assert.True(Connect());
            TELREVEXDispenserBoardsConfigurationVM vm = new TELREVEXDispenserBoardsConfigurationVM(_Drv, null);

            // Removing the only board empties the list, and the remove command is then disabled,
            // so the count can't go below zero.
            vm.RemoveBoardCommand.Execute(null);

            Assert.Empty(vm.Boards);
            Assert.False(vm.RemoveBoardCommand.CanExecute(null));
        }

        [Fact]
        public void TheDispensesTestPageAsksTheHostToSaveItsResultsInTheTestFolder()
        {
            MakeDriver(1);
            Assert.True(Connect());
            TELREVEXDispensesTestVM vm = (TELREVEXDispensesTestVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.DispensesTest, null);
            Assert.Equal(_Drv.Canisters.Count, vm.AvailableCanisters.Count);
            SaveAllCanistersDispensesTestOnFilesEventArgs asked = null;
            _Drv.SaveAllDispensesTestResultsOnFileRequired += (sender, args) => asked = args;

            vm.SaveAllCommand.Execute(null);

            Assert.NotNull(asked);
            // The event carries the page's own Results list, a text path inside
            // DispensesTestData.FilePath, which must exist by then, and a .csv path.
            Assert.Same(vm.Results, asked.TestResults);
            Assert.StartsWith(_Drv.DispensesTestData.FilePath, asked.TxtFilePath);
            Assert.True(Directory.Exists(_Drv.DispensesTestData.FilePath));
            Assert.EndsWith(".csv", asked.ExcelFilePath);
        }

        [Fact]
        public void TheProductionPageDispensesACanFromPlaceToRemove()
        {
            hDispensingCan can = ConnectWithACan();
            IDispensingCanItem item = can[0];
            hDispensingProduction production = new hDispensingProduction { can };

            TELREVEXDispenseProductionPageHostVM host = (TELREVEXDispenseProductionPageHostVM)_Drv.GetViewModel(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Production, production);
            bool terminated = false;
            host.Terminated += (sender, args) => terminated = true;
            host.Start();
            // done records each page whose button was pressed, so a page still showing on the next
            // 50 ms poll isn't confirmed twice.
            HashSet<object> done = new HashSet<object>();
            Assert.True(WaitUntil(() =>
            {
                object page = host.CurrentViewModel;
                // The condition drives the pages: it presses OK on a place-can page waiting for
                // the can, and Proceed on the remove-can page inside the dispense page. It keeps
                // doing so until Terminated fires.
                if (page is TELREVEXPlaceCanVM place && place.CurrentStatus == E_TELREVEXPlaceCanVMStatus.PlaceCan && !done.Contains(place) && place.OkCommand != null && place.OkCommand.CanExecute(null))
                {
                    done.Add(place);
                    place.OkCommand.Execute(null);
                }
                if (page is TELREVEXDispenseCanVM dispense && dispense.CurrentViewModel is TELREVEXRemoveCanVM remove && !done.Contains(remove)
                    && remove.ProceedCommand != null && remove.ProceedCommand.CanExecute(null))
                {
                    done.Add(remove);
                    remove.ProceedCommand.Execute(null);
                }
                return terminated;
            }, 60000));

            Assert.Equal(1, _Boards[0].VolumetricDispenses);
            Assert.Equal(2, item[0].Amount.DispensedAmount.Ml, 3);
        }

        [Fact]
        public void AnAnalogReadingBetweenTwoRowsOfTheTemperatureTableGivesTheTemperatureBetweenThem()
        {
            MakeDriver(1);
            string table = Path.Combine(_DataPath, "AnalogData.xml");
            // A two-row table: 20 degrees at 600 bits and 30 degrees at 500 bits.
            File.WriteAllText(table, "<AnalogData><Value><Temperature>20</Temperature><Bit>600</Bit></Value><Value><Temperature>30</Temperature><Bit>500</Bit></Value></AnalogData>");
            TELREVEXAnalogicInputSettings settings = _Drv.CastedDispenserFeatures.BoardSettings[0].AnalogicInputSettings;
            Assert.True(settings.LoadConverterDataFromXDocument(table));

            settings.FromBoardValue = 560;

            // 560 is 40 of the 100 bits from 600 toward 500, so 40 % of the way from 20 to 30: 20
            // + 0.4 × 10 = 24.
            Assert.Equal(24, settings.ConvertedTemperatureValue);
        }
    }
}
