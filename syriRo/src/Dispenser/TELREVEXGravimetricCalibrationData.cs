/*
 * Stores one gravimetric calibration: a minimum and a maximum speed calibration point, drop
 * settings and forbidden speed ranges. From these it builds a dispensing plan for a target weight.
 * GetGravimetricDispensingData reads the accepted window from the tolerance and picks a start mode
 * by comparing the target with the tails at min speed, at the stop ramp and at max speed. For
 * ramped starts it calls GetIntermediateSpeedInfoBySpeed to interpolate between the two points.
 * StopRampAtMinSpeedInfo is rebuilt from MinSpeed on every access. FromXElement and ToXElement
 * share one element layout, which the clipboard methods reuse.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using hStorageManagementPCL;
using velveVex;
using hUnitConverter;
using hDispenserInterfaces;



namespace syriRo.Dispenser
{
    /// <summary>
    /// Child item of a TELREVEXCalibrationData. Drops, MinSpeed, MaxSpeed and the forbidden ranges
    /// are registered as its children in Initialize, and status changes are pushed up to the
    /// parent.
    /// </summary>
    public class TELREVEXGravimetricCalibrationData : hSynchronizableBaseItem, IXElementSerializableItem,  IClipboardCopyPaste
    {
        #region Enumerations
        /// <summary>
        /// Selects how GetIntermediateSpeedInfoBySpeed builds a speed point for an arbitrary speed
        /// percentage.
        /// </summary>
        public enum E_InterpolationMode
        {
            /// <summary>
            /// Interpolates the tail between the stop-ramp point and MaxSpeed, and derives the tail
            /// factor from the interpolated full tail.
            /// </summary>
            InRampFullMode,
            /// <summary>
            /// Same interpolation as InRampFullMode, but anchored at MinSpeed instead of the
            /// stop-ramp point.
            /// </summary>
            FullCalculatedTailMode,
            /// <summary>
            /// Interpolates only the tail by speed, with a tail factor of 1, plus the minimum
            /// weight increase by target weight.
            /// </summary>
            TailOnlyMode,
            /// <summary>
            /// Clones MaxSpeed and scales its tail volume and timeout in proportion to the
            /// requested speed.
            /// </summary>
            MaxSpeedOnlyMode,
            /// <summary>
            /// Clones the stop-ramp point and scales its tail volume in proportion to the requested
            /// speed.
            /// </summary>
            StopRampMode,
            /// <summary>
            /// Clones MinSpeed and scales its tail volume; it is also the fallback for any value
            /// not matched above.
            /// </summary>
            MinSpeedOnlyMode,
        }

        #endregion

        #region Properties

        /// <summary>
        /// Owning calibration. It supplies BaseUnits and Save(), and it receives the date and
        /// status updates.
        /// </summary>
        private TELREVEXCalibrationData _Parent;

        /// <summary>
        /// Holds exactly the two instances created in Initialize, MinSpeed first. Assigning
        /// MinSpeed or MaxSpeed later does not update this list.
        /// </summary>
        private List<TELREVEXGravimetricSpeedInfo> _Speeds;

        /// <summary>
        /// Speed percentages the ramp must avoid; consulted only when an InRamp start speed is
        /// computed.
        /// </summary>
        private ForbiddenDoubleValueRanges _ForbiddenSpeedRanges ;

        /// <summary>
        /// MinValue marks a calibration that has never run until FromXElement or the setter assigns
        /// a real time.
        /// </summary>
        private DateTime _LastCalibrationDateTime = DateTime.MinValue;
        private E_CalibrationSessionOperationStatus _CalibrationSessionOperationStatus;

        private TELREVEXGravimetricDrops _Drops;

        private TELREVEXGravimetricSpeedInfo _MaxSpeed;

        private TELREVEXGravimetricSpeedInfo _MinSpeed;
        /// <summary>
        /// Raw stored factor; the public getter never returns less than MinSpeed.TailFactor.
        /// </summary>
        private double _StopRampTailFactor = 2d;

        /// <summary>
        /// The unit fields are filled once in InitializeUnits from the parent's BaseUnits, so they
        /// stay unset while there is no parent.
        /// </summary>
        private IUnit _MillilitersUnit;
        private IUnit _PercUnit;
        private IUnit _RpmUnit;
        private IUnit _GramsUnit;
        private IUnit _DoubleUnit;
        private IUnit _DSecUnit;
        private IUnit _DropsUnit;

        public ForbiddenDoubleValueRanges ForbiddenSpeedRanges
        {
            get { return this._ForbiddenSpeedRanges; }
        }

        /// <summary>
        /// Setting a new time raises change notifications for this property and for the tooltip
        /// that shows it, then copies the time to the parent.
        /// </summary>
        public DateTime LastCalibrationDateTime
        {
            get { return this._LastCalibrationDateTime; }

            set
            {
                // An unchanged value returns at once, so the parent is not touched.
                if (value!= this._LastCalibrationDateTime)
                {
                    this._LastCalibrationDateTime = value;
                    this.OnPropertyChanged("LastCalibrationDateTime");
                    this.OnPropertyChanged("LastOperationTooltip");

                    try
                    {
                        if (this._Parent != null)
                        {
                            this._Parent.LastCalibrationDateTime = this._LastCalibrationDateTime;
                        }
                    }
                    catch (Exception e)
                    {
                        _Log.Error("Runtime error",e);
                    }
                }
            }
        }
            


        /// <summary>
        /// The status drives LastOperationTooltip, and
        /// ChangeStatusToModifiedRequiredForThisProperty excludes it from marking the data
        /// modified.
        /// </summary>
        public E_CalibrationSessionOperationStatus CalibrationSessionOperationStatus
        {
            get { return this._CalibrationSessionOperationStatus; }
            set
            {
                if (value != this._CalibrationSessionOperationStatus)
                {
                    this._CalibrationSessionOperationStatus = value;
                    this.OnPropertyChanged("CalibrationSessionOperationStatus");
                    this.OnPropertyChanged("LastOperationTooltip");
                }
                // Sits outside the equality check, so every assignment sets the parent to
                // WorkInProgress, even one that repeats the current status.
                try
                {
                    if (this._Parent != null)
                    {
                        this._Parent.CurrentStatus = E_CalibrationDataStatus.WorkInProgress;
                    }
                }
                catch (Exception e)
                {
        
                    _Log.Error("Runtime error",e);
                }
            }
        }
            
        /// <summary>
        /// Text built from the current status: Modified, Calibrated with its date and time on a
        /// separate line, or failed. Undefined and any other status give an empty string.
        /// </summary>
        public string LastOperationTooltip
        {
            get
            {
                string rResult = "";
                try
                {
                    switch(this.CalibrationSessionOperationStatus)
                    {
                        case E_CalibrationSessionOperationStatus.Modified:
                             rResult = hSharedStringsPCL.Properties.Resources.DataModified;
                            break;
                        case E_CalibrationSessionOperationStatus.Calibrated:
                            rResult = string.Format("{0}\r\n{1}", this.LastCalibrationDateTime, hSharedStringsPCL.Properties.Resources.CalibrationCompleted);
                            break;
                        case E_CalibrationSessionOperationStatus.LastCalibrationFailed:
                            rResult = hSharedStringsPCL.Properties.Resources.CalibrationFailed;
                            break;
                        case E_CalibrationSessionOperationStatus.Undefined:
                        default:
                            break;
                    
                    }
                }
                catch (Exception e)
                {
                    _Log.Error("Runtime error",e);
                }
                return rResult;
            }
        }
        
        public TELREVEXGravimetricDrops Drops
        {
            get { return this._Drops; }
            set
            {
                if (this._Drops != value)
                {
                    this._Drops = value;
                    this.OnPropertyChanged("Drops");
                }
            }
        }
            
        /// <summary>
        /// Only code in the same assembly can re-parent the item; changing it does not re-run
        /// InitializeUnits.
        /// </summary>
        public TELREVEXCalibrationData Parent
        {
            get { return this._Parent; }
            internal set
            {
                if (this._Parent != value)
                {
                    this._Parent = value;
                    this.OnPropertyChanged("Parent");
                }
            }
        }
            
        /// <summary>
        /// The setter replaces only the field and raises a notification; the Speeds list and the
        /// registered child keep the earlier instance.
        /// </summary>
        public TELREVEXGravimetricSpeedInfo MaxSpeed
        {
            get { return this._MaxSpeed; }
            set
            {
                if (this._MaxSpeed != value)
                {
                    this._MaxSpeed = value;
                    this.OnPropertyChanged("MaxSpeed");
                }
            }
        }
            
        public TELREVEXGravimetricSpeedInfo MinSpeed
        {
            get { return this._MinSpeed; }
            set
            {
                if (this._MinSpeed != value)
                {
                    this._MinSpeed = value;
                    this.OnPropertyChanged("MinSpeed");
                }
            }
        }
            
        public  List<TELREVEXGravimetricSpeedInfo> Speeds
        {
            get { return this._Speeds; }
        }

        /// <summary>
        /// Returns the larger of the stored factor and MinSpeed.TailFactor. With the defaults, 2
        /// and 1.5, it returns 2. A stored 1.2 would also yield 1.5, and ToXElement saves this
        /// effective value.
        /// </summary>
        public double StopRampTailFactor
        {get { return Math.Max(this._StopRampTailFactor, this.MinSpeed.TailFactor); }
            set
            {
                if (this._StopRampTailFactor != value)
                {
                    this._StopRampTailFactor = value;
                    this.OnPropertyChanged("StopRampTailFactor");
                }
            }
        }

        /// <summary>
        /// Each read builds a new point at MinSpeed's speed and tail volume but with
        /// StopRampTailFactor. Changes made to a returned instance are therefore lost on the next
        /// read.
        /// </summary>
        public TELREVEXGravimetricSpeedInfo StopRampAtMinSpeedInfo
        {
            get
            {
                try
                {
                    TELREVEXGravimetricSpeedInfo rtmpTailStopRampInfo = new TELREVEXGravimetricSpeedInfo(this)
                    {
                        SpeedPerc = this.MinSpeed.SpeedPerc,
                        TailMl = this.MinSpeed.TailMl,
                        TailFactor = this.StopRampTailFactor,
                    };
                    return rtmpTailStopRampInfo;
                }
                catch (Exception e)
                {
                    _Log.Error("Runtime error",e);
                    throw;
                }
            }
        }
        
        public IUnit MillilitersUnit
        {
            get { return _MillilitersUnit; }
        }
            
        public IUnit PercUnit
        {
            get { return _PercUnit; }
        }
            
        public IUnit RpmUnit
        {
            get { return _RpmUnit; }
        }

        public IUnit GramsUnit
        {
            get { return _GramsUnit; }
        }

        public IUnit DoubleUnit
        {
            get { return _DoubleUnit; }
        }
            
        public IUnit DSecUnit
        {
            get { return _DSecUnit; }
        }
            
        public IUnit DropsUnit
        {
            get { return _DropsUnit; }
        }

      

        #endregion

        #region Construction

        public TELREVEXGravimetricCalibrationData()
            : this(null)
        {
            
        }

        public TELREVEXGravimetricCalibrationData(TELREVEXCalibrationData pParent)
        {
            this.Initialize(pParent);
        }

        #endregion


        #region Functions

        /// <summary>
        /// Uses a target weight of 0, which matters only in TailOnlyMode.
        /// </summary>
        public TELREVEXGravimetricSpeedInfo GetIntermediateSpeedInfoBySpeed(double pSpeedPerc, E_InterpolationMode pMode)
        {
            return GetIntermediateSpeedInfoBySpeed(pSpeedPerc, pMode,0);
        }

        
        /// <summary>
        /// Returns a new point for pSpeedPerc and never modifies MinSpeed or MaxSpeed, because the
        /// clone modes copy before writing. Any exception is logged and rethrown to the caller.
        /// </summary>
        public TELREVEXGravimetricSpeedInfo GetIntermediateSpeedInfoBySpeed(double pSpeedPerc, E_InterpolationMode pMode, double pTargetG)
        {
            try
            {
                TELREVEXGravimetricSpeedInfo rtmpResult = null;

                switch (pMode)
                {
                    case E_InterpolationMode.InRampFullMode:
                        
                         rtmpResult = new TELREVEXGravimetricSpeedInfo(this)
                         {
                            SpeedPerc = pSpeedPerc,
                            IncreaseMinWeightMl = this.MinSpeed.IncreaseMinWeightMl,
                            IncreaseMinWeightTimeOutDSec = this.MinSpeed.IncreaseMinWeightTimeOutDSec
                         };

                        TELREVEXGravimetricSpeedInfo rtmpTailStopRampInfo = this.StopRampAtMinSpeedInfo;
                        // Linear interpolation between the stop-ramp point and MaxSpeed. With the
                        // stop ramp at 1% and MaxSpeed at 60%, a speed of 30.5 gives a fraction of
                        // 29.5/59 = 0.5, so the tail lies halfway. Equal speeds make the double
                        // divisor zero, which gives Infinity or NaN rather than an exception.
                        rtmpResult.TailG = rtmpTailStopRampInfo.TailG + (this.MaxSpeed.TailG - rtmpTailStopRampInfo.TailG) * (pSpeedPerc - rtmpTailStopRampInfo.SpeedPerc) / (this.MaxSpeed.SpeedPerc - rtmpTailStopRampInfo.SpeedPerc);
                        double rexactTail = rtmpTailStopRampInfo.FullCalculatedTailG + (this.MaxSpeed.FullCalculatedTailG - rtmpTailStopRampInfo.FullCalculatedTailG) * (pSpeedPerc - rtmpTailStopRampInfo.SpeedPerc) / (this.MaxSpeed.SpeedPerc - rtmpTailStopRampInfo.SpeedPerc);
                        // The tail factor is the ratio of the interpolated full tail to the
                        // interpolated tail, because the two are interpolated separately.
                        rtmpResult.TailFactor = rexactTail / rtmpResult.TailG;
                        break;
                    case E_InterpolationMode.FullCalculatedTailMode:
                        
                         rtmpResult = new TELREVEXGravimetricSpeedInfo(this)
                         {
                            SpeedPerc = pSpeedPerc,
                            IncreaseMinWeightMl = this.MinSpeed.IncreaseMinWeightMl,
                            IncreaseMinWeightTimeOutDSec = this.MinSpeed.IncreaseMinWeightTimeOutDSec
                         };
                        // Uses the same linear formula as InRampFullMode, but between MinSpeed and
                        // MaxSpeed.
                        rtmpResult.TailG = this.MinSpeed.TailG + (this.MaxSpeed.TailG - this.MinSpeed.TailG) * (pSpeedPerc - this.MinSpeed.SpeedPerc) / (this.MaxSpeed.SpeedPerc - this.MinSpeed.SpeedPerc);
                        double rexactTail2 = this.MinSpeed.FullCalculatedTailG + (this.MaxSpeed.FullCalculatedTailG - this.MinSpeed.FullCalculatedTailG) * (pSpeedPerc - this.MinSpeed.SpeedPerc) / (this.MaxSpeed.SpeedPerc - this.MinSpeed.SpeedPerc);
                        rtmpResult.TailFactor = rexactTail2 / rtmpResult.TailG;
                        break;
                    case E_InterpolationMode.TailOnlyMode:
                        
                         rtmpResult = new TELREVEXGravimetricSpeedInfo(this)
                         {
                            SpeedPerc = pSpeedPerc,
                            IncreaseMinWeightTimeOutDSec = this.MinSpeed.IncreaseMinWeightTimeOutDSec
                         };
                        // The tail is interpolated by speed. The tail factor is fixed at 1, so
                        // this point carries no extra tail allowance.
                        rtmpResult.TailG = this.MinSpeed.TailG + (this.MaxSpeed.TailG - this.MinSpeed.TailG) * (pSpeedPerc - this.MinSpeed.SpeedPerc) / (this.MaxSpeed.SpeedPerc - this.MinSpeed.SpeedPerc);
                         rtmpResult.TailFactor =1;
                        
                        // Interpolated by target weight between the two calibration amounts, not
                        // by speed. A target halfway between them gives the mean of the two
                        // minimum weight increases.
                        rtmpResult.IncreaseMinWeightG = this.MinSpeed.IncreaseMinWeightG + (this.MaxSpeed.IncreaseMinWeightG - this.MinSpeed.IncreaseMinWeightG) * (pTargetG - this.MinSpeed.CalibrationAmountG) / (this.MaxSpeed.CalibrationAmountG - this.MinSpeed.CalibrationAmountG);
                        break;
                    case E_InterpolationMode.MaxSpeedOnlyMode:
                         rtmpResult = (TELREVEXGravimetricSpeedInfo)this.MaxSpeed.Clone();
                        // Proportional scaling. With the defaults, a 3 ml tail at 60% gives 1.5 ml
                        // at 30%.
                        rtmpResult.TailMl = (this.MaxSpeed.TailMl * pSpeedPerc) / this.MaxSpeed.SpeedPerc;
                        // The timeout is scaled the same way and then truncated to int. With the
                        // default of 30 at 60%, a speed of 45 gives 22.5, which becomes 22.
                        rtmpResult.IncreaseMinWeightTimeOutDSec = (int)((this.MaxSpeed.IncreaseMinWeightTimeOutDSec * pSpeedPerc) / this.MaxSpeed.SpeedPerc);
                        rtmpResult.IncreaseMinWeightMl = this.MaxSpeed.IncreaseMinWeightMl;
                        rtmpResult.SpeedPerc = pSpeedPerc;
                        break;
                    case E_InterpolationMode.StopRampMode:
                         rtmpResult = (TELREVEXGravimetricSpeedInfo)this.StopRampAtMinSpeedInfo.Clone();
                        rtmpResult.IncreaseMinWeightTimeOutDSec = this.MinSpeed.IncreaseMinWeightTimeOutDSec;
                        rtmpResult.IncreaseMinWeightMl = this.MinSpeed.IncreaseMinWeightMl;
                        // Each access to StopRampAtMinSpeedInfo builds a fresh point, so the clone
                        // and these reads are separate objects with equal values.
                        rtmpResult.TailMl = (this.StopRampAtMinSpeedInfo.TailMl * pSpeedPerc) / this.StopRampAtMinSpeedInfo.SpeedPerc;
                        rtmpResult.SpeedPerc = pSpeedPerc;
                        break;
                    case E_InterpolationMode.MinSpeedOnlyMode:
                    default:
                         rtmpResult = (TELREVEXGravimetricSpeedInfo)this.MinSpeed.Clone();
                        rtmpResult.IncreaseMinWeightTimeOutDSec = this.MinSpeed.IncreaseMinWeightTimeOutDSec;
                        rtmpResult.IncreaseMinWeightMl = this.MinSpeed.IncreaseMinWeightMl;
                        // Scaling uses MinSpeed's own speed as the divisor, so a MinSpeed speed of
                        // 0 gives Infinity or NaN.
                        rtmpResult.TailMl = (this.MinSpeed.TailMl * pSpeedPerc) / this.MinSpeed.SpeedPerc;
                        rtmpResult.SpeedPerc = pSpeedPerc;
                        break;
                }
                return rtmpResult;

            }
            catch (Exception e)
            {
                _Log.Error("Runtime error",e);
                throw;
            }

        }

        /// <summary>
        /// Builds the dispensing plan for pTargetG. It chooses a start mode (Drops, LowSpeed,
        /// InRamp or HighSpeed) and sets the weights at which the ramp starts, the ramp stops,
        /// drops begin and the wait for a steady weight begins. It also sets the drop step count
        /// and the wait per drop. All weights are capped at the lower tolerated value.
        /// </summary>
        public TELREVEXGetGravimetricDispenseDataResult GetGravimetricDispensingData(double pTargetG, IDispensingTolerance pTolerance)
        {
            try
            {
                TELREVEXGetGravimetricDispenseDataResult rResult = new TELREVEXGetGravimetricDispenseDataResult()
                {
                    ParentCalibration = this,
                    TargetG = pTargetG

                };
                

                // Only the window limits are used: its width sizes the drops, and its lower value
                // caps all weights.
                IToleranceResult rTolerance = pTolerance.GetToleranceResult(pTargetG);

                double rTolDistance = rTolerance.MaximumCalculatedToleratedValue - rTolerance.MinimumCalculatedToleratedValue;
                // This holds the lower tolerated value itself, not a distance. A value of zero or
                // less skips all planning and returns AlreadyInTolerance.
                double rMinTolDistance = rTolerance.MinimumCalculatedToleratedValue;
                if (rMinTolDistance > 0)
                {
                    
                    double? rDropWeight = Drops?.DropInfo?.G;
                    double? rDropStepsPerRev = Drops?.DropInfo?.CalculatedSteps;
                    // Fallbacks apply when Drops or DropInfo is null or the value is not positive;
                    // the division at 513 needs a non-zero drop weight.
                    if ((rDropWeight == null) || (rDropWeight <= 0))
                    {
                        rDropWeight = 0.05;
                    }

                    if ((rDropStepsPerRev == null) || (rDropStepsPerRev <= 0))
                    {
                        rDropStepsPerRev = 15;
                    }


                    double rTargetStartWeight = 0;
                    double rTargetStopWeight = 0;

                    // Clones are used because rSpeedInfo may be rewritten below and must not
                    // change the stored MaxSpeed.
                    TELREVEXGravimetricSpeedInfo rSpeedInfo = (TELREVEXGravimetricSpeedInfo)this.MaxSpeed.Clone();
                    TELREVEXGravimetricSpeedInfo rMinSpeedInfo = (TELREVEXGravimetricSpeedInfo)this.MinSpeed.Clone();
                    // If MaxSpeed is set below MinSpeed, the ramp starts from a copy of the slower
                    // point.
                    if (rSpeedInfo.SpeedPerc < rMinSpeedInfo.SpeedPerc)
                    {
                        rSpeedInfo = (TELREVEXGravimetricSpeedInfo)rMinSpeedInfo.Clone();
                    }

                    double rTargetMinRampAndLastDropWeigth = pTargetG - rMinSpeedInfo.FullCalculatedTailG;

                    // The target is too small for even the min-speed tail, so dispensing goes
                    // straight to drops and every ramp weight stays 0.
                    if (rTargetMinRampAndLastDropWeigth <= rMinSpeedInfo.TailG)
                    {
                        
                        rSpeedInfo = rMinSpeedInfo;
                        rTargetMinRampAndLastDropWeigth = 0;
                        rResult.StartMode = E_GravimetricDispenseStartMode.Drops;
                    }
                    else
                    {
                        // Weight at which the ramp must stop so that the stop-ramp full tail still
                        // reaches the target.
                        rTargetStopWeight = pTargetG - this.StopRampAtMinSpeedInfo.FullCalculatedTailG;

                        // There is no room for a stop ramp, so the whole dose runs at low speed.
                        if (rTargetStopWeight <= 0)
                        {
                            rSpeedInfo = rMinSpeedInfo;
                            rTargetStopWeight = 0;
                            rResult.StartMode = E_GravimetricDispenseStartMode.LowSpeed;
                        }
                        else
                        {

                            rTargetStartWeight = pTargetG - this.MaxSpeed.FullCalculatedTailG;
                            // The target leaves at least a full max-speed tail before the switch
                            // point, so the ramp can start at full speed.
                            if (rTargetStartWeight >= this.MaxSpeed.TailG)
                            {
                                
                                rResult.StartMode = E_GravimetricDispenseStartMode.HighSpeed;
                            }
                            else
                            {
                                if (rTargetStartWeight >= 0)
                                {
                                    // The start weight is turned into the part of the max-speed
                                    // tail that the target does not cover.
                                    rTargetStartWeight = this.MaxSpeed.TailG - rTargetStartWeight;
                                }
                                else
                                {
                                    
                                    // Measures how far below zero the start point fell, as a
                                    // fraction of the gap between the max-speed and stop-ramp full
                                    // tails. The start speed is then lowered from MaxSpeed toward
                                    // MinSpeed by that fraction.
                                    double rRatioFromAllowd0 = Math.Abs(rTargetStartWeight / (this.MaxSpeed.FullCalculatedTailG - this.StopRampAtMinSpeedInfo.FullCalculatedTailG));
                                    double rSpeedPercentage = this.MaxSpeed.SpeedPerc - rRatioFromAllowd0 * (this.MaxSpeed.SpeedPerc - rMinSpeedInfo.SpeedPerc);
                                    rSpeedInfo = GetIntermediateSpeedInfoBySpeed(rSpeedPercentage, E_InterpolationMode.TailOnlyMode, pTargetG);

                                    rTargetStartWeight = rSpeedInfo.TailG;

                                }
                                

                                // A ramp start is possible only when it lies strictly between 0
                                // and the stop weight; otherwise the dispense falls back to
                                // LowSpeed with both ramp weights cleared.
                                if ((rTargetStartWeight > 0) && (rTargetStartWeight < rTargetStopWeight))
                                {
                                    
                                    // For example, a start of 2 against a limit of 8 gives a ratio
                                    // of 0.25. With a ramp speed of 60 and a min speed of 1, the
                                    // start speed becomes 60 - 0.25 * 59 = 45.25.
                                    double rRatio = Math.Abs(rTargetStartWeight / Math.Min(rTargetStopWeight, ( this.MaxSpeed.FullCalculatedTailG - this.StopRampAtMinSpeedInfo.FullCalculatedTailG)));
                                    double rSpeedPercentage = rSpeedInfo.SpeedPerc - rRatio * (rSpeedInfo.SpeedPerc - rMinSpeedInfo.SpeedPerc);

                                    //مناطق محروم باید چک شوند
                                    if ((this.ForbiddenSpeedRanges != null) && (this.ForbiddenSpeedRanges.HasChilds))
                                    {
                                        // Only an allowed value below the computed speed and above
                                        // MinSpeed is used; in that case the start weight is moved
                                        // toward the stop weight.
                                        double rNewSpeedInMaxAllowedSpeedInLeftRange = this.ForbiddenSpeedRanges.GetAllowedValue(rSpeedPercentage);
                                        if ((rNewSpeedInMaxAllowedSpeedInLeftRange < rSpeedPercentage) && (rNewSpeedInMaxAllowedSpeedInLeftRange > rMinSpeedInfo.SpeedPerc))
                                        {

                                            double rDistance = rTargetStopWeight - rTargetStartWeight;

                                            //ratio form  rMinSpeedInfo.SpeedPerc to new speed
                                            double rRatioForSpeedReduction = (rNewSpeedInMaxAllowedSpeedInLeftRange - rMinSpeedInfo.SpeedPerc) / (rSpeedPercentage - rMinSpeedInfo.SpeedPerc);
                                            // For example, with a min speed of 1, a computed speed
                                            // of 21 and an allowed speed of 11, the reduction
                                            // ratio is 0.5. A start of 2 and a stop of 10 then
                                            // move the start to 2 + 8 * 0.5 = 6.
                                            rTargetStartWeight = rTargetStartWeight + rDistance * (1 - rRatioForSpeedReduction);
                                            rSpeedPercentage = rNewSpeedInMaxAllowedSpeedInLeftRange;
                                        }
                                    }

                                    // rSpeedInfo is a clone or a newly built point here, so
                                    // changing it leaves MaxSpeed intact.
                                    rSpeedInfo.SpeedPerc = rSpeedPercentage;
                                    rSpeedInfo.TailG = rTargetStartWeight;
                                    
                                    rResult.StartMode = E_GravimetricDispenseStartMode.InRamp;
                                }
                                else
                                {
                                    rSpeedInfo = rMinSpeedInfo;
                                    rTargetStartWeight = 0;
                                    rTargetStopWeight = 0;
                                    rResult.StartMode = E_GravimetricDispenseStartMode.LowSpeed;
                                }
                            }
                        }
                    }

                   
                    // Drops.WaitForSteadyWeightG is subtracted from the target to get where the
                    // wait for a steady weight begins.
                    double rTargetDropsWeight = pTargetG - this.Drops.WaitForSteadyWeightG;
                    int rDropsSteps = 0;
                    int rDropsWaitingTimeDSec = 0;
                    if (this.Drops.MaxDrops > this.Drops.MinDrops)
                    {
                        // For example, a window 0.4 wide, a drop weight of 0.05 and a selection
                        // factor of 2 suggest 4 drops. Halves survive only at or below 1, so 2.5
                        // becomes 2 but 0.5 stays 0.5.
                        double rSuggestedDrops = rTolDistance / rDropWeight.Value / this.Drops.MinMaxSelectionFactor;
                        rSuggestedDrops = Math.Floor(rSuggestedDrops * 2) / 2;
                        if (rSuggestedDrops > 1)
                        {
                            rSuggestedDrops = Math.Floor(rSuggestedDrops);
                        }

                        rSuggestedDrops = Math.Max(rSuggestedDrops, this.Drops.MinDrops);
                        
                        rSuggestedDrops = Math.Min(rSuggestedDrops, this.Drops.MaxDrops);
                        rDropsSteps = (int)Math.Round(rDropStepsPerRev.Value * rSuggestedDrops, 0);

                        
                        // The wait falls linearly from MaxWaitingTimeDSec at MinDrops to
                        // MinWaitingTimeDSec at MaxDrops. With waits of 20 and 10 and drops from 1
                        // to 3, two drops give 15. Math.Round rounds midpoints to the even number.
                        rDropsWaitingTimeDSec = (int)Math.Round((this.Drops.MaxWaitingTimeDSec - (this.Drops.MaxWaitingTimeDSec - this.Drops.MinWaitingTimeDSec) * (rSuggestedDrops - this.Drops.MinDrops) / (this.Drops.MaxDrops - this.Drops.MinDrops)));
                    }
                    else
                    {
                        rDropsSteps = (int)Math.Round(rDropStepsPerRev.Value * this.Drops.MinDrops, 0);
                        rDropsWaitingTimeDSec = this.Drops.MinWaitingTimeDSec;
                    }

                    // Both values are kept at least 1, so a zero MinDrops or a zero wait still
                    // gives one step and one decisecond.
                    rDropsSteps = Math.Max(rDropsSteps, 1);
                    rDropsWaitingTimeDSec = Math.Max(rDropsWaitingTimeDSec, 1);


                    
                    // No switch point may exceed the lower tolerated value, so every phase begins
                    // before the target is reached.
                    rTargetStartWeight = Math.Min(rTargetStartWeight, rMinTolDistance);
                    rTargetStopWeight = Math.Min(rTargetStopWeight, rMinTolDistance);
                    rTargetMinRampAndLastDropWeigth = Math.Min(rTargetMinRampAndLastDropWeigth, rMinTolDistance);
                    rTargetDropsWeight = Math.Min(rTargetDropsWeight, rMinTolDistance);
                    
                    
                    rResult.DropsSpeedPerc = this.Drops.SpeedPerc;
                    rResult.HighSpeedInfo = rSpeedInfo;
                    rResult.LowSpeedInfo = rMinSpeedInfo;
                    // Negative values from the branches above are clamped to 0 in the result.
                    rResult.StartRampG = Math.Max(rTargetStartWeight, 0);
                    rResult.StopRampG = Math.Max(rTargetStopWeight, 0);
                    rResult.StartDropsG = Math.Max(rTargetMinRampAndLastDropWeigth, 0);
                    rResult.StartWaitForSteadyWeightG = Math.Max(rTargetDropsWeight, 0);
                    rResult.ToleratedG = Math.Max(rMinTolDistance, 0);
                    rResult.DropsSteps = rDropsSteps;
                    rResult.DropsWaitingTimeDSec = rDropsWaitingTimeDSec;

                }
                else
                {
                    


                    // The lower tolerated value is already zero or below, so only TargetG,
                    // ParentCalibration and this mode are set.
                    rResult.StartMode = E_GravimetricDispenseStartMode.AlreadyInTolerance;
                }

                return rResult;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error",e);
                throw;
            }
        }

        private void InitializeUnits()
        {
            try
            {

                // Needs a parent. Without one, the null access is caught and logged, and every
                // unit stays null.
                hDispenserBaseUnits rUnits = this._Parent.BaseUnits;
                this._MillilitersUnit = rUnits.MillilitersUnit;
                this._PercUnit = rUnits.PercUnit;
                this._GramsUnit = rUnits.GramsUnit;
                this._DoubleUnit = rUnits.DoubleWithoutSymbolUnit;
                this._DSecUnit = rUnits.DSecondsUnit;
                this._DropsUnit = rUnits.IntDropsUnit;
                this._RpmUnit = rUnits.RpmUnit;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error",e);
            }
        }

        /// <summary>
        /// Order matters: the logger is created before anything that can fail, and the children
        /// exist before AddChild and InitializeUnits run. Errors are logged and not rethrown, so a
        /// failed step leaves the later members unset.
        /// </summary>
        private void Initialize(TELREVEXCalibrationData pParent)
        {
            try
            {
                this._Parent = pParent;
                _Log = LogManager.GetLogger(this.GetType().Name);
                this._Drops = new TELREVEXGravimetricDrops(this);

                // Default calibration points used until FromXElement loads saved values.
                this._MinSpeed = new TELREVEXGravimetricSpeedInfo(this)
                {
                    SpeedPerc = 1,
                    TailMl = 0.1,
                    TailFactor = 1.5,
                    IncreaseMinWeightMl = 0.05,
                    IncreaseMinWeightTimeOutDSec = 50,
                    CalibrationAmountMl = 1,
                };

                this._MaxSpeed = new TELREVEXGravimetricSpeedInfo(this)
                {
                    SpeedPerc = 60,
                    TailMl = 3,
                    TailFactor = 2,
                    IncreaseMinWeightMl = 0.5,
                    IncreaseMinWeightTimeOutDSec = 30,
                    CalibrationAmountMl = 15
                };

                // The list holds the same instances as the fields, not copies.
                this._Speeds = new List<TELREVEXGravimetricSpeedInfo>()
                {
                    this._MinSpeed,
                    this._MaxSpeed
            };


                // Every child is registered with the base item after all of them are built.
                this._ForbiddenSpeedRanges = new ForbiddenDoubleValueRanges(this);
                this.AddChild(this._Drops);
                this.AddChild(this._MinSpeed);
                this.AddChild(this._MaxSpeed);
                this.AddChild(this.ForbiddenSpeedRanges);
                this.InitializeUnits();
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error",e);
            }
        }

        public override object Clone()
        {
            try
            {
                // After the base copy, MaxSpeed and MinSpeed are replaced with their own clones,
                // so editing them does not affect the source; all other members are as base.Clone
                // leaves them.
                TELREVEXGravimetricCalibrationData rResult = (TELREVEXGravimetricCalibrationData)base.Clone();
                rResult.MaxSpeed = this.MaxSpeed.Clone() as TELREVEXGravimetricSpeedInfo;
                rResult.MinSpeed = this.MinSpeed.Clone() as TELREVEXGravimetricSpeedInfo;
                return rResult;

            }
            catch (Exception e)
            {
                _Log.Error("Runtime error",e);
                throw;
            }
        }

        /// <summary>
        /// Uses the base decision, but excludes status and tooltip changes so that they never flag
        /// the calibration as modified. Any exception gives false.
        /// </summary>
        public override bool ChangeStatusToModifiedRequiredForThisProperty(string pPropertyName)
        {
            bool rResult = false;
            try
            {
                rResult = base.ChangeStatusToModifiedRequiredForThisProperty(pPropertyName);
                if (rResult)
                {
                    if (pPropertyName.Equals("CalibrationSessionOperationStatus") || pPropertyName.Equals("LastOperationTooltip"))
                    {
                        rResult = false;
                    }
                }

            }
            catch (Exception e)
            {

                _Log.Error("Runtime error",e);
                rResult = false;
            }

            return rResult;
        }
        
        /// <summary>
        /// Accepts either this item's own element or a parent element that contains it. A missing
        /// sub-element causes a null access that is caught, so the method returns false.
        /// </summary>
        public bool FromXElement(XElement pArgs)
        {
            bool rResult = false;
            try
            {
                if (pArgs != null)
                {
                    XElement rtmpElement = pArgs;
                    if (!pArgs.Name.LocalName.Equals(this.ClassName))
                    {
                        //Get Calibration settings Sub item
                        rtmpElement = pArgs.Element(this.ClassName);
                    }

                    if (rtmpElement.Element("StopRampTailFactor") != null)
                    {
                        // The value goes through the setter, so it is stored raw; reads still
                        // apply the MinSpeed.TailFactor floor.
                        this.StopRampTailFactor = (double)rtmpElement.Element("StopRampTailFactor");
                    }
                    else
                    {
                        this.StopRampTailFactor = 2;
                    }



                    // The &= operator does not short-circuit and every call is on its right side,
                    // so all four children are loaded even after one fails. The result is true
                    // only if all four succeed.
                    rResult = this.Drops.FromXElement(rtmpElement.Element("Drops"));
                    rResult &= this.MaxSpeed.FromXElement(rtmpElement.Element("MaxSpeed"));
                    rResult &= this.MinSpeed.FromXElement(rtmpElement.Element("MinSpeed"));
                    rResult &= this.ForbiddenSpeedRanges.FromXElement(rtmpElement.Element("ForbiddenSpeedRanges"));

                    // Two fixed forbidden ranges are added only after a successful load whose
                    // ranges ask for defaults.
                    if (rResult && this.ForbiddenSpeedRanges.SetDefaultsRequired)
                    {
                        this.ForbiddenSpeedRanges.AddChild(new DoubleValueRange(ForbiddenSpeedRanges) { FromValue = 6, ToValue = 9 });
                        this.ForbiddenSpeedRanges.AddChild(new DoubleValueRange(ForbiddenSpeedRanges) { FromValue = 11, ToValue = 17 });
                    }

                    try
                    {
                        // A missing or unreadable date throws and is ignored, keeping the current
                        // value. A valid date goes through the setter and reaches the parent.
                        this.LastCalibrationDateTime = (DateTime)rtmpElement.Element("LastCalibrationDateTime");
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception e)
            {
                rResult = false;
                _Log.Error("Runtime error",e);
            }
            return rResult;
        }

        public XElement ToXElement()
        {
            XElement rResult = null;
            try
            {
                // Each child is wrapped in its own named element, which is the shape FromXElement
                // reads back. On any error the method returns null instead of a partial element.
                rResult = new XElement(this.ClassName
                    , new XElement("LastCalibrationDateTime", this.LastCalibrationDateTime)
                    , new XElement("Drops", this.Drops.ToXElement())
                    , new XElement("MaxSpeed", this.MaxSpeed.ToXElement())
                    , new XElement("MinSpeed", this.MinSpeed.ToXElement())
                    , new XElement("StopRampTailFactor", this.StopRampTailFactor)
                    , new XElement("ForbiddenSpeedRanges", this.ForbiddenSpeedRanges.ToXElement())
                    );
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error",e);
                rResult = null;
            }
            return rResult;
        }

        #region Clipboard

        public bool CopyToClipboard()
        {
            bool rResult=false;
            try
            {
                // The title combines the pump number with the colorant code, or an empty code when
                // the canister has no association.
                string rtmpWorkingSpaceElementName =    string.Format(hSharedStringsPCL.Properties.Resources.GravimetricCalibrationCircuit, this.Parent.Parent.Settings.PumpNumber);
                string rtmpColorName = (this.Parent.Parent.ParentCanister?.Association ==null)?"":this.Parent.Parent.ParentCanister.Association.ColorantCode;
                string rtmpTitle = string.Format("{0}-{1}",rtmpWorkingSpaceElementName,rtmpColorName);

                hClipboard.CopyObject(this, rtmpTitle);
                rResult = true;
            }
            catch (Exception e)
            {
                // On failure the clipboard is cleared so that no partial copy is left behind.
                hClipboard.Clear();
                rResult = false;
                _Log.Error("Runtime error",e);
            }
            return rResult;
        }

        public bool CanPaste()
        {
            bool rResult = false;
            try
            {
                // Pasting is allowed only when the copied object is of this exact class or a
                // subclass of it.
                rResult = (hClipboard.CopiedObject != null) && (hClipboard.CopiedObject is TELREVEXGravimetricCalibrationData);
            }
            catch (Exception e)
            {
                rResult = false;
                _Log.Error("Runtime error",e);
            }
            return rResult;
        }

        /// <summary>
        /// Loads the copied data into this instance through FromXElement and saves the parent only
        /// if the load succeeded and pSave is true. A failed save makes the result false.
        /// </summary>
        public bool PasteFromClipboard(bool pSave)
        {
            bool rResult = false;
            try
            {
                if (this.CanPaste())
                {
                    rResult = this.FromXElement(hClipboard.ToXElementResult);

                    if (rResult)
                    {
                        if (pSave)
                        {
                            rResult = this._Parent.Save();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                rResult = false;
                _Log.Error("Runtime error",e);
            }
            return rResult;
        }

        #endregion
        #endregion
    }



}
