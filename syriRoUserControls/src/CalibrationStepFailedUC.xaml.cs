/*
 * Binds its XAML to the given object; ViewModelToUCConverter uses it for both the tare-failed and
 * steady-weight-failed step view models.
 */
using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for CalibrationStepFailedUC.xaml
    /// </summary>
    public partial class CalibrationStepFailedUC : UserControl
    {
        public CalibrationStepFailedUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
    }
}
