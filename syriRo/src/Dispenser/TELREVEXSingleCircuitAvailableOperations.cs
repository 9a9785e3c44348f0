/*
 * Holds five flags, all starting true, for which settings and commands are offered on a single
 * circuit; each setter raises PropertyChanged with its property name only when the value actually
 * changes.
 */
using System.ComponentModel;

namespace syriRo.Dispenser
{
    public class TELREVEXSingleCircuitAvailableOperations : INotifyPropertyChanged
    {
        public TELREVEXSingleCircuitAvailableOperations()
        {

        }

        /// <summary>
        /// Starts enabled; the same name exists on the single-canister operations as a separate
        /// flag.
        /// </summary>
        private bool _SetAssociationCommand = true;
        public bool SetAssociationCommand
        {
            get { return _SetAssociationCommand; }
            set
            {
                if (value != _SetAssociationCommand)
                {
                    _SetAssociationCommand = value;
                    OnPropertyChanged("SetAssociationCommand");
                }
            }
        }

        /// <summary>
        /// Starts enabled, like every flag in this class.
        /// </summary>
        private bool _ChangeGeneralSettings = true;
        public bool ChangeGeneralSettings
        {
            get { return _ChangeGeneralSettings; }
            set
            {
                // Raises a notification only when the value differs from the stored one.
                if (value != _ChangeGeneralSettings)
                {
                    _ChangeGeneralSettings = value;
                    OnPropertyChanged("ChangeGeneralSettings");
                }
            }
        }

        private bool _ChangePurgeSettings = true;
        public bool ChangePurgeSettings
        {
            get { return _ChangePurgeSettings; }
            set
            {
                // Raises a notification only when the value differs from the stored one.
                if (value != _ChangePurgeSettings)
                {
                    _ChangePurgeSettings = value;
                    OnPropertyChanged("ChangePurgeSettings");
                }
            }
        }

        private bool _ChangePumpSettings = true;
        public bool ChangePumpSettings
        {
            get { return _ChangePumpSettings; }
            set
            {
                // Raises a notification only when the value differs from the stored one.
                if (value != _ChangePumpSettings)
                {
                    _ChangePumpSettings = value;
                    OnPropertyChanged("ChangePumpSettings");
                }
            }
        }


        private bool _ChangeRecirculationSettings = true;
        public bool ChangeRecirculationSettings
        {
            get { return _ChangeRecirculationSettings; }
            set
            {
                // Raises a notification only when the value differs from the stored one.
                if (value != _ChangeRecirculationSettings)
                {
                    _ChangeRecirculationSettings = value;
                    OnPropertyChanged("ChangeRecirculationSettings");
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
