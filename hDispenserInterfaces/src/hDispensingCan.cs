/*
 * Represents a can to dispense as an observable list of items, each made a child of the can when
 * inserted. It also holds the can's info, its status and the flags that steer the dispensing.
 * Totals, tolerance and busy state are computed from the items and status on each read rather than
 * stored. Clone builds a fresh can of the same runtime type that carries the info and the required
 * amounts only, ready to be dispensed again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace hDispenserInterfaces
{
    /// <summary>
    /// A can to dispense: its items (colorants), info, status and total amount.
    /// </summary>
    public class hDispensingCan : ObservableCollection<IDispensingCanItem>, IDispensingCan
    {
        protected velveVex.ILog _Log = velveVex.LogManager.GetLogger("hDispensingCan");
        private E_DispensingCanStatus _Status;
        private IDispensingCanInfo _Info;
        private E_DispensingType _DispensingType;
        private bool _ProceedAnyway;
        private bool _AbortIfNotEnoughtQty;
        private bool _AbortIfInPurgeAlarm;
        private int _CompletationCounter;
        private object _DispenserCalibrationInfo;
        private object[] _ApplicationSpecificInfo;
        private E_PrepareCanToDispenseResult _CurrentPrepareCanToDispenseResult;
        private object _CurrentDevice;

        public hDispensingCan()
        {
            // GetNewCanInfoInstance is virtual and called from the constructor, so an override
            // runs before the subclass's own constructor body and cannot rely on fields that body
            // sets.
            Info = GetNewCanInfoInstance();
        }

        public virtual IDispensingCanInfo GetNewCanInfoInstance()
        {
            return new hDispensingCanInfo();
        }

        /// <summary>
        /// Null when Info is some other IDispensingCanInfo implementation.
        /// </summary>
        public hDispensingCanInfo CastedInfo => Info as hDispensingCanInfo;

        public E_DispensingCanStatus Status
        {
            get { return _Status; }
            // IsBusy depends on the status, so its change is raised too.
            set { if (value != _Status) { _Status = value; OnPropertyChanged("Status"); OnPropertyChanged("IsBusy"); } }
        }

        /// <summary>
        /// The sum of the items' required and dispensed amounts.
        /// </summary>
        public IDispensingAmount TotalAmount
        {
            get
            {
                // Millilitres and grams are summed separately, an item without an amount counts as
                // zero, and an empty can gives zero; items needing 10 ml and 5 ml give a required
                // total of 15 ml.
                var res = new hDispensingAmount();
                res.RequiredAmount.Ml = this.Sum(item => item.Amount?.RequiredAmount?.Ml ?? 0);
                res.RequiredAmount.G = this.Sum(item => item.Amount?.RequiredAmount?.G ?? 0);
                res.DispensedAmount.Ml = this.Sum(item => item.Amount?.DispensedAmount?.Ml ?? 0);
                res.DispensedAmount.G = this.Sum(item => item.Amount?.DispensedAmount?.G ?? 0);
                return res;
            }
        }

        public IDispensingCanInfo Info
        {
            get { return _Info; }
            set
            {
                if (value != _Info)
                {
                    _Info = value;
                    // Only hDispensingCanInfo has a Parent to set; this is what links a cloned
                    // info to its new can.
                    if (value is hDispensingCanInfo) ((hDispensingCanInfo)value).Parent = this;
                    OnPropertyChanged("Info");
                }
            }
        }

        public E_DispensingType DispensingType
        {
            get { return _DispensingType; }
            set { if (value != _DispensingType) { _DispensingType = value; OnPropertyChanged("DispensingType"); } }
        }

        public bool ProceedAnyway { get { return _ProceedAnyway; } set { if (value != _ProceedAnyway) { _ProceedAnyway = value; OnPropertyChanged("ProceedAnyway"); } } }
        public bool AbortIfNotEnoughtQty { get { return _AbortIfNotEnoughtQty; } set { if (value != _AbortIfNotEnoughtQty) { _AbortIfNotEnoughtQty = value; OnPropertyChanged("AbortIfNotEnoughtQty"); } } }
        public bool AbortIfInPurgeAlarm { get { return _AbortIfInPurgeAlarm; } set { if (value != _AbortIfInPurgeAlarm) { _AbortIfInPurgeAlarm = value; OnPropertyChanged("AbortIfInPurgeAlarm"); } } }
        public int CompletationCounter { get { return _CompletationCounter; } set { if (value != _CompletationCounter) { _CompletationCounter = value; OnPropertyChanged("CompletationCounter"); } } }
        public object DispenserCalibrationInfo { get { return _DispenserCalibrationInfo; } set { _DispenserCalibrationInfo = value; OnPropertyChanged("DispenserCalibrationInfo"); } }
        public object[] ApplicationSpecificInfo { get { return _ApplicationSpecificInfo; } set { _ApplicationSpecificInfo = value; OnPropertyChanged("ApplicationSpecificInfo"); } }

        public E_PrepareCanToDispenseResult CurrentPrepareCanToDispenseResult
        {
            get { return _CurrentPrepareCanToDispenseResult; }
            set { if (value != _CurrentPrepareCanToDispenseResult) { _CurrentPrepareCanToDispenseResult = value; OnPropertyChanged("CurrentPrepareCanToDispenseResult"); } }
        }

        /// <summary>Any object the caller keeps with the can (the view model showing it).</summary>
        public object GenericObject { get; set; }

        public object CurrentDevice { get { return _CurrentDevice; } set { _CurrentDevice = value; OnPropertyChanged("CurrentDevice"); } }

        /// <summary>
        /// While started and not yet at a final status.
        /// </summary>
        public bool IsBusy
        {
            // Started, InProgress, CurrentDispenseComplete and RefillAfterDispenseNeeded count as
            // busy; any other status, including the default, does not.
            get { return _Status == E_DispensingCanStatus.Started || _Status == E_DispensingCanStatus.InProgress || _Status == E_DispensingCanStatus.CurrentDispenseComplete || _Status == E_DispensingCanStatus.RefillAfterDispenseNeeded; }
        }

        public void ResetCurrentPrepareCanToDispenseResults()
        {
            // The can's own result goes back to Undefined, while each item's result goes to Ok.
            CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.Undefined;
            foreach (IDispensingCanItem item in this)
                item.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.Ok;
        }

        public IEnumerable<IDispensingCanItem> GetDeviceInvolvedItems(object pDevice)
        {
            // The query is deferred: it runs when enumerated and sees the items present at that
            // time, and it skips items with no device list.
            return this.Where(item => item.InvolvedDevices != null && item.InvolvedDevices.Contains(pDevice));
        }

        /// <summary>True when every item is in tolerance.</summary>
        public bool IsInTolerance { get { return this.All(item => item.IsInTolerance); } }

        protected override void InsertItem(int index, IDispensingCanItem item)
        {
            // Add and Insert both pass through here, so every non-null item ends up parented to
            // this can; the check skips reassigning an item that already belongs to it.
            if (item != null && item.Parent != this)
                item.Parent = this;
            base.InsertItem(index, item);
        }

        /// <summary>
        /// A new can of the same type with a copy of the info and of the items' required amounts,
        /// nothing dispensed yet.
        /// </summary>
        public virtual hDispensingCan Clone()
        {
            // The runtime type must have a public parameterless constructor; that constructor
            // already creates a fresh Info, which is replaced only when this can holds an
            // hDispensingCanInfo.
            var res = (hDispensingCan)Activator.CreateInstance(GetType());
            if (CastedInfo != null)
                res.Info = CastedInfo.Clone();
            res.DispensingType = DispensingType;
            res.ProceedAnyway = ProceedAnyway;
            res.AbortIfNotEnoughtQty = AbortIfNotEnoughtQty;
            res.AbortIfInPurgeAlarm = AbortIfInPurgeAlarm;
            // These objects are shared with the source, not copied; status, counter, prepare
            // result, device and GenericObject keep their defaults.
            res.DispenserCalibrationInfo = DispenserCalibrationInfo;
            res.ApplicationSpecificInfo = ApplicationSpecificInfo;
            foreach (IDispensingCanItem item in this)
            {
                // Every item becomes an hDispensingCanItem whatever the source item's type, and it
                // shares the source item's component info.
                var newItem = new hDispensingCanItem(res)
                {
                    ComponentInfo = item.ComponentInfo,
                    DispensingType = item.DispensingType,
                    DispenserCalibrationInfo = item.DispenserCalibrationInfo,
                    ApplicationSpecificInfo = item.ApplicationSpecificInfo,
                    DispenseExternally = item.DispenseExternally
                };
                newItem.Amount.ColorantSW = item.Amount.ColorantSW;
                // Only the required amount is copied; the dispensed amount stays as the new item
                // created it.
                newItem.Amount.RequiredAmount.FromAmount(item.Amount.RequiredAmount);
                // A tolerance is cloned only when the source item had one set; otherwise the new
                // item keeps its own default.
                if (!item.Amount.HasDefaultTolerance)
                    newItem.Amount.Tolerance = (IDispensingTolerance)item.Amount.Tolerance.Clone();
                res.Add(newItem);
            }
            return res;
        }

        public virtual void Dispose() { }

        protected void OnPropertyChanged(string pPropertyName)
        {
            // ObservableCollection's own OnPropertyChanged takes event args; this overload lets
            // the setters pass a property name.
            OnPropertyChanged(new PropertyChangedEventArgs(pPropertyName));
        }
    }
}
