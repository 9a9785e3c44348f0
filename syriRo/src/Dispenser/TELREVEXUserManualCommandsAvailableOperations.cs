/*
 * Holds one boolean option and raises PropertyChanged with the property's name each time that
 * option actually changes, so subscribed listeners can react.
 */
using System.ComponentModel;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Manual command options for the user. ShowFullRangeSpeed starts false, and its setter does
    /// nothing when given the value already held.
    /// </summary>
    public class TELREVEXUserManualCommandsAvailableOperations : INotifyPropertyChanged
    {
        public TELREVEXUserManualCommandsAvailableOperations()
        {

        }

        /// <summary>
        /// Backing field for ShowFullRangeSpeed, read and written only through that property here.
        /// </summary>
        private bool _ShowReducedAndClassicSpeedsAvailable = false;
        public bool ShowFullRangeSpeed
        {
            get
            {
                return _ShowReducedAndClassicSpeedsAvailable;
            }
            set
            {
                if (value != _ShowReducedAndClassicSpeedsAvailable)
                {
                    _ShowReducedAndClassicSpeedsAvailable = value;
                    // The string must match the property name exactly, since listeners compare it
                    // to tell which property changed.
                    OnPropertyChanged("ShowFullRangeSpeed");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string pPropertyName)
        {
            // With no subscribers the event is null, so this check skips raising it instead of
            // throwing NullReferenceException.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }

    }
}
