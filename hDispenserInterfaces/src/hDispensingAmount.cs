/*
 * Keeps a dispensing's required and dispensed amounts, each parented to this object, and builds
 * new amount objects on every read for what remains and for the deviation. The tolerance is
 * created on first read when none was set. Clone gives the copy its own amounts and tolerance.
 */
using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Required and dispensed amounts of one dispensing, with what remains, the deviation and the
    /// tolerance that judges it.
    /// </summary>
    public class hDispensingAmount : AbstractWithChildsClass<IDispensingAmount>, IDispensingAmount
    {
        private IAmount _RequiredAmount;
        private IAmount _DispensedAmount;
        private IDispensingTolerance _Tolerance;
        private double _ColorantSW;
        private bool _CalculateColorantSW;

        public hDispensingAmount() : base()
        {
            // Both amounts exist from construction, so the derived properties can read them
            // straight away; the setters re-parent any amount assigned later.
            _RequiredAmount = new hAmount() { Parent = this };
            _DispensedAmount = new hAmount() { Parent = this };
        }

        public IAmount RequiredAmount
        {
            get { return _RequiredAmount; }
            set { if (value != _RequiredAmount) { _RequiredAmount = value; if (value != null) value.Parent = this; OnPropertyChanged("RequiredAmount"); } }
        }

        public IAmount DispensedAmount
        {
            get { return _DispensedAmount; }
            set { if (value != _DispensedAmount) { _DispensedAmount = value; if (value != null) value.Parent = this; OnPropertyChanged("DispensedAmount"); } }
        }

        /// <summary>
        /// Required less dispensed, never below zero.
        /// </summary>
        public IAmount RemainingToDispenseAmount
        {
            get
            {
                var res = new hAmount() { Parent = this, IsAmountByWeight = _RequiredAmount.IsAmountByWeight };
                // Each setter converts the other unit by the specific weight: the unit of the
                // required amount is set last, so it rules.
                if (!res.IsAmountByWeight) res.G = System.Math.Max(0, _RequiredAmount.G - _DispensedAmount.G);
                // Each unit is clamped at zero: 10 ml required and 12 ml dispensed gives 0, not
                // -2.
                res.Ml = System.Math.Max(0, _RequiredAmount.Ml - _DispensedAmount.Ml);
                if (res.IsAmountByWeight) res.G = System.Math.Max(0, _RequiredAmount.G - _DispensedAmount.G);
                return res;
            }
        }

        /// <summary>
        /// Dispensed less required.
        /// </summary>
        public IAmount DeviationAmount
        {
            get
            {
                var res = new hAmount() { Parent = this, IsAmountByWeight = _RequiredAmount.IsAmountByWeight };
                // Not clamped: 12 ml dispensed against 10 ml required gives +2, and 8 ml gives -2;
                // G is assigned after Ml whatever the unit.
                res.Ml = _DispensedAmount.Ml - _RequiredAmount.Ml;
                res.G = _DispensedAmount.G - _RequiredAmount.G;
                return res;
            }
        }

        /// <summary>
        /// A default tolerance (all zero) until one is set.
        /// </summary>
        public IDispensingTolerance Tolerance
        {
            // The default is created and kept on the first read, with no change notification; from
            // then on HasDefaultTolerance is false, so callers that only want to know whether one
            // was set check HasDefaultTolerance before reading Tolerance.
            get { if (_Tolerance == null) _Tolerance = new hDispensingTolerance(); return _Tolerance; }
            set { if (value != _Tolerance) { _Tolerance = value; OnPropertyChanged("Tolerance"); OnPropertyChanged("HasDefaultTolerance"); } }
        }

        public bool HasDefaultTolerance
        {
            get { return _Tolerance == null; }
        }

        public double ColorantSW
        {
            get { return _ColorantSW; }
            set { if (value != _ColorantSW) { _ColorantSW = value; OnPropertyChanged("ColorantSW"); } }
        }

        public bool CalculateColorantSW
        {
            get { return _CalculateColorantSW; }
            set { if (value != _CalculateColorantSW) { _CalculateColorantSW = value; OnPropertyChanged("CalculateColorantSW"); } }
        }

        public object Clone()
        {
            // MemberwiseClone copies the plain fields such as ColorantSW. The amounts are then
            // cloned and pointed at the copy, so changes to one object do not reach the other. A
            // tolerance is cloned only when one exists, which keeps the copy's HasDefaultTolerance
            // the same as the source's.
            var res = (hDispensingAmount)this.MemberwiseClone();
            res._RequiredAmount = (IAmount)_RequiredAmount.Clone();
            res._RequiredAmount.Parent = res;
            res._DispensedAmount = (IAmount)_DispensedAmount.Clone();
            res._DispensedAmount.Parent = res;
            if (_Tolerance != null) res._Tolerance = (IDispensingTolerance)_Tolerance.Clone();
            return res;
        }
    }
}
