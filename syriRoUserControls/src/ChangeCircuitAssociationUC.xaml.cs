/*
 * A user control that takes its data context from the caller at construction and, in its load
 * handler, asks UCsUtilities.SetFocus to focus cmbItems.
 */
using System.Windows;
using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for ChangeCircuitAssociationUC.xaml
    /// </summary>
    public partial class ChangeCircuitAssociationUC : UserControl
    {
        public ChangeCircuitAssociationUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception from the focus call is caught and discarded, so it never propagates
            // out of the event handler.
            try
            {
                UCsUtilities.SetFocus(this.Dispatcher, cmbItems);
            }
            catch
            {
            }
        }
    }
}
