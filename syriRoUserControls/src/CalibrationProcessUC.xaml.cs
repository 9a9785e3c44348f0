/*
 * Hosts a calibration view bound to the object given to its constructor. It disables the whole
 * control while its calibration popup is open and re-enables it when the popup closes. Errors in
 * those two handlers are logged rather than thrown, and the class raises PropertyChanged for any
 * property name passed in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for CalibrationProcessUC.xaml
    /// </summary>
    public partial class CalibrationProcessUC : UserControl, INotifyPropertyChanged
    {
        private velveVex.ILog _Log;

        public CalibrationProcessUC(object pDataContext)
        {
            InitializeComponent();

            this.DataContext = pDataContext;

            // The logger is named after the runtime type, so a derived control logs under its own
            // class name.
            _Log = velveVex.LogManager.GetLogger(this.GetType().Name); 
        }


        private void CalibrationPopup_Opened(object sender, EventArgs e)
        {
            try
            {    
                // Disabling the control keeps the controls behind the popup from taking input
                // until the popup's Closed handler turns it back on.
                this.IsEnabled = false;
            }      
            catch (Exception myEx)
            {
                _Log.Error("Runtime error", myEx); 
            }
        }

        private void CalibrationPopup_Closed(object sender, EventArgs e)
        {
            try
            {
                this.IsEnabled = true;
            }
            catch (Exception myEx)
            {
                _Log.Error("Runtime error", myEx);
            }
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
    }
}
