using syriRo.UserControls;
using System.Windows;
using System.Windows.Controls;

namespace hPCPEthDispenserRev01PosIntegrator
{
    /// <summary>
    /// Interaction logic for ManageConnectionLostUC.xaml
    /// </summary>
    public partial class ManageConnectionLostUC : UserControl, IBaseUC
    {
        #region Constructor
        /// <summary>
        /// ManageConnectionLostUC constructor
        /// </summary>
        /// <param name="pDataContext"></param>
        public ManageConnectionLostUC(object pDataContext)
        {
            // Setup and i18n
            this.InitializeComponent();

            // Assign the DataContext and events
            this.DataContext = pDataContext;
        }
        #endregion

        #region Interface IBaseUC
        /// <summary>
        /// SizeMode property
        /// </summary>
        public E_BaseUCResizeRequiredMode SizeMode 
        { 
            // This always returns CONTENT. Unlike ScaleSelectionUC, this view does not dispose its
            // DataContext when it is unloaded.
            get
            {
                return E_BaseUCResizeRequiredMode.CONTENT;
            }
        }
        #endregion
    }
}
