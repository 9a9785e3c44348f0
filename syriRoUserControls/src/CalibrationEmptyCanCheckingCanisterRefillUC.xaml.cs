/*
 * Shows the canister refill step of empty-can checking during calibration; the caller supplies the
 * data context and the control does no work of its own.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace syriRo.UserControls
{
	/// <summary>
	/// Interaction logic for CalibrationEmptyCanCheckingCanisterRefillUC.xaml
	/// </summary>
	public partial class CalibrationEmptyCanCheckingCanisterRefillUC : UserControl,INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>
        /// The XAML tree is built before the data context is set, so bindings resolve against the
        /// context passed in.
        /// </summary>
        public CalibrationEmptyCanCheckingCanisterRefillUC(Object pDataContext)
        {
            InitializeComponent();
            this.DataContext = pDataContext;
        }
        #endregion
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so that a subclass can add its own handling; it is a no-op when nothing
        /// subscribes.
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
