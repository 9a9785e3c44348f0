using System.Windows;
using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for ServiceUC.xaml: the boards' settings part shows only when the
    /// caller asks for settings in the service window.
    /// </summary>
    public partial class ServiceUC : UserControl
    {
        public ServiceUC(object pDataContext, bool pShowSettingsInServiceWin)
        {
            InitializeComponent();
            spSettings.Visibility = pShowSettingsInServiceWin ? Visibility.Visible : Visibility.Collapsed;
            this.DataContext = pDataContext;
        }
    }
}
