/*
 * Groups gravimetric dispensing circuits into one dispense job and builds from them the data
 * written to a dispensing board. The item is itself a list of circuits, and BoardIndex and
 * ParentDispensingCanItem report a value that all elements share.
 * CalculateBoardsWaitingStartDispensingItem splits waiting or restarting circuits into one
 * sub-item per board and stores them in BoardsCurrentSubItems, which PrepareDispenseData then
 * reads to build each sub-item's DispenseData. After the dispense, SetReportRead stores the board
 * report that SaveGravimetricResults takes its step total from.
 * AreDispensingConditionOkForUpdateParametersOnBoard judges the dispense against values that
 * PrepareDispenseData kept.
 */
using hDispenserInterfaces;
using velveVex;
using syriRo.Protocol;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Each property setter raises PropertyChanged only when the new value differs by !=, so
    /// assigning the same instance again notifies nothing.
    /// </summary>
    public class TELREVEXGravimetricDispensingItem : List<TELREVEXGravimetricDispensingItemCircuit>, INotifyPropertyChanged
    {
        #region VARIABLES
        private ILog _Log = null;
        #endregion
        #region CONSTRUCTOR
        public TELREVEXGravimetricDispensingItem()
        {
            _Log = LogManager.GetLogger(this.GetType().Name);
        }
        #endregion
        #region PROPERTIES
        private TELREVEXWriteGravimetricDispenseDataArgs _DispenseData = null;
        public TELREVEXWriteGravimetricDispenseDataArgs DispenseData
        {
            get
            {
                return _DispenseData;
            }
            set
            {
                if (_DispenseData != value)
                {
                    _DispenseData = value;
                    OnPropertyChanged("DispenseData");
                }
            }
        }

        /// <summary>
        /// PrepareDispenseData leaves this null unless a long suck-back recovery calls for it; it
        /// is then a clone of DispenseData with both speed-increase timeouts set to zero.
        /// </summary>
        private TELREVEXWriteGravimetricDispenseDataArgs _BeginningDispenseData = null;
        public TELREVEXWriteGravimetricDispenseDataArgs BeginningDispenseData
        {
            get
            {
                return _BeginningDispenseData;
            }
            set
            {
                if (value != _BeginningDispenseData)
                {
                    _BeginningDispenseData = value;
                    OnPropertyChanged("BeginningDispenseData");
                }
            }
        }

        /// <summary>
        /// Defaults to true; the per-board sub-items are created with it set to false.
        /// </summary>
        private bool _TareBeforeDispense = true;
        public bool TareBeforeDispense
        {
            get
            {
                return _TareBeforeDispense;
            }
            set
            {
                if (_TareBeforeDispense != value)
                {
                    _TareBeforeDispense = value;
                    OnPropertyChanged("TareBeforeDispense");
                }
            }
        }

        /// <summary>
        /// Yields the board index shared by all circuits, or -1 when the list is empty, when any
        /// element or its Circuit is null, or when any two indexes differ. For example boards 3, 3,
        /// 3 give 3, while 3, 4, 3 give -1.
        /// </summary>
        public int BoardIndex
        {
            get
            {
                int myBoardIndex = -1;
                try
                {
                    myBoardIndex = -1;
                    if (this.Count > 0)
                    {
                        if (this[0] != null && this[0].Circuit != null)
                        {
                            myBoardIndex = this[0].Circuit.Settings.BoardIndex;
                        }
                        if (this.Count > 1)
                        {
                            for (int i = 1; i < this.Count; i++)
                            {
                                if (this[i] != null && this[i].Circuit != null)
                                {
                                    int tBoardIndex = this[i].Circuit.Settings.BoardIndex;
                                    if (tBoardIndex.Equals(myBoardIndex))
                                    {
                                        continue;
                                    }
                                }
                                // Reached for a null element or a differing index; later elements
                                // then compare against -1, so the result stays -1.
                                myBoardIndex = -1;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
                return myBoardIndex;
            }
        }

        /// <summary>
        /// Yields the can item that is the parent of every circuit's can item circuit, compared
        /// with Equals, or null when the list is empty or any element lacks a parent or points to
        /// another one.
        /// </summary>
        public IDispensingCanItem ParentDispensingCanItem
        {
            get
            {
                try
                {
                    IDispensingCanItem myDispensingCanItem = null;
                    if (this.Count > 0)
                    {
                        if (this[0] != null && this[0].ParentDispensingCanItemCircuit != null)
                        {
                            myDispensingCanItem = this[0].ParentDispensingCanItemCircuit.Parent;
                        }
                        if (this.Count > 1)
                        {
                            for (int i = 1; i < this.Count; i++)
                            {
                                if (this[i] == null || this[i].ParentDispensingCanItemCircuit == null || this[i].ParentDispensingCanItemCircuit.Parent == null || !this[i].ParentDispensingCanItemCircuit.Parent.Equals(myDispensingCanItem))
                                {
                                    myDispensingCanItem = null;
                                }
                            }
                        }
                    }
                    return myDispensingCanItem;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Set by CalculateBoardsWaitingStartDispensingItem; when it holds any sub-item,
        /// PrepareDispenseData works on the sub-items instead of on this item's own circuits.
        /// </summary>
        private List<TELREVEXGravimetricDispensingItem> _BoardsCurrentSubItems = null;
        public List<TELREVEXGravimetricDispensingItem> BoardsCurrentSubItems
        {
            get
            {
                return _BoardsCurrentSubItems;
            }
            set
            {
                if (_BoardsCurrentSubItems != value)
                {
                    _BoardsCurrentSubItems = value;
                    OnPropertyChanged("BoardsCurrentSubItems");
                }
            }
        }

        private E_DispenserOperationResult _OperationResult = E_DispenserOperationResult.UNKNOWN;
        public E_DispenserOperationResult OperationResult
        {
            get
            {
                return _OperationResult;
            }
            set
            {
                if (_OperationResult != value)
                {
                    _OperationResult = value;
                    OnPropertyChanged("OperationResult");
                }
            }
        }

        private TELREVEXGetGravimetricDispenseReportResult _BoardReport = null;
        public TELREVEXGetGravimetricDispenseReportResult BoardReport
        {
            get
            {
                return _BoardReport;
            }
            set
            {
                if (_BoardReport != value)
                {
                    _BoardReport = value;
                    OnPropertyChanged("BoardReport");
                }
            }
        }
        #endregion
        #region PUBLIC METHODS
        /// <summary>
        /// Builds one new item per board from the circuits whose can item circuit is WAITING or
        /// MUST_RESTART, grouped by each circuit's BoardIndex, then stores the list in
        /// BoardsCurrentSubItems and returns it. For example circuits on boards 0, 0 and 2 give two
        /// sub-items holding two circuits and one circuit; if no circuit qualifies, the list is
        /// empty.
        /// </summary>
        public IEnumerable<TELREVEXGravimetricDispensingItem> CalculateBoardsWaitingStartDispensingItem()
        {
            try
            {
                List<TELREVEXGravimetricDispensingItem> myMultilpleDispItem = null;
                var myGroupedMultiItem = this.Where(item => item.ParentDispensingCanItemCircuit.CanItemStatus == E_DispensingCanItemStatus.WAITING || item.ParentDispensingCanItemCircuit.CanItemStatus == E_DispensingCanItemStatus.MUST_RESTART).GroupBy(item => item.BoardIndex);
                if (myGroupedMultiItem != null)
                {
                    myMultilpleDispItem = new List<TELREVEXGravimetricDispensingItem>();
                    foreach (var item in myGroupedMultiItem)
                    {
                        // A negative key is only logged, so the circuits in that group appear in
                        // no sub-item.
                        if (item.Key >= 0)
                        {
                            TELREVEXGravimetricDispensingItem newMultipleItem = new TELREVEXGravimetricDispensingItem() { TareBeforeDispense = false };
                            newMultipleItem.AddRange(item);
                            myMultilpleDispItem.Add(newMultipleItem);
                        }
                        else
                        {
                            _Log.Warn("Some gravimetric items doesn't have a boardindex");
                        }
                    }
                }
                BoardsCurrentSubItems = myMultilpleDispItem;
                return myMultilpleDispItem;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Keeps the report for SaveGravimetricResults and flags every circuit as having had its
        /// report read; errors are logged and rethrown.
        /// </summary>
        public void SetReportRead(TELREVEXGetGravimetricDispenseReportResult pReport)
        {
            try
            {
                BoardReport = pReport;
                foreach (TELREVEXGravimetricDispensingItemCircuit circuit in this)
                {
                    circuit.ReportRead = true;
                }
            }
            catch(Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Records on each circuit's local data what it dispensed: the amount of its can item
        /// circuit, and the steps of the board report once it has been read.
        /// </summary>
        public void SaveGravimetricResults()
        {
            foreach (TELREVEXGravimetricDispensingItemCircuit myItem in this)
            {
                // Circuits lacking local data or an amount are skipped; each of the others gets
                // the board report's whole TotalSteps, the same value for all of them.
                if (myItem?.Circuit?.LocalData != null && myItem.ParentDispensingCanItemCircuit?.Amount != null)
                {
                    myItem.Circuit.LocalData.HasDispensed(
                        myItem.ParentDispensingCanItemCircuit.Amount.DispensedAmount.Ml,
                        myItem.ParentDispensingCanItemCircuit.Amount.DispensedAmount.G,
                        BoardReport != null ? BoardReport.TotalSteps : 0u);
                }
            }
        }

        /// <summary>
        /// Resets DispenseData to null first, so a stale value never survives. When sub-items
        /// exist, each one prepares its own data, and this item adopts that data only when there is
        /// exactly one sub-item; with several boards DispenseData stays null. Otherwise the data is
        /// built from this item's own circuits, and BeginningDispenseData may be added when the
        /// suck-back recovery is long.
        /// </summary>
        public void PrepareDispenseData()
        {
            try
            {
                DispenseData = null;
                if(BoardsCurrentSubItems != null && BoardsCurrentSubItems.Count > 0)
                {
                    foreach(TELREVEXGravimetricDispensingItem myGServicing in BoardsCurrentSubItems)
                    {
                        myGServicing.PrepareDispenseData();
                    }
                    if(BoardsCurrentSubItems.Count() == 1)
                    {
                        DispenseData = BoardsCurrentSubItems.ElementAt(0).DispenseData;
                    }
                }
                else if (this.Count > 0)
                {
                    // Primary circuits sort first; OrderBy is stable, so circuits of the same kind
                    // keep their list order. The query is deferred, so each ElementAt and Count
                    // below sorts it again.
                    var myMultiDispSortedItems = this.OrderBy(item => item.IsPrimary ? 0 : 1);
                    TELREVEXGravimetricDispensingItemCircuit myFirtItemCircuit = myMultiDispSortedItems.ElementAt(0);
                    DispenseData = myFirtItemCircuit.ToBoardDispenseDataArgs();
                    if (DispenseData != null)
                    {
                        for (int i = 1; i < myMultiDispSortedItems.Count(); i++)
                        {
                            TELREVEXWriteGravimetricDispenseDataArgs tNewDispenseData = myMultiDispSortedItems.ElementAt(i).ToBoardDispenseDataArgs();
                            // Pump words are combined bit by bit with OR. Every circuit adds its
                            // secondary pumps, but only primary circuits add their primary pumps;
                            // for example a base of 0b0001 and a primary circuit's 0b0100 give
                            // 0b0101.
                            DispenseData.SecondaryPumpsWord = DispenseData.SecondaryPumpsWord | tNewDispenseData.SecondaryPumpsWord;
                            if (myMultiDispSortedItems.ElementAt(i).IsPrimary)
                            {
                                DispenseData.PrimaryPumpsWord = DispenseData.PrimaryPumpsWord | tNewDispenseData.PrimaryPumpsWord;
                            }
                        }

                        // A failure from here on is logged and only drops BeginningDispenseData;
                        // the DispenseData already built stays in place, and the method does not
                        // throw.
                        try
                        {
                            BeginningDispenseData = null;
                            // The suck-back settings come from the first circuit in list order,
                            // not from the first circuit in the primary-first order used above.
                            TELREVEXWriteGravimetricSuckBackDataArgs mySuckBackDataArgs = this.First().SuckBackDataArgs;
                            if (mySuckBackDataArgs != null)
                            {
                                uint mySteps = mySuckBackDataArgs.SuckBackSteps;
                                // Half of HighSpeedRpm, divided by 60 and multiplied by
                                // StepsPerPumpRound, gives pump steps per second. Dividing the
                                // suck-back steps by that rate and multiplying by 1000 gives
                                // milliseconds, truncated to int; for example 2000 steps at 1000
                                // steps per second give 2000 ms.
                                double myStepAmount = (DispenseData.HighSpeedRpm / 2.0) * TELREVEXDefault.StepsPerPumpRound / 60.0;
                                int myCalculatedAmount = (int)((mySteps / myStepAmount)*1000);
                                // HighSpeedIncreaseTimeOutDsec * 100 turns deciseconds into
                                // milliseconds. With a 2000 ms recovery and a 10 dsec timeout,
                                // 2000 - 1000 = 1000 > 500, so the beginning data is built; with
                                // 15 dsec the difference is exactly 500, so it is not.
                                if (myCalculatedAmount - DispenseData.HighSpeedIncreaseTimeOutDsec * 100 > 500)
                                {
                                    BeginningDispenseData = (TELREVEXWriteGravimetricDispenseDataArgs)DispenseData.Clone();
                                    BeginningDispenseData.HighSpeedIncreaseTimeOutDsec = 0;
                                    BeginningDispenseData.LowSpeedIncreaseTimeOutDsec = 0;
                                    // The recovery duration and the tail weight are written only
                                    // on this path, so when the condition fails they keep the
                                    // values of an earlier call, or 0 on a new item.
                                    _CalculatedSuckBackAmountRecoveryDurationMsec = myCalculatedAmount;
                                    // Calibration comes from the first circuit when it is a
                                    // TELREVEXCircuit; without it the tail weight is left as it
                                    // was. The speed chosen is the one whose percentage converts
                                    // to exactly HighSpeedRpm, with the minimum speed's tail
                                    // weight as the fallback.
                                    TELREVEXGravimetricCalibrationData myCalibDa = (this.First().Circuit as TELREVEXCircuit)?.CastedCalibration?.GravimetricCalibration;
                                    if (myCalibDa != null)
                                    {
                                        TELREVEXGravimetricSpeedInfo myInvolvedSpeedInfo = myCalibDa.Speeds.FirstOrDefault(item => TELREVEXDefault.GetSpeedRpmFromPerc(item.SpeedPerc).Equals(DispenseData.HighSpeedRpm));
                                        if (myInvolvedSpeedInfo != null)
                                        {
                                            _InvolvedSpeedTailG = myInvolvedSpeedInfo.TailG;
                                        }
                                        else
                                        {
                                            _InvolvedSpeedTailG = myCalibDa.MinSpeed.TailG;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _Log.Error("Runtime error", ex);
                            BeginningDispenseData = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        private int _CalculatedSuckBackAmountRecoveryDurationMsec = 0;
        private double _InvolvedSpeedTailG = 0.0;
        /// <summary>
        /// Accepts a dispense that ran longer than the suck-back recovery duration, or, when a tail
        /// weight is known, one that weighed more than that tail. With a 2000 ms recovery and a 1.5
        /// g tail, 2500 ms passes, and 1800 ms passes with 2.0 g but fails with 1.0 g. While both
        /// fields are still 0, any positive duration passes, and errors are logged and yield false.
        /// </summary>
        public bool AreDispensingConditionOkForUpdateParametersOnBoard(double pDispensedWeightG, double pDispenseDurationMsec)
        {
            bool myDispensingConditionOk = false;
            try
            {
                if(pDispenseDurationMsec > _CalculatedSuckBackAmountRecoveryDurationMsec)
                {
                    myDispensingConditionOk = true;
                }

                if(!myDispensingConditionOk && _InvolvedSpeedTailG > 0)
                {
                    if(pDispensedWeightG > _InvolvedSpeedTailG)
                    {
                        myDispensingConditionOk = true;
                    }
                }
            }
            catch(Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myDispensingConditionOk = false;
            }

            return myDispensingConditionOk;
        }
        #endregion




        #region EVENT HANDLERS
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
        #endregion

        public void AddPreparedCanItemCircuit(IDispensingCanItemCircuit myCanItemCircuit)
        {
            try
            {
                // The as cast adds null when DispenserCalibrationInfo is not a
                // TELREVEXGravimetricDispensingItemCircuit. BoardIndex and ParentDispensingCanItem
                // treat a null element as a mismatch.
                Add(myCanItemCircuit.DispenserCalibrationInfo as TELREVEXGravimetricDispensingItemCircuit);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex); throw;
            }
        }

    }
}
