/*
 * Runs the popup step in which the operator places a can before dispensing, and decides when its
 * OK command may be pressed. Start runs DoRunProcess on a worker task. That method prepares the
 * can, builds the canisters view model, refreshes the dispenser's logical status, registers an
 * automatic refresh request and then switches to the PlaceCan status. CheckOkCommandEnabled is the
 * central gate: it walks the preparation result, cap or safety flag, puncher, alarm, barcode and
 * can sensor in order. It re-runs on selected property changes of this view model, on can sensor
 * sync changes and on every CanExecute query of OK. Once all gates pass and the can sensor sync is
 * checked, it executes OK by itself a single time. Dispose removes the refresh request and event
 * handlers and clears purge requests stored on the can items.
 */
using hDispenserInterfaces;
using velveVex;
using syriRo.Dispenser;
using syriRo.Protocol;
using hSharedStringsPCL.Properties;
using hUnitConverter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    public class TELREVEXPlaceCanVM : BaseCloseablePageVMAndHostWithPopup<E_TELREVEXDispenseProductionPageHostVMStatus, E_TELREVEXPlaceCanVMResult,
        IBasePageVM, E_TELREVEXPlaceCanVMStatus>, IDisposable
    {
        #region Fields
        /// <summary>
        /// Static, so one lock serializes CheckOkCommandEnabled across every instance of this view
        /// model, not only within one.
        /// </summary>
        private static Object _LockObj = new Object();

        /// <summary>
        /// Set only by the constructor and exposed read-only through EditTotalCansCounterEnabled.
        /// </summary>
        private Boolean _EditTotalCansCounterEnabled;
        /// <summary>
        /// Passed to the command relays and to the canisters view model, so their callbacks go
        /// through the same context.
        /// </summary>
        private SynchronizationContext _SynchronizationContext;

        /// <summary>
        /// Created in DoRunProcess and added to the dispenser's AutomaticRefreshList; Dispose
        /// removes it and sets it back to null, so null means "not registered".
        /// </summary>
        private TELREVEXAutomaticRefreshRequest _AutomaticRefreshRequest;

        
        #region Prepare can

        /// <summary>
        /// Each one-shot flag below is set before its action runs, so that action happens at most
        /// once per instance. This one guards PerformBeforePlaceCanOperationsAsync.
        /// </summary>
        private bool _AlreadyPerformedBeforePlaceCanOperations;
        /// <summary>
        /// Guards the single StartCheckCanSensorSynch request. It is set even when the can is a
        /// purge can and no request is sent, so the check is never retried later.
        /// </summary>
        private bool _AlreadyCheckCanSensorSyncManagement;
        /// <summary>
        /// Guards the automatic execution of OkCommand at the end of CheckOkCommandEnabled.
        /// </summary>
        private bool _AlreadyManageCanSensorSynch;

        /// <summary>
        /// StandardDispense (and any unlisted value, through the switch defaults) runs the
        /// dispenser's real can preparation. AutoSettingCanPosition and ColorantReplaceControl mark
        /// the can as Ok without asking the dispenser.
        /// </summary>
        private E_TELREVEXPlaceCanVMPurpose _VMPurpose;
        private SAETPCPRev1Dispenser _DispenserParent;
        private hDispensingCan _Can;
        private Action _OkEnabledRequiredAction;
        private Action _WaitingForBarcodeRequiredAction;
        private Boolean _BarcodeIgnored;
        private Boolean _PuncherIgnored;
        private Boolean _IsDispenserInAlarm;
        /// <summary>
        /// Compared by exact match against Can.Info.BarcodeList in IsBarcodeOk.
        /// </summary>
        private String _Barcode = "";
        /// <summary>
        /// Written only by CheckOkCommandEnabled; the OK command's CanExecute returns it after
        /// re-running that check.
        /// </summary>
        private Boolean _IsOkCommandEnabled = false;
        /// <summary>
        /// Kept so that every later re-preparation, after canister operations or external-dispense
        /// changes, reuses the operator's choice to ignore the purge alert.
        /// </summary>
        private Boolean _PurgeAlertIgnored = false;
        private Boolean _IgnorePurgeAlertEnabled;
        private TELREVEXCanistersVM _InvolvedCanistersVM;
        private Boolean _IsCanistersVMExpanded;
        /// <summary>
        /// Starts true; it is forced to false whenever CanistersFilterVisible turns false.
        /// </summary>
        private Boolean _DisplayOnlyCanistersWithIssues = true;
        private Boolean _CanistersFilterVisible = true;
        private bool _ShowStartingConditionsMessage;
        private string _StartingConditionsMessage = "";
        private bool _IsCanSensorSemaphoreVisible = false;
        #endregion

        #endregion

        #region .Ctor

        /// <summary>
        /// _VMPurpose and the context are stored before DispenserParent and Can are assigned. Their
        /// setters raise IsBarcodeOk, which through the overridden OnPropertyChanged already runs
        /// CheckOkCommandEnabled. Initialize must come after Can is set, because it subscribes to
        /// the can items and to Can.Info.
        /// </summary>
        public TELREVEXPlaceCanVM(SAETPCPRev1Dispenser pDispenserParent, hDispensingCan pCan, SynchronizationContext pSynchronizationContext,
                              Boolean pEditTotalCansCounterEnabled, E_TELREVEXPlaceCanVMPurpose pPurpose)
            : base()
        {
            _SynchronizationContext = pSynchronizationContext;
            _EditTotalCansCounterEnabled = pEditTotalCansCounterEnabled;
            _VMPurpose = pPurpose;

            DispenserParent = pDispenserParent;
            Can = pCan;

            Initialize();
        }

        #endregion

        #region Properties

        #region Implementations

        /// <summary>
        /// Empty, so this page is tied to none of the host's statuses.
        /// </summary>
        public override IEnumerable<E_TELREVEXDispenseProductionPageHostVMStatus> RelatedStatusList => new List<E_TELREVEXDispenseProductionPageHostVMStatus>
        {
           
        };

        /// <summary>
        /// Title shown by the popup host.
        /// </summary>
        public override String PopupTitle => Resources.OperationRequired;

        #endregion


        public SynchronizationContext SynchronizationContext => _SynchronizationContext;

        public E_TELREVEXPlaceCanVMPurpose Purpose => _VMPurpose;

        #region Prepare can

        /// <summary>
        /// Private setter. Besides the property itself, it raises every derived barcode and puncher
        /// property that reads the dispenser's features. The IsBarcodeOk notification also re-runs
        /// the OK gate.
        /// </summary>
        public SAETPCPRev1Dispenser DispenserParent
        {
            get { return _DispenserParent; }
            private set
            {
                if (_DispenserParent != value)
                {
                    _DispenserParent = value;
                    OnPropertyChanged("DispenserParent");
                    OnPropertyChanged("IsBarcodeManagedByDispenser");
                    OnPropertyChanged("IsBarcodeManagementVisible");
                    OnPropertyChanged("IsIgnoreBarcodeEnabled");
                    OnPropertyChanged("IsBarcodeOk");
                    OnPropertyChanged("IsIgnorePuncherEnabled");
                }
            }
        }

        /// <summary>
        /// Also raises IsBarcodeOk, which re-runs the OK gate. The item and Info subscriptions made
        /// in Initialize stay on the can that was present at construction; assigning a new can here
        /// does not move them.
        /// </summary>
        public hDispensingCan Can
        {
            get { return _Can; }
            set
            {
                if (_Can != value)
                {
                    _Can = value;
                    OnPropertyChanged("Can");

                    OnPropertyChanged("IsEditNOfProductionCansEnabled");
                    OnPropertyChanged("IsBarcodeOk");
                    OnPropertyChanged("IsBarcodeManagementVisible");
                }
            }
        }

        /// <summary>
        /// Callback invoked through VMsUtilities.InvokeAction each time CheckOkCommandEnabled ends
        /// with OK enabled, not only when it changes to enabled.
        /// </summary>
        public Action OkEnabledRequiredAction
        {
            get { return _OkEnabledRequiredAction; }
            set
            {
                if (value != _OkEnabledRequiredAction)
                {
                    _OkEnabledRequiredAction = value;
                    OnPropertyChanged("OkEnabledRequiredAction");
                }
            }
        }

        /// <summary>
        /// Callback invoked when the barcode gate fails while no barcode has been typed; a wrong
        /// non-empty barcode does not invoke it.
        /// </summary>
        public Action WaitingForBarcodeRequiredAction
        {
            get { return _WaitingForBarcodeRequiredAction; }
            set
            {
                if (value != _WaitingForBarcodeRequiredAction)
                {
                    _WaitingForBarcodeRequiredAction = value;
                    OnPropertyChanged("WaitingForBarcodeRequiredAction");
                }
            }
        }

        #region Barcode

        /// <summary>
        /// False during an alarm or when the dispenser does not manage barcodes. Otherwise true
        /// only if the can carries a non-empty barcode list; a missing can, info or list gives
        /// false.
        /// </summary>
        public Boolean IsBarcodeManagementVisible
        {
            get
            {
                if (IsDispenserInAlarm == true ||
                    IsBarcodeManagedByDispenser == false)
                {
                    return false;
                }
                else if (Can.IsNull() == false &&
                    Can.Info.IsNull() == false &&
                    Can.Info.BarcodeList.IsNull() == false)
                {
                    return Can.Info.BarcodeList.Count > 0;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// A null dispenser or null features leave the result false. Exceptions from the features
        /// are logged and also give false.
        /// </summary>
        public Boolean IsBarcodeManagedByDispenser
        {
            get
            {
                Boolean toRet = false;
                try
                {
                    if (DispenserParent?.Features.IsNull() == false)
                        toRet = DispenserParent.Features.IsBarcodeManaged;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }

                return toRet;
            }
        }

        /// <summary>
        /// Reads the flag through CastedDispenserFeatures once Features is known to be non-null;
        /// any failure is logged and yields false.
        /// </summary>
        public Boolean IsIgnoreBarcodeEnabled
        {
            get
            {
                Boolean toRet = false;
                try
                {
                    if (DispenserParent.IsNull() == false &&
                        DispenserParent.Features.IsNull() == false)
                        toRet = DispenserParent.CastedDispenserFeatures.IsIgnoreBarcodeEnabled;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }

                return toRet;
            }
        }

        /// <summary>
        /// Raising IsBarcodeOk here re-runs the OK gate, so ticking "ignore" can enable OK at once.
        /// </summary>
        public Boolean BarcodeIgnored
        {
            get { return _BarcodeIgnored; }
            set
            {
                if (value != _BarcodeIgnored)
                {
                    _BarcodeIgnored = value;
                    OnPropertyChanged("BarcodeIgnored");
                    OnPropertyChanged("IsBarcodeOk");
                    OnPropertyChanged("IsBarcodeInputEnabled");
                }
            }
        }

        /// <summary>
        /// The barcode entry is disabled while the barcode is being ignored.
        /// </summary>
        public Boolean IsBarcodeInputEnabled => BarcodeIgnored == false;

        public String Barcode
        {
            get { return _Barcode; }
            set
            {
                if (value != _Barcode)
                {
                    _Barcode = value;
                    OnPropertyChanged("Barcode");
                    OnPropertyChanged("IsBarcodeOk");
                }
            }
        }

        /// <summary>
        /// Decides in this order: an unmanaged barcode passes; a permitted and chosen ignore
        /// passes; otherwise the typed barcode must appear exactly in the can's list. For example,
        /// with list {"A1","B2"}, the Barcode "B2" gives IndexOf 1, so true, while "" gives -1, so
        /// false. BarcodeIgnored has no effect unless IsIgnoreBarcodeEnabled is true.
        /// </summary>
        public Boolean IsBarcodeOk
        {
            get
            {
                Boolean toRet = false;
                if (IsBarcodeManagedByDispenser == true)
                {
                    if (IsIgnoreBarcodeEnabled == true &&
                        BarcodeIgnored == true)
                    {
                        toRet = true;
                    }
                    else if (Can?.Info?.BarcodeList.IsNull() == false &&
                        Can.Info.BarcodeList.Count > 0)
                    {
                        toRet = Can.Info.BarcodeList.IndexOf(Barcode) != -1;
                    }
                    else // La lista di barcode non c'è o è vuota
                    {
                        toRet = true;
                    }
                }
                else // Il dispenser non gestisce i barcode
                {
                    toRet = true;
                }

                return toRet;
            }
        }

        #endregion

        /// <summary>
        /// Same guarded read as IsIgnoreBarcodeEnabled, using the puncher flag from
        /// CastedDispenserFeatures.
        /// </summary>
        public Boolean IsIgnorePuncherEnabled
        {
            get
            {
                Boolean toRet = false;
                try
                {
                    if (DispenserParent.IsNull() == false &&
                        DispenserParent.Features.IsNull() == false)
                        toRet = DispenserParent.CastedDispenserFeatures.IsIgnorePuncherEnabled;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }

                return toRet;
            }
        }

        /// <summary>
        /// "PuncherIgnored" is one of the names that make OnPropertyChanged re-run the OK gate. In
        /// that gate the puncher check is skipped only when ignoring is also enabled.
        /// </summary>
        public Boolean PuncherIgnored
        {
            get { return _PuncherIgnored; }
            set
            {
                if (value != _PuncherIgnored)
                {
                    _PuncherIgnored = value;
                    OnPropertyChanged("PuncherIgnored");
                }
            }
        }

        /// <summary>
        /// Internal setter, written by CheckOkCommandEnabled from DispenserParent.IsInAlarms. Only
        /// a change of value calls OnShowStatusRequired, and only on entering the alarm. That
        /// change re-runs the gate through OnPropertyChanged; Monitor locks are re-entrant, so the
        /// nested run proceeds on the same thread.
        /// </summary>
        public Boolean IsDispenserInAlarm
        {
            get { return _IsDispenserInAlarm; }
            internal set
            {
                if (value != _IsDispenserInAlarm)
                {
                    _IsDispenserInAlarm = value;
                    OnPropertyChanged("IsDispenserInAlarm");
                    OnPropertyChanged("IsBarcodeManagementVisible");

                    if (_IsDispenserInAlarm)
                    {
                        _DispenserParent.OnShowStatusRequired();
                    }
                }
            }
        }

        /// <summary>
        /// Builds one text block: each key and then each selection on its own CRLF-terminated line,
        /// then a base line. Any exception is logged and the text built so far is returned.
        /// </summary>
        public String FormulaInformations
        {
            get
            {
                String toRet = "";

                try
                {
                    if (Can.IsNull() == false)
                    {
                        if (Can.Info.IsNull() == false)
                        {
                            if (Can.Info.Keys.IsNull() == false)
                            {
                                foreach (String key in Can.Info.Keys)
                                {
                                    toRet += $"{key}\r\n";
                                }
                            }
                            if (Can.Info.Selections.IsNull() == false)
                            {
                                foreach (String selection in Can.Info.Selections)
                                {
                                    toRet += $"{selection}\r\n";
                                }
                            }

                            // The "Base: name - ..." line needs a non-empty base display name and
                            // a base amount. Otherwise only CanDisplayName is appended.
                            if (Can.Info.BaseDisplayName.IsNull() == false &&
                                Can.Info.BaseDisplayName.Equals("") == false &&
                                Can.Info.BaseAmount.IsNull() == false)
                            {
                                // With no can display name, the required base amount is shown in
                                // its place. If the unit data are missing, requiredAmountToDisplay
                                // stays empty and the line ends with "- ".
                                if (String.IsNullOrEmpty(Can.Info.CanDisplayName))
                                {
                                    String requiredAmountToDisplay = "";
                                    if (_DispenserParent.CustomizablesUnits.IsNull() == false &&
                                        _DispenserParent.CustomizablesUnits.BasesUnit.IsNull() == false &&
                                        Can.Info.BaseAmount.IsNull() == false &&
                                        Can.Info.BaseAmount.RequiredAmount.IsNull() == false)
                                    {
                                        // A units object of another type gives null here and falls
                                        // to the plain "ml" branch.
                                        SingleBlockUnit singleBlockUnit = _DispenserParent.CustomizablesUnits.BasesUnit as SingleBlockUnit;
                                        // Worked example: Ml 100, a by-weight unit with ColorantSW
                                        // 1.2 gives 120; divided by Factor 1000 this is 0.12,
                                        // rounded to 3 decimals. Without IsByWeight the result is
                                        // 0.1.
                                        Double requiredAmountML = Can.Info.BaseAmount.RequiredAmount.Ml;

                                        if (singleBlockUnit.IsNull() == false)
                                        {
                                            if (singleBlockUnit.IsByWeight == true)
                                            {
                                                requiredAmountML = requiredAmountML * Can.Info.BaseAmount.RequiredAmount.ColorantSW;
                                            }
                                            requiredAmountML = requiredAmountML / singleBlockUnit.Factor;
                                            requiredAmountML = Math.Round(requiredAmountML, 3);

                                            // Uses the symbol of the first block. An empty Blocks
                                            // list makes First throw, which the outer catch logs.
                                            requiredAmountToDisplay = $"{requiredAmountML} {singleBlockUnit.Blocks.First().Symbol}";
                                        }
                                        else
                                        {
                                            requiredAmountToDisplay = $"{requiredAmountML} ml";
                                        }
                                    }

                                    toRet += $"{Resources.Base}: " +
                                    $"{ Can.Info.BaseDisplayName} - " +
                                    $"{requiredAmountToDisplay}";
                                }
                                else
                                {
                                    toRet += $"{Resources.Base}: " +
                                    $"{ Can.Info.BaseDisplayName} - " +
                                    $"{ Can.Info.CanDisplayName}";
                                }
                            }
                            else
                            {
                                toRet += Can.Info.CanDisplayName;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }

                return toRet;
            }
        }

        public Boolean EditTotalCansCounterEnabled => _EditTotalCansCounterEnabled;

        /// <summary>
        /// Raising this notification lets the OK relay, which watches it, refresh its CanExecute.
        /// </summary>
        public Boolean IsOkCommandEnabled
        {
            get { return _IsOkCommandEnabled; }
            set
            {
                if (value != _IsOkCommandEnabled)
                {
                    _IsOkCommandEnabled = value;
                    OnPropertyChanged("IsOkCommandEnabled");
                }
            }
        }

        /// <summary>
        /// A changed value re-runs the can preparation with the new ignore flag. Errors are logged
        /// rather than thrown from the setter.
        /// </summary>
        public Boolean PurgeAlertIgnored
        {
            get { return _PurgeAlertIgnored; }
            set
            {
                try
                {
                    if (value != _PurgeAlertIgnored)
                    {
                        _PurgeAlertIgnored = value;
                        OnPropertyChanged("PurgeAlertIgnored");

                        PrepareCanToDispense(_PurgeAlertIgnored);
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
            }
        }

        /// <summary>
        /// Recomputed by PrepareCanToDispense after every preparation.
        /// </summary>
        public Boolean IgnorePurgeAlertEnabled
        {
            get
            {
                return _IgnorePurgeAlertEnabled;
            }
            set
            {
                if (value != _IgnorePurgeAlertEnabled)
                {
                    _IgnorePurgeAlertEnabled = value;
                    OnPropertyChanged("IgnorePurgeAlertEnabled");
                }
            }
        }

        public TELREVEXCanistersVM InvolvedCanistersVM
        {
            get { return _InvolvedCanistersVM; }
            internal set
            {
                if (_InvolvedCanistersVM != value)
                {
                    _InvolvedCanistersVM = value;
                    OnPropertyChanged("InvolvedCanistersVM");
                }
            }
        }

        public Boolean DisplayOnlyCanistersWithIssues
        {
            get
            {
                return _DisplayOnlyCanistersWithIssues;
            }
            set
            {
                if (value != _DisplayOnlyCanistersWithIssues)
                {
                    _DisplayOnlyCanistersWithIssues = value;
                    OnPropertyChanged("DisplayOnlyCanistersWithIssues");
                }
            }
        }

        /// <summary>
        /// Hiding the filter also resets DisplayOnlyCanistersWithIssues to false, so a filter the
        /// operator can no longer see does not keep the list reduced.
        /// </summary>
        public Boolean CanistersFilterVisible
        {
            get
            {
                return _CanistersFilterVisible;
            }
            set
            {
                if (value != _CanistersFilterVisible)
                {
                    _CanistersFilterVisible = value;
                    OnPropertyChanged("CanistersFilterVisible");
                    if (value == false &&
                        DisplayOnlyCanistersWithIssues == true)
                    {
                        DisplayOnlyCanistersWithIssues = false;
                    }
                }
            }
        }

        /// <summary>
        /// Set true by PrepareCanToDispense whenever the can is not Ok, and by the OK command when
        /// its final confirmation fails.
        /// </summary>
        public Boolean IsCanistersVMExpanded
        {
            get { return _IsCanistersVMExpanded; }
            set
            {
                if (_IsCanistersVMExpanded != value)
                {
                    _IsCanistersVMExpanded = value;
                    OnPropertyChanged("IsCanistersVMExpanded");
                }
            }
        }

        public String Message => Resources.PlaceACan;

        /// <summary>
        /// The canisters expander is offered only for StandardDispense.
        /// </summary>
        public bool IsCanistersExpanderVisible => _VMPurpose == E_TELREVEXPlaceCanVMPurpose.StandardDispense;

        public bool ShowStartingConditionsMessage
        {
            get => _ShowStartingConditionsMessage;
            set
            {
                if (_ShowStartingConditionsMessage != value)
                {
                    _ShowStartingConditionsMessage = value;
                    OnPropertyChanged(nameof(ShowStartingConditionsMessage));
                }
            }
        }

        public string StartingConditionsMessage
        {
            get => _StartingConditionsMessage;
            set
            {
                if (_StartingConditionsMessage != value)
                {
                    _StartingConditionsMessage = value;
                    OnPropertyChanged(nameof(StartingConditionsMessage));
                }
            }
        }

        /// <summary>
        /// Set by GetCanSensorStatusForOkEnable according to the sensor and elevator configuration.
        /// </summary>
        public bool IsCanSensorSemaphoreVisible
        {
            get => _IsCanSensorSemaphoreVisible;
            set
            {
                if (value != _IsCanSensorSemaphoreVisible)
                {
                    _IsCanSensorSemaphoreVisible = value;
                    OnPropertyChanged("IsCanSensorSemaphoreVisible");
                }
            }
        }

        #endregion

        #region New

        /// <summary>
        /// Recomputed by the CurrentStatus override below on every assignment.
        /// </summary>
        public bool PlaceCanSectorVisible => CurrentStatus == E_TELREVEXPlaceCanVMStatus.PlaceCan;

        /// <summary>
        /// Adds a PlaceCanSectorVisible notification on every status assignment.
        /// </summary>
        public override E_TELREVEXPlaceCanVMStatus CurrentStatus
        {
            get => base.CurrentStatus;
            set
            {
                base.CurrentStatus = value;
                OnPropertyChanged(nameof(PlaceCanSectorVisible));
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// All four commands are created in Initialize.
        /// </summary>
        public ICommand OkCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand IncreaseTotalCanCommand { get; set; }
        public ICommand DecreaseTotalCanCommand { get; set; }
        #endregion

        #endregion

        /// <summary>
        /// Creates the commands and wires their CanExecute refreshes to the relevant status
        /// objects. It then subscribes to each can item and to the logical status. Any failure is
        /// logged, which leaves the later commands and subscriptions unset.
        /// </summary>
        private void Initialize()
        {
            try
            {
                OkCommand = new BaseCommandRelay(() =>
                {
                    // Purposes other than StandardDispense skip the dispenser call and keep this
                    // Ok value.
                    E_PrepareCanToDispenseResult CanEnabledAnswer = E_PrepareCanToDispenseResult.Ok;
                    switch (_VMPurpose)
                    {
                        case E_TELREVEXPlaceCanVMPurpose.StandardDispense:
                        default:
                            // Final confirmation: the dispenser preparation runs again with flags
                            // that differ from those used by PrepareCanToDispense (true, true
                            // instead of the stored purge flag and false).
                            CanEnabledAnswer = _DispenserParent.PrepareCanToDispense(_Can, false, true, true);
                            break;
                        case E_TELREVEXPlaceCanVMPurpose.AutoSettingCanPosition:
                            break;
                        case E_TELREVEXPlaceCanVMPurpose.ColorantReplaceControl:
                            break;
                    }

                    // Unlike the gate, which requires exactly Ok, the confirmation also accepts
                    // OkWithWarning.
                    if ((CanEnabledAnswer == E_PrepareCanToDispenseResult.Ok) ||
                            (CanEnabledAnswer == E_PrepareCanToDispenseResult.OkWithWarning))
                    {
                        // Any result not listed below, Ok included, closes the popup with Result
                        // Ok unless the dispenser is in alarm. The listed failures leave the popup
                        // open with no result set.
                        E_DispenserOperationResult result = DispenserParent.Commands.PerformAfterPlaceCanOperations(Can);

                        switch (result)
                        {
                            case E_DispenserOperationResult.Ok:
                            default:
                                if (IsDispenserInAlarm == false)
                                {
                                    Result = E_TELREVEXPlaceCanVMResult.Ok;
                                    OnCloseRequired();
                                }
                                break;
                            case E_DispenserOperationResult.UserAborted:
                            case E_DispenserOperationResult.OperationFailed:
                            case E_DispenserOperationResult.OperationActionNotAvailable:
                            case E_DispenserOperationResult.AnotherOperationInExecution:
                            case E_DispenserOperationResult.OperationNotPermittedInActualStatus:
                            case E_DispenserOperationResult.RetrivingGeneralStatusFailed:
                            case E_DispenserOperationResult.RetrivingDetailedStatusFailed:
                            case E_DispenserOperationResult.ElevatorMoveFailed:
                            case E_DispenserOperationResult.CapMoveFailed:
                            case E_DispenserOperationResult.PuncherMoveFailed:
                                break;
                        }
                    }
                    else
                    {
                        // A failed confirmation opens the canisters list so the operator can see
                        // which canisters block dispensing.
                        _Log.Warn($"Ok was enabled but the confirmation failed");
                        IsCanistersVMExpanded = true;
                    }

                }, () =>
                {
                    // CanExecute re-runs the whole gate on every query, so each watched
                    // notification re-evaluates the dispenser flags rather than reading a cached
                    // value.
                    CheckOkCommandEnabled();
                    return IsOkCommandEnabled;
                }, _SynchronizationContext);
                (OkCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "IsOkCommandEnabled");
                (OkCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(_Can, "CurrentPrepareCanToDispenseResult");
                (OkCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(DispenserParent.Status.GeneralStatus.LogicalStatus, nameof(DispenserParent.Status.GeneralStatus.LogicalStatus.StatusWord));
                (OkCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(DispenserParent.Status.GeneralStatus.LogicalStatus, nameof(DispenserParent.Status.GeneralStatus.LogicalStatus.IsCanSensorSynchChecked));
                (OkCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(DispenserParent.Status.GeneralStatus.Alarms, nameof(DispenserParent.Status.GeneralStatus.Alarms.AlarmsWord));
                // Cancel first closes the cap when the dispenser has one and the status says it is
                // open. It then sets Result to Cancel and closes, which also stops the can sensor
                // sync check.
                CancelCommand = new BaseCommandRelay(() =>
                {
                    /// Chiudo il cap, se aperto
                    if (_DispenserParent.Features.HasCap &&
                        _DispenserParent.Status.GeneralStatus.LogicalStatus.CapOpenedDispenseEnable)
                    {
                        _DispenserParent.Commands.CloseCap();
                    }

                    Result = E_TELREVEXPlaceCanVMResult.Cancel;
                    OnCloseRequired();
                });
                // Has no upper bound and no CanExecute condition.
                IncreaseTotalCanCommand = new BaseCommandRelay(() =>
                {
                    Can.Info.TotalCan++;
                }, _SynchronizationContext);
                // Allowed only while TotalCan exceeds CurrentCan. For example, Total 4 and Current
                // 3 allow one decrease to 3, after which the command is disabled. Its CanExecute
                // is refreshed on CurrentCan and TotalCan changes of Can.Info.
                DecreaseTotalCanCommand = new BaseCommandRelay(() =>
                {
                    Can.Info.TotalCan--;
                }, () =>
                {
                    return (Can.Info.TotalCan > Can.Info.CurrentCan);
                }, _SynchronizationContext);
                (DecreaseTotalCanCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(Can.Info, "CurrentCan");
                (DecreaseTotalCanCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(Can.Info, "TotalCan");

                // Each item subscription lets a change of DispenseExternally re-run the can
                // preparation.
                if (Can.IsNull() == false)
                {
                    foreach (IDispensingCanItem item in Can)
                    {
                        item.PropertyChanged += _CanItem_PropertyChanged;
                    }
                }

                // Only IsCanSensorSynchChecked changes are acted on by this handler; the
                // subscription is removed in Dispose.
                DispenserParent.Status.GeneralStatus.LogicalStatus.PropertyChanged += LogicalStatus_PropertyChanged;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Runs only from NotInitialized. It switches to Initializing at once, so a later call
        /// finds another status and does nothing. Exceptions are logged, and the status then stays
        /// where it stopped.
        /// </summary>
        private async void DoRunProcess()
        {
            try
            {
                if (CurrentStatus == E_TELREVEXPlaceCanVMStatus.NotInitialized)
                {
                    CurrentStatus = E_TELREVEXPlaceCanVMStatus.Initializing;

                    // Fills _Can.CurrentPrepareCanToDispenseResult and the expander, purge and
                    // filter flags before the canisters view model is built.
                    PrepareCanToDispense(false);
                    InvolvedCanistersVM = new TELREVEXCanistersVM(_DispenserParent, _SynchronizationContext, _Can, false);
                    // Completion of a single canister operation clears the matching purge request
                    // and re-prepares the can. Its start stops the can sensor sync check.
                    InvolvedCanistersVM.SingleCanisterOperationTerminated += _InvolvedCanistersVM_CanisterOperationCompleted;
                    InvolvedCanistersVM.SingleCanisterOperationStarting += _InvolvedCanistersVM_SingleCanisterOperationStarting;
                    Can.GenericObject = InvolvedCanistersVM;

                    // The refresh interval comes from the dispenser's automatic refresh settings
                    // for use during an operation.
                    _AutomaticRefreshRequest = new TELREVEXAutomaticRefreshRequest
                    {
                        IntervalMSec = _DispenserParent.CastedDispenserFeatures.AutomaticRefreshIntervals.GeneralStatusDuringOperationIntervalMSec
                    };

                    // Awaits a fresh logical status, so the first gate evaluation reads current
                    // cap, puncher and sensor flags.
                    await _DispenserParent.Status.GeneralStatus.LogicalStatus.RefreshAsync();

                    CheckOkCommandEnabled();

                    // The periodic refresh is registered only after the first check; Dispose
                    // removes it.
                    _DispenserParent.Status.GeneralStatus.AutomaticRefreshList.Add(_AutomaticRefreshRequest);

                    // Blocks this worker thread for 500 ms before the place-can section is shown.
                    Task.Delay(500).Wait();

                    CurrentStatus = E_TELREVEXPlaceCanVMStatus.PlaceCan;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// The gates run in order: preparation result Ok, then the cap or safety flag, puncher,
        /// absence of alarm, barcode and can sensor. Each gate runs only if all earlier ones
        /// passed, and the last gate evaluated sets the message. In demo mode only the first gate
        /// applies. Example: not demo, no cap, CapOpenedDispenseEnable false gives OK disabled with
        /// the WaitForSafetyConditions message shown.
        /// </summary>
        private void CheckOkCommandEnabled()
        {
            try
            {
                lock (_LockObj)
                {
                    Boolean newOkCommandEnabled = false;

                    // The message is cleared on every run, so a stale reason never outlives the
                    // condition that caused it.
                    StartingConditionsMessage = "";
                    ShowStartingConditionsMessage = false;

                    // Only an exact Ok passes here; OkWithWarning keeps OK disabled.
                    newOkCommandEnabled = _Can != null && _Can.CurrentPrepareCanToDispenseResult == E_PrepareCanToDispenseResult.Ok;
                    // Re-read on every run. Changing it raises IsDispenserInAlarm, which re-runs
                    // this method once within the same lock.
                    IsDispenserInAlarm = DispenserParent.IsInAlarms(true);

                    // The alarm message takes precedence. The later gates update the message only
                    // when the dispenser is not in alarm, so they never overwrite it.
                    if (IsDispenserInAlarm)
                    {
                        StartingConditionsMessage = Resources.DispenserInAlarm;
                        ShowStartingConditionsMessage = true;
                    }
                    else if (!newOkCommandEnabled)
                    {
                        ShowStartingConditionsMessage = true;
                        StartingConditionsMessage = Resources.CheckCanistersRequired;
                    }

                    if (newOkCommandEnabled)
                    {
                        if (!_AlreadyPerformedBeforePlaceCanOperations)
                        {
                            _AlreadyPerformedBeforePlaceCanOperations = true;
                            // Fire-and-forget: the task is discarded and not awaited, and the flag
                            // prevents any later run from starting it again.
                            _ = _DispenserParent.Commands.PerformBeforePlaceCanOperationsAsync(_Can);
                        }

                        // In demo mode none of the hardware gates run, so OK follows the
                        // preparation result alone.
                        if (!DispenserParent.ConnectionSettings.IsDemoMode)
                        {
                            if (DispenserParent.Features.HasCap)
                            {
                                // OpenCapBeforeDispense and any unlisted behaviour wait for the
                                // CapOpenedDispenseEnable flag. LeaveCapUneffected keeps OK
                                // enabled at this gate and hides the message.
                                switch (DispenserParent.Features.CapSettings.OpenCapBehaviourBeforeDispense)
                                {
                                    /// Il dispositivo aprirà il cap
                                    case E_InPlaceCanOpenCapBehaviour.OpenCapBeforeDispense:
                                    default:
                                        newOkCommandEnabled = DispenserParent.Status.GeneralStatus.LogicalStatus.GetFlag(E_TELREVEXStatusFlags.CapOpenedDispenseEnable);
                                        if (IsDispenserInAlarm == false)
                                        {
                                            ShowStartingConditionsMessage = !newOkCommandEnabled;
                                            StartingConditionsMessage = Resources.OpeningCap;
                                        }
                                        break;

                                    /// Il dispositivo non aprirà il cap e lasciare apertura a posibilità utente
                                    case E_InPlaceCanOpenCapBehaviour.LeaveCapUneffected:
                                        if (IsDispenserInAlarm == false)
                                        {
                                            ShowStartingConditionsMessage = false;
                                        }
                                        break;

                                }
                            }
                            else
                            {
                                // Without a cap, the same status flag serves as the safety
                                // condition, with a different message.
                                newOkCommandEnabled = DispenserParent.Status.GeneralStatus.LogicalStatus.GetFlag(E_TELREVEXStatusFlags.CapOpenedDispenseEnable);
                                if (IsDispenserInAlarm == false)
                                {
                                    ShowStartingConditionsMessage = !newOkCommandEnabled;
                                    StartingConditionsMessage = Resources.WaitForSafetyConditions;
                                }
                            }

                            if (newOkCommandEnabled)
                            {
                                // The puncher gate applies unless ignoring it is both permitted
                                // and chosen.
                                if (DispenserParent.Features.HasPuncher &&
                                    !(IsIgnorePuncherEnabled && PuncherIgnored))
                                {
                                    newOkCommandEnabled = DispenserParent.Status.GeneralStatus.LogicalStatus.GetFlag(E_TELREVEXStatusFlags.PuncherProcedureCompleted);
                                    if (IsDispenserInAlarm == false)
                                    {
                                        ShowStartingConditionsMessage = !newOkCommandEnabled;
                                        StartingConditionsMessage = Resources.WaitForPuncher;
                                    }
                                }

                                if (newOkCommandEnabled)
                                {
                                    // Reached only after the cap and puncher gates pass; an alarm
                                    // disables OK here.
                                    newOkCommandEnabled = IsDispenserInAlarm == false;
                                    if (newOkCommandEnabled)
                                    {
                                         newOkCommandEnabled = IsBarcodeOk;
                                        if (IsDispenserInAlarm == false)
                                        {
                                            ShowStartingConditionsMessage = !newOkCommandEnabled;
                                            StartingConditionsMessage = Resources.WaitingForBarcode;
                                        }

                                        if (newOkCommandEnabled)
                                        {
                                            // The can sensor sync check starts at most once: only
                                            // for StandardDispense and only when
                                            // CompletationCounter is 0.
                                            if (!_AlreadyCheckCanSensorSyncManagement &&
                                                _VMPurpose == E_TELREVEXPlaceCanVMPurpose.StandardDispense &&
                                                Can.CompletationCounter == 0)
                                            {
                                                _AlreadyCheckCanSensorSyncManagement = true;
                                                /// Avvio la procendura di check Plate Code (Can Sensor) solo se non si stanno dispensando dei canistri di pulizia
                                                /// (nel caso vengano dispensati canistri di pulizia und evene effettuato un controllo automatico qundo il crum termina il movimento
                                                /// aprendo la camera di aria

                                                if (!(Can is TELREVEXPurgeDispensingCan))
                                                {
                                                    _DispenserParent.Status.GeneralStatus.LogicalStatus.StartCheckCanSensorSynch();
                                                }
                                            }

                                            // The last gate; its result decides OK whenever every
                                            // earlier gate passed.
                                            newOkCommandEnabled = GetCanSensorStatusForOkEnable();
                                        }
                                        else
                                        {
                                            // The barcode callback fires only while nothing has
                                            // been typed, not for a wrong barcode.
                                            if (string.IsNullOrEmpty(Barcode))
                                            {
                                                VMsUtilities.InvokeAction(WaitingForBarcodeRequiredAction);
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Publishing the result raises IsOkCommandEnabled, which the OK relay watches.
                    IsOkCommandEnabled = newOkCommandEnabled;

                    if (newOkCommandEnabled)
                    {
                        VMsUtilities.InvokeAction(OkEnabledRequiredAction);
                    }

                    // Auto-confirm: once all gates pass and the sensor sync reports checked, OK
                    // runs by itself. The flag is set before Execute, so nested gate runs
                    // triggered by Execute cannot run it a second time.
                    if (newOkCommandEnabled &&
                        _DispenserParent.Status.GeneralStatus.LogicalStatus.IsCanSensorSynchChecked &&
                        !_AlreadyManageCanSensorSynch
                        )
                    {
                        _AlreadyManageCanSensorSynch = true;

                        OkCommand.Execute(null);
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// No sensor gives true with the semaphore shown. A sensor with an elevator set to
        /// ElevatorNotMovesUp gives true with the semaphore hidden. Every other case returns the
        /// CanSensorDispenseEnable flag with the semaphore shown. Any exception gives false.
        /// </summary>
        private Boolean GetCanSensorStatusForOkEnable()
        {
            Boolean toRet = false;

            try
            {
                // Può succedere che il dispenser non abbia il sensore dei canistri
                if (DispenserParent.Features.HasCanSensor)
                {
                    if (DispenserParent.Features.HasElevator)
                    {
                        switch (DispenserParent.Features.ElevatorFeatures.BeforePlaceCanElevatorMoveUpBehaviour)
                        {
                            case E_InProductionElevatorMoveUpBehaviour.ElevatorMovesUp:
                            default:
                                toRet = DispenserParent.Status.GeneralStatus.LogicalStatus.GetFlag(E_TELREVEXStatusFlags.CanSensorDispenseEnable);
                                IsCanSensorSemaphoreVisible = true;
                                break;

                            case E_InProductionElevatorMoveUpBehaviour.ElevatorNotMovesUp:
                                toRet = true;
                                IsCanSensorSemaphoreVisible = false;
                                break;
                        }
                    }
                    else
                    {
                        toRet = DispenserParent.Status.GeneralStatus.LogicalStatus.GetFlag(E_TELREVEXStatusFlags.CanSensorDispenseEnable);
                        IsCanSensorSemaphoreVisible = true;
                    }
                }
                else
                {
                    toRet = true;
                    IsCanSensorSemaphoreVisible = true;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                toRet = false;
            }

            return toRet;
        }

        /// <summary>
        /// StandardDispense and unlisted purposes ask the dispenser to evaluate the can, passing
        /// the stored purge-ignore flag. The other two purposes mark the can Ok directly. The
        /// expander, purge and filter flags are then derived from the result.
        /// </summary>
        private void PrepareCanToDispense(Boolean pPurgeAlertIgnored)
        {
            try
            {
                switch (_VMPurpose)
                {
                    case E_TELREVEXPlaceCanVMPurpose.StandardDispense:
                    default:
                        _DispenserParent.PrepareCanToDispense(_Can, false, pPurgeAlertIgnored, false);
                        break;
                    case E_TELREVEXPlaceCanVMPurpose.AutoSettingCanPosition:
                    case E_TELREVEXPlaceCanVMPurpose.ColorantReplaceControl:
                        _Can.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.Ok;
                        break;
                }

                IsCanistersVMExpanded = _Can.CurrentPrepareCanToDispenseResult != E_PrepareCanToDispenseResult.Ok;
                // Ignoring the purge alert is offered only for a standard dispense whose result is
                // WarningCanisterToPurge and whose user operations allow it.
                IgnorePurgeAlertEnabled = _VMPurpose == E_TELREVEXPlaceCanVMPurpose.StandardDispense &&
                    _Can.CurrentPrepareCanToDispenseResult == E_PrepareCanToDispenseResult.WarningCanisterToPurge &&
                     _DispenserParent.UserAvailableOperationsManagement.DispensingAvailableOperations.AllowIgnorePurgeAlarm;
                // "Not all items are non-Ok" means at least one item is Ok. For example, item
                // results {Ok, WarningCanisterToPurge} show the filter, while all non-Ok results
                // hide it and also clear DisplayOnlyCanistersWithIssues.
                CanistersFilterVisible = IsCanistersVMExpanded && !_Can.All(item => item.CurrentPrepareCanToDispenseResult != E_PrepareCanToDispenseResult.Ok);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Scans ApplicationSpecificInfo from the end and handles only the last purge request
        /// found, then nulls that slot. With [X, req1, Y, req2], only req2 at index 3 is processed
        /// and index 1 is left as is.
        /// </summary>
        private void ResetPurgeRequiredFromFormulaManagement(IDispensingCanItem pCanItem, Boolean pResetFlagOnPurgeClass)
        {
            try
            {
                if (pCanItem.ApplicationSpecificInfo != null)
                {
                    Boolean found = false;
                    for (int i = pCanItem.ApplicationSpecificInfo.Length - 1; i >= 0 && !found; i--)
                    {
                        TELREVEXPurgeSpecificRequests specificRequest = pCanItem.ApplicationSpecificInfo[i] as TELREVEXPurgeSpecificRequests;
                        if (specificRequest != null)
                        {
                            // Circuit flags are cleared only when asked to, when the request came
                            // from the formula and when the item actually dispensed more than 0
                            // ml. All circuits of every canister with the item's colorant code are
                            // then cleared.
                            if (pResetFlagOnPurgeClass &&
                                specificRequest.IsPurgeRequiredByFormula &&
                                pCanItem.Amount.DispensedAmount.Ml > 0d)
                            {
                                IEnumerable<ICanister> relatedCanisters = _DispenserParent.Canisters.GetCanistersByColorantCode(pCanItem.ComponentInfo.ColorantCode);
                                if (relatedCanisters != null &&
                                    relatedCanisters.Count() > 0)
                                {
                                    foreach (ICanister item in relatedCanisters)
                                    {
                                        if (item.Settings?.Circuits != null)
                                        {
                                            foreach (ICircuit circuit in item.Settings.Circuits)
                                            {
                                                if (circuit.Settings?.DispenserSpecificSettings != null)
                                                {
                                                    (circuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.PurgeRequiredByFormula = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // The slot is nulled whether or not the circuit flags were cleared.
                            pCanItem.ApplicationSpecificInfo[i] = null;
                            found = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #region Public
        /// <summary>
        /// Returns immediately. DoRunProcess is async void, so the task ends at its first await
        /// while the rest continues on its own; its errors are logged inside it.
        /// </summary>
        public void Start()
        {
            try
            {
                Task t = new Task(new Action(() =>
                {
                    DoRunProcess();
                }));

                t.Start();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region Events management
        /// <summary>
        /// After a single canister operation, the colorant of the first item in the host's first
        /// production can is matched against this can. The matching item's purge request slot is
        /// cleared without touching circuit flags. The can is then re-prepared even if the sender
        /// is not usable.
        /// </summary>
        private void _InvolvedCanistersVM_CanisterOperationCompleted(object sender, EventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    TELREVEXCanistersVM canistersVM = sender as TELREVEXCanistersVM;
                    if (canistersVM?.PopupViewModel != null)
                    {
                        TELREVEXDispenseProductionPageHostVM productionHostVM = canistersVM.PopupViewModel as TELREVEXDispenseProductionPageHostVM;
                        if (productionHostVM?.Production != null && productionHostVM.Production.Count > 0)
                        {
                            IDispensingCan can = productionHostVM.Production.First();
                            if (can != null && can.Count > 0)
                            {
                                IDispensingCanItem myPurgeInvolvedItem = can.First();
                                IDispensingCanItem itemToReset = _Can.FirstOrDefault(item => item.ComponentInfo.ColorantCode.Equals(myPurgeInvolvedItem.ComponentInfo.ColorantCode));
                                if (itemToReset != null)
                                {
                                    ResetPurgeRequiredFromFormulaManagement(itemToReset, pResetFlagOnPurgeClass: false);
                                }
                            }
                        }
                    }
                }
                PrepareCanToDispense(_PurgeAlertIgnored);

                // Toggling twice leaves the value unchanged but raises two change notifications,
                // which makes bindings re-apply the canister filter.
                DisplayOnlyCanistersWithIssues = !DisplayOnlyCanistersWithIssues;
                DisplayOnlyCanistersWithIssues = !DisplayOnlyCanistersWithIssues;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Stops the can sensor sync check before a single canister operation begins.
        /// </summary>
        private void _InvolvedCanistersVM_SingleCanisterOperationStarting(object sender, EventArgs e)
        {
            try
            {
                _DispenserParent.Status.GeneralStatus.LogicalStatus.StopCheckCanSensorSynch();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// A change of DispenseExternally on an item re-prepares the can and raises "Can", so
        /// bindings that read the can refresh.
        /// </summary>
        private void _CanItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("DispenseExternally"))
                {
                    PrepareCanToDispense(_PurgeAlertIgnored);
                    OnPropertyChanged("Can");
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Re-runs the gate when the sensor sync result changes; this is what lets the auto-confirm
        /// at the end of the gate fire.
        /// </summary>
        private void LogicalStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("IsCanSensorSynchChecked"))
                {
                    CheckOkCommandEnabled();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Both OK and Cancel close through here, so the can sensor sync check is always stopped
        /// before the base close runs.
        /// </summary>
        public override void OnCloseRequired()
        {
            try
            {
                _DispenserParent.Status.GeneralStatus.LogicalStatus.StopCheckCanSensorSynch();
                base.OnCloseRequired();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Every notification goes to the base first. Only these four names re-run the gate, and
        /// the gate's own outputs are not among them, so the only nesting comes from
        /// IsDispenserInAlarm, which stops after one level because the value no longer changes.
        /// </summary>
        protected override void OnPropertyChanged(string pPropertyName)
        {
            try
            {
                base.OnPropertyChanged(pPropertyName);

                if (pPropertyName.Equals("Barcode") ||
                    pPropertyName.Equals("IsBarcodeOk") ||
                    pPropertyName.Equals("PuncherIgnored") ||
                    pPropertyName.Equals("IsDispenserInAlarm"))
                {
                    CheckOkCommandEnabled();
                }

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region IDisposable Support
        /// <summary>
        /// Removes the refresh request and the canisters handlers first. For each item it then
        /// clears the purge request with circuit-flag reset enabled and drops its handler. The
        /// logical status handler is removed last.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                if (_AutomaticRefreshRequest != null)
                {
                    DispenserParent.Status.GeneralStatus.AutomaticRefreshList.Remove(_AutomaticRefreshRequest);
                    _AutomaticRefreshRequest = null;
                }

                if (_InvolvedCanistersVM != null)
                {
                    _InvolvedCanistersVM.SingleCanisterOperationTerminated -= _InvolvedCanistersVM_CanisterOperationCompleted;
                    _InvolvedCanistersVM.SingleCanisterOperationStarting -= _InvolvedCanistersVM_SingleCanisterOperationStarting;
                    _InvolvedCanistersVM = null;
                }

                if (Can.IsNull() == false)
                {
                    foreach (IDispensingCanItem item in Can)
                    {
                        ResetPurgeRequiredFromFormulaManagement(item, pResetFlagOnPurgeClass: true);
                        item.PropertyChanged -= _CanItem_PropertyChanged;
                    }
                }

                DispenserParent.Status.GeneralStatus.LogicalStatus.PropertyChanged -= LogicalStatus_PropertyChanged;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion
    }
}
