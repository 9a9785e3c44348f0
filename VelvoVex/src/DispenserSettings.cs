/*
 * Holds the settings objects that drive can-height handling, multi-canister splitting,
 * shared-colorant rules and timed purges, plus argument types for elevator moves, custom purges
 * and Omron PLC areas. Each owned object keeps a link to its owner, set when it is added, and uses
 * that link to find its file folder, its circuit and its dispenser. Purges form a tree:
 * PurgeSettings for one circuit holds PurgeStepLists sorted by alert time, and each list holds
 * PurgeSteps. The time since the canister last moved picks a list, that list becomes a volumetric
 * purge formula, and Purge hands the formula to the dispenser.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using hDispenserInterfaces;
using SelbeBex.BaseClasses;

namespace VelvoVex
{
    /// <summary>The dispensers a host drives, each knowing its list through ParentList.</summary>
    public class VDispenserList : List<VDispenser>
    {
        /// <summary>
        /// Hides List.Add, so the back-link is set only when the call is made through
        /// VDispenserList. An Add made through List&lt;VDispenser&gt; or IList leaves ParentList
        /// unset.
        /// </summary>
        public new void Add(VDispenser pDrv)
        {
            base.Add(pDrv);
            pDrv.ParentList = this;
        }
    }

    /// <summary>A can whose height is known, for moving the elevator to it.</summary>
    [Serializable]
    public class CanHeightItem
    {
        public string CanCode = "";
        public string CanDescription = "";
        public double CanCapacity = 0;
        public double CanHeight = 0;
        /// <summary>
        /// Not saved, so every can read back from XML loads with IsNewCan false. Only
        /// SearchCanHeightItemAndManageFormulaInformation marks an item as new.
        /// </summary>
        [XmlIgnore]
        public bool IsNewCan = false;
    }

    /// <summary>
    /// Elevator can-height settings of a dispenser, kept in DataPath\Settings\CanHeight.xml.
    /// </summary>
    [Serializable]
    public class VCanHeightManagementSettings : BaseSerializableClass
    {
        public bool IsSupported = false;
        public bool Enabled = false;
        public double CanSensorHeightMm = 0;
        public double OffsetAfterCanSensorMm = 0;
        public DispensingTolerance Tolerance = new DispensingTolerance(5, false, 0, false, 0);
        public List<CanHeightItem> Cans = new List<CanHeightItem>();

        public VCanHeightManagementSettings()
        {
            // Every constructor runs this one, because the other two chain to it, so the file name
            // is always set.
            XmlFileName = "CanHeight.xml";
        }

        public VCanHeightManagementSettings(string pXmlPath) : this()
        {
            XmlPath = pXmlPath;
        }

        /// <summary>
        /// A null DataPath gives an empty XmlPath instead of calling Path.Combine with null, which
        /// would throw.
        /// </summary>
        public VCanHeightManagementSettings(VDispenser pParent) : this(pParent.DataPath == null ? "" : Path.Combine(pParent.DataPath, "Settings")) { }

        public void AddCan(CanHeightItem pItem)
        {
            // Clears the new-can mark, so an item that came back new from the search is stored as
            // known. The item itself goes into Cans, not a copy.
            pItem.IsNewCan = false;
            Cans.Add(pItem);
        }

        /// <summary>
        /// Finds the formula's can by code, else by capacity, and writes its height into the
        /// formula information; an unknown can leaves a height of 0 and comes back as a new item.
        /// </summary>
        public CanHeightItem SearchCanHeightItemAndManageFormulaInformation(DispensingFormula pFormula)
        {
            DispensingFormulaInformation info = pFormula.Information;
            CanHeightItem item = null;
            // A code match wins, and capacity is tried only when the code is empty or no saved can
            // has that code. Example: code "" and capacity 2.5 finds the first saved can whose
            // CanCapacity equals 2.5 exactly.
            if (info.CanCode != "") item = Cans.Find(c => c.CanCode == info.CanCode);
            // A capacity of 0 or less is never matched, so a formula with neither code nor
            // capacity always yields a new item.
            if (item == null && info.CanCapacity > 0) item = Cans.Find(c => c.CanCapacity == info.CanCapacity);
            if (item == null)
            {
                item = new CanHeightItem();
                item.CanCode = info.CanCode;
                item.CanDescription = info.CanDescription;
                item.CanCapacity = info.CanCapacity;
                item.IsNewCan = true;
                // A height of 0 tells later steps that the can's height is unknown. The new item
                // is not added to Cans here; AddCan does that.
                info.CanHeight = 0;
            }
            else
            {
                info.CanHeight = item.CanHeight;
            }
            return item;
        }

        protected override void DoCloneInfoFrom(object pClone)
        {
            VCanHeightManagementSettings s = (VCanHeightManagementSettings)pClone;
            IsSupported = s.IsSupported; Enabled = s.Enabled;
            CanSensorHeightMm = s.CanSensorHeightMm; OffsetAfterCanSensorMm = s.OffsetAfterCanSensorMm;
            // Tolerance and Cans are assigned by reference, so after cloning this object and the
            // source share one tolerance object and one can list.
            Tolerance = s.Tolerance; Cans = s.Cans;
        }
    }

    public class MoveElevatorToCanHeightArgs
    {
        public CanHeightItem Item;

        public MoveElevatorToCanHeightArgs(CanHeightItem pItem) { Item = pItem; }
    }

    public class MoveElevatorToCanHeightResult
    {
        public CanHeightItem Item;
        /// <summary>
        /// These starting values mean no height detected, no sensor seen and a failed move, until
        /// the code doing the move fills them in.
        /// </summary>
        public double DetectedCanHeight = -1;
        public bool DetectedCanSensor = false;
        public E_MoveElevatorToCanHeightResult Result = E_MoveElevatorToCanHeightResult.Failed;

        public MoveElevatorToCanHeightResult(CanHeightItem pItem) { Item = pItem; }
    }

    /// <summary>
    /// When a colorant on several canisters may be split over them: only above MinMlToSplit, and
    /// not for gravimetric lines unless allowed. Kept in the calibration folder, MultiCanister.xml.
    /// </summary>
    [Serializable]
    public class MultiCanisterSettings : BaseSerializableClass
    {
        public bool Enabled = true;
        public double MinMlToSplit = 0;
        public bool AllowGravimetric = true;
        public double GravimetricSecurityML = 0;
        public double GravimetricThresholdML = 0;
        [XmlIgnore]
        public IVolumetricCalibrationDataList Parent;

        public MultiCanisterSettings()
        {
            XmlFileName = "MultiCanister.xml";
        }

        public MultiCanisterSettings(IVolumetricCalibrationDataList pParent) : this()
        {
            Parent = pParent;
        }

        public override bool Load()
        {
            // The folder is taken from the calibration list on every load and save, so it follows
            // that list's CalibrationPath. Without both parent links, whatever XmlPath is already
            // set is used.
            if (Parent != null && Parent.Parent != null) XmlPath = Parent.CalibrationPath;
            return base.Load();
        }

        public override bool Save()
        {
            if (Parent != null && Parent.Parent != null) XmlPath = Parent.CalibrationPath;
            return base.Save();
        }

        public bool CanDispenseMultiCanister(double pReqMl, E_DispensingType pType)
        {
            // The checks run in order: disabled, then gravimetric not allowed, then amount.
            // Example: with MinMlToSplit 10, a request of 10 ml gives false and 10.5 ml gives
            // true, because the test is strictly greater.
            if (!Enabled) return false;
            if (pType == E_DispensingType.Gravimetric && !AllowGravimetric) return false;
            return pReqMl > MinMlToSplit;
        }

        protected override void DoCloneInfoFrom(object pClone)
        {
            MultiCanisterSettings s = (MultiCanisterSettings)pClone;
            // Parent is not copied, so this object keeps its own calibration list and file folder.
            Enabled = s.Enabled; MinMlToSplit = s.MinMlToSplit; AllowGravimetric = s.AllowGravimetric; GravimetricSecurityML = s.GravimetricSecurityML; GravimetricThresholdML = s.GravimetricThresholdML;
        }
    }

    /// <summary>How a colorant shared by several dispensers is dispensed.</summary>
    [Serializable]
    public class SharedComponentDispensingRules : ICloneable
    {
        public bool Enabled = false;
        public double MaxMlPerDispenser = 0;

        /// <summary>
        /// MemberwiseClone is enough here because both fields are plain values.
        /// </summary>
        public object Clone() { return MemberwiseClone(); }
    }

    /// <summary>One purge movement: an amount at a speed, repeated Times times.</summary>
    [Serializable]
    public class PurgeStep : IPurgeStep
    {
        public double Ml { get; set; } = 0;
        public double SpeedPerc { get; set; } = 0;
        [XmlIgnore]
        public IPurgeStepList Parent { get; set; }
        public string Name { get; set; } = "";
        public int Times { get; set; } = 1;
        public bool UseFixedSteps { get; set; } = false;
        public int FixedStepsForward { get; set; } = 0;
        public int FixedStepsReverse { get; set; } = 0;

        public virtual DispensingFormulaComp GetDispensingFormulaComp()
        {
            DispensingFormulaComp c = new DispensingFormulaComp();
            // The circuit comes from the owning PurgeSettings through the step list. A step with
            // no parent chain leaves the component's circuit at its default.
            if (Parent != null && Parent.Parent != null) c.Circuit = Parent.Parent.Circuit;
            c.IsPurgeComp = true;
            c.Sw = 1.0;
            c.ReqMl = Ml;
            c.DispensingType = E_DispensingType.Volumetric;
            // Only a positive SpeedPerc switches the component to a fixed speed. A value of 0
            // leaves UseFixedSpeed and FixedSpeed untouched.
            if (SpeedPerc > 0) { c.UseFixedSpeed = true; c.FixedSpeed = SpeedPerc; }
            c.UseFixedSteps = UseFixedSteps;
            c.FixedStepsForward = FixedStepsForward;
            c.FixedStepsReverse = FixedStepsReverse;
            return c;
        }

        public virtual object Clone()
        {
            PurgeStep s = (PurgeStep)MemberwiseClone();
            // The copy is detached, so the PurgeStepList that receives it sets its new owner in
            // Add.
            s.Parent = null;
            return s;
        }
    }

    /// <summary>The purge due after a canister has been still for AlertTime.</summary>
    [Serializable]
    public class PurgeStepList : List<IPurgeStep>, IPurgeStepList
    {
        public string Name { get; set; } = "";
        [XmlIgnore]
        public IPurgeSettings Parent { get; set; }
        [XmlIgnore]
        public TimeSpan AlertTime { get; set; } = TimeSpan.Zero;

        public int AlertTimeMinutes
        {
            // Cuts to whole minutes. An alert of 90 seconds reads as 1, so saving and loading
            // rounds AlertTime down to the minute.
            get { return (int)AlertTime.TotalMinutes; }
            set { AlertTime = TimeSpan.FromMinutes(value); }
        }

        /// <summary>
        /// Hides List.Add. Steps added through List&lt;IPurgeStep&gt; skip this method and keep
        /// their old Parent.
        /// </summary>
        public virtual new void Add(IPurgeStep item)
        {
            item.Parent = this;
            base.Add(item);
        }

        public IPurgeStep GetItemFromName(string pName) { return Find(s => s.Name == pName); }

        public bool ExistName(string pName) { return GetItemFromName(pName) != null; }

        public double GetTotalMl()
        {
            double t = 0;
            // A Times value below 1 still counts once, the same as in GetDispensingFormula.
            // Example: steps of 5 ml × 2 and 3 ml × 0 total 13 ml.
            foreach (IPurgeStep s in this) t += s.Ml * Math.Max(1, s.Times);
            return t;
        }

        public virtual DispensingFormula GetDispensingFormula()
        {
            // Each repetition becomes its own component, so a step with Times 3 adds three equal
            // components, in step order.
            DispensingFormula f = new DispensingFormula(E_DispensingType.Volumetric);
            f.IsPurgeFormula = true;
            foreach (IPurgeStep s in this)
                for (int i = 0; i < Math.Max(1, s.Times); i++) f.Add(s.GetDispensingFormulaComp());
            return f;
        }

        public virtual object Clone()
        {
            // Creates the runtime type, so a subclass clones into its own type; that type needs a
            // public parameterless constructor. Parent is not copied, because the caller's Add
            // sets it.
            PurgeStepList l = (PurgeStepList)Activator.CreateInstance(GetType());
            l.Name = Name; l.AlertTime = AlertTime;
            // Each step is cloned, which detaches it, and Add then attaches it to the new list.
            foreach (IPurgeStep s in this) l.Add((IPurgeStep)s.Clone());
            return l;
        }
    }

    /// <summary>
    /// The purges of one circuit, ordered by alert time; the circuit is in purge alarm when its
    /// canister has not moved for at least the first alert time. Saved as Settings\Purge&lt;circuit&gt;.xml.
    /// </summary>
    [Serializable]
    public class PurgeSettings : List<IPurgeStepList>, IPurgeSettings
    {
        /// <summary>
        /// The owning list: it gives this object its circuit number, its file folder and its
        /// dispenser.
        /// </summary>
        protected IPurgeSettingsList _Parent;

        /// <summary>
        /// Builds a detached instance whose Circuit is 0 until a parent is set and holds it.
        /// </summary>
        public PurgeSettings() : this((IPurgeSettingsList)null)
        {
        }

        public PurgeSettings(IPurgeSettingsList pParent)
        {
            _Parent = pParent;
        }

        [XmlIgnore]
        public virtual IPurgeSettingsList Parent { get { return _Parent; } set { _Parent = value; } }

        [XmlIgnore]
        public virtual int Circuit { get { return (_Parent != null) ? _Parent.IndexOf(this) + 1 : 0; } }

        protected virtual IPurgeSettings GetNewOfThis(IPurgeSettingsList pParent)
        {
            return new PurgeSettings(pParent);
        }

        /// <summary>
        /// Each overload sets the step list's Parent before storing it. The PurgeStepList overloads
        /// only forward to the interface overloads.
        /// </summary>
        public virtual void Add(IPurgeStepList item) { item.Parent = this; base.Add(item); }
        public virtual void Add(PurgeStepList item) { Add((IPurgeStepList)item); }
        public virtual void Insert(int index, IPurgeStepList item) { item.Parent = this; base.Insert(index, item); }
        public virtual void Insert(int index, PurgeStepList item) { Insert(index, (IPurgeStepList)item); }

        /// <summary>
        /// Sort passes this object as its own comparer, ordering lists by ascending AlertTime.
        /// List.Sort is not stable, so lists with equal alert times may swap places.
        /// </summary>
        public int Compare(IPurgeStepList x, IPurgeStepList y) { return x.AlertTime.CompareTo(y.AlertTime); }

        public new void Sort() { base.Sort(this); }

        public IPurgeStepList GetItemFromName(string pName) { return Find(s => s.Name == pName); }
        public bool ExistName(string pName) { return GetItemFromName(pName) != null; }

        /// <summary>Index of the longest alert time already elapsed since pLastDispenseDateTime, -1 if none.</summary>
        public int GetIndexFromDateTime(DateTime pLastDispenseDateTime)
        {
            // Example: alerts of 60, 240 and 0 minutes with 300 minutes elapsed give index 1, the
            // 240-minute list, while 30 minutes elapsed gives -1. A list with a zero alert never
            // counts, and among equal alert times the later one wins because the test is >=. The
            // result does not depend on the lists being sorted.
            TimeSpan still = DateTime.Now - pLastDispenseDateTime;
            int index = -1;
            for (int i = 0; i < Count; i++)
                if (this[i].AlertTime > TimeSpan.Zero && still >= this[i].AlertTime && (index < 0 || this[i].AlertTime >= this[index].AlertTime)) index = i;
            return index;
        }

        /// <summary>
        /// Takes an OLE Automation date, converts it and checks it the same way as a DateTime.
        /// </summary>
        public int GetIndexFromOADateTime(double pLastDispenseOADateTime) { return GetIndexFromDateTime(DateTime.FromOADate(pLastDispenseOADateTime)); }

        protected virtual DateTime LastMovement
        {
            get
            {
                // Walks from the parent list to the dispenser and its canister for this circuit.
                // If any link is missing, or the circuit is beyond the canister count, it returns
                // Now, so no time has elapsed and no alarm follows.
                VDispenser drv = (_Parent != null) ? _Parent.Parent : null;
                if (drv != null && drv.Canisters != null && Circuit > 0 && Circuit <= drv.Canisters.Count)
                    return drv.Canisters.GetItemFromCircuit(Circuit).LocalData.LastMovement;
                return DateTime.Now;
            }
        }

        public int GetActualIndex() { return GetActualIndex(false); }

        public int GetActualIndex(bool pReturnFirstIfNotInAlarm)
        {
            int i = GetIndexFromDateTime(LastMovement);
            // With pReturnFirstIfNotInAlarm, a circuit not yet in alarm still gets the first list,
            // the shortest alert once sorted. The purge and formula overloads pass true, so they
            // purge even outside alarm. An empty PurgeSettings still gives -1.
            if (i < 0 && pReturnFirstIfNotInAlarm && Count > 0) i = 0;
            return i;
        }

        public IPurgeStepList GetItemFromDateTime(DateTime pLastDispenseDateTime) { int i = GetIndexFromDateTime(pLastDispenseDateTime); return i >= 0 ? this[i] : null; }
        public IPurgeStepList GetItemFromDateOATime(double pLastDispenseOADateTime) { return GetItemFromDateTime(DateTime.FromOADate(pLastDispenseOADateTime)); }
        public IPurgeStepList GetActualItem() { int i = GetActualIndex(); return i >= 0 ? this[i] : null; }

        public bool IsInAlarm(DateTime pLastDispenseDateTime) { return GetIndexFromDateTime(pLastDispenseDateTime) >= 0; }
        public bool IsInAlarm(double pLastDispenseOADateTime) { return IsInAlarm(DateTime.FromOADate(pLastDispenseOADateTime)); }
        public bool IsInAlarm() { return IsInAlarm(LastMovement); }

        public virtual string GetXmlFullFileName()
        {
            // Without a parent the path is just Purge0.xml, relative to the current folder,
            // because Circuit is then 0.
            string path = (_Parent != null) ? _Parent.PurgeSettingsPath : "";
            return Path.Combine(path, "Purge" + Circuit.ToString() + ".xml");
        }

        protected virtual IPurgeStepList GetNewStepList() { return new PurgeStepList(); }
        protected virtual IPurgeStep GetNewStep() { return new PurgeStep(); }

        /// <summary>
        /// The round-trip format with the invariant culture writes doubles exactly and with a dot,
        /// so a file reads back the same under any locale.
        /// </summary>
        private static string D(double v) { return v.ToString("R", CultureInfo.InvariantCulture); }
        /// <summary>
        /// A missing attribute gives null and double.Parse throws; Load's catch turns that into
        /// false.
        /// </summary>
        private static double D(XElement e, string n) { return double.Parse((string)e.Attribute(n), CultureInfo.InvariantCulture); }

        /// <summary>Reads the step lists (name, alert minutes) and their steps back from the XML file.</summary>
        public virtual bool Load()
        {
            try
            {
                string file = GetXmlFullFileName();
                // With no file, the lists already held stay as they are, only re-sorted, and false
                // is returned.
                if (!File.Exists(file)) { ValidateData(); return false; }
                XElement x = XElement.Load(file);
                // Clear runs only after the file has parsed. A missing or bad attribute further on
                // still throws after Clear, leaving only the lists read so far, and Load returns
                // false.
                Clear();
                foreach (XElement le in x.Elements("PurgeStepList"))
                {
                    IPurgeStepList l = GetNewStepList();
                    l.Name = (string)le.Attribute("Name");
                    // Casting a missing attribute to int throws, and so do the int and bool casts
                    // below.
                    l.AlertTimeMinutes = (int)le.Attribute("AlertTimeMinutes");
                    foreach (XElement se in le.Elements("PurgeStep"))
                    {
                        IPurgeStep st = GetNewStep();
                        st.Name = (string)se.Attribute("Name"); st.Ml = D(se, "Ml"); st.SpeedPerc = D(se, "SpeedPerc");
                        st.Times = (int)se.Attribute("Times"); st.UseFixedSteps = (bool)se.Attribute("UseFixedSteps");
                        st.FixedStepsForward = (int)se.Attribute("FixedStepsForward"); st.FixedStepsReverse = (int)se.Attribute("FixedStepsReverse");
                        // The step joins its list before the list joins this object, and both Add
                        // calls set Parent.
                        l.Add(st);
                    }
                    Add(l);
                }
                // Sorting restores ascending alert order, whatever order the file holds.
                ValidateData();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public virtual bool Save()
        {
            try
            {
                // Circuit is written only for reference. Load takes the circuit from the list
                // position, not from this attribute.
                XElement x = new XElement("PurgeSettings", new XAttribute("Circuit", Circuit));
                foreach (IPurgeStepList l in this)
                {
                    XElement le = new XElement("PurgeStepList", new XAttribute("Name", l.Name ?? ""), new XAttribute("AlertTimeMinutes", l.AlertTimeMinutes));
                    foreach (IPurgeStep st in l)
                        le.Add(new XElement("PurgeStep", new XAttribute("Name", st.Name ?? ""), new XAttribute("Ml", D(st.Ml)), new XAttribute("SpeedPerc", D(st.SpeedPerc)),
                            new XAttribute("Times", st.Times), new XAttribute("UseFixedSteps", st.UseFixedSteps),
                            new XAttribute("FixedStepsForward", st.FixedStepsForward), new XAttribute("FixedStepsReverse", st.FixedStepsReverse)));
                    x.Add(le);
                }
                string file = GetXmlFullFileName();
                // Creates the folder first, so the first save of a circuit does not fail for lack
                // of a folder.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                x.Save(file);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public virtual void CloneInfoFrom(IPurgeSettings pSource)
        {
            // Replaces the contents with clones, each re-parented to this object by Add. The
            // source lists are not changed.
            Clear();
            foreach (IPurgeStepList l in pSource) Add((IPurgeStepList)l.Clone());
        }

        public virtual void ValidateData()
        {
            Sort();
        }

        public DispensingFormula GetDispensingFormula() { return GetDispensingFormula(GetActualIndex(true)); }

        /// <summary>
        /// An index outside the lists, such as -1 from an empty PurgeSettings, gives an empty purge
        /// formula, which Purge treats as nothing to do.
        /// </summary>
        public DispensingFormula GetDispensingFormula(int Index)
        {
            if (Index >= 0 && Index < Count) return this[Index].GetDispensingFormula();
            DispensingFormula f = new DispensingFormula(E_DispensingType.Volumetric);
            f.IsPurgeFormula = true;
            return f;
        }

        public bool Purge() { return Purge(true, GetActualIndex(true)); }
        public bool Purge(int Index) { return Purge(true, Index); }
        public bool Purge(bool pControlFormula) { return Purge(pControlFormula, GetActualIndex(true)); }

        public bool Purge(bool pControlFormula, int pIndex)
        {
            try
            {
                VDispenser drv = (_Parent != null) ? _Parent.Parent : null;
                DispensingFormula f = GetDispensingFormula(pIndex);
                // Returns false without calling the dispenser when no dispenser is reachable or
                // the formula is empty.
                if (drv == null || f.Count == 0) return false;
                DispensingFormulaReport rep;
                if (pControlFormula)
                {
                    // The controlled path sends the formula through ControlAndDispenseFormula,
                    // built with the formula and 1, and keeps only the first report. The
                    // uncontrolled path calls DispenseFormula directly.
                    ControlAndDispenseFormulaResult res = drv.ControlAndDispenseFormula(new ControlAndDispenseFormulaArgs(f, 1));
                    if (res.Count == 0 || res[0] == null) return false;
                    rep = res[0];
                }
                else rep = drv.DispenseFormula(f);
                // Only an Ok report counts as success, and any exception along the way gives
                // false.
                return rep.eResult == E_DispenseResult.Ok;
            }
            catch
            {
                return false;
            }
        }

        public virtual object Clone()
        {
            // GetNewOfThis lets a subclass clone into its own type. The clone holds the same
            // parent reference but is not added to that list, so its Circuit reads 0 until it is.
            IPurgeSettings s = GetNewOfThis(_Parent);
            s.CloneInfoFrom(this);
            return s;
        }
    }

    public enum E_CustomPurgeMode { AmountOnly, AmountAndSpeed, AmountSpeedAndUnblockingCycles }

    /// <summary>A purge asked for one circuit with its own amount, speed and unblocking cycles.</summary>
    public class CustomPurgeItem
    {
        public int Circuit;
        public double CustomAmountMl;
        public double CustomSpeedPerc;
        public int UnblockingCyclesTimes;
        public int UnblockingCyclesForwardSteps;
        public int UnblockingCyclesReverseSteps;
        public double UnblockingCyclesSpeedPerc;
    }

    public class CustomPurgeArgs : List<CustomPurgeItem>
    {
        /// <summary>
        /// Every new CustomPurgeArgs starts in AmountOnly, whichever items it holds.
        /// </summary>
        public E_CustomPurgeMode Mode = E_CustomPurgeMode.AmountOnly;
    }

    public class OmronReadAreaArgs : ReadAreaArgs
    {
        /// <summary>
        /// Names the PLC memory area to read; everything else comes from ReadAreaArgs.
        /// </summary>
        public E_PLCAreaType PLCAreaType;
    }

    /// <summary>
    /// Adds nothing to ReadAreaResult, but gives Omron reads a result type of their own.
    /// </summary>
    public class OmronReadAreaResult : ReadAreaResult
    {
    }

    public class OmronWriteAreaArgs : WriteAreaArgs
    {
        /// <summary>
        /// Names the PLC memory area to write; everything else comes from WriteAreaArgs.
        /// </summary>
        public E_PLCAreaType PLCAreaType;
    }
}
