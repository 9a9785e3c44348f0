/*
 * Raises and lowers the hopper platform by setting a command bit on the device and then watching
 * the refreshed GeneralStatus area until a position sensor, a blocking alarm or a timing failure
 * decides the result. Both methods follow the same sequence: check that an automatic elevator
 * exists, return early in demo mode, register a recurring refresh request so GeneralStatus keeps
 * being read, write the command, and wait a minimum time. They then poll the moving flag and the
 * physical inputs. Once a result is reached, the command bit is cleared and written back, the
 * refresh request is removed, and the result is logged and returned.
 */
using System;
using System.Collections.Generic;
using hDispenserInterfaces;
using System.Threading.Tasks;
using hTELREVEXConnectionHelper;
using syriRo.Protocol;
using hUnitConverter;
using velveVex;

namespace syriRo.Dispenser
{
    using System.Diagnostics;
    using Protocol;
    
    /// <summary>
    /// Gestisce il comando dei dispenser della hopper
    /// </summary>
    public partial class TELREVEXDispenserCommands : hDispenserCommands, IDisposable
    {
        /// <summary>
        /// Alza la piattaforma della hopper
        /// </summary>
        public override async Task<E_DispenserOperationResult> MoveElevatorUpAsync()
        {
            this._Log.Debug("Move elevator up: Start");
            try
            {
                // NotSet also controls the monitoring loops: they keep running until some branch
                // assigns a different result.
                E_DispenserOperationResult ploRetVal = E_DispenserOperationResult.NotSet;
         
                // Devices without an elevator, or with a manual one, get NotSupportedByDevice,
                // which is logged at Debug level like a success.
                if (_Parent.Features.HasElevator && _Parent.Features.ElevatorFeatures.IsAutomatic)
                {
                    if (_Parent.ConnectionSettings.IsDemoMode)
                    {
                        // Demo mode sends nothing to the device; a fixed 500 ms pause simulates
                        // the movement and the result is Ok.
                        await Task.Delay(500);
                        ploRetVal = E_DispenserOperationResult.Ok;
                    }
                    else
                    {
                        // Registrazione richiesta che mantiene attivo il refresh
                        // del GeneralStatus durante l'operazione. E' necessario perchè
                        // durante il refresh dell'IErogatorInterface non viene effettuato
                        // alcun refresh
                        TELREVEXAutomaticRefreshRequest loRefreshRequest = new TELREVEXAutomaticRefreshRequest();
                        // This interval sets the timeout of each GeneralStatus wait below, which
                        // allows three intervals: 200 ms gives 600 ms before TimeoutExpired.
                        loRefreshRequest.IntervalMSec = _Parent.CastedDispenserFeatures.AutomaticRefreshIntervals.GeneralStatusDuringOperationIntervalMSec;
                        // The request recurs instead of firing once, so status keeps refreshing
                        // for the whole movement.
                        loRefreshRequest.RefreshOnceAsap = false;
                        (_Parent.Status.GeneralStatus.Childs[0] as syriRo.Protocol.TELREVEXBaseRefreshableArea).AutomaticRefreshList.Add(loRefreshRequest);

                        // Invio comando e attessa di risposta
                        this._CommandsCW.SetFlag(0, E_TELREVEXCmdFlags.MoveElevatorUp, true);
                        // Writes the whole command word with the up bit set; CmdExecuted on its
                        // first child then tells whether the device accepted the command or
                        // rejected it.
                        await this.CommandsCW.WriteOnDeviceAsync();

                        // Comando inviato ?
                        if (this.CommandsCW.Childs[0].CmdExecuted)
                        {
                            // Attesa tempo minimo di erogazione
                            await Task.Delay(MinOperationWaitingTime);

                            // Sorveglianza stato macchina
                            while (true)
                            {
                                // Attesa fine lettura GeneralStatus
                                if (await _Parent.Status.GeneralStatus.WaitForNextRefreshAsync(3 * loRefreshRequest.IntervalMSec))
                                {
                                    // Elevatore fermo ?
                                    if (!this._Parent.Status.GeneralStatus.LogicalStatus.GetFlag(0, E_TELREVEXStatusFlags.ElevatorMovingUp))
                                    {
                                        // Taken when the elevator is first seen not moving up;
                                        // each later LastSync of the logical status is compared
                                        // with this baseline.
                                        DateTime loLastRefreshTime = DateTime.Now;

                                        // The loop runs only while the moving-up flag stays off.
                                        // If the flag comes back on, control returns to the outer
                                        // loop, which waits for another refresh and re-enters this
                                        // loop once the elevator stops again.
                                        while (ploRetVal == E_DispenserOperationResult.NotSet && !this._Parent.Status.GeneralStatus.LogicalStatus.GetFlag(0, E_TELREVEXStatusFlags.ElevatorMovingUp))
                                        {
                                            // Lettura del sensore che segnala la completa salita dell'elevatore
                                            if ((_Parent.Features.HasCanSensor && this._Parent.Status.GeneralStatus.PhysicalInput.GetFlag(0, E_TELREVEXPhysicalInputStatusFlags.ICanSensor)) ||
                                                this._Parent.Status.GeneralStatus.PhysicalInput.GetFlag(0, E_TELREVEXPhysicalInputStatusFlags.IElevatorUpSensor))
                                            {
                                                // The upward move counts as complete when the
                                                // elevator-up sensor is on, or when the can sensor
                                                // is on for a device that has one.
                                                ploRetVal = E_DispenserOperationResult.Ok;
                                                break;
                                            }

                                            // Gestione allarmi
                                            if (this._Parent.Status.GeneralStatus.LogicalStatus.CumulativeBlockingAlarms)
                                            {
                                                // Alarms are checked after the sensors, so a refresh
                                                // that shows both the sensor reached and a blocking
                                                // alarm still yields Ok.
                                                ploRetVal = E_DispenserOperationResult.GenericDeviceError;
                                                break;
                                            }

                                            // E' stato ricevuto il GeneralStatus ?
                                            DateTime loCurrentRefreshTime = this._Parent.Status.GeneralStatus.LogicalStatus.Childs[0].LastSync;
                                            // A LastSync 1200 ms after the baseline gives
                                            // LostCommunication; at 800 ms the loop goes on.
                                            if ((loCurrentRefreshTime - loLastRefreshTime).TotalMilliseconds > 1000)
                                            {
                                                ploRetVal = E_DispenserOperationResult.LostCommunication;
                                                break;
                                            }

                                            // Attesa fine lettura GeneralStatus
                                            if (!await _Parent.Status.GeneralStatus.WaitForNextRefreshAsync(3 * loRefreshRequest.IntervalMSec))
                                            {
                                                // GeneralStatus non ricevuto
                                                ploRetVal = E_DispenserOperationResult.TimeoutExpired;
                                                // A refresh missed inside the loop ends the
                                                // operation as TimeoutExpired, the same as one
                                                // missed before the loop.
                                                break;
                                            }
                                        }
                                    }
                                    
                                }
                                else
                                {
                                    // GeneralStatus non ricevuto
                                    ploRetVal = E_DispenserOperationResult.TimeoutExpired;
                                }

                                // Fine ciclo
                                if (ploRetVal != E_DispenserOperationResult.NotSet)
                                    break;
                                
                            }
                        }
                        else
                        {
                            // Comando non accettato
                            ploRetVal = E_DispenserOperationResult.RejectedByDevice;
                        }

                        // The bit is cleared and written back after each result reached in this
                        // branch, including rejection and timeout, so no up command is left set in
                        // the device's command word.
                        this._CommandsCW.SetFlag(0, E_TELREVEXCmdFlags.MoveElevatorUp, false);
                        await this._CommandsCW.WriteOnDeviceAsync();

                        // Rimozione richiesta
                        (_Parent.Status.GeneralStatus.Childs[0] as syriRo.Protocol.TELREVEXBaseRefreshableArea).AutomaticRefreshList.Remove(loRefreshRequest);
                        loRefreshRequest = null;
                    }
                }
                else
                {
                    // Demo mode is not consulted here: without an automatic elevator the result is
                    // NotSupportedByDevice even in demo.
                    ploRetVal = E_DispenserOperationResult.NotSupportedByDevice;
                }

                // Log
                if (ploRetVal == E_DispenserOperationResult.Ok || ploRetVal == E_DispenserOperationResult.NotSupportedByDevice)
                {
                    // Ok and NotSupportedByDevice are expected outcomes and are logged at Debug
                    // level.
                    this._Log.Debug(string.Format("Move elevator up: Result = {0}", ploRetVal));
                }
                else
                {
                    // RejectedByDevice, GenericDeviceError, LostCommunication and TimeoutExpired
                    // are logged as warnings.
                    this._Log.Warn(string.Format("Move elevator up: Result = {0}", ploRetVal));
                }

                // Fine
                return ploRetVal;
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown unchanged, so callers see the original
                // exception type and stack trace.
                this._Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Abbassa la piattaforma della hopper
        /// </summary>
        public override async Task<E_DispenserOperationResult> MoveElevatorDownAsync()
        {
            this._Log.Debug("Move elevator down: Start");
            try
            {
                E_DispenserOperationResult ploRetVal = E_DispenserOperationResult.NotSet;

                // Same capability gate as the upward move: the elevator must exist and be
                // automatic.
                if (this._Parent.Features.HasElevator && this._Parent.Features.ElevatorFeatures.IsAutomatic)
                {
                    if (_Parent.ConnectionSettings.IsDemoMode)
                    {
                        // Demo mode simulates the lowering with the same fixed 500 ms pause.
                        await Task.Delay(500);
                        ploRetVal = E_DispenserOperationResult.Ok;
                    }
                    else
                    {
                        // Registrazione richiesta che mantiene attivo il refresh
                        // del GeneralStatus durante l'operazione. E' necessario perchè
                        // durante il refresh dell'IErogatorInterface non viene effettuato
                        // alcun refresh
                        TELREVEXAutomaticRefreshRequest loRefreshRequest = new TELREVEXAutomaticRefreshRequest();
                        // The operation interval also sets the three-interval timeout of each
                        // status wait during the lowering.
                        loRefreshRequest.IntervalMSec = _Parent.CastedDispenserFeatures.AutomaticRefreshIntervals.GeneralStatusDuringOperationIntervalMSec;
                        loRefreshRequest.RefreshOnceAsap = false;

                        (_Parent.Status.GeneralStatus.Childs[0] as syriRo.Protocol.TELREVEXBaseRefreshableArea).AutomaticRefreshList.Add(loRefreshRequest);

                        // Invio comando e attessa di risposta
                        this._CommandsCW.SetFlag(0, E_TELREVEXCmdFlags.MoveElevatorDown, true);
                        // Sets only the down bit; the result of the write is read back from
                        // CmdExecuted on the first child of the command word.
                        await this.CommandsCW.WriteOnDeviceAsync();

                        // Comando inviato ?
                        if (this.CommandsCW.Childs[0].CmdExecuted)
                        {
                            // Attesa tempo minimo di erogazione
                            await Task.Delay(MinOperationWaitingTime);

                            // Sorveglianza stato macchina
                            while (true)
                            {
                                // Attesa fine lettura GeneralStatus
                                if (await _Parent.Status.GeneralStatus.WaitForNextRefreshAsync(3 * loRefreshRequest.IntervalMSec))
                                {
                                    // Elevatore fermo ?
                                    if (!this._Parent.Status.GeneralStatus.LogicalStatus.GetFlag(0, E_TELREVEXStatusFlags.ElevatorMovingDown))
                                    {
                                        // Baseline for the LastSync comparison, taken once the
                                        // moving-down flag is seen off.
                                        DateTime loLastRefreshTime = DateTime.Now;

                                        // If the moving-down flag turns on again, this loop exits
                                        // without a result and the outer loop resumes waiting.
                                        while (ploRetVal == E_DispenserOperationResult.NotSet && !this._Parent.Status.GeneralStatus.LogicalStatus.GetFlag(0, E_TELREVEXStatusFlags.ElevatorMovingDown))
                                        {
                                            // Lettura del sensore che segnala la completa discesa dell'elevatore
                                            if (this._Parent.Status.GeneralStatus.PhysicalInput.GetFlag(0, E_TELREVEXPhysicalInputStatusFlags.IElevatorDownSensor))
                                            {
                                                // Only the elevator-down sensor ends a lowering with
                                                // Ok; unlike the upward move, the can sensor is not
                                                // read.
                                                ploRetVal = E_DispenserOperationResult.Ok;
                                                break;
                                            }

                                            // Gestione allarmi
                                            if (this._Parent.Status.GeneralStatus.LogicalStatus.CumulativeBlockingAlarms)
                                            {
                                                // As in the upward move, a blocking alarm counts
                                                // only when the down sensor is not yet on.
                                                ploRetVal = E_DispenserOperationResult.GenericDeviceError;
                                                break;
                                            }

                                            // E' stato ricevuto il GeneralStatus ?
                                            DateTime loCurrentRefreshTime = this._Parent.Status.GeneralStatus.LogicalStatus.Childs[0].LastSync;
                                            // The same 1000 ms limit against the baseline yields
                                            // LostCommunication.
                                            if ((loCurrentRefreshTime - loLastRefreshTime).TotalMilliseconds > 1000)
                                            {
                                                ploRetVal = E_DispenserOperationResult.LostCommunication;
                                                break;
                                            }

                                            // Attesa fine lettura GeneralStatus
                                            if (!await _Parent.Status.GeneralStatus.WaitForNextRefreshAsync(3 * loRefreshRequest.IntervalMSec))
                                            {
                                                // GeneralStatus non ricevuto
                                                ploRetVal = E_DispenserOperationResult.TimeoutExpired;
                                                // A GeneralStatus refresh not received within three
                                                // intervals ends the lowering with TimeoutExpired.
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // GeneralStatus non ricevuto
                                    ploRetVal = E_DispenserOperationResult.TimeoutExpired;
                                }

                                // Fine ciclo
                                if (ploRetVal != E_DispenserOperationResult.NotSet)
                                    break;

                            }
                        }
                        else
                        {
                            // Comando non accettato
                            ploRetVal = E_DispenserOperationResult.RejectedByDevice;
                        }

                        // Clears the down bit and writes the command word again whatever the
                        // outcome of this branch, rejection included.
                        this._CommandsCW.SetFlag(0, E_TELREVEXCmdFlags.MoveElevatorDown, false);
                        await this._CommandsCW.WriteOnDeviceAsync();

                        // Rimozione richiesta
                        (_Parent.Status.GeneralStatus.Childs[0] as syriRo.Protocol.TELREVEXBaseRefreshableArea).AutomaticRefreshList.Remove(loRefreshRequest);
                        loRefreshRequest = null;
                    }
                }
                else
                {
                    // Without an automatic elevator the command is never written, so there is
                    // nothing to reset.
                    ploRetVal = E_DispenserOperationResult.NotSupportedByDevice;
                }

                // Log
                if (ploRetVal == E_DispenserOperationResult.Ok || ploRetVal == E_DispenserOperationResult.NotSupportedByDevice)
                {
                    // The log message has the same form as the upward one, with only the direction
                    // changed.
                    this._Log.Debug(string.Format("Move elevator down: Result = {0}", ploRetVal));
                }
                else
                {
                    this._Log.Warn(string.Format("Move elevator down: Result = {0}", ploRetVal));
                }

                // Fine
                return ploRetVal;
            }
            catch (Exception ex)
            {
                // As in the upward move, the error is logged and then rethrown to the caller.
                this._Log.Error("Runtime error", ex);
                throw;
            }
        }
    }
}
