/*
 * Smooths a stream of readings. AddValue appends each sample with its arrival time to a buffer
 * trimmed by count and by age. It then sets FilteredValue to either the buffer average or the
 * average of its most frequent values, rounded to FilterRoundDecimals. If the buffer's spread
 * exceeds MaxAcceptedDelta, older samples are dropped and the new sample alone becomes the
 * filtered value. Settings and results raise PropertyChanged when they change, and
 * ResetFilterValueList drops the buffer so the next AddValue starts a new one. Both methods take a
 * lock that is static, so all instances with the same T share it.
 */
using velveVex;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace syriRo.Protocol
{
    public class ValueFilter<T> : INotifyPropertyChanged
    {
        public enum E_FilterType
        {
            Average = 0,
            MostCommonValue
        }

        #region Objects

        private ILog _Log;

        private E_FilterType _FilterType;
        private ValueItem<T> _LastReceivedValue;
        private ObservableCollection<ValueItem<T>> _Values;
        private double _FilteredValue;
        /// <summary>
        /// Defaults are at most 30 samples, no older than 5000 ms relative to the newest, a spread
        /// of at most 50, and one decimal of rounding.
        /// </summary>
        private int _MaxBufferSize = 30;
        private int _MaxMSec = 5000;
        private double _MaxAcceptedDelta = 50;
        private int _FilterRoundDecimals = 1;

        #endregion

        #region Constructors

        public ValueFilter()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        #endregion

        #region Public Properties

        public int MaxBufferSize
        {
            get { return _MaxBufferSize; }
            set
            {
                if (_MaxBufferSize != value)
                {
                    _MaxBufferSize = value;
                    OnPropertyChanged("MaxBufferSize");
                }
            }
        }

        public int MaxMSec
        {
            get { return _MaxMSec; }
            set
            {
                if (_MaxMSec != value)
                {
                    _MaxMSec = value;
                    OnPropertyChanged("MaxMSec");
                }
            }
        }

        public double MaxAcceptedDelta
        {
            get { return _MaxAcceptedDelta; }
            set
            {
                if (_MaxAcceptedDelta != value)
                {
                    _MaxAcceptedDelta = value;
                    OnPropertyChanged("MaxAcceptedDelta");
                }
            }
        }

        public int FilterRoundDecimals
        {
            get { return _FilterRoundDecimals; }
            set
            {
                if (_FilterRoundDecimals != value)
                {
                    _FilterRoundDecimals = value;
                    OnPropertyChanged("FilterRoundDecimals");
                }
            }
        }

        public E_FilterType FilterType
        {
            get { return _FilterType; }
            set
            {
                if (_FilterType != value)
                {
                    _FilterType = value;
                    OnPropertyChanged("FilterType");
                }
            }
        }

        public ValueItem<T> LastReceivedValue
        {
            get { return _LastReceivedValue; }
            private set
            {
                if (_LastReceivedValue != value)
                {
                    _LastReceivedValue = value;
                    OnPropertyChanged("LastReceivedValue");
                }
            }
        }

        public ObservableCollection<ValueItem<T>> Values
        {
            get { return _Values; }
            private set
            {
                if (_Values != value)
                {
                    _Values = value;
                    OnPropertyChanged("Values");
                }
            }
        }

        public double FilteredValue
        {
            get { return _FilteredValue; }
            private set
            {
                if (_FilteredValue != value)
                {
                    _FilteredValue = value;
                    OnPropertyChanged("FilteredValue");
                }
            }
        }

        #endregion

        #region Private and Protected Properties
        #endregion

        #region Public and Overriden Methods

        public void AddValue(T pValue)
        {
            try
            {
                lock (_LockObj)
                {
                    // The item stamps itself with DateTime.Now on creation, so buffer order is
                    // arrival order.
                    ValueItem<T> myValueItem = new ValueItem<T>() { Value = pValue };

                    // Null both before the first sample and after ResetFilterValueList; a new
                    // collection also raises PropertyChanged for Values.
                    if (Values == null)
                    {
                        Values = new ObservableCollection<ValueItem<T>>();
                    }

                    Values.Add(myValueItem);

                    // Both trims stop at one item, so the newest sample always stays, even with a
                    // MaxBufferSize of 0.
                    while ((Values.Count > 1) && (Values.Count > MaxBufferSize))
                        Values.RemoveAt(0);

                    // Ages are measured from the new sample; removal runs from the front and stops
                    // at the first entry within MaxMSec.
                    while ((Values.Count > 1) && ((myValueItem.ReceivedDateTime - Values[0].ReceivedDateTime).TotalMilliseconds > MaxMSec))
                        Values.RemoveAt(0);

                    Double myTmpFilteredValue = 0;

                    if (Values.Count > 1)
                    {
                        T myMin = Values.Min(item => item.Value);
                        T myMax = Values.Max(item => item.Value);

                        double myMinDbl = Convert.ToDouble(myMin);
                        // With MaxAcceptedDelta 50, samples 100, 120 and 140 have a spread of 40
                        // and are filtered. A following 200 makes the spread 100 and cuts the
                        // buffer to that one sample.
                        if ((Convert.ToDouble(myMax) - myMinDbl) <= MaxAcceptedDelta)
                        {
                            switch (FilterType)
                            {
                                case E_FilterType.Average:
                                    // Plain mean of the buffer: 100, 120 and 140 give 120.
                                    myTmpFilteredValue = Values.Average(item => Convert.ToDouble(item.Value));
                                    break;

                                case E_FilterType.MostCommonValue:
                                    // raggruppo per valore
                                    var myGroupedCommons = from item in Values
                                                           group item by item.Value into g
                                                           orderby -g.Count()
                                                           select g;

                                    // recupero i gruppi con un numero uguale di occorrenze
                                    myTmpFilteredValue = myGroupedCommons
                                                            .Where(item => item.Count().Equals(myGroupedCommons.ElementAt(0).Count()))
                                                            .SelectMany(item => item)
                                                            .Average(item => Convert.ToDouble(item.Value));
                                    break;
                            }
                        }
                        else
                        {
                            // svuota la lista di valori e riparti da capo
                            while (Values.Count > 1)
                                Values.RemoveAt(0);

                            myTmpFilteredValue = Convert.ToDouble(pValue);
                        }
                    }
                    else
                    {
                        // A single sample, such as the first after creation or reset, is used as
                        // it is.
                        myTmpFilteredValue = Convert.ToDouble(pValue);
                    }

                    // A new item each time, so LastReceivedValue always notifies, while
                    // FilteredValue notifies only when the rounded result differs. Handlers run
                    // while the lock is held.
                    LastReceivedValue = myValueItem;
                    FilteredValue = Math.Round(myTmpFilteredValue, FilterRoundDecimals);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public void ResetFilterValueList()
        {
            try
            {
                lock (_LockObj)
                {
                    // FilteredValue and LastReceivedValue keep their last values until the next
                    // AddValue.
                    Values = null;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }

        #endregion

        #region Lock Object

        /// <summary>
        /// Static, hence one lock per closed type ValueFilter&lt;T&gt; across all its instances.
        /// </summary>
        private static Object _LockObj = new object();

        #endregion
    }

    public class ValueItem<T>
    {
        #region Constructors

        public ValueItem()
        {
            // Local time at construction; AddValue's age trimming compares these stamps.
            ReceivedDateTime = DateTime.Now;
        }

        #endregion

        #region Public Properties

        public DateTime ReceivedDateTime { get; internal set; }

        public T Value { get; internal set; }

        #endregion Public Properties
    
        #region Overrides

        public override string ToString()
        {
            try
            {
                // The null-conditional prints a null Value as empty text; only the time of day is
                // shown.
                return string.Format("Value={0}, Time={1}", this.Value?.ToString(), this.ReceivedDateTime.TimeOfDay.ToString());
            }
            catch
            {
                return base.ToString();
            }
        }

        #endregion
    }
}
