/*
 * Defines the data objects passed with the dispenser's events, plus three small enums for
 * shared-canister traffic and for the answer when a can's height is not on record. Most classes
 * take their event data in the constructor and hold it in public fields. Many also carry a field
 * that a handler overwrites to answer the code that raised the event: Handled, Result,
 * InterruptFormula, Retry, TryToRestore or ConfirmResult. Each of these starts at a fixed default,
 * and that default is what remains when no handler changes it.
 */
using System;
using hDispenserInterfaces;

namespace VelvoVex
{
    /// <summary>Kinds of shared-canister requests sent to the server of a shared canister.</summary>
    public enum E_SharedCanisterRequestType { CurrentLevel }
    /// <summary>
    /// Kinds of notice sent out when a shared canister's data changes. The single kind,
    /// CurrentLevelChanged, travels with its quantity in SharedCanisterSendNeededEventArgs.
    /// </summary>
    public enum E_SharedCanisterSendNeededType { CurrentLevelChanged }
    /// <summary>
    /// Answers a handler can give through CanHeightItemNotFoundEventArgs.Result, where Ignore is
    /// the starting value.
    /// </summary>
    public enum E_CanHeightItemNotFoundResult { Ignore, Cancel, NewCanCalibrated, CalibrateCanHeight }

    /// <summary>Answer of a steady-weight or tare request to the host's scale.</summary>
    public class GetSteadyWeightResult
    {
        /// <summary>
        /// Every field starts at false or zero, so a result that no handler touches reads as
        /// unsuccessful, not timed out, with weight 0.
        /// </summary>
        public bool Succesful = false;
        public bool IsInTimeOut = false;
        public double Weight = 0;
        public double SteadyTime = 0;

        public GetSteadyWeightResult() { }
        /// <summary>
        /// Sets only the weight and leaves Succesful false, so whoever builds a valid reading this
        /// way must also set Succesful.
        /// </summary>
        public GetSteadyWeightResult(double pWeight) { Weight = pWeight; }
    }

    public class SteadyWeightRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Created together with the arguments, so a handler can write straight into its fields
        /// without building a result first.
        /// </summary>
        public GetSteadyWeightResult eventResult = new GetSteadyWeightResult();
    }

    public class PlaceCanEventArgs : EventArgs
    {
        public int PailN;
        public int TotalPails;
        public DispensingFormula Formula;
        /// <summary>
        /// A handler sets this to true once it has dealt with the can placement. It stays false
        /// when nothing handles the event.
        /// </summary>
        public bool Handled = false;

        public PlaceCanEventArgs(int pPailN, int pTotalPails, DispensingFormula pFormula)
        {
            PailN = pPailN; TotalPails = pTotalPails; Formula = pFormula;
        }
    }

    public class StartingTerminatedDispensingEventArgs : EventArgs
    {
        public DispensingFormula Formula;
        public E_StartingTerminatedDispensing Operation;
        public bool Successful;
        public int PailN;
        public int TotalPails;
        /// <summary>
        /// Null unless set after construction, because the constructor never assigns a report.
        /// </summary>
        public DispensingFormulaReport Report = null;

        public StartingTerminatedDispensingEventArgs(DispensingFormula pFormula, E_StartingTerminatedDispensing pOperation, bool pSuccessful, int pPailN, int pTotalPails)
        {
            Formula = pFormula; Operation = pOperation; Successful = pSuccessful; PailN = pPailN; TotalPails = pTotalPails;
        }
    }

    public class SharedCanisterRequestEventArgs : EventArgs
    {
        public int Circuit;
        public int SharedCanisterNumberOnServer;
        public E_SharedCanisterRequestType RequestType;
        /// <summary>
        /// RequestResult stays 0 unless a handler answers the request. The handler should also set
        /// Handled, so the answer can be told apart from a real value of 0.
        /// </summary>
        public bool Handled = false;
        public double RequestResult = 0;

        public SharedCanisterRequestEventArgs(int pCircuit, int pSharedCanisterNumberOnServer, E_SharedCanisterRequestType pRequestType)
        {
            Circuit = pCircuit; SharedCanisterNumberOnServer = pSharedCanisterNumberOnServer; RequestType = pRequestType;
        }
    }

    public class SharedCanisterSendNeededEventArgs : EventArgs
    {
        public int Circuit;
        public int SharedCanisterNumberOnServer;
        public E_SharedCanisterSendNeededType SendType;
        public double Quantity;
        /// <summary>
        /// Left false for the handler to set once it has passed Quantity on.
        /// </summary>
        public bool Handled = false;

        public SharedCanisterSendNeededEventArgs(int pCircuit, int pSharedCanisterNumberOnServer, E_SharedCanisterSendNeededType pSendType, double pQuantity)
        {
            Circuit = pCircuit; SharedCanisterNumberOnServer = pSharedCanisterNumberOnServer; SendType = pSendType; Quantity = pQuantity;
        }
    }

    public class OverDispensedEventArgs : EventArgs
    {
        public DispensingFormulaComp Comp;
        public bool IsLastComp;
        /// <summary>
        /// Starts false, so the formula goes on unless a handler asks for it to stop. IsLastComp
        /// tells the handler whether Comp ends the formula.
        /// </summary>
        public bool InterruptFormula = false;

        public OverDispensedEventArgs(DispensingFormulaComp pComp, bool pIsLastComp)
        {
            Comp = pComp; IsLastComp = pIsLastComp;
        }
    }

    public class ControlAndDispenseFormulaEventArgs : EventArgs
    {
        public ControlAndDispenseFormulaArgs CDFormula;
        public ControlAndDispenseFormulaResult Result;

        public ControlAndDispenseFormulaEventArgs(ControlAndDispenseFormulaArgs pCDFormula, ControlAndDispenseFormulaResult pResult)
        {
            CDFormula = pCDFormula; Result = pResult;
        }
    }

    public class CanHeightItemNotFoundEventArgs : EventArgs
    {
        public CanHeightItem Item;
        /// <summary>
        /// Ignore remains unless a handler picks another E_CanHeightItemNotFoundResult.
        /// </summary>
        public E_CanHeightItemNotFoundResult Result = E_CanHeightItemNotFoundResult.Ignore;

        public CanHeightItemNotFoundEventArgs(CanHeightItem pItem) { Item = pItem; }
    }

    public class CanHeightItemCheckFailedEventArgs : EventArgs
    {
        public MoveElevatorToCanHeightResult MoveResult;
        /// <summary>
        /// Cancel is what remains when no handler chooses otherwise.
        /// </summary>
        public E_CanHeighItemCheckFailedResult Result = E_CanHeighItemCheckFailedResult.Cancel;

        public CanHeightItemCheckFailedEventArgs(MoveElevatorToCanHeightResult pMoveResult) { MoveResult = pMoveResult; }
    }

    public class AsyncDispenseFormulaResultEventArgs : EventArgs
    {
        public DispensingFormula Formula;
        public DispensingFormulaReport Report;

        public AsyncDispenseFormulaResultEventArgs(DispensingFormula pFormula, DispensingFormulaReport pReport) { Formula = pFormula; Report = pReport; }
    }

    public class AsyncControlAndDispenseFormulaResultEventArgs : EventArgs
    {
        public ControlAndDispenseFormulaArgs CDFormula;
        public ControlAndDispenseFormulaResult Result;

        public AsyncControlAndDispenseFormulaResultEventArgs(ControlAndDispenseFormulaArgs pCDFormula, ControlAndDispenseFormulaResult pResult) { CDFormula = pCDFormula; Result = pResult; }
    }

    public class AnomalousReportEventArgs : EventArgs
    {
        public DispensingFormulaReport Report;
        /// <summary>
        /// Starts empty rather than null, so a reader can use it without a null check.
        /// </summary>
        public string Message = "";
    }

    public class StatusRefreshedEventArgs : EventArgs
    {
        public IGetStatusResult Status;

        public StatusRefreshedEventArgs(IGetStatusResult pStatus) { Status = pStatus; }
    }

    public class DispensigFormulaControlFailedEventArgs : EventArgs
    {
        public DispensingFormula Formula;
        public ControlFormulaResult ControlResult;
        public E_DispensigFormulaControlFailed Result = E_DispensigFormulaControlFailed.Cancel;

        public DispensigFormulaControlFailedEventArgs(DispensingFormula pFormula, ControlFormulaResult pControlResult) { Formula = pFormula; ControlResult = pControlResult; }
    }

    public class DispenserModeChangedEventArgs : EventArgs
    {
        public E_DispenserMode PreviousMode;
        /// <summary>
        /// With no constructor, both modes are set field by field by the code that raises the
        /// event.
        /// </summary>
        public E_DispenserMode ActualMode;
    }

    public class DispenserInAlarmEventArgs : EventArgs
    {
        /// <summary>
        /// Stays false unless a handler asks for an attempt to restore from the alarm.
        /// </summary>
        public bool TryToRestore = false;
    }

    public class ConnectionFailedEventArgs : EventArgs
    {
        /// <summary>
        /// Both answers start false, so a failed connection is neither retried nor followed by the
        /// settings window unless a handler says so.
        /// </summary>
        public bool Retry = false;
        public bool ShowConnectionSettongsWindows = false;
    }

    public class ConfirmRequestEventArgs : EventArgs
    {
        public E_ConfirmRequestType ConfirmRequestType;
        /// <summary>
        /// ConfirmResult comes in through the constructor as the starting answer, and a handler may
        /// overwrite it.
        /// </summary>
        public bool ConfirmResult;
        public ControlAndDispenseFormulaArgs CDFormula;

        public ConfirmRequestEventArgs(E_ConfirmRequestType pType, bool pConfirmResult, ControlAndDispenseFormulaArgs pCDFormula)
        {
            ConfirmRequestType = pType; ConfirmResult = pConfirmResult; CDFormula = pCDFormula;
        }
    }
}
