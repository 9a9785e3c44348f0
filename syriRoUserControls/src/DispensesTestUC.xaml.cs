/*
 * Loads its XAML layout and binds it to the object the caller passes, whatever its type.
 */
using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for DispensesTestUC.xaml
    /// </summary>
    public partial class DispensesTestUC : UserControl
    {
        public DispensesTestUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
    }
}
