/*
 * Drives focus for the step that asks for a volumetric drop calibration report. On load it
 * registers two callbacks with the step's view model. The first focuses the drops grid once
 * initialization completes. The second focuses the next button once the number of drops has been
 * inserted.
 */
#region NameSpaces

using System.Windows.Controls;
using velveVex;
using syriRo.ViewModels;
using System.Windows;

#endregion

namespace syriRo.UserControls {

    public partial class VolumetricDropCalibrationReportRequestStepUC : UserControl {


        #region Constructor

        /// <summary>
        /// This control keeps no logger field. One is fetched by type name only when an error is
        /// caught.
        /// </summary>
        public VolumetricDropCalibrationReportRequestStepUC(object pDataContext) {
            InitializeComponent();
            this.DataContext = pDataContext;
        }

        #endregion

        #region Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            try {
                if (this.DataContext != null && this.DataContext is TELREVEXVolumetricDropsCalibrationReportRequestStepVM) {

                    TELREVEXVolumetricDropsCalibrationReportRequestStepVM _CastedDataContext = this.DataContext as TELREVEXVolumetricDropsCalibrationReportRequestStepVM;
                    // Assignment replaces any earlier callback, so only this control's focus logic
                    // runs.
                    _CastedDataContext.InitializationCompletedRequiredAction = () => {
                        UCsUtilities.SetFocus(this.Dispatcher, gvDrops);
                    };

                    _CastedDataContext.DropsNumberInsertedRequiredAction = () => {
                        UCsUtilities.SetFocus(this.Dispatcher, btnNext);
                    };
                }
            }
            catch (System.Exception lException) {
                // The exception is logged and swallowed, so a failure leaves the step without its
                // focus callbacks.
                LogManager.GetLogger(this.GetType().Name).Error("Runtime error", lException);
            }
        }

        #endregion
    }
}
