/*
 * Keeps a list of earlier combined dispense entries and turns a dispensing formula into batches of
 * volumetric write arguments for the dispenser boards. A formula component matches a stored entry
 * on its exact requested ml and g. A single-canister component must also match on circuit. A
 * multi-canister component must also match on colorant code and on the circuit of each canister.
 * Each matched entry supplies step data for the chosen combined dispense type. That data is sorted
 * by board and formula index, then packed step by step into argument objects of at most 10
 * components on one board. Most methods catch their own exceptions and return -1, an empty or
 * partial list, or null instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VelvoVex;
using hDispenserInterfaces;
using SelbeBex;

namespace TelbeLia
{
    #region Combined Data Classes
    /// <summary>
    /// A List of combined dispense entries. Lookups return positions in this list, so removing
    /// items, as the pruning methods do, invalidates indices returned earlier.
    /// </summary>
    [Serializable]
    public class PCPCombinedDispenseDataList : List<PCPCombinedDispenseData>
    {
        /// <summary>
        /// Find combined quantity using simple canister
        /// </summary>
        public Int32 FindDispensedQuantity(Int32 pCircuit, Double pReqMl, Double pReqG)
        {
            Int32 index = -1;
            try
            {
                // The loop condition stops at the first hit, so among duplicate matches the lowest
                // index wins. Multi-canister entries are skipped even when their circuit matches.
                for (int i = 0; i < Count && index < 0; i++)
                {
                    if (!this[i].FormulaComp.IsMultiCanister && pCircuit == this[i].FormulaComp.Circuit)
                    {
                        // Quantities use exact Double equality, so a request for 10.0 ml does not
                        // match a stored 9.9999 ml.
                        if (pReqG == this[i].FormulaComp.ReqG && pReqMl == this[i].FormulaComp.ReqMl)
                        {
                            index = i;
                        }
                    }
                }
            }
            catch { index = -1; }
            return index;
        }
        /// <summary>
        /// Find combined quantity using multi simple canister
        /// </summary>
        public List<Int32> FindDispensedQuantity(string pColorantCode, Double pReqMl, Double pReqG)
        {
            // Holds indices into this list, not the entries themselves.
            List<Int32> list = new List<Int32>();
            try
            {
                for (int i = 0; i < Count; i++)
                {
                    if (pColorantCode == this[i].FormulaComp.ColorantCode)
                    {
                        if (pReqG == this[i].FormulaComp.ReqG && pReqMl == this[i].FormulaComp.ReqMl)
                        {
                            // The first match and every single-canister match are appended. A
                            // multi-canister match is placed by the backward scan below.
                            if (list.Count == 0 || !this[i].FormulaComp.IsMultiCanister)
                            {
                                list.Add(i);
                            }
                            else
                            {
                                Int32 index = -1;
                                Int32 compCanisterCount = this[i].FormulaComp.CanisterList.Count;
                                // Scanning from the end, a stored multi-canister entry whose own
                                // CanisterList is shorter than the new one's ends the scan at that
                                // position. Each single-canister entry passed moves the position
                                // further forward. Example: for [single at 0, single at 1] the new
                                // index is inserted at 0; for [multi with 2 canisters] a new one
                                // with 3 goes in front of it.
                                for (int k = list.Count - 1; k >= 0; k--)
                                {
                                    if (this[list[k]].FormulaComp.IsMultiCanister)
                                    {
                                        if (compCanisterCount > this[list[k]].CanisterList.Count)
                                        {
                                            index = k;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        index = k;
                                    }
                                }
                                if (index >= 0)
                                {
                                    list.Insert(index, i);
                                }
                                else
                                {
                                    // No shorter multi-canister entry and no single-canister entry
                                    // was met, so the index goes to the end.
                                    list.Add(i);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            // An exception mid-scan leaves whatever indices were already collected.
            return list;
        }
        /// <summary>
        /// Find combined quantity using formula comp
        /// </summary>
        public Int32 FindFormulaComp(DispensingFormulaComp pFormulaComp)
        {
            Int32 index = -1;
            try
            {
                if (!pFormulaComp.IsMultiCanister)
                {
                    index = this.FindDispensedQuantity(pFormulaComp.Circuit, pFormulaComp.ReqMl, pFormulaComp.ReqG);
                }
                else
                {
                    // Candidates share the colorant code and exact quantities. They may include
                    // single-canister entries, which the check below skips.
                    List<Int32> findList = this.FindDispensedQuantity(pFormulaComp.ColorantCode, pFormulaComp.ReqMl, pFormulaComp.ReqG);
                    Boolean found = false;
                    for (int i = 0; i < findList.Count && !found; i++)
                    {
                        DispensingFormulaComp compFind = this[findList[i]].FormulaComp;
                        if (compFind.IsMultiCanister)
                        {
                            // A candidate matches only with the same main circuit, the same number
                            // of canisters and, position by position, the same canister circuits.
                            // Order matters, so canisters [3,5] do not match [5,3].
                            if (pFormulaComp.CanisterList.Count == compFind.CanisterList.Count && compFind.Circuit == pFormulaComp.Circuit)
                            {
                                found = true;
                                for (int k = 0; k < pFormulaComp.CanisterList.Count && found; k++)
                                {
                                    found = pFormulaComp.CanisterList[k].Circuit == compFind.CanisterList[k].Circuit;
                                }
                                if (found)
                                {
                                    // Setting found ends the outer loop, so the first matching
                                    // candidate, in the order built by the overload, wins.
                                    index = findList[i];
                                }
                            }
                        }
                    }
                }
            }
            catch { index = -1; }
            return index;
        }
        /// <summary>
        /// Remove items dispensed for more than 120 minutes
        /// </summary>
        public void RemoveOldItems()
        {
            RemoveOldItems(120);
        }
        /// <summary>
        /// Remove items dispensed for more that pMinutes
        /// </summary>
        public void RemoveOldItems(Int32 pMinutes)
        {
            try
            {
                // Walks backwards so that RemoveAt does not shift entries not yet visited.
                for (int i = this.Count - 1; i >= 0; i--)
                {
                    // Age is measured against local DateTime.Now. An entry exactly pMinutes old
                    // stays, since the test is strictly greater.
                    TimeSpan ts = DateTime.Now - this[i].LastDateTime;
                    if (ts.TotalMinutes > pMinutes)
                    {
                        this.RemoveAt(i);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Convert a formula to GARDENIAWriteVolumetricDispenseDataArgs list. Calling function must check for null result
        /// </summary>
        public List<GARDENIAWriteVolumetricDispenseDataArgs> GetFormulaCombinedDispensingList(DispensingFormula pFormula, E_PCPCombinedDispenseType pType)
        {
            try
            {
                // Stays null when no component could be combined; this is the null result callers
                // must check.
                List<GARDENIAWriteVolumetricDispenseDataArgs> list = null;
                List<PCPCombinedVolumetricData> listCombined = new List<PCPCombinedVolumetricData>();
                for (int i = 0; i < pFormula.Count; i++)
                {
                    if (pFormula[i].DispensingType == E_DispensingType.Volumetric)
                    {
                        // Only volumetric components are looked up. Others are ignored here and
                        // their iCombinedDispensed flag is not touched.
                        Int32 formulaGLIndex = FindFormulaComp(pFormula[i]);
                        if (formulaGLIndex >= 0)
                        {
                            try
                            {
                                // The stored entry builds its step data from the dispense type,
                                // the formula and the component index. A failure here is swallowed
                                // and only skips this component.
                                PCPCombinedVolumetricData cmbDispensingData = this[formulaGLIndex].GetVolumetricData(pType, pFormula, i);
                                if (cmbDispensingData != null && cmbDispensingData.StepsCount > 0)
                                {
                                    listCombined.Add(cmbDispensingData);
                                    // The flag is set as soon as the component is accepted, before
                                    // packing, so it stays set even if the method later returns
                                    // null.
                                    pFormula[i].iCombinedDispensed = true;
                                }
                            }
                            catch { }
                        }
                    }
                }
                if (listCombined.Count > 0)
                {
                    list = new List<GARDENIAWriteVolumetricDispenseDataArgs>();
                    // Sorting by the first step's board index, then by formula index, puts
                    // components of the same board next to each other, so the packing below splits
                    // into fewer argument objects.
                    listCombined.Sort(new Comparison<PCPCombinedVolumetricData>(CombinedVolumetricDataComparison));
                    Int32 iMaxSteps = 0;
                    // A type not listed leaves iMaxSteps at 0, so an empty, non-null list is
                    // returned.
                    switch (pType)
                    {
                        case E_PCPCombinedDispenseType.OneStep: { iMaxSteps = 1; } break;
                        case E_PCPCombinedDispenseType.TwoStepsWithoutDropSpeed: { iMaxSteps = 2; } break;
                        case E_PCPCombinedDispenseType.TwoStepsWithDropSpeed: { iMaxSteps = 2; } break;
                        case E_PCPCombinedDispenseType.ThreeSteps: { iMaxSteps = 3; } break;
                    }
                    GARDENIAWriteVolumetricDispenseDataArgs args = null;
                    // Packing is step-major: all first steps in sorted order, then all second
                    // steps, and so on. Example with A (2 steps) and B (1 step), both on board 0:
                    // one args receives A step 1, then B step 1, then A step 2.
                    for (int s = 0; s < iMaxSteps; s++)
                    {
                        for (int i = 0; i < listCombined.Count; i++)
                        {
                            PCPCombinedVolumetricData data = listCombined[i];
                            if (s < data.StepsCount)
                            {
                                List<PCPCombinedVolumetricStepData> stepList = data.Step[s];
                                for (int k = 0; k < stepList.Count; k++)
                                {
                                    PCPCombinedVolumetricStepData stepData = stepList[k];
                                    // A new args starts when the board changes or 10 components
                                    // are already stored, so every args targets one board and
                                    // writes only indices 0 to 9. The current args carries over
                                    // between step passes, so one args can hold several steps.
                                    if (args == null || (args.BoardIndex != stepData.BoardIndex || args.NumberOfComponents >= 10))
                                    {
                                        if (args != null)
                                            list.Add(args);
                                        args = new GARDENIAWriteVolumetricDispenseDataArgs();
                                    }
                                    if (args.NumberOfComponents == 0)
                                    {
                                        args.BoardIndex = stepData.BoardIndex;
                                    }
                                    args.CompControlWord[args.NumberOfComponents] = stepData.CompControlWord;
                                    args.FormulaIndex[args.NumberOfComponents] = stepData.FormulaIndex;
                                    args.MultiCanisterIndex[args.NumberOfComponents] = stepData.MultiCanisterIndex;
                                    args.OriginaFormulaIndex[args.NumberOfComponents] = stepData.OriginaFormulaIndex;
                                    args.Steps[args.NumberOfComponents] = stepData.Steps;
                                    args.ExpectedMl[args.NumberOfComponents] = stepData.ExpectedMl;
                                    args.SuckBackSpeed[args.NumberOfComponents] = stepData.SuckBackSpeed;
                                    args.SuckBackSteps[args.NumberOfComponents] = stepData.SuckBackSteps;
                                    args.SuckBackWaitingTime[args.NumberOfComponents] = stepData.SuckBackWaitingTime;
                                    args.NumberOfComponents++;
                                }
                            }
                        }
                    }
                    // Adds the last, partly filled args, which the loop only adds when it starts a
                    // new one.
                    if (args != null && args.NumberOfComponents > 0)
                        list.Add(args);
                }
                return list;
            }
            catch
            {
                // Any exception, including one from sorting or packing, discards the whole result.
                return null;
            }
        }
        private static Int32 CombinedVolumetricDataComparison(PCPCombinedVolumetricData x, PCPCombinedVolumetricData y)
        {
            Int32 res = 0;
            try
            {
                // Orders by the board index of the first step, then by formula index. An empty
                // Step1 throws and is caught, so such items compare as equal.
                res = x.Step1[0].BoardIndex.CompareTo(y.Step1[0].BoardIndex);
                if (res == 0)
                {
                    res = x.Step1[0].FormulaIndex.CompareTo(y.Step1[0].FormulaIndex);
                }
            }
            catch { res = 0; }
            return res;
        }
    }
    /// <summary>
    /// One motor step for one component. Circuit, BoardIndex, Speed and SpeedPerc have no storage
    /// of their own and read and write the embedded control word, which the packing assigns to the
    /// write arguments.
    /// </summary>
    class PCPCombinedVolumetricStepData
    {
        public Int32 Circuit
        {
            get { return CompControlWord.Circuit; }
            set { CompControlWord.Circuit = value; }
        }
        public Int32 BoardIndex
        {
            get { return CompControlWord.BoardIndex; }
            set { CompControlWord.BoardIndex = value; }
        }

        public Int32 Speed
        {
            get { return CompControlWord.Speed; }
            set { CompControlWord.Speed = value; }
        }

        public Double SpeedPerc
        {
            get { return CompControlWord.SpeedPerc; }
            set { CompControlWord.SpeedPerc = value; }
        }

        public Int32 Steps;
        public Int32 SuckBackWaitingTime;
        public Int32 SuckBackSteps;
        public Int32 SuckBackSpeed;
        public Int32 FormulaIndex;
        public Int32 OriginaFormulaIndex;
        public Int32 MultiCanisterIndex;
        public Double ExpectedMl;
        public GARDENIAVolumetricCompControlWord CompControlWord = new GARDENIAVolumetricCompControlWord();

        public PCPCombinedVolumetricStepData()
        {
            // Every step starts with the motor direction set to Forward.
            CompControlWord.Direction = E_GARDENIAMotorDirection.Forward;
        }
    }
    /// <summary>
    /// Volumetric data for one component, with up to three step lists. StepsCount decides how many
    /// of them are used.
    /// </summary>
    class PCPCombinedVolumetricData
    {
        public Int32 StepsCount;
        public Double ExpectedMl;
        public List<PCPCombinedVolumetricStepData> Step1 = new List<PCPCombinedVolumetricStepData>();
        public List<PCPCombinedVolumetricStepData> Step2 = new List<PCPCombinedVolumetricStepData>();
        public List<PCPCombinedVolumetricStepData> Step3 = new List<PCPCombinedVolumetricStepData>();
        public List<List<PCPCombinedVolumetricStepData>> Step
        {
            get
            {
                try
                {
                    List<List<PCPCombinedVolumetricStepData>> list = new List<List<PCPCombinedVolumetricStepData>>();
                    // Builds a new outer list on each read, holding Step1, Step2 and Step3 in that
                    // order for the first StepsCount entries. A StepsCount above 3 still yields
                    // only three lists, and 0 or less yields an empty list.
                    for (int i = 0; i < this.StepsCount; i++)
                    {
                        switch (i)
                        {
                            case 0: { list.Add(this.Step1); } break;
                            case 1: { list.Add(this.Step2); } break;
                            case 2: { list.Add(this.Step3); } break;
                        }
                    }
                    return list;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }
    #endregion Combined Data Classes
}
