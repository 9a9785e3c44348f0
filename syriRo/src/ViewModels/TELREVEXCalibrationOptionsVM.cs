/*
 * Backs the calibration options page for one dispenser circuit. The constructor stores the
 * dispenser, the options and the synchronization context, then Initialize reads base units, builds
 * the commands, subscribes to the options' RefreshNeeded and the dispenser's PropertyChanged
 * events, and picks which sections start expanded from the circuit's dispensing type. Proceed and
 * the settings commands save the options and open a child view model as the single popup; that
 * child's CloseRequired event leads to ClosePopup, which unsubscribes and undoes calibration
 * state. StartTest temporarily changes the dispenser's scale features around the dispense window
 * call, restores them, and records a session item. Dispose removes the two event subscriptions
 * made in Initialize.
 */
using hDispenserInterfaces;
using syriRo.Dispenser;
using hSharedStringsPCL.Properties;
using hStorageManagementPCL;
using hUnitConverter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    /// <summary>
    /// Popup state (IsPopupVisible, PopupViewModel) and _Log come from the base class; only one
    /// popup view model is held at a time, and each command that opens a popup replaces it.
    /// </summary>
    public class TELREVEXCalibrationOptionsVM : BasePageVMWithPopup<E_TELREVEXCalibrationOptionsVMResult>
    {
        #region private

        private IUnit _UnitMl;
        private IUnit _UnitG;
        /// <summary>
        /// Passed to every command relay and to each child popup view model created here.
        /// </summary>
        private SynchronizationContext _SynchronizationContext;
        /// <summary>
        /// Shared with the child popups; commands persist its changes with Save before handing it
        /// on.
        /// </summary>
        private TELREVEXCalibrationOptions _CalibrationOptions;
        private SAETPCPRev1Dispenser _DispenserParent;
        /// <summary>
        /// Set to the dispenser's liters unit in Initialize, so can capacity is expressed in
        /// liters.
        /// </summary>
        private IUnit _CanCapacityUnit;
        private bool _IsGeneralExpanded;
        private bool _IsVolumetricExpanded;
        private bool _IsGravimetricExpanded;
        private bool _IsTestExpanded;
        /// <summary>
        /// Calibration starts open; its setter and the Test setter keep at most one of those two
        /// sections open.
        /// </summary>
        private bool _IsCalibrationExpanded = true;
        private bool _IsDropsExpanded;

        #endregion

        #region constructors

        /// <summary>
        /// Initialize dereferences both pDispenserParent and pOptions, so a null for either makes
        /// construction fail after the error is logged; the synchronization context is not checked.
        /// </summary>
        public TELREVEXCalibrationOptionsVM(SAETPCPRev1Dispenser pDispenserParent, TELREVEXCalibrationOptions pOptions, SynchronizationContext pSynchronizationContext)
            : base()
        {
            _CalibrationOptions = pOptions;
            _DispenserParent = pDispenserParent;
            _SynchronizationContext = pSynchronizationContext;
            Initialize();
        }

        #endregion

        #region public properties

        public SAETPCPRev1Dispenser DispenserParent
        {
            get { return _DispenserParent; }
        }

        public TELREVEXCalibrationOptions CalibrationOptions
        {
            get { return _CalibrationOptions; }
        }

        public TELREVEXCalibrationData CalibrationData
        {
            get { return _CalibrationOptions.CalibrationData; }
        }

        public IUnit CanCapacityUnit
        {
            get { return _CanCapacityUnit; }
        }

        public string ScaleHeader
        {
            get
            {
                // Computed each time it is read, giving the Scale resource, then " - ", then
                // either the calibration scale's code or the NotConfigured resource;
                // _DispenserParent_PropertyChanged raises its change when CalibrationScaleDrv
                // changes.
                string result = Resources.Scale;
                if (_DispenserParent?.CalibrationScaleDrv != null)
                    result = $"{result} - {_DispenserParent.CalibrationScaleDrv.ScaleCode}";
                else
                    result = $"{result} - {Resources.NotConfigured}";
                return result;
            }
        }

        public bool IsGeneralExpanded
        {
            get { return _IsGeneralExpanded; }
            set
            {
                // The equality guard avoids raising PropertyChanged for an unchanged value.
                if (value != _IsGeneralExpanded)
                {
                    _IsGeneralExpanded = value;
                    OnPropertyChanged("IsGeneralExpanded");
                }
            }
        }

        public bool IsVolumetricExpanded
        {
            get { return _IsVolumetricExpanded; }
            set
            {
                if (value != _IsVolumetricExpanded)
                {
                    _IsVolumetricExpanded = value;
                    OnPropertyChanged("IsVolumetricExpanded");
                }
            }
        }

        public bool IsGravimetricExpanded
        {
            get { return _IsGravimetricExpanded; }
            set
            {
                if (value != _IsGravimetricExpanded)
                {
                    _IsGravimetricExpanded = value;
                    OnPropertyChanged("IsGravimetricExpanded");
                }
            }
        }

        public bool IsCalibrationExpanded
        {
            get { return _IsCalibrationExpanded; }
            set
            {
                if (value != _IsCalibrationExpanded)
                {
                    _IsCalibrationExpanded = value;
                    OnPropertyChanged("IsCalibrationExpanded");
                    // Trace: opening Calibration while Test is open sets Test false; the Test
                    // setter then sees false and does not reopen anything, so the guard ends the
                    // mutual calls after one step. Both sections may be closed at once.
                    if (_IsCalibrationExpanded)
                        IsTestExpanded = false;
                }
            }
        }

        public bool IsTestExpanded
        {
            get { return _IsTestExpanded; }
            set
            {
                if (value != _IsTestExpanded)
                {
                    _IsTestExpanded = value;
                    OnPropertyChanged("IsTestExpanded");
                    // Mirror of the Calibration rule: opening Test closes Calibration.
                    if (_IsTestExpanded)
                        IsCalibrationExpanded = false;
                }
            }
        }

        public bool IsDropsExpanded
        {
            get { return _IsDropsExpanded; }
            set
            {
                if (value != _IsDropsExpanded)
                {
                    _IsDropsExpanded = value;
                    OnPropertyChanged("IsDropsExpanded");
                }
            }
        }

        /// <summary>
        /// Units exposed so the view can show the test amount in milliliters or grams.
        /// </summary>
        public IUnit TestUnitMl { get { return _UnitMl; } }
        public IUnit TestUnitG { get { return _UnitG; } }
        #endregion

        #region private methods

        /// <summary>
        /// Exceptions are logged and rethrown, so a failure here makes the constructor throw.
        /// </summary>
        private void Initialize()
        {
            try
            {
                // First dereference of the dispenser; a null dispenser fails here.
                _CanCapacityUnit = _DispenserParent.BaseUnits.LitersUnit;
                _UnitMl = _DispenserParent.BaseUnits.MillilitersUnit;
                _UnitG = _DispenserParent.BaseUnits.GramsUnit;

                // Commands are built before the RefreshNeeded subscription, so the handler finds
                // ProceedCommand already set.
                InitializeCommands();

                _CalibrationOptions.RefreshNeeded += _CalibrationOptions_RefreshNeeded;

                // Clears the gravimetric flags when the dispenser has no scale, before the
                // dispensing type block below adjusts the flags further.
                SynchronizeGravimetricCalibrationOptions();
                _DispenserParent.PropertyChanged += _DispenserParent_PropertyChanged;

                try
                {
                    // The as cast yields null for any other settings type, and then the next line
                    // throws; the empty catch swallows that, leaving IsGeneralExpanded false and
                    // InitialPurgeRequired unchanged.
                    TELREVEXDispenserSpecificCircuitSettings aux = _CalibrationOptions.CircuitParent.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings;
                    // The General section opens only when purge is enabled and an initial purge is
                    // requested; with purge disabled the request flag is cleared.
                    IsGeneralExpanded = aux.PurgeSettings.PurgeEnabled && _CalibrationOptions.InitialPurgeRequired;
                    if (!aux.PurgeSettings.PurgeEnabled)
                        _CalibrationOptions.InitialPurgeRequired = false;
                }
                catch
                {
                    //do nothing due to hTELREVEXConfiguration may not be installed
                }

                // Gravimetric branch when the circuit is Gravimetric or Mixed, or NotConfigured
                // with a dispenser default of Gravimetric or Mixed. Example: a NotConfigured
                // circuit on a dispenser whose default is Volumetric takes the else branch.
                if (_CalibrationOptions.CircuitParent.Settings.DispensingType == E_DispensingType.Gravimetric || _CalibrationOptions.CircuitParent.Settings.DispensingType == E_DispensingType.Mixed
                    || (_CalibrationOptions.CircuitParent.Settings.DispensingType == E_DispensingType.NotConfigured &&
                            (_DispenserParent.CastedDispenserFeatures.DefaultDispensingType == E_DispensingType.Gravimetric || _DispenserParent.CastedDispenserFeatures.DefaultDispensingType == E_DispensingType.Mixed)))
                {
                    IsVolumetricExpanded = false;
                    // Only the volumetric thresholds flag is cleared; the drops flag is left as it
                    // was.
                    _CalibrationOptions.VolumetricThresholdsCalibrationRequired = false;
                    IsGravimetricExpanded = true;
                    // Sets IsTestGravimetric when a volumetric test was selected; IsTestVolumetric
                    // itself is not changed here.
                    if (_CalibrationOptions.IsTestVolumetric)
                        _CalibrationOptions.IsTestGravimetric = true;
                }
                else
                {
                    // Volumetric branch: both gravimetric speed flags are cleared and the test is
                    // set to volumetric.
                    _CalibrationOptions.GravimetricLowSpeedCalibrationRequired = false;
                    _CalibrationOptions.GravimetricHighSpeedCalibrationRequired = false;
                    IsGravimetricExpanded = false;

                    IsVolumetricExpanded = true;
                    _CalibrationOptions.IsTestVolumetric = true;
                }

                // The Drops section opens only when drops calibration is already requested.
                IsDropsExpanded = _CalibrationOptions.VolumetricDropsCalibrationRequired;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Assigned in InitializeCommands; an exception there is logged and not rethrown, so
        /// commands assigned after the failing step stay null.
        /// </summary>
        public ICommand ProceedCommand { get; set; }
        public ICommand OpenSettingsPageFromDropsCommand { get; set; }
        public ICommand OpenSettingsPageFromVolumetricCommand { get; set; }
        public ICommand OpenSettingsPageFromGravimetricCommand { get; set; }
        public ICommand ConfigureCalibrationScaleCommand { get; set; }
        public ICommand StartTestCommand { get; set; }

        private void InitializeCommands()
        {
            try
            {
                ProceedCommand = new BaseCommandRelay(
                    () =>
                    {
                        // Re-run so the gravimetric flags match the dispenser's current scale
                        // before the options are saved.
                        SynchronizeGravimetricCalibrationOptions();
                        _CalibrationOptions.Save();
                        _CalibrationOptions.CalibrationData.Save();
                        //Ensure the Dispenser Scale Reservations Service is stopped
                        _DispenserParent.DispenseScaleReservationService.Status = E_ScaleReservationServiceStatus.Calibration;

                        // The process view model is assigned as the popup before Start, and
                        // CloseRequired is hooked so ClosePopup can later restore the reservation
                        // status to Dispense and clear IsCalibrating.
                        IsPopupVisible = true;
                        TELREVEXCalibrationProcessVM viewModel = new TELREVEXCalibrationProcessVM(_CalibrationOptions.CircuitParent.ParentDispenser as SAETPCPRev1Dispenser, _CalibrationOptions, _SynchronizationContext);
                        viewModel.CloseRequired += _Popup_CloseRequired;
                        PopupViewModel = viewModel;
                        viewModel.Start();
                        _CalibrationOptions.CalibrationData.Parent.IsCalibrating = true;
                    },
                    () =>
                    {
                        // Enabled when CanCapacity > 0 and at least one of these holds: drops
                        // requested; thresholds requested with one or more selected children or
                        // global mode; either gravimetric speed requested. Example: thresholds
                        // requested but none selected, global mode off, nothing else requested
                        // gives false, and CanCapacity 0 disables it in every case.
                        return ((CalibrationOptions.VolumetricDropsCalibrationRequired || (CalibrationOptions.VolumetricThresholdsCalibrationRequired &&
                                (_CalibrationOptions.ThresholdsOptions.Childs.Where(item => item.Selected).Count() > 0 || _CalibrationOptions.IsGlobalModeRequired))) ||
                                (CalibrationOptions.GravimetricLowSpeedCalibrationRequired || CalibrationOptions.GravimetricHighSpeedCalibrationRequired)) && CalibrationOptions.CanCapacity > 0;
                    },
                    _SynchronizationContext);
                ((BaseCommandRelay)ProceedCommand).AddCanExecuteOnPropertyChanged(CalibrationOptions, "VolumetricThresholdsCalibrationRequired");
                ((BaseCommandRelay)ProceedCommand).AddCanExecuteOnPropertyChanged(CalibrationOptions.ThresholdsOptions, "Childs");
                // Hooks Selected only on the children present now; children present when
                // RefreshNeeded fires are hooked again in _CalibrationOptions_RefreshNeeded.
                foreach (TELREVEXVolumetricThresholdOptions volumetricThresholdOption in CalibrationOptions.ThresholdsOptions.Childs)
                {
                    ((BaseCommandRelay)ProceedCommand).AddCanExecuteOnPropertyChanged(volumetricThresholdOption, "Selected");
                }
                ((BaseCommandRelay)ProceedCommand).AddCanExecuteOnPropertyChanged(CalibrationOptions, "IsGlobalModeRequired");
                ((BaseCommandRelay)ProceedCommand).AddCanExecuteOnPropertyChanged(CalibrationOptions, "VolumetricDropsCalibrationRequired");
                ((BaseCommandRelay)ProceedCommand).AddCanExecuteOnPropertyChanged(CalibrationOptions, "GravimetricLowSpeedCalibrationRequired");
                ((BaseCommandRelay)ProceedCommand).AddCanExecuteOnPropertyChanged(CalibrationOptions, "GravimetricHighSpeedCalibrationRequired");
                ((BaseCommandRelay)ProceedCommand).AddCanExecuteOnPropertyChanged(CalibrationOptions, "CanCapacity");

                // The three settings commands differ only in the tab passed; each saves the
                // options, then opens a settings popup whose CloseRequired leads to ClosePopup.
                OpenSettingsPageFromDropsCommand = new BaseCommandRelay(
                    () =>
                    {
                        _CalibrationOptions.Save();
                        IsPopupVisible = true;
                        TELREVEXCalibrationSettingsVM viewModel = new TELREVEXCalibrationSettingsVM(_CalibrationOptions.CircuitParent, E_TELREVEXCalibrationSettingsRequiredTab.Drops, _SynchronizationContext);
                        viewModel.CloseRequired += _Popup_CloseRequired;
                        PopupViewModel = viewModel;
                    },
                    _SynchronizationContext);
                OpenSettingsPageFromGravimetricCommand = new BaseCommandRelay(
                    () =>
                    {
                        _CalibrationOptions.Save();
                        IsPopupVisible = true;
                        TELREVEXCalibrationSettingsVM viewModel = new TELREVEXCalibrationSettingsVM(_CalibrationOptions.CircuitParent, E_TELREVEXCalibrationSettingsRequiredTab.Gravimetric, _SynchronizationContext);
                        viewModel.CloseRequired += _Popup_CloseRequired;
                        PopupViewModel = viewModel;
                    },
                    _SynchronizationContext);
                OpenSettingsPageFromVolumetricCommand = new BaseCommandRelay(
                    () =>
                    {
                        _CalibrationOptions.Save();
                        IsPopupVisible = true;
                        TELREVEXCalibrationSettingsVM viewModel = new TELREVEXCalibrationSettingsVM(_CalibrationOptions.CircuitParent, E_TELREVEXCalibrationSettingsRequiredTab.Volumetric, _SynchronizationContext);
                        viewModel.CloseRequired += _Popup_CloseRequired;
                        PopupViewModel = viewModel;
                    },
                    _SynchronizationContext);
                ConfigureCalibrationScaleCommand = new BaseCommandRelay(
                    () =>
                    {
                        // Only raises the dispenser's request; when CalibrationScaleDrv then
                        // changes, ScaleHeader is refreshed through
                        // _DispenserParent_PropertyChanged.
                        _DispenserParent.OnCalibrationScaleConfigurationRequired();
                    },
                    _SynchronizationContext);
                StartTestCommand = new BaseCommandRelay(
                    () =>
                    {
                        // Without a dispense scale the test is forced volumetric before the
                        // options are saved.
                        if (!DispenserParent.CastedDispenserFeatures.HasScale)
                            CalibrationOptions.IsTestVolumetric = true;
                        _CalibrationOptions.Save();

                        DispenseTestFromCalibrationEventArgs dispenseTestEventArgs = new DispenseTestFromCalibrationEventArgs();
                        dispenseTestEventArgs.Production = new hDispensingProduction();
                        hDispensingCan can = new hDispensingCan();
                        // A single can item whose ApplicationSpecificInfo holds a one-element
                        // circuit list; its type follows IsTestVolumetric and its by-weight flag
                        // follows IsTestGravimetric.
                        hDispensingCanItem can_item = new hDispensingCanItem { ApplicationSpecificInfo = new object[] { new List<ICircuit> { _CalibrationOptions.CircuitParent } },
                            DispensingType = CalibrationOptions.IsTestVolumetric ? E_DispensingType.Volumetric : E_DispensingType.Gravimetric,
                            ComponentInfo = {
                                ColorantID = _CalibrationOptions.CircuitParent.ParentCanister.Association.ColorantID,
                                ColorantCode = _CalibrationOptions.CircuitParent.ParentCanister.Association.ColorantCode
                        }, Amount = { RequiredAmount = { IsAmountByWeight = CalibrationOptions.IsTestGravimetric } } };
                        // Only one amount is filled: milliliters for a volumetric test, grams
                        // otherwise.
                        if (CalibrationOptions.IsTestVolumetric)
                            can_item.Amount.RequiredAmount.Ml = CalibrationOptions.TestAmountMl;
                        else
                            can_item.Amount.RequiredAmount.G = CalibrationOptions.TestAmountG;
                        can.Add(can_item);
                        // The same can serves as both the base can and the production's only can.
                        dispenseTestEventArgs.Production.BaseCan = can;
                        dispenseTestEventArgs.Production.Add(can);

                        bool useDispenseScale = false;
                        bool changedUseScaleForVolumetricDispensing = false;
                        // Captured before any change so HasScale can be restored after the test.
                        bool previousHasScale = DispenserParent.CastedDispenserFeatures.HasScale;
                        // && binds tighter than ||, so this reads: volumetric test and (a scale
                        // flag with a dispense scale driver, or a calibration scale driver).
                        // Example: HasScale false with CalibrationScaleDrv set enters the block.
                        if (CalibrationOptions.IsTestVolumetric && (DispenserParent.CastedDispenserFeatures.HasScale && DispenserParent.DispenseScaleDrv != null || DispenserParent.CalibrationScaleDrv != null))
                        {
                            // Any change is recorded so that only a change made here is undone
                            // afterwards.
                            if (!DispenserParent.CastedDispenserFeatures.UseScaleForVolumetricDispensing)
                            {
                                DispenserParent.CastedDispenserFeatures.UseScaleForVolumetricDispensing = true;
                                changedUseScaleForVolumetricDispensing = true;
                            }

                            // True when no dispense scale is usable; the calibration scale is then
                            // borrowed as the dispense scale for this test.
                            if (!DispenserParent.CastedDispenserFeatures.HasScale || (DispenserParent.CastedDispenserFeatures.HasScale && DispenserParent.DispenseScaleDrv == null))
                            {
                                DispenserParent.CastedDispenserFeatures.HasScale = true;
                                DispenserParent.DispenseScaleDrv = DispenserParent.CalibrationScaleDrv;
                                useDispenseScale = true;
                            }
                        }

                        try
                        {
                            string logEntry = $"MainLogEntry\tCalibration\tCircuitCalibrationDispenseTestStarted\t{_CalibrationOptions.CircuitParent.Settings.PumpNumber}";
                            if (_DispenserParent.ConnectionSettings.IsDemoMode)
                                logEntry += $"\t-DEMOMODE-";
                            _Log.Info(logEntry);
                        }
                        catch (Exception ex)
                        {
                            _Log.Error("Runtime error", ex);
                        }
                        // The features are restored after this call returns, and the session
                        // details below read the can's DispensedAmount and Status after it.
                        _DispenserParent.OnShowDispenseWinFromCalibrationTest(dispenseTestEventArgs);
                        try
                        {
                            string logEntry = $"MainLogEntry\tCalibration\tCircuitCalibrationDispenseTestTerminated\t{_CalibrationOptions.CircuitParent.Settings.PumpNumber}";
                            if (_DispenserParent.ConnectionSettings.IsDemoMode)
                                logEntry += $"\t-DEMOMODE-";
                            _Log.Info(logEntry);
                        }
                        catch (Exception ex)
                        {
                            _Log.Error("Runtime error", ex);
                        }

                        // UseScaleForVolumetricDispensing is reset only if it was turned on here;
                        // when the calibration scale was borrowed, HasScale returns to its
                        // captured value and DispenseScaleDrv is set to null.
                        if (changedUseScaleForVolumetricDispensing)
                            DispenserParent.CastedDispenserFeatures.UseScaleForVolumetricDispensing = false;
                        if (useDispenseScale)
                        {
                            DispenserParent.CastedDispenserFeatures.HasScale = previousHasScale;
                            DispenserParent.DispenseScaleDrv = null;
                        }

                        //Register operation session
                        if (_DispenserParent?.CalibrationSessions != null)
                        {
                            TELREVEXCalibrationSessions sessions = _DispenserParent.CalibrationSessions;
                            // Example Details for a 10 ml volumetric test: the lowercased Required
                            // resource, ": 10 ml - ", the lowercased Dispensed resource with the
                            // dispensed ml, then " - " with the Result resource and the can
                            // status.
                            CalibrationSessionItem itemElement = new CalibrationSessionItem
                            {
                                InvolvedCircuitIndex = CalibrationOptions.CircuitParent.Settings.PumpIndex,
                                Operation = CalibrationOptions.IsTestVolumetric ? E_CalibrationSessionExecutedOperation.VolumetricDispenseTest : E_CalibrationSessionExecutedOperation.GravimetricDispenseTest,
                                InvolvedElement = E_CalibrationSessionInvolvedElement.DispenseTest,
                                Details = $"{Resources.Required.ToLower()}: " +
                                    (CalibrationOptions.IsTestVolumetric ? $"{can_item.Amount.RequiredAmount.Ml} " : $"{can_item.Amount.RequiredAmount.G} ") +
                                    (CalibrationOptions.IsTestVolumetric ? "ml" : "g") +
                                    $" - {Resources.Dispensed.ToLower()}: " +
                                    (CalibrationOptions.IsTestVolumetric ? $"{can_item.Amount.DispensedAmount.Ml} " : $"{can_item.Amount.DispensedAmount.G} ") +
                                    (CalibrationOptions.IsTestVolumetric ? "ml" : "g") +
                                    $" - {Resources.Result}: {can.Status}"
                            };
                            sessions.AddExecutedOperationInCurrentSession(itemElement);
                        }
                    },
                    () =>
                    {
                        // Checks only TestAmountMl, even for gravimetric tests, and only that
                        // property's change re-evaluates it.
                        return CalibrationOptions.TestAmountMl > 0;
                    },
                    _SynchronizationContext);
                ((BaseCommandRelay)StartTestCommand).AddCanExecuteOnPropertyChanged(CalibrationOptions, "TestAmountMl");
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Does nothing when no popup is open. A settings popup is only unhooked; a process popup
        /// also returns the scale reservation service to Dispense and clears IsCalibrating, undoing
        /// what Proceed set.
        /// </summary>
        void ClosePopup()
        {
            try
            {
                if (PopupViewModel != null)
                {
                    IsPopupVisible = false;

                    if (PopupViewModel is TELREVEXCalibrationSettingsVM)
                    {
                        (PopupViewModel as TELREVEXCalibrationSettingsVM).CloseRequired -= _Popup_CloseRequired;
                    }
                    else if (PopupViewModel is TELREVEXCalibrationProcessVM)
                    {
                        (PopupViewModel as TELREVEXCalibrationProcessVM).CloseRequired -= _Popup_CloseRequired;
                        _DispenserParent.DispenseScaleReservationService.Status = E_ScaleReservationServiceStatus.Dispense;
                        _CalibrationOptions.CalibrationData.Parent.IsCalibrating = false;
                    }

                    PopupViewModel = null;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Raised by either popup type; ClosePopup tells them apart by type.
        /// </summary>
        private void _Popup_CloseRequired(object sender, EventArgs e)
        {
            try
            {
                ClosePopup();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        private void _CalibrationOptions_RefreshNeeded(object sender, EventArgs e)
        {
            try
            {
                //If the proceed command is enabled it must be updated
                if (ProceedCommand != null && ProceedCommand is BaseCommandRelay)
                {
                    // Hooks Selected on the current children so Proceed's enabled state follows
                    // any new threshold list; any exception is silently ignored.
                    foreach (TELREVEXVolumetricThresholdOptions volumetricThresholdOption in _CalibrationOptions.ThresholdsOptions.Childs)
                    {
                        ((BaseCommandRelay)ProceedCommand).AddCanExecuteOnPropertyChanged(volumetricThresholdOption, "Selected");
                    }
                }
            }
            catch { }
        }

        private void _DispenserParent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A null PropertyName throws here and is logged.
                if (e.PropertyName.Equals("CalibrationScaleDrv"))
                {
                    OnPropertyChanged("ScaleHeader");
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Public so callers can resync; with no scale both gravimetric speed flags are cleared and
        /// the options are saved, and with a scale nothing changes.
        /// </summary>
        public void SynchronizeGravimetricCalibrationOptions()
        {
            try
            {
                if (!_DispenserParent.CastedDispenserFeatures.HasScale)
                {
                    _CalibrationOptions.GravimetricHighSpeedCalibrationRequired = false;
                    _CalibrationOptions.GravimetricLowSpeedCalibrationRequired = false;
                    _CalibrationOptions.Save();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Undoes the two event subscriptions made in Initialize; the command property
        /// subscriptions and an open popup's CloseRequired hook are not touched here.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_CalibrationOptions != null)
                    _CalibrationOptions.RefreshNeeded -= _CalibrationOptions_RefreshNeeded;

                if (_DispenserParent != null)
                    _DispenserParent.PropertyChanged -= _DispenserParent_PropertyChanged;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion
    }
}
