using hStorageManagementPCL;
using hUnitConverter;
using System;
using System.Xml.Linq;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Calibration options class for each circuit with thresholds information, calibration modes and tests related settings
    /// </summary>
    public class TELREVEXCalibrationOptions : hStorableBaseItem
    {
        #region FIELDS
        TELREVEXVolumetricThresholdsOptions _ThresholdsOptions;
        TELREVEXCircuit _CircuitParent;
        /// <summary>
        /// When true, changing the specific mode type pushes the new type onto every selected
        /// threshold option. Nothing here sets it false, so the push always happens.
        /// </summary>
        private bool _SetAllThresholdsTypeAutomatically = true;
        /// <summary>
        /// Default can capacity, measured in CanCapacityUnit. That unit is the parent dispenser's
        /// litres unit when a parent exists, so the default reads as 5 litres.
        /// </summary>
        private double _CanCapacity = 5.0;
        /// <summary>
        /// Stays null when there is no parent circuit, because only Initialize assigns it and only
        /// when a parent is given.
        /// </summary>
        private IUnit _CanCapacityUnit;
        /// <summary>
        /// This default applies only before loading. FromXElement uses false when the element is
        /// missing, not true.
        /// </summary>
        private bool _InitialPurgeRequired = true;
        private double _DispensedMl = 0.0;
        private double _TestAmountMl = 0.0;
        private bool _IsTestVolumetric = true;
        private bool _IsTestGravimetric = false;
        private bool _VolumetricDropsCalibrationRequired = true;
        private bool _VolumetricThresholdsCalibrationRequired = true;
        /// <summary>
        /// Starts at the enum's default value until FromXElement parses a stored mode.
        /// </summary>
        private E_VolumetricCalibrationThresholdsMode _VolumetricThresholdsCalibrationMode;
        private E_VolumetricThCalibrationSpecificModeType _VolumetricThresholdsCalibrationSpecificModeType;
        private bool _GravimetricLowSpeedCalibrationRequired = true;
        private bool _GravimetricHighSpeedCalibrationRequired = true;
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Object to contain (or to be translated by) calibration options settings
        /// </summary>
        public TELREVEXCalibrationOptions() : this(null) { }

        /// <summary>
        /// Object to contain (or to be translated by) calibration options settings
        /// </summary>
        /// <param name="pCircuitParent">Parent circuit for this options</param>
        public TELREVEXCalibrationOptions(TELREVEXCircuit pCircuitParent)
        {
            // The parent must be stored before Initialize runs, because Initialize builds the file
            // name and path from it.
            _CircuitParent = pCircuitParent;
            Initialize();
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Parent circuit that contains these calibration options
        /// </summary>
        public TELREVEXCircuit CircuitParent { get { return _CircuitParent; } }
        /// <summary>
        /// Spec value of the colorant
        /// </summary>
        private double CircuitParentSw
        {
            get
            {
                // Falls back to 1.0 when no colorant is associated, so grams equal millilitres.
                // TestAmountG also never divides by zero in that case.
                double value = 1.0;

                if (_CircuitParent?.ParentCanister?.Association != null)
                {
                    // ColorantSW is the specific weight in g/ml. For example, with 1.25 g/ml, 10
                    // ml is shown as 12.5 g.
                    value = _CircuitParent.ParentCanister.Association.ColorantSW;
                }

                return value;
            }
        }
        /// <summary>
        /// Reference to the calibration data in parent circuit
        /// </summary>
        public TELREVEXCalibrationData CalibrationData
        {
            get
            {
                // Returns null for an options object with no parent circuit. Every caller checks
                // for that before using the thresholds.
                if (_CircuitParent == null) return null;
                return _CircuitParent.CastedCalibration;
            }
        }
        /// <summary>
        /// Volumetric thresholds options for calibration (only targets options included)
        /// </summary>
        public TELREVEXVolumetricThresholdsOptions ThresholdsOptions { get { return _ThresholdsOptions; } }
        /// <summary>
        /// Colorant SW string [g/ml]
        /// </summary>
        public string ColorantSWString
        {
            get
            {
                string value = "";

                try
                {
                    if (CircuitParent?.ParentCanister?.Association != null)
                    {
                        // Rounded to five decimals for display only. The unrounded value is still
                        // used in conversions.
                        value = string.Format("{0} g/ml", Math.Round(CircuitParent.ParentCanister.Association.ColorantSW, 5));
                    }
                }
                catch (Exception e)
                {
                    _Log.Error("Runtime error", e);
                }

                return value;
            }
        }
        /// <summary>
        /// Indicates wether a reminder should appear or not for canister display name.
        /// TRUE if canister display name is different than canister number
        /// </summary>
        public bool CanisterDisplayNameVisible
        {
            get
            {
                bool visible = false;
                try
                {
                    if (CircuitParent?.ParentCanister != null)
                    {
                        // True when the canister's display name differs from its number as text.
                        // Any failure, such as missing Settings, is logged and treated as not
                        // visible.
                        visible = !CircuitParent.ParentCanister.Number.ToString().Equals(CircuitParent.ParentCanister.Settings.DisplayName);
                    }
                }
                catch (Exception e)
                {
                    _Log.Error("Runtime error", e);
                    visible = false;
                }

                return visible;
            }
        }
        /// <summary>
        /// Can capacity
        /// </summary>
        public double CanCapacity
        {
            get
            {
                return _CanCapacity;
            }
            set
            {
                if (value != _CanCapacity)
                {
                    _CanCapacity = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Can capacity unit
        /// </summary>
        public IUnit CanCapacityUnit
        {
            get
            {
                return _CanCapacityUnit;
            }
        }
        /// <summary>
        /// Indicates if user must dispense before continuing with calibration sequence
        /// </summary>
        public bool InitialPurgeRequired
        {
            get
            {
                return _InitialPurgeRequired;
            }
            set
            {
                if (value != _InitialPurgeRequired)
                {
                    _InitialPurgeRequired = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Total dispensed mL
        /// </summary>
        public double DispensedMl
        {
            get
            {
                return _DispensedMl;
            }
            internal set
            {
                if (value != _DispensedMl)
                {
                    _DispensedMl = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Amount (mL) to test (volumetric and/or gravimetric)
        /// </summary>
        public double TestAmountMl
        {
            get
            {
                return _TestAmountMl;
            }
            set
            {
                if (value != _TestAmountMl)
                {
                    _TestAmountMl = value;
                    // TestAmountG is derived from this field, so both notifications are raised.
                    // Bindings on either unit then refresh.
                    OnPropertyChanged("TestAmountMl");
                    OnPropertyChanged("TestAmountG");
                }
            }
        }
        /// <summary>
        /// Amount (g) to test (volumetric and/or gravimetric)
        /// </summary>
        public double TestAmountG
        {
            get
            {
                // Grams are never stored, only computed from millilitres. For example, 8 ml at 1.5
                // g/ml gives 12 g.
                return _TestAmountMl * CircuitParentSw;
            }
            set
            {
                // Compares against the computed value so that an equal write does not round-trip
                // through division. Such a round trip could change the stored millilitres by
                // floating-point error.
                if (TestAmountG != value)
                {
                    // The write goes through TestAmountMl, so both change notifications fire. For
                    // example, 12 g at 1.5 g/ml stores 8 ml.
                    TestAmountMl = value / CircuitParentSw;
                }
            }
        }
        /// <summary>
        /// Indicates if the calibration test will be volumetric
        /// </summary>
        public bool IsTestVolumetric
        {
            get
            {
                return _IsTestVolumetric;
            }
            set
            {
                if (value != _IsTestVolumetric)
                {
                    _IsTestVolumetric = value;
                    OnPropertyChanged();

                    // Volumetric and gravimetric tests exclude each other. Setting one to true
                    // clears the other, and clearing one never sets the other. Recursion stops
                    // because the other setter only reacts to true.
                    if (_IsTestVolumetric) IsTestGravimetric = false;
                }
            }
        }
        /// <summary>
        /// Indicates if the calibration test will be gravimetric
        /// </summary>
        public bool IsTestGravimetric
        {
            get
            {
                return _IsTestGravimetric;
            }
            set
            {
                if (value != _IsTestGravimetric)
                {
                    _IsTestGravimetric = value;
                    OnPropertyChanged();

                    if (_IsTestGravimetric) IsTestVolumetric = false;
                }
            }
        }
        /// <summary>
        /// Indicates if volumetric drops calibration is required or not
        /// </summary>
        public bool VolumetricDropsCalibrationRequired
        {
            get
            {
                return _VolumetricDropsCalibrationRequired;
            }
            set
            {
                if (value != _VolumetricDropsCalibrationRequired)
                {
                    _VolumetricDropsCalibrationRequired = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Indicates if volumetric thresholds calibration is required or not
        /// </summary>
        public bool VolumetricThresholdsCalibrationRequired
        {
            get
            {
                return _VolumetricThresholdsCalibrationRequired;
            }
            set
            {
                if (value != _VolumetricThresholdsCalibrationRequired)
                {
                    _VolumetricThresholdsCalibrationRequired = value;
                    OnPropertyChanged();
                    // These derived flags depend on this value and raise no notifications of their
                    // own.
                    OnPropertyChanged("IsFastModeEnabled");
                    OnPropertyChanged("IsAdvancedModeEnabled");
                    OnPropertyChanged("AreVolumetricThresholdsEnabled");
                    OnPropertyChanged("IsFastGlobalAmountMlEnabled");
                }
            }
        }

        /// <summary>
        /// Indicates if volumetric calibration is required or not (as a sum of existence of volumetric drops or threshold calibrations)
        /// </summary>
        public bool VolumetricCalibrationRequired { get { return _VolumetricDropsCalibrationRequired || _VolumetricThresholdsCalibrationRequired; } }

        /// <summary>
        /// Volumetric thresholds calibration mode
        /// </summary>
        public E_VolumetricCalibrationThresholdsMode VolumetricThresholdsCalibrationMode
        {
            get
            {
                return _VolumetricThresholdsCalibrationMode;
            }
            set
            {
                if (value != _VolumetricThresholdsCalibrationMode)
                {
                    _VolumetricThresholdsCalibrationMode = value;
                    OnPropertyChanged();
                    OnPropertyChanged("IsGlobalModeRequired");
                    OnPropertyChanged("IsSpecificModeRequired");
                    OnPropertyChanged("IsFastModeEnabled");
                    OnPropertyChanged("IsAdvancedModeEnabled");
                    OnPropertyChanged("AreVolumetricThresholdsEnabled");
                    OnPropertyChanged("IsFastGlobalAmountMlEnabled");
                }
            }
        }
        /// <summary>
        /// Indicates if global mode for volumetric thresholds calibration is required or not
        /// </summary>
        public bool IsGlobalModeRequired
        {
            get
            {
                // Exactly one of IsGlobalModeRequired and IsSpecificModeRequired can be true.
                // Setting either one to false does nothing; only a true selects a mode.
                return (_VolumetricThresholdsCalibrationMode == E_VolumetricCalibrationThresholdsMode.Global);
            }
            set
            {
                if (value) VolumetricThresholdsCalibrationMode = E_VolumetricCalibrationThresholdsMode.Global;
            }
        }
        /// <summary>
        /// Indicates if Specific mode for volumetric thresholds calibration is required or not
        /// </summary>
        public bool IsSpecificModeRequired
        {
            get
            {
                return (_VolumetricThresholdsCalibrationMode == E_VolumetricCalibrationThresholdsMode.Specific);
            }
            set
            {
                if (value) VolumetricThresholdsCalibrationMode = E_VolumetricCalibrationThresholdsMode.Specific;
            }
        }
        /// <summary>
        /// Volumetric thresholds calibration specific mode type
        /// </summary>
        public E_VolumetricThCalibrationSpecificModeType VolumetricThresholdsCalibrationSpecificModeType
        {
            get
            {
                return _VolumetricThresholdsCalibrationSpecificModeType;
            }
            set
            {
                if (value != _VolumetricThresholdsCalibrationSpecificModeType)
                {
                    _VolumetricThresholdsCalibrationSpecificModeType = value;
                    OnPropertyChanged();
                    OnPropertyChanged("IsFastModeRequired");
                    OnPropertyChanged("IsAdvancedModeRequired");

                    // Only threshold options with Selected set are forced to the new type.
                    // Unselected options keep their individual settings. Any other enum value
                    // leaves them all untouched.
                    if (_ThresholdsOptions != null && _ThresholdsOptions.HasChilds && _SetAllThresholdsTypeAutomatically)
                    {
                        foreach (TELREVEXVolumetricThresholdOptions thOption in _ThresholdsOptions.Childs)
                        {
                            if (thOption.Selected)
                                switch (_VolumetricThresholdsCalibrationSpecificModeType)
                                {
                                    case E_VolumetricThCalibrationSpecificModeType.Fast:
                                        thOption.FastMode = true;
                                        break;
                                    case E_VolumetricThCalibrationSpecificModeType.Advanced:
                                        thOption.AdvancedMode = true;
                                        break;
                                    default:
                                        break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indicates if Specific mode fast option can be selected or not
        /// </summary>
        public bool IsFastModeEnabled
        {
            get
            {
                // Fast, advanced and threshold choices are available only when thresholds
                // calibration is required and the mode is Specific. The global amount is available
                // only in Global mode.
                return VolumetricThresholdsCalibrationRequired && IsSpecificModeRequired;
            }
        }

        /// <summary>
        /// Indicates if Specific mode fast is required or not
        /// </summary>
        public bool IsFastModeRequired
        {
            get
            {
                return (_VolumetricThresholdsCalibrationSpecificModeType == E_VolumetricThCalibrationSpecificModeType.Fast);
            }
            set
            {
                if (value) VolumetricThresholdsCalibrationSpecificModeType = E_VolumetricThCalibrationSpecificModeType.Fast;
            }
        }

        /// <summary>
        /// Indicates if Specific mode advanced option can be selected or not
        /// </summary>
        public bool IsAdvancedModeEnabled
        {
            get
            {
                return VolumetricThresholdsCalibrationRequired && IsSpecificModeRequired;
            }
        }

        /// <summary>
        /// Indicates if Specific mode advanced is required or not
        /// </summary>
        public bool IsAdvancedModeRequired
        {
            get
            {
                return (_VolumetricThresholdsCalibrationSpecificModeType == E_VolumetricThCalibrationSpecificModeType.Advanced);
            }
            set
            {
                if (value) VolumetricThresholdsCalibrationSpecificModeType = E_VolumetricThCalibrationSpecificModeType.Advanced;
            }
        }

        /// <summary>
        /// Indicates if volumetric thresholds can be selected or not
        /// </summary>
        public bool AreVolumetricThresholdsEnabled
        {
            get
            {
                return VolumetricThresholdsCalibrationRequired && IsSpecificModeRequired;
            }
        }

        /// <summary>
        /// Indicates if fast average global amount - ml is enabled or not
        /// </summary>
        public bool IsFastGlobalAmountMlEnabled
        {
            get
            {
                return VolumetricThresholdsCalibrationRequired && IsGlobalModeRequired;
            }
        }

        /// <summary>
        /// Indicates if circuit requires gravimetric low speed calibration or not
        /// </summary>
        public bool GravimetricLowSpeedCalibrationRequired
        {
            get
            {
                return _GravimetricLowSpeedCalibrationRequired;
            }
            set
            {
                if (value != _GravimetricLowSpeedCalibrationRequired)
                {
                    _GravimetricLowSpeedCalibrationRequired = value;
                    OnPropertyChanged();
                    OnPropertyChanged("GravimetricCalibrationRequired");
                }
            }
        }

        /// <summary>
        /// Indicates if circuit requires gravimetric high speed calibration or not
        /// </summary>
        public bool GravimetricHighSpeedCalibrationRequired
        {
            get
            {
                return _GravimetricHighSpeedCalibrationRequired;
            }
            set
            {
                if (value != _GravimetricHighSpeedCalibrationRequired)
                {
                    _GravimetricHighSpeedCalibrationRequired = value;
                    OnPropertyChanged();
                    OnPropertyChanged("GravimetricCalibrationRequired");
                }
            }
        }

        /// <summary>
        /// Indicates if gravimetric calibration is required or not (in high and/or low speed)
        /// </summary>
        public bool GravimetricCalibrationRequired { get { return _GravimetricLowSpeedCalibrationRequired || _GravimetricHighSpeedCalibrationRequired; } }
        #endregion

        #region METHODS
        void Initialize()
        {
            try
            {
                if (_CircuitParent != null)
                {
                    //define calibration options filename including correct shortname
                    FileName = String.Format("CAL_OPT{0}{1}", _CircuitParent.Settings.PumpNumber, _FileExtension);
                    //Get filepath for calibration options from parent circuit
                    hDispenserInterfaces.hVirtualDispenser parent = _CircuitParent.ParentDispenser as hDispenserInterfaces.hVirtualDispenser;

                    FilePath = parent.GetPathForSection(hDispenserInterfaces.E_StorableItemSection.Calibrations, hDispenserInterfaces.E_StorableItemSectionOwner.Circuit, true);

                    _CanCapacityUnit = parent.BaseUnits.LitersUnit;
                }

                // Created even without a parent, so ThresholdsOptions is never null after
                // construction.
                _ThresholdsOptions = new TELREVEXVolumetricThresholdsOptions();

                // A failed load falls back to defaults. Load then rebuilds the threshold options
                // for that default state.
                RestoreToDefaultDataIfLoadFailed = true;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }
        /// <summary>
        /// Loads volumetric thresholds options from existing calibration data
        /// </summary>
        /// <param name="pAddThresholdsOptionsAsChild">Indicates if internal volumetric thresholds options object must be added as child</param>
        /// <returns>True if options were loaded, false otherwise</returns>
        bool LoadThresholdsOptionsDefaultFromCalibration(bool pAddThresholdsOptionsAsChild)
        {
            bool value = false;

            try
            {
                if (CalibrationData != null)
                {
                    // Adds one empty option per existing calibration threshold. Only the count
                    // matters here; SetThresholdsOptionsInCalibrationClass pairs them by index
                    // afterwards.
                    foreach (TELREVEXVolumetricCalibrationThreshold thOption in CalibrationData.VolumetricThresholds)
                    {
                        _ThresholdsOptions.AddChild(new TELREVEXVolumetricThresholdOptions());
                    }

                    // Load passes true because defaults were never read from XML. FromXElement
                    // passes false because it adds the child itself afterwards.
                    if (pAddThresholdsOptionsAsChild) this.AddChild(_ThresholdsOptions);
                }

                // Also returns true when there is no calibration data, leaving the thresholds
                // options empty.
                value = true;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                value = false;
            }

            return value;
        }
        /// <summary>
        /// Sets internal volumetric thresholds options in calibration class (look for thresholds with same target as in options)
        /// </summary>
        /// <returns>True if options were set, false otherwise</returns>
        bool SetThresholdsOptionsInCalibrationClass()
        {
            bool value = false;

            try
            {
                // Options are paired with thresholds by position. This only happens when there are
                // at least as many options as thresholds; otherwise nothing changes, but the
                // method still returns true.
                if (_ThresholdsOptions != null && CalibrationData != null && _ThresholdsOptions.Childs.Count >= CalibrationData.VolumetricThresholds.Count)
                {
                    System.Collections.Generic.List<int> toRemove = new System.Collections.Generic.List<int>();

                    //Fill existing options with current thresholds
                    for (int i = 0; i < _ThresholdsOptions.Childs.Count; i++)
                    {
                        // Options with an index past the last threshold are collected for removal
                        // rather than paired. For example, with 5 options and 3 thresholds,
                        // indexes 3 and 4 are removed.
                        if (i < CalibrationData.VolumetricThresholds.Count) CalibrationData.VolumetricThresholds[i].SetOption(_ThresholdsOptions.Childs[i]);
                        else toRemove.Add(i);
                    }

                    //Remove not needed thresholds options
                    for (int i = toRemove.Count - 1; i >= 0; i--)
                    {
                        // Removal runs from the highest index down, so earlier removals do not
                        // shift indexes still waiting to be removed.
                        _ThresholdsOptions.Childs.RemoveAt(toRemove[i]);
                    }
                }

                value = true;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                value = false;
            }

            return value;
        }
        /// <summary>
        /// Returns an object with clone of actual object
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            object clone = null;

            try
            {
                // MemberwiseClone shares the reference-type fields, so the clone's children are
                // reset and given their own thresholds options object. Edits to the clone then do
                // not reach this instance's options. Returns null if cloning fails.
                clone = this.MemberwiseClone();
                (clone as TELREVEXCalibrationOptions).ResetChilds();

                TELREVEXVolumetricThresholdsOptions newThOptions = new TELREVEXVolumetricThresholdsOptions();
                newThOptions.GetDataFrom(_ThresholdsOptions);
                (clone as TELREVEXCalibrationOptions)._ThresholdsOptions = newThOptions;
                (clone as TELREVEXCalibrationOptions).AddChild(newThOptions);
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
            }

            return clone;
        }
        /// <summary>
        /// Refreshes total dispensed mL with the indicated operation and the amount of ml
        /// </summary>
        /// <param name="pOperation">Operation for total dispensed mL (to reset or update)</param>
        public void UpdateTotalDispensedMl(E_DispensedMlOperation pOperation)
        {
            UpdateTotalDispensedMl(pOperation, 0.0);
        }
        /// <summary>
        /// Refreshes total dispensed mL with the indicated operation and the amount of ml
        /// </summary>
        /// <param name="pOperation">Operation for total dispensed mL (to reset or update)</param>
        /// <param name="pDispensedMl">Amount to update (if setting to reset, this can be null)</param>
        public void UpdateTotalDispensedMl(E_DispensedMlOperation pOperation, double? pDispensedMl)
        {
            try
            {
                switch (pOperation)
                {
                    case E_DispensedMlOperation.Reset:
                        DispensedMl = 0.0;
                        break;
                    case E_DispensedMlOperation.Update:
                    default:
                        // A null amount adds nothing. Any operation other than Reset is treated as
                        // an update.
                        DispensedMl += (pDispensedMl.HasValue ? pDispensedMl.Value : 0.0);
                        break;
                }

                // Saves the file after every reset or update, so the running total survives a
                // restart.
                Save();
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
            }
        }
        /// <summary>
        /// Load XDocument from file
        /// </summary>
        /// <returns>True if new XDocument was successfully loaded, false otherwise</returns>
        public override bool Load()
        {
            bool value = false;

            try
            {
                value = base.Load();

                if (Status == E_SynchronizableItemStatus.LoadedDefaultData)
                {
                    LoadThresholdsOptionsDefaultFromCalibration(true);
                    SetThresholdsOptionsInCalibrationClass();
                    // Status is set back to LoadedDefaultData afterwards, in case the threshold
                    // steps changed it. Callers can then still tell that defaults were used.
                    Status = E_SynchronizableItemStatus.LoadedDefaultData;
                }
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                value = false;
            }

            return value;
        }
        /// <summary>
        /// Translates into the internal structure an XElement 
        /// </summary>
        /// <param name="pArgs">XElement to analyze and translate into internal structure</param>
        /// <returns>True if a valid structure was found</returns>
        public override bool FromXElement(XElement pArgs)
        {
            bool value = false;

            try
            {
                XElement baseXElement = pArgs;
                //search for my element
                if (!pArgs.Name.LocalName.Equals(ClassName)) baseXElement = pArgs.Element(ClassName);

                // A missing element gives the default shown. An element present with text that is
                // not a number throws and aborts the rest of the load.
                CanCapacity = (double?)baseXElement.Element("CanCapacity") != null ? (double)baseXElement.Element("CanCapacity") : 5.0;
                InitialPurgeRequired = (bool?)baseXElement.Element("InitialPurgeRequired") != null ? (bool)baseXElement.Element("InitialPurgeRequired") : false;
                VolumetricDropsCalibrationRequired = (bool?)baseXElement.Element("VolumetricDropsCalibrationRequired") != null ? (bool)baseXElement.Element("VolumetricDropsCalibrationRequired") : true;
                VolumetricThresholdsCalibrationRequired = (bool?)baseXElement.Element("VolumetricThresholdsCalibrationRequired") != null ? (bool)baseXElement.Element("VolumetricThresholdsCalibrationRequired") : true;

                try
                {
                    // An unknown or missing mode is only logged, and the current mode is kept. The
                    // load continues.
                    VolumetricThresholdsCalibrationMode = (E_VolumetricCalibrationThresholdsMode)Enum.Parse(typeof(E_VolumetricCalibrationThresholdsMode), baseXElement.Element("VolumetricThresholdsCalibrationMode").Value);
                }
                catch
                {
                    _Log.WarnFormat("VolumetricThresholdsCalibrationMode not recognized: {0}", (string)baseXElement.Element("VolumetricThresholdsCalibrationMode"));
                }

                try
                {
                    VolumetricThresholdsCalibrationSpecificModeType = (E_VolumetricThCalibrationSpecificModeType)Enum.Parse(typeof(E_VolumetricThCalibrationSpecificModeType), baseXElement.Element("VolumetricThresholdsCalibrationSpecificModeType").Value);
                }
                catch
                {
                    _Log.WarnFormat("VolumetricThresholdsCalibrationSpecificModeType not recognized: {0}", (string)baseXElement.Element("VolumetricThresholdsCalibrationSpecificModeType"));
                }

                TestAmountMl = (double?)baseXElement.Element("TestAmountMl") != null ? (double)baseXElement.Element("TestAmountMl") : 0.0;
                IsTestVolumetric = (bool?)baseXElement.Element("IsTestVolumetric") != null ? (bool)baseXElement.Element("IsTestVolumetric") : true;
                IsTestGravimetric = (bool?)baseXElement.Element("IsTestGravimetric") != null ? (bool)baseXElement.Element("IsTestGravimetric") : false;

                //Define step for reset childs (removes all contained childs inside this item)
                this.ResetChilds();

                //Set values for volumetric thresholds child
                XElement thOptions = baseXElement.Element("VolumetricThresholds");

                if (thOptions != null)
                {
                    _ThresholdsOptions = new TELREVEXVolumetricThresholdsOptions();
                    value = _ThresholdsOptions.FromXElement(thOptions);
                    // Matches the loaded options to the current calibration thresholds and trims
                    // any extra options.
                    if (value) value = SetThresholdsOptionsInCalibrationClass();

                }
                else //If no thresholds options settings were found in file, set with options from parent calibration
                {
                    value = LoadThresholdsOptionsDefaultFromCalibration(false);
                    if (value) value = SetThresholdsOptionsInCalibrationClass();
                }

                this.AddChild(_ThresholdsOptions);

                // The gravimetric flags are read only when the thresholds loaded successfully.
                // Otherwise they keep their previous values.
                if (value)
                {
                    GravimetricLowSpeedCalibrationRequired = (bool?)baseXElement.Element("GravimetricLowSpeedCalibrationRequired") != null ? (bool)baseXElement.Element("GravimetricLowSpeedCalibrationRequired") : true;
                    GravimetricHighSpeedCalibrationRequired = (bool?)baseXElement.Element("GravimetricHighSpeedCalibrationRequired") != null ? (bool)baseXElement.Element("GravimetricHighSpeedCalibrationRequired") : true;
                }
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                value = false;
            }

            return value;
        }
        /// <summary>
        /// Translates the structure into an XML node for save purpose
        /// </summary>
        /// <returns>Translated XML node</returns>
        public override XElement ToXElement()
        {
            XElement value = null;

            try
            {
                value = new XElement(ClassName,
                               new XElement("CanCapacity", CanCapacity),
                               new XElement("InitialPurgeRequired", InitialPurgeRequired),
                               new XElement("VolumetricDropsCalibrationRequired", VolumetricDropsCalibrationRequired),
                               new XElement("VolumetricThresholdsCalibrationMode", VolumetricThresholdsCalibrationMode),
                               new XElement("VolumetricThresholdsCalibrationSpecificModeType", VolumetricThresholdsCalibrationSpecificModeType),
                               new XElement("VolumetricThresholdsCalibrationRequired", VolumetricThresholdsCalibrationRequired),
                               new XElement("GravimetricLowSpeedCalibrationRequired", GravimetricLowSpeedCalibrationRequired),
                               new XElement("GravimetricHighSpeedCalibrationRequired", GravimetricHighSpeedCalibrationRequired),
                               new XElement("TestAmountMl", TestAmountMl),
                               new XElement("IsTestVolumetric", IsTestVolumetric),
                               new XElement("IsTestGravimetric", IsTestGravimetric)
                                );

                if (_ThresholdsOptions != null && _ThresholdsOptions.HasChilds)
                {
                    // The VolumetricThresholds element is written only when options exist. A
                    // missing element makes FromXElement rebuild the options from the calibration
                    // data.
                    value.Add(new XElement("VolumetricThresholds", _ThresholdsOptions.ToXElement()));
                }
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                // Returns null on any error, so callers must check for null before saving.
                value = null;
            }

            return value;
        }
        #endregion
        #region EVENT_HANDLING

        /// <summary>
        /// Event raised to indicate that a data refresh is needed
        /// </summary>
        public event EventHandler RefreshNeeded;

        void OnRefreshNeeded()
        {
            if (RefreshNeeded != null) RefreshNeeded(this, EventArgs.Empty);
        }

        #endregion
    }
}
