/*
 * Runs an advanced volumetric calibration of one threshold on a background task. It dispenses and
 * weighs at the threshold's own volume, then at a lower bound, then at points that split the range
 * into thirds, and stores each accepted point in the threshold's Points list. DoRunProcess drives
 * the sequence, and ManagePoint repeats one volume until the weighed amount is in tolerance.
 * ExecuteDispenseProcess handles a single dispense: it sets CurrentStatus, waits with WaitOne and
 * reads the Result of the child view model that OnCurrentStatusChanged built for that status. The
 * outcome is published through Result when DoRunProcess ends.
 */
using hDispenserInterfaces;
using syriRo.Dispenser;
using syriRo.Protocol;
using hSharedStringsPCL.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace syriRo.ViewModels
{
    /// <summary>
    /// Hosts one child step view model at a time, chosen from the fourth type argument's statuses;
    /// DoRunProcess assigns values of the second type argument to Result.
    /// </summary>
    public class TELREVEXVolumetricThresholdAdvancedCalibrationVM : BasePageVMAndHostWithPopup<E_TELREVEXCalibrationProcessStatus, E_TELREVEXVolumetricThresholdCalibrationVMResult, IBasePageVM, E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus>
    {
        private SAETPCPRev1Dispenser _DispenserParent;
        private TELREVEXCalibrationOptions _CalibrationOptions;
        /// <summary>
        /// The threshold being calibrated; the run rewrites its Points, Factor and calibration
        /// markers.
        /// </summary>
        private TELREVEXVolumetricCalibrationThreshold _Threshold;
        private TELREVEXVolumetricCalibrationParameters _CalibrationParameters;
        /// <summary>
        /// One args object is shared by every dispense: ManagePoint writes RequiredMl and
        /// CalculatedCalibrationData, ExecuteDispenseProcess writes DispenseRepetitions, and each
        /// dispense step view model is built from this same instance.
        /// </summary>
        private TELREVEXVolumetricThresholdCalibrationDispenseStepVMArgs _DispenseStepArgs;
        private SynchronizationContext _SynchronizationContext;
        /// <summary>
        /// Holds only the latest dispense and weighing, because each ExecuteDispenseProcess
        /// overwrites DispenseData and DetectedSteadyWeight; ManagePoint and AddPoint read them
        /// right after that call.
        /// </summary>
        private TELREVEXBaseCalibrationResult _CalibrationResult;
        /// <summary>
        /// Specific weight that turns a weighed amount into ml; Initialize replaces this default
        /// with the colorant's value.
        /// </summary>
        private double _ColorantSW = 1;

        /// <summary>
        /// Initialize runs here and rethrows its errors, so a canister association that is not an
        /// IColorantInfo makes construction fail.
        /// </summary>
        public TELREVEXVolumetricThresholdAdvancedCalibrationVM(TELREVEXVolumetricCalibrationThreshold pThreshold, SAETPCPRev1Dispenser pDispenserParent, TELREVEXCalibrationOptions pCalibrationOptions, SynchronizationContext pSynchronizationContext)
        {
            _DispenserParent = pDispenserParent;
            _CalibrationOptions = pCalibrationOptions;
            _CalibrationParameters = _CalibrationOptions.CircuitParent.VolumetricCalibrationParameters;
            _Threshold = pThreshold;
            _SynchronizationContext = pSynchronizationContext;
            Initialize();
        }

        public TELREVEXBaseCalibrationResult CalibrationResult
        {
            get
            {
                return _CalibrationResult;
            }
        }

        /// <summary>
        /// If formatting throws, the error is logged and an empty title is returned.
        /// </summary>
        public String Title
        {
            get
            {
                String res = "";
                try
                {
                    res = String.Format("{0}: {1} {2} ml ({3})", Resources.VolumetricCalibration, Resources.Threshold, _Threshold.Ml, Resources.Advanced);
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return res;
            }
        }

        /// <summary>
        /// Returns at once because DoRunProcess runs on a new task; the outcome is seen only
        /// through Result, and DoRunProcess catches its own errors, so this catch only covers
        /// starting the task.
        /// </summary>
        public void Start()
        {
            try
            {
                Task.Factory.StartNew(DoRunProcess);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Prepares the result holder, the colorant specific weight and the shared dispense args,
        /// which pass the synchronization context on to the dispense step view model.
        /// </summary>
        private void Initialize()
        {
            try
            {
                _CalibrationResult = new TELREVEXBaseCalibrationResult();
                _ColorantSW = ((IColorantInfo)_CalibrationOptions.CircuitParent.ParentCanister.Association).ColorantSW;
                _DispenseStepArgs = new TELREVEXVolumetricThresholdCalibrationDispenseStepVMArgs()
                {
                    DispenserParent = _DispenserParent,
                    Circuit = _CalibrationOptions.CircuitParent,
                    SynchronizationContext = _SynchronizationContext
                };
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }

        }

        /// <summary>
        /// Records the point that ManagePoint just accepted and then re-sorts Points by Ml, because
        /// FindLinearity addresses neighbouring points by index and needs them in ascending volume
        /// order.
        /// </summary>
        private void AddPoint()
        {
            try
            {
                double requiredMl = _DispenseStepArgs.RequiredMl;
                // The calculated steps come from whichever threshold in the calibration data
                // covers requiredMl, which need not be _Threshold, and are truncated to int.
                int stepsCalc = (int)_CalibrationOptions.CalibrationData.VolumetricThresholds.GetThresholdFromMl(requiredMl).CalculateDefaultPumpSteps(requiredMl);
                _Threshold.Points.Add(new TELREVEXVolumetricCalibrationPoint(requiredMl, stepsCalc)
                {
                    Parent = _Threshold
                });
                // ActualPumpSteps is the real step count of the most recent dispense, the one that
                // just passed the tolerance check.
                _Threshold.Points.Last().ActualPumpSteps = ((TELREVEXVolumetricCompControlWord)CalibrationResult.DispenseData.DispenserCalibrationInfo).RealAmountDispensedSteps;
                TELREVEXVolumetricCalibrationPoint[] points = _Threshold.Points.OrderBy(item => item.Ml).ToArray();
                // Clearing and re-adding keeps the same collection object rather than assigning a
                // new one.
                _Threshold.Points.Clear();
                foreach (TELREVEXVolumetricCalibrationPoint point in points)
                {
                    _Threshold.Points.Add(point);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Builds the point set and maps every way out to one result, which is assigned to Result
        /// at the end even after an exception.
        /// </summary>
        private void DoRunProcess()
        {
            E_TELREVEXVolumetricThresholdCalibrationVMResult _result = E_TELREVEXVolumetricThresholdCalibrationVMResult.Undefined;
            try
            {
                // Circuit numbers in the log are one-based (Index + 1).
                _Log.InfoFormat("Circuit {0}: Volumetric advanced calibration started ({1} ml)", _CalibrationOptions.CircuitParent.Settings.Index + 1, _Threshold.Ml);
                // Work is done only while CurrentStatus is still Undefined; otherwise nothing runs
                // and Result becomes Undefined.
                if (CurrentStatus == E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.Undefined)
                {
                    // The previous factor is saved before the first point overwrites Factor, and
                    // the points list is started afresh.
                    _Threshold.FactorBeforeAdvancedCalibration = _Threshold.Factor;
                    _Threshold.Points = new System.Collections.ObjectModel.ObservableCollection<TELREVEXVolumetricCalibrationPoint>();
                    // The threshold's own volume goes first and is the only point dispensed with
                    // pCalculateThFactor true, so only it sets Factor.
                    TELREVEXVolumetricPointCalibrationResult pointRes = ManagePoint(_Threshold.Ml, _Threshold.CalculateActualPumpSteps(_Threshold.Ml), true);
                    if (pointRes.Result)
                    {
                        double pRequiredMlMin = 0;
                        // The lower bound is the previous threshold's volume, or MinMlToCalibrate
                        // for the first threshold.
                        int index = _CalibrationOptions.CalibrationData.VolumetricThresholds.IndexOf(_Threshold);
                        if (index == 0)
                        {
                            pRequiredMlMin = _CalibrationOptions.CalibrationData.VolumetricThresholds.MinMlToCalibrate;
                        }
                        else
                        {
                            pRequiredMlMin = _CalibrationOptions.CalibrationData.VolumetricThresholds[index - 1].Ml;
                        }
                        // The lower point's first step count is computed after the first point may
                        // already have changed Factor.
                        pointRes = ManagePoint(pRequiredMlMin, _Threshold.CalculateActualPumpSteps(pRequiredMlMin));
                        if (pointRes.Result)
                        {
                            // If the lower point needed retries, FindLinearity subdivides with the
                            // default depth limit until intervals are small enough. Otherwise the
                            // settings may ask for a fixed number of levels, and zero levels ends
                            // the run with only the two points.
                            if (pointRes.StepsRecalculated)
                            {
                                // Stop size example: with a lower bound of 4 ml and
                                // MinMlToCalibrate of 0.5, the stop size is Max(0.8, 0.5) = 0.8
                                // ml, so an interval ends once a third of it is at most 0.8 ml.
                                _result = FindLinearity(1, 0, Math.Max(pRequiredMlMin / 5, _CalibrationOptions.CalibrationData.VolumetricThresholds.MinMlToCalibrate), 0);
                            }
                            else
                            {
                                int recursionLevel = _CalibrationParameters.PointsSettings.GetRecursionLevelFromMl(_Threshold.Ml);
                                if (recursionLevel > 0)
                                {
                                    // With pMinML 0 and pUseDefaultLimit false, subdivision is
                                    // bounded only by recursionLevel, and reaching that level
                                    // counts as Completed, not as a failure.
                                    _result = FindLinearity(1, 0, 0, 1, false, recursionLevel);
                                }
                                else
                                {
                                    _result = E_TELREVEXVolumetricThresholdCalibrationVMResult.Completed;
                                }
                            }
                        }
                        else
                        {
                            _result = E_TELREVEXVolumetricThresholdCalibrationVMResult.DispenseFailed;
                        }
                    }
                    else
                    {
                        _result = E_TELREVEXVolumetricThresholdCalibrationVMResult.DispenseFailed;
                    }
                    // The pump-type check and the calibration type are updated only on success, so
                    // a failed run leaves LastCalibrationType as it was.
                    if (_result == E_TELREVEXVolumetricThresholdCalibrationVMResult.Completed)
                    {
                        _Threshold.IsLastDetectedFactorInLineWithPumpType = _CalibrationOptions.CalibrationData.IsVolumetricThresholdInLineWithTheoreticalFactor(_Threshold.Factor);
                        _Threshold.LastCalibrationType = E_VolumetricCalibrationType.ThresholdAdvancedCalibration;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                _result = E_TELREVEXVolumetricThresholdCalibrationVMResult.RunTimeError;
            }
            // Logging is kept in its own try so that a failure there cannot stop Result from being
            // set.
            try
            {
                _Log.InfoFormat("Circuit {0}: Volumetric advanced calibration terminated (result = {1})", _CalibrationOptions.CircuitParent.Settings.Index + 1, _result);
            }
            catch
            {

            }
            Result = _result;
        }

        /// <summary>
        /// Dispenses a point without touching the threshold's factor.
        /// </summary>
        private TELREVEXVolumetricPointCalibrationResult ManagePoint(Double pRequiredMl, uint pDispenseStepForFirstTime)
        {
            return ManagePoint(pRequiredMl, pDispenseStepForFirstTime, false);
        }

        /// <summary>
        /// Repeats dispenses at pRequiredMl until the weighed volume is in the threshold's
        /// tolerance, up to PointCalibrationMaxDispenseNumber attempts. Result is true only when a
        /// point was accepted and added. StepsRecalculated is true when at least one retry ran.
        /// DispenseProcessResult keeps the last ExecuteDispenseProcess outcome, so callers can tell
        /// a process failure from running out of attempts.
        /// </summary>
        private TELREVEXVolumetricPointCalibrationResult ManagePoint(Double pRequiredMl, uint pDispenseStepForFirstTime, bool pCalculateThFactor)
        {
            TELREVEXVolumetricPointCalibrationResult res = new TELREVEXVolumetricPointCalibrationResult();
            try
            {
                _DispenseStepArgs.RequiredMl = pRequiredMl;
                int i = 0;
                Double detectedMl = 0;
                List<Double> detectedMlHistory = new List<Double>();
                List<uint> stepDispensedHistory = new List<uint>();
                // The counter i rises only after an out-of-tolerance weighing; a failed dispense
                // process jumps i to the maximum to leave the loop.
                while (!res.Result && i < _CalibrationParameters.PointCalibrationMaxDispenseNumber)
                {
                    // Each attempt gets a new control word filled from the threshold's speed and
                    // wait time, the suck-back data and the circuit index.
                    _DispenseStepArgs.CalculatedCalibrationData = new TELREVEXVolumetricCompControlWord();
                    _DispenseStepArgs.CalculatedCalibrationData.DispenseSpeedPerc = _Threshold.SpeedPerc;
                    TELREVEXSuckBackCalibrationData pSuckBackData = _CalibrationOptions.CalibrationData.SuckBack;
                    _DispenseStepArgs.CalculatedCalibrationData.SuckBackSteps = pSuckBackData.Steps;
                    _DispenseStepArgs.CalculatedCalibrationData.SuckBackSpeedPerc = pSuckBackData.SpeedPerc;
                    _DispenseStepArgs.CalculatedCalibrationData.WaitingTimeBeforeSuckBackDsec = _Threshold.WaitingTimeDsec;
                    _DispenseStepArgs.CalculatedCalibrationData.CircuitIndex = _CalibrationOptions.CircuitParent.Settings.Index;

                    // The first attempt uses the caller's step count; later attempts derive one
                    // from what has been weighed so far.
                    if (i == 0)
                    {
                        _DispenseStepArgs.CalculatedCalibrationData.DispenseSteps = pDispenseStepForFirstTime;
                    }
                    else
                    {
                        // Picks the earlier attempt whose detected volume is closest to the
                        // target.
                        int indexMinDiff = -1;
                        Double minDiff = Double.MaxValue;
                        Double pMaxDiff = Double.MinValue;
                        uint pDispenseSteps;
                        for (int j = 0; j < detectedMlHistory.Count; j++)
                        {
                            Double dif = Math.Abs(detectedMlHistory[j] - _DispenseStepArgs.RequiredMl);
                            // Attempts that weighed nothing or less are skipped, because their
                            // ratio would divide by zero or flip sign.
                            if (dif < minDiff && detectedMlHistory[j] > 0)
                            {
                                minDiff = dif;
                                indexMinDiff = j;
                            }
                            if (dif > pMaxDiff)
                            {
                                pMaxDiff = dif;
                            }
                        }
                        // Fallback when no attempt weighed a positive amount: reuse the last
                        // dispense's steps, adding 2 if the dispenser reported 0 ml dispensed.
                        pDispenseSteps = ((TELREVEXVolumetricCompControlWord)CalibrationResult.DispenseData.DispenserCalibrationInfo).DispenseSteps;
                        if (indexMinDiff >= 0)
                        {
                            // Scales the nearest attempt's real steps by required over detected;
                            // for example, 1000 steps that gave 4.8 ml for a 5 ml target become
                            // (uint)(1000 × 5 / 4.8) = 1041 after truncation.
                            pDispenseSteps = (uint)(stepDispensedHistory[indexMinDiff] * (_DispenseStepArgs.RequiredMl / detectedMlHistory[indexMinDiff]));
                        }
                        else if (CalibrationResult.DispenseData.Amount.DispensedAmount.Ml == 0)
                        {
                            pDispenseSteps += 2;
                        }
                        _DispenseStepArgs.CalculatedCalibrationData.DispenseSteps = pDispenseSteps;
                        res.StepsRecalculated = true;
                    }

                    res.DispenseProcessResult = ExecuteDispenseProcess();
                    if (res.DispenseProcessResult == E_TELREVEXVolumetricThresholdCalibrationVMResult.Completed)
                    {
                        // Per-dispense volume is weight divided by repetitions and specific
                        // weight; for example, 12 over 2 repetitions at specific weight 1.2 gives
                        // 5 ml.
                        detectedMl = CalibrationResult.DetectedSteadyWeight.Weight / _DispenseStepArgs.DispenseRepetitions / _ColorantSW;
                        detectedMlHistory.Add(detectedMl);
                        var vCalibrationData = (TELREVEXVolumetricCompControlWord)CalibrationResult.DispenseData.DispenserCalibrationInfo;
                        // The real dispensed steps are stored next to the detected volume, so a
                        // later retry can scale from them.
                        stepDispensedHistory.Add(vCalibrationData.RealAmountDispensedSteps);
                        if (_Threshold.IsInTolerance(_DispenseStepArgs.RequiredMl, detectedMl))
                        {
                            if (pCalculateThFactor)
                            {
                                // The factor is set only from the threshold's own point. It is
                                // detected ml times TELREVEXDefault.DefaultVolumetricCalibration,
                                // rounded to a whole number, divided by the real dispensed steps.
                                _Threshold.Factor = Math.Round(detectedMl * TELREVEXDefault.DefaultVolumetricCalibration, 0) / ((TELREVEXVolumetricCompControlWord)CalibrationResult.DispenseData.DispenserCalibrationInfo).RealAmountDispensedSteps;
                                _Threshold.LastDetectedFactor = _Threshold.Factor;
                            }

                            // AddPoint reads RequiredMl and the last dispense data, so it must run
                            // before any further dispense changes them.
                            AddPoint();
                            res.Result = true;
                        }
                        else
                        {
                            i++;
                        }
                    }
                    else
                    {
                        // A failed dispense process ends the loop without retrying; Result stays
                        // false and DispenseProcessResult holds the reason.
                        i = _CalibrationParameters.PointCalibrationMaxDispenseNumber;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception counts as an unaccepted point.
                _Log.Error("Runtime error", ex);
                res.Result = false;
            }
            return res;
        }

        /// <summary>
        /// Carries out a single dispense through the steps empty can check, refill, tare, dispense
        /// and weighing, in that order. Each step sets CurrentStatus, blocks on WaitOne and then
        /// reads the child view model's Result, so this must run off the thread that completes
        /// those steps. Each early stop maps to its own result value, and Completed is returned
        /// only after a usable weighing.
        /// </summary>
        private E_TELREVEXVolumetricThresholdCalibrationVMResult ExecuteDispenseProcess()
        {
            E_TELREVEXVolumetricThresholdCalibrationVMResult res = E_TELREVEXVolumetricThresholdCalibrationVMResult.Undefined;
            try
            {
                bool ok = true;
                // The repetition count depends on the target volume and is used again when the
                // weight is divided per dispense.
                _DispenseStepArgs.DispenseRepetitions = _CalibrationOptions.CircuitParent.VolumetricCalibrationParameters.MultipleStepParameters.GetRepetitionsNumberFromMl(_DispenseStepArgs.RequiredMl);
                // TotalToDispenseMl is read here after DispenseRepetitions was just set.
                if (IsEmptyCanRequired(_DispenseStepArgs.TotalToDispenseMl))
                {
                    CurrentStatus = E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.EmptyCanRequired;
                    WaitOne();
                    // Any answer other than Cancel lets the process continue.
                    ok = ((TELREVEXCalibrationEmptyCanCheckingCanisterRefillVM)CurrentViewModel).Result != E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMResult.Cancel;
                }
                if (ok)
                {
                    bool fillup = true;
                    // Every branch clears fillup, so the loop body runs once: refill is offered at
                    // most once per dispense.
                    while (fillup)
                    {
                        if (IsRefillRequired(_DispenseStepArgs.TotalToDispenseMl))
                        {
                            CurrentStatus = E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.RefillCanisterRequest;
                            WaitOne();
                            // Declining the refill ends the dispense with RefillCanisterFailed.
                            if (((TELREVEXCalibrationFillCanisterRequiredVM)CurrentViewModel).Result == E_TELREVEXCalibrationFillCanisterRequiredVMResult.Refill)
                            {
                                CurrentStatus = E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.RefillCanisterOperation;
                                WaitOne();
                                ok = ((TELREVEXFillUpCanisterVM)CurrentViewModel).Result == E_TELREVEXFillUpCanisterVMResult.Ok;
                                fillup = false;
                            }
                            else
                            {
                                fillup = false;
                                ok = false;
                            }
                        }
                        else
                        {
                            fillup = false;
                        }
                    }
                    if (ok)
                    {
                        bool tare = true;
                        // Taring repeats as long as the user chooses Retry after a failure; any
                        // other answer ends with TareFailed.
                        while (tare)
                        {
                            CurrentStatus = E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.Tare;
                            WaitOne();
                            ok = ((TELREVEXCalibrationTareStepVM)CurrentViewModel).Result == E_TELREVEXCalibrationTareStepVMResult.Ok;
                            if (ok)
                            {
                                tare = false;
                            }
                            else
                            {
                                CurrentStatus = E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.TareFailed;
                                WaitOne();
                                ok = ((TELREVEXCalibrationTareFailedStepVM)CurrentViewModel).Result == E_TELREVEXCalibrationTareFailedStepVMResult.Retry;
                                if (!ok)
                                {
                                    tare = false;
                                }
                            }
                        }
                        if (ok)
                        {
                            CurrentStatus = E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.Dispense;
                            WaitOne();
                            ok = ((TELREVEXVolumetricThresholdCalibrationDispenseStepVM)CurrentViewModel).Result == E_TELREVEXVolumetricThresholdCalibrationDispenseStepVMResult.Ok;
                            if (ok)
                            {
                                // DispenseData is stored before weighing, so ManagePoint and
                                // AddPoint can read the real steps of this dispense.
                                CalibrationResult.DispenseData = ((TELREVEXVolumetricThresholdCalibrationDispenseStepVM)CurrentViewModel).DispenseData;
                                bool getWeigth = true;
                                // Weighing repeats after a scale data error unless the check-scale
                                // step returns Abort.
                                while (getWeigth)
                                {
                                    CurrentStatus = E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.GetScaleWeight;
                                    WaitOne();
                                    // The detected weight is copied on every weighing, including
                                    // failed ones, so after a failure it need not be a valid
                                    // reading.
                                    CalibrationResult.DetectedSteadyWeight = ((TELREVEXCalibrationGetWeightStepVM)CurrentViewModel).DetectedSteadyWeight;
                                    switch (((TELREVEXCalibrationGetWeightStepVM)CurrentViewModel).Result)
                                    {
                                        case E_TELREVEXCalibrationGetWeightStepVMResult.Failed:
                                            getWeigth = false;
                                            res = E_TELREVEXVolumetricThresholdCalibrationVMResult.GetSteadyWeightFailed;
                                            break;
                                        case E_TELREVEXCalibrationGetWeightStepVMResult.DataError:
                                            CurrentStatus = E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.CheckScale;
                                            WaitOne();
                                            E_TELREVEXCalibrationGetSteadyWeightFailedStepVMResult getSteadyWeightFailedStepVMResult = ((TELREVEXCalibrationGetSteadyWeightFailedStepVM)CurrentViewModel).Result;
                                            // Any check-scale result other than Abort, Undefined
                                            // included, leaves getWeigth true and weighs again.
                                            if (getSteadyWeightFailedStepVMResult != E_TELREVEXCalibrationGetSteadyWeightFailedStepVMResult.Undefined && getSteadyWeightFailedStepVMResult == E_TELREVEXCalibrationGetSteadyWeightFailedStepVMResult.Abort)
                                            {
                                                getWeigth = false;
                                                res = E_TELREVEXVolumetricThresholdCalibrationVMResult.GetSteadyWeightFailed;
                                            }
                                            break;
                                        // Ok and any unlisted result both count as a completed
                                        // weighing.
                                        case E_TELREVEXCalibrationGetWeightStepVMResult.Ok:
                                        default:
                                            getWeigth = false;
                                            res = E_TELREVEXVolumetricThresholdCalibrationVMResult.Completed;
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                res = E_TELREVEXVolumetricThresholdCalibrationVMResult.DispenseFailed;
                            }
                        }
                        else
                        {
                            res = E_TELREVEXVolumetricThresholdCalibrationVMResult.TareFailed;
                        }
                    }
                    else
                    {
                        res = E_TELREVEXVolumetricThresholdCalibrationVMResult.RefillCanisterFailed;
                    }
                }
                else
                {
                    res = E_TELREVEXVolumetricThresholdCalibrationVMResult.EmptyCanFailed;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                res = E_TELREVEXVolumetricThresholdCalibrationVMResult.RunTimeError;
            }
            return res;



        }

        /// <summary>
        /// Uses LinearityManagementRecursionLevelLimit, and going past it is reported as
        /// DispenseFailed.
        /// </summary>
        private E_TELREVEXVolumetricThresholdCalibrationVMResult FindLinearity(int pIndexUp, int pIndexDown, Double pMinML, int pLevel)
        {
            return FindLinearity(pIndexUp, pIndexDown, pMinML, pLevel, true, _CalibrationParameters.LinearityManagementRecursionLevelLimit);
        }

        /// <summary>
        /// Checks the interval between two adjacent points in the sorted list: it dispenses a new
        /// point one third above the lower one, then handles the lower sub-interval and then the
        /// upper one. pIndexUp must be pIndexDown + 1 for the index shifting to land on the right
        /// points. Recursion goes one level deeper only if the new point needed retries, or,
        /// without the default limit, while the next level is within pRecursionLevelLimit.
        /// </summary>
        private E_TELREVEXVolumetricThresholdCalibrationVMResult FindLinearity(int pIndexUp, int pIndexDown, Double pMinML, int pLevel, bool pUseDefaultLimit, int pRecursionLevelLimit)
        {
            E_TELREVEXVolumetricThresholdCalibrationVMResult res = E_TELREVEXVolumetricThresholdCalibrationVMResult.Undefined;
            try
            {
                // One third of the interval; for example, points at 4 and 10 ml give 2 ml.
                Double difMl = (_Threshold.Points[pIndexUp].Ml - _Threshold.Points[pIndexDown].Ml) / 3;
                if (difMl <= pMinML)
                {
                    res = E_TELREVEXVolumetricThresholdCalibrationVMResult.Completed;
                }
                else if (pLevel > pRecursionLevelLimit)
                {
                    if (pUseDefaultLimit)
                    {
                        res = E_TELREVEXVolumetricThresholdCalibrationVMResult.DispenseFailed;
                    }
                    else
                    {
                        res = E_TELREVEXVolumetricThresholdCalibrationVMResult.Completed;
                    }
                }
                else
                {
                    // New target example: 4 + 2 = 6 ml, rounded to three decimals.
                    Double pRequiredMl = Math.Round(_Threshold.Points[pIndexDown].Ml + (difMl), 3);
                    // Step estimate by uint integer division; for example, 400 and 1000 steps give
                    // 400 + 600 / 3 = 600.
                    uint pDispenseSteps = _Threshold.Points[pIndexDown].ActualPumpSteps + (_Threshold.Points[pIndexUp].ActualPumpSteps - _Threshold.Points[pIndexDown].ActualPumpSteps) / 3;
                    TELREVEXVolumetricPointCalibrationResult pointRes = ManagePoint(pRequiredMl, pDispenseSteps);
                    if (pointRes.Result)
                    {
                        if (pointRes.StepsRecalculated || ((!pUseDefaultLimit) && (pLevel + 1 <= pRecursionLevelLimit)))
                        {
                            // The count before recursing shows how many points the lower
                            // sub-interval added.
                            int pointCount = _Threshold.Points.Count;
                            // After the new point is inserted between down and up, the same
                            // indices address down and the new point, so this call handles the
                            // lower sub-interval.
                            res = FindLinearity(pIndexUp, pIndexDown, pMinML, pLevel + 1, pUseDefaultLimit, pRecursionLevelLimit);
                            if (res == E_TELREVEXVolumetricThresholdCalibrationVMResult.Completed)
                            {
                                // The indices shift past the new point and every point the first
                                // call added. Example: in [A, B] with k points added inside A to
                                // N, down becomes 1 + k (N) and up becomes 2 + k (B), so the
                                // second call handles N to B.
                                pIndexUp += 1;
                                pIndexDown += 1;
                                pIndexDown += _Threshold.Points.Count - pointCount;
                                pIndexUp += _Threshold.Points.Count - pointCount;
                                res = FindLinearity(pIndexUp, pIndexDown, pMinML, pLevel + 1, pUseDefaultLimit, pRecursionLevelLimit);
                            }
                        }
                        else
                        {
                            res = E_TELREVEXVolumetricThresholdCalibrationVMResult.Completed;
                        }
                    }
                    else
                    {
                        // A completed process that still failed means the attempts ran out, which
                        // is reported as DispenseFailed; otherwise the process failure itself is
                        // passed up.
                        if (pointRes.DispenseProcessResult == E_TELREVEXVolumetricThresholdCalibrationVMResult.Completed)
                        {
                            res = E_TELREVEXVolumetricThresholdCalibrationVMResult.DispenseFailed;
                        }
                        else
                        {
                            res = pointRes.DispenseProcessResult;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                res = E_TELREVEXVolumetricThresholdCalibrationVMResult.RunTimeError;
                _Log.Error("Runtime error", ex);
            }
            return res;
        }

        /// <summary>
        /// Adds a CanManagementPerc margin to the next volume and checks it against CanCapacity ×
        /// 1000. Example: 50 ml with a 10% margin is 55, so 950 already dispensed with CanCapacity
        /// 1 gives 1005 ≥ 1000, which is true. Errors count as false.
        /// </summary>
        private bool IsEmptyCanRequired(double pNextDispenseReqMl)
        {
            bool res = false;
            try
            {
                pNextDispenseReqMl += (pNextDispenseReqMl * _CalibrationOptions.CircuitParent.VolumetricCalibrationParameters.CanManagementPerc / 100);
                if (_CalibrationOptions.DispensedMl + pNextDispenseReqMl >= (_CalibrationOptions.CanCapacity * 1000))
                {
                    res = true;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Asks the canister data whether the volume can be dispensed; an error counts as no refill
        /// needed.
        /// </summary>
        private bool IsRefillRequired(double pNextDispenseReqMl)
        {
            bool res = false;
            try
            {
                res = !(_CalibrationOptions.CircuitParent.ParentCanister.LocalData.CanDispense(pNextDispenseReqMl));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                res = false;
            }
            return res;
        }

        /// <summary>
        /// A new empty list is returned on each read.
        /// </summary>
        public override IEnumerable<E_TELREVEXCalibrationProcessStatus> RelatedStatusList
        {
            get { return new List<E_TELREVEXCalibrationProcessStatus>(); }
        }

        /// <summary>
        /// Builds the child view model for the new status with this as its Parent. Statuses without
        /// a case, Undefined among them, leave CurrentViewModel null. Only the tare, dispense and
        /// weighing steps are started here; the others are only created.
        /// </summary>
        protected override void OnCurrentStatusChanged()
        {
            try
            {
                IBasePageVM _ViewModel = null;
                switch (CurrentStatus)
                {
                    case E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.EmptyCanRequired:
                        _ViewModel = new TELREVEXCalibrationEmptyCanCheckingCanisterRefillVM(_CalibrationOptions)
                        {
                            Parent = this
                        };
                        break;
                    case E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.RefillCanisterRequest:
                        _ViewModel = new TELREVEXCalibrationFillCanisterRequiredVM(_CalibrationOptions.CircuitParent.ParentCanister.Association, _SynchronizationContext)
                        {
                            Parent = this
                        };
                        break;
                    case E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.RefillCanisterOperation:
                        _ViewModel = new TELREVEXFillUpCanisterVM(_SynchronizationContext)
                        {
                            Owner = _CalibrationOptions.CircuitParent.ParentCanister,
                            Parent = this
                        };
                        break;
                    case E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.Tare:
                        _ViewModel = new TELREVEXCalibrationTareStepVM(_DispenserParent)
                        {
                            Parent = this
                        };
                        break;
                    case E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.TareFailed:
                        _ViewModel = new TELREVEXCalibrationTareFailedStepVM()
                        {
                            Parent = this
                        };
                        break;
                    case E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.Dispense:
                        _ViewModel = new TELREVEXVolumetricThresholdCalibrationDispenseStepVM(_DispenseStepArgs)
                        {
                            Parent = this
                        };
                        break;
                    case E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.GetScaleWeight:
                        _ViewModel = new TELREVEXCalibrationGetWeightStepVM(_DispenserParent)
                        {
                            Parent = this
                        };
                        break;
                    case E_TELREVEXVolumetricThresholdAdvancedCalibrationVMStatus.CheckScale:
                        _ViewModel = new TELREVEXCalibrationGetSteadyWeightFailedStepVM()
                        {
                            Parent = this
                        };
                        break;
                }
                // ExecuteDispenseProcess reads this property after WaitOne and casts it to the
                // type expected for the status it set.
                CurrentViewModel = _ViewModel;
                if (CurrentViewModel != null)
                {
                    if (CurrentViewModel is TELREVEXCalibrationTareStepVM)
                    {
                        ((TELREVEXCalibrationTareStepVM)CurrentViewModel).Start();
                    }
                    else if (CurrentViewModel is TELREVEXVolumetricThresholdCalibrationDispenseStepVM)
                    {
                        ((TELREVEXVolumetricThresholdCalibrationDispenseStepVM)CurrentViewModel).Start();
                    }
                    else if (CurrentViewModel is TELREVEXCalibrationGetWeightStepVM)
                    {
                        ((TELREVEXCalibrationGetWeightStepVM)CurrentViewModel).Start();
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
    }
}
