/*
 * Runs one circuit's calibration as a chain of operator and machine steps on a background task.
 * DoRunProcess checks the needed volume against the can and the canister, secures a scale, purges
 * or places a can, runs the drop, threshold and gravimetric speed calibrations, has the can
 * removed and shows the outcome. Each step starts when CurrentStatus is assigned:
 * OnCurrentStatusChanged builds the matching child view model, and the worker blocks in WaitOne
 * until the step ends, then reads that child's Result. The purge step runs as a popup instead, and
 * its Terminated event reaches ClosePopup, which stores the purge outcome before releasing the
 * worker.
 */
using hDefaultScalePCL;
using hDispenserInterfaces;
using velveVex;
using hTELREVEXConnectionHelper;
using hUnitConverter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace syriRo.ViewModels
{
    /// <summary>
    /// CurrentStatus, CurrentViewModel, PopupViewModel, IsPopupVisible, Result, WaitOne,
    /// WaitingARE, OnCloseRequired and _Log are not declared in this class and come from the base.
    /// Result receives the E_TELREVEXCalibrationProcessVMResult that DoRunProcess assigns just
    /// before the ShowResult step.
    /// </summary>
    public class TELREVEXCalibrationProcessVM :
        BaseCloseablePageVMAndHostWithPopup<E_TELREVEXCalibrationProcessStatus, E_TELREVEXCalibrationProcessVMResult, IBasePageVM, E_TELREVEXCalibrationProcessStatus>
    {
        #region DataMembers Declarations
        /// <summary>
        /// Dispenser whose scale drivers, feature flags, dispenser mode and calibration session log
        /// are read and changed during the run. It is also handed to the purge host and to the
        /// place-can, calibration and remove-can view models.
        /// </summary>
        private Dispenser.SAETPCPRev1Dispenser _DispenserParent;

        /// <summary>
        /// Handed unchanged to the child view models and the purge host; this class never posts
        /// anything to it itself.
        /// </summary>
        private System.Threading.SynchronizationContext _SynchronizationContext;

        /// <summary>
        /// Can for the current session: a purge can built for the InitialPurge step, or a one-item
        /// can built for InsertCan. The RemoveCan step reuses this same instance, and one of those
        /// two steps always runs before RemoveCan can be reached.
        /// </summary>
        private hDispensingCan _UsedCan;

        /// <summary>
        /// Chosen by the per-threshold loop in DoRunProcess and read by OnCurrentStatusChanged when
        /// it builds the fast or advanced threshold view model, so it has to be assigned before the
        /// status changes.
        /// </summary>
        private Dispenser.TELREVEXVolumetricCalibrationThreshold _NextVolumetricThresholdToCalibrate;

        /// <summary>
        /// Holds MaxSpeed first and then MinSpeed. It must be set before
        /// GravimetricSpeedsCalibration is assigned, because OnCurrentStatusChanged passes it to
        /// the new speed calibration view model.
        /// </summary>
        private Dispenser.TELREVEXGravimetricSpeedInfo _NextGravimetricSpeedToCalibrate;

        /// <summary>
        /// Holds the calibration request and its working data: which phases are required, the can
        /// capacity, the circuit, its calibration data and the dispensed total. The constructor
        /// stores it without a null check, and DoRunProcess dereferences it unconditionally.
        /// </summary>
        private Dispenser.TELREVEXCalibrationOptions _Options;

        /// <summary>
        /// Written by ClosePopup and true only when the purge can ended with status Processed.
        /// DoRunProcess reads it right after the InitialPurge WaitOne returns.
        /// </summary>
        private bool _InitialPurgeResult;

        /// <summary>
        /// Last status reached by the purge host. When it equals PlaceCan after a failed purge,
        /// DoRunProcess also skips the remove-can step.
        /// </summary>
        private E_TELREVEXDispenseProductionPageHostVMStatus _InitialPurgeVMLastProcessedStatus;

        /// <summary>
        /// Each phase result starts at its enum's default value and keeps it when that phase is
        /// skipped. All four results are passed to TELREVEXShowCalibrationResultVM.
        /// </summary>
        private E_TELREVEXVolumetricDropsCalibrationVMResult _DropCalibrationResult = new E_TELREVEXVolumetricDropsCalibrationVMResult();

        /// <summary>
        /// Holds the result of the most recent threshold run, global or per threshold. Its
        /// localized text is also embedded in the session log entries.
        /// </summary>
        private E_TELREVEXVolumetricThresholdCalibrationVMResult _ThresholdsCalibrationResult = new E_TELREVEXVolumetricThresholdCalibrationVMResult();

        /// <summary>
        /// Results for the low speed (MinSpeed) and high speed (MaxSpeed) runs are stored
        /// separately in this field and the next one.
        /// </summary>
        private E_TELREVEXGravimetricSpeedCalibrationVMResult _GravimetricMinSpeedCalibrationResult = new E_TELREVEXGravimetricSpeedCalibrationVMResult();

        private E_TELREVEXGravimetricSpeedCalibrationVMResult _GravimetricMaxSpeedCalibrationResult = new E_TELREVEXGravimetricSpeedCalibrationVMResult();
        #endregion DataMembers Declarations

        #region Constructor
        /// <summary>
        /// Only stores its arguments; nothing runs until Start is called.
        /// </summary>
        public TELREVEXCalibrationProcessVM(Dispenser.SAETPCPRev1Dispenser pDispenserParent, Dispenser.TELREVEXCalibrationOptions pCalibrationOptions, System.Threading.SynchronizationContext pSynchronizationContext)
        {
            _DispenserParent = pDispenserParent;
            _Options = pCalibrationOptions;
            _SynchronizationContext = pSynchronizationContext;
        }
        #endregion Constructor

        #region Properties
        public Dispenser.TELREVEXCalibrationOptions Options
        {
            get { return _Options; }
        }

        /// <summary>
        /// Falls back to the generic calibration string. When a circuit is set, it becomes the
        /// Circuit resource plus a space and the display name, so a circuit named B2 gives the
        /// Circuit text followed by " B2".
        /// </summary>
        public string Title
        {
            get
            {
                string tmpTitle = hSharedStringsPCL.Properties.Resources.Calibration;

                // The ?. operator also covers a null _Options, which would otherwise throw on the
                // next line.
                if (_Options?.CircuitParent != null)
                {
                    tmpTitle = hSharedStringsPCL.Properties.Resources.Circuit + " " + _Options.CircuitParent.Settings.DisplayName;
                }

                return tmpTitle;
            }
        }
        #endregion Properties

        #region Event Handlers
        /// <summary>
        /// Reached through _Popup_CloseRequired when the purge host raises Terminated. It hides the
        /// popup, detaches the handler so the host cannot call back again, copies the purge outcome
        /// into fields, then releases the worker waiting in the InitialPurge step.
        /// </summary>
        private void ClosePopup()
        {
            try
            {
                IsPopupVisible = false;

                if (PopupViewModel is TELREVEXDispenseProductionPageHostVM)
                {
                    TELREVEXDispenseProductionPageHostVM tmpPopupVM = PopupViewModel as TELREVEXDispenseProductionPageHostVM;

                    tmpPopupVM.Terminated -= this._Popup_CloseRequired;

                    // This field and _InitialPurgeVMLastProcessedStatus must be written before
                    // WaitingARE.Set below, because DoRunProcess reads both as soon as it wakes.
                    _InitialPurgeResult = tmpPopupVM.CurrentDispensingCan.Status == E_DispensingCanStatus.Processed;

                    _InitialPurgeVMLastProcessedStatus = tmpPopupVM.LastProcessedStatus;

                    // Reports the purge can's dispensed millilitres to the options using the
                    // Update operation. The ?. chain passes null when any link in it is missing.
                    _Options.UpdateTotalDispensedMl(Dispenser.E_DispensedMlOperation.Update, tmpPopupVM.CurrentDispensingCan?.TotalAmount?.DispensedAmount?.Ml);
                }

                // Releases the WaitOne call in DoRunProcess; without it the worker would stay
                // blocked in the InitialPurge step.
                WaitingARE.Set();

                PopupViewModel = null;
            }
            catch (Exception ex)
            {
                // Exceptions end here and are only logged; nothing is rethrown to the popup that
                // raised the event.
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion Event Handlers

        #region Privates/Protected Methods
        /// <summary>
        /// Body of the task started by Start. It blocks at each WaitOne while the current step's
        /// page or popup runs. It builds tmpProcessResult, which starts as Completed and is
        /// replaced by the first failing phase, and writes it to Result before the ShowResult step.
        /// </summary>
        private void DoRunProcess()
        {
            // The feature flag is saved here, forced off for the whole run and restored in the
            // finally block, so it returns to its earlier value even when the run throws.
            bool tmpSavedUseScaleForVolumetricDispensingFeature = _DispenserParent.CastedDispenserFeatures.UseScaleForVolumetricDispensing;
            
            // Set when the dispense scale is borrowed as the calibration scale, so that the
            // borrowed reference can be cleared again near the end.
            bool tmpQuietlyAccessCalibrationScale = false;

            // True only when this run itself connected the calibration scale. The later Disconnect
            // call is limited to that case.
            bool tmpCalibrationScaleConnected = false;

            _DispenserParent.CastedDispenserFeatures.UseScaleForVolumetricDispensing = false;
            
            try
            {
                // Settings.Index is zero-based, so Index 0 is logged as circuit 1.
                _Log.InfoFormat("Circuit {0}: calibration started", _Options.CircuitParent.Settings.Index + 1);

                // Only a run that starts in FirstStatus does any work. From any other status the
                // method logs the start line, restores the feature flag and returns without
                // setting Result.
                if (CurrentStatus == E_TELREVEXCalibrationProcessStatus.FirstStatus)
                {
                    LogCalibrationStartedOnMainLog();

                    // Every later phase is skipped once tmpContinue is false, so the first failure
                    // code assigned here is the one reported.
                    E_TELREVEXCalibrationProcessVMResult tmpProcessResult = E_TELREVEXCalibrationProcessVMResult.Completed;

                    // tmpContinue gates each following phase. tmpContinueRemoveCan is cleared only
                    // when no can was placed, so the remove-can step still runs after most
                    // calibration failures.
                    bool tmpContinue = true;

                    bool tmpContinueRemoveCan = true;

                    #region Check can vs circuit capacity
                    // Filled here only in per-threshold mode; the threshold loop further down
                    // reassigns it on every pass.
                    IEnumerable<Dispenser.TELREVEXVolumetricCalibrationThreshold> tmpSelectedVolumetricCalibrationThresholds = null;

                    // Only phases that dispense a measured amount are checked. The largest single
                    // amount among the required phases is multiplied by the repetition count taken
                    // from the volumetric amount, and that product must fit both the can and the
                    // canister.
                    if (_Options.VolumetricThresholdsCalibrationRequired ||
                        _Options.GravimetricLowSpeedCalibrationRequired ||
                        _Options.GravimetricHighSpeedCalibrationRequired
                        )
                    {
                        double tmpUsedAmountInMl = 0;

                        // Stays 1 when volumetric thresholds are not calibrated, so gravimetric
                        // amounts are then counted once.
                        int tmpNumberOfStepsToConsiderInCheck = 1;

                        if (_Options.VolumetricThresholdsCalibrationRequired)
                        {
                            if (_Options.IsGlobalModeRequired)
                            {
                                // Global mode dispenses one fixed amount, GlobalFastCalibrationMl.
                                tmpUsedAmountInMl = _Options.CalibrationData.VolumetricThresholds.GlobalFastCalibrationMl;
                            }
                            else
                            {
                                // Selected thresholds sorted largest first; the largest amount
                                // drives the check.
                                tmpSelectedVolumetricCalibrationThresholds = _Options.CalibrationData.VolumetricThresholds.Where(item => item.Options.Selected).OrderByDescending(item2 => item2.Ml);

                                tmpUsedAmountInMl = tmpSelectedVolumetricCalibrationThresholds.Max(item => item.Ml);
                            }

                            // The repetition count comes from the volumetric amount alone, but it
                            // multiplies whichever amount turns out largest after the gravimetric
                            // amounts are compared below.
                            tmpNumberOfStepsToConsiderInCheck = _Options.CircuitParent.VolumetricCalibrationParameters.MultipleStepParameters.GetRepetitionsNumberFromMl(tmpUsedAmountInMl);
                        }

                        if (_Options.GravimetricLowSpeedCalibrationRequired)
                        {
                            // Math.Max keeps the larger of the volumetric and gravimetric amounts,
                            // here and for MaxSpeed below.
                            tmpUsedAmountInMl = Math.Max(tmpUsedAmountInMl, _Options.CalibrationData.GravimetricCalibration.MinSpeed.CalibrationAmountMl);
                        }

                        if (_Options.GravimetricHighSpeedCalibrationRequired)
                        {
                            tmpUsedAmountInMl = Math.Max(tmpUsedAmountInMl, _Options.CalibrationData.GravimetricCalibration.MaxSpeed.CalibrationAmountMl);
                        }

                        // CanCapacity is multiplied by 1000 before it is compared with
                        // millilitres. Example: 400 ml with 3 repetitions gives 1200, and a
                        // CanCapacity of 1 gives 1000, so 1200 >= 1000 ends the run with
                        // CanSizeError. An exact match already fails here, while the canister test
                        // fails only when strictly greater.
                        if (tmpUsedAmountInMl * tmpNumberOfStepsToConsiderInCheck >= _Options.CanCapacity * 1000)
                        {
                            tmpContinue = false;

                            tmpProcessResult = E_TELREVEXCalibrationProcessVMResult.CanSizeError;
                        }
                        else if (tmpUsedAmountInMl * tmpNumberOfStepsToConsiderInCheck > _Options.CircuitParent.ParentCanister.Settings.Capacity)
                        {
                            // Reached only when the can is large enough. Example: 300 ml × 3 = 900
                            // fits a can of 1000 ml but exceeds a canister Capacity of 800, giving
                            // CanisterCapacityError. Capacity is compared directly with
                            // millilitres, without scaling.
                            tmpContinue = false;

                            tmpProcessResult = E_TELREVEXCalibrationProcessVMResult.CanisterCapacityError;
                        }
                    }
                    #endregion Check can vs circuit capacity

                    if (tmpContinue)
                    {
                        // With no dedicated calibration scale, the dispense scale driver is
                        // borrowed for this run. tmpQuietlyAccessCalibrationScale records this so
                        // the reference can be set back to null afterwards.
                        if (_DispenserParent.CalibrationScaleDrv == null &&
                            _DispenserParent.DispenseScaleDrv != null)
                        {
                            _DispenserParent.CalibrationScaleDrv = _DispenserParent.DispenseScaleDrv;

                            tmpQuietlyAccessCalibrationScale = true;
                        }

                        #region Manual calibration scale connection confirmation
                        // A connection is attempted only when volumetric calibration is required
                        // and the scale is not in UsedForDispensing mode. In that mode no Connect
                        // call is made here, and so no Disconnect call is made later.
                        if (_DispenserParent.CalibrationScaleDrv != null &&
                            _Options.VolumetricCalibrationRequired &&
                            (_DispenserParent.CalibrationScaleDrv.ScaleMode != E_ScaleMode.UsedForDispensing)
                            )
                        {
                            // Both flags take the Connect result. After a failed connect the
                            // operator may still confirm and continue, and in that case
                            // tmpCalibrationScaleConnected stays false.
                            tmpContinue = tmpCalibrationScaleConnected = _DispenserParent.CalibrationScaleDrv.Connect();

                            if (!tmpContinue)
                            {
                                CurrentStatus = E_TELREVEXCalibrationProcessStatus.ManualScaleConfirmation;

                                // Blocks until the confirmation page ends. That page is then the
                                // CurrentViewModel read below.
                                WaitOne();

                                // A true Result lets calibration go on without a connected scale;
                                // false ends the run with ScaleConnectionError.
                                if ((CurrentViewModel as TELREVEXCalibrationManualScaleConfirmationVM).Result)
                                {
                                    tmpContinue = true;
                                }
                                else
                                {
                                    tmpProcessResult = E_TELREVEXCalibrationProcessVMResult.ScaleConnectionError;
                                }
                            }
                        }
                        #endregion Manual calibration scale connection confirmation

                        if (tmpContinue)
                        {
                            #region Initial purge or insert can
                            // Either a purge, which dispenses into a can of its own, or a plain
                            // can placement opens the session. Exactly one of them runs before any
                            // calibration phase.
                            if (_Options.InitialPurgeRequired)
                            {
                                // OK - START PURGE                                                               

                                CurrentStatus = E_TELREVEXCalibrationProcessStatus.InitialPurge;

                                // Released by ClosePopup when the purge host terminates, not by a
                                // child page.
                                WaitOne();

                                #region Save initial purge result
                                tmpContinue = _InitialPurgeResult;

                                if (!tmpContinue)
                                {
                                    tmpProcessResult = E_TELREVEXCalibrationProcessVMResult.InitialPurgeFailed;

                                    // When the purge host's last processed status is PlaceCan, the
                                    // remove-can step is skipped as well.
                                    if (_InitialPurgeVMLastProcessedStatus == E_TELREVEXDispenseProductionPageHostVMStatus.PlaceCan)
                                    {
                                        tmpContinueRemoveCan = false;
                                    }
                                }
                                #endregion Save initial purge result
                            }
                            else
                            {
                                // OK - START INSERT CAN                                                               

                                CurrentStatus = E_TELREVEXCalibrationProcessStatus.InsertCan;

                                WaitOne();

                                #region Save initial can placing result
                                // The place-can view model is disposed right after its Result is
                                // read; no later step uses it.
                                TELREVEXPlaceCanVM tmpInitialCanPlacingViewModel = CurrentViewModel as TELREVEXPlaceCanVM;

                                // Any Result other than Ok is treated as a cancel.
                                tmpContinue = (tmpInitialCanPlacingViewModel.Result == E_TELREVEXPlaceCanVMResult.Ok);

                                tmpInitialCanPlacingViewModel.Dispose();

                                if (!tmpContinue)
                                {
                                    tmpProcessResult = E_TELREVEXCalibrationProcessVMResult.InsertCanCanceled;

                                    //not need to remove can, so no purge ed
                                    tmpContinueRemoveCan = false;
                                }
                                #endregion Save initial can placing result
                            }
                            #endregion Initial purge or insert can

                            if (tmpContinue)
                            {
                                // The calibration phases run with the dispenser in
                                // ImmediateClosingValveProcessesActivation mode. Stabilization is
                                // set again after the last phase, on success or failure alike, but
                                // only once this branch has been entered.
                                _DispenserParent.ChangeDispenserMode(E_DispenserMode.ImmediateClosingValveProcessesActivation);

                                #region Calibration
                                // Stays true when volumetric calibration is not required.
                                // Otherwise it takes the volumetric outcome, so a volumetric
                                // failure skips the gravimetric phase.
                                bool tmpConctinueDispenseRemoveCan = true;

                                if (_Options.VolumetricCalibrationRequired)
                                {
                                    if (_Options.VolumetricDropsCalibrationRequired)
                                    {
                                        CurrentStatus = E_TELREVEXCalibrationProcessStatus.VolumetricDropCalibration;

                                        WaitOne();

                                        TELREVEXVolumetricDropsCalibrationVM tmpDropsCalibrationVM = CurrentViewModel as TELREVEXVolumetricDropsCalibrationVM;

                                        _DropCalibrationResult = tmpDropsCalibrationVM.Result;

                                        // The drop calibration's dispensed millilitres are
                                        // reported to the options even when the drop calibration
                                        // failed.
                                        _Options.UpdateTotalDispensedMl(Dispenser.E_DispensedMlOperation.Update, tmpDropsCalibrationVM.CalibrationResult?.DispenseData?.Amount?.DispensedAmount?.Ml);

                                        if (_DropCalibrationResult != E_TELREVEXVolumetricDropsCalibrationVMResult.Completed)
                                        {
                                            tmpProcessResult = E_TELREVEXCalibrationProcessVMResult.VolumetricDropCalibrationFailed;

                                            tmpContinue = false;
                                        }
                                    }

                                    // Global mode runs one calibration at GlobalFastCalibrationMl
                                    // and yields a single factor. Otherwise each selected
                                    // threshold is calibrated in turn, starting with the largest.
                                    if (tmpContinue &&
                                        _Options.VolumetricThresholdsCalibrationRequired)
                                    {
                                        if (_Options.IsGlobalModeRequired)
                                        {
                                            CurrentStatus = E_TELREVEXCalibrationProcessStatus.GlobalVolumetricCalibration;

                                            WaitOne();

                                            TELREVEXVolumetricThresholdCalibrationVM tmpThresholdCalibrationVM = CurrentViewModel as TELREVEXVolumetricThresholdCalibrationVM;

                                            _ThresholdsCalibrationResult = tmpThresholdCalibrationVM.Result;

                                            if (_ThresholdsCalibrationResult == E_TELREVEXVolumetricThresholdCalibrationVMResult.Completed)
                                            {
                                                // A global factor in line with the theoretical
                                                // factor is saved at once. A factor outside that
                                                // range but above zero is shown to the operator, who
                                                // must confirm it. A factor of zero or below fails
                                                // the phase.
                                                bool tmpCheckGlobalFactor = _Options.CalibrationData.IsVolumetricThresholdInLineWithTheoreticalFactor(_Options.CalibrationData.VolumetricThresholds.LastDetectedGlobalFactor);

                                                bool tmpSaveGlobalFactor = false;

                                                if (tmpCheckGlobalFactor)
                                                {
                                                    tmpSaveGlobalFactor = true;
                                                }
                                                else if (_Options.CalibrationData.VolumetricThresholds.LastDetectedGlobalFactor > 0)
                                                {
                                                    // OK - START CHECK FACTOR - GLOBAL

                                                    CurrentStatus = E_TELREVEXCalibrationProcessStatus.CheckGlobalFactor;

                                                    WaitOne();

                                                    TELREVEXCalibrationCheckGlobalFactorVM tmpCheckFactorVM = CurrentViewModel as TELREVEXCalibrationCheckGlobalFactorVM;

                                                    if (tmpCheckFactorVM.Result == E_TELREVEXCalibrationCheckGlobalFactorVMResult.ConfirmGlobalFactor)
                                                    {
                                                        tmpSaveGlobalFactor = true;
                                                    }
                                                    else
                                                    {
                                                        // PROCESS CANCELLED
                                                        tmpContinue = false;

                                                        tmpProcessResult = E_TELREVEXCalibrationProcessVMResult.VolumetricThresholdsCalibrationFailed;
                                                    }
                                                }
                                                else
                                                {
                                                    // PROCESS CANCELLED
                                                    tmpContinue = false;

                                                    tmpProcessResult = E_TELREVEXCalibrationProcessVMResult.VolumetricThresholdsCalibrationFailed;
                                                }

                                                if (tmpSaveGlobalFactor)
                                                {
                                                    // The detected factor is applied and persisted only
                                                    // after it is accepted; a rejected factor is not
                                                    // applied here.
                                                    _Options.CalibrationData.VolumetricThresholds.SetGlobalFactor(_Options.CalibrationData.VolumetricThresholds.LastDetectedGlobalFactor);

                                                    _Options.CalibrationData.Save();
                                                }
                                            }
                                            else
                                            {
                                                tmpProcessResult = E_TELREVEXCalibrationProcessVMResult.VolumetricThresholdsCalibrationFailed;

                                                tmpContinue = false;
                                            }

                                            // One session entry is recorded for the global run
                                            // whatever the outcome, for example the volumetric and
                                            // global words, " - 50 ml (" and the localized child
                                            // result. Its operation follows tmpProcessResult,
                                            // which is still Completed only when the factor was
                                            // accepted.
                                            Dispenser.CalibrationSessionItem tmpNewOperation = new Dispenser.CalibrationSessionItem
                                            {
                                                InvolvedCircuitIndex = _Options.CircuitParent.Settings.PumpIndex,

                                                InvolvedElement = Dispenser.E_CalibrationSessionInvolvedElement.VolumetricCalibration,

                                                InvolvedElementSpecificName = hSharedStringsPCL.Properties.Resources.VolumetricCalibration + " " +
                                                                              hSharedStringsPCL.Properties.Resources.Global.ToLower()+ " - " +
                                                                              _Options.CalibrationData.VolumetricThresholds.GlobalFastCalibrationMl +
                                                                              " ml (" +
                                                                              hSharedStringsPCL.SharedString.GetString(_ThresholdsCalibrationResult.ToString()) +
                                                                              ")",

                                                Operation = tmpProcessResult == E_TELREVEXCalibrationProcessVMResult.Completed ? Dispenser.E_CalibrationSessionExecutedOperation.Calibrated : Dispenser.E_CalibrationSessionExecutedOperation.CalibrationFailed
                                            };

                                            _DispenserParent.CalibrationSessions.AddExecutedOperationInCurrentSession(tmpNewOperation);
                                        }
                                        else
                                        {
                                            // Snapshots of the thresholds and of the options are
                                            // taken once, before any threshold is calibrated. Undo
                                            // and failure restore and save the state captured
                                            // here.
                                            bool tmpCycle = true;

                                            System.Xml.Linq.XElement tmpCurrentOptionsXElement = _Options.CalibrationData.VolumetricThresholds.ToXElement();

                                            System.Xml.Linq.XElement tmpCurrentDispenserSpecificXElement = _Options.ToXElement();

                                            // Repeats whole passes until the operator saves, until
                                            // an undo, or until a run fails.
                                            // RepeatWrongThresholds, or any check result not
                                            // handled below, starts another pass.
                                            while (tmpCycle)
                                            {
                                                // Re-read on every pass. ToList materializes the
                                                // selection, so every ElementAt and Count call below
                                                // works on one fixed list instead of re-running the
                                                // query.
                                                tmpSelectedVolumetricCalibrationThresholds = _Options.CalibrationData.VolumetricThresholds.Where(item => item.Options.Selected).OrderByDescending(item2 => item2.Ml).ToList();

                                                if (tmpSelectedVolumetricCalibrationThresholds != null && tmpSelectedVolumetricCalibrationThresholds.Count() > 0)
                                                {
                                                    bool tmpCycleThresholds = true;

                                                    int tmpThresholdCounter = 0;

                                                    while (tmpCycleThresholds)
                                                    {
                                                        // Thresholds whose last detected factor is already
                                                        // in line with the pump type are skipped, so a
                                                        // repeated pass recalibrates only the ones that are
                                                        // still out of line.
                                                        if (!tmpSelectedVolumetricCalibrationThresholds.ElementAt(tmpThresholdCounter).IsLastDetectedFactorInLineWithPumpType)
                                                        {
                                                            if (tmpThresholdCounter > 0)
                                                            {
                                                                // Before a smaller threshold is calibrated, its
                                                                // Factor is seeded with the Factor of the next
                                                                // larger one in the list. Example with 100, 20 and 5
                                                                // ml selected and all out of line: 100 runs first,
                                                                // 20 starts from the current Factor of 100, and 5
                                                                // from that of 20.
                                                                tmpSelectedVolumetricCalibrationThresholds.ElementAt(tmpThresholdCounter).Factor = tmpSelectedVolumetricCalibrationThresholds.ElementAt(tmpThresholdCounter - 1).Factor;
                                                            }

                                                            _NextVolumetricThresholdToCalibrate = tmpSelectedVolumetricCalibrationThresholds.ElementAt(tmpThresholdCounter);

                                                            // FastMode chooses the plain threshold view model;
                                                            // otherwise the advanced one is used. Both report
                                                            // the same result type.
                                                            if (_NextVolumetricThresholdToCalibrate.Options.FastMode)
                                                            {
                                                                // DummyStatus matches no case in
                                                                // OnCurrentStatusChanged and clears
                                                                // CurrentViewModel. The next assignment is then a
                                                                // real change of status, even when two thresholds in
                                                                // a row use the same mode.
                                                                CurrentStatus = E_TELREVEXCalibrationProcessStatus.DummyStatus;

                                                                CurrentStatus = E_TELREVEXCalibrationProcessStatus.FastVolumetricSpecificThresholdCalibration;

                                                                WaitOne();

                                                                TELREVEXVolumetricThresholdCalibrationVM tmpSelectedThresholdModeVM = CurrentViewModel as TELREVEXVolumetricThresholdCalibrationVM;

                                                                _ThresholdsCalibrationResult = tmpSelectedThresholdModeVM.Result;

                                                                tmpContinue = (_ThresholdsCalibrationResult == E_TELREVEXVolumetricThresholdCalibrationVMResult.Completed);
                                                            }
                                                            else
                                                            {
                                                                CurrentStatus = E_TELREVEXCalibrationProcessStatus.DummyStatus;

                                                                CurrentStatus = E_TELREVEXCalibrationProcessStatus.AdvancedVolumetricSpecificThresholdCalibration;

                                                                WaitOne();

                                                                TELREVEXVolumetricThresholdAdvancedCalibrationVM tmpSelectedThresholdModeVM = CurrentViewModel as TELREVEXVolumetricThresholdAdvancedCalibrationVM;

                                                                _ThresholdsCalibrationResult = tmpSelectedThresholdModeVM.Result;

                                                                tmpContinue = (_ThresholdsCalibrationResult == E_TELREVEXVolumetricThresholdCalibrationVMResult.Completed);
                                                            }

                                                            // A failed run stops the inner loop at once, and
                                                            // tmpContinue stays false for the check that
                                                            // follows.
                                                            if (tmpContinue)
                                                            {
                                                                tmpThresholdCounter++;

                                                                if (tmpThresholdCounter >= tmpSelectedVolumetricCalibrationThresholds.Count())
                                                                {
                                                                    tmpCycleThresholds = false;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                tmpCycleThresholds = false;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A skipped threshold only moves the counter on;
                                                            // nothing is dispensed for it.
                                                            tmpThresholdCounter++;

                                                            if (tmpThresholdCounter >= tmpSelectedVolumetricCalibrationThresholds.Count())
                                                            {
                                                                tmpCycleThresholds = false;
                                                            }
                                                        }
                                                    }

                                                    if (tmpContinue)
                                                    {
                                                        bool tmpSaveAllFactors = false;

                                                        // When every selected threshold now has an in-line
                                                        // factor, the results are saved without asking.
                                                        // Otherwise the operator decides through the check
                                                        // page.
                                                        if (
                                                            tmpSelectedVolumetricCalibrationThresholds.All(item => item.IsLastDetectedFactorInLineWithPumpType)
                                                            )
                                                        {
                                                            tmpSaveAllFactors = true;
                                                        }
                                                        else
                                                        {
                                                            // OK - START CHECK FACTORS

                                                            CurrentStatus = E_TELREVEXCalibrationProcessStatus.CheckThresholdsFactor;

                                                            WaitOne();

                                                            TELREVEXCalibrationCheckThresholdsFactorVM tmpThresholdFactorVM = CurrentViewModel as TELREVEXCalibrationCheckThresholdsFactorVM;

                                                            switch (tmpThresholdFactorVM.Result)
                                                            {
                                                                // Restores both snapshots, saves them, records a
                                                                // cancelled entry and leaves the outer loop. This is
                                                                // the only result of the check page that fails the
                                                                // phase.
                                                                case E_TELREVEXCalibrationCheckThresholdsFactorVMResult.UndoCalibration:

                                                                    _Options.CalibrationData.VolumetricThresholds.FromXElement(tmpCurrentOptionsXElement);

                                                                    _Options.FromXElement(tmpCurrentDispenserSpecificXElement);

                                                                    _Options.CalibrationData.Save();

                                                                    _Options.Save();

                                                                    tmpContinue = false;

                                                                    tmpSaveAllFactors = false;

                                                                    tmpCycle = false;

                                                                    tmpProcessResult = E_TELREVEXCalibrationProcessVMResult.VolumetricThresholdsCalibrationFailed;

                                                                    var tmpNewOperation = new Dispenser.CalibrationSessionItem
                                                                    {
                                                                        InvolvedCircuitIndex = _Options.CircuitParent.Settings.PumpIndex,

                                                                        InvolvedElementSpecificName = hSharedStringsPCL.Properties.Resources.VolumetricCalibration + " " +
                                                                                                      hSharedStringsPCL.Properties.Resources.Thresholds.ToLower() + " (" +
                                                                                                      hSharedStringsPCL.Properties.Resources.OperationCanceled +
                                                                                                      ")",

                                                                        InvolvedElement = Dispenser.E_CalibrationSessionInvolvedElement.VolumetricCalibration,

                                                                        Operation = Dispenser.E_CalibrationSessionExecutedOperation.CalibrationFailed,
                                                                    };

                                                                    _DispenserParent.CalibrationSessions.AddExecutedOperationInCurrentSession(tmpNewOperation);

                                                                    break;

                                                                case E_TELREVEXCalibrationCheckThresholdsFactorVMResult.SaveAll:

                                                                    tmpSaveAllFactors = true;

                                                                    break;

                                                                // Thresholds that are out of line and were
                                                                // calibrated in advanced mode get back their factor
                                                                // from before calibration. The loop then runs
                                                                // another pass, which skips thresholds already in
                                                                // line.
                                                                case E_TELREVEXCalibrationCheckThresholdsFactorVMResult.RepeatWrongThresholds:

                                                                    foreach (var tmpItem in tmpSelectedVolumetricCalibrationThresholds)
                                                                    {
                                                                        if (!tmpItem.IsLastDetectedFactorInLineWithPumpType &&
                                                                            tmpItem.LastCalibrationType == Dispenser.E_VolumetricCalibrationType.ThresholdAdvancedCalibration)
                                                                        {
                                                                            tmpItem.Factor = tmpItem.FactorBeforeAdvancedCalibration;
                                                                        }
                                                                    }

                                                                    break;

                                                                // Any other result changes nothing and leaves
                                                                // tmpCycle true, so another pass follows.
                                                                default:

                                                                    break;
                                                            }
                                                        }

                                                        // Only fast-calibrated thresholds copy
                                                        // LastDetectedFactor into Factor; other types keep
                                                        // their current Factor. Every selected threshold,
                                                        // including those skipped in the last pass, gets the
                                                        // current time, gets CalibrationType set from
                                                        // LastCalibrationType and adds one session entry.
                                                        if (tmpSaveAllFactors)
                                                        {
                                                            foreach (var tmpItem in tmpSelectedVolumetricCalibrationThresholds)
                                                            {
                                                                switch (tmpItem.LastCalibrationType)
                                                                {
                                                                    case Dispenser.E_VolumetricCalibrationType.ThresholdFastCalibration:
                                                                        tmpItem.Factor = tmpItem.LastDetectedFactor;

                                                                        break;

                                                                    case Dispenser.E_VolumetricCalibrationType.NeverCalibrated:
                                                                    case Dispenser.E_VolumetricCalibrationType.GlobalFastCalibration:
                                                                    case Dispenser.E_VolumetricCalibrationType.ThresholdAdvancedCalibration:

                                                                        break;
                                                                }

                                                                tmpItem.LastCalibrationDateTime = DateTime.Now;

                                                                tmpItem.CalibrationType = tmpItem.LastCalibrationType;

                                                                // Example text for an advanced threshold of 20 ml:
                                                                // the volumetric word, " - ", the threshold word, "
                                                                // 20 ml ", the advanced word and the result in
                                                                // brackets. The result part comes from the last
                                                                // threshold run, so every entry shows the same
                                                                // result.
                                                                Dispenser.CalibrationSessionItem tmpNewOperation = new Dispenser.CalibrationSessionItem
                                                                {
                                                                    InvolvedCircuitIndex = _Options.CircuitParent.Settings.PumpIndex,

                                                                    InvolvedElement = Dispenser.E_CalibrationSessionInvolvedElement.VolumetricCalibration,

                                                                    InvolvedElementSpecificName = hSharedStringsPCL.Properties.Resources.VolumetricCalibration + " - " + 
                                                                                                  hSharedStringsPCL.Properties.Resources.Threshold.ToLower() + 
                                                                                                  " " + tmpItem.Ml + 
                                                                                                  " ml " + 
                                                                                                  (tmpItem.Options.AdvancedMode ? hSharedStringsPCL.Properties.Resources.Advanced : hSharedStringsPCL.Properties.Resources.Fast).ToLower() + 
                                                                                                  " (" +
                                                                                                  hSharedStringsPCL.SharedString.GetString(_ThresholdsCalibrationResult.ToString()) + 
                                                                                                  ")",

                                                                    Operation = Dispenser.E_CalibrationSessionExecutedOperation.Calibrated,
                                                                };

                                                            _DispenserParent.CalibrationSessions.AddExecutedOperationInCurrentSession(tmpNewOperation);
                                                            }

                                                            _Options.CalibrationData.Save();

                                                            // Saving ends the outer loop.
                                                            tmpCycle = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A failed threshold run records one failed entry,
                                                        // then restores and saves both snapshots, so factors
                                                        // seeded or changed during this phase are rolled
                                                        // back.
                                                        tmpProcessResult = E_TELREVEXCalibrationProcessVMResult.VolumetricThresholdsCalibrationFailed;

                                                        tmpCycle = false;

                                                        Dispenser.CalibrationSessionItem tmpNewOperation = new Dispenser.CalibrationSessionItem
                                                        {
                                                            InvolvedCircuitIndex = _Options.CircuitParent.Settings.PumpIndex,

                                                            InvolvedElementSpecificName = hSharedStringsPCL.Properties.Resources.VolumetricCalibration + " " +
                                                                                          hSharedStringsPCL.Properties.Resources.Thresholds.ToLower() + " (" +
                                                                                          hSharedStringsPCL.SharedString.GetString(_ThresholdsCalibrationResult.ToString()) +
                                                                                          ")",

                                                            InvolvedElement = Dispenser.E_CalibrationSessionInvolvedElement.VolumetricCalibration,

                                                            Operation = Dispenser.E_CalibrationSessionExecutedOperation.CalibrationFailed,
                                                        };

                                                        _DispenserParent.CalibrationSessions.AddExecutedOperationInCurrentSession(tmpNewOperation);

                                                        _Options.CalibrationData.VolumetricThresholds.FromXElement(tmpCurrentOptionsXElement);

                                                        _Options.FromXElement(tmpCurrentDispenserSpecificXElement);

                                                        _Options.CalibrationData.Save();

                                                        _Options.Save();
                                                    }
                                                }
                                                else
                                                {
                                                    // No threshold is selected, so the phase ends
                                                    // without calibrating anything and tmpProcessResult
                                                    // keeps its value.
                                                    tmpCycle = false;
                                                }
                                            }

                                            // Runs after every exit from the loop and covers all
                                            // thresholds, selected or not, clearing the volatile
                                            // data of the last calibration.
                                            foreach (var tmpItem in _Options.CalibrationData.VolumetricThresholds)
                                            {
                                                tmpItem.ResetLastCalibrationVolatileData();
                                            }
                                        }
                                    }

                                    // A scale connected above for calibration is disconnected
                                    // once the volumetric part ends; a failed disconnect is only
                                    // logged.
                                    if (_DispenserParent.CalibrationScaleDrv != null &&
                                        tmpCalibrationScaleConnected)
                                    {
                                        _Log.Debug("Calibration scale disconnection started");

                                        if (_DispenserParent.CalibrationScaleDrv.Disconnect())
                                        {
                                            _Log.Debug("Calibration scale disconnection OK");
                                        }
                                        else
                                        {
                                            _Log.Warn("Calibration scale disconnection failed");
                                        }
                                    }

                                    tmpConctinueDispenseRemoveCan = tmpContinue;
                                }

                                if (tmpConctinueDispenseRemoveCan && 
                                    _Options.GravimetricCalibrationRequired)
                                {
                                    // MaxSpeed is calibrated before MinSpeed. Both runs share the
                                    // GravimetricSpeedsCalibration status and take their speed
                                    // from _NextGravimetricSpeedToCalibrate.
                                    if (_Options.GravimetricHighSpeedCalibrationRequired)
                                    {
                                        // Set before the status so that OnCurrentStatusChanged
                                        // builds the view model for this speed.
                                        _NextGravimetricSpeedToCalibrate = _Options.CalibrationData.GravimetricCalibration.MaxSpeed;

                                        CurrentStatus = E_TELREVEXCalibrationProcessStatus.GravimetricSpeedsCalibration;

                                        WaitOne();

                                        _GravimetricMaxSpeedCalibrationResult = (CurrentViewModel as TELREVEXGravimetricSpeedCalibrationVM).Result;

                                        tmpContinue = (_GravimetricMaxSpeedCalibrationResult == E_TELREVEXGravimetricSpeedCalibrationVMResult.Completed);

                                        if (!tmpContinue)
                                        {
                                            // A gravimetric failure sets the result code but
                                            // leaves tmpContinueRemoveCan unchanged, so the can is
                                            // still removed.
                                            tmpProcessResult = E_TELREVEXCalibrationProcessVMResult.GravimetricSpeedCalibrationFailed;
                                        }
                                    }

                                    if (tmpContinue &&
                                        _Options.GravimetricLowSpeedCalibrationRequired)
                                    {
                                        // DummyStatus comes first because the same
                                        // GravimetricSpeedsCalibration status may already be
                                        // current from the high speed run.
                                        CurrentStatus = E_TELREVEXCalibrationProcessStatus.DummyStatus;

                                        _NextGravimetricSpeedToCalibrate = _Options.CalibrationData.GravimetricCalibration.MinSpeed;

                                        CurrentStatus = E_TELREVEXCalibrationProcessStatus.GravimetricSpeedsCalibration;

                                        WaitOne();

                                        _GravimetricMinSpeedCalibrationResult = (CurrentViewModel as TELREVEXGravimetricSpeedCalibrationVM).Result;

                                        tmpContinue = (_GravimetricMinSpeedCalibrationResult == E_TELREVEXGravimetricSpeedCalibrationVMResult.Completed);

                                        if (!tmpContinue)
                                        {
                                            tmpProcessResult = E_TELREVEXCalibrationProcessVMResult.GravimetricSpeedCalibrationFailed;
                                        }
                                    }
                                }

                                _DispenserParent.ChangeDispenserMode(E_DispenserMode.Stabilization);

                                #endregion Calibration
                            }

                            #region Operator remove can procedure
                            // Skipped only when no can was placed, that is when the can insertion
                            // was cancelled or the purge failed at PlaceCan. Capacity and scale
                            // failures never get here, because they stop before this block.
                            if (tmpContinueRemoveCan)
                            {
                                // When anything was dispensed during the run, the operator is
                                // asked about refilling the canister, and then the dispensed total
                                // is reset.
                                if (_Options.DispensedMl > 0)
                                {
                                    // OK - CHECK IF OPERATOR REFILLED CANISTER

                                    CurrentStatus = E_TELREVEXCalibrationProcessStatus.CheckIfOperatorRefillCanister;

                                    WaitOne();

                                    _Options.UpdateTotalDispensedMl(Dispenser.E_DispensedMlOperation.Reset);
                                }

                                // OK - RIMUOVI CAN AL TERMINE DELLA CALIBRAZIONE                                                            

                                CurrentStatus = E_TELREVEXCalibrationProcessStatus.RemoveCan;

                                // The remove-can page works on the _UsedCan created by the purge
                                // or insert step.
                                WaitOne();
                            }
                            #endregion Operator remove can procedure
                        }

                        // Drops the borrowed dispense scale reference, so the dispenser again has
                        // no calibration scale. This runs only when the capacity check passed.
                        if (tmpQuietlyAccessCalibrationScale)
                        {
                            _DispenserParent.CalibrationScaleDrv = null;
                        }
                    }

                    // Reached on every path that started from FirstStatus, including capacity and
                    // scale failures.
                    _Log.InfoFormat("Circuit {0}: calibration terminated (result = {1})", _Options.CircuitParent.Settings.Index + 1, tmpProcessResult);

                    LogCalibrationTerminatedOnMainLog();

                    // Result is assigned before ShowResult because OnCurrentStatusChanged passes
                    // it to the result view model.
                    Result = tmpProcessResult;

                    CurrentStatus = E_TELREVEXCalibrationProcessStatus.ShowResult;

                    // The worker waits until the result page ends, then asks the host to close
                    // this page.
                    WaitOne();

                    OnCloseRequired();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);

                // Logged and rethrown. The finally block restores the feature flag before the
                // exception leaves the task body.
                throw;
            }
            finally
            {
                _DispenserParent.CastedDispenserFeatures.UseScaleForVolumetricDispensing = tmpSavedUseScaleForVolumetricDispensingFeature;
            }
        }

        /// <summary>
        /// Writes one main log line made of MainLogEntry, Calibration, CircuitCalibrationStarted
        /// and the circuit's PumpNumber, separated by tabs, with a tab and -DEMOMODE- appended in
        /// demo mode. Failures are logged and swallowed, so the calibration is not stopped by them.
        /// </summary>
        private void LogCalibrationStartedOnMainLog()
        {
            try
            {
                string tmpMessage = "MainLogEntry\t";

                tmpMessage += "Calibration\t";

                tmpMessage += string.Format("CircuitCalibrationStarted\t{0}", _Options.CircuitParent.Settings.PumpNumber);

                tmpMessage += string.Format("{0}", _DispenserParent.ConnectionSettings.IsDemoMode ? "\t-DEMOMODE-" : "");

                _Log.Info(tmpMessage);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Same format as LogCalibrationStartedOnMainLog but with CircuitCalibrationTerminated.
        /// Both use PumpNumber, while the info lines in DoRunProcess use Index + 1.
        /// </summary>
        private void LogCalibrationTerminatedOnMainLog()
        {
            try
            {
                string tmpMessage = "MainLogEntry\t";

                tmpMessage += "Calibration\t";

                tmpMessage += string.Format("CircuitCalibrationTerminated\t{0}", _Options.CircuitParent.Settings.PumpNumber);

                tmpMessage += string.Format("{0}", _DispenserParent.ConnectionSettings.IsDemoMode ? "\t-DEMOMODE-" : "");

                _Log.Info(tmpMessage);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion Privates/Protected Methods

        #region Publics Methods
        /// <summary>
        /// Starts DoRunProcess on a new task and returns immediately. The task is not kept, so an
        /// exception rethrown by DoRunProcess is not observed here; this catch covers only failures
        /// to create or start the task.
        /// </summary>
        public void Start()
        {
            try
            {
                Task tmpTask = new Task(this.DoRunProcess);

                tmpTask.Start();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion Publics Methods

        #region BasePageViewModel Overrides
        /// <summary>
        /// Returns a new empty list on every read.
        /// </summary>
        public override IEnumerable<E_TELREVEXCalibrationProcessStatus> RelatedStatusList
        {
            get
            {
                return new List<E_TELREVEXCalibrationProcessStatus>();
            }
        }

        /// <summary>
        /// Builds the page for the new CurrentStatus, installs it as CurrentViewModel and calls
        /// Start on some page types. Statuses without a page, such as InitialPurge, DummyStatus and
        /// Undefined, leave CurrentViewModel null.
        /// </summary>
        protected override void OnCurrentStatusChanged()
        {
            try
            {
                IBasePageVM tmpNewViewModel = null;

                switch (CurrentStatus)
                {
                    case E_TELREVEXCalibrationProcessStatus.ManualScaleConfirmation:

                        // DoRunProcess reads this page's Result after WaitOne returns.
                        tmpNewViewModel = new TELREVEXCalibrationManualScaleConfirmationVM
                        {
                            Parent = this
                        };

                        break;

                    // No page is built for this status. The purge runs in a popup host over a
                    // production holding one can, whose single item is produced by the circuit's
                    // current purge settings.
                    case E_TELREVEXCalibrationProcessStatus.InitialPurge:

                        // Creo nuova can di seguito nel caso di processo di purga
                        var tmpNewCans = new hDispensingProduction();

                        _UsedCan = new Dispenser.TELREVEXPurgeDispensingCan();

                        // The as-cast yields null when the circuit's dispenser-specific settings
                        // are of another type; the member access then throws, and the catch below
                        // only logs it.
                        _UsedCan.Add((_Options.CalibrationData.Parent.Settings.DispenserSpecificSettings as Dispenser.TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.CurrentPurgeSettingsItem.GetDispensingCanItem());

                        tmpNewCans.Add(_UsedCan);

                        IsPopupVisible = true;

                        var tmpPopupVM = new TELREVEXDispenseProductionPageHostVM(_DispenserParent, tmpNewCans, false, true, _SynchronizationContext);

                        // Subscribed before Start, so a host that terminates at once still reaches
                        // ClosePopup.
                        tmpPopupVM.Terminated += this._Popup_CloseRequired;

                        PopupViewModel = tmpPopupVM;

                        tmpPopupVM.Start();

                        break;

                    case E_TELREVEXCalibrationProcessStatus.InsertCan:

                        // A single can, numbered 1 of 1, with one item requiring 0 ml, tagged with
                        // the colorant code, colorant ID and display colour of the canister's
                        // association.
                        _UsedCan = new hDispensingCan();

                        _UsedCan.Info.CurrentCan = 1;

                        _UsedCan.Info.TotalCan = 1;

                        ICanisterAssociation tmpNewAssociationItem = _Options.CircuitParent.ParentCanister.Association;

                        hDispensingCanItem tmpNewDispenseItem = new hDispensingCanItem(_UsedCan);

                        tmpNewDispenseItem.Amount.RequiredAmount.Ml = 0;

                        tmpNewDispenseItem.ComponentInfo.ColorantCode = tmpNewAssociationItem.ColorantCode;

                        tmpNewDispenseItem.ComponentInfo.ColorantID = tmpNewAssociationItem.ColorantID;

                        _UsedCan.Add(tmpNewDispenseItem);

                        _UsedCan.Info.DisplayColor_R = tmpNewAssociationItem.DisplayColor_R;

                        _UsedCan.Info.DisplayColor_G = tmpNewAssociationItem.DisplayColor_G;

                        _UsedCan.Info.DisplayColor_B = tmpNewAssociationItem.DisplayColor_B;

                        tmpNewViewModel = new TELREVEXPlaceCanVM(_DispenserParent, _UsedCan, _SynchronizationContext, false, E_TELREVEXPlaceCanVMPurpose.Calibration)
                        {
                            Parent = this
                        };

                        break;

                    case E_TELREVEXCalibrationProcessStatus.VolumetricDropCalibration:

                        tmpNewViewModel = new TELREVEXVolumetricDropsCalibrationVM(_DispenserParent, _Options, _SynchronizationContext)
                        {
                            Parent = this
                        };

                        break;

                    case E_TELREVEXCalibrationProcessStatus.GlobalVolumetricCalibration:

                        // Built with a null threshold for the global run, while the per-threshold
                        // case below passes _NextVolumetricThresholdToCalibrate.
                        tmpNewViewModel = new TELREVEXVolumetricThresholdCalibrationVM(null, _DispenserParent, _Options, _SynchronizationContext)
                        {
                            Parent = this
                        };

                        break;

                    case E_TELREVEXCalibrationProcessStatus.CheckGlobalFactor:

                        // Gets the last detected global factor as its only input.
                        tmpNewViewModel = new TELREVEXCalibrationCheckGlobalFactorVM(_Options.CalibrationData.VolumetricThresholds.LastDetectedGlobalFactor)
                        {
                            Parent = this
                        };

                        break;

                    case E_TELREVEXCalibrationProcessStatus.CheckThresholdsFactor:

                        tmpNewViewModel = new TELREVEXCalibrationCheckThresholdsFactorVM(_Options)
                        {
                            Parent = this
                        };

                        break;

                    case E_TELREVEXCalibrationProcessStatus.FastVolumetricSpecificThresholdCalibration:

                        tmpNewViewModel = new TELREVEXVolumetricThresholdCalibrationVM(_NextVolumetricThresholdToCalibrate, _DispenserParent, _Options, _SynchronizationContext)
                        {
                            Parent = this
                        };

                        break;

                    case E_TELREVEXCalibrationProcessStatus.AdvancedVolumetricSpecificThresholdCalibration:

                        tmpNewViewModel = new TELREVEXVolumetricThresholdAdvancedCalibrationVM(_NextVolumetricThresholdToCalibrate, _DispenserParent, _Options, _SynchronizationContext)
                        {
                            Parent = this
                        };

                        break;

                    case E_TELREVEXCalibrationProcessStatus.GravimetricSpeedsCalibration:

                        tmpNewViewModel = new TELREVEXGravimetricSpeedCalibrationVM(_NextGravimetricSpeedToCalibrate, _DispenserParent, _Options, _SynchronizationContext)
                        {
                            Parent = this
                        };

                        break;

                    case E_TELREVEXCalibrationProcessStatus.CheckIfOperatorRefillCanister:

                        tmpNewViewModel = new TELREVEXCalibrationRefillCanisterAtTheEndOfProcessVM(_Options)
                        {
                            Parent = this
                        };

                        break;

                    case E_TELREVEXCalibrationProcessStatus.RemoveCan:

                        tmpNewViewModel = new TELREVEXRemoveCanVM(_DispenserParent, _UsedCan, _SynchronizationContext, false)
                        {
                            Parent = this
                        };

                        break;

                    case E_TELREVEXCalibrationProcessStatus.ShowResult:

                        // All four phase results are passed; phases that did not run still carry
                        // their default value.
                        tmpNewViewModel = new TELREVEXShowCalibrationResultVM(Result, _DropCalibrationResult, _ThresholdsCalibrationResult, _GravimetricMinSpeedCalibrationResult, _GravimetricMaxSpeedCalibrationResult)
                        {
                            Parent = this
                        };

                        break;

                    case E_TELREVEXCalibrationProcessStatus.Undefined:
                    default:

                        break;
                }

                // Assigned even when null, so a status without a page clears the previous page.
                CurrentViewModel = tmpNewViewModel;

                if (CurrentViewModel != null)
                {
                    // Only these five types get Start here; the confirmation, factor check,
                    // refill, remove-can and result pages are not started by this method.
                    if (CurrentViewModel is TELREVEXPlaceCanVM)
                    {
                        (CurrentViewModel as TELREVEXPlaceCanVM).Start();
                    }
                    else if (CurrentViewModel is TELREVEXVolumetricDropsCalibrationVM)
                    {
                        (CurrentViewModel as TELREVEXVolumetricDropsCalibrationVM).Start();
                    }
                    else if (CurrentViewModel is TELREVEXVolumetricThresholdCalibrationVM)
                    {
                        (CurrentViewModel as TELREVEXVolumetricThresholdCalibrationVM).Start();
                    }
                    else if (CurrentViewModel is TELREVEXVolumetricThresholdAdvancedCalibrationVM)
                    {
                        (CurrentViewModel as TELREVEXVolumetricThresholdAdvancedCalibrationVM).Start();
                    }
                    else if (CurrentViewModel is TELREVEXGravimetricSpeedCalibrationVM)
                    {
                        (CurrentViewModel as TELREVEXGravimetricSpeedCalibrationVM).Start();
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion BasePageViewModel Overrides

        #region Nested class TELREVEXCalibrationProcessVM's Events Handlers
        /// <summary>
        /// Handler for the purge host's Terminated event; it is subscribed in
        /// OnCurrentStatusChanged and removed again in ClosePopup.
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
        #endregion Nested class TELREVEXCalibrationProcessVM's Events Handlers
    }
}
