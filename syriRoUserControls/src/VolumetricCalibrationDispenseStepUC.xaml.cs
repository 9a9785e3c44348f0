/*
 * Shows the dispense step of volumetric calibration, bound to the data context passed in by the
 * caller. Its code does nothing beyond that binding and PropertyChanged support.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace syriRo.UserControls
{
	/// <summary>
	/// Interaction logic for VolumetricCalibrationDispenseStepUC.xaml
	/// </summary>
	public partial class VolumetricCalibrationDispenseStepUC : UserControl,INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>
        /// InitializeComponent runs before the data context is set, so bindings attach to the
        /// supplied object.
        /// </summary>
        public VolumetricCalibrationDispenseStepUC(Object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
        #endregion
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so that subclasses can extend it; it is a no-op when nothing subscribes.
        /// </summary>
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
