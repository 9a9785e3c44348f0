/*
 * Turns stored tolerance limits into a band around a required amount and checks a dispensed amount
 * against it. IsInTolerance calls GetToleranceResult, which takes the physical limits as fixed
 * offsets and the dispense limits from GetDeviation; hToleranceResult widens the band to the lower
 * of the two minimums and the higher of the two maximums, and hIsInToleranceResult carries the
 * verdict and deviations. The limits are saved to and read from XML. hNotifyPropertyChanged gives
 * change notification to the result classes and hDispensingCanItemCircuit.
 */
using System;
using System.Xml.Linq;
using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Tolerance of a dispensed amount: physical, percentage and absolute limits, each with a down
    /// and an up value. The dispense band comes from the percentage and absolute limits; the
    /// physical limits widen it where the device cannot be more precise.
    /// </summary>
    public class hDispensingTolerance : hStorableBaseItem, IDispensingTolerance
    {
        /// <summary>
        /// Not written to XML and raises no change.
        /// </summary>
        private object _Parent;
        private double _PhysicalToleranceDownValue;
        private double _PhysicalToleranceUpValue;
        private double _PercToleranceDownValue;
        private double _PercToleranceUpValue;
        private double _AbsoluteToleranceDownValue;
        private double _AbsoluteToleranceUpValue;
        /// <summary>
        /// Only copied into each hToleranceResult; no calculation here reads it.
        /// </summary>
        private bool _TruncateAvailable;

        public hDispensingTolerance() : base() { }

        /// <summary>
        /// The owner (canister settings or a dispensing amount).
        /// </summary>
        public object Parent
        {
            get { return _Parent; }
            set { _Parent = value; }
        }

        /// <summary>
        /// All six limits are magnitudes: down values are subtracted from the required amount and
        /// up values added. Physical and absolute limits are in the amount's unit, percentage
        /// limits in percent of it.
        /// </summary>
        public double PhysicalToleranceDownValue { get { return _PhysicalToleranceDownValue; } set { if (value != _PhysicalToleranceDownValue) { _PhysicalToleranceDownValue = value; OnPropertyChanged("PhysicalToleranceDownValue"); } } }
        public double PhysicalToleranceUpValue { get { return _PhysicalToleranceUpValue; } set { if (value != _PhysicalToleranceUpValue) { _PhysicalToleranceUpValue = value; OnPropertyChanged("PhysicalToleranceUpValue"); } } }
        public double PercToleranceDownValue { get { return _PercToleranceDownValue; } set { if (value != _PercToleranceDownValue) { _PercToleranceDownValue = value; OnPropertyChanged("PercToleranceDownValue"); } } }
        public double PercToleranceUpValue { get { return _PercToleranceUpValue; } set { if (value != _PercToleranceUpValue) { _PercToleranceUpValue = value; OnPropertyChanged("PercToleranceUpValue"); } } }
        public double AbsoluteToleranceDownValue { get { return _AbsoluteToleranceDownValue; } set { if (value != _AbsoluteToleranceDownValue) { _AbsoluteToleranceDownValue = value; OnPropertyChanged("AbsoluteToleranceDownValue"); } } }
        public double AbsoluteToleranceUpValue { get { return _AbsoluteToleranceUpValue; } set { if (value != _AbsoluteToleranceUpValue) { _AbsoluteToleranceUpValue = value; OnPropertyChanged("AbsoluteToleranceUpValue"); } } }
        public bool TruncateAvailable { get { return _TruncateAvailable; } set { if (value != _TruncateAvailable) { _TruncateAvailable = value; OnPropertyChanged("TruncateAvailable"); } } }

        public IToleranceResult GetToleranceResult(double pRequiredAmount)
        {
            return GetToleranceResult(pRequiredAmount, null);
        }

        public IToleranceResult GetToleranceResult(double pRequiredAmount, int? pRoundDecimals)
        {
            // Rounds each bound when decimals are given; Math.Round rounds half to even by
            // default, so 2.125 to two decimals gives 2.12.
            Func<double, double> r = v => pRoundDecimals.HasValue ? Math.Round(v, pRoundDecimals.Value) : v;
            // Example: required 100, physical 0.5 down and up, percentage 2 down and up, absolute
            // 1 down and 3 up. Dispense band 100 − min(2, 1) = 99 to 100 + min(2, 3) = 102;
            // physical band 99.5 to 100.5; the calculated band is 99 to 102.
            return new hToleranceResult(pRequiredAmount, _TruncateAvailable)
            {
                MinimumToleratedValueFromPhysicalTolerance = r(pRequiredAmount - _PhysicalToleranceDownValue),
                MaximumAvailableValueFromPhysicalTolerance = r(pRequiredAmount + _PhysicalToleranceUpValue),
                MinimumToleratedValueFromDispenseTolerance = r(pRequiredAmount - GetDeviation(pRequiredAmount, _PercToleranceDownValue, _AbsoluteToleranceDownValue, E_ToleranceCalculationType.All)),
                MaximumToleratedValueFromDispenseTolerance = r(pRequiredAmount + GetDeviation(pRequiredAmount, _PercToleranceUpValue, _AbsoluteToleranceUpValue, E_ToleranceCalculationType.All))
            };
        }

        public double GetToleranceValue(double pRequiredAmount)
        {
            return GetToleranceValue(pRequiredAmount, E_ToleranceCalculationType.All);
        }

        public double GetToleranceValue(double pRequiredAmount, bool pOneConditionEnough)
        {
            return GetToleranceValue(pRequiredAmount, pOneConditionEnough ? E_ToleranceCalculationType.OneConditionEnough : E_ToleranceCalculationType.All);
        }

        /// <summary>
        /// The allowed deviation below the required amount.
        /// </summary>
        public double GetToleranceValue(double pRequiredAmount, E_ToleranceCalculationType pType)
        {
            // OnlyPhysical bypasses GetDeviation and returns the physical down value unchanged,
            // whatever the required amount.
            if (pType == E_ToleranceCalculationType.OnlyPhysical)
                return _PhysicalToleranceDownValue;
            return GetDeviation(pRequiredAmount, _PercToleranceDownValue, _AbsoluteToleranceDownValue, pType);
        }

        /// <summary>
        /// A limit of zero is not set. All: every set limit must hold (the smaller deviation);
        /// OneConditionEnough: one is enough (the larger).
        /// </summary>
        private static double GetDeviation(double pRequiredAmount, double pPerc, double pAbsolute, E_ToleranceCalculationType pType)
        {
            // The percentage applies to the magnitude of the required amount, so a negative amount
            // still gives a positive deviation; 250 at 2 % gives 5.
            double perc = Math.Abs(pRequiredAmount) * pPerc / 100.0;
            switch (pType)
            {
                case E_ToleranceCalculationType.OnlyPercent: return perc;
                case E_ToleranceCalculationType.OnlyAbsolute: return pAbsolute;
                // Either limit suffices, so the wider wins: 5 and 1 give 5.
                case E_ToleranceCalculationType.OneConditionEnough: return Math.Max(perc, pAbsolute);
                default:
                    // A zero limit is ignored here, so 0 % with absolute 1 gives 1; both zero give
                    // 0, a dispense band of zero width.
                    if (perc == 0) return pAbsolute;
                    if (pAbsolute == 0) return perc;
                    // With both set, both must hold, so the narrower wins: 5 and 1 give 1.
                    return Math.Min(perc, pAbsolute);
            }
        }

        public IIsInToleranceResult IsInTolerance(double pRequiredAmount, double pDispensedAmount)
        {
            return IsInTolerance(pRequiredAmount, pDispensedAmount, null);
        }

        public IIsInToleranceResult IsInTolerance(double pRequiredAmount, double pDispensedAmount, int? pRoundDecimals)
        {
            IToleranceResult t = GetToleranceResult(pRequiredAmount, pRoundDecimals);
            // The dispensed amount is rounded like the band so both compare at one precision; the
            // deviation subtracts the unrounded required amount, and the result keeps the
            // unrounded dispensed amount.
            double dispensed = pRoundDecimals.HasValue ? Math.Round(pDispensedAmount, pRoundDecimals.Value) : pDispensedAmount;
            double deviation = dispensed - pRequiredAmount;
            // Example with the band 99 to 102: dispensed 101.5 is in tolerance with deviation 1.5
            // and percentage 1.5; 98.9 is out. A required amount of zero reports a percentage of 0
            // instead of dividing by zero.
            return new hIsInToleranceResult(pRequiredAmount, pDispensedAmount)
            {
                RoundDecimals = pRoundDecimals,
                IsInTolerance = dispensed >= t.MinimumCalculatedToleratedValue && dispensed <= t.MaximumCalculatedToleratedValue,
                AbsoluteDeviation = deviation,
                PercentageDeviation = pRequiredAmount != 0 ? deviation / pRequiredAmount * 100.0 : 0
            };
        }

        public override XElement ToXElement()
        {
            // Writes one element named after the class with a child per limit; XElement formats
            // the numbers and the flag invariantly.
            return new XElement(ClassName,
                new XElement("PhysicalToleranceDownValue", _PhysicalToleranceDownValue),
                new XElement("PhysicalToleranceUpValue", _PhysicalToleranceUpValue),
                new XElement("PercToleranceDownValue", _PercToleranceDownValue),
                new XElement("PercToleranceUpValue", _PercToleranceUpValue),
                new XElement("AbsoluteToleranceDownValue", _AbsoluteToleranceDownValue),
                new XElement("AbsoluteToleranceUpValue", _AbsoluteToleranceUpValue),
                new XElement("TruncateAvailable", _TruncateAvailable));
        }

        /// <summary>
        /// Takes this class's element or an element that holds it.
        /// </summary>
        public override bool FromXElement(XElement pArgs)
        {
            // Any failure is logged and returns false; properties assigned before it keep their
            // new values.
            try
            {
                // Uses the child named ClassName when pArgs wraps it, otherwise pArgs itself; a
                // null pArgs throws and ends in the catch.
                XElement x = pArgs.Element(ClassName) ?? pArgs;
                // A missing element casts to null and becomes 0 (false for the flag below); a
                // non-numeric value throws a FormatException. Each setter raises a change only
                // when the value differs.
                PhysicalToleranceDownValue = (double?)x.Element("PhysicalToleranceDownValue") ?? 0;
                PhysicalToleranceUpValue = (double?)x.Element("PhysicalToleranceUpValue") ?? 0;
                PercToleranceDownValue = (double?)x.Element("PercToleranceDownValue") ?? 0;
                PercToleranceUpValue = (double?)x.Element("PercToleranceUpValue") ?? 0;
                AbsoluteToleranceDownValue = (double?)x.Element("AbsoluteToleranceDownValue") ?? 0;
                AbsoluteToleranceUpValue = (double?)x.Element("AbsoluteToleranceUpValue") ?? 0;
                TruncateAvailable = (bool?)x.Element("TruncateAvailable") ?? false;
                return true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                return false;
            }
        }
    }

    /// <summary>
    /// The band a required amount may be dispensed in.
    /// </summary>
    public class hToleranceResult : hNotifyPropertyChanged, IToleranceResult
    {
        /// <summary>
        /// RequiredAmount and TruncateAvailable are fixed here; GetToleranceResult fills the four
        /// bounds through its object initializer.
        /// </summary>
        public hToleranceResult(double pRequiredAmount, bool pTruncateAvailable)
        {
            RequiredAmount = pRequiredAmount;
            TruncateAvailable = pTruncateAvailable;
        }

        public double RequiredAmount { get; private set; }
        public double MinimumToleratedValueFromPhysicalTolerance { get; set; }
        public double MaximumAvailableValueFromPhysicalTolerance { get; set; }
        public double MinimumToleratedValueFromDispenseTolerance { get; set; }
        public double MaximumToleratedValueFromDispenseTolerance { get; set; }
        /// <summary>
        /// The lower of the two minimums, so whichever limit allows more below wins: physical 99.5
        /// and dispense 99 give 99.
        /// </summary>
        public double MinimumCalculatedToleratedValue { get { return Math.Min(MinimumToleratedValueFromPhysicalTolerance, MinimumToleratedValueFromDispenseTolerance); } }
        /// <summary>
        /// The higher of the two maximums: 100.5 and 102 give 102.
        /// </summary>
        public double MaximumCalculatedToleratedValue { get { return Math.Max(MaximumAvailableValueFromPhysicalTolerance, MaximumToleratedValueFromDispenseTolerance); } }
        public bool TruncateAvailable { get; private set; }
    }

    /// <summary>
    /// Whether a dispensed amount lies in the band of its required amount, and by how much it
    /// deviates.
    /// </summary>
    public class hIsInToleranceResult : hNotifyPropertyChanged, IIsInToleranceResult
    {
        public hIsInToleranceResult(double pRequiredAmount, double pDispensedAmount)
        {
            RequiredAmount = pRequiredAmount;
            DispensedAmount = pDispensedAmount;
        }

        public double RequiredAmount { get; private set; }
        public double DispensedAmount { get; private set; }
        public bool IsInTolerance { get; set; }
        public double AbsoluteDeviation { get; set; }
        public double PercentageDeviation { get; set; }
        /// <summary>
        /// Null when the check did not round.
        /// </summary>
        public int? RoundDecimals { get; set; }
    }

    /// <summary>
    /// INotifyPropertyChanged for the plain classes of this library.
    /// </summary>
    public abstract class hNotifyPropertyChanged : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises on the calling thread; with no subscriber nothing happens. Virtual so a derived
        /// class can add to each notification.
        /// </summary>
        public virtual void OnPropertyChanged(string pPropertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(pPropertyName));
        }
    }
}
