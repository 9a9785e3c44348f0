/*
 * Models the results of dispense tests as three nested observable collections:
 * CanisterDispensesTestResults holds groups, each DispenseTestResultGroup holds result rows, and
 * each DispenseTestResultItem is either a pause or a dispense that wraps an IDispensingCanItem.
 * Rows derive their display strings, tolerance state and percentage deviation from their
 * dispensing-can item. They re-raise change notifications when that item or its dispensed amount
 * changes. Groups listen to their rows, forward IsInTolerance, and compute mean, sample standard
 * deviation, min, max and relative deviation in ml over the Dispense rows only. Parent links run
 * upward from row to group to canister results to canister, and are used for the canister name and
 * the default dispensing type. Most computed getters catch exceptions, log them and return a
 * default value instead of throwing.
 */
using hDispenserInterfaces;
using velveVex;
using hSharedStringsPCL.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace syriRo.Dispenser {
    /// <summary>
    /// One run of test rows for a canister; it re-exposes its rows' tolerance as a single
    /// group-level flag and derives ml statistics from them.
    /// </summary>
    public class DispenseTestResultGroup : System.Collections.ObjectModel.ObservableCollection<DispenseTestResultItem>, INotifyPropertyChanged {
        /// <summary>
        /// Logger named after the runtime type; it is created in Initialize, so the catch blocks
        /// depend on that having run first.
        /// </summary>
        private ILog _Log;
        /// <summary>
        /// Owning results collection, walked up to the features to choose ml-first or g-first
        /// formatting.
        /// </summary>
        private CanisterDispensesTestResults _Parent;

        public DispenseTestResultGroup(CanisterDispensesTestResults pParent) {
            Initialize(pParent);
        }
        /// <summary>
        /// Lazily filtered, so each Count, Sum or First call re-enumerates the rows; Pause and None
        /// rows never enter the statistics.
        /// </summary>
        private IEnumerable<DispenseTestResultItem> DispenseItems {
            get {
                return this.Where((item) => item.Type == E_DispenseTestResultType.Dispense);
            }
        }
        public CanisterDispensesTestResults Parent {
            get {
                return _Parent;
            }
        }
        /// <summary>
        /// Uses the first row that has a dispensing-can item and takes its required amount as the
        /// group's. If the parent chain to Features is null it falls back to volume. For example,
        /// required 10 ml / 12.5 g with a Volume default appends "10 ml (12.5 g)". If no row has an
        /// item, the null dereference is caught and only the resource prefix is returned.
        /// </summary>
        public string RequiredAmountDescription {
            get {
                string lRetVal = string.Format("{0}: ", Resources.Test);
                try {
                    var lDispensingCanItem = (this.FirstOrDefault((item) => item.DispensingCanItem != null))?.DispensingCanItem;
                    bool lIsByVolume = true;
                    if (_Parent?.Canister?.Parent?.Parent?.Features != null) {
                        lIsByVolume = _Parent.Canister.Parent.Parent.Features.DefaultDispensingType == E_DispensingType.Volume;
                    }
                    if (lIsByVolume) {
                        lRetVal += string.Format("{0} ml ({1} g)", lDispensingCanItem.Amount.RequiredAmount.Ml, lDispensingCanItem.Amount.RequiredAmount.G);
                    } else {
                        lRetVal += string.Format("{0} g ({1} ml)", lDispensingCanItem.Amount.RequiredAmount.G, lDispensingCanItem.Amount.RequiredAmount.Ml);
                    }
                } catch (Exception ex) {
                    _Log.Error("Runtime error", ex);
                }
                return lRetVal;
            }
        }
        /// <summary>
        /// Checks every row, pauses included; pauses always count as OK, and an empty group yields
        /// true.
        /// </summary>
        public bool IsInTolerance {
            get {
                return this.All((item) => item.IsToleranceOk);
            }
        }
        /// <summary>
        /// Same Dispense-only filter as the private DispenseItems, exposed publicly.
        /// </summary>
        public IEnumerable<DispenseTestResultItem> DispensesItems {
            get {
                return this.Where((item) => item.Type == E_DispenseTestResultType.Dispense);
            }
        }
        /// <summary>
        /// Arithmetic mean of dispensed ml. For example, 10.0, 10.2 and 9.8 give 10.0. It returns 0
        /// with no Dispense rows, and also returns 0 (after logging) when any of them lacks a can
        /// item or amount.
        /// </summary>
        public double Average {
            get {
                double lRetVal = 0;
                try {
                    IEnumerable<DispenseTestResultItem> lItems = DispenseItems;
                    if (lItems != null && lItems.Count() > 0) {
                        lRetVal = lItems.Sum((item) => item.DispensingCanItem.Amount.DispensedAmount.Ml) / lItems.Count();
                    }
                } catch (Exception ex) {
                    _Log.Error("Runtime error", ex);
                }
                return lRetVal;
            }
        }
        /// <summary>
        /// Sample standard deviation, dividing by n−1, so it needs at least two Dispense rows and
        /// is 0 otherwise. For example, 10.0, 10.2 and 9.8 have mean 10.0. The squared deviations
        /// 0, 0.04 and 0.04 sum to 0.08, which divided by 2 is 0.04, giving a result of 0.2.
        /// </summary>
        public double StdDeviationMl {
            get {
                double lRetVal = 0;
                try {
                    IEnumerable<DispenseTestResultItem> lItems = DispenseItems;
                    if (lItems != null && lItems.Count() > 1) {
                        // Average is a computed property, so it is re-evaluated over all rows for
                        // every term of this sum.
                        lRetVal = lItems.Sum((item) => Math.Pow(item.DispensingCanItem.Amount.DispensedAmount.Ml - Average, 2));
                        lRetVal = Math.Sqrt(lRetVal / (lItems.Count() - 1));
                    }
                } catch (Exception ex) {
                    _Log.Error("Runtime error", ex);
                }
                return lRetVal;
            }
        }
        /// <summary>
        /// Smallest dispensed ml among Dispense rows; 0 when there are none, which cannot be told
        /// apart from a real 0.
        /// </summary>
        public double MinDispensedValue {
            get {
                double lRetVal = 0;
                try {
                    IEnumerable<DispenseTestResultItem> lItems = DispenseItems;
                    if (lItems != null && lItems.Count() > 0) {
                        lRetVal = lItems.Min((item) => item.DispensingCanItem.Amount.DispensedAmount.Ml);
                    }
                } catch (Exception ex) {
                    _Log.Error("Runtime error", ex);
                }
                return lRetVal;
            }
        }
        /// <summary>
        /// Largest dispensed ml among Dispense rows; 0 when there are none.
        /// </summary>
        public double MaxDispensedValue {
            get {
                double lRetVal = 0;
                try {
                    IEnumerable<DispenseTestResultItem> lItems = DispenseItems;
                    if (lItems != null && lItems.Count() > 0) {
                        lRetVal = lItems.Max((item) => item.DispensingCanItem.Amount.DispensedAmount.Ml);
                    }
                } catch (Exception ex) {
                    _Log.Error("Runtime error", ex);
                }
                return lRetVal;
            }
        }
        /// <summary>
        /// Standard deviation as a percentage of the first Dispense row's required ml. For example,
        /// a deviation of 0.2 against 10 ml gives 2. A required ml of 0 gives a double division by
        /// zero, which yields Infinity or NaN rather than an exception.
        /// </summary>
        public double CalculatedPercDeviation {
            get {
                double lRetVal = 0;
                try {
                    IEnumerable<DispenseTestResultItem> lItems = DispenseItems;
                    if (lItems != null && lItems.Count() > 0) {
                        lRetVal = (this.StdDeviationMl * 100) / lItems.First().DispensingCanItem.Amount.RequiredAmount.Ml;
                    }
                } catch (Exception ex) {
                    _Log.Error("Runtime error", ex);
                }
                return lRetVal;
            }
        }
        /// <summary>
        /// Hooks CollectionChanged so that rows added later get their PropertyChanged wired. At
        /// construction the collection is empty, so rows are actually hooked through that handler.
        /// </summary>
        private void Initialize(CanisterDispensesTestResults pParent) {
            try {
                _Log = LogManager.GetLogger(this.GetType().Name);
                _Parent = pParent;
                CollectionChanged += DispenseTestResultGroup_CollectionChanged;
                foreach (DispenseTestResultItem lItem in this) {
                    if (lItem != null) {
                        lItem.PropertyChanged += Item_PropertyChanged;
                    }
                }
            } catch (Exception ex) {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// Subscribes to added rows and unsubscribes from removed ones, so removed rows stop
        /// forwarding IsInTolerance to this group. A null entry makes the cast yield null, and the
        /// resulting exception is logged, which stops the remaining items in that batch.
        /// </summary>
        private void DispenseTestResultGroup_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            try {
                if (e.NewItems != null && e.NewItems.Count > 0) {
                    foreach (var lItem in e.NewItems) {
                        (lItem as DispenseTestResultItem).PropertyChanged += Item_PropertyChanged;
                    }
                }
                if (e.OldItems != null && e.OldItems.Count > 0) {
                    foreach (var lItem in e.OldItems) {
                        (lItem as DispenseTestResultItem).PropertyChanged -= Item_PropertyChanged;
                    }
                }
            } catch (Exception ex) {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// Only IsInTolerance is forwarded. The statistics raise no notification of their own, so
        /// bindings must re-read them. A null PropertyName throws inside Equals and is logged.
        /// </summary>
        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            try {
                if (e.PropertyName.Equals("IsInTolerance")) {
                    this.OnPropertyChanged("IsInTolerance");
                }
            } catch (Exception ex) {
                _Log.Error("Runtime error", ex);
            }
        }
        #region INotifyPropertyChanged Members
        /// <summary>
        /// Raised by this class only for IsInTolerance, through OnPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string pPropertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
        }
        #endregion
    }
    /// <summary>
    /// One row of a test run. A Dispense row mirrors a dispensing-can item, while Pause and None
    /// rows carry only times and counters.
    /// </summary>
    public class DispenseTestResultItem : System.ComponentModel.INotifyPropertyChanged {
        private ILog _Log;
        private DispenseTestResultGroup _Parent;
        private E_DispenseTestResultType _Type;
        /// <summary>
        /// DateTime.MinValue marks "not set"; EndDTString checks for it, StartDTString does not.
        /// </summary>
        private DateTime _StartDT = DateTime.MinValue;
        private DateTime _EndDT = DateTime.MinValue;
        /// <summary>
        /// Together with _TotalDispenseNumber this feeds CurrentDispenseString.
        /// </summary>
        private int _CurrentDispenseNumber;
        private int _TotalDispenseNumber;
        private IDispensingCanItem _DispensingCanItem;
        /// <summary>
        /// Display names of the circuits of the current can item, rebuilt in the DispensingCanItem
        /// setter.
        /// </summary>
        private List<string> _InvolvedCircuits = new List<string>();
        public DispenseTestResultItem(E_DispenseTestResultType pType, DispenseTestResultGroup pParent) {
            _Log = LogManager.GetLogger(this.GetType().Name);
            _Parent = pParent;
            // Goes through the setter, which raises change events only when pType differs from the
            // field's default value.
            this.Type = pType;
        }
        /// <summary>
        /// Decides unit order from the first element's dispensing type: Weight or Amount means
        /// grams first. With no item or no elements it is false, so volume comes first.
        /// </summary>
        private bool IsByWeight {
            get {
                bool lRetVal = false;
                try {
                    if (DispensingCanItem != null && DispensingCanItem.Count > 0) {
                        lRetVal = DispensingCanItem.First().DispensingType == E_DispensingType.Weight || DispensingCanItem.First().DispensingType == E_DispensingType.Amount;
                    }
                } catch (Exception ex) {
                    _Log.Error("Runtime error", ex);
                    lRetVal = false;
                }
                return lRetVal;
            }
        }
        public DispenseTestResultGroup Parent {
            get {
                return _Parent;
            }
        }
        /// <summary>
        /// For Dispense rows, the status of the can item's Parent is mapped to one of four resource
        /// texts, and statuses not listed leave it empty. A missing can item throws, which is
        /// logged, and the result is "". Pause rows show the pause text and None rows show nothing.
        /// </summary>
        public string Description {
            get {
                string lRetVal = "";
                try {
                    switch (Type) {
                        case E_DispenseTestResultType.Dispense:
                            switch (this.DispensingCanItem.Parent.Status) {
                                case E_DispensingCanStatus.Null:
                                case E_DispensingCanStatus.NotInitialized:
                                case E_DispensingCanStatus.Initializing:
                                case E_DispensingCanStatus.Initialized:
                                case E_DispensingCanStatus.WaitingForUserInteraction:
                                    lRetVal = Resources.Initialized;
                                    break;
                                case E_DispensingCanStatus.DispensingInProgress:
                                    lRetVal = Resources.DispenseInProgress;
                                    break;
                                case E_DispensingCanStatus.Unexpected:
                                case E_DispensingCanStatus.Error:
                                case E_DispensingCanStatus.GenericError:
                                case E_DispensingCanStatus.Timeout:
                                case E_DispensingCanStatus.AspirationTimeout:
                                case E_DispensingCanStatus.ClosureTimeout:
                                case E_DispensingCanStatus.OverpressionStandby:
                                case E_DispensingCanStatus.DispensedUnderFlow:
                                case E_DispensingCanStatus.DispensedOverFlow:
                                case E_DispensingCanStatus.DispensedMaxAttempts:
                                case E_DispensingCanStatus.NotDispensedMaxAttempts:
                                case E_DispensingCanStatus.OperationError:
                                case E_DispensingCanStatus.DispensingError_ConnectionNotAvailable:
                                case E_DispensingCanStatus.DispensingError_EmptySupply:
                                case E_DispensingCanStatus.DispensingError_DeviceCommunicationError:
                                case E_DispensingCanStatus.DispensingError_LinkError:
                                case E_DispensingCanStatus.DispensingError_UnknownHardwareError:
                                case E_DispensingCanStatus.DispensingError_PreviousDispenseWasNotRetired:
                                    lRetVal = Resources.DispenseFailed;
                                    break;
                                case E_DispensingCanStatus.WaitingForNotification:
                                case E_DispensingCanStatus.DispensedCompleted:
                                    lRetVal = Resources.DispenseCompleted;
                                    break;
                            }
                            break;
                        case E_DispenseTestResultType.Pause:
                            lRetVal = Resources.Pause;
                            break;
                        case E_DispenseTestResultType.None:
                            break;
                    }
                } catch (Exception ex) {
                    _Log.Error("Runtime error", ex);
                }
                return lRetVal;
            }
        }
        /// <summary>
        /// The '/' and ':' in this custom format are the culture's date and time separators, so the
        /// output varies by current culture. An unset start prints the MinValue date.
        /// </summary>
        public string StartDTString {
            get {
                return this.StartDT.ToString("dd/MM/yyyy HH:mm:ss");
            }
        }
        /// <summary>
        /// Stays empty until EndDT has been given a value other than MinValue, so unfinished rows
        /// show no end time.
        /// </summary>
        public string EndDTString {
            get {
                string lRetVal = "";
                try {
                    if (!this.EndDT.Equals(DateTime.MinValue)) {
                        lRetVal = this.EndDT.ToString("dd/MM/yyyy HH:mm:ss");
                    }
                } catch { }
                return lRetVal;
            }
        }
        /// <summary>
        /// Only Dispense rows get text, and unit order comes from this row's IsByWeight rather than
        /// the group's features. Values are not rounded, unlike DispensedAmountString.
        /// </summary>
        public string RequiredAmountString {
            get {
                string lRetVal = "";
                try {
                    if (this.Type == E_DispenseTestResultType.Dispense) {
                        if (this.IsByWeight) {
                            lRetVal = string.Format("{0} g ({1} ml)", this.DispensingCanItem.Amount.RequiredAmount.G, this.DispensingCanItem.Amount.RequiredAmount.Ml);
                        } else {
                            lRetVal = string.Format("{0} ml ({1} g)", this.DispensingCanItem.Amount.RequiredAmount.Ml, this.DispensingCanItem.Amount.RequiredAmount.G);
                        }
                    }
                } catch (Exception ex) {
                    _Log.Error("Runtime error", ex);
                }
                return lRetVal;
            }
        }
        /// <summary>
        /// Empty until the can item has a dispensed amount. Both units are rounded to two decimals
        /// with Math.Round's default to-even midpoint rule.
        /// </summary>
        public string DispensedAmountString {
            get {
                string lRetVal = "";
                try {
                    if (this.Type == E_DispenseTestResultType.Dispense) {
                        if (DispensingCanItem?.Amount?.DispensedAmount != null) {
                            if (this.IsByWeight) {
                                lRetVal = string.Format("{0} g ({1} ml)", Math.Round(this.DispensingCanItem.Amount.DispensedAmount.G, 2), Math.Round(this.DispensingCanItem.Amount.DispensedAmount.Ml, 2));
                            } else {
                                lRetVal = string.Format("{0} ml ({1} g)", Math.Round(this.DispensingCanItem.Amount.DispensedAmount.Ml, 2), Math.Round(this.DispensingCanItem.Amount.DispensedAmount.G, 2));
                            }
                        }
                    }
                } catch (Exception ex) {
                    _Log.Error("Runtime error", ex);
                }
                return lRetVal;
            }
        }
        /// <summary>
        /// Built from the current dispense number and DispensedAmountString, so Pause rows end with
        /// an empty amount part.
        /// </summary>
        public string FullDescription {
            get {
                string lRetVal = "";
                try {
                    lRetVal = string.Format("{0} {1}: {2} {3}", Resources.DispenseNumber, this.CurrentDispenseNumber, Resources.Dispensed, this.DispensedAmountString);
                } catch (Exception ex) {
                    _Log.Error("Runtime error", ex);
                }
                return lRetVal;
            }
        }
        /// <summary>
        /// Dispense rows without a can item and all non-Dispense rows are Undefined. With a can
        /// item, the row reports Yes while the numeric CanItemStatus is 2 or less, and defers to
        /// the item's own IsInTolerance above that.
        /// </summary>
        public E_TestItemInTolerance IsInTolerance {
            get {
                E_TestItemInTolerance lRetVal = E_TestItemInTolerance.Yes;
                if (Type == E_DispenseTestResultType.Dispense) {
                    if (DispensingCanItem != null) {
                        if ((int)this.DispensingCanItem.CanItemStatus > 2) {
                            lRetVal = this.DispensingCanItem.IsInTolerance ? E_TestItemInTolerance.Yes : E_TestItemInTolerance.No;
                        }
                    } else {
                        lRetVal = E_TestItemInTolerance.Undefined;
                    }
                } else {
                    lRetVal = E_TestItemInTolerance.Undefined;
                }
                return lRetVal;
            }
        }
        /// <summary>
        /// Pause and None rows are always OK so they never fail the group. A Dispense row passes
        /// only on Yes, so Undefined counts as a failure.
        /// </summary>
        public bool IsToleranceOk {
            get {
                switch (Type) {
                    case E_DispenseTestResultType.Dispense:
                        return this.IsInTolerance == E_TestItemInTolerance.Yes;
                    case E_DispenseTestResultType.Pause:
                    case E_DispenseTestResultType.None:
                    default:
                        return true;
                }
            }
        }
        /// <summary>
        /// Signed deviation in percent on the unit-neutral Amount values. For example, required 10
        /// and dispensed 10.5 give 5, and dispensed 9.5 gives -5. It stays 0 when either amount is
        /// missing.
        /// </summary>
        public double DeviationPerc {
            get {
                double lRetVal = 0; ;
                try {
                    if (DispensingCanItem?.Amount?.RequiredAmount != null && DispensingCanItem?.Amount?.DispensedAmount != null) {
                        lRetVal = (this.DispensingCanItem.Amount.DispensedAmount.Amount - this.DispensingCanItem.Amount.RequiredAmount.Amount) * 100 / this.DispensingCanItem.Amount.RequiredAmount.Amount;
                    }
                } catch (Exception ex) {
                    _Log.Error("Runtime error", ex);
                }
                return lRetVal;
            }
        }
        /// <summary>
        /// Walks row to group to canister results with no null checks or try/catch, so a Dispense
        /// row without parents throws to the caller.
        /// </summary>
        public string CanisterName {
            get {
                string lRetVal = "";
                if (this.Type == E_DispenseTestResultType.Dispense) {
                    lRetVal = this.Parent.Parent.CanisterName;
                }
                return lRetVal;
            }
        }
        /// <summary>
        /// The setter raises Description and both tolerance properties as well, since all of them
        /// branch on Type; an unchanged value raises nothing.
        /// </summary>
        public E_DispenseTestResultType Type {
            get {
                return _Type;
            }
            set {
                if (!value.Equals(_Type)) {
                    _Type = value;
                    this.OnPropertyChanged("Type");
                    this.OnPropertyChanged("Description");
                    this.OnPropertyChanged("IsToleranceOk");
                    this.OnPropertyChanged("IsInTolerance");
                }
            }
        }
        public DateTime StartDT {
            get {
                return _StartDT;
            }
            set {
                if (!value.Equals(_StartDT)) {
                    _StartDT = value;
                    this.OnPropertyChanged("StartDT");
                    this.OnPropertyChanged("StartDTString");
                    this.OnPropertyChanged("Description");
                }
            }
        }
        /// <summary>
        /// It also raises DispensedAmountString, so bindings re-read the dispensed amount once the
        /// row is finished.
        /// </summary>
        public DateTime EndDT {
            get {
                return _EndDT;
            }
            set {
                if (!value.Equals(_EndDT)) {
                    _EndDT = value;
                    this.OnPropertyChanged("EndDT");
                    this.OnPropertyChanged("EndDTString");
                    this.OnPropertyChanged("Description");
                    this.OnPropertyChanged("DispensedAmountString");
                }
            }
        }
        /// <summary>
        /// It also raises CurrentDispenseString, which is built from this value and
        /// TotalDispenseNumber.
        /// </summary>
        public int CurrentDispenseNumber {
            get {
                return _CurrentDispenseNumber;
            }
            set {
                if (!value.Equals(_CurrentDispenseNumber)) {
                    _CurrentDispenseNumber = value;
                    this.OnPropertyChanged("CurrentDispenseNumber");
                    this.OnPropertyChanged("CurrentDispenseString");
                }
            }
        }
        /// <summary>
        /// Like CurrentDispenseNumber, it also refreshes CurrentDispenseString.
        /// </summary>
        public int TotalDispenseNumber {
            get {
                return _TotalDispenseNumber;
            }
            set {
                if (!value.Equals(_TotalDispenseNumber)) {
                    _TotalDispenseNumber = value;
                    this.OnPropertyChanged("TotalDispenseNumber");
                    this.OnPropertyChanged("CurrentDispenseString");
                }
            }
        }
        /// <summary>
        /// Empty only when both counters are 0; for example, 3 and 10 give "3 / 10", and 0 of 10
        /// gives "0 / 10".
        /// </summary>
        public string CurrentDispenseString {
            get {
                if (CurrentDispenseNumber == 0 && TotalDispenseNumber == 0) {
                    return "";
                } else {
                    return string.Format("{0} / {1}", CurrentDispenseNumber, TotalDispenseNumber);
                }
            }
        }
        /// <summary>
        /// Changes are detected by reference. The old item's PropertyChanged handler is removed
        /// before the new one is attached, so a replaced item stops driving this row.
        /// </summary>
        public IDispensingCanItem DispensingCanItem {
            get {
                return _DispensingCanItem;
            }
            set {
                if (value != _DispensingCanItem) {
                    if (_DispensingCanItem != null) {
                        _DispensingCanItem.PropertyChanged -= DispensingCanItem_PropertyChanged;
                    }
                    _DispensingCanItem = value;
                    this.OnPropertyChanged("DispensingCanItem");
                    this.OnPropertyChanged("RequiredAmountString");
                    this.OnPropertyChanged("IsInTolerance");
                    this.OnPropertyChanged("IsToleranceOk");
                    if (DispensingCanItem != null) {
                        DispensingCanItem.PropertyChanged += DispensingCanItem_PropertyChanged;
                        // Only the DispensedAmount object present at assignment is observed; its
                        // "Amount" changes refresh DispensedAmountString.
                        if (DispensingCanItem.Amount?.DispensedAmount != null) {
                            DispensingCanItem.Amount.DispensedAmount.PropertyChanged += DispensedAmountPropertyChanged;
                        }
                        // A new list replaces the old one, with one display name per element in
                        // index order. A null Circuit or Settings throws here, and the setter has
                        // no catch.
                        _InvolvedCircuits = new List<string>();
                        for (int lIdx = 0; lIdx < DispensingCanItem.Count; lIdx++) {
                            _InvolvedCircuits.Add(DispensingCanItem[lIdx].Circuit.Settings.DisplayName);
                        }
                        this.OnPropertyChanged("InvolvedCircuits");
                        this.OnPropertyChanged("InvolvedCircuitsStr");

                    }
                }
            }
        }
        /// <summary>
        /// Returns the live list; it is replaced rather than edited when a new can item is
        /// assigned.
        /// </summary>
        public List<string> InvolvedCircuits {
            get {
                return _InvolvedCircuits;
            }
        }
        /// <summary>
        /// Joins the circuit names with "|" and no trailing separator; for example, A, B and C give
        /// "A|B|C", and an empty list gives "".
        /// </summary>
        public string InvolvedCircuitsStr {
            get {
                string lRetVal = "";
                try {
                    List<string> lCircuits = this.InvolvedCircuits;
                    if (lCircuits != null) {
                        for (int lIdx = 0; lIdx < lCircuits.Count; lIdx++) {
                            lRetVal += lCircuits[lIdx];
                            if (lIdx < lCircuits.Count - 1) {
                                lRetVal += "|";
                            }
                        }
                    }
                } catch (Exception ex) {
                    _Log.Error("Runtime error", ex);
                }
                return lRetVal;
            }
        }
        /// <summary>
        /// Reacts only to "Amount", re-raising the formatted dispensed string.
        /// </summary>
        private void DispensedAmountPropertyChanged(object sender, PropertyChangedEventArgs e) {
            try {
                if (e.PropertyName.Equals("Amount")) {
                    this.OnPropertyChanged("DispensedAmountString");
                }
            } catch (Exception ex) {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// A CanItemStatus change also refreshes Description. Both CanItemStatus and IsInTolerance
        /// re-raise the row's tolerance pair, because IsInTolerance reads both. The group then
        /// forwards IsInTolerance in turn.
        /// </summary>
        private void DispensingCanItem_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            try {
                bool lUpdate = false;
                if (e.PropertyName.Equals("CanItemStatus")) {
                    this.OnPropertyChanged("Description");
                    lUpdate = true;
                } else if (e.PropertyName.Equals("IsInTolerance")) {
                    lUpdate = true;
                }
                if (lUpdate) {
                    this.OnPropertyChanged("IsInTolerance");
                    this.OnPropertyChanged("IsToleranceOk");
                }
            } catch (Exception ex) {
                _Log.Error("Runtime error", ex);
            }
        }
        #region INotifyPropertyChanged Members
        /// <summary>
        /// Raised for every dependent property name listed in the setters and in the two forwarding
        /// handlers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string pPropertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
        }
        #endregion
    }

    /// <summary>
    /// The dispense test results of one canister: a group of result rows a test run.
    /// </summary>
    public class CanisterDispensesTestResults : System.Collections.ObjectModel.ObservableCollection<DispenseTestResultGroup>
    {
        /// <summary>
        /// Only stores the canister; groups are added by callers through the collection methods.
        /// </summary>
        public CanisterDispensesTestResults(ICanister pCanister)
        {
            Canister = pCanister;
        }

        /// <summary>
        /// Set once here; the groups reach it through their Parent to read features and names.
        /// </summary>
        public ICanister Canister { get; private set; }

        /// <summary>
        /// When the first test of this canister started.
        /// </summary>
        public DateTime StartingDT { get; set; } = DateTime.Now;

        /// <summary>
        /// The canister's display name, or its number when it has none.
        /// </summary>
        public String CanisterName
        {
            get
            {
                // With no canister the name is empty rather than an exception.
                if (Canister == null)
                {
                    return "";
                }

                String myName = Canister.Settings?.DisplayName;
                // An empty or null display name falls back to the canister number; for example, no
                // display name and Number 7 give "7".
                return String.IsNullOrEmpty(myName) ? Canister.Number.ToString() : myName;
            }
        }
    }
}
