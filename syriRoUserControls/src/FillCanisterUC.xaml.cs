/*
 * Shows the form for filling a canister. On load it subscribes to the view model's PropertyChanged
 * event and registers the focus callback that runs once the view model's initialization has
 * executed. The callback focuses the amount grid, the batch box or the save button, depending on
 * the data. A shared flag, set by each property change, decides whether the save button grabs
 * focus when it becomes enabled. As a result, a change to Batch keeps focus where it is.
 */
#region NameSpaces

using hDispenserInterfaces;
using velveVex;
using syriRo.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace syriRo.UserControls {

    public partial class FillCanisterUC : UserControl {

        #region Private Variables

        private ILog _Log;
        /// <summary>
        /// Starts true, so before any property change, enabling save moves focus to it.
        /// </summary>
        private bool _FocusOnBtnEnabled = true;

        /// <summary>
        /// Kept as a field because both the callback and the PropertyChanged subscription use it
        /// after Loaded returns.
        /// </summary>
        private TELREVEXFillUpCanisterVM _CastedDataContext;

        #endregion

        #region Constructor

        public FillCanisterUC(object pDataContext) {
            InitializeComponent();
            _Log = LogManager.GetLogger(this.GetType().Name);
            this.DataContext = pDataContext;
        }

        #endregion

        #region Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            try {
                if (this.DataContext != null && this.DataContext is TELREVEXFillUpCanisterVM) {
                    _CastedDataContext = this.DataContext as TELREVEXFillUpCanisterVM;
                    _CastedDataContext.PropertyChanged += _CastedDataContext_PropertyChanged;

                    _CastedDataContext.InitializationExecutedRequiredAction = () => {

                        // Example: a FillAmount of 0 focuses the amount grid. A nonzero amount
                        // with ManageBatches on focuses the batch box. Otherwise focus goes to
                        // save.
                        if (_CastedDataContext.FillAmount == 0) {
                            UCsUtilities.SetFocus(this.Dispatcher, gvAmount);
                        }
                        else if (_CastedDataContext.CastedParent.Settings.ManageBatches) {
                            UCsUtilities.SetFocus(this.Dispatcher, txtBatch);
                        }
                        else {
                            UCsUtilities.SetFocus(this.Dispatcher, btnSave);
                        }
                    };
                }
            }
            catch (System.Exception lException) {
                _Log.Error("Runtime error", lException);
            }
        }

        private void _CastedDataContext_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            try {
                // Only the most recent property change counts. A Batch change turns focus-stealing
                // off, and any later change turns it back on. A null PropertyName makes Equals
                // throw, so the flag stays unchanged and the error is logged.
                _FocusOnBtnEnabled = !e.PropertyName.Equals("Batch");
            }
            catch (Exception lException) {
                _Log.Error("Runtime error", lException);
            }
        }

        private void btnSave_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
            try {
                // Both conditions are needed: the button must just have become enabled, and the
                // last property change must not have been Batch.
                if (btnSave.IsEnabled && _FocusOnBtnEnabled) {
                    UCsUtilities.SetFocus(this.Dispatcher, btnSave);
                }
            }
            catch (System.Exception lException) {
                _Log.Error("Runtime error", lException);
            }
        }

        #endregion
    }
}
