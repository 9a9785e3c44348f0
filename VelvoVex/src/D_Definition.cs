/*
 * Keeps the per-circuit canister list of a dispenser, with its disk persistence, and the numeric
 * helpers that describe a canister's level, pump rate and dispensing tolerance. CanisterList sets
 * each canister's back-reference and circuit number as it is added, and finds canisters by
 * colorant code, description, external code or ID. InitCanisters resizes the list to a count read
 * from Settings.xml or passed in, then reloads every canister and resizes the parent's purge
 * settings, so the list size drives those files. CanisterExternalData converts between absolute
 * and percentage levels and pump units. DispensingTolerance combines percent, absolute and
 * physical limits into one gram tolerance.
 */
using System;
using hDispenserInterfaces;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Security.Cryptography;

using SelbeBex;

namespace VelvoVex
{
    #region Canister List

    /// <summary>
    /// COM-visible list of canisters, where list position i holds circuit i+1 when circuits were
    /// assigned by Add; several lookups and GetItemFromCircuit depend on that order.
    /// </summary>
    [GuidAttribute("9BACAACC-E51A-6943-944E-E72A2214F938")]
    [ClassInterface(ClassInterfaceType.None)]
    [Serializable()]
    public class CanisterList : List<Canister>, ComCanisterListInterface
    {
        /// <summary>
        /// Owning dispenser, used for DataPath and purge settings; being NonSerialized, it is null
        /// after binary deserialization until SetParent is called.
        /// </summary>
        [NonSerialized]
        private VDispenser _Parent;

        /// <summary>
        /// A list built without a parent falls back to the fixed folder in DataPath and skips the
        /// purge-settings resize in InitCanisters.
        /// </summary>
        public CanisterList()
            : this(null)
        {
        }

        public CanisterList(VDispenser pParent)
        {
            _Parent = pParent;
        }

        /// <summary>
        /// Hides List.Add so every canister added through this type points back to the list and
        /// gets a circuit number. A null item is still appended, without those steps.
        /// </summary>
        public new void Add(Canister item)
        {
            if (item != null)
            {
                item.Parent = this;
                // Only a non-positive circuit is replaced, so a canister loaded with its own
                // circuit keeps it.
                if (item.Circuit <= 0)
                {
                    // Numbers circuits from 1: adding to a list of 3 gives circuit 4, matching the
                    // index-plus-one rule used by GetItemFromCircuit.
                    item.Circuit = Count + 1;
                }

            }
            base.Add(item);
        }

        /// <summary>
        /// Redeclared so the count is reachable through the COM interface; it returns the base list
        /// count.
        /// </summary>
        public int Count
        {
            get { return base.Count; }
        }

        public Canister GetItem(int pIndex)
        {
            return this[pIndex];
        }

        /// <summary>
        /// Unlike Add, this sets only the back-reference and leaves the canister's circuit as it
        /// is.
        /// </summary>
        public void SetItem(Canister pComp, int pIndex)
        {
            pComp.Parent = this;
            this[pIndex] = pComp;
        }

        #region Associations

        /// <summary>
        /// Folder under which Settings.xml and the Settings directory are read and written by the
        /// load/save methods.
        /// </summary>
        [XmlAttribute()]
        public string DataPath
        {
            get
            {
                if (_Parent != null)
                {
                    return _Parent.DataPath;
                }
                // Fixed fallback folder used when no dispenser parent is set.
                return @"C:\HERO_SW\Data\Driver\Newton_Teo";
            }
        }

        [XmlIgnore()]
        public VDispenser Parent
        {
            get { return _Parent; }
        }

        public void SetParent(VDispenser pParent)
        {
            _Parent = pParent;
        }

        /// <summary>
        /// Code/description search without external codes; see the four-argument overload for the
        /// matching rules.
        /// </summary>
        public List<int> GetAssociatedCanisters(string pColorantCodeDescription, bool pSearchByCode, bool pSearchByDescription)
        {
            try
            {
                return GetAssociatedCanisters(pColorantCodeDescription, pSearchByCode, pSearchByDescription, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the zero-based indices of canisters whose association matches the trimmed text;
        /// each canister is added at most once. An input that is empty after trimming gives an
        /// empty list.
        /// </summary>
        public List<int> GetAssociatedCanisters(string pColorantCodeDescription, bool pSearchByCode, bool pSearchByDescription, bool pSearchByExtCodes)
        {
            try
            {
                List<int> _CanistersIndex = new List<int>();
                pColorantCodeDescription = pColorantCodeDescription.Trim();
                if (pColorantCodeDescription != "")
                {
                    for (int _I = 0; _I < Count; _I++)
                    {
                        bool _Found = false;

                        // Empty association fields never match, since each test requires the field
                        // to be non-empty.
                        string _Code = this[_I].Association.ColorantCode;
                        string _Descr = this[_I].Association.ColorantDescription;

                        if (!_Found && pSearchByCode && _Code != "" && (pColorantCodeDescription.Equals(_Code, StringComparison.OrdinalIgnoreCase)))
                        {
                            _CanistersIndex.Add(_I);
                            _Found = true;
                        }
                        if (!_Found && pSearchByDescription && _Descr != "" && (pColorantCodeDescription.Equals(_Descr, StringComparison.OrdinalIgnoreCase)))
                        {
                            _CanistersIndex.Add(_I);
                            _Found = true;
                        }
                        // Combined match when both modes are on: the text contains both the code
                        // and the description, so "R01 Red" matches code "R01" with description
                        // "Red".
                        if (!_Found && pSearchByCode && pSearchByDescription && _Code != "" && _Descr != "" &&
                            (pColorantCodeDescription.IndexOf(_Code, StringComparison.OrdinalIgnoreCase) >= 0 && pColorantCodeDescription.IndexOf(_Descr, StringComparison.OrdinalIgnoreCase) >= 0))
                        {
                            _CanistersIndex.Add(_I);
                            _Found = true;
                        }

                        // External codes are checked only for canisters whose colorant code is
                        // non-empty; any exception while reading them is swallowed and that
                        // canister is treated as unmatched.
                        if (!_Found && pSearchByExtCodes == true && _Code != "")
                        {
                            try
                            {
                                string[] _ExtCodes = this[_I].Association.ExtCodesArray;
                                if (_ExtCodes != null)
                                {
                                    for (int _J = 0; _J < _ExtCodes.Length && !_Found; _J++)
                                    {
                                        // Compared case-insensitively without trimming the
                                        // entries, unlike GetCodeFromExtCode, which trims each
                                        // one.
                                        if (pColorantCodeDescription.Equals(_ExtCodes[_J], StringComparison.OrdinalIgnoreCase))
                                        {
                                            _CanistersIndex.Add(_I);
                                            _Found = true;
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                return _CanistersIndex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Maps a code to a colorant code. If the text already matches a colorant code, the first
        /// matching canister's code is returned; otherwise external-code lists are scanned and the
        /// first hit wins. Returns "" when nothing matches.
        /// </summary>
        public string GetCodeFromExtCode(string pExtCode)
        {
            try
            {
                string _ColorantCode = "";
                // Search by colorant code only, so a text that is itself a colorant code returns
                // that code.
                List<int> _CanistersIndex = GetAssociatedCanisters(pExtCode);
                if (_CanistersIndex.Count == 0)
                {
                    // The loop stops as soon as a code is found, so on duplicate external codes
                    // the lowest canister index wins.
                    for (int _I = 0; _I < Count && _ColorantCode == ""; _I++)
                    {
                        if (this[_I].Association.ExtCodes != null && this[_I].Association.ExtCodes != "")
                        {
                            try
                            {
                                string[] _ExtCodes = this[_I].Association.ExtCodesArray;
                                if (_ExtCodes != null)
                                {
                                    for (int _J = 0; _J < _ExtCodes.Length && _ColorantCode == ""; _J++)
                                    {
                                        if (pExtCode.Equals(_ExtCodes[_J].Trim(), StringComparison.OrdinalIgnoreCase))
                                        {
                                            _ColorantCode = this[_I].Association.ColorantCode;
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                else
                {
                    _ColorantCode = this[_CanistersIndex[0]].Association.ColorantCode;
                }
                return _ColorantCode;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Exact, case-insensitive colorant-code search with no description or external-code
        /// matching.
        /// </summary>
        public List<int> GetAssociatedCanisters(string pColorantCode)
        {
            try
            {
                return GetAssociatedCanisters(pColorantCode, true, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Finds canisters by numeric colorant ID; several canisters can share one ID, and every
        /// match is returned in index order.
        /// </summary>
        public List<int> GetAssociatedCanisters(int pColorantID)
        {
            try
            {
                List<int> _CanistersIndex = new List<int>();
                for (int _I = 0; _I < Count; _I++)
                {
                    if (pColorantID == this[_I].Association.ColorantID)
                    {
                        _CanistersIndex.Add(_I);
                    }
                }
                return _CanistersIndex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Array forms of the searches, for callers that cannot take a generic List, such as COM
        /// clients.
        /// </summary>
        public int[] GetAssociatedCanistersArray(string pColorantCodeDescription, bool pSearchByCode, bool pSearchByDescription)
        {
            try
            {
                return GetAssociatedCanisters(pColorantCodeDescription, pSearchByCode, pSearchByDescription).ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public int[] GetAssociatedCanistersArray(int pColorantID)
        {
            try
            {
                return GetAssociatedCanisters(pColorantID).ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public int[] GetAssociatedCanistersArray(string pColorantCode)
        {
            try
            {
                return GetAssociatedCanisters(pColorantCode).ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region SAVE/LOAD
        /// <summary>
        /// Resizes to the count stored in Settings.xml without saving the current data first.
        /// </summary>
        public bool InitCanisters()
        {
            return InitCanisters(false);
        }

        /// <summary>
        /// Any failure, including an unreadable Settings.xml, gives false and leaves the list as it
        /// was at that point.
        /// </summary>
        public bool InitCanisters(bool pSave)
        {
            bool _Result = false;
            try
            {
                int _NumberOfCanister = GetNumberOfCanistersFromFile();
                _Result = InitCanisters(_NumberOfCanister, pSave);
            }
            catch
            {
                _Result = false;
            }
            return _Result;
        }

        /// <summary>
        /// The size is given directly; existing data is saved before resizing.
        /// </summary>
        public bool InitCanisters(int pNumberOfCanisters)
        {
            return InitCanisters(pNumberOfCanisters, true);
        }

        /// <summary>
        /// Resizes the list and reloads every canister. Saving comes first so current data is on
        /// disk before canisters are dropped; loading comes last so new canisters read their own
        /// files.
        /// </summary>
        public bool InitCanisters(int pNumberOfCanister, bool pSave)
        {
            bool _Result = false;
            try
            {
                // SaveAll also writes the current Count to Settings.xml, so it records the old
                // size, not pNumberOfCanister.
                if (pSave && Count > 0)
                {
                    SaveAll();
                }

                if (Count < pNumberOfCanister)
                {
                    // New canisters go through Add, which gives them circuits Count+1 upward:
                    // growing from 12 to 16 adds circuits 13 to 16.
                    for (int _I = Count; _I < pNumberOfCanister; _I++)
                    {
                        Add(new Canister());
                    }
                }
                else
                {
                    // Shrinks from the end so the remaining canisters keep their indices and
                    // circuits.
                    for (int _I = Count - 1; _I >= pNumberOfCanister; _I--)
                    {
                        RemoveAt(_I);
                    }
                }

                // The result reflects only the loads; a failure in the purge-settings step below
                // is ignored.
                _Result = LoadAll();
                try
                {
                    if (_Parent != null && _Parent.PurgeSettings != null)
                    {
                        // The purge settings receive the requested count and the same save flag.
                        _Parent.PurgeSettings.InitPurgeSettings(pNumberOfCanister, pSave);
                    }
                }
                catch
                {
                }
            }
            catch
            {
                _Result = false;
            }
            return _Result;
        }

        /// <summary>
        /// Reads the canister count, stored as a single XML-serialized int, from
        /// Settings\Settings.xml under DataPath.
        /// </summary>
        public int GetNumberOfCanistersFromFile()
        {
            try
            {
                int _NumberOfCanister = 0;
                if (File.Exists(DataPath + @"\Settings\Settings.xml"))
                {
                    XmlSerializer _XMLSerializer = new XmlSerializer(typeof(int));
                    using (TextReader _Reader = new StreamReader(DataPath + @"\Settings\Settings.xml"))
                    {
                        _NumberOfCanister = (int)_XMLSerializer.Deserialize(_Reader);
                    }
                }
                //DEFAULT
                if (_NumberOfCanister <= 0)
                {
                    // A missing file or a stored value of 0 or less gives 16 canisters; a
                    // malformed file throws instead.
                    _NumberOfCanister = 16;
                }
                return _NumberOfCanister;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public bool LoadAll()
        {
            return LoadAll(true, true, true);
        }

        /// <summary>
        /// Every canister is loaded even after one fails; the result is true only if all loads
        /// returned true and nothing threw.
        /// </summary>
        public bool LoadAll(bool pSettings, bool pLocalData, bool pAssociation)
        {
            bool _Result = false;
            try
            {
                _Result = true;
                for (int _I = 0; _I < Count; _I++)
                {
                    if (!this[_I].Load(pSettings, pLocalData, pAssociation))
                    {
                        _Result = false;
                    }
                }
            }
            catch
            {
                _Result = false;
            }
            return _Result;
        }

        public bool SaveAll()
        {
            return SaveAll(true, true, true);
        }

        /// <summary>
        /// Writes Settings.xml only when pSettings is set, then saves each canister with the same
        /// flags; as with LoadAll, one failure does not stop the rest but makes the result false.
        /// </summary>
        public bool SaveAll(bool pSettings, bool pLocalData, bool pAssociation)
        {
            bool _Result = false;
            try
            {
                _Result = true;
                if (pSettings)
                {
                    //SETTINGS
                    if (!Directory.Exists(DataPath + @"\Settings"))
                    {
                        // Creates the Settings folder on first save so the StreamWriter below has
                        // a directory to write into.
                        Directory.CreateDirectory(DataPath + @"\Settings");
                    }

                    XmlSerializer _XMLSerializer = new XmlSerializer(typeof(int));
                    TextWriter _Writer = new StreamWriter(DataPath + @"\Settings\Settings.xml");

                    // Only the canister count is stored here; per-canister data goes through each
                    // Canister.Save.
                    _XMLSerializer.Serialize(_Writer, Count);
                    _Writer.Close();
                }

                for (int _I = 0; _I < Count; _I++)
                {
                    if (!this[_I].Save(pSettings, pLocalData, pAssociation))
                    {
                        _Result = false;
                    }
                }
            }
            catch
            {
                _Result = false;
            }
            return _Result;
        }

        #endregion

        /// <summary>
        /// Circuits are 1-based, so circuit 1 is index 0; this relies on list order matching
        /// circuit numbers. An out-of-range circuit throws.
        /// </summary>
        public Canister GetItemFromCircuit(int pCircuit)
        {
            try
            {
                return this[pCircuit - 1];
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
    #endregion

    #region Canister external data

    /// <summary>
    /// Level and pump data of one canister, in millilitres and percentages, with the checks that
    /// decide whether it can dispense.
    /// </summary>
    [GuidAttribute("AD662AE8-E51A-69C7-922E-E7217894F938")]
    [ClassInterface(ClassInterfaceType.None)]
    [Serializable()]
    public class CanisterExternalData : ComCanisterExternalDataInterface, ICloneable
    {
        /// <summary>
        /// Defaults: 8000 ml capacity, 10 percent minimum, 250 ml/s pump. ValidateData restores
        /// these when the stored values are not positive.
        /// </summary>
        private double _InternalCapacity = 8000;
        private int _AgitationGroup = 0;
        private double _InternalCurrentLevel = 0;
        private double _InternalMinimumLevelPerc = 10;
        private double _PumpMlPerSec = 250;

        /// <summary>
        /// OLE Automation date zero, used as the "never filled" value.
        /// </summary>
        private DateTime _LastFill = DateTime.FromOADate(0);
        private CanisterSettings _Parent;

        public CanisterExternalData()
        {
        }

        public CanisterExternalData(CanisterSettings pParent)
        {
            _Parent = pParent;
        }

        #region PROPERTIES


        public double InternalCapacity
        {
            get { return _InternalCapacity; }
            set { _InternalCapacity = value; }
        }

        public int AgitationGroup
        {
            get { return _AgitationGroup; }
            set { _AgitationGroup = value; }
        }

        /// <summary>
        /// Clamps the stored level into 0..capacity: with capacity 8000, setting 9000 stores 8000
        /// and setting -5 stores 0.
        /// </summary>
        public double InternalCurrentLevel
        {
            get { return _InternalCurrentLevel; }
            set
            {
                _InternalCurrentLevel = value;
                if (_InternalCurrentLevel > _InternalCapacity)
                {
                    _InternalCurrentLevel = _InternalCapacity;
                }
                if (_InternalCurrentLevel < 0)
                {
                    _InternalCurrentLevel = 0;
                }
            }
        }

        /// <summary>
        /// Derived from the millilitre level and not serialized: 2000 ml of 8000 reads as 25
        /// percent.
        /// </summary>
        [XmlIgnore()]
        public double InternalCurrentLevelPerc
        {
            get { return ((_InternalCurrentLevel * 100) / _InternalCapacity); }
            set
            {
                try
                {
                    // Writes the field directly, so the capacity and zero clamp of
                    // InternalCurrentLevel does not apply here.
                    _InternalCurrentLevel = ((value * _InternalCapacity) / 100);
                }
                catch
                {
                }
            }
        }

        public double InternalMinimumLevelPerc
        {
            get { return _InternalMinimumLevelPerc; }
            set { _InternalMinimumLevelPerc = value; }
        }

        /// <summary>
        /// Millilitre form of the minimum-level percentage; with 8000 ml and 10 percent it is 800
        /// ml. Setting it stores the percentage, so a later change of capacity moves this value.
        /// </summary>
        [XmlAttribute()]
        public double InternalMinimumLevel
        {
            get { return ((_InternalCapacity * _InternalMinimumLevelPerc) / 100); }
            set
            {
                try
                {
                    _InternalMinimumLevelPerc = ((value * 100) / _InternalCapacity);
                }
                catch
                {
                }
            }
        }

        public double PumpMlPerSec
        {
            get { return _PumpMlPerSec; }
            set { _PumpMlPerSec = value; }
        }

        /// <summary>
        /// Unit view of the pump rate: 250 ml/s is 250*60/1000 = 15 L/min, and setting 15 stores
        /// 250 ml/s again.
        /// </summary>
        [XmlIgnore()]
        public double PumpLtPerMin
        {
            get { return (_PumpMlPerSec * 60) / 1000; }
            set { _PumpMlPerSec = (value * 1000) / 60; }
        }

        [XmlIgnore()]
        public CanisterSettings Parent
        {
            get { return _Parent; }
            set { _Parent = value; }
        }

        /// <summary>
        /// Alarm when the level is at or below the minimum level, including exactly equal; Unkown
        /// only if the calculation throws.
        /// </summary>
        [XmlIgnore()]
        public E_CanisterLevelStatus LevelStatus
        {
            get
            {
                E_CanisterLevelStatus _LevelStatus = E_CanisterLevelStatus.Unkown;
                try
                {
                    if (_InternalCurrentLevel <= InternalMinimumLevel)
                    {
                        _LevelStatus = E_CanisterLevelStatus.Alarm;
                    }
                    else
                    {
                        _LevelStatus = E_CanisterLevelStatus.Ok;
                    }
                }
                catch
                {
                    _LevelStatus = E_CanisterLevelStatus.Unkown;
                }
                return _LevelStatus;
            }
        }

        #endregion

        #region METHODS

        public bool CanDispense()
        {
            return CanDispense(0);
        }

        /// <summary>
        /// True only when the level after taking pML stays strictly above the minimum. With 1000 ml
        /// and an 800 ml minimum, 150 ml is allowed (850 remains) and 250 ml is refused (750
        /// remains).
        /// </summary>
        public bool CanDispense(double pML)
        {
            bool _Result = false;
            try
            {
                if (LevelStatus != E_CanisterLevelStatus.Unkown && (_InternalCurrentLevel - pML) > InternalMinimumLevel)
                {
                    _Result = true;
                }
            }
            catch
            {
                _Result = false;
            }
            return _Result;
        }

        /// <summary>
        /// Time to refill the free volume at the pump rate: 7000 ml free at 250 ml/s gives 28
        /// seconds. A full or overfull canister gives zero.
        /// </summary>
        public TimeSpan TimeToFull()
        {
            try
            {
                TimeSpan _Span = new TimeSpan(0);
                double _RemainingQta = _InternalCapacity - _InternalCurrentLevel;
                if (_RemainingQta > 0)
                {
                    _Span = TimeSpan.FromSeconds(_RemainingQta / _PumpMlPerSec);
                }
                return _Span;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public int SecondsToFull()
        {
            try
            {
                TimeSpan _Span = TimeToFull();
                // The cast truncates, so 28.9 seconds reports as 28.
                return (int)_Span.TotalSeconds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public int MillisecondsToFull()
        {
            try
            {
                return (int)TimeToFull().TotalMilliseconds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Replaces non-positive capacity, minimum and pump values with the defaults, derives a
        /// missing agitation group from the owning canister's circuit, and pulls a future last-fill
        /// date back to now.
        /// </summary>
        public bool ValidateData()
        {
            bool _Result = false;
            try
            {
                if (_InternalCapacity <= 0)
                {
                    _InternalCapacity = 8000;
                }
                if (_InternalMinimumLevelPerc <= 0)
                {
                    _InternalMinimumLevelPerc = 10;
                }
                if (_PumpMlPerSec <= 0)
                {
                    _PumpMlPerSec = 250;
                }
                if (_AgitationGroup <= 0 && _Parent != null && _Parent.Parent != null)
                {
                    // Groups of eight circuits, capped at 3: circuit 17 gives group 2 and circuit
                    // 30 gives 3. Circuits below 8 give 0, which leaves the group unset.
                    _AgitationGroup = (int)Math.Floor((double)(_Parent.Parent.Circuit / 8));
                    if (_AgitationGroup >= 3)
                    {
                        _AgitationGroup = 3;
                    }
                }

                if (_LastFill > DateTime.Now)
                {
                    _LastFill = DateTime.Now;
                }

                _Result = true;
            }
            catch
            {
                _Result = false;
            }
            return _Result;
        }

        /// <summary>
        /// Shallow copy: the clone shares the same parent CanisterSettings.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }
    }
    #endregion   
       

    #region Avaliable Colorants

    /// <summary>
    /// Plain list of colorant associations, sortable by code.
    /// </summary>
    [Serializable()]
    public class AvailableColorants : List<CanisterAssociation>
    {
        public void SortByCode()
        {
            try
            {
                Sort(CanisterAssociation.ByCodeComparison);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
    #endregion

   
    #region Dispensing Tolerances

    /// <summary>
    /// Gram-based dispensing tolerance built from three limits: a percentage of the requested
    /// amount, an absolute value and a physical floor.
    /// </summary>
    [GuidAttribute("1D53A3E8-E51A-69C7-944E-E72A2123F938")]
    [ClassInterface(ClassInterfaceType.None)]
    [Serializable()]
    public class DispensingTolerance : ComDispensingToleranceInterface, ICloneable
    {
        private double _Physical = 0.0;
        private double _Absolute = 0.0;
        private double _Percent = 0.5;
        /// <summary>
        /// The by-weight flags are only stored here; GetToleranceG does not read them.
        /// </summary>
        private bool _PhysicalByWeight = true; //g
        private bool _AbsoluteByWeight = true; //g

        #region COSTRUCTORS
        public DispensingTolerance()
        {
        }

        /// <summary>
        /// Values pass through the properties, so a percent outside 0..100 leaves the 0.5 default
        /// in place.
        /// </summary>
        public DispensingTolerance(double pAbsolute, bool pAbsoluteByWeight, double pPhysical, bool pPhysicalByWeight, double pPercent)
        {
            Absolute = pAbsolute;
            AbsoluteByWeight = pAbsoluteByWeight;
            Physical = pPhysical;
            PhysicalByWeight = pPhysicalByWeight;
            Percent = pPercent;
        }

        #endregion COSTRUCTORS

        #region PROPERTIES

        public double Percent
        {
            get { return _Percent; }
            // Values outside 0..100 are ignored and the previous percent is kept; 0 is accepted
            // here although ValidateData replaces it.
            set
            {
                if (value >= 0 && value <= 100)
                {
                    _Percent = value;
                }
            }
        }

        //PHYSICAL

        public bool PhysicalByWeight
        {
            get { return _PhysicalByWeight; }
            set { _PhysicalByWeight = value; }
        }

        public double Physical
        {
            get { return _Physical; }
            set { _Physical = value; }
        }

        //ABSOLUTE

        public bool AbsoluteByWeight
        {
            get { return _AbsoluteByWeight; }
            set { _AbsoluteByWeight = value; }
        }

        public double Absolute
        {
            get { return _Absolute; }
            set { _Absolute = value; }
        }
        #endregion PROPERTIES

        #region METHODS

        public double GetToleranceG(double pReqG)
        {
            try
            {
                return GetToleranceG(pReqG, E_ToleranceCalculationType.All);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public double GetToleranceG(double pReqG, bool pOneConditionEnough)
        {
            try
            {
                if (pOneConditionEnough)
                {
                    return GetToleranceG(pReqG, E_ToleranceCalculationType.OneConditionEnough);
                }
                else
                {
                    return GetToleranceG(pReqG, E_ToleranceCalculationType.All);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Combines the limits per mode. With Percent 0.5, a 200 g request gives 1.0 g; with
        /// Absolute 0.5 and Physical 0.15, All gives max(min(1.0,0.5),0.15) = 0.5,
        /// OneConditionEnough gives 1.0, OnlyPercent 1.0, OnlyAbsolute 0.5 and OnlyPhysical 0.15.
        /// An unlisted mode returns 0.
        /// </summary>
        public double GetToleranceG(double pReqG, E_ToleranceCalculationType pType)
        {
            try
            {
                double _Tolerance = 0;

                double _PercentTolerance = pReqG * _Percent / 100.0;
                switch (pType)
                {
                    case E_ToleranceCalculationType.All:
                        // All: the stricter of percent and absolute, never below the physical
                        // limit.
                        _Tolerance = Math.Min(_PercentTolerance, Absolute);
                        _Tolerance = Math.Max(_Tolerance, Physical);
                        break;
                    case E_ToleranceCalculationType.OneConditionEnough:
                        // OneConditionEnough: the looser of percent and absolute, again never
                        // below the physical limit.
                        _Tolerance = Math.Max(_PercentTolerance, Absolute);
                        _Tolerance = Math.Max(_Tolerance, Physical);
                        break;
                    case E_ToleranceCalculationType.OnlyPercent:
                        _Tolerance = Math.Max(_PercentTolerance, Physical);
                        break;
                    case E_ToleranceCalculationType.OnlyAbsolute:
                        _Tolerance = Math.Max(Absolute, Physical);
                        break;
                    case E_ToleranceCalculationType.OnlyPhysical:
                        _Tolerance = Physical;
                        break;
                }

                return _Tolerance;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same repair rules as the parameterless ValidateData but with caller-supplied defaults;
        /// resetting a limit also switches its unit flag back to weight.
        /// </summary>
        public void ValidateData(double pPercentDefault, double pAbsoluteDefault, double pPhysicalDefault)
        {
            //PERCENT
            if (_Percent <= 0 || _Percent > 100)
            {
                _Percent = pPercentDefault;
            }

            //PHYSICAL
            if (_Physical <= 0)
            {
                _PhysicalByWeight = true; //g
                _Physical = pPhysicalDefault;
            }


            //ABSOLUTE
            if (_Absolute <= 0)
            {
                _AbsoluteByWeight = true; //g
                _Absolute = pAbsoluteDefault;
            }
        }

        /// <summary>
        /// Repairs out-of-range values with the fixed defaults of 0.5 percent, 0.15 physical and
        /// 0.5 absolute, each reset limit switched to weight.
        /// </summary>
        public void ValidateData()
        {
            try
            {
                //PERCENT
                if (_Percent <= 0 || _Percent > 100)
                {
                    _Percent = 0.5;
                }

                //PHYSICAL
                if (_Physical <= 0)
                {
                    _PhysicalByWeight = true; //g
                    _Physical = 0.15;
                }


                //ABSOLUTE
                if (_Absolute <= 0)
                {
                    _AbsoluteByWeight = true; //g
                    _Absolute = 0.5;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Shallow copy; all fields are value types, so the clone is independent of the original.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion METHODS
    }

    #endregion
}
