/*
 * Loads its XAML layout and binds it to the given object; ViewModelToUCConverter builds it for a
 * TELREVEXCalibrationCheckGlobalFactorVM.
 */
using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for CalibrationCheckGlobalFactorUC.xaml
    /// </summary>
    public partial class CalibrationCheckGlobalFactorUC : UserControl
    {
        public CalibrationCheckGlobalFactorUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
    }
}
