/*
 * Holds flags for which operations on all canisters are offered, raising PropertyChanged when a
 * stored flag changes. When the parent is an XFDispenser, the getters of CanistersSetLevel,
 * PurgeAllCanisters and PurgeInAlarmCanisters return false whatever is stored, while
 * ShowAdvancedSettings is returned as stored.
 */
using System.ComponentModel;
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    public class TELREVEXCanistersAvailableOperations : INotifyPropertyChanged
    {
        /// <summary>
        /// May be null, in which case every flag is returned as stored.
        /// </summary>
        private hVirtualDispenser _Parent = null;

        public TELREVEXCanistersAvailableOperations(hVirtualDispenser pParent)
        {
            _Parent = pParent;
        }

        private bool _CanistersSetLevel = true;

        public bool CanistersSetLevel
        {
            get
            {

                // The override applies at read time, so a value set on an XFDispenser is kept but
                // hidden; because the setter compares with the stored field, it can raise a change
                // event while this getter still returns false.
                if (_Parent != null && _Parent is XFDispenser)
                {
                    return false;
                }

                return _CanistersSetLevel;
            }
            set
            {
                if (_CanistersSetLevel != value)
                {
                    _CanistersSetLevel = value;
                    OnPropertyChanged("CanistersSetLevel");
                }
            }
        }
        private bool _PurgeAllCanisters = true;

        public bool PurgeAllCanisters
        {
            get
            {

                // Same parent check as CanistersSetLevel; with a null parent the stored value is
                // returned.
                if (_Parent != null && _Parent is XFDispenser)
                {
                    return false;
                }

                return _PurgeAllCanisters;
            }
            set
            {
                if (_PurgeAllCanisters != value)
                {
                    _PurgeAllCanisters = value;
                    OnPropertyChanged("PurgeAllCanisters");
                }
            }
        }

        private bool _PurgeInAlarmCanisters = true;
        public bool PurgeInAlarmCanisters
        {
            get
            {

                // Same read-time override as the other purge flag.
                if (_Parent != null && _Parent is XFDispenser)
                {
                    return false;
                }

                return _PurgeInAlarmCanisters;
            }
            set
            {
                if (_PurgeInAlarmCanisters != value)
                {
                    _PurgeInAlarmCanisters = value;
                    OnPropertyChanged("PurgeInAlarmCanisters");
                }
            }
        }

        private bool _ShowAdvancedSettings = true;
        /// <summary>
        /// Not affected by the parent type, unlike the three flags above.
        /// </summary>
        public bool ShowAdvancedSettings
        {
            get
            {
                return _ShowAdvancedSettings;
            }
            set
            {
                if (value != _ShowAdvancedSettings)
                {
                    _ShowAdvancedSettings = value;
                    OnPropertyChanged("ShowAdvancedSettings");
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
