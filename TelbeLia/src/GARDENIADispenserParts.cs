/*
 * Holds the GARDENIA calibration and dispensing data. The calibration list makes and loads one
 * calibration item per canister, and its thresholds are GARDENIA thresholds that add a suck-back
 * wait and gravimetric settings. Per-component results hold parallel lists of steps, speed,
 * circuit and board, one entry per serving canister. GARDENIAVolumetricCalibrationList turns a set
 * of these results into board commands, and reads suck-back steps and speed from the calibration
 * that owns each threshold. The gravimetric settings keep their values in range before use, and
 * the alarm manager is sized by the status alarm flag count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using hDispenserInterfaces;
using VelvoVex;

namespace TelbeLia
{
    /// <summary>The GARDENIA calibration of every circuit (one GARDENIACalibrationData a canister).</summary>
    public class GARDENIACalibrationDataList : VolumetricCalibrationDataList
    {
        public GARDENIACalibrationDataList() : base() { }
        public GARDENIACalibrationDataList(GARDENIADispenser pParent) : base(pParent) { }

        public new GARDENIACalibrationData GetItemFromCircuit(int pCircuit) { return (GARDENIACalibrationData)base.GetItemFromCircuit(pCircuit); }

        /// <summary>One GARDENIACalibrationData a canister (at least 24), each loaded from its file.</summary>
        public override bool LoadAll(int pNumberOfCanisters)
        {
            // Any exception gives false, and the list may then be left partly filled.
            try
            {
                Clear();
                bool result = true;
                // There are always at least 24 items, with circuits numbered from 1, so 10
                // canisters still give circuits 1 to 24. A failed load does not stop the loop; it
                // only makes the result false.
                for (int i = 0; i < Math.Max(24, pNumberOfCanisters); i++)
                {
                    GARDENIACalibrationData c = new GARDENIACalibrationData(this, i + 1);
                    c.SetParent(this);
                    Add(c);
                    if (!c.Load()) result = false;
                }
                // Because of the short-circuit, the multi-canister data is loaded only when every
                // canister file loaded.
                return result && _MultiCanister.Load();
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>A GARDENIA threshold: the volumetric data, its suck-back wait and its gravimetric data.</summary>
    [Serializable]
    public class GARDENIAVolumetricThresholdData : VolumetricThresholdData
    {
        /// <summary>
        /// Copied into the board command's SuckBackWaitingTime for each component dispensed with
        /// this threshold.
        /// </summary>
        public int SuckBackWaitingTimeMSec = 0;
        public bool RoundCalibrationAtDrop = false;
        /// <summary>
        /// Each threshold has its own gravimetric settings, which start at their defaults.
        /// </summary>
        public PCPGravimentricCalibrationData GravimetricCalibrationData = new PCPGravimentricCalibrationData();

        public GARDENIAVolumetricThresholdData() : base() { }

        public GARDENIAVolumetricThresholdData(double pML, double pSpeedPerc, double pTolerancePerc, double pFactor, bool pHasPoints)
            : base(pML, pSpeedPerc, pTolerancePerc, pFactor, pHasPoints) { }
    }

    public class GARDENIAVolumetricThresholdDataList : VolumetricThresholdDataList
    {
        public GARDENIAVolumetricThresholdDataList() : base(null) { }
        public GARDENIAVolumetricThresholdDataList(GARDENIACalibrationData pParent) : base(pParent) { }

        /// <summary>Every threshold of the list is a GARDENIA one: a plain threshold (a default) is taken over as one.</summary>
        public override void Add(IVolumetricThresholdData item) { base.Add(ToGARDENIA(item)); }
        /// <summary>
        /// A GARDENIA-typed argument binds here and needs no conversion.
        /// </summary>
        public void Add(GARDENIAVolumetricThresholdData item) { base.Add(item); }
        public override void Insert(int index, IVolumetricThresholdData item) { base.Insert(index, ToGARDENIA(item)); }

        /// <summary>
        /// A GARDENIA threshold or null is returned as it is. Otherwise a GARDENIA threshold is
        /// built from the same values, with a suck-back wait of 0 and default gravimetric data, and
        /// the same point objects are added to it.
        /// </summary>
        private static GARDENIAVolumetricThresholdData ToGARDENIA(IVolumetricThresholdData item)
        {
            GARDENIAVolumetricThresholdData g = item as GARDENIAVolumetricThresholdData;
            if (g != null || item == null) return g;
            g = new GARDENIAVolumetricThresholdData(item.ML, item.SpeedPerc, item.TolerancePerc, item.Factor, item.HasPoints);
            foreach (VolumetricCalibrationPoint p in item.Points) g.Points.Add(p);
            return g;
        }
        /// <summary>
        /// The setter takes only GARDENIA thresholds, so it skips the conversion.
        /// </summary>
        public new GARDENIAVolumetricThresholdData this[int index] { get { return (GARDENIAVolumetricThresholdData)base[index]; } set { base[index] = value; } }
        public new GARDENIAVolumetricThresholdData GlobalThreshold { get { return (GARDENIAVolumetricThresholdData)base.GlobalThreshold; } }
        public new GARDENIAVolumetricThresholdData GetThresholdFromML(double pML) { return (GARDENIAVolumetricThresholdData)base.GetThresholdFromML(pML); }
    }

    /// <summary>The steps and speed for a component: one entry per canister that serves it.</summary>
    public class GARDENIAGetVolumetricCalibrationResult
    {
        public DispensingFormulaComp FormulaComp;
        public int Circuit;
        public double ReqMl;
        /// <summary>
        /// These lists are parallel: index i of each describes the same canister entry, and Count
        /// is read from StepsList.
        /// </summary>
        public List<GARDENIAVolumetricThresholdData> ThresholdDataList = new List<GARDENIAVolumetricThresholdData>();
        public List<int> StepsList = new List<int>();
        public List<double> SpeedPercList = new List<double>();
        public List<int> CircuitList = new List<int>();
        public List<int> BoardIndexList = new List<int>();
        public List<double> ExpectedMlList = new List<double>();

        public GARDENIAGetVolumetricCalibrationResult(DispensingFormulaComp pFormulaComp)
        {
            FormulaComp = pFormulaComp;
            Circuit = pFormulaComp.Circuit;
            ReqMl = pFormulaComp.ReqMl;
        }

        public GARDENIAGetVolumetricCalibrationResult(int pCircuit, double pReqMl)
        {
            Circuit = pCircuit;
            ReqMl = pReqMl;
        }

        public int Count { get { return StepsList.Count; } }

        /// <summary>
        /// Each entry records this result's Circuit and the whole ReqMl as its expected
        /// millilitres.
        /// </summary>
        public void AddCalibration(GARDENIAVolumetricThresholdData pThr, int pSteps, int pBoardIndex)
        {
            ThresholdDataList.Add(pThr);
            StepsList.Add(pSteps);
            SpeedPercList.Add(pThr.SpeedPerc);
            CircuitList.Add(Circuit);
            BoardIndexList.Add(pBoardIndex);
            ExpectedMlList.Add(ReqMl);
        }

        /// <summary>
        /// Appends the other result's entries as they are, keeping their own circuits and boards.
        /// </summary>
        public void AddCalibration(GARDENIAGetVolumetricCalibrationResult pOther)
        {
            ThresholdDataList.AddRange(pOther.ThresholdDataList);
            StepsList.AddRange(pOther.StepsList);
            SpeedPercList.AddRange(pOther.SpeedPercList);
            CircuitList.AddRange(pOther.CircuitList);
            BoardIndexList.AddRange(pOther.BoardIndexList);
            ExpectedMlList.AddRange(pOther.ExpectedMlList);
        }
    }

    public class GARDENIAVolumetricCalibrationList : List<GARDENIAGetVolumetricCalibrationResult>
    {
        /// <summary>
        /// The board commands: one per board and at most ten components each; ByBoardIndex keeps a
        /// board's components together, any other order keeps the formula's.
        /// </summary>
        public List<GARDENIAWriteVolumetricDispenseDataArgs> GetDispensingList(E_SortingMode pSortingMode)
        {
            // Flattens the results into (result index, entry index) pairs in formula order.
            List<KeyValuePair<int, int>> items = new List<KeyValuePair<int, int>>();
            for (int i = 0; i < Count; i++)
                for (int j = 0; j < this[i].Count; j++) items.Add(new KeyValuePair<int, int>(i, j));
            // Sorts by board index, and ties keep their flattened position. For example, boards
            // [2, 1, 2] become the order 1, 2, 2, with the two board-2 entries in their first
            // order.
            if (pSortingMode == E_SortingMode.ByBoardIndex)
                items = items.Select((x, n) => new { x, n }).OrderBy(a => this[a.x.Key].BoardIndexList[a.x.Value]).ThenBy(a => a.n).Select(a => a.x).ToList();

            List<GARDENIAWriteVolumetricDispenseDataArgs> list = new List<GARDENIAWriteVolumetricDispenseDataArgs>();
            GARDENIAWriteVolumetricDispenseDataArgs args = null;
            foreach (KeyValuePair<int, int> it in items)
            {
                GARDENIAGetVolumetricCalibrationResult r = this[it.Key];
                int j = it.Value;
                // Only consecutive entries for the same board share a command, so boards 1, 2, 1
                // in formula order give three commands. Twelve consecutive entries on one board
                // give two commands, of 10 and 2 components.
                if (args == null || args.BoardIndex != r.BoardIndexList[j] || args.NumberOfComponents >= 10)
                {
                    args = new GARDENIAWriteVolumetricDispenseDataArgs(r.BoardIndexList[j]);
                    list.Add(args);
                }
                int k = args.NumberOfComponents;
                GARDENIAVolumetricThresholdData thr = r.ThresholdDataList[j];
                // The owning calibration is reached through the threshold's list. When it is
                // missing, this component's suck-back steps and speed are left as the command
                // holds them.
                GARDENIACalibrationData cal = thr.Parent == null ? null : thr.Parent.Parent as GARDENIACalibrationData;
                args.CompControlWord[k].Circuit = r.CircuitList[j];
                args.CompControlWord[k].SpeedPerc = r.SpeedPercList[j];
                args.Steps[k] = r.StepsList[j];
                args.ExpectedMl[k] = r.ExpectedMlList[j];
                // Both formula indexes get OriginalIndex, or -1 when the result was built from a
                // circuit and millilitres only.
                args.FormulaIndex[k] = r.FormulaComp == null ? -1 : r.FormulaComp.OriginalIndex;
                args.OriginaFormulaIndex[k] = r.FormulaComp == null ? -1 : r.FormulaComp.OriginalIndex;
                // The entry index is sent only when the component is split over more than one
                // canister.
                args.MultiCanisterIndex[k] = r.Count > 1 ? j : -1;
                args.SuckBackWaitingTime[k] = thr.SuckBackWaitingTimeMSec;
                if (cal != null)
                {
                    args.SuckBackSteps[k] = cal.SuckBackSteps;
                    // Converts a percent to the 12-bit speed field: 50% gives (int)(50 × 4095 /
                    // 100) = 2047.
                    args.SuckBackSpeed[k] = (int)(cal.SuckBackSpeedPerc * GARDENIADefault.MaxSpeed / 100.0);
                }
                args.NumberOfComponents = k + 1;
            }
            return list;
        }
    }

    /// <summary>Holds the low-speed selection modes of the gravimetric calibration.</summary>
    [Serializable]
    public class GARDENIAGravimetricCalibrationData
    {
        public enum E_LowSpeedSelectionMode
        {
            AutomaticMode,
            FirstThreshold
        }
    }

    /// <summary>
    /// The gravimetric data of a canister or threshold: the tail (grams still falling after the pump
    /// stops), the safety factors, the ramp, and the drop phase limits.
    /// </summary>
    [Serializable]
    public class PCPGravimentricCalibrationData : GARDENIAGravimetricCalibrationData
    {
        /// <summary>
        /// Not written to XML, so the reference back to the calibration is set by the constructor
        /// that takes the parent.
        /// </summary>
        [XmlIgnore]
        public GARDENIACalibrationData Parent;

        public double CalQuantityML = 4.0;
        public double Tail = 0.1;
        public double SecurityFactor = 1.2;
        public bool IsRampEnabled = true;
        public double RampSecurityFactor = 2.0;
        public double SpeedPerc = 10;
        public double IncreaseMinML = 0.05;
        public int IncreaseTimeOutSec = 10;
        public E_LowSpeedSelectionMode LowSpeedSelectionMode = E_LowSpeedSelectionMode.AutomaticMode;
        public double LowSpeedThresholdSelectorFactor = 2.0;
        public double MinMaxSelectorFactor = 1.0;
        public double WaitForSteadyWeightSecurityMl = 0.05;
        public int DropStepsMin = 5;
        public int DropStepsMax = 50;
        public int TimeOffMin = 300;
        public int TimeOffMax = 1500;

        public PCPGravimentricCalibrationData() { }
        public PCPGravimentricCalibrationData(GARDENIACalibrationData pParent) { Parent = pParent; }

        /// <summary>Keeps every value in its range and the minimums under the maximums.</summary>
        public void ValidateData()
        {
            // Lower bounds are applied first, and each maximum is then raised to its minimum:
            // DropStepsMin 60 with DropStepsMax 50 makes the maximum 60. SpeedPerc is held between
            // 0.1 and 100.
            CalQuantityML = Math.Max(CalQuantityML, 0.1);
            Tail = Math.Max(Tail, 0);
            SecurityFactor = Math.Max(SecurityFactor, 1.0);
            RampSecurityFactor = Math.Max(RampSecurityFactor, 1.0);
            SpeedPerc = Math.Max(0.1, Math.Min(SpeedPerc, 100));
            DropStepsMin = Math.Max(DropStepsMin, 1);
            DropStepsMax = Math.Max(DropStepsMax, DropStepsMin);
            TimeOffMin = Math.Max(TimeOffMin, 0);
            TimeOffMax = Math.Max(TimeOffMax, TimeOffMin);
        }

        /// <summary>The board data of a calibration dose: CalQuantityML of this canister, weighed with pSW.</summary>
        public PCPGetGravimetricCalibrationResult GetDataForCalibration(double pSW)
        {
            // Parent must be set. The quantity passed is CalQuantityML × pSW, for example 4.0 ×
            // 1.2 = 4.8, and the dispenser is reached through the parent's list.
            PCPGetGravimetricCalibrationResult r = new PCPGetGravimetricCalibrationResult(Parent.Circuit, CalQuantityML * pSW);
            r.FormulaComp.Sw = pSW;
            r.CalculateData((GARDENIADispenser)Parent.GetParent().Parent);
            return r;
        }
    }

    /// <summary>Alarms of the GARDENIA board (E_GARDENIAAlarmFlags), raised and restored from the status.</summary>
    public class PCPAlarmManager : AlarmManagerBaseClass
    {
        /// <summary>
        /// The base is given the number of alarm flags the status carries.
        /// </summary>
        public PCPAlarmManager() : base(GARDENIAGetStatusResult.AlarmFlagCount) { }
    }



}
