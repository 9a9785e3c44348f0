/*
 * Code-behind for a tabbed calibration settings view that works against a
 * TELREVEXCalibrationSettingsVM held in DataContext. On load it picks the starting tab from the
 * view model's RequiredTab, and each tab switch walks the new tab's content to recreate value
 * bindings and refresh list views. A context menu on the drop, suckback, volumetric and
 * gravimetric tabs records which tab opened it in _ClipboardContext. The copy, paste and
 * apply-to-all handlers then act on the matching calibration data, so the menu must open before
 * any of them runs. Apply-to-all copies the current circuit's data and, after a confirmation,
 * pastes it into every other circuit of the same dispenser. Most handlers catch and log failures
 * rather than let them escape, and the menu handlers also show them in a message box.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using syriRo.ViewModels;
using velveVex;
using syriRo.Dispenser;
using hWPFControls;
using hDispenserInterfaces;
using hSharedStringsPCL.Properties;

using hStorageManagementPCL;

namespace syriRo.UserControls
{
    public partial class CalibrationSettingsUC : UserControl, INotifyPropertyChanged
    {
        #region Private Properties
        
        /// <summary>
        /// Logger named after the runtime type, created in the constructor and used by the logging
        /// catch blocks.
        /// </summary>
        ILog _Log;
        /// <summary>
        /// Holds which tab last opened its context menu, as an E_ClipboardContext value. It starts
        /// at 0, so copy, paste and apply-to-all target the drop calibration until a menu has
        /// opened.
        /// </summary>
        int _ClipboardContext = 0;

        /// <summary>
        /// The values are cast to Int32 both when stored in _ClipboardContext and in the handlers'
        /// switch cases, so they must stay distinct integers.
        /// </summary>
        private enum E_ClipboardContext
        {
            Drop = 0,
            Suckback = 1,
            Volumetric = 2,
            Gravimetric = 3
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The view model is passed in rather than inherited, and every handler below casts
        /// DataContext back to TELREVEXCalibrationSettingsVM.
        /// </summary>
        public CalibrationSettingsUC(Object pDataContext)
        {
            InitializeComponent();
            _Log = LogManager.GetLogger(GetType().Name);
            DataContext = pDataContext;
        }

        #endregion Constructor

        #region Event Handlers

        private void btnDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext != null && DataContext is TELREVEXCalibrationSettingsVM)
                {
                    if (sender != null && sender is Button)
                    {
                        Button lBtn = sender as Button;
                        // The button's Tag carries a position in VolumetricThresholds; a missing
                        // or non-Int32 tag makes the click do nothing.
                        if (lBtn.Tag != null && lBtn.Tag is Int32)
                        {
                            TELREVEXCalibrationSettingsVM lVM = DataContext as TELREVEXCalibrationSettingsVM;

                            Int32 lIndexFromTag = (Int32)lBtn.Tag;
                            // IndexOf yields -1 when the selected threshold is null or not in the
                            // list, which still differs from any valid tag.
                            Int32 lIndexFromVM = lVM.VolumetricThresholds.IndexOf(lVM.SelectedVolumetricThreshold);
                            // Selection changes only for a valid, different index. For example,
                            // tag 2 with the selection at 0 and five thresholds selects item 2,
                            // while tag 7 leaves the selection alone.
                            if (lIndexFromTag != lIndexFromVM && lIndexFromTag >= 0 && lIndexFromTag < lVM.VolumetricThresholds.Count)
                            {
                                lVM.SelectedVolumetricThreshold = lVM.VolumetricThresholds[lIndexFromTag];
                            }
                            // Runs whether or not the selection moved, so an out-of-range tag
                            // still shows details for the current selection.
                            lVM.ShowDetails();
                        }
                    }
                }
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
            }
        }

        private void cmbAmountType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The three gvSB value controls rebuild their bindings after the amount type
                // changes; any exception here is ignored and not logged.
                gvSBDrops.ReCreateValueBinding();
                gvSBMl.ReCreateValueBinding();
                gvSBSteps.ReCreateValueBinding();
            }
            catch
            {

            }
        }

        private void ThDetailsPopup_Opened(object sender, EventArgs e)
        {
            try
            {
                // Disables the whole control while the details popup is open;
                // ThDetailsPopup_Closed turns it back on, so the two handlers must stay paired.
                IsEnabled = false;
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
            }
        }

        private void ThDetailsPopup_Closed(object sender, EventArgs e)
        {
            try
            {
                IsEnabled = true;
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext != null && DataContext is TELREVEXCalibrationSettingsVM)
                {
                    #region Requested Tab

                    // Only three tab positions can be chosen here: Volumetric maps to 0,
                    // Gravimetric to 2 and VolumetricThresholds to 3. Any other RequiredTab leaves
                    // the current selection as it is.
                    switch ((DataContext as TELREVEXCalibrationSettingsVM).RequiredTab)
                    {
                        case E_TELREVEXCalibrationSettingsRequiredTab.Volumetric:
                            tbMain.SelectedIndex = 0;
                            break;
                        case E_TELREVEXCalibrationSettingsRequiredTab.Gravimetric:
                            tbMain.SelectedIndex = 2;
                            break;
                        case E_TELREVEXCalibrationSettingsRequiredTab.VolumetricThresholds:
                            tbMain.SelectedIndex = 3;
                            break;
                    }

                    #endregion
                }
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
            }
        }

        /// <summary>
        /// Recursively walks content and rebinds it: Panels are searched child by child, and a
        /// TabControl is entered through each TabItem's Content. Other content types, and any Panel
        /// child that is not a GetValueUC, Panel or ListView, are passed over, so controls inside
        /// them are not reached.
        /// </summary>
        private void RecreateValueBindingToMyChilds(Object pContent)
        {
            // A single try wraps the whole walk, so an exception silently ends it for every
            // remaining child and tab, with no logging.
            try
            {
                if (pContent != null)
                {
                    #region Get childs from content

                    if (pContent is Panel)
                    {
                        #region Panel

                        foreach (Object lChild in (pContent as Panel).Children)
                        {
                            #region Recreate Binding

                            if (lChild is GetValueUC)
                            {
                                (lChild as GetValueUC).ReCreateValueBinding();
                            }
                            else if (lChild is Panel)
                            {
                                RecreateValueBindingToMyChilds(lChild as Panel);
                            }
                            else if (lChild is ListView)
                            {
                                // A ListView is not descended into; the default view of its
                                // ItemsSource is refreshed instead.
                                CollectionViewSource.GetDefaultView((lChild as ListView).ItemsSource).Refresh();
                            }

                            #endregion
                        }

                        #endregion
                    }
                    else if (pContent is TabControl)
                    {
                        #region TabControl

                        TabControl lTabControl = pContent as TabControl;
                        if (lTabControl.Items != null)
                        {
                            foreach (Object lTabItem in lTabControl.Items)
                            {
                                // Items may hold objects that are not TabItems; the as-cast and
                                // null check skip those.
                                TabItem lTabItemCasted = lTabItem as TabItem;
                                if (lTabItemCasted != null)
                                {
                                    RecreateValueBindingToMyChilds(lTabItemCasted.Content);
                                }
                            }
                        }

                        #endregion
                    }

                    #endregion
                }
            }
            catch
            {
            }
        }

        private void tbMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectionChanged is a bubbling routed event, so ComboBox or ListView selections
                // inside the tabs also arrive here; only a TabControl source is handled.
                if (e != null && e.Source != null && e.Source is TabControl)
                {
                    TabControl lTabControl = e.Source as TabControl;
                    // The source TabControl is used rather than tbMain, so a nested TabControl
                    // would rebind its own tab. When SelectedIndex is -1 the indexer throws, and
                    // the catch logs it.
                    TabItem lSelectedItem = lTabControl.Items[lTabControl.SelectedIndex] as TabItem;
                    if (lSelectedItem != null)
                    {
                        RecreateValueBindingToMyChilds(lSelectedItem.Content);
                    }
                }
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
            }
        }

        private void TabItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // A null view model makes the member accesses below throw, which the catch logs.
                TELREVEXCalibrationSettingsVM lVM = DataContext as TELREVEXCalibrationSettingsVM;

                // Tabs are told apart by reference to the named TabItems. Each branch records its
                // context for the menu handlers and enables the menu item at index 1 only when
                // that data reports CanPaste.
                if (sender == tabDrop)
                {
                    _ClipboardContext = (Int32)E_ClipboardContext.Drop;
                    ((sender as TabItem).ContextMenu.Items[1] as MenuItem).IsEnabled = lVM.CalibrationData.DropCalibration.CanPaste();
                }
                else if (sender == tabSuckback)
                {
                    _ClipboardContext = (Int32)E_ClipboardContext.Suckback;
                    ((sender as TabItem).ContextMenu.Items[1] as MenuItem).IsEnabled = lVM.CalibrationData.SuckBack.CanPaste();
                }
                else if (sender == tabVolumetric)
                {
                    _ClipboardContext = (Int32)E_ClipboardContext.Volumetric;
                    ((sender as TabItem).ContextMenu.Items[1] as MenuItem).IsEnabled = lVM.CalibrationData.VolumetricThresholds.CanPaste();
                }
                else if (sender == tabGravimetric)
                {
                    _ClipboardContext = (Int32)E_ClipboardContext.Gravimetric;
                    ((sender as TabItem).ContextMenu.Items[1] as MenuItem).IsEnabled = lVM.CalibrationData.GravimetricCalibration.CanPaste();
                }

                ((sender as TabItem).ContextMenu.Items[3] as MenuItem).IsEnabled = !lVM.CalibrationData.SaveNeeded;
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name when at least one handler is attached.
        /// </summary>
        void OnPropertyChanged(String pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }

        #endregion

        #region Context menu

        private void MenuCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TELREVEXCalibrationSettingsVM lVM = DataContext as TELREVEXCalibrationSettingsVM;

                // Acts on whichever tab last opened the context menu; a value matching no case
                // does nothing.
                switch (_ClipboardContext)
                {
                    case (Int32)E_ClipboardContext.Drop:
                        {
                            lVM.CalibrationData.DropCalibration.CopyToClipboard();
                        }
                        break;
                    case (Int32)E_ClipboardContext.Suckback:
                        {
                            lVM.CalibrationData.SuckBack.CopyToClipboard();
                        }
                        break;
                    case (Int32)E_ClipboardContext.Volumetric:
                        {
                            lVM.CalibrationData.VolumetricThresholds.CopyToClipboard();
                        }
                        break;
                    case (Int32)E_ClipboardContext.Gravimetric:
                        {
                            lVM.CalibrationData.GravimetricCalibration.CopyToClipboard();
                        }
                        break;
                }
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
                // Unlike the event handlers above, menu errors are also shown to the user with the
                // exception message.
                System.Windows.MessageBox.Show(lEx.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void MenuPaste_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TELREVEXCalibrationSettingsVM lVM = DataContext as TELREVEXCalibrationSettingsVM;

                switch (_ClipboardContext)
                {
                    case (Int32)E_ClipboardContext.Drop:
                        {
                            // Pastes into this view's own data with false, whereas apply-to-all
                            // passes true when pasting into other circuits.
                            lVM.CalibrationData.DropCalibration.PasteFromClipboard(false);
                        }
                        break;
                    case (Int32)E_ClipboardContext.Suckback:
                        {
                            lVM.CalibrationData.SuckBack.PasteFromClipboard(false);
                        }
                        break;
                    case (Int32)E_ClipboardContext.Volumetric:
                        {
                            lVM.CalibrationData.VolumetricThresholds.PasteFromClipboard(false);
                        }
                        break;
                    case (Int32)E_ClipboardContext.Gravimetric:
                        {
                            lVM.CalibrationData.GravimetricCalibration.PasteFromClipboard(false);
                        }
                        break;
                }
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
                System.Windows.MessageBox.Show(lEx.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void MenuApplyToAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TELREVEXCalibrationSettingsVM lVM = DataContext as TELREVEXCalibrationSettingsVM;

                // CancelCommand runs before the confirmation and regardless of the answer, so it
                // takes effect even when the user then cancels.
                lVM.CancelCommand.Execute(null);

                switch (_ClipboardContext)
                {
                    case (Int32)E_ClipboardContext.Drop:
                        {
                            // The prompt joins, with CRLF, the message filled with this circuit's
                            // pump number and the upper-cased cannot-be-canceled warning. Only OK
                            // proceeds; Cancel or closing the box leaves other circuits untouched.
                            Boolean lApplyToAll = System.Windows.MessageBox.Show(
                                String.Format("{0}\r\n{1}", String.Format(hSharedStringsPCL.Properties.Resources.ApplyDropCalibrationOfCircuitToAllOthers, lVM.Circuit.Settings.PumpNumber), hSharedStringsPCL.Properties.Resources.TheOperationCannotBeCanceled.ToUpper()),
                                hSharedStringsPCL.Properties.Resources.ApplyToAll,
                                System.Windows.MessageBoxButton.OKCancel,
                                System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK;

                            if (lApplyToAll)
                            {
                                // The source data is copied once and then pasted into each other
                                // circuit in turn, so every target receives the same content.
                                lVM.CalibrationData.DropCalibration.CopyToClipboard();

                                // Circuits come from this circuit's parent dispenser, and the
                                // current one is skipped by reference. Each other circuit is cast
                                // to TELREVEXCircuit, and an exception partway leaves earlier
                                // circuits already updated when the catch reports it.
                                foreach (ICircuit lOtherCircuit in lVM.Circuit.ParentDispenser.Circuits)
                                {
                                    if (lOtherCircuit != lVM.Circuit)
                                    {
                                        (lOtherCircuit as TELREVEXCircuit).CastedCalibration.DropCalibration.PasteFromClipboard(true);
                                    }
                                }
                            }
                        }
                        break;
                    case (Int32)E_ClipboardContext.Suckback:
                        {
                            // Same confirm, copy and paste-to-others sequence as the drop case,
                            // applied to the SuckBack data.
                            Boolean lApplyToAll = System.Windows.MessageBox.Show(
                                String.Format("{0}\r\n{1}", String.Format(hSharedStringsPCL.Properties.Resources.ApplySuckbackDataOfCircuitToAllOthers, lVM.Circuit.Settings.PumpNumber), hSharedStringsPCL.Properties.Resources.TheOperationCannotBeCanceled.ToUpper()),
                                hSharedStringsPCL.Properties.Resources.ApplyToAll,
                                System.Windows.MessageBoxButton.OKCancel,
                                System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK;
                            if (lApplyToAll)
                            {
                                lVM.CalibrationData.SuckBack.CopyToClipboard();

                                foreach (ICircuit lOtherCircuit in lVM.Circuit.ParentDispenser.Circuits)
                                {
                                    if (lOtherCircuit != lVM.Circuit)
                                    {
                                        (lOtherCircuit as TELREVEXCircuit).CastedCalibration.SuckBack.PasteFromClipboard(true);
                                    }
                                }
                            }
                        }
                        break;
                    case (Int32)E_ClipboardContext.Volumetric:
                        {
                            // Same sequence again, using the VolumetricThresholds data of this
                            // circuit and of each other circuit.
                            Boolean lApplyToAll = System.Windows.MessageBox.Show(
                                String.Format("{0}\r\n{1}", String.Format(hSharedStringsPCL.Properties.Resources.ApplyVolumetricCalibrationOfCircuitToAllOthers, lVM.Circuit.Settings.PumpNumber), hSharedStringsPCL.Properties.Resources.TheOperationCannotBeCanceled.ToUpper()),
                                hSharedStringsPCL.Properties.Resources.ApplyToAll,
                                System.Windows.MessageBoxButton.OKCancel,
                                System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK;
                            if (lApplyToAll)
                            {
                                lVM.CalibrationData.VolumetricThresholds.CopyToClipboard();

                                foreach (ICircuit lOtherCircuit in lVM.Circuit.ParentDispenser.Circuits)
                                {
                                    if (lOtherCircuit != lVM.Circuit)
                                    {
                                        (lOtherCircuit as TELREVEXCircuit).CastedCalibration.VolumetricThresholds.PasteFromClipboard(true);
                                    }
                                }
                            }
                        }
                        break;
                    case (Int32)E_ClipboardContext.Gravimetric:
                        {
                            // Same sequence again, for GravimetricCalibration; pasting into the
                            // other circuits goes through their CastedCalibration.
                            Boolean lApplyToAll = System.Windows.MessageBox.Show(
                                String.Format("{0}\r\n{1}", String.Format(hSharedStringsPCL.Properties.Resources.ApplyGravimetricCalibrationOfCircuitToAllOthers, lVM.Circuit.Settings.PumpNumber), hSharedStringsPCL.Properties.Resources.TheOperationCannotBeCanceled.ToUpper()),
                                hSharedStringsPCL.Properties.Resources.ApplyToAll,
                                System.Windows.MessageBoxButton.OKCancel,
                                System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.OK;
                            if (lApplyToAll)
                            {
                                lVM.CalibrationData.GravimetricCalibration.CopyToClipboard();

                                foreach (ICircuit lOtherCircuit in lVM.Circuit.ParentDispenser.Circuits)
                                {
                                    if (lOtherCircuit != lVM.Circuit)
                                    {
                                        (lOtherCircuit as TELREVEXCircuit).CastedCalibration.GravimetricCalibration.PasteFromClipboard(true);
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
                // Errors from any step are logged and shown; circuits already pasted before the
                // failure keep their new data.
                System.Windows.MessageBox.Show(lEx.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        #endregion
    }
}
