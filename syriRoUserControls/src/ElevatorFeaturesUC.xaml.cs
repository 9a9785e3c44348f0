using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for ElevatorFeaturesUC.xaml
    /// </summary>
    public partial class ElevatorFeaturesUC : UserControl
    {
        public ElevatorFeaturesUC()
        {
            InitializeComponent();
        }
    }
}
