/*
 * Drives a colorant dispenser made of one or two serial boards, from opening and configuring the
 * connection through dispensing, elevator and cup moves, firmware checks and scale handling.
 * OpenConnection detects the boards, reads their version, loads and writes the configuration and
 * enters Standby. OnDispenserModeChanging then rewrites the control words for the new mode.
 * DispenseFormula runs a volumetric phase and a gravimetric phase on a sorted formula and tracks
 * live quantities in _ActualFormula and _ActualVolumetricDosing, which RefreshStatus updates on
 * every poll while they are set. The cached _Status, read by almost every decision, changes only
 * when RefreshStatus polls the board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.Threading;

using VelvoVex;
using hDispenserInterfaces;
using HERO_MPUSBDrv;
using ZalbeTro;
using hDefaultScalePCL;

namespace TelbeLia
{
    /// <summary>
    /// Overrides the VDispenser hooks for connection, mode change, status polling, placing and
    /// confirming cans, and dispensing. Work runs on the calling thread and waits with Thread.Sleep
    /// polling. WaitForStandBy calls Application.DoEvents between polls, so queued window messages
    /// are processed while a dispense, elevator move or alarm reset is in progress.
    /// </summary>
    [Serializable]
    public class GARDENIADispenser : VelvoVex.VDispenser
    {
        #region Private Attributes

        /// <summary>
        /// All board I/O goes through this driver. Its SPDrv collection holds one serial driver per
        /// opened board, and index i there is the BoardIndex used by dosing data, status sub-boards
        /// and start commands. Its Count sizes the per-board dosing slots and the start-dispensing
        /// loop on mode change.
        /// </summary>
        private GARDENIABoardCmdDrv _Drv = new GARDENIABoardCmdDrv();
        /// <summary>
        /// Replaced by every successful version read in OpenConnection. A failed read and demo mode
        /// both put a freshly constructed object here instead. BoardType decides the confirm type,
        /// gravimetric and encoder support, the can-placing wait, and how
        /// RefreshActualVolumetricQty reads progress.
        /// </summary>
        private GARDENIAGetVersionResult _BoardVersion = new GARDENIAGetVersionResult();
        /// <summary>
        /// The last status read from the board. RefreshStatus replaces it and mirrors it into
        /// base._Status. Methods that do not refresh, such as IsInAlarm(false) or the elevator
        /// checks after a formula, decide on whatever the previous poll returned.
        /// </summary>
        private GARDENIAGetStatusResult _Status = new GARDENIAGetStatusResult();

        /// <summary>
        /// One slot per open board holding the dosing that board is running in the current round,
        /// or null when it runs nothing. The whole list is null outside a dispense.
        /// RefreshActualVolumetricQty does nothing while it is null, so status polls outside
        /// dispensing do not touch quantities.
        /// </summary>
        private List<GARDENIAWriteVolumetricDispenseDataArgs> _ActualVolumetricDosing = null;
        /// <summary>
        /// Milliseconds slept in OnDispenserModeChanging before stopping the boards when the
        /// current mode is Dispensing and the cup sensor is enabled.
        /// </summary>
        private int _ClosingCupWaitingTime = 250;

        /// <summary>
        /// Created in OnInitializeClass together with the manual commands and agitation objects.
        /// Most methods dereference these three without a null check, so that initialization has to
        /// run before any connection or dispense call.
        /// </summary>
        private GARDENIASettings _Settings = null;
        private GARDENIAManualCommands _ManualCommands = null;
        private GARDENIAAgitation _Agitation = null;

        /// <summary>
        /// Store of combined doses that ended in tolerance, with their steps and canister split.
        /// Entries are added by both gravimetric paths, aged out on each mode change using
        /// KeepCombinedMinutes, and read back by GetFormulaCombinedDispensingList and
        /// DispenserMultiCanisterCustomOptimization.
        /// </summary>
        private PCPCombinedDispenseDataList _CombinedOK = new PCPCombinedDispenseDataList();

        /// <summary>
        /// Created on first use by InitializeScale, through CheckForStartScale, from the scale
        /// plugin chosen in settings. InitializeScale also hooks its WeightReceived and
        /// ScaleStatusChanged events to the handlers in the Bilancia region. Assigning it through
        /// the ScaleDrv property does not hook those events.
        /// </summary>
        private ZalbeTro.IVSerialScale _ScaleDrv = null;

        /// <summary>
        /// Set by the scale status handler just before it calls Abort during gravimetric
        /// dispensing. GravimetricDispenseComp reads it to report CommunicationWithScaleError
        /// instead of Aborted. It is cleared in CheckForStartScale and at the end of every
        /// dispensing method, so it only covers the dispense in progress.
        /// </summary>
        private bool _ScaleCommunicationError;

        /// <summary>
        /// Exists only during a DispenseVolumetricDispensingList call that splits work across
        /// several boards. It is prepared before each start, refreshed by
        /// RefreshActualVolumetricQty, and reset and nulled at the end of that call.
        /// </summary>
        private PCPMaxSimultaneousManager _MaxSimultenousManager = null;
        /// <summary>
        /// Receives the alarm flag on every status poll through ManageAlarmStatus. Canister status
        /// is re-evaluated through ManageCanisterStatus after canister levels change, after a demo
        /// open and after an alarm restore.
        /// </summary>
        private PCPAlarmManager _AlarmManager = new PCPAlarmManager();

        /// <summary>
        /// Elevator position in millimetres, converted from encoder steps by
        /// RefreshElevatorPosition. Read it through ElevatorCurrentPositionMm, which returns -1
        /// when the encoder is disabled and forces 0 in demo mode.
        /// </summary>
        private double _ElevatorCurrentPositionMm;

        /// <summary>
        /// Names the configuration element whose load failed during OpenConnection. It is written
        /// only on a load failure. A later successful open does not reset it.
        /// </summary>
        private E_XMLLoadingElementType _LoadXMLFailedElementType;

        /// <summary>
        /// True by default. When false, OpenConnection stops after the version read without loading
        /// or writing any configuration, and autodetect skips pairs of positive port numbers.
        /// </summary>
        private bool _IsNotOpeningConnectionToReadLicenseData = true;

        /// <summary>
        /// When set, opening the connection turns the cup sensor off with a 1 s timeout, and
        /// OnConfirmRequest forces every confirmation to true unless _IsPurging is set.
        /// </summary>
        private bool _IsWorkingWithCTM = false;

        /// <summary>
        /// Clone of the formula as received by DispenseFormula, taken before original indexes are
        /// set and before sorting. Unlike _ActualFormula it is not cleared when the dispense ends,
        /// so FromCTMFormula returns the last formula received.
        /// </summary>
        private DispensingFormula _FromCTMFormula = null;

        /// <summary>
        /// Set from outside through IsPurging. Its only use here is to stop OnConfirmRequest from
        /// forcing confirmations while working with CTM.
        /// </summary>
        private bool _IsPurging = false;

        #endregion

        /// <summary>
        /// Settings override the default once they exist.
        /// </summary>
        public override E_DispensingType DefaultDispensingType
        {
            // Settings keep the dispensing type in another enum. The value is converted by name
            // through ToString and Enum.Parse, so a value with no same-named E_DispensingType
            // member throws, and the catch falls back to _DefaultDispensingType.
            get
            {
                try
                {
                    if (_Settings != null)
                    {
                        return (E_DispensingType)Enum.Parse(typeof(E_DispensingType), _Settings.DispensingType.ToString());
                    }
                    else
                    {
                        return _DefaultDispensingType;
                    }
                }
                catch
                {
                    return _DefaultDispensingType;
                }
            }

            // Only the base value is written. Once _Settings exists, the getter ignores it and
            // reads the settings instead, so setting this property has no visible effect after
            // initialization.
            set
            {
                base.DefaultDispensingType = value;
            }
        }

        /// <summary>
        /// Before placing a can, boards other than MSM01 get time for the cup to finish opening.
        /// The loop ends when the cup sensor is on, no opening is in progress, a status read fails,
        /// or about 5 s have passed.
        /// </summary>
        protected override void OnBeforePlaceCan(PlaceCanEventArgs e)
        {
            try
            {
                base.OnBeforePlaceCan(e);
                if (!e.Handled)
                {
                    // MSM01 boards use ManualPlace confirmation, set in OpenConnection, so only
                    // boards that place automatically wait for the cup here.
                    if (BoardVersion.BoardType != E_TelrevexGardeniaBoardType.MSM01)
                    {
                        bool wait = true;
                        // The timer starts before the first sleep. Each round that finds the cup
                        // still opening costs 150 ms plus 250 ms plus the poll time, so the 5000
                        // ms limit is passed after about 13 such rounds.
                        DateTime now = DateTime.Now;
                        while (wait)
                        {
                            Thread.Sleep(150);
                            // RefreshStatus returns false in Unknown mode or on a communication
                            // error, and either case ends the wait. An exception thrown by
                            // RefreshStatus reaches the catch below and is only logged.
                            if (RefreshStatus())
                            {
                                // Either the cup is already detected, or the board no longer
                                // reports a cup opening in progress. In both cases there is
                                // nothing more to wait for.
                                if (Status.CupSensor || !Status.GetStatusWordFlag(E_GARDENIAStatusWordFlags.CupOpening))
                                {
                                    wait = false;
                                }
                                else
                                {
                                    Thread.Sleep(250);
                                    if ((DateTime.Now - now).TotalMilliseconds > 5000)
                                    {
                                        wait = false;
                                    }
                                }
                            }
                            else
                            {
                                wait = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors while waiting are logged and swallowed, so placing the can continues as
                // if the wait had finished.
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Tied to the board being simultaneous. True is returned if reading that fails.
        /// </summary>
        public override bool AdviseIfNotOptimizedMultiCanister
        {
            get
            {
                try
                {
                    // Reads the flag from the last version result. After a failed version read or
                    // a demo open, this is the flag of a freshly constructed version object.
                    return _BoardVersion.IsSimultaneous;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    return true;
                }
            }
        }

        /// <summary>
        /// Disconnette il dispenser.
        /// </summary>
        public override void CloseConnection()
        {
            try
            {
                // The board connection is closed first. If ScaleDisconnect then throws, control
                // jumps to the catch below, so the mode reset, diagnostics log and info log do not
                // run.
                _Drv.CloseConnection();
                ScaleDisconnect();
                // Unknown mode makes RefreshStatus return false without polling, makes
                // DispenseFormula report DispenserDriverError, and hides the settings, manual
                // command and canister forms.
                _Mode = E_DispenserMode.Unknown;
                // The communication statistics are written to the log file after the ports close,
                // so they cover the whole session.
                LogObjectOnFile(CommunicationDiagnostic);
                _Log.Info("Connection closed");
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Restituisce un oggetto con le informazioni diagnostiche della comunicazione
        /// </summary>
        public override SPDiagnostic CommunicationDiagnostic
        {
            get
            {
                // The message diagnostics object is read from the serial driver collection as a
                // whole, not from a single board.
                return _Drv.SPDrv.MSGDiagnostic;
            }
        }

        public override bool DemoMode
        {
            get
            {
                // The demo flag lives in the board driver. OpenConnection passes its own demo
                // argument to the driver, which then reports it here.
                return _Drv.DemoMode;
            }

            set
            {
                _Drv.DemoMode = value;
            }
        }

        public override string DiagnosticLogPath
        {
            get
            {
                return base.DiagnosticLogPath;
            }

            set
            {
                base.DiagnosticLogPath = value;
            }
        }

        /// <summary>
        /// Entry point for a formula. The dispensing type and tolerances are resolved first, then
        /// work is done on a clone (_ActualFormula) holding live quantities, while pFormula is
        /// sorted for dispensing order. OriginalIndex maps sorted items back to the clone and the
        /// report.
        /// </summary>
        public override DispensingFormulaReport DispenseFormula(DispensingFormula pFormula)
        {
            // Dispensing type and tolerances are resolved on the caller's formula before it is
            // cloned, so both clones and the report carry the resolved values.
            ManageDispensingType(pFormula);
            ManageTolerances(pFormula);
            pFormula.ResetCombinedFlags();
            // The report is built before the empty check and before sorting. Its items keep the
            // caller's original order, which is the order _ActualFormula uses, so the two can be
            // indexed with the same index later.
            DispensingFormulaReport returnFormula = new DispensingFormulaReport(pFormula);
            // Cleared at the start of every formula. Abort sets it during the call, and the
            // dispense loops read it to tell a requested abort from a communication failure.
            _AbortSent = false;
            // Clears the stop flag in settings. This needs _Settings to exist, so
            // OnInitializeClass must have run before any dispense.
            _Settings.DispenserInStop = false;
            try
            {
                // An empty formula returns NoError without touching the dispenser.
                if (pFormula.Count > 0)
                {
                    // Dispensed quantities are reset on the caller's formula before cloning, so
                    // _ActualFormula starts every live quantity at zero.
                    pFormula.ResetDispensedQty();
                    _ActualFormula = (DispensingFormula)pFormula.Clone();
                    // Allocates one empty slot per open board. DispenseVolumetricDispensingList
                    // resets the slots again before its own rounds.
                    InitializeActualVolumetricDosingList();
                    _FromCTMFormula = (DispensingFormula)pFormula.Clone();
                    // Original indexes have to be recorded before sorting, because every later
                    // lookup into _ActualFormula and the report goes through them.
                    pFormula.SetOrginalIndexes();
                    _ActualFormula.SetOrginalIndexes();
                    if (!pFormula.IsPurgeFormula)
                    {
                        // Purge formulas keep their given order.
                        pFormula.SortByReqQty(_FormulaSortingMode);
                    }
                    // Only Dispensing mode reaches the board. Every other mode maps to a result
                    // code without any board traffic, but still runs the status refresh and
                    // canister update below.
                    switch (_Mode)
                    {
                        case E_DispenserMode.Unknown:
                            returnFormula.eResult = E_DispenseResult.DispenserDriverError;
                            break;
                        case E_DispenserMode.Standby:
                            returnFormula.eResult = E_DispenseResult.DispenserModeNotValid;
                            break;
                        case E_DispenserMode.Dispensing:
                            // Polls the board and checks StandBy, alarms, the can sensor and the
                            // cup sensor. When the cup is opened on every dispense, this call also
                            // opens the cup and waits for StandBy.
                            if (IsReadyToDispense(true))
                            {
                                switch (pFormula.DispensingType)
                                {
                                    case E_DispensingType.Gravimetric:
                                    case E_DispensingType.Volumetric:
                                    case E_DispensingType.Combined:
                                        // The combined list is computed before either phase, so
                                        // both phases see the same set of reusable combined doses.
                                        List<GARDENIAWriteVolumetricDispenseDataArgs> combinedDosings = GetFormulaCombinedDispensingList(pFormula);
                                        // In both orders the second phase runs only when the first
                                        // left the report at NoError. A failure in the first phase
                                        // skips the second and keeps the first phase's result.
                                        switch (_Settings.DispensingTypeOrder)
                                        {
                                            case E_PCPDispensingTypeOrder.GravimetricFirst:
                                                GravimetricDispense(pFormula, returnFormula);
                                                if (returnFormula.eResult == E_DispenseResult.NoError)
                                                {
                                                    // The second phase starts from what the first phase
                                                    // already dispensed, so its quantities add to it.
                                                    _ActualFormula.SetPreviousDispQty();
                                                    VolumetricDispense(pFormula, returnFormula, combinedDosings);
                                                }
                                                break;

                                            case E_PCPDispensingTypeOrder.VolumetricFirst:
                                            default:
                                                VolumetricDispense(pFormula, returnFormula, combinedDosings);
                                                if (returnFormula.eResult == E_DispenseResult.NoError)
                                                {
                                                    _ActualFormula.SetPreviousDispQty();
                                                    GravimetricDispense(pFormula, returnFormula);
                                                }
                                                break;
                                        }
                                        break;

                                    default:
                                        returnFormula.eResult = E_DispenseResult.DispensingTypeNotValid;
                                        break;
                                }
                            }
                            else
                            {
                                returnFormula.eResult = E_DispenseResult.DispenserNotReady;
                            }
                            break;
                        case E_DispenserMode.Agitation:
                            returnFormula.eResult = E_DispenseResult.DispenserModeNotValid;
                            break;
                        default:
                            returnFormula.eResult = E_DispenseResult.DispenserModeNotValid;
                            break;
                    }
                }
                else
                {
                    returnFormula.eResult = E_DispenseResult.NoError;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Any exception from the dispense becomes IHERODrvException. The status capture,
                // the clearing of live state and the canister update below still run.
                returnFormula.eResult = E_DispenseResult.IHERODrvException;
            }
            // The status is captured before the refresh, so the report holds the state at the end
            // of dispensing.
            returnFormula.LastStatus = _Status.ToString();
            RefreshStatus();
            // Listeners are notified with the post-dispense status after the report has already
            // stored the earlier one.
            OnStatusRefreshed();
            // The live-dosing state is cleared so later status refreshes stop updating quantities.
            _ActualVolumetricDosing = null;
            _ActualFormula = null;
            // Aggiorno lo stato dei can
            if (_ManageCanisters)
            {
                // The switch has only a default case, so canister levels are updated for every
                // result code.
                switch (returnFormula.eResult)
                {
                    default:
                        // Canister levels are updated for every result, including errors, using
                        // what was actually dispensed. A negative request counts as zero.
                        for (int i = 0; i < returnFormula.Count; i++)
                        {
                            if (!returnFormula[i].IsMultiCanister)
                            {
                                //Provo a fare il try solo sulle circuit, così anche i prodotti per sfuso collegati al can.
                                try
                                {
                                    // A circuit without a canister throws here. The error is
                                    // logged per component, so the remaining components are still
                                    // updated.
                                    Canister cani = _Canisters.GetItemFromCircuit(returnFormula[i].Circuit);
                                    if (returnFormula[i].ReqMl >= 0)
                                    {
                                        // DispMl is the dispensed quantity copied into the report
                                        // from _ActualFormula or measured on the scale, so an
                                        // aborted dose subtracts only what actually left the
                                        // canister.
                                        cani.LocalData.HaveDispensed(returnFormula[i].DispMl);
                                    }
                                    else
                                    {
                                        cani.LocalData.HaveDispensed(0);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _Log.Error("Runtime error", ex);
                                }
                            }
                            else
                            {
                                try
                                {
                                    for (int j = 0; j < returnFormula[i].CanisterList.Count; j++)
                                    {
                                        try
                                        {
                                            // Each canister of a multi-canister component is
                                            // charged its own DispMl. The negative-request check
                                            // used for single canisters is not applied here.
                                            _Canisters.GetItemFromCircuit(returnFormula[i].CanisterList[j].Circuit).LocalData.HaveDispensed(returnFormula[i].CanisterList[j].DispMl);
                                        }
                                        catch (Exception ex)
                                        {
                                            _Log.Error("Runtime error", ex);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _Log.Error("Runtime error", ex);
                                }
                            }
                        }
                        // Canister alarm state is re-evaluated after the levels change.
                        _AlarmManager.ManageCanisterStatus(this);
                        break;
                }
            }
            return returnFormula;
        }

        /// <summary>
        /// Restituisce true se il dispenser è in alarm
        /// </summary>
        /// <param name="pRefreshStatus">Aggiorna lo stato dal dispenser, in caso true</param>
        /// <returns>True se è in alarm</returns>
        public override bool IsInAlarm(bool pRefreshStatus)
        {
            try
            {
                bool returnb = false;
                if (pRefreshStatus)
                {
                    // The refresh replaces _Status. When pRefreshStatus is false, the decision
                    // uses the status from the last poll.
                    RefreshStatus();
                }
                if (_Status.eResult == E_MessageResult.NoError)
                {
                    // Any non-zero alarm flag counts as an alarm. If the status read failed, the
                    // result is false.
                    returnb = _Status.AlarmFlags > 0;
                }
                if (returnb)
                {
                    _Log.Warn("Dispenser in alarm");
                }
                return returnb;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // The exception is logged here and then rethrown to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Restituisce true se il dispenser è pronto per ricevere comandi di dispensazione
        /// </summary>
        /// <param name="pRefreshStatus">Aggiorna lo stato dal dispenser, in caso true</param>
        /// <returns>True, se ready</returns>
        public override bool IsReadyToDispense(bool pRefreshStatus)
        {
            try
            {
                bool returnb = false;
                // Outside Dispensing mode the result is false without polling the board.
                if (_Mode == E_DispenserMode.Dispensing)
                {
                    if (pRefreshStatus)
                    {
                        RefreshStatus();
                    }
                    // Both conditions are needed: a failed read leaves a status that cannot be
                    // trusted, and any state other than StandBy means the board is busy or in
                    // alarm.
                    if (_Status.eResult == E_MessageResult.NoError && _Status.StatusEnum == E_GARDENIAStatus.StandBy)
                    {
                        returnb = !IsInAlarm(false);
                        if (returnb && _Settings.CanSensorEnabled)
                        {
                            // With the can sensor enabled, a missing can makes the result false.
                            returnb = _Status.CanSensor;
                        }
                        if (returnb && _Settings.CupSensorEnabled)
                        {
                            if (_Settings.OpenCloseCapEveryDispense && !_Status.CupSensor)
                            {
                                // The cup open command is latched in the manual commands. When
                                // AutoSendCmd is set it is not written here. Otherwise the control
                                // word is written explicitly.
                                _ManualCommands.CupOpenCmd = true;
                                if (!_ManualCommands.AutoSendCmd)
                                {
                                    _ManualCommands.WriteSettingsControlWord();
                                }
                                Thread.Sleep(250);
                                // WaitForStandBy polls the board, so the CupSensor value read next
                                // comes from a status taken after the cup command.
                                WaitForStandBy();
                            }
                            // If the cup is still not detected the result is false, while the cup
                            // open command stays latched.
                            returnb = _Status.CupSensor;
                        }
                        // The alarm check is repeated because opening the cup can raise one.
                        if (returnb)
                        {
                            returnb = !IsInAlarm(false);
                        }
                    }
                }
                return returnb;
            }
            catch (Exception ex)
            {
                // The exception is rethrown without logging, so callers such as DispenseFormula
                // log it and report IHERODrvException.
                throw ex;
            }
        }

        /// <summary>
        /// Changes mode by first stopping dispensing on every board, disabling manual commands and
        /// resetting agitation for the new mode, then writing the three control words. Any write
        /// failure leaves the mode Unknown.
        /// </summary>
        protected override E_DispenserMode OnDispenserModeChanging(E_DispenserMode pNewMode)
        {
            try
            {
                // Logs the current mode through the Mode property and the requested mode before
                // anything is written.
                _Log.InfoFormat("Dispenser mode changing (Current mode = {0} - Mode required = {1})", Mode, pNewMode);
                E_DispenserMode returnMode;
                // The result starts as the current mode and is replaced by the new mode on
                // success, or by Unknown on failure. An exception rethrows instead of returning.
                returnMode = _Mode;
                // Combined doses older than KeepCombinedMinutes are dropped on every mode change.
                _CombinedOK.RemoveOldItems(_Settings.KeepCombinedMinutes);
                // Leaving Dispensing with the cup sensor on waits _ClosingCupWaitingTime ms (250
                // by default) so the cup can close.
                if (returnMode == E_DispenserMode.Dispensing && _Settings.CupSensorEnabled) { Thread.Sleep(_ClosingCupWaitingTime); }
                // A start-dispensing command with false is sent to every board index, stopping any
                // running dispense before the mode changes. The write results are ignored.
                for (int i = 0; i < _Drv.SPDrv.Count; i++)
                {
                    _Drv.WriteStartDispensing(new GARDENIAWriteStartDispensingArgs(false, i));
                }
                // Every manual command, including latched elevator and cup commands, is cleared
                // before the new mode's flags are applied.
                _ManualCommands.SetAllDisabled();
                // Prepares the agitation control word for the new mode. It is written below with
                // the other two words.
                _Agitation.SetControlWordFor(pNewMode);
                bool totalOk = true;
                switch (pNewMode)
                {
                    case E_DispenserMode.Dispensing:
                        // In Dispensing mode the cup is opened once here, unless it is opened and
                        // closed on every dispense.
                        if (_Settings.CupSensorEnabled && !_Settings.OpenCloseCapEveryDispense)
                        {
                            _ManualCommands.CupOpenCmd = true;
                        }
                        break;
                    case E_DispenserMode.Standby:
                        break;
                    case E_DispenserMode.Agitation:
                        break;
                    case E_DispenserMode.Unknown:
                        break;
                    default:
                        break;
                }
                // All three control words are written even when an earlier one failed. totalOk
                // only combines the results, so the board receives as much of the new state as
                // possible.
                if (_ManualCommands.WriteManualPumpControlWord(true).eResult != E_MessageResult.NoError) { totalOk = false; }
                if (_ManualCommands.WriteSettingsControlWord().eResult != E_MessageResult.NoError) { totalOk = false; }
                if (_Agitation.WriteAgitationControlWord().eResult != E_MessageResult.NoError) { totalOk = false; }
                // The mode changes only when all three writes succeeded. A single failed write
                // makes the mode Unknown, which blocks dispensing until the mode is set again.
                if (totalOk)
                {
                    returnMode = pNewMode;
                    _Log.InfoFormat("Dispenser mode changing properly done (New mode = {0})", returnMode);
                }
                else
                {
                    returnMode = E_DispenserMode.Unknown;
                    _Log.WarnFormat("Dispenser mode changing failed (New mode = {0})", returnMode);
                }
                return returnMode;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // The exception is logged and rethrown, so the caller sees the failure instead of
                // a mode.
                throw ex;
            }
        }

        protected override void OnInitializeClass()
        {
            try
            {
                // The base class is initialized first, and the COM port default is read from
                // application settings. OpenConnection overwrites ComPortNumber once a port opens.
                base.OnInitializeClass();
                _ComPortNumber = Properties.Settings.Default.DefaultComPort;
                // Each configuration object is built with a reference to this dispenser. Settings,
                // manual commands and agitation have to exist before OpenConnection, which loads
                // and writes through them.
                _PurgeSettings = new GARDENIAPurgeSettingsList(this);
                _CanHeightManagementSettings = new VCanHeightManagementSettings(this);
                _Settings = new GARDENIASettings(this);
                _ManualCommands = new GARDENIAManualCommands(this);
                _Agitation = new GARDENIAAgitation(this);
                // A calibration list is created here. OpenConnection replaces it with a new one on
                // every open, so stale calibration is not kept between connections.
                _Calibration = new GARDENIACalibrationDataList(this);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns -1 when the refresh fails, when an exception occurs, or when the encoder is
        /// disabled.
        /// </summary>
        public override double GetCurrentElevatorPositionMm(bool pRefreshFromDevice)
        {
            double returnd = -1;
            try
            {
                bool ok = true;
                if (pRefreshFromDevice)
                {
                    // Without pRefreshFromDevice, the cached position from the last poll or
                    // refresh is returned.
                    ok = RefreshElevatorPosition();
                }
                if (ok)
                {
                    // Goes through the property, so a disabled encoder gives -1 even after a
                    // successful read, and demo mode gives 0.
                    returnd = ElevatorCurrentPositionMm;
                }
                else
                {
                    returnd = -1;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                returnd = -1;
            }
            return returnd;
        }

        /// <summary>
        /// Apre la comunicazione con il dispenser.
        /// </summary>
        /// <returns>True se la connessione è aperta correttamente. False in caso di errore.</returns>
        public override bool OpenConnection(int pPortNumber, bool pDemoMode)
        {
            try
            {
                // Wraps the single port in a one-item list and uses the multi-board overload.
                return OpenConnection(new List<int>(new int[] { pPortNumber }), pDemoMode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Apre la connessione con la board PCP utilizzando i numeri di porta passati come parametro
        /// </summary>
        /// <param name="pPortNumbers">Lista delle porte da utilizzare</param>
        /// <param name="pDemoMode">True per aprire in demo, false per aprire in modalità reale</param>
        /// <returns></returns>
        public bool OpenConnection(List<int> pPortNumbers, bool pDemoMode)
        {
            // Opens the given ports (one port, or two for a two-board dispenser), then brings the
            // board up in a fixed order: version, settings load, agitation load, manual commands
            // write, settings write, calibration, canisters, pump boost times, then settings and
            // agitation rewrite. Any failing step closes the connection and returns false.
            // _LoadXMLFailedElementType records which file failed to load.
            try
            {
                // Builds a log line listing the requested ports. Failures while logging are
                // swallowed so they cannot stop the connection attempt.
                try
                {
                    string str = "Try to open connection with port/ports ";
                    for (int i = 0; i < pPortNumbers.Count; i++)
                    {
                        str += pPortNumbers[i].ToString() + ";";
                    }
                    _Log.Info(str);
                }
                catch
                {
                }
                // The driver opens every listed port. If it fails, the mode becomes Unknown and
                // false is returned.
                if (_Drv.OpenConnection(pPortNumbers, pDemoMode))
                {
                    bool returnb = false;
                    if (!_Drv.DemoMode)
                    {
                        // The board order has to be resolved before GetVersion so that board index
                        // 0 is the primary.
                        if (_Drv.FindRightBoardIndexOrder())
                        {
                            // After the board order is fixed, the version read describes board 0
                            // and its children.
                            _BoardVersion = _Drv.GetVersion();
                            if (_BoardVersion.eResult == E_MessageResult.NoError)
                            {
                                // MSM01 boards need the operator to confirm placement by hand. All
                                // other board types confirm placement automatically, which is why
                                // OnBeforePlaceCan waits for the cup only on them.
                                if (BoardVersion.BoardType == E_TelrevexGardeniaBoardType.MSM01)
                                {
                                    _ConfirmPlaceType = E_ConfirmRequestType.ManualPlace;
                                }
                                else
                                {
                                    _ConfirmPlaceType = E_ConfirmRequestType.AutomaticPlace;
                                }
                                // When the connection is opened only to read license data,
                                // configuration is not loaded or written.
                                if (_IsNotOpeningConnectionToReadLicenseData)
                                {
                                    // Settings come first because the later steps depend on them:
                                    // the CTM override, the agitation control word and the pump
                                    // boost time list.
                                    if (_Settings.Load())
                                    {
                                        // With CTM the cup sensor is forced off with a 1 s
                                        // timeout.
                                        if (_IsWorkingWithCTM && _Settings.CupSensorEnabled)
                                        {
                                            // Assigning to _Settings before WriteAll means the
                                            // board receives the overridden values, and
                                            // RefreshStatus, which compares the board's flags with
                                            // _Settings, does not switch the sensor back on.
                                            _Settings.CupSensorEnabled = false;
                                            _Settings.CupTimeOut = 1;
                                        }
                                        if (_Agitation.Load())
                                        {
                                            // Manual commands are cleared and agitation is
                                            // prepared for Standby, so the first write leaves the
                                            // board idle.
                                            _ManualCommands.SetAllDisabled();
                                            _Agitation.SetControlWordFor(E_DispenserMode.Standby);
                                            // Manual commands are written before settings. Every
                                            // write below has to return NoError, or opening fails
                                            // with a warning that names the step.
                                            GARDENIACmdResult cmdResult = _ManualCommands.WriteAll();
                                            if (cmdResult.eResult == E_MessageResult.NoError)
                                            {
                                                cmdResult = _Settings.WriteAll();
                                                if (cmdResult.eResult == E_MessageResult.NoError)
                                                {
                                                    // Standby is set once both write-all steps have
                                                    // succeeded, before calibration and canisters are
                                                    // loaded.
                                                    _Mode = E_DispenserMode.Standby;
                                                    _Calibration = new GARDENIACalibrationDataList(this);
                                                    if (_Calibration.LoadAll())
                                                    {
                                                        // An existing canister list is kept. Autodetect may
                                                        // already have created one to count canisters from
                                                        // file before connecting.
                                                        if (_Canisters == null)
                                                        {
                                                            _Canisters = new CanisterList(this);
                                                        }
                                                        if (_Canisters.InitCanisters())
                                                        {
                                                            // Pump boost times depend on the loaded canisters,
                                                            // so settings are written a second time after they
                                                            // are arranged.
                                                            _Settings.ArrangePumpBoostTimeList();
                                                            cmdResult = _Settings.WriteAll();
                                                            if (cmdResult.eResult == E_MessageResult.NoError)
                                                            {
                                                                // Agitation is written again after the second
                                                                // settings write, closing the bring-up sequence.
                                                                cmdResult = _Agitation.WriteAll();
                                                                if (cmdResult.eResult == E_MessageResult.NoError)
                                                                {
                                                                    returnb = true;
                                                                }
                                                                else
                                                                {
                                                                    _Log.WarnFormat("Write agitation failed (result = {0})", cmdResult.eResult);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                _Log.WarnFormat("Write settings failed (result = {0})", cmdResult.eResult);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            _LoadXMLFailedElementType = E_XMLLoadingElementType.Canisters;
                                                            _Log.Warn("Unable to load canisters data");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        _LoadXMLFailedElementType = E_XMLLoadingElementType.Calibration;
                                                        _Log.Warn("Unable to load calibration data");
                                                    }
                                                }
                                                else
                                                {
                                                    _Log.WarnFormat("Write settings failed (result = {0})", cmdResult.eResult);
                                                }
                                            }
                                            else
                                            {
                                                _Log.WarnFormat("Write manual commands failed (result = {0})", cmdResult.eResult);
                                            }
                                        }
                                        else
                                        {
                                            _LoadXMLFailedElementType = E_XMLLoadingElementType.Agitation;
                                            _Log.Warn("Unable to load agitation");
                                        }
                                    }
                                    else
                                    {
                                        _LoadXMLFailedElementType = E_XMLLoadingElementType.Settings;
                                        _Log.Warn("Unable to load settings");
                                    }
                                }
                                else
                                {
                                    // License-only opens succeed after the version read, with
                                    // nothing loaded or written and the mode unchanged.
                                    returnb = true;
                                }
                            }
                            else
                            {
                                _Log.WarnFormat("Get version result = {0}", _BoardVersion.eResult);
                                // A failed version read resets the version object so board-type
                                // checks do not use a partial result.
                                _BoardVersion = new GARDENIAGetVersionResult();
                            }
                        }
                        // Also reached when FindRightBoardIndexOrder fails, with returnb still
                        // false, so the connection is closed.
                        if (returnb)
                        {
                            // The first port becomes ComPortNumber. OpenConnectionWithAutodetect
                            // starts from this value next time.
                            _ComPortNumber = pPortNumbers[0];
                            _Log.InfoFormat("Open connection properly done (Demo = {0})", pDemoMode);
                            return true;
                        }
                        else
                        {
                            _Log.WarnFormat("Open connection failed (Demo = {0})", pDemoMode);
                            try
                            {
                                // On failure only the board driver is closed. The scale and the
                                // cached configuration objects are left as they are.
                                _Drv.CloseConnection();
                            }
                            catch (Exception ex)
                            {
                                _Log.Error("Runtime error", ex);
                            }
                            return false;
                        }
                    }
                    else
                    {
                        // Demo mode always returns true and ends in Standby, even when loading
                        // fails. The failure is only logged and recorded.
                        returnb = true;
                        // Demo mode loads the same files in the same order but writes nothing to a
                        // board. Each step runs only when the one before it loaded.
                        if (!_Settings.Load())
                        {
                            _LoadXMLFailedElementType = E_XMLLoadingElementType.Settings;
                            _Log.Warn("Unable to load settings");
                        }
                        else
                        {
                            if (!_Agitation.Load())
                            {
                                _LoadXMLFailedElementType = E_XMLLoadingElementType.Agitation;
                                _Log.Warn("Unable to load agitation");
                            }
                            else
                            {
                                _Calibration = new GARDENIACalibrationDataList(this);
                                if (!_Calibration.LoadAll())
                                {
                                    _LoadXMLFailedElementType = E_XMLLoadingElementType.Calibration;
                                    _Log.Warn("Unable to load calibration data");
                                }
                                else
                                {
                                    if (_Canisters == null)
                                    {
                                        _Canisters = new CanisterList(this);
                                    }
                                    if (!_Canisters.InitCanisters())
                                    {
                                        _LoadXMLFailedElementType = E_XMLLoadingElementType.Canisters;
                                        _Log.Warn("Unable to load canisters data");
                                    }
                                }
                                // The pump boost list is arranged whenever agitation loaded, even
                                // if calibration or canister loading failed.
                                _Settings.ArrangePumpBoostTimeList();
                            }

                        }
                        _ComPortNumber = pPortNumbers[0];
                        // A fresh version object makes the board-type checks see default values.
                        // IsGravimetricSupported and IsElevatorEncoderSupported return true in
                        // demo before they look at it.
                        _BoardVersion = new GARDENIAGetVersionResult();
                        _Mode = E_DispenserMode.Standby;
                        _Log.Info("Open connection properly done (Demo = True)");
                        // Canister alarm state is evaluated at once, because no status poll from a
                        // real board will trigger it.
                        _AlarmManager.ManageCanisterStatus(this);
                        return returnb;
                    }
                }
                else
                {
                    _Log.WarnFormat("Open connection failed (Demo = {0})", pDemoMode);
                    // A failed port open leaves the dispenser in Unknown mode, so RefreshStatus
                    // and DispenseFormula refuse to act.
                    _Mode = E_DispenserMode.Unknown;
                    return false;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Exceptions anywhere in the sequence are logged and turned into false. This path
                // does not close the driver.
                return false;
            }
        }

        /// <summary>
        /// Apre la connessione con il dispenser.
        /// </summary>
        /// <param name="pDemoMode">True in caso di demo mode.</param>
        /// <returns>Restituisce true se la porta è stata correttamente aperta.</returns>
        public bool OpenConnectionWithAutodetect(bool pDemoMode, int pNumberOfCanister)
        {
            try
            {
                // Starts from the current ComPortNumber, which holds the saved default or the last
                // port that opened.
                List<int> portList = new List<int>(new int[] { ComPortNumber });

                // More than 16 canisters means a two-board dispenser, so the saved second port is
                // added and both boards are opened together.
                if (pNumberOfCanister > 16)
                {
                    portList.Add(Properties.Settings.Default.DefaultComPort2); //Adding default port 2 to see if it is a simultaneous
                }
                // Tries the given ports and then scans the others. Only after success are the
                // ports actually used compared with the ones requested.
                bool returnb = OpenConnectionWithAutodetect(portList, pDemoMode);
                // SPDrv[0] is the primary board after FindRightBoardIndexOrder. If autodetect
                // ended on a different port, it is saved as the default so the next start tries it
                // first.
                if (returnb && portList[0] != _Drv.SPDrv[0].PortNumber)
                {
                    Properties.Settings.Default.DefaultComPort = _Drv.SPDrv[0].PortNumber;
                    Properties.Settings.Default.Save();
                }
                // The second port is saved only for a two-port request, and only when it changed.
                if (returnb && portList.Count > 1 && portList[1] != _Drv.SPDrv[1].PortNumber)
                {
                    Properties.Settings.Default.DefaultComPort2 = _Drv.SPDrv[1].PortNumber;
                    Properties.Settings.Default.Save();
                }
                return returnb;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw ex;
            }
        }

        public override bool OpenConnectionWithAutodetect(bool pDemoMode)
        {
            try
            {
                // The canister list is created before connecting so the canister count can be read
                // from file and used to choose between one and two ports.
                if (_Canisters == null)
                {
                    _Canisters = new CanisterList(this);
                }
                int numberOfCanisters = _Canisters.GetNumberOfCanistersFromFile();
                return OpenConnectionWithAutodetect(pDemoMode, numberOfCanisters);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw ex;
            }
        }

        public override bool OpenConnectionWithAutodetect(int pPortNumber, bool pDemoMode)
        {
            // Wraps the single port in a list and uses the list overload.
            return OpenConnectionWithAutodetect(new List<int>(new int[] { pPortNumber }), pDemoMode);
        }

        /// <summary>
        /// Tries the given ports first and then scans the available ones. For a single port, each
        /// other port is tried alone. For two ports, every pair of available ports that is not
        /// exactly the requested pair is tried. Pairs are formed only within negative numbers or
        /// within positive numbers. Positive pairs are skipped when the connection is opened for
        /// license data.
        /// </summary>
        public bool OpenConnectionWithAutodetect(List<int> pPortNumbers, bool pDemoMode)
        {
            bool returnb = false;
            try
            {
                try
                {
                    // The requested ports are tried first. Any exception is swallowed and treated
                    // as a failed attempt.
                    returnb = OpenConnection(pPortNumbers, pDemoMode);
                }
                catch
                {
                }
                if (!returnb)
                {
                    // This inner check repeats the outer one and is always true here.
                    if (!returnb)
                    {
                        // Lists the ports available for the scan. The boolean argument is passed
                        // to the driver as it stands.
                        int[] portNumbers = _Drv.GetAvailablePortNumbers(true);
                        // One requested port means a single-board dispenser, so every other
                        // available port is tried alone, in list order, until one opens.
                        if (pPortNumbers.Count == 1)
                        {
                            for (int i = 0; i < portNumbers.Length && !returnb; i++)
                            {
                                try
                                {
                                    int port = portNumbers[i];
                                    // The requested port is skipped because it already failed
                                    // above.
                                    if (port != pPortNumbers[0])
                                    {
                                        try
                                        {
                                            returnb = OpenConnection(port, pDemoMode);
                                        }
                                        catch (Exception ex)
                                        {
                                            _Log.Error("Runtime error", ex);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _Log.Error("Runtime error", ex);
                                }
                            }
                        }
                        else
                        {
                            // Ports are split by sign. A port numbered 0 goes into neither list
                            // and is never tried here.
                            List<int> negativePorts = new List<int>();
                            List<int> positivePorts = new List<int>();
                            for (int i = 0; i < portNumbers.Length; i++)
                            {
                                if (portNumbers[i] < 0)
                                {
                                    negativePorts.Add(portNumbers[i]);
                                }
                                if (portNumbers[i] > 0)
                                {
                                    positivePorts.Add(portNumbers[i]);
                                }
                            }
                            List<List<int>> portToTry = new List<List<int>>();
                            // An empty request list also reaches this branch, and the index
                            // lookups on it throw, so the outer catch returns false. With three or
                            // more requested ports, only the first two are compared.
                            if (negativePorts.Count >= 2)
                            {
                                for (int i = 0; i < negativePorts.Count - 1; i++)
                                {
                                    for (int j = i + 1; j < negativePorts.Count; j++)
                                    {
                                        bool ok = false;
                                        // A pair is kept unless both of its ports are among the
                                        // requested ones, because that combination already failed
                                        // above. For example, requested {3,4}: {3,5} is tried,
                                        // {4,3} is not.
                                        if (negativePorts[i] != pPortNumbers[0] && negativePorts[i] != pPortNumbers[1])
                                        {
                                            ok = true;
                                        }
                                        else if (negativePorts[j] != pPortNumbers[0] && negativePorts[j] != pPortNumbers[1])
                                        {
                                            ok = true;
                                        }
                                        if (ok)
                                        {
                                            portToTry.Add(new List<int>(new int[] { negativePorts[i], negativePorts[j] }));
                                        }
                                    }
                                }
                            }
                            // Pairs of positive ports are built only for full opens. A
                            // license-only open tries negative pairs alone.
                            if (_IsNotOpeningConnectionToReadLicenseData && positivePorts.Count  >= 2)
                            {
                                for (int i = 0; i < positivePorts.Count - 1; i++)
                                {
                                    for (int j = i + 1; j < positivePorts.Count; j++)
                                    {
                                        bool ok = false;
                                        if (positivePorts[i] != pPortNumbers[0] && positivePorts[i] != pPortNumbers[1])
                                        {
                                            ok = true;
                                        }
                                        else if (positivePorts[j] != pPortNumbers[0] && positivePorts[j] != pPortNumbers[1])
                                        {
                                            ok = true;
                                        }
                                        if (ok)
                                        {
                                            portToTry.Add(new List<int>(new int[] { positivePorts[i], positivePorts[j] }));
                                        }
                                    }
                                }
                            }
                            // Pairs are tried in build order, negative pairs first, and the loop
                            // stops at the first pair that opens fully.
                            for (int i = 0; i < portToTry.Count && !returnb; i++)
                            {
                                try
                                {
                                    List<int> port = portToTry[i];
                                    try
                                    {
                                        returnb = OpenConnection(port, pDemoMode);
                                    }
                                    catch (Exception ex)
                                    {
                                        _Log.Error("Runtime error", ex);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _Log.Error("Runtime error", ex);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                returnb = false;
            }
            return returnb;
        }

        /// <summary>
        /// Polls the board status and keeps the board in line with local settings. It returns false
        /// in Unknown mode or on a communication error.
        /// </summary>
        public override bool RefreshStatus()
        {
            try
            {
                bool returnb = false;
                // In Unknown mode nothing is polled and the result is false, so loops that poll
                // through this method end at once.
                if (_Mode != E_DispenserMode.Unknown)
                {
                    _Status = _Drv.GetStatus();
                    // The base class sees the same status object, so its own status consumers stay
                    // consistent with this class.
                    base._Status = _Status;
                    returnb = (_Status.eResult == E_MessageResult.NoError);
                    // When the board asks for initialization, or its can or cup sensor enable
                    // flags differ from settings, everything is rewritten (settings, agitation,
                    // and manual commands in active modes) and the status is re-read. Each such
                    // event increments _BoardInitializationCounter.
                    if (_Status.GetStatusWordFlag(E_GARDENIAStatusWordFlags.InitializzationNeeded) || _Status.GetStatusWordFlag(E_GARDENIAStatusWordFlags.CanSensorEnabled) != _Settings.CanSensorEnabled || _Status.GetStatusWordFlag(E_GARDENIAStatusWordFlags.CupSensorEnabled) != _Settings.CupSensorEnabled)
                    {
                        // Counts how often the board had to be reconfigured during the session.
                        _BoardInitializationCounter++;
                        _Settings.WriteAll();
                        // A 250 ms pause separates the settings write from the agitation write.
                        Thread.Sleep(250);
                        _Agitation.WriteAll();
                        if (_Mode == E_DispenserMode.Agitation)
                        {
                            // In Agitation mode, manual commands are cleared before being
                            // rewritten. In Dispensing mode they are rewritten as they stand, so a
                            // latched cup open or elevator command is sent again.
                            _ManualCommands.SetAllDisabled();
                        }
                        if (_Mode == E_DispenserMode.Agitation || _Mode == E_DispenserMode.Dispensing)
                        {
                            _ManualCommands.WriteAll();
                        }
                        // The status is read again after reconfiguring, so the flags checked below
                        // reflect the rewritten board and not the state that triggered the
                        // rewrite.
                        _Status = _Drv.GetStatus();
                        base._Status = _Status;
                        returnb = (_Status.eResult == E_MessageResult.NoError);
                    }
                    // While a volumetric dosing is running, every status poll also refreshes the
                    // live dispensed quantities.
                    if (_Status.StatusEnum == E_GARDENIAStatus.VolumetricDispensing && _ActualFormula != null)
                    {
                        RefreshActualVolumetricQty();
                    }
                    // With the elevator and its encoder enabled, every poll also reads the
                    // position, adding one more board command to each poll.
                    if (_Settings.ElevatorEnabled && _Settings.ElevatorEncoderEnable)
                    {
                        RefreshElevatorPosition();
                    }
                    if (_ManualCommands.ElevatorUpCmd || _ManualCommands.ElevatorDownCmd || _ManualCommands.ElevatorGoToCmd)
                    {
                        // AutoSendCmd is read once so every clear below decides the same way
                        // whether to write the control word itself.
                        bool autosend = _ManualCommands.AutoSendCmd;
                        // Elevator commands are latched until the matching end sensor reports. An
                        // up move also stops once the can sensor sees the can, after
                        // ElevatorCanSensorDelay. A go-to ends when neither moving flag is set.
                        if (_ManualCommands.ElevatorDownCmd && _Status.GetStatusWordFlag(E_GARDENIAStatusWordFlags.ElevatorDownSensor))
                        {
                            _ManualCommands.ElevatorDownCmd = false;
                            if (!autosend)
                            {
                                _ManualCommands.WriteSettingsControlWord();
                            }
                        }
                        if (_ManualCommands.ElevatorUpCmd && _Status.GetStatusWordFlag(E_GARDENIAStatusWordFlags.ElevatorUpSensor))
                        {
                            _ManualCommands.ElevatorUpCmd = false;
                            if (!autosend)
                            {
                                _ManualCommands.WriteSettingsControlWord();
                            }
                        }
                        if (_Settings.CanSensorEnabled && _ManualCommands.ElevatorUpCmd && _Status.CanSensor)
                        {
                            // The sleep delays this poll, and so any wait loop calling it, by
                            // ElevatorCanSensorDelay before the up command is released. This lets
                            // the elevator travel a little past the sensor.
                            Thread.Sleep(_Settings.ElevatorCanSensorDelay);
                            _ManualCommands.ElevatorUpCmd = false;
                            if (!autosend)
                            {
                                _ManualCommands.WriteSettingsControlWord();
                            }
                        }
                        if (_ManualCommands.ElevatorGoToCmd && !_Status.GetStatusWordFlag(E_GARDENIAStatusWordFlags.ElevatorMovingDown) && !_Status.GetStatusWordFlag(E_GARDENIAStatusWordFlags.ElevatorMovingUp))
                        {
                            _ManualCommands.ElevatorGoToCmd = false;
                            if (!autosend)
                            {
                                _ManualCommands.WriteSettingsControlWord();
                            }
                        }
                    }

                    // Runs on every poll outside Unknown mode, even when the read failed, using
                    // whatever alarm flag the status object holds.
                    _AlarmManager.ManageAlarmStatus(_Status.AlarmFlag);
                }
                return returnb;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw ex;
            }

        }

        /// <summary>
        /// Sends an alarm reset when an alarm is present and waits for StandBy. With no alarm it
        /// returns true. Canister status is re-evaluated in both cases.
        /// </summary>
        public override bool RestoreAlarm()
        {
            bool returnb = false;
            string error = "";

            try
            {
                // A failed poll ends the restore at once. The error text is logged and false is
                // returned.
                if (RefreshStatus())
                {
                    // Listeners get the fresh status before the reset is attempted.
                    OnStatusRefreshed();
                    // The stop flag is cleared before the reset.
                    _Settings.DispenserInStop = false;
                    if (IsInAlarm(false))
                    {
                        // The reset request goes to the board as a flag in the settings control
                        // word.
                        _Settings.AlarmReset = true;
                        if (_Settings.WriteSettingsControlWord().eResult == E_MessageResult.NoError)
                        {
                            // Success means the board returned to StandBy. A board that goes back
                            // to Alarm makes WaitForStandBy return false.
                            returnb = WaitForStandBy();
                            if (!returnb)
                            {
                                error = "Wait for standby failed";
                            }
                        }
                        else
                        {
                            error = "Writing _Settings.AlarmReset = true failed";
                        }
                    }
                    else
                    {
                        returnb = true;
                    }
                    // Canister alarms are re-evaluated after a reset and also when there was no
                    // alarm to clear.
                    _AlarmManager.ManageCanisterStatus(this);
                }
                else
                {
                    error = "Refresh status failed";
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                returnb = false;
            }
            try
            {
                // Logging runs in its own try so a logging failure cannot change the result.
                if (returnb)
                {
                    _Log.Info("Restore alarms properly done");
                }
                else
                {
                    _Log.WarnFormat("Restore alarms failed (Error = {0})", error);
                }
            }
            catch
            {
            }
            return returnb;
        }

        /// <summary>
        /// Metodo che attende che il dispenser sia in standBy.
        /// </summary>
        /// <returns>Restituisce true se è andato in standby.</returns>
        public override bool WaitForStandBy()
        {
            try
            {
                bool returnb = false;
                // There is no timeout. The loop ends only when the board reports StandBy, reports
                // Alarm, or a poll fails.
                bool tryagain = true;
                bool forceby = true;
                DateTime lastUpdStatePage = DateTime.Now;
                tryagain = true;
                while (tryagain)
                {
                    // The first poll comes after 15 ms. Later polls wait 100 ms plus half of
                    // _RefreshStatusInterval: with an interval of 500 ms that is 350 ms between
                    // polls, plus the time of the poll itself.
                    if (!forceby)
                    {
                        Thread.Sleep(100);
                    }
                    else
                    {
                        Thread.Sleep(15);
                    }
                    if (RefreshStatus())
                    {
                        // OnStatusRefreshed is raised on the first poll and then at most once per
                        // _RefreshStatusInterval.
                        if ((_RefreshStatusInterval > 0 && lastUpdStatePage.AddMilliseconds(_RefreshStatusInterval) < DateTime.Now) || forceby)
                        {
                            OnStatusRefreshed();
                            lastUpdStatePage = DateTime.Now;
                        }
                        if (_Status.StatusEnum == E_GARDENIAStatus.StandBy)
                        {
                            tryagain = false;
                            returnb = true;
                        }
                        // Alarm stops the wait with false, so callers treat it as a failed
                        // dispense or move.
                        if (_Status.StatusEnum == E_GARDENIAStatus.Alarm)
                        {
                            tryagain = false;
                        }
                    }
                    else
                    {
                        tryagain = false;
                    }
                    forceby = false;
                    if (tryagain)
                    {

                        // Processes pending window messages so the UI keeps responding during long
                        // waits. Code triggered by those messages runs inside this wait, between
                        // two polls.
                        Application.DoEvents();
                        Thread.Sleep(_RefreshStatusInterval / 2);
                    }
                }
                return returnb;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw ex;
            }
        }

        #region SettingPage Method API

        /// <summary>
        /// After a control-and-dispense cycle the elevator is lowered, unless it is already at the
        /// bottom. In between-cans mode it only moves under the can sensor while single-can pails
        /// remain.
        /// </summary>
        protected override void OnControlAndDispenseFormulaTerminated(ControlAndDispenseFormulaEventArgs e)
        {
            try
            {
                base.OnControlAndDispenseFormulaTerminated(e);
                // The down-sensor check uses the cached status from the last poll. If the elevator
                // is already at the bottom, nothing moves.
                if (_Settings.ElevatorEnabled && !_Status.GetStatusWordFlag(E_GARDENIAStatusWordFlags.ElevatorDownSensor))
                {
                    switch (_Settings.ElevatorMovementMode)
                    {
                        case E_ElevatorMovementMode.Disabled:
                            break;
                        case E_ElevatorMovementMode.UpDownContinuoslyMoving:
                            MoveElevator(E_SMSPLiftArg.MoveDown, true);
                            break;
                        case E_ElevatorMovementMode.UpDownBetwenCans:
                            // Ordinary formulas count as finished. A single-can formula is
                            // finished only once its current pail has reached the total pail
                            // count.
                            bool allproduct = true;
                            if (e.CDFormula != null && e.CDFormula.SingleCanDispensing)
                            {
                                allproduct = e.CDFormula.CurrentPail >= e.CDFormula.TotalPails;
                            }
                            // After the last pail the elevator goes fully down. Between pails it
                            // stops under the can sensor, ready for the next can.
                            if (allproduct)
                            {
                                MoveElevator(E_SMSPLiftArg.MoveDown, true);
                            }
                            else
                            {
                                MoveElevatorUnderCanSensor(true);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// At the end of each can the elevator moves by mode. The last pail or a failure lowers it
        /// fully. The cup is closed when it is opened on every dispense.
        /// </summary>
        protected override void OnStartingTerminatedDispensing(StartingTerminatedDispensingEventArgs e)
        {
            try
            {
                // Ho concluso una dispensazione
                base.OnStartingTerminatedDispensing(e);
                // Only the end of a can moves the elevator or closes the cup. Other operations
                // pass straight through to the base class.
                if (e.Operation == E_StartingTerminatedDispensing.TerminatingCurrentCan)
                {
                    if (_Settings.ElevatorEnabled)
                    {
                        switch (_Settings.ElevatorMovementMode)
                        {
                            case E_ElevatorMovementMode.Disabled:
                                break;
                            case E_ElevatorMovementMode.UpDownContinuoslyMoving:
                                MoveElevator(E_SMSPLiftArg.MoveDown, true);
                                break;
                            case E_ElevatorMovementMode.UpDownBetwenCans:
                                // Both the last pail and a failed dispense lower the elevator
                                // completely, so a failure does not leave the can raised.
                                if (e.PailN >= e.TotalPails || !e.Successful)
                                {
                                    MoveElevator(E_SMSPLiftArg.MoveDown, true);
                                }
                                else
                                {
                                    MoveElevatorUnderCanSensor(true);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    if (_Settings.CupSensorEnabled && _Settings.OpenCloseCapEveryDispense)
                    {
                        // Clears the cup open command latched by IsReadyToDispense. The control
                        // word is written here only when AutoSendCmd is off.
                        _ManualCommands.CupOpenCmd = false;
                        if (!_ManualCommands.AutoSendCmd)
                        {
                            _ManualCommands.WriteSettingsControlWord();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown without logging.
                throw ex;
            }
        }

        /// <summary>
        /// A confirmed placement raises the elevator, unless can-height management handles
        /// positioning. With CTM every confirmation is forced to true, except during purging.
        /// </summary>
        protected override void OnConfirmRequest(ConfirmRequestEventArgs e)
        {
            try
            {
                base.OnConfirmRequest(e);
                switch (e.ConfirmRequestType)
                {
                    case E_ConfirmRequestType.AutomaticPlace:
                    case E_ConfirmRequestType.ManualPlace:
                        // Only confirmed placements raise the elevator. A refused confirmation
                        // leaves it where it is.
                        if (e.ConfirmResult && _Settings.ElevatorEnabled)
                        {
                            if (_CanHeightManagementSettings == null || !_CanHeightManagementSettings.Enabled)
                            {
                                // Waits for the move to finish. The extra 250 ms runs only after a
                                // successful move.
                                if (MoveElevator(E_SMSPLiftArg.MoveUp, true))
                                {
                                    Thread.Sleep(250);
                                }
                            }
                        }
                        break;
                }
                if (_IsWorkingWithCTM && !_IsPurging)
                {
                    e.ConfirmResult = true;
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown without logging.
                throw ex;
            }
        }

        /// <summary>
        /// For Combined formulas, looks for a stored combined dose matching this colorant and
        /// quantity whose canisters are all available and can supply their ml. When found, it
        /// copies that circuit and canister split into the formula so the stored steps can be
        /// reused.
        /// </summary>
        public override bool DispenserMultiCanisterCustomOptimization(VDispenser pDrv, DispensingFormula pFormula, int pIndex, ref int pFavoriteCircuit, List<int> pAvailableCanisters)
        {
            bool returnb = false;
            try
            {
                // The stored combined doses are read from the dispenser passed in, not from this
                // instance. Any other driver type returns false at once.
                if (pDrv is GARDENIADispenser)
                {
                    GARDENIADispenser gardeniaDrv = (GARDENIADispenser)pDrv;
                    if (pFormula.DispensingType == E_DispensingType.Combined)
                    {
                        try
                        {
                            // The lookup matches colorant code, requested ml and requested grams,
                            // and returns positions in the combined list.
                            List<int> found = gardeniaDrv.CombinedOk.FindDispensedQuantity(pFormula[pIndex].ColorantCode, pFormula[pIndex].ReqMl, pFormula[pIndex].ReqG);
                            // Candidates are checked in the order returned, and the first usable
                            // one wins.
                            for (int i = 0; i < found.Count && !returnb; i++)
                            {
                                bool available = false;
                                PCPCombinedDispenseData combined = gardeniaDrv.CombinedOk[found[i]];
                                // Availability starts false and can only become true for a
                                // multi-canister entry, so single-canister entries are never
                                // reused here.
                                if (combined.FormulaComp.IsMultiCanister)
                                {
                                    available = true;
                                    // Every canister in the stored split must match one of the
                                    // available canisters by circuit, and that canister must be
                                    // able to supply the stored DispMl. One missing canister
                                    // rejects the whole entry.
                                    for (int j = 0; j < combined.FormulaComp.CanisterList.Count && available; j++)
                                    {
                                        available = false;
                                        for (int k = 0; k < pAvailableCanisters.Count && !available; k++)
                                        {
                                            if (combined.FormulaComp.CanisterList[j].Circuit == pDrv.Canisters[pAvailableCanisters[k]].Circuit && pDrv.Canisters[pAvailableCanisters[k]].LocalData.CanDispense(combined.FormulaComp.CanisterList[j].DispMl))
                                            {
                                                available = true;
                                            }
                                        }
                                    }
                                }
                                if (available)
                                {
                                    // The main circuit is passed back through pFavoriteCircuit and
                                    // written to the component, so the caller dispenses on the
                                    // same circuit the stored dose used.
                                    pFavoriteCircuit = combined.FormulaComp.Circuit;
                                    pFormula[pIndex].Circuit = combined.FormulaComp.Circuit;
                                    if (pFormula[pIndex].CanisterList == null)
                                    {
                                        pFormula[pIndex].CanisterList = new DispensingCanisterList();
                                    }
                                    pFormula[pIndex].CanisterList.Clear();
                                    for (int j = 0; j < combined.FormulaComp.CanisterList.Count; j++)
                                    {
                                        DispensingCanister cani = combined.FormulaComp.CanisterList[j];
                                        // The canister list is rebuilt with each stored circuit
                                        // and its requested ml, replacing any split the caller had
                                        // already made.
                                        pFormula[pIndex].CanisterList.Add(new DispensingCanister(pFormula[pIndex].CanisterList, cani.Circuit, cani.ReqMl));
                                    }
                                    returnb = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An error while matching is logged and reported as no optimization,
                            // so the caller falls back to its own split.
                            _Log.Error("Runtime error", ex);
                            returnb = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                returnb = false;
            }
            return returnb;
        }

        /// <summary>
        /// The can sensor setting is written straight to the board and the status re-read after 10
        /// ms. Errors are ignored.
        /// </summary>
        protected override void TemporaryCanSensorEnableSet(bool pEnable)
        {
            try
            {
                // The value is stored in _Settings, not only on the board. RefreshStatus compares
                // the board's can sensor flag with _Settings and rewrites everything when they
                // differ, so storing it here keeps that check from undoing the change.
                _Settings.CanSensorEnabled = pEnable;
                _Settings.WriteSettingsControlWord();
                Thread.Sleep(10);
                // A throw from the write or the refresh is swallowed by the empty catch below.
                RefreshStatus();
            }
            catch
            {
            }
        }

        #endregion

        #region Public Property

        public GARDENIAPurgeSettingsList PurgeSettings
        {
            get
            {
                // Casts the base field. Assigning any other purge settings type through the base
                // class makes this getter throw.
                return (GARDENIAPurgeSettingsList)_PurgeSettings;
            }

            set
            {
                _PurgeSettings = value;
            }
        }

        public GARDENIACalibrationDataList Calibration
        {
            get
            {
                // Casts the base field, like PurgeSettings. The setter stores the value without
                // any check.
                return (GARDENIACalibrationDataList)_Calibration;
            }

            set
            {
                _Calibration = value;
            }
        }

        /// <summary>
        /// Sends the abort and clears any latched elevator commands. _AbortSent is set first so the
        /// dispense loops treat the stop as an abort.
        /// </summary>
        public override bool Abort()
        {
            try
            {
                // Setting the flag first means a dispense loop that wakes after the abort command
                // already sees it.
                _AbortSent = true;
                // The start commands object is built without a board index and sends the abort
                // through AbortDispense.
                GARDENIAStartDispensingCommands sdc = new GARDENIAStartDispensingCommands(this);
                GARDENIACmdResult r = sdc.AbortDispense();
                // Latched elevator commands are cleared, or the next poll would keep the elevator
                // moving after the abort.
                if (_ManualCommands.ElevatorUpCmd || _ManualCommands.ElevatorDownCmd || _ManualCommands.ElevatorGoToCmd)
                {
                    _ManualCommands.ElevatorDownCmd = false;
                    _ManualCommands.ElevatorUpCmd = false;
                    _ManualCommands.ElevatorGoToCmd = false;
                    _ManualCommands.WriteSettingsControlWord();
                }
                // Only the abort command's result is returned. The elevator control word write is
                // not checked.
                return r.eResult == E_MessageResult.NoError;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                return false;
            }
        }

        public GARDENIAAgitation Agitation
        {
            get
            {
                return _Agitation;
            }

            set
            {
                _Agitation = value;
            }
        }

        public GARDENIACmdResult ResetFreeRunningCounter()
        {
            GARDENIACmdResult returnCmd = default(GARDENIACmdResult);
            try
            {
                // Passes straight through to the board driver. Exceptions are rethrown.
                returnCmd = _Drv.ResetFreeRunningCounter();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnCmd;
        }

        public GARDENIAGetStatusResult Status
        {
            get
            {
                return _Status;
            }

            // Replacing the cached status affects every decision that reads _Status until the next
            // RefreshStatus.
            set
            {
                _Status = value;
            }
        }

        public GARDENIAGetFreeRunningCounterResult GetFreeRunningCounter()
        {
            GARDENIAGetFreeRunningCounterResult returnCmd = default(GARDENIAGetFreeRunningCounterResult);
            try
            {
                // Reads the counter of board index 0 only.
                returnCmd = _Drv.GetFreeRunningCounter(0);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnCmd;
        }

        public GARDENIAGetVersionResult BoardVersion
        {
            get
            {
                return _BoardVersion;
            }

            set
            {
                // Replacing the version changes the board-type decisions made after it.
                _BoardVersion = value;
            }
        }



        public GARDENIASettings Settings
        {
            get
            {
                return _Settings;
            }

            set
            {
                // The settings object is used everywhere without a null check, so assigning null
                // here makes most methods throw.
                _Settings = value;
            }
        }

        public GARDENIAManualCommands ManualCommands
        {
            get
            {
                return _ManualCommands;
            }

            set
            {
                _ManualCommands = value;
            }
        }

        /// <summary>
        /// Gravimetric support depends on board type and version. Demo mode always reports support,
        /// and a disconnected driver never does.
        /// </summary>
        public bool IsGravimetricSupported
        {
            get
            {
                try
                {
                    bool returnb = false;
                    // A closed driver reports no support, whatever board was connected before.
                    if (_Drv.IsConnected)
                    {
                        if (_Drv.DemoMode)
                        {
                            returnb = true;
                        }
                        else
                        {
                            switch (_BoardVersion.BoardType)
                            {
                                // These board types never use firmware gravimetric dosing.
                                // GravimetricDispense then falls back to volumetric dosing with
                                // weight control.
                                case E_TelrevexGardeniaBoardType.SMSW01_2:
                                    returnb = false;
                                    break;
                                case E_TelrevexGardeniaBoardType.SMSW03:
                                    returnb = false;
                                    break;
                                case E_TelrevexGardeniaBoardType.MSM01:
                                    returnb = false;
                                    break;

                                case E_TelrevexGardeniaBoardType.TELREVEX_ARC1216V:
                                    // ARC1216V needs firmware 2.0 or later. EUR16V needs a
                                    // hardware version above 10.0.
                                    returnb = _BoardVersion.GetVersion() >= 2.0;
                                    break;

                                case E_TelrevexGardeniaBoardType.TELREVEX_EUR16V:
                                    // The EUR16V check uses the hardware version, while the
                                    // ARC1216V check above uses the firmware version.
                                    returnb = (_BoardVersion.GetHardwareVersion()) > 10.0;
                                    break;

                                default:
                                    returnb = false;
                                    break;
                            }
                        }
                    }
                    return returnb;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        public bool IsExtOutputsSupported
        {
            get
            {
                try
                {
                    // External outputs follow exactly the same board and version rules as
                    // gravimetric support.
                    return IsGravimetricSupported;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public bool IsElevatorEncoderSupported
        {
            get
            {
                try
                {
                    bool returnb = false;
                    // The rules follow gravimetric support but read the primary board's versions
                    // instead.
                    if (_Drv.IsConnected)
                    {
                        if (_Drv.DemoMode)
                        {
                            returnb = true;
                        }
                        else
                        {
                            switch (_BoardVersion.BoardType)
                            {
                                case E_TelrevexGardeniaBoardType.SMSW01_2:
                                    returnb = false;
                                    break;
                                case E_TelrevexGardeniaBoardType.SMSW03:
                                    returnb = false;
                                    break;
                                case E_TelrevexGardeniaBoardType.MSM01:
                                    returnb = false;
                                    break;

                                case E_TelrevexGardeniaBoardType.TELREVEX_ARC1216V:
                                    returnb = _BoardVersion.GetPrimaryBoardVersion() >= 2.0;
                                    break;

                                case E_TelrevexGardeniaBoardType.TELREVEX_EUR16V:
                                    // Needs both a primary firmware version of at least 2.0 and a
                                    // primary hardware version of at least 10.001.
                                    returnb = (_BoardVersion.GetPrimaryBoardVersion()) >= 2.0 && (_BoardVersion.GetPrimaryHardwareVersion() >= 10.001);
                                    break;

                                default:
                                    returnb = false;
                                    break;
                            }
                        }
                    }
                    return returnb;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public GARDENIABoardCmdDrv BoardCmdDrv
        {
            get
            {
                return _Drv;
            }

            set
            {
                // Replacing the driver changes the board count used to size dosing slots and the
                // ports used by every command.
                _Drv = value;
            }
        }

        public ZalbeTro.IVSerialScale ScaleDrv
        {
            get
            {
                return _ScaleDrv;
            }

            set
            {
                // Assigning here does not subscribe the weight and status handlers. Only
                // InitializeScale does that.
                _ScaleDrv = value;
            }
        }

        public int KeepCombinedMinutes
        {
            get
            {
                // Passes through to settings. The value is the age limit in minutes used when old
                // combined doses are removed on each mode change.
                return _Settings.KeepCombinedMinutes;
            }

            set
            {
                _Settings.KeepCombinedMinutes = value;
            }
        }

        public PCPCombinedDispenseDataList CombinedOk
        {
            get
            {
                return _CombinedOK;
            }

            set
            {
                _CombinedOK = value;
            }
        }

        /// <summary>
        /// Returns -1 when the encoder is disabled, and 0 in demo mode.
        /// </summary>
        public double ElevatorCurrentPositionMm
        {
            get
            {
                try
                {
                    if (_Settings.ElevatorEncoderEnable)
                    {
                        // Demo mode overwrites the stored position with 0 on every read.
                        if (DemoMode) { _ElevatorCurrentPositionMm = 0; }
                        return _ElevatorCurrentPositionMm;
                    }
                    else
                    {
                        return -1;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            set
            {
                _ElevatorCurrentPositionMm = value;
            }
        }

        public bool IsElevatorCurrentPositionInitializated
        {
            get
            {
                // A position of -1 means unknown.
                return ElevatorCurrentPositionMm >= 0;
            }
        }

        public PCPAlarmManager AlarmManager
        {
            get
            {
                return _AlarmManager;
            }

            set
            {
                _AlarmManager = value;
            }
        }

        public bool IsNotOpeningConnectionToReadLicenseData
        {
            get
            {
                return _IsNotOpeningConnectionToReadLicenseData;
            }

            set
            {
                _IsNotOpeningConnectionToReadLicenseData = value;
            }
        }

        public velveVex.ILog Log
        {
            get
            {
                return _Log;
            }
        }

        public E_XMLLoadingElementType LoadXMLFailedElementType
        {
            get
            {
                return _LoadXMLFailedElementType;
            }
        }

        public bool IsWorkingWithCTM
        {
            get
            {
                return _IsWorkingWithCTM;
            }

            set
            {
                _IsWorkingWithCTM = value;
            }
        }

        public DispensingFormula FromCTMFormula
        {
            get
            {
                return _FromCTMFormula;
            }
        }
        
        public bool IsPurging
        {
            get
            {
                return _IsPurging;
            }
            set
            {
                _IsPurging = value;
            }
        }

        #endregion
        #region Public Methods

        public bool RefreshElevatorPosition()
        {
            bool returnb = false;
            try
            {
                // Reads encoder steps through the BoardCmdDrv property, which is _Drv unless it
                // has been replaced.
                PCPGetCurrentElevatorPositionResult cres = BoardCmdDrv.GetCurrentElevatorPosition();
                if (cres.eResult == E_MessageResult.NoError)
                {
                    // Encoder steps are converted to mm by the settings.
                    _ElevatorCurrentPositionMm = _Settings.ElevatorStepsToMm(cres.Steps);
                    // The cached position changes only on a successful read. A failure keeps the
                    // previous value and returns false.
                    returnb = true;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                returnb = false;
            }
            return returnb;
        }

        public override bool MoveElevator(E_SMSPLiftArg pMovementType)
        {
            try
            {
                // The single-argument overload always waits for the move to finish.
                return MoveElevator(pMovementType, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Up and down are mutually exclusive commands. A disabled elevator counts as success. The
        /// 250 ms pause gives the board time to start moving before StandBy is polled.
        /// </summary>
        public override bool MoveElevator(E_SMSPLiftArg pMovementType, bool pWaitUntilComplete)
        {
            try
            {
                bool returnb = false;
                if (_Settings.ElevatorEnabled)
                {
                    // Other movement types leave both flags as they are, but the control word is
                    // still written.
                    switch (pMovementType)
                    {
                        case E_SMSPLiftArg.MoveDown:
                            _ManualCommands.ElevatorDownCmd = true;
                            _ManualCommands.ElevatorUpCmd = false;
                            break;
                        case E_SMSPLiftArg.MoveUp:
                            _ManualCommands.ElevatorDownCmd = false;
                            _ManualCommands.ElevatorUpCmd = true;
                            break;
                    }

                    // The up and down commands are sent in the settings control word.
                    GARDENIACmdResult r = _ManualCommands.WriteSettingsControlWord();
                    // The 250 ms pause runs even when the write failed.
                    Thread.Sleep(250);
                    if (r.eResult == E_MessageResult.NoError)
                    {
                        if (pWaitUntilComplete)
                        {
                            // While waiting, RefreshStatus clears the latched command when the
                            // matching end sensor or the can sensor reports, and StandBy ends the
                            // wait.
                            returnb = WaitForStandBy();
                        }
                        else
                        {
                            returnb = true;
                        }
                    }
                }
                else
                {
                    // With the elevator disabled, every move reports success without contacting
                    // the board.
                    returnb = true;
                }
                return returnb;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Needs both the elevator and the encoder enabled, otherwise it does nothing and returns
        /// true.
        /// </summary>
        public override bool MoveElevatorAt(double pMm, bool pWaitUntilComplete)
        {
            try
            {
                bool returnb = false;
                if (_Settings.ElevatorEnabled && _Settings.ElevatorEncoderEnable)
                {
                    // The target is written before the go-to flag is raised, so the board has the
                    // position when the command arrives.
                    _ManualCommands.WriteElevatorGoToPositionValue(pMm);
                    // RefreshStatus releases this flag once the board reports neither moving-down
                    // nor moving-up.
                    _ManualCommands.ElevatorGoToCmd = true;
                    if (!_ManualCommands.AutoSendCmd)
                    {
                        _ManualCommands.WriteSettingsControlWord();
                    }
                    Thread.Sleep(250);
                    if (pWaitUntilComplete)
                    {
                        returnb = WaitForStandBy();
                    }
                    else
                    {
                        returnb = true;
                    }
                }
                else
                {
                    returnb = true;
                }
                return returnb;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public GARDENIAGetVolumetricCalibrationResult GetVolumetricCalibration(DispensingFormulaComp pFormulaComp)
        {
            try
            {
                // This overload allows the multi-canister split.
                return GetVolumetricCalibration(pFormulaComp, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public GARDENIAGetVolumetricCalibrationResult GetVolumetricCalibration(DispensingFormulaComp pFormulaComp, bool pAllowMulticanister)
        {
            try
            {
                GARDENIAGetVolumetricCalibrationResult returnCalibration = new GARDENIAGetVolumetricCalibrationResult(pFormulaComp);
                // Without the split, the whole requested ml goes to the component's main circuit.
                if (!pFormulaComp.IsMultiCanister || !pAllowMulticanister)
                {
                    returnCalibration.AddCalibration(GetVolumetricCalibration(pFormulaComp.Circuit, pFormulaComp.ReqMl));
                }
                else
                {
                    // Each canister gets its own calibration for its own share of the requested
                    // ml.
                    for (int i = 0; i < pFormulaComp.CanisterList.Count; i++)
                    {
                        returnCalibration.AddCalibration(GetVolumetricCalibration(pFormulaComp.CanisterList[i].Circuit, pFormulaComp.CanisterList[i].ReqMl));
                    }
                }
                return returnCalibration;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Picks the calibration threshold for the requested ml and converts it to steps. The board
        /// index is derived from the circuit number.
        /// </summary>
        public GARDENIAGetVolumetricCalibrationResult GetVolumetricCalibration(int pCircuit, double pReqMl)
        {
            try
            {
                GARDENIAGetVolumetricCalibrationResult returnCalibration = new GARDENIAGetVolumetricCalibrationResult(pCircuit, pReqMl);
                // The threshold band for the requested ml is taken from the circuit's calibration.
                // A circuit without calibration throws here, and the exception is rethrown to the
                // caller.
                GARDENIAVolumetricThresholdData thresholdData = (GARDENIAVolumetricThresholdData)_Calibration.GetItemFromCircuit(pCircuit).VolumetricThresholds.GetThresholdFromML(pReqMl);
                // The steps come from the threshold for this ml. The board index comes from the
                // circuit number, so the dosing goes to the board that owns the pump.
                returnCalibration.AddCalibration(thresholdData, thresholdData.CalculateSteps(pReqMl), new GARDENIABoardIndexCircuits(pCircuit).BoardIndex);
                return returnCalibration;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public PCPGetGravimetricCalibrationResult GetGravimetricCalibration(DispensingFormulaComp pFormulaComp)
        {
            try
            {
                PCPGetGravimetricCalibrationResult returnCalibration = new PCPGetGravimetricCalibrationResult(pFormulaComp);
                // The gravimetric data is computed from this dispenser's calibration and settings.
                returnCalibration.CalculateData(this);
                return returnCalibration;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Restituisce true se c'è un firmware da aggiornare
        /// </summary>
        /// <param name="pHexPath">Path dove si trovano i file .hex del firmware</param>
        /// <returns>True se necessaria l'operazione di update</returns>
        public CheckForTELREVEXUpdateFirmwareResult CheckForFirmwareUpdate(string pHexPath)
        {
            CheckForTELREVEXUpdateFirmwareResult returnsr = new CheckForTELREVEXUpdateFirmwareResult();
            try
            {

                // With an empty path, in Unknown mode or in demo mode, the default result is
                // returned without checking anything.
                if (pHexPath != "" && Mode != E_DispenserMode.Unknown && !_Drv.DemoMode)
                {
                    if (_BoardVersion.HasChilds)
                    {
                        if (_BoardVersion.Boards.Count > 1)
                        {
                            returnsr.Boards = new List<CheckForTELREVEXUpdateFirmwareResult>();
                            returnsr.CurrentVersion = _BoardVersion;
                            returnsr.Result = E_CheckForUpdateFirmwareResult.CurrentVersionOk;
                            for (int i = 0; i < _BoardVersion.Boards.Count; i++)
                            {
                                returnsr.Boards.Add(CheckForFirmwareUpdate(pHexPath, i));
                                // The overall result is the lowest enum value among the boards and
                                // CurrentVersionOk, so the order of E_CheckForUpdateFirmwareResult
                                // decides which board result wins.
                                if (returnsr.Boards[i].Result < returnsr.Result)
                                {
                                    returnsr.Result = returnsr.Boards[i].Result;
                                }
                            }
                        }
                        else
                        {
                            // A version with a single child board is checked at index 0, and its
                            // result is returned directly.
                            returnsr = CheckForFirmwareUpdate(pHexPath, 0);
                        }
                    }
                    else
                    {
                        // Index -1 checks the top-level version object itself.
                        returnsr = CheckForFirmwareUpdate(pHexPath, -1);
                    }

                }
            }
            catch
            {
                returnsr.Result = E_CheckForUpdateFirmwareResult.CheckFailed;
            }
            return returnsr;
        }

        /// <summary>
        /// Checks one board (-1 means the single top-level board). Only boards on the TELREVEX_MPUSB
        /// link are checked. The file family is chosen by hardware version: 1 to 9 sequential, 10
        /// to 18 simultaneous.
        /// </summary>
        private CheckForTELREVEXUpdateFirmwareResult CheckForFirmwareUpdate(string pHexPath, int pBoardIndex)
        {
            CheckForTELREVEXUpdateFirmwareResult returnsr = new CheckForTELREVEXUpdateFirmwareResult();
            try
            {
                if (pHexPath != "" && Mode != E_DispenserMode.Unknown && !_Drv.DemoMode)
                {
                    GARDENIAGetVersionResult ver = null;
                    // A negative index selects the top-level version. Any other index selects that
                    // child board.
                    if (pBoardIndex < 0)
                    {
                        ver = _BoardVersion;
                    }
                    else
                    {
                        ver = _BoardVersion.Boards[pBoardIndex];
                    }
                    // Boards that failed their version read, or use another link type, keep the
                    // default result and are not checked.
                    if (ver.eResult == E_MessageResult.NoError && ver.CommunicationType == E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB)
                    {
                        returnsr.CurrentVersion = ver;
                        string highestVersionFile = "";
                        // The best version starts at 0, so any compatible file with a positive
                        // version replaces it.
                        double highestVersion = 0;
                        string[] files = null;
                        // Hardware numbers outside 1 to 18 match no file family. files stays null
                        // and the result stays at its default.
                        if (ver.HardwareVersionNumber >=1 &&  ver.HardwareVersionNumber <10)
                        {
                            files = System.IO.Directory.GetFiles(pHexPath, "sequential V*.hex");
                        }
                        else if (ver.HardwareVersionNumber >= 10 && ver.HardwareVersionNumber < 19)
                        {
                            files = System.IO.Directory.GetFiles(pHexPath, "simultaneous V*.hex");
                        }
                        if (files != null && files.Length > 0)
                        {
                            for (int i = 0; i < files.Length; i++)
                            {
                                System.IO.FileInfo fi = new System.IO.FileInfo(files[i]);
                                // Both searches ignore case, so "v" and ".HEX" are found as well.
                                int start = fi.Name.IndexOf(" V", StringComparison.OrdinalIgnoreCase);
                                int end = fi.Name.IndexOf(".hex", StringComparison.OrdinalIgnoreCase);
                                // A copy of the current culture's number format with "." as the
                                // decimal separator makes the parse work on systems that use a
                                // comma.
                                System.Globalization.NumberFormatInfo ic = (System.Globalization.NumberFormatInfo)System.Globalization.NumberFormatInfo.CurrentInfo.Clone();
                                ic.NumberDecimalSeparator = ".";
                                if (start >= 0 && end > start)
                                {
                                    // The minor part is padded to 3 digits so versions compare as
                                    // numbers. For example, "V2.5" becomes 2.005 and "V2.10"
                                    // becomes 2.010, so 2.10 ranks above 2.5. A name without a dot
                                    // after " V" makes IndexOf return -1 and throws, and the outer
                                    // catch reports CheckFailed.
                                    string s = fi.Name.Substring(start + 2, end - (start + 2));
                                    int index = s.IndexOf(".");
                                    s = s.Substring(0, index) + "." + s.Substring(index + 1, s.Length - (index + 1)).PadLeft(3, '0');
                                    index = s.IndexOf(".");
                                    // After padding, at least one digit must come before the dot
                                    // and one after it.
                                    if (index >= 1 && index < s.Length - 1)
                                    {
                                        double t = 0;
                                        try
                                        {
                                            t = double.Parse(s, ic);
                                            // Files whose version does not match the board's
                                            // hardware are ignored.
                                            if (!GARDENIADefault.IsCompatibleHardwareVersion(GARDENIADefault.GetHardwareVersion(t, ver.GetHardwareVersion()), ver.GetHardwareVersion()))
                                            {
                                                t = 0;
                                            }
                                        }
                                        catch
                                        {
                                            t = 0;
                                        }
                                        if (t > highestVersion)
                                        {
                                            highestVersion = t;
                                            // The padded minor part, such as "005", parses as 5. A
                                            // part above 255 makes byte.Parse throw, and the outer
                                            // catch reports CheckFailed.
                                            returnsr.HexFileVersion.VersionNumber = byte.Parse(s.Substring(0, index));
                                            returnsr.HexFileVersion.VersionRelease = byte.Parse(s.Substring(index + 1, s.Length - (index + 1)));
                                            highestVersionFile = fi.FullName;
                                        }
                                    }
                                }
                            }
                            // An update is required only when the best compatible file is newer
                            // than the running firmware.
                            if (highestVersionFile != "" && highestVersion > 0)
                            {
                                // Only a file newer than the running firmware requires an update.
                                // An equal or older best file reports CurrentVersionOk.
                                if (highestVersion > ver.GetVersion())
                                {
                                    returnsr.Result = E_CheckForUpdateFirmwareResult.UpdateRequired;
                                    returnsr.LatestFirmwareHexFileName = highestVersionFile;
                                }
                                else
                                {
                                    returnsr.Result = E_CheckForUpdateFirmwareResult.CurrentVersionOk;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                returnsr.Result = E_CheckForUpdateFirmwareResult.CheckFailed;
            }
            return returnsr;
        }

        public bool UpdateBoardFirmware(CheckForTELREVEXUpdateFirmwareResult pArgs)
        {
            bool returnb = false;
            try
            {
                // Several boards are updated one by one. A single board is handled by index -1.
                if (pArgs.HasMoreThenOneBoard)
                {
                    returnb = true;
                    // Boards are updated in order, stopping at the first failure.
                    for (int i = 0; i < pArgs.Boards.Count && returnb; i++)
                    {
                        if (pArgs.Boards[i].Result == E_CheckForUpdateFirmwareResult.UpdateRequired)
                        {
                            returnb = UpdateBoardFirmware(i, pArgs);
                        }
                    }
                }
                else
                {
                    // The single-board case uses the top-level check result.
                    returnb = UpdateBoardFirmware(-1, pArgs);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                returnb = false;
            }
            return returnb;
        }

        /// <summary>
        /// Flashes one board. -1 means the single board at index 0. Only TELREVEXMasterDrv ports can be
        /// updated. On failure, UpdateFirmwareFailed handlers can set Retry to try again, with no
        /// limit.
        /// </summary>
        public bool UpdateBoardFirmware(int pBoard, CheckForTELREVEXUpdateFirmwareResult pArgs)
        {
            bool returnb = false;
            try
            {
                CheckForTELREVEXUpdateFirmwareResult a = null;
                // -1 means the top-level result applies, and the firmware goes to the driver at
                // index 0.
                if (pBoard < 0)
                {
                    a = pArgs;
                    pBoard = 0;
                }
                else
                {
                    a = pArgs.Boards[pBoard];
                }

                if (a.Result == E_CheckForUpdateFirmwareResult.UpdateRequired && a.LatestFirmwareHexFileName != "")
                {
                    // Only TELREVEXMasterDrv drivers can be flashed. Any other driver returns
                    // false without trying.
                    if (_Drv.SPDrv[pBoard] is TELREVEXMasterDrv)
                    {
                        TELREVEXMasterDrv m = (TELREVEXMasterDrv)_Drv.SPDrv[pBoard];
                        bool repeat = true;
                        while (repeat)
                        {
                            returnb = m.UpdateFirmware(a.LatestFirmwareHexFileName);
                            if (returnb)
                            {
                                repeat = false;
                            }
                            else
                            {
                                // Retry starts false, so with no handler, or a handler that leaves
                                // it unset, there is a single attempt.
                                TELREVEXUpdateFirmwareFailedEventArgs e = new TELREVEXUpdateFirmwareFailedEventArgs(a, pBoard);
                                e.Retry = false;
                                OnUpdateFirmwareFailed(e);
                                repeat = e.Retry;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                returnb = false;
            }
            return returnb;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// One slot per open board, indexed by BoardIndex. Every slot starts as null, meaning
        /// nothing is dispensing on that board.
        /// </summary>
        private void InitializeActualVolumetricDosingList()
        {
            try
            {
                // A new list replaces the old one, so any slot still pointing at an earlier dosing
                // is dropped.
                _ActualVolumetricDosing = new List<GARDENIAWriteVolumetricDispenseDataArgs>();
                for (int i = 0; i < _Drv.SPDrv.Count; i++)
                {
                    _ActualVolumetricDosing.Add(null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void VolumetricDispense(DispensingFormula pFormula, DispensingFormulaReport pReturn)
        {
            // Without a combined list, only the volumetric components are dosed.
            VolumetricDispense(pFormula, pReturn, null);
        }

        /// <summary>
        /// Builds the volumetric dosing list and dispenses it. Already-dispensed combined entries
        /// go before the volumetric components when the gravimetric phase ran first, otherwise
        /// after them, so they follow DispensingTypeOrder.
        /// </summary>
        private void VolumetricDispense(DispensingFormula pFormula, DispensingFormulaReport pReturn, List<GARDENIAWriteVolumetricDispenseDataArgs> pCombinedDispensingList)
        {
            bool iformulaok = true;
            try
            {
                GARDENIAVolumetricCalibrationList vcal = new GARDENIAVolumetricCalibrationList();
                List<GARDENIAWriteVolumetricDispenseDataArgs> dispensingList = new List<GARDENIAWriteVolumetricDispenseDataArgs>();
                // Combined doses are put first only when gravimetric runs first, since this
                // volumetric phase is then the second phase.
                if (pCombinedDispensingList != null && pCombinedDispensingList.Count > 0 && _Settings.DispensingTypeOrder == E_PCPDispensingTypeOrder.GravimetricFirst)
                {
                    dispensingList.AddRange(pCombinedDispensingList);
                }
                // The required-formula log and the build of the dosing list run only when there
                // are volumetric components.
                if (pFormula.GetDispensingTypeComponentsCount(E_DispensingType.Volumetric) > 0)
                {
                    #region Comroprobe 
                    try
                    {
                        string s = "";
                        s = string.Format("Required formula (can {0}/{1}): ", pFormula.CurrentCan, pFormula.TotalCans);
                        for (int i = 0; i < pFormula.Count; i++)
                        {
                            if (!pFormula[i].DispenseExternally)
                            {
                                s += pFormula[i].ColorantCode + " - " + pFormula[i].ReqMl + " ml;";
                            }
                        }
                        _Log.Info(s);
                    }
                    catch
                    {
                    }
                    #endregion

                    for (int i = 0; i < pFormula.Count; i++)
                    {
                        // Externally dispensed components send nothing to the board and are
                        // credited in full below.
                        if (!pFormula[i].DispenseExternally)
                        {
                            // The value 65535 on a component means it inherits the formula-level
                            // dispensing type, so it is dosed here only when the formula itself is
                            // Volumetric.
                            if (!pFormula[i].iCombinedDispensed && (pFormula[i].DispensingType == E_DispensingType.Volumetric || ((int)pFormula[i].DispensingType) == 65535 && pFormula.DispensingType == E_DispensingType.Volumetric))
                            {
                                // Every eligible component gets its calibration, including the
                                // multi-canister split.
                                GARDENIAGetVolumetricCalibrationResult cr = GetVolumetricCalibration(pFormula[i]);
                                vcal.Add(cr);
                            }
                        }
                        else
                        {
                            // The requested quantity is written to the live clone through
                            // OriginalIndex, so the report copy marks external components as fully
                            // dispensed.
                            _ActualFormula[pFormula[i].OriginalIndex].DispQty = pFormula[i].ReqQty;
                        }
                    }
                    if (vcal != null && vcal.Count > 0)
                    {
                        // The calibrations become per-board dosing data, ordered by the formula
                        // sorting mode.
                        dispensingList.AddRange(vcal.GetDispensingList(_FormulaSortingMode));
                    }
                }
                else
                {
                    // With no volumetric components nothing is logged, but any combined entries
                    // are still dispensed.
                    iformulaok = false;
                }
                // Combined doses go last when volumetric runs first, matching the order used for
                // gravimetric first above.
                if (pCombinedDispensingList != null && pCombinedDispensingList.Count > 0 && _Settings.DispensingTypeOrder == E_PCPDispensingTypeOrder.VolumetricFirst)
                {
                    dispensingList.AddRange(pCombinedDispensingList);
                }
                // Purge formulas are dispensed without tare.
                DispenseVolumetricDispensingList(pFormula, pReturn, dispensingList, pFormula.IsPurgeFormula != true);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                pReturn.eResult = E_DispenseResult.IHERODrvException;
            }
            // The report is logged only when this phase had volumetric components.
            if (iformulaok)
            {
                try
                {
                    string s = string.Format("Dispense report (can {0}/{1}): ", pFormula.CurrentCan, pFormula.TotalCans);
                    for (int i = 0; i < pReturn.Count; i++)
                    {
                        if (!pReturn[i].DispenseExternally)
                        {
                            s += pReturn[i].ColorantCode + " - " + Math.Round(pReturn[i].DispMl, 4).ToString() + " ml;";
                        }
                    }
                    _Log.Info(s);
                    switch (pReturn.eResult)
                    {
                        case E_DispenseResult.NoError:
                            _Log.Info("Volumetric dispense properly done");
                            break;
                        default:
                            _Log.WarnFormat("Volumetric dispense result = {0}", pReturn.eResult);
                            break;
                    }
                }
                catch
                {
                }
            }
            // The scale error flag is cleared so it cannot affect the next phase.
            _ScaleCommunicationError = false;
        }

        /// <summary>
        /// Sends a prepared volumetric dosing list to the boards and waits for it to finish. It
        /// returns the steady scale weight in grams when the scale was used, otherwise 0. A
        /// non-positive return value is read by the callers as a scale failure. Result codes are
        /// written into pReturn.
        /// </summary>
        private double DispenseVolumetricDispensingList(DispensingFormula pFormula, DispensingFormulaReport pReturn, List<GARDENIAWriteVolumetricDispenseDataArgs> pDispensingList, bool pDoTare)
        {
            // Stays 0 unless the scale is used and a steady weight is read at the end.
            double totalWeight = 0;
            try
            {
                GARDENIACmdResult result = null;
                // Once set, it stops the remaining writes, starts and rounds, and selects the
                // error mapping at the end.
                bool disosReaded = false;

                // The per-board slot list is reset so refreshes made before the first write cannot
                // use dosings left over from an earlier call.
                InitializeActualVolumetricDosingList();

                if (pDispensingList.Count > 0)
                {
                    // Simultaneous mode also needs more than one open board. A single board always
                    // uses one queue.
                    bool simul = _Settings.AllowMultiBoardSimultaneous;
                    List<List<GARDENIAWriteVolumetricDispenseDataArgs>> dispensingToSend = new List<List<GARDENIAWriteVolumetricDispenseDataArgs>>();
                    // When simultaneous multi-board dispensing is allowed and more than one board
                    // is open, the list is split into one queue per board by BoardIndex. Step N of
                    // every queue is then sent together. Otherwise a single queue goes out in list
                    // order.
                    if (simul && _Drv.SPDrv.Count > 1)
                    {
                        _MaxSimultenousManager = new PCPMaxSimultaneousManager(this);
                        for (int i = 0; i < _Drv.SPDrv.Count; i++)
                        {
                            dispensingToSend.Add(new List<GARDENIAWriteVolumetricDispenseDataArgs>());
                        }
                        for (int i = 0; i < pDispensingList.Count; i++)
                        {
                            // Each item goes to the queue of its BoardIndex. An index outside the
                            // open boards throws, and the catch below reports IHERODrvException.
                            dispensingToSend[pDispensingList[i].BoardIndex].Add(pDispensingList[i]);
                        }
                    }
                    else
                    {
                        // The single queue keeps the given order. Each round then sends one item
                        // to one board.
                        dispensingToSend.Add(pDispensingList);
                    }
                    // The number of rounds equals the longest queue. For example, queues of 3 and
                    // 1 items give 3 rounds, and the second board is idle in rounds 2 and 3.
                    int dataToSendCount = 0;
                    for (int i = 0; i < dispensingToSend.Count; i++)
                    {
                        if (dataToSendCount < dispensingToSend[i].Count)
                        {
                            dataToSendCount = dispensingToSend[i].Count;
                        }
                    }
                    bool finishForBilancia = false;
                    // Purge formulas never use the scale. Otherwise the scale has to be available,
                    // and the tare has to succeed when pDoTare is set, or the final weight is not
                    // read.
                    if (_Settings.ScaleEnable && !pFormula.IsPurgeFormula)
                    {
                        // Purge formulas and a disabled scale skip this setup, so no final weight
                        // is read and the method returns 0.
                        finishForBilancia = CheckForStartScale();
                        if (finishForBilancia)
                        {
                            if (pDoTare)
                            {
                                // A failed tare only disables weighing for this call. Dispensing
                                // still goes ahead.
                                if (_ScaleDrv.Tare() != E_TareResult.Ok)
                                {
                                    finishForBilancia = false;
                                }
                            }
                        }
                    }
                    // Each round sends step N of every queue that has one. The loop ends after the
                    // longest queue or at the first failure.
                    for (int iform = 0; iform < dataToSendCount && !disosReaded; iform++)
                    {
                        // PreviousDispQty is snapshotted at the start of each round, so the
                        // interpolation in RefreshActualVolumetricQty adds to what earlier rounds
                        // already dispensed.
                        _ActualFormula.SetPreviousDispQty();
                        List<GARDENIAStartDispensingCommands> startDispensingCommands = new List<GARDENIAStartDispensingCommands>();
                        for (int j = 0; j < dispensingToSend.Count; j++)
                        {
                            if (iform < dispensingToSend[j].Count)
                            {
                                // A start command is prepared only for boards that have an item in
                                // this round.
                                startDispensingCommands.Add(new GARDENIAStartDispensingCommands(this, dispensingToSend[j][iform].BoardIndex));
                            }
                        }

                        // All dosing data is written before any start command is sent. The first
                        // write failure stops the whole remaining sequence.
                        for (int i = 0; i < dispensingToSend.Count && !disosReaded; i++)
                        {
                            if (iform < dispensingToSend[i].Count)
                            {
                                // The write result is kept, so a failure can be mapped to a result
                                // code after the loop.
                                result = _Drv.WriteVolumetricDispenseData(dispensingToSend[i][iform]);
                                disosReaded = result.eResult != E_MessageResult.NoError;
                            }
                        }
                        if (!disosReaded)
                        {
                            for (int i = 0; i < dispensingToSend.Count && !disosReaded; i++)
                            {
                                // The slots are published only after every write has succeeded. A
                                // board without an item in this round has its slot cleared so it
                                // is not refreshed.
                                if (iform < dispensingToSend[i].Count)
                                {
                                    // The slot of each board gets this round's dosing, which
                                    // RefreshActualVolumetricQty reads to compute live quantities.
                                    _ActualVolumetricDosing[dispensingToSend[i][iform].BoardIndex] = dispensingToSend[i][iform];
                                }
                                else
                                {
                                    if (dispensingToSend[i].Count > 0)
                                    {
                                        // The board is found through its first queued item because
                                        // its queue has nothing at this round's index.
                                        _ActualVolumetricDosing[dispensingToSend[i][0].BoardIndex] = null;
                                    }
                                }
                            }

                            if (_MaxSimultenousManager != null)
                            {
                                // The simultaneous manager is prepared with the slots of every
                                // board before anything starts.
                                _MaxSimultenousManager.PrepareBeforeToStart(_ActualVolumetricDosing);
                            }

                            // Start commands are sent board by board. A failure stops the
                            // remaining starts, but the status wait below still runs.
                            _ActualFormula.NowDispensing.Clear();
                            for (int i = 0; i < startDispensingCommands.Count && !disosReaded; i++)
                            {
                                // Boards that report a failed start stop the remaining starts in
                                // this round.
                                result = startDispensingCommands[i].StartDispense();
                                disosReaded = result.eResult != E_MessageResult.NoError;
                            }

                            // Waits up to 200 ms for the board to leave StandBy. Without this,
                            // WaitForStandBy could return at once on the stale StandBy status from
                            // before the start.
                            DateTime before = DateTime.Now;
                            bool stop = true;
                            // The loop polls back to back with no sleep, ending when the board
                            // leaves StandBy, after 200 ms, or on a failed poll.
                            while (stop)
                            {
                                if (RefreshStatus())
                                {
                                    if (_Status.StatusEnum != E_GARDENIAStatus.StandBy)
                                    {
                                        stop = false;
                                    }
                                    else
                                    {
                                        if ((DateTime.Now - before).TotalMilliseconds > 200)
                                        {
                                            stop = false;
                                        }
                                    }
                                }
                                else
                                {
                                    stop = false;
                                }
                            }

                            if (!disosReaded)
                            {
                                // WaitForStandBy returning false, because of Alarm or a failed
                                // poll, stops any further rounds.
                                disosReaded = !WaitForStandBy();
                                // After an abort the pumps still perform suck-back. The wait is
                                // the longest suck-back time plus 50 ms per suck-back step across
                                // the active boards. For example, 300 ms and 20 steps gives 1300
                                // ms.
                                if (_AbortSent)
                                {
                                    disosReaded = true;
                                    if (_ActualVolumetricDosing != null)
                                    {
                                        int maxSuckBackWaitingTime = 0;
                                        int maxSuckBackSteps = 0;
                                        for (int i = 0; i < dispensingToSend.Count; i++)
                                        {
                                            if (iform < dispensingToSend[i].Count)
                                            {
                                                if (_ActualVolumetricDosing[dispensingToSend[i][iform].BoardIndex] != null)
                                                {
                                                    for (int j = 0; j < _ActualVolumetricDosing[dispensingToSend[i][iform].BoardIndex].SuckBackWaitingTime.Length; j++)
                                                    {
                                                        maxSuckBackWaitingTime = Math.Max(maxSuckBackWaitingTime, _ActualVolumetricDosing[dispensingToSend[i][iform].BoardIndex].SuckBackWaitingTime[j]);
                                                        maxSuckBackSteps = Math.Max(maxSuckBackSteps, _ActualVolumetricDosing[dispensingToSend[i][iform].BoardIndex].SuckBackSteps[j]);
                                                    }
                                                }
                                            }
                                        }
                                        Thread.Sleep(maxSuckBackWaitingTime + maxSuckBackSteps * 50);
                                    }
                                }
                                // After an abort or failure (disosReaded true), quantities are
                                // credited as complete components, not interpolated.
                                RefreshActualVolumetricQty(disosReaded);
                            }

                            // EndOfDispense is sent to every started board; after a failure that
                            // was not an abort, the abort is sent first.
                            for (int i = 0; i < startDispensingCommands.Count; i++)
                            {
                                // After a failure that was not an abort, the abort command is sent
                                // before each board's end-of-dispense.
                                if (disosReaded && !_AbortSent)
                                {
                                    GARDENIAStartDispensingCommands sdc = new GARDENIAStartDispensingCommands(this);
                                    sdc.AbortDispense();
                                }
                                // Every started board gets its end-of-dispense, including after a
                                // failure or an abort.
                                startDispensingCommands[i].EndOfDispense();
                            }
                            _ActualFormula.NowDispensing.Clear();
                            // The slots are cleared after each round so a late refresh cannot
                            // credit the same round twice.
                            InitializeActualVolumetricDosingList();
                        }
                    }
                    if (finishForBilancia)
                    {
                        // The total weight is read only once, after all rounds. The caller's
                        // TotalDispG is increased only when this call did the tare, so partial
                        // weighings made without a tare are not added twice.
                        SteadyWeight sw = _ScaleDrv.GetSteadyWeight();
                        // An unsteady reading leaves the return value at 0, which callers read as
                        // a scale failure.
                        if (sw.IsSteady)
                        {
                            if (pDoTare)
                            {
                                pReturn.TotalDispG += sw.PCWeight;
                            }
                            totalWeight = sw.PCWeight;
                            // The report total is marked as measured on the scale.
                            pReturn.IsTotalFromScale = true;
                        }
                    }
                    if (disosReaded)
                    {
                        // When the last command result was NoError, the stop came from an abort or
                        // from the dispenser not reaching StandBy, which are reported as Aborted
                        // or UnKnown.
                        switch (result.eResult)
                        {
                            case E_MessageResult.NoError:
                                if (_AbortSent)
                                {
                                    pReturn.eResult = E_DispenseResult.Aborted;
                                }
                                else
                                {
                                    pReturn.eResult = E_DispenseResult.UnKnown;
                                }
                                break;
                            case E_MessageResult.InvalidChecksum:
                            case E_MessageResult.InvalidEcho:
                            case E_MessageResult.InvalidNumberOfBytesRead:
                                pReturn.eResult = E_DispenseResult.CommunicationError;
                                break;
                            case E_MessageResult.InvalidMessageSelected:
                            case E_MessageResult.InvalidParameterForTheGivenMessage:
                                pReturn.eResult = E_DispenseResult.DispenserDriverError;
                                break;
                            case E_MessageResult.IOPortNotOpened:
                                pReturn.eResult = E_DispenseResult.IHERODrvException;
                                // Result codes not listed here leave pReturn.eResult as it was.
                                break;
                        }
                    }
                    else
                    {
                        pReturn.eResult = E_DispenseResult.NoError;
                    }
                    // The report and _ActualFormula are indexed the same way, since both were
                    // built from the formula before it was sorted.
                    for (int iformula = 0; iformula < _ActualFormula.Count; iformula++)
                    {
                        // Single-canister components copy DispQty directly. Multi-canister
                        // components copy each canister's DispQty by canister index.
                        if (!pReturn[iformula].IsMultiCanister)
                        {
                            pReturn[iformula].DispQty = _ActualFormula[iformula].DispQty;
                        }
                        else
                        {
                            for (int iCani = 0; iCani < _ActualFormula[iformula].CanisterList.Count; iCani++)
                            {
                                pReturn[iformula].CanisterList[iCani].DispQty = _ActualFormula[iformula].CanisterList[iCani].DispQty;
                            }
                        }
                    }
                }
                else
                {
                    // An empty list is NoError and returns 0. No tare is done and no board is
                    // contacted.
                    pReturn.eResult = E_DispenseResult.NoError;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                pReturn.eResult = E_DispenseResult.IHERODrvException;
            }
            // The simultaneous manager lives only for one call and is always reset, even after an
            // exception.
            try
            {
                if (_MaxSimultenousManager != null)
                {
                    // Reset is called before the reference is dropped, so the manager can undo
                    // what it prepared.
                    _MaxSimultenousManager.Reset();
                    _MaxSimultenousManager = null;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
            _ScaleCommunicationError = false;
            // The weight is the steady scale reading after all rounds, or 0.
            return totalWeight;
        }

        private List<GARDENIAWriteVolumetricDispenseDataArgs> GetFormulaCombinedDispensingList(DispensingFormula pFormula)
        {
            try
            {
                // Builds dosing data from stored combined doses that match the formula, using the
                // combined dispensing type from settings.
                return _CombinedOK.GetFormulaCombinedDispensingList(pFormula, _Settings.CombinedDispensingType);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void RefreshActualVolumetricQty()
        {
            // The status-poll path always computes partial quantities from live board counters.
            RefreshActualVolumetricQty(true);
        }

        /// <summary>
        /// Recomputes dispensed quantities from what the boards report while a volumetric dosing
        /// runs. With pCalculatePartialQty true it reads the current component and pump steps from
        /// each board. With false it assumes every component sent was completed, which is used
        /// after an abort or failed wait. Nothing happens unless both a formula and a dosing list
        /// are active.
        /// </summary>
        private void RefreshActualVolumetricQty(bool pCalculatePartialQty)
        {
            try
            {
                if (_ActualFormula != null && _ActualVolumetricDosing != null)
                {
                    // The pumps status word is read once for all boards and then queried per
                    // circuit below.
                    GARDENIAGetPumpsStatusWordResult rs = _Drv.GetPumpsStatusWord();
                    // NowDispensing is rebuilt from scratch on each refresh, so only pumps that
                    // are running at this moment stay listed.
                    _ActualFormula.NowDispensing.Clear();
                    for (int j = 0; j < _ActualVolumetricDosing.Count; j++)
                    {
                        // A null slot means that board has nothing to dispense in the current step
                        // and is skipped.
                        if (_ActualVolumetricDosing[j] != null)
                        {
                            if (pCalculatePartialQty)
                            {
                                // The index of the component in progress is read from the board
                                // that runs this slot.
                                GARDENIAGetActualDispensingCompResult actualDisp = _Drv.GetActualDispensingComp(_ActualVolumetricDosing[j].BoardIndex);
                                int idisp = actualDisp.ActualDispensingComp;
                                // The raw index, before any clamp, is kept on the dosing for
                                // others to read.
                                _ActualVolumetricDosing[j].CurrentComp = idisp;
                                // Board types differ in what they report. The first group gives
                                // per-pump step counters. The V boards give the index of the
                                // component in progress plus the steps of that one pump. SMSW01_1
                                // gives neither, so nothing is updated for it.
                                switch (BoardVersion.BoardType)
                                {
                                    case E_TelrevexGardeniaBoardType.SMSW01_1:
                                        break;

                                    case E_TelrevexGardeniaBoardType.SMSW01_2:
                                    case E_TelrevexGardeniaBoardType.SMSW03:
                                    case E_TelrevexGardeniaBoardType.TELREVEX_ARC1216A:
                                    case E_TelrevexGardeniaBoardType.TELREVEX_ARC1216N:
                                    case E_TelrevexGardeniaBoardType.TELREVEX_EUR16A:
                                        if (actualDisp.eResult == E_MessageResult.NoError)
                                        {
                                            GARDENIAGetPumpStepsResult ps = _Drv.GetPumpSteps(_ActualVolumetricDosing[j].BoardIndex);
                                            if (ps.eResult == E_MessageResult.NoError && rs.eResult == E_MessageResult.NoError)
                                            {
                                                // The board index can run past the last component
                                                // once the sequence finishes. It is clamped so the
                                                // loop below never reads beyond the arrays. For
                                                // example, with 3 components and a reported index of
                                                // 5, idisp becomes 2.
                                                if (idisp > _ActualVolumetricDosing[j].NumberOfComponents - 1)
                                                {
                                                    idisp = _ActualVolumetricDosing[j].NumberOfComponents - 1;
                                                }
                                                // The number of running pumps on this board is
                                                // stored on the dosing, where the simultaneous
                                                // manager can read it through the dosing list.
                                                _ActualVolumetricDosing[j].PumpRunningCount = rs.GetPumpsRunningCount(_ActualVolumetricDosing[j].BoardIndex);
                                                // The loop is inclusive because idisp is the
                                                // component in progress, and its partial quantity
                                                // also has to be computed.
                                                for (int i = 0; i <= idisp; i++)
                                                {
                                                    // OriginaFormulaIndex maps step i of the dosing back
                                                    // to the component in _ActualFormula.
                                                    DispensingFormulaComp clr = _ActualFormula[_ActualVolumetricDosing[j].OriginaFormulaIndex[i]];
                                                    bool repeated = false;
                                                    // When the same circuit appears again later in this
                                                    // dosing, the pump step counter covers both entries.
                                                    // The earlier entry is moved wholesale into
                                                    // PreviousDispMl and its expected ml is zeroed, so
                                                    // it is not counted twice when the later entry is
                                                    // read.
                                                    for (int x = i + 1; x <= idisp && !repeated; x++)
                                                    {
                                                        // For example, if circuit 5 doses 3 ml at step 0 and
                                                        // 2 ml at step 2, step 0 moves 3 ml into
                                                        // PreviousDispMl and zeroes its expected ml. Step 2
                                                        // then adds its own share on top of those 3 ml.
                                                        if (_ActualVolumetricDosing[j].CompControlWord[x].Circuit == _ActualVolumetricDosing[j].CompControlWord[i].Circuit)
                                                        {
                                                            repeated = true;
                                                        }
                                                    }
                                                    if (repeated)
                                                    {
                                                        clr.PreviousDispMl += _ActualVolumetricDosing[j].ExpectedMl[i];
                                                        _ActualVolumetricDosing[j].ExpectedMl[i] = 0;
                                                    }
                                                    else
                                                    {
                                                        // Only components whose pump is running are listed
                                                        // as dispensing now.
                                                        if (rs.GetPumpStatus(_ActualVolumetricDosing[j].CompControlWord[i].Circuit))
                                                        {
                                                            _ActualFormula.NowDispensing.Add(_ActualVolumetricDosing[j].OriginaFormulaIndex[i]);
                                                        }
                                                        // The counter includes the suck-back stroke, which
                                                        // returns paint and is not dispensed. It is
                                                        // subtracted and the result floored at 0. For
                                                        // example, 1050 counted steps with 50 suck-back
                                                        // steps gives 1000 useful steps.
                                                        int steps = Math.Abs(ps.PumpSteps(_ActualVolumetricDosing[j].CompControlWord[i].PumpNumberOnBoard)) - _ActualVolumetricDosing[j].SuckBackSteps[i];
                                                        if (steps < 0)
                                                        {
                                                            steps = 0;
                                                        }
                                                        // While the step count is below the target, the
                                                        // dispensed volume is interpolated linearly. For
                                                        // example, 10 ml expected over 2000 steps with 500
                                                        // done gives 2.5 ml. Math.Max keeps the value from
                                                        // moving backwards between refreshes.
                                                        if (steps < _ActualVolumetricDosing[j].Steps[i])
                                                        {
                                                            if (!clr.IsMultiCanister)
                                                            {
                                                                clr.DispMl = clr.PreviousDispMl + Math.Max(clr.DispMl - clr.PreviousDispMl, _ActualVolumetricDosing[j].ExpectedMl[i] * steps / _ActualVolumetricDosing[j].Steps[i]);
                                                            }
                                                            else
                                                            {
                                                                // Multi-canister components update only the canister
                                                                // this step doses, chosen by MultiCanisterIndex.
                                                                clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[i]].DispMl = clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[i]].PreviousDispMl + Math.Max(clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[i]].DispMl - clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[i]].PreviousDispMl, _ActualVolumetricDosing[j].ExpectedMl[i] * steps / _ActualVolumetricDosing[j].Steps[i]);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Once the target steps are reached, the full
                                                            // expected ml is credited on top of the previous
                                                            // quantity.
                                                            if (!clr.IsMultiCanister)
                                                            {
                                                                clr.DispMl = clr.PreviousDispMl + _ActualVolumetricDosing[j].ExpectedMl[i];
                                                            }
                                                            else
                                                            {
                                                                clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[i]].DispMl = clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[i]].PreviousDispMl + _ActualVolumetricDosing[j].ExpectedMl[i];
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        break;

                                    case E_TelrevexGardeniaBoardType.TELREVEX_EUR16V:
                                    case E_TelrevexGardeniaBoardType.TELREVEX_ARC1216V:
                                        if (actualDisp.eResult == E_MessageResult.NoError)
                                        {
                                            // V boards report the steps of the pump in progress
                                            // directly, so no pumps status query per circuit is
                                            // needed.
                                            GARDENIAGetActualDispensingPumpStepsResult actualDispSteps = _Drv.GetActualDispensingPumpSteps(_ActualVolumetricDosing[j].BoardIndex);
                                            // A negative index means the board has not started any
                                            // component yet, so nothing is credited.
                                            if (actualDispSteps.eResult == E_MessageResult.NoError && idisp >= 0)
                                            {
                                                // Here idisp counts finished components, so the
                                                // clamp is to NumberOfComponents, not to
                                                // NumberOfComponents minus 1 as in the other board
                                                // group.
                                                if (idisp > _ActualVolumetricDosing[j].NumberOfComponents)
                                                {
                                                    idisp = _ActualVolumetricDosing[j].NumberOfComponents;
                                                }
                                                // Every component before the one in progress is
                                                // complete, so its dispensed quantity is set equal
                                                // to the requested quantity.
                                                for (int i = 0; i < idisp; i++)
                                                {
                                                    DispensingFormulaComp clr = _ActualFormula[_ActualVolumetricDosing[j].OriginaFormulaIndex[i]];

                                                    if (!clr.IsMultiCanister)
                                                    {
                                                        // Finished components are set to their full request,
                                                        // whatever their counters said.
                                                        clr.DispQty = clr.ReqQty;
                                                    }
                                                    else
                                                    {
                                                        clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[i]].DispQty = clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[i]].ReqQty;
                                                    }
                                                }
                                                // This runs only when a component is still in
                                                // progress. When idisp equals NumberOfComponents,
                                                // all are done.
                                                if (idisp < _ActualVolumetricDosing[j].NumberOfComponents)
                                                {
                                                    // Suck-back steps are removed and the result floored
                                                    // at 0, as for the other board group.
                                                    int steps = actualDispSteps.ActualDispensingPumpSteps - _ActualVolumetricDosing[j].SuckBackSteps[idisp];
                                                    if (steps < 0)
                                                    {
                                                        steps = 0;
                                                    }
                                                    // Only the component in progress is listed as
                                                    // dispensing now on these boards.
                                                    _ActualFormula.NowDispensing.Add(_ActualVolumetricDosing[j].OriginaFormulaIndex[idisp]);
                                                    DispensingFormulaComp clr = _ActualFormula[_ActualVolumetricDosing[j].OriginaFormulaIndex[idisp]];
                                                    if (steps < _ActualVolumetricDosing[j].Steps[idisp])
                                                    {
                                                        if (!clr.IsMultiCanister)
                                                        {
                                                            // The partial quantity is a step ratio of the
                                                            // requested quantity, kept non-decreasing through
                                                            // Math.Max. For example, 4 g requested with 300 of
                                                            // 1200 steps done gives 1 g.
                                                            clr.DispQty = Math.Max(clr.DispQty, clr.ReqQty * steps / _ActualVolumetricDosing[j].Steps[idisp]);
                                                        }
                                                        else
                                                        {
                                                            clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[idisp]].DispQty = Math.Max(clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[idisp]].DispQty, clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[idisp]].ReqQty * steps / _ActualVolumetricDosing[j].Steps[idisp]);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (!clr.IsMultiCanister)
                                                        {
                                                            clr.DispQty = clr.ReqQty;
                                                        }
                                                        else
                                                        {
                                                            clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[idisp]].DispQty = clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[idisp]].ReqQty;
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                // Non-partial path. Volumetric components take their requested
                                // quantity. Other components get PreviousDispMl plus the expected
                                // ml. For a circuit that repeats, this is done only on its last
                                // occurrence, so the earlier entries are not added twice.
                                for (int i = 0; i < _ActualVolumetricDosing[j].NumberOfComponents; i++)
                                {
                                    DispensingFormulaComp clr = _ActualFormula[_ActualVolumetricDosing[j].OriginaFormulaIndex[i]];
                                    // Volumetric components trust the request, because the dosing
                                    // was stopped or failed and no counter is read.
                                    if (clr.DispensingType == E_DispensingType.Volumetric)
                                    {
                                        if (!clr.IsMultiCanister)
                                        {
                                            clr.DispQty = clr.ReqQty;
                                        }
                                        else
                                        {
                                            clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[i]].DispQty = clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[i]].ReqQty;
                                        }
                                    }
                                    else
                                    {
                                        bool repeated = false;
                                        for (int x = i + 1; x < _ActualVolumetricDosing[j].NumberOfComponents && !repeated; x++)
                                        {
                                            if (_ActualVolumetricDosing[j].CompControlWord[x].Circuit == _ActualVolumetricDosing[j].CompControlWord[i].Circuit)
                                            {
                                                repeated = true;
                                            }
                                        }
                                        if (!repeated)
                                        {
                                            if (!clr.IsMultiCanister)
                                            {
                                                // For a repeated circuit, PreviousDispMl already
                                                // holds the earlier entries moved there by the
                                                // partial pass, so the last entry adds its own share
                                                // once.
                                                clr.DispMl = clr.PreviousDispMl + _ActualVolumetricDosing[j].ExpectedMl[i];
                                            }
                                            else
                                            {
                                                clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[i]].DispMl = clr.CanisterList[_ActualVolumetricDosing[j].MultiCanisterIndex[i]].PreviousDispMl + _ActualVolumetricDosing[j].ExpectedMl[i];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The simultaneous manager is fed the refreshed dosing list after every update
                    // so it can follow progress across boards.
                    if (_MaxSimultenousManager != null)
                    {
                        _MaxSimultenousManager.Refresh(_ActualVolumetricDosing);
                    }
                }

            }
            catch (Exception ex)
            {
                // The exception is rethrown. During a status poll, that makes RefreshStatus log it
                // and throw as well.
                throw ex;
            }

        }

        /// <summary>
        /// Runs every gravimetric or not-yet-combined component one at a time on the scale. It uses
        /// firmware gravimetric dosing where supported and not ignored, otherwise volumetric dosing
        /// with weight control. It stops at the first error, or when the over-dispense handler asks
        /// to interrupt.
        /// </summary>
        private void GravimetricDispense(DispensingFormula pFormula, DispensingFormulaReport pReturn)
        {
            bool iformulaok = true;
            try
            {
                bool stopFormula = false;
                #region Comroprobe 
                // Logs the requested grams only when the formula has gravimetric components.
                if (pFormula.GetDispensingTypeComponentsCount(E_DispensingType.Gravimetric) > 0)
                {
                    try
                    {
                        string s = "";
                        s = string.Format("Required formula (can {0}/{1}): ", pFormula.CurrentCan, pFormula.TotalCans);
                        for (int i = 0; i < pFormula.Count; i++)
                        {
                            if (!pFormula[i].DispenseExternally)
                            {
                                s += pFormula[i].ColorantCode + " - " + pFormula[i].ReqG + " g;";
                            }
                        }
                        _Log.Info(s);
                    }
                    catch
                    {
                    }
                    #endregion

                    // A disabled scale fails the phase with ScaleDisabled. A scale that will not
                    // start fails it with ScaleNotPresent.
                    if (_Settings.ScaleEnable)
                    {
                        if (CheckForStartScale())
                        {
                            // The report starts the phase at NoError. Each component can then set
                            // an error that stops the loop.
                            pReturn.eResult = E_DispenseResult.NoError;
                            for (int i = 0; i < pFormula.Count && !stopFormula; i++)
                            {
                                if (!pFormula[i].DispenseExternally)
                                {
                                    // Runs gravimetric components, and combined components that
                                    // were not already dispensed from a stored dose.
                                    if (pFormula[i].DispensingType == E_DispensingType.Gravimetric || (pFormula[i].DispensingType == E_DispensingType.Combined && !pFormula[i].iCombinedDispensed))
                                    {
                                        // Firmware gravimetric dosing is used only on supporting
                                        // boards, and only when settings do not ignore it.
                                        if (IsGravimetricSupported && !_Settings.IgnoreGravimetric)
                                        {
                                            // The live clone item is passed so its quantities
                                            // update as it dispenses. The report is reached
                                            // through OriginalIndex.
                                            GravimetricDispenseComp(_ActualFormula[pFormula[i].OriginalIndex], pReturn, true);
                                        }
                                        else
                                        {
                                            VolumetricWithWeightControlDispenseComp(pFormula, _ActualFormula[pFormula[i].OriginalIndex], pReturn, true);
                                        }
                                        if (pReturn.eResult != E_DispenseResult.NoError)
                                        {
                                            stopFormula = true;
                                        }
                                        else if (!pReturn[pFormula[i].OriginalIndex].IsInTolerance())
                                        {
                                            // The second argument tells the handler whether this
                                            // was the last component of the formula.
                                            OverDispensedEventArgs re = new OverDispensedEventArgs(pReturn[pFormula[i].OriginalIndex], i >= pFormula.Count - 1);
                                            OnOverDispensed(re);
                                            if (re.InterruptFormula)
                                            {
                                                stopFormula = true;
                                                // The handler's request to stop is reported as
                                                // Aborted.
                                                pReturn.eResult = E_DispenseResult.Aborted;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Components dispensed externally are marked as fully
                                    // dispensed so the report and canister levels treat them as
                                    // done.
                                    _ActualFormula[pFormula[i].OriginalIndex].DispQty = pFormula[i].ReqQty;
                                }
                            }
                        }
                        else
                        {
                            pReturn.eResult = E_DispenseResult.ScaleNotPresent;
                        }
                    }
                    else
                    {
                        pReturn.eResult = E_DispenseResult.ScaleDisabled;
                    }
                    #region Comroprobe 
                    try
                    {
                        string s = string.Format("Dispense report (can {0}/{1}): ", pFormula.CurrentCan, pFormula.TotalCans);
                        for (int i = 0; i < pReturn.Count; i++)
                        {
                            if (!pReturn[i].DispenseExternally)
                            {
                                // The report logs grams for every non-external component,
                                // including ones dosed in the volumetric phase.
                                s += pReturn[i].ColorantCode + " - " + Math.Round(pReturn[i].DispG, 4).ToString() + " g;";
                            }
                        }
                        _Log.Info(s);
                    }
                    catch
                    {
                    }
                    #endregion

                }
                else
                {
                    // A formula with no gravimetric components is a NoError no-op and logs no
                    // report.
                    pReturn.eResult = E_DispenseResult.NoError;
                    // No report is logged, because this phase dispensed nothing.
                    iformulaok = false;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                pReturn.eResult = E_DispenseResult.IHERODrvException;
            }
            try
            {
                if (iformulaok)
                {
                    switch (pReturn.eResult)
                    {
                        case E_DispenseResult.NoError:
                            _Log.Info("Gravimetric dispense properly done");
                            break;
                        default:
                            _Log.WarnFormat("Gravimetric dispense result = {0}", pReturn.eResult);
                            break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Dispenses one component with the board's gravimetric firmware, which receives scale
        /// weights through _ScaleDrv_WeightReceived. Components that are not dispensable return
        /// NoError without dispensing.
        /// </summary>
        private void GravimetricDispenseComp(DispensingFormulaComp pFormulaComp, DispensingFormulaReport pReturn, bool pDoTare)
        {
            try
            {
                bool abortDisp = false;
                GARDENIACmdResult result = null;
                // The gravimetric calibration decides whether the component can be dispensed and
                // provides the board data and suck-back data.
                PCPGetGravimetricCalibrationResult g = GetGravimetricCalibration(pFormulaComp);
                PCPCombinedDispenseData cdd = null;
                bool overDisp = false;
                if (g.IsDispensable)
                {
                    if (CheckForStartScale())
                    {
                        E_TareResult tareResult = default(E_TareResult);
                        if (pDoTare)
                        {
                            // Tare is done only when asked. Otherwise the scale is assumed to be
                            // already zeroed.
                            tareResult = _ScaleDrv.Tare();
                        }
                        else
                        {
                            tareResult = E_TareResult.Ok;
                        }

                        if (tareResult == E_TareResult.Ok)
                        {
                            if (_ActualFormula != null)
                            {
                                _ActualFormula.NowDispensing.Clear();
                                // Only this component is listed as dispensing, so the weight
                                // handler writes live grams into it alone.
                                _ActualFormula.NowDispensing.Add(pFormulaComp.OriginalIndex);
                            }
                            // Dispense data is written before suck-back data, and both must
                            // succeed before the start.
                            result = _Drv.WriteGravimetricDispenseData(g.GravimetricDispenseData);
                            if (result.eResult == E_MessageResult.NoError)
                            {
                                result = _Drv.WriteGravimetricSuckBackData(g.SuckBackData);
                            }
                            else
                            {
                                abortDisp = true;
                            }
                            if (!abortDisp)
                            {
                                // The start command targets the gravimetric board index in
                                // gravimetric mode.
                                GARDENIAStartDispensingCommands sdc = new GARDENIAStartDispensingCommands(this, g.GravimetricDispenseData.BoardIndex, E_DispensingType.Gravimetric);
                                abortDisp = result.eResult != E_MessageResult.NoError;
                                if (!abortDisp)
                                {
                                    result = sdc.StartDispense();
                                    abortDisp = result.eResult != E_MessageResult.NoError;
                                    #region Wait until dispensing is really started
                                    DateTime before = DateTime.Now;
                                    bool stop = true;
                                    while (stop)
                                    {
                                        if (RefreshStatus())
                                        {
                                            if (_Status.StatusEnum != E_GARDENIAStatus.StandBy)
                                            {
                                                stop = false;
                                            }
                                            else
                                            {
                                                if ((DateTime.Now - before).TotalMilliseconds > 200)
                                                {
                                                    stop = false;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            stop = false;
                                        }
                                    }
                                    #endregion
                                    if (!abortDisp)
                                    {
                                        // Waiting for StandBy also forwards weights through the
                                        // scale handler while the board doses.
                                        abortDisp = !WaitForStandBy();
                                        // The anomaly flag is captured right after StandBy, before
                                        // any other status refresh can replace it. It blocks
                                        // saving the result into _CombinedOK.
                                        overDisp = _Status.GetStatusWordFlag(E_GARDENIAStatusWordFlags.AnomalyDuringGravimetricDispense);
                                        if (_AbortSent)
                                        {
                                            abortDisp = true;
                                            // After an abort the suck-back wait is still honoured
                                            // before the report is read.
                                            Thread.Sleep(g.SuckBackData.SuckBackWaitingTime);
                                        }
                                        // grAct stays true until the board's report succeeds.
                                        // While it is true, the steady scale weight is used
                                        // instead.
                                        bool grAct = true;
                                        GARDENIAGetPumpStepsResult ps = null;
                                        PCPGetGravimetricReportResult gravReport = null;
                                        if (!abortDisp)
                                        {
                                            // The board's own gravimetric report is preferred. The
                                            // steady scale weight is the fallback when the report
                                            // fails or the dispense was aborted.
                                            gravReport = _Drv.GetGravimetricReport(g.GravimetricDispenseData.BoardIndex);
                                            if (gravReport.eResult == E_MessageResult.NoError)
                                            {
                                                grAct = false;
                                                pReturn[pFormulaComp.OriginalIndex].DispG = GARDENIADefault.ConvertTELREVEXDeviceWeightToGrams(gravReport.WeightTotal);
                                                pReturn.IsTotalFromScale = true;
                                                pReturn.TotalDispG += pReturn[pFormulaComp.OriginalIndex].DispG;
                                                // A combined record is built only when the component
                                                // and the report are both Combined and the board
                                                // reported no anomaly.
                                                if (pFormulaComp.DispensingType == E_DispensingType.Combined && !overDisp && pReturn.DispensingType == E_DispensingType.Combined)
                                                {
                                                    cdd = new PCPCombinedDispenseData(g, g.GravimetricDispenseData, gravReport, pFormulaComp, pReturn[pFormulaComp.OriginalIndex].DispG, pReturn[pFormulaComp.OriginalIndex].DispMl);
                                                    cdd.CanisterList = new List<PCPCombinedCanisterData>();
                                                    cdd.CanisterList.Add(new PCPCombinedCanisterData(pFormulaComp.Circuit, true, gravReport.StepsTotal, pReturn[pFormulaComp.OriginalIndex].DispG, pReturn[pFormulaComp.OriginalIndex].DispMl));
                                                }
                                            }
                                        }
                                        if (grAct)
                                        {
                                            // Fallback after an abort or a failed report. The
                                            // steady weight since the tare is taken as this
                                            // component's grams.
                                            SteadyWeight sw = _ScaleDrv.GetSteadyWeight();
                                            pReturn[pFormulaComp.OriginalIndex].DispG = sw.PCWeight;
                                            pReturn.IsTotalFromScale = true;
                                            pReturn.TotalDispG += sw.PCWeight;
                                        }
                                        if (pFormulaComp.IsMultiCanister)
                                        {
                                            if (ps == null)
                                            {
                                                ps = _Drv.GetPumpSteps(g.GravimetricDispenseData.BoardIndex);
                                            }
                                            if (gravReport == null)
                                            {
                                                // The report is fetched here if it was skipped
                                                // before, and it is dropped when the read fails.
                                                gravReport = _Drv.GetGravimetricReport(g.GravimetricDispenseData.BoardIndex);
                                                if (gravReport.eResult != E_MessageResult.NoError)
                                                {
                                                    gravReport = null;
                                                }
                                            }
                                            // A multi-canister weight is split in proportion to
                                            // steps times the calibration factor per canister. For
                                            // example, factors giving 300 and 100 weighted steps
                                            // from 8 g split as 6 g and 2 g. Without pump steps
                                            // the split is even and the combined record is
                                            // dropped.
                                            double tempDispG = pReturn[pFormulaComp.OriginalIndex].DispG;
                                            if (ps.eResult == E_MessageResult.NoError)
                                            {
                                                List<double> colorSteps = new List<double>();
                                                List<int> colorIntSteps = new List<int>();
                                                double totalSum = 0;
                                                for (int i = 0; i < pFormulaComp.CanisterList.Count; i++)
                                                {
                                                    double steps = ps.PumpSteps(pFormulaComp.CanisterList[i].Circuit);
                                                    // For the main circuit, the gravimetric report's
                                                    // step total replaces the pump counter when it is
                                                    // available and non-zero.
                                                    if (pFormulaComp.CanisterList[i].Circuit == pFormulaComp.Circuit && gravReport != null && gravReport.StepsTotal != 0)
                                                    {
                                                        steps = gravReport.StepsTotal;
                                                    }
                                                    colorIntSteps.Add((int)steps);
                                                    // Each canister's steps are weighted by its
                                                    // circuit's global volumetric factor before the
                                                    // weight is split.
                                                    steps *= _Calibration.GetItemFromCircuit(pFormulaComp.CanisterList[i].Circuit).VolumetricThresholds.GlobalThreshold.Factor;
                                                    totalSum += steps;
                                                    colorSteps.Add(steps);
                                                }
                                                // When the weighted total is 0, nothing is split and
                                                // the canister grams are left as they were.
                                                if (totalSum > 0)
                                                {
                                                    for (int i = 0; i < pFormulaComp.CanisterList.Count; i++)
                                                    {
                                                        pFormulaComp.CanisterList[i].DispG = tempDispG * colorSteps[i] / totalSum;
                                                        pReturn[pFormulaComp.OriginalIndex].CanisterList[i].DispG = pFormulaComp.CanisterList[i].DispG;
                                                        if (cdd != null)
                                                        {
                                                            if (i < cdd.CanisterList.Count)
                                                            {
                                                                cdd.CanisterList[i].DispG = pFormulaComp.CanisterList[i].DispG;
                                                                cdd.CanisterList[i].DispML = pFormulaComp.CanisterList[i].DispMl;
                                                                cdd.CanisterList[i].Circuit = pFormulaComp.CanisterList[i].Circuit;
                                                            }
                                                            else
                                                            {
                                                                // Canisters beyond the first get their own combined
                                                                // record with their step count, marked as not the
                                                                // main circuit.
                                                                cdd.CanisterList.Add(new PCPCombinedCanisterData(pFormulaComp.CanisterList[i].Circuit, false, colorIntSteps[i], pFormulaComp.CanisterList[i].DispG, pFormulaComp.CanisterList[i].DispMl));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                cdd = null;
                                                for (int i = 0; i < pFormulaComp.CanisterList.Count; i++)
                                                {
                                                    // Without pump steps, the weight is divided evenly,
                                                    // for example 9 g over 3 canisters gives 3 g each.
                                                    pFormulaComp.CanisterList[i].DispG = tempDispG / pFormulaComp.CanisterList.Count;
                                                    pReturn[pFormulaComp.OriginalIndex].CanisterList[i].DispG = pFormulaComp.CanisterList[i].DispG;
                                                }
                                            }
                                        }
                                        // Only doses above the autocalibration threshold that
                                        // ended in tolerance are stored for reuse.
                                        if (cdd != null && pFormulaComp.ReqG > _Calibration.GetItemFromCircuit(pFormulaComp.Circuit).GravimetricAutoCalibrationThrG && pReturn[pFormulaComp.OriginalIndex].IsInTolerance())
                                        {
                                            _CombinedOK.Add(cdd);
                                        }
                                    }
                                    // End-of-dispense is sent after the start, whatever the
                                    // outcome.
                                    sdc.EndOfDispense();

                                    _ActualFormula.NowDispensing.Clear();
                                    // Live volumetric slots are cleared so a later poll does not
                                    // credit volumetric progress during this gravimetric path.
                                    _ActualVolumetricDosing = null;
                                }
                            }
                            // An abort flagged by the scale status handler is reported as a scale
                            // communication error, not as a user abort.
                            if (abortDisp && pReturn.eResult == E_DispenseResult.NoError)
                            {
                                // A NoError last command means the stop came from the wait or from
                                // an abort, not from a failed write.
                                if (result.eResult == E_MessageResult.NoError)
                                {
                                    if (_AbortSent)
                                    {
                                        if (_ScaleCommunicationError)
                                        {
                                            pReturn.eResult = E_DispenseResult.CommunicationWithScaleError;
                                            _ScaleCommunicationError = false;
                                        }
                                        else
                                        {
                                            pReturn.eResult = E_DispenseResult.Aborted;
                                        }
                                    }
                                    else
                                    {
                                        pReturn.eResult = E_DispenseResult.UnKnown;
                                    }
                                }
                                else
                                {
                                    switch (result.eResult)
                                    {
                                        case E_MessageResult.InvalidChecksum:
                                        case E_MessageResult.InvalidEcho:
                                        case E_MessageResult.InvalidNumberOfBytesRead:
                                            pReturn.eResult = E_DispenseResult.CommunicationError;
                                            break;
                                        case E_MessageResult.InvalidMessageSelected:
                                        case E_MessageResult.InvalidParameterForTheGivenMessage:
                                            pReturn.eResult = E_DispenseResult.DispenserDriverError;
                                            break;
                                        case E_MessageResult.IOPortNotOpened:
                                            pReturn.eResult = E_DispenseResult.IHERODrvException;
                                            break;
                                    }
                                }
                            }
                            if (_ActualFormula != null)
                            {
                                _ActualFormula.NowDispensing.Clear();
                            }
                        }
                        else
                        {

                            // A failed tare is reported as ScaleIsInTareMode.
                            pReturn.eResult = E_DispenseResult.ScaleIsInTareMode;
                        }
                    }
                    else
                    {
                        pReturn.eResult = E_DispenseResult.ScaleNotPresent;
                    }
                }
                else
                {
                    // A component that is not dispensable counts as NoError and nothing is sent to
                    // the board.
                    pReturn.eResult = E_DispenseResult.NoError;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                pReturn.eResult = E_DispenseResult.IHERODrvException;
            }
            // Cleared so a scale error from this component cannot affect the next one.
            _ScaleCommunicationError = false;
        }

        /// <summary>
        /// Gravimetric dosing for boards without gravimetric firmware. It uses volumetric pulses
        /// measured on the scale. A first shot dispenses half of the target and is used to correct
        /// the step count, then small top-up shots follow until the weight is in tolerance, and
        /// finally a reverse stroke restores the suck-back.
        /// </summary>
        private void VolumetricWithWeightControlDispenseComp(DispensingFormula pFormula, DispensingFormulaComp pFormulaComp, DispensingFormulaReport pReturn, bool pDoTare)
        {
            try
            {
                GARDENIAVolumetricCalibrationList dList = new GARDENIAVolumetricCalibrationList();
                List<GARDENIAWriteVolumetricDispenseDataArgs> disList = new List<GARDENIAWriteVolumetricDispenseDataArgs>();
                List<double> expMl = new List<double>();
                // The main circuit's calibration provides the thresholds, security percentage,
                // drop size and suck-back used below.
                GARDENIACalibrationData cal = (GARDENIACalibrationData)_Calibration.GetItemFromCircuit(pFormulaComp.Circuit);
                // reqG is what remains after any quantity already dispensed in an earlier phase of
                // the formula.
                double reqG = pFormulaComp.ReqG - pFormulaComp.PreviousDispG;
                // When the component has no tolerance, the one from the circuit calibration is
                // used, or an empty default when that is missing too.
                if (pFormulaComp.MaximumTolerance == null)
                {
                    if (cal.MaximumTolerance != null)
                    {
                        pFormulaComp.MaximumTolerance = cal.MaximumTolerance;
                    }
                    else
                    {
                        pFormulaComp.MaximumTolerance = new DispensingTolerance();
                    }
                }
                // Tolerance is in grams for the full request, not for the remainder.
                double tolWeight = pFormulaComp.MaximumTolerance.GetToleranceG(pFormulaComp.ReqG);
                // Requests smaller than half the tolerance are not dispensed at all. With a serial
                // scale, that threshold is at least half a display digit. For example, a scale
                // with 2 digits has a resolution of 0.01 g and a minimum of 0.005 g.
                double minPesoPistolaG = tolWeight / 2;
                if (_ScaleDrv != null && _ScaleDrv.ScaleMode == E_ScaleMode.Serial)
                {
                    try
                    {
                        double tolForScale = Math.Pow(10, -_ScaleDrv.ScaleDigits);
                        minPesoPistolaG = Math.Max(minPesoPistolaG, tolForScale / 2);
                    }
                    catch
                    {
                    }
                }
                // The threshold is compared with the full ReqG, not with the remainder after an
                // earlier phase.
                if (pFormulaComp.ReqG > minPesoPistolaG)
                {
                    if (CheckForStartScale())
                    {
                        // gravPistol is the weight above which the half-dose learning shot is
                        // worth doing. For a gravimetric multi-canister component, the thresholds
                        // of all its canisters are added together.
                        double gravPistol = _Calibration.GetItemFromCircuit(pFormulaComp.Circuit).GravimetricAutoCalibrationThrG;
                        if (pFormulaComp.IsMultiCanister && pFormulaComp.DispensingType == E_DispensingType.Gravimetric)
                        {
                            for (int i = 0; i < pFormulaComp.CanisterList.Count; i++)
                            {
                                if (pFormulaComp.CanisterList[i].Circuit != pFormulaComp.Circuit)
                                {
                                    gravPistol = gravPistol + _Calibration.GetItemFromCircuit(pFormulaComp.CanisterList[i].Circuit).GravimetricAutoCalibrationThrG;
                                }
                            }
                        }
                        // Without pDoTare the scale is assumed to be tared already.
                        E_TareResult tareResult = E_TareResult.Ok;
                        if (pDoTare)
                        {
                            tareResult = _ScaleDrv.Tare();
                        }
                        if (tareResult == E_TareResult.Ok)
                        {
                            // Below gravPistol the learning shot is skipped and the top-up loop
                            // alone fills the amount.
                            if (pFormulaComp.ReqG > gravPistol)
                            {
                                double reqGForGrav = reqG;
                                if (pFormulaComp.DispensingType == E_DispensingType.Gravimetric)
                                {
                                    // For gravimetric components a safety percentage is removed
                                    // first, so the learning shot cannot overshoot. For example,
                                    // 100 g with 10 % gives 90 g, and the shot is 45 g.
                                    reqGForGrav = reqGForGrav - (reqG * cal.GravimetricVolumetricSecurityPerc / 100);
                                }
                                double reqGForGravWithSecurity = reqGForGrav / 2;
                                double gravForCan = reqGForGravWithSecurity;
                                if (pFormulaComp.IsMultiCanister)
                                {
                                    // For a multi-canister component the shot is split evenly
                                    // across the canisters, and each gets the same ml value: grams
                                    // divided by Sw.
                                    gravForCan = gravForCan / pFormulaComp.CanisterList.Count;
                                }
                                GARDENIAGetVolumetricCalibrationResult g = new GARDENIAGetVolumetricCalibrationResult(pFormulaComp);
                                expMl = new List<double>();
                                if (!pFormulaComp.IsMultiCanister)
                                {
                                    // Grams are converted to ml by dividing by Sw before
                                    // calibration. The same value is recorded as the expected ml.
                                    g.AddCalibration(GetVolumetricCalibration(pFormulaComp.Circuit, gravForCan / pFormulaComp.Sw));
                                    expMl.Add(gravForCan / pFormulaComp.Sw);
                                }
                                else
                                {
                                    for (int j = 0; j < pFormulaComp.CanisterList.Count; j++)
                                    {
                                        g.AddCalibration(GetVolumetricCalibration(pFormulaComp.CanisterList[j].Circuit, gravForCan / pFormulaComp.Sw));
                                        expMl.Add(gravForCan / pFormulaComp.Sw);
                                    }
                                }
                                g.ExpectedMlList = expMl;
                                GARDENIAVolumetricCalibrationList gList = new GARDENIAVolumetricCalibrationList();
                                disList = new List<GARDENIAWriteVolumetricDispenseDataArgs>();
                                gList.Add(g);
                                // The shot is ordered by board index.
                                disList = gList.GetDispensingList(E_SortingMode.ByBoardIndex);
                                // No tare here: the scale was tared once at the top, so dg is the
                                // cumulative weight since that tare.
                                double dg = DispenseVolumetricDispensingList(pFormula, pReturn, disList, false);
                                // A positive weight is the scale reading since the tare. It is
                                // written to the component, or split evenly across canisters.
                                if (dg > 0)
                                {
                                    if (!pFormulaComp.IsMultiCanister)
                                    {
                                        pFormulaComp.DispG = dg;
                                    }
                                    else
                                    {
                                        for (int i = 0; i < pFormulaComp.CanisterList.Count; i++)
                                        {
                                            pFormulaComp.CanisterList[i].DispG = dg / pFormulaComp.CanisterList.Count;
                                        }
                                    }
                                }
                                else
                                {
                                    pReturn.eResult = E_DispenseResult.CommunicationWithScaleError;
                                }
                                if (pReturn.eResult == E_DispenseResult.NoError && dg > 0)
                                {
                                    // The shot is trusted for correction only when it lands within
                                    // twice the autocalibration tolerance of the half target. An
                                    // outlier leaves the correction to the top-up loop.
                                    double tol = 2 * cal.GravimetricAutocalibrationTolerance.GetToleranceG(reqGForGrav, true);
                                    if (dg >= reqGForGravWithSecurity - tol && dg <= reqGForGravWithSecurity + tol)
                                    {
                                        GARDENIAGetVolumetricCalibrationResult vol = null;
                                        // If the learning shot already lands in tolerance, no
                                        // correction shot is sent and vol stays null.
                                        if (!pFormulaComp.IsInTolerance())
                                        {
                                            vol = new GARDENIAGetVolumetricCalibrationResult(pFormulaComp);
                                            vol.AddCalibration(g);
                                            // The remaining weight is scaled by steps per gram
                                            // measured in the shot. For example, 2000 steps that
                                            // gave 44 g, with 90 g targeted, gives round(46 × 2000
                                            // / 44) = 2091 steps.
                                            double dif = reqGForGrav - dg;
                                            expMl = new List<double>();
                                            for (int j = 0; j < g.Count; j++)
                                            {
                                                vol.StepsList[j] = (int)Math.Round((dif * g.StepsList[j]) / dg, 0);
                                                // The expected ml for the correction is the
                                                // remaining weight split evenly over the
                                                // calibrations and converted by Sw.
                                                expMl.Add((dif / g.Count) / pFormulaComp.Sw);
                                            }
                                            vol.ExpectedMlList = expMl;
                                            GARDENIAVolumetricCalibrationList volList = new GARDENIAVolumetricCalibrationList();
                                            disList = new List<GARDENIAWriteVolumetricDispenseDataArgs>();
                                            volList.Add(vol);
                                            disList = volList.GetDispensingList(E_SortingMode.ByBoardIndex);
                                            // No tare again, so dg2 is the total weight since the
                                            // first tare and replaces DispG.
                                            double dg2 = DispenseVolumetricDispensingList(pFormula, pReturn, disList, false);
                                            if (dg2 > 0)
                                            {
                                                if (!pFormulaComp.IsMultiCanister)
                                                {
                                                    pFormulaComp.DispG = dg2;
                                                }
                                                else
                                                {
                                                    for (int j = 0; j < pFormulaComp.CanisterList.Count; j++)
                                                    {
                                                        pFormulaComp.CanisterList[j].DispG = dg2 / pFormulaComp.CanisterList.Count;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                pReturn.eResult = E_DispenseResult.CommunicationWithScaleError;
                                            }
                                        }
                                        // A Combined component that ends in tolerance is stored in
                                        // _CombinedOK together with its steps, so later formulas
                                        // can reuse it through GetFormulaCombinedDispensingList
                                        // and the multi-canister optimization.
                                        if (pFormulaComp.DispensingType == E_DispensingType.Combined && pFormulaComp.IsInTolerance())
                                        {
                                            // vol is null when no correction shot was needed.
                                            PCPCombinedDispenseData s = new PCPCombinedDispenseData(g, vol, pFormulaComp, pFormulaComp.DispG, pFormulaComp.DispMl);
                                            s.CanisterList = new List<PCPCombinedCanisterData>();
                                            if (!pFormulaComp.IsMultiCanister)
                                            {
                                                s.CanisterList.Add(new PCPCombinedCanisterData(pFormulaComp.Circuit, true, 0, pFormulaComp.DispG, pFormulaComp.DispMl));
                                            }
                                            else
                                            {
                                                for (int j = 0; j < pFormulaComp.CanisterList.Count; j++)
                                                {
                                                    s.CanisterList.Add(new PCPCombinedCanisterData(pFormulaComp.CanisterList[j].Circuit, j == 0, 0, pFormulaComp.CanisterList[j].DispG, pFormulaComp.CanisterList[j].DispMl));
                                                }
                                            }
                                            _CombinedOK.Add(s);
                                        }
                                    }
                                }
                            }
                            // ok marks the first top-up, the only one that adds the suck-back
                            // steps.
                            bool ok = true;
                            bool disp = false;
                            // Top-up loop. It repeats while the weight is out of tolerance, below
                            // target and no error has been recorded. A top-up never continues past
                            // the requested weight.
                            while (!pFormulaComp.IsInTolerance() && pFormulaComp.DispG < pFormulaComp.ReqG && pReturn.eResult == E_DispenseResult.NoError)
                            {
                                bool multCani = false;
                                // The shortfall is measured from reqG, the part left after earlier
                                // phases. For example, 20 g required, 18 g dispensed and 10 %
                                // security gives 2 - 0.2 = 1.8 g.
                                double reqGForGravure = reqG - pFormulaComp.DispG;
                                // Each top-up aims at the shortfall minus the safety percentage,
                                // so the target is approached from below.
                                reqGForGravure = reqGForGravure - (reqGForGravure * cal.GravimetricVolumetricSecurityPerc / 100);
                                double correctedReqGForGravure = reqGForGravure;
                                // The multi-canister split is used only when the remaining amount
                                // reaches both multi-canister thresholds. The security amount in
                                // ml is converted to grams through Sw, removed, and the rest
                                // divided per canister. Otherwise only the main circuit doses.
                                if (pFormulaComp.IsMultiCanister && reqGForGravure >= _Calibration.MultiCanister.GravimetricThresholdML && reqGForGravure >= _Calibration.MultiCanister.GravimetricSecurityML)
                                {
                                    // For example, 6 g remaining, 1 ml security, Sw 1.5 and 2
                                    // canisters gives (6 - 1.5) / 2 = 2.25 g per canister.
                                    correctedReqGForGravure = (correctedReqGForGravure - (_Calibration.MultiCanister.GravimetricSecurityML * pFormulaComp.Sw)) / pFormulaComp.CanisterList.Count;
                                    multCani = true;
                                }
                                GARDENIAGetVolumetricCalibrationResult hte = new GARDENIAGetVolumetricCalibrationResult(pFormulaComp);
                                expMl = new List<double>();
                                if (!multCani)
                                {
                                    hte.AddCalibration(GetVolumetricCalibration(pFormulaComp.Circuit, correctedReqGForGravure / pFormulaComp.Sw));
                                    expMl.Add((correctedReqGForGravure) / pFormulaComp.Sw);
                                }
                                else
                                {
                                    for (int j = 0; j < pFormulaComp.CanisterList.Count; j++)
                                    {
                                        hte.AddCalibration(GetVolumetricCalibration(pFormulaComp.CanisterList[j].Circuit, correctedReqGForGravure / pFormulaComp.Sw));
                                        expMl.Add((correctedReqGForGravure) / pFormulaComp.Sw);
                                    }
                                }
                                hte.ExpectedMlList = expMl;
                                GARDENIAVolumetricCalibrationList htelList = new GARDENIAVolumetricCalibrationList();
                                disList = new List<GARDENIAWriteVolumetricDispenseDataArgs>();
                                htelList.Add(hte);
                                disList = htelList.GetDispensingList(E_SortingMode.ByBoardIndex);
                                // When both the tolerance and the remainder are below 1.5 drops,
                                // the shot is forced to half a drop, so a single pulse cannot jump
                                // over the tolerance window.
                                if ((tolWeight / pFormulaComp.Sw) < cal.OneDropMl * 1.5 && correctedReqGForGravure < cal.OneDropMl * 1.5 && cal.OneDropSteps > 2)
                                {
                                    // Half a drop is rounded: for example, 7 drop steps give
                                    // Math.Round(3.5) = 4.
                                    disList[0].Steps[0] = (int)Math.Round(cal.OneDropSteps / 2d);
                                }
                                // Only the first top-up includes the suck-back steps. Later ones
                                // start with the paint already at the nozzle, because suck-back is
                                // disabled on each shot.
                                if (ok)
                                {
                                    // The suck-back distance is added so the first shot also
                                    // refills the nozzle.
                                    disList[0].Steps[0] = disList[0].Steps[0] + disList[0].SuckBackSteps[0];
                                }
                                disList[0].SuckBackSteps[0] = 0;
                                // The suck-back wait is reused as a settling pause equal to the
                                // scale's initial steady-weight wait before reading.
                                disList[0].SuckBackWaitingTime[0] = _ScaleDrv.DefaultGetSteadyWeightInitialWaiting;
                                // No tare: de is the total weight since the tare at the top and
                                // replaces the previous reading.
                                double de = DispenseVolumetricDispensingList(pFormula, pReturn, disList, false);
                                disp = true;
                                if (de > 0)
                                {
                                    if (!multCani)
                                    {
                                        if (!pFormulaComp.IsMultiCanister)
                                        {
                                            pFormulaComp.DispG = de;
                                        }
                                        else
                                        {
                                            // For a multi-canister component dosed by the main
                                            // circuit only, canister 0 takes the measured total
                                            // minus what the other canisters already hold.
                                            double sum = 0;
                                            for (int j = 1; j < pFormulaComp.CanisterList.Count; j++)
                                            {
                                                sum = sum + pFormulaComp.CanisterList[j].DispG;
                                            }
                                            // Canisters other than the first keep their earlier
                                            // grams, and canister 0 takes the difference.
                                            pFormulaComp.CanisterList[0].DispG = de - sum;
                                        }
                                    }
                                    else
                                    {
                                        for (int j = 0; j < pFormulaComp.CanisterList.Count; j++)
                                        {
                                            pFormulaComp.CanisterList[j].DispG = de / pFormulaComp.CanisterList.Count;
                                        }
                                    }
                                }
                                else
                                {
                                    pReturn.eResult = E_DispenseResult.CommunicationWithScaleError;
                                }
                                // After the first top-up, later shots no longer add suck-back
                                // steps.
                                ok = false;
                            }
                            // After any top-up, one reverse stroke of the calibrated suck-back
                            // steps is run on the main circuit, because the top-ups themselves ran
                            // without suck-back.
                            if (disp)
                            {
                                disList = new List<GARDENIAWriteVolumetricDispenseDataArgs>();
                                GARDENIABoardIndexCircuits bic = new GARDENIABoardIndexCircuits(pFormulaComp.Circuit);
                                // A single dosing step for the main circuit's board and pump.
                                GARDENIAWriteVolumetricDispenseDataArgs clearSuckBack = new GARDENIAWriteVolumetricDispenseDataArgs(bic.BoardIndex, 1);
                                clearSuckBack.ExpectedMl[0] = 0;
                                clearSuckBack.FormulaIndex[0] = 0;
                                clearSuckBack.OriginaFormulaIndex[0] = pFormulaComp.OriginalIndex;
                                if (!pFormulaComp.IsMultiCanister)
                                {
                                    clearSuckBack.MultiCanisterIndex[0] = -1;
                                }
                                else
                                {
                                    clearSuckBack.MultiCanisterIndex[0] = 0;
                                }
                                clearSuckBack.SuckBackSteps[0] = 0;
                                clearSuckBack.SuckBackWaitingTime[0] = 0;
                                clearSuckBack.SuckBackSpeed[0] = 0;
                                // The calibrated suck-back steps are run in the reverse direction.
                                clearSuckBack.Steps[0] = cal.SuckBackSteps;
                                // The speed is the calibrated percentage of GARDENIADefault.MaxSpeed,
                                // rounded. For example, 50 % of a 1000 maximum gives 500.
                                clearSuckBack.CompControlWord[0].Speed = (int)Math.Round((double)cal.SuckBackSpeedPerc * GARDENIADefault.MaxSpeed / 100, 0);
                                clearSuckBack.CompControlWord[0].Direction = E_GARDENIAMotorDirection.Reverse;
                                clearSuckBack.CompControlWord[0].PumpNumberOnBoard = bic.PumpNumberOnBoard;
                                disList.Add(clearSuckBack);
                                // The returned weight is ignored, and the result only changes if
                                // this stroke fails.
                                DispenseVolumetricDispensingList(pFormula, pReturn, disList, false);
                            }
                            if (!pFormulaComp.IsMultiCanister)
                            {
                                // The component's grams are copied into the report at its original
                                // index.
                                pReturn[pFormulaComp.OriginalIndex].DispG = pFormulaComp.DispG;
                            }
                            else
                            {
                                for (int i = 0; i < pFormulaComp.CanisterList.Count; i++)
                                {
                                    pReturn[pFormulaComp.OriginalIndex].CanisterList[i].DispG = pFormulaComp.CanisterList[i].DispG;
                                }
                            }
                            // Only the main DispG is added to the total. Multi-canister shares are
                            // copied into the report but not added separately.
                            pReturn.TotalDispG += pFormulaComp.DispG;
                            pReturn.IsTotalFromScale = true;
                        }
                        else
                        {
                            pReturn.eResult = E_DispenseResult.ScaleIsInTareMode;
                        }
                    }
                    else
                    {
                        pReturn.eResult = E_DispenseResult.ScaleNotPresent;
                    }
                }
                else
                {
                    // Requests below the minimum count as done and nothing is dispensed.
                    pReturn.eResult = E_DispenseResult.NoError;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                pReturn.eResult = E_DispenseResult.IHERODrvException;
            }
            // Cleared so a scale error from this component cannot affect the next one.
            _ScaleCommunicationError = false;
        }

        public override void ShowAdvancedSettings()
        {
            ShowAdvancedSettings(false);
        }

        public override void ShowAdvancedSettings(bool pAllowEditCode)
        {
            try
            {
                // In Unknown mode the form is not shown. Any exception while showing it is
                // swallowed.
                if (Mode != E_DispenserMode.Unknown)
                {
                    frmGARDENIAServiceWindow frm = new frmGARDENIAServiceWindow(this, pAllowEditCode);
                    frm.ShowDialog();
                    // The modal form is disposed once it closes.
                    frm.Dispose();
                }
            }
            catch
            {
            }
        }

        public override void ShowManualCommands()
        {
            try
            {
                // The canister count is used as the circuit count. An error, such as a missing
                // canister list, is swallowed.
                ShowManualCommands(_Canisters.Count, null);
            }
            catch
            {
            }
        }

        public override void ShowManualCommands(int pCircuits)
        {
            try
            {
                ShowManualCommands(pCircuits, null);
            }
            catch
            {
            }
        }

        public override void ShowManualCommands(int pCircuits, Form pOwnerForm)
        {
            try
            {
                if (Mode != E_DispenserMode.Unknown)
                {
                    _Log.Info("Opening manual commands page");
                    frmGARDENIAManualCommands frm = new frmGARDENIAManualCommands(this, pCircuits, pOwnerForm);
                    frm.ShowDialog();
                    frm.Dispose();
                    _Log.Info("Manual commands page used");
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }


        public void ShowSettings()
        {
            ShowSettings(false);
        }

        public void ShowSettings(bool pOpenCTMPCPDedicatedForm)
        {
            try
            {
                if (Mode != E_DispenserMode.Unknown)
                {
                    _Log.Info("Opening settings page");
                    // The form opens either the dedicated CTM page or the regular settings page.
                    frmSettings frm = new frmSettings(this, (pOpenCTMPCPDedicatedForm ? E_PCPfrmSettingsMode.OpenCTMPCPDedicatedForm : E_PCPfrmSettingsMode.GoToPCPSettings));
                    frm.ShowDialog();
                    frm.Dispose();
                    _Log.Info("Settings page closed");
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        public void ShowCanisters()
        {
            ShowCanisters(true);
        }

        /// <summary>
        /// With an external handler, service login is granted temporarily and the previous login is
        /// restored afterwards.
        /// </summary>
        public void ShowCanisters(bool pAllowEditCode)
        {
            try
            {
                if (Mode != E_DispenserMode.Unknown)
                {
                    // When an external handler is attached, it shows the canisters instead of the
                    // built-in form.
                    if (IsShowCanisterNeededEventHandled())
                    {
                        E_LoginType lt = _LoginType;
                        if (pAllowEditCode)
                        {
                            // Service login is set only while the handler runs.
                            _LoginType = E_LoginType.ServiceLogin;
                        }
                        OnShowCanisterNeeded();
                        _LoginType = lt;
                    }
                    else
                    {
                        frmGARDENIACanisters frm = new frmGARDENIACanisters(this, pAllowEditCode);
                        frm.ShowDialog();
                        frm.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion
        #region Events

        public event TELREVEXUpdateFirmwareFailedEventHendler UpdateFirmwareFailed;

        /// <summary>
        /// UpdateBoardFirmware reads Retry from these arguments after this call.
        /// </summary>
        protected virtual void OnUpdateFirmwareFailed(TELREVEXUpdateFirmwareFailedEventArgs e)
        {
            if (UpdateFirmwareFailed != null)
            {
                UpdateFirmwareFailed(this, e);
            }
        }

        public event EventHandler PurgeSettingsPageRequired;
        /// <summary>
        /// Raises the event with empty arguments when handlers are attached.
        /// </summary>
        public virtual void OnPurgeSettingsPageRequired()
        {
            if (PurgeSettingsPageRequired != null)
            {
                PurgeSettingsPageRequired(this, EventArgs.Empty);
            }
        }

        #endregion
        #region Bilancia

        /// <summary>
        /// Initialize the default scale object according to the selected scale plugin.
        /// If it is null no scale object is initializated
        /// </summary>
        /// <returns>True if initialization is successfull</returns>
        public bool InitializeScale()
        {
            bool returnb = false;
            try
            {
                // An existing scale that has been assigned a mode is disconnected and its handlers
                // removed before the plugin's selection replaces it.
                if (_ScaleDrv != null && _ScaleDrv.ScaleMode != E_ScaleMode.NotAssigned)
                {
                    _ScaleDrv.Disconnect();
                    try
                    {
                        _ScaleDrv.ScaleStatusChanged -= new ScaleStatusChangedEventHandler(_ScaleDrv_ScaleStatusChanged);
                        _ScaleDrv.WeightReceived -= new WeightReceivedEventHandler(_ScaleDrv_WeightReceived);
                    }
                    catch
                    {
                    }
                }
                // A null selection leaves no scale, and the method returns false.
                _ScaleDrv = _Settings.ScalePlugin.GetSelectedScale(); 
                if (_ScaleDrv != null)
                {
                    returnb = true;
                    // Handlers are hooked on every new scale, so weights and scale errors reach
                    // the board logic.
                    _ScaleDrv.ScaleStatusChanged += new ScaleStatusChangedEventHandler(_ScaleDrv_ScaleStatusChanged);
                    _ScaleDrv.WeightReceived += new WeightReceivedEventHandler(_ScaleDrv_WeightReceived);
                    _ScaleDrv.DeviceUnit.Factor = 0.001;
                    _ScaleDrv.DeviceUnit.MinDigitsShown = 0;
                    _ScaleDrv.DeviceUnit.MaxDigitsShown = 0;
                }
                return returnb;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Forwards each scale reading to the board, which needs it for gravimetric firmware
        /// dosing. With two boards it targets the one in gravimetric dispensing. It retries once
        /// and aborts the dispense when both writes fail during gravimetric dispensing.
        /// </summary>
        void _ScaleDrv_WeightReceived(object sender, WeightReceivedArgs pWeight)
        {
            try
            {
                if (_Drv.IsConnected && IsGravimetricSupported)
                {
                    // The board index starts at -1 and is set only when a board in gravimetric
                    // dispensing is found.
                    PCPWriteScaleWeightArgs wa = new PCPWriteScaleWeightArgs(-1);
                    wa.DeviceWeight = (int)pWeight.DeviceWeight;
                    wa.IsWeightSteady = pWeight.IsSteady;
                    #region Cerco la scheda in cui si sta dispensando
                    try
                    {
                        // With two boards, the status of each sub-board picks the one that is
                        // dosing gravimetrically.
                        if (_Drv.SPDrv.Count > 1 && _Status.StatusEnum == E_GARDENIAStatus.GravimetricDispensing)
                        {
                            for (int i = 0; i < _Drv.SPDrv.Count && wa.BoardIndex < 0; i++)
                            {
                                if (_Status.Boards[i].StatusEnum == E_GARDENIAStatus.GravimetricDispensing)
                                {
                                    wa.BoardIndex = i;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                    #endregion
                    GARDENIACmdResult result = _Drv.WriteScaleWeight(wa);
                    if (result.eResult != E_MessageResult.NoError)
                    {
                        // A failed write is retried once. If both writes fail during gravimetric
                        // dispensing, the dispense is aborted.
                        result = _Drv.WriteScaleWeight(wa);
                        if (result.eResult != E_MessageResult.NoError)
                        {
                            if (_Status.StatusEnum == E_GARDENIAStatus.GravimetricDispensing)
                            {
                                this.Abort();
                            }
                        }
                    }
                    // The live weight is shown on the components currently dispensing.
                    if (result.eResult == E_MessageResult.NoError && _Status.StatusEnum == E_GARDENIAStatus.GravimetricDispensing && _ActualFormula != null && _ActualFormula.NowDispensing != null && _ActualFormula.NowDispensing.Count > 0)
                    {
                        for (int i = 0; i < _ActualFormula.NowDispensing.Count; i++)
                        {
                            // The live weight replaces the grams of every component listed as
                            // dispensing now.
                            _ActualFormula[_ActualFormula.NowDispensing[i]].DispG = pWeight.PCWeight;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// A scale error during gravimetric dispensing aborts the dispense and flags it, so the
        /// result becomes CommunicationWithScaleError.
        /// </summary>
        void _ScaleDrv_ScaleStatusChanged(object sender, ScaleStatusChangedArgs pStatus)
        {
            try
            {
                // Scale errors matter only during gravimetric dispensing. At any other time they
                // are ignored.
                if (pStatus.IsInError && _Drv.IsConnected)
                {
                    if (_Status.StatusEnum == E_GARDENIAStatus.GravimetricDispensing)
                    {
                        // The flag is set before Abort, so the result is reported as a scale error
                        // and not as a user abort.
                        _ScaleCommunicationError = true;
                        this.Abort();
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        public bool ScaleConnect()
        {
            bool returnb = false;
            try
            {
                if (_ScaleDrv != null)
                {
                    // Without a scale the result is false. Connection errors are logged and return
                    // false.
                    returnb = _ScaleDrv.Connect();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                returnb = false;
            }
            return returnb;
        }

        public void ScaleDisconnect()
        {
            try
            {
                if (_ScaleDrv != null)
                {
                    // Disconnects only an existing scale. Exceptions are rethrown.
                    _ScaleDrv.Disconnect();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Clears the scale error flag, creates the scale when it is missing, and connects it when
        /// its mode is NotAssigned.
        /// </summary>
        public bool CheckForStartScale()
        {
            bool returnb = false;
            try
            {
                // The error flag is cleared first, so each dispense starts without a stale scale
                // error.
                _ScaleCommunicationError = false;
                returnb = true;
                if (_ScaleDrv == null)
                {
                    // A missing scale is created from the plugin, and creation failure returns
                    // false.
                    returnb = InitializeScale();

                }
                if (returnb && _ScaleDrv.ScaleMode == E_ScaleMode.NotAssigned)
                {
                    // A scale already assigned a mode is taken as connected, and Connect is not
                    // called again.
                    returnb = _ScaleDrv.Connect();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                returnb = false;
            }
            return returnb;
        }

        #endregion
        #region Self Referenced Variables

        /// <summary>
        /// One static logger shared by every instance of this dispenser.
        /// </summary>
        private static readonly velveVex.ILog _Log = velveVex.LogManager.GetLogger("GARDENIADispenser");
        
        #endregion
    }
}
