/*
 * Shows volumetric threshold calibration details for the data context passed to its constructor.
 * It creates a logger, but its only other behavior is raising PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using velveVex;

namespace syriRo.UserControls
{
    /// <summary>
    /// Description for VolumetricThresholdCalibrationDetailsUC.
    /// </summary>
    public partial class VolumetricThresholdCalibrationDetailsUC : UserControl, INotifyPropertyChanged
    {
        private ILog _Log;

        public VolumetricThresholdCalibrationDetailsUC(Object pDataContext)
        {
            InitializeComponent();

            _Log = LogManager.GetLogger(this.GetType().Name);

            // The data context is assigned once, after the logger exists. No code in this class
            // replaces it later.
            this.DataContext = pDataContext;
        }

        #region [Interface PropertyChanged]
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
        #endregion
    }
}
