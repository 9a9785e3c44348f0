/*
 * Loads its XAML layout, then binds it to the object passed in; ViewModelToUCConverter creates it
 * for a TELREVEXConnectionSettingsChangedVM.
 */
using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for ConnectionSettingsChangedUC.xaml
    /// </summary>
    public partial class ConnectionSettingsChangedUC : UserControl
    {
        public ConnectionSettingsChangedUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
    }
}
