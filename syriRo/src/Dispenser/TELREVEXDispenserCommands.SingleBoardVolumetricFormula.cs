/*
 * Runs a volumetric dispense on one board and returns a single result code, which it also stores
 * in the arguments. The recirculation valves are set first. In demo mode the pumps are simulated
 * with timed step counters. Otherwise the dispense data are written, the board's start flag is
 * raised, and general status is polled until the board reports termination, a blocking alarm, an
 * abort or a lost status. During a real run, refresh requests added to the shared general-status
 * and pump-status objects keep them polled, and pump step readings update each component's
 * volumetric report; these requests are removed afterwards. Changed deceleration ramps are then
 * restored, can-item statuses are set, and the circuits record what was dispensed.
 */
namespace syriRo.Dispenser
{
    using syriRo.Protocol;
    using hTELREVEXConnectionHelper;
    using hUnitConverter;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using hDispenserInterfaces;

    /// <summary>
    /// Dispenser commands, for TELREVEX VCI and TELREVEX MTPI boards.
    /// </summary>
    public partial class TELREVEXDispenserCommands : hDispenserCommands, IDisposable
    {
        /// <summary>
        /// Executes a volumetric dispense formula on a single board.
        /// </summary>
        /// <param name="pArgs">Arguments.</param>
        /// <returns>Dispensing result.</returns>
        public async Task<E_DispenserOperationResult> DispenseSingleBoardVolumetricFormulaAsync(TELREVEXWriteVolumetricDispenseDataArgs pArgs)
        {
            // Any exception is logged and rethrown, so pArgs.OperationResult then keeps the
            // GenericError value set below.
            try
            {
                // Final result, either the valve result or the dispense result, copied into
                // pArgs.OperationResult before returning.
                E_DispenserOperationResult lRet;
                // GenericError doubles as the "still running" marker: the hardware polling loop
                // keeps going while this value is unchanged, so every exit path must assign a
                // different code.
                E_DispenserOperationResult lUpSyncResult = E_DispenserOperationResult.GenericError;
                pArgs.OperationResult = E_DispenserOperationResult.GenericError;

                /// Set sensors and COs for connected components
                E_DispenserOperationResult lValvesResult = await SetRecirculationValvesBeforeVolumetricDispensingAsync(pArgs);
                // If the valves cannot be set, nothing is dispensed, no reports are sent and the
                // valve result is returned as is.
                if (lValvesResult != E_DispenserOperationResult.Ok)
                {
                    lRet = lValvesResult;
                }
                else
                {
                    _Log.Debug(string.Format("Dispense single board volumetric formula (BoardIndex = {0}, DemoMode = {1}): Start", pArgs.BoardIndex, _Parent.ConnectionSettings.IsDemoMode));
                    // Demo mode needs no board: it only advances the control words' step counters
                    // over time and sets can-item statuses.
                    if (_Parent.ConnectionSettings.IsDemoMode)
                    {
                        /// Simulate dispensing
                        CancellationTokenSource lDemoCancellationTokenSource = new CancellationTokenSource();
                        // The source is registered through AddAbortCancellationToken and removed
                        // at the end. The loops only poll IsCancellationRequested, so a cancel
                        // takes effect at the next 250 ms step.
                        AddAbortCancellationToken(lDemoCancellationTokenSource);
                        // Components are simulated one after another; a cancel breaks out of this
                        // loop, and the components after it are left untouched.
                        for (int i = 0; i < pArgs.NumberOfComponents; ++i)
                        {
                            TELREVEXVolumetricCompControlWord lCompCw = pArgs.CompsControlWord[i];
                            // Ten steps of 250 ms each give an ordinary component about 2.5 s of
                            // simulated dispensing.
                            uint lSimulationSteps = 10u;
                            // Any exception while inspecting the related circuit is ignored and
                            // leaves the default of ten steps.
                            try
                            {
                                /// Purge is simulated in a single step
                                if (lCompCw.RelatedDispensingCanItemCircuit != null && lCompCw.RelatedDispensingCanItemCircuit is TELREVEXPurgeDispensingCanItemCircuit)
                                {
                                    lSimulationSteps = 1u;
                                }
                            }
                            catch
                            {
                            }

                            // Integer division truncates, so the loop below runs one extra pass
                            // and clamps to TotalSteps. Example: TotalSteps 1005 with 10 steps
                            // gives an increment of 100; ten passes reach 1000, and the eleventh
                            // reaches 1100, which is clamped to 1005.
                            uint lStepsIncrement = lCompCw.TotalSteps / lSimulationSteps;
                            // For a purge (one step) the increment equals TotalSteps, so the first
                            // of the two passes already completes it.
                            for (int j = 0; j < lSimulationSteps + 1u; ++j)
                            {
                                if (lDemoCancellationTokenSource.IsCancellationRequested)
                                {
                                    break;
                                }

                                await Task.Delay(250);
                                // Math.Min keeps DispensedSteps from ever exceeding TotalSteps,
                                // even when the counter did not start at zero.
                                lCompCw.DispensedSteps = Math.Min(lCompCw.DispensedSteps + lStepsIncrement, lCompCw.TotalSteps);
                            }

                            // Cancellation is checked again after the inner loop so that a
                            // cancelled component gets no suck back and the remaining components
                            // are skipped.
                            if (lDemoCancellationTokenSource.IsCancellationRequested)
                            {
                                break;
                            }

                            // Covers TotalSteps smaller than the step count. For example,
                            // TotalSteps 5 over 10 steps gives an increment of 0, and the count is
                            // forced to 5 here.
                            if (lCompCw.DispensedSteps < lCompCw.TotalSteps)
                            {
                                lCompCw.DispensedSteps = lCompCw.TotalSteps;
                            }

                            /// Wait before suck back
                            await Task.Delay(lCompCw.WaitingTimeBeforeSuckBackDsec * 100);
                            // The delay value is multiplied by 100 to give the milliseconds
                            // Task.Delay takes, so 5 waits 500 ms. Suck back is then simulated as
                            // fully performed in one move.
                            lCompCw.SuckBackDispensedSteps = lCompCw.SuckBackSteps;
                        }

                        // After a cancel, every component with a related can item is marked
                        // Aborted, including components that were already fully simulated.
                        if (lDemoCancellationTokenSource.IsCancellationRequested)
                        {
                            for (int i = 0; i < pArgs.NumberOfComponents; ++i)
                            {
                                IDispensingCanItemCircuit lCanItemCircuit = pArgs.CompsControlWord[i]?.RelatedDispensingCanItemCircuit;
                                if (lCanItemCircuit != null)
                                {
                                    lCanItemCircuit.CanItemStatus = E_DispensingCanItemStatus.Aborted;
                                }
                            }

                            // Aborted here, like Ok below, is what the report and log code after
                            // both branches reads.
                            lUpSyncResult = E_DispenserOperationResult.Aborted;
                        }
                        else
                        {
                            // In a demo run that was not cancelled, every related can item is
                            // marked Dispensed.
                            for (int i = 0; i < pArgs.NumberOfComponents; ++i)
                            {
                                IDispensingCanItemCircuit lCanItemCircuit = pArgs.CompsControlWord[i]?.RelatedDispensingCanItemCircuit;
                                if (lCanItemCircuit != null)
                                {
                                    lCanItemCircuit.CanItemStatus = E_DispensingCanItemStatus.Dispensed;
                                }
                            }

                            lUpSyncResult = E_DispenserOperationResult.Ok;
                        }

                        // The token source is removed whether or not it was cancelled, so it does
                        // not outlive this call.
                        RemoveAbortCancellationToken(lDemoCancellationTokenSource);
                        lDemoCancellationTokenSource = null;
                    }
                    else
                    {
                        // Before anything is written, each control word is normalised and the
                        // ramps of combined components are adjusted.
                        for (int i = 0; i < pArgs.NumberOfComponents; ++i)
                        {
                            TELREVEXVolumetricCompControlWord item = pArgs.CompsControlWord[i];
                            // A speed of zero is raised to 1, so the data written later always
                            // carry a nonzero dispense and suck-back speed.
                            if (item.DispenseSpeedRpm == 0)
                            {
                                item.DispenseSpeedRpm = 1;
                            }

                            if (item.SuckBackSpeedRpm == 0)
                            {
                                item.SuckBackSpeedRpm = 1;
                            }

                            if (item is TELREVEXCombinedVolumetricCompControlWord)
                            {
                                TELREVEXCombinedVolumetricCompControlWord lCompCw = item as TELREVEXCombinedVolumetricCompControlWord;
                                // The ramp is changed before the busy check, which is why the
                                // restoring loop after it also runs when the board turns out to be
                                // busy.
                                if (lCompCw.NeedToChangeRamp)
                                {
                                    /// Modify deceleration ramp before dispensing
                                    TELREVEXWriteSinglePumpDecelerationRampDataArgs lDecelerationRampDataArgs = new TELREVEXWriteSinglePumpDecelerationRampDataArgs
                                    {
                                        CircuitIndex = lCompCw.CircuitIndex,
                                        DecelerationRamp = lCompCw.DecelerationRamp
                                    };
                                    // The CmdExecuted result of this write is not inspected; the
                                    // ramp is put back from the circuit's pump settings after
                                    // dispensing.
                                    _Parent.BoardCmdDrv.WriteArea(lDecelerationRampDataArgs);
                                }
                            }
                        }

                        /// Reset and Start dispense
                        TELREVEXWriteCommandsControlWordArgs lCmdCw = (TELREVEXWriteCommandsControlWordArgs)CommandsCW.Childs[pArgs.BoardIndex];
                        // Filled from the shared general-status object for this board; the same
                        // object is polled throughout the run.
                        TELREVEXGetAllGeneralStatusResult lStatusCw;
                        // RefreshOnceAsap asks for an immediate reading, so the wait below
                        // normally gets a fresh status. The request stays in the list until it is
                        // removed after the run, whether or not the board was busy.
                        TELREVEXAutomaticRefreshRequest lAutomaticRequest = new TELREVEXAutomaticRefreshRequest
                        {
                            IntervalMSec = _Parent.CastedDispenserFeatures.AutomaticRefreshIntervals.GeneralStatusDuringOperationIntervalMSec,
                            RefreshOnceAsap = true,
                        };
                        lStatusCw = _Parent.Status.GeneralStatus.Childs[pArgs.BoardIndex] as TELREVEXGetAllGeneralStatusResult;
                        lStatusCw.AutomaticRefreshList.Add(lAutomaticRequest);

                        // To wait for a new status reading after input cmds
                        await lStatusCw.WaitForNextRefreshAsync(3 * lAutomaticRequest.IntervalMSec);

                        // Dispensing is refused if the board already reports a volumetric or
                        // gravimetric dispense, or if a start or software-abort flag is still set
                        // in this board's command word. Nothing is written in that case.
                        if (lStatusCw.LogicalStatus.VolumetricDispensing ||
                            lStatusCw.LogicalStatus.GravimetricDispensing ||
                            lCmdCw.GetFlag(E_TELREVEXCmdFlags.StartVolumetricDispense) ||
                            lCmdCw.GetFlag(E_TELREVEXCmdFlags.StartGravimetricDispense) ||
                            lCmdCw.GetFlag(E_TELREVEXCmdFlags.AbortSW))
                        {
                            lUpSyncResult = E_DispenserOperationResult.BoardIsBusy;
                        }
                        else
                        {
                            // A second request keeps pump steps and speeds polled at their own
                            // interval for the whole run; it is removed once the run ends on every
                            // path past the busy check.
                            TELREVEXAutomaticRefreshRequest lPumpAutomaticRequest = new TELREVEXAutomaticRefreshRequest
                            {
                                IntervalMSec = _Parent.CastedDispenserFeatures.AutomaticRefreshIntervals.PumpStatusDuringOperationIntervalMSec,
                                RefreshOnceAsap = false,
                            };
                            TELREVEXGetPumpStepsAndSpeedResult lPumpStepsStatusCw = _Parent.Status.PumpsStatus.Childs[pArgs.BoardIndex] as TELREVEXGetPumpStepsAndSpeedResult;
                            // Remembers the last pump reading before the reset, so only readings
                            // taken afterwards count as new in the polling loop.
                            DateTime lLastPumpsUpdate = lPumpStepsStatusCw.LastSync;
                            await lPumpStepsStatusCw.ResetAllAsync(true);
                            lPumpStepsStatusCw.AutomaticRefreshList.Add(lPumpAutomaticRequest);
                            // The dispense data are written before the can and cap checks, so
                            // CapOpened and CanIsNotPresent are returned with the data already on
                            // the board but without a start command.
                            if (_Parent.BoardCmdDrv.WriteArea(pArgs).CmdExecuted)
                            {
                                // Both checks read the logical status refreshed before the write.
                                // The can sensor must allow dispensing, and then the cap condition
                                // must too.
                                if (lStatusCw.LogicalStatus.CanSensorDispenseEnable)
                                {
                                    if (lStatusCw.LogicalStatus.CapOpenedDispenseEnable)
                                    {
                                        /// Start volumetric dispensing
                                        lCmdCw.SetFlag(E_TELREVEXCmdFlags.StartVolumetricDispense, true);
                                        await lCmdCw.WriteOnDeviceAsync();
                                        // If the start flag write fails, no polling happens and
                                        // the flag is still cleared further down.
                                        if (lCmdCw.CmdExecuted)
                                        {
                                            /// Check dispense status every 
                                            while (lUpSyncResult == E_DispenserOperationResult.GenericError)
                                            {
                                                /// Wait for new status
                                                /// If no new status until the timeout, the board status is obsolete and a communication error will be returned
                                                if (await lStatusCw.LogicalStatus.WaitForNextRefreshAsync(3 * lAutomaticRequest.IntervalMSec))
                                                {
                                                    // The checks run in priority order: termination wins
                                                    // over a blocking alarm, and an alarm wins over an
                                                    // abort. An abort is recognised either by the
                                                    // software-abort flag or by the start flag having
                                                    // been cleared elsewhere. If none matches, the
                                                    // result stays GenericError and the loop waits
                                                    // again.
                                                    if (lStatusCw.LogicalStatus.GetFlag(pArgs.BoardIndex, E_TELREVEXStatusFlags.DispenseTerminated))
                                                    {
                                                        /// Dispense terminated
                                                        lUpSyncResult = E_DispenserOperationResult.Ok;
                                                    }
                                                    else if (lStatusCw.LogicalStatus.CumulativeBlockingAlarms)
                                                    {
                                                        /// Blocking alarm(s) detected during dispensing
                                                        lUpSyncResult = E_DispenserOperationResult.BlockedByGeneralAlarm;
                                                    }
                                                    else if (lCmdCw.GetFlag(E_TELREVEXCmdFlags.AbortSW) || !lCmdCw.GetFlag(E_TELREVEXCmdFlags.StartVolumetricDispense))
                                                    {
                                                        /// Dispense aborted
                                                        lUpSyncResult = E_DispenserOperationResult.Aborted;
                                                    }
                                                    /// Update volumetric report only if new pumps status
                                                    if (lPumpStepsStatusCw.LastSync != lLastPumpsUpdate && lPumpStepsStatusCw.LastSync < lStatusCw.LastSync)
                                                    {
                                                        // The report is updated only with a pump reading
                                                        // that is new and older than the latest general
                                                        // status, so step counts are never newer than the
                                                        // status they are judged against.
                                                        lLastPumpsUpdate = lPumpStepsStatusCw.LastSync;
                                                        lPumpStepsStatusCw.UpdateVolumetricReports(pArgs, lStatusCw);
                                                    }
                                                }
                                                else
                                                {
                                                    /// Board status unavailable => we lost communication with the board
                                                    lUpSyncResult = E_DispenserOperationResult.CommunicationError;
                                                }
                                            }

                                            /// Update of the pump steps and speed
                                            if (lPumpStepsStatusCw.Refresh())
                                            {
                                                // One last direct read of pump steps after the loop
                                                // makes the reports reflect the final counts.
                                                lPumpStepsStatusCw.UpdateVolumetricReports(pArgs, lStatusCw);
                                            }
                                            else
                                            {
                                                // A failed final pump read overrides the loop's
                                                // result, even Ok, because the reported steps could
                                                // be stale.
                                                lUpSyncResult = E_DispenserOperationResult.CommandNotExecuted;
                                            }

                                            /// Update the dispensing status of each component
                                            for (int i = 0; i < pArgs.NumberOfComponents; ++i)
                                            {
                                                // Only components not marked Complete are changed,
                                                // and only if they moved. For example, a component
                                                // with 0 dispensed steps keeps its status, while one
                                                // with 300 of 1000 gets the interrupted status
                                                // derived from the run's result and the board
                                                // status.
                                                if (pArgs.CompsControlWord[i].DispensingStatus != E_DispensingCompStatus.Complete)
                                                {
                                                    /// Set the relevant status in case of failed volumetric dispensing
                                                    if (pArgs.CompsControlWord[i].DispensedSteps > 0u)
                                                    {
                                                        /// Some steps have been performed
                                                        pArgs.CompsControlWord[i].DispensingStatus = SetInterruptedDispensingCompStatus(lUpSyncResult, lStatusCw);
                                                    }

                                                    // The suck-back status is reviewed only for
                                                    // components whose dispensing was incomplete, using
                                                    // the same derived status.
                                                    if (pArgs.CompsControlWord[i].SuckBackStatus != E_DispensingCompStatus.Complete && pArgs.CompsControlWord[i].SuckBackDispensedSteps > 0u)
                                                    {
                                                        /// Some steps have been performed
                                                        pArgs.CompsControlWord[i].SuckBackStatus = SetInterruptedDispensingCompStatus(lUpSyncResult, lStatusCw);
                                                    }
                                                }
                                            }

                                            try
                                            {
                                                // This blocks the calling thread for one second, so
                                                // the working-pumps read below happens a second
                                                // after the loop ended.
                                                Task.Delay(1000).Wait();

                                                TELREVEXGetWorkingPumpsResult lWorkingPumpsResult = _Parent.Status.GeneralStatus.WorkingPumps.CastedChilds[pArgs.BoardIndex];
                                                if (lWorkingPumpsResult.Refresh())
                                                {
                                                    // Any nonzero byte in the pumps word counts as a
                                                    // pump still running after termination.
                                                    if (lWorkingPumpsResult.PumpsWord.Any(item => item > 0))
                                                    {
                                                        // The FPGA alarm reset is sent only when that alarm
                                                        // is not already set. The listed pump bytes go into
                                                        // the warning log first.
                                                        if (!_Parent.Status.GeneralStatus.Alarms.CastedChilds[pArgs.BoardIndex].GetFlag(E_TELREVEXAlarmFlags.FPGAAlarm))
                                                        {
                                                            string lWorkingPumpsString = "";
                                                            foreach (byte item in lWorkingPumpsResult.PumpsWord)
                                                            {
                                                                lWorkingPumpsString += string.Format("{0};", item);
                                                            }

                                                            _Log.Warn(string.Format("Board {0}: Dispense terminated but some pumps are working ({1}) -> Reset FPGA", pArgs.BoardIndex, lWorkingPumpsString));
                                                            CommandsCW.CastedChilds[pArgs.BoardIndex].ResetFPGAAlarm(true);
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Errors in this post-dispense check are logged only
                                                // and do not change the dispense result.
                                                _Log.Error("Runtime error", ex);
                                            }
                                        }
                                        else
                                        {
                                            // The start flag could not be written, so no dispense
                                            // was started on the board.
                                            lUpSyncResult = E_DispenserOperationResult.CommandNotExecuted;
                                        }

                                        /// Reset Dispense command
                                        lCmdCw.SetFlag(pArgs.BoardIndex, E_TELREVEXCmdFlags.StartVolumetricDispense, false);
                                        // The start flag is cleared and written on every path
                                        // where it was set, whether the dispense succeeded, failed
                                        // or was never confirmed.
                                        await lCmdCw.WriteOnDeviceAsync();

                                        // Suck back runs only after the start flag has been
                                        // cleared, and it is given the result reached so far.
                                        await PerformSuckbackIfNeeded(pArgs, lUpSyncResult);
                                    }
                                    else
                                    {
                                        // The start command is not sent because the cap condition
                                        // failed.
                                        lUpSyncResult = E_DispenserOperationResult.CapOpened;
                                    }
                                }
                                else
                                {
                                    // The start command is not sent because the can sensor does
                                    // not allow dispensing.
                                    lUpSyncResult = E_DispenserOperationResult.CanIsNotPresent;
                                }
                            }
                            else
                            {
                                // The dispense data themselves were not accepted, so none of the
                                // can or cap checks ran.
                                lUpSyncResult = E_DispenserOperationResult.CommandNotExecuted;
                            }

                            // Removing the request lets pump polling drop back to its normal rate;
                            // the locals are cleared right after.
                            lPumpStepsStatusCw.AutomaticRefreshList.Remove(lPumpAutomaticRequest);
                            lPumpAutomaticRequest = null;
                            lPumpStepsStatusCw = null;
                        }

                        // Removed on both the busy and the non-busy path, so general status
                        // returns to its normal polling.
                        lStatusCw.AutomaticRefreshList.Remove(lAutomaticRequest);

                        /// Restore deceleration ramp after dispensing (if needed)
                        for (int i = 0; i < pArgs.NumberOfComponents; ++i)
                        {
                            if (pArgs.CompsControlWord[i] is TELREVEXCombinedVolumetricCompControlWord)
                            {
                                TELREVEXCombinedVolumetricCompControlWord lCompCw = pArgs.CompsControlWord[i] as TELREVEXCombinedVolumetricCompControlWord;
                                if (lCompCw.NeedToChangeRamp)
                                {
                                    try
                                    {
                                        // The default comes from the circuit's pump settings. If
                                        // the settings are not of the expected type, the as-cast
                                        // gives null, and the resulting exception is logged
                                        // without stopping the remaining components.
                                        Int16 lDefaultDecelerationRamp = (_Parent.Circuits[lCompCw.CircuitIndex].Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PumpSettings.DecelerationRamp;

                                        /// Restore the default deceleration ramp
                                        TELREVEXWriteSinglePumpDecelerationRampDataArgs lDecelerationRampDataArgs = new TELREVEXWriteSinglePumpDecelerationRampDataArgs
                                        {
                                            CircuitIndex = lCompCw.CircuitIndex,
                                            DecelerationRamp = lDefaultDecelerationRamp
                                        };
                                        _Parent.BoardCmdDrv.WriteArea(lDecelerationRampDataArgs);
                                    }
                                    catch (Exception ex)
                                    {
                                        _Log.Error("Error finding default deceleration ramp settings", ex);
                                    }
                                }
                            }
                        }

                        // As in demo mode, a dispense the board terminated marks its can item
                        // circuits dispensed.
                        if (lUpSyncResult == E_DispenserOperationResult.Ok)
                        {
                            // Only an Ok result marks can items Dispensed. Any other result leaves
                            // their status as it was, whereas demo mode also marks Aborted.
                            for (int i = 0; i < pArgs.NumberOfComponents; ++i)
                            {
                                IDispensingCanItemCircuit lCanItemCircuit = pArgs.CompsControlWord[i]?.RelatedDispensingCanItemCircuit;
                                if (lCanItemCircuit != null)
                                {
                                    lCanItemCircuit.CanItemStatus = E_DispensingCanItemStatus.Dispensed;
                                }
                            }
                        }

                        lCmdCw = null;

                        lAutomaticRequest = null;
                        lStatusCw = null;
                    }

                    /// Send dispensing reports
                    for (int i = 0; i < pArgs.NumberOfComponents; ++i)
                    {
                        // Reports are sent in both demo and hardware runs, with each component's
                        // final step counts.
                        TELREVEXVolumetricCompControlWord lCompCw = pArgs.CompsControlWord[i];
                        ICircuit lCircuit = _Parent.Circuits[lCompCw.CircuitIndex];
                        // Components whose dispensing status is still the enum's zero value are
                        // skipped, so their circuits record nothing.
                        if (lCompCw.DispensingStatus != 0)
                        {
                            /// Endpoint only if at least one step has been performed
                            if (lCompCw.RelatedDispensingCanItemCircuit != null && lCompCw.RelatedDispensingCanItemCircuit.Amount != null)
                            {
                                // When the related can item carries an amount, its dispensed
                                // millilitres and grams are recorded together with the steps and
                                // the recirculation flag.
                                lCircuit.LocalData.HasDispensed(
                                    lCompCw.RelatedDispensingCanItemCircuit.Amount.DispensedAmount.Ml,
                                    lCompCw.RelatedDispensingCanItemCircuit.Amount.DispensedAmount.G,
                                    lCompCw.DispensedSteps,
                                    lCompCw.IsRecirculation);
                            }
                            else
                            {
                                /// Here no info about the dispensed quantity: only dispensed steps will be stored
                                lCircuit.LocalData.HasDispensed(0, 0, lCompCw.DispensedSteps, lCompCw.IsRecirculation);
                            }
                        }
                    }

                    // Both log lines show the same board and mode; only the result text differs.
                    if (lUpSyncResult == E_DispenserOperationResult.Ok)
                    {
                        _Log.Debug(string.Format("Dispense single board volumetric formula (BoardIndex = {0}, DemoMode = {1}): Result = Ok", pArgs.BoardIndex, _Parent.ConnectionSettings.IsDemoMode));
                    }
                    else
                    {
                        _Log.Debug(string.Format("Dispense single board volumetric formula (BoardIndex = {0}, DemoMode = {1}): Result = {2}", pArgs.BoardIndex, _Parent.ConnectionSettings.IsDemoMode, lUpSyncResult));
                    }

                    // The hardware or demo outcome becomes the method's result only when the
                    // valves were set successfully.
                    lRet = lUpSyncResult;
                }

                // Written on every non-throwing path, replacing the GenericError placeholder set
                // at the start.
                pArgs.OperationResult = lRet;

                return (lRet);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
    }
}
