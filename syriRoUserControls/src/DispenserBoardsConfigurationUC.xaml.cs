/*
 * Loads its XAML layout and binds it to the given object; ViewModelToUCConverter builds it for a
 * TELREVEXDispenserBoardsConfigurationVM.
 */
using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for DispenserBoardsConfigurationUC.xaml
    /// </summary>
    public partial class DispenserBoardsConfigurationUC : UserControl
    {
        public DispenserBoardsConfigurationUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
    }
}
