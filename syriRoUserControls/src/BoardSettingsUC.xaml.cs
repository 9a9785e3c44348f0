using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for BoardSettingsUC.xaml
    /// </summary>
    public partial class BoardSettingsUC : UserControl
    {
        public BoardSettingsUC()
        {
            InitializeComponent();
        }
    }
}
