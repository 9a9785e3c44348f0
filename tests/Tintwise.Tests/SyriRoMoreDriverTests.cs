// More jobs of the syriRo driver (027) on the stand-in board: gravimetric dispense, purge all and in
// alarm, XF refill reservations, elevator, recirculation.
using System;
using System.IO;
using System.Threading;
using hDispenserInterfaces;
using syriRo.Dispenser;
using syriRo.Protocol;
using TelrevexBoardStandIn;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// The syriRo driver's gravimetric, purge, XF refill, elevator and recirculation jobs, made as 029's
    /// manager makes it, on the stand-in board over TCP.
    /// </summary>
    public class SyriRoMoreDriverTests : SyriRoDriverTestBase
    {
        /// <summary>
        /// Runs the driver's longer jobs against a TelrevexBoard over loopback TCP: gravimetric
        /// dispenses weighed by a scale attached to a ScaleStandIn, purges, an XF can split around
        /// a refill reservation, the elevator and circuit recirculation. PreparedGravimetricCan
        /// brings the driver to a connected, cap-open, Automatic state with one calibrated circuit
        /// and a prepared can of 5 ml / 6 g. AttachScale points the board's poured file at the
        /// scale when the scale is to follow it. Results are checked on the can and its items and
        /// on the board's counters, pump steps and RAM.
        /// </summary>
        [Fact]
        public void DispensesAPreparedCanGravimetricallyOnTheScaleWeightTheDriverFeedsTheBoard()
        {
            using (ScaleStandIn standIn = new ScaleStandIn("mettler"))
            {
                // The scale follows the board's pours, so the weight grows and the dispense can
                // reach its target.
                hDispensingCan can = PreparedGravimetricCan(standIn, true);
                IDispensingCanItem item = can[0];
                TELREVEXGravimetricDispensingItem data = (TELREVEXGravimetricDispensingItem)item.DispenserCalibrationInfo;

                _Drv.Commands.DispenseCanAsync(can).Wait(60000);

                Assert.Equal(1, _Boards[0].GravimetricDispenses);
                Assert.Equal(E_DispensingCanStatus.eSuccess, can.Status);
                Assert.True(data.BoardReport.TotalSteps > 0);
                // The weight must lie between ToleratedWeight divided by 100 and 6.15 g, just over
                // the required 6 g. The item's total must equal its single component's weight.
                Assert.InRange(item[0].Amount.DispensedAmount.G, data.DispenseData.ToleratedWeight / 100.0, 6.15);
                Assert.Equal(item[0].Amount.DispensedAmount.G, item.Amount.DispensedAmount.G, 3);
                // The suck-back follows as a volumetric move of the pump, backwards.
                Assert.Equal(1, _Boards[0].VolumetricDispenses);
                // Only the suck-back counts as a volumetric dispense. Pump 0's steps equal exactly
                // the suck-back steps, so the gravimetric pour is not counted in
                // PumpDispensedSteps.
                Assert.Equal(data[0].SuckBackDataArgs.SuckBackSteps, _Boards[0].PumpDispensedSteps(0));
            }
        }

        [Fact]
        public void AGravimetricDispenseStartedOnItsBeginningDataGetsItsFullDataOnTheBoardOnceUnderWay()
        {
            using (ScaleStandIn standIn = new ScaleStandIn("mettler"))
            {
                // A suck-back long enough (4.8 s at full speed) for the dispense to start on beginning data.
                hDispensingCan can = PreparedGravimetricCan(standIn, true, 8000);
                TELREVEXGravimetricDispensingItem data = (TELREVEXGravimetricDispensingItem)can[0].DispenserCalibrationInfo;

                _Drv.Commands.DispenseCanAsync(can).Wait(60000);

                Assert.Equal(E_DispensingCanStatus.eSuccess, can.Status);
                // The beginning data's high-speed time-out is zero. RAM at GravimetricData + 12
                // and + 13, low byte first, must hold the full data's non-zero value instead.
                Assert.Equal(0, data.BeginningDispenseData.HighSpeedIncreaseTimeOutDsec);
                // The board holds the full data's time-out, not the beginning data's zero.
                Assert.NotEqual(0, data.DispenseData.HighSpeedIncreaseTimeOutDsec);
                Assert.Equal(data.DispenseData.HighSpeedIncreaseTimeOutDsec, _Boards[0].Ram[TelrevexBoard.GravimetricData + 12] | _Boards[0].Ram[TelrevexBoard.GravimetricData + 13] << 8);
            }
        }

        /// <summary>
        /// The dispense scale, a Mettler on the stand-in, following what the board pours or not.
        /// </summary>
        private void AttachScale(ScaleStandIn pStandIn, bool pFollowsTheBoard)
        {
            // The board records what it pours in this file. Only when pFollowsTheBoard is true is
            // the ScaleStandIn told to follow that file.
            _Boards[0].PouredFile = Path.Combine(_DataPath, "poured");
            if (pFollowsTheBoard) pStandIn.Send("follow " + _Boards[0].PouredFile);
            ZalbeTro.Scales.MettlerScale scale = new ZalbeTro.Scales.MettlerScale();
            pStandIn.Attach(scale);
            // The driver weighs with this scale; leaving DispenseScaleDrv unset is the no-scale
            // case.
            _Drv.DispenseScaleDrv = scale;
        }

        /// <summary>Connects one board with the cap open and the dispense scale on pStandIn (none if null); a suck-back of pSuckBackSteps steps if given; returns a prepared gravimetric can.</summary>
        private hDispensingCan PreparedGravimetricCan(ScaleStandIn pStandIn, bool pFollowsTheBoard, uint pSuckBackSteps = 0)
        {
            MakeDriver(1);
            Assert.True(Connect());
            OpenCap();
            if (pStandIn != null) AttachScale(pStandIn, pFollowsTheBoard);
            AssociatedCanister(0, 7, "W1");
            // A calibrated circuit: the ramp's low speed at 30 %, a tail of 1 ml at full speed.
            TELREVEXGravimetricCalibrationData calibration = ((TELREVEXCircuit)_Drv.Circuits[0]).CastedCalibration.GravimetricCalibration;
            calibration.MinSpeed.SpeedPerc = 30;
            calibration.MaxSpeed.TailMl = 1;
            // Without pSuckBackSteps, the circuit keeps its default suck-back settings.
            if (pSuckBackSteps > 0)
            {
                ((TELREVEXCircuit)_Drv.Circuits[0]).CastedCalibration.SuckBack.AmountType = E_SuckbackAmountType.Steps;
                ((TELREVEXCircuit)_Drv.Circuits[0]).CastedCalibration.SuckBack.Steps = pSuckBackSteps;
            }
            // The item requires 5 ml and 6 g, and is prepared and switched to Automatic before it
            // is returned, so callers only need to dispense.
            hDispensingCan can = OneItemCan(7, "W1", E_DispensingType.GravimetricLimitedToCan, 5, 6);
            Assert.Equal(E_PrepareCanToDispenseResult.Ok, _Drv.PrepareCanToDispense(can));
            Assert.True(_Drv.ChangeDispenserMode(E_DispenserMode.Automatic));
            return can;
        }

        [Fact]
        public void AGravimetricCanWithoutADispenseScaleIsReportedScaleBusyAndNotStarted()
        {
            // No scale is attached, so the driver must report eScaleBusy on the can and its item
            // and never start the board's gravimetric dispense.
            hDispensingCan can = PreparedGravimetricCan(null, false);

            _Drv.Commands.DispenseCanAsync(can).Wait(30000);

            Assert.Equal(E_DispensingCanStatus.eScaleBusy, can.Status);
            Assert.Equal(E_DispensingCanItemStatus.eScaleBusy, can[0][0].CanItemStatus);
            Assert.Equal(0, _Boards[0].GravimetricDispenses);
        }

        [Fact]
        public void AWeightThatDoesNotGrowStopsTheGravimetricDispenseWithTheBoardsAlarm()
        {
            using (ScaleStandIn standIn = new ScaleStandIn("mettler"))
            {
                // The scale does not follow what the board pours (an empty canister, say).
                hDispensingCan can = PreparedGravimetricCan(standIn, false);

                _Drv.Commands.DispenseCanAsync(can).Wait(60000);

                Assert.Equal(1, _Boards[0].GravimetricDispenses);
                // The item ends with the no-weight status. No suck-back move follows, and the
                // board's start-gravimetric bit is left clear.
                Assert.Equal(E_DispensingCanItemStatus.NoWeightIncreasingDuringGravimetricDispense, can[0][0].CanItemStatus);
                Assert.NotEqual(E_DispensingCanStatus.eSuccess, can.Status);
                Assert.Equal(0, _Boards[0].VolumetricDispenses);
                Assert.False(_Boards[0].GetBit(TelrevexBoard.CommandWord, (int)E_TELREVEXCmdFlags.StartGravimetricDispense));
            }
        }

        [Fact]
        public void AbortStopsAGravimetricDispenseOnTheBoardWithoutSuckBack()
        {
            using (ScaleStandIn standIn = new ScaleStandIn("mettler"))
            {
                hDispensingCan can = PreparedGravimetricCan(standIn, false);
                System.Threading.Tasks.Task dispense = _Drv.Commands.DispenseCanAsync(can);
                // Abort is sent only once the board shows it is dispensing.
                Assert.True(WaitUntil(() => _Boards[0].GetBit(TelrevexBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.GravimetricDispensing)));

                _Drv.Commands.Abort();

                Assert.True(dispense.Wait(30000));
                Assert.Equal(E_DispensingCanItemStatus.OperationAbortedExternally, can[0][0].CanItemStatus);
                Assert.False(_Boards[0].GetBit(TelrevexBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.GravimetricDispensing));
                // No volumetric move follows, so the aborted dispense ends without a suck-back.
                Assert.Equal(0, _Boards[0].VolumetricDispenses);
            }
        }

        /// <summary>
        /// Prepares and dispenses each purge can in turn and fails on the first one that doesn't
        /// succeed. pCans must not be null, which is what GetPurgeDispensingCans returns once
        /// nothing is due.
        /// </summary>
        private void DispensePurgeCans(System.Collections.Generic.IEnumerable<TELREVEXPurgeDispensingCan> pCans)
        {
            foreach (TELREVEXPurgeDispensingCan can in pCans)
            {
                _Drv.PrepareCanToDispense(can);
                _Drv.Commands.DispenseCanAsync(can).Wait(30000);
                Assert.Equal(E_DispensingCanStatus.eSuccess, can.Status);
            }
        }

        [Fact]
        public void PurgeInAlarmPurgesOnlyTheCanistersInAlarmAndPurgeAllPurgesEveryOne()
        {
            MakeDriver(1);
            Assert.True(Connect());
            OpenCap();
            TELREVEXPurgeSettings[] purges = new TELREVEXPurgeSettings[2];
            for (int i = 0; i < 2; i++)
            {
                AssociatedCanister(i, 7 + i, "C" + i);
                purges[i] = ((TELREVEXDispenserSpecificCircuitSettings)_Drv.Circuits[i].Settings.DispenserSpecificSettings).PurgeSettings;
                purges[i].CreateDefaultSettings();
            }
            // The first circuit dispensed a moment ago; the second never did, so its purge is due.
            ((hCircuitLocalData)_Drv.Circuits[0].LocalData).LastDispenseDateTime = DateTime.Now;
            // Circuit 0, which has just dispensed, needs no purge; circuit 1, which has never
            // dispensed, does.
            Assert.False(purges[0].IsPurgeNeeded());
            Assert.True(purges[1].IsPurgeNeeded());
            TELREVEXCircuits circuits = (TELREVEXCircuits)_Drv.Circuits;
            Assert.True(_Drv.ChangeDispenserMode(E_DispenserMode.Automatic));

            // With true, only circuits that need a purge are purged: pump 0 stays at 0 steps and
            // pump 1 moves. After that nothing is due, so the same call returns null.
            DispensePurgeCans(circuits.GetPurgeDispensingCans(true));
            Assert.Equal(0u, _Boards[0].PumpDispensedSteps(0));
            Assert.True(_Boards[0].PumpDispensedSteps(1) > 0);
            Assert.False(purges[1].IsPurgeNeeded());
            Assert.Null(circuits.GetPurgeDispensingCans(true));

            int before = _Boards[0].VolumetricDispenses;
            // With false, every circuit is purged, pump 0 included.
            DispensePurgeCans(circuits.GetPurgeDispensingCans(false));
            Assert.True(_Boards[0].PumpDispensedSteps(0) > 0);
            Assert.True(_Boards[0].VolumetricDispenses > before);
        }

        [Fact]
        public void TheHostsPurgeAllAtPurgesEveryAssociatedCanisterInOneCan()
        {
            MakeDriver(1);
            Assert.True(Connect());
            OpenCap();
            AssociatedCanister(0, 7, "C0");
            AssociatedCanister(1, 8, "C1");
            Assert.True(_Drv.ChangeDispenserMode(E_DispenserMode.Automatic));
            // PurgeAllAt is called only once the driver itself sees the cap open, not merely the
            // board.
            Assert.True(WaitUntil(() => _Drv.Status.GeneralStatus.LogicalStatus.CapOpenedDispenseEnable));

            Assert.Equal(E_SilentCommandResult.Ok, _Drv.SilentCommands.PurgeAllAt(0.5, 1));

            // Steps on both pumps show that the single call purged both associated canisters.
            Assert.True(_Boards[0].PumpDispensedSteps(0) > 0);
            Assert.True(_Boards[0].PumpDispensedSteps(1) > 0);
        }

        [Fact]
        public void AnXFDispenserDispensesUpToTheRefillPointAndTheRestAfterTheReservedRefill()
        {
            MakeDriver(1, true);
            Assert.True(Connect());
            OpenCap();
            XFCanister canister = (XFCanister)AssociatedCanister(0, 7, "W1");
            // 3000 ml, minimum 300, warning 450: at 400 ml 100 ml can go, 40 before the refill point.
            canister.LocalData.CurrentLevel = 400;
            hDispensingCan can = OneItemCan(7, "W1", E_DispensingType.VolumetricLimitedToCan, 150);
            IDispensingCanItem item = can[0];
            canister.LocalData.AddFillUpDuringDispenseReservation(new hCanisterFillUpDuringDispenseReservation
            {
                ReservedCanItem = item,
                AmountType = E_FillUpDuringDispenseReservationAmountType.Volume,
                FillUpStaticAmount = 500
            });

            Assert.Equal(E_PrepareCanToDispenseResult.Ok, _Drv.PrepareCanToDispense(can));
            // Preparing cuts the item to the 40 ml the canister can give before its refill point,
            // and marks it for a refill after this dispense.
            Assert.True(item.RefillAfterNextDispenseNeeded);
            Assert.Equal(canister.GetMlToEmptyCanister(), item[0].Amount.RequiredAmount.Ml, 3);
            Assert.Equal(40, item[0].Amount.RequiredAmount.Ml, 3);
            Assert.True(_Drv.ChangeDispenserMode(E_DispenserMode.Automatic));
            _Drv.Commands.DispenseCanAsync(can).Wait(30000);

            Assert.Equal(1, _Boards[0].VolumetricDispenses);
            Assert.Equal(40, item[0].Amount.DispensedAmount.Ml, 3);
            // The can is not done: the rest of the item waits for the refill.
            Assert.Equal(E_DispensingCanStatus.RefillAfterDispenseNeeded, can.Status);
            Assert.True(item.RefillAfterNextDispenseNeeded);
            // 150 required minus 40 dispensed leaves 110.
            Assert.Equal(110, item.Amount.RemainingToDispenseAmount.Ml, 3);

            // Refilled (as the fill-up page commits it), the rest is prepared and dispensed.
            canister.LocalData.CurrentLevel += 500;
            canister.LocalData.CommitFillUpDuringDispenseReservation(item);
            // After the reservation is committed, the second preparation lets the remaining 110 ml
            // go, making 150 in all over two volumetric dispenses.
            Assert.Equal(E_PrepareCanToDispenseResult.Ok, _Drv.PrepareCanToDispense(can));
            _Drv.Commands.DispenseCanAsync(can).Wait(30000);
            Assert.Equal(E_DispensingCanStatus.eSuccess, can.Status);
            Assert.Equal(2, _Boards[0].VolumetricDispenses);
            Assert.Equal(150, item.Amount.DispensedAmount.Ml, 3);
        }

        [Fact]
        public void TheElevatorGoesUpAndDownThroughTheCommandWord()
        {
            MakeDriver(1);
            // HasElevator is turned on before connecting.
            _Drv.CastedDispenserFeatures.HasElevator = true;
            Assert.True(Connect());

            Assert.Equal(E_DispenserOperationResult.Ok, _Drv.CastedDispenserCommands.MoveElevatorUpAsync().Result);
            // Each move must end with the elevator at its end position and that move's command bit
            // cleared.
            Assert.Equal(TelrevexBoard.ElevatorTopSteps, _Boards[0].ElevatorSteps);
            Assert.False(_Boards[0].GetBit(TelrevexBoard.CommandWord, (int)E_TELREVEXCmdFlags.MoveElevatorUp));

            Assert.Equal(E_DispenserOperationResult.Ok, _Drv.CastedDispenserCommands.MoveElevatorDownAsync().Result);
            Assert.Equal(0, _Boards[0].ElevatorSteps);
            Assert.False(_Boards[0].GetBit(TelrevexBoard.CommandWord, (int)E_TELREVEXCmdFlags.MoveElevatorDown));
        }

        [Fact]
        public void TheElevatorTargetIsWrittenToEveryBoard()
        {
            MakeDriver(2);
            Assert.True(Connect());
            TELREVEXWriteElevatorGoToPositionArgs goTo = _Drv.CastedDispenserCommands.ElevatorGoToPosition;

            // 1234 must reach every board, read as a 16-bit value at RAM 823 and 824, low byte
            // first.
            goTo.Steps = 1234;

            Assert.True(goTo.WriteOnDevice().CmdExecuted);
            Assert.All(_Boards, board => Assert.Equal(1234, board.Ram[823] | board.Ram[824] << 8));
        }

        [Fact]
        public void ACircuitIsRecirculatedBeforeADispenseOnceItsPipeHasSeparatedPastTheThreshold()
        {
            hDispensingCan can = ConnectWithACan();
            ICanister canister = _Drv.Canisters[0];
            // Recirculation runs on a canister at a normal level.
            Assert.Equal(E_CanisterLevelStatus.Ok, canister.LevelStatus);
            TELREVEXCircuitRecirculationSettings recirculation = ((TELREVEXDispenserSpecificCircuitSettings)_Drv.Circuits[0].Settings.DispenserSpecificSettings).RecirculationSettings;
            recirculation.IsEnable = true;
            recirculation.RecirculationValveCommand = E_TELREVEXAgitationFlags.CmdManualAgitationExtOut1;
            recirculation.PipeCapacityMl = 5;
            // With a 4 s full separation and both thresholds at 50 %, the pipe is due again 2 s
            // after its last recirculation.
            recirculation.FullSeparationTime = TimeSpan.FromSeconds(4);
            recirculation.SeparationPercDispenseThreshold = 50;
            recirculation.SeparationPercPurgeThreshold = 50;
            recirculation.BindedSpeedRpm = 100;
            // The recirculated circuits are reloaded after the settings change, so the manager
            // picks up the newly enabled circuit.
            _Drv.RecirculationManager.LoadRecirculatedCircuits();
            Assert.True(_Drv.ChangeDispenserMode(E_DispenserMode.Automatic));
            int components = 0;
            // Each Dispensed event the board raises counts one component, so a dispense preceded
            // by a recirculation counts 2 and a plain one counts 1.
            _Boards[0].Dispensed += (pump, steps) => components++;
            // Prepares and dispenses pCan, requires it to succeed, and returns how many components
            // the board dispensed for it.
            Func<hDispensingCan, int> dispense = pCan =>
            {
                int before = components;
                Assert.Equal(E_PrepareCanToDispenseResult.Ok, _Drv.PrepareCanToDispense(pCan));
                _Drv.Commands.DispenseCanAsync(pCan).Wait(30000);
                Assert.Equal(E_DispensingCanStatus.eSuccess, pCan.Status);
                return components - before;
            };

            // Never recirculated: the pipe counts as separated; the rest of it is recirculated first.
            Assert.Equal(2, dispense(can));
            // Just recirculated: not again.
            Assert.Equal(1, dispense(OneItemCan(7, "W1", E_DispensingType.VolumetricLimitedToCan, 2)));
            // Half the separation time later it is due again.
            Thread.Sleep(2500);
            // 2.5 s is past the 2 s given by 50 % of the 4 s full separation, so the recirculation
            // runs again before this dispense.
            Assert.Equal(2, dispense(OneItemCan(7, "W1", E_DispensingType.VolumetricLimitedToCan, 2)));
        }
    }
}
