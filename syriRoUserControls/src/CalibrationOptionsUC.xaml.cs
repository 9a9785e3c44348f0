/*
 * Shows the calibration options and keeps the view model in step with them. While the settings
 * popup is open the control is disabled. When the popup closes, UnlockOwner is raised first and
 * then the control is enabled again. A gravimetric combo box change asks a
 * TELREVEXCalibrationOptionsVM to synchronize its options. On unload the control disposes that
 * view model. Errors in the popup handlers are logged, while errors in the combo box and unload
 * handlers are swallowed.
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
	/// Interaction logic for CalibrationOptionsUC.xaml
	/// </summary>
	public partial class CalibrationOptionsUC : UserControl,INotifyPropertyChanged
    {
        #region Declarations
        /// <summary>
        /// Set after InitializeComponent and the data context, so handlers that fire before
        /// construction ends would see it unset.
        /// </summary>
        private ILog _Log;
        #endregion

        #region Constructors
        public CalibrationOptionsUC(Object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
            _Log = LogManager.GetLogger(this.GetType().Name);
        }
        #endregion
        #region Popup and ComboBox events
        /// <summary>
        /// Disables the whole control while the popup is shown, which stops input to the controls
        /// underneath it.
        /// </summary>
        private void CalibrationSettingsPopup_Opened(object sender, EventArgs e)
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
        /// UnlockOwner is raised before IsEnabled is restored, so subscribers act while this
        /// control is still disabled.
        /// </summary>
        private void CalibrationSettingsPopup_Closed(object sender, EventArgs e)
        {
            try
            {
                OnUnlockOwner();
                this.IsEnabled = true;
            }
            catch(Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        // gravimetric calibration options
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the context is not a TELREVEXCalibrationOptionsVM, the call throws and the error
            // is ignored, so the selection change syncs nothing.
            try
            {
                (this.DataContext as TELREVEXCalibrationOptionsVM).SynchronizeGravimetricCalibrationOptions();
            }
            catch
            {

            }
        }
        #endregion

        #region UI events
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only a TELREVEXCalibrationOptionsVM is disposed; a context of any other type, or
                // a null context, is left alone.
                if(this.DataContext != null && this.DataContext is TELREVEXCalibrationOptionsVM)
                {
                    (this.DataContext as TELREVEXCalibrationOptionsVM).Dispose();
                }
            }
            catch
            {

            }
        }
        #endregion

        #region OnUnlockOwner
        /// <summary>
        /// Lets the owning view learn that the settings popup has closed.
        /// </summary>
        public event EventHandler UnlockOwner;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void OnUnlockOwner()
        {
            if (UnlockOwner != null)
                 UnlockOwner(this, EventArgs.Empty);
        }
        #endregion

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(String pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
        #endregion
    }
}
