/*
 * Tests push the dispenser model through storage, reservations, validation, alarms, tolerances,
 * dispensing commands, a timer and a page host. Storage tests write through one Dispenser and read
 * back through a second Dispenser on the same folder, so values return from files and not from
 * memory. The validation test sets the static Common.AdvancedDataValidationManager and clears it
 * in finally, so later tests run without it. NewDataPath installs the stream manager on Common
 * before any storage call is made.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using hDispenserInterfaces;
using hStorageManagementPCL;
using hWinStoreableStreamService;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// The dispenser model (010), its storage (031, 035) and timer (032). One class: the storage
    /// facade (Common) is static, so these run one after the other.
    /// </summary>
    public class DispenserModelTests
    {
        /// <summary>
        /// A driver as 027's derives from hVirtualDispenser: its Initialize makes the canisters,
        /// circuits and alarms; its data folder is set after.
        /// </summary>
        private class Dispenser : hVirtualDispenser
        {
            /// <summary>
            /// DataPath is assigned before InitCircuits and InitCanisters run. Both get the same
            /// count, so circuit i and canister i line up one for one.
            /// </summary>
            public Dispenser(string pDataPath, int pCanisters)
            {
                DataPath = pDataPath;
                Circuits.InitCircuits(pCanisters, false);
                Canisters.InitCanisters(pCanisters, false);
            }

            /// <summary>
            /// base.Initialize runs first, then the canisters, circuits and alarms manager are
            /// created afresh; hCircuits and hAlarmsManager are handed this dispenser.
            /// </summary>
            public override void Initialize()
            {
                base.Initialize();
                Canisters = GetCanistersNewInstance();
                Circuits = new hCircuits(this);
                _AlarmsManager = new hAlarmsManager(this);
            }

            /// <summary>
            /// DispenserMode is set directly, with no check, so tests can put the dispenser in any
            /// mode between steps.
            /// </summary>
            public void SetMode(E_DispenserMode pMode) { DispenserMode = pMode; }
        }

        /// <summary>
        /// Each call reinstalls the Windows stream manager and returns a new empty folder. The GUID
        /// in "N" format gives 32 hex digits with no hyphens, so folders never clash between tests.
        /// </summary>
        private static string NewDataPath()
        {
            Common.SetSpecificPlatformStreamManager(new hWinStreamManager());
            string dir = Path.Combine(Path.GetTempPath(), "twmodel" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void CanistersAreSavedAsXmlFilesAndLoadedBack()
        {
            string data = NewDataPath();
            var drv = new Dispenser(data, 2);
            // Index 1 is the second canister; its files come out as S2, A2 and L2 below, so file
            // names count from one.
            ICanister c = drv.Canisters[1];
            c.Settings.Capacity = 3000;
            c.Settings.Name = "C2";
            c.Association.ColorantCode = "OXRED";
            c.Association.ColorantSW = 1.5;
            c.LocalData.SetLevel(1200);
            // FillUpPresets is replaced with a fresh collection from the concrete
            // hCanisterSettings before the preset is added to it.
            c.Settings.FillUpPresets = ((hCanisterSettings)c.Settings).GetNewFillUpPresetsInstance();
            var preset = c.Settings.FillUpPresets.GetNewPresetInstance();
            preset.Name = "half";
            preset.AmountMl = 1500;
            c.Settings.FillUpPresets.AddChild(preset);
            Assert.True(drv.Canisters.SaveAll());

            // Settings and association files share the Settings section folder, while the level
            // goes to the Local section folder.
            string settingsDir = drv.GetPathForSection(E_StorableItemSection.Settings, E_StorableItemSectionOwner.Canisters);
            string localDir = drv.GetPathForSection(E_StorableItemSection.Local, E_StorableItemSectionOwner.Canisters);
            Assert.True(File.Exists(Path.Combine(settingsDir, "S2.xml")));
            Assert.True(File.Exists(Path.Combine(settingsDir, "A2.xml")));
            Assert.True(File.Exists(Path.Combine(localDir, "L2.xml")));

            // A fresh Dispenser starts from its own init; only LoadAll brings back the saved
            // values.
            var again = new Dispenser(data, 2);
            Assert.True(again.Canisters.LoadAll());
            ICanister back = again.Canisters[1];
            Assert.Equal(3000, back.Settings.Capacity);
            Assert.Equal("C2", back.Settings.Name);
            Assert.Equal("OXRED", back.Association.ColorantCode);
            Assert.Equal(1200, back.LocalData.CurrentLevel, 3);
            Assert.Equal(1500, back.Settings.FillUpPresets.Childs.Single(item => item.Name == "half").AmountMl);
            // Loaded settings report Synchronized, so a plain load leaves nothing marked as
            // changed.
            Assert.Equal(E_SynchronizableItemStatus.Synchronized, back.Settings.Status);
        }

        [Fact]
        public void ACanisterTagIsLoadedBackAfterSaving()
        {
            string data = NewDataPath();
            var drv = new Dispenser(data, 1);
            drv.Canisters[0].Settings.Tag = "left rack";
            Assert.True(drv.Canisters.SaveAll());

            var again = new Dispenser(data, 1);
            Assert.True(again.Canisters.LoadAll());
            Assert.Equal("left rack", again.Canisters[0].Settings.Tag);
        }

        [Fact]
        public void ACanisterReservationHoldsItsAmountUntilCommittedThenTheLevelDrops()
        {
            // The circuit's ParentCanister is set first, because the reservation reaches the
            // canister through the circuit.
            var drv = new Dispenser(NewDataPath(), 1);
            ICanister can = drv.Canisters[0];
            ICircuit circuit = drv.Circuits[0];
            circuit.ParentCanister = can;
            can.Settings.Capacity = 2000;
            can.Association.ColorantCode = "WHITE";
            can.LocalData.SetLevel(1000);

            var item = new hDispensingCanItem(new hDispensingCan());
            var part = new hDispensingCanItemCircuit(item) { Circuit = circuit };
            part.Amount.RequiredAmount.Ml = 300;
            part.CreateCanisterReservation();
            // Reserving 300 of 1000 lowers only the not-reserved level (1000 − 300 = 700);
            // CurrentLevel stays 1000.
            Assert.Equal(700, can.LocalData.NotReservedCurrentLevel, 3);
            Assert.Equal(1000, can.LocalData.CurrentLevel, 3);

            // The commit takes off what was dispensed, not what was reserved: 1000 − 250 = 750. It
            // also drops the reservation.
            part.Amount.DispensedAmount.Ml = 250;
            part.CommitCanisterReservation();
            Assert.Equal(750, can.LocalData.CurrentLevel, 3);
            Assert.Empty(can.LocalData.GetReservations());

            // FillUp adds to the level: 750 + 100 = 850.
            can.LocalData.FillUp(100);
            Assert.Equal(850, can.LocalData.CurrentLevel, 3);
        }

        [Fact]
        public void CircuitSettingsAndLocalDataAreSavedInTheCircuitsFolders()
        {
            string data = NewDataPath();
            var drv = new Dispenser(data, 2);
            drv.Circuits[1].Settings.IsAvailable = false;
            // HasDispensed adds 12.5 to the circuit's total and creates one daily entry, both
            // checked after reload.
            drv.Circuits[1].LocalData.HasDispensed(12.5, 15, 400);
            Assert.True(drv.Circuits.SaveAll());
            // Circuit index 1 writes S2.xml and L2.xml under Circuits/Settings and Circuits/Local
            // inside the data folder.
            Assert.True(File.Exists(Path.Combine(data, "Circuits", "Settings", "S2.xml")));
            Assert.True(File.Exists(Path.Combine(data, "Circuits", "Local", "L2.xml")));

            var again = new Dispenser(data, 2);
            // No LoadAll is called here. The second dispenser's circuit already holds the saved
            // availability and totals after construction.
            ICircuit back = again.Circuits.GetCircuitByIndex(1);
            Assert.False(back.Settings.IsAvailable);
            Assert.Equal(12.5, back.LocalData.TotalDispensedAmount.Ml, 3);
            Assert.Single(back.LocalData.DailyDispensedAmountList);
        }

        [Fact]
        public void AStorableItemKeepsABackupWhileSavingAndIsRestoredFromItWhenTheFileIsDamaged()
        {
            string dir = NewDataPath();
            var item = new hDispensingTolerance { FileName = "Tolerance.xml", FilePath = dir, ClassVersion = 3 };
            item.PercToleranceDownValue = 2;
            // Save writes the ClassVersion given, 3, as a ClassVersion element under the root, and
            // OnFileClassVersion then reads 3.
            Assert.True(item.Save());
            Assert.Equal(3, item.OnFileClassVersion);
            Assert.Equal("3", XDocument.Load(item.FullFilePath).Root.Element("ClassVersion").Value);

            // A save cut short: the good copy sits as _old, the file itself is garbage.
            File.Copy(item.FullFilePath, item.FullOldFilePath);
            // The main file is left as cut-off XML while the _old copy holds the good data.
            File.WriteAllText(item.FullFilePath, "<hDispensingTolerance><PercToleranceDownValue>");
            // No ClassVersion is set here, yet 3 comes back from the backup. The backup file is
            // gone once the load succeeds.
            var loaded = new hDispensingTolerance { FileName = "Tolerance.xml", FilePath = dir };
            Assert.True(loaded.Load());
            Assert.Equal(2, loaded.PercToleranceDownValue);
            Assert.Equal(3, loaded.OnFileClassVersion);
            Assert.False(File.Exists(loaded.FullOldFilePath));

            // Damaged with no backup: moved aside and defaults kept, when asked for.
            File.WriteAllText(item.FullFilePath, "not xml");
            // With no backup and RestoreToDefaultDataIfLoadFailed set, Load still returns true. It
            // flags AutomaticallyRestoredToDefault and moves the damaged file to a name matching
            // Tolerance_*.xml, so the original name is free. SaveNeeded is then true, so defaults
            // are written on the next save.
            var restored = new hDispensingTolerance { FileName = "Tolerance.xml", FilePath = dir, RestoreToDefaultDataIfLoadFailed = true };
            Assert.True(restored.Load());
            Assert.True(restored.AutomaticallyRestoredToDefault);
            Assert.False(File.Exists(restored.FullFilePath));
            Assert.Single(Directory.GetFiles(dir, "Tolerance_*.xml"));
            Assert.True(restored.SaveNeeded);
        }

        [Fact]
        public void AThresholdRuleRaisesItsAdviceAndRefusesTheValueWhenNotHandled()
        {
            string data = NewDataPath();
            // The rule file holds one item for hCanisterSettings.Capacity, with a single Warn
            // threshold whose MaxValue is 5000.
            File.WriteAllText(Path.Combine(data, "AdvancedDataValidation.xml"),
                "<hAdvancedDataValidationManager><Enabled>true</Enabled><Items><hAdvancedDataValidationItem>" +
                "<ContainerClassName>hCanisterSettings</ContainerClassName><PropertyName>Capacity</PropertyName>" +
                "<Thresholds><hAdvancedDataValidationThreshold><MaxValue>5000</MaxValue><ActionType>Warn</ActionType>" +
                "</hAdvancedDataValidationThreshold></Thresholds></hAdvancedDataValidationItem></Items></hAdvancedDataValidationManager>");
            var manager = new hAdvancedDataValidationManager { FileName = "AdvancedDataValidation.xml", FilePath = data };
            Assert.True(manager.Load());
            hAdvancedDataValidationAdviseEventArgs advice = null;
            // The handler only records the arguments and never answers them, which is the
            // unhandled case the test name refers to.
            manager.ShowAdvise += (s, e) => advice = e;
            Common.AdvancedDataValidationManager = manager;
            try
            {
                var drv = new Dispenser(data, 1);
                ICanisterSettings settings = drv.Canisters[0].Settings;
                // The settings are loaded before any assignment, so the values below are checked
                // as changes to loaded data.
                settings.Load();
                // 4000 is under the 5000 maximum: no advice is raised and the value is kept.
                settings.Capacity = 4000;
                Assert.Null(advice);
                Assert.Equal(4000, settings.Capacity);

                // 9000 exceeds 5000: advice carries the new value and the Warn threshold. Because
                // the advice goes unhandled, Capacity stays at 4000.
                settings.Capacity = 9000;
                Assert.NotNull(advice);
                Assert.Equal(9000.0, advice.NewValue);
                Assert.Equal(E_AdvancedDataValidationThresholdRequiredActionType.Warn, advice.InvolvedThreshold.ActionType);
                Assert.Equal(4000, settings.Capacity);
            }
            finally
            {
                // The manager is cleared even if an assertion fails, since Common is static and
                // shared by every test.
                Common.AdvancedDataValidationManager = null;
            }
        }

        /// <summary>
        /// GetFlag tests bit pFlag of Alarms, so flag 3 is mask 1 &lt;&lt; 3 = 0x08. Refresh raises
        /// PropertyChanged with "Alarms", the PropertyName the flag source watches.
        /// </summary>
        private class Board : IHasGetFlag
        {
            public byte Alarms;
            public bool GetFlag(int pFlag) { return (Alarms & (1 << pFlag)) != 0; }
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            public void Refresh(byte pAlarms)
            {
                Alarms = pAlarms;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Alarms"));
            }
        }

        [Fact]
        public void AFlagSourceRaisesAndClearsItsAlarmWithEventsTheOperatorRecognizes()
        {
            var drv = new Dispenser(NewDataPath(), 1);
            var board = new Board();
            var alarm = new hAlarm { ID = 7, Code = "CAP", IsBlocking = true };
            alarm.AddFlagSource(new hAlarmFlagSource { Source = board, Flag = 3, PropertyName = "Alarms" });
            drv.AlarmsManager.BaseAlarms.Add(alarm);
            drv.SetMode(E_DispenserMode.Dispensing);
            // No alarm is on yet, so the dispenser in Dispensing mode is ready.
            Assert.True(drv.IsReadyToDispense(false));

            // 0x08 sets bit 3: the alarm turns on, one event opens with status On, and the
            // blocking alarm stops readiness.
            board.Refresh(0x08);
            Assert.True(alarm.IsOn);
            IAlarmEvent ev = drv.AlarmsManager.AlarmEvents.Single();
            Assert.Equal(E_AlarmStatus.On, ev.Status);
            Assert.True(drv.AlarmsManager.AlarmEvents.HasBlockingAlarmsOn);
            Assert.True(drv.IsInAlarms(false));
            Assert.False(drv.IsReadyToDispense(false));

            // Clearing the bit turns the alarm off, but its event stays as ResettedNotRecognized
            // until recognised; IsInAlarms is already false.
            board.Refresh(0x00);
            Assert.False(alarm.IsOn);
            Assert.Equal(E_AlarmStatus.ResettedNotRecognized, ev.Status);
            Assert.False(drv.IsInAlarms(false));

            // Recognising moves the event to Off, and only then does Reset remove it from the
            // list.
            drv.AlarmsManager.RecognizeAlarmEvents();
            Assert.Equal(E_AlarmStatus.Off, ev.Status);
            drv.AlarmsManager.ResetAlarmEvents();
            Assert.Empty(drv.AlarmsManager.AlarmEvents);

            // Setting the bit again opens a single new event, since the old one was removed.
            board.Refresh(0x08);
            Assert.Single(drv.AlarmsManager.AlarmEvents);
        }

        [Fact]
        public void AProductionOfCansSumsItsAmountsAndJudgesEachItemByItsTolerance()
        {
            // The base can is both the production's first can and the template that
            // AddNewBaseCanClone copies.
            var production = new hDispensingProduction();
            var can = new hDispensingCan();
            production.Add(can);
            production.BaseCan = can;
            can.Info.TotalCan = 2;
            can.Info.CurrentCan = 1;
            var red = new hDispensingCanItem(can);
            red.Amount.ColorantSW = 1.2;
            red.Amount.RequiredAmount.Ml = 10;
            red.Amount.Tolerance = new hDispensingTolerance { PercToleranceDownValue = 5, PercToleranceUpValue = 5 };
            var redCircuit = new hDispensingCanItemCircuit(red);
            red.Add(redCircuit);
            can.Add(red);
            var blue = new hDispensingCanItem(can);
            blue.Amount.RequiredAmount.Ml = 4;
            blue.Amount.Tolerance = new hDispensingTolerance { AbsoluteToleranceDownValue = 0.1, AbsoluteToleranceUpValue = 0.1 };
            can.Add(blue);

            Assert.Same(can, red.Parent);
            Assert.Same(red, redCircuit.Parent);
            // Required grams are ml times ColorantSW: 10 × 1.2 = 12.
            Assert.Equal(12, red.Amount.RequiredAmount.G, 6);

            // Red's band is 10 ± 5 %, 9.5 to 10.5, so 10.4 fits with a deviation of 0.4. Blue's
            // band is 4 ± 0.1, so 4.05 fits. The can total is 10.4 + 4.05 = 14.45.
            red.Amount.DispensedAmount.Ml = 10.4;
            blue.Amount.DispensedAmount.Ml = 4.05;
            Assert.True(red.IsInTolerance);
            Assert.True(blue.IsInTolerance);
            Assert.True(can.IsInTolerance);
            Assert.Equal(14.45, can.TotalAmount.DispensedAmount.Ml, 6);
            Assert.Equal(0.4, red.Amount.DeviationAmount.Ml, 6);

            // 3.8 is below blue's lower bound of 3.9, so blue fails and so does the can. The
            // remainder is 4 − 3.8 = 0.2, and the deviation is (3.8 − 4) / 4 = −5 %.
            blue.Amount.DispensedAmount.Ml = 3.8;
            Assert.False(blue.IsInTolerance);
            Assert.False(can.IsInTolerance);
            Assert.Equal(0.2, blue.Amount.RemainingToDispenseAmount.Ml, 6);
            IIsInToleranceResult judged = blue.Amount.Tolerance.IsInTolerance(4, 3.8, 2);
            Assert.Equal(-5, judged.PercentageDeviation, 6);

            // The clone counts as can 2 and copies the required 10 ml, but it starts with nothing
            // dispensed.
            production.AddNewBaseCanClone();
            Assert.Equal(2, production.Count);
            IDispensingCan second = production[1];
            Assert.Equal(2, second.Info.CurrentCan);
            Assert.Equal(10, second[0].Amount.RequiredAmount.Ml);
            Assert.Equal(0, second[0].Amount.DispensedAmount.Ml);
        }

        [Fact]
        public void ToleranceLimitsCombineAndThePhysicalLimitWidensTheBand()
        {
            // Ten percent of 10 is 1.0 against an absolute 0.5. The plain call gives 0.5, the
            // tighter of the two, while the true flag and OnlyPercent give the percentage 1.0.
            var t = new hDispensingTolerance { PercToleranceDownValue = 10, AbsoluteToleranceDownValue = 0.5 };
            Assert.Equal(0.5, t.GetToleranceValue(10), 6);
            Assert.Equal(1.0, t.GetToleranceValue(10, true), 6);
            Assert.Equal(1.0, t.GetToleranceValue(10, E_ToleranceCalculationType.OnlyPercent), 6);

            // A physical limit of 2 moves the minimum to 10 − 2 = 8, wider than the 9.5 from the
            // percentage. So 8.5 passes and 7.9 fails.
            t.PhysicalToleranceDownValue = 2;
            IToleranceResult band = t.GetToleranceResult(10);
            Assert.Equal(8, band.MinimumCalculatedToleratedValue, 6);
            Assert.True(t.IsInTolerance(10, 8.5).IsInTolerance);
            Assert.False(t.IsInTolerance(10, 7.9).IsInTolerance);
        }

        [Fact]
        public void APreparedCanIsDispensedOnlyInDispensingModeAndReachesTheDriversDispensing()
        {
            // Each DispenseCan below is checked right after the call. The asserts rely on
            // DispenseCan having run the override past its Task.Yield before it returns.
            var drv = new Dispenser(NewDataPath(), 1);
            var commands = new RecordingCommands(drv);
            var can = new hDispensingCan();
            var item = new hDispensingCanItem(can);
            can.Add(item);

            // A can item with no circuit gives NotAssociated and leaves the can NotDispensable.
            // Dispensing it then never reaches ManageCanDispensing.
            Assert.Equal(E_PrepareCanToDispenseResult.NotAssociated, drv.PrepareCanToDispense(can));
            Assert.Equal(E_DispensingCanStatus.NotDispensable, can.Status);
            drv.SetMode(E_DispenserMode.Dispense);
            commands.DispenseCan(can);
            Assert.Null(commands.Dispensed);

            item.Add(new hDispensingCanItemCircuit(item) { Circuit = drv.Circuits[0] });
            drv.SetMode(E_DispenserMode.Disconnected);
            // Preparation succeeds even while Disconnected, since it only assigns the can.
            // Dispensing in that mode then fails with DeviceNotReadyToStart.
            Assert.Equal(E_PrepareCanToDispenseResult.Ok, drv.PrepareCanToDispense(can, pIgnoreCanisterLevels: true));
            Assert.Equal(E_DispensingCanStatus.AssignedToDevice, can.Status);
            Assert.Equal(E_DispensingCanItemStatus.WaitingStart, item[0].CanItemStatus);
            commands.DispenseCan(can);
            Assert.Equal(E_DispensingCanStatus.DeviceNotReadyToStart, can.Status);

            // The can is prepared again before each attempt, and the result is not checked. Manual
            // mode is refused with DeviceModeNotSet.
            drv.PrepareCanToDispense(can);
            drv.SetMode(E_DispenserMode.Manual);
            commands.DispenseCan(can);
            Assert.Equal(E_DispensingCanStatus.DeviceModeNotSet, can.Status);

            drv.PrepareCanToDispense(can);
            // Only Automatic reaches the override, which records the can and completes it.
            // Afterwards the mode can change again.
            drv.SetMode(E_DispenserMode.Automatic);
            commands.DispenseCan(can);
            Assert.Same(can, commands.Dispensed);
            Assert.Equal(E_DispensingCanStatus.Completed, can.Status);
            Assert.True(drv.CanChangeDispenserMode);
        }

        /// <summary>
        /// The override yields once so its work completes asynchronously, then records the can and
        /// marks it Completed.
        /// </summary>
        private class RecordingCommands : hDispenserCommands
        {
            public IDispensingCan Dispensed;
            public RecordingCommands(IDispenser pParent) : base(pParent) { }
            public override async System.Threading.Tasks.Task ManageCanDispensing(IDispensingCan pCan)
            {
                await System.Threading.Tasks.Task.Yield();
                Dispensed = pCan;
                pCan.Status = E_DispensingCanStatus.Completed;
            }
        }

        /// <summary>
        /// This override yields, then throws, so the failure comes from the asynchronous part of
        /// the dispense.
        /// </summary>
        private class FailingCommands : hDispenserCommands
        {
            public FailingCommands(IDispenser pParent) : base(pParent) { }
            public override async System.Threading.Tasks.Task ManageCanDispensing(IDispensingCan pCan)
            {
                await System.Threading.Tasks.Task.Yield();
                throw new InvalidOperationException("valve stuck");
            }
        }

        [Fact]
        public void AFailedDispenseLetsTheDispenserModeChangeAgain()
        {
            var drv = new Dispenser(NewDataPath(), 1);
            var can = new hDispensingCan();
            var item = new hDispensingCanItem(can);
            can.Add(item);
            item.Add(new hDispensingCanItemCircuit(item) { Circuit = drv.Circuits[0] });
            Assert.Equal(E_PrepareCanToDispenseResult.Ok, drv.PrepareCanToDispense(can, pIgnoreCanisterLevels: true));
            drv.SetMode(E_DispenserMode.Automatic);

            // ThrowsAny accepts the InvalidOperationException or any other type. The mode lock
            // must be released even though the dispense threw.
            Assert.ThrowsAny<Exception>(() => new FailingCommands(drv).DispenseCan(can));
            Assert.True(drv.CanChangeDispenserMode);
        }

        [Fact]
        public void TheTimerRaisesElapsedAtItsIntervalAndStopsWhenDisabled()
        {
            // At 50 ms over 600 ms, about 12 ticks would be expected, and the range 2 to 12 allows
            // for slow scheduling. The 20 ms pause lets a tick already in flight land before the
            // count is frozen. The next 200 ms must add none.
            var timer = new hTimers.Timer { IntervalMsec = 50 };
            int ticks = 0;
            timer.Elapsed += (s, e) => Interlocked.Increment(ref ticks);
            timer.Enabled = true;
            Thread.Sleep(600);
            timer.Enabled = false;
            Thread.Sleep(20);
            int atStop = ticks;
            Assert.InRange(atStop, 2, 12);
            Thread.Sleep(200);
            Assert.Equal(atStop, ticks);
        }

        [Fact]
        public void ATimerOfZeroIntervalReturnsFromEnabledAndTicksUntilDisabled()
        {
            // The handler waits up to 2 s for enableReturned, which is set only after the Enabled
            // setter returns. If that setter ran the first tick itself, the wait would time out
            // and flag it. The third tick disables the timer, and the count must stay exactly 3.
            var timer = new hTimers.Timer { IntervalMsec = 0 };
            var enableReturned = new ManualResetEventSlim();
            bool tickedBeforeEnableReturned = false;
            int ticks = 0;
            timer.Elapsed += (s, e) =>
            {
                if (!enableReturned.Wait(2000))
                {
                    tickedBeforeEnableReturned = true;
                    timer.Enabled = false;
                }
                if (Interlocked.Increment(ref ticks) == 3)
                {
                    timer.Enabled = false;
                }
            };
            timer.Enabled = true;
            enableReturned.Set();
            Assert.True(SpinWait.SpinUntil(() => !timer.Enabled, 5000));
            Assert.False(tickedBeforeEnableReturned);
            Assert.Equal(3, ticks);
        }

        /// <summary>
        /// The statuses the host page moves through; None is the start value recorded as "leaving
        /// None".
        /// </summary>
        public enum Step { None, Place, Dispense, Done }

        private class StepPage : BaseCloseablePageVM<Step, string> { }

        /// <summary>
        /// OnCurrentStatusChanging runs before the change, so CurrentStatus still holds the old
        /// value. OnCurrentStatusChanged gives each status a new StepPage parented to the host,
        /// except Done, which clears it.
        /// </summary>
        private class ProductionHost : BaseCloseablePageVMAndHostWithPopup<Step, bool, IBasePageVM, Step>
        {
            public readonly System.Collections.Generic.List<string> Seen = new System.Collections.Generic.List<string>();
            protected override void OnCurrentStatusChanging(System.ComponentModel.PropertyChangingEventArgs e) { Seen.Add("leaving " + CurrentStatus); }
            protected override void OnCurrentStatusChanged()
            {
                Seen.Add("at " + CurrentStatus);
                CurrentViewModel = CurrentStatus == Step.Done ? null : new StepPage { Parent = this };
            }
        }

        [Fact]
        public void AHostPageMovesThroughItsStatusesWaitsForEachPageShowsAPopupAndAsksToCloseWithItsResult()
        {
            var host = new ProductionHost();
            bool closed = false;
            host.CloseRequired += (s, e) => closed = true;

            host.CurrentStatus = Step.Place;
            Assert.Equal(new[] { "leaving None", "at Place" }, host.Seen);
            var page = (StepPage)host.CurrentViewModel;
            // A second thread sets the page's result after 100 ms. WaitOne(5000) returns true once
            // that happens, and after that the host is no longer waiting.
            var answer = new Thread(() => { Thread.Sleep(100); page.Result = "placed"; });
            answer.Start();
            Assert.True(host.WaitOne(5000));
            Assert.True(page.HasResult);
            Assert.False(host.IsWaiting);
            // With no new result pending, a short wait times out and returns false.
            Assert.False(host.WaitOne(50));

            // The popup is dismissed only through the CloseRequired handler attached below: the
            // popup's close command raises CloseRequired, and the handler hides and clears the
            // popup.
            host.IsPopupVisible = true;
            host.PopupViewModel = new StepPage();
            ((StepPage)host.PopupViewModel).CloseRequired += (s, e) => { host.IsPopupVisible = false; host.PopupViewModel = null; };
            ((StepPage)host.PopupViewModel).CloseButtonCommand.Execute(null);
            Assert.False(host.IsPopupVisible);
            Assert.Null(host.PopupViewModel);

            host.CurrentStatus = Step.Done;
            Assert.Null(host.CurrentViewModel);
            // The host's close command raises its own CloseRequired, and the Result set here stays
            // readable afterwards.
            host.Result = true;
            host.CloseButtonCommand.Execute(null);
            Assert.True(closed);
            Assert.True(host.Result);
        }
    }
}
