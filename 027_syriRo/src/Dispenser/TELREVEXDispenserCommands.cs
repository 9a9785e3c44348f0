namespace syriRo.Dispenser
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using velveVex;
    using syriRo.Protocol;
    using HSharedStorageManagement;
    using hDispenserInterfaces;
    using hTimers;
    using hTimers.ManagedTimers;
    using velveVex.PrefixManagement;
    using hTELREVEXConnectionHelper;
    using System.Diagnostics;
    using System.Threading;

    public partial class TELREVEXDispenserCommands : hDispenserCommands, IDisposable
    {
        private static object _AbortCancellationTokenLockObj = new object(); // Lock obj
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
        /// Runs as async void, so the constructor returns before the areas have been refreshed, and
        /// an exception rethrown here cannot be awaited or caught by the caller.
        /// </summary>
        internal async void Initialize(SAETPCPRev1Dispenser pParent)
        {
            try
            {
                this._MaxSimultaneousManager = new MaxSimultaneousManager();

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

                this._Parent = pParent;
                // _Parent and _Log are assigned only after the first await, so until
                // RefreshAllAsync completes both are null; methods that dereference _Log without
                // "?." would throw if called in that window.
                this._Log = pParent?.Log.GetPrefixed(nameof(TELREVEXDispenserCommands));

                // Uses pParent.Log directly rather than _Log, so this line throws if pParent is
                // null even though the line above tolerates it.
                pParent.Log.Debug("Initialize dispenser commands: ENDED");
            }
            catch (Exception exc)
            {
                this._Log?.Error("Runtime error", exc);
                // "throw exc" resets the stack trace of the original exception; the catch block
                // logs through _Log, which is still null if the failure happened before it was
                // assigned.
                throw exc;
            }
        }
        #region private helpers

        /// <summary>
        /// Returns true for a single-can job, for the can flagged as last in a multi-can job, or
        /// for any can whose status shows a dispense in progress or interrupted (neither
        /// NoDispenseRunning nor Terminated). A null can or null Info yields false.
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
                            // A can that is neither idle nor terminated is treated as last, so an
                            // interrupted can still counts as the end of the sequence.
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
        /// Writes two log lines at dispense start: a detailed per-colorant line with required and
        /// remaining amounts, then a tab-separated MainLogEntry line. Any failure is logged and
        /// swallowed so logging never stops the dispense.
        /// </summary>
        private void LogCanDispenseStarting(IDispensingCan pCan)
        {
            try
            {
                string cNewLogEntry = "";
                var isPurgeCan = pCan is TELREVEXPurgeDispensingCan;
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
                    // CompletationCounter greater than zero marks a resumed can, which is logged
                    // as DispenseCanCompletationStarting regardless of purge or dispense.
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
                        // Purge cans wrap the counters in braces and may append the caller in a
                        // second brace pair; dispense cans write the counters bare.
                        cNewLogEntry += "{" + $"{pCan.Info.CurrentCan};{pCan.Info.TotalCan}" + "}";
                        try
                        {
                            TELREVEXPurgeDispensingCan myCan = pCan as TELREVEXPurgeDispensingCan;
                            // The caller is appended only when one was given, so the entry has one
                            // or two brace groups.
                            if (myCan.CastedInfo.Caller != TELREVEXPurgeCaller.NoValueGiven)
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
        /// Writes the detailed end-of-can line, a CanInterrupted line when the can did not finish
        /// normally, then three reports in millilitres, grams and pump steps. Every failure is
        /// logged and swallowed.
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
                    // Only Terminated and NoDispenseRunning count as normal endings; any other
                    // status is logged as a warning.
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
                    // Amounts in the reports are rounded to two decimals, so 12.3456 ml is logged
                    // as 12.35.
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
                    foreach (IDispensingCanItem item in pCan)
                    {
                        try
                        {
                            if (item != null)
                            {
                                // Gravimetric items report the step count read back from the board
                                // for each circuit; other items report a step count computed from
                                // quantity and step coefficient, summed per circuit group.
                                if (item.DispenserCalibrationInfo is TELREVEXGravimetricDispensingItem)
                                {
                                    TELREVEXGravimetricDispensingItem myInfo = item.DispenserCalibrationInfo as TELREVEXGravimetricDispensingItem;
                                    if (myInfo.BoardsCurrentSubItems != null)
                                    {
                                        foreach (var myCanItemCircuit in item)
                                        {
                                            uint? u32TotalSteps = null;
                                            // The board sub-item is matched by pump address; when
                                            // there is no match or no board report the step field
                                            // is left empty, giving "number;ml;;".
                                            var mySubItem = myInfo.BoardsCurrentSubItems.FirstOrDefault(obj => obj.Eb70Address == myCanItemCircuit.Circuit.Settings.PumpAddress);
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
                                    var myCircuitGroups = item.GroupBy(obj => (int)obj.Circuit.Settings.GroupNumber);
                                    if (myCircuitGroups != null)
                                    {
                                        foreach (var myGroup in myCircuitGroups)
                                        {
                                            var myCanItemCircuitsSum = Math.Round(myGroup.Sum(obj => obj.Amount.DispensedAmount.Ml), iMaxDigitsCount);
                                            // Each circuit adds its quantity, rounded to two
                                            // decimals with banker's rounding, times StepKoff. For
                                            // example, 1.005 times 200 adds 1.00 × 200 = 200
                                            // steps, because 1.005 rounds to even.
                                            var steps = myGroup.Sum(obj => (Math.Round(obj.DispenserCalibrationInfo.Qty, iMaxDigitsCount, MidpointRounding.ToEven) * obj.Circuit.StepKoff).Round2());
                                            cNewLogEntry += $"{myGroup.Key};{myCanItemCircuitsSum};{steps};";
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            // A failure on one item is logged and the loop goes on, so the steps
                            // report may be missing that item's entries.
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
        /// The order here fixes which areas RefreshAll, WriteAll and SetAllWriteOnChanges touch; a
        /// new writeable area must be added here to take part in them.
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

        public bool RefreshAll()
        {
            try
            {
                bool myReturn = true;

                var myEnumerable = this.GetRefrashableWriteableEnumerable();

                // Items are refreshed concurrently; the shared flag is only ever set to false, so
                // the race between items cannot turn a failure into success.
                Parallel.ForEach(myEnumerable, (myItem) =>
                {
                    // One failed refresh makes the result false, but the remaining areas are still
                    // refreshed.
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

        public async Task<bool> RefreshAllAsync()
        {
            try
            {
                bool myReturn = true;

                var myEnumerable = this.GetRefrashableWriteableEnumerable();

                await Task.WhenAll(myEnumerable.Select(async (myItem) =>
                {
                    bool result = await myItem.RefreshAsync();

                    if (result == false)
                        myReturn = false;
                }));
                return myReturn;
            }
            catch (Exception exc)
            {
                this._Log?.Error("Runtime error", exc);
                throw;
            }
        }

        public bool WriteAll()
        {
            try
            {
                bool myReturn = true;

                var myEnumerable = this.GetRefrashableWriteableEnumerable();

                Parallel.ForEach(myEnumerable, (myItem) =>
                {
                    var myCmdResult = myItem.WriteOnDevice();
                    // A null result counts as a failed write.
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

        public async Task<bool> WriteAllAsync()
        {
            try
            {
                bool myReturn = true;

                var myEnumerable = this.GetRefrashableWriteableEnumerable();

                await Task.WhenAll(myEnumerable.Select(async (myItem) =>
                {
                    var result = await myItem.WriteOnDeviceAsync();
                    if (result is null || result.CmdExecuted == false)
                    {
                        myReturn = false;
                    }
                }));

                return myReturn;
            }
            catch (Exception exc)
            {
                this._Log?.Error("Runtime error", exc);
                throw;
            }
        }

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
        /// Caps the limited manual speed of each pump at 100 percent; values below zero are left as
        /// they are.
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

        #region OpenCloseCap

        /// <summary>
        /// Runs on the thread pool and blocks there on .Result and Wait. When not connected it
        /// tries to connect once, waits 2 s, then tries again before checking the connection. When
        /// the cap is already open it returns OK without writing a command.
        /// </summary>
        public override async Task<E_DispenserOperationResult> OpenCapAsync()
        {
            try
            {
                hDispenserOperationManager oRet = new hDispenserOperationManager(this);

                await Task.Run(() =>
                {
                    this._Log?.Info("OpenCapAsync START");
                    if (this.ParentIDispenser.IsConnected == false)
                    {
                        #region Test Connection Request

                        /// Now i perform a sleeping wait for 2 seconds, i don't want to risk to report a disconnenction immediately but
                        /// be sure that event is not generated during swith page
                        Task convertedMethod = Task.Delay(2000);
                        this.ParentIDispenser.ConnectAsync();
                        convertedMethod.Wait();
                        this.ParentIDispenser.ConnectAsync();

                        #endregion Test Connection Request
                    }
                    if (this.ParentIDispenser.IsConnected)
                    {
                        bool isCapOpen = false;
                        // A failed read leaves isCapOpen false, so the open command is still sent
                        // when the cap state is unknown.
                        var isCapOpenResult = IsCapOpenAsync().Result;

                        if (isCapOpenResult.ReadResult == E_DispenserReadingOperationResult.OK)
                            isCapOpen = isCapOpenResult.Value;

                        if (isCapOpen == false)
                        {
                            this._Log?.Info("Cap is closed, proceed with requested command");

                            this.CommandsCW.OpenCapCmd = true;
                            TELREVEXOperationResult isCapOpen_Res = new TELREVEXOperationResult(500, 60000, "IsCapOpen", this._Log);
                            TELREVEXOperationResult oFinalResult = new TELREVEXOperationResult(500, 60000, "OpenCap", this._Log);

                            oRet.AddOperationResult(isCapOpenResult);
                            // Writes the command word and waits up to one minute for the device to
                            // read the flag back as false, which shows that the command was taken.
                            oRet.AddOperationResult(this.CommandsCW.WriteOnDeviceUntilReadEquals(false, new TimeSpan(0, 1, 0), true));

                            if (oRet.ContieneErrori == false)
                            {
                                isCapOpenResult = this.IsCapOpenAsync().Result;

                                // Polls once a second until the cap reads open or a read fails.
                                // isCapOpen_Res is never updated inside the loop, so the loop has
                                // no time limit of its own.
                                while (((isCapOpenResult.ReadResult == E_DispenserReadingOperationResult.OK) && (isCapOpenResult.Value == false)) && (isCapOpen_Res.ContieneErrori == false))
                                {
                                    Task convertedMethod = Task.Delay(1000);
                                    convertedMethod.Wait();
                                    isCapOpenResult = this.IsCapOpenAsync().Result;
                                    oRet.AddOperationResult(isCapOpenResult);
                                }
                                if (oRet.ContieneErrori == false)
                                {
                                    oFinalResult.ElapsedMilliSeconds = oRet.ElapsedMilliseconds;
                                    oFinalResult.OperationExecuted();
                                    this._Log?.Info("OpenCapAsync END (OK)");
                                }
                                else
                                {
                                    oFinalResult.HasErrors = true;
                                    oFinalResult.ElapsedMilliSeconds = oRet.ElapsedMilliseconds;
                                    oFinalResult.ThrowExceptionMessage = "Met an error while reading Cap status";
                                    this._Log?.Error("OpenCapAsync END " + oFinalResult);
                                }
                            }
                            else
                            {
                                oFinalResult.HasErrors = true;
                                oFinalResult.ElapsedMilliSeconds = oRet.ElapsedMilliseconds;
                                oFinalResult.ThrowExceptionMessage = "Met an error while send command open cap";
                                this._Log?.Error("OpenCapAsync END " + oFinalResult);
                            }
                            oRet.AddOperationResult(oFinalResult);
                        }
                        else
                        {
                            this._Log?.Info("OpenCapAsync END (Cap is already open)");
                        }
                    }
                    else
                    {
                        TELREVEXOperationResult oFinalResult = new TELREVEXOperationResult(200, 10000, "OpenCap", this._Log)
                        {
                            HasErrors = true
                        };
                        oFinalResult.ThrowExceptionMessage = "Cap is closed but no communication when we tried to open it.In addition, dispenser is not connected, we can not open it!";

                        oRet.AddOperationResult(oFinalResult);
                        this._Log?.Error("OpenCapAsync END " + oFinalResult);
                    }
                });
                // On failure the message of the second recorded result is converted into the
                // return code; this relies on the order in which results were added.
                return oRet.HasBeenSuccessfull ? E_DispenserOperationResult.OK : (oRet.Commands?.Count > 1 ? oRet.Commands[1].ThrowExceptionMessage : E_DispenserOperationResult.Unknown.ToString()).ConvertToDispenserOperationResult();
            }
            catch (Exception exc)
            {
                this._Log?.Error("Runtime error", exc);
                throw;
            }
        }

        /// <summary>
        /// Mirrors OpenCapAsync: it sends the close command only when the cap reads open, and when
        /// the read fails it treats the cap as closed and returns without acting.
        /// </summary>
        public override async Task<E_DispenserOperationResult> CloseCapAsync()
        {
            try
            {
                hDispenserOperationManager oRet = new hDispenserOperationManager(this);

                await Task.Run(() =>
                {
                    this._Log?.Info("CloseCapAsync START");
                    if (this.ParentIDispenser.IsConnected == false)
                    {
                        #region Test Connection Request

                        /// Now i perform a sleeping wait for 2 seconds, i don't want to risk to report a disconnenction immediately but
                        /// be sure that event is not generated during swith page
                        Task convertedMethod = Task.Delay(2000);
                        this.ParentIDispenser.ConnectAsync();
                        convertedMethod.Wait();
                        this.ParentIDispenser.ConnectAsync();

                        #endregion Test Connection Request
                    }
                    if (this.ParentIDispenser.IsConnected)
                    {
                        bool isCapOpen = false;
                        var isCapOpenResult = IsCapOpenAsync().Result;

                        if (isCapOpenResult.ReadResult == E_DispenserReadingOperationResult.OK)
                            isCapOpen = isCapOpenResult.Value;

                        if (isCapOpen == true)
                        {
                            this._Log?.Info("Cap is open, proceed with requested command");
                            this.CommandsCW.CloseCapCmd = true;
                            TELREVEXOperationResult isCapClosed_Res = new TELREVEXOperationResult(500, 60000, "IsCapClosed", this._Log);
                            TELREVEXOperationResult oFinalResult = new TELREVEXOperationResult(500, 60000, "CloseCap", this._Log);

                            oRet.AddOperationResult(isCapOpenResult);
                            oRet.AddOperationResult(this.CommandsCW.WriteOnDeviceUntilReadEquals(false, new TimeSpan(0, 1, 0), true));

                            if (oRet.ContieneErrori == false)
                            {
                                isCapOpenResult = this.IsCapOpenAsync().Result;
                                while (((isCapOpenResult.ReadResult == E_DispenserReadingOperationResult.OK) && (isCapOpenResult.Value == true)) && (isCapClosed_Res.ContieneErrori == false))
                                {
                                    Task convertedMethod = Task.Delay(1000);
                                    convertedMethod.Wait();
                                    isCapOpenResult = this.IsCapOpenAsync().Result;
                                    oRet.AddOperationResult(isCapOpenResult);
                                }
                                if (oRet.ContieneErrori == false)
                                {
                                    oFinalResult.ElapsedMilliSeconds = oRet.ElapsedMilliseconds;
                                    oFinalResult.OperationExecuted();
                                    this._Log?.Info("CloseCapAsync END (OK)");
                                }
                                else
                                {
                                    oFinalResult.HasErrors = true;
                                    oFinalResult.ElapsedMilliSeconds = oRet.ElapsedMilliseconds;
                                    oFinalResult.ThrowExceptionMessage = "Met an error while reading Cap status";
                                    this._Log?.Error("CloseCapAsync END " + oFinalResult);
                                }
                            }
                            else
                            {
                                oFinalResult.HasErrors = true;
                                oFinalResult.ElapsedMilliSeconds = oRet.ElapsedMilliseconds;
                                // This message is shared with the open path, so a failed close
                                // write reports the open-cap text.
                                oFinalResult.ThrowExceptionMessage = "Met an error while send command open cap";
                                this._Log?.Error("CloseCapAsync END " + oFinalResult);
                            }
                            oRet.AddOperationResult(oFinalResult);
                        }
                        else
                        {
                            this._Log?.Info("CloseCapAsync END (Cap is already closed)");
                        }
                    }
                    else
                    {
                        TELREVEXOperationResult oFinalResult = new TELREVEXOperationResult(200, 10000, "CloseCap", this._Log)
                        {
                            HasErrors = true
                        };
                        oFinalResult.ThrowExceptionMessage = "Cap is open but no communication when we try to close it.In addition, dispenser is not connected, we can not close it!";

                        oRet.AddOperationResult(oFinalResult);
                        this._Log?.Error("CloseCapAsync END " + oFinalResult);
                    }
                });
                return oRet.HasBeenSuccessfull ? E_DispenserOperationResult.OK : (oRet.Commands?.Count > 1 ? oRet.Commands[1].ThrowExceptionMessage : E_DispenserOperationResult.Unknown.ToString()).ConvertToDispenserOperationResult();
            }
            catch (Exception exc)
            {
                this._Log?.Error("Runtime error", exc);
                throw;
            }
        }

        #endregion OpenCloseCap

        #region Elevator

        /// <summary>
        /// Raises the elevator under a watchdog with a 60 s limit. The command bit is inverted when
        /// the conversion settings mark the elevator actuator as inverted.
        /// </summary>
        public override async Task<E_DispenserOperationResult> MoveElevatorUpAsync()
        {
            try
            {
                hDispenserOperationManager oRet = new hDispenserOperationManager(this);

                await Task.Run(() =>
                {
                    this._Log?.Info("MoveElevatorUpAsync START");
                    E_DispenserOperationResult oFinalResult;
                    using (OperationWatchDog myEnergyOn = new OperationWatchDog(180, 60000, "ElevatorUp", this._Log))
                    {
                        // .Value is taken without checking the read result, so a failed read makes
                        // the state default to whatever Value holds.
                        if (this.IsElevatorUpAsync().Result.Value == false)
                        {
                            this._Log?.Info("Elevator is not up, proceed with requested command");
                            if (this._Parent.Settings.ConversionSettings.ConvertInvertedActuator[TELREVEXControlWordActuatorsFlags.ElevatorUp.ToString()])
                            {
                                this.CommandsCW.ElevatorUpCmd = false;
                            }
                            else
                            {
                                this.CommandsCW.ElevatorUpCmd = true;
                            }
                            // Keeps writing the command and reading the elevator state until the
                            // watchdog reports an error; the loop does not stop when the elevator
                            // reaches the top.
                            while (myEnergyOn.ContieneErrori == false)
                            {
                                oRet.AddOperationResult(this.CommandsCW.WriteOnDevice());
                                oRet.AddOperationResult(this.IsElevatorUpAsync().Result);
                                oRet.AddOperationResult(myEnergyOn);
                            }
                            oFinalResult = oRet.HasBeenSuccessfull ? E_DispenserOperationResult.OK : myEnergyOn.ThrowExceptionMessage.ConvertToDispenserOperationResult();
                            this._Log?.Info("MoveElevatorUpAsync END " + oFinalResult);
                        }
                        else
                        {
                            oFinalResult = E_DispenserOperationResult.OK;
                            this._Log?.Info("MoveElevatorUpAsync END (Elevator is already up)");
                        }
                    }
                });
                // Returns the message of the last recorded result, which is normally the watchdog,
                // instead of oFinalResult.
                return oRet.HasBeenSuccessfull ? E_DispenserOperationResult.OK : (oRet.Commands?.Count > 0 ? oRet.Commands[oRet.Commands.Count - 1].ThrowExceptionMessage : E_DispenserOperationResult.Unknown.ToString()).ConvertToDispenserOperationResult();
            }
            catch (Exception exc)
            {
                this._Log?.Error("Runtime error", exc);
                throw;
            }
        }

        /// <summary>
        /// Mirror of MoveElevatorUpAsync with the command bit reversed, and with the same
        /// inverted-actuator rule.
        /// </summary>
        public override async Task<E_DispenserOperationResult> MoveElevatorDownAsync()
        {
            try
            {
                hDispenserOperationManager oRet = new hDispenserOperationManager(this);

                await Task.Run(() =>
                {
                    this._Log?.Info("MoveElevatorDownAsync START");
                    E_DispenserOperationResult oFinalResult;
                    using (OperationWatchDog myEnergyOn = new OperationWatchDog(180, 60000, "ElevatorDown", this._Log))
                    {
                        if (this.IsElevatorUpAsync().Result.Value)
                        {
                            this._Log?.Info("Elevator is up, proceed with requested command");
                            if (this._Parent.Settings.ConversionSettings.ConvertInvertedActuator[TELREVEXControlWordActuatorsFlags.ElevatorUp.ToString()])
                            {
                                this.CommandsCW.ElevatorUpCmd = true;
                            }
                            else
                            {
                                this.CommandsCW.ElevatorUpCmd = false;
                            }
                            while (myEnergyOn.ContieneErrori == false)
                            {
                                oRet.AddOperationResult(this.CommandsCW.WriteOnDevice());
                                oRet.AddOperationResult(this.IsElevatorUpAsync().Result);
                                oRet.AddOperationResult(myEnergyOn);
                            }
                            oFinalResult = oRet.HasBeenSuccessfull ? E_DispenserOperationResult.OK : myEnergyOn.ThrowExceptionMessage.ConvertToDispenserOperationResult();
                            this._Log?.Info("MoveElevatorDownAsync END " + oFinalResult);
                        }
                        else
                        {
                            oFinalResult = E_DispenserOperationResult.OK;
                            this._Log?.Info("MoveElevatorDownAsync END (Elevator is already down)");
                        }
                    }
                });
                return oRet.HasBeenSuccessfull ? E_DispenserOperationResult.OK : (oRet.Commands?.Count > 0 ? oRet.Commands[oRet.Commands.Count - 1].ThrowExceptionMessage : E_DispenserOperationResult.Unknown.ToString()).ConvertToDispenserOperationResult();
            }
            catch (Exception exc)
            {
                this._Log?.Error("Runtime error", exc);
                throw;
            }
        }

        #endregion Elevator

        #region Dispense - purge

        /// <summary>
        /// Dispenses the circuits in order, switching the circuit group whenever it changes. It
        /// runs only when the cap reading succeeds and the elevator reading is OK and up. Its
        /// cancellation source is registered for Abort and removed at the end.
        /// </summary>
        public override async Task<E_DispenserOperationResult> DispenseCanItemCircuitsAsync(IEnumerable<IDispensingCanItemCircuit> pArgs)
        {
            var myAbortTokenSource = new CancellationTokenSource();
            this.AddAbortCancellationToken(myAbortTokenSource);
            var dispenserOperationManager = new hDispenserOperationManager(this);
            // These reads block with .Result inside an async method.
            var isCapOpen = IsCapOpenAsync().Result;
            var elevatorStatus = IsElevatorUpAsync().Result;

            // Elevator success is checked through OutputData, while the cap is checked through
            // ReadResult.
            if (isCapOpen.ReadResult == E_DispenserReadingOperationResult.OK &&
                elevatorStatus.OutputData == E_DispenserReadingOperationResult.OK)
            {
                dispenserOperationManager.AddOperationResult(isCapOpen);
                dispenserOperationManager.AddOperationResult(CommandsCW.ResetAllCommands(false));

                bool isAnyErrorPresent = dispenserOperationManager.Commands.FirstOrDefault(i => i?.HasErrors == true) != null;
                if (isAnyErrorPresent == false && elevatorStatus.Value)
                {
                    E_TELREVEXCircuitGroup? currentGroup = null;

                    await CommandsCW.DispenseStartAsync();

                    foreach (var myCanItemCircuit in pArgs)
                    {
                        try
                        {
                            // Circuits whose remaining amount is below the configured rounding
                            // threshold are skipped, so tiny leftovers never trigger a group
                            // switch.
                            if (myCanItemCircuit.Amount.RemainingToDispenseAmount.Ml >= this._Parent.Settings.GeneralSettings.RoundToMlDigitsCount.ConvertToDouble(1))
                            {
                                // The group is selected only on the first dispensed circuit or
                                // when the group changes, so keeping circuits of one group
                                // together avoids repeated switches.
                                if (currentGroup == null || myCanItemCircuit.Circuit.Settings.GroupNumber != currentGroup)
                                {
                                    if (this._Parent.ConnectionSettings.IsDemoMode)
                                    {
                                        /// When demo mode group switching is instant
                                        await Task.Delay(MinOperationWaitingTime);
                                    }

                                    dispenserOperationManager.AddOperationResult(CommandsCW.ResetAllCommands(false));
                                    dispenserOperationManager.AddOperationResult(await SelectCircuitGroupAsync(myCanItemCircuit.Circuit.Settings.GroupNumber, myCanItemCircuit.Circuit.Settings.GroupName));

                                    currentGroup = myCanItemCircuit.Circuit.Settings.GroupNumber;

                                    // The mixing system runs only for Group2 and never in demo
                                    // mode.
                                    CommandsCW.MixingSystemCmd = (myCanItemCircuit.Circuit.Settings.GroupNumber == E_TELREVEXCircuitGroup.Group2 && this._Parent.ConnectionSettings.IsDemoMode == false);
                                }

                                dispenserOperationManager.AddOperationResult(await DispenseSingleCircuitAsync(myCanItemCircuit, dispenserOperationManager));
                            }

                            // The first recorded error stops the remaining circuits; the stop and
                            // reset commands below are still sent.
                            if (dispenserOperationManager.ContieneErrori)
                            {
                                break;
                            }
                        }
                        catch (Exception exc)
                        {
                            // An exception for one circuit is logged and the loop moves on to the
                            // next circuit.
                            this._Log?.Error("Runtime error", exc);
                        }
                    }
                    CommandsCW.DispenseStop();
                    CommandsCW.ResetAllCommands(false);
                }
            }
            else
            {
                // When the preconditions fail, every circuit is left marked as DispenseRequested
                // and a failing result is recorded.
                foreach (var aggr in pArgs)
                {
                    aggr.Status = E_DispenserCircuitAmountReportItemDispenseStatus.DispenseRequested;
                }
                dispenserOperationManager.AddOperationResult(
                    new TELREVEXOperationResult(200, 15000, "IsCapOpenAndElevatorUpAndContainersIsFull", this._Log)
                    {
                        HasErrors = true
                    });
            }
            // This is skipped if anything above throws, which leaves the source in the abort list.
            this.RemoveAbortCancellationToken(myAbortTokenSource);

            return dispenserOperationManager.HasBeenSuccessfull ? E_DispenserOperationResult.OK : (dispenserOperationManager.Commands?.Count > 1 ? dispenserOperationManager.Commands[1].ThrowExceptionMessage : E_DispenserOperationResult.Unknown.ToString()).ConvertToDispenserOperationResult();
        }

        /// <summary>
        /// The list is created lazily and kept under a static lock, so the lock is shared by every
        /// instance while the list belongs to this instance.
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

        public void RemoveAbortCancellationToken(CancellationTokenSource pTokenToRemove)
        {
            try
            {
                lock (_AbortCancellationTokenLockObj)
                {
                    // Throws a NullReferenceException if the list was never created; the list is
                    // set back to null once it is empty.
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
        /// Cancels every registered source while holding the lock, so a registration or removal
        /// waits until cancellation finishes.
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
        /// Resets the command word first, so the device stops, and then cancels the running
        /// dispense loops.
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

        /// <summary>
        /// Components at index 0 to 8 are encoded as a bit in the first start command; for example,
        /// index 3 gives CompNumber 8. Components at index 9 or above are sent in a second start
        /// with offset index − 9. Only the first start's result is returned.
        /// </summary>
        public async Task<E_DispenserOperationResult> DispenseVolumetricCompsAsync(IEnumerable<TELREVEXVolumetricCompControlWord> pArgs)
        {
            List<TELREVEXVolumetricCompControlWord> myCompsForSecondGroup = new List<TELREVEXVolumetricCompControlWord>();

            var myReturn = await this.CommandsCW.DispenseStartAsync((myItem) =>
            {
                var getComponentIndex = this._Parent.Settings.GetVolumetricCompIndexByCollorantCode(myItem.CompName);
                if (getComponentIndex < 9)
                {
                    myItem.CompNumber = 1 << getComponentIndex;
                    myItem.NumberOfTurns = 1;

                    return true;
                }
                else
                {
                    myItem.ComponentNumberOffset = getComponentIndex - 9;

                    myCompsForSecondGroup.Add(myItem);
                }

                return false;
            }, pArgs);

            if (myCompsForSecondGroup.Count() > 0)
                await this.CommandsCW.DispenseStartAsync(myCompsForSecondGroup);

            return myReturn;
        }

        #endregion Dispense - purge
    }
}
