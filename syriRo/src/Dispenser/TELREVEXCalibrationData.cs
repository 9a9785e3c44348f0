using System;
using System.ComponentModel;
using System.Xml.Linq;

using hDispenserInterfaces;
using hStorageManagementPCL;

using hSharedStringsPCL;

namespace syriRo.Dispenser
{
    using syriRo.Protocol;

    /// <summary>
    /// Calibration data for the TELREVEX dispenser circuit
    /// </summary>
    public class TELREVEXCalibrationData : hStorableBaseItem, INotifyPropertyChanged, hDispenserInterfaces.IClipboardCopyPaste
    {
        #region Fields
        private hDispenserBaseUnits _BaseUnits = null;
        private TELREVEXCircuit _Parent = null;
        private TELREVEXVolumetricCalibrationThresholds _VolumetricThresholds = null;
        private TELREVEXSuckBackCalibrationData _SuckBack = null;
        private TELREVEXVolumetricDropCalibration _DropCalibration = null;
        private TELREVEXGravimetricCalibrationData _GravimetricCalibration = null;
        private DateTime _LastCalibrationDateTime = DateTime.MinValue;
        private E_CalibrationDataStatus _CurrentStatus;
        #endregion

        #region Construction
        /// <summary>
        /// Construction
        /// </summary>
        public TELREVEXCalibrationData() : base()
        {
        }

        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="pParent">The circuit</param>
        public TELREVEXCalibrationData(TELREVEXCircuit pParent) 
        {
            Initialize(pParent);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Units configuration of the dispenser in which work the Circuit
        /// </summary>
        public hDispenserBaseUnits BaseUnits
        {
            get
            {
                // is this was not always null, the loading would have send a zero step command on this circuit. In order to keep the data safe, the first loading from file makes it null, then we set it correctly when the dispenser goes on line correctly
                if (_BaseUnits == null)
                {
                    // Units are only picked up from a virtual dispenser. For any other parent type
                    // the getter keeps returning null, and it tries the lookup again on every
                    // read.
                    if (Parent?.ParentDispenser != null && Parent.ParentDispenser is hDispenserInterfaces.hVirtualDispenser)
                        _BaseUnits = (Parent.ParentDispenser as hDispenserInterfaces.hVirtualDispenser).BaseUnits;
                }
                return _BaseUnits;
            }
            // it was not settable because it is retreived from ParentDispenser : ParentDispenser.Parent.Units
        }

        /// <summary>
        /// The circuit this configuration belongs to
        /// </summary>
        public TELREVEXCircuit Parent
        {
            get { return _Parent; }
            set 
            {
                // Assigning a different circuit re-runs Initialize. That replaces all four child
                // calibrations with fresh ones, so any data already loaded is dropped. Assigning
                // the same circuit leaves everything untouched.
                if (_Parent != value) 
                    this.Initialize(value);
            }
        }

        /// <summary>
        /// Volumetric calibration control points
        /// </summary>
        public TELREVEXVolumetricCalibrationThresholds VolumetricThresholds
        {
            get { return _VolumetricThresholds; }
            set
            {
                if (_VolumetricThresholds != value)
                {
                    _VolumetricThresholds = value;
                    OnPropertyChanged("VolumetricThresholds");
                }
            }
        }

        /// <summary>
        /// Suck back calibration
        /// </summary>
        public TELREVEXSuckBackCalibrationData SuckBack
        {
            get { return _SuckBack; }
            set 
            {
                if (_SuckBack != value)
                {
                    _SuckBack = value;
                    OnPropertyChanged("SuckBack");
                }
            }   
        }
        
        /// <summary>
        /// Volumetric drop calibration
        /// </summary>
        public TELREVEXVolumetricDropCalibration DropCalibration
        {
            get { return _DropCalibration; }
            set
            {
                if (_DropCalibration != value)
                {
                    _DropCalibration = value;
                    OnPropertyChanged("DropCalibration");

                    // The new drop calibration is re-parented to this object. Assigning null
                    // throws a NullReferenceException here, after the change notification has
                    // already been raised.
                    if (_DropCalibration.Parent != this)
                        _DropCalibration.Parent = this;
                }
            }
        }

        /// <summary>
        /// Gravimetric calibration
        /// </summary>
        public TELREVEXGravimetricCalibrationData GravimetricCalibration
        {
            get { return _GravimetricCalibration; }
            set
            {
                if (_GravimetricCalibration != value)
                {
                    _GravimetricCalibration = value;
                    OnPropertyChanged("GravimetricCalibration");
                }
            }
        }

        /// <summary>
        /// When was the last Volumetric or Gravimetric calibration performed
        /// </summary>
        public DateTime LastCalibrationDateTime
        {
            get { return _LastCalibrationDateTime; }
            set
            {
                if (value != _LastCalibrationDateTime)
                {
                    _LastCalibrationDateTime = value;
                    OnPropertyChanged("LastCalibrationDateTime");
                }
            }
        }

        /// <summary>
        /// The calibration status
        /// </summary>
        public E_CalibrationDataStatus CurrentStatus
        {
            get { return _CurrentStatus; }
            set
            {
                if (value != _CurrentStatus)
                {
                    _CurrentStatus = value;
                    OnPropertyChanged("CurrentStatus");
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Initialize the data to factory defaults.  
        /// </summary>
        /// <param name="pParent">The circuit of this data</param>
        public void Initialize(TELREVEXCircuit pParent)
        {
            try
            {
                // The parent is stored directly rather than through the Parent setter, because the
                // setter calls Initialize and would recurse.
                _Parent = pParent;
                if (_Parent?.ParentDispenser != null)
                {
                    // The file name is CAL plus the pump number plus the extension, so pump 3
                    // gives "CAL3" followed by the extension. Without a dispenser, the file name
                    // and path are left unchanged.
                    this.FileName = "CAL" + _Parent.Settings.PumpNumber + _FileExtension;
                    base.FilePath = _Parent.ParentDispenser.GetPathForSection(E_StorableItemSection.Configurations
                    , E_StorableItemSectionOwner.ParentDispenser, true);
                }

                _VolumetricThresholds = new TELREVEXVolumetricCalibrationThresholds(this);
                _DropCalibration = new TELREVEXVolumetricDropCalibration(this);
                _SuckBack = new TELREVEXSuckBackCalibrationData(this);
                _GravimetricCalibration = new TELREVEXGravimetricCalibrationData(this);

                // Old children are removed before the new ones are added. Repeated initialization
                // would otherwise keep stale children linked to this item.
                ResetChilds();

                AddChild(_VolumetricThresholds);
                AddChild(_DropCalibration);
                AddChild(_SuckBack);
                AddChild(_GravimetricCalibration);

                // If a later Load fails, the base class falls back to default data. Load then
                // detects this through the RestoredDefaultData status.
                RestoreToDefaultDataIfLoadFailed = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Convert the current settings to a syringe control word
        /// </summary>
        /// <param name="pReqMl">The requested volume in Ml</param>
        /// <returns>the new control word</returns>
        public TELREVEXVolumetricCompControlWord GetVolumetricItemForFormula(double pReqMl)
        {
            TELREVEXVolumetricCompControlWord volCompControlWord = null;
            try
            {
                // When no threshold matches the requested volume, the method returns null and no
                // control word is built.
                TELREVEXVolumetricCalibrationThreshold pumpSpeed = VolumetricThresholds.GetThresholdFromMl(pReqMl);
                if (pumpSpeed != null)
                {
                    volCompControlWord = new TELREVEXVolumetricCompControlWord();
                    volCompControlWord.DispenseSpeedPerc = pumpSpeed.SpeedPerc;
                    // Only the dispense steps depend on the requested volume. Speed and waiting
                    // time come from the matched threshold, and the suck-back values are the same
                    // for every volume.
                    volCompControlWord.DispenseSteps = pumpSpeed.CalculateActualPumpSteps(pReqMl);
                    volCompControlWord.SuckBackSteps = SuckBack.Steps;
                    volCompControlWord.SuckBackSpeedPerc = SuckBack.SpeedPerc;
                    volCompControlWord.WaitingTimeBeforeSuckBackDsec = pumpSpeed.WaitingTimeDsec;
                    volCompControlWord.CircuitIndex = Parent.Settings.PumpIndex;
                }
            }
            catch (Exception ex)
            {
                // On any exception the caller gets null, the same result as when no threshold
                // matches.
                volCompControlWord = null;
                _Log.Error("Runtime error", ex);
            }

            return volCompControlWord;
        }

        /// <summary>
        ///  Property changed
        /// </summary>
        /// <param name="pPropertyName">the property</param>
        public void OnPropertyChanged(string pPropertyName)
        {
            base.OnPropertyChanged(pPropertyName);
        }

        /// <summary>
        /// check if the taken measurements of the factors are between the theoretical factor for the circuit
        /// </summary>
        /// <param name="pFactor">Factor of the thresholds</param>
        /// <returns>True if the factor are in the accepted rane</returns>
        public bool IsVolumetricThresholdInLineWithTheoreticalFactor(double pFactor)
        {
            bool isInRange = false;
            try
            {
                // check if within the tolerance of the theoretical calibration factor for this pump
                if (_Parent?.Settings?.DispenserSpecificSettings != null)
                {
                    TELREVEXDispenserSpecificCircuitSettings castedDspSpecificSettings = _Parent.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings;
                    if (castedDspSpecificSettings != null)
                    {
                        switch(castedDspSpecificSettings.PumpType)
                        {
                            // This pump type skips the tolerance band, so any non-zero factor is
                            // accepted.
                            case E_PumpsType.Undefined:
                                {
                                    isInRange = (pFactor != 0);
                                    break;
                                }
                            default:
                                {
                                    // A tolerance of 0.5 is used when no thresholds exist. With a
                                    // theoretical factor of 2.0 that accepts 1.5 to 2.5, inclusive
                                    // at both ends.
                                    double factortolerance = 0.5;

                                    if (VolumetricThresholds != null)
                                        factortolerance = VolumetricThresholds.FactorTolerance;

                                    double theoreticalCalibrationFactorMinusTolerance = castedDspSpecificSettings.ThreoreticalCalibrationFactor - factortolerance;
                                    double theoreticalCalibrationFactorPlusTolerance = castedDspSpecificSettings.ThreoreticalCalibrationFactor + factortolerance;

                                    isInRange = (pFactor >= theoreticalCalibrationFactorMinusTolerance && pFactor <= theoreticalCalibrationFactorPlusTolerance);
                                    break;
                                }
                        }
                    }
                    else
                        isInRange = true;
                }
                else
                    isInRange = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                isInRange = false;
            }
            return isInRange;
        }

        /// <summary>
        /// Load data from file
        /// </summary>
        /// <returns>true if succesful load otherwise load default data.</returns>
        public override bool Load()
        {
            bool isOk = false;
            try
            {
                isOk = base.Load();

                if (this.Status == E_SynchronizableItemStatus.RestoredDefaultData)
                {
                    // A temporary status is set while the defaults are written. It is reset to
                    // RestoredDefaultData once they are in place.
                    this.Status = E_SynchronizableItemStatus._ProcessingRestoredDefaultData;

                    // A factor of 1.0 is kept when the settings are missing or of another type.
                    // The empty catch swallows the resulting null or cast failure.
                    Double tFactor = 1.0;
                    try
                    {
                        tFactor = (Parent.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).ThreoreticalCalibrationFactor;
                    }
                    catch
                    {
                    }

                    // Four default thresholds are created in ascending Ml order: 0.33, 3, 10 and
                    // 50. Only the smallest one rounds at drop steps.
                    VolumetricThresholds.Clear();
                    VolumetricThresholds.Add(new TELREVEXVolumetricCalibrationThreshold(VolumetricThresholds) { Ml = 0.33, SpeedPerc = 0.6, CalibrationToleranceMl = 0.05, CalibrationTolerancePerc = 10, WaitingTimeDsec = 30, Factor = tFactor, CalibrationType = E_VolumetricCalibrationType.NeverCalibrated, RoundAtDropSteps = true });
                    VolumetricThresholds.Add(new TELREVEXVolumetricCalibrationThreshold(VolumetricThresholds) { Ml = 3, SpeedPerc = 10, CalibrationToleranceMl = 0.1, CalibrationTolerancePerc = 5, WaitingTimeDsec = 30, Factor = tFactor, CalibrationType = E_VolumetricCalibrationType.NeverCalibrated, RoundAtDropSteps = false });
                    VolumetricThresholds.Add(new TELREVEXVolumetricCalibrationThreshold(VolumetricThresholds) { Ml = 10, SpeedPerc = 30, CalibrationToleranceMl = 0.3, CalibrationTolerancePerc = 1, WaitingTimeDsec = 30, Factor = tFactor, CalibrationType = E_VolumetricCalibrationType.NeverCalibrated, RoundAtDropSteps = false });

                    // The speed is 60% unless the dispenser reports its own maximum default speed.
                    // The same value is used for the largest threshold and for the gravimetric max
                    // speed.
                    Double DefaultSpeed = 60;
                    if (Parent?.ParentDispenser != null)
                    {
                        SAETPCPRev1Dispenser tDisp = Parent.ParentDispenser as SAETPCPRev1Dispenser;
                        if (tDisp?.CastedDispenserFeatures != null)
                            DefaultSpeed = tDisp.CastedDispenserFeatures.MaxDefaultSpeedPerc;
                    }


                    VolumetricThresholds.Add(new TELREVEXVolumetricCalibrationThreshold(VolumetricThresholds) { Ml = 50, SpeedPerc = DefaultSpeed, CalibrationToleranceMl = 0.5, CalibrationTolerancePerc = 1, WaitingTimeDsec = 30, Factor = tFactor, CalibrationType = E_VolumetricCalibrationType.NeverCalibrated, RoundAtDropSteps = false }); 
 
                    if (GravimetricCalibration?.MaxSpeed != null)
                        GravimetricCalibration.MaxSpeed.SpeedPerc = DefaultSpeed;

                    Status = E_SynchronizableItemStatus.RestoredDefaultData;
                }
            }
            catch (Exception ex)
            {
                isOk = false;
                _Log.Error("Runtime error", ex);
            }
            return isOk;
        }

        /// <summary>
        /// Reads the data either from this class's own element or from a child element with the
        /// class name. If neither exists, dataElement is null, the exception is caught and the
        /// method returns false.
        /// </summary>
        public override bool FromXElement(XElement pArgs)
        {
            bool isOk = false;
            try
            {
                XElement dataElement = pArgs;
                if (!pArgs.Name.LocalName.Equals(ClassName))
                {
                    dataElement = pArgs.Element(ClassName);
                }

                // The result is the AND of all the child loads, so a single failure makes the
                // method return false. The later children are still loaded anyway.
                isOk = DropCalibration.FromXElement(dataElement.Element("DropCalibration"));
                isOk &= SuckBack.FromXElement(dataElement.Element("SuckBack"));

                isOk &= VolumetricThresholds.FromXElement(dataElement.Element("VolumetricThresholds"));

                // The gravimetric section is optional, so a missing element does not count as a
                // failure.
                XElement tGravimetric = dataElement.Element("GravimetricCalibration");
                if (tGravimetric != null)
                {
                    isOk &= GravimetricCalibration.FromXElement(tGravimetric);
                }

                try
                {
                    // A missing or unparsable date is ignored and the previous value is kept.
                    this.LastCalibrationDateTime = (DateTime)dataElement.Element("LastCalibrationDateTime");
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                isOk = false;
            }

            return isOk;
        }

        /// <summary>
        /// With this method you can add a filter for properties that do not have to change the item status from Saved to ModifiedSaveRequired for example volatile properties :
        /// live counter + relay state articles.
        /// This method MUST be overridden by classes that inherits from AbstractWithChildsClass and MUST always use the TRUE value by default and filter the property we do not want to be
        /// treated mto set item status to ModifiedSaveRequired.
        /// This is used by the OnPropertyChanged implementation to give a chance to the linked hSynchronisableBaseItem to only mark the Parent as changed if it returns true.
        /// </summary>
        /// <param name="pPropertyName">Name of the property to be tested</param>
        /// <returns>True if these parameters has to modify item status to ModifiedSaveRequired</returns>
        public override bool ChangeStatusToModifiedRequiredForThisProperty(string pPropertyName)
        {
            bool isProp = false;
            try
            {
                isProp = base.ChangeStatusToModifiedRequiredForThisProperty(pPropertyName);
                if (isProp)
                {
                    // CurrentStatus changes never mark the item as needing a save.
                    if (pPropertyName.Equals(nameof(CurrentStatus)))
                        isProp = false;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                isProp = false;
            }
            return isProp;
        }

        /// <summary>
        /// Serialize data into an XML element
        /// </summary>
        /// <returns>the XML element, null on error</returns>
        public override XElement ToXElement()
        {
            XElement orgElement = null;
            try
            {
                // The pump number appears only in the log messages. Without a parent, the log
                // shows "-undefined-".
                string circuitNr = (Parent != null) ? Parent.Settings.PumpNumber.ToString() : "-undefined-";
                // Each child is logged only when it has unsaved changes, so the log records what
                // changed at every save.
                if (DropCalibration.SaveNeeded)
                {
                    _Log.InfoFormat("Saving calibration Circuit{5}-Drop: Status={0}, Ml={1:F5}, Steps={2:F5}, CalibrationSpeedPrec={3:F5}, LastCalibration={4}"
                    , DropCalibration.Status, DropCalibration.Ml, DropCalibration.CalculatedSteps, DropCalibration.CalibrationSpeedPerc, DropCalibration.LastCalibrationDateTime
                    , circuitNr);
                }
                if (SuckBack.SaveNeeded)
                {
                    _Log.InfoFormat("Saving calibration Circuit{6}-Suckback: Status={0}, AmountType={1}, Drops={2:F5}, Steps={3}, Ml={4:F5}, SpeedPerc={5:F5}"
                        , SuckBack.Status, SuckBack.AmountType, SuckBack.Drops, SuckBack.Steps, SuckBack.Ml, SuckBack.SpeedPerc, circuitNr);
                }
                if (VolumetricThresholds.SaveNeeded)
                {
                    // In the log all the Volumetric calibration thresholds and points are logged, where logging should make the calibratioms
                    // reproducible if they somehow have become lost in the equipment. The volumetric calibration is not done often but the customer users 
                    // would like to delete very easily the calibration from the settings. In that way it is easy to recreate all the setting just by looking at the 
                    // calibration results. That is the smallest human work... but whether this really will be needed is not known and may raise less work in the future
                    // then it is not necessary, but as for now it is nice to have.
                    _Log.InfoFormat("Saving calibration Circuit{2}-VolumetricThresholds: Status={0}, Count={1}", VolumetricThresholds.Status, VolumetricThresholds.Count
                    , circuitNr);
                    foreach (TELREVEXVolumetricCalibrationThreshold aThreshold in VolumetricThresholds)
                    {
                        if (aThreshold.SaveNeeded)
                        {
                            _Log.InfoFormat("Saving calibration Circuit{9}-VolumetricThreshold{0}: Status={1}, Factor={2:F5}, Ml={3:F5}, SpeedPerc={4:F5}, WaitingTimeDSec={5}, PointsCount={6}, CalibrationType={7}, LastCalibration={8}"
                            , VolumetricThresholds.IndexOf(aThreshold) + 1, aThreshold.Status, aThreshold.Factor, aThreshold.Ml, aThreshold.SpeedPerc, aThreshold.WaitingTimeDsec, aThreshold.HasPoints ? aThreshold.Points.Count.ToString() : "0", aThreshold.CalibrationType, aThreshold.LastCalibrationDateTime
                            , circuitNr);
                        }
                    }
                }
                if (GravimetricCalibration.SaveNeeded)
                {
                    _Log.InfoFormat("Saving calibration Circuit{0}-Gravimetric: Status={1}, MaxSpeed=({2}), MinSpeed=({3}), StopRampFactor={4:f2}, DropSpeedPerc={5:f2}, MinDrops={6:f2}, MaxDrops={7:f2}, MinTimeDSec={8}, MaxTimeDSec={9}, DropsMinMaxFactor={10:f2}, WaitForSteadyWeightG={11:f2}"
                    , circuitNr, GravimetricCalibration.Status, GravimetricCalibration.MaxSpeed.ToString(), GravimetricCalibration.MinSpeed.ToString(), GravimetricCalibration.StopRampTailFactor, GravimetricCalibration.Drops.SpeedPerc, GravimetricCalibration.Drops.MinDrops, GravimetricCalibration.Drops.MaxDrops, GravimetricCalibration.Drops.MinWaitingTimeDSec, GravimetricCalibration.Drops.MaxWaitingTimeDSec, GravimetricCalibration.Drops.MinMaxSelectionFactor, GravimetricCalibration.Drops.WaitForSteadyWeightDrops
                    );
                }

                // Each child's XML is wrapped inside a named element. FromXElement reads the
                // children back by these same names.
                orgElement = new XElement(this.ClassName,
                    new XElement("LastCalibrationDateTime", this.LastCalibrationDateTime),
                    new XElement("DropCalibration", this.DropCalibration.ToXElement()),
                    new XElement("SuckBack", this.SuckBack.ToXElement()),
                    new XElement("VolumetricThresholds", this.VolumetricThresholds.ToXElement()),
                    new XElement("GravimetricCalibration", this.GravimetricCalibration.ToXElement())
                    );

                // Serializing notifies the purge settings of the calibration change and saves the
                // circuit settings. This is a side effect of every serialization, including the
                // one used for pasting.
                if (Parent?.Settings?.DispenserSpecificSettings != null && Parent.Settings.DispenserSpecificSettings is TELREVEXDispenserSpecificCircuitSettings)
                {
                    (Parent.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.OnCalibrationChanged();
                    Parent.Settings.Save();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                orgElement = null;
            }
            return orgElement;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The drop calibration is only dereferenced, while the volumetric thresholds are
                // disposed. The suck-back and gravimetric children are left as they are.
                if (_DropCalibration != null)
                {
                    _DropCalibration = null;
                }

                if (_VolumetricThresholds != null)
                {
                    _VolumetricThresholds.Dispose();
                    _VolumetricThresholds = null;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #region Clipboard copy paste support
        /// <summary>
        /// Copy the settings to the clipboard
        /// </summary>
        /// <returns>true if successful</returns>
        public virtual bool CopyToClipboard()
        {
            bool isOk = false;
            try
            {
                System.Collections.Generic.List<Object> tObjects = new System.Collections.Generic.List<object>();

                // The clipboard list holds exactly three items in a fixed order: this data, the
                // calibration options, then the volumetric parameters. CanPaste and
                // PasteFromClipboard depend on this order.
                tObjects.Add(this);
                tObjects.Add(Parent.CastedCalibrationOptions);
                tObjects.Add(Parent.VolumetricCalibrationParameters);

                // The clipboard label is the full-calibration resource text formatted with the
                // pump number, followed by a dash and the colorant code. The colorant code is
                // empty when no association exists.
                hClipboard.CopyObject(tObjects, $"{string.Format(hSharedStringsPCL.Properties.Resources.FullCalibrationCircuit, Parent.Settings.PumpNumber)}-{(Parent.ParentCanister?.Association != null ? Parent.ParentCanister.Association.ColorantCode : "")}");
                isOk = true;
            }
            catch (Exception Exc)
            {
                // The clipboard is cleared on failure so that a partial copy cannot be pasted.
                hClipboard.Clear();
                isOk = false;
                _Log.Error("Runtime error", Exc);
            }
            return isOk;
        }

        /// <summary>
        /// Get whether something pasteable is in the clipboard
        /// </summary>
        /// <returns>true if this object can paste something</returns>
        public virtual bool CanPaste()
        {
            bool CanPaste = false;
            try
            {
                CanPaste = (hClipboard.CopiedObject != null);

                if (CanPaste == true)
                {
                    System.Collections.Generic.List<Object> Objs = hClipboard.CopiedObject as System.Collections.Generic.List<Object>;

                    // Pasting is allowed only when the clipboard holds a list of exactly three
                    // items, each of the type that CopyToClipboard puts at that position.
                    CanPaste = (Objs != null) && (Objs.Count == 3);
                    if (CanPaste == true)
                    {
                        CanPaste = (Objs[0] != null) && (Objs[0] is TELREVEXCalibrationData);
                        if (CanPaste == true)
                        {
                            CanPaste = (Objs[1] != null) && (Objs[1] is TELREVEXCalibrationOptions);
                            if (CanPaste == true)
                            {
                                CanPaste = (Objs[2] != null) && (Objs[2] is TELREVEXVolumetricCalibrationParameters);
                            }
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                CanPaste = false;
                _Log.Error("Runtime error", Exc);
            }
            return CanPaste;
        }

        /// <summary>
        /// Paste settings from the clipboard into this object
        /// </summary>
        /// <returns>true if pasted successfully</returns>
        public virtual bool PasteFromClipboard(bool pSave)
        {
            bool isOk = false;
            try
            {
                if (CanPaste())
                {
                    System.Collections.Generic.List<Object> Objs = hClipboard.CopiedObject as System.Collections.Generic.List<Object>;

                    TELREVEXCalibrationData calibrations = Objs[0] as TELREVEXCalibrationData;
                    // Copying goes through an XML round trip, so this object receives values
                    // rather than the source's child objects.
                    isOk = this.FromXElement(calibrations.ToXElement());
                    if (isOk == true)
                    {
                        if (pSave == true)
                        {
                            // Each of the three parts is loaded and, if pSave is true, saved
                            // before the next part is attempted. The first failure stops the
                            // paste, and parts already applied stay applied.
                            isOk = this.Save();
                        }

                        if (isOk == true)
                        {
                            TELREVEXCalibrationOptions options = Objs[1] as TELREVEXCalibrationOptions;
                            isOk = Parent.CastedCalibrationOptions.FromXElement(options.ToXElement());
                            if (isOk == true)
                            {
                                if (pSave == true)
                                {
                                    isOk = Parent.CastedCalibrationOptions.Save();
                                }

                                if (isOk == true)
                                {
                                    TELREVEXVolumetricCalibrationParameters tVolParams = Objs[2] as TELREVEXVolumetricCalibrationParameters;
                                    isOk = Parent.VolumetricCalibrationParameters.FromXElement(tVolParams.ToXElement());
                                    if (isOk == true)
                                    {
                                        if (pSave == true)
                                        {
                                            isOk = Parent.VolumetricCalibrationParameters.Save();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                isOk = false;
                _Log.Error("Runtime error", Exc);
            }
            return isOk;
        }
        #endregion //Clipboard copy paste support
        #endregion //Methods
    }
}
