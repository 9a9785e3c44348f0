/*
 * Holds the drop calibration settings for one TELREVEXCalibrationData parent: a volume in ml, the
 * steps calculated for it, a calibration speed, a number of rounds and the last calibration time.
 * Changing Ml or CalculatedSteps asks the parent's SuckBack to recalculate its amount. Setting
 * LastCalibrationDateTime copies the time to the parent. Any assignment of
 * CalibrationSessionOperationStatus marks the parent WorkInProgress. G and the unit properties
 * walk up the parent chain for the ColorantSW value and the base units. The item serializes to
 * XML. Paste reads the clipboard's XML through FromXElement and can then save the parent.
 */
using syriRo.Dispenser;
using syriRo.Protocol;
using hSharedStringsPCL.Properties;
using hStorageManagementPCL;
using System;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using hUnitConverter;
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    public class TELREVEXVolumetricDropCalibration : hSynchronizableBaseItem, IXElementSerializableItem, IClipboardCopyPaste
    {
        /// <summary>
        /// These defaults hold until values are loaded from XML or copied from another instance.
        /// </summary>
        double _CalculatedSteps = 7d;
        double _Ml = 0.02;
        double _CalibrationSpeedPerc = 0.6;

        /// <summary>
        /// One round by default, which gives a CalibrationSteps value of 400.
        /// </summary>
        uint _CalibrationRounds = 1;

        DateTime _LastCalibrationDateTime = DateTime.MinValue;
        IUnit _StepsUnit;
        IUnit _MlUnit;
        IUnit _GUnit;
        IUnit _PercUnit;
        IUnit _RpmUnit;
        TELREVEXCalibrationData _Parent;
        E_CalibrationSessionOperationStatus _CalibrationSessionOperationStatus;

        #region contructor
        public TELREVEXVolumetricDropCalibration(TELREVEXCalibrationData pParent)
        {
            Initialize(pParent);
        }

        #endregion

        #region Properties
        public TELREVEXCalibrationData Parent
        {
            get
            {
                return _Parent;
            }

            // Only code in the same assembly can reattach the item; the constructor sets the field
            // without notification.
            internal set
            {
                if (value != _Parent)
                {
                    _Parent = value;
                    OnPropertyChanged("Parent");
                }
            }
        }
        public double CalculatedSteps
        {
            get
            {
                return _CalculatedSteps;
            }

            set
            {
                if (_CalculatedSteps != value)
                {
                    _CalculatedSteps = value;
                    OnPropertyChanged("CalculatedSteps");
                    // RoundedSteps is derived from CalculatedSteps, so bindings to it must be told
                    // as well.
                    OnPropertyChanged("RoundedSteps");
                    try
                    {
                        // A failed recalculation is only logged, so the new step value stays
                        // assigned.
                        if (_Parent?.SuckBack != null)
                            _Parent.SuckBack.CalculateAmount();
                    }
                    catch (Exception ex)
                    {
                        _Log.Error("Runtime error", ex);
                    }
                }
            }
        }

        public uint RoundedSteps
        {
            get
            {
                // Math.Round rounds halves to even, so 7.4 gives 7, 7.5 gives 8 and 6.5 gives 6.
                return (uint)Math.Round(CalculatedSteps, 0);
            }

            set
            {
                // Writing here replaces any fractional CalculatedSteps with a whole number and
                // raises the same notifications and recalculation.
                CalculatedSteps = (double)value;
            }
        }

        public double Ml
        {
            get
            {
                return _Ml;
            }

            set
            {
                if (_Ml != value)
                {
                    _Ml = value;
                    OnPropertyChanged("Ml");
                    // G is computed from Ml, so its bindings must refresh too.
                    OnPropertyChanged("G");
                    try
                    {
                        if (_Parent?.SuckBack != null)
                            _Parent.SuckBack.CalculateAmount();
                    }
                    catch (Exception ex)
                    {
                        _Log.Error("Runtime error", ex);
                    }
                }
            }
        }

        public double G
        {
            get
            {
                try
                {
                    double? lSW = (Parent?.Parent?.ParentCanister?.Association?.ColorantSW);
                    // A null anywhere in the chain, or a negative value, falls back to 1, so G
                    // then equals Ml. For example, Ml 0.02 with ColorantSW 1.5 gives G 0.03.
                    if (lSW == null || lSW.Value < 0)
                        lSW = 1;
                    return (Ml * (lSW.Value));
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
            set
            {
                double? lSW = (Parent?.Parent?.ParentCanister?.Association?.ColorantSW);
                if (lSW == null || lSW.Value < 0)
                    lSW = 1;
                // This is the inverse of the getter: G 0.03 with ColorantSW 1.5 stores 0.02 ml. It
                // has no try/catch, so errors reach the caller.
                Ml = (value / (lSW.Value));
            }
        }

        public double CalibrationSpeedPerc
        {
            get
            {
                return _CalibrationSpeedPerc;
            }

            set
            {
                if (_CalibrationSpeedPerc != value)
                {
                    _CalibrationSpeedPerc = value;
                    OnPropertyChanged("CalibrationSpeedPerc");
                    OnPropertyChanged("CalibrationSpeedRpm");
                    // The rpm and reduced-percentage views are both derived from this stored
                    // percentage.
                    OnPropertyChanged("BindedSpeedPerc");
                }
            }
        }

        public int CalibrationSpeedRpm
        {
            get
            {
                return TELREVEXDefault.GetSpeedRpmFromPerc(CalibrationSpeedPerc);
            }

            set
            {
                // The rpm is validated through TELREVEXDefault first, and only the converted
                // percentage is stored.
                value = TELREVEXDefault.ValidateRpmValue(value);
                CalibrationSpeedPerc = TELREVEXDefault.GetSpeedPercFromRpm(value);
            }
        }

        public double BindedSpeedPerc
        {
            get
            {
                return TELREVEXDefault.GetReducedSpeedPercFromSpeedPerc(CalibrationSpeedPerc);
            }

            set
            {
                // The reduced percentage is validated, then mapped back to the stored calibration
                // percentage.
                value = TELREVEXDefault.ValidatePercValue(value);
                CalibrationSpeedPerc = TELREVEXDefault.GetSpeedPercFromReducedSpeedPercValue(value);
            }
        }

        public uint CalibrationRounds
        {
            get
            {
                return _CalibrationRounds;
            }

            set
            {
                if (_CalibrationRounds != value)
                {
                    _CalibrationRounds = value;
                    OnPropertyChanged("CalibrationRounds");
                    OnPropertyChanged("CalibrationSteps");
                }
            }
        }

        public uint CalibrationSteps
        {
            get
            {
                // Each round counts as 400 steps, so 3 rounds give 1200.
                return CalibrationRounds * 400u;
            }
        }

        public DateTime LastCalibrationDateTime
        {
            get
            {
                return _LastCalibrationDateTime;
            }

            set
            {
                if (_LastCalibrationDateTime != value)
                {
                    _LastCalibrationDateTime = value;
                    OnPropertyChanged("LastCalibrationDateTime");
                    OnPropertyChanged("LastOperationTooltip");
                    try
                    {
                        // Pushes the time up to the parent; a failure there is logged and the
                        // local value is kept.
                        if (_Parent != null)
                            _Parent.LastCalibrationDateTime = LastCalibrationDateTime;
                    }
                    catch (Exception ex)
                    {
                        _Log.Error("Runtime error", ex);
                    }
                }
            }
        }

        public E_CalibrationSessionOperationStatus CalibrationSessionOperationStatus
        {
            get
            {
                return _CalibrationSessionOperationStatus;
            }

            set
            {
                if (value != _CalibrationSessionOperationStatus)
                {
                    _CalibrationSessionOperationStatus = value;
                    OnPropertyChanged("CalibrationSessionOperationStatus");
                    OnPropertyChanged("LastOperationTooltip");
                }
                // This runs outside the change check, so assigning even the same status marks the
                // parent WorkInProgress.
                try
                {
                    if (_Parent != null)
                        _Parent.CurrentStatus = E_CalibrationDataStatus.WorkInProgress;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
            }
        }

        public string LastOperationTooltip
        {
            get
            {
                string lReturnValue = "";
                try
                {
                    // Any status other than these three leaves an empty tooltip. Calibrated puts
                    // the date on one line and the completion text on the next.
                    switch (CalibrationSessionOperationStatus)
                    {
                        case E_CalibrationSessionOperationStatus.Modified:
                            lReturnValue = Resources.DataModified;
                            break;
                        case E_CalibrationSessionOperationStatus.Calibrated:
                            lReturnValue = string.Format("{0}\r\n{1}", LastCalibrationDateTime, Resources.CalibrationCompleted);
                            break;
                        case E_CalibrationSessionOperationStatus.LastCalibrationFailed:
                            lReturnValue = Resources.CalibrationFailed;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return lReturnValue;
            }
        }

        public IUnit MlUnit
        {
            get
            {
                try
                {
                    // The unit is fetched once from Parent.BaseUnits and cached. Without a Parent,
                    // the error is logged and null is returned, and the lookup is retried on the
                    // next read.
                    if (_MlUnit == null)
                        _MlUnit = Parent.BaseUnits.MillilitersUnit;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);

                }
                return _MlUnit;
            }
        }
        public IUnit GUnit
        {
            get
            {
                try
                {
                    if (_GUnit == null)
                        _GUnit = Parent.BaseUnits.GramsUnit;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return _GUnit;
            }
        }
        public IUnit PercUnit
        {
            get
            {
                try
                {
                    if (_PercUnit == null)
                        _PercUnit = Parent.BaseUnits.PercUnit;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return _PercUnit;
            }
        }
        public IUnit RpmUnit
        {
            get
            {
                try
                {
                    if (_RpmUnit == null)
                        _RpmUnit = Parent.BaseUnits.RpmUnit;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return _RpmUnit;
            }
        }

        public IUnit StepsUnit
        {
            get
            {
                try
                {
                    if (_StepsUnit == null)
                        _StepsUnit = Parent.BaseUnits.StepsUnit;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return _StepsUnit;
            }
        }
        #endregion Properties

        #region Private Member
        void Initialize(TELREVEXCalibrationData pParent)
        {
            try
            {
                _Parent = pParent;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        #endregion Private Member

        #region Public Member
        /// <summary>
        /// Every assignment goes through a notifying setter, so each one may trigger a SuckBack
        /// recalculation. RoundedSteps is copied last and overwrites CalculatedSteps with the
        /// source's rounded value, so a source holding 7.4 leaves 7 here. A null source or a
        /// failing setter stops the copy part way, and the error is only logged.
        /// </summary>
        public void GetDataFrom(TELREVEXVolumetricDropCalibration pSource)
        {
            try
            {
                CalculatedSteps = pSource.CalculatedSteps;
                CalibrationRounds = pSource.CalibrationRounds;
                CalibrationSpeedPerc = pSource.CalibrationSpeedPerc;
                LastCalibrationDateTime = pSource.LastCalibrationDateTime;
                Ml = pSource.Ml;
                RoundedSteps = pSource.RoundedSteps;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion Public Member

        #region IXElementSerializableItem Methods
        public bool FromXElement(XElement pArgs)
        {
            bool lReturnValue = false;

            try
            {
                if (pArgs != null)
                {
                    XElement _XPanelConfiguration = pArgs;
                    // Accepts either the item's own element or a container holding a child named
                    // ClassName.
                    if (pArgs.Name.LocalName.Equals(ClassName) == false)
                        _XPanelConfiguration = pArgs.Element(ClassName);
                    Ml = (double)_XPanelConfiguration.Element("Ml");
                    // RoundedSteps and CalibrationSteps in the XML are not read back, since both
                    // are derived. A missing element throws on the cast, so the method returns
                    // false with the earlier values already applied.
                    CalculatedSteps = (double)_XPanelConfiguration.Element("CalculatedSteps");

                    CalibrationSpeedPerc = (double)_XPanelConfiguration.Element("CalibrationSpeedPerc");

                    CalibrationRounds = (uint)_XPanelConfiguration.Element("CalibrationRounds");
                    // Goes through the LastCalibrationDateTime setter, so the loaded time is also
                    // copied to the parent.
                    LastCalibrationDateTime = (DateTime)_XPanelConfiguration.Element("LastCalibrationDateTime");
                }
                // A null argument changes nothing and still returns true.
                lReturnValue = true;
            }
            catch (Exception ex)
            {
                lReturnValue = false;
                _Log.Error("Runtime error", ex);
            }

            return lReturnValue;
        }

        public XElement ToXElement()
        {
            XElement lXObj = null;

            try
            {
                // The derived RoundedSteps and CalibrationSteps are written alongside the stored
                // values; FromXElement ignores them.
                lXObj = new XElement(ClassName, new XElement("Ml", Ml),
                    new XElement("CalculatedSteps", CalculatedSteps),
                    new XElement("RoundedSteps", RoundedSteps),
                    new XElement("CalibrationSpeedPerc", CalibrationSpeedPerc),
                    new XElement("CalibrationRounds", CalibrationRounds),
                    new XElement("CalibrationSteps", CalibrationSteps),
                    new XElement("LastCalibrationDateTime", LastCalibrationDateTime));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                lXObj = null;
            }

            return lXObj;
        }
        #endregion IXElementSerializableItem Methods

        #region IclipboardCopyPaste
        public bool CopyToClipboard()
        {
            bool lReturnValue = false;
            try
            {
                // The label is DropCalibrationCircuit formatted with the pump number, a hyphen,
                // then the colorant code, or nothing when there is no Association. A null Parent
                // or Parent.Parent throws, which clears the clipboard and returns false.
                hClipboard.CopyObject(this, string.Format("{0}-{1}", string.Format(Resources.DropCalibrationCircuit, Parent.Parent.Settings.PumpNumber), Parent.Parent.ParentCanister?.Association !=null ? Parent.Parent.ParentCanister.Association.ColorantCode : ""));
                lReturnValue = true;
            }
            catch (Exception ex)
            {
                hClipboard.Clear();
                lReturnValue = false;
                _Log.Error("Runtime error", ex);
            }
            return lReturnValue;
        }

        public bool CanPaste()
        {
            bool lReturnValue = false;
            try
            {
                // The type test alone already rejects null.
                lReturnValue = (hClipboard.CopiedObject != null && (hClipboard.CopiedObject is TELREVEXVolumetricDropCalibration));
            }
            catch (Exception ex)
            {
                lReturnValue = false;
                _Log.Error("Runtime error", ex);
            }
            return lReturnValue;
        }

        public bool PasteFromClipboard(bool pSave)
        {
            bool lReturnValue = false;
            try
            {
                if (CanPaste())
                {
                    // Loads from the clipboard's XML form rather than from the copied object. With
                    // pSave, the parent's Save result replaces a successful load result.
                    lReturnValue = FromXElement(hClipboard.ToXElementResult);
                    if (lReturnValue)
                    {
                        if (pSave)
                            lReturnValue = Parent.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                lReturnValue = false;
                _Log.Error("Runtime error", ex);
            }
            return lReturnValue;
        } 
        #endregion

        public override bool ChangeStatusToModifiedRequiredForThisProperty(string pPropertyName)
        {
            bool lReturnValue = false;
            try
            {
                lReturnValue = base.ChangeStatusToModifiedRequiredForThisProperty(pPropertyName);
                if (lReturnValue)
                {
                    // Status and tooltip changes come from calibration runs rather than data
                    // edits, so these two names never mark the item modified, even when the base
                    // would.
                    if (pPropertyName.Equals("CalibrationSessionOperationStatus") || pPropertyName.Equals("LastOperationTooltip"))
                        lReturnValue = false;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                lReturnValue = false;
            }
            return lReturnValue;
        }
    }
}
