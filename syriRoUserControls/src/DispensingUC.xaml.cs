/*
 * Shows the dispensing-in-progress view. On load it gives the nested colorants control its own
 * view model, built from the dispensing view model's parent dispenser and can. Unlike the
 * failed-dispense view, it sets up no focus callback.
 */
#region NameSpaces

using hDispenserInterfaces;
using velveVex;
using syriRo.ViewModels;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace syriRo.UserControls {

    public partial class DispensingUC : UserControl {

        #region Private Variables

        private ILog _Log;

        #endregion

        #region Constructor

        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="pDataContext">Data Context</param>
        public DispensingUC(object pDataContext) {
            InitializeComponent();
            // The logger is named from GetType().Name, matching the other controls here.
            _Log = LogManager.GetLogger(this.GetType().Name);
            this.DataContext = pDataContext;
        }

        #endregion

        #region Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            try {
                if (this.DataContext != null && this.DataContext is TELREVEXDispensingVM) {
                    TELREVEXDispensingVM _CastedDataContext = this.DataContext as TELREVEXDispensingVM;

                    // The explicit cast to hVirtualDispenser throws InvalidCastException if
                    // DispenserParent has another type. The catch below then logs it, and the
                    // colorants control keeps no data context.
                    ucDispensingColorants.DataContext = new TELREVEXDispensingColorantsVM((hVirtualDispenser)_CastedDataContext.DispenserParent) { Can = _CastedDataContext.Can };
                }
            }
            catch (System.Exception lException) {
                _Log.Error("Runtime error", lException);
            }
        }

        #endregion
    }
}
