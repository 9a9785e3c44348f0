/*
 * Records a refill of one canister in a popup and then saves or discards it. Assigning an
 * hCanister to Owner caches it, puts the dispenser into service mode (remembering the old mode),
 * builds every command and seeds FillAmount from the fill-up settings. Saving has two stages:
 * while the status is FillUpAmountInserted, Save applies the fill to the canister's local data,
 * adds it to a running total and moves to SaveAvailable; a second Save persists local data and
 * settings and closes. Editing FillAmount again returns the status to FillUpAmountInserted, so
 * several fills can be added before the final save. Undo reloads both objects and closes, and
 * closing restores the old dispenser mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using hDispenserInterfaces;
using velveVex;
using syriRo.Dispenser;
using hTELREVEXConnectionHelper;
using hSharedStringsPCL.Properties;
using hStorageManagementPCL;
using hUnitConverter;

namespace syriRo.ViewModels
{
    public class TELREVEXFillUpCanisterVM: BaseCloseablePageVMAndHostWithPopup<E_TELREVEXFillUpCanisterVMStatus, E_TELREVEXFillUpCanisterVMResult, IBasePageVM, E_TELREVEXFillUpCanisterVMStatus>
    {
        #region ENUMERATORS

        /// <summary>
        /// Chooses which LocalData operation the add stage of SaveCommand calls. Amount is the
        /// field's default value and is restored by every FillAmount change.
        /// </summary>
        public enum E_FillUpMode
        {
            Amount,
            SetFull,
            SetEmpty
        }

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// The context is handed to every command relay built in InitializeCommands. The status
        /// starts as Undefined, so SummaryLabelContent stays empty until an amount is inserted.
        /// </summary>
        public TELREVEXFillUpCanisterVM(SynchronizationContext pSynchronizationContext)
        {
            _SynchronizationContext = pSynchronizationContext;

            CurrentStatus = E_TELREVEXFillUpCanisterVMStatus.Undefined;
        }

        #endregion

        #region PRIVATE FIELDS

        /// <summary>
        /// SetLevelEmptyCommand and SetLevelFullCommand assign FillAmount first and only then this
        /// mode, because the FillAmount setter resets it to Amount.
        /// </summary>
        private E_FillUpMode _FillUpMode;
        private SynchronizationContext _SynchronizationContext;
        private E_DispenserMode? _PreviousDispenserMode;
        /// <summary>
        /// Hides the inherited _Owner, so the Owner property below reads and writes only this
        /// field.
        /// </summary>
        private new object _Owner;
        private hCanister _CastedParent;
        protected double _FillAmount;
        /// <summary>
        /// double.MinValue marks that no fill has been applied yet. It becomes 0 on the first add,
        /// and SummaryLabelContent uses it to stay blank until then.
        /// </summary>
        private double _TotalAddedAmountMl = double.MinValue;
        private string _Batch = "";
        private ICanisterFillUpPreset _SelectedPreset;
        private Action _InitializationExecutedRequiredAction;

        #endregion

        #region PUBLIC PROPERTIES - Inherited interfaces

        #region INotifyPropertyChanged

        /// <summary>
        /// Any value is stored, but the canister is cached and the popup initialised only when the
        /// new value is an hCanister. Otherwise _CastedParent keeps its earlier value.
        /// </summary>
        public virtual object Owner
        {
            get
            {
                return _Owner;
            }
            set
            {
                if (_Owner != value)
                {
                    _Owner = value;
                    OnPropertyChanged("Parent");
                    if (_Owner != null && _Owner is hCanister)
                    {
                        _CastedParent = _Owner as hCanister;
                        OnPropertyChanged("CastedParent");
                        OnPropertyChanged("IsPresetListViewAvailable");
                        // Commands must exist before InitializeFillAmountValue runs, because
                        // setting FillAmount raises the change notifications that SaveCommand
                        // listens to.
                        InitializeCommands();
                        InitializeFillAmountValue();
                    }
                }
            }
        }

        #endregion

        #endregion

        #region PUBLIC PROPERTIES

        public hCanister CastedParent => _CastedParent;

        /// <summary>
        /// The setter does nothing when the value is equal. Any real change runs the validation
        /// hook, switches the mode back to Amount and sets the status to FillUpAmountInserted, so
        /// after SaveAvailable the next Save press adds again instead of persisting.
        /// </summary>
        public double FillAmount
        {
            get
            {
                return _FillAmount;
            }
            set
            {
                if (value != _FillAmount)
                {
                    _FillAmount = value;
                    ValidateFillAmountValue();
                    OnPropertyChanged("FillAmount");
                    _FillUpMode = E_FillUpMode.Amount;
                    CurrentStatus = E_TELREVEXFillUpCanisterVMStatus.FillUpAmountInserted;
                }
            }
        }

        public string Batch
        {
            get
            {
                return _Batch;
            }
            set
            {
                if (value != _Batch)
                {
                    _Batch = value;
                    OnPropertyChanged("Batch");
                }
            }
        }

        /// <summary>
        /// Presets are compared by reference. Selecting a non-null preset copies its AmountMl into
        /// FillAmount, which also sets Amount mode. Clearing the selection leaves FillAmount as it
        /// is.
        /// </summary>
        public ICanisterFillUpPreset SelectedPreset
        {
            get
            {
                return _SelectedPreset;
            }
            set
            {
                if (!ReferenceEquals(value, _SelectedPreset))
                {
                    _SelectedPreset = value;
                    OnPropertyChanged("SelectedPreset");
                    if (_SelectedPreset != null)
                    {
                        FillAmount = _SelectedPreset.AmountMl;
                    }
                }
            }
        }

        /// <summary>
        /// A newly assigned non-null action is run at once through VMsUtilities.InvokeAction.
        /// </summary>
        public Action InitializationExecutedRequiredAction
        {
            get
            {
                return _InitializationExecutedRequiredAction;
            }
            set
            {
                if (value != _InitializationExecutedRequiredAction)
                {
                    _InitializationExecutedRequiredAction = value;
                    OnPropertyChanged("InitializationExecutedRequiredAction");
                    if (InitializationExecutedRequiredAction != null)
                    {
                        VMsUtilities.InvokeAction(InitializationExecutedRequiredAction);
                    }
                }
            }
        }

        public virtual string CommandDescription => Resources.FillAmount;

        /// <summary>
        /// True only when the canister has settings and its grandparent is an SAETPCPRev1Dispenser
        /// whose canister operations enable the full and empty buttons. Any exception on the way,
        /// including one from a grandparent of another type, is logged and gives false.
        /// </summary>
        public virtual bool AreSpecialCommandsVisible
        {
            get
            {
                bool ret;
                try
                {
                    ret = CastedParent?.Settings != null &&
                    CastedParent.Parent?.Parent != null &&
                    (CastedParent.Parent.Parent as SAETPCPRev1Dispenser).UserAvailableOperationsManagement.CanisterAvailableOperations.ShowFullEmptyButtonsInRefillWin;

                }
                catch (Exception exc)
                {
                    _Log.Error("Runtime error", exc);
                    ret = false;
                }
                return ret;
            }
        }

        /// <summary>
        /// Shows the batch input only when the canister's settings enable batch management.
        /// </summary>
        public virtual bool IsBatchManagementVisible => CastedParent != null && CastedParent.Settings.ManageBatches;

        /// <summary>
        /// Follows the same path and error handling as AreSpecialCommandsVisible, but reads the
        /// ManageFillUpPresets flag.
        /// </summary>
        public virtual bool IsPresetListViewAvailable
        {
            get
            {
                bool ret;
                try
                {
                    ret = CastedParent?.Settings != null &&
                    CastedParent.Parent?.Parent != null &&
                    (CastedParent.Parent.Parent as SAETPCPRev1Dispenser).UserAvailableOperationsManagement.CanisterAvailableOperations.ManageFillUpPresets;

                }
                catch (Exception exc)
                {
                    _Log.Error("Runtime error", exc);
                    ret = false;
                }
                return ret;
            }
        }

        /// <summary>
        /// Shows Add while a fill is pending and Save once a fill has been applied.
        /// OnCurrentStatusChanged raises its change notification.
        /// </summary>
        public virtual string SaveCommandText
        {
            get
            {
                var ret = Resources.Add;
                if (CurrentStatus == E_TELREVEXFillUpCanisterVMStatus.SaveAvailable)
                {
                    ret = Resources.Save;
                }
                return ret;
            }
        }

        /// <summary>
        /// The summary is blank while the status is Undefined, or before the first add while an
        /// amount is being entered. After the adds, for example 500 and then 250, it shows 750 ml
        /// converted to the fill-up unit. The unit uses the colorant's specific weight, so mass
        /// units can be shown.
        /// </summary>
        public virtual string SummaryLabelContent
        {
            get
            {
                string ret = "";
                if (CurrentStatus != E_TELREVEXFillUpCanisterVMStatus.Undefined)
                {
                    if (!(CurrentStatus == E_TELREVEXFillUpCanisterVMStatus.FillUpAmountInserted && _TotalAddedAmountMl == double.MinValue))
                    {
                        // The shared unit from FillUpUnit is cloned, so setting the volume and
                        // specific weight here does not change the dispenser's own unit.
                        var fillUpUnit = (FillUpUnit.Clone() as IUnit);
                        fillUpUnit.NumberVolume = _TotalAddedAmountMl;
                        fillUpUnit.NumberSpecificWeight = CastedParent.Association.ColorantSW;
                        string valStrWithUnit = fillUpUnit.ViewFullString;
                        ret = $"{Resources.TotalAddedAmount}: {valStrWithUnit}";
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Only an hVirtualDispenser grandparent provides the unit. For any other grandparent, or a
        /// missing one, a NullReferenceException is thrown on purpose, logged and rethrown, so
        /// callers such as SummaryLabelContent get the exception.
        /// </summary>
        public virtual IUnit FillUpUnit
        {
            get
            {
                try
                {
                    if (CastedParent?.Parent?.Parent != null && CastedParent.Parent.Parent is hVirtualDispenser)
                    {
                        return (CastedParent.Parent.Parent as hVirtualDispenser).CustomizablesUnits.FillUpUnit;
                    }

                    throw new NullReferenceException();
                }
                catch (Exception exc)
                {
                    _Log.Error("Runtime error", exc);
                    throw;
                }
            }
        }

        #endregion

        #region IPopupControllable

        /// <summary>
        /// Builds the title as the fill-canister text, then the canister display name, then the
        /// colorant code. Each part is added only when its source exists.
        /// </summary>
        public override string PopupTitle
        {
            get
            {
                string ret = Resources.FillCanister;
                if (CastedParent?.Settings != null)
                {
                    ret += " - " + CastedParent.Settings.DisplayName;
                    if (CastedParent.Association != null)
                    {
                        ret += " - " + CastedParent.Association.ColorantCode;
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// The close button is hidden, but CloseButtonCommand still discards changes through
        /// UndoCommand.
        /// </summary>
        public override bool CloseButtonVisible => false;

        #endregion

        #region PROTECTED OVERRIDABLE METHODS (Status events management)

        /// <summary>
        /// Label text depends on the status, so both labels are refreshed. Exceptions, such as one
        /// thrown by FillUpUnit, are logged and not rethrown.
        /// </summary>
        protected override void OnCurrentStatusChanged()
        {
            try
            {
                base.OnCurrentStatusChanged();
                OnPropertyChanged("SaveCommandText");
                OnPropertyChanged("SummaryLabelContent");
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
            }
        }

        #endregion

        #region PROTECTED OVERRIDABLE METHODS

        /// <summary>
        /// The mode recorded in InitializeCommands is restored only if one was recorded. A failure
        /// is logged and rethrown, but the finally block still runs the base close first.
        /// </summary>
        public override void OnCloseRequired()
        {
            try
            {
                if (CastedParent?.Parent?.Parent != null && _PreviousDispenserMode != null)
                {
                    CastedParent.Parent.Parent.ChangeDispenserMode(_PreviousDispenserMode.Value);
                }
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
                throw;
            }
            finally
            {
                base.OnCloseRequired();
            }
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// These commands stay null until Owner receives an hCanister and InitializeCommands runs.
        /// </summary>
        public ICommand SaveCommand { get; set; }

        public ICommand UndoCommand { get; set; }

        public ICommand SetLevelEmptyCommand { get; set; }

        public ICommand SetLevelFullCommand { get; set; }

        public ICommand AddFillUpPreset { get; set; }

        public ICommand RemoveFillUpPreset { get; set; }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Records the dispenser's current mode and switches it to service mode. It then saves the
        /// canister and builds new relays. An exception is logged and not rethrown, so commands
        /// after the failing step stay unassigned.
        /// </summary>
        protected virtual void InitializeCommands()
        {
            try
            {
                if (_CastedParent != null)
                {
                    if (CastedParent?.Parent?.Parent != null)
                    {
                        _PreviousDispenserMode = CastedParent.Parent.Parent.DispenserMode;
                        CastedParent.Parent.Parent.ChangeDispenserMode(E_DispenserMode.ServiceMode);
                    }
                    _CastedParent.Save(false, true);

                    // CanExecute is re-evaluated when SaveNeeded or CurrentLevel changes on the
                    // canister data, and when FillAmount, Batch or CurrentStatus changes on this
                    // view model.
                    SaveCommand = new BaseCommandRelay(() =>
                    {
                        switch (CurrentStatus)
                        {
                            case E_TELREVEXFillUpCanisterVMStatus.FillUpAmountInserted:
                                // In Amount mode, FillUp adds the typed amount. The two Set modes
                                // call the level operations, which take only the batch.
                                switch (_FillUpMode)
                                {
                                    case E_FillUpMode.SetFull:
                                        _CastedParent.LocalData.SetLevelFull(_Batch);
                                        break;
                                    case E_FillUpMode.SetEmpty:
                                        _CastedParent.LocalData.SetLevelEmpty(_Batch);
                                        break;
                                    default:
                                        _CastedParent.LocalData.FillUp(_FillAmount, _Batch);
                                        break;
                                }

                                // The sentinel is replaced by 0 on the first add, so the total
                                // starts from nothing.
                                if (_TotalAddedAmountMl == double.MinValue)
                                {
                                    _TotalAddedAmountMl = 0;
                                }

                                // FillAmount is added in every mode. In the Set modes it holds the
                                // computed difference: capacity 2000 and level 1200 give +800 for
                                // full, and level 300 gives -300 for empty, which lowers the
                                // total.
                                _TotalAddedAmountMl = _TotalAddedAmountMl + FillAmount;

                                // The same command now persists instead of adding. Changing
                                // FillAmount again brings back the add stage.
                                CurrentStatus = E_TELREVEXFillUpCanisterVMStatus.SaveAvailable;
                                break;
                            case E_TELREVEXFillUpCanisterVMStatus.SaveAvailable:
                                //Questo if deve stare prima di salvare perchè pulisce handles che se si salva non va poi...
                                if (CastedParent?.Parent?.Parent != null && CastedParent.LocalData is hCanisterLocalData && CastedParent.Parent.Parent is SAETPCPRev1Dispenser)
                                {
                                    var sAETPCPRev1Dispenser = CastedParent.Parent.Parent as SAETPCPRev1Dispenser;
                                    // Expired buffer items are cleared for this canister, and the
                                    // local data's BatchChanged value is passed along.
                                    sAETPCPRev1Dispenser.CombinedBuffer?.DeleteExpiredItems(CastedParent, (CastedParent.LocalData as hCanisterLocalData).BatchChanged);
                                }
                                (_CastedParent.LocalData as IStorableBaseItem).Save();
                                (_CastedParent.Settings as IStorableBaseItem).Save();
                                // The Ok result is set before closing, and closing restores the
                                // previous dispenser mode.
                                base.Result = E_TELREVEXFillUpCanisterVMResult.Ok;
                                OnCloseRequired();
                                break;
                            default:
                                break;
                        }
                    },
                    () =>
                    {
                        // While SaveAvailable, saving is enabled only if the local data or the
                        // settings report unsaved changes. Any other status, including Undefined,
                        // requires a valid batch first.
                        bool enabled = false;
                        switch (CurrentStatus)
                        {
                            case E_TELREVEXFillUpCanisterVMStatus.SaveAvailable:
                                enabled = _CastedParent.LocalData.SaveNeeded || _CastedParent.Settings.SaveNeeded;
                                break;
                            case E_TELREVEXFillUpCanisterVMStatus.FillUpAmountInserted:
                            default:
                                enabled = IsBatchInputOk();
                                if (enabled)
                                {
                                    // Only TELREVEX local data checks the amount. Other local data
                                    // types accept any amount once the batch is OK.
                                    if (CastedParent.LocalData is syriRo.Dispenser.TELREVEXCanisterLocalData)
                                    {
                                        enabled = (CastedParent.LocalData as syriRo.Dispenser.TELREVEXCanisterLocalData).IsAmountMlValidForFillUp(_FillAmount);
                                    }
                                }
                                break;
                        }
                        return enabled;
                    }, _SynchronizationContext);
                    (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(_CastedParent.LocalData, "SaveNeeded");
                    (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(_CastedParent.Settings, "SaveNeeded");
                    (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(_CastedParent.LocalData, "CurrentLevel");
                    (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "FillAmount");
                    (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "Batch");
                    (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "CurrentStatus");

                    // Reloading throws away everything in memory since the last load, including
                    // fills applied by the add stage and any preset edits, before closing with
                    // Cancel.
                    UndoCommand = new BaseCommandRelay(() =>
                    {
                        _CastedParent.LocalData.Load();
                        _CastedParent.Settings.Load();
                        base.Result = E_TELREVEXFillUpCanisterVMResult.Cancel;
                        OnCloseRequired();
                    }, _SynchronizationContext);

                    // FillAmount becomes the negative of the current level, for example -300 for a
                    // level of 300. The command is enabled only while the level is above zero, and
                    // unlike set-full it does not check the batch.
                    SetLevelEmptyCommand = new BaseCommandRelay(() =>
                    {
                        FillAmount = 0 - _CastedParent.LocalData.CurrentLevel;
                        // Set after FillAmount so the setter's reset to Amount does not overwrite
                        // it. This also holds when FillAmount already had the value and the setter
                        // did nothing.
                        _FillUpMode = E_FillUpMode.SetEmpty;
                    },
                    () =>
                    {
                        return _CastedParent.LocalData.CurrentLevel > 0;
                    }, _SynchronizationContext);
                    (SetLevelEmptyCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(_CastedParent.LocalData, "CurrentLevel");
                    // FillAmount becomes the missing volume, capacity minus level. The command
                    // needs valid batch input and a level below capacity.
                    SetLevelFullCommand = new BaseCommandRelay(() =>
                    {
                        FillAmount = _CastedParent.Settings.Capacity - _CastedParent.LocalData.CurrentLevel;
                        _FillUpMode = E_FillUpMode.SetFull;
                    },
                    () =>
                    {
                        return IsBatchInputOk() && _CastedParent.LocalData.CurrentLevel < _CastedParent.Settings.Capacity;
                    }, _SynchronizationContext);
                    (SetLevelFullCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "Batch");
                    (SetLevelFullCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(_CastedParent.LocalData, "CurrentLevel");

                    // The preset collection is created on first use from the settings. The new
                    // preset is then selected, so its AmountMl becomes the fill amount.
                    AddFillUpPreset = new BaseCommandRelay(() =>
                    {
                        if (_CastedParent != null && _CastedParent.Settings != null)
                        {
                            if (_CastedParent.Settings.FillUpPresets == null)
                            {
                                _CastedParent.Settings.FillUpPresets = (_CastedParent.Settings as TELREVEXCanisterSettings).GetNewFillUpPresetsInstance();
                            }

                            _CastedParent.Settings.FillUpPresets.AddChild(_CastedParent.Settings.FillUpPresets.GetNewPresetInstance());

                            SelectedPreset = _CastedParent.Settings.FillUpPresets.Childs.Last();
                        }
                    }, _SynchronizationContext);

                    // After removing the selection, the last remaining preset is selected, which
                    // also loads its amount. If none remain, the selection is not reassigned.
                    RemoveFillUpPreset = new BaseCommandRelay(() =>
                    {
                        if (SelectedPreset != null)
                        {
                            _CastedParent.Settings.FillUpPresets.Childs.Remove(SelectedPreset);
                            if (_CastedParent.Settings.FillUpPresets.HasChilds)
                            {
                                SelectedPreset = _CastedParent.Settings.FillUpPresets.Childs.Last();
                            }
                        }
                    }, () => { return SelectedPreset != null; }, _SynchronizationContext);
                    (RemoveFillUpPreset as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "SelectedPreset");

                    // Closing through the close button behaves exactly like Undo.
                    CloseButtonCommand = new BaseCommandRelay(() =>
                    {
                        UndoCommand.Execute(null);
                    }, _SynchronizationContext);
                }
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
            }
        }

        /// <summary>
        /// LASTUSEDMLAMOUNT takes the amount suggested by the last fill-up and SETTINGSMLAMOUNT
        /// takes the configured default. Any other behaviour leaves FillAmount at its current
        /// value. Assigning a value equal to the current one, such as 0, changes nothing, so the
        /// status stays Undefined.
        /// </summary>
        private void InitializeFillAmountValue()
        {
            try
            {
                if (_CastedParent != null && _CastedParent.Settings != null && _CastedParent.Settings.FillUpSettings != null)
                {
                    switch (_CastedParent.Settings.FillUpSettings.DefaultAmountBehaviour)
                    {
                        case E_CanisterFillUpDefaultAmountBehaviour.LASTUSEDMLAMOUNT:
                            if (_CastedParent.LocalData != null && _CastedParent.LocalData.LastFillUp != null)
                            {
                                FillAmount = _CastedParent.LocalData.LastFillUp.AmountMlForNextFillUp;
                            }

                            break;
                        case E_CanisterFillUpDefaultAmountBehaviour.SETTINGSMLAMOUNT:
                            FillAmount = _CastedParent.Settings.FillUpSettings.DefaultAmount;
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
            }
        }

        /// <summary>
        /// Batch input is accepted when the settings are not hCanisterSettings, when no batch is
        /// required, or when the batch is not empty. Errors are logged and treated as accepted.
        /// </summary>
        private bool IsBatchInputOk()
        {
            bool ret = false;
            try
            {
                if (_CastedParent != null && _CastedParent.Settings != null && _CastedParent.Settings is hCanisterSettings)
                {
                    hCanisterSettings temp = _CastedParent.Settings as hCanisterSettings;
                    ret = (!temp.BatchInputRequired || (temp.BatchInputRequired && !_Batch.Equals("")));
                }
                else
                {
                    ret = true;
                }
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Empty hook, called by the FillAmount setter after the value is stored and before the
        /// change is announced.
        /// </summary>
        protected virtual void ValidateFillAmountValue()
        {
        }

        #endregion
    }
}
