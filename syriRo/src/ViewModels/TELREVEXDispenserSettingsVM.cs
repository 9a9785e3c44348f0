/*
 * Backs a dispenser settings page for a SAETPCPRev1Dispenser in either Simple or Advanced mode.
 * The constructor stores the synchronization context, then sets the parent, which records the
 * starting circuit count, and only then calls Initialize, which builds the commands and hooks the
 * events. Ok and Apply both go through CheckBoardsConfigurationAndSaveAll. If the number of
 * circuits has changed since the page opened, that method first shows a boards configuration
 * popup, and closing the popup triggers SaveAll followed by an application restart. Undo reloads
 * the parts flagged as needing save and closes the page. Dispose removes the event handlers added
 * during initialization.
 */
using System;
using System.Linq;
using hDispenserInterfaces;
using hStorageManagementPCL;
using hUnitConverter;
using System.Windows.Input;
using System.Threading;
using System.ComponentModel;
using velveVex;
using syriRo.Protocol;
using hTimers;
using syriRo.Dispenser;
using hSharedStringsPCL.Properties;
using hCommunicationProtocol.TELREVEX;

namespace syriRo.ViewModels
{
    public class TELREVEXDispenserSettingsVM : BaseCloseablePageVMWithPopup<object>
    {
        /// <summary>
        /// This context is passed to most commands built in Initialize and to each popup view model
        /// created here, so their notifications run on the page's context.
        /// </summary>
        private SynchronizationContext _SynchronizationContext;
        /// <summary>
        /// This is the circuit count read when the parent is assigned.
        /// CastedDispenserFeatures_PropertyChanged compares NOfCircuits against it to tell whether
        /// the user changed the number of circuits.
        /// </summary>
        private int _StartingNOfCircuits;
        /// <summary>
        /// It is true while NOfCircuits differs from the starting count. While it is true,
        /// CheckBoardsConfigurationAndSaveAll opens the boards popup instead of saving directly.
        /// </summary>
        private bool _CircuitsNumberChanged;
        /// <summary>
        /// In Simple mode only the dispenser features are saved. In Advanced mode canisters and
        /// circuits are also resized and saved and the board agitation flags are written, and
        /// Apply's enable rule also looks at canister and circuit changes.
        /// </summary>
        private E_TELREVEXDispenserSettingsVMMode _Mode;
        private SAETPCPRev1Dispenser _DispenserParent;

        /// <summary>
        /// It starts true and turns false once NOfCircuits moves away from its starting value.
        /// HelpStr is derived from it.
        /// </summary>
        private bool _EditEnabled = true;

        #region Constructor

        /// <summary>
        /// Consente di inizializzare una nuova istanza
        /// </summary>
        /// <param name="pDispenserParent">The dispenser parent.</param>
        /// <param name="pMode"></param>
        /// <param name="pSynchronizationContext">Contesto di sincronizzazione (di notifica alla pagina dei messaggi asincroni)</param>
        public TELREVEXDispenserSettingsVM(SAETPCPRev1Dispenser pDispenserParent, E_TELREVEXDispenserSettingsVMMode pMode, SynchronizationContext pSynchronizationContext)
        {
            // This must be stored before Initialize runs, because Initialize passes it to the
            // commands as they are created.
            _SynchronizationContext = pSynchronizationContext;
            // This assignment goes through the property so the starting circuit count is recorded.
            // Initialize needs the parent in place, because with a null parent it builds nothing.
            DispenserParent = pDispenserParent;
            _Mode = pMode;
            Initialize();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the synchronization context.
        /// </summary>
        /// <value>
        /// The synchronization context.
        /// </value>
        public SynchronizationContext SynchronizationContext
        {
            get
            {
                return _SynchronizationContext;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [agitation settings visibility].
        /// </summary>
        /// <value>
        /// <c>true</c> if [agitation settings visibility]; otherwise, <c>false</c>.
        /// </value>
        public bool AgitationSettingsVisibility
        {
            get
            {
                if (_DispenserParent !=null && _DispenserParent.CastedDispenserFeatures != null)
                {
                    // The result is true when at least one agitation group is marked as used. For
                    // example, groups [used, unused] give a count of 1, which is greater than 0,
                    // so the section is shown.
                    return _DispenserParent.CastedDispenserFeatures.AgitationGroups.Count(item => item.IsUsed) > 0;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets the help string for the user on actual page operation 
        /// </summary>
        /// <value>
        /// The help string.
        /// </value>
        public string HelpStr
        {
            get
            {
                // While editing is enabled the text is empty. Once the circuit count has changed,
                // the text comes from the CanistersCircuitsChangedSaveNeeded resource.
                var _ReturnValue = "";
                try
                {
                    if (!this.EditEnabled)
                    {
                        _ReturnValue = Resources.CanistersCircuitsChangedSaveNeeded;
                    }
                }
                catch(Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return _ReturnValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the gravimetric multi circuit threshold is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if the gravimetric multi circuit threshold is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsGravimetricDispenseMultiCircuitThresholdVisibile
        {
            get
            {
                // This getter needs a parent with CastedDispenserFeatures. It is true for
                // Gravimetric or GravimetricAndVolumetric, and it is re-notified whenever
                // DefaultDispensingType changes.
                return _DispenserParent.CastedDispenserFeatures.DefaultDispensingType==E_DispensingType.Gravimetric|| _DispenserParent.CastedDispenserFeatures.DefaultDispensingType == E_DispensingType.GravimetricAndVolumetric;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the volumetric multi circuit threshold is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if the volumetric multi circuit threshold is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsVolumetricDispenseMultiCircuitThresholdVisibile
        {
            get
            {
                // It is true for Volumetric or GravimetricAndVolumetric, so with the combined type
                // both threshold getters return true.
                return _DispenserParent.CastedDispenserFeatures.DefaultDispensingType == E_DispensingType.Volumetric || _DispenserParent.CastedDispenserFeatures.DefaultDispensingType == E_DispensingType.GravimetricAndVolumetric;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is advanced combined dispense settings visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is advanced combined dispense settings visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsAdvancedCombinedDispenseSettingsVisible
        {
            get
            {
                // It is true only for the combined GravimetricAndVolumetric type.
                return _DispenserParent.CastedDispenserFeatures.DefaultDispensingType == E_DispensingType.GravimetricAndVolumetric;
            }
        }

        /// <summary>
        /// Gets or sets the dispenser parent.
        /// </summary>
        /// <value>
        /// The dispenser parent.
        /// </value>
        public SAETPCPRev1Dispenser DispenserParent
        {
            get
            {
                return _DispenserParent;
            }
            set
            {
                // The comparison is by reference, so assigning the same dispenser again keeps the
                // recorded starting circuit count unchanged.
                if (_DispenserParent != value)
                {
                    _DispenserParent = value;
                    OnPropertyChanged("DispenserParent");
                    OnPropertyChanged("AgitationSettingsVisibility");
                    // The value must not be null when it differs from the current parent, because
                    // its features are read here. A reassignment resets the baseline that
                    // NOfCircuits changes are measured against.
                    _StartingNOfCircuits = _DispenserParent.CastedDispenserFeatures.NOfCircuits;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [edit enabled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [edit enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool EditEnabled
        {
            get
            {
                return _EditEnabled;
            }
            // HelpStr is notified too, because its text depends on this flag.
            internal set
            {
                if (value!= _EditEnabled)
                {
                    _EditEnabled = value;
                    OnPropertyChanged("EditEnabled");
                    OnPropertyChanged("HelpStr");
                }
            }
        }

        #endregion

        #region Public overrides

        /// <summary>
        /// Gets the window title.
        /// </summary>
        /// <value>
        /// The window title.
        /// </value>
        public override string WindowTitle
        {
            get
            {
                return Resources.DispenserSettings;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [close button visible].
        /// </summary>
        /// <value>
        /// <c>true</c> if [close button visible]; otherwise, <c>false</c>.
        /// </value>
        public override bool CloseButtonVisible
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Public units

        private IUnit _StepsUnit;
        /// <summary>
        /// Gets the steps unit.
        /// </summary>
        /// <value>
        /// The steps unit.
        /// </value>
        public IUnit StepsUnit
        {
            get
            {
                if (_StepsUnit==null)
                {
                    // The unit is read once from the parent's BaseUnits and cached. The cache is
                    // not cleared when DispenserParent changes, and the unit getters below follow
                    // the same pattern.
                    _StepsUnit = _DispenserParent.BaseUnits.StepsUnit;
                }
                return _StepsUnit;
            }
        }

        private IUnit _SecondsUnit;
        /// <summary>
        /// Gets the time base unit.
        /// </summary>
        /// <value>
        /// The time base unit.
        /// </value>
        public IUnit SecondsUnit
        {
            get
            {
                if (_SecondsUnit == null)
                {
                    _SecondsUnit = _DispenserParent.BaseUnits.SecondsUnit;
                }
                return _SecondsUnit;
            }
        }

        private IUnit _IntWithoutSymbolUnit;
        /// <summary>
        /// Gets the integer unit without symbol.
        /// </summary>
        /// <value>
        /// The integer unit without symbol.
        /// </value>
        public IUnit IntWithoutSymbolUnit
        {
            get
            {
                if (_IntWithoutSymbolUnit == null)
                {
                    _IntWithoutSymbolUnit = _DispenserParent.BaseUnits.IntWithoutSymbolUnit;
                }
                return _IntWithoutSymbolUnit;
            }
        }

        private IUnit _LitersUnit;
        /// <summary>
        /// Gets the volume unit.
        /// </summary>
        /// <value>
        /// The volume unit.
        /// </value>
        public IUnit LitersUnit
        {
            get
            {
                if (_LitersUnit == null)
                {
                    _LitersUnit = _DispenserParent.BaseUnits.LitersUnit;
                }
                return _LitersUnit;
            }
        }

        private IUnit _MillilitersUnit;
        /// <summary>
        /// Gets the volume unit.
        /// </summary>
        /// <value>
        /// The volume unit.
        /// </value>
        public IUnit MillilitersUnit
        {
            get
            {
                if (_MillilitersUnit == null)
                {
                    _MillilitersUnit = _DispenserParent.BaseUnits.MillilitersUnit;
                }
                return _MillilitersUnit;
            }
        }

        private IUnit _MillisecondsUnit;
        /// <summary>
        /// Gets the millisecond unit.
        /// </summary>
        /// <value>
        /// The millisecond unit.
        /// </value>
        public IUnit MillisecondsUnit
        {
            get
            {
                if (_MillisecondsUnit == null)
                {
                    _MillisecondsUnit = _DispenserParent.BaseUnits.MillisecondsUnit;
                }
                return _MillisecondsUnit;
            }
        }

        private IUnit _MinutesUnit;
        /// <summary>
        /// Gets the minute unit.
        /// </summary>
        /// <value>
        /// The minute unit.
        /// </value>
        public IUnit MinutesUnit
        {
            get
            {
                if (_MinutesUnit == null)
                {
                    _MinutesUnit = _DispenserParent.BaseUnits.MinutesUnit;
                }
                return _MinutesUnit;
            }
        }


        #endregion

        #region Public commands

        /// <summary>
        /// Gets or sets the Ok command.
        /// </summary>
        /// <value>
        /// The Ok command.
        /// </value>
        public ICommand OkCommand
        {
            // These command properties are assigned in Initialize. They stay null when the view
            // model was built with a null parent.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Undo command.
        /// </summary>
        /// <value>
        /// The Undo command.
        /// </value>
        public ICommand UndoCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the apply command.
        /// </summary>
        /// <value>
        /// The apply command.
        /// </value>
        public ICommand ApplyCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the show settings command.
        /// </summary>
        /// <value>
        /// The show settings command.
        /// </value>
        public ICommand ShowConnectionSettingsCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the configure scale command.
        /// </summary>
        /// <value>
        /// The configure scale command.
        /// </value>
        public ICommand ConfigureScaleCommand
        {
            get;
            set;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Consente di aggiungere i controlli di cancomexecute ai comandi sui vari canister (di tutti, anche quelli non utilizzati)
        /// </summary>
        /// <param name="pCmd">The p command.</param>
        private void AddCanExecuteItemsForCanisters(BaseCommandRelay pCmd)
        {
            try
            {
                if (pCmd != null)
                {
                    // Every canister, used or not, has its Settings and LocalData SaveNeeded
                    // changes hooked to the command's CanExecute re-evaluation. A null section is
                    // skipped.
                    foreach (var canister in this._DispenserParent.Canisters)
                    {
                        if (canister.Settings != null)
                        {
                            pCmd.AddCanExecuteOnPropertyChanged(canister.Settings, "SaveNeeded");
                        }
                        if (canister.LocalData != null)
                        {
                            pCmd.AddCanExecuteOnPropertyChanged(canister.LocalData, "SaveNeeded");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Consente di aggiungere i controlli di cancomexecute ai comandi sui vari circuiti (di tutti, anche quelli non utilizzati)
        /// </summary>
        /// <param name="pCmd">The p command.</param>
        private void AddCanExecuteItemsForCircuits(BaseCommandRelay pCmd)
        {
            try
            {
                if (pCmd != null)
                {
                    // Each circuit's Settings SaveNeeded is hooked the same way.
                    foreach (var item in this._DispenserParent.Circuits)
                    {
                        // Circuit_PropertyChanged later hooks a newly assigned parent canister's
                        // settings, so Apply reacts to that canister too. Dispose removes this
                        // subscription.
                        item.PropertyChanged += Circuit_PropertyChanged;
                        if (item.Settings != null)
                        {
                            pCmd.AddCanExecuteOnPropertyChanged(item.Settings, "SaveNeeded");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Consente di inizializzare
        /// </summary>
        private void Initialize()
        {
            try
            {
                // With a null parent nothing is created, and every command is left null.
                if (_DispenserParent != null)
                {
                    //Ok command
                    this.OkCommand = new BaseCommandRelay(
                        () =>
                        {
                            // Ok saves and closes. If the circuit count has changed, it opens the
                            // boards popup instead, and the close then happens through the restart
                            // path.
                            this.CheckBoardsConfigurationAndSaveAll(true, true, false);
                        },
                        () =>
                        {
                            bool _ReturnValue = true;
                            // In Simple mode Ok is enabled only when the features need saving. In
                            // Advanced mode it is always enabled.
                            if (_Mode == E_TELREVEXDispenserSettingsVMMode.Simple)
                            {
                                _ReturnValue = _DispenserParent.CastedDispenserFeatures.SaveNeeded;
                            }
                            return _ReturnValue;
                        },
                        this._SynchronizationContext);
                    // Ok's CanExecute is refreshed on SaveNeeded only in Simple mode, because in
                    // Advanced mode its result is constant.
                    if (_Mode == E_TELREVEXDispenserSettingsVMMode.Simple)
                    {
                        (this.OkCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(_DispenserParent.CastedDispenserFeatures, "SaveNeeded");
                    }

                    //Apply command
                    this.ApplyCommand = new BaseCommandRelay(
                        () =>
                        {
                            // Apply runs the same check and save as Ok but keeps the page open.
                            this.CheckBoardsConfigurationAndSaveAll(true, false, false);
                        },
                        () =>
                        {
                            // Apply is enabled when the features need saving, and in Advanced mode
                            // also when any canister or circuit does. For example, with clean
                            // features and one canister whose LocalData is dirty, Simple mode
                            // gives false and Advanced mode gives true.
                            bool _ReturnValue = _DispenserParent?.CastedDispenserFeatures!=null && _DispenserParent.CastedDispenserFeatures.SaveNeeded;
                            if (_Mode==E_TELREVEXDispenserSettingsVMMode.Advanced && !_ReturnValue)
                            {
                                _ReturnValue = this.SaveCanistersSettingsNeeded() || this.SaveCircuitsSettingsNeeded();
                            }
                            return _ReturnValue;
                        },
                        this._SynchronizationContext);
                    (this.ApplyCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(_DispenserParent.CastedDispenserFeatures, "SaveNeeded");
                    // Only Advanced mode hooks canister and circuit changes, matching the wider
                    // enable rule above.
                    if (_Mode == E_TELREVEXDispenserSettingsVMMode.Advanced)
                    {
                        this.AddCanExecuteItemsForCanisters((this.ApplyCommand as BaseCommandRelay));
                        this.AddCanExecuteItemsForCircuits((this.ApplyCommand as BaseCommandRelay));
                    }

                    //Undo command
                    this.UndoCommand = new BaseCommandRelay(
                        () =>
                        {
                            // The features are reloaded only if they are dirty.
                            if (this._DispenserParent.CastedDispenserFeatures.SaveNeeded)
                            {
                                this._DispenserParent.CastedDispenserFeatures.Load();
                            }
                            // Each canister's Load receives the SaveNeeded flags of its Settings,
                            // LocalData and Association. Those three must be non-null, because
                            // they are read here.
                            foreach (var item in this._DispenserParent.Canisters)
                            {
                                item.Load(item.Settings.SaveNeeded, item.LocalData.SaveNeeded, item.Association.SaveNeeded);
                            }
                            // Each circuit's Load receives the SaveNeeded flags of its Settings,
                            // LocalData and Calibration. Those three must be non-null as well.
                            foreach (var item in this._DispenserParent.Circuits)
                            {
                                item.Load(item.Settings.SaveNeeded, item.LocalData.SaveNeeded, item.Calibration.SaveNeeded);
                            }
                            // The page closes after reloading, and nothing is saved.
                            this.OnCloseRequired();
                        },
                        this._SynchronizationContext);

                    //ShowConnectionSettings command
                    this.ShowConnectionSettingsCommand = new BaseCommandRelay(
                        () =>
                        {
                            // The popup is made visible first. Its view model is then subscribed
                            // and assigned, so _Popup_CloseRequired can unhook it and react to its
                            // Result.
                            this.IsPopupVisible = true;
                            var _ViewModel = new TELREVEXDispenserConnectionSettingsVM(this._DispenserParent, this._SynchronizationContext, E_TELREVEXDispenserConnectionSettingsVMPurpose.DispenserSettingsVMRequest);
                            _ViewModel.CloseRequired += _Popup_CloseRequired;
                            this.PopupViewModel = _ViewModel;
                        },
                        this._SynchronizationContext);

                    //ConfigureScale command
                    this.ConfigureScaleCommand = new BaseCommandRelay(
                        () =>
                        {
                            // Scale configuration is handed to the parent dispenser rather than
                            // opened as a popup here.
                            this._DispenserParent.OnDispenseScaleConfigurationRequired();
                        },
                        this._SynchronizationContext);

                    //CloseButtonCommand
                    this.CloseButtonCommand = new BaseCommandRelay(
                        () =>
                        {
                            // The close button closes without saving or reloading. This command is
                            // built without a synchronization context.
                            this.OnCloseRequired();
                        });

                    //PropertyChanged
                    _DispenserParent.CastedDispenserFeatures.PropertyChanged += CastedDispenserFeatures_PropertyChanged;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then thrown again, so a failed initialization propagates
                // out of the constructor.
                _Log.Error("Runtime error", ex);
                throw ex;
            }
        }

        #region Event helpers

        /// <summary>
        /// In Advanced mode, canisters and circuits are first resized to the configured counts,
        /// links that now point out of range are cleared, and the collections are saved. The
        /// features are saved in both modes. In Advanced mode each circuit's level-sensor flag is
        /// then synced and each board's agitation mode is written, and the dispenser configuration
        /// is updated last. Any exception is logged and rethrown to
        /// CheckBoardsConfigurationAndSaveAll.
        /// </summary>
        private void SaveAll()
        {
            try
            {
                if (_Mode == E_TELREVEXDispenserSettingsVMMode.Advanced)
                {
                    // The old counts are captured before InitCanisters and InitCircuits change the
                    // collections. They are passed to CreateNewCanistersCircuitDefaultAssociation
                    // at the end.
                    var _OldNOfCanisters = _DispenserParent.Canisters.Count;
                    if (_DispenserParent.Canisters.Count != _DispenserParent.Features.NOfCanisters)
                    {
                        this._DispenserParent.Canisters.InitCanisters(_DispenserParent.Features.NOfCanisters);
                        foreach (var item in this._DispenserParent.Circuits)
                        {
                            var castedCircuit = item as TELREVEXCircuit;
                            // A circuit whose parent canister number is beyond the new canister
                            // count is detached by setting the number to 0. For example, reducing
                            // from 8 to 6 canisters turns ParentCanisterNumber 7 into 0. A null
                            // Settings makes the comparison null > n, which is false, so that
                            // circuit is skipped.
                            if ((castedCircuit.Settings?.ParentCanisterNumber) > _DispenserParent.CastedDispenserFeatures.NOfCanisters)
                            {
                                castedCircuit.Settings.ParentCanisterNumber = 0;
                            }
                        }
                    }
                    var _OldNOfCircuits = _DispenserParent.Circuits.Count;
                    // The target circuit count is MaxNOfReservedCircuitsBasedOnNOfBoards. Links
                    // are later pruned against NOfCircuits instead.
                    if (_DispenserParent.Circuits.Count != _DispenserParent.CastedDispenserFeatures.MaxNOfReservedCircuitsBasedOnNOfBoards)
                    {
                        this._DispenserParent.Circuits.InitCircuits(_DispenserParent.CastedDispenserFeatures.MaxNOfReservedCircuitsBasedOnNOfBoards);
                        foreach (var item in this._DispenserParent.Canisters)
                        {
                            if (item.Settings?.Circuits!=null)
                            {
                                // The loop runs backwards so RemoveAt doesn't shift entries not
                                // yet visited. Index is zero-based, so with NOfCircuits = 10 the
                                // entry with Index 10 is removed and Index 9 is kept.
                                for (int i = item.Settings.Circuits.Count-1; i >=0 ; i--)
                                {
                                    if (item.Settings.Circuits[i].Settings.Index+1 > _DispenserParent.CastedDispenserFeatures.NOfCircuits)
                                    {
                                        item.Settings.Circuits.RemoveAt(i);
                                    }
                                }
                            }
                        }
                    }
                    // The circuits are saved before the recirculated circuits are reloaded and
                    // before the canisters, optional boards and default associations are handled.
                    this._DispenserParent.Circuits.SaveAll();
                    this._DispenserParent?.RecirculationManager?.LoadRecirculatedCircuits();
                    this._DispenserParent.Canisters.SaveAll();
                    this.DispenserParent.CastedDispenserFeatures.ManageOptionalBoards(false, true);
                    this.DispenserParent.CastedDispenserFeatures.CreateNewCanistersCircuitDefaultAssociation(_OldNOfCanisters, _OldNOfCircuits);
                }
                // The features are saved in both modes. In Advanced mode this happens after the
                // collections are resized.
                _DispenserParent.CastedDispenserFeatures.Save();
                if (_Mode == E_TELREVEXDispenserSettingsVMMode.Advanced)
                {
                    foreach (var item in _DispenserParent.Circuits)
                    {
                        // The level-sensor flag copies whether the board's IO entry at the
                        // circuit's output index is enabled. BoardIndex and BoardOutputIndex must
                        // be within BoardSettings and IOConfiguration.
                        if (item.Settings?.DispenserSpecificSettings!=null && item.Settings.DispenserSpecificSettings is TELREVEXDispenserSpecificCircuitSettings)
                        {
                            (item.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).HasLevelSensor = _DispenserParent.CastedDispenserFeatures.BoardSettings[item.Settings.BoardIndex].IOConfiguration[item.Settings.BoardOutputIndex].IsEnabled;
                        }
                        // Each circuit is saved after its level-sensor flag has been synced.
                        item.Save();
                    }
                    // Agitation children are matched to boards by index, and only indices that
                    // also exist in BoardSettings are written. For example, 4 children and 3
                    // boards write indices 0–2 and skip 3.
                    for (int i = 0; i < DispenserParent.CastedDispenserCommands.AgitationCW.CastedChilds.Count; i++)
                    {
                        if (i<DispenserParent.CastedDispenserFeatures.BoardSettings.Count)
                        {
                            // The mode flag is set first, then written to the device, and then
                            // that board's Setup section is saved to EEPROM.
                            DispenserParent.CastedDispenserCommands.AgitationCW.CastedChilds[i].SetFlag(E_TELREVEXAgitationFlags.AgitationMode, DispenserParent.CastedDispenserFeatures.BoardSettings[i].IsAutomaticAgitationEnabled);
                            DispenserParent.CastedDispenserCommands.AgitationCW.CastedChilds[i].WriteOnDevice();
                            DispenserParent.BoardCmdDrv.SaveDataOnEEProm(i, E_TelrevexSTMEEPromSections.Setup);
                        }
                    }
                }
                // The configuration is updated last, once all parts have been saved.
                _DispenserParent.CastedDispenserFeatures.UpdateDispenserConfiguration(true);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Rethrowing lets the caller log the error and skip the close or restart that
                // would follow a successful save.
                throw;
            }
        }

        /// <summary>
        /// Consente di determinare se è necessario salvare i canister
        /// </summary>
        /// <returns>if canister settings changed</returns>
        private bool SaveCanistersSettingsNeeded()
        {
            // The result is true if any canister has dirty Settings or LocalData. It is false when
            // there are no canisters, when the list is empty, or when an exception occurs.
            var _ReturnValue = false;
            try
            {
                if (this._DispenserParent?.Canisters!=null && this._DispenserParent.Canisters.Count>0)
                {
                    _ReturnValue =this._DispenserParent.Canisters.Count(item=>(item!=null && item.Settings!=null && item.Settings.SaveNeeded) || (item!=null && item.LocalData!=null && item.LocalData.SaveNeeded))>0;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                _ReturnValue = false;
            }
            return _ReturnValue;
        }

        /// <summary>
        /// Consente di determinare se è necessario salvare i circuiti
        /// </summary>
        /// <returns>if circuits settings changed</returns>
        private bool SaveCircuitsSettingsNeeded()
        {
            // The result is true if any circuit's Settings are dirty. Otherwise it is true if any
            // circuit's parent canister settings are dirty.
            var _ReturnValue = false;
            try
            {
                if (this._DispenserParent?.Circuits != null && this._DispenserParent.Circuits.Count > 0)
                {
                    _ReturnValue = this._DispenserParent.Circuits.Count(item => item != null && item.Settings != null && item.Settings.SaveNeeded) > 0;
                    if (!_ReturnValue)
                    {
                        // This second pass covers the parent canister settings that
                        // Circuit_PropertyChanged hooks to Apply.
                        _ReturnValue = this._DispenserParent.Circuits.Count(item => item != null && item.ParentCanister?.Settings != null && item.ParentCanister.Settings.SaveNeeded) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Unlike the canister check, an exception here returns true, which keeps Apply
                // enabled.
                _ReturnValue = true;
            }
            return _ReturnValue;
        }

        /// <summary>
        /// Consente di controllare la configurazione delle schede e poi di salvare
        /// </summary>
        /// <param name="pCheckBoardsConfiguration">if set to <c>true</c> [check boards configuration].</param>
        /// <param name="pClose">if set to <c>true</c> [close].</param>
        /// <param name="pRestartRequired">if set to <c>true</c> [restart required].</param>
        private void CheckBoardsConfigurationAndSaveAll(bool pCheckBoardsConfiguration, bool pClose, bool pRestartRequired)
        {
            try
            {
                // When checking is requested and the circuit count has changed, nothing is saved
                // here. The boards popup opens, and its close handler calls back with checking off
                // and a restart requested.
                if (pCheckBoardsConfiguration && _CircuitsNumberChanged)
                {
                    this.IsPopupVisible = true;
                    var _ViewModel = new TELREVEXDispenserBoardsConfigurationVM(this._DispenserParent, this._SynchronizationContext);
                    _ViewModel.CloseRequired += _Popup_CloseRequired;
                    this.PopupViewModel = _ViewModel;
                }
                else
                {
                    this.SaveAll();
                    // A restart request takes priority over pClose. The page closes and then the
                    // parent is asked to restart.
                    if (pRestartRequired)
                    {
                        this.OnCloseRequired();
                        this._DispenserParent.OnRestartApplicationRequired();
                    }
                    else if (pClose)
                    {
                        this.OnCloseRequired();
                    }
                }
            }
            catch (Exception ex)
            {
                // If SaveAll throws, the error is logged here and neither the close nor the
                // restart happens, so the page stays open.
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion 

        #region Event handlers

        /// <summary>
        /// Handles the PropertyChanged event of the Circuit control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void Circuit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // When a circuit gets a different parent canister, that canister's settings are
                // hooked to Apply's CanExecute. ApplyCommand already exists at this point, because
                // Initialize builds it before subscribing to circuits.
                if (e.PropertyName.Equals("ParentCanister") && sender != null && sender is TELREVEXCircuit)
                {
                    var _Item = sender as TELREVEXCircuit;
                    if (_Item.ParentCanister?.Settings != null)
                    {
                        (ApplyCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(_Item.ParentCanister.Settings, "SaveNeeded");
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        
        /// <summary>
        /// Handles the CloseRequired event of the Popup control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void _Popup_CloseRequired(object sender, EventArgs e)
        {
            try
            {
                // The handler branches on the popup currently shown, and each branch unhooks this
                // handler from it.
                if (this.PopupViewModel is TELREVEXDispenserConnectionSettingsVM)
                {
                    this.IsPopupVisible = false;
                    var _Vm = (this.PopupViewModel as TELREVEXDispenserConnectionSettingsVM);
                    _Vm.CloseRequired -= _Popup_CloseRequired;
                    this.PopupViewModel = null;
                    // On RestartNow the settings are saved without the boards check, then the page
                    // closes and a restart is requested.
                    if (_Vm.Result==E_TELREVEXDispenserConnectionSettingsVMResult.RestartNow)
                    {
                        this.CheckBoardsConfigurationAndSaveAll(false, false, true);
                    }
                }
                else if (this.PopupViewModel is TELREVEXCircuitsVM)
                {
                    (this.PopupViewModel as TELREVEXCircuitsVM).CloseRequired -= _Popup_CloseRequired;
                    this.PopupViewModel = null;
                    this.IsPopupVisible = false;
                }
                else if (this.PopupViewModel is TELREVEXCanistersSettingsVM)
                {
                    (this.PopupViewModel as TELREVEXCanistersSettingsVM).CloseRequired -= _Popup_CloseRequired;
                    this.PopupViewModel = null;
                    this.IsPopupVisible = false;
                }
                else if (this.PopupViewModel is TELREVEXDispenserBoardsConfigurationVM)
                {
                    (this.PopupViewModel as TELREVEXDispenserBoardsConfigurationVM).CloseRequired -= _Popup_CloseRequired;
                    this.IsPopupVisible = false;
                    // After the boards popup closes, saving runs with checking off and a restart
                    // is requested. A changed circuit count therefore ends in a restart unless
                    // saving throws.
                    this.CheckBoardsConfigurationAndSaveAll(false, false, true);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the CastedDispenserFeatures control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        private void CastedDispenserFeatures_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Editing is allowed only while NOfCircuits equals the starting count. For
                // example, with a start of 12, changing to 16 sets EditEnabled false and
                // _CircuitsNumberChanged true, and changing back to 12 resets both.
                if (e.PropertyName.Equals("NOfCircuits"))
                {
                    this.EditEnabled = this.DispenserParent.CastedDispenserFeatures.NOfCircuits == _StartingNOfCircuits;
                    _CircuitsNumberChanged = !this.EditEnabled;
                }
                else if (e.PropertyName.Equals("DefaultDispensingType"))
                {
                    // These three getters read DefaultDispensingType, so all of them are
                    // re-notified when it changes.
                    this.OnPropertyChanged("IsGravimetricDispenseMultiCircuitThresholdVisibile");
                    this.OnPropertyChanged("IsVolumetricDispenseMultiCircuitThresholdVisibile");
                    this.OnPropertyChanged("IsAdvancedCombinedDispenseSettingsVisible");
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Dispose controls
        /// </summary>
        public void Dispose()
        {
            try
            {
                // This removes the circuit handlers added in AddCanExecuteItemsForCircuits.
                // Removing a handler that was never added, as in Simple mode, has no effect.
                if (_DispenserParent?.Circuits!=null)
                {
                    foreach (var item in _DispenserParent.Circuits)
                    {
                        item.PropertyChanged -= Circuit_PropertyChanged;
                    }
                }
                // This needs a non-null parent. Otherwise the exception is caught and logged.
                this._DispenserParent.CastedDispenserFeatures.PropertyChanged -= CastedDispenserFeatures_PropertyChanged;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion
    }
}
