/*
 * Holds one circuit's share of a can item: the circuit, its amount, status, colorant batch, flags
 * and start and end times, raising a change through hNotifyPropertyChanged whenever a checked
 * value differs. DispensingTime and IsDispensing are derived and are notified with the properties
 * they depend on. The two reservation methods hand this part itself to the local data of the
 * circuit's canister, so a reservation and its commit name the same object; both do nothing when
 * the circuit, its canister or that data is missing.
 */
using System;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// The part of a can item that one circuit dispenses.
    /// </summary>
    public class hDispensingCanItemCircuit : hNotifyPropertyChanged, IDispensingCanItemCircuit
    {
        private ICircuit _Circuit;
        /// <summary>
        /// Starts as a fresh amount, so Amount is non-null until null is assigned.
        /// </summary>
        private IDispensingAmount _Amount = new hDispensingAmount();
        private E_DispensingType _DispensingType;
        private E_DispensingCanItemStatus _CanItemStatus;
        private string _ColorantBatch;
        private IDispensingCanItem _Parent;
        private bool _RefillAfterDispenseNeeded;
        private bool _IsRecirculation;
        /// <summary>
        /// Unset times keep DateTime.MinValue, which DispensingTime reads as not set.
        /// </summary>
        private DateTime _StartedDateTime;
        private DateTime _TerminatedDateTime;
        private object _DispenserCalibrationInfo;
        private object[] _ApplicationSpecificInfo;

        public hDispensingCanItemCircuit() { }

        /// <summary>
        /// Only records the item; hDispensingCanItem.InsertItem sets the same link when the part is
        /// added to it.
        /// </summary>
        public hDispensingCanItemCircuit(IDispensingCanItem pParent) : this()
        {
            _Parent = pParent;
        }

        public ICircuit Circuit { get { return _Circuit; } set { if (value != _Circuit) { _Circuit = value; OnPropertyChanged("Circuit"); } } }
        public IDispensingAmount Amount { get { return _Amount; } set { if (value != _Amount) { _Amount = value; OnPropertyChanged("Amount"); } } }
        public E_DispensingType DispensingType { get { return _DispensingType; } set { if (value != _DispensingType) { _DispensingType = value; OnPropertyChanged("DispensingType"); } } }

        public E_DispensingCanItemStatus CanItemStatus
        {
            get { return _CanItemStatus; }
            set { if (value != _CanItemStatus) { _CanItemStatus = value; OnPropertyChanged("CanItemStatus"); OnPropertyChanged("IsDispensing"); } }
        }

        public bool IsDispensing { get { return _CanItemStatus == E_DispensingCanItemStatus.Dispensing; } }

        public string ColorantBatch { get { return _ColorantBatch; } set { if (value != _ColorantBatch) { _ColorantBatch = value; OnPropertyChanged("ColorantBatch"); } } }
        public IDispensingCanItem Parent { get { return _Parent; } set { if (value != _Parent) { _Parent = value; OnPropertyChanged("Parent"); } } }
        public bool RefillAfterDispenseNeeded { get { return _RefillAfterDispenseNeeded; } set { if (value != _RefillAfterDispenseNeeded) { _RefillAfterDispenseNeeded = value; OnPropertyChanged("RefillAfterDispenseNeeded"); } } }
        public bool IsRecirculation { get { return _IsRecirculation; } set { if (value != _IsRecirculation) { _IsRecirculation = value; OnPropertyChanged("IsRecirculation"); } } }
        /// <summary>
        /// Both times feed DispensingTime, so it is notified with either.
        /// </summary>
        public DateTime StartedDateTime { get { return _StartedDateTime; } set { if (value != _StartedDateTime) { _StartedDateTime = value; OnPropertyChanged("StartedDateTime"); OnPropertyChanged("DispensingTime"); } } }
        public DateTime TerminatedDateTime { get { return _TerminatedDateTime; } set { if (value != _TerminatedDateTime) { _TerminatedDateTime = value; OnPropertyChanged("TerminatedDateTime"); OnPropertyChanged("DispensingTime"); } } }

        /// <summary>Zero until both times are set.</summary>
        public TimeSpan DispensingTime
        {
            // Example: started 10:00:00 and terminated 10:00:12 give 12 s; a terminated time still
            // at MinValue lies before the start and gives zero, as does any end before the start.
            get { return (_StartedDateTime == DateTime.MinValue || _TerminatedDateTime < _StartedDateTime) ? TimeSpan.Zero : _TerminatedDateTime - _StartedDateTime; }
        }

        /// <summary>
        /// Assigned and notified without an equality check, so every assignment raises the change.
        /// </summary>
        public object DispenserCalibrationInfo { get { return _DispenserCalibrationInfo; } set { _DispenserCalibrationInfo = value; OnPropertyChanged("DispenserCalibrationInfo"); } }
        public object[] ApplicationSpecificInfo { get { return _ApplicationSpecificInfo; } set { _ApplicationSpecificInfo = value; OnPropertyChanged("ApplicationSpecificInfo"); } }

        /// <summary>
        /// Reserves this amount in the local data of the circuit's canister.
        /// </summary>
        public virtual void CreateCanisterReservation()
        {
            _Circuit?.ParentCanister?.LocalData?.AddReservation(this);
        }

        /// <summary>
        /// Commits the reservation: the canister's local data takes the dispensed amount off.
        /// </summary>
        public virtual void CommitCanisterReservation()
        {
            _Circuit?.ParentCanister?.LocalData?.CommitReservation(this);
        }
    }
}
