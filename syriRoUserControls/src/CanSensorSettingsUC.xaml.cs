using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for CanSensorSettingsUC.xaml
    /// </summary>
    public partial class CanSensorSettingsUC : UserControl
    {
        public CanSensorSettingsUC()
        {
            InitializeComponent();
        }
    }
}
