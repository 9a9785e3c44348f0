/*
 * Holds the per-speed and drop-phase settings of a gravimetric dispense calibration, each object
 * pointing back to a TELREVEXGravimetricCalibrationData parent. TELREVEXGravimetricSpeedInfo
 * stores its amounts in millilitres. Its gram views multiply by the ColorantSW found by walking
 * Parent.Parent.Parent.ParentCanister.Association, and fall back to 1 when that value is missing
 * or not positive. TELREVEXGravimetricDrops stores drop counts and waits, and turns a drop count
 * into grams through the drop calibration two parent levels up. Both classes raise change
 * notifications for the derived properties that depend on a changed value. Both read and write
 * themselves as XElements named after ClassName, using the field defaults for any missing element.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;
using syriRo.Protocol;
using hStorageManagementPCL;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Settings for one dispensing speed. Stored values are millilitres, and each ...G property
    /// converts through ColorantSW on read and divides by it on write. Each G setter delegates to
    /// the millilitre setter, so both names are notified. The speed's position in the parent's
    /// Speeds list decides its Description.
    /// </summary>
    public class TELREVEXGravimetricSpeedInfo : hSynchronizableBaseItem, INotifyPropertyChanged, IXElementSerializableItem
    {
        #region Private Properties

        /// <summary>
        /// Back reference to the owning calibration data. The ColorantSW lookup and the
        /// LastCalibrationDateTime propagation both start here, so with no parent grams equal
        /// millilitres and dates stay local.
        /// </summary>
        private TELREVEXGravimetricCalibrationData _Parent = null;
        /// <summary>
        /// MinValue marks a speed never calibrated. FromXElement leaves the current value in place
        /// when the stored date is missing or unreadable.
        /// </summary>
        private DateTime _LastCalibrationDateTime = DateTime.MinValue;
        /// <summary>
        /// These initializers are repeated as fallbacks in FromXElement, so a changed default has
        /// to be changed in both places.
        /// </summary>
        private double _SpeedPerc = 50;
        private double _TailMl = 5;

        /// <summary>
        /// Multiplier applied to TailG to obtain FullCalculatedTailG. With the defaults and
        /// ColorantSW 1 the result is 5 × 2 = 10.
        /// </summary>
        private double _TailFactor = 2;
        private double _IncreaseMinWeightMl = 0.2;
        /// <summary>
        /// The setter caps this at 255.
        /// </summary>
        private int _IncreaseMinWeightTimeOutDSec = 10;

        /// <summary>
        /// Millilitre amount for the dispense request built by
        /// GetCalibrationGravimetricDispenseDataResult; its gram form becomes that request's
        /// target.
        /// </summary>
        private double _CalibrationAmountMl = 10;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every field at its initializer and has no parent, so gram values use ColorantSW 1
        /// until Parent is set.
        /// </summary>
        public TELREVEXGravimetricSpeedInfo()
        {
            //Non fare nulla...
        }


        /// <summary>
        /// Assigns the field directly, so no Parent change notification is raised during
        /// construction.
        /// </summary>
        public TELREVEXGravimetricSpeedInfo(TELREVEXGravimetricCalibrationData pParent) : this()
        {
            _Parent = pParent;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Finds this instance's position in Parent.Speeds. Index 0 yields the low-speed resource
        /// string and index 1 the high-speed one. Any other position, a missing parent or list, or
        /// an error during lookup yields an empty string. Nothing notifies this property, so bound
        /// views see a new position only when they read it again.
        /// </summary>
        public string Description
        {
            get
            {
                string lDesc = "";
                try
                {
                    if (this.Parent?.Speeds != null)
                    {
                        int lIdx = this.Parent.Speeds.IndexOf(this);
                        if (lIdx == 0)
                        {
                            lDesc = hSharedStringsPCL.Properties.Resources.LowSpeed;
                        }
                        else if (lIdx == 1)
                        {
                            lDesc = hSharedStringsPCL.Properties.Resources.HighSpeed;
                        }
                    }
                }
                catch (Exception E)
                {
                    _Log.Error("Runtime error", E);
                }
                return lDesc;
            }
        }


        /// <summary>
        /// A new value is notified and then copied to the parent calibration, so calibrating any
        /// speed updates the parent's date. Errors in that propagation are logged and not rethrown,
        /// and the local value stays set.
        /// </summary>
        public DateTime LastCalibrationDateTime
        {
            get
            {
                return _LastCalibrationDateTime;
            }
            set
            {
                if (value != _LastCalibrationDateTime)
                {
                    _LastCalibrationDateTime = value;
                    OnPropertyChanged("LastCalibrationDateTime");
                    try
                    {
                        if (this.Parent != null)
                        {
                            this.Parent.LastCalibrationDateTime = this.LastCalibrationDateTime;
                        }
                    }
                    catch (Exception E)
                    {
                        _Log.Error("Runtime error", E);
                    }
                }
            }
        }


        /// <summary>
        /// Only Parent is notified on change. The gram values that read ColorantSW through this
        /// chain are not re-announced when the chain changes.
        /// </summary>
        public TELREVEXGravimetricCalibrationData Parent
        {
            get
            {
                return _Parent;
            }
            set
            {
                if (_Parent != value)
                {
                    _Parent = value;
                    OnPropertyChanged("Parent");
                }
            }
        }


        /// <summary>
        /// Percentuale della velocita' massima dello stepper motor, utilizzata durante l'erogazione in milliLitri
        /// </summary>
        public double SpeedPerc
        {
            get
            {
                return _SpeedPerc;
            }
            // Also notifies the two bound views, since both are computed from this stored value on
            // every read.
            set
            {
                if (_SpeedPerc != value)
                {
                    _SpeedPerc = value;
                    OnPropertyChanged("SpeedPerc");
                    OnPropertyChanged("BindedSpeedPerc");
                    OnPropertyChanged("BindedSpeedRpm");
                }
            }
        }


        /// <summary>
        /// Bound view of the speed. Reading converts SpeedPerc with
        /// GetReducedSpeedPercFromSpeedPerc. Writing first validates the value with
        /// ValidatePercValue, then converts it back and stores it through SpeedPerc, so the usual
        /// three notifications fire.
        /// </summary>
        public double BindedSpeedPerc
        {
            get
            {
                return TELREVEXDefault.GetReducedSpeedPercFromSpeedPerc(this.SpeedPerc);
            }
            set
            {
                value = TELREVEXDefault.ValidatePercValue(value);
                SpeedPerc = TELREVEXDefault.GetSpeedPercFromReducedSpeedPercValue(value);
            }
        }

        /// <summary>
        /// Same round trip as BindedSpeedPerc, but in rpm units. The value is validated by
        /// ValidateRpmValue before it is converted back to SpeedPerc.
        /// </summary>
        public int BindedSpeedRpm
        {
            get
            {
                return TELREVEXDefault.GetSpeedRpmFromPerc(this.SpeedPerc);
            }
            set
            {
                value = TELREVEXDefault.ValidateRpmValue(value);
                SpeedPerc = TELREVEXDefault.GetSpeedPercFromRpm(value);
            }
        }

        public double TailMl
        {
            get
            {
                return _TailMl;
            }
            // Notifies TailG and FullCalculatedTailG too, because both are computed from TailMl.
            set
            {
                if (_TailMl != value)
                {
                    _TailMl = value;
                    OnPropertyChanged("TailMl");
                    OnPropertyChanged("TailG");
                    OnPropertyChanged("FullCalculatedTailG");
                }
            }
        }

        /// <summary>
        /// Tail in grams: TailMl times ColorantSW, with 1 used when the lookup yields null, zero or
        /// a negative value. Example: TailMl 5 and ColorantSW 1.2 give 6. Writing 6 back divides by
        /// 1.2 and stores 5 in TailMl. Errors are logged and rethrown.
        /// </summary>
        public double TailG
        {
            get
            {
                double lRetVal = 0;
                try
                {
                    // A missing link anywhere in the chain makes the result null instead of
                    // throwing, and null leads to the fallback of 1.
                    double? lColorantSW = this.Parent?.Parent?.Parent?.ParentCanister?.Association?.ColorantSW;
                    if (lColorantSW == null || lColorantSW <= 0)
                    {
                        lColorantSW = 1;
                    }

                    lRetVal = this.TailMl * (double)lColorantSW;
                }
                catch (Exception E)
                {
                    _Log.Error("Runtime error", E);
                    throw;
                }
                return lRetVal;
            }
            set
            {
                try
                {
                    double? lColorantSW = this.Parent?.Parent?.Parent?.ParentCanister?.Association?.ColorantSW;
                    if (lColorantSW == null || lColorantSW <= 0)
                    {
                        lColorantSW = 1;
                    }
                    // Goes through TailMl so the millilitre, gram and full-tail notifications all
                    // fire. The fallback of 1 keeps this division away from zero.
                    this.TailMl = value / (double)lColorantSW;
                }
                catch (Exception E)
                {
                    _Log.Error("Runtime error", E);
                    throw;
                }
            }
        }

        public double TailFactor
        {
            get
            {
                return _TailFactor;
            }
            // Notifies FullCalculatedTailG as well, since that value is this factor times TailG.
            set
            {
                if (_TailFactor != value)
                {
                    _TailFactor = value;
                    OnPropertyChanged("TailFactor");
                    OnPropertyChanged("FullCalculatedTailG");
                }
            }
        }


        /// <summary>
        /// Read-only product of TailG and TailFactor. It has no setter of its own and is refreshed
        /// through the TailMl and TailFactor notifications.
        /// </summary>
        public double FullCalculatedTailG
        {
            get
            {
                double lRetVal = 0;
                try
                {
                    lRetVal = this.TailG * this.TailFactor;
                }
                catch (Exception E)
                {
                    _Log.Error("Runtime error", E);
                    throw;
                }
                return lRetVal;
            }
        }

        public double IncreaseMinWeightMl
        {
            get
            {
                return _IncreaseMinWeightMl;
            }
            set
            {
                if (_IncreaseMinWeightMl != value)
                {
                    _IncreaseMinWeightMl = value;
                    OnPropertyChanged("IncreaseMinWeightMl");
                    OnPropertyChanged("IncreaseMinWeightG");
                }
            }
        }


        /// <summary>
        /// Same conversion as TailG, applied to IncreaseMinWeightMl. Example: 0.2 ml with
        /// ColorantSW 1.5 gives 0.3 g, and setting 0.3 g stores 0.2 ml.
        /// </summary>
        public double IncreaseMinWeightG
        {
            get
            {
                double lRetVal = 0;
                try
                {
                    double? lColorantSW = this.Parent?.Parent?.Parent?.ParentCanister?.Association?.ColorantSW;
                    if (lColorantSW == null || lColorantSW <= 0)
                    {
                        lColorantSW = 1;
                    }

                    lRetVal = this.IncreaseMinWeightMl * (double)lColorantSW;
                }
                catch (Exception E)
                {
                    _Log.Error("Runtime error", E);
                    throw;
                }
                return lRetVal;
            }
            set
            {
                try
                {
                    double? lColorantSW = this.Parent?.Parent?.Parent?.ParentCanister?.Association?.ColorantSW;
                    if (lColorantSW == null || lColorantSW <= 0)
                    {
                        lColorantSW = 1;
                    }
                    this.IncreaseMinWeightMl = value / (double)lColorantSW;
                }
                catch (Exception E)
                {
                    _Log.Error("Runtime error", E);
                    throw;
                }
            }
        }


        public int IncreaseMinWeightTimeOutDSec
        {
            get
            {
                return _IncreaseMinWeightTimeOutDSec;
            }
            set
            {
                if (_IncreaseMinWeightTimeOutDSec != value)
                {
                    // Only the upper bound is enforced; zero and negative values are stored as
                    // given. Because the change check runs before clamping, assigning any value
                    // above 255 while 255 is stored still raises a notification.
                    if (value > 255)
                    {
                        value = 255;
                    }
                    _IncreaseMinWeightTimeOutDSec = value;
                    OnPropertyChanged("IncreaseMinWeightTimeOutDSec");
                }
            }
        }

        public double CalibrationAmountMl
        {
            get
            {
                return _CalibrationAmountMl;
            }
            set
            {
                if (_CalibrationAmountMl != value)
                {
                    _CalibrationAmountMl = value;
                    OnPropertyChanged("CalibrationAmountMl");
                    OnPropertyChanged("CalibrationAmountG");
                }
            }
        }


        /// <summary>
        /// Gram target of the calibration run: CalibrationAmountMl times ColorantSW, with a
        /// fallback of 1. Example: 10 ml at 1.3 gives 13 g. The setter divides back and stores
        /// through CalibrationAmountMl.
        /// </summary>
        public double CalibrationAmountG
        {
            get
            {
                double lRetVal = 0;
                try
                {
                    double? lColorantSW = this.Parent?.Parent?.Parent?.ParentCanister?.Association?.ColorantSW;
                    if (lColorantSW == null || lColorantSW <= 0)
                    {
                        lColorantSW = 1;
                    }

                    lRetVal = this.CalibrationAmountMl * (double)lColorantSW;
                }
                catch (Exception E)
                {
                    _Log.Error("Runtime error", E);
                    throw;
                }
                return lRetVal;
            }
            set
            {
                try
                {
                    double? lColorantSW = this.Parent?.Parent?.Parent?.ParentCanister?.Association?.ColorantSW;
                    if (lColorantSW == null || lColorantSW <= 0)
                    {
                        lColorantSW = 1;
                    }
                    this.CalibrationAmountMl = value / (double)lColorantSW;
                }
                catch (Exception E)
                {
                    _Log.Error("Runtime error", E);
                    throw;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Power-of-two order of magnitude of TailMl; the computation is in
        /// GetTailOrderOfMagnitude.
        /// </summary>
        public int GetTailOrderOfMagnitudeMl()
        {
            int lRetVal = 0;
            try
            {
                lRetVal = GetTailOrderOfMagnitude(false);
            }
            catch (Exception E)
            {
                _Log.Error("Runtime error", E);
                throw;
            }
            return lRetVal;
        }


        /// <summary>
        /// Same measure taken on TailG, so unlike the millilitre version it changes with
        /// ColorantSW.
        /// </summary>
        public int GetTailOrderOfMagnitudeG()
        {
            int lRetVal = 0;
            try
            {
                lRetVal = GetTailOrderOfMagnitude(true);
            }
            catch (Exception E)
            {
                _Log.Error("Runtime error", E);
                throw;
            }
            return lRetVal;
        }


        /// <summary>
        /// Returns the smallest exponent, starting from -1, whose power of two is at least the tail
        /// value. Example: TailMl 5 checks 0.5, 1, 2 and 4, then stops at 8 and returns 3. A value
        /// of exactly 4 returns 2. Anything up to 0.5, including zero or a negative value, returns
        /// -1.
        /// </summary>
        public int GetTailOrderOfMagnitude(bool pByWeight)
        {
            int lRetVal = 0;
            try
            {
                int lIdx = -1;
                double lToConsider = 0;

                if (pByWeight)
                {
                    lToConsider = this.TailG;
                }
                else
                {
                    lToConsider = this.TailMl;
                }

                bool lFounded = false;

                while (!lFounded)
                {
                    // The comparison is inclusive, so a value equal to a power of two gets that
                    // power's exponent and not the next one.
                    if (lToConsider <= System.Math.Pow(2, lIdx))
                    {
                        lFounded = true;
                    }
                    else
                    {
                        lIdx++;
                    }
                }

                lRetVal = lIdx;

            }
            catch (Exception E)
            {
                _Log.Error("Runtime error", E);
                throw;
            }
            return lRetVal;
        }


        /// <summary>
        /// Builds a dispense request for a single calibration run at this speed. The target is
        /// CalibrationAmountG, and both the high-speed and low-speed slots get clones of this
        /// object. The drop phase uses this SpeedPerc, with DropsSteps and DropsWaitingTimeDSec set
        /// to 1. The request is marked primary and links back to the parent calibration.
        /// </summary>
        public TELREVEXGetGravimetricDispenseDataResult GetCalibrationGravimetricDispenseDataResult()
        {
            TELREVEXGetGravimetricDispenseDataResult lRetVal = null;
            try
            {
                lRetVal
                    = new TELREVEXGetGravimetricDispenseDataResult()
                    {
                        ParentCalibration = this.Parent,
                        TargetG = this.CalibrationAmountG,
                        HighSpeedInfo = this.Clone() as TELREVEXGravimetricSpeedInfo,
                        LowSpeedInfo = this.Clone() as TELREVEXGravimetricSpeedInfo,
                        DropsSpeedPerc = this.SpeedPerc,
                        DropsSteps = 1,
                        DropsWaitingTimeDSec = 1,
                        IsPrimary = true
                    };

                // Start drops, tolerance and steady-weight start all equal the target, both ramps
                // are zero, and the start mode is low speed. Example: 10 ml at ColorantSW 1.5 sets
                // all four gram values to 15.
                lRetVal.StartDropsG = lRetVal.TargetG;
                lRetVal.StartMode = E_GravimetricDispenseStartMode.LowSpeed;
                lRetVal.StartRampG = 0;
                lRetVal.StopRampG = 0;
                lRetVal.ToleratedG = lRetVal.TargetG;
                lRetVal.StartWaitForSteadyWeightG = lRetVal.TargetG;

            }
            catch (Exception E)
            {
                _Log.Error("Runtime error", E);
                throw;
            }
            return lRetVal;
        }


        #endregion

        #region IXElementSerializableItem

        /// <summary>
        /// Reads the settings through their property setters, so every change raises its
        /// notifications and the date also reaches the parent. Returns true on success or on null
        /// input, and false after logging any error.
        /// </summary>
        public bool FromXElement(XElement pArgs)
        {
            bool lRetVal = false;
            try
            {
                if (pArgs != null)
                {
                    XElement lArgs = pArgs;
                    // Accepts either the element named ClassName or a container holding it. If
                    // neither matches, lArgs is null, the next Element call throws, and the method
                    // logs the error and returns false.
                    if (!pArgs.Name.LocalName.Equals(this.ClassName))
                    {
                        lArgs = pArgs.Element(this.ClassName);
                    }

                    // A missing element falls back to the same default as the field initializer.
                    // An element whose text is not a number throws: the properties assigned before
                    // it stay changed, and the method returns false.
                    this.SpeedPerc = lArgs.Element("SpeedPerc") != null ? (double)lArgs.Element("SpeedPerc") : 50;
                    // Caps the bound speed view at 100. The BindedSpeedPerc setter validates the
                    // value and converts it back into SpeedPerc.
                    if (this.BindedSpeedPerc > 100)
                    {
                        this.BindedSpeedPerc = 100;
                    }
                    this.TailMl = lArgs.Element("TailMl") != null ? (double)lArgs.Element("TailMl") : 5;
                    this.TailFactor = lArgs.Element("TailFactor") != null ? (double)lArgs.Element("TailFactor") : 2;
                    this.IncreaseMinWeightMl = lArgs.Element("IncreaseMinWeightMl") != null ? (double)lArgs.Element("IncreaseMinWeightMl") : 0.2;
                    this.IncreaseMinWeightTimeOutDSec = lArgs.Element("IncreaseMinWeightTimeOutDSec") != null ? (int)lArgs.Element("IncreaseMinWeightTimeOutDSec") : 10;

                    this.CalibrationAmountMl = lArgs.Element("CalibrationAmountMl") != null ? (double)lArgs.Element("CalibrationAmountMl") : 10;

                    try
                    {
                        // A missing element makes the DateTime cast throw, and so does unreadable
                        // text. The empty catch keeps the current date in both cases instead of
                        // failing the whole read.
                        this.LastCalibrationDateTime = (DateTime)lArgs.Element("LastCalibrationDateTime");
                    }
                    catch
                    {

                    }
                }
                // Also reached when pArgs is null, so a null input reports success without
                // changing anything.
                lRetVal = true;
            }
            catch (Exception E)
            {
                lRetVal = false;
                _Log.Error("Runtime error", E);
            }
            return lRetVal;
        }

        /// <summary>
        /// Writes the same element names that FromXElement reads, under an element named ClassName.
        /// The date is written in XML date format, which the DateTime cast reads back. Any error is
        /// logged and null is returned.
        /// </summary>
        public XElement ToXElement()
        {
            XElement lRetVal = null;
            try
            {
                lRetVal = new XElement(this.ClassName, new XElement("LastCalibrationDateTime", this.LastCalibrationDateTime)
                                                        , new XElement("SpeedPerc", this.SpeedPerc)
                                                        , new XElement("TailMl", this.TailMl)
                                                        , new XElement("TailFactor", this.TailFactor)
                                                        , new XElement("IncreaseMinWeightMl", this.IncreaseMinWeightMl)
                                                        , new XElement("IncreaseMinWeightTimeOutDSec", this.IncreaseMinWeightTimeOutDSec)
                                                        , new XElement("CalibrationAmountMl", this.CalibrationAmountMl)
                                                       );
            }
            catch (Exception E)
            {
                _Log.Error("Runtime error", E);
                lRetVal = null;
            }
            return lRetVal;
        }

        #endregion

        #region Object

        /// <summary>
        /// Formats values with two decimals. The gram values come from the ColorantSW lookup, so an
        /// error rethrown there also escapes from ToString.
        /// </summary>
        public override string ToString()
        {
            return string.Format("SpeedPerc={0:f2}, TailMl={1:f2}, TailG={2:f2}, TailFactor={3:f2}, FullCalculatedTailG={4:f2}"
                                              , this.SpeedPerc
                                              , this.TailMl
                                              , this.TailG
                                              , this.TailFactor
                                              , this.FullCalculatedTailG
                                );
        }

        #endregion
    }


    /// <summary>
    /// Settings for the drop-dispensing phase of a gravimetric calibration: speed, wait range, drop
    /// counts and a selection factor. The setters store these values without range checks. The only
    /// derived value, WaitForSteadyWeightG, converts a drop count to grams using the drop
    /// calibration on the parent's parent.
    /// </summary>
    public class TELREVEXGravimetricDrops : hSynchronizableBaseItem, INotifyPropertyChanged, IXElementSerializableItem
    {

        #region Private Properties

        /// <summary>
        /// Back reference used only by DropInfo; with no parent, WaitForSteadyWeightG is 0.
        /// </summary>
        private TELREVEXGravimetricCalibrationData _Parent = null;
        /// <summary>
        /// Default of 1, far below the speed-info default of 50. FromXElement uses the same
        /// fallbacks as these initializers.
        /// </summary>
        private double _SpeedPerc = 1;
        /// <summary>
        /// The setters store any value, so this pair is not kept in order here.
        /// </summary>
        private int _MinWaitingTimeDSec = 2;
        private int _MaxWaitingTimeDSec = 10;
        private double _MaxDrops = 3;
        private double _MinDrops = 0.5;
        private double _MinMaxSelectionFactor = 2;
        /// <summary>
        /// Drop count that WaitForSteadyWeightG converts to grams.
        /// </summary>
        private double _WaitForSteadyWeightDrops = 3;


        #endregion

        #region Constructors

        /// <summary>
        /// Leaves all fields at their initializers with no parent, so DropInfo is null and
        /// WaitForSteadyWeightG reads 0.
        /// </summary>
        public TELREVEXGravimetricDrops()
        {
            //Non fare nulla...
        }


        /// <summary>
        /// Assigns the field directly, so no Parent notification is raised here.
        /// </summary>
        public TELREVEXGravimetricDrops(TELREVEXGravimetricCalibrationData pParent) : this()
        {
            _Parent = pParent;
        }

        #endregion

        #region Public Properties
        public TELREVEXGravimetricCalibrationData Parent
        {
            get
            {
                return _Parent;
            }
            set
            {
                if (_Parent != value)
                {
                    _Parent = value;
                    OnPropertyChanged("Parent");
                }
            }
        }


        /// <summary>
        /// Percentuale della velocita' massima dello stepper motor utilizzata per il calcolo delle gocce (la velocita' non ha un effetto importante sulla precisione del calcolo della goccia)
        /// </summary>
        public double SpeedPerc
        {
            get
            {
                return _SpeedPerc;
            }
            // Also notifies the two bound views computed from this stored value.
            set
            {
                if (_SpeedPerc != value)
                {
                    _SpeedPerc = value;
                    OnPropertyChanged("SpeedPerc");
                    OnPropertyChanged("BindedSpeedPerc");
                    OnPropertyChanged("BindedSpeedRpm");
                }
            }
        }

        /// <summary>
        /// Same bound-view conversion as in the speed settings: read through
        /// GetReducedSpeedPercFromSpeedPerc, written back after validation.
        /// </summary>
        public double BindedSpeedPerc
        {
            get
            {
                return TELREVEXDefault.GetReducedSpeedPercFromSpeedPerc(this.SpeedPerc);
            }
            set
            {
                value = TELREVEXDefault.ValidatePercValue(value);
                SpeedPerc = TELREVEXDefault.GetSpeedPercFromReducedSpeedPercValue(value);
            }
        }

        /// <summary>
        /// Rpm form of SpeedPerc, validated by ValidateRpmValue before conversion back.
        /// </summary>
        public int BindedSpeedRpm
        {
            get
            {
                return TELREVEXDefault.GetSpeedRpmFromPerc(this.SpeedPerc);
            }
            set
            {
                value = TELREVEXDefault.ValidateRpmValue(value);
                SpeedPerc = TELREVEXDefault.GetSpeedPercFromRpm(value);
            }
        }

        public int MinWaitingTimeDSec
        {
            get
            {
                return _MinWaitingTimeDSec;
            }
            set
            {
                if (_MinWaitingTimeDSec != value)
                {
                    _MinWaitingTimeDSec = value;
                    OnPropertyChanged("MinWaitingTimeDSec");
                }
            }
        }


        public int MaxWaitingTimeDSec
        {
            get
            {
                return _MaxWaitingTimeDSec;
            }
            set
            {
                if (_MaxWaitingTimeDSec != value)
                {
                    _MaxWaitingTimeDSec = value;
                    OnPropertyChanged("MaxWaitingTimeDSec");
                }
            }
        }


        public double MaxDrops
        {
            get
            {
                return _MaxDrops;
            }
            set
            {
                if (_MaxDrops != value)
                {
                    _MaxDrops = value;
                    OnPropertyChanged("MaxDrops");
                }
            }
        }


        public double MinDrops
        {
            get
            {
                return _MinDrops;
            }
            set
            {
                if (_MinDrops != value)
                {
                    _MinDrops = value;
                    OnPropertyChanged("MinDrops");
                }
            }
        }


        public double MinMaxSelectionFactor
        {
            get
            {
                return _MinMaxSelectionFactor;
            }
            set
            {
                if (_MinMaxSelectionFactor != value)
                {
                    _MinMaxSelectionFactor = value;
                    OnPropertyChanged("MinMaxSelectionFactor");
                }
            }
        }


        public double WaitForSteadyWeightDrops
        {
            get
            {
                return _WaitForSteadyWeightDrops;
            }
            set
            {
                // Also notifies WaitForSteadyWeightG, the gram value derived from this count.
                if (_WaitForSteadyWeightDrops != value)
                {
                    _WaitForSteadyWeightDrops = value;
                    OnPropertyChanged("WaitForSteadyWeightDrops");
                    OnPropertyChanged("WaitForSteadyWeightG");
                }
            }
        }


        /// <summary>
        /// WaitForSteadyWeightDrops times the grams per drop from DropInfo, or 0 when there is no
        /// drop calibration or it yields no G. Example: 3 drops at 0.05 g each give 0.15 g. Changes
        /// to the drop calibration itself raise no notification here.
        /// </summary>
        public double WaitForSteadyWeightG
        {
            get
            {
                try
                {
                    double? lRetVal = DropInfo?.G;
                    if (lRetVal != null)
                    {
                        return this.WaitForSteadyWeightDrops * (double)lRetVal;
                    }

                    return 0;
                }
                catch (Exception E)
                {
                    _Log.Error("Runtime error", E);
                    throw;
                }
            }
        }


        /// <summary>
        /// Drop calibration of the grandparent. It is null when Parent or the parent's Parent is
        /// missing, and it is looked up again on every read.
        /// </summary>
        public TELREVEXVolumetricDropCalibration DropInfo
        {
            get
            {
                return this.Parent?.Parent?.DropCalibration;
            }
        }

        #endregion


        #region IXElementSerializableItem

        /// <summary>
        /// Same lookup as the speed settings: either the element itself or a child named ClassName,
        /// with defaults for missing values. A bad value, or no matching element, leaves a partial
        /// update and returns false. A null input returns true with no change.
        /// </summary>
        public bool FromXElement(XElement pArgs)
        {
            bool lRetVal = false;
            try
            {
                if (pArgs != null)
                {
                    XElement lArgs = pArgs;
                    if (!pArgs.Name.LocalName.Equals(this.ClassName))
                    {
                        lArgs = pArgs.Element(this.ClassName);
                    }

                    this.SpeedPerc = lArgs.Element("SpeedPerc") != null ? (double)lArgs.Element("SpeedPerc") : 1;
                    this.MinWaitingTimeDSec = lArgs.Element("MinWaitingTimeDSec") != null ? (int)lArgs.Element("MinWaitingTimeDSec") : 2;
                    this.MaxWaitingTimeDSec = lArgs.Element("MaxWaitingTimeDSec") != null ? (int)lArgs.Element("MaxWaitingTimeDSec") : 10;
                    this.MaxDrops = lArgs.Element("MaxDrops") != null ? (double)lArgs.Element("MaxDrops") : 3;
                    this.MinDrops = lArgs.Element("MinDrops") != null ? (double)lArgs.Element("MinDrops") : 0.5;
                    this.MinMaxSelectionFactor = lArgs.Element("MinMaxSelectionFactor") != null ? (double)lArgs.Element("MinMaxSelectionFactor") : 2;
                    this.WaitForSteadyWeightDrops = lArgs.Element("WaitForSteadyWeightDrops") != null ? (double)lArgs.Element("WaitForSteadyWeightDrops") : 3;
                }
                lRetVal = true;
            }
            catch (Exception E)
            {
                lRetVal = false;
                _Log.Error("Runtime error", E);
            }
            return lRetVal;
        }

        /// <summary>
        /// Mirrors the element names read by FromXElement. Returns null after logging on failure.
        /// </summary>
        public XElement ToXElement()
        {
            XElement lRetVal = null;
            try
            {
                lRetVal = new XElement(this.ClassName, new XElement("SpeedPerc", this.SpeedPerc)
                                                        , new XElement("MinWaitingTimeDSec", this.MinWaitingTimeDSec)
                                                        , new XElement("MaxWaitingTimeDSec", this.MaxWaitingTimeDSec)
                                                        , new XElement("MaxDrops", this.MaxDrops)
                                                        , new XElement("MinDrops", this.MinDrops)
                                                        , new XElement("MinMaxSelectionFactor", this.MinMaxSelectionFactor)
                                                        , new XElement("WaitForSteadyWeightDrops", this.WaitForSteadyWeightDrops)
                                                       );
            }
            catch (Exception E)
            {
                _Log.Error("Runtime error", E);
                lRetVal = null;
            }
            return lRetVal;
        }

        #endregion

    }
}
