/*
 * Creates a set of six refreshable, writeable device areas and a MaxSimultaneousManager, all bound
 * to the parent dispenser, and refreshes them once at construction. Callers can then refresh,
 * write or toggle write-on-change on the areas as one group; refresh and write run the areas in
 * parallel and report one combined result. Abort resets the command control word and then cancels
 * every cancellation token source that running operations have registered under a shared lock.
 * Private helpers build the free-text and tab-separated MainLogEntry lines written when a can
 * starts and ends dispensing, reading the shared _Parent and _Log fields.
 */
namespace syriRo.Dispenser
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using velveVex;
    using syriRo.Protocol;
    using hDispenserInterfaces;
    using hTimers;
    using hTELREVEXConnectionHelper;
    using System.Diagnostics;
    using System.Threading;

    public partial class TELREVEXDispenserCommands : hDispenserCommands, IDisposable
    {
        /// <summary>
        /// Static, so this one lock object guards the token lists of every instance of the class,
        /// while each instance owns its own list.
        /// </summary>
        private static object _AbortCancellationTokenLockObj = new object(); // Lock obj
        /// <summary>
        /// Null while no token is registered: Add creates the list on first use and Remove sets it
        /// back to null once it empties, so code reading it under the lock must check for null.
        /// </summary>
        private List<CancellationTokenSource> _AbortCancellationTokens = null; // List of active CancellationTokenSource

        private bool disposedValue = false;        
        private ILog _Log;

        internal const int MinOperationWaitingTime = 150;
        internal const int WriteFlagOperationTimeOut = 5000;
        private SAETPCPRev1Dispenser _Parent;

        public TELREVEXDispenserCommands(SAETPCPRev1Dispenser pParent)
            : base(pParent)
        {
            this.Initialize(pParent);
        }

        private MaxSimultaneousManager _MaxSimultaneousManager;
        public MaxSimultaneousManager MaxSimultaneousManager
        {
            get
            {
                return this._MaxSimultaneousManager;
            }
        }

        private TELREVEXWriteCommandsControlWordArgs _CommandsCW;
        public TELREVEXWriteCommandsControlWordArgs CommandsCW
        {
            get
            {
                return this._CommandsCW;
            }
        }

        private TELREVEXWriteFPGACommandsControlWordArgs _FPGACommandsCW;
        public TELREVEXWriteFPGACommandsControlWordArgs FPGACommandsCW
        {
            get
            {
                return this._FPGACommandsCW;
            }
        }

        private TELREVEXWritePumpsManualCommandsControlWordArgs _ManualPumpsCW;
        public TELREVEXWritePumpsManualCommandsControlWordArgs ManualPumpsCW
        {
            get
            {
                return this._ManualPumpsCW;
            }
        }

        private TELREVEXWritePumpManualSpeedArgs _ManualPumpSpeed;
        public TELREVEXWritePumpManualSpeedArgs ManualPumpSpeed
        {
            get
            {
                return this._ManualPumpSpeed;
            }
        }

        private TELREVEXWriteElevatorGoToPositionArgs _ElevatorGoToPosition;
        public TELREVEXWriteElevatorGoToPositionArgs ElevatorGoToPosition
        {
            get
            {
                return this._ElevatorGoToPosition;
            }
        }

        private TELREVEXWriteAgitationControlWordArgs _AgitationCW;
        public TELREVEXWriteAgitationControlWordArgs AgitationCW
        {
            get
            {
                return this._AgitationCW;
            }
        }

        /// <summary>
        /// Runs as async void, so the constructor returns before the areas have been refreshed; an
        /// exception is only logged here, as no caller can await or catch it.
        /// </summary>
        internal async void Initialize(SAETPCPRev1Dispenser pParent)
        {
            try
            {
                // Everything up to the first await runs synchronously inside the constructor, so
                // these objects are already set when the constructor returns unless one of these
                // constructors throws, in which case later fields stay null.
                this._MaxSimultaneousManager = new MaxSimultaneousManager(pParent);

                // initialize the managed areas
                this._CommandsCW = new TELREVEXWriteCommandsControlWordArgs(pParent);
                this._FPGACommandsCW
       = new TELREVEXWriteFPGACommandsControlWordArgs(pParent);
                this._ManualPumpsCW = new TELREVEXWritePumpsManualCommandsControlWordArgs(pParent);
                this._ManualPumpSpeed = new TELREVEXWritePumpManualSpeedArgs(pParent);
                this._ElevatorGoToPosition = new TELREVEXWriteElevatorGoToPositionArgs(pParent);
                this._AgitationCW = new TELREVEXWriteAgitationControlWordArgs(pParent);

                // try to synch all area
                await this.RefreshAllAsync();

                // Assigned only after the awaited refresh completes, so until then the log helpers
                // and error paths that use _Parent or _Log find them null.
                this._Parent = pParent;
                this._Log = pParent?.Log.GetPrefixed(nameof(TELREVEXDispenserCommands));

                pParent.Log.Debug("Initialize dispenser commands: ENDED");
            }
            catch (Exception exc)
            {
                // The catch block logs through _Log, which is still null if the failure happened
                // before it was assigned.
                this._Log?.Error("Runtime error", exc);
            }
        }
        #region private helpers

        /// <summary>
        /// Returns true when the can has TotalCan 1, or when TotalCan is above 1 and Info marks it
        /// last, and otherwise when its status is neither NoDispenseRunning nor Terminated. A null
        /// can, null Info or any exception gives false.
        /// </summary>
        private bool IsLastCan(IDispensingCan pCan)
        {
            bool bRet = false;
            try
            {
                if (pCan?.Info != null)
                {
                    if (pCan.Info.TotalCan == 1)
                    {
                        bRet = true;

                    }
                    if (!(bRet))
                    {
                        if (pCan.Info.TotalCan > 1)
                        {
                            bRet = pCan.Info.IsLastCan;
                        }
                        if (!(bRet))
                        {
                            // Example: TotalCan 3, IsLastCan false, status Terminated gives false;
                            // the same can in any other status gives true.
                            bRet = ((pCan.Status != E_DispensingCanStatus.NoDispenseRunning) && (pCan.Status != E_DispensingCanStatus.Terminated));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                this._Log.Error("Runtime error", exc);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Writes two Info entries: a free-text line listing each item's required and remaining ml
        /// and g, then a tab-separated MainLogEntry line. Any failure ends in the outer catch,
        /// which only logs it, so the caller never sees an exception.
        /// </summary>
        private void LogCanDispenseStarting(IDispensingCan pCan)
        {
            try
            {
                string cNewLogEntry = "";
                var isPurgeCan = pCan is TELREVEXPurgeDispensingCan;
                // A failure here is rethrown to the outer catch and logged there, so the
                // MainLogEntry line below is then not written.
                try
                {
                    cNewLogEntry = $"Dispense can {pCan.Info.CurrentCan}/{pCan.Info.TotalCan} (DemoMode = {this._Parent.ConnectionSettings.IsDemoMode}, IsPurgeCan = {isPurgeCan}): Start - ";
                    foreach (IDispensingCanItem item in pCan)
                    {
                        cNewLogEntry += String.Format("{0}:Req {1}ml;{2}g;",
                            item.ComponentInfo.ColorantCode,
                            item.Amount.RequiredAmount.Ml,
                            item.Amount.RequiredAmount.G
                        );
                        cNewLogEntry += String.Format("Rem {0}ml;{1}g;",
                            item.Amount.RemainingToDispenseAmount.Ml,
                            item.Amount.RemainingToDispenseAmount.G
                        );
                    }
                    this._Log.Info(cNewLogEntry);
                }
                catch { throw; }
                try
                {
                    /// MainLogEntryDispense
                    /// \t[Type: Maintenance/Dispenser]
                    /// \t[Detail: PurgeCanStarting / DispenseCanStarting
                    /// / DispenseCanCompletationStarting]
                    /// \t[Info: CurrentCan;TotalCan]
                    /// \t[DemoMode:\t-DEMOMODE-]
                    cNewLogEntry = $"MainLogEntry\t";
                    cNewLogEntry += $"{(isPurgeCan ? "Maintenance" : "Dispenser")}\t";
                    // A counter of zero marks the first start of the can; any other value marks a
                    // completion pass, which is reported with the same detail for purge and
                    // dispense cans.
                    if (pCan.CompletationCounter == 0)
                    {
                        cNewLogEntry += $"{(isPurgeCan ? "PurgeCanStarting" : "DispenseCanStarting")}\t";
                    }
                    else
                    {
                        cNewLogEntry += $"DispenseCanCompletationStarting\t";
                    }
                    if (isPurgeCan)
                    {
                        // Purge cans wrap the can numbers in braces and, only when the caller is
                        // not Undefined, append the caller in a second pair of braces; a failure
                        // reading the caller is logged here so the entry is still written.
                        cNewLogEntry += "{" + $"{pCan.Info.CurrentCan};{pCan.Info.TotalCan}" + "}";
                        try
                        {
                            TELREVEXPurgeDispensingCan myCan = pCan as TELREVEXPurgeDispensingCan;
                            if (myCan.CastedInfo.Caller != E_TELREVEXPurgeCaller.Undefined)
                            {
                                cNewLogEntry += "{" + $"{myCan.CastedInfo.Caller}" + "}";
                            }
                        }
                        catch (Exception exc)
                        {
                            this._Log.Error("Runtime error", exc);
                        }
                    }
                    else
                    {
                        // Example: dispense can 2 of 3, counter 0, not demo mode, gives
                        // "MainLogEntry\tDispenser\tDispenseCanStarting\t2;3".
                        cNewLogEntry += $"{pCan.Info.CurrentCan};{pCan.Info.TotalCan}";
                    }
                    cNewLogEntry += $"{(this._Parent.ConnectionSettings.IsDemoMode ? "\t-DEMOMODE-" : "")}";

                    this._Log.Info(cNewLogEntry);
                }
                catch { throw; }
            }
            catch (Exception exc)
            {
                this._Log.Error("Runtime error", exc);
            }
        }

        /// <summary>
        /// Writes a free-text summary of required, dispensed and remaining amounts per item, then
        /// MainLogEntry lines: CanInterrupted when the can did not end normally, followed by
        /// CanReportMl, CanReportG and CanReportSteps. Each report holds three brace blocks: can
        /// numbers, status and per-item values.
        /// </summary>
        private void LogCanDispenseTerminated(IDispensingCan pCan)
        {
            try
            {
                string cNewLogEntry = "";
                var isPurgeCan = pCan is TELREVEXPurgeDispensingCan;
                try
                {
                    cNewLogEntry = $"{(isPurgeCan ? "Purge" : "Dispense")} can {pCan.Info.CurrentCan}/{pCan.Info.TotalCan} ";
                    cNewLogEntry += $"(DemoMode = {this._Parent.ConnectionSettings.IsDemoMode}): Result = {pCan.Status} - ";
                    foreach (IDispensingCanItem item in pCan)
                    {
                        cNewLogEntry += String.Format("{0}:Req {1}ml;{2}g;",
                            item.ComponentInfo.ColorantCode,
                            item.Amount.RequiredAmount.Ml,
                            item.Amount.RequiredAmount.G
                        );
                        cNewLogEntry += String.Format("Disp {0}ml;{1}g;",
                            item.Amount.DispensedAmount.Ml,
                            item.Amount.DispensedAmount.G
                        );
                        cNewLogEntry += String.Format("Rem {0}ml;{1}g;",
                            item.Amount.RemainingToDispenseAmount.Ml,
                            item.Amount.RemainingToDispenseAmount.G
                        );
                    }
                    // Terminated and NoDispenseRunning count as a normal end and log at Info; any
                    // other status logs the same text as a warning.
                    if (pCan.Status == E_DispensingCanStatus.Terminated ||
                        pCan.Status == E_DispensingCanStatus.NoDispenseRunning)
                    {
                        this._Log.Info(cNewLogEntry);
                    }
                    else
                    {
                        this._Log.Warn(cNewLogEntry);
                    }
                }
                catch { throw; }

                string cMainLogEntry = $"MainLogEntry\t";
                string cBodyLogEntry = $"{(isPurgeCan ? "Maintenance" : "Dispenser")}\t";


                try
                {
                    // Same test as above: only an abnormal end adds the CanInterrupted warning
                    // before the reports.
                    if (pCan.Status != E_DispensingCanStatus.Terminated
                        && pCan.Status != E_DispensingCanStatus.NoDispenseRunning)
                    {
                        /// MainLogEntry
                        /// \t[Type: Maintenance/Dispenser]
                        /// \t[Detail: CanInterrupted]
                        /// \t[DemoMode:\t-DEMOMODE-]
                        cNewLogEntry = cMainLogEntry;
                        cNewLogEntry += cBodyLogEntry;
                        cNewLogEntry += $"CanInterrupted";
                        cNewLogEntry += $"{(this._Parent.ConnectionSettings.IsDemoMode ? "\t-DEMOMODE-" : "")}";

                        this._Log.Warn(cNewLogEntry);
                    }
                    // Amounts in the reports are rounded to two decimals, e.g. 12.3456 ml becomes
                    // 12.35.
                    int iMaxDigitsCount = 2;

                    /// MainLogEntry
                    /// \t[Type: Maintenance/Dispenser]
                    /// \t[Detail: CanReportMl]
                    /// \t[Info: CurrentCan;TotalCan]
                    /// \t[CanTerminationStatus:{ok/DispenseFailed}]
                    /// \t[Info: Comp1;RequestedMlAmount;MlOutputted{Comp2;RequestedMlAmount;MlOutputted}...]
                    /// \t[DemoMode:\t-DEMOMODE-]
                    cNewLogEntry = cMainLogEntry;
                    cNewLogEntry += cBodyLogEntry;
                    cNewLogEntry += $"CanReportMl\t";
                    cNewLogEntry += $"{{";
                    cNewLogEntry += $"{pCan.Info.CurrentCan};{pCan.Info.TotalCan}";
                    cNewLogEntry += $"}}";
                    cNewLogEntry += $"{{";
                    cNewLogEntry += $"{pCan.Status}";
                    cNewLogEntry += $"}}";
                    cNewLogEntry += $"{{";
                    // Each item appends "code;required;dispensed;", so an item needing 10.004 ml
                    // with 9.996 ml dispensed adds "C;10;10;" for a colorant coded C.
                    foreach (IDispensingCanItem item in pCan)
                    {
                        cNewLogEntry += $"{item.ComponentInfo.ColorantCode};{Math.Round(item.Amount.RequiredAmount.Ml, iMaxDigitsCount)};{Math.Round(item.Amount.DispensedAmount.Ml, iMaxDigitsCount)};";
                    }
                    cNewLogEntry += $"}}";
                    cNewLogEntry += $"{(this._Parent.ConnectionSettings.IsDemoMode ? "\t-DEMOMODE-" : "")}";

                    this._Log.Info(cNewLogEntry);

                    /// MainLogEntry
                    /// \t[Type: Maintenance/Dispenser]
                    /// \t[Detail: CanReportG]
                    /// \t[Info: CurrentCan;TotalCan]
                    /// \t[CanTerminationStatus:{ok/DispenseFailed}]
                    /// \t[Info: Comp1;RequestedGAmount;GOutputted{Comp2;RequestedMlAmount;MlOutputted}...]
                    /// \t[DemoMode: \tIsDemoModeValue]
                    cNewLogEntry = cMainLogEntry;
                    cNewLogEntry += cBodyLogEntry;
                    cNewLogEntry += $"CanReportG\t";
                    cNewLogEntry += $"{{";
                    cNewLogEntry += $"{pCan.Info.CurrentCan};{pCan.Info.TotalCan}";
                    cNewLogEntry += $"}}";
                    cNewLogEntry += $"{{";
                    cNewLogEntry += $"{pCan.Status}";
                    cNewLogEntry += $"}}";
                    cNewLogEntry += $"{{";
                    foreach (IDispensingCanItem item in pCan)
                    {
                        cNewLogEntry += $"{item.ComponentInfo.ColorantCode};{Math.Round(item.Amount.RequiredAmount.G, iMaxDigitsCount)};{Math.Round(item.Amount.DispensedAmount.G, iMaxDigitsCount)};";
                    }
                    cNewLogEntry += $"}}";
                    cNewLogEntry += $"{(this._Parent.ConnectionSettings.IsDemoMode ? "\t-DEMOMODE-" : "")}";

                    this._Log.Info(cNewLogEntry);

                    /// MainLogEntry
                    /// \t[Type: Maintenance/Dispenser]
                    /// \t[Detail: CanReportSteps]
                    /// \t[Info: CurrentCan;TotalCan]
                    /// \t[CanTerminationStatus:{ok/DispenseFailed}]
                    /// \t[Info: AggrID;MlOutputted;TotalSteps(can be evaluated only for gravimetric comps){AggrID;MlOutputted;TotalSteps}...]
                    /// \t[DemoMode: \tIsDemoModeValue]
                    cNewLogEntry = cMainLogEntry;
                    cNewLogEntry += cBodyLogEntry;
                    cNewLogEntry += $"CanReportSteps\t";
                    cNewLogEntry += $"{{";
                    cNewLogEntry += $"{pCan.Info.CurrentCan};{pCan.Info.TotalCan}";
                    cNewLogEntry += $"}}";
                    cNewLogEntry += $"{{";
                    cNewLogEntry += $"{pCan.Status}";
                    cNewLogEntry += $"}}";
                    cNewLogEntry += $"{{";
                    // Step counts come from different sources for gravimetric and volumetric
                    // items, so the fields in this block differ by branch.
                    foreach (IDispensingCanItem item in pCan)
                    {
                        // Caught per item, so a failure drops only that item's part and the line
                        // is still closed and written.
                        try
                        {
                            if (item != null)
                            {
                                // Gravimetric: one "pump number;ml;steps;" triple per circuit of
                                // the item, with steps taken from the board report of the sub-item
                                // group that holds that circuit.
                                if (item.DispenserCalibrationInfo is TELREVEXGravimetricDispensingItem)
                                {
                                    TELREVEXGravimetricDispensingItem myInfo = item.DispenserCalibrationInfo as TELREVEXGravimetricDispensingItem;
                                    if (myInfo.BoardsCurrentSubItems != null)
                                    {
                                        foreach (var myCanItemCircuit in item)
                                        {
                                            uint? u32TotalSteps = null;
                                            // If no group contains the circuit or its group has no
                                            // board report, steps stay null and print as empty,
                                            // e.g. "3;12.5;;".
                                            var mySubItem = myInfo.BoardsCurrentSubItems.FirstOrDefault(obj => obj.Any(myCirc => myCirc.ParentDispensingCanItemCircuit == myCanItemCircuit));
                                            if (mySubItem?.BoardReport != null)
                                            {
                                                u32TotalSteps = mySubItem.BoardReport.TotalSteps;
                                            }
                                            cNewLogEntry += $"{myCanItemCircuit.Circuit.Settings.PumpNumber};{Math.Round(myCanItemCircuit.Amount.DispensedAmount.Ml, iMaxDigitsCount)};{u32TotalSteps};";
                                        }
                                    }

                                }
                                else
                                {
                                    // Volumetric: circuits are grouped by integer division of pump
                                    // index by PumpsPerBoard, so with N pumps per board indexes 0
                                    // to N-1 form group 0 and the next N form group 1.
                                    var myCircuitGroups = item.GroupBy(obj => obj.Circuit.Settings.PumpIndex / TELREVEXBoardIndexCircuits.PumpsPerBoard);
                                    if (myCircuitGroups != null)
                                    {
                                        foreach (var myGroup in myCircuitGroups)
                                        {
                                            var myCanItemCircuitsSum = Math.Round(myGroup.Sum(obj => obj.Amount.DispensedAmount.Ml), iMaxDigitsCount);
                                            // Each circuit adds the steps its control word
                                            // reports as dispensed.
                                            var steps = myGroup.Sum(obj => (long)((obj.DispenserCalibrationInfo as TELREVEXVolumetricCompControlWord)?.DispensedSteps ?? 0u));
                                            // The first field here is the group index, not a pump
                                            // number as in the gravimetric branch, and ml is the
                                            // group's rounded sum.
                                            cNewLogEntry += $"{myGroup.Key};{myCanItemCircuitsSum};{steps};";
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            this._Log.Error("Runtime error", exc);
                        }
                    }
                    cNewLogEntry += $"}}";
                    cNewLogEntry += $"{(this._Parent.ConnectionSettings.IsDemoMode ? "\t-DEMOMODE-" : "")}";

                    this._Log.Info(cNewLogEntry);
                }
                catch { throw; }
            }
            catch (Exception exc)
            {
                this._Log.Error("Runtime error", exc);
            }
        }

        #endregion private helpers

        /// <summary>
        /// Builds a new list on each call with the six areas in a fixed order; an area that
        /// Initialize failed to create appears as null.
        /// </summary>
        public IEnumerable<TELREVEXBaseRefreshableWriteableArea> GetRefrashableWriteableEnumerable()
        {
            try
            {
                List<TELREVEXBaseRefreshableWriteableArea> oRet = new List<TELREVEXBaseRefreshableWriteableArea>();

                oRet.Add(this._CommandsCW);
                oRet.Add(this._FPGACommandsCW);
                oRet.Add(this._ManualPumpsCW);
                oRet.Add(this._ManualPumpSpeed);
                oRet.Add(this._ElevatorGoToPosition);
                oRet.Add(this._AgitationCW);

                return oRet;
            }
            catch (Exception exc)
            {
                this._Log.Error("Runtime error", exc);
                throw;
            }
        }

        /// <summary>
        /// Refreshes all six areas concurrently and returns false if any Refresh returns false. An
        /// exception in any area surfaces from Parallel.ForEach as an AggregateException, which is
        /// logged and rethrown.
        /// </summary>
        public bool RefreshAll()
        {
            try
            {
                bool myReturn = true;

                var myEnumerable = this.GetRefrashableWriteableEnumerable();

                Parallel.ForEach(myEnumerable, (myItem) =>
                {
                    // The flag is only ever set to false, so concurrent writes from several areas
                    // cannot turn a failure back into success.
                    if (myItem.Refresh() == false)
                        myReturn = false;
                });

                return myReturn;
            }
            catch (Exception exc)
            {
                this._Log.Error("Runtime error", exc);
                throw;
            }
        }

        /// <summary>
        /// Writes all six areas to the device concurrently; the result is true only when every
        /// write returns a result marked executed.
        /// </summary>
        public bool WriteAll()
        {
            try
            {
                bool myReturn = true;

                var myEnumerable = this.GetRefrashableWriteableEnumerable();

                Parallel.ForEach(myEnumerable, (myItem) =>
                {
                    var myCmdResult = myItem.WriteOnDevice();
                    // A missing result counts as a failed write, the same as CmdExecuted false.
                    if (myCmdResult == null || myCmdResult.CmdExecuted == false)
                    {
                        myReturn = false;
                    }
                });

                return myReturn;
            }
            catch (Exception exc)
            {
                this._Log.Error("Runtime error", exc);
                throw;
            }
        }

        /// <summary>
        /// Sets the flag on the areas one after another; the catch only rethrows, so an exception
        /// reaches the caller without being logged.
        /// </summary>
        public void SetAllWriteOnChanges(bool pValue)
        {
            try
            {
                foreach (TELREVEXBaseRefreshableWriteableArea myItem in this.GetRefrashableWriteableEnumerable())
                {
                    myItem.WriteOnChanges = pValue;
                }
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Clamps each manual pump's limited speed to at most 100, e.g. 120.5 becomes 100.0; lower
        /// values, including negatives, are left as they are. Errors are logged and not rethrown.
        /// </summary>
        public void ValidateSpeedsFromBoard()
        {
            try
            {
                if (this.ManualPumpSpeed?.PumpManualSpeeds != null)
                {
                    foreach (TELREVEXPumpManualSpeedItem item in this.ManualPumpSpeed.PumpManualSpeeds)
                    {
                        if (item.LimitedSpeedPerc > 100.0)
                            item.LimitedSpeedPerc = 100.0;
                    }
                }
            }
            catch (Exception exc)
            {
                this._Log.Error("Runtime error", exc);
            }

        }

        #region Dispense - purge

        /// <summary>
        /// Registers a token source so Abort can cancel it; the list is created on first use and
        /// the same source may be added more than once.
        /// </summary>
        public void AddAbortCancellationToken(CancellationTokenSource pNewToken)
        {
            try
            {
                lock (_AbortCancellationTokenLockObj)
                {
                    if (_AbortCancellationTokens == null)
                        _AbortCancellationTokens = new List<CancellationTokenSource>();

                    _AbortCancellationTokens.Add(pNewToken);
                }
            }
            catch (Exception exc)
            {
                this._Log.Error("Runtime error", exc);
                throw;
            }
        }

        /// <summary>
        /// Removes one occurrence of the source and drops the list when it empties. If no list
        /// exists, Remove throws, and the exception is logged and rethrown.
        /// </summary>
        public void RemoveAbortCancellationToken(CancellationTokenSource pTokenToRemove)
        {
            try
            {
                lock (_AbortCancellationTokenLockObj)
                {
                    _AbortCancellationTokens.Remove(pTokenToRemove);

                    if (_AbortCancellationTokens.Count == 0)
                        _AbortCancellationTokens = null;
                }
            }
            catch (Exception exc)
            {
                this._Log.Error("Runtime error", exc);
                throw;
            }
        }

        /// <summary>
        /// Cancels every registered source in parallel while holding the lock, so Add and Remove
        /// wait until all Cancel calls, including any callbacks registered on the tokens, have
        /// returned. Sources stay in the list; their owners remove them.
        /// </summary>
        public void CancelAllAbortTokens()
        {
            try
            {
                lock (_AbortCancellationTokenLockObj)
                {
                    if (_AbortCancellationTokens != null)
                    {
                        Parallel.ForEach(_AbortCancellationTokens, item =>
                        {
                            item.Cancel();
                        });
                    }
                }
            }
            catch (Exception exc)
            {
                this._Log.Error("Runtime error", exc);
                throw;
            }
        }

        /// <summary>
        /// Resets every command in the command control word first, then cancels the registered
        /// tokens; an exception from either step is logged and rethrown, and a failed reset skips
        /// the cancellation.
        /// </summary>
        public override void Abort()
        {
            try
            {
                this.CommandsCW.ResetAllCommands();
                this.CancelAllAbortTokens();
            }
            catch (Exception exc)
            {
                this._Log.Error("Runtime error", exc);
                throw;
            }
        }

        #endregion Dispense - purge
    }
}
