/*
 * Loads its XAML layout and binds it to the object given; ViewModelToUCConverter builds it for a
 * TELREVEXShowCircuitCalibrationSessionDetailsVM.
 */
using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for ShowCircuitCalibrationSessionDetailsUC.xaml
    /// </summary>
    public partial class ShowCircuitCalibrationSessionDetailsUC : UserControl
    {
        public ShowCircuitCalibrationSessionDetailsUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
    }
}
