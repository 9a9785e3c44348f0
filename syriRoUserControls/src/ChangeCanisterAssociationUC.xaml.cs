/*
 * Loads its XAML layout and binds it to whatever object the constructor receives; nothing checks
 * that object's type.
 */
using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for ChangeCanisterAssociationUC.xaml
    /// </summary>
    public partial class ChangeCanisterAssociationUC : UserControl
    {
        public ChangeCanisterAssociationUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
    }
}
