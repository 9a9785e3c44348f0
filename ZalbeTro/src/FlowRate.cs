/*
 * Holds one flow reading through the Weight base, given in scale units per minute. Its constructor
 * derives kilograms per minute and liters per minute once. DetectedFlowRates builds one of these
 * for each reading and overwrites both values on its steady result through the internal setters.
 */
namespace ZalbeTro
{
    using HERO_UnitText;
    using System;

    /// <summary>
    /// A Flow Rate as returned by the scale.
    /// Holds the flow rate in Kg/minute and in liters/minute.
    /// </summary>
    public class FlowRate : Weight
    {
        private double _KgPerMinuteFlowRate;
        private double _LtPerMinuteFlowRate;

        /// <summary>
        /// New FlowRate with specified parent and specified minute flow weight.
        /// </summary>
        /// <param name="pParent">scale</param>
        /// <param name="pScaleUnitPerMinuteFlowWeight"></param>
        /// <param name="pSw">specific weight</param>
        public FlowRate(IScale pParent, double pScaleUnitPerMinuteFlowWeight, Double pSw) : base(pParent, pScaleUnitPerMinuteFlowWeight)
        {
            try
            {
                
                //converters
                this._KgPerMinuteFlowRate = Weight.ConvertWeight(
                    base.ScaleWeight,
                    base.ScaleUnit,
                    new Unit(0, "", "Kg", 1000.0, 0, 3, true, true)
                    );

                // A specific weight of zero or less is treated as 1. Example: 3 kg/min with a
                // specific weight of 1.5 gives 2 L/min, and with 0 it gives 3.
                if (pSw <= 0) { pSw = 1; }
                this._LtPerMinuteFlowRate = _KgPerMinuteFlowRate / pSw;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public double KgPerMinuteFlowRate
        {
            get
            {
                try
                {
                    return _KgPerMinuteFlowRate;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            // Only code in this assembly can overwrite the value, and setting it does not
            // recompute LtPerMinuteFlowRate.
            internal set
            {
                _KgPerMinuteFlowRate = value;
            }
        }
        public double LtPerMinuteFlowRate
        {
            get
            {
                try
                {
                    return _LtPerMinuteFlowRate;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            internal set
            {
                _LtPerMinuteFlowRate = value;
            }
        }

        /// <summary>
        /// Shallow copy that carries both derived rates along with the base weight fields.
        /// </summary>
        public override object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
