/*
 * Holds a single flag, starting true, for whether manual commands are offered in user maintenance,
 * raising PropertyChanged when it changes.
 */
using System.ComponentModel;

namespace syriRo.Dispenser
{
    public class TELREVEXUserMaintenanceAvailableOperations : INotifyPropertyChanged
    {
        public TELREVEXUserMaintenanceAvailableOperations()
        {

        }

        private bool _ManualCommandsAvailable = true;

        public bool ManualCommandsAvailable
        {
            get
            {
                return _ManualCommandsAvailable;
            }
            set
            {
                // Raises a notification only when the value differs from the stored one.
                if (value != _ManualCommandsAvailable)
                {
                    _ManualCommandsAvailable = value;
                    OnPropertyChanged("ManualCommandsAvailable");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }

    }
}
