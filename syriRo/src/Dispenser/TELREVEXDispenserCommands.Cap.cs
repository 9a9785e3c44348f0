/*
 * Opens and closes a dispenser cap by setting a command bit on the device, then polling general
 * status until the cap's end state, a blocking alarm, a stall or a timeout decides the result.
 * Both methods follow the same shape. They check the cap feature and take a short path in demo
 * mode. Otherwise they register a faster automatic refresh on the first general-status child,
 * write the command and run a nested wait loop. Afterwards the cap command behaviour setting
 * decides whether the command bit is cleared, and the extra refresh request is removed. Opening
 * adds a short second wait for the dispense-enable flag when the command area has more than one
 * child.
 */
namespace syriRo.Dispenser
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;

    using hCommunicationProtocol;
    using hDispenserInterfaces;
    using hTELREVEXConnectionHelper;
    using syriRo.Protocol;
    public partial class TELREVEXDispenserCommands : hDispenserCommands, IDisposable
    {
        #region Open
        /// <summary>
        /// Device outcomes come back as a result value rather than an exception. Error acts as the
        /// "not decided yet" value: both wait loops keep running only while ret still holds it, so
        /// no branch may assign Error as a final outcome.
        /// </summary>
        public override async Task<E_DispenserOperationResult> OpenCapAsync()
        {
            E_DispenserOperationResult ret = E_DispenserOperationResult.Error;
            try
            {
                this._Log.Debug("Open cap: Start");
                // Without the cap feature the device is never touched and CmdUnsupported is
                // returned, which is logged at debug level just like success.
                if (this._Parent.Features.HasCap)
                {
                    // Demo mode simulates the operation with a fixed 500 ms delay and reports
                    // Success without writing to the device or adding refresh requests.
                    if (this._Parent.ConnectionSettings.IsDemoMode == true)
                    {
                        await Task.Delay(500);
                        ret = E_DispenserOperationResult.Success;
                    }
                    else
                    {
                        // Requests a periodic refresh at the during-operation interval so status
                        // flags keep updating while the cap moves. The same object is removed at
                        // the end, so this reference must be kept for that Remove to match.
                        TELREVEXAutomaticRefreshRequest automaticRefresh = new TELREVEXAutomaticRefreshRequest()
                        {
                            IntervalMSec = this._Parent.CastedDispenserFeatures.AutomaticRefreshIntervals.GeneralStatusDuringOperationIntervalMSec,
                            RefreshOnceAsap = false,
                        };
                        (this._Parent.Status.GeneralStatus.Childs[0] as TELREVEXBaseRefreshableArea).AutomaticRefreshList.Add(automaticRefresh);

                        // Sets the open bit in word 0 of the command area and writes that word.
                        // CmdExecuted on the first child then tells whether the device accepted
                        // it; a false value gives HardwareFault with no status wait.
                        this._CommandsCW.SetFlag(0, E_TELREVEXCmdFlags.OpenCap, true);
                        await this.CommandsCW.WriteOnDeviceAsync(0);

                        if (this.CommandsCW.Childs[0].CmdExecuted == true)
                        {
                            // Gives the device a minimum time to start moving before status is
                            // sampled, so a stale idle status is not read as the end state.
                            await Task.Delay(MinOperationWaitingTime);
                            while (true)
                            {
                                // Each wait allows three refresh intervals. For example, with a
                                // 200 ms interval a refresh that has not arrived within 600 ms
                                // ends the operation as TimeoutExpired.
                                bool startFound = await this._Parent.Status.GeneralStatus.WaitForNextRefreshAsync(3 * automaticRefresh.IntervalMSec);
                                if (startFound == true)
                                {
                                    // While the opening flag is still set the cap is moving, so
                                    // the outer loop waits for another refresh instead of judging
                                    // the end state.
                                    if (this._Parent.Status.GeneralStatus.LogicalStatus.GetFlag(0, E_TELREVEXStatusFlags.CapOpening) == true)
                                    {
                                        continue;
                                    }
                                    // Marks when the moving flag was first seen cleared. A later
                                    // status sync that still shows no decisive state counts
                                    // against this time.
                                    DateTime endStatusCached = DateTime.Now;
                                    while (true)
                                    {
                                        // Success needs both the logical opened/dispense-enabled
                                        // flag and the physical opened input. The checks run in
                                        // this order, so a cap reported opened wins over a
                                        // simultaneous blocking alarm.
                                        if (this._Parent.Status.GeneralStatus.LogicalStatus.GetFlag(0, E_TELREVEXStatusFlags.CapOpenedDispenseEnable) == true && this._Parent.Status.GeneralStatus.PhysicalInput.GetFlag(0, E_TELREVEXPhysicalInputStatusFlags.ICapOpened) == true)
                                        {
                                            ret = E_DispenserOperationResult.Success;
                                        }
                                        else if (this._Parent.Status.GeneralStatus.LogicalStatus.CumulativeBlockingAlarms == true)
                                        {
                                            ret = E_DispenserOperationResult.CmdObstacle;
                                        }
                                        else if ((this._Parent.Status.GeneralStatus.LogicalStatus.Childs[0].LastSync - endStatusCached).TotalMilliseconds > 1000)
                                        {
                                            ret = E_DispenserOperationResult.CmdAborted;
                                        }
                                        else
                                        {
                                            startFound = await this._Parent.Status.GeneralStatus.WaitForNextRefreshAsync(3 * automaticRefresh.IntervalMSec);
                                            if (startFound == false)
                                            {
                                                // A missing refresh after the motion ended is also a
                                                // timeout, which sets ret away from Error so both
                                                // loops exit.
                                                ret = E_DispenserOperationResult.TimeoutExpired;
                                            }
                                        }
                                        if (ret != E_DispenserOperationResult.Error)
                                        {
                                            break;
                                        }
                                        else if (this._Parent.Status.GeneralStatus.LogicalStatus.GetFlag(0, E_TELREVEXStatusFlags.CapOpening) == true)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    ret = E_DispenserOperationResult.TimeoutExpired;
                                }
                                if (ret != E_DispenserOperationResult.Error)
                                {
                                    break;
                                }
                            }
                            // The second phase runs only when the command area has more than one
                            // child. ret is preset to CmdFailed, so only a seen dispense-enable
                            // flag can turn the result back into Success.
                            if (ret == E_DispenserOperationResult.Success && this._CommandsCW.Childs.Count > 1)
                            {
                                // Asks for one immediate refresh on top of the periodic one, so
                                // the flag can be read without waiting a full interval.
                                TELREVEXAutomaticRefreshRequest automaticRefreshCapOpenedDispenseEnabled = new TELREVEXAutomaticRefreshRequest()
                                {
                                    IntervalMSec = automaticRefresh.IntervalMSec,
                                    RefreshOnceAsap = true,
                                };
                                this._Parent.Status.GeneralStatus.AutomaticRefreshList.Add(automaticRefreshCapOpenedDispenseEnabled);

                                DateTime startWaitCapOpenedDispenseEnabled = DateTime.Now;
                                ret = E_DispenserOperationResult.CmdFailed;
                                while (true)
                                {
                                    // The wait's return value is ignored here. The loop ends on
                                    // the flag, or once at least 1000 ms have passed since the
                                    // phase started, checked after each wait. The total can
                                    // therefore exceed 1000 ms by up to one wait of three
                                    // intervals.
                                    await this._Parent.Status.GeneralStatus.WaitForNextRefreshAsync(3 * automaticRefresh.IntervalMSec);
                                    if (this._Parent.Status.GeneralStatus.LogicalStatus.CapOpenedDispenseEnable == true)
                                    {
                                        ret = E_DispenserOperationResult.Success;
                                    }
                                    if (ret == E_DispenserOperationResult.Success || (DateTime.Now - startWaitCapOpenedDispenseEnabled).TotalMilliseconds >= 1000)
                                    {
                                        break;
                                    }
                                }
                                // Removed whatever the phase outcome, so the one-shot request does
                                // not stay in the refresh list.
                                this._Parent.Status.GeneralStatus.AutomaticRefreshList.Remove(automaticRefreshCapOpenedDispenseEnabled);
                            }
                        }
                        else
                        {
                            ret = E_DispenserOperationResult.HardwareFault;
                        }
                        // With AlwaysKeepCommand or KeepCommandAfterClosed the open bit stays set
                        // on the device after the operation. Every other behaviour clears it and
                        // writes word 0 again, whether the open succeeded or failed.
                        if (this._Parent.CastedDispenserFeatures.CastedCapSettings.CapCommandBehaviour == E_TELREVEXCapCommandBehaviour.AlwaysKeepCommand || this._Parent.CastedDispenserFeatures.CastedCapSettings.CapCommandBehaviour == E_TELREVEXCapCommandBehaviour.KeepCommandAfterClosed)
                        {
                            //do nothing
                        }
                        else
                        {
                            this._CommandsCW.SetFlag(0, E_TELREVEXCmdFlags.OpenCap, false);
                            await this._CommandsCW.WriteOnDeviceAsync(0);
                        }

                        (this._Parent.Status.GeneralStatus.Childs[0] as TELREVEXBaseRefreshableArea).AutomaticRefreshList.Remove(automaticRefresh);
                    }
                }
                else
                {
                    ret = E_DispenserOperationResult.CmdUnsupported;
                }
                // Only Success and CmdUnsupported are logged at debug level; every other outcome,
                // including timeouts, obstacles and hardware faults, is logged as a warning.
                if (ret == E_DispenserOperationResult.Success || ret == E_DispenserOperationResult.CmdUnsupported)
                {
                    this._Log.Debug(string.Format("Open cap: Result = {0}", ret));
                }
                else
                {
                    this._Log.Warn(string.Format("Open cap: Result = {0}", ret));
                }
            }
            catch (Exception ex)
            {
                // Exceptions from device writes or status waits are logged and rethrown, so
                // callers see the exception instead of a result value.
                this._Log.Error("Runtime error", ex);
                throw;
            }
            return ret;
        }
        #endregion Open

        #region Close
        /// <summary>
        /// Follows the same steps as OpenCapAsync, using the close bit and the closing flag.
        /// Success needs only the physical closed input, and there is no second dispense-enable
        /// phase.
        /// </summary>
        public override async Task<E_DispenserOperationResult> CloseCapAsync()
        {
            E_DispenserOperationResult ret = E_DispenserOperationResult.Error;
            try
            {
                this._Log.Debug("Close cap: Start");
                if (this._Parent.Features.HasCap)
                {
                    if (this._Parent.ConnectionSettings.IsDemoMode == true)
                    {
                        await Task.Delay(500);
                        ret = E_DispenserOperationResult.Success;
                    }
                    else
                    {
                        TELREVEXAutomaticRefreshRequest automaticRefresh = new TELREVEXAutomaticRefreshRequest()
                        {
                            IntervalMSec = this._Parent.CastedDispenserFeatures.AutomaticRefreshIntervals.GeneralStatusDuringOperationIntervalMSec,
                            RefreshOnceAsap = false,
                        };
                        (this._Parent.Status.GeneralStatus.Childs[0] as TELREVEXBaseRefreshableArea).AutomaticRefreshList.Add(automaticRefresh);

                        this._CommandsCW.SetFlag(0, E_TELREVEXCmdFlags.CloseCap, true);
                        await this._CommandsCW.WriteOnDeviceAsync(0);

                        // A command the device did not execute is reported as HardwareFault, and
                        // the code goes straight on to the command-behaviour handling without
                        // waiting on status.
                        if (this.CommandsCW.Childs[0].CmdExecuted == true)
                        {
                            await Task.Delay(MinOperationWaitingTime);
                            while (true)
                            {
                                // Waits on the first general-status child, the same area the
                                // refresh request was added to. The later wait inside the inner
                                // loop uses the general status itself.
                                bool startFound = await (this._Parent.Status.GeneralStatus.Childs[0] as TELREVEXBaseRefreshableArea).WaitForNextRefreshAsync(3 * automaticRefresh.IntervalMSec);
                                if (startFound == true)
                                {
                                    // A set closing flag means the cap is still moving, so another
                                    // refresh is awaited before the end state is judged.
                                    if (this._Parent.Status.GeneralStatus.LogicalStatus.GetFlag(0, E_TELREVEXStatusFlags.CapClosing) == true)
                                    {
                                        continue;
                                    }
                                    DateTime endStatusCached = DateTime.Now;
                                    while (true)
                                    {
                                        // Only the physical closed input decides success here;
                                        // unlike opening, no logical flag is required.
                                        if (this._Parent.Status.GeneralStatus.PhysicalInput.GetFlag(0, E_TELREVEXPhysicalInputStatusFlags.ICapClosed) == true)
                                        {
                                            ret = E_DispenserOperationResult.Success;
                                        }
                                        else if (this._Parent.Status.GeneralStatus.LogicalStatus.CumulativeBlockingAlarms == true)
                                        {
                                            ret = E_DispenserOperationResult.CmdObstacle;
                                        }
                                        else if ((this._Parent.Status.GeneralStatus.LogicalStatus.Childs[0].LastSync - endStatusCached).TotalMilliseconds > 1000)
                                        {
                                            ret = E_DispenserOperationResult.CmdAborted;
                                        }
                                        else
                                        {
                                            startFound = await this._Parent.Status.GeneralStatus.WaitForNextRefreshAsync(3 * automaticRefresh.IntervalMSec);
                                            if (startFound == false)
                                            {
                                                ret = E_DispenserOperationResult.TimeoutExpired;
                                            }
                                        }
                                        if (ret != E_DispenserOperationResult.Error)
                                        {
                                            break;
                                        }
                                        else if (this._Parent.Status.GeneralStatus.LogicalStatus.GetFlag(0, E_TELREVEXStatusFlags.CapClosing) == true)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // No refresh arrived within three intervals before the end
                                    // state could be judged, so the close ends as TimeoutExpired.
                                    ret = E_DispenserOperationResult.TimeoutExpired;
                                }
                                if (ret != E_DispenserOperationResult.Error)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            ret = E_DispenserOperationResult.HardwareFault;
                        }
                        // For closing, the bit is kept with AlwaysKeepCommand or
                        // KeepCommandAfterOpened. Otherwise the close bit is cleared and word 0 is
                        // written back, whatever the result.
                        if (this._Parent.CastedDispenserFeatures.CastedCapSettings.CapCommandBehaviour == E_TELREVEXCapCommandBehaviour.AlwaysKeepCommand || this._Parent.CastedDispenserFeatures.CastedCapSettings.CapCommandBehaviour == E_TELREVEXCapCommandBehaviour.KeepCommandAfterOpened)
                        {
                            //do nothing
                        }
                        else
                        {
                            this._CommandsCW.SetFlag(0, E_TELREVEXCmdFlags.CloseCap, false);
                            await this._CommandsCW.WriteOnDeviceAsync(0);
                        }
                        (this._Parent.Status.GeneralStatus.Childs[0] as TELREVEXBaseRefreshableArea).AutomaticRefreshList.Remove(automaticRefresh);
                    }
                }
                else
                {
                    ret = E_DispenserOperationResult.CmdUnsupported;
                }
                // Same logging split as opening: only Success and CmdUnsupported go to debug, all
                // other results to warning.
                if (ret == E_DispenserOperationResult.Success || ret == E_DispenserOperationResult.CmdUnsupported)
                {
                    this._Log.Debug(string.Format("Close cap: Result = {0}", ret));
                }
                else
                {
                    this._Log.Warn(string.Format("Close cap: Result = {0}", ret));
                }
            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
                throw;
            }
            return ret;
        }
        #endregion Close
    }
}
