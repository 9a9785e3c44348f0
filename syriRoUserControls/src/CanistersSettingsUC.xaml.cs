/*
 * Shows canister settings bound to the object given to its constructor. Its Loaded and Unloaded
 * handlers do nothing, so all of its behavior comes from the XAML and the data context it is
 * handed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using syriRo.ViewModels;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for CanistersSettingsUC.xaml
    /// </summary>
    public partial class CanistersSettingsUC : UserControl
    {
        public CanistersSettingsUC(object pDataContext)
        {
            InitializeComponent();

            this.DataContext = pDataContext;
        }

        //----------------------------------------------------
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        //----------------------------------------------------
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
