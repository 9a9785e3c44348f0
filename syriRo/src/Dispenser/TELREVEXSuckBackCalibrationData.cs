/*
 * Holds the suck-back settings for one circuit: the amount (as steps, drops or millilitres), the
 * speed, and the unit objects used to show them. AmountType decides which of the three amounts can
 * be edited, and CalculateAmount fills in the other two from it using the parent's drop
 * calibration. SpeedPerc is the only stored speed; the reduced-percentage and rpm views are
 * converted to and from it through TELREVEXDefault. The values can be written to and read from an
 * XElement, and the copy and paste path goes through hClipboard and can save the parent
 * afterwards.
 */
using hDispenserInterfaces;
using syriRo.Protocol;
using hSharedStringsPCL.Properties;
using hStorageManagementPCL;
using hUnitConverter;
using System;

namespace syriRo.Dispenser
{
    public class TELREVEXSuckBackCalibrationData : hSynchronizableBaseItem, IClipboardCopyPaste
    {
        /// <summary>
        /// Owning calibration: its DropCalibration drives the amount conversions, its Save persists
        /// a paste, and its own Parent supplies the pump number and colorant for the clipboard
        /// label.
        /// </summary>
        private TELREVEXCalibrationData _Parent;
        private IUnit _StepsUnit;
        private IUnit _MlUnit;
        private IUnit _SpeedPercUnit;
        private IUnit _DropsUnit;
        private IUnit _RpmUnit;

        /// <summary>
        /// Starts in Drops mode with 4 drops; the step and millilitre defaults only follow from the
        /// drop value once CalculateAmount runs.
        /// </summary>
        private E_SuckbackAmountType _AmountType = E_SuckbackAmountType.Drops;
        private uint _Steps = 28;
        private double _Drops = 4;
        private double _Ml = 0.02;
        private double _SpeedPerc = 0.6;
        
        #region Public Methods -------------------------------------------------
        public TELREVEXSuckBackCalibrationData(TELREVEXCalibrationData pParent)
        {
            Initialize(pParent);
        }

        public TELREVEXCalibrationData Parent
        {
            get
            {
                return _Parent;
            }
        }
               
        public E_SuckbackAmountType AmountType
        {
            get
            {
                return _AmountType;
            }
            set
            {
                // The IsXxxSetEnabled flags are computed from _AmountType, so the change is
                // announced for them too. CalculateAmount then recomputes the other two amounts
                // from the one that the new mode makes editable.
                if (_AmountType != value)
                {
                    _AmountType = value;
                       
                    OnPropertyChanged();
                    OnPropertyChanged("IsStepsSetEnabled");
                    OnPropertyChanged("IsDropsSetEnabled");
                    OnPropertyChanged("IsMlSetEnabled");
                    CalculateAmount();
                }
            }
        }                
        public uint Steps
        {
            get
            {
                return _Steps;
            }
            set
            {
                // Writes are ignored unless the mode is Steps, so a value assigned in another mode
                // is dropped and not recomputed.
                if (IsStepsSetEnabled && _Steps != value)
                {
                    _Steps = value;
                    OnPropertyChanged();
                    CalculateAmount();
                }
            }
        }

        public bool IsStepsSetEnabled
        {
            get
            {
                return _AmountType == E_SuckbackAmountType.Steps;
            }
        }

        public double Drops
        {
            get
            {
                return _Drops;
            }
            set
            {
                // Accepted only in Drops mode; otherwise the value is dropped silently.
                if (IsDropsSetEnabled && _Drops != value)
                {
                    _Drops = value;
                    OnPropertyChanged();
                    CalculateAmount();
                }
            }
        }

        public bool IsDropsSetEnabled
        {
            get
            {
                return _AmountType == E_SuckbackAmountType.Drops;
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
                // Accepted only in Ml mode; otherwise the value is dropped silently.
                if (IsMlSetEnabled && _Ml != value)
                {
                    _Ml = value;
                    OnPropertyChanged();
                    CalculateAmount();
                }
            }
        }

        public bool IsMlSetEnabled
        {
            get
            {
                return _AmountType == E_SuckbackAmountType.Ml;
            }
        }

        public double SpeedPerc
        {
            get
            {
                return _SpeedPerc;
            }
            set
            {
                // BindedSpeedPerc and SpeedRpm are derived from this value, so their change is
                // announced as well.
                if (_SpeedPerc != value)
                {
                    _SpeedPerc = value;
                    OnPropertyChanged();
                    OnPropertyChanged("BindedSpeedPerc");
                    OnPropertyChanged("SpeedRpm");
                }
            }
        }                

        public double BindedSpeedPerc
        {
            get 
            {
                return TELREVEXDefault.GetReducedSpeedPercFromSpeedPerc(SpeedPerc);
            }
            set
            {
                // The incoming value is validated first, and only the converted full percentage is
                // stored. Change notification therefore comes from the SpeedPerc setter.
                value = TELREVEXDefault.ValidatePercValue(value);
                SpeedPerc = TELREVEXDefault.GetSpeedPercFromReducedSpeedPercValue(value);
            }
        }

        public int SpeedRpm
        {
            get
            {
                return TELREVEXDefault.GetSpeedRpmFromPerc(SpeedPerc);
            }
            set
            {
                // The rpm is validated, then converted to a percentage and stored through
                // SpeedPerc, which fires the change notifications.
                value = TELREVEXDefault.ValidateRpmValue(value);
                SpeedPerc = TELREVEXDefault.GetSpeedPercFromRpm(value);
            }
        }
        
        /// <summary>
        /// Treats the field selected by _AmountType as the source and writes the other two fields
        /// directly, skipping their mode-guarded setters. A notification is raised for each field
        /// it writes. Returns false and logs the error if any exception occurs, for example when
        /// Parent or its DropCalibration is null.
        /// </summary>
        public bool CalculateAmount()
        {
            bool result = false;
            try
            {
                switch (_AmountType)
                {
                    case E_SuckbackAmountType.Steps:
                        // Example: 28 steps with 7 CalculatedSteps per drop gives 4.00 drops.
                        // Millilitres are then 4 times the per-drop Ml and are not rounded.
                        _Drops = Math.Round((double)_Steps / Parent.DropCalibration.CalculatedSteps, 2);
                        OnPropertyChanged("Drops");
                        _Ml = _Drops * Parent.DropCalibration.Ml;
                        OnPropertyChanged("Ml");
                        break;
                    case E_SuckbackAmountType.Ml:
                        // Example: 0.02 ml at 0.005 ml per drop gives 4.00 drops, and 4 × 7
                        // CalculatedSteps gives 28 steps after rounding to a whole number.
                        _Drops = Math.Round(_Ml / Parent.DropCalibration.Ml, 2);
                        OnPropertyChanged("Drops");
                        _Steps = (uint)Math.Round(_Drops * Parent.DropCalibration.CalculatedSteps, 0);
                        OnPropertyChanged("Steps");
                        break;
                    case E_SuckbackAmountType.Drops:
                        // Example: the default 4 drops at 7 CalculatedSteps per drop gives 28
                        // steps.
                        _Steps = (uint)Math.Round(_Drops * Parent.DropCalibration.CalculatedSteps, 0);
                        OnPropertyChanged("Steps");
                        _Ml = _Drops * Parent.DropCalibration.Ml;
                        OnPropertyChanged("Ml");
                        break;
                    default:
                        break;
                }
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                _Log.Error("Runtime error", ex);
            }
            return result;
        }

        public void GetDataFrom(TELREVEXSuckBackCalibrationData pSource)
        {
            try
            {
                // AmountType is copied first so that the setter guards admit only the source's
                // matching amount. The other two amounts are then recomputed locally, not copied.
                this.AmountType = pSource.AmountType;
                this.Drops = pSource.Drops;
                this.Ml = pSource.Ml;
                this.SpeedPerc = pSource.SpeedPerc;
                this.Steps = pSource.Steps;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #region Private Methods ------------------------------------------------
        private void Initialize(TELREVEXCalibrationData pParent)
        {
            try
            {
                _Parent = pParent;
                // Without BaseUnits the unit fields stay null. A null pParent throws at this line,
                // and the exception is logged after _Parent has already been set to null.
                if (pParent.BaseUnits != null)
                {
                    _StepsUnit = pParent.BaseUnits.StepsUnit;
                    _MlUnit = pParent.BaseUnits.MillilitersUnit;
                    _SpeedPercUnit = pParent.BaseUnits.PercUnit;
                    _DropsUnit = pParent.BaseUnits.DoubleDropsUnit;
                    _RpmUnit = pParent.BaseUnits.RpmUnit;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion Private Methods

        #region Public accessors -----------------------------------------------
        public IUnit StepsUnit
        {
            get
            {
                return _StepsUnit;
            }
        }

        public IUnit MlUnit
        {
            get
            {
                return _MlUnit;
            }
        }

        public IUnit SpeedPercUnit
        {
            get
            {
                return _SpeedPercUnit;
            }
        }

        public IUnit DropsUnit
        {
            get
            {
                return _DropsUnit;
            }
        }

        public IUnit RpmUnit
        {
            get
            {
                return _RpmUnit;
            }
        }
        #endregion Public accessors
        #endregion Public Methods

        #region IXElementSerializableItem --------------------------------------
        public bool FromXElement(System.Xml.Linq.XElement pArgs)
        {
            bool result = false;
            try
            {
                // A null element leaves every value unchanged and still returns true.
                if(pArgs != null)
                {
                    System.Xml.Linq.XElement baseElement = pArgs;
                    // Accepts either the element named after this class or a parent that holds it
                    // as a child.
                    if (!pArgs.Name.LocalName.Equals(this.ClassName))
                    {
                        baseElement = pArgs.Element(this.ClassName);                        
                    }
                    // The mode is set before the amounts so that only the amount matching the
                    // stored mode passes its setter guard. Parsing depends on the enum name that
                    // ToXElement writes.
                    this.AmountType = (E_SuckbackAmountType)(Enum.Parse(typeof(E_SuckbackAmountType), baseElement.Element("AmountType").Value));
                    // The explicit XElement casts throw when an element is missing. The exception
                    // is caught and gives false, but the properties assigned before it keep their
                    // new values.
                    this.Steps = (uint)baseElement.Element("Steps");
                    this.Ml = (double)baseElement.Element("Ml");
                    this.Drops = (double)baseElement.Element("Drops");
                    this.SpeedPerc = (double)baseElement.Element("SpeedPerc");
                }
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                _Log.Error("Runtime error", ex);
            }
            return result;
        }

        public System.Xml.Linq.XElement ToXElement()
        {
            System.Xml.Linq.XElement result = null;
            try
            {
                // Element names and the enum-name form of AmountType match what FromXElement reads
                // back.
                result = new System.Xml.Linq.XElement(this.ClassName,
                                                      new System.Xml.Linq.XElement("AmountType", this.AmountType),
                                                      new System.Xml.Linq.XElement("Steps", this.Steps),
                                                      new System.Xml.Linq.XElement("Ml", this.Ml),
                                                      new System.Xml.Linq.XElement("Drops", this.Drops),
                                                      new System.Xml.Linq.XElement("SpeedPerc", this.SpeedPerc));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                result = null;
            }
            return result;
        }
        #endregion IXElementSerializableItem
        #region IClipboardCopyPaste --------------------------------------------
        public bool CopyToClipboard()
        {
            bool result = false;
            try
            {
                // The label combines the formatted circuit text for the pump number with the
                // colorant code. When the canister or its association is null, the colorant code
                // part is empty.
                hClipboard.CopyObject(this, string.Format("{0}-{1}", string.Format(Resources.SuckbackDataCircuit, Parent.Parent.Settings.PumpNumber),
                                                                             (Parent.Parent.ParentCanister?.Association != null) ? 
                                                                             ((IColorantIdentification)Parent.Parent.ParentCanister.Association).ColorantCode : ""));
                result = true;
            }
            catch (Exception ex)
            {
                // Clears the clipboard so that a failed copy does not leave an earlier object
                // ready to paste.
                hClipboard.Clear();
                result = false;
                _Log.Error("Runtime error", ex);
            }
            return result;
        }

        public bool CanPaste()
        {
            bool result = false;
            try
            {
                // Pasting requires the copied object to be of this same type.
                result = (hClipboard.CopiedObject != null) && (hClipboard.CopiedObject is TELREVEXSuckBackCalibrationData);
            }
            catch (Exception ex)
            {
                result = false;
                _Log.Error("Runtime error", ex);
            }
            return result;
        }

        public bool PasteFromClipboard(bool pSave)
        {
            bool result = false;
            try
            {
                if (CanPaste())
                {
                    // Values are read from the clipboard's XElement, not copied from the object
                    // itself, so the same mode guards apply as when loading.
                    result = FromXElement(hClipboard.ToXElementResult);
                    if (result)
                    {
                        // Saving happens only when loading succeeded, and the result then reflects
                        // the outcome of Parent.Save.
                        if (pSave)
                        {
                            result = Parent.Save();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                _Log.Error("Runtime error", ex);
            }
            return result;
        }
        #endregion IClipboardCopyPaste
    }
}
