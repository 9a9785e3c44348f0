/*
 * Shows the maintenance view in a fixed-size control. The control is disabled while the cap
 * maintenance popup is open and enabled again when it closes. When the control unloads it disposes
 * a TELREVEXMaintenanceVM context. Errors in these handlers are logged. Unlike the calibration
 * options control, closing the popup raises no event to an owner.
 */
using syriRo.ViewModels;
using velveVex;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace syriRo.UserControls
{
	/// <summary>
	/// Interaction logic for MaintenanceUC.xaml
	/// </summary>
	public partial class MaintenanceUC : UserControl,IBaseUC
    {
        #region Declarations
        /// <summary>
        /// Set after InitializeComponent and the data context have been assigned.
        /// </summary>
        private ILog _Log;
        #endregion

        #region Constructors
        public MaintenanceUC(Object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
            _Log = LogManager.GetLogger(this.GetType().Name);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Reports a fixed size to the host through IBaseUC.
        /// </summary>
        public E_BaseUCResizeRequiredMode SizeMode { get { return E_BaseUCResizeRequiredMode.Fixed; } }
        #endregion

        #region UI events
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only a TELREVEXMaintenanceVM is disposed; a context of any other type is left
                // alone.
                if (this.DataContext != null && this.DataContext is TELREVEXMaintenanceVM)
                {
                    (this.DataContext as TELREVEXMaintenanceVM).Dispose();
                }
            }
            catch (Exception ex)
            {
                // Fetches the logger again by type name instead of using the stored field.
                LogManager.GetLogger(this.GetType().Name).Error("Runtime error", ex);
            }
        }
        #endregion
        #region Cap maintenance Popup Events
        /// <summary>
        /// The control stays disabled for as long as the cap maintenance popup is open.
        /// </summary>
        private void Popup_Opened(object sender, EventArgs e)
        {
            try
            {
                this.IsEnabled = false;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// Enabling is the only step on close; no owner is notified.
        /// </summary>
        private void Popup_Closed(object sender, EventArgs e)
        {
            try
            {
                this.IsEnabled = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when there is at least one subscriber.
        /// </summary>
        private void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
        #endregion
    }
}
