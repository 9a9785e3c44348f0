/*
 * Loads its XAML layout and binds it to the object passed in; ViewModelToUCConverter creates it
 * for a TELREVEXCalibrationManualScaleConfirmationVM.
 */
using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for CalibrationManualScaleConfirmationUC.xaml
    /// </summary>
    public partial class CalibrationManualScaleConfirmationUC : UserControl
    {
        public CalibrationManualScaleConfirmationUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
    }
}
