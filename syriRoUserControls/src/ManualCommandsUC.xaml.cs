using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for ManualCommandsUC.xaml
    /// </summary>
    public partial class ManualCommandsUC : UserControl
    {
        public ManualCommandsUC()
        {
            InitializeComponent();
        }
    }
}
