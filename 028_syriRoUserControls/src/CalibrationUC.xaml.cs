using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for CalibrationUC.xaml
    /// </summary>
    public partial class CalibrationUC : UserControl
    {
        public CalibrationUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
    }
}
