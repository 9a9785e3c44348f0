/*
 * Supports gravimetric dispensing on a TELREVEX dispenser: switching recirculation valves before a
 * dispense, running a suck-back move after one, and starting a gravimetric dispense off the
 * calling thread. The recirculation step sets valve bits in the in-memory agitation control words
 * of `_Parent.CastedDispenserCommands`, writes each affected word once, and reads the physical
 * outputs back to confirm the switch. The suck-back step builds a volumetric formula from the
 * preceding dispense data, writes it through `_Parent.BoardCmdDrv`, and drives the start flags on
 * the board's `CommandsCW` word while polling the general status until the move ends. Each method
 * logs any exception to `_Log` and rethrows it.
 */
using hDispenserInterfaces;
using syriRo.Protocol;
using hStorageManagementPCL;
using hTimers;
using hUnitConverter;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Represents a TELREVEX dispenser's control class
    /// </summary>
    public partial class TELREVEXDispenserCommands : hDispenserCommands, IDisposable
    {
        #region TELREVEXDispenserCommands Methods

        /// <summary>
        /// Returns Passed when no valve needed switching or every switched valve reads back as
        /// required; otherwise returns the last failure seen, because later groups overwrite
        /// `myResult` and checking continues after a failure.
        /// </summary>
        private async Task<E_DispenserOperationResult> RecirculationIfNecessary(TELREVEXGravimetricDispensingItem pArgs)
        {
            try
            {
                //Definizioni Iniziali
                E_DispenserOperationResult myResult = E_DispenserOperationResult.Passed;
                // Holds one entry per distinct agitation control word, so valves on the same board
                // are sent in a single write.
                List<TELREVEXSwitchingRecirculationValveBeforeDispense> myBeforeCollection = new List<TELREVEXSwitchingRecirculationValveBeforeDispense>();
                // Largest settle time among the valves that must move; one value is used for every
                // group.
                int myMaxWaitingTime = 0;

                //Determina le istanze di recircolo da considerare e prepara i dati necessari per accenderle
                var myRecirculations = pArgs.Where(item =>
                    {
                        // An item qualifies only if its circuit has TELREVEX-specific settings
                        // whose recirculation settings are enabled and complete.
                        bool myIsValid = false;
                        // If the parent has no circuits, nothing qualifies and the method returns
                        // Passed without touching the device.
                        if (_Parent?.Circuits != null)
                        {
                            var myCircuit = item.Circuit;
                            // Only circuits with TELREVEX-specific settings and recirculation settings
                            // that are enabled and complete are considered.
                            if (myCircuit?.Settings?.DispenserSpecificSettings != null && myCircuit?.Settings?.DispenserSpecificSettings is TELREVEXDispenserSpecificCircuitSettings)
                            {
                                // The cast cannot yield null here because the `is` test above
                                // already matched.
                                var mySpecificSettings = (myCircuit?.Settings?.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).RecirculationSettings;
                                if (mySpecificSettings != null && mySpecificSettings.IsEnableAndHasAllData)
                                    myIsValid = true;
                            }
                        }
                        return myIsValid;
                    });
                // `myRecirculations` is a lazy query; `Count()` runs the filter once and the
                // `foreach` below runs it again.
                if (myRecirculations != null && myRecirculations.Count() > 0)
                {
                    //Definizione Valvole di Recircolo
                    myBeforeCollection = new List<TELREVEXSwitchingRecirculationValveBeforeDispense>();
                    myMaxWaitingTime = 0;
                    foreach (var myComp in myRecirculations)
                    {
                        var mySpecificSettings = (myComp.Circuit?.Settings?.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).RecirculationSettings;
                        // Reads the current physical output bit for this valve from the board the
                        // item belongs to, as last refreshed.
                        bool myProgKeepingValveOpened = _Parent.Status.GeneralStatus.PhysicalOutput.CastedChilds[myComp.BoardIndex].GetFlag(mySpecificSettings.RecirculationValveOutput.Value);
                        // The required state is the inverse of the configured closed status: with
                        // `RecirculationValveClosedStatus` true, the output must read false.
                        bool myRequiredStatus = !mySpecificSettings.RecirculationValveClosedStatus;
                        // Valves already in the required state add nothing, so with no mismatches
                        // there is no write and no wait.
                        if (myRequiredStatus != myProgKeepingValveOpened)
                        {   //--> Se devo chiudere la valvola mentre la chiave di programma segnala una condizione di valvola aperta allora calcola tempi e valvola di recircolo
                            var myAgitation = _Parent.CastedDispenserCommands.AgitationCW.CastedChilds[myComp.BoardIndex];
                            // Only changes the in-memory control word; it reaches the board at the
                            // write further down.
                            myAgitation.SetFlag(mySpecificSettings.RecirculationValveCommand.Value, myRequiredStatus);

                            // Two circuits on the same board resolve to the same control word, so
                            // the second one joins the existing entry instead of creating another.
                            var mySameAgitation = myBeforeCollection.FirstOrDefault(item => item.CalculatedAgitationCW != null && item.CalculatedAgitationCW.Equals(_Parent.CastedDispenserCommands.AgitationCW.CastedChilds[myComp.BoardIndex]));
                            if (mySameAgitation == null)
                            {   //--> Se è la prima scheda direzionale di recircolo, la aggiungo alla collezione ed inizializzo le variabili
                                mySameAgitation = new TELREVEXSwitchingRecirculationValveBeforeDispense() { CalculatedAgitationCW = _Parent.CastedDispenserCommands.AgitationCW.CastedChilds[myComp.BoardIndex] };
                                myBeforeCollection.Add(mySameAgitation);
                            }
                            //--> Inserisco l'agitazione da comandare
                            mySameAgitation.Items.Add(new TELREVEXSwitchingRecirculationValveBeforeDispenseItem()
                            {
                                Settings = mySpecificSettings,
                                RequiredStatus = myRequiredStatus
                            });
                            // Example: settle times of 200 and 500 ms give a 500 ms wait, applied
                            // after each group's write.
                            myMaxWaitingTime = Math.Max(myMaxWaitingTime, mySpecificSettings.AfterEveryValveMovementWaitingTimeMSec);
                            _Log.DebugFormat("Need to switch recirculation valve: Circuit={0}, RequiredStatus={1}, Command={2}, IsRecirculation={3}",
                                myComp.Circuit,
                                myRequiredStatus,
                                mySpecificSettings.RecirculationValveCommand,
                                true);
                        }
                    }

                    //Comanda le agitazioni
                    foreach (var myAgitation in myBeforeCollection)
                    {
                        // Sends the agitation control word with all valve bits set for this board.
                        var beforeSuckBack = await myAgitation.CalculatedAgitationCW.WriteOnDeviceAsync();
                        if (beforeSuckBack.CmdExecuted)
                        {
                            // Gives the valves time to move before their outputs are read back.
                            await Task.Delay(myMaxWaitingTime);
                            foreach (var myValve in myAgitation.Items)
                            {
                                // Refreshes the board's physical outputs before each valve check,
                                // so every comparison uses fresh data.
                                await _Parent.Status.GeneralStatus.PhysicalOutput.CastedChilds[myAgitation.CalculatedAgitationCW.BoardIndex].RefreshAsync();
                                // A mismatch marks failure but does not stop checking the
                                // remaining valves or groups.
                                if (_Parent.Status.GeneralStatus.PhysicalOutput.CastedChilds[myAgitation.CalculatedAgitationCW.BoardIndex].GetFlag(myValve.Settings.RecirculationValveOutput.Value) != myValve.RequiredStatus)
                                {
                                    myResult = E_DispenserOperationResult.FailedRecirculationValveNotSwitched;
                                    _Log.Warn(string.Format("Recirculation valve not switched: Cmd={0}, Out={1}, BoardIndex={2}",
                                        myValve.Settings.RecirculationValveCommand,
                                        myValve.Settings.RecirculationValveOutput,
                                        myAgitation.CalculatedAgitationCW.BoardIndex));
                                }
                            }
                        }
                        else
                            myResult = E_DispenserOperationResult.FailedRecirculationValveWrongCommunication;
                    }
                }
                // Communication failures and valve mismatches are both reported through this
                // single value.
                return myResult;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // `throw;` keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Implements an asynchronous manner to perform suckback operations
        /// </summary>
        /// <param name="pArgs">The suckback data</param>
        /// <param name="pCurrentResult">The result of the dispense that precedes the suckback</param>
        /// <returns></returns>
        public async virtual Task DoSuckBackAsync(object pArgs, E_DispenserOperationResult pCurrentResult)
        {
            // Any exception is logged and rethrown.
            try
            {
                // Suck-back runs only for results outside this list. Passed, driver connection
                // failures, recirculation valve failures and Processing all skip it, and the
                // method returns without sending anything.
                if (pCurrentResult != E_DispenserOperationResult.Passed
                    && pCurrentResult != E_DispenserOperationResult.FailedDriversDisconnected
                    && pCurrentResult != E_DispenserOperationResult.FailedRecirculationValveNotSwitched
                    && pCurrentResult != E_DispenserOperationResult.FailedDriversNotConnected
                    && pCurrentResult != E_DispenserOperationResult.FailedRecirculationValveStatusWrong
                    && pCurrentResult != E_DispenserOperationResult.Processing)
                {
                    TELREVEXWriteVolumetricDispenseDataArgs myNewData = null;
                    TELREVEXWriteVolumetricDispenseDataArgs myCurrentData = null;
                    TELREVEXGravimetricDispensingItem myCurrentDataG = null;
                    int myBoardIndex = -1;
                    // Floor for the pause between writing the formula and starting it; only the
                    // volumetric path can raise it.
                    int myWaitingTimeMSec = 250;
                    _Log.Debug("Calculating suckback formula");
                    // Any other argument type leaves both references null and the board index at
                    // -1, so nothing is done.
                    if (pArgs is TELREVEXWriteVolumetricDispenseDataArgs)
                    {
                        myCurrentData = pArgs as TELREVEXWriteVolumetricDispenseDataArgs;
                        myBoardIndex = myCurrentData.BoardIndex;
                    }
                    else if (pArgs is TELREVEXGravimetricDispensingItem)
                    {
                        myCurrentDataG = pArgs as TELREVEXGravimetricDispensingItem;
                        myBoardIndex = myCurrentDataG.BoardIndex;
                    }
                    if (((myCurrentData != null) || (myCurrentDataG != null)) && (myBoardIndex >= 0))
                    {
                        if (myCurrentData != null)
                        {   //--> Caso volumetrico
                            // `NumberOfComponents` starts at zero and serves as the next free slot
                            // in `CompsControlWord`.
                            myNewData = new TELREVEXWriteVolumetricDispenseDataArgs()
                            {
                                BoardIndex = myBoardIndex,
                                NumberOfComponents = 0
                            };
                            for (int myIndex = 0; myIndex < myCurrentData.NumberOfComponents; myIndex++)
                            {
                                var myComp = myCurrentData.CompsControlWord[myIndex];
                                // Takes only components that dispensed something, have suck-back
                                // steps configured and have not yet had suck-back dispensed.
                                if (myComp != null && myComp.DispensedSteps > 0 && myComp.SuckBackSteps > 0 && myComp.SuckBackDispensedSteps == 0)
                                {   //--> Se ho dispensato qualcosa e devo suckbackare lo inserisco
                                    TELREVEXVolumetricCompControlWord myItem = new TELREVEXVolumetricCompControlWord();
                                    myItem.Circuit = myComp.Circuit;
                                    myItem.DispenseDirection = myComp.SuckBackDirection;
                                    if (myComp.DispensedSteps >= myComp.SuckBackSteps)
                                    {   //--> Caso overDispense
                                        myItem.DispenseSteps = myComp.SuckBackSteps;
                                    }
                                    else
                                    {   //--> Caso underDispense
                                        myItem.DispenseSteps = myComp.SuckBackSteps - myComp.DispensedSteps;
                                    }
                                    // Speed is clamped to at least 1, so a configured 0 becomes 1;
                                    // the same value is reused as the suck-back speed.
                                    myItem.DispenseSpeedRpm = Math.Max(myComp.SuckBackSpeedRpm, (short)1);
                                    myItem.SuckBackSpeedPerc = myItem.DispenseSpeedRpm;
                                    // The new move carries no suck-back or pre-suck-back wait of
                                    // its own, so it is not followed by a further reverse move.
                                    myItem.SuckBackSteps = 0;
                                    myItem.WaitingTimeBeforeSuckBackDsec = 0;
                                    // Converts deciseconds to milliseconds: 5 dsec becomes 500 ms,
                                    // kept only if larger than the current wait.
                                    myWaitingTimeMSec = Math.Max(myWaitingTimeMSec, myComp.WaitingTimeBeforeSuckBackDsec * 100);

                                    // The item goes into the next slot, but the count advances
                                    // only when it has steps, so a zero-step item would be
                                    // overwritten by the next one.
                                    myNewData.CompsControlWord[myNewData.NumberOfComponents] = myItem;
                                    if (myItem.DispenseSteps > 0)
                                        myNewData.NumberOfComponents++;
                                }
                            }
                            // A null formula means nothing is written and the start flags are left
                            // alone.
                            if (myNewData.NumberOfComponents == 0)
                                myNewData = null;
                        }
                        else
                        {   //--> Caso gravimetrico
                            myNewData = new TELREVEXWriteVolumetricDispenseDataArgs()
                            {
                                BoardIndex = myBoardIndex,
                                NumberOfComponents = 0
                            };
                            // Each circuit in the gravimetric item contributes a move when its
                            // suck-back data has a positive step count.
                            foreach (TELREVEXGravimetricDispensingItemCircuit myComp in myCurrentDataG)
                            {
                                if (myComp?.SuckBackDataArgs != null && myComp.SuckBackDataArgs.SuckBackSteps > 0)
                                {   //--> Se devo suckbackare lo inserisco
                                    TELREVEXVolumetricCompControlWord myItem = new TELREVEXVolumetricCompControlWord();
                                    // The formula addresses the circuit by the pump number from
                                    // its settings.
                                    myItem.Circuit = myComp.Circuit.Settings.PumpNumber;
                                    myItem.DispenseDirection = myComp.SuckBackDataArgs.SuckBackDirection;
                                    myItem.DispenseSteps = myComp.SuckBackDataArgs.SuckBackSteps;
                                    myItem.DispenseSpeedRpm = Math.Max(myComp.SuckBackDataArgs.SuckBackSpeedRpm, (short)1);
                                    myItem.SuckBackSpeedPerc = myItem.DispenseSpeedRpm;
                                    myItem.SuckBackSteps = 0;
                                    myItem.WaitingTimeBeforeSuckBackDsec = 0;

                                    myNewData.CompsControlWord[myNewData.NumberOfComponents] = myItem;
                                    myNewData.NumberOfComponents++;
                                }
                            }
                            if (myNewData.NumberOfComponents == 0)
                                myNewData = null;
                        }
                        if (myNewData != null)
                        {
                            _Log.Debug("Performing suckback formula");
                            // Both objects are taken with `as`, so they are used on the assumption
                            // that this board's children have these types.
                            var myCommand = CommandsCW.Childs[myBoardIndex] as TELREVEXWriteCommandsControlWordArgs;
                            var myStatus = _Parent.Status.GeneralStatus.Childs[myBoardIndex] as TELREVEXGetAllGeneralStatusResult;

                            //Spegne avvio dosaggio e abilita guard
                            myCommand.SetFlag(E_TELREVEXCmdFlags.AbortSW, false);
                            // Clears any start request left from the dispense and sets
                            // ForceDispenseEnabled before the formula is written; the write result
                            // is not checked.
                            myCommand.SetFlag(E_TELREVEXCmdFlags.StartGravimetricDispense, false);
                            myCommand.SetFlag(E_TELREVEXCmdFlags.StartVolumetricDispense, false);
                            myCommand.SetFlag(E_TELREVEXCmdFlags.ForceDispenseEnabled, true);
                            await myCommand.WriteOnDeviceAsync();

                            //Imposta sucback
                            if (_Parent.BoardCmdDrv.WriteArea(myNewData).CmdExecuted)
                            {
                                // Waits before starting so the pre-suck-back time computed above
                                // is respected.
                                await Task.Delay(myWaitingTimeMSec);

                                //Accende avvio dosaggio
                                myCommand.SetFlag(E_TELREVEXCmdFlags.StartVolumetricDispense, true);
                                // Starts the suck-back as a volumetric dispense of the formula
                                // just written.
                                await myCommand.WriteOnDeviceAsync();
                                if (myCommand.CmdExecuted)
                                {
                                    var myState = E_DispenserOperationResult.Processing;
                                    // `myState` only controls this loop; the method returns no
                                    // result.
                                    while (myState == E_DispenserOperationResult.Processing)
                                    {
                                        // Each wait allows three status refresh intervals: with a
                                        // 200 ms interval, up to 600 ms; a missed refresh ends the
                                        // loop as a failure.
                                        if (await myStatus.LogicalStatus.WaitForNextRefreshAsync(3 * _Parent.CastedDispenserFeatures.AutomaticRefreshIntervals.GeneralStatusDuringOperationIntervalMSec))
                                        {
                                            // DispenseTerminated ends the loop as passed;
                                            // otherwise an AbortSW flag or a cleared start flag on
                                            // the command word ends it as interrupted.
                                            if (myStatus.LogicalStatus.GetFlag(myBoardIndex, E_TELREVEXStatusFlags.DispenseTerminated))
                                                myState = E_DispenserOperationResult.Passed;
                                            else if (myCommand.GetFlag(E_TELREVEXCmdFlags.AbortSW) || !myCommand.GetFlag(E_TELREVEXCmdFlags.StartVolumetricDispense))
                                                myState = E_DispenserOperationResult.ManuallyInterruptedPartialDispense;
                                        }
                                        else
                                            myState = E_DispenserOperationResult.FailedSequenceLogicalStatusRefreshFailed;
                                    }
                                }
                                else
                                    _Log.Warn("Unable to start suckback formula");
                            }
                            else
                                _Log.Warn("Unable to write suckback formula");

                            //Spegne avvio dosaggio e disabilita guard
                            myCommand.SetFlag(E_TELREVEXCmdFlags.StartVolumetricDispense, false);
                            // This reset runs whenever a formula was built, whether or not the
                            // write or start succeeded.
                            myCommand.SetFlag(E_TELREVEXCmdFlags.ForceDispenseEnabled, false);
                            await myCommand.WriteOnDeviceAsync();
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

        /// <summary>
        /// Implements an asynchronous manner to perform dispense operations
        /// </summary>
        /// <param name="pArgs">The board data for dispense</param>
        /// <returns></returns>
        public async virtual Task<E_DispenserOperationResult> DispenseAsync(TELREVEXGravimetricDispensingItem pArgs)
        {
            // Any exception is logged and rethrown.
            try
            {
                // Makes the caller resume before the dispense work is queued.
                await Task.Yield();
                // Runs the synchronous dispense routine on the thread pool and returns its result.
                return await Task.Run(() => DispenseGravimetricDispensingItem(pArgs));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        #endregion
    }
}
