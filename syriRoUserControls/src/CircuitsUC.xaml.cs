/*
 * Shows a list of circuits beside a detail control for the selected one. When the control loads,
 * or the list selection changes, it wraps the context's SelectedCircuit in a new TELREVEXCircuitVM
 * that shares the context's SynchronizationContext. It gives that view model to UCSelectedCircuit
 * and has the child rebuild its bindings. On unload it disposes the TELREVEXCircuitsVM context.
 * Exceptions in these handlers are logged and not rethrown.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using velveVex;
using syriRo.ViewModels;

namespace syriRo.UserControls
{
    /// <summary>
    /// Logica di interazione per CircuitsUC.xaml
    /// </summary>
    public partial class CircuitsUC : UserControl, INotifyPropertyChanged
    {

        #region ATTRIBUTES
        private ILog _Log;
        #endregion

        #region METHODS

        public CircuitsUC(object pDataContext)
        {
            _Log = LogManager.GetLogger(GetType().Name);
            InitializeComponent();
            // Setting the context here means it is already in place when Loaded runs and builds
            // the first detail view model.
            DataContext = pDataContext;
        }
        /// <summary>
        /// Loaded and SelectionChanged both build a new TELREVEXCircuitVM for SelectedCircuit. The
        /// previous one is dropped, not reused.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext != null && DataContext is TELREVEXCircuitsVM)
                {
                    TELREVEXCircuitsVM vContextVM = DataContext as TELREVEXCircuitsVM;
                    UCSelectedCircuit.DataContext = new TELREVEXCircuitVM(vContextVM.SelectedCircuit, vContextVM.SynchronizationContext);
                    // The assignment above makes CircuitUC build fresh tab view models, and this
                    // call then refreshes the bindings of all four tabs against them.
                    UCSelectedCircuit.ReCreateValuesBinding();
                }
            }
            catch (Exception vEx)
            {
                _Log.Error("Runtime error", vEx);
            }
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext != null && DataContext is TELREVEXCircuitsVM)
                {
                    (DataContext as TELREVEXCircuitsVM).Dispose();
                }
            }
            catch (Exception vEx)
            {
                _Log.Error("Runtime error", vEx);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string pPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
        }

        private void lvCircuits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (DataContext != null && DataContext is TELREVEXCircuitsVM)
                {
                    TELREVEXCircuitsVM vContextVM = DataContext as TELREVEXCircuitsVM;
                    // Repeats the Loaded rebuild so the detail pane follows the circuit now
                    // selected in the list.
                    UCSelectedCircuit.DataContext = new TELREVEXCircuitVM(vContextVM.SelectedCircuit, vContextVM.SynchronizationContext);
                    UCSelectedCircuit.ReCreateValuesBinding();
                }
            }
            catch (Exception vEx)
            {
                _Log.Error("Runtime error", vEx);
            }
        }

        #endregion

    }
}
