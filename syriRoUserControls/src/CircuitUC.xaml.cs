using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using hDispenserInterfaces;
using syriRo.Dispenser;
using syriRo.ViewModels;

namespace syriRo.UserControls
{
    /// <summary>
    /// Logica di interazione per CircuitUC.xaml
    /// </summary>
    public partial class CircuitUC : UserControl
    {
        #region ATTRIBUTES
        private velveVex.ILog _Log;
        #endregion
        #region CONSTRUCTOR
        public CircuitUC()
        {
            InitializeComponent();
            _Log = velveVex.LogManager.GetLogger(GetType().Name);
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Rebuilds every tab's view model from the new circuit. Only a TELREVEXCircuitVM context
        /// does anything; any other value, including null, leaves the tabs bound to the previous
        /// circuit. Errors are logged, not rethrown.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Se la dataCOntext è impostata come un oggetto TELREVEXCircuitVM, allora ci stiamo interfacciano ad un PCPRev1Dispenser
                if (DataContext is TELREVEXCircuitVM)
                {
                    TELREVEXCircuitVM vCircuitVM = DataContext as TELREVEXCircuitVM;

                    // Dispenser specific circuit settings
                    var vTELREVEXDispenserSpecificCircuitSettings = vCircuitVM.Circuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings;
                    // This is null when the parent dispenser is not a SAETPCPRev1Dispenser. In
                    // that case the recirculation tab keeps its earlier DataContext, and the tab
                    // check below is skipped.
                    var vParentPCPRev1Dispenser = vCircuitVM.Circuit.ParentDispenser as SAETPCPRev1Dispenser;

                    // Purge settings
                    UCPurgeSettings.DataContext = new TELREVEXPurgeSettingsVM(vTELREVEXDispenserSpecificCircuitSettings.PurgeSettings);
                    (UCPurgeSettings.DataContext as TELREVEXPurgeSettingsVM).PropertyChanged += Purge_PropertyChanged;

                    // Purge settings must be resetted

                    UCPurgeSettings.ReCreateBinding();

                    // Pump settings
                    UCPumpSettings.DataContext = new TELREVEXPumpSettingsVM(vTELREVEXDispenserSpecificCircuitSettings.PumpSettings, vCircuitVM.Circuit.ParentDispenser as hVirtualDispenser);
                    // Each tab gets a fresh view model, so its bindings are recreated right after
                    // the DataContext is replaced.
                    UCPumpSettings.ReCreateBindings();

                    // General settings
                    UCGeneralSettings.DataContext = new TELREVEXCircuitGeneralSettingsVM(vCircuitVM.Circuit);
                    UCGeneralSettings.ReCreateBindings();

                    // Recirculation settings
                    if (vParentPCPRev1Dispenser != null)
                    {
                        UCRecirculationSettings.DataContext = new TELREVEXRecirculationSettingsVM(vTELREVEXDispenserSpecificCircuitSettings.RecirculationSettings, vParentPCPRev1Dispenser);
                        UCRecirculationSettings.ReCreateBindings();
                    }

                    // If the recirculation is not avaialable on the related circuit board, the user mustn't be able to select the relative tab.
                    // If the related tab was used, we set the selected tab to general tab.
                    if (vParentPCPRev1Dispenser != null && tabRecirculation.IsSelected && !vCircuitVM.Circuit.RecirculationSettingsAvailableOnRelatedCircuitBoard)
                    {
                        // The tab stays visible; only the selection moves back to General.
                        tabRecirculation.IsSelected = false;
                        tabGeneral.IsSelected = true;
                    }
                }
            }
            catch (Exception vEx)
            {
                _Log.Error("Runtime error", vEx);
            }
        }

        // Refresh the bindings if the value of the property "SelectedPurgeSettingsItem" is changed
        // This way, the selected item in the lisbox is the right one
        private void Purge_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only a change of the selected purge item refreshes the purge bindings; other
                // property changes are ignored.
                if (e.PropertyName.Equals("SelectedPurgeSettingsItem"))
                {
                    UCPurgeSettings.ReCreateBinding();
                }
            }
            catch (Exception vEx)
            {
                _Log.Error("Runtime error", vEx);
            }
        }

        private void ChangeAssociationPopup_Opened(object sender, EventArgs e)
        {
            try
            {
                // The whole control is disabled while the association popup is open, so settings
                // can't be edited underneath it. Closing the popup re-enables it.
                IsEnabled = false;
            }
            catch (Exception vEx)
            {
                _Log.Error("Runtime error", vEx);
            }
        }

        private void ChangeAssociationPopup_Closed(object sender, EventArgs e)
        {
            try
            {
                IsEnabled = true;
            }
            catch (Exception vEx)
            {
                _Log.Error("Runtime error", vEx);
            }
        }

        /// <summary>
        /// Refreshes all four tabs, recirculation included, even when its DataContext was not
        /// replaced for this circuit.
        /// </summary>
        public void ReCreateValuesBinding()
        {
            try
            {
                UCPumpSettings.ReCreateBindings();
                UCPurgeSettings.ReCreateBinding();
                UCGeneralSettings.ReCreateBindings();
                UCRecirculationSettings.ReCreateBindings();
            }
            catch (Exception vEx)
            {
                _Log.Error("Runtime error", vEx);
            }
        }
        #endregion
    }
}
