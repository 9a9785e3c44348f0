using System.Windows.Controls;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for XFFillUpCanisterUC.xaml
    /// </summary>
    public partial class XFFillUpCanisterUC : UserControl
    {
        /// <summary>
        /// Loads its XAML layout and binds it to the object the caller hands in, whatever its type.
        /// </summary>
        public XFFillUpCanisterUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
    }
}
