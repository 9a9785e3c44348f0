/*
 * Shows the step of volumetric drop calibration that informs the operator, bound to the data
 * context the caller passes in. It has no event handlers or logic of its own beyond
 * PropertyChanged support.
 */
using syriRo.Dispenser;
using syriRo.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace syriRo.UserControls
{
	/// <summary>
	/// Interaction logic for VolumetricDropCalibrationInformOperatorStepUC.xaml
	/// </summary>
	public partial class VolumetricDropCalibrationInformOperatorStepUC : UserControl,INotifyPropertyChanged
    {

        #region Constructors
        /// <summary>
        /// The XAML tree is built first, then the supplied object becomes the binding source.
        /// </summary>
        public VolumetricDropCalibrationInformOperatorStepUC(Object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
        #endregion
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only if there is at least one subscriber; subclasses may override
        /// it.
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
