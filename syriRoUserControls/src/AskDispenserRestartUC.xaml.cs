/*
 * Loads its XAML layout, then binds it to the object passed in; ViewModelToUCConverter creates it
 * for a TELREVEXAskDispenserRestartVM.
 */
using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for AskDispenserRestartUC.xaml
    /// </summary>
    public partial class AskDispenserRestartUC : UserControl
    {
        public AskDispenserRestartUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
    }
}
