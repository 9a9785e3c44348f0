/*
 * Loads its XAML layout and binds it to the given object; ViewModelToUCConverter builds it for a
 * TELREVEXDispenserConnectionSettingsVM.
 */
using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for DispenserConnectionSettingsUC.xaml
    /// </summary>
    public partial class DispenserConnectionSettingsUC : UserControl
    {
        public DispenserConnectionSettingsUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
    }
}
