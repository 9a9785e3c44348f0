/*
 * Collects flow-rate readings from a scale, averaging fixed-size batches of raw values when the
 * scale asks for it, and decides whether the flow has been steady. After each stored entry it
 * scans the history from newest to oldest for a run of entries that stay inside a tolerance band
 * for at least a minimum time. When it finds one, it publishes the run's average as the steady
 * flow rate with the run's start and stop times, and prunes older entries. Add is the only method
 * that feeds data and it calls UpdateData, which shares the history list, tolerances and steady
 * fields with the public properties.
 */
namespace ZalbeTro
{
    using HERO_UnitText;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The Flow Rates as returned by the scale.
    /// Detects whether the flow rate is steady and holds the steady flow rate.
    /// </summary>
    public class DetectedFlowRates
    {
        
        /// <summary>
        /// Dereferenced in the constructor and on every Add, so it must be set before either runs.
        /// </summary>
        private IScale _Parent = null;
        
        /// <summary>
        /// True only when the last scan's steady run reaches the newest stored entry; each scan of
        /// two or more entries overwrites it.
        /// </summary>
        private bool _IsCurrentlySteady = false;
        private FlowRate _CurrentFlowRate = null;
        /// <summary>
        /// UpdateData only ever sets this to true, so once a run is found it stays true and later
        /// scans without a run keep the previous steady values.
        /// </summary>
        private bool _IsSteadyFlowRateDetected = false;
        private FlowRate _SteadyFlowRate = null;
        
        /// <summary>
        /// Stored entries, oldest first; UpdateData removes items from this list in place.
        /// </summary>
        private List<FlowRate> _FlowRates = new List<FlowRate>();
        /// <summary>
        /// Half-width of the tolerance band in L/min; UpdateData uses the larger of this and the
        /// percentage of the reference reading.
        /// </summary>
        private double _FlowRateLtPerMinutesToleranceAbs = 50.0 / 1000.0;
        private double _FlowRateLtPerMinutesTolerancePerc = 5;
        /// <summary>
        /// Minimum run length in milliseconds, compared with differences of ReceivedDateTime.
        /// </summary>
        private double _FlowRateSteadyMinTime = 1500;
        private DateTime _StartDateTime = DateTime.MinValue;
        private DateTime _StopDateTime = DateTime.MinValue;
        private DateTime _SteadyFlowRateStartDateTime = DateTime.MinValue;
        private DateTime _SteadyFlowRateStopDateTime = DateTime.MinValue;
        /// <summary>
        /// Specific weight used to turn the mean L/min into kg/min (kg/min = L/min * _Sw).
        /// </summary>
        private double _Sw = 1;
        /// <summary>
        /// Raw scale-unit readings waiting to be averaged into one history entry.
        /// </summary>
        private List<double> _TempAverageList = new List<double>();

        /// <summary>
        /// New DetectedFlowRates with specified Input Parameters.
        /// </summary>
        /// <param name="pParent">scale</param>
        /// <param name="pSw">specific weight</param>
        public DetectedFlowRates(IScale pParent, Double pSw)
        {
            // The scale is dereferenced right away, so a null parent throws here; the settings are
            // copied as values, so later changes on the scale do not reach this instance.
            this._Parent = pParent;
            this._FlowRateLtPerMinutesToleranceAbs = this._Parent.FlowRateLtPerMinutesToleranceAbs;
            this._FlowRateLtPerMinutesTolerancePerc = this._Parent.FlowRateLtPerMinutesTolerancePerc;
            this._FlowRateSteadyMinTime = this._Parent.FlowRateSteadyMinTime;
            this._StartDateTime = DateTime.Now;
            this._Sw = pSw;
        }
        /// <summary>
        /// New DetectedFlowRates with specified Input Parameters.
        /// </summary>
        /// <param name="pParent">scale</param>
        /// <param name="pFlowRateLtPerMinutesToleranceAbs">Absolute Tollerance in Liters/Minutes</param>
        /// <param name="pFlowRateLtPerMinutesTolerancePerc">Percentage Tollerance in Liters/Minutes</param>
        /// <param name="pFlowRateSteadyMinTime">Minimum time for the flowRate to be detected as steady</param>
        /// <param name="pSw">specific weight</param>
        public DetectedFlowRates(IScale pParent, double pFlowRateLtPerMinutesToleranceAbs, double pFlowRateLtPerMinutesTolerancePerc, double pFlowRateSteadyMinTime, double pSw)
            : this(pParent, pSw)
        {
            // The chained constructor already copied the scale's settings; these assignments
            // replace them.
            this._FlowRateLtPerMinutesToleranceAbs = pFlowRateLtPerMinutesToleranceAbs;
            this._FlowRateLtPerMinutesTolerancePerc = pFlowRateLtPerMinutesTolerancePerc;
            this._FlowRateSteadyMinTime = pFlowRateSteadyMinTime;
            this._Sw = pSw;
        }

        #region Public Properties
        public IScale Parent
        {
            get
            {
                return this._Parent;
            }
            set
            {
                this._Parent = value;
            }
        }
        public double FlowRateLtPerMinutesToleranceAbs
        {
            get
            {
                return this._FlowRateLtPerMinutesToleranceAbs;
            }
            set
            {
                this._FlowRateLtPerMinutesToleranceAbs = value;
            }
        }
        public double FlowRateLtPerMinutesTolerancePerc
        {
            get
            {
                return this._FlowRateLtPerMinutesTolerancePerc;
            }
            set
            {
                this._FlowRateLtPerMinutesTolerancePerc = value;
            }
        }
        public double FlowRateSteadyMinTime
        {
            get
            {
                return this._FlowRateSteadyMinTime;
            }
            set
            {
                this._FlowRateSteadyMinTime = value;
            }
        }
        /// <summary>
        /// The getter hands out the live list, which shrinks whenever UpdateData prunes; the setter
        /// swaps the history that the next scan reads.
        /// </summary>
        public List<FlowRate> FlowRates
        {
            get
            {
                return this._FlowRates;
            }
            set
            {
                this._FlowRates = value;
            }
        }
        public DateTime StartDateTime
        {
            get
            {
                return this._StartDateTime;
            }
            set
            {
                this._StartDateTime = value;
            }
        }
        public DateTime StopDateTime
        {
            get
            {
                return this._StopDateTime;
            }
            set
            {
                this._StopDateTime = value;
            }
        }
        public DateTime SteadyFlowRateStartDateTime
        {
            get
            {
                return this._SteadyFlowRateStartDateTime;
            }
            set
            {
                this._SteadyFlowRateStartDateTime = value;
            }
        }
        public DateTime SteadyFlowRateStopDateTime
        {
            get
            {
                return this._SteadyFlowRateStopDateTime;
            }
            set
            {
                this._SteadyFlowRateStopDateTime = value;
            }
        }
        public bool IsCurrentlySteady
        {
            get
            {
                return this._IsCurrentlySteady;
            }
            set
            {
                this._IsCurrentlySteady = value;
            }
        }
        /// <summary>
        /// Set by Add for every reading, including readings only held for averaging, so it can be
        /// newer than the last history entry.
        /// </summary>
        public FlowRate CurrentFlowRate
        {
            get
            {
                return this._CurrentFlowRate;
            }
            set
            {
                this._CurrentFlowRate = value;
            }
        }
        public bool IsSteadyFlowRateDetected
        {
            get
            {
                return this._IsSteadyFlowRateDetected;
            }
            set
            {
                this._IsSteadyFlowRateDetected = value;
            }
        }
        public FlowRate SteadyFlowRate
        {
            get
            {
                return this._SteadyFlowRate;
            }
            set
            {
                this._SteadyFlowRate = value;
            }
        }
        public double Sw
        {
            get
            {
                return this._Sw;
            }
            set
            {
                this._Sw = value;
            }
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Builds a new Unit labelled "g" on each call.
        /// </summary>
        public static Unit GetGramsUnit()
        {
            return new Unit(
                    0,
                    "g",
                    "g",
                    1.0,
                    0,
                    5,
                    true,
                    true
                    );
        }




        /// <summary>
        /// Convert a weight from a unit to another unit.
        /// </summary>
        /// <param name="pWeight">weigt to convert</param>
        /// <param name="pFromUnit">unit to convert weight from</param>
        /// <param name="pToUnit">unit to convert weight to</param>
        /// <returns></returns>
        public static double ConvertWeight(double pWeight, Unit pFromUnit, Unit pToUnit)
        {
            try
            {
                // Multiplies by the source's Factor/FirstFraction ratio, divides by the target's,
                // then rounds to the target's MaxDigitsShown decimals; Math.Round throws
                // ArgumentOutOfRangeException if that count is outside 0 to 15.
                return Math.Round(
                    pWeight * (pFromUnit.Factor / pFromUnit.FirstFraction) / (pToUnit.Factor / pToUnit.FirstFraction)
                    , pToUnit.MaxDigitsShown
                    );
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        #endregion

        #region Public Methods

        /// <summary>
        /// Shallow copy: the clone shares the history list, the pending batch and the FlowRate
        /// objects with the original.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

        public void Add(double pCurrentScaleUnitPerMinuteFlowRate)
        {
            try
            {


                // Built from the raw reading even when averaging, so CurrentFlowRate always
                // reflects the latest input.
                FlowRate aFlowRate = new FlowRate(this._Parent, pCurrentScaleUnitPerMinuteFlowRate, this._Sw);
                this._CurrentFlowRate = aFlowRate;


                // An item count of 0 or 1 means every reading is stored directly and scanned at
                // once.
                if (this._Parent.FlowRateSteadyAverageItemCount <= 1)
                {
                    this._FlowRates.Add(aFlowRate);
                    this.UpdateData();
                }
                else
                {
                    this._TempAverageList.Add(pCurrentScaleUnitPerMinuteFlowRate);
                    // Example with count 3 and readings 1.0, 1.2 and 1.1: the first two only wait,
                    // and the third yields 3.3 / 3 = 1.1, which is stored as one entry before the
                    // batch is cleared.
                    if (this._TempAverageList.Count >= this._Parent.FlowRateSteadyAverageItemCount)
                    {

                        //calculate values
                        double tmpValue = 0;
                        

                        //if there's no avegage we take the only value available
                        if (this._Parent.FlowRateSteadyAverageItemCount <= 1)
                        {
                            tmpValue = pCurrentScaleUnitPerMinuteFlowRate;
                        }
                        else
                        {
                            for (int i = 0; i < this._TempAverageList.Count; i++)
                            {
                                tmpValue += this._TempAverageList[i];
                            }
                            tmpValue = tmpValue / this._Parent.FlowRateSteadyAverageItemCount;
                        }

                        //clean the temporary storage
                        this._TempAverageList.Clear();

                        // The averaged raw value goes through the same FlowRate conversion as a
                        // single reading.
                        FlowRate bFlowRate = new FlowRate(this._Parent, tmpValue, this._Sw);
                        this._FlowRates.Add(bFlowRate);

                        this.UpdateData();
                    }
 
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// The run kept in tmpConditionList always has its reference at index 0 and grows toward
        /// older entries; the run's span is measured from its oldest entry to that reference.
        /// </summary>
        private void UpdateData()
        {
            try
            {
                // With zero or one entry there is nothing to compare, so every state field,
                // IsCurrentlySteady included, is left as it was.
                if (this._FlowRates.Count > 1)
                {
                    FlowRate tmpFirstItem = this._FlowRates[this._FlowRates.Count - 1];

                    List<FlowRate> tmpConditionList = new List<FlowRate>();
                    tmpConditionList.Add(tmpFirstItem);

                    // Run entries older than this span from the reference are pruned. Example: a
                    // minimum time of 1500 gives max(60000, 3000) = 60000 ms, and 40000 gives
                    // 80000 ms.
                    int tmpDeleteUntilMiliSeconds = Math.Max(60 * 1000, (int)_FlowRateSteadyMinTime * 2);
                    bool tmpIsDetected = false;
                    bool tmpIsCurrentlySteady = false;

                    // Example: with an absolute tolerance of 0.05, 5 percent and a reference of
                    // 2.0 L/min, the half-width is max(0.05, 0.1) = 0.1, so the band is 1.9 to
                    // 2.1; at 0.6 L/min the percentage gives 0.03, so 0.05 wins.
                    double tmptmpFlowRateLtPerMinutesToleranceAbs = Math.Max(this._FlowRateLtPerMinutesToleranceAbs, tmpFirstItem.LtPerMinuteFlowRate * this._FlowRateLtPerMinutesTolerancePerc / 100);

                    // Walking backward means RemoveAt(i) only shifts entries already visited, so
                    // the lower indices still to be read stay valid.
                    for (int i = this._FlowRates.Count - 2; i >= 0; i--)
                    {
                        //check conditions
                        if (
                            (this._FlowRates[i].LtPerMinuteFlowRate >= tmpFirstItem.LtPerMinuteFlowRate - tmptmpFlowRateLtPerMinutesToleranceAbs)
                            &&
                            (this._FlowRates[i].LtPerMinuteFlowRate <= tmpFirstItem.LtPerMinuteFlowRate + tmptmpFlowRateLtPerMinutesToleranceAbs)
                            )
                        {
                            tmpConditionList.Add(this._FlowRates[i]);
                            // Example: readings every 500 ms, all in the band, with a minimum time
                            // of 1500: the entry fourth from the reference gives 1500 ms and marks
                            // detection.
                            int millisec = (int)(tmpConditionList[0].ReceivedDateTime - tmpConditionList[tmpConditionList.Count - 1].ReceivedDateTime).TotalMilliseconds;
                            if (millisec >= _FlowRateSteadyMinTime)
                            {
                                tmpIsDetected = true;
                                // Removals only happen below the last index, so the newest entry
                                // is unchanged; steady now means the run still starts at that
                                // newest entry.
                                tmpIsCurrentlySteady = ((tmpConditionList[0]).Equals(this._FlowRates[this._FlowRates.Count - 1]));
                                if (millisec >= tmpDeleteUntilMiliSeconds)
                                {
                                    // The entry stays in the run for the average but leaves the
                                    // history once it lies beyond the delete span.
                                    this._FlowRates.RemoveAt(i);
                                }
                            }
                        }
                        else
                        {
                            // Before detection, an out-of-band entry breaks the run and becomes
                            // the new reference with its own band, so only an unbroken block can
                            // be detected. After detection the reference is fixed, older
                            // out-of-band entries are deleted, and older in-band ones still join
                            // the run.
                            if (!tmpIsDetected)
                            {
                                tmpConditionList.Clear();
                                tmpConditionList.Add(this._FlowRates[i]);
                                tmpFirstItem = this._FlowRates[i];
                                tmptmpFlowRateLtPerMinutesToleranceAbs = Math.Max(this._FlowRateLtPerMinutesToleranceAbs, tmpFirstItem.LtPerMinuteFlowRate * this._FlowRateLtPerMinutesTolerancePerc / 100); 
                            }
                            else
                            {
                                this._FlowRates.RemoveAt(i);
                            }
                        }
                    }

                    //update the currently steady status in any case
                    this._IsCurrentlySteady = tmpIsCurrentlySteady;

                    //check if we have a steady flow rate
                    if (tmpIsDetected)
                    {
                        this._IsSteadyFlowRateDetected = tmpIsDetected;

                        //calculate the average
                        this._SteadyFlowRateStartDateTime = tmpConditionList[tmpConditionList.Count - 1].ReceivedDateTime;
                        // Start is the run's oldest entry and stop its reference, so the two are
                        // at least the minimum time apart.
                        this._SteadyFlowRateStopDateTime = tmpConditionList[0].ReceivedDateTime;

                        double tmpTotFlowRate = 0;
                        // Plain mean of L/min over the whole run, including entries just removed
                        // from the history.
                        for (int i = 0; i < tmpConditionList.Count; i++) { tmpTotFlowRate += tmpConditionList[i].LtPerMinuteFlowRate; }
                        tmpTotFlowRate = tmpTotFlowRate / tmpConditionList.Count;
                        
                        // Created with 0 and then overwritten through the internal setters, so its
                        // values come from the mean and not from the constructor's conversion.
                        this._SteadyFlowRate = new FlowRate(this._Parent, 0, this._Sw);
                        this._SteadyFlowRate.LtPerMinuteFlowRate = tmpTotFlowRate;
                        // Example: a mean of 2.0 L/min with a specific weight of 1.2 gives 2.4
                        // kg/min.
                        this._SteadyFlowRate.KgPerMinuteFlowRate = tmpTotFlowRate * this._Sw;
                        //WARNING: pay attention to SCALE MODE!! Kg/Min or L/Min!! Here, we must write only in LM or Kgm.
                        this._SteadyFlowRate.ScaleWeight = Weight.ConvertWeight(this._SteadyFlowRate.KgPerMinuteFlowRate, new Unit(0, "Kg", "Kg", 1000.0, 0, 3, true, true), this._Parent.ScaleUnit);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

    }
}
