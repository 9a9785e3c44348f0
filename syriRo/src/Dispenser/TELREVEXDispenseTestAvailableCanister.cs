/*
 * Wraps one ICanister as a bindable row that shows a display name and colorant code and carries a
 * user-editable flag for whether the canister takes part in the test. Name and code are computed
 * from the wrapped canister on each read, so the Canister setter raises change notifications for
 * them along with its own.
 */
using hDispenserInterfaces;
using hTimers;
using System.ComponentModel;

namespace syriRo.Dispenser
{
    public class TELREVEXDispenseTestAvailableCanister : INotifyPropertyChanged
    {
        #region Fields

        private TELREVEXDispenseTestAvailableCanisters _Parent;
        private ICanister _Canister;
        private bool _IncludeInTest;

        #endregion

        #region Constructors

        /// <summary>
        /// Canister is assigned through its setter, so the three notifications fire, though nothing
        /// can be subscribed yet.
        /// </summary>
        public TELREVEXDispenseTestAvailableCanister(ICanister pCanister, TELREVEXDispenseTestAvailableCanisters pParent)
        {
            Canister = pCanister;
            _Parent = pParent;
        }

        #endregion

        #region Properties

        public ICanister Canister
        {
            get { return _Canister; }
            private set
            {
                if (value != _Canister)
                {
                    _Canister = value;
                    // CanisterName and ColorantCode have no backing fields and are read from
                    // Canister, so bindings must be told to refresh them whenever Canister
                    // changes.
                    OnPropertyChanged(nameof(Canister));
                    OnPropertyChanged(nameof(CanisterName));
                    OnPropertyChanged(nameof(ColorantCode));
                }
            }
        }

        /// <summary>
        /// Prefers the settings' display name and falls back to the canister number when the name
        /// is null or empty.
        /// </summary>
        public string CanisterName
        {
            get
            {
                string vReturn = "";
                try
                {
                    if (Canister?.Settings != null)
                    {
                        vReturn = Canister.Settings.DisplayName;
                    }

                    if (string.IsNullOrEmpty(vReturn))
                    {
                        // If Canister is null, vReturn is still empty here, this dereference
                        // throws, and the catch returns the empty string; any exception returns
                        // whatever vReturn held at that point.
                        vReturn = Canister.Number.ToString();
                    }
                }
                catch { }
                return vReturn;
            }
        }

        public string ColorantCode
        {
            get
            {
                // Returns null when there is no canister or it has no association.
                return Canister?.Association?.ColorantCode;
            }
        }

        public bool IncludeInTest
        {
            get { return _IncludeInTest; }
            // Notifies only when the value changes, so re-checking an already-included canister
            // raises no event.
            set
            {
                if (value != _IncludeInTest)
                {
                    _IncludeInTest = value;
                    OnPropertyChanged(nameof(IncludeInTest));
                }
            }
        }


        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string pPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
        }

        #endregion
    }
}
