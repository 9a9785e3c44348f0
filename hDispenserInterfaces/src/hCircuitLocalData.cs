/*
 * A circuit's local counters are kept here: the last dispense and movement times, its status, a
 * running total and one entry per calendar day. HasDispensed stamps the times and passes an item
 * to UpdateDailyAndTotalDispensedAmount, which adds it to the total and to that day's entry, then
 * trims the day entries down to the capacity. ToXElement and FromXElement write and read the same
 * layout. Initialize binds the data to its circuit and names its file from the circuit's index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Local data of a circuit (last dispense and movement, dispensed totals per day and overall),
    /// saved as L#.xml in the circuits local folder.
    /// </summary>
    public class hCircuitLocalData : hCircuitStorableItem, ICircuitLocalData
    {
        /// <summary>
        /// DateTime.MinValue stands for "never"; FromXElement falls back to it when the element is
        /// missing.
        /// </summary>
        private DateTime _LastDispenseDateTime = DateTime.MinValue;
        private DateTime _LastMovementDateTime = DateTime.MinValue;
        private E_CircuitStatus _CircuitStatus = E_CircuitStatus.Unknown;
        private ICircuitLocalDataDispensedAmountItem _TotalDispensedAmount = new hCircuitLocalDataDispensedAmountItem();
        private List<ICircuitLocalDataDispensedAmountItem> _DailyDispensedAmountList = new List<ICircuitLocalDataDispensedAmountItem>();
        /// <summary>
        /// The number of day entries kept, 30 by default; a value read from the file replaces it.
        /// </summary>
        private int _DailyDispensedAmountListCapacity = 30;

        public hCircuitLocalData() : base() { }

        public DateTime LastDispenseDateTime
        {
            get { return _LastDispenseDateTime; }
            set { if (value != _LastDispenseDateTime) { _LastDispenseDateTime = value; OnPropertyChanged("LastDispenseDateTime"); } }
        }

        public DateTime LastMovementDateTime
        {
            get { return _LastMovementDateTime; }
            set { if (value != _LastMovementDateTime) { _LastMovementDateTime = value; OnPropertyChanged("LastMovementDateTime"); } }
        }

        public E_CircuitStatus CircuitStatus
        {
            get { return _CircuitStatus; }
            set { if (value != _CircuitStatus) { _CircuitStatus = value; OnPropertyChanged("CircuitStatus"); } }
        }

        public ICircuitLocalDataDispensedAmountItem TotalDispensedAmount { get { return _TotalDispensedAmount; } }

        public List<ICircuitLocalDataDispensedAmountItem> DailyDispensedAmountList { get { return _DailyDispensedAmountList; } }

        public int DailyDispensedAmountListCapacity
        {
            get { return _DailyDispensedAmountListCapacity; }
            set { if (value != _DailyDispensedAmountListCapacity) { _DailyDispensedAmountListCapacity = value; OnPropertyChanged("DailyDispensedAmountListCapacity"); } }
        }

        public virtual void Initialize(ICircuit pParent)
        {
            _Parent = pParent;
            // Needs pParent.Settings to exist already; hCircuit.Initialize creates the settings
            // before the local data for this reason.
            SetCircuitFile("L", _Parent.Settings.Index, E_StorableItemSection.Local);
        }

        /// <summary>
        /// Adds the item to the total and to its day's entry; the oldest days beyond the capacity
        /// are dropped.
        /// </summary>
        public void UpdateDailyAndTotalDispensedAmount(ICircuitLocalDataDispensedAmountItem pNewItem)
        {
            _TotalDispensedAmount.Ml += pNewItem.Ml;
            _TotalDispensedAmount.G += pNewItem.G;
            _TotalDispensedAmount.Steps += pNewItem.Steps;
            // The total's DateTime becomes the time of the latest added item; it is not a start
            // date.
            _TotalDispensedAmount.DateTime = pNewItem.DateTime;

            // Matched by calendar date only: dispenses at 09:00 and 17:00 on one day add to the
            // same entry.
            var day = _DailyDispensedAmountList.FirstOrDefault(item => item.DateTime.Date == pNewItem.DateTime.Date);
            if (day == null)
            {
                // A new day entry is stored at midnight of that date, so it matches later items of
                // the same day.
                day = new hCircuitLocalDataDispensedAmountItem() { DateTime = pNewItem.DateTime.Date };
                _DailyDispensedAmountList.Add(day);
            }
            day.Ml += pNewItem.Ml;
            day.G += pNewItem.G;
            day.Steps += pNewItem.Steps;

            // Removes the entry with the earliest date, not the one added first. With capacity 30
            // and 31 entries, one pass drops the oldest day. A capacity of 0 empties the list
            // after each update.
            while (_DailyDispensedAmountList.Count > _DailyDispensedAmountListCapacity)
                _DailyDispensedAmountList.Remove(_DailyDispensedAmountList.OrderBy(item => item.DateTime).First());

            // The references do not change, so the notices are raised by hand to tell bindings
            // that the contents did.
            OnPropertyChanged("TotalDispensedAmount");
            OnPropertyChanged("DailyDispensedAmountList");
        }

        public void HasDispensed(double pDispensedMl, double pDispensedG, uint pDispensedSteps)
        {
            // Counts as a normal dispense, not as recirculation.
            HasDispensed(pDispensedMl, pDispensedG, pDispensedSteps, false);
        }

        /// <summary>
        /// Every movement is counted; only a dispense that is not recirculation moves the last
        /// dispense time.
        /// </summary>
        public virtual void HasDispensed(double pDispensedMl, double pDispensedG, uint pDispensedSteps, bool pIsRecirculation)
        {
            // One DateTime.Now is read and used for both timestamps and for the item, so they
            // match exactly.
            DateTime now = DateTime.Now;
            LastMovementDateTime = now;
            if (!pIsRecirculation)
                LastDispenseDateTime = now;
            // The uint step count widens to the item's ulong Steps without loss.
            UpdateDailyAndTotalDispensedAmount(new hCircuitLocalDataDispensedAmountItem() { DateTime = now, Ml = pDispensedMl, G = pDispensedG, Steps = pDispensedSteps });
        }

        public override XElement ToXElement()
        {
            // The total's element is nested inside a TotalDispensedAmount wrapper, and the daily
            // list holds one element per day; FromXElement reads it back on that basis.
            return new XElement(ClassName,
                new XElement("LastDispenseDateTime", _LastDispenseDateTime),
                new XElement("LastMovementDateTime", _LastMovementDateTime),
                new XElement("CircuitStatus", _CircuitStatus),
                new XElement("DailyDispensedAmountListCapacity", _DailyDispensedAmountListCapacity),
                new XElement("TotalDispensedAmount", _TotalDispensedAmount.ToXElement()),
                new XElement("DailyDispensedAmountList", from item in _DailyDispensedAmountList select item.ToXElement()));
        }

        public override bool FromXElement(XElement pArgs)
        {
            bool res = true;
            try
            {
                // A missing element casts to null and falls back to MinValue. Text that is not a
                // valid date throws, and the catch turns that into false.
                LastDispenseDateTime = (DateTime?)pArgs.Element("LastDispenseDateTime") ?? DateTime.MinValue;
                LastMovementDateTime = (DateTime?)pArgs.Element("LastMovementDateTime") ?? DateTime.MinValue;
                // ToXElement writes the enum's name, which Enum.Parse reads back. A missing
                // element keeps the current status; an unknown name throws and is caught, with the
                // fields above already set.
                if (pArgs.Element("CircuitStatus") != null)
                    CircuitStatus = (E_CircuitStatus)Enum.Parse(typeof(E_CircuitStatus), pArgs.Element("CircuitStatus").Value);
                // A missing element keeps the capacity already held.
                DailyDispensedAmountListCapacity = (int?)pArgs.Element("DailyDispensedAmountListCapacity") ?? _DailyDispensedAmountListCapacity;
                XElement xTotal = pArgs.Element("TotalDispensedAmount");
                // The item's own element is the wrapper's first child; an empty or missing wrapper
                // leaves the total as it was.
                if (xTotal != null && xTotal.HasElements)
                    res &= _TotalDispensedAmount.FromXElement(xTotal.Elements().First());
                // The list is cleared first, so a load replaces the day entries rather than
                // merging with them.
                _DailyDispensedAmountList.Clear();
                XElement xDaily = pArgs.Element("DailyDispensedAmountList");
                if (xDaily != null)
                {
                    foreach (XElement x in xDaily.Elements())
                    {
                        var item = new hCircuitLocalDataDispensedAmountItem();
                        // A bad entry is skipped and makes the result false, while the good ones
                        // are kept. Loaded entries are not checked against the capacity; the next
                        // update trims them.
                        if (item.FromXElement(x))
                            _DailyDispensedAmountList.Add(item);
                        else
                            res = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                res = false;
            }
            return res;
        }
    }

    /// <summary>
    /// An amount a circuit dispensed: on a day, or in total.
    /// </summary>
    public class hCircuitLocalDataDispensedAmountItem : hSynchronizableBaseItem, ICircuitLocalDataDispensedAmountItem
    {
        private DateTime _DateTime;
        private double _G;
        private double _Ml;
        private ulong _Steps;

        /// <summary>
        /// Each setter notifies only on a real change, so adding 0 ml raises nothing.
        /// </summary>
        public DateTime DateTime { get { return _DateTime; } set { if (value != _DateTime) { _DateTime = value; OnPropertyChanged("DateTime"); } } }
        public double G { get { return _G; } set { if (value != _G) { _G = value; OnPropertyChanged("G"); } } }
        public double Ml { get { return _Ml; } set { if (value != _Ml) { _Ml = value; OnPropertyChanged("Ml"); } } }
        public ulong Steps { get { return _Steps; } set { if (value != _Steps) { _Steps = value; OnPropertyChanged("Steps"); } } }

        public XElement ToXElement()
        {
            // The element is named by ClassName; FromXElement reads only the four children,
            // whatever the element is called.
            return new XElement(ClassName,
                new XElement("DateTime", _DateTime),
                new XElement("Ml", _Ml),
                new XElement("G", _G),
                new XElement("Steps", _Steps));
        }

        public bool FromXElement(XElement pArgs)
        {
            try
            {
                // The explicit XElement casts throw on a missing element or unparsable text. The
                // catch returns false, but the fields assigned before the failure keep their new
                // values.
                DateTime = (DateTime)pArgs.Element("DateTime");
                Ml = (double)pArgs.Element("Ml");
                G = (double)pArgs.Element("G");
                Steps = (ulong)pArgs.Element("Steps");
                return true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                return false;
            }
        }
    }
}
