/*
 * Maintenance and dispensing view models for a dispenser UI. One view model sets a single fill
 * amount on the associated canisters of its owner. This takes two presses of Save: the first
 * applies the amount, the second persists it, and undo reloads the stored data. Another view model
 * runs a background worker that drives a can through child pages for dispensing, failure handling
 * and can removal, blocking on WaitOne between pages before it picks a Result for its host. The
 * third opens the dispenser cap and closes it again when the operator confirms or cancels. The
 * set-amount and cap view models finish by calling OnCloseRequired, while the dispense view model
 * only sets Result.
 */
using hDispenserInterfaces;
using velveVex;
using syriRo.Dispenser;
using hSharedStringsPCL;
using hStorageManagementPCL;
using hUnitConverter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    /// <summary>
    /// Reuses the fill-up canister page to set, rather than add, a level on the associated
    /// canisters of its owner. The overrides below hide the preset list, batch management and
    /// special commands for this page.
    /// </summary>
    public class TELREVEXSetCanistersAmountVM : TELREVEXFillUpCanisterVM
    {
        #region Constructors

        /// <summary>
        /// Only forwards the synchronization context. Commands are built later, once an ICanisters
        /// owner is assigned.
        /// </summary>
        public TELREVEXSetCanistersAmountVM(SynchronizationContext pSynchronizationContext) : base(pSynchronizationContext) { }

        #endregion

        #region Internal properties

        private object _Owner;
        /// <summary>
        /// Assigning an owner that implements ICanisters caches it as the casted parent and
        /// rebuilds the commands, so the commands exist only after this setter has run with such an
        /// owner. Any other non-null owner is stored and notified but leaves the previous casted
        /// parent and commands in place.
        /// </summary>
        public override object Owner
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
                    OnPropertyChanged("Owner");

                    // The is check already excludes null, so the as cast below cannot yield null.
                    if (_Owner != null && _Owner is ICanisters)
                    {
                        _CastedParent = _Owner as ICanisters;

                        OnPropertyChanged("CastedParent");

                        InitializeCommands();
                    }
                }
            }
        }

        /// <summary>
        /// Set only through Owner and null until an ICanisters owner arrives. While it is null,
        /// InitializeCommands builds nothing and FillUpUnit throws.
        /// </summary>
        private ICanisters _CastedParent;
        public ICanisters CastedCanistersParent
        {
            get
            {
                return _CastedParent;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Saves the canisters once with the same flags that the final save uses, then creates a
        /// two-step SaveCommand and an UndoCommand. Does nothing when no ICanisters parent is set,
        /// and exceptions are logged, not rethrown.
        /// </summary>
        protected override void InitializeCommands()
        {
            try
            {
                if (_CastedParent != null)
                {
                    _CastedParent.SaveAll(false, true, false);

                    // The first press applies the amount in memory and the second persists it. Any
                    // status other than SaveAvailable takes the apply branch, which ends by
                    // switching to SaveAvailable, so SaveCommandText changes from Set to Save
                    // between presses.
                    SaveCommand = new BaseCommandRelay(() =>
                        {
                            switch (CurrentStatus)
                            {
                                case E_TELREVEXFillUpCanisterVMStatus.FillUpAmountInserted:
                                default:
                                    #region [.normal flow.]
                                    IUnit fillUpUnit = null;
                                    // The unit is read from the dispenser's customizable units
                                    // only when the canisters' parent is an hVirtualDispenser.
                                    // Otherwise fillUpUnit stays null and levels are set with
                                    // SetLevel below.
                                    if (_CastedParent != null && _CastedParent.Parent != null && _CastedParent.Parent is hVirtualDispenser)
                                    {
                                        fillUpUnit = (_CastedParent.Parent as hVirtualDispenser).CustomizablesUnits.FillUpUnit;
                                    }

                                    // Only associated canisters receive the amount. With none,
                                    // nothing is written, but the status still moves to
                                    // SaveAvailable.
                                    var list = _CastedParent.Where((item) => item.Association.IsAssociated);
                                    if (list != null && list.Count() > 0)
                                    {
                                        if (fillUpUnit != null)
                                        {
                                            // A weight unit routes _FillAmount to SetLevelG, and
                                            // any other unit routes it to SetLevel. For example,
                                            // with a by-weight unit and an amount of 500, each
                                            // associated canister gets SetLevelG(500).
                                            bool isByWeight = fillUpUnit.IsByWeight;
                                            foreach (var item in list)
                                            {
                                                if (isByWeight)
                                                {
                                                    item.LocalData.SetLevelG(_FillAmount);
                                                }
                                                else
                                                {
                                                    item.LocalData.SetLevel(_FillAmount);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without a known unit, the fallback is SetLevel,
                                            // matching the non-weight case.
                                            foreach (var item in list)
                                            {
                                                item.LocalData.SetLevel(_FillAmount);
                                            }
                                        }
                                    }

                                    // Set even when no canister was associated, so the next press
                                    // takes the save-and-close branch.
                                    CurrentStatus = E_TELREVEXFillUpCanisterVMStatus.SaveAvailable;
                                    #endregion
                                    break;

                                case E_TELREVEXFillUpCanisterVMStatus.SaveAvailable:
                                    #region [.perform complete save.]
                                    // Persists with the same flags as the save done in
                                    // InitializeCommands, then asks the host to close the page.
                                    _CastedParent.SaveAll(false, true, false);
                                    OnCloseRequired();
                                    #endregion
                                    break;
                            }
                        },
                        null);

                    // Closes after reloading, so levels applied by a first Save press are dropped
                    // unless a second press has already persisted them.
                    UndoCommand = new BaseCommandRelay(() =>
                        {
                            //Load initial/standard data of the associated canisters
                            _CastedParent.LoadAll(false, true, false);
                            OnCloseRequired();
                        });
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Reports whether anything must be saved. It returns true when no canister is associated,
        /// and otherwise true only if some associated canister has LocalData that reports
        /// SaveNeeded. Any exception, including one from a null casted parent reaching Where, is
        /// logged and yields false.
        /// </summary>
        private bool SaveNeeded()
        {
            bool save = false;
            try
            {
                var list = _CastedParent.Where((item) => item.Association.IsAssociated);
                if (list != null && list.Count() > 0)
                {
                    // Canisters with null LocalData are skipped. For example, two associated
                    // canisters, one with null data and one whose SaveNeeded is false, give false.
                    save = list.Where((item) => item.LocalData != null && item.LocalData.SaveNeeded).Count() > 0;
                }
                else
                {
                    save = true;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);

                save = false;
            }

            return save;
        }

        #endregion

        #region TELREVEXFillUpCanisterVM Members

        #region Properties

        #region Internal properties

        /// <summary>
        /// This and the next two overrides return false, so the preset list, batch management and
        /// special commands are off for this page.
        /// </summary>
        public override bool IsPresetListViewAvailable
        {
            get { return false; }
        }

        public override bool IsBatchManagementVisible
        {
            get { return false; }
        }

        public override bool AreSpecialCommandsVisible
        {
            get { return false; }
        }


        #endregion

        #endregion

        #region Methods

        public override string CommandDescription
        {
            // The AmountToSet resource text labels the entered value as the level to set.
            get { return hSharedStringsPCL.Properties.Resources.AmountToSet; }
        }

        /// <summary>
        /// Only clamps from below: a negative amount such as -5 becomes 0, while any non-negative
        /// value, however large, is kept.
        /// </summary>
        protected override void ValidateFillAmountValue()
        {
            if (_FillAmount < 0)
            {
                _FillAmount = 0;
            }
        }

        #endregion

        #region Internal properties

        /// <summary>
        /// Reads the unit from the owner's hVirtualDispenser on each access. With no casted parent,
        /// a NullReferenceException is raised. A parent of another type makes the as cast null and
        /// fails the same way. Either exception is logged and rethrown to the caller.
        /// </summary>
        public override IUnit FillUpUnit
        {
            get
            {
                try
                {
                    if (_CastedParent != null)
                    {
                        return (_CastedParent.Parent as hVirtualDispenser).CustomizablesUnits.FillUpUnit;
                    }
                    else
                    {
                        throw new NullReferenceException();
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex); throw;
                }
            }
        }

        public override string SaveCommandText
        {
            // Shows Save once the first press has applied the amount (status SaveAvailable), and
            // Set in every other status.
            get { return ((CurrentStatus == E_TELREVEXFillUpCanisterVMStatus.SaveAvailable) ? hSharedStringsPCL.Properties.Resources.Save : hSharedStringsPCL.Properties.Resources.Set); }
        }

        public override string SummaryLabelContent
        {
            get { return ""; }
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Host page that drives one can through dispensing, optional failure handling and optional
    /// removal. Its worker sets CurrentStatus, which swaps the child page through
    /// OnCurrentStatusChanged, waits for that page, and then chooses the next status or a final
    /// Result.
    /// </summary>
    public class TELREVEXDispenseCanVM : BasePageVMAndHost<E_TELREVEXDispenseProductionPageHostVMStatus, E_TELREVEXDispenseCanVMResult, IBasePageVM, E_TELREVEXDispenseCanVMStatus>
    {
        #region Private variables

        /// <summary>
        /// Passed on to the failure and removal child pages created in OnCurrentStatusChanged.
        /// </summary>
        private SynchronizationContext _SynchronizationContext;

        #endregion

        #region Constructors

        /// <summary>
        /// Convenience overload that requires can removal after dispensing.
        /// </summary>
        public TELREVEXDispenseCanVM(SAETPCPRev1Dispenser pDispenserParent, hDispensingCan pCan, SynchronizationContext pSynchronizationContext) : this(pDispenserParent, pCan, true, pSynchronizationContext) { }

        /// <summary>
        /// When false, each removal step is skipped and the process goes straight to labelling and
        /// the result.
        /// </summary>
        private bool _RemoveCanRequired = true;
        /// <summary>
        /// Assigns the context, removal flag, dispenser and can before Start, because the worker
        /// launched by Start reads them. The process therefore begins as soon as the object is
        /// constructed.
        /// </summary>
        public TELREVEXDispenseCanVM(SAETPCPRev1Dispenser pDispenserParent, hDispensingCan pCan, bool pRemoveCanRequired, SynchronizationContext pSynchronizationContext)
        {
            _SynchronizationContext = pSynchronizationContext;
            _RemoveCanRequired = pRemoveCanRequired;
            //
            DispenserParent = pDispenserParent;
            Can = pCan;
            Start();
        }

        #endregion

        #region Public properties

        private SAETPCPRev1Dispenser _DispenserParent;
        public SAETPCPRev1Dispenser DispenserParent
        {
            get
            {
                return _DispenserParent;
            }
            set
            {
                if (_DispenserParent != value)
                {
                    _DispenserParent = value;
                    OnPropertyChanged("DispenserParent");
                }
            }
        }

        private hDispensingCan _Can;
        public hDispensingCan Can
        {
            get
            {
                return _Can;
            }
            set
            {
                if (_Can != value)
                {
                    _Can = value;
                    OnPropertyChanged("Can");
                }
            }
        }

        /// <summary>
        /// Returns a new empty list on each read, so no host status is linked to this page.
        /// </summary>
        public override IEnumerable<E_TELREVEXDispenseProductionPageHostVMStatus> RelatedStatusList
        {
            get
            {
                return new List<E_TELREVEXDispenseProductionPageHostVMStatus>();
            }
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Maps the new status to a fresh child page. Dispensing, DispenseFailed and RemoveCan each
        /// get their own view model that shares this page's can and dispenser, while None and any
        /// other status, Start included, clear CurrentViewModel. A new dispensing page then starts
        /// its dispense on the thread pool, so this handler does not wait for it.
        /// </summary>
        protected override void OnCurrentStatusChanged()
        {
            try
            {
                IBasePageVM newViewModel = null;
                switch (CurrentStatus)
                {
                    case E_TELREVEXDispenseCanVMStatus.Dispensing:
                        newViewModel = new TELREVEXDispensingVM { Parent = this, Can = Can, DispenserParent = DispenserParent };
                        break;

                    case E_TELREVEXDispenseCanVMStatus.DispenseFailed:
                        newViewModel = new TELREVEXDispenseFailedVM(_SynchronizationContext) { Parent = this, DispenserParent = DispenserParent, Can = Can };
                        break;

                    case E_TELREVEXDispenseCanVMStatus.RemoveCan:
                        newViewModel = new TELREVEXRemoveCanVM(DispenserParent, Can, _SynchronizationContext) { Parent = this };
                        break;

                    case E_TELREVEXDispenseCanVMStatus.None:
                        break;

                    default:
                        break;
                }
                CurrentViewModel = newViewModel;

                if (CurrentViewModel != null && CurrentViewModel is TELREVEXDispensingVM)
                {
                    Task.Run(async () =>
                    {
                        await (CurrentViewModel as TELREVEXDispensingVM).StartDispense();
                    });
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }


        /// <summary>
        /// Runs DoRunProcess on a thread-pool task. Only a failure to start the task is caught
        /// here; errors inside the process are logged by DoRunProcess itself.
        /// </summary>
        private void Start()
        {
            try
            {
                new Task(DoRunProcess).Start();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Runs only if the page is still in Start status when the task begins. Each pass sets
        /// Dispensing and waits, and the dispensing result then decides between removal, label
        /// printing, the failure page and a retry. Only a successful formula completion sets redo,
        /// so in every other case the loop ends after one pass. An exception is logged and ends the
        /// process without assigning a further Result.
        /// </summary>
        private void DoRunProcess()
        {
            try
            {
                if (CurrentStatus == E_TELREVEXDispenseCanVMStatus.Start)
                {
                    bool redo = true;

                    while (redo)
                    {
                        redo = false;
                        //
                        //Start dispensing operation
                        //
                        CurrentStatus = E_TELREVEXDispenseCanVMStatus.Dispensing;
                        // Blocks this worker until the dispensing page signals it has finished;
                        // the cast to TELREVEXDispensingVM below relies on CurrentViewModel still
                        // being that page, so nothing may change the status in between.
                        WaitOne();
                        // Only Ok and Failed are handled. Any other dispensing result leaves
                        // Result unassigned here and ends the loop.
                        switch ((CurrentViewModel as TELREVEXDispensingVM).Result)
                        {
                            case E_TELREVEXDispensingVMResult.Ok:
                                //
                                //Request can removing
                                //
                                if (_RemoveCanRequired)
                                {
                                    // Shows the removal page and blocks until it signals. That
                                    // page is then disposed, because it is not reused.
                                    CurrentStatus = E_TELREVEXDispenseCanVMStatus.RemoveCan;
                                    WaitOne();

                                    //
                                    //Clean allocated resources
                                    if (CurrentViewModel != null && CurrentViewModel is TELREVEXRemoveCanVM)
                                    {
                                        (CurrentViewModel as TELREVEXRemoveCanVM).Dispose();
                                    }
                                }

                                //
                                //Send print label instructions, only in PrintLabelMode.AfterDispensing
                                if (!(Can is TELREVEXPurgeDispensingCan))
                                {
                                    // Purge cans never request a label after a successful
                                    // dispense. Other cans request one through the dispenser
                                    // event, with this can as payload, only in AfterDispensing
                                    // mode.
                                    if (DispenserParent.PrintLabelMode == E_PrintLabelMode.AfterDispensing)
                                    {
                                        DispenserParent.OnPrintLabelRequired(new PrintLabelEventArgs { DispensedCan = Can });
                                    }
                                }

                                //
                                //Set return to the parent status
                                Result = E_TELREVEXDispenseCanVMResult.Proceed;
                                break;

                            // A failure first checks whether the can is already marked Removed. A
                            // removed can only gets a label in AfterDispensing mode and Result
                            // Failed, with no further pages.
                            case E_TELREVEXDispensingVMResult.Failed:
                                //
                                //Check if the can has benn removed
                                if (Can.Status != E_DispensingCanStatus.Removed)
                                {
                                    //
                                    //Check can type:
                                    // - TELREVEXPurgeDispensingCan -> purge operation, not to complete with another can
                                    // - TELREVEXDispensingCan -> normal can for mobile nozzle containing commissioning or assayed nozzle
                                    //
                                    if (Can is TELREVEXPurgeDispensingCan)
                                    {
                                        //
                                        //Request can removing
                                        //
                                        if (_RemoveCanRequired)
                                        {
                                            // A failed purge can is removed if required and
                                            // reported as Failed, without offering formula
                                            // completion or a label.
                                            CurrentStatus = E_TELREVEXDispenseCanVMStatus.RemoveCan;
                                            WaitOne();
                                        }

                                        //
                                        //Set return result and status to normal flow
                                        Result = E_TELREVEXDispenseCanVMResult.Failed;
                                    }
                                    else
                                    {
                                        // Other cans show the failure page and block until the
                                        // operator picks how to continue. Its Result is read right
                                        // after, so CurrentViewModel must still be that page.
                                        CurrentStatus = E_TELREVEXDispenseCanVMStatus.DispenseFailed;
                                        WaitOne();

                                        //
                                        //Re-evaluate the formula to complete
                                        switch ((CurrentViewModel as TELREVEXDispenseFailedVM).Result)
                                        {
                                            // The counter is incremented before the checks, so it
                                            // counts each completion attempt even when a check
                                            // then fails; for example, a counter of 0 becomes 1 on
                                            // the first retry.
                                            case E_TELREVEXDispenseFailedVMResult.DoFormulaCompletation:
                                                //
                                                //Continue to process the formula
                                                Can.CompletationCounter++;

                                                //
                                                //Re-check nozzles and cans status 
                                                if (DispenserParent.IsReadyToDispense(true) && DispenserParent.PrepareCanToDispense(Can, false, true) == E_PrepareCanToDispenseResult.Ok)
                                                {
                                                    // Both checks passed, so redo restarts the loop,
                                                    // which sets Dispensing again and creates a new
                                                    // dispensing page for the same can. Because of the
                                                    // short-circuit &&, PrepareCanToDispense runs only
                                                    // when IsReadyToDispense returned true.
                                                    redo = true;
                                                }
                                                else
                                                {
                                                    // The host gets this result when the dispenser is
                                                    // not ready or the can cannot be prepared.
                                                    Result = E_TELREVEXDispenseCanVMResult.CheckCanistersAndCompleteFormula;
                                                }
                                                break;

                                            // Skipping or completing the dispensing, like any
                                            // unlisted failure-page result, removes the can if
                                            // required, requests a label in AfterDispensing mode
                                            // and reports Failed.
                                            case E_TELREVEXDispenseFailedVMResult.JumpHalfOrCompleteDispensing:
                                            default:
                                                //
                                                //Request can removing
                                                //
                                                if (_RemoveCanRequired)
                                                {
                                                    CurrentStatus = E_TELREVEXDispenseCanVMStatus.RemoveCan;
                                                    WaitOne();
                                                }

                                                //
                                                //Send print label instructions, only in PrintLabelMode.AfterDispensing
                                                if (DispenserParent.PrintLabelMode == E_PrintLabelMode.AfterDispensing)
                                                {
                                                    DispenserParent.OnPrintLabelRequired(new PrintLabelEventArgs { DispensedCan = Can });
                                                }

                                                //
                                                //Set return result and status to normal flow
                                                Result = E_TELREVEXDispenseCanVMResult.Failed;
                                                break;
                                        }
                                    }
                                }
                                else
                                {
                                    //
                                    //Send print label instructions, only in PrintLabelMode.AfterDispensing
                                    if (DispenserParent.PrintLabelMode == E_PrintLabelMode.AfterDispensing)
                                    {
                                        DispenserParent.OnPrintLabelRequired(new PrintLabelEventArgs { DispensedCan = Can });
                                    }

                                    //
                                    //Set return result and status
                                    Result = E_TELREVEXDispenseCanVMResult.Failed;
                                }
                                break;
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
    }

    /// <summary>
    /// Popup for a cap maintenance operation. Start opens the dispenser cap, and either command
    /// closes it again, with OperationDoneCommand also calling Done on the operation. The popup
    /// reports Ok, Aborted, or Failed when opening fails.
    /// </summary>
    public class TELREVEXCapMaintenanceOperationVM : BaseCloseablePageVM<E_TELREVEXCapMaintenanceOperationVMResult>
    {
        #region Privaite varables

        /// <summary>
        /// The dispenser commands are reached through two Parent hops from this operation.
        /// </summary>
        private Dispenser.TELREVEXMaintenanceOperation _Operation;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the commands at once, and if that throws, construction fails. Start is not called
        /// here, so the cap opens only when the caller invokes Start.
        /// </summary>
        public TELREVEXCapMaintenanceOperationVM(Dispenser.TELREVEXMaintenanceOperation pOperation)
        {
            _Operation = pOperation;

            InitializeCommands();
        }

        #endregion

        #region Public properties

        public Dispenser.TELREVEXMaintenanceOperation Operation
        {
            get
            {
                return _Operation;
            }
        }

        public override string PopupTitle
        {
            get
            {
                return hSharedStringsPCL.Properties.Resources.CapMaintenance;
            }
        }

        #endregion

        #region Commands
        public ICommand OperationDoneCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Opening cap before starting maintenance operation
        /// </summary>
        public void Start()
        {
            try
            {
                //1. Open cap
                var capMaintenanceOpeningResult = _Operation.Parent.Parent.Commands.OpenCap();
                // Only Ok keeps the popup open for the operator. A network timeout also asks the
                // dispenser to show its status, and every other result fails and closes at once.
                switch (capMaintenanceOpeningResult)
                {
                    case E_DispenserOperationResult.DispenserRunningNetworkTimeoutError:
                        // The status request is guarded on its own, so a failure there is logged
                        // without skipping the Failed result and close below.
                        try
                        {
                            _Operation.Parent.Parent.OnShowStatusRequired();
                        }
                        catch (Exception ex)
                        {
                            _Log.Error("Runtime error", ex);
                        }
                        Result = E_TELREVEXCapMaintenanceOperationVMResult.Failed;
                        OnCloseRequired();
                        return;

                    case E_DispenserOperationResult.Ok:
                        //nothing to do
                        break;

                    default:
                        Result = E_TELREVEXCapMaintenanceOperationVMResult.Failed;
                        OnCloseRequired();
                        return;
                }
            }
            catch (Exception ex)
            {
                // An exception from OpenCap is logged and leaves the popup open with no Result set
                // here.
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion

        private void InitializeCommands()
        {
            try
            {
                // Unlike CancelCommand, this calls Done on the operation before closing the cap,
                // and it reports Ok.
                OperationDoneCommand = new BaseCommandRelay(() =>
                   {
                       //1. Operation done
                       _Operation.Done();

                       //2. Close cap
                       _Operation.Parent.Parent.Commands.CloseCap();

                       Result = E_TELREVEXCapMaintenanceOperationVMResult.Ok;
                       OnCloseRequired();
                   });

                // Closes the cap without calling Done on the operation and reports Aborted.
                CancelCommand = new BaseCommandRelay(() =>
                    {
                        //1. Close cap
                        _Operation.Parent.Parent.Commands.CloseCap();

                        Result = E_TELREVEXCapMaintenanceOperationVMResult.Aborted;
                        OnCloseRequired();
                    });
            }
            catch (Exception ex)
            {
                // Logs and rethrows, so the constructor calling this fails instead of leaving the
                // commands null.
                _Log.Error("Runtime error", ex);
                throw ex;
            }
        }
    }
}
