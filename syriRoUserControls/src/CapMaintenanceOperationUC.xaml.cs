/*
 * Shows a cap maintenance view bound to the object given to its constructor. It declares
 * PropertyChanged together with a private helper that raises it for a given property name, so only
 * this class can fire the event.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for CapMaintenanceOperationUC.xaml
    /// </summary>
    public partial class CapMaintenanceOperationUC : UserControl, INotifyPropertyChanged
    {
        public CapMaintenanceOperationUC(object pDataContext)
        {
            InitializeComponent();

            this.DataContext = pDataContext;
        }


        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private Methods

        //--------------------------------------------------------------------------------------------------
        private void OnPropertyChanged(string pPropertyName)
        {
            // Checks for subscribers first, since invoking an event with no handlers attached
            // would throw.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }

        //--------------------------------------------------------------------------------------------------
        #endregion

    }
}
