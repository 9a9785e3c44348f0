/*
 * WPF calibration step view that takes its view model through the constructor and moves keyboard
 * focus as the step goes on. When the control loads, a TELREVEXCalibrationGetWeightStepVM is
 * handed a callback that focuses btnOk once a weight is inserted, and gvWeight takes focus each
 * time it becomes visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using syriRo.ViewModels;

namespace syriRo.UserControls
{
    /// <summary>
    /// Interaction logic for CalibrationGetSteadyWeightStepUC.xaml
    /// </summary>
    public partial class CalibrationGetSteadyWeightStepUC : UserControl
    {
        public CalibrationGetSteadyWeightStepUC(object pDataContext)
        {
            InitializeComponent();
            DataContext = pDataContext;
        }

        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The type test alone already fails on null; for any other data context no
                // callback is set, so btnOk is not focused by this path.
                if (DataContext != null && DataContext is TELREVEXCalibrationGetWeightStepVM)
                {
                    (DataContext as TELREVEXCalibrationGetWeightStepVM).WeightInsertedRequiredAction = () => { UCsUtilities.SetFocus(this.Dispatcher, btnOk); };
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so it does not leave the Loaded handler.
                velveVex.LogManager.GetLogger(this.GetType().Name).Error("Runtime error", ex);
            }
        }

        private void gvWeight_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // The handler runs on hiding as well as showing, so focus is requested only when
                // gvWeight has just become visible.
                if (gvWeight != null && gvWeight.IsVisible)
                {
                    UCsUtilities.SetFocus(this.Dispatcher, gvWeight);
                }
            }
            catch
            {
            }
        }
    }
}
