/*
 * Models one colorant of a can as an observable list of circuit parts, each dispensing a share of
 * it, together with the item's own status, amount, flags and results. Every setter but
 * AvailableCanisters's raises the collection's own PropertyChanged, and derived properties
 * (IsDispensing, IsInTolerance) are notified with their sources. Adding a part makes this item its
 * Parent. AvailableCanisters and IsInTolerance each prefer a stored value and otherwise derive one
 * from the parts or the amount.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace hDispenserInterfaces
{
    /// <summary>
    /// A colorant to dispense into a can, split over the circuits that dispense it.
    /// </summary>
    public class hDispensingCanItem : ObservableCollection<IDispensingCanItemCircuit>, IDispensingCanItem
    {
        protected velveVex.ILog _Log = velveVex.LogManager.GetLogger("hDispensingCanItem");
        /// <summary>
        /// Both start as fresh default objects, so ComponentInfo and Amount are non-null until a
        /// caller assigns null.
        /// </summary>
        private IColorantIdentification _ComponentInfo = new BaseColorantInfo();
        private IDispensingAmount _Amount = new hDispensingAmount();
        private E_DispensingCanItemStatus _CanItemStatus;
        private IDispensingCan _Parent;
        private E_DispensingType _DispensingType;
        private object _DispenserCalibrationInfo;
        private object[] _ApplicationSpecificInfo;
        private bool _DispenseExternally;
        private bool _RefillAfterNextDispenseNeeded;
        private bool _IsRecirculation;
        private List<object> _InvolvedDevices = new List<object>();
        private E_PrepareCanToDispenseResult _CurrentPrepareCanToDispenseResult;
        private IIsInToleranceResult _IsInToleranceData;

        /// <summary>
        /// Leaves Parent null; the constructor below only records the can and does not add this
        /// item to it.
        /// </summary>
        public hDispensingCanItem() { }

        public hDispensingCanItem(IDispensingCan pParent) : this()
        {
            _Parent = pParent;
        }

        /// <summary>
        /// The != on these interface-typed values compares references, so assigning a different but
        /// equal object still raises the change.
        /// </summary>
        public IColorantIdentification ComponentInfo { get { return _ComponentInfo; } set { if (value != _ComponentInfo) { _ComponentInfo = value; OnPropertyChanged("ComponentInfo"); } } }
        public IDispensingAmount Amount { get { return _Amount; } set { if (value != _Amount) { _Amount = value; OnPropertyChanged("Amount"); } } }

        public E_DispensingCanItemStatus CanItemStatus
        {
            get { return _CanItemStatus; }
            // IsDispensing is derived from this status, so it is notified with it.
            set { if (value != _CanItemStatus) { _CanItemStatus = value; OnPropertyChanged("CanItemStatus"); OnPropertyChanged("IsDispensing"); } }
        }

        public bool IsDispensing { get { return _CanItemStatus == E_DispensingCanItemStatus.Dispensing; } }

        public IDispensingCan Parent { get { return _Parent; } set { if (value != _Parent) { _Parent = value; OnPropertyChanged("Parent"); } } }
        public E_DispensingType DispensingType { get { return _DispensingType; } set { if (value != _DispensingType) { _DispensingType = value; OnPropertyChanged("DispensingType"); } } }
        /// <summary>
        /// No equality check here: each assignment raises the change, even of the same object.
        /// </summary>
        public object DispenserCalibrationInfo { get { return _DispenserCalibrationInfo; } set { _DispenserCalibrationInfo = value; OnPropertyChanged("DispenserCalibrationInfo"); } }
        public object[] ApplicationSpecificInfo { get { return _ApplicationSpecificInfo; } set { _ApplicationSpecificInfo = value; OnPropertyChanged("ApplicationSpecificInfo"); } }
        public bool DispenseExternally { get { return _DispenseExternally; } set { if (value != _DispenseExternally) { _DispenseExternally = value; OnPropertyChanged("DispenseExternally"); } } }
        public bool RefillAfterNextDispenseNeeded { get { return _RefillAfterNextDispenseNeeded; } set { if (value != _RefillAfterNextDispenseNeeded) { _RefillAfterNextDispenseNeeded = value; OnPropertyChanged("RefillAfterNextDispenseNeeded"); } } }
        public bool IsRecirculation { get { return _IsRecirculation; } set { if (value != _IsRecirculation) { _IsRecirculation = value; OnPropertyChanged("IsRecirculation"); } } }
        public List<object> InvolvedDevices { get { return _InvolvedDevices; } set { _InvolvedDevices = value; OnPropertyChanged("InvolvedDevices"); } }

        public E_PrepareCanToDispenseResult CurrentPrepareCanToDispenseResult
        {
            get { return _CurrentPrepareCanToDispenseResult; }
            set { if (value != _CurrentPrepareCanToDispenseResult) { _CurrentPrepareCanToDispenseResult = value; OnPropertyChanged("CurrentPrepareCanToDispenseResult"); } }
        }

        /// <summary>
        /// The canisters that can dispense this item: those of its colorant, as the dispenser found
        /// them when it last prepared the item (even when none could); before that, those of its circuits.
        /// </summary>
        public virtual IEnumerable<ICanister> AvailableCanisters
        {
            // A stored sequence wins even when empty; only null falls back to a LINQ query that
            // runs again at each enumeration, so it follows parts added later. Parts without a
            // circuit or canister are skipped, and Distinct drops canisters shared by several
            // parts, using the canisters' own equality.
            get { return _AvailableCanisters ?? this.Where(item => item.Circuit?.ParentCanister != null).Select(item => item.Circuit.ParentCanister).Distinct(); }
            set { _AvailableCanisters = value; }
        }
        private IEnumerable<ICanister> _AvailableCanisters;

        public IIsInToleranceResult IsInToleranceData
        {
            get { return _IsInToleranceData; }
            // IsInTolerance reads this result first, so both are notified.
            set { if (value != _IsInToleranceData) { _IsInToleranceData = value; OnPropertyChanged("IsInToleranceData"); OnPropertyChanged("IsInTolerance"); } }
        }

        /// <summary>
        /// From the tolerance check of the dispense; without one, from the amounts and tolerance.
        /// </summary>
        public bool IsInTolerance
        {
            get
            {
                if (_IsInToleranceData != null)
                    return _IsInToleranceData.IsInTolerance;
                // Without an amount there is nothing to compare, so the item counts as in
                // tolerance.
                if (_Amount == null)
                    return true;
                // Compares grams when the required amount is by weight, otherwise millilitres;
                // RequiredAmount, DispensedAmount and Tolerance are dereferenced without checks
                // and must be set.
                return _Amount.RequiredAmount.IsAmountByWeight
                    ? _Amount.Tolerance.IsInTolerance(_Amount.RequiredAmount.G, _Amount.DispensedAmount.G).IsInTolerance
                    : _Amount.Tolerance.IsInTolerance(_Amount.RequiredAmount.Ml, _Amount.DispensedAmount.Ml).IsInTolerance;
            }
        }

        protected override void InsertItem(int index, IDispensingCanItemCircuit item)
        {
            // Sets the part's Parent before the base insert raises CollectionChanged, so handlers
            // already see it linked; the inequality check avoids a redundant Parent change, and
            // null parts are inserted as they are.
            if (item != null && item.Parent != this)
                item.Parent = this;
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Wraps the name for the protected ObservableCollection method, which raises the
        /// collection's PropertyChanged.
        /// </summary>
        protected void OnPropertyChanged(string pPropertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(pPropertyName));
        }
    }
}
