using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for CapSettingsUC.xaml
    /// </summary>
    public partial class CapSettingsUC : UserControl
    {
        public CapSettingsUC()
        {
            InitializeComponent();
        }
    }
}
