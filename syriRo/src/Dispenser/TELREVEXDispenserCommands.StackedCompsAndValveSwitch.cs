/*
 * Holds two private async helpers of the dispenser commands class. The first runs volumetric
 * component dispensing on the thread pool. The second runs before a dispense and moves the
 * recirculation valves of circuits whose TELREVEX recirculation settings are enabled and complete.
 * It compares each valve's physical output flag with the state it needs, sets the command flag in
 * that board's agitation control word, and groups circuits by control word so each board word is
 * written once. Outside demo mode it then waits for the valves to settle and rereads the outputs
 * to confirm each valve moved.
 */
using syriRo.Dispenser;
using syriRo.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    public partial class TELREVEXDispenserCommands : hDispenserInterfaces.hDispenserCommands, IDisposable
    {
        private async Task<hDispenserInterfaces.E_DispenserOperationResult> ShowStackedComps(IEnumerable<TELREVEXVolumetricCompControlWord> pArgs)
        {
            try
            {
                // Yielding first hands an incomplete task back to the caller before any work
                // starts; DispenseVolumetricComps then runs synchronously on a thread-pool thread.
                await Task.Yield(); //Fast return
                return await Task.Run(() => DispenseVolumetricComps(pArgs));
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown with its stack trace kept, so the caller
                // still sees the failure.
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        private async Task<hDispenserInterfaces.E_DispenserOperationResult> AutoRecirculationValveSwitch(TELREVEXWriteVolumetricDispenseDataArgs pArgs)
        {

            try
            {
                // This default is returned when no valve needs switching or every switched valve
                // is confirmed. Only a failed write or an unconfirmed valve changes it.
                hDispenserInterfaces.E_DispenserOperationResult lRet = hDispenserInterfaces.E_DispenserOperationResult.OperationNoLongerInProgress;
                {
                    // A component is eligible only if its circuit number is positive, its index
                    // falls inside the parent's circuit list, and the circuit has TELREVEX settings
                    // with recirculation enabled and fully configured. Any other component is
                    // skipped without error.
                    var myToSwitchList = pArgs.CompsControlWord
                 .Where(item =>
                 {
                     var lRetVal = false;
                     if ((_Parent?.Circuits != null) &&
                         item.Circuit > 0 &&
                         item.CircuitIndex < _Parent.Circuits.Count)
                     {
                         // The circuit is looked up by CircuitIndex. Circuit is only tested for
                         // being positive.
                         var myLocalCurcuit = _Parent.Circuits[item.CircuitIndex];
                         if (myLocalCurcuit?.Settings?.DispenserSpecificSettings != null)
                         {
                             if (myLocalCurcuit?.Settings?.DispenserSpecificSettings is syriRo.Dispenser.TELREVEXDispenserSpecificCircuitSettings)
                             {
                                 var myRecirculationSettings = (myLocalCurcuit?.Settings?.DispenserSpecificSettings
                                     as syriRo.Dispenser.TELREVEXDispenserSpecificCircuitSettings)
                                      .RecirculationSettings;

                                 if ((myRecirculationSettings != null)
                                     && myRecirculationSettings.IsEnableAndHasAllData)
                                 {
                                     lRetVal = true;
                                 }
                             }
                         }
                     }
                     return lRetVal;
                 });
                    // myToSwitchList is a deferred LINQ query. Count() runs the filter once, and
                    // the foreach below runs it again.
                    if (myToSwitchList != null && myToSwitchList.Count() > 0)
                    {
                        List<TELREVEXSwitchingRecirculationValveBeforeDispense> myLocalItems = new List<TELREVEXSwitchingRecirculationValveBeforeDispense>();
                        int myLocalWaitTimeOfLongestRecirculation = 0;
                        foreach (var myComp in myToSwitchList)
                        {
                            {
                                var myCircuitSpecificSetting =
                                (this._Parent.Circuits[myComp.CircuitIndex]?.Settings?.DispenserSpecificSettings
                                    as TELREVEXDispenserSpecificCircuitSettings).RecirculationSettings;

                                // Reads the valve's current physical state from the component's
                                // board, using the output bit set in the circuit's recirculation
                                // settings.
                                var myPhysicalIsOpen = this._Parent.Status.GeneralStatus.PhysicalOutput.CastedChilds[myComp.BoardIndex]
                                    .GetFlag(myCircuitSpecificSetting.RecirculationValveOutput.Value);
                                bool myDesiredOpenState = false;
                                // A recirculating component needs the output flag to equal
                                // RecirculationValveClosedStatus, and any other component needs
                                // its inverse. For example, with ClosedStatus true, recirculation
                                // wants true and dispensing wants false.
                                if (myComp.IsRecirculation)
                                {
                                    myDesiredOpenState = myCircuitSpecificSetting.RecirculationValveClosedStatus;
                                }
                                else
                                {
                                    myDesiredOpenState = !myCircuitSpecificSetting.RecirculationValveClosedStatus;
                                }

                                // Only valves not already in the desired state are switched and
                                // waited for. If none differ, myLocalItems stays empty and nothing
                                // is written.
                                if (myDesiredOpenState != myPhysicalIsOpen)
                                {
                                    // This sets the flag only in the in-memory control word. The
                                    // device is not touched until the write loop below.
                                    this._Parent.CastedDispenserCommands.AgitationCW.CastedChilds[myComp.BoardIndex].SetFlag(myCircuitSpecificSetting.RecirculationValveCommand.Value, myDesiredOpenState);
                                    // Looks for a group that already holds this board's control
                                    // word, so several circuits on one board share a single write.
                                    TELREVEXSwitchingRecirculationValveBeforeDispense myLocalRecirculationValveAgitation =
                                    myLocalItems.FirstOrDefault(item => (item.CalculatedAgitationCW != null) && (item.CalculatedAgitationCW.Equals(this._Parent.CastedDispenserCommands.AgitationCW.CastedChilds[myComp.BoardIndex])));
                                    if (myLocalRecirculationValveAgitation == null)
                                    {
                                        myLocalRecirculationValveAgitation = new TELREVEXSwitchingRecirculationValveBeforeDispense()
                                        {
                                            CalculatedAgitationCW = this._Parent.CastedDispenserCommands.AgitationCW.CastedChilds[myComp.BoardIndex]
                                        };
                                        myLocalItems.Add(myLocalRecirculationValveAgitation);
                                    }

                                    TELREVEXSwitchingRecirculationValveBeforeDispenseItem myLocalItemSettings = new TELREVEXSwitchingRecirculationValveBeforeDispenseItem()
                                    {
                                        Settings = myCircuitSpecificSetting,
                                        RequiredStatus = myDesiredOpenState
                                    };
                                    myLocalRecirculationValveAgitation.Items.Add(myLocalItemSettings);
                                    // One settle time is kept for all boards: the largest
                                    // AfterEveryValveMovementWaitingTimeMSec among switched
                                    // valves. For example, 300 and 800 give 800.
                                    myLocalWaitTimeOfLongestRecirculation = Math.Max(myLocalWaitTimeOfLongestRecirculation, myCircuitSpecificSetting.AfterEveryValveMovementWaitingTimeMSec);
                                    this._Log.DebugFormat("Need to switch recirculation valve: Circuit={0}, RequiredStatus={1}, Command={2}, IsRecirculation={3}", myComp.Circuit, myDesiredOpenState, myCircuitSpecificSetting.RecirculationValveCommand, myComp.IsRecirculation);
                                }
                            }
                        }
                        foreach (var myLocalRecirculationValveAgitation in myLocalItems)
                        {
                            // Writes the whole board word, carrying every valve flag set above for
                            // that board.
                            var hCmd = await myLocalRecirculationValveAgitation.CalculatedAgitationCW.WriteOnDeviceAsync();
                            if (hCmd.CmdExecuted)
                            {
                            // In demo mode a successful write ends the check for that board, with
                            // no wait and no readback.
                            if (!_Parent.ConnectionSettings.IsDemoMode)
                            {
                                    // The delay is repeated for each board group, so two boards
                                    // mean two waits of the longest settle time.
                                    await Task.Delay(myLocalWaitTimeOfLongestRecirculation);
                                    foreach (var myItem in myLocalRecirculationValveAgitation.Items)
                                    {
                                        // The board's outputs are refreshed before each item is
                                        // checked, so every comparison uses a fresh reading.
                                        await this._Parent.Status.GeneralStatus.PhysicalOutput.CastedChilds[myLocalRecirculationValveAgitation.CalculatedAgitationCW.BoardIndex].RefreshAsync();
                                        if (this._Parent.Status.GeneralStatus.PhysicalOutput.CastedChilds[myLocalRecirculationValveAgitation.CalculatedAgitationCW.BoardIndex].GetFlag(myItem.Settings.RecirculationValveOutput.Value) != myItem.RequiredStatus)
                                        {
                                            // A mismatch marks a timeout, but the remaining items
                                            // and boards are still checked.
                                            lRet = E_DispenserOperationResult.RecirculationValveTimeout;
                                            this._Log.Warn(string.Format("Recirculation valve not switched: Cmd={0}, Out={1}, BoardIndex={2}", myItem.Settings.RecirculationValveCommand, myItem.Settings.RecirculationValveOutput, myLocalRecirculationValveAgitation.CalculatedAgitationCW.BoardIndex));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A write that was not executed gives UnknownCommand. Later boards
                                // are still processed, and a later failure can replace this value.
                                lRet = E_DispenserOperationResult.UnknownCommand;
                            }
                        }
                    }
                }
                return lRet;

            }
            catch (Exception ex)
            {
                // Any failure from the device calls or lookups is logged and then rethrown to the
                // caller.
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
    }
}//end of namespace
