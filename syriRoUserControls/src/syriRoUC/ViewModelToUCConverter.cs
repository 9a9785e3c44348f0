/*
 * Turns a page or popup view model into a new WPF control that shows it, for one-way bindings. The
 * static table maps each view model type to a factory that passes the view model to the control's
 * constructor, where it becomes the data context. Convert looks the value's type up in that table,
 * climbing through base types, and gives null when nothing matches. Several view model types share
 * one control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using syriRo.UserControls;
using syriRo.ViewModels;

namespace syriRoUC
{
    /// <summary>
    /// Builds the control of a page or popup view model of the connection, dispenser settings,
    /// maintenance and calibration pages (their CurrentViewModel and PopupViewModel); an unknown
    /// one gives null.
    /// </summary>
    public class ViewModelToUCConverter : IValueConverter
    {
        /// <summary>
        /// Keyed by exact runtime type; each factory builds a fresh control on every call, even for
        /// the same view model. Shared controls: both step-failed view models map to
        /// CalibrationStepFailedUC, the two dispense-step view models to
        /// VolumetricCalibrationDispenseStepUC, and the two threshold view models plus the
        /// gravimetric speed one to VolumetricThresholdCalibrationUC. A new view model type needs
        /// an entry here, or one for a base class.
        /// </summary>
        private static readonly Dictionary<Type, Func<object, object>> _Controls = new Dictionary<Type, Func<object, object>>
        {
            { typeof(TELREVEXManageConnectionProblemsVM), vm => new ManageConnectionProblemsUC(vm) },
            { typeof(TELREVEXDriverOpeningConnectionVM), vm => new DriverOpeningConnectionUC(vm) },
            { typeof(TELREVEXDispenserConnectionSettingsVM), vm => new DispenserConnectionSettingsUC(vm) },
            { typeof(TELREVEXConnectionSettingsChangedVM), vm => new ConnectionSettingsChangedUC(vm) },
            { typeof(TELREVEXAskDispenserRestartVM), vm => new AskDispenserRestartUC(vm) },
            { typeof(TELREVEXDispenserBoardsConfigurationVM), vm => new DispenserBoardsConfigurationUC(vm) },
            { typeof(TELREVEXCapMaintenanceOperationVM), vm => new CapMaintenanceOperationUC(vm) },
            { typeof(TELREVEXCalibrationOptionsVM), vm => new CalibrationOptionsUC(vm) },
            { typeof(TELREVEXCalibrationProcessVM), vm => new CalibrationProcessUC(vm) },
            { typeof(TELREVEXCalibrationManualScaleConfirmationVM), vm => new CalibrationManualScaleConfirmationUC(vm) },
            { typeof(TELREVEXPlaceCanVM), vm => new PlaceCanUC(vm) },
            { typeof(TELREVEXDispenseProductionPageHostVM), vm => new DispenseProductionUC(vm) },
            { typeof(TELREVEXCalibrationCheckGlobalFactorVM), vm => new CalibrationCheckGlobalFactorUC(vm) },
            { typeof(TELREVEXCalibrationCheckThresholdsFactorVM), vm => new CalibrationCheckThresholdsFactorUC(vm) },
            { typeof(TELREVEXRemoveCanVM), vm => new RemoveCanUC(vm) },
            { typeof(TELREVEXCalibrationSettingsVM), vm => new CalibrationSettingsUC(vm) },
            { typeof(TELREVEXCalibrationTareStepVM), vm => new CalibrationTareStepUC(vm) },
            { typeof(TELREVEXCalibrationGetWeightStepVM), vm => new CalibrationGetSteadyWeightStepUC(vm) },
            { typeof(TELREVEXCalibrationTareFailedStepVM), vm => new CalibrationStepFailedUC(vm) },
            { typeof(TELREVEXCalibrationGetSteadyWeightFailedStepVM), vm => new CalibrationStepFailedUC(vm) },
            { typeof(TELREVEXCalibrationEmptyCanCheckingCanisterRefillVM), vm => new CalibrationEmptyCanCheckingCanisterRefillUC(vm) },
            { typeof(TELREVEXCalibrationFillCanisterRequiredVM), vm => new CalibrationFillCanisterRequiredUC(vm) },
            { typeof(TELREVEXFillUpCanisterVM), vm => new FillCanisterUC(vm) },
            { typeof(TELREVEXCalibrationRefillCanisterAtTheEndOfProcessVM), vm => new CalibrationTerminatedCanManagementUC(vm) },
            { typeof(TELREVEXShowCalibrationResultVM), vm => new ShowCalibrationResultUC(vm) },
            { typeof(TELREVEXShowCircuitCalibrationSessionDetailsVM), vm => new ShowCircuitCalibrationSessionDetailsUC(vm) },
            { typeof(TELREVEXVolumetricDropsCalibrationVM), vm => new VolumetricDropCalibrationUC(vm) },
            { typeof(TELREVEXVolumetricDropsCalibrationDispenseStepVM), vm => new VolumetricCalibrationDispenseStepUC(vm) },
            { typeof(TELREVEXVolumetricDropsCalibrationInformOperatorStepVM), vm => new VolumetricDropCalibrationInformOperatorStepUC(vm) },
            { typeof(TELREVEXVolumetricDropsCalibrationReportRequestStepVM), vm => new VolumetricDropCalibrationReportRequestStepUC(vm) },
            { typeof(TELREVEXVolumetricThresholdCalibrationVM), vm => new VolumetricThresholdCalibrationUC(vm) },
            { typeof(TELREVEXVolumetricThresholdAdvancedCalibrationVM), vm => new VolumetricThresholdCalibrationUC(vm) },
            { typeof(TELREVEXVolumetricThresholdCalibrationDispenseStepVM), vm => new VolumetricCalibrationDispenseStepUC(vm) },
            { typeof(TELREVEXVolumetricThresholdCalibrationDetailsVM), vm => new VolumetricThresholdCalibrationDetailsUC(vm) },
            { typeof(TELREVEXGravimetricSpeedCalibrationVM), vm => new VolumetricThresholdCalibrationUC(vm) },
            { typeof(TELREVEXGravimetricSpeedCalibrationDispenseStepVM), vm => new GravimetricCalibrationDispenseStepUC(vm) },
        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Walks from the value's own type up the base-class chain and uses the first type
            // found, so the most derived listed type wins; e.g. a subclass of
            // TELREVEXCalibrationSettingsVM with no entry of its own still gets
            // CalibrationSettingsUC. Interfaces are not looked at, and a null value ends the loop
            // at once.
            for (Type vType = value?.GetType(); vType != null; vType = vType.BaseType)
            {
                Func<object, object> vCreate;
                if (_Controls.TryGetValue(vType, out vCreate)) return vCreate(value);
            }
            // Nothing matched anywhere up to object: the same null as for a null value.
            return null;
        }

        /// <summary>
        /// Only one-way bindings can use this converter; a binding that writes back gets
        /// NotImplementedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
