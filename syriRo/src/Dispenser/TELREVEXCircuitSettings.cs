/*
 * Circuit settings for the TELREVEX dispenser that wrap the base save and load paths. Before
 * serialising, ToXElement walks the dispenser-specific settings tree and writes an info log line
 * for each part whose SaveNeeded flag is set, then hands over to the base serialiser on every
 * path. Load calls the base load; when the status is Loaded but no purge routines are present, it
 * fills in default ones. BoardIndex, BoardOutputIndex and DisplayName derive a board letter and an
 * output number from the circuit index and the pump number.
 */
using hDispenserInterfaces;
using hSharedStringsPCL;
using hStorageManagementPCL;
using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Circuit settings for the TELREVEX dispenser: logs each dirty part before saving, fills in
    /// default purge routines after a load, and maps the flat circuit index onto boards of 24
    /// outputs.
    /// </summary>
    public class TELREVEXCircuitSettings : hCircuitSettings
    {
        public string CircuitNumberToString
        {
            get
            {
                // The resource text followed by DisplayName, for example the circuit label then
                // "A5".
                return string.Format("{0} {1}", new object[] { hSharedStringsPCL.Properties.Resources.Circuit, this.DisplayName });
            }
        }

        public virtual bool ManageAdvPumpSettings
        {
            get
            {
                // Always true here; it is virtual so a subclass can return a different value.
                return true;
            }
        }

        public override void Initialize(ICircuit pParent)
        {
            base.Initialize(pParent);
            // Enabled for every TELREVEX circuit once the base has been initialised with its
            // parent.
            base.RestoreToDefaultDataIfLoadFailed = true;
        }

        public override XElement ToXElement()
        {
            try
            {
                // Logging is nested: an inner part is only examined when its container needs
                // saving. A dirty purge step is logged only if its item, the purge settings, the
                // dispenser-specific settings and this object are all flagged.
                if (SaveNeeded)
                {
                    _Log.InfoFormat("Saving settings Circuit{0}-General: Status={1}, ParentCanister={2}, DispensingType={3}, IsUsed={4}", new object[] { base.PumpNumber, base.Status, base.Parent.ParentCanister != null ? (base.Parent.ParentCanister.Index + 1).ToString() : "-undefined", base.DispensingType, base.IsUsed });
                    // The as-cast yields null if the specific settings are another type; the
                    // resulting exception is caught below, which ends the logging but not the
                    // save.
                    TELREVEXDispenserSpecificCircuitSettings specificSettings = base.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings;
                    if (specificSettings.SaveNeeded)
                    {
                        _Log.InfoFormat("Saving settings Circuit{0}-DispenserSpecific: Status={1}, PumpType={2}, HasLevelSensor={3}, LevelSensorTargetPerc={4:F5}, HasExtOutAssociation={5}", new object[] { base.PumpNumber, specificSettings.Status, specificSettings.PumpType, specificSettings.HasLevelSensor, specificSettings.LevelSensorTargetPerc, specificSettings.HasExtOutAssociation });
                        if (specificSettings.PumpSettings.SaveNeeded)
                        {
                            _Log.InfoFormat("Saving settings Circuit{0}-PumpSettings: Status={1}, Acceleration={2}, Deceleration={3}, BoostTimeDSec={4}, StartStopSpeedRPM={5}", new object[] { base.PumpNumber, specificSettings.PumpSettings.Status, specificSettings.PumpSettings.AccelerationRamp, specificSettings.PumpSettings.DecelerationRamp, specificSettings.PumpSettings.BoostTimeDsec, specificSettings.PumpSettings.StartStopSpeedRpm });
                        }
                        if (specificSettings.PurgeSettings.SaveNeeded)
                        {
                            // Item and step numbers in the log lines are one-based positions taken
                            // with IndexOf plus one, so the first item prints as
                            // PurgeSettingsItem1.
                            _Log.InfoFormat("Saving settings Circuit{0}-PurgeSettings: Status={1}, ItemsCount={2}", base.PumpNumber, specificSettings.PurgeSettings.Status, ((Collection<TELREVEXPurgeSettingsItem>)((AbstractWithChildsClass<TELREVEXPurgeSettingsItem>)specificSettings.PurgeSettings).Childs).Count);
                            if (((AbstractWithChildsClass<TELREVEXPurgeSettingsItem>)specificSettings.PurgeSettings).HasChilds)
                            {
                                foreach (TELREVEXPurgeSettingsItem item in ((Collection<TELREVEXPurgeSettingsItem>)((AbstractWithChildsClass<TELREVEXPurgeSettingsItem>)specificSettings.PurgeSettings).Childs))
                                {
                                    if (item.SaveNeeded)
                                    {
                                        _Log.InfoFormat("Saving settings Circuit{0}-PurgeSettingsItem{1}: Status={2}, Name={3}, AlarmType={4}, IsAlarmEnabled={5}, RecoverProduct={6}, StepsCount={7}", new object[] { base.PumpNumber, ((Collection<TELREVEXPurgeSettingsItem>)((AbstractWithChildsClass<TELREVEXPurgeSettingsItem>)specificSettings.PurgeSettings).Childs).IndexOf(item) + 1, item.Status, item.Name, item.AlarmTime, item.IsAlarmEnabled, item.RecoverProduct, ((Collection<TELREVEXPurgeStep>)((AbstractWithChildsClass<TELREVEXPurgeStep>)item).Childs).Count });
                                        if (((AbstractWithChildsClass<TELREVEXPurgeStep>)item).HasChilds)
                                        {
                                            foreach (TELREVEXPurgeStep step in ((Collection<TELREVEXPurgeStep>)((AbstractWithChildsClass<TELREVEXPurgeStep>)item).Childs))
                                            {
                                                if (step.SaveNeeded)
                                                {
                                                    _Log.InfoFormat("Saving settings Circuit{0}-PurgeSettingsItem{1}_Step{2}: Status={3}, Repetitions={4}, FormwardAmountType={5}, FormwardAmount=({6:F3}ml, {7}steps), FormwardSpeed={8}, BackwardAmountType={9}, BackwardAmount=({10:F3}ml, {11}steps), BackwardSpeed={12}", new object[] { base.PumpNumber, ((Collection<TELREVEXPurgeSettingsItem>)((AbstractWithChildsClass<TELREVEXPurgeSettingsItem>)specificSettings.PurgeSettings).Childs).IndexOf(item) + 1, ((Collection<TELREVEXPurgeStep>)((AbstractWithChildsClass<TELREVEXPurgeStep>)item).Childs).IndexOf(step) + 1, step.Status, step.Repetitions, step.ForwardAmountType, step.ForwardMl, step.ForwardSteps, step.ForwardSpeedPerc, step.BackwardAmountType, step.BackwardMl, step.BackwardSteps, step.BackwardSpeedPerc });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // The cap-opened alarm and the minimum scheduled dispense are logged
                            // only inside the purge branch, so they are skipped when PurgeSettings
                            // itself is not flagged.
                            if (specificSettings.PurgeSettings.CapOpenedPurgeAlarm.SaveNeeded)
                            {
                                _Log.InfoFormat("Saving settings Circuit{0}-PurgeSettings-CapOpenedPurgeAlarm: Status={1}, IsEnabled={2}, AlarmTime={3}", new object[] { base.PumpNumber, specificSettings.PurgeSettings.CapOpenedPurgeAlarm.Status, specificSettings.PurgeSettings.CapOpenedPurgeAlarm.IsEnabled, specificSettings.PurgeSettings.CapOpenedPurgeAlarm.AlarmTime });
                            }
                            if (specificSettings.PurgeSettings.MinimumScheduledDispense.SaveNeeded)
                            {
                                _Log.InfoFormat("Saving settings Circuit{0}-PurgeSettings-MinimumScheduledDispense: Status={1}, IsEnabled={2}, AlarmTime={3}, ThresholdMl={4:F3}, DispenseMl={5:F3}, DispenseSpeedPerc={6:F3}", new object[] { base.PumpNumber, specificSettings.PurgeSettings.MinimumScheduledDispense.Status, specificSettings.PurgeSettings.MinimumScheduledDispense.IsEnabled, specificSettings.PurgeSettings.MinimumScheduledDispense.AlarmTime, specificSettings.PurgeSettings.MinimumScheduledDispense.ThresholdMl, specificSettings.PurgeSettings.MinimumScheduledDispense.DispenseMl, specificSettings.PurgeSettings.MinimumScheduledDispense.DispenseSpeedPerc });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures in the logging are swallowed so they do not stop serialisation.
                _Log.Error("Unable to complete saving log", ex);
            }
            // Reached on every path, so the settings are serialised whether or not the logging
            // succeeded.
            return base.ToXElement();
        }

        public override bool Load()
        {
            bool res = false;
            try
            {
                res = base.Load();
                // Defaults are added only when the base reports the Loaded status; the return
                // value stays the base result.
                if (base.Status == E_SynchronizableItemStatus.Loaded)
                {
                    TELREVEXDispenserSpecificCircuitSettings specificSettings = base.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings;
                    // An empty purge list after a load is replaced with default routines; an
                    // existing list, even with a single item, is left as it is.
                    if (!((AbstractWithChildsClass<TELREVEXPurgeSettingsItem>)specificSettings.PurgeSettings).HasChilds)
                    {
                        specificSettings.PurgeSettings.CreateDefaultSettings();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from creating the defaults, turns the result into
                // false after logging.
                res = false;
                _Log.Error("Runtime error", ex);
            }
            return res;
        }

        /// <summary>
        /// Factory hook so the base class builds the TELREVEX-specific settings tied to this circuit.
        /// </summary>
        protected override IXElementSerializableItem GetDispenserSpecificSettingsNewInstance()
        {
            // Passes this object so the new specific settings can reach the circuit through
            // ParentCircuit.
            return new TELREVEXDispenserSpecificCircuitSettings(this);
        }

        public override int BoardIndex
        {
            get
            {
                // The getter always derives the board from Index; a value passed to the setter
                // goes only to the base. With 24 pumps per board, index 30 gives board 1.
                return base.Index / Protocol.TELREVEXBoardIndexCircuits.PumpsPerBoard;
            }
            set
            {
                base.BoardIndex = value;
            }
        }

        public override int BoardOutputIndex
        {
            get
            {
                // Position within the board: with 24 pumps per board, index 30 gives output 6.
                return base.Index % Protocol.TELREVEXBoardIndexCircuits.PumpsPerBoard;
            }
        }

        public override string DisplayName
        {
            get
            {
                string res = "";
                try
                {
                    // Each board's pump numbers split into 16 main outputs followed by 8 extension
                    // outputs. With 24 per board, board 1 has main outputs 25 to 40 and extension
                    // outputs 41 to 48.
                    int firstOutputForCurrentBoardNumber = this.BoardIndex * Protocol.TELREVEXBoardIndexCircuits.PumpsPerBoard + 1;
                    int lastOutputForCurrentBoardNumber = firstOutputForCurrentBoardNumber + 15;
                    int firstExtOutputForCurrentBoardNumber = lastOutputForCurrentBoardNumber + 1;
                    int lastExtOutputForCurrentBoardNumber = firstExtOutputForCurrentBoardNumber + 7;
                    if (base.PumpNumber >= firstExtOutputForCurrentBoardNumber && base.PumpNumber <= lastExtOutputForCurrentBoardNumber)
                    {
                        res += "EXP";
                    }
                    // Board letter counted from ASCII 65 ('A'): board 0 is A and board 1 is B.
                    res += ((char)(65 + this.BoardIndex)).ToString();
                    if (base.PumpNumber >= firstOutputForCurrentBoardNumber && base.PumpNumber <= lastOutputForCurrentBoardNumber)
                    {
                        // Main output number relative to the board start: for a circuit on board 1
                        // with 24 per board, pump 27 gives 27 - 24 = 3, so the name is B3.
                        res += (base.PumpNumber - Protocol.TELREVEXBoardIndexCircuits.PumpsPerBoard * this.BoardIndex).ToString();
                    }
                    else if (base.PumpNumber >= firstExtOutputForCurrentBoardNumber && base.PumpNumber <= lastExtOutputForCurrentBoardNumber)
                    {
                        // The modulus is the board's last main output, 24b + 16. With 24 per
                        // board, pump 43 on board 1 gives 43 % 40 = 3 and the name EXPB3, and pump
                        // 18 on board 0 gives 18 % 16 = 2 and EXPA2.
                        res += (base.PumpNumber % (16 * (this.BoardIndex + 1) + 8 * this.BoardIndex)).ToString();
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                // A pump number outside both ranges yields just the letter; an exception yields an
                // empty or partial string.
                return res;
            }
        }
    }
}
