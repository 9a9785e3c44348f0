/*
 * Binds the calibration layout to the object passed in and forwards its four button clicks to that
 * object when it is a TELREVEXCalibrationVM.
 */
using System.Windows;
using System.Windows.Controls;
using syriRo.ViewModels;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for CalibrationUC.xaml
    /// </summary>
    public partial class CalibrationUC : UserControl
    {
        public CalibrationUC(object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }

        /// <summary>
        /// Null whenever the data context is any other type, so every click handler below then does
        /// nothing.
        /// </summary>
        private TELREVEXCalibrationVM ViewModel { get { return DataContext as TELREVEXCalibrationVM; } }

        private void Details_Click(object sender, RoutedEventArgs e) { ViewModel?.ShowCircuitCalibrationSessionDetailsPopup(); }

        private void Copy_Click(object sender, RoutedEventArgs e) { ViewModel?.CopyToClipboard(); }

        private void Paste_Click(object sender, RoutedEventArgs e) { ViewModel?.PasteFromClipboard(); }

        private void ApplyToAll_Click(object sender, RoutedEventArgs e) { ViewModel?.ApplyToAll(); }
    }
}
