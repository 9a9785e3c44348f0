/*
 * Runs one fast volumetric calibration for a single threshold or, in global mode, for the global
 * calibration volume, as a chain of child steps. Start launches DoRunProcess on a background Task.
 * DoRunProcess moves CurrentStatus through empty-can, refill, tare, dispense and weighing stages,
 * and after each WaitOne it reads the result from CurrentViewModel. OnCurrentStatusChanged builds
 * the child view model that matches each status, and it starts the tare, dispense and weighing
 * steps itself. When the weight is steady, the measured volume becomes a detected factor that is
 * saved on the threshold or on the global calibration data. The final outcome is exposed through
 * Result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using hDispenserInterfaces;
using syriRo.Dispenser;
using syriRo.Protocol;
using hSharedStringsPCL.Properties;

namespace syriRo.ViewModels
{
	/// <summary>
	/// CurrentStatus, CurrentViewModel, WaitOne, Result and _Log are used but not declared here, so
	/// they come from the generic base. The status enum is the type parameter that drives which
	/// child page is hosted.
	/// </summary>
	public class TELREVEXVolumetricThresholdCalibrationVM : BasePageVMAndHostWithPopup<E_TELREVEXCalibrationProcessStatus, E_TELREVEXVolumetricThresholdCalibrationVMResult, IBasePageVM, E_TELREVEXVolumetricThresholdCalibrationVMStatus>
    {
        #region Private properties

        SAETPCPRev1Dispenser _DispenserParent;
        TELREVEXCalibrationOptions _Options;
        TELREVEXVolumetricCalibrationThreshold _Threshold;
        SynchronizationContext _SynchronizationContext;
        TELREVEXBaseCalibrationResult _CalibrationResult;
        /// <summary>
        /// Defaults to 1 and is overwritten by DoRunProcess before the Dispense status is set. It
        /// is passed to the dispense step and also divides the scale weight, so both must see the
        /// same value.
        /// </summary>
        int _DispenseRepetitions = 1;
        #endregion

        #region Constructors
        public TELREVEXVolumetricThresholdCalibrationVM(TELREVEXVolumetricCalibrationThreshold pThreshold, SAETPCPRev1Dispenser pDispenserParent, TELREVEXCalibrationOptions pCalibrationOptions, SynchronizationContext pSynchronizationContext)
        { 
            _DispenserParent = pDispenserParent;
            _Options = pCalibrationOptions;
            _Threshold = pThreshold;
            _SynchronizationContext = pSynchronizationContext;
            Initialize();
        }
        #endregion

        #region Public properties
        public TELREVEXBaseCalibrationResult CalibrationResult
        {
            get
            {
                return _CalibrationResult;
            }
        }

        public String Title
        {
            get
            {
                // Stays empty if reading the options or threshold data throws. The error is logged
                // instead of reaching the view.
                String lReturn = "";
                try
                {
                    // Global mode shows the global fast-calibration volume. Otherwise it shows
                    // this threshold's ml with the "Fast" label.
                    if(_Options.IsGlobalModeRequired)
                    {
                        lReturn = String.Format("{0}: {1} - {2} ml", Resources.VolumetricCalibration, Resources.Global, _Options.CalibrationData.VolumetricThresholds.GlobalFastCalibrationMl);
                    }
                    else
                    {
                        lReturn = String.Format("{0}: {1} {2} ml ({3})", Resources.VolumetricCalibration, Resources.Threshold, _Threshold.Ml, Resources.Fast);
                    }
                }
                catch (Exception e)
                {
                    _Log.Error("Runtime error", e);
                }
                return lReturn;
            }
        }
        #endregion

        #region Public methods
        public void Start()
        {
            try
            {
                // DoRunProcess blocks on each WaitOne, so it runs on a new Task. Start therefore
                // returns at once without waiting for the calibration to finish.
                Task lT = new Task(DoRunProcess);
                lT.Start();
            }
            catch (Exception exitCall)
            {
                _Log.Error("Runtime error", exitCall);
            }
        }
        #endregion

        #region Private methods
        void Initialize()
        {
            try
            {
                // A fresh result object is created per instance. The dispense data and the steady
                // weight are written into it later by DoRunProcess.
                _CalibrationResult = new TELREVEXBaseCalibrationResult();
            }
            catch (Exception exitCall)
            {
                _Log.Error("Runtime error", exitCall);
                // The exception is rethrown after logging, so a failure here also makes the
                // constructor fail.
                throw;
            }
        }

        void DoRunProcess()
        {
            try
            {
                if (_Options.IsGlobalModeRequired)
                {
                    // The circuit index is shown plus one, so the log is 1-based.
                    _Log.InfoFormat("Circuit {0}: Volumetric global calibration started ({1} ml)", _Options.CircuitParent.Settings.Index + 1, _Options.CalibrationData.VolumetricThresholds.GlobalFastCalibrationMl);
                }
                else
                {
                    _Log.InfoFormat("Circuit {0}: Volumetric fast calibration started ({1} ml)", _Options.CircuitParent.Settings.Index + 1, _Threshold.Ml);
                }

                // The whole run happens only from the None status. If it is called again after a
                // status change, it logs the start message and then does nothing, and Result is
                // left unchanged.
                if (CurrentStatus == E_TELREVEXVolumetricThresholdCalibrationVMStatus.None)
                {
                    Boolean lContinueExecution = false;
                    E_TELREVEXVolumetricThresholdCalibrationVMResult lResult = E_TELREVEXVolumetricThresholdCalibrationVMResult.Completed;

                    // This is the volume of one dispense: the global fast-calibration ml in global
                    // mode, else the threshold's ml. The checks below multiply it by the
                    // repetition count.
                    double lTotalRepsCanisterVolume;
                    if (_Options.IsGlobalModeRequired)
                    {
                        lTotalRepsCanisterVolume = _Options.CalibrationData.VolumetricThresholds.GlobalFastCalibrationMl;
                    }
                    else
                    {
                        lTotalRepsCanisterVolume = _Threshold.Ml;
                    }

                    // The repetition count comes from the circuit's multiple-step parameters for
                    // this volume. Example: 10 ml with 3 repetitions makes both checks below test
                    // 30 ml.
                    _DispenseRepetitions = _Options.CircuitParent.VolumetricCalibrationParameters.MultipleStepParameters.GetRepetitionsNumberFromMl(lTotalRepsCanisterVolume);

                    if (IsEmptyCanRequired(lTotalRepsCanisterVolume*_DispenseRepetitions))
                    {
                        CurrentStatus = E_TELREVEXVolumetricThresholdCalibrationVMStatus.EmptyCanRequired;
                        WaitOne();
                        // Any result other than Cancel lets the calibration go on. Only Cancel
                        // ends it, with EmptyCanFailed.
                        lContinueExecution = ((TELREVEXCalibrationEmptyCanCheckingCanisterRefillVM)CurrentViewModel).Result !=
                                             E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMResult.Cancel;

                        if (!lContinueExecution)
                        {
                            lResult = E_TELREVEXVolumetricThresholdCalibrationVMResult.EmptyCanFailed;
                        }
                    }
                    else
                    {
                        lContinueExecution = true;
                    }
              
                    if (lContinueExecution)
                    {
                        Boolean lCircleExecution = true;
                        // Refilling repeats until the canister reports it can dispense the full
                        // volume. After each refill operation the check runs again. A refusal at
                        // the request page ends the loop with RefillCanisterFailed.
                        while (lCircleExecution)
                        {
                            if (IsRefillRequired(lTotalRepsCanisterVolume*_DispenseRepetitions))
                            {
                                CurrentStatus = E_TELREVEXVolumetricThresholdCalibrationVMStatus.RefillCanisterRequest;
                                WaitOne();

                                // Only an Ok answer leads to the refill operation page. Any other
                                // answer is treated as a failed refill.
                                if (((TELREVEXCalibrationFillCanisterRequiredVM)CurrentViewModel).Result ==
                                    E_TELREVEXCalibrationFillCanisterRequiredVMResult.Ok)
                                {
                                    CurrentStatus = E_TELREVEXVolumetricThresholdCalibrationVMStatus.RefillCanisterOperation;
                                    WaitOne();
                                }
                                else
                                {
                                    lCircleExecution = false;
                                    lContinueExecution = false;
                                    lResult = E_TELREVEXVolumetricThresholdCalibrationVMResult.RefillCanisterFailed;
                                }
                            }
                            else
                            {
                                lCircleExecution = false;
                                lContinueExecution = true;
                            }
                        }
                    }

                    if (lContinueExecution)
                    {
                        CurrentStatus = E_TELREVEXVolumetricThresholdCalibrationVMStatus.Tare;
                        WaitOne();

                        // The dispense step runs only after a tare reported as Ok. Any other tare
                        // result ends the run with TareFailed.
                        lContinueExecution = ((TELREVEXCalibrationTareStepVM) CurrentViewModel).Result ==
                                             E_TELREVEXCalibrationTareStepVMResult.Ok;

                        if (lContinueExecution)
                        {
                            CurrentStatus = E_TELREVEXVolumetricThresholdCalibrationVMStatus.Dispense;
                            WaitOne();

                            lContinueExecution = ((TELREVEXVolumetricThresholdCalibrationDispenseStepVM) CurrentViewModel).
                                                Result == E_TELREVEXVolumetricThresholdCalibrationDispenseStepVMResult.Ok;

                            if (lContinueExecution)
                            {
                                // Dispense data is copied into the calibration result only in
                                // specific mode. In other modes the result keeps whatever
                                // DispenseData it already had.
                                if (_Options.IsSpecificModeRequired)
                                {
                                    CalibrationResult.DispenseData =
                                        ((TELREVEXVolumetricThresholdCalibrationDispenseStepVM)CurrentViewModel).DispenseData;
                                }

                            CurrentStatus = E_TELREVEXVolumetricThresholdCalibrationVMStatus.GetScaleWeight;
                            WaitOne();

                            // The detected weight is stored even when it is not steady. Only the
                            // IsSteady flag decides whether the factor is computed.
                            CalibrationResult.DetectedSteadyWeight = ((TELREVEXCalibrationGetWeightStepVM)CurrentViewModel).
                                                                      DetectedSteadyWeight;
                            lContinueExecution = CalibrationResult.DetectedSteadyWeight.IsSteady;

                            if (!lContinueExecution)
                            {
                                lResult = E_TELREVEXVolumetricThresholdCalibrationVMResult.GetSteadyWeightFailed;
                            }
                            else
                            {
                                     // The colorant's SW comes from the canister association. It
                                     // is the last divisor in the per-repetition volume below.
                                     double lColorantSW = ((IColorantInfo)_Options.CircuitParent.ParentCanister.Association).ColorantSW;
                                     double lDetectedFactor = 0;
                                    double lFactor = 0;
                                    double lFastCalibreMl = 0;

                                    if (_Options.IsGlobalModeRequired)
                                    {
                                        lFactor = _Options.CalibrationData.VolumetricThresholds.GlobalThreshold.Factor;
                                        lFastCalibreMl = _Options.CalibrationData.VolumetricThresholds.GlobalFastCalibrationMl;
                                    }
                                    else
                                    {
                                        lFactor = _Threshold.Factor;
                                        lFastCalibreMl = _Threshold.Ml;
                                    }

                                    // Gives the volume of one repetition. Example: a weight of 30
                                    // with 3 repetitions and an SW of 1.25 gives 30/3/1.25 = 8.
                                    double lCalibrationScaleDispensedMl = CalibrationResult.DetectedSteadyWeight.Weight / _DispenseRepetitions / lColorantSW;

                                    // One dispense volume minus the measured per-repetition volume
                                    // is passed to FillUp. Example: 10 − 8 = 2.
                                    double lRemainingVolume = lTotalRepsCanisterVolume - lCalibrationScaleDispensedMl;
                                   _Options.CircuitParent.ParentCanister.LocalData.FillUp(lRemainingVolume);
                                    // The total dispensed ml is updated with the per-repetition
                                    // value times the repetitions. Example: 8 × 3 = 24.
                                    _Options.CircuitParent.CastedCalibrationOptions.
                                        UpdateTotalDispensedMl(E_DispensedMlOperation.Update, lCalibrationScaleDispensedMl * _DispenseRepetitions);

                                    // The reference factor is scaled by measured over nominal
                                    // volume. Example: a factor of 2.0 with 8 ml measured against
                                    // 10 ml gives 2.0 × 8 / 10 = 1.6.
                                    lDetectedFactor = (lFactor*lCalibrationScaleDispensedMl)/lFastCalibreMl;

                                    if (_Options.IsGlobalModeRequired)
                                    {
                                        _Options.CalibrationData.VolumetricThresholds.LastDetectedGlobalFactor =
                                            lDetectedFactor;
                                    }
                                    else
                                    {
                                        // Threshold mode also records the calibration type and
                                        // whether the new factor agrees with the theoretical
                                        // factor. Global mode stores only the detected global
                                        // factor.
                                        _Threshold.LastCalibrationType =
                                            E_VolumetricCalibrationType.ThresholdFastCalibration;
                                        _Threshold.LastDetectedFactor = lDetectedFactor;
                                        _Threshold.IsLastDetectedFactorInLineWithPumpType =
                                            _Options.CalibrationData.IsVolumetricThresholdInLineWithTheoreticalFactor(
                                                lDetectedFactor);
                                    }
                                }
                            }
                            else
                            {
                                lResult = E_TELREVEXVolumetricThresholdCalibrationVMResult.DispenseFailed;
                            }
                        }
                        else
                        {
                            lResult = E_TELREVEXVolumetricThresholdCalibrationVMResult.TareFailed;
                        }
                    }

                    if (_Options.IsGlobalModeRequired)
                    {
                        _Log.InfoFormat("Circuit {0}: Volumetric global calibration terminated (result = {1})", _Options.CircuitParent.Settings.Index + 1, lResult);
                    }
                    else
                    {
                        _Log.InfoFormat("Circuit {0}: Volumetric fast calibration terminated (result = {1})", _Options.CircuitParent.Settings.Index + 1, lResult);
                    }

                    // This is set only on the path through the None guard. Every branch above
                    // leaves one value in lResult, and Completed stays if no step failed.
                    Result = lResult;
                }
            }
            catch (Exception exitCall)
            {
                _Log.Error("Runtime error", exitCall);
                // The exception is rethrown after logging and ends the Task created in Start. No
                // caller in this class waits on that Task.
                throw;
            }
        }

        bool IsEmptyCanRequired(Double pNextDispenseReqMl)
        {
            Boolean lReturn = false;
            try
            {
                // Adds the circuit's can-management percentage as a margin. Example: 30 ml with 10
                // % becomes 33 ml.
                pNextDispenseReqMl += pNextDispenseReqMl*
                                      _Options.CircuitParent.VolumetricCalibrationParameters.CanManagementPerc/100;

                // CanCapacity is multiplied by 1000 before it is compared with the ml sum.
                // Example: 970 already dispensed + 33 ≥ 1 × 1000, so an empty can is required.
                // Reaching the limit exactly also counts.
                if (_Options.DispensedMl + pNextDispenseReqMl >= _Options.CanCapacity*1000)
                {
                    lReturn = true;
                }
            }
            catch (Exception exitCall)
            {
                // On error the method reports false, so the calibration goes on without asking for
                // an empty can.
                _Log.Error("Runtime error", exitCall);
                lReturn = false;
            }
            return lReturn;
        }

        bool IsRefillRequired(Double pNextDispenseReqMl)
        {
            Boolean lReturn = false;
            try
            {
                // Refill is required when the canister's local data says it cannot dispense the
                // requested ml.
                lReturn = !_Options.CircuitParent.ParentCanister.LocalData.CanDispense(pNextDispenseReqMl);
            }
            catch (Exception exitCall)
            {
                _Log.Error("Runtime error", exitCall);
                // On error the method reports false, which ends the refill loop and lets the run
                // continue.
                lReturn = false;
            }
            return lReturn;
        }
        #endregion

        #region IBasePageHostVM
        public override IEnumerable<E_TELREVEXCalibrationProcessStatus> RelatedStatusList
        {
            get
            {
                // A new empty list is returned on every read.
                return new List<E_TELREVEXCalibrationProcessStatus>();
            }
        }

        protected override void OnCurrentStatusChanged()
        {
            try
            {
	            IBasePageVM lViewModel = null;

                // Statuses not listed here, such as None, leave lViewModel null, so
                // CurrentViewModel is cleared.
                switch (CurrentStatus)
                {
	                case E_TELREVEXVolumetricThresholdCalibrationVMStatus.EmptyCanRequired:
		                lViewModel = new TELREVEXCalibrationEmptyCanCheckingCanisterRefillVM(_Options) { Parent = this };
		                break;

	                case E_TELREVEXVolumetricThresholdCalibrationVMStatus.RefillCanisterRequest:
		                lViewModel = new TELREVEXCalibrationFillCanisterRequiredVM(_Options.CircuitParent.ParentCanister.Association, _SynchronizationContext) { Parent = this };
		                break;

	                case E_TELREVEXVolumetricThresholdCalibrationVMStatus.RefillCanisterOperation:
		                lViewModel = new TELREVEXFillUpCanisterVM(_SynchronizationContext) { Owner = _Options.CircuitParent.ParentCanister, Parent = this };
		                break;

	                case E_TELREVEXVolumetricThresholdCalibrationVMStatus.Tare:
		                lViewModel = new TELREVEXCalibrationTareStepVM(_DispenserParent) { Parent = this }; 
		                break;

	                case E_TELREVEXVolumetricThresholdCalibrationVMStatus.Dispense:
                        if (_Options.IsGlobalModeRequired)
                        {
                            lViewModel = new TELREVEXVolumetricThresholdCalibrationDispenseStepVM(_DispenserParent, _Options.CircuitParent, _Options.CalibrationData.VolumetricThresholds.GlobalFastCalibrationMl, _SynchronizationContext, null, _DispenseRepetitions) { Parent = this };
                        }
                        else
                        {
                            lViewModel = new TELREVEXVolumetricThresholdCalibrationDispenseStepVM(_DispenserParent, _Options.CircuitParent, _Threshold.Ml, _SynchronizationContext, null, _DispenseRepetitions) { Parent = this };
                        }
		                break;

	                case E_TELREVEXVolumetricThresholdCalibrationVMStatus.GetScaleWeight:
		                lViewModel = new TELREVEXCalibrationGetWeightStepVM(_DispenserParent) { Parent = this };
		                break;
                }
                
                // This is assigned before the step is started, so DoRunProcess reads the results
                // from the same instance that ran the step.
                CurrentViewModel = lViewModel;

                // Only the tare, dispense and weighing steps are started here. The empty-can and
                // refill view models are only created and assigned.
                if (CurrentViewModel != null)
                {
                    if (CurrentViewModel is TELREVEXCalibrationTareStepVM)
                    {
                        ((TELREVEXCalibrationTareStepVM) CurrentViewModel).Start();
                    }
                    else if (CurrentViewModel is TELREVEXVolumetricThresholdCalibrationDispenseStepVM)
                    {
                        ((TELREVEXVolumetricThresholdCalibrationDispenseStepVM) CurrentViewModel).Start();
                    }
                    else if (CurrentViewModel is TELREVEXCalibrationGetWeightStepVM)
                    {
                        ((TELREVEXCalibrationGetWeightStepVM)CurrentViewModel).Start();
                    }
                }
            }
            catch (Exception exitCall)
            {
                _Log.Error("Runtime error", exitCall);
            }
        }
        #endregion
    }
}
