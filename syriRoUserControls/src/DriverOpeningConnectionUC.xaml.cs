/*
 * Loads its XAML layout, then binds it to the object passed in; ViewModelToUCConverter creates it
 * for a TELREVEXDriverOpeningConnectionVM.
 */
using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for DriverOpeningConnectionUC.xaml
    /// </summary>
    public partial class DriverOpeningConnectionUC : UserControl
    {
        public DriverOpeningConnectionUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
    }
}
