using System;
using System.Linq;
using System.Collections.Generic;
using velveVex;
using hTimers;
using hDispenserInterfaces;
using hCommunicationProtocol;
using syriRo.Protocol;
using hUnitConverter;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Dispenser silent commands trough a ISilentDispenser interface.
    /// Implements instruction executions never directly by user like those ones from dispense instructions sequence.
    /// Utility commands like dispenser mode, ready to dispense, get formula result and purge.
    /// Implements proprietary silent commands
    /// Because of use case of SilentCommands (OEM PC Control) it will in futere request 
    /// the possibility to decide to check 
    /// GeneralStatus.LogicalStatus instead of InfoStatus.CommunicationStatus
    /// </summary>
    public class TELREVEXDispenserSilentCommands
    {
        #region Private Fields

        /// <summary>
        /// Logger
        /// </summary>
        private ILog mLog;

        /// <summary>
        /// Reference to the base dispenser object.
        /// </summary>
        private SAETPCPRev1Dispenser mDispenserParent;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize an instance of SilentCommands class 
        /// </summary>
        /// <param name="pDispenserParent">Reference to the base dispenser object</param>
        public TELREVEXDispenserSilentCommands(SAETPCPRev1Dispenser pDispenserParent)
        {
            mLog = LogManager.GetLogger(GetType().Name);

            mDispenserParent = pDispenserParent;
        }

        #endregion

        #region ISilentDispenser Methods

        /// <summary>
        /// Change the dispenser status to dispense mode (Cap open - Mode 3) 
        /// </summary>
        /// <returns>(int) 0 => Ok, 1 => Ko</returns>
        public int GoDispenseMode()
        {
            int lRetVal = 0;
            try
            {
                if (mDispenserParent.CastedDispenserFeatures.HasCap)
                {
                    var lCapRes = mDispenserParent.CastedDispenserCommands.OpenCap();
                    if(lCapRes != E_DispenserOperationResult.Ok)
                        lRetVal = 1;
                }

                // The mode is changed only after the cap operation has succeeded. A cap failure
                // leaves the current mode unchanged.
                if (lRetVal == 0 && !mDispenserParent.ChangeDispenserMode(E_DispenserMode.Dispense))
                    lRetVal = 1;
            }
            catch (Exception ex) { mLog.Error("Runtime error", ex); lRetVal = 1; }
            return lRetVal;
        }

        /// <summary>
        /// Change the dispenser status to standby mode (Cap close - Mode 1)
        /// </summary>
        /// <returns>(int) 0 => Ok, 1 => Ko</returns>
        public int GoStandbyMode()
        {
            int lRetVal = 0;
            try
            {
                if (mDispenserParent.CastedDispenserFeatures.HasCap)
                {
                    var lCapRes = mDispenserParent.CastedDispenserCommands.CloseCap();
                    if (lCapRes != E_DispenserOperationResult.Ok)
                        lRetVal = 1;
                }

                // As in GoDispenseMode, a failed CloseCap skips the change to standby.
                if (lRetVal == 0 && !mDispenserParent.ChangeDispenserMode(E_DispenserMode.Standby))
                    lRetVal = 1;
            }
            catch (Exception ex) { mLog.Error("Runtime error", ex); lRetVal = 1; }
            return lRetVal;
        }

        /// <summary>
        /// Checks if the dispenser can dispense. Analyzes communication erros or alarms having an important priority and no suitable.
        /// </summary>
        public E_SilentCommandResult ReadyToDispense()
        {
            E_SilentCommandResult lRetVal = E_SilentCommandResult.Ok;
            try
            {
                //Must have empty communication buffer
                if(mDispenserParent.IsInAlarms(true))
                    mDispenserParent.ResetDispenserAlarms();

                if (!mDispenserParent.IsReadyToDispense(false))
                {
                    // The flags are combined as bits, so several causes can be returned together,
                    // for example AlarmOrError together with CanSensor. If readiness fails but no
                    // flag applies, the result is 0.
                    Int32 lSilentCommandResult = 0;

                    if (mDispenserParent.IsInAlarms(false))
                        lSilentCommandResult |= (int)E_SilentCommandResult.AlarmOrError;

                    if (!mDispenserParent.Status.GeneralStatus.LogicalStatus.CanSensorDispenseEnable)
                        lSilentCommandResult |= (int)E_SilentCommandResult.CanSensor;

                    if (!mDispenserParent.Status.GeneralStatus.LogicalStatus.CapOpenedDispenseEnable)
                        lSilentCommandResult |= (int)E_SilentCommandResult.CapSensor;

                    lRetVal = (E_SilentCommandResult)lSilentCommandResult;
                }
            }
            catch (Exception ex) { mLog.Error("Runtime error", ex); lRetVal = E_SilentCommandResult.NotDefinedError; }
            return lRetVal;
        }

        /// <summary>
        /// Dispense the pCan with a formula in dispense mode
        /// </summary>
        /// <param name="pCan">Can to dispense</param>
        /// <returns>E_SilentCommandResult.NotSupported if error, else the differents Dispenser OperationResult </returns>
        public E_SilentCommandResult GetFormula(IDispensingCan pCan)
        {
            E_SilentCommandResult lRetVal = E_SilentCommandResult.NotSupported;
            try
            {
                // If any of these objects is missing, NotSupported is returned without touching
                // the hardware.
                if (mDispenserParent?.Status?.GeneralStatus?.LogicalStatus != null && mDispenserParent.CastedDispenserFeatures != null && mDispenserParent.CastedDispenserCommands != null)
                {
                    //Dispenser has clean communication state and no alarms
                    if(mDispenserParent.Status.GeneralStatus.LogicalStatus.CanSensorDispenseEnable)
                    {
                        if (mDispenserParent.Status.GeneralStatus.LogicalStatus.CapOpenedDispenseEnable)
                        {
                            // A null can or a can with no items is reported as NoFormula. The
                            // sensor checks above run first, so a sensor fault takes precedence.
                            if (pCan != null && pCan.Count > 0)
                            {
                                // The sort mode is saved so a purge can force one cylinder at a
                                // time and then restore it. An exception inside the dispense jumps
                                // to the outer catch and leaves the forced mode in place.
                                var lOldSortMode = mDispenserParent.CastedDispenserFeatures.FormulaSortMode;

                                if (pCan is TELREVEXPurgeDispensingCan)
                                    mDispenserParent.CastedDispenserFeatures.FormulaSortMode = E_FormulaSortMode.OneDispensingCylinderAtTime;

                                //Set mDispenserParent.CastedDispenserFeatures.UnlockCyclesWhenPriming
                                //and some other thinkgs ...
                                mDispenserParent.PrepareCanToDispense(pCan, priming: true, fullFormula: true);

                                // This call returns when the dispense ends. The result is read
                                // only from pCan.Status afterwards.
                                mDispenserParent.CastedDispenserCommands.DispenseCan(pCan);

                                // Only Completed and Ok count as success. Aborted maps to
                                // StoppedByUser. Sensor checks are reported as AlarmOrError
                                // combined with the failing sensor flag. Any intermediate or
                                // unknown status is reported as NotDefinedError.
                                switch (pCan.Status)
                                {
                                    case E_DispensingCanStatus.Aborted:
                                        lRetVal = E_SilentCommandResult.StoppedByUser;
                                        break;
                                    case E_DispensingCanStatus.Error:
                                        lRetVal = E_SilentCommandResult.AlarmOrError;
                                        break;
                                    case E_DispensingCanStatus.DispenserCanSensorCheck:
                                        lRetVal = E_SilentCommandResult.AlarmOrError | E_SilentCommandResult.CanSensor;
                                        break;
                                    case E_DispensingCanStatus.DispenserCapSensorCheck:
                                        lRetVal = E_SilentCommandResult.AlarmOrError | E_SilentCommandResult.CapSensor;
                                        break;
                                    case E_DispensingCanStatus.Completed:
                                    case E_DispensingCanStatus.Ok:
                                        lRetVal = E_SilentCommandResult.Ok;
                                        break;
                                    case E_DispensingCanStatus.FastFilling:
                                    case E_DispensingCanStatus.PressStew:
                                    case E_DispensingCanStatus.PumpsMotion:
                                    case E_DispensingCanStatus.SpecialWaitMovementOnSlowZone:
                                    case E_DispensingCanStatus.WaitingValveMovement:
                                    case E_DispensingCanStatus.WaitingMotorsStop:
                                    case E_DispensingCanStatus.Finalization:
                                    case E_DispensingCanStatus.WaitingMotionCommand:
                                    case E_DispensingCanStatus.StirrerStarting:
                                    case E_DispensingCanStatus.WaitingMoveFromPosition:
                                    case E_DispensingCanStatus.WaitingMoveToPosition:
                                    case E_DispensingCanStatus.DispenserReady:
                                    case E_DispensingCanStatus.WaitingNextCommand:
                                    case E_DispensingCanStatus.ExecutingNetworkCommand:
                                    default:
                                        lRetVal = E_SilentCommandResult.NotDefinedError;
                                        break;
                                 }

                                //Reset to Normal Mode
                                if (pCan is TELREVEXPurgeDispensingCan)
                                    mDispenserParent.CastedDispenserFeatures.FormulaSortMode = lOldSortMode;
                            }
                            else
                                lRetVal = E_SilentCommandResult.NoFormula;
                        }
                        else
                            lRetVal = E_SilentCommandResult.CapSensor;
                    }
                    else
                        lRetVal = E_SilentCommandResult.CanSensor;
                }
            }
            catch (Exception ex) { mLog.Error("Runtime error", ex); lRetVal = E_SilentCommandResult.NotDefinedError; }
            return lRetVal;
        }

        /// <summary>
        ///  Dispense only the pCanisterNumber with the specified SB and SB probing cycles
        /// </summary>
        /// <param name="pCanisterNumber">Canister number to purge</param>
        /// <returns>E_SilentCommandResult.NotSupported if error, else the differents Dispenser OperationResult</returns>
        public E_SilentCommandResult Purge(Int32 pCanisterNumber)
        {
            E_SilentCommandResult lRetVal = E_SilentCommandResult.NotSupported;
            try
            {
                if (mDispenserParent?.Canisters != null)
                {
                    //Purging Can
                    if (mDispenserParent?.Circuits != null && mDispenserParent.Circuits is TELREVEXCircuits)
                    {
                        // pCanisterNumber is 1-based. For example, canister 1 maps to
                        // Canisters[0]. Values outside the range return NotSupported.
                        if (pCanisterNumber > 0 && pCanisterNumber <= mDispenserParent.Canisters.Count)
                        {
                            var lCan = mDispenserParent.Canisters[pCanisterNumber - 1];
                            if (lCan != null)
                            {
                                var lCanPurge = (mDispenserParent.Circuits as TELREVEXCircuits).GetCanisterPurgeDispensingCan(lCan);
                                if (lCanPurge != null)
                                {
                                    // Setting the caller is a best effort. If the can's info is not
                                    // a TELREVEXPurgeDispensingCanInfo, the failure is logged and the
                                    // purge still runs.
                                    try { lCanPurge.CastedInfo.Caller = E_TELREVEXPurgeCaller.User_SingleCanister; } catch (Exception ex) { mLog.Error("Runtime error", ex); }

                                    lRetVal = GetFormula(lCanPurge);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { mLog.Error("Runtime error", ex); lRetVal = E_SilentCommandResult.NotDefinedError; }
            return lRetVal;
        }

        /// <summary>
        /// Doos Purge for the pCanisterNumber with the pRequiredMl specified for all the circuits assigned.
        /// The number of cycles is taken from the pUnlockCycles
        /// </summary>
        /// <param name="pCanisterNumber">Canister number to purge</param>
        /// <param name="pRequiredMl">Volume in ml to dispense for each circuit used for purge</param>
        /// <param name="pUnlockCycles">Number of DOOS operations</param>
        /// <returns>E_SilentCommandResult.NotSupported if error, else the differents Dispenser OperationResult</returns>
        public E_SilentCommandResult PurgeAt(Int32 pCanisterNumber, Double pRequiredMl, Int32 pUnlockCycles)
        {
            E_SilentCommandResult lRetVal = E_SilentCommandResult.NotSupported;
            try
            {
                if (mDispenserParent?.Canisters != null)
                {
                    //Purging Can
                    if (mDispenserParent?.Circuits != null && mDispenserParent.Circuits is TELREVEXCircuits)
                    {
                        if (pCanisterNumber > 0 && pCanisterNumber <= mDispenserParent.Canisters.Count)
                        {
                            var lCan = mDispenserParent.Canisters[pCanisterNumber - 1];
                            // A canister without configured circuits returns NotSupported because
                            // nothing can be purged.
                            if (lCan?.Settings?.Circuits != null && lCan.Settings.Circuits.Count > 0)
                            {
                                var lCanPurge = new TELREVEXPurgeDispensingCan();

                                lCanPurge.CastedInfo.Caller = E_TELREVEXPurgeCaller.User_SingleCanister;

                                //For each circuit in the can
                                for (Int32 i = 0; i < lCan.Settings.Circuits.Count; i++)
                                {
                                    // Each circuit of the canister gets its own unlock cycles and
                                    // volume. The SW value comes from the canister association,
                                    // which is not null-checked here; a null association throws
                                    // and the result is NotDefinedError.
                                    var lCanItems = GetCanItems(lCan.Settings.Circuits[i], pRequiredMl, pUnlockCycles, lCan.Association.ColorantSW, lCanPurge);
                                    if (lCanItems != null)
                                    {
                                        //Add the purge item
                                        foreach (var lItem in lCanItems)
                                        {
                                            if (lItem != null)
                                                lCanPurge.Add(lItem);
                                        }
                                    }
                                }

                                // If no items were built, GetFormula receives an empty can and
                                // reports NoFormula.
                                lRetVal = GetFormula(lCanPurge);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { mLog.Error("Runtime error", ex); lRetVal = E_SilentCommandResult.NotDefinedError; }
            return lRetVal;
        }

        /// <summary>
        /// Doos Purge for all cans
        /// The number of cycles is taken from the pUnlockCycles
        /// </summary>
        /// <param name="pRequiredMl">Volume in ml to dispense for each circuit used for purge</param>
        /// <param name="pUnlockCycles">Number of DOOS operations</param>
        /// <returns>E_SilentCommandResult.NotSupported if error, else the differents Dispenser OperationResult</returns>
        public E_SilentCommandResult PurgeAllAt(Double pRequiredMl, Int32 pUnlockCycles)
        {
            E_SilentCommandResult lRetVal = E_SilentCommandResult.NotSupported;
            try
            {
                if (mDispenserParent?.Canisters != null)
                {
                    // Only associated canisters with at least one circuit are purged. Canisters
                    // that fail this filter are skipped silently.
                    var lCanistersToPurge = mDispenserParent.Canisters.Where(item => item.Association != null && item.Association.IsAssociated && item.Settings?.Circuits != null && item.Settings.Circuits.Count > 0).ToList();
                    if (lCanistersToPurge != null && lCanistersToPurge.Count > 0)
                    {
                        // All canisters share one purge can, so they are dispensed in a single
                        // GetFormula call rather than one call per canister.
                        var lCanPurge = new TELREVEXPurgeDispensingCan();

                        lCanPurge.CastedInfo.Caller = E_TELREVEXPurgeCaller.User_AllCanisters;

                        //For each canister to purge
                        for (Int32 j = 0; j < lCanistersToPurge.Count; j++)
                        {
                            var lColorantSW = lCanistersToPurge[j].Association.ColorantSW;

                            //For each circuit in the can
                            for (Int32 i = 0; i < lCanistersToPurge[j].Settings.Circuits.Count; i++)
                            {
                                var lCircuit = lCanistersToPurge[j].Settings.Circuits[i];

                                var lCanItems = GetCanItems(lCircuit, pRequiredMl, pUnlockCycles, lColorantSW, lCanPurge); 
                                if (lCanItems != null)
                                {
                                    //Add the purge item
                                    foreach(var lItem in lCanItems)
                                    {
                                        if(lItem != null)
                                            lCanPurge.Add(lItem);
                                    }
                                }
                            }
                        }

                        lRetVal = GetFormula(lCanPurge);
                    }
                }
            }
            catch (Exception ex) { mLog.Error("Runtime error", ex); lRetVal = E_SilentCommandResult.NotDefinedError; }
            return lRetVal;
        }

        /// <summary>
        /// Abort current operation
        /// </summary>
        public void Abort()
        {
            // Exceptions from the abort are logged and not rethrown, so this method never reports
            // a failure to the caller.
            try { mDispenserParent.CastedDispenserCommands.Abort(); } catch (Exception ex) { mLog.Error("Runtime error", ex); }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Build can items for repetitive volumetric purge
        /// </summary>
        /// <param name="pCircuit">Circuit to connect</param>
        /// <param name="pRequiredMl">Volume to dispense</param>
        /// <param name="pUnlockCycles">Number of unlock cycles</param>
        /// <param name="pSW">Connect to this SW</param>
        /// <param name="pCan">Can parent</param>
        private List<TELREVEXPurgeDispensingCanItem> GetCanItems(ICircuit pCircuit, Double pRequiredMl, Int32 pUnlockCycles, Double pSW, TELREVEXPurgeDispensingCan pCan)
        {
            // Returns null only after an exception. An empty list means no cycles and no volume
            // were asked for.
            List<TELREVEXPurgeDispensingCanItem> lRetVal = null;
            try
            {
                lRetVal = new List<TELREVEXPurgeDispensingCanItem>();

                // Unlock items come before the volumetric item, so the circuit is unlocked before
                // the volume is dispensed. A pUnlockCycles of zero or less adds no unlock items. A
                // failed GetUnlockCycle is skipped, so fewer cycles than requested can be queued.
                for (Int32 i = 0; i < pUnlockCycles; i++)
                {
                    var lItem = GetUnlockCycle(pCircuit.Settings.PumpNumber, pSW, pCan);
                    if (lItem != null)
                        lRetVal.Add(lItem);
                }

                // A pRequiredMl of zero or less builds unlock cycles only, with no volume item.
                if (pRequiredMl > 0)
                {
                    var lCanItem = new TELREVEXPurgeDispensingCanItem()
                    {
                        Parent = pCan,
                        Amount = new hDispensingAmount() { ColorantSW = pSW },
                    };

                    var lCircuit = new TELREVEXPurgeDispensingCanItemCircuit() { Parent = lCanItem };
                    lCircuit.Circuit = pCircuit;
                    // The cast assumes a TELREVEXCircuit. For any other circuit type it throws,
                    // the catch returns null, and the caller then skips this whole circuit,
                    // including its unlock cycles.
                    lCircuit.DispenserCalibrationInfo = (pCircuit as TELREVEXCircuit).CastedCalibration.GetVolumetricItemForFormula(pRequiredMl);
                    lCircuit.Amount.RequiredAmount.Ml = pRequiredMl;

                    lCanItem.Add(lCircuit);

                    lRetVal.Add(lCanItem);
                }
            }
            catch(Exception ex) { mLog.Error("Runtime error", ex); lRetVal = null; } 
            return lRetVal;
        }

        /// <summary>
        /// Build an unlock cycle can item
        /// </summary>
        /// <param name="pCircuit">Cirtcuit number</param>
        /// <param name="pSW">SW</param>
        /// <param name="pParent">Parent can</param>
        private TELREVEXPurgeDispensingCanItem GetUnlockCycle(Int32 pCircuit, Double pSW, TELREVEXPurgeDispensingCan pParent)
        {
            TELREVEXPurgeDispensingCanItem lRetVal = null;
            try
            {
                lRetVal = new TELREVEXPurgeDispensingCanItem()
                {
                    Parent = pParent, 
                    Amount = new hDispensingAmount() { ColorantSW = pSW },
                };

                var lCircuit = new TELREVEXPurgeDispensingCanItemCircuit() { Parent = lRetVal };

                // pCircuit is a 1-based pump number, while GetCircuitByIndex takes a 0-based
                // index. For example, pump 3 maps to index 2.
                var lDispenserCircuit = mDispenserParent.Circuits.GetCircuitByIndex(pCircuit - 1);

                lCircuit.Circuit = lDispenserCircuit;
                // A fixed short movement: 14 steps forward and 14 steps of suck back, both at 1
                // rpm, with a wait of 1 before the suck back. This control word does not depend on
                // the circuit calibration.
                lCircuit.DispenserCalibrationInfo = new TELREVEXVolumetricCompControlWord()
                {
                    Circuit = pCircuit,
                    DispenseDirection = E_TELREVEXMotorDirection.Forward,
                    DispenseSpeedRpm = 1,
                    DispenseSteps = 14,
                    SuckBackDirection = E_TELREVEXMotorDirection.Reverse,
                    SuckBackSpeedRpm = 1,
                    SuckBackSteps = 14,
                    WaitingTimeBeforeSuckBackDsec = 1,
                };
                // Converting steps to Ml is optional for an unlock cycle. A failure here is
                // swallowed and not logged, so the item is still added with the fixed control
                // word.
                try
                {
                    //Try to apply the trascrice
                    if (lDispenserCircuit is TELREVEXCircuit)
                    {
                        var lCastedCircuit = lDispenserCircuit as TELREVEXCircuit;
                        if(lCastedCircuit.CastedCalibration?.VolumetricThresholds != null)
                        {
                            // Picks the volumetric threshold whose speed percentage is closest to
                            // the one for 1 rpm, the speed used by the unlock control word; ties
                            // keep the first entry in list order. An empty threshold list gives
                            // null and the required Ml stays unset.
                            var lThresholdNearestOneRpm = lCastedCircuit.CastedCalibration.VolumetricThresholds.OrderBy((myItem) => Math.Abs((Double)(myItem.SpeedPerc - TELREVEXDefault.GetSpeedPercFromRpm(1)))).FirstOrDefault();
                            if (lThresholdNearestOneRpm != null)
                            {
                                // The 14 steps match DispenseSteps in the control word, so the
                                // recorded Ml describes the same movement that the unlock cycle
                                // performs.
                                lCircuit.Amount.RequiredAmount.Ml = lThresholdNearestOneRpm.CalculateActualPumpMl(14);
                            }
                        }
                    }
                }
                catch
                {

                }

                lRetVal.Add(lCircuit);
            }
            catch (Exception ex) { mLog.Error("Runtime error", ex); lRetVal = null; }
            return lRetVal;
        }
        #endregion
    }
}
