/*
 * Keeps a cache of combined dispense recipes built from finished gravimetric dispenses, so that a
 * later request for the same colorant and amount can be matched against the recorded per-circuit
 * steps. AddGravimetricResultDispensingCanItem turns a dispense result into an item. The item
 * holds a copy of the request plus a calculated can item whose circuits carry control words built
 * from the board reports. FindCombinedItem looks an item up by colorant and amount, and
 * DeleteExpiredItems prunes items by canister refill, age and buffer size. These three methods
 * share one ReaderWriterLockSlim: lookups take the read lock, while adding and pruning take the
 * write lock. Limits and modes come from the parent dispenser's features, with fixed defaults when
 * those are absent.
 */
using hDispenserInterfaces;
using syriRo.Protocol;
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace syriRo.Dispenser
{
    using velveVex;
    /// <summary>
    /// Derives from List, so the inherited list members do not enter _Locker; only the methods
    /// below do.
    /// </summary>
    public class TELREVEXCombinedBuffer : List<TELREVEXCombinedItem>
    {
        /// <summary>
        /// Static, so each constructor call replaces the logger shared by every buffer instance.
        /// </summary>
        private static ILog _Log;

        /// <summary>
        /// The read lock is for FindCombinedItem and the write lock is for adding and pruning. A
        /// ReaderWriterLockSlim created this way does not allow recursion, so these methods must
        /// not call one another while holding it.
        /// </summary>
        private ReaderWriterLockSlim _Locker = new ReaderWriterLockSlim();

        private SAETPCPRev1Dispenser _Parent;
        public TELREVEXCombinedBuffer(SAETPCPRev1Dispenser pParent)
        {
            _Log = LogManager.GetLogger(this.GetType().Name);
            this._Parent = pParent;
        }
        public SAETPCPRev1Dispenser Parent
        {
            get
            {
                return _Parent;
            }
        }
        /// <summary>
        /// Upper item count enforced by DeleteExpiredItems; 30 when the parent or its features are
        /// missing.
        /// </summary>
        public int MaxBufferSize
        {
            get
            {
                if (Parent?.CastedDispenserFeatures != null)
                {
                    return Parent.CastedDispenserFeatures.MaxCombinedBufferSize;
                }
                else
                {
                    return 30;
                }
            }
        }
        /// <summary>
        /// Age limit in minutes, measured from each item's LastUsageDateTime; 60 when no features
        /// are available.
        /// </summary>
        public int MaxItemAliveMinutes
        {
            get
            {
                if (Parent?.CastedDispenserFeatures != null)
                {
                    return Parent.CastedDispenserFeatures.MaxCombinedItemAliveMinutes;
                }
                else
                {
                    return 60;
                }
        }
        }
        /// <summary>
        /// Decides whether a canister refill removes the items that use that canister; the default
        /// keeps them.
        /// </summary>
        public E_TelrevexCombinedOnRefillMode RefillMode
        {
            get
            {
                if (Parent?.CastedDispenserFeatures != null)
                {
                    return Parent.CastedDispenserFeatures.CombinedOnRefillMode;
                }
                else
                {
                    return E_TelrevexCombinedOnRefillMode.KeepAlways;
                }
            }
        }
        /// <summary>
        /// Only WithRamps makes AddGravimetricResultDispensingCanItem compute a deceleration ramp,
        /// and it is the default.
        /// </summary>
        public E_TelrevexCombinedMode CombinedMode
        {
            get
            {
                if (Parent?.CastedDispenserFeatures != null)
                {
                    return Parent.CastedDispenserFeatures.CombinedMode;
                }
                else
                {
                    return E_TelrevexCombinedMode.WithRamps;
                }
            }
        }
        /// <summary>
        /// Returns the first cached item whose recorded request has the same colorant, an equal
        /// amount and the same by-weight flag, or null when there is no usable match.
        /// </summary>
        public TELREVEXCombinedItem FindCombinedItem(IDispensingCanItem pCanItem)
        {
            this._Locker.EnterReadLock();
            try
            {
                TELREVEXCombinedItem retObject = null;
                // Without component info or an amount on the request, null is returned and nothing
                // is searched.
                if (pCanItem?.ComponentInfo != null)
                {
                    if(pCanItem?.Amount != null)
                    {
                        retObject = this.FirstOrDefault(item =>
                        {
                            if(item?.GravimetricCanItem?.ComponentInfo != null)
                            {
                                if(item?.GravimetricCanItem?.Amount != null)
                                {
                                    // A colorant matches by code, compared ignoring case in the
                                    // current culture, when the request has a code, or by ID when
                                    // the request's ID is positive; either one is enough.
                                    if((!string.IsNullOrEmpty(pCanItem.ComponentInfo.ColorantCode) && item.GravimetricCanItem.ComponentInfo.ColorantCode.Equals(pCanItem.ComponentInfo.ColorantCode, StringComparison.CurrentCultureIgnoreCase)) ||
                                        (pCanItem.ComponentInfo.ColorantID > 0 && item.GravimetricCanItem.ComponentInfo.ColorantID == pCanItem.ComponentInfo.ColorantID))
                                    {
                                        // The stored RequiredAmount is compared with what the
                                        // request still has to dispense, not with what it
                                        // originally required. The by-weight flags must also
                                        // agree, so an amount by weight never matches the same
                                        // number by volume.
                                        if(item.GravimetricCanItem.Amount.RequiredAmount.Amount == pCanItem.Amount.RemainingToDispenseAmount.Amount && 
                                            item.GravimetricCanItem.Amount.RequiredAmount.IsAmountByWeight == pCanItem.Amount.RequiredAmount.IsAmountByWeight)
                                        {
                                            // Every circuit of the stored gravimetric item must
                                            // belong to a canister associated with the same
                                            // colorant; for an item with no circuits, All yields
                                            // true.
                                            return item.GravimetricCanItem.All(myCirc =>
                                            {
                                                return myCirc?.Circuit?.ParentCanister?.Association != null &&
                                                    (((!string.IsNullOrEmpty(pCanItem.ComponentInfo.ColorantCode) && 
                                                        myCirc.Circuit.ParentCanister.Association.ColorantCode.Equals(pCanItem.ComponentInfo.ColorantCode, StringComparison.CurrentCultureIgnoreCase)) ||
                                                    (pCanItem.ComponentInfo.ColorantID > 0 && myCirc.Circuit.ParentCanister.Association.ColorantID == pCanItem.ComponentInfo.ColorantID)));
                                            });
                                        }
                                    }
                                }
                            }
                            return false;
                        });
                        if(retObject != null)
                        {
                            // A hit is dropped when it has no calculated circuits, or when its
                            // required ml is below the largest CombinedDispenseMinThresholdMl
                            // among its circuits. For example, thresholds of 0.5 and 2 ml with 1.5
                            // ml required give null.
                            if(retObject.CalculatedCanItem == null || retObject.CalculatedCanItem.Count <= 0|| retObject.CalculatedCanItem.Amount.RequiredAmount.Ml < retObject.CalculatedCanItem.Max(item => (item.Circuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).CombinedDispenseMinThresholdMl))
                            {
                                retObject = null;
                            }
                        }
                    }
                }
                return retObject;
            }
            catch(Exception exc)
            {
                // Errors are logged and rethrown; the finally block still releases the read lock.
                _Log.Error("Runtime error", exc);
                throw;
            }
            finally
            {
                this._Locker.ExitReadLock();
            }
        }
        /// <summary>
        /// Builds a cache entry from a finished gravimetric dispense. Only items whose calibration
        /// info is a TELREVEXGravimetricDispensingItem are considered. Any failure while building
        /// leaves the buffer unchanged.
        /// </summary>
        public void AddGravimetricResultDispensingCanItem(IDispensingCanItem pCanItem)
        {
            try
            {
                if (pCanItem != null && pCanItem.DispenserCalibrationInfo != null && pCanItem.DispenserCalibrationInfo is TELREVEXGravimetricDispensingItem)
                {
                    var combinedItem = new TELREVEXCombinedItem()
                    {
                        GravimetricCanItem = new hDispensingCanItem(new hDispensingCan())
                        {
                            Amount = pCanItem.Amount.Clone() as IDispensingAmount,
                            ApplicationSpecificInfo = pCanItem.ApplicationSpecificInfo,
                            CanItemStatus = E_DispensingCanItemStatus.Unknown,
                            ComponentInfo = pCanItem.ComponentInfo,
                            DispenseExternally = pCanItem.DispenseExternally,
                            DispenserCalibrationInfo = pCanItem.DispenserCalibrationInfo,
                            DispensingType = pCanItem.DispensingType,
                            InvolvedDevices = pCanItem.InvolvedDevices
                        }
                    };
                    // Zeroes the dispensed amount of the cloned Amount so that the stored request
                    // reads as not yet dispensed.
                    combinedItem.GravimetricCanItem.Amount.DispensedAmount.Amount = 0;
                    // Set only after every sub-item has been processed; any exception in the inner
                    // try leaves it false, so nothing is added.
                    bool shouldAdd = false;
                    try
                    {
                        var newCalculatedCanItem = new hDispensingCanItem();
                        newCalculatedCanItem.ComponentInfo = pCanItem.ComponentInfo;
                        newCalculatedCanItem.Amount = (IDispensingAmount)pCanItem.Amount.Clone();
                        TELREVEXGravimetricDispensingItem gravimetricItem = pCanItem.DispenserCalibrationInfo as TELREVEXGravimetricDispensingItem;
                        // Needs at least one board sub-item, and every board report must be
                        // present with no anomaly; otherwise nothing is cached.
                        if (gravimetricItem.BoardsCurrentSubItems.Count > 0)
                        {
                            if(gravimetricItem.BoardsCurrentSubItems.All(item=>item.BoardReport != null && !item.BoardReport.AnomalyDuringDispense))
                            {
                                foreach (var subItem in gravimetricItem.BoardsCurrentSubItems)
                                {
                                    foreach (var circItem in subItem)
                                    {
                                        // Each dispensed circuit becomes a replay step without
                                        // flushing.
                                        var circuitCombinedItem = new hDispensingCanItemCircuit()
                                        {
                                            Circuit = circItem.Circuit,
                                            DispensingType = E_DispensingType.WithoutFlushing,
                                            Parent = newCalculatedCanItem
                                        };
                                        circuitCombinedItem.Amount = (IDispensingAmount)circItem.Amount.Clone();
                                        // The replay requires exactly what the circuit actually
                                        // dispensed during the gravimetric run.
                                        circuitCombinedItem.Amount.RequiredAmount.Amount = circuitCombinedItem.Amount.DispensedAmount.Amount;
                                        TELREVEXCombinedVolumetricCompControlWord dispensingControlWord = new TELREVEXCombinedVolumetricCompControlWord()
                                        {
                                            Circuit = circuitCombinedItem.Circuit.Settings.PumpNumber,
                                        };
                                        dispensingControlWord.SuckBackDirection = circItem.SuckBackDataArgs.SuckBackDirection;
                                        dispensingControlWord.SuckBackSteps = circItem.SuckBackDataArgs.SuckBackSteps;
                                        dispensingControlWord.SuckBackSpeedRpm = circItem.SuckBackDataArgs.SuckBackSpeedRpm;
                                        int additionalWaitingTime = 0;
                                        try
                                        {
                                            // Looks for an extra wait before suck-back in the
                                            // circuit's volumetric thresholds. A non-TELREVEX
                                            // calibration or missing thresholds leave the wait at
                                            // 0, and any exception is swallowed with the same
                                            // result.
                                            var circObject = Parent?.Circuits?.ElementAt(dispensingControlWord.CircuitIndex);
                                            if (circObject?.Calibration != null)
                                            {
                                                var calObject = circObject.Calibration as TELREVEXCalibrationData;
                                                if (calObject?.VolumetricThresholds != null)
                                                {
                                                    // Thresholds are sorted by ml in descending order,
                                                    // so the first one not above the required ml wins.
                                                    // For example, with 10 ml→5 and 50 ml→12 and 30 ml
                                                    // required, the 50 ml entry is skipped and 5 is
                                                    // used.
                                                    var volThresholds = calObject.VolumetricThresholds.Childs.OrderByDescending(child => child.Ml);
                                                    bool found = false;
                                                    for (int i = 0; i < volThresholds.Count() && !found; i++)
                                                    {
                                                        var child = volThresholds.ElementAt(i);
                                                        if (child.Ml <= circuitCombinedItem.Amount.RequiredAmount.Ml)
                                                        {
                                                            additionalWaitingTime = child.WaitingTimeDsec;
                                                            found = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch { }
                                        // Uses the longer of the drops waiting time and the
                                        // threshold wait.
                                        dispensingControlWord.WaitingTimeBeforeSuckBackDsec = Math.Max(circItem.CalculatedCircuitCalibrationData.DropsWaitingTimeDSec, additionalWaitingTime);
                                        dispensingControlWord.DispenseDirection = E_TELREVEXMotorDirection.Forward;
                                        // LowSpeed and Drops use their own speeds; HighSpeed,
                                        // InRamp and any other start mode use the high speed.
                                        switch (circItem.CalculatedCircuitCalibrationData.StartMode)
                                        {
                                            case E_GravimetricDispenseStartMode.HighSpeed:
                                            case E_GravimetricDispenseStartMode.InRamp:
                                            default:
                                                dispensingControlWord.DispenseSpeedPerc = circItem.CalculatedCircuitCalibrationData.HighSpeedInfo.SpeedPerc;
                                                break;
                                            case E_GravimetricDispenseStartMode.LowSpeed:
                                                dispensingControlWord.DispenseSpeedPerc = circItem.CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc;
                                                break;
                                            case E_GravimetricDispenseStartMode.Drops:
                                                dispensingControlWord.DispenseSpeedPerc = circItem.CalculatedCircuitCalibrationData.DropsSpeedPerc;
                                                break;
                                        }
                                        // A secondary circuit on the primary's board replays only
                                        // up to the board's EndRampSteps; the primary, and
                                        // circuits on other boards, replay the board's TotalSteps.
                                        if (circItem.IsPrimary)
                                        {
                                            dispensingControlWord.DispenseSteps = subItem.BoardReport.TotalSteps;
                                        }
                                        else if (circItem.IsSameBoardThanPrimary)
                                        {
                                            dispensingControlWord.DispenseSteps = subItem.BoardReport.EndRampSteps;
                                        }
                                        else
                                        {
                                            dispensingControlWord.DispenseSteps = subItem.BoardReport.TotalSteps;
                                        }
                                        // Suck-back steps are subtracted from the dispense steps,
                                        // floored at 0: 5000 and 200 give 4800, while 150 and 200
                                        // give 0.
                                        if (dispensingControlWord.DispenseSteps > dispensingControlWord.SuckBackSteps)
                                        {
                                            dispensingControlWord.DispenseSteps -= dispensingControlWord.SuckBackSteps;
                                        }
                                        else
                                        {
                                            dispensingControlWord.DispenseSteps = 0;
                                        }
                                        // Only WithRamps sets a ramp; other modes leave the ramp
                                        // fields of the control word untouched.
                                        switch(CombinedMode)
                                        {
                                            case E_TelrevexCombinedMode.WithRamps:
                                                {
                                                    // Needs a real ramp segment, meaning the end steps
                                                    // are positive and lie after the start steps.
                                                    if (subItem.BoardReport.EndRampSteps > 0 && subItem.BoardReport.StartingRampSteps < subItem.BoardReport.EndRampSteps)
                                                    {
                                                        double highSpeedStepsOnSec2 = TELREVEXDefault.GetSpeedStepsOnSec2FromPerc(circItem.CalculatedCircuitCalibrationData.HighSpeedInfo.SpeedPerc);
                                                        double lowSpeedStepsOnSec2 = TELREVEXDefault.GetSpeedStepsOnSec2FromPerc(circItem.CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc);
                                                        uint diffSteps = subItem.BoardReport.EndRampSteps - subItem.BoardReport.StartingRampSteps;
                                                        // The time of a linear speed change over diffSteps
                                                        // is the distance divided by the mean speed,
                                                        // 2·d/(high+low), and the acceleration is the speed
                                                        // difference over that time. For example, d = 1000,
                                                        // high = 3000 and low = 1000 give a time of 0.5 and
                                                        // an acceleration of 4000.
                                                        double SqrtRampTimeSec = (2 * diffSteps) / (highSpeedStepsOnSec2 + lowSpeedStepsOnSec2);
                                                        if (SqrtRampTimeSec > 0)
                                                        {
                                                            double rampAcceleration = (highSpeedStepsOnSec2 - lowSpeedStepsOnSec2) / SqrtRampTimeSec;
                                                            try
                                                            {
                                                                // The checked cast throws when the rounded value
                                                                // exceeds the range of short; the swallowed
                                                                // exception leaves the ramp and NeedToChangeRamp as
                                                                // they were.
                                                                dispensingControlWord.DecelerationRamp = checked((short)Math.Round(rampAcceleration));
                                                                dispensingControlWord.NeedToChangeRamp = true;
                                                            }
                                                            catch { }
                                                        }
                                                    }
                                                    break;
                                                }
                                        }
                                        circuitCombinedItem.DispenserCalibrationInfo = dispensingControlWord;
                                        newCalculatedCanItem.Add(circuitCombinedItem);
                                    }
                                    // Assigned on each board pass, and every pass shares the same
                                    // calculated item. If the board sub-items hold no circuits,
                                    // the item stays empty, and FindCombinedItem then rejects it.
                                    combinedItem.CalculatedCanItem = newCalculatedCanItem;
                                }
                                shouldAdd = true;
                            }
                        }
                    }
                    catch { }
                    if (shouldAdd)
                    {
                        // Only the insertion takes the write lock, while building the item runs
                        // unlocked. No duplicate check or size limit applies here;
                        // DeleteExpiredItems trims the buffer.
                        this._Locker.EnterWriteLock();
                        try
                        {
                            this.Add(combinedItem);
                        }
                        finally
                        {
                            this._Locker.ExitWriteLock();
                        }
                    }
                }
            }
            catch(Exception exc)
            {
                // Failures outside the inner try, such as cloning the request's Amount, are logged
                // and rethrown.
                _Log.Error("Runtime error", exc);
                throw;
            }
        }
        public void DeleteExpiredItems()
        {
            try
            {
                // Prunes by age and size only, because no refilled canister is given.
                this.DeleteExpiredItems(null, false);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Collects the items to remove in three passes (refill, then age, then size) and removes
        /// them all under one write lock.
        /// </summary>
        public void DeleteExpiredItems(ICanister pRefilledCanister, bool pIsBatchChanged)
        {
            this._Locker.EnterWriteLock();
            try
            {
                List<TELREVEXCombinedItem> myItemsToDelete = new List<TELREVEXCombinedItem>();
                if (pRefilledCanister != null)
                {
                    bool shouldDeleteByRefill = false;
                    // DeleteOnRefill removes on every refill, and DeleteOnBatchChanged only when
                    // pIsBatchChanged is true; KeepAlways and any other mode remove nothing for
                    // the refill.
                    switch (this.RefillMode)
                    {
                        case E_TelrevexCombinedOnRefillMode.DeleteOnRefill:
                            shouldDeleteByRefill = true;
                            break;
                        case E_TelrevexCombinedOnRefillMode.DeleteOnBatchChanged:
                            shouldDeleteByRefill = pIsBatchChanged;
                            break;
                        case E_TelrevexCombinedOnRefillMode.KeepAlways:
                        default:
                            break;
                    }
                    if (shouldDeleteByRefill)
                    {
                        // Matches items in which any calculated circuit's parent canister is the
                        // same refilled canister object.
                        myItemsToDelete.AddRange(this.Where(item => item?.CalculatedCanItem != null && item.CalculatedCanItem.Any(myCirc => myCirc?.Circuit?.ParentCanister == pRefilledCanister)));
                    }
                }
                // Age is measured with local DateTime.Now against LastUsageDateTime; items already
                // picked by the refill pass are not added twice.
                myItemsToDelete.AddRange(this.Where(item => (DateTime.Now - item.LastUsageDateTime).TotalMinutes > this.MaxItemAliveMinutes).Where(item => !myItemsToDelete.Contains(item)));
                // If the count left after the first two passes still exceeds MaxBufferSize, the
                // surplus with the oldest LastUsageDateTime is taken. For example, 35 items with 2
                // expired and a maximum of 30 leave 33, so 3 are taken.
                int cntNewBuffer = this.Count - myItemsToDelete.Count;
                if (cntNewBuffer > this.MaxBufferSize)
                {
                    myItemsToDelete.AddRange(this.OrderBy(item => item.LastUsageDateTime).Take(cntNewBuffer - this.MaxBufferSize));
                }
                foreach (var item in myItemsToDelete)
                {
                    this.Remove(item);
                }
            }
            catch(Exception exc)
            {
                // Logged and rethrown; the finally block releases the write lock.
                _Log.Error("Runtime error", exc);
                throw;
            }
            finally
            {
                this._Locker.ExitWriteLock();
            }
        }
    }
}
