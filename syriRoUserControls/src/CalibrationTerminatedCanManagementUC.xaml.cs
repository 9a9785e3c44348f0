/*
 * WPF view for the end of calibration where the canister is handled, taking its view model through
 * the constructor. When the control loads, a TELREVEXCalibrationRefillCanisterAtTheEndOfProcessVM
 * is given a callback that moves keyboard focus to btnYes once initialization has run.
 */
using System.Windows;
using System.Windows.Controls;
using syriRo.ViewModels;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for CalibrationTerminatedCanManagementUC.xaml
    /// </summary>
    public partial class CalibrationTerminatedCanManagementUC : UserControl
    {
        public CalibrationTerminatedCanManagementUC(object pDataContext)
        {
            InitializeComponent();
            DataContext = pDataContext;
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // For any other data context, including null, no callback is assigned and btnYes
                // is not focused by this path.
                if (DataContext != null && DataContext is TELREVEXCalibrationRefillCanisterAtTheEndOfProcessVM)
                {
                    (DataContext as TELREVEXCalibrationRefillCanisterAtTheEndOfProcessVM).InitializationExecutedRequiredAction = () => { UCsUtilities.SetFocus(this.Dispatcher, btnYes); };
                }
            }
            catch (System.Exception ex)
            {
                // The failure is logged under the control's type name and not rethrown.
                velveVex.LogManager.GetLogger(this.GetType().Name).Error("Runtime error", ex);
            }
        }
    }
}
