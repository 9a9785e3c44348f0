/*
 * Holds three flags for which component and alarm options a user gets while dispensing, raising
 * PropertyChanged when a value changes. Only IgnoreComponentInPurgeDispense starts true.
 */
using System.ComponentModel;

namespace syriRo.Dispenser
{
    public class TELREVEXUserDispensingAvailableOperations : INotifyPropertyChanged
    {
        public TELREVEXUserDispensingAvailableOperations()
        {

        }

        /// <summary>
        /// Starts false, so this option is off until set.
        /// </summary>
        private bool _IgnoreComponentInStandardDispense = false;
        /// <summary>
        /// The only flag here that starts true.
        /// </summary>
        private bool _IgnoreComponentInPurgeDispense = true;
        /// <summary>
        /// Starts false, so this option is off until set.
        /// </summary>
        private bool _AllowIgnorePurgeAlarm = false;

        public bool IgnoreComponentInStandardDispense
        {
            get
            {
                return _IgnoreComponentInStandardDispense;
            }
            set
            {
                // Raises a notification only when the value differs from the stored one.
                if (value != _IgnoreComponentInStandardDispense)
                {
                    _IgnoreComponentInStandardDispense = value;
                    OnPropertyChanged("IgnoreComponentInStandardDispense");
                }
            }
        }

        public bool IgnoreComponentInPurgeDispense
        {
            get
            {
                return _IgnoreComponentInPurgeDispense;
            }
            set
            {
                if (value != _IgnoreComponentInPurgeDispense)
                {
                    _IgnoreComponentInPurgeDispense = value;
                    OnPropertyChanged("IgnoreComponentInPurgeDispense");
                }
            }
        }

        public bool AllowIgnorePurgeAlarm
        {
            get
            {
                return _AllowIgnorePurgeAlarm;
            }
            set
            {
                if (value != _AllowIgnorePurgeAlarm)
                {
                    _AllowIgnorePurgeAlarm = value;
                    OnPropertyChanged("AllowIgnorePurgeAlarm");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so a subclass can change how notifications are raised; with no handler attached
        /// nothing happens.
        /// </summary>
        protected virtual void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }

    }
}
