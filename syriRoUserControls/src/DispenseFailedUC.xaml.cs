/*
 * Shows the view for a failed dispense. The constructor takes the view model as its data context,
 * and the Loaded handler wires up the rest only when that context is a TELREVEXDispenseFailedVM.
 * It builds a colorants view model for the nested colorants control from the failed view model's
 * DispenserParent and Can. It also registers a callback that asks UCsUtilities to focus the ignore
 * button. While the fill-up canister popup is open the whole control is disabled. Every handler
 * logs and swallows its exceptions.
 */
#region NameSpaces

using hDispenserInterfaces;
using velveVex;
using syriRo.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace syriRo.UserControls {

    /// <summary>
    /// Logica di interazione per DispenseFailedUC.xaml
    /// </summary>
    public partial class DispenseFailedUC : UserControl {

        #region Private Variables

        private ILog _Log;

        #endregion

        #region Constructor

        public DispenseFailedUC(object pDataContext) {
            InitializeComponent();
            // The logger is named after the runtime type, so a derived control would log under its
            // own name.
            _Log = LogManager.GetLogger(this.GetType().Name);
            this.DataContext = pDataContext;
        }

        #endregion

        #region Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            try {
                // Any other context type, or null, leaves the nested control without a data
                // context and registers no focus callback.
                if (this.DataContext != null && this.DataContext is TELREVEXDispenseFailedVM) {
                    TELREVEXDispenseFailedVM _CastedDataContext = this.DataContext as TELREVEXDispenseFailedVM;

                    // A fresh colorants view model is built on each Loaded event, sharing this
                    // view model's Can.
                    ucDispensedColorants.DataContext = new TELREVEXDispensingColorantsVM(_CastedDataContext.DispenserParent) { Can = _CastedDataContext.Can };

                    // Assigning rather than adding replaces any callback set earlier.
                    _CastedDataContext.InitializationCompletedRequiredAction = () => {
                        UCsUtilities.SetFocus(this.Dispatcher, btnIgnore);
                    };
                }
            }
            catch (System.Exception lException) {
                _Log.Error("Runtime error", lException);
            }
        }

        private void FillUpCanisterPopup_Opened(object sender, EventArgs e) {
            try {
                // Disabling the control blocks input to every child element until the Closed
                // handler below sets it back.
                this.IsEnabled = false;
            }
            catch (System.Exception lException) {
                _Log.Error("Runtime error", lException);
            }
        }

        private void FillUpCanisterPopup_Closed(object sender, EventArgs e) {
            try {
                this.IsEnabled = true;
            }
            catch (System.Exception lException) {
                _Log.Error("Runtime error", lException);
            }
        }

        #endregion
    }
}
