/*
 * Models one pump circuit taking part in a gravimetric dispense and turns its calibration into the
 * parameters written to a board. Each item reads its circuit and amount through its parent can
 * item circuit, keeps its own single-circuit calibration, and holds a second, calculated
 * calibration that TryToAddSecondaryCircuits derives when several circuits dispense together. That
 * method is called on the item meant to be primary. It clones each item's calibration, aligns the
 * secondaries' speeds and ramp points, may recurse to form a high-flow group on a second board,
 * and on success sets weight-fraction points and required grams on every expected amount.
 * ToBoardDispenseDataArgs then reads the calculated calibration, so running the combination first
 * changes what is sent to the board.
 */
namespace syriRo.Dispenser
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Protocol;
    using hDispenserInterfaces;
    using velveVex;

    /// <summary>
    /// One circuit's role in a gravimetric dispense (primary, standard secondary or high-flow
    /// secondary), with its calibration and its expected-amount bookkeeping; setters raise
    /// PropertyChanged only when the value actually changes.
    /// </summary>
    public class TELREVEXGravimetricDispensingItemCircuit : System.ComponentModel.INotifyPropertyChanged
    {
        // Fields

        private ILog _Log;
        /// <summary>
        /// Role of this circuit in a combined dispense; IsPrimary is derived from it.
        /// </summary>
        private E_TELREVEXGravimetricItemCircuitType _GravimetricType;
        /// <summary>
        /// The circuit's own calibration result, used unchanged as the source that every
        /// combination attempt clones from.
        /// </summary>
        private TELREVEXGetGravimetricDispenseDataResult _SingleCircuitCalibrationData;
        /// <summary>
        /// Working copy adjusted by TryToAddSecondaryCircuits; null until a combination has run or
        /// until ToBoardDispenseDataArgs falls back to the single-circuit data.
        /// </summary>
        private TELREVEXGetGravimetricDispenseDataResult _CalculatedCircuitCalibrationData;
        private bool _ReportRead;
        /// <summary>
        /// Defaults to true, so an item that never joins a combination behaves as if it shares the
        /// primary's board.
        /// </summary>
        private bool _IsSameBoardThanPrimary = true;
        private IDispensingCanItemCircuit _ParentDispensingCanItemCircuit;
        /// <summary>
        /// Created up front, so ExpectedAmount is never null unless a caller sets it to null.
        /// </summary>
        private TELREVEXGravimetricDispensingItemCircuitExpectedAmount _ExpectedAmount = new TELREVEXGravimetricDispensingItemCircuitExpectedAmount();

        // Constructor

        public TELREVEXGravimetricDispensingItemCircuit()
        {
            // The logger is named after the runtime type, so a derived class logs under its own
            // name.
            _Log = LogManager.GetLogger(GetType().Name);
        }

        // Public Properties

        public E_TELREVEXGravimetricItemCircuitType GravimetricType
        {
            get
            {
                return _GravimetricType;
            }
            set
            {
                if (_GravimetricType != value)
                {
                    _GravimetricType = value;
                    // IsPrimary is computed from GravimetricType, so its change notification has
                    // to go out together with this one.
                    OnPropertyChanged("GravimetricType");
                    OnPropertyChanged("IsPrimary");
                }
            }
        }

        public bool IsPrimary
        {
            get
            {
                // Only StandardPrimaryCircuit counts as primary; both secondary kinds and any
                // other value give false.
                switch (GravimetricType)
                {
                    case E_TELREVEXGravimetricItemCircuitType.StandardPrimaryCircuit:
                        return true;
                    case E_TELREVEXGravimetricItemCircuitType.StandardSecondaryCircuit:
                    case E_TELREVEXGravimetricItemCircuitType.HighFlowSecondaryCircuit:
                        return false;
                    default:
                        return false;
                }
            }
        }

        public bool IsSameBoardThanPrimary
        {
            get
            {
                return _IsSameBoardThanPrimary;
            }
            set
            {
                if (_IsSameBoardThanPrimary != value)
                {
                    _IsSameBoardThanPrimary = value;
                    OnPropertyChanged("IsSameBoardThanPrimary");
                }
            }
        }

        public ICircuit Circuit
        {
            get
            {
                // Without a parent there is no circuit, and every member that reads
                // Circuit.Settings then throws.
                if (ParentDispensingCanItemCircuit != null)
                {
                    return ParentDispensingCanItemCircuit.Circuit;
                }
                return null;
            }
        }

        public TELREVEXWriteGravimetricSuckBackDataArgs SuckBackDataArgs
        {
            get
            {
                try
                {
                    TELREVEXWriteGravimetricSuckBackDataArgs retObj = new TELREVEXWriteGravimetricSuckBackDataArgs()
                    {
                        Circuit = Circuit.Settings.PumpNumber
                    };
                    // If Circuit is null or not a TELREVEXCircuit, the resulting exception is logged
                    // and rethrown. Suck back always runs in reverse with no wait.
                    var suckBackCalib = (Circuit as TELREVEXCircuit).CastedCalibration.SuckBack;
                    retObj.SuckBackDirection = E_TELREVEXMotorDirection.Reverse;
                    // Speed and step count come from the circuit's own suck-back calibration.
                    retObj.SuckBackSpeedPerc = suckBackCalib.SpeedPerc;
                    retObj.SuckBackSteps = suckBackCalib.Steps;
                    retObj.WaitingTimeBeforeSuckBackDsec = 0;
                    return retObj;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }

        public TELREVEXGravimetricDispensingItemCircuitExpectedAmount ExpectedAmount
        {
            get
            {
                // The calculations in TryToAddSecondaryCircuits read ExpectedStopPointG and
                // ScaleWeightDigits from here and write the weight-fraction points back into it.
                return _ExpectedAmount;
            }
            set
            {
                if (_ExpectedAmount != value)
                {
                    _ExpectedAmount = value;
                    OnPropertyChanged("ExpectedAmount");
                }
            }
        }

        public TELREVEXGetGravimetricDispenseDataResult SingleCircuitCalibrationData
        {
            get
            {
                return _SingleCircuitCalibrationData;
            }
            set
            {
                if (_SingleCircuitCalibrationData != value)
                {
                    _SingleCircuitCalibrationData = value;
                    OnPropertyChanged("SingleCircuitCalibrationData");
                }
            }
        }

        public TELREVEXGetGravimetricDispenseDataResult CalculatedCircuitCalibrationData
        {
            get
            {
                return _CalculatedCircuitCalibrationData;
            }
            set
            {
                if (_CalculatedCircuitCalibrationData != value)
                {
                    _CalculatedCircuitCalibrationData = value;
                    OnPropertyChanged("CalculatedCircuitCalibrationData");
                }
            }
        }

        public bool ReportRead
        {
            get
            {
                return _ReportRead;
            }
            set
            {
                if (_ReportRead != value)
                {
                    _ReportRead = value;
                    OnPropertyChanged("ReportRead");
                }
            }
        }

        public IDispensingCanItemCircuit ParentDispensingCanItemCircuit
        {
            get
            {
                return _ParentDispensingCanItemCircuit;
            }
            set
            {
                if (_ParentDispensingCanItemCircuit != value)
                {
                    _ParentDispensingCanItemCircuit = value;
                    OnPropertyChanged("ParentDispensingCanItemCircuit");
                }
            }
        }

        public IDispensingAmount Amount
        {
            get
            {
                // Null without a parent; TryToAddSecondaryCircuits writes required grams through
                // it, so a combination on an unparented item ends in its catch block and returns
                // false.
                if (ParentDispensingCanItemCircuit != null)
                {
                    return ParentDispensingCanItemCircuit.Amount;
                }
                return null;
            }
        }

        public int BoardIndex
        {
            get
            {
                try
                {
                    // Gives -1 when there is no circuit, so two items without a circuit compare as
                    // being on the same board.
                    if (Circuit != null)
                    {
                        return Circuit.Settings.BoardIndex;
                    }
                    return -1;
                }
                catch
                {
                    throw;
                }
            }
        }

        // Public Methods

        public TELREVEXWriteGravimetricDispenseDataArgs ToBoardDispenseDataArgs()
        {
            try
            {
                TELREVEXWriteGravimetricDispenseDataArgs retObj = null;
                // With no combination computed, the circuit dispenses with its own calibration; if
                // both calibrations are null the next line throws, and the error is logged and
                // rethrown.
                if (CalculatedCircuitCalibrationData == null)
                {
                    CalculatedCircuitCalibrationData = SingleCircuitCalibrationData;
                }
                // A circuit already within tolerance gets no board arguments, and the method
                // returns null.
                if (CalculatedCircuitCalibrationData.StartMode != E_GravimetricDispenseStartMode.AlreadyInTolerance)
                {
                    // Both pump words hold a single bit for this output, for example
                    // BoardOutputIndex 3 gives 8. Gram values are converted with the expected
                    // amount's scale digits, and the tolerated weight also uses the parent's
                    // truncate setting. Speed percentages are converted to rpm, and the minimum
                    // time to change dispense step is fixed at 30.
                    retObj = new TELREVEXWriteGravimetricDispenseDataArgs()
                    {
                        BoardIndex = BoardIndex,
                        PrimaryPumpsWord = (int)Math.Pow(2, Circuit.Settings.BoardOutputIndex),
                        SecondaryPumpsWord = (int)Math.Pow(2, Circuit.Settings.BoardOutputIndex),
                        HighSpeedRpm = TELREVEXDefault.GetSpeedRpmFromPerc(CalculatedCircuitCalibrationData.HighSpeedInfo.SpeedPerc),
                        HighSpeedIncreaseMinWeight = TELREVEXDefault.ConvertGToBoardWeight(CalculatedCircuitCalibrationData.HighSpeedInfo.IncreaseMinWeightG, ExpectedAmount.ScaleWeightDigits),
                        HighSpeedIncreaseTimeOutDsec = CalculatedCircuitCalibrationData.HighSpeedInfo.IncreaseMinWeightTimeOutDSec,
                        LowSpeedRpm = TELREVEXDefault.GetSpeedRpmFromPerc(CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc),
                        LowSpeedIncreaseMinWeight = TELREVEXDefault.ConvertGToBoardWeight(CalculatedCircuitCalibrationData.LowSpeedInfo.IncreaseMinWeightG, ExpectedAmount.ScaleWeightDigits),
                        LowSpeedIncreaseTimeOutDsec = CalculatedCircuitCalibrationData.LowSpeedInfo.IncreaseMinWeightTimeOutDSec,
                        StartRampWeight = TELREVEXDefault.ConvertGToBoardWeight(CalculatedCircuitCalibrationData.StartRampG, ExpectedAmount.ScaleWeightDigits),
                        StopRampWeight = TELREVEXDefault.ConvertGToBoardWeight(CalculatedCircuitCalibrationData.StopRampG, ExpectedAmount.ScaleWeightDigits),
                        StartDropsWeight = TELREVEXDefault.ConvertGToBoardWeight(CalculatedCircuitCalibrationData.StartDropsG, ExpectedAmount.ScaleWeightDigits),
                        ToleratedWeight = TELREVEXDefault.ConvertGToBoardWeight(CalculatedCircuitCalibrationData.ToleratedG, ExpectedAmount.ScaleWeightDigits, ParentDispensingCanItemCircuit.Parent.Amount.Tolerance.TruncateAvailable),
                        DropsSpeedRpm = TELREVEXDefault.GetSpeedRpmFromPerc(CalculatedCircuitCalibrationData.DropsSpeedPerc),
                        DropsSteps = CalculatedCircuitCalibrationData.DropsSteps,
                        WaitingTimeAfterDropsDsec = (short)CalculatedCircuitCalibrationData.DropsWaitingTimeDSec,
                        MinTimeToChangeDispenseStepDsec = 30,
                        StableThresholdWeight = TELREVEXDefault.ConvertGToBoardWeight(CalculatedCircuitCalibrationData.StartWaitForSteadyWeightG, ExpectedAmount.ScaleWeightDigits)
                    };
                    // Secondaries have thresholds collapsed so they stop earlier than the primary:
                    // a standard secondary ends at its ramp stop weight, and a high-flow secondary
                    // ends at its drops start weight; the primary keeps all its thresholds.
                    switch (GravimetricType)
                    {
                        case E_TELREVEXGravimetricItemCircuitType.StandardPrimaryCircuit:
                            break;
                        case E_TELREVEXGravimetricItemCircuitType.StandardSecondaryCircuit:
                            // Drops, stable threshold and tolerance all equal the ramp stop
                            // weight, so this circuit never enters the drops phase.
                            retObj.StartDropsWeight = retObj.StopRampWeight;
                            retObj.StableThresholdWeight = retObj.StopRampWeight;
                            retObj.ToleratedWeight = retObj.StopRampWeight;
                            break;
                        case E_TELREVEXGravimetricItemCircuitType.HighFlowSecondaryCircuit:
                            retObj.StableThresholdWeight = retObj.StartDropsWeight;
                            retObj.ToleratedWeight = retObj.StartDropsWeight;
                            break;
                        default:
                            break;
                    }
                }
                return retObj;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Tries to run this item as primary together with pSecondaryItems; returns true only when
        /// a shared schedule fits below the expected stop point. Items keep the roles and
        /// calculated data set on the way even when the result is false, and exceptions are logged
        /// and turned into false.
        /// </summary>
        public bool TryToAddSecondaryCircuits(IEnumerable<TELREVEXGravimetricDispensingItemCircuit> pSecondaryItems)
        {
            bool retObj = false;
            try
            {
                // Every attempt starts again from a fresh clone of this item's single-circuit
                // data, so earlier adjustments from another attempt or a recursive call are
                // discarded.
                GravimetricType = E_TELREVEXGravimetricItemCircuitType.StandardPrimaryCircuit;
                CalculatedCircuitCalibrationData = this.SingleCircuitCalibrationData.Clone() as TELREVEXGetGravimetricDispenseDataResult;
                CalculatedCircuitCalibrationData.IsPrimary = true;
                IsSameBoardThanPrimary = true;
                // Combining needs the primary to start at high speed and at least one secondary;
                // otherwise the method returns false after the reset above.
                if (SingleCircuitCalibrationData.StartMode == E_GravimetricDispenseStartMode.HighSpeed
                    && pSecondaryItems != null
                    && pSecondaryItems.Count() > 0)
                {
                    foreach (var item in pSecondaryItems)
                    {
                        // Each secondary likewise restarts from a clone of its own calibration and
                        // is marked to stop after the ramp.
                        item.CalculatedCircuitCalibrationData = null;
                        item.GravimetricType = E_TELREVEXGravimetricItemCircuitType.StandardSecondaryCircuit;
                        item.CalculatedCircuitCalibrationData = item.SingleCircuitCalibrationData.Clone() as TELREVEXGetGravimetricDispenseDataResult;
                        item.CalculatedCircuitCalibrationData.IsSecondary = true;
                        item.CalculatedCircuitCalibrationData.StopSecondaryAfterRamp = true;
                        if (item.BoardIndex.Equals(BoardIndex))
                        {
                            item.IsSameBoardThanPrimary = true;
                            // On the primary's board a secondary has to run at the primary's high
                            // speed. Its tail is scaled by the speed ratio, for example 2 ml at
                            // 80% with the primary at 40% gives 2 * 40 / 80 = 1 ml. Its ramp start
                            // is then placed one full tail before the primary's expected stop
                            // point.
                            if (item.CalculatedCircuitCalibrationData.HighSpeedInfo.SpeedPerc != CalculatedCircuitCalibrationData.HighSpeedInfo.SpeedPerc)
                            {
                                item.CalculatedCircuitCalibrationData.HighSpeedInfo.TailMl = item.CalculatedCircuitCalibrationData.HighSpeedInfo.TailMl * CalculatedCircuitCalibrationData.HighSpeedInfo.SpeedPerc / item.CalculatedCircuitCalibrationData.HighSpeedInfo.SpeedPerc;
                                item.CalculatedCircuitCalibrationData.HighSpeedInfo.SpeedPerc = CalculatedCircuitCalibrationData.HighSpeedInfo.SpeedPerc;
                                item.CalculatedCircuitCalibrationData.StartRampG = (ExpectedAmount.ExpectedStopPointG - item.CalculatedCircuitCalibrationData.HighSpeedInfo.FullCalculatedTailG);
                                // When the tail already reaches the stop point, the ramp starts at
                                // 0 and the circuit starts in ramp mode instead of at high speed.
                                if (item.CalculatedCircuitCalibrationData.StartRampG <= 0)
                                {
                                    item.CalculatedCircuitCalibrationData.StartRampG = 0;
                                    item.CalculatedCircuitCalibrationData.StartMode = E_GravimetricDispenseStartMode.InRamp;
                                }
                            }
                            // Low speed is aligned the same way; the tail and the ramp stop are
                            // both scaled by the item's old speed, so the speed itself must be
                            // overwritten last.
                            if (item.CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc != CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc)
                            {
                                item.CalculatedCircuitCalibrationData.LowSpeedInfo.TailMl = item.CalculatedCircuitCalibrationData.LowSpeedInfo.TailMl * CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc / item.CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc;
                                item.CalculatedCircuitCalibrationData.StopRampG = item.CalculatedCircuitCalibrationData.StopRampG * CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc / item.CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc;
                                item.CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc = CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc;
                                // A ramp stop at or below 0 is clamped, and the circuit starts
                                // directly at low speed.
                                if(item.CalculatedCircuitCalibrationData.StopRampG <= 0)
                                {
                                    item.CalculatedCircuitCalibrationData.StopRampG = 0;
                                    item.CalculatedCircuitCalibrationData.StartMode = E_GravimetricDispenseStartMode.LowSpeed;
                                }
                            }
                        }
                    }
                    // Secondaries on other boards, sorted by falling high speed and grouped by
                    // board, so each group's first item is its fastest. The query is deferred, so
                    // each later Count or ElementAt runs it again against the items' current
                    // speeds and returns fresh groups.
                    var differentBoardItems = pSecondaryItems
                        .Where(item => item.BoardIndex != BoardIndex)?
                        .OrderBy(item => -item.CalculatedCircuitCalibrationData.HighSpeedInfo.SpeedPerc)
                        .GroupBy(item => item.BoardIndex);
                    if (differentBoardItems != null && differentBoardItems.Count() > 0)
                    {
                        foreach (var boardOfDiffItems in differentBoardItems)
                        {
                            foreach (var itemOfBoard in boardOfDiffItems)
                            {
                                itemOfBoard.IsSameBoardThanPrimary = false;        // Disable send/refresh weight => Only the first weight is used
                            }
                            // Within a board group every item after the first is aligned to the
                            // first item's speeds, with the same tail scaling and clamping used
                            // for the primary's board; ramp start still uses the primary's
                            // expected stop point.
                            for (int i = 1; i < boardOfDiffItems.Count(); i++)
                            {
                                var currentItem = boardOfDiffItems.ElementAt(i);
                                if (currentItem.CalculatedCircuitCalibrationData.HighSpeedInfo.SpeedPerc != boardOfDiffItems.ElementAt(0).CalculatedCircuitCalibrationData.HighSpeedInfo.SpeedPerc)
                                {
                                    currentItem.CalculatedCircuitCalibrationData.HighSpeedInfo.TailMl = currentItem.CalculatedCircuitCalibrationData.HighSpeedInfo.TailMl * boardOfDiffItems.ElementAt(0).CalculatedCircuitCalibrationData.HighSpeedInfo.SpeedPerc / currentItem.CalculatedCircuitCalibrationData.HighSpeedInfo.SpeedPerc;
                                    currentItem.CalculatedCircuitCalibrationData.HighSpeedInfo.SpeedPerc = boardOfDiffItems.ElementAt(0).CalculatedCircuitCalibrationData.HighSpeedInfo.SpeedPerc;
                                    currentItem.CalculatedCircuitCalibrationData.StartRampG = (ExpectedAmount.ExpectedStopPointG - currentItem.CalculatedCircuitCalibrationData.HighSpeedInfo.FullCalculatedTailG);
                                    if (currentItem.CalculatedCircuitCalibrationData.StartRampG <= 0)
                                    {
                                        currentItem.CalculatedCircuitCalibrationData.StartRampG = 0;
                                        currentItem.CalculatedCircuitCalibrationData.StartMode = E_GravimetricDispenseStartMode.InRamp;
                                    }
                                }
                                if (currentItem.CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc != boardOfDiffItems.ElementAt(0).CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc)
                                {
                                    currentItem.CalculatedCircuitCalibrationData.LowSpeedInfo.TailMl = currentItem.CalculatedCircuitCalibrationData.LowSpeedInfo.TailMl * boardOfDiffItems.ElementAt(0).CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc / currentItem.CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc;
                                    currentItem.CalculatedCircuitCalibrationData.StopRampG = currentItem.CalculatedCircuitCalibrationData.StopRampG * boardOfDiffItems.ElementAt(0).CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc / currentItem.CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc;
                                    currentItem.CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc = boardOfDiffItems.ElementAt(0).CalculatedCircuitCalibrationData.LowSpeedInfo.SpeedPerc;
                                    if (currentItem.CalculatedCircuitCalibrationData.StopRampG <= 0)
                                    {
                                        currentItem.CalculatedCircuitCalibrationData.StopRampG = 0;
                                        currentItem.CalculatedCircuitCalibrationData.StartMode = E_GravimetricDispenseStartMode.LowSpeed;
                                    }
                                }
                            }
                        }
                    }
                    // Now check the dispensed quantity
                    if (pSecondaryItems.All(item => item.BoardIndex.Equals(BoardIndex))
                        || pSecondaryItems.All(item => Math.Abs(item.SingleCircuitCalibrationData.ParentCalibration.MaxSpeed.GetTailOrderOfMagnitudeMl() - SingleCircuitCalibrationData.ParentCalibration.MaxSpeed.GetTailOrderOfMagnitudeMl()) <= 1 /*One Tail / order magnitude is the difference allowed for proper operations*/))
                    {
                        // Reached when every secondary shares the primary's board, or when every
                        // secondary's max-speed tail order of magnitude is within one of the
                        // primary's; the stop point of the joint routine is then the tail left
                        // after both ramps.
                        double routineStopPoint = 0;
                        // If the ramp stops before drops begin, the stop-ramp tails of all
                        // circuits add up. Otherwise the larger of two values is used: the summed
                        // min-speed full tails, or the primary's own stop-ramp tail.
                        if (SingleCircuitCalibrationData.StopRampG < SingleCircuitCalibrationData.StartDropsG)
                        {
                            routineStopPoint = SingleCircuitCalibrationData.StopRampTotTailG + pSecondaryItems.Sum(item => item.SingleCircuitCalibrationData.StopRampTotTailG);
                        }
                        else
                        {
                            routineStopPoint = Math.Max(
                                SingleCircuitCalibrationData.ParentCalibration.StopRampAtMinSpeedInfo.FullCalculatedTailG + pSecondaryItems.Sum(item => item.SingleCircuitCalibrationData.ParentCalibration.StopRampAtMinSpeedInfo.FullCalculatedTailG)
                                , SingleCircuitCalibrationData.StopRampTotTailG);
                        }
                        // The combination only fits if the joint tail ends before the expected
                        // stop point.
                        if (routineStopPoint < ExpectedAmount.ExpectedStopPointG)
                        {
                            // Any secondary forced into ramp or low-speed start above rules out
                            // the shared schedule.
                            if (pSecondaryItems.All(item => item.CalculatedCircuitCalibrationData.StartMode == E_GravimetricDispenseStartMode.HighSpeed))
                            {
                                double highSpeedStopPoint = SingleCircuitCalibrationData.StartRampTotTailG + pSecondaryItems.Sum(item => item.SingleCircuitCalibrationData.StartRampTotTailG);
                                if (highSpeedStopPoint < ExpectedAmount.ExpectedStopPointG)
                                {
                                    // Ramp points are measured back from the expected stop point
                                    // and shared by all circuits; for example with an expected
                                    // stop point of 100 g, high-speed tails summing 30 g and a
                                    // routine stop point of 10 g, the ramp runs from 70 g to 90 g.
                                    CalculatedCircuitCalibrationData.StartRampG = ExpectedAmount.ExpectedStopPointG - highSpeedStopPoint;
                                    CalculatedCircuitCalibrationData.StopRampG = ExpectedAmount.ExpectedStopPointG - routineStopPoint;
                                    foreach (var item in pSecondaryItems)
                                    {
                                        item.CalculatedCircuitCalibrationData.StartRampG = CalculatedCircuitCalibrationData.StartRampG;
                                        item.CalculatedCircuitCalibrationData.StopRampG = CalculatedCircuitCalibrationData.StopRampG;
                                    }
                                    retObj = true;
                                }
                            }
                        }
                        // Values of StartDropsG remains the same
                    }
                    else if (differentBoardItems.Count() == 1)
                    {
                        // Now an HighFlow primary/secondaries may be found
                        var groupedSecondaries = pSecondaryItems.Where(item => item.IsSameBoardThanPrimary);
                        // Reached when the tails differ too much and all other-board secondaries
                        // sit on one single board. Same-board secondaries are first combined with
                        // this primary by recursion, and that result decides whether the high-flow
                        // group is tried; with none on the primary's board it stays true.
                        bool highFlowFound = true;
                        if (groupedSecondaries != null && groupedSecondaries.Count() > 0)
                        {
                            // The recursive call redoes this item's and those secondaries' setup;
                            // any weight-fraction points it writes are replaced below when this
                            // call succeeds.
                            highFlowFound = TryToAddSecondaryCircuits(groupedSecondaries);
                        }
                        if (highFlowFound)
                        {
                            // The other board's items form a sub-group whose first item acts as
                            // primary for the rest of the group; that recursive call decides
                            // whether the group can dispense together.
                            var groupedHighFlowSecondaries = differentBoardItems.ElementAt(0);
                            if (groupedHighFlowSecondaries.Count() > 1)
                            {
                                List<TELREVEXGravimetricDispensingItemCircuit> secondaries = new List<TELREVEXGravimetricDispensingItemCircuit>();
                                for (int i = 1; i < groupedHighFlowSecondaries.Count(); i++)
                                {
                                    secondaries.Add(groupedHighFlowSecondaries.ElementAt(i));
                                }
                                highFlowFound = groupedHighFlowSecondaries.ElementAt(0).TryToAddSecondaryCircuits(secondaries);
                            }
                            // Every item of the other board becomes a high-flow secondary that
                            // keeps running after the ramp and neither refreshes nor sends weight.
                            // This happens even when the sub-group could not be combined.
                            foreach (var highFlowSecondary in groupedHighFlowSecondaries)
                            {
                                highFlowSecondary.IsSameBoardThanPrimary = false;   // Hi Flow items doesn't refresh / send weight
                                highFlowSecondary.CalculatedCircuitCalibrationData.IsSecondary = true;
                                highFlowSecondary.CalculatedCircuitCalibrationData.StopSecondaryAfterRamp = false;
                                highFlowSecondary.GravimetricType = E_TELREVEXGravimetricItemCircuitType.HighFlowSecondaryCircuit;
                            }
                            if (highFlowFound)
                            {
                                foreach (var highFlowSecondary in groupedHighFlowSecondaries)
                                {
                                    // High-flow points are shifted back by the primary's
                                    // start-ramp tail and clamped at 0; for example a drops start
                                    // of 50 g with a 20 g tail becomes 30 g.
                                    highFlowSecondary.CalculatedCircuitCalibrationData.StartRampG -= CalculatedCircuitCalibrationData.StartRampTotTailG;
                                    highFlowSecondary.CalculatedCircuitCalibrationData.StopRampG -= CalculatedCircuitCalibrationData.StartRampTotTailG;
                                    highFlowSecondary.CalculatedCircuitCalibrationData.StartDropsG -= CalculatedCircuitCalibrationData.StartRampTotTailG;
                                    highFlowSecondary.CalculatedCircuitCalibrationData.StartRampG = Math.Max(highFlowSecondary.CalculatedCircuitCalibrationData.StartRampG, 0);
                                    highFlowSecondary.CalculatedCircuitCalibrationData.StopRampG = Math.Max(highFlowSecondary.CalculatedCircuitCalibrationData.StopRampG, 0);
                                    highFlowSecondary.CalculatedCircuitCalibrationData.StartDropsG = Math.Max(highFlowSecondary.CalculatedCircuitCalibrationData.StartDropsG, 0);
                                }
                                // The check reads the first high-flow item: its drops start must
                                // cover its own low-speed full tail. Its drops start plus its
                                // low-speed tail then decides how far the primary's ramp points
                                // move back.
                                if (groupedHighFlowSecondaries.ElementAt(0).CalculatedCircuitCalibrationData.StartDropsG >= groupedHighFlowSecondaries.ElementAt(0).CalculatedCircuitCalibrationData.LowSpeedInfo.FullCalculatedTailG)
                                {
                                    if (groupedHighFlowSecondaries.ElementAt(0).CalculatedCircuitCalibrationData.StartDropsG + groupedHighFlowSecondaries.ElementAt(0).CalculatedCircuitCalibrationData.LowSpeedInfo.TailG >= CalculatedCircuitCalibrationData.StartRampG)
                                    {
                                        // When the high-flow item ends inside the primary's ramp,
                                        // only the ramp start moves earlier; when it ends at or
                                        // after the ramp stop, both points move earlier by its
                                        // drops start.
                                        if (groupedHighFlowSecondaries.ElementAt(0).CalculatedCircuitCalibrationData.StartDropsG + groupedHighFlowSecondaries.ElementAt(0).CalculatedCircuitCalibrationData.LowSpeedInfo.TailG < CalculatedCircuitCalibrationData.StopRampG)
                                        {
                                            CalculatedCircuitCalibrationData.StartRampG -= groupedHighFlowSecondaries.ElementAt(0).CalculatedCircuitCalibrationData.StartDropsG;
                                            CalculatedCircuitCalibrationData.StartRampG = Math.Max(CalculatedCircuitCalibrationData.StartRampG, 0);
                                        }
                                        else
                                        {
                                            CalculatedCircuitCalibrationData.StartRampG -= groupedHighFlowSecondaries.ElementAt(0).CalculatedCircuitCalibrationData.StartDropsG;
                                            CalculatedCircuitCalibrationData.StartRampG = Math.Max(CalculatedCircuitCalibrationData.StartRampG, 0);
                                            CalculatedCircuitCalibrationData.StopRampG -= groupedHighFlowSecondaries.ElementAt(0).CalculatedCircuitCalibrationData.StartDropsG;
                                            CalculatedCircuitCalibrationData.StopRampG = Math.Max(CalculatedCircuitCalibrationData.StopRampG, 0);
                                        }
                                    }
                                    // Success requires the primary to keep a positive ramp stop
                                    // and the high-flow item a positive drops start; if the check
                                    // above fails, the result stays false.
                                    retObj = CalculatedCircuitCalibrationData.StopRampG > 0 && groupedHighFlowSecondaries.ElementAt(0).CalculatedCircuitCalibrationData.StartDropsG > 0;
                                }
                            }
                        }
                    }
                    if (retObj)
                    {
                        // Each circuit's share of the scale reading is its high-speed tail over
                        // the summed tails. For example, a primary with 3 g and one secondary with
                        // 1 g give 0.75 and 0.25.
                        double totalWeightToBeDispensed = CalculatedCircuitCalibrationData.HighSpeedInfo.TailG + pSecondaryItems.Sum(item => item.CalculatedCircuitCalibrationData.HighSpeedInfo.TailG);
                        double stopPoint = 0;
                        // With a high-flow group, the primary dispenses alone from that group's
                        // drops start. Otherwise it dispenses alone from its ramp stop plus its
                        // own low-speed tail, added once for each secondary.
                        var highFlowRecipe = pSecondaryItems.FirstOrDefault(item => item.GravimetricType == E_TELREVEXGravimetricItemCircuitType.HighFlowSecondaryCircuit);
                        if (highFlowRecipe != null)
                        {
                            stopPoint = highFlowRecipe.CalculatedCircuitCalibrationData.StartDropsG;
                        }
                        else
                        {
                            stopPoint = CalculatedCircuitCalibrationData.StopRampG + pSecondaryItems.Sum(item => CalculatedCircuitCalibrationData.LowSpeedInfo.TailG);
                        }
                        ExpectedAmount.WeightFractionPoints = new List<TELREVEXGravimetricDispensingCircuitWeightFractionPoint>();
                        // Rounded to the scale's digits so the breakpoint matches values the scale
                        // can report.
                        stopPoint = Math.Round(stopPoint, ExpectedAmount.ScaleWeightDigits);
                        // The primary owns its fraction of the weight from 0 up to the stop point,
                        // and all of it from there on.
                        ExpectedAmount.WeightFractionPoints.Add(new TELREVEXGravimetricDispensingCircuitWeightFractionPoint()
                        {
                            StartingPointG = 0,
                            WeightFraction = CalculatedCircuitCalibrationData.HighSpeedInfo.TailG / totalWeightToBeDispensed
                        });
                        ExpectedAmount.WeightFractionPoints.Add(new TELREVEXGravimetricDispensingCircuitWeightFractionPoint()
                        {
                            StartingPointG = stopPoint,
                            WeightFraction = 1
                        });
                        // Updater Amaount expeced
                        Amount.RequiredAmount.G = ExpectedAmount.GetDispensedAmountG(ExpectedAmount.ExpectedStopPointG);
                        foreach (var secondary in pSecondaryItems)
                        {
                            // A secondary gets only its starting fraction. It shares the primary's
                            // stop point and stops refreshing after it, and it stops sending
                            // weight there only when it sits on another board.
                            secondary.ExpectedAmount.WeightFractionPoints = new List<TELREVEXGravimetricDispensingCircuitWeightFractionPoint>();
                            secondary.ExpectedAmount.WeightFractionPoints.Add(new TELREVEXGravimetricDispensingCircuitWeightFractionPoint()
                            {
                                StartingPointG = 0,
                                WeightFraction = secondary.CalculatedCircuitCalibrationData.HighSpeedInfo.TailG / totalWeightToBeDispensed
                            });
                            secondary.ExpectedAmount.ExpectedStopPointG = stopPoint;
                            secondary.ExpectedAmount.StopRefreshAfterStopPoint = true;
                            secondary.ExpectedAmount.StopSendWeightAfterStopPoint = !secondary.IsSameBoardThanPrimary;
                            // Required grams are evaluated at the primary's expected stop point,
                            // not at the secondary's own.
                            secondary.Amount.RequiredAmount.G = secondary.ExpectedAmount.GetDispensedAmountG(ExpectedAmount.ExpectedStopPointG);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors end the attempt as a failure without rethrowing, unlike the property and
                // ToBoardDispenseDataArgs; changes already applied to the items remain in place.
                retObj = false;
                _Log.Error("Runtime error", ex);
            }
            return retObj;
        }

        protected virtual void OnPropertyChanged(string pPropertyName)
        {
            // Nothing is raised when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(pPropertyName));
            }
        }

        // Events
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    }
}
