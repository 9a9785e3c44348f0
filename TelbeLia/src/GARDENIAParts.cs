using System;
using VelvoVex;

namespace TelbeLia
{
    public enum E_ElevatorMovementMode
    {
        Disabled,
        UpDownBetwenCans,
        UpDownContinuoslyMoving,
        GravimetricDistribuited
    }

    public enum E_PCPAvailableDispensingType
    {
        Volumetric,
        Gravimetric,
        Combined
    }

    public enum E_PCPDispensingTypeOrder
    {
        VolumetricFirst,
        GravimetricFirst
    }

    /// <summary>Board and pump of a circuit: circuits count from 1, sixteen a board, the pump on its board from 1.</summary>
    public class GARDENIABoardIndexCircuits
    {
        public GARDENIABoardIndexCircuits(int pCircuit)
        {
            Circuit = pCircuit;
            BoardIndex = Math.Max(0, pCircuit - 1) / 16;
            PumpNumberOnBoard = Math.Max(0, pCircuit - 1) % 16 + 1;
        }

        public int Circuit { get; private set; }
        public int BoardIndex { get; private set; }
        public int PumpNumberOnBoard { get; private set; }
    }

    [Serializable]
    public class GARDENIAPurgeStepList : PurgeStepList
    {
        public GARDENIAPurgeStepList() { }

        public GARDENIAPurgeStepList(IPurgeSettings pParent, string pName, TimeSpan pAlertTime)
        {
            Parent = pParent;
            Name = pName;
            AlertTime = pAlertTime;
        }
    }

    [Serializable]
    public class GARDENIAPurgeStep : PurgeStep
    {
        public GARDENIAPurgeStep() { }

        public GARDENIAPurgeStep(GARDENIAPurgeStepList pParent, string pName, double pMl, double pSpeedPerc, int pTimes, bool pResetsAlarm)
            : this((IPurgeStepList)pParent, pName, pMl, pSpeedPerc, pTimes, pResetsAlarm, false, 0, 0) { }

        /// <summary>With pUseFixedSteps the step runs the fixed steps forward and back (an unblock) instead of a volume.</summary>
        public GARDENIAPurgeStep(IPurgeStepList pParent, string pName, double pMl, double pSpeedPerc, int pTimes, bool pResetsAlarm, bool pUseFixedSteps, int pFixedStepsForward, int pFixedStepsReverse)
        {
            Parent = pParent;
            Name = pName;
            Ml = pMl;
            SpeedPerc = pSpeedPerc;
            Times = pTimes;
            ResetsAlarm = pResetsAlarm;
            UseFixedSteps = pUseFixedSteps;
            FixedStepsForward = pFixedStepsForward;
            FixedStepsReverse = pFixedStepsReverse;
        }

        /// <summary>Whether running the step counts as a purge of the canister (an unblock does not).</summary>
        public bool ResetsAlarm { get; set; }
    }
}
