/*
 * Runs a gravimetric calibration for one speed of a dispenser circuit as a chain of child steps,
 * each shown through the host's CurrentViewModel. Start runs DoRunProcess on a background Task.
 * DoRunProcess sets CurrentStatus for each step, calls WaitOne, and then reads the Result of the
 * child view model that OnCurrentStatusChanged created for that status. The steps are an optional
 * can emptying, a canister refill loop and the dispense, whose detected tail is saved on success.
 * The outcome goes into Result and the log, and any dispense outcome is also added to the
 * dispenser's current calibration session.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using  hDispenserInterfaces;
using syriRo.Dispenser;

namespace syriRo.ViewModels
{
    public class TELREVEXGravimetricSpeedCalibrationVM : BasePageVMAndHostWithPopup<E_TELREVEXCalibrationProcessStatus, E_TELREVEXGravimetricSpeedCalibrationVMResult, IBasePageVM, E_TELREVEXGravimetricSpeedCalibrationVMStatus>
    {
        #region Fields
        private SAETPCPRev1Dispenser _DispenserParent;
        private TELREVEXCalibrationOptions _Options;
        private TELREVEXGravimetricSpeedInfo _SpeedToCalibrate;
        /// <summary>
        /// Handed to each child step view model this class creates.
        /// </summary>
        private SynchronizationContext _SynchronizationContext;
        /// <summary>
        /// Created empty by Initialize and exposed read-only through CalibrationResult.
        /// </summary>
        private TELREVEXBaseCalibrationResult _CalibrationResult;
        #endregion

        #region Constructors
        /// <summary>
        /// Initialize runs after all fields are set; an exception it throws makes construction
        /// fail.
        /// </summary>
        public TELREVEXGravimetricSpeedCalibrationVM(TELREVEXGravimetricSpeedInfo pSpeedToCalibrate, SAETPCPRev1Dispenser pDispenserParent, TELREVEXCalibrationOptions pCalibrationOptions, SynchronizationContext pSynchronizationContext)
        {
            _DispenserParent = pDispenserParent;
            _Options = pCalibrationOptions;
            _SpeedToCalibrate = pSpeedToCalibrate;
            _SynchronizationContext = pSynchronizationContext;
            Initialize();
        }
        
        #endregion
        #region Properties
        public TELREVEXBaseCalibrationResult CalibrationResult
        {
            get { return _CalibrationResult; }
        }

        /// <summary>
        /// Example: CalibrationAmountG 12.34567 with MaxDigits 2 gives "12.35", shown after the
        /// localized label with a " g" suffix. The formatting uses the current culture. Any error
        /// is logged and yields an empty string.
        /// </summary>
        public string Title
        {
            get
            {
                string lString = "";

                try
                {
                    int lDigits = 3;
                    try
                    {
                        // If the unit chain is missing or Blocks is empty, the exception is
                        // ignored and the default of 3 digits is kept.
                        lDigits = _DispenserParent.BaseUnits.GramsUnit.Blocks[0].MaxDigits;
                    }
                    catch
                    {

                    }
                    String lS = Math.Round(_SpeedToCalibrate.CalibrationAmountG, lDigits).ToString();
                    lString = String.Format("{0}: {1} g", hSharedStringsPCL.Properties.Resources.GravimetricCalibration, lS);
                }
                catch (Exception lEx)
                {
                    _Log.Error("Runtime error", lEx);
                }
                return lString;
            }
        }
        #endregion

        #region Operations
        /// <summary>
        /// Returns at once. This catch only covers creating and starting the Task; exceptions
        /// rethrown by DoRunProcess end up in the Task object instead.
        /// </summary>
        public void Start()
        {
            try
            {
                new Task(DoRunProcess).Start();
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
            }
        }
        void Initialize()
        {
            try
            {
                _CalibrationResult = new TELREVEXBaseCalibrationResult();
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
                throw;
            }
        }
        private void DoRunProcess()
        {
            try
            {
                 #region Log_Start
                _Log.InfoFormat("Circuit {0}: Gravimetric {1} speed calibration start ({2} ml)",
                    (_Options.CircuitParent.Settings.Index + 1),
                    _SpeedToCalibrate.Description.ToLower(),
                    _SpeedToCalibrate.CalibrationAmountMl);
                
                #endregion // Log_Start

                // The whole process runs only when the status is ContainerLoaded at the start.
                // Otherwise it returns without setting Result or writing the exit log.
                if (CurrentStatus == E_TELREVEXGravimetricSpeedCalibrationVMStatus.ContainerLoaded)
                {
                    #region EmptyCanRequired
                    Boolean lResult = false;
                    E_TELREVEXGravimetricSpeedCalibrationVMResult lExitStatus = E_TELREVEXGravimetricSpeedCalibrationVMResult.Completed;
                    // The same millilitre amount drives the can-capacity check, the refill check
                    // and the log.
                    double lCalibrationErogationMachineNotComprehensiveMl = _SpeedToCalibrate.CalibrationAmountMl;
                    if (IsEmptyCanRequired(lCalibrationErogationMachineNotComprehensiveMl))
                    {
                        CurrentStatus = E_TELREVEXGravimetricSpeedCalibrationVMStatus.EmptyCanRequired;
                        WaitOne();
                        // Any answer other than Cancel counts as success. The cast relies on
                        // CurrentViewModel still being the empty-can step built for
                        // EmptyCanRequired.
                        lResult = (((TELREVEXCalibrationEmptyCanCheckingCanisterRefillVM)CurrentViewModel).Result == E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMResult.Cancel) == false;
                        if (lResult == false)
                        {
                            lExitStatus = E_TELREVEXGravimetricSpeedCalibrationVMResult.EmptyCanFailed;
                        }
                    }
                    else
                    {
                        lResult = true;
                    }
                    #endregion // EmptyCanRequired

                    if (lResult)
                    {
                        Boolean lExit = true;
                        // The loop keeps going while lExit is true. Each pass asks for a refill,
                        // runs the refill step, and then checks again. It ends when the canister
                        // can dispense the amount or the user declines.
                        while (lExit)
                        {
                            #region RefillCanister
                            if (IsRefillRequired(lCalibrationErogationMachineNotComprehensiveMl))
                            {
                                #region RefillCanisterRequest
                                CurrentStatus = E_TELREVEXGravimetricSpeedCalibrationVMStatus.RefillCanisterRequest;

                                WaitOne();

                                // Only Proceed continues with the refill; any other answer ends
                                // the process with RefillCanisterFailed.
                                if (((TELREVEXCalibrationFillCanisterRequiredVM)CurrentViewModel).Result == E_TELREVEXCalibrationFillCanisterRequiredVMResult.Proceed)
                                #endregion // RefillCanisterRequest
                                {
                                    #region Empty
                                    #region RefillCanisterOperation
                                    CurrentStatus = E_TELREVEXGravimetricSpeedCalibrationVMStatus.RefillCanisterOperation;

                                    WaitOne();
                                    #endregion // RefillCanisterOperation
                                    #endregion // Empty
                                }
                                else
                                {
                                    lExit = false;
                                    lResult = false;
                                    lExitStatus = E_TELREVEXGravimetricSpeedCalibrationVMResult.RefillCanisterFailed;
                                }
                            }
                            else
                            {
                                lExit = false;
                                lResult = true;
                            }
                            #endregion // RefillCanister
                        }
                        if (lResult)
                        {
                            #region Dispense
                            CurrentStatus = E_TELREVEXGravimetricSpeedCalibrationVMStatus.Dispense;

                            WaitOne();

                            TELREVEXGravimetricSpeedCalibrationDispenseStepVM lVM = CurrentViewModel as TELREVEXGravimetricSpeedCalibrationDispenseStepVM;

                            // Outcomes not listed here leave lExitStatus unchanged; at this point
                            // it still holds Completed from its initial value.
                            switch (lVM.Result)
                            {
                                case E_TELREVEXGravimetricSpeedCalibrationDispenseStepVMResult.Ok:
                                    {
                                        lExitStatus = E_TELREVEXGravimetricSpeedCalibrationVMResult.Completed;

                                        // Only an Ok outcome writes the tail and the timestamp.
                                        // Saving goes through the grandparent, and is skipped when
                                        // either parent is null.
                                        _SpeedToCalibrate.TailG = lVM.DetectedTailG;
                                        _SpeedToCalibrate.LastCalibrationDateTime = DateTime.Now;
                                        _SpeedToCalibrate.Parent?.Parent?.Save();
                                    }
                                    break;
                                case E_TELREVEXGravimetricSpeedCalibrationDispenseStepVMResult.ScaleConnectionError:
                                    lExitStatus = E_TELREVEXGravimetricSpeedCalibrationVMResult.ScaleConnectionError;
                                    break;
                                case E_TELREVEXGravimetricSpeedCalibrationDispenseStepVMResult.ScaleTareError:
                                    lExitStatus = E_TELREVEXGravimetricSpeedCalibrationVMResult.ScaleTareError;
                                    break;
                                case E_TELREVEXGravimetricSpeedCalibrationDispenseStepVMResult.DispenseFailed:
                                    lExitStatus = E_TELREVEXGravimetricSpeedCalibrationVMResult.DispenseFailed;
                                    break;
                                default:
                                    break;
                            }
                            // One session item is added for every dispense outcome, but none when
                            // emptying the can or refilling fails. Operation is
                            // CalibrationPerformed only when the exit status is Completed. The
                            // name combines the localized label, the speed description and the
                            // localized exit-status text.
                            _DispenserParent.CalibrationSessions.AddExecutedOperationInCurrentSession(
                                new CalibrationSessionItem()
                                {
                                    InvolvedCircuitIndex = _SpeedToCalibrate.Parent.Parent.Parent.Settings.PumpIndex,
                                    InvolvedElement = E_CalibrationSessionInvolvedElement.GravimetricCalibration,
                                    InvolvedElementSpecificName = String.Format("{0} {1} ({2})", hSharedStringsPCL.Properties.Resources.GravimetricCalibration, _SpeedToCalibrate.Description.ToLower(), hSharedStringsPCL.SharedString.GetString(lExitStatus.ToString())),
                                    Operation = (lExitStatus == E_TELREVEXGravimetricSpeedCalibrationVMResult.Completed) ? E_CalibrationSessionExecutedOperation.CalibrationPerformed : E_CalibrationSessionExecutedOperation.CalibrationFailed
                                });

                            #endregion // Dispense
                        }
                    }
                    #region Log_Exit
                    _Log.InfoFormat("Circuit {0}: Gravimetric {1} speed calibration terminated (result = {2})",
                        (_Options.CircuitParent.Settings.Index + 1),
                        _SpeedToCalibrate.Description.ToLower(),
                        lExitStatus);
                    #endregion // Log_Exit

                    // Result is set only after the exit log has been written, so a failure while
                    // logging leaves Result unset.
                    Result = lExitStatus;
                }
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
                // The exception is rethrown into the Task that runs this method, where Start
                // cannot observe it.
                throw;
            }
        }
        
        /// <summary>
        /// Adds a CanManagementPerc margin, then tests the running total against CanCapacity *
        /// 1000. Example: 100 ml with 10% gives 110; with DispensedMl 900 and CanCapacity 1, 1010
        /// &gt;= 1000 returns true. Any error returns false, so no emptying is requested.
        /// </summary>
        private Boolean IsEmptyCanRequired(double pNextDispenseReqMl)
        {
            Boolean lResult = false;

            try
            {
                pNextDispenseReqMl += pNextDispenseReqMl * _Options.CircuitParent.VolumetricCalibrationParameters.CanManagementPerc / 100d;
                if (_Options.DispensedMl + pNextDispenseReqMl >= (_Options.CanCapacity * 1000))
                    lResult = true;
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
                lResult = false;
            }
            return lResult;
        }

        /// <summary>
        /// True when the canister's local data reports that it cannot dispense the amount. Any
        /// error returns false, which also ends the refill loop.
        /// </summary>
        private Boolean IsRefillRequired(double pNextDispenseReqMl)
        {
            Boolean lResult = false;

            try
            {
                lResult =  _Options.CircuitParent.ParentCanister.LocalData.CanDispense(pNextDispenseReqMl) == false;
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
                lResult = false;
            }
            return lResult;
        }

        #region AbstractDispenser.IRelatedStatusMarkup
        /// <summary>
        /// Each call returns a new, empty list.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<E_TELREVEXCalibrationProcessStatus> RelatedStatusList
        {
            get { return new System.Collections.Generic.List<E_TELREVEXCalibrationProcessStatus>(); }
        }
        #endregion // AbstractDispenser.IRelatedStatusMarkup
        #region BasePageVMAndHostWithPopup
        /// <summary>
        /// Builds a new child view model for the four step statuses, each with this object as
        /// Parent. Any other status sets CurrentViewModel to null. Errors are logged and not
        /// rethrown, so DoRunProcess is not told about them.
        /// </summary>
        protected override void OnCurrentStatusChanged()
        {
            try
            {
                IBasePageVM lViewModel = null;
                switch (CurrentStatus)
                {
                    case E_TELREVEXGravimetricSpeedCalibrationVMStatus.EmptyCanRequired:
                        lViewModel = new TELREVEXCalibrationEmptyCanCheckingCanisterRefillVM(_Options) { Parent = this };
                        break;
                    case E_TELREVEXGravimetricSpeedCalibrationVMStatus.RefillCanisterRequest:
                        lViewModel = new TELREVEXCalibrationFillCanisterRequiredVM(_Options.CircuitParent.ParentCanister.Association, _SynchronizationContext) { Parent = this };
                        break;
                    case E_TELREVEXGravimetricSpeedCalibrationVMStatus.RefillCanisterOperation:
                        lViewModel = new TELREVEXFillUpCanisterVM(_SynchronizationContext) { Owner = _Options.CircuitParent.ParentCanister, Parent = this };
                        break;
                    case E_TELREVEXGravimetricSpeedCalibrationVMStatus.Dispense:
                        lViewModel = new TELREVEXGravimetricSpeedCalibrationDispenseStepVM(_DispenserParent, _Options.CircuitParent, _SpeedToCalibrate, _SynchronizationContext) { Parent = this };
                        break;
                    default:
                        break;
                }
                CurrentViewModel = lViewModel;
                if (CurrentViewModel != null)
                {
                    // Only tare and dispense step types are started here; the other step view
                    // models are installed without a Start call.
                    if (CurrentViewModel is TELREVEXCalibrationTareStepVM)
                    {
                        (CurrentViewModel as TELREVEXCalibrationTareStepVM).Start();
                    }
                    else if (CurrentViewModel is TELREVEXGravimetricSpeedCalibrationDispenseStepVM)
                    {
                        (CurrentViewModel as TELREVEXGravimetricSpeedCalibrationDispenseStepVM).Start();
                    }
                }
            }
            catch (Exception lEx)
            {

                _Log.Error("Runtime error", lEx);
            }
        }



        #endregion
        #endregion
    }
}
