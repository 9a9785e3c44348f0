/*
 * Shows a volumetric threshold calibration view bound to the object given to its constructor. It
 * disables the whole control while its calibration popup is open and turns it back on when the
 * popup closes. PropertyChanged is raised through the public virtual OnPropertyChanged for any
 * name passed in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for VolumetricThresholdCalibrationUC.xaml
    /// </summary>
    public partial class VolumetricThresholdCalibrationUC : UserControl, INotifyPropertyChanged
    {
        public VolumetricThresholdCalibrationUC(object pDataContext)
        {
            this.InitializeComponent();

            this.DataContext = pDataContext;
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Methods

        //--------------------------------------------------------------------------------------------------
        public virtual void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }
        //--------------------------------------------------------------------------------------------------
        #endregion

        #region private methods

        //--------------------------------------------------------------------------------------
        private void VolThCalibrationPopup_Closed(object sender, EventArgs e)
        {
            try
            {
                // Re-enables input once the popup closes; any exception here is swallowed
                // silently, without the logging that the popup handlers in CalibrationProcessUC
                // and CanistersUC do.
                this.IsEnabled = true;
            }
            catch
            {

            }
        }
        //--------------------------------------------------------------------------------------
        private void VolThCalibrationPopup_Opened(object sender, EventArgs e)
        {
            try
            {
                // Pairs with the Closed handler: if Closed never runs, the control stays disabled.
                this.IsEnabled = false;

            }
            catch
            {

            }
        }
        //--------------------------------------------------------------------------------------

        #endregion

    }
}
