/*
 * Collects dispense test results as an observable list of per-canister groups, each holding
 * sub-collections of result items. It records its creation time and can flatten all nested items
 * into a single list. Because the class lists INotifyPropertyChanged again and declares a new
 * public event, subscribers reached through that interface get this class's event, which carries
 * only the names passed to OnPropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace syriRo.Dispenser
{
    public class DispenseTestResults : ObservableCollection<CanisterDispensesTestResults>, INotifyPropertyChanged
    {
        #region Fields

        private DateTime _StartingDT = DateTime.MinValue;

        #endregion

        #region Constructors

        public DispenseTestResults()
        {
            // Goes through the private setter, which raises PropertyChanged, but no handler can be
            // attached yet during construction.
            StartingDT = DateTime.Now;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Builds a new collection on every get, so the result is a snapshot: later changes to the
        /// groups do not show in it, and no notification announces them.
        /// </summary>
        public ObservableCollection<DispenseTestResultItem> AllItems
        {
            get
            {
                ObservableCollection<DispenseTestResultItem> vReturn = new ObservableCollection<DispenseTestResultItem>();

                // All three loops run from last to first, so the output is fully reversed; for
                // group 0 holding items [i0, i1] and group 1 holding [i2], the result is [i2, i1,
                // i0].
                for (int vGroupIndex = Count - 1; vGroupIndex >= 0; vGroupIndex--)
                {
                    for (int vSubGroupIndex = this[vGroupIndex].Count - 1; vSubGroupIndex >= 0; vSubGroupIndex--)
                    {
                        for (int vItemIndex = this[vGroupIndex][vSubGroupIndex].Count - 1; vItemIndex >= 0; vItemIndex--)
                        {
                            vReturn.Add(this[vGroupIndex][vSubGroupIndex][vItemIndex]);
                        }
                    }
                }

                return vReturn;
            }
        }

        public DateTime StartingDT
        {
            get { return _StartingDT; }
            private set
            {
                // Raises the event only when the value actually changes; setting the same time
                // twice notifies once.
                if (value != _StartingDT)
                {
                    _StartingDT = value;
                    OnPropertyChanged(nameof(StartingDT));
                }
            }
        }

        #endregion

        #region Events

        public new event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string pPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
        }

        #endregion
    }
}
