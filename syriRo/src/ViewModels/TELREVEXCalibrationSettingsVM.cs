/*
 * View model for a settings page that edits the calibration of one TELREVEX circuit. The
 * constructor runs Initialize, which calls InitializeCommands to build every command, take units
 * from the parent dispenser and select the first item of each editable list. Each list has a
 * selection property, and each Remove command watches that property to update its enabled state.
 * Ok and Apply call Save, which records changed parts in the dispenser's calibration session,
 * sorts the thresholds, saves the circuit, then saves the parent canister and copies its tolerance
 * to canisters with the same colorant. Cancel reloads parts with pending changes, and closing
 * always goes through the CloseRequired event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using syriRo.Dispenser;
using hDispenserInterfaces;
using hUnitConverter;
using System.Threading;
using hStorageManagementPCL;
using hTimers;

namespace syriRo.ViewModels
{
    /// <summary>
    /// Edits four collections through commands: volumetric thresholds, intermediate points,
    /// multiple-step items and gravimetric forbidden speed ranges. It can also show a details popup
    /// for the selected threshold through the base class's PopupViewModel and IsPopupVisible.
    /// </summary>
    public class TELREVEXCalibrationSettingsVM : BasePageVMWithPopup<E_TELREVEXCalibrationSettingsVMResult>
    {
        #region - Private Members -

        /// <summary>
        /// The circuit being edited. Data properties read through it on each access rather than
        /// caching the calibration objects.
        /// </summary>
        private TELREVEXCircuit _Circuit;
        /// <summary>
        /// Passed to most command relays built in InitializeCommands; the Cancel and
        /// AddForbiddenSpeed relays are built without it.
        /// </summary>
        private SynchronizationContext _SynchronizationContext;
        /// <summary>
        /// Read from the parent dispenser's milliliters unit in InitializeCommands. Each new
        /// intermediate point and multiple-step item is built with this unit.
        /// </summary>
        private IUnit _ParametersThresholdsUnit; // Picporzioni - Misura in ml attiva
        /// <summary>
        /// Read from the same dispenser property as _ParametersThresholdsUnit and exposed to the
        /// view through MlUnit.
        /// </summary>
        private IUnit _MlUnit; // Unita ml (grafici)
        /// <summary>
        /// Stored and exposed through RequiredTab; nothing else in this class reads it.
        /// </summary>
        private E_TELREVEXCalibrationSettingsRequiredTab _RequiredTab;
        
        // General
        private TELREVEXVolumetricCalibrationThreshold _SelectedVolumetricThreshold; // viene scelto sul Datagrid ed è usata per rimuovere alcuni parametri (es: pulsante di rimozione)
        private TELREVEXVolumetricCalibrationIntermediatePointParameters _SelectedPointsSettingsItem; // viene scelto sul Datagrid ed è usata per rimuovere alcuni parametri (es: pulsante di rimozione)
        private TELREVEXVolumetricCalibrationMultipleStepParameters _SelectedMultipleStepItem; // viene scelto sul Datagrid ed è usata per rimuovere alcuni parametri (es: pulsante di rimozione)
        /// <summary>
        /// Selected gravimetric forbidden speed range. While it is null,
        /// RemoveForbiddenSpeedCommand is disabled.
        /// </summary>
        private DoubleValueRange _SelectedForbiddenSpeed;

        #endregion

        #region - Constructors -
        /// <summary>
        /// The fields must be assigned before Initialize, because building the commands reads both
        /// _Circuit and _SynchronizationContext.
        /// </summary>
        public TELREVEXCalibrationSettingsVM(TELREVEXCircuit pCircuit, E_TELREVEXCalibrationSettingsRequiredTab pRequiredTab, SynchronizationContext pSynchronizationContext)
        {
            _Circuit = pCircuit;
            _SynchronizationContext = pSynchronizationContext;
            _RequiredTab = pRequiredTab;
            Initialize();
        }
        #endregion

        #region - Public Properties -

        /// <summary>
        /// Read-only. It lets the view pick which tab to open first.
        /// </summary>
        public E_TELREVEXCalibrationSettingsRequiredTab RequiredTab { get { return _RequiredTab; } }

        public TELREVEXCircuit Circuit { get { return _Circuit; } }

        /// <summary>
        /// Re-read from the circuit on every access, so it always returns the circuit's current
        /// CastedCalibration object.
        /// </summary>
        public TELREVEXCalibrationData CalibrationData { get { return Circuit.CastedCalibration; } }

        public TELREVEXVolumetricCalibrationThresholds VolumetricThresholds { get { return this.CalibrationData.VolumetricThresholds; } }

        /// <summary>
        /// RemoveThresholdCommand listens for this property's change to re-evaluate CanExecute.
        /// ShowDetails opens a popup only when this property is non-null.
        /// </summary>
        public TELREVEXVolumetricCalibrationThreshold SelectedVolumetricThreshold
        {
            get { return _SelectedVolumetricThreshold; }
            set
            {
                // Assigning the current value again raises no notification, so bound commands are
                // not re-evaluated.
                if (value != _SelectedVolumetricThreshold)
                {
                    _SelectedVolumetricThreshold = value;
                    OnPropertyChanged("SelectedVolumetricThreshold");
                }
            }
        }

        public TELREVEXVolumetricCalibrationParameters VolumetricParameters { get { return _Circuit.VolumetricCalibrationParameters; } }

        /// <summary>
        /// Selected intermediate point. RemovePointSettingsCommand is enabled only while this is
        /// non-null and is re-checked when the property changes.
        /// </summary>
        public TELREVEXVolumetricCalibrationIntermediatePointParameters SelectedPointsSettingsItem
        {
            get { return _SelectedPointsSettingsItem; }
            set
            {
                if (value != _SelectedPointsSettingsItem)
                {
                    _SelectedPointsSettingsItem = value;
                    OnPropertyChanged("SelectedPointsSettingsItem");
                }
            }
        }

        /// <summary>
        /// Selected multiple-step item. RemoveMultipleTestItemCommand depends on it in the same
        /// way.
        /// </summary>
        public TELREVEXVolumetricCalibrationMultipleStepParameters SelectedMultipleStepItem
        {
            get { return _SelectedMultipleStepItem; }
            set
            {
                if (value != _SelectedMultipleStepItem)
                {
                    _SelectedMultipleStepItem = value;
                    OnPropertyChanged("SelectedMultipleStepItem");
                }
            }
        }

        /// <summary>
        /// Selected forbidden speed range. Its change notification drives
        /// RemoveForbiddenSpeedCommand's enabled state.
        /// </summary>
        public DoubleValueRange SelectedForbiddenSpeed
        {
            get { return _SelectedForbiddenSpeed; }
            set
            {
                if (value != _SelectedForbiddenSpeed)
                {
                    _SelectedForbiddenSpeed = value;
                    OnPropertyChanged("SelectedForbiddenSpeed");
                }
            }
        }

        /// <summary>
        /// Unit for chart values, set once during command initialization. It stays null if
        /// initialization stopped before that point.
        /// </summary>
        public IUnit MlUnit { get { return _MlUnit; } }

        #region - BasePageVMWithPopup Properties -
        /// <summary>
        /// Hides the base popup's close button, so the page is left through Ok or Cancel, both of
        /// which raise CloseRequired.
        /// </summary>
        public override bool CloseButtonVisible { get { return false; } }
        public override string PopupTitle { get { return hSharedStringsPCL.Properties.Resources.CalibrationSettings; } } 
        #endregion

        #endregion

        #region - Public Methods -

        /// <summary>
        /// Does nothing when no threshold is selected. The handler is subscribed before the details
        /// view model becomes PopupViewModel, so a close request from it is always received.
        /// </summary>
        public void ShowDetails()
        {
            try
            {
                if(SelectedVolumetricThreshold != null)
                {
                    IsPopupVisible = true;
                    TELREVEXVolumetricThresholdCalibrationDetailsVM _DetailsVM = new TELREVEXVolumetricThresholdCalibrationDetailsVM(SelectedVolumetricThreshold);
                    _DetailsVM.CloseRequired += _DetailsVM_CloseRequired;
                    PopupViewModel = _DetailsVM;
                }                
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// Reverses ShowDetails: it hides the popup, unsubscribes from the details view model and
        /// clears PopupViewModel, so the discarded view model no longer holds this handler.
        /// </summary>
        private void _DetailsVM_CloseRequired(object sender, EventArgs e)
        {
            try
            {
                IsPopupVisible = false;
                (PopupViewModel as TELREVEXVolumetricThresholdCalibrationDetailsVM).CloseRequired -= _DetailsVM_CloseRequired;
                PopupViewModel = null;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region - Commands -

        /// <summary>
        /// Assigned in InitializeCommands. If that method stops on an exception, any command not
        /// yet built stays null.
        /// </summary>
        public System.Windows.Input.ICommand OkCommand { get; set; }
        public System.Windows.Input.ICommand ApplyCommand { get; set; }
        public System.Windows.Input.ICommand CancelCommand { get; set; }

        public System.Windows.Input.ICommand AddThresholdCommand { get; set; }
        public System.Windows.Input.ICommand RemoveThresholdCommand { get; set; }

        public System.Windows.Input.ICommand AddPointSettingsCommand { get; set; }
        public System.Windows.Input.ICommand RemovePointSettingsCommand { get; set; }

        public System.Windows.Input.ICommand AddMultipleTestItemCommand { get; set; }
        public System.Windows.Input.ICommand RemoveMultipleTestItemCommand { get; set; }

        public System.Windows.Input.ICommand AddForbiddenSpeedCommand { get; set; }
        public System.Windows.Input.ICommand RemoveForbiddenSpeedCommand { get; set; }

        /// <summary>
        /// Builds every command and its enabled-state wiring. Each list's initial selection is set
        /// after its Remove command subscribes to the selection property, so the command's state
        /// follows that first assignment. Any exception stops the rest of the setup and is only
        /// logged.
        /// </summary>
        private void InitializeCommands()
        {
            try
            {

                // Save rethrows on failure, so the page closes only after a successful save.
                OkCommand = new BaseCommandRelay(() =>
                {
                    Save();
                    OnCloseRequired();
                }, _SynchronizationContext);

                // Saves without closing. The second delegate below decides when Apply is enabled.
                ApplyCommand = new BaseCommandRelay(() =>
                {
                    // Salva
                    Save();
                }, () =>
                {
                    // Verifica se sono state apportate modifiche alle impostazioni
                    bool _Result = false;
                    // Without calibration data or volumetric parameters, Apply stays disabled.
                    if(Circuit?.CastedCalibration != null && VolumetricParameters != null)
                    {
                        // Apply is enabled while any of four parts has pending changes: the
                        // calibration, the volumetric parameters, the parent canister's tolerance
                        // or the TELREVEX-specific circuit settings. The checks stop at the first part
                        // that reports a change.
                        if (Circuit.CastedCalibration.SaveNeeded || VolumetricParameters.SaveNeeded) _Result = true;
                        // Later parts are checked only while no earlier part has reported a
                        // change.
                        if(!_Result)
                        {
                            // A missing canister or tolerance object counts as no change instead
                            // of failing the check.
                            if(Circuit.ParentCanister?.Settings?.Tolerance != null)
                            {
                                _Result = Circuit.ParentCanister.Settings.Tolerance.SaveNeeded;
                            }
                            if(!_Result)
                            {
                                // Circuit settings count only when their dispenser-specific part
                                // is the TELREVEX type; any other type leaves Apply disabled on this
                                // account.
                                if(Circuit.Settings?.DispenserSpecificSettings != null && Circuit.Settings.DispenserSpecificSettings is TELREVEXDispenserSpecificCircuitSettings)
                                {
                                    // The is-check above guarantees this cast is non-null.
                                    _Result = (Circuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).SaveNeeded;
                                }
                            }
                        }
                    }

                    // Example: if only the parent canister's tolerance has changed, the first
                    // check fails, the tolerance check sets true, and the circuit-settings check
                    // is skipped.
                    return _Result;
                }, _SynchronizationContext);
                (ApplyCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(Circuit.CastedCalibration, "SaveNeeded");
                (ApplyCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(VolumetricParameters, "SaveNeeded");
                (ApplyCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(Circuit.ParentCanister.Settings.Tolerance, "SaveNeeded");
                (ApplyCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(Circuit.Settings.DispenserSpecificSettings, "SaveNeeded");

                // Reloads from stored data instead of undoing edits one by one. The circuit reload
                // receives the calibration's SaveNeeded flag as its third argument. Volumetric
                // parameters, circuit settings and canister settings are reloaded only when they
                // have pending changes.
                CancelCommand = new BaseCommandRelay(() =>
                {
                    // Ripristina dati precedenti
                    Circuit.Load(false, false, Circuit.CastedCalibration.SaveNeeded, false);
                    // Re-sorts the thresholds ascending by ml after the reload, the same order
                    // Save writes them in.
                    Circuit.CastedCalibration.VolumetricThresholds.OrderByML(E_SortingMode.Ascending);

                    if (VolumetricParameters.SaveNeeded)
                    {
                        VolumetricParameters.Load();
                    }
                    // Opzioni
                    if (Circuit.Settings.SaveNeeded)
                    {
                        Circuit.Settings.Load();
                    }
                    if (Circuit.ParentCanister.Settings.SaveNeeded)
                    {
                        Circuit.ParentCanister.Settings.Load();
                    }

                    // Chiude pagina
                    OnCloseRequired();
                });

                // Only raises CloseRequired; unlike Cancel, it reloads nothing.
                CloseButtonCommand = new BaseCommandRelay(() => { OnCloseRequired(); });

                // Defaults
                _ParametersThresholdsUnit = ((Circuit?.ParentDispenser as SAETPCPRev1Dispenser).BaseUnits.MillilitersUnit); // Picporzioni - Misura in ml attiva
                // Both units come from an as-cast to SAETPCPRev1Dispenser. If the parent dispenser
                // is another type or null, the member access throws, and every command after this
                // point is left unbuilt.
                _MlUnit = ((Circuit?.ParentDispenser as SAETPCPRev1Dispenser).BaseUnits.MillilitersUnit); // Unita ml attiva (grafici)

                #region - Volumetric Calibration -

                // === PARAMETRI GENERALI CALIBRAZIONE VOLUMETRICA ===

                // AGGIUNGI SOGLIA
                AddThresholdCommand = new BaseCommandRelay(() =>
                {
                    // Crea nuova soglia e relative opzioni
                    VolumetricThresholds.AddChild(new TELREVEXVolumetricCalibrationThreshold(VolumetricThresholds));
                    // Each threshold and its options are added as a pair. Linking them by taking
                    // Last of both lists relies on each list having just received its new entry at
                    // the end.
                    _Circuit.CastedCalibrationOptions.ThresholdsOptions.AddChild(new TELREVEXVolumetricThresholdOptions());

                    // Assegna opzioni soglia appena creata
                    VolumetricThresholds.Childs.Last().SetOption(_Circuit.CastedCalibrationOptions.ThresholdsOptions.Childs.Last());

                    // Setta item soglia vol appena creato
                    SelectedVolumetricThreshold = VolumetricThresholds.Last();
                }
                , _SynchronizationContext);

                // RIMUOVI SOGLIA POR ML
                RemoveThresholdCommand = new BaseCommandRelay(() =>
                {
                    // Trova e rimuove l'analogo delle opzioni che hanno tale voce
                    IEnumerable<TELREVEXVolumetricThresholdOptions> _AnalogFound = _Circuit.CastedCalibrationOptions.ThresholdsOptions.Childs.Where(item => item.Equals(SelectedVolumetricThreshold.Options));
                    // The matching option is removed only when exactly one option equals the
                    // selected threshold's options. With zero or several matches, the options list
                    // is left as it is.
                    if(_AnalogFound != null && _AnalogFound.Count() == 1)
                    {
                        _Circuit.CastedCalibrationOptions.ThresholdsOptions.Childs.Remove(_AnalogFound.ElementAt(0));
                    }

                    // Rimuove selezione corrente
                    VolumetricThresholds.Remove(SelectedVolumetricThreshold);

                    // Assegna nuova selezione
                    if (VolumetricThresholds.Count > 0)
                    {
                        // Example: with thresholds A, B and C and B selected, removing B selects
                        // C, the new last item. CanExecute requires more than one threshold, so at
                        // least one always remains.
                        SelectedVolumetricThreshold = VolumetricThresholds.Last();
                    }

                }, () =>
                {
                    // Attiva/Disattiva
                    return SelectedVolumetricThreshold != null && VolumetricThresholds.Count > 1;
                }, _SynchronizationContext);
                (RemoveThresholdCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "SelectedVolumetricThreshold");


                // SELEZIONA VOLUMETRICO PROVA INIZIALE
                if (VolumetricThresholds != null && VolumetricThresholds.Count > 0)
                {
                    // Starts with the first threshold selected, so the details popup and Remove
                    // are available at once when thresholds exist.
                    SelectedVolumetricThreshold = VolumetricThresholds.First();
                }

                // AGGIUNGI PUNTO PARAMETRI VOLUMETRICA
                AddPointSettingsCommand = new BaseCommandRelay(() =>
                {
                    // Crea nuovo punto
                    VolumetricParameters.PointsSettings.AddChild(new TELREVEXVolumetricCalibrationIntermediatePointParameters(_ParametersThresholdsUnit));

                    // Setta item appena creato
                    SelectedPointsSettingsItem = VolumetricParameters.PointsSettings.Childs.Last();
                }
                , _SynchronizationContext);

                // RIMUOVI PUNTO PARAMETRI VOLUMETRICA
                RemovePointSettingsCommand = new BaseCommandRelay(() =>
                {
                    // Rimuove selezione corrente
                    VolumetricParameters.PointsSettings.Childs.Remove(SelectedPointsSettingsItem);

                    // Assegna nuova selezione
                    if (VolumetricParameters.PointsSettings.HasChilds)
                    {
                        // After removal, the last remaining point is selected. Example: with
                        // points P1, P2 and P3, removing P1 selects P3.
                        SelectedPointsSettingsItem = VolumetricParameters.PointsSettings.Childs.Last();
                    }

                }, () => 
                {               
                    // Attiva/Disattiva
                    return SelectedPointsSettingsItem != null;
                }, _SynchronizationContext);
                (RemovePointSettingsCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "SelectedPointsSettingsItem");

                // AGGIUNGI MULTIPLE
                AddMultipleTestItemCommand = new BaseCommandRelay(() =>
                {
                    // Crea item
                    VolumetricParameters.MultipleStepParameters.AddChild(new TELREVEXVolumetricCalibrationMultipleStepParameters(_ParametersThresholdsUnit));

                    // Ordina
                    VolumetricParameters.MultipleStepParameters.Childs.OrderBy(item => item.ThresholdMl);

                    // Setta item appena creato
                    SelectedMultipleStepItem = VolumetricParameters.MultipleStepParameters.Childs.Last();
                }
                , _SynchronizationContext);

                // RIMUOVI MULTIPLE
                RemoveMultipleTestItemCommand = new BaseCommandRelay(() =>
                {
                    // Rimuove selezione corrente
                    VolumetricParameters.MultipleStepParameters.Childs.Remove(SelectedMultipleStepItem);

                    // Assegna nuova selezione
                    if (VolumetricParameters.MultipleStepParameters.HasChilds)
                    {
                        // After removal, the last remaining multiple-step item is selected, as
                        // with the points list.
                        SelectedMultipleStepItem = VolumetricParameters.MultipleStepParameters.Childs.Last();
                    }
                }, () =>
                {
                    // Attiva/Disattiva
                    return SelectedMultipleStepItem != null;
                }, _SynchronizationContext);
                (RemoveMultipleTestItemCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "SelectedMultipleStepItem");

                // SELEZIONA PARAMETRI INIZIALI
                if (VolumetricParameters.PointsSettings.HasChilds)
                {
                    // Initial selections are made only for lists that already have items.
                    SelectedPointsSettingsItem = VolumetricParameters.PointsSettings.Childs.First();
                }
                if(VolumetricParameters.MultipleStepParameters.HasChilds)
                {
                    // Starts with the first multiple-step item selected, if there is one.
                    SelectedMultipleStepItem = VolumetricParameters.MultipleStepParameters.Childs.First();
                }

                #endregion

                #region - Gravimetric Calibration -

                // Each new range starts at 0 to 0, is built with its parent list and becomes the
                // selection, ready for editing.
                AddForbiddenSpeedCommand = new BaseCommandRelay(() =>
                {
                    // Crea item
                    CalibrationData.GravimetricCalibration.ForbiddenSpeedRanges.AddChild(new DoubleValueRange(CalibrationData.GravimetricCalibration.ForbiddenSpeedRanges) { FromValue = 0, ToValue = 0 });

                    // Setta item appena creato
                    SelectedForbiddenSpeed = CalibrationData.GravimetricCalibration.ForbiddenSpeedRanges.Childs.Last();
                }
               );

                // Removes the selected range and then selects the last remaining range, if any is
                // left.
                RemoveForbiddenSpeedCommand = new BaseCommandRelay(() =>
                {
                    // Rimuove selezione corrente
                    CalibrationData.GravimetricCalibration.ForbiddenSpeedRanges.Childs.Remove(SelectedForbiddenSpeed);

                    // Assegna nuova selezione
                    if (CalibrationData.GravimetricCalibration.ForbiddenSpeedRanges.HasChilds)
                    {
                        // Example: with ranges R1 and R2 and R1 selected, removing R1 selects R2.
                        SelectedForbiddenSpeed = CalibrationData.GravimetricCalibration.ForbiddenSpeedRanges.Childs.Last();
                    }
                }, () =>
                {
                    // Attiva/Disattiva
                    return SelectedForbiddenSpeed != null;
                }, _SynchronizationContext);
                (RemoveForbiddenSpeedCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "SelectedForbiddenSpeed");

                // SELEZIONA PARAMETRI INIZIALI
                if (CalibrationData.GravimetricCalibration.ForbiddenSpeedRanges.HasChilds)
                {
                    // Starts with the first forbidden speed range selected, if there is one.
                    SelectedForbiddenSpeed = CalibrationData.GravimetricCalibration.ForbiddenSpeedRanges.Childs.First();
                }

                #endregion

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region - Initialization Methods -

        /// <summary>
        /// Called once from the constructor. Errors escaping InitializeCommands are logged and not
        /// passed to the caller.
        /// </summary>
        private void Initialize()
        {
            try
            {
                InitializeCommands();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region - Private Methods -

        /// <summary>
        /// Save settings
        /// </summary>
        private void Save()
        {
            // The session update runs first, so it sees each part's SaveNeeded flag as it was
            // before the circuit is saved. Thresholds are sorted before the circuit save, so they
            // are stored in ascending ml order.
            try
            {
                // Aggiorna sessione di calibrazione corrente
                UpdateCurrentCalibrationSession();

                // Ordina soglie calibrazioni per ml/secondo
                Circuit.CastedCalibration.VolumetricThresholds.OrderByML(E_SortingMode.Ascending);

                // Salva circuito
                Circuit.Save(true, false, true, true);

                // Salva impostazioni tolleranza e le copia sugli altri contenitori con stesso colorante
                ManageSameColorantCanistersAndSaveToleranceData();

            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, unlike the other methods here, so Ok does not
                // close the page after a failed save.
                _Log.Error("Run time error", ex);
                throw;
            }
        }

        /// <summary>
        /// Salva i dati del contenitore e copia le impostazioni di tolleranza sugli altri contenitori con lo stesso colorante
        /// </summary>
        private void ManageSameColorantCanistersAndSaveToleranceData()
        {
            // Skips everything when the circuit has no parent canister. Otherwise it saves that
            // canister first and then updates the matching canisters.
            try
            {
                // Salva i dati
                if (Circuit.ParentCanister != null)
                {
                    // The edited canister is saved before its tolerance is copied to others.
                    Circuit.ParentCanister.Save(true, false, false);

                    // Salva le impostazioni anche degli altri contenitori associati allo stesso colorante
                    if (Circuit.ParentDispenser.Canisters != null)
                    {
                        // A canister matches when it is a different canister, is associated, and
                        // has both the same ColorantID and the same ColorantCode. Example: if B
                        // shares both values with the edited canister A and C differs only in
                        // code, only B is updated.
                        IEnumerable<ICanister> _SameColorantCanisters = Circuit.ParentDispenser.Canisters.Where(item => !item.Equals(Circuit.ParentCanister) && item.Association.IsAssociated &&
                                     item.Association.ColorantID.Equals(Circuit.ParentCanister.Association.ColorantID) && item.Association.ColorantCode.Equals(Circuit.ParentCanister.Association.ColorantCode));
                        // An empty match leaves every other canister untouched.
                        if (_SameColorantCanisters != null && _SameColorantCanisters.Count() > 0)
                        {
                            foreach(ICanister _currCanister in _SameColorantCanisters)
                            {
                                // ToleranceMode is copied to every match. The six tolerance values
                                // are copied, and the canister saved, only when that canister has
                                // a Tolerance object.
                                _currCanister.Settings.ToleranceMode = Circuit.ParentCanister.Settings.ToleranceMode;
                                if (_currCanister.Settings.Tolerance != null)
                                {
                                    // Copia impostazioni Tolleranza
                                    _currCanister.Settings.Tolerance.AbsoluteToleranceDownValue = Circuit.ParentCanister.Settings.Tolerance.AbsoluteToleranceDownValue;
                                    // The upper and lower values of each of the absolute,
                                    // percentage and physical tolerances are copied one by one,
                                    // not by sharing the source object.
                                    _currCanister.Settings.Tolerance.AbsoluteToleranceUpValue = Circuit.ParentCanister.Settings.Tolerance.AbsoluteToleranceUpValue;
                                    _currCanister.Settings.Tolerance.PercToleranceDownValue = Circuit.ParentCanister.Settings.Tolerance.PercToleranceDownValue;
                                    _currCanister.Settings.Tolerance.PercToleranceUpValue = Circuit.ParentCanister.Settings.Tolerance.PercToleranceUpValue;
                                    _currCanister.Settings.Tolerance.PhysicalToleranceDownValue = Circuit.ParentCanister.Settings.Tolerance.PhysicalToleranceDownValue;
                                    _currCanister.Settings.Tolerance.PhysicalToleranceUpValue = Circuit.ParentCanister.Settings.Tolerance.PhysicalToleranceUpValue;

                                    // Salva
                                    _currCanister.Save(true, false, false);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors here are only logged, so Save still completes normally after a failed
                // tolerance copy.
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Adds one DataModified item to the current session for each changed part: drop
        /// calibration, volumetric thresholds and gravimetric calibration. Each item names the
        /// circuit by its pump index. Example: if only thresholds and gravimetric data changed, two
        /// items are added.
        /// </summary>
        private void UpdateCurrentCalibrationSession()
        {
            try
            {
                if (Circuit?.ParentDispenser != null)
                {
                    // Sessions are recorded only for a SAETPCPRev1Dispenser that has a
                    // CalibrationSessions object. With any other dispenser type, nothing is
                    // recorded.
                    SAETPCPRev1Dispenser _Dispenser = Circuit.ParentDispenser as SAETPCPRev1Dispenser;
                    if (_Dispenser?.CalibrationSessions != null)
                    {
                        // Aggiorna sessione di calibrazione in base ai valori modificati
                        if (Circuit.CastedCalibration.DropCalibration.SaveNeeded)
                        {
                            _Dispenser.CalibrationSessions.AddExecutedOperationInCurrentSession(
                                new CalibrationSessionItem()
                                {
                                    InvolvedCircuitIndex = _Circuit.Settings.PumpIndex,
                                    InvolvedElement = E_CalibrationSessionInvolvedElement.DropCalibration,
                                    Operation = E_CalibrationSessionExecutedOperation.DataModified
                                });
                        }
                        if (Circuit.CastedCalibration.VolumetricThresholds.SaveNeeded)
                        {
                            _Dispenser.CalibrationSessions.AddExecutedOperationInCurrentSession(
                                new CalibrationSessionItem()
                                {
                                    InvolvedCircuitIndex = Circuit.Settings.PumpIndex,
                                    InvolvedElement = E_CalibrationSessionInvolvedElement.VolumetricCalibration,
                                    Operation = E_CalibrationSessionExecutedOperation.DataModified
                                });
                        }
                        if (Circuit.CastedCalibration.GravimetricCalibration.SaveNeeded)
                        {
                            _Dispenser.CalibrationSessions.AddExecutedOperationInCurrentSession(
                                new CalibrationSessionItem()
                                {
                                    InvolvedCircuitIndex = Circuit.Settings.PumpIndex,
                                    InvolvedElement = E_CalibrationSessionInvolvedElement.GravimetricCalibration,
                                    Operation = E_CalibrationSessionExecutedOperation.DataModified
                                });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region - Events -

        /// <summary>
        /// Raised by Ok, Cancel and CloseButtonCommand. The page owner subscribes to remove the
        /// page.
        /// </summary>
        public event EventHandler CloseRequired;
        private void OnCloseRequired()
        {
            try
            {
                // With no subscriber, the close request is ignored.
                if (CloseRequired != null) CloseRequired(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        
        #endregion
    }
}
