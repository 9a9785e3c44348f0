using hDispenserInterfaces;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    /// <summary>
    /// ViewModel for the basic TELREVEX dispense failed popup
    /// </summary>
    public class TELREVEXDispenseFailedVM : BasePageVMWithPopup<E_TELREVEXDispenseFailedVMResult>
    {
        #region Fields & properties
        /// <summary>
        /// The UI sync context
        /// </summary>
        private SynchronizationContext _SynchronizationContext;
        /// <summary>
        /// The dispenser parent of <see cref="Can"/>
        /// </summary>
        private hVirtualDispenser _DispenserParent;
        /// <summary>
        /// The last successfully prepared can
        /// </summary>
        private hDispensingCan _Can;
        private Action _InitializationCompletedRequiredAction;

        /// <summary>
        /// "Are", used to simulate thread blocking and unblocking
        /// </summary>
        private AutoResetEvent _PopupAre;

        /// <summary>
        /// The dispenser parent of <see cref="Can"/>
        /// </summary>
        public hVirtualDispenser DispenserParent
        {
            get { return _DispenserParent; }
            set
            {
                if (value != _DispenserParent)
                {
                    _DispenserParent = value;

                    OnPropertyChanged("DispenserParent");

                    //If the can is not available, the checking will be done when this value is set...
                    if (Can != null)
                        CheckForRefillDuringDispenseNeeded();
                }
            }
        }
        /// <summary>
        /// The last successfully prepared can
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

                    //If the dispenser parent is not available, the checking will be done when this value is set...
                    if (DispenserParent != null)
                        CheckForRefillDuringDispenseNeeded();
                }
            }
        }
        /// <summary>
        /// Action required to be executed after initialization is completed
        /// </summary>
        public Action InitializationCompletedRequiredAction
        {
            get { return _InitializationCompletedRequiredAction; }
            set
            {
                if (value != _InitializationCompletedRequiredAction)
                {
                    _InitializationCompletedRequiredAction = value;

                    OnPropertyChanged("InitializationCompletedRequiredAction");

                    // The action is invoked on every new assignment that is not null, not only
                    // once; a null assignment clears it without invoking anything.
                    if (_InitializationCompletedRequiredAction != null)
                        VMsUtilities.InvokeAction(InitializationCompletedRequiredAction);
                }
            }
        }

        /// <summary>
        /// Ignore command
        /// </summary>
        public ICommand IgnoreCommand { get; set; }
        /// <summary>
        /// Do formula completation command
        /// </summary>
        public ICommand DoFormulaCompletationCommand { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for COMPLETE TELREVEX DISPENSE FAILED popup
        /// </summary>
        /// <param name="pSynchronizationContext">The main view sync context</param>
        public TELREVEXDispenseFailedVM(SynchronizationContext pSynchronizationContext)
        {
            _SynchronizationContext = pSynchronizationContext;

            InitializeCommands();
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Initializes the commands for the TELREVEX dispense failed VM
        /// </summary>
        private void InitializeCommands()
        {
            //Simply close
            IgnoreCommand = new BaseCommandRelay
            (
                () => base.Result = E_TELREVEXDispenseFailedVMResult.Ignore,
                _SynchronizationContext
            );
            DoFormulaCompletationCommand = new BaseCommandRelay
            (
                () => base.Result = E_TELREVEXDispenseFailedVMResult.DoFormulaCompletation,
                () =>
                {
                    // Formula completion needs an amount still left to dispense and a status that
                    // none of the excluded ones matches; any exception, such as Can still being
                    // null, makes the command not executable instead of failing.
                    bool myIsExecutable = false;

                    try
                    {
                        myIsExecutable =
                            Can.TotalAmount.RemainingToDispenseAmount.Amount > 0 //Formula still uncomplete
                            &&
                            Can.Status != E_DispensingCanStatus.WaitingRFIDAssociation //Cannot do formula completation
                            &&
                            Can.Status != E_DispensingCanStatus.Repositioning //Cannot do formula completation
                            &&
                            Can.Status != E_DispensingCanStatus.ReadyForDispensing //Already ready for dispensing
                            &&
                            Can.Status != E_DispensingCanStatus.DispensingInProgress //Dispensing
                            &&
                            Can.Status != E_DispensingCanStatus.Completed //Dispensing
                            &&
                            Can.Status != E_DispensingCanStatus.Canceled //Dispensing
                            &&
                            Can.Status != E_DispensingCanStatus.Aborted;
                    }
                    catch (Exception ex)
                    {
                        myIsExecutable = false;

                        _Log.Error("Runtime error", ex);
                    }

                    return myIsExecutable;
                },
                _SynchronizationContext
            );
        }

        /// <summary>
        /// Given the last dispensed can, checks if there's a need to go to refill/clean canisters
        /// </summary>
        private async Task CheckForRefillDuringDispenseNeeded()
        {
            try
            {
                #region Checking for refill during dispense reservations
                if (Can != null && DispenserParent != null)
                {
                    foreach (IDispensingCanItem myDispItem in Can)
                    {
                        if (myDispItem.RefillAfterNextDispenseNeeded)
                        {
                            // Only canisters holding at least one fill-up-during-dispense
                            // reservation for this can item; each one gets its own popup, in the
                            // order of DispenserParent.Canisters.
                            foreach (ICanister item in DispenserParent.Canisters.Where(item => item.LocalData.GetFillUpDuringDispenseReservations(myDispItem).Count() > 0))
                            {
                                // Only the first reservation of a canister is shown; further
                                // reservations for the same item open no popup here.
                                ICanisterFillUpDuringDispenseReservation myReservation = item.LocalData.GetFillUpDuringDispenseReservations(myDispItem).FirstOrDefault();

                                if (myReservation != null)
                                {
                                    // Set before every popup, but cleared only once, in the
                                    // finally below, after all popups are closed or an error stops
                                    // the loops.
                                    IsPopupVisible = true;
                                    await ShowFillUpPopupAsync(item, myReservation);
                                }
                            }
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
            finally
            {
                // Runs even if nothing needed a refill, so the popup area ends hidden in every
                // case.
                IsPopupVisible = false;
            }
        }

        private async Task ShowFillUpPopupAsync(ICanister pCanister, ICanisterFillUpDuringDispenseReservation pReservation)
        {
            try
            {
                // Yield first so the caller (a property setter that does not await) gets control
                // back before the popup is built; the blocking wait then runs on a pool thread,
                // not the UI thread.
                await Task.Yield();

                await Task.Run(() =>
                {
                    // A fresh event for each popup; it starts unsignalled, so the wait below only
                    // ends on a close request for this popup.
                    _PopupAre = new AutoResetEvent(false);

                    //Create the fill up canister popup.
                    if (DispenserParent is Dispenser.XFDispenser)
                    {
                        PopupViewModel = new XFFillUpCanisterVM(_SynchronizationContext, Can, pReservation) { Owner = pCanister, };
                        (PopupViewModel as XFFillUpCanisterVM).CloseRequired += Popup_CloseRequired;
                    }
                    else
                    {
                        PopupViewModel = new TELREVEXFillUpCanisterVM(_SynchronizationContext) { Owner = pCanister, };
                        (PopupViewModel as TELREVEXFillUpCanisterVM).CloseRequired += Popup_CloseRequired;
                    }

                    //Block
                    _PopupAre.WaitOne();
                });
            }
            finally
            {
                // Cleared even when the popup fails, so a late close request finds null and does
                // not signal an event nobody waits on.
                _PopupAre = null;
            }
        }

        /// <summary>
        /// Reacts to a popup close request
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The event arg</param>
        private void Popup_CloseRequired(object sender, EventArgs e)
        {
            try
            {
                // The popup is released and unsubscribed before the waiting thread is let go, so
                // the next refill popup never shares PopupViewModel with this one.
                DisposePopup();

                // Null after ShowFillUpPopupAsync has finished, so a repeated close request only
                // disposes.
                if (_PopupAre != null)
                    _PopupAre.Set();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Disposes the popup view model
        /// </summary>
        private void DisposePopup()
        {
            try
            {
                if (PopupViewModel != null)
                {
                    // Unsubscribes according to the concrete popup type, matching the two types
                    // ShowFillUpPopupAsync may create; any other popup is only cleared.
                    if (PopupViewModel is TELREVEXFillUpCanisterVM)
                        (PopupViewModel as TELREVEXFillUpCanisterVM).CloseRequired -= Popup_CloseRequired;
                    else if (PopupViewModel is XFFillUpCanisterVM)
                        (PopupViewModel as XFFillUpCanisterVM).CloseRequired -= Popup_CloseRequired;
                }

                PopupViewModel = null;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion
    }
}
