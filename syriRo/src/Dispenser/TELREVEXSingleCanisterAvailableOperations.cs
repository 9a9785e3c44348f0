/*
 * Holds nine flags for which operations are offered on a single canister, each raising
 * PropertyChanged with its own property name when its value changes. Every flag starts true except
 * ManageFillUpPresets, which starts false.
 */
using System.ComponentModel;

namespace syriRo.Dispenser
{
    public class TELREVEXSingleCanisterAvailableOperations : INotifyPropertyChanged
    {
        public TELREVEXSingleCanisterAvailableOperations()
        {

        }

        /// <summary>
        /// Defaults apply until a setter is called; there is no constructor argument to change
        /// them.
        /// </summary>
        private bool _ChangeLevelDirectly = true;
        private bool _RefillCanisterAdvancedMode = true;
        private bool _AgitationCommands = true;
        private bool _PurgeCommand = true;
        private bool _SetAssociationCommand = true;
        /// <summary>
        /// The only flag here that starts disabled.
        /// </summary>
        private bool _ManageFillUpPresets = false;
        private bool _ShowFullEmptyButtonsInRefillWin = true;
        private bool _AllowCanisterCapacityEdit = true;
        private bool _AllowWarnAndAdviseLevelEdit = true;

        public bool ChangeLevelDirectly
        {
            get { return _ChangeLevelDirectly; }
            set
            {
                // Assigning the current value again raises no event, so bound listeners see only
                // real changes.
                if (_ChangeLevelDirectly != value)
                {
                    _ChangeLevelDirectly = value;
                    OnPropertyChanged("ChangeLevelDirectly");

                }
            }
        }

        public bool RefillCanisterAdvancedMode
        {
            get { return _RefillCanisterAdvancedMode; }
            set
            {
                // Same change-only notification as the other flags.
                if (_RefillCanisterAdvancedMode != value)
                {
                    _RefillCanisterAdvancedMode = value;
                    OnPropertyChanged("RefillCanisterAdvancedMode");

                }
            }
        }
        public bool AgitationCommands
        {
            get { return _AgitationCommands; }
            set
            {
                if (_AgitationCommands != value)
                {
                    _AgitationCommands = value;
                    OnPropertyChanged("AgitationCommands");

                }
            }
        }

        public bool PurgeCommand
        {
            get { return _PurgeCommand; }
            set
            {
                // Same change-only notification as the other flags.
                if (_PurgeCommand != value)
                {
                    _PurgeCommand = value;
                    OnPropertyChanged("PurgeCommand");
                }
            }
        }
        public bool SetAssociationCommand
        {
            get { return _SetAssociationCommand; }
            set
            {
                // The comparison is written the other way round but behaves the same as in the
                // flags above.
                if (value != _SetAssociationCommand)
                {
                    _SetAssociationCommand = value;
                    OnPropertyChanged("SetAssociationCommand");
                }
            }
        }

        public bool ManageFillUpPresets
        {
            get
            {
                return _ManageFillUpPresets;
            }
            set
            {
                // Raises a notification only when the value differs from the stored one.
                if (value != _ManageFillUpPresets)
                {
                    _ManageFillUpPresets = value;
                    OnPropertyChanged("ManageFillUpPresets");
                }
            }
        }

        public bool ShowFullEmptyButtonsInRefillWin
        {
            get
            {
                return _ShowFullEmptyButtonsInRefillWin;
            }
            set
            {
                // Raises a notification only when the value differs from the stored one.
                if (value != _ShowFullEmptyButtonsInRefillWin)
                {
                    _ShowFullEmptyButtonsInRefillWin = value;
                    OnPropertyChanged("ShowFullEmptyButtonsInRefillWin");
                }
            }
        }

        public bool AllowCanisterCapacityEdit
        {
            get { return _AllowCanisterCapacityEdit; }
            set
            {
                if (value != _AllowCanisterCapacityEdit)
                {
                    // Raises a notification only when the value differs from the stored one.
                    _AllowCanisterCapacityEdit = value;
                    OnPropertyChanged("AllowCanisterCapacityEdit");
                }
            }
        }

        public bool AllowWarnAndAdviseLevelEdit
        {
            get { return _AllowWarnAndAdviseLevelEdit; }
            set
            {
                if (value != _AllowWarnAndAdviseLevelEdit)
                {
                    // Raises a notification only when the value differs from the stored one.
                    _AllowWarnAndAdviseLevelEdit = value;
                    OnPropertyChanged("AllowWarnAndAdviseLevelEdit");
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
