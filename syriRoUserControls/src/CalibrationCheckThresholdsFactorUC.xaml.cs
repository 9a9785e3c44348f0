/*
 * Loads its XAML layout and binds it to the given object; ViewModelToUCConverter builds it for a
 * TELREVEXCalibrationCheckThresholdsFactorVM.
 */
using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for CalibrationCheckThresholdsFactorUC.xaml
    /// </summary>
    public partial class CalibrationCheckThresholdsFactorUC : UserControl
    {
        public CalibrationCheckThresholdsFactorUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
    }
}
