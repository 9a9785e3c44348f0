/*
 * Models a dispensing job. Each formula line stores its requested, dispensed and previously
 * dispensed amounts in grams and derives millilitres through the specific weight. A line split
 * over canisters stores millilitres per canister, and each canister reads the specific weight and
 * dispensing type back through its parent links, from canister to list to line. A formula is a
 * list of lines with helpers to reset, snapshot, sort and count them. A report extends a formula
 * with a result, and the argument and result wrappers carry formulas and reports across a
 * multi-pail run. Each Clone rebuilds lines, tolerances and canister lists, and points the parent
 * links at the copy.
 */
using System;
using System.Collections.Generic;
using hDispenserInterfaces;

namespace VelvoVex
{
    /// <summary>
    /// One formula line: a colorant on a circuit with the requested and dispensed amounts. The
    /// amount is kept in grams; millilitres follow through the specific weight (Sw, g/ml).
    /// </summary>
    [Serializable]
    public class DispensingFormulaComp : ICloneable
    {
        public int Circuit = 0;
        public string ColorantCode = "";
        public int ColorantID = 0;
        /// <summary>
        /// At the default 1.0, grams and ml are equal. A zero or negative value makes ReqMl, DispMl
        /// and PreviousDispMl return the gram figure instead of dividing.
        /// </summary>
        public double Sw = 1.0;
        public double ReqG = 0;
        public double DispG = 0;
        /// <summary>
        /// DispensingFormula.SetPreviousDispQty copies DispG into it, and ResetDispensedQty zeroes
        /// it.
        /// </summary>
        public double PreviousDispG = 0;
        public E_DispensingType DispensingType = E_DispensingType.NotSet;
        public bool DispenseExternally = false;
        public bool IsPurgeComp = false;
        public bool UseFixedSpeed = false;
        public double FixedSpeed = 0;
        public bool UseFixedSteps = false;
        public int FixedStepsForward = 0;
        public int FixedStepsReverse = 0;
        /// <summary>
        /// Stays -1 until DispensingFormula.SetOrginalIndexes writes the line's position, so it
        /// still identifies the line after a sort.
        /// </summary>
        public int OriginalIndex = -1;
        public int ReferredOrderBookMark = 0;
        /// <summary>
        /// DispensingFormula.ResetCombinedFlags clears it on every line.
        /// </summary>
        public bool iCombinedDispensed = false;
        public DispensingTolerance AdviseTolerance = null;
        public DispensingTolerance MaximumTolerance = null;
        /// <summary>
        /// A null list and a one-canister list both count as single-canister for IsMultiCanister.
        /// </summary>
        public DispensingCanisterList CanisterList = null;

        public DispensingFormulaComp()
        {
        }

        public DispensingFormulaComp(int pCircuit)
        {
            Circuit = pCircuit;
        }

        /// <summary>
        /// With pGravimetric false the type stays NotSet, which the quantity properties treat as
        /// volumetric.
        /// </summary>
        public DispensingFormulaComp(int pCircuit, double pReqG, bool pGravimetric)
        {
            Circuit = pCircuit;
            ReqG = pReqG;
            if (pGravimetric) DispensingType = E_DispensingType.Gravimetric;
        }

        public double ReqMl
        {
            // Example: ReqG 10 with Sw 1.25 gives 8 ml, while with Sw 0 the getter returns 10
            // unchanged.
            get { return (Sw > 0) ? ReqG / Sw : ReqG; }
            // Setting 8 ml with Sw 1.25 stores 10 g. Grams are the only storage, so ReqMl and ReqG
            // cannot disagree.
            set { ReqG = (Sw > 0) ? value * Sw : value; }
        }

        public double DispMl
        {
            get { return (Sw > 0) ? DispG / Sw : DispG; }
            set { DispG = (Sw > 0) ? value * Sw : value; }
        }

        public double PreviousDispMl
        {
            get { return (Sw > 0) ? PreviousDispG / Sw : PreviousDispG; }
            set { PreviousDispG = (Sw > 0) ? value * Sw : value; }
        }

        /// <summary>Quantity in the unit of the line's dispensing type: grams when gravimetric, else ml.</summary>
        public double ReqQty
        {
            // Any type other than Gravimetric, NotSet included, reads and writes millilitres.
            get { return (DispensingType == E_DispensingType.Gravimetric) ? ReqG : ReqMl; }
            set { if (DispensingType == E_DispensingType.Gravimetric) ReqG = value; else ReqMl = value; }
        }

        public double DispQty
        {
            get { return (DispensingType == E_DispensingType.Gravimetric) ? DispG : DispMl; }
            set { if (DispensingType == E_DispensingType.Gravimetric) DispG = value; else DispMl = value; }
        }

        /// <summary>True when the line is split over several canisters.</summary>
        public bool IsMultiCanister
        {
            get { return CanisterList != null && CanisterList.Count > 1; }
        }

        /// <summary>True when the dispensed amount is within the maximum tolerance (no tolerance: always).</summary>
        public bool IsInTolerance()
        {
            if (MaximumTolerance == null) return true;
            // The comparison is in grams whatever the dispensing type, and the limit comes from
            // MaximumTolerance.GetToleranceG for the requested grams. Example: ReqG 10, DispG 10.3
            // and a 0.5 g limit give a gap of 0.3, which is in tolerance.
            return Math.Abs(DispG - ReqG) <= MaximumTolerance.GetToleranceG(ReqG);
        }

        public static int CompareByBookmark(DispensingFormulaComp x, DispensingFormulaComp y)
        {
            // Orders ascending by ReferredOrderBookMark, and its signature fits
            // List.Sort(Comparison).
            return x.ReferredOrderBookMark.CompareTo(y.ReferredOrderBookMark);
        }

        public object Clone()
        {
            // MemberwiseClone copies the value fields but leaves the three reference fields shared
            // with this line, so the next lines replace them.
            DispensingFormulaComp c = (DispensingFormulaComp)MemberwiseClone();
            if (AdviseTolerance != null) c.AdviseTolerance = (DispensingTolerance)AdviseTolerance.Clone();
            if (MaximumTolerance != null) c.MaximumTolerance = (DispensingTolerance)MaximumTolerance.Clone();
            // The canister list is rebuilt with the copy as its parent, so its canisters read Sw
            // and DispensingType from the copy and not from this line.
            if (CanisterList != null) c.CanisterList = CanisterList.Clone(c);
            return c;
        }
    }

    /// <summary>One canister's share of a multi-canister line.</summary>
    [Serializable]
    public class DispensingCanister
    {
        public DispensingCanisterList Parent;
        public int Circuit;
        public double ReqMl;
        public double DispMl;
        public double PreviousDispMl;

        public DispensingCanister(DispensingCanisterList pParent, int pCircuit, double pReqMl)
        {
            Parent = pParent;
            Circuit = pCircuit;
            ReqMl = pReqMl;
        }

        /// <summary>
        /// Walks from canister to list to line. A missing link or a non-positive line Sw gives 1.0,
        /// so the divisions below never divide by zero. Example: a line Sw of 1.25 and ReqMl 8 give
        /// ReqG 10.
        /// </summary>
        private double Sw { get { return (Parent != null && Parent.Parent != null && Parent.Parent.Sw > 0) ? Parent.Parent.Sw : 1.0; } }

        public double ReqG { get { return ReqMl * Sw; } }
        /// <summary>
        /// Canisters store millilitres, so setting grams divides: 10 g at Sw 1.25 stores 8 ml.
        /// </summary>
        public double DispG { get { return DispMl * Sw; } set { DispMl = value / Sw; } }

        public double ReqQty
        {
            // A canister without a line reads millilitres, as does a line of any type other than
            // Gravimetric.
            get { return (Parent != null && Parent.Parent != null && Parent.Parent.DispensingType == E_DispensingType.Gravimetric) ? ReqG : ReqMl; }
        }

        public double DispQty
        {
            get { return (Parent != null && Parent.Parent != null && Parent.Parent.DispensingType == E_DispensingType.Gravimetric) ? DispG : DispMl; }
            // Converts only for gravimetric lines, like the getter, so a value written in the
            // line's unit reads back the same.
            set { DispMl = (Parent != null && Parent.Parent != null && Parent.Parent.DispensingType == E_DispensingType.Gravimetric) ? value / Sw : value; }
        }
    }

    /// <summary>
    /// Holds the canisters of one line. Parent is the line whose Sw and DispensingType every
    /// canister reads, so the line's specific weight only applies once Parent is set.
    /// </summary>
    [Serializable]
    public class DispensingCanisterList : List<DispensingCanister>
    {
        public DispensingFormulaComp Parent;

        public DispensingCanisterList()
        {
        }

        public DispensingCanisterList(DispensingFormulaComp pParent)
        {
            Parent = pParent;
        }

        /// <summary>
        /// Builds new canisters that point at the new list, which points at pNewParent. Reusing the
        /// old canisters would leave them reading the original line.
        /// </summary>
        public DispensingCanisterList Clone(DispensingFormulaComp pNewParent)
        {
            DispensingCanisterList l = new DispensingCanisterList(pNewParent);
            foreach (DispensingCanister c in this)
            {
                // DispMl and PreviousDispMl are copied as millilitres, so no specific weight is
                // applied on the way.
                DispensingCanister n = new DispensingCanister(l, c.Circuit, c.ReqMl);
                n.DispMl = c.DispMl;
                n.PreviousDispMl = c.PreviousDispMl;
                l.Add(n);
            }
            return l;
        }
    }

    /// <summary>The can a formula goes into (for the can-height management).</summary>
    [Serializable]
    public class DispensingFormulaInformation
    {
        public string CanCode = "";
        public string CanDescription = "";
        public double CanCapacity = 0;
        public double CanHeight = 0;

        public DispensingFormulaInformation Copy()
        {
            // All four fields are numbers or strings, so the member-wise copy shares nothing that
            // can be changed in place.
            return (DispensingFormulaInformation)MemberwiseClone();
        }
    }

    /// <summary>A formula: its lines, its dispensing type and the pail it is dispensed in.</summary>
    [Serializable]
    public class DispensingFormula : List<DispensingFormulaComp>, ICloneable
    {
        public int ID = 0;
        public E_DispensingType DispensingType = E_DispensingType.NotSet;
        public bool IsPurgeFormula = false;
        public int CurrentCan = 1;
        public int TotalCans = 1;
        public DispensingFormulaInformation Information = new DispensingFormulaInformation();
        /// <summary>Original indexes of the lines being dispensed right now.</summary>
        public List<int> NowDispensing = new List<int>();
        public string LastStatus = "";

        public DispensingFormula()
        {
        }

        public DispensingFormula(E_DispensingType pDispensingType)
        {
            DispensingType = pDispensingType;
        }

        /// <summary>True when every line is dispensed outside the dispenser.</summary>
        public bool IsAllExternally
        {
            // List.TrueForAll returns true on an empty list, so a formula with no lines counts as
            // all external.
            get { return TrueForAll(c => c.DispenseExternally); }
        }

        public int GetDispensingTypeComponentsCount(E_DispensingType pType)
        {
            // Counts by each line's own DispensingType, not by the formula's.
            return FindAll(c => c.DispensingType == pType).Count;
        }

        public void SetOrginalIndexes()
        {
            // Call this before sorting so each line keeps its starting position, the value that
            // NowDispensing holds.
            for (int i = 0; i < Count; i++) this[i].OriginalIndex = i;
        }

        public void ResetDispensedQty()
        {
            // Zeroes the dispensed and previous amounts on every line and every canister, and
            // leaves the requested amounts alone.
            foreach (DispensingFormulaComp c in this)
            {
                c.DispG = 0;
                c.PreviousDispG = 0;
                if (c.CanisterList != null) foreach (DispensingCanister d in c.CanisterList) { d.DispMl = 0; d.PreviousDispMl = 0; }
            }
        }

        public void SetPreviousDispQty()
        {
            foreach (DispensingFormulaComp c in this)
            {
                // Copies the current dispensed amounts into the Previous fields: grams on lines,
                // millilitres on canisters.
                c.PreviousDispG = c.DispG;
                if (c.CanisterList != null) foreach (DispensingCanister d in c.CanisterList) d.PreviousDispMl = d.DispMl;
            }
        }

        public void ResetCombinedFlags()
        {
            foreach (DispensingFormulaComp c in this) c.iCombinedDispensed = false;
        }

        public void SortByReqQty(E_SortingMode pMode)
        {
            // Compares ReqQty, so each line is measured in its own unit. List.Sort is unstable, so
            // lines with equal quantities may swap, and any other mode leaves the order as it is.
            if (pMode == E_SortingMode.Ascendent) Sort((x, y) => x.ReqQty.CompareTo(y.ReqQty));
            else if (pMode == E_SortingMode.Descendent) Sort((x, y) => y.ReqQty.CompareTo(x.ReqQty));
        }

        /// <summary>
        /// Appends clones of this formula's lines to f without clearing it, and both callers pass a
        /// new, empty object. Information is copied, and NowDispensing is not carried over.
        /// </summary>
        protected void CopyInfoTo(DispensingFormula f)
        {
            f.ID = ID;
            f.DispensingType = DispensingType;
            f.IsPurgeFormula = IsPurgeFormula;
            f.CurrentCan = CurrentCan;
            f.TotalCans = TotalCans;
            f.Information = Information.Copy();
            f.LastStatus = LastStatus;
            foreach (DispensingFormulaComp c in this) f.Add((DispensingFormulaComp)c.Clone());
        }

        public virtual object Clone()
        {
            // Clone is virtual so a report clones as a report; the base builds a plain formula.
            DispensingFormula f = new DispensingFormula();
            CopyInfoTo(f);
            return f;
        }
    }

    /// <summary>What a dispense did: the formula's lines with their dispensed amounts, and the result.</summary>
    [Serializable]
    public class DispensingFormulaReport : DispensingFormula
    {
        public E_DispenseResult eResult = E_DispenseResult.Ok;
        public bool IsTotalFromScale;
        public double TotalDispG;

        public DispensingFormulaReport()
        {
        }

        public DispensingFormulaReport(DispensingFormula pFormula)
        {
            if (pFormula != null)
            {
                // Works on a clone, so the report's lines are separate objects and later changes
                // to the report's amounts do not reach pFormula.
                DispensingFormula f = (DispensingFormula)pFormula.Clone();
                ID = f.ID; DispensingType = f.DispensingType; IsPurgeFormula = f.IsPurgeFormula;
                CurrentCan = f.CurrentCan; TotalCans = f.TotalCans; Information = f.Information;
                AddRange(f);
            }
        }

        /// <summary>
        /// Reuses CopyInfoTo for the header and lines, then adds the result.
        /// </summary>
        public override object Clone()
        {
            DispensingFormulaReport r = new DispensingFormulaReport();
            CopyInfoTo(r);
            r.eResult = eResult;
            return r;
        }
    }

    /// <summary>Arguments of ControlAndDispenseFormula: the formula and the pails to dispense.</summary>
    [Serializable]
    public class ControlAndDispenseFormulaArgs : ICloneable
    {
        public DispensingFormula Formula = new DispensingFormula();
        public int ID = 0;
        public int CurrentPail = 1;
        public int TotalPails = 1;
        public int PartialTotalPails = 0;
        public bool SingleCanDispensing = false;
        public bool IsSent = false;
        public ControlAndDispenseFormulaResult PartialResult = null;

        public ControlAndDispenseFormulaArgs()
        {
        }

        public ControlAndDispenseFormulaArgs(DispensingFormula pFormula)
        {
            Formula = pFormula;
        }

        public ControlAndDispenseFormulaArgs(DispensingFormula pFormula, int pTotalPails)
        {
            Formula = pFormula;
            TotalPails = pTotalPails;
        }

        public object Clone()
        {
            ControlAndDispenseFormulaArgs a = (ControlAndDispenseFormulaArgs)MemberwiseClone();
            // Formula.Clone is virtual, so a report held in Formula stays a report. The remaining
            // fields come from MemberwiseClone.
            if (Formula != null) a.Formula = (DispensingFormula)Formula.Clone();
            if (PartialResult != null) a.PartialResult = (ControlAndDispenseFormulaResult)PartialResult.Clone();
            return a;
        }
    }

    /// <summary>The report of each pail of a ControlAndDispenseFormula run.</summary>
    [Serializable]
    public class ControlAndDispenseFormulaResult : List<DispensingFormulaReport>, ICloneable
    {
        public int ID = 0;
        public int TotalDispensed = 0;
        public int Interrupted = 0;
        public bool AllDispensed = false;
        public bool SingleCanDispensing = false;

        public ControlAndDispenseFormulaResult()
        {
        }

        public ControlAndDispenseFormulaResult(int pID)
        {
            ID = pID;
        }

        public object Clone()
        {
            ControlAndDispenseFormulaResult r = new ControlAndDispenseFormulaResult(ID);
            r.TotalDispensed = TotalDispensed; r.Interrupted = Interrupted;
            r.AllDispensed = AllDispensed; r.SingleCanDispensing = SingleCanDispensing;
            // Null slots stay null, so the copy keeps the same count and positions. Each report is
            // copied through its own Clone override.
            foreach (DispensingFormulaReport d in this) r.Add(d == null ? null : (DispensingFormulaReport)d.Clone());
            return r;
        }
    }

    /// <summary>The check of a formula against the canisters: the worst finding and the lines and circuits concerned.</summary>
    public class ControlFormulaResult
    {
        public E_ControlFormulaResult eResult = E_ControlFormulaResult.Ok;
        /// <summary>
        /// Each kind of finding has its own list of lines, and the alarms also have lists of
        /// circuits. All lists start empty, so a check can add to them without null checks.
        /// </summary>
        public List<int> CompsInAlarm = new List<int>();
        public List<int> CompsInLevelAlarm = new List<int>();
        public List<int> CompsInPurgeAlarm = new List<int>();
        public List<int> CompsDataError = new List<int>();
        public List<int> CompsNotOptimized = new List<int>();
        public List<int> CircuitsInAlarm = new List<int>();
        public List<int> CircuitsInLevelAlarm = new List<int>();
        public List<int> CircuitsInPurgeAlarm = new List<int>();
    }
}
