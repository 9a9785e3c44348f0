/*
 * Shows a calibration result bound to the object passed to the constructor. On load, if that
 * object is a TELREVEXShowCalibrationResultVM, the control sets its
 * InitializationExecutedRequiredAction to a callback. That callback moves focus to the OK button
 * through UCsUtilities.SetFocus on this control's dispatcher.
 */
using velveVex;
using syriRo.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace syriRo.UserControls
{
    public partial class ShowCalibrationResultUC : UserControl
    {
        #region Life Cycle

        /// <summary>
        /// Constructor
        /// </summary>
        public ShowCalibrationResultUC(Object pDataContext)
        {
            InitializeComponent();
            // Set from the argument before the control loads, so UserControl_Loaded can see it.
            DataContext = pDataContext;
        }
        #endregion
        #region Event Handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext != null && DataContext is TELREVEXShowCalibrationResultVM)
                {
                    (DataContext as TELREVEXShowCalibrationResultVM).InitializationExecutedRequiredAction = new Action(() => { UCsUtilities.SetFocus(Dispatcher, btnOk); });
                }
            }
            catch (Exception error)
            {
                // A logger is created only when an error occurs.
                var LogWriter = LogManager.GetLogger(GetType().Name);
                LogWriter.Error("Runtime error", error);
            }
        }
        #endregion
    }
}
