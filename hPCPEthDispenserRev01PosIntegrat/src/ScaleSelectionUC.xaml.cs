/*
 * Hosts the scale selection view: it takes its data context from the caller and reports a
 * content-driven size mode. It disposes a TELREVEXScaleSelectionVM data context when the control
 * unloads, and refreshes eight value bindings whenever the scale model selection changes.
 */
using syriRo.UserControls;
using System.Windows;
using System.Windows.Controls;

namespace hPCPEthDispenserRev01PosIntegrator
{
    /// <summary>
    /// Interaction logic for ScaleSelectionUC.xaml
    /// </summary>
    public partial class ScaleSelectionUC : UserControl, IBaseUC
    {
        #region Constructor
        /// <summary>
        /// ScaleSelectionUC constructor
        /// </summary>
        /// <param name="pDataContext"></param>
        public ScaleSelectionUC(object pDataContext)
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
        public E_BaseUCResizeRequiredMode SizeMode { 
            get
            {
                return E_BaseUCResizeRequiredMode.CONTENT;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// View unloaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The type test on its own already rejects null. Any other kind of data context is
                // left undisposed, and any exception from Dispose is swallowed so unloading goes
                // on.
                if (DataContext != null && DataContext is TELREVEXScaleSelectionVM)
                    (DataContext as TELREVEXScaleSelectionVM).Dispose();
            }
            catch { }
        }
        /// <summary>
        /// Scale model changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScaleModelComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Each gv control rebuilds its value binding so that the fields follow the newly
                // selected model. The calls share one try block, so if one throws, the rest are
                // skipped and the error is swallowed.
                gvBaudRate.ReCreateValueBinding();
                gvDataBits.ReCreateValueBinding();
                gvSteadyTolerance.ReCreateValueBinding();
                gvFromScaleSteadyInfoCounter.ReCreateValueBinding();
                gvScaleDigits.ReCreateValueBinding();
                gvSteadyMinCount.ReCreateValueBinding();
                gvSteadyMinTime.ReCreateValueBinding();
                gvTareTolerance.ReCreateValueBinding();
            }
            catch { }
        }
        #endregion
    }
}
