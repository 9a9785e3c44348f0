/*
 * Extends the generic circuit with volumetric calibration parameters, a level-sensor status and
 * calibration start and end events, and reaches board data and calibration sessions through a
 * parent dispenser that must be an SAETPCPRev1Dispenser. Initialize builds the parameters object
 * and subscribes to the specific settings. When HasLevelSensor becomes true, the handler reads the
 * sensor flag from the dispenser's physical input status and passes it to LevelSensorChanged,
 * which updates the parent canister's level. Load and Save run the base persistence first, then
 * the calibration options, then the volumetric parameters, and stop at the first step that fails.
 * Dispose removes the subscription made in Initialize.
 */
namespace syriRo.Dispenser
{
    using hDispenserInterfaces;
    using syriRo.Protocol;
    using hTELREVEXConnectionHelper;
    using hSharedStringsPCL.Properties;
    using hStorageManagementPCL;
    using hUnitConverter;
    using System;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Circuit of a TELREVEX dispenser: adds volumetric calibration parameters, level-sensor
    /// handling and calibration start/end events on top of hCircuit.
    /// </summary>
    public class TELREVEXCircuit : hCircuit
    {
        #region Variables

        /// <summary>
        /// Created in Initialize and loaded or saved with the calibration; the public setter raises
        /// PropertyChanged only when a different reference is assigned.
        /// </summary>
        private TELREVEXVolumetricCalibrationParameters _VolumetricCalibrationParameters;
        /// <summary>
        /// Backing field of IsCalibrating; each real change of this value raises exactly one of the
        /// two calibration events.
        /// </summary>
        private bool _IsCalibrating;

        /// <summary>
        /// Last reading passed to LevelSensorChanged. It starts false, so a first false reading
        /// raises no change notification.
        /// </summary>
        private bool _CurrentLevelSensorStatus;

        #endregion

        #region Constructors

        /// <summary>
        /// Does not call Initialize, so parent, settings and calibration parameters stay unset
        /// until Initialize runs; the two-argument constructor below does that.
        /// </summary>
        public TELREVEXCircuit() : base() { }

        public TELREVEXCircuit(IDispenser pParent, int pIndex) : this()
        {
            Initialize(pParent, pIndex);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Direct cast of the base calibration object; GetCalibrationNewInstance below creates this
        /// type, and any other type stored there makes the cast throw InvalidCastException.
        /// </summary>
        public TELREVEXCalibrationData CastedCalibration { get { return (TELREVEXCalibrationData)Calibration; } }

        public TELREVEXCalibrationOptions CastedCalibrationOptions { get { return (TELREVEXCalibrationOptions)CalibrationOptions; } }

        /// <summary>
        /// Uses Settings.BoardIndex as a position in the parent's BoardSettings list. Null is
        /// returned when the parent is not an SAETPCPRev1Dispenser, when any link in the chain is
        /// missing, or when the index is past the end of the list (for example BoardIndex 3 with 3
        /// boards). Exceptions, such as one from a negative index, are logged and also give null.
        /// </summary>
        public TELREVEXBoardLocalData RelatedBoardLocalData
        {
            get
            {
                TELREVEXBoardLocalData tLocalData = null;
                try
                {
                    if (ParentDispenser != null && Settings != null)
                    {
                        var tParentDispenser = ParentDispenser as SAETPCPRev1Dispenser;
                        if (tParentDispenser?.CastedDispenserFeatures?.BoardSettings != null)
                        {
                            var tBoardIndex = Settings.BoardIndex;
                            if (tBoardIndex < tParentDispenser.CastedDispenserFeatures.BoardSettings.Count)
                            {
                                tLocalData = tParentDispenser.CastedDispenserFeatures.BoardSettings[tBoardIndex].BoardLocalData;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return tLocalData;
            }
        }

        /// <summary>
        /// True only when the related board data has a check result that reports recirculation;
        /// false when there is no board data, no check result yet, or an exception occurs.
        /// </summary>
        public virtual bool RecirculationSettingsAvailableOnRelatedCircuitBoard
        {
            get
            {
                bool tToReturn = false;
                try
                {
                    var tTemp = RelatedBoardLocalData;
                    if (tTemp?.CheckResult != null)
                    {
                        tToReturn = tTemp.CheckResult.HasRecirculation;
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    tToReturn = false;
                }
                return tToReturn;
            }
        }

        /// <summary>
        /// Returns a constant true without consulting the board check result, unlike the two
        /// neighbouring properties.
        /// </summary>
        public virtual bool PumpSettingsAvailableOnRelatedCircuitBoard { get { return true; } }

        /// <summary>
        /// Same lookup as the recirculation flag, but reads HasPumpsMotorPowerData; false without
        /// board data or a check result.
        /// </summary>
        public bool PumpsMotorPowerDataAvailableOnRelatedCircuitBoard
        {
            get
            {
                bool tToReturn = false;
                try
                {
                    var tTemp = RelatedBoardLocalData;
                    if (tTemp?.CheckResult != null)
                    {
                        tToReturn = tTemp.CheckResult.HasPumpsMotorPowerData;
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    tToReturn = false;
                }
                return tToReturn;
            }
        }

        public TELREVEXVolumetricCalibrationParameters VolumetricCalibrationParameters
        {
            get { return _VolumetricCalibrationParameters; }
            set
            {
                // Reference comparison, so assigning the same instance again raises nothing.
                if (value != _VolumetricCalibrationParameters)
                {
                    _VolumetricCalibrationParameters = value;
                    OnPropertyChanged(nameof(VolumetricCalibrationParameters));
                }
            }
        }

        public bool IsCalibrating
        {
            get { return _IsCalibrating; }
            set
            {
                // Events fire only on an actual change and after PropertyChanged. Setting true
                // raises CalibrationStarting and setting false raises CalibrationTerminated;
                // setting the current value again raises neither.
                if (value != _IsCalibrating)
                {
                    _IsCalibrating = value;
                    OnPropertyChanged(nameof(IsCalibrating));
                    if (_IsCalibrating) OnCalibrationStarting();
                    else OnCalibrationTerminated();
                }
            }
        }

        public bool CurrentLevelSensorStatus
        {
            get { return _CurrentLevelSensorStatus; }
            set
            {
                if (value != _CurrentLevelSensorStatus)
                {
                    _CurrentLevelSensorStatus = value;
                    OnPropertyChanged("CurrentLevelSensorStatus");
                }
            }
        }

        /// <summary>
        /// Builds multi-line text from the current calibration session's executed operations for
        /// this circuit, newest first, one ToString per line. Operations are matched by comparing
        /// InvolvedCircuitIndex with Settings.PumpIndex. Without an SAETPCPRev1Dispenser parent, a
        /// current session or a matching operation, the NoOperationExecuted resource text is
        /// returned; errors are logged and give that text as well.
        /// </summary>
        public string CalibrationSessionSummaryInformations
        {
            get
            {
                string tToReturn = Resources.NoOperationExecuted;
                try
                {
                    if (_ParentDispenser != null)
                    {
                        var tTempAdvDispenser = _ParentDispenser as SAETPCPRev1Dispenser;
                        if (tTempAdvDispenser?.CalibrationSessions?.CurrentSession != null)
                        {
                            var tTemp = from item in tTempAdvDispenser.CalibrationSessions.CurrentSession.ExecutedOperations
                                        where item.InvolvedCircuitIndex == Settings.PumpIndex
                                        select item;

                            var tOrderedOperations = from item in tTemp
                                                     orderby item.ExecutionDateTime descending
                                                     select item;

                            // Count() runs the ordered query once and the foreach runs it a second
                            // time.
                            if (tOrderedOperations != null && tOrderedOperations.Count() > 0)
                            {
                                tToReturn = "";
                                foreach (var tTempItem in tOrderedOperations)
                                {
                                    tToReturn += $"{tTempItem.ToString()}\r\n";
                                }
                                // Removes the final two-character line break, so two operations
                                // give "A\r\nB" with no trailing newline.
                                tToReturn = tToReturn.Substring(0, tToReturn.Length - 2);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return tToReturn;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// These four factories supply the TELREVEX-specific types for the calibration, calibration
        /// options, settings and local data objects; CastedCalibration, CastedCalibrationOptions
        /// and the casts in TELREVEXCircuits rely on these types.
        /// </summary>
        protected override IStorableBaseItem GetCalibrationNewInstance()
        {
            return new TELREVEXCalibrationData(this);
        }

        protected override IStorableBaseItem GetCalibrationOptionsNewInstance()
        {
            return new TELREVEXCalibrationOptions(this);
        }

        protected override ICircuitSettings GetSettingsNewInstance()
        {
            return new TELREVEXCircuitSettings();
        }

        protected override ICircuitLocalData GetLocalDataNewInstance()
        {
            return new TELREVEXCircuitLocalData();
        }

        public override void Initialize(IDispenser pDispenserParent, int pIndex)
        {
            try
            {
                // Runs before the subscription below, which reads Settings.
                base.Initialize(pDispenserParent, pIndex);
                // Assigned to the field directly, so each Initialize creates fresh parameters
                // without raising PropertyChanged.
                _VolumetricCalibrationParameters = new TELREVEXVolumetricCalibrationParameters(this);

                if (Settings?.DispenserSpecificSettings != null)
                {
                    var tTemp = Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings;
                    if (tTemp != null)
                    {
                        // Removed again in Dispose; this handler is what reacts to HasLevelSensor
                        // being switched on.
                        tTemp.PropertyChanged += _CastedSpecificSettings_PropertyChanged;
                    }
                }
            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
                // Logged and rethrown, so a failure here also makes the two-argument constructor
                // throw.
                throw;
            }
        }

        public override bool Load(bool pSettings, bool pLocalData, bool pCalibration)
        {
            // With the base three-flag signature, the volumetric parameters are loaded whenever
            // the calibration is loaded.
            return Load(pSettings, pLocalData, pCalibration, pCalibration);
        }

        public bool Load(bool pSettings, bool pLocalData, bool pCalibration, bool pCalibrationParameters)
        {
            bool tToReturn = false;
            try
            {
                tToReturn = base.Load(pSettings, pLocalData, pCalibration);
                if (tToReturn)
                {
                    if (pCalibration)
                    {
                        // Missing calibration options count as success, so loading continues to
                        // the parameters.
                        tToReturn = CastedCalibrationOptions != null ? CastedCalibrationOptions.Load() : true;
                        if (tToReturn)
                        {
                            if (pCalibrationParameters && VolumetricCalibrationParameters != null)
                            {
                                // The result of the parameter load replaces the previous result.
                                tToReturn = VolumetricCalibrationParameters.Load();
                                IUnit tAvailableMillilitersUnit = null;
                                // Unit lookup failures, such as a parent of another type or
                                // missing base units, are swallowed and leave the unit null; the
                                // defaults below are then built with a null unit.
                                try
                                {
                                    tAvailableMillilitersUnit = (ParentDispenser as SAETPCPRev1Dispenser).BaseUnits.MillilitersUnit;
                                }
                                catch
                                { }
                                // When loading leaves the parameters in the Error status, defaults
                                // are added: one intermediate point with RecursionLevel 1 and
                                // ThresholdMl 0.33, and two multiple-step entries with 4 dispenses
                                // at 0.1 and 2 dispenses at 0.25. Adding them does not change the
                                // value returned by Load.
                                if (VolumetricCalibrationParameters.Status == E_SynchronizableItemStatus.Error)
                                {
                                    VolumetricCalibrationParameters.PointsSettings.AddChild(new TELREVEXVolumetricCalibrationIntermediatePointParameters(tAvailableMillilitersUnit) { RecursionLevel = 1, ThresholdMl = 0.33 });
                                    VolumetricCalibrationParameters.MultipleStepParameters.AddChild(new TELREVEXVolumetricCalibrationMultipleStepParameters(tAvailableMillilitersUnit) { RequiredDispensesNumber = 4, ThresholdMl = 0.1 });
                                    VolumetricCalibrationParameters.MultipleStepParameters.AddChild(new TELREVEXVolumetricCalibrationMultipleStepParameters(tAvailableMillilitersUnit) { RequiredDispensesNumber = 2, ThresholdMl = 0.25 });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
                tToReturn = false;
            }
            return tToReturn;
        }

        public override bool Save(bool pSettings, bool pLocalData, bool pCalibration)
        {
            // Mirrors the Load overload: saving the calibration also saves the volumetric
            // parameters.
            return Save(pSettings, pLocalData, pCalibration, pCalibration);
        }

        public bool Save(bool pSettings, bool pLocalData, bool pCalibration, bool pCalibrationParameters)
        {
            bool tToReturn = false;
            try
            {
                tToReturn = base.Save(pSettings, pLocalData, pCalibration);
                if (tToReturn)
                {
                    if (pCalibration)
                    {
                        // The options and parameters are used here without a null check; any
                        // exception in this chain is logged and turns the result into false.
                        tToReturn = CastedCalibrationOptions.Save();
                        if (tToReturn)
                        {
                            if (pCalibrationParameters)
                            {
                                tToReturn = VolumetricCalibrationParameters.Save();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
                tToReturn = false;
            }
            return tToReturn;
        }

        public override void Dispose()
        {
            // All exceptions are swallowed, so Dispose never throws; the specific settings are
            // unsubscribed and disposed before the base disposal.
            try
            {
                if (Settings != null && Settings.DispenserSpecificSettings != null)
                {
                    var tTemp = Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings;
                    tTemp.PropertyChanged -= _CastedSpecificSettings_PropertyChanged;
                    tTemp.Dispose();
                }
                base.Dispose();
            }
            catch
            { }
        }

        public override string ToString()
        {
            try
            {
                // Falls back to the base text when Settings or a value read from it throws.
                return $"BoardIndex = {Settings.BoardIndex}; Index = {Settings.Index}; Pump number = {Settings.PumpNumber}";
            }
            catch
            {
                return base.ToString();
            }
        }

        /// <summary>
        /// Applies a level-sensor reading to the parent canister. Only runs when TELREVEX specific
        /// settings and hCanisterLocalData are both present. The level is clamped to
        /// LevelSensorTarget: a true reading raises a lower level up to the target, and a false
        /// reading lowers a higher level down to the target. Saving happens only when the level
        /// changed.
        /// </summary>
        internal void LevelSensorChanged(bool pValue)
        {
            try
            {
                if (
                    Settings != null &&
                    Settings.DispenserSpecificSettings != null &&
                    Settings.DispenserSpecificSettings is TELREVEXDispenserSpecificCircuitSettings &&
                    ParentCanister != null &&
                    ParentCanister.LocalData != null &&
                    ParentCanister.LocalData is hCanisterLocalData)
                {
                    var tTempSettings = Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings;
                    var tTempLocalData = ParentCanister.LocalData as hCanisterLocalData;
                    // The fill-up flag set here is overwritten by the branch below, which sets it
                    // from pValue.
                    if (!tTempSettings.HasLevelSensor)
                    {
                        tTempLocalData.FillUpEnabledByLevelSensor = true;
                    }
                    var tLevelSensorTarget = tTempSettings.LevelSensorTarget;
                    // Example with target 50: a true reading at level 30 sets 50 and saves, while
                    // at level 70 it leaves 70; a false reading at 70 sets 50 and saves, while at
                    // 30 it leaves 30. Fill-up ends up enabled exactly when the reading is true.
                    if (pValue)
                    {
                        if (tTempLocalData.CurrentLevel < tLevelSensorTarget)
                        {
                            tTempLocalData.CurrentLevel = tLevelSensorTarget;
                            tTempLocalData.Save();
                        }
                        tTempLocalData.FillUpEnabledByLevelSensor = true;
                    }
                    else
                    {
                        if (tTempLocalData.CurrentLevel > tLevelSensorTarget)
                        {
                            tTempLocalData.CurrentLevel = tLevelSensorTarget;
                            tTempLocalData.Save();
                        }
                        tTempLocalData.FillUpEnabledByLevelSensor = false;
                    }
                    // Set last and through the property, so listeners see the new status after the
                    // canister data has been updated.
                    CurrentLevelSensorStatus = pValue;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Raised by the IsCalibrating setter when the value changes to true, with EventArgs.Empty.
        /// </summary>
        public event EventHandler CalibrationStarting;
        private void OnCalibrationStarting()
        {
            if (CalibrationStarting != null) CalibrationStarting(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised by the IsCalibrating setter when the value changes to false, with
        /// EventArgs.Empty.
        /// </summary>
        public event EventHandler CalibrationTerminated;
        private void OnCalibrationTerminated()
        {
            if (CalibrationTerminated != null) CalibrationTerminated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Acts only when HasLevelSensor is now true and the parent is an SAETPCPRev1Dispenser. It
        /// then reads the current sensor input at once and applies it through LevelSensorChanged.
        /// Other property changes and switching the sensor off do nothing.
        /// </summary>
        private void _CastedSpecificSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("HasLevelSensor") &&
                    _Settings.DispenserSpecificSettings != null &&
                    _Settings.DispenserSpecificSettings is TELREVEXDispenserSpecificCircuitSettings &&
                    (_Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).HasLevelSensor&&
                    _ParentDispenser!=null&&
                    _ParentDispenser is SAETPCPRev1Dispenser)
                {
                    var tTELREVEXCastedParentDispenser = _ParentDispenser as SAETPCPRev1Dispenser;
                    // BoardIndex must be below the number of physical input children, and every
                    // status link must be present; otherwise nothing is read.
                    if (tTELREVEXCastedParentDispenser.Status != null && tTELREVEXCastedParentDispenser.Status.GeneralStatus != null && tTELREVEXCastedParentDispenser.Status.GeneralStatus.PhysicalInput != null && _Settings.BoardIndex < tTELREVEXCastedParentDispenser.Status.GeneralStatus.PhysicalInput.Childs.Count)
                    {
                        // The board output index is cast directly to the flag enum, and the
                        // reading is the value of that flag for this circuit's board.
                        var tLevelSensorFlag = (E_TELREVEXPhysicalInputStatusFlags)_Settings.BoardOutputIndex;
                        var tCurrentFlagValue = tTELREVEXCastedParentDispenser.Status.GeneralStatus.PhysicalInput.GetFlag(_Settings.BoardIndex, tLevelSensorFlag);
                        LevelSensorChanged(tCurrentFlagValue);
                    }
                }
            }
            catch(Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion

    }

}
