/*
 * Holds one canister's hardware address, pump number, capacity, level thresholds, dispensing
 * types, labels and external-canister data, and stores them in their own XML file. Almost every
 * property first checks whether this canister links to a primary. If it does, the value is read
 * from or written to the canister at that index in the owning canister's Parent list, and the
 * local field is used only when that lookup is not possible. Load deserializes a parentless copy,
 * copies its fields in with CloneInfoFrom, and then runs ValidateData. Save writes a temporary
 * file and moves it over the target. The gram properties multiply volumes by the specific weight
 * from the owning canister's Association.
 */
using System;
using hDispenserInterfaces;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using SelbeBex;
using System.Runtime.InteropServices;

namespace VelvoVex
{
    /// <summary>
    /// Per-canister hardware and level setup, kept in its own XML file. When LinkedCanisterIndex is
    /// zero or more, this canister is a secondary. Most settings then read from and write to the
    /// primary canister at that index in the parent's list.
    /// </summary>
    [Guid("1D862AE8-AABA-69C7-944E-E72C2214F938")]
    [ClassInterface(ClassInterfaceType.None)]
    [Serializable()]
    public class CanisterSettings : ComCanisterSettingsInterface,ICloneable
    {
        /// <summary>
        /// Owning canister. Its Parent list is where linked primaries are looked up, and its
        /// Association supplies the specific weight. It is null on instances built by
        /// XmlSerializer, and those instances then always use their own fields.
        /// </summary>
        private Canister _Parent;

        /// <summary>
        /// EBoardAddress and PumpNumber are never forwarded to a primary, so each linked secondary
        /// keeps its own address and pump.
        /// </summary>
        private  int _EBoardAddress;
        private  int _PumpNumber;
        /// <summary>
        /// Capacity is a volume. The *G properties multiply by the associated colorant's specific
        /// weight to give grams.
        /// </summary>
        private  double _Capacity = 3000 ;
        /// <summary>
        /// MinimumLevelPerc and AdviseLevelPerc are percentages of Capacity, not volumes.
        /// ValidateData restores 10 and 15 when a value is zero or below.
        /// </summary>
        private  double _MinimumLevelPerc = 10 ; // En percentage
        private  double _AdviseLevelPerc = 15; // En percentage
        private  bool _IsExternal;
        /// <summary>
        /// Created in the constructor, so it is non-null unless the ExtData setter is given null.
        /// CloneInfoFrom and Clone both dereference it.
        /// </summary>
        private CanisterExternalData _ExtData;
        private  bool _IsAlwaysAvailable;
        /// <summary>
        /// -1 means not linked. Any index of zero or more makes IsLinkedSecondaryCanister true.
        /// </summary>
        private  int _LinkedCanisterIndex = -1;
        /// <summary>
        /// Neither dispensing type is checked by ValidateData, so NotSet survives a load.
        /// </summary>
        private  E_DispensingType _DefaultDispensingType = E_DispensingType.NotSet;
        private  E_DispensingType _CombinedUnderThresholdDispensingType = E_DispensingType.NotSet;
        /// <summary>
        /// An empty name is not stored as a name; the getter then falls back to the parent's
        /// Circuit value.
        /// </summary>
        private  string _CanisterName = "";
        private  string _CanisterTag = "";
        private  string _CanisterBarcode = "";
        /// <summary>
        /// Zero is the default, which makes IsSharedCanisterClient false until a positive number is
        /// set.
        /// </summary>
        private int _SharedCanisterNumberOnServer ;

        /// <summary>
        /// The parameterless constructor is for XmlSerializer. It still creates ExtData, with no
        /// parent.
        /// </summary>
        public CanisterSettings() : this( null )
        {
        }
        public CanisterSettings
        (
            Canister pParent
        )
        {
            _Parent = pParent;
            // ExtData gets a reference to this settings object. For the parameterless constructor,
            // that object has no parent yet.
            _ExtData = new CanisterExternalData( this );
        }

        /// <summary>
        /// Not serialized. A deserialized copy therefore has no parent and cannot follow links,
        /// which is what lets Load read the file's own values.
        /// </summary>
        [XmlIgnore]
        public Canister Parent
        {
            set
            {
                // Assigning a parent does not re-create ExtData or re-validate anything. It only
                // changes where forwarded reads and gram conversions look.
                _Parent = value;
            }
            get
            {
                return _Parent;
            }
        }
        public int EBoardAddress
        {
            set
            {
                _EBoardAddress = value;
            }
            get
            {
                return _EBoardAddress;
            }
        }
        public int PumpNumber
        {
            set
            {
                _PumpNumber = value;
            }
            get
            {
                return _PumpNumber;
            }
        }
        public double Capacity
        {
            set
            {
                // Only used when the index is below the count. An index that is out of range falls
                // back to this canister's own value. The primary's own link is followed again, so
                // a chain of links ends at the last primary.
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            // IsLinkedSecondaryCanister already guarantees the index is zero or
                            // more, so only the upper bound is checked here.
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                // The primary's own setter runs, so if the primary is itself
                                // linked, the write moves on along the chain.
                                _Parent.Parent[_LinkedCanisterIndex].Settings.Capacity = value;
                                // Returning here leaves this canister's own _Capacity unchanged.
                                // That stored value is used again if the link is cleared.
                                return;
                            }
                        }
                    }
                }
                // Not validated here. Zero or a negative value is only corrected to 2000 by
                // ValidateData.
                _Capacity = value;
            }
            get
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                return _Parent.Parent[_LinkedCanisterIndex].Settings.Capacity;
                            }
                        }
                    }
                }
                // Reached when the canister is not linked, has no parent or parent list, or when
                // the index is not below the list count.
                return _Capacity;
            }
        }
        /// <summary>
        /// Derived only, and not written to XML.
        /// </summary>
        [XmlIgnore]
        public double CapacityG
        {
            get
            {
                // Example: 3000 × a specific weight of 1.2 = 3600. With no associated colorant,
                // the factor is 1.
                double reval = Capacity;
                try
                {
                    // GetSw already catches its own errors and returns 1.0 on failure, so the
                    // multiplication always runs with some factor.
                    reval *= GetSw();
                }
                catch
                {
                }
                return reval;
            }
        }
        public double MinimumLevelPerc
        {
            set
            {
                // Values outside 0–100 are ignored and the old value is kept. The same check
                // applies before forwarding to the primary.
                if (value >= 0 && value <= 100)
                {
                    // A value in range on a secondary is written only to the primary. This
                    // canister's own field keeps its old value.
                    if (IsLinkedSecondaryCanister == true)
                    {
                        // Take value from primary
                        if (_Parent != null)
                        {
                            if (_Parent.Parent != null)
                            {
                                if (_Parent.Parent.Count > _LinkedCanisterIndex)
                                {
                                    _Parent.Parent[_LinkedCanisterIndex].Settings.MinimumLevelPerc = value;
                                    return;
                                }
                            }
                        }
                    }
                    _MinimumLevelPerc = value;
                }
            }
            get
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                // Reads through the primary's getter, so a chained link gives the
                                // value of the last primary reached.
                                return _Parent.Parent[_LinkedCanisterIndex].Settings.MinimumLevelPerc;
                            }
                        }
                    }
                }
                return _MinimumLevelPerc;
            }
        }
        public double AdviseLevelPerc
        {
            set
            {
                if (value >= 0 && value <= 100)
                {
                    if (IsLinkedSecondaryCanister == true)
                    {
                        // Take value from primary
                        if (_Parent != null)
                        {
                            if (_Parent.Parent != null)
                            {
                                if (_Parent.Parent.Count > _LinkedCanisterIndex)
                                {
                                    _Parent.Parent[_LinkedCanisterIndex].Settings.AdviseLevelPerc = value;
                                    return;
                                }
                            }
                        }
                    }
                    _AdviseLevelPerc = value;
                }
            }
            get
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                return _Parent.Parent[_LinkedCanisterIndex].Settings.AdviseLevelPerc;
                            }
                        }
                    }
                }
                return _AdviseLevelPerc;
            }
        }
        /// <summary>
        /// Not serialized. Only the percentage and Capacity are stored, and this volume is
        /// recomputed from them on every read.
        /// </summary>
        [XmlIgnore]
        public double MinimumLevel
        {
            set
            {
                try
                {
                    // Dividing by a Capacity of 0 gives infinity or NaN. Both fail the 0–100 check
                    // and are ignored. Example: 300 with capacity 3000 gives 10 %.
                    MinimumLevelPerc = value * 100 / Capacity;
                }
                catch
                {

                }
            }
            // On a linked secondary, both Capacity and MinimumLevelPerc come from the primary, so
            // the result is the primary's level.
            get
            {
                // Example: 3000 × 10 / 100 = 300.
                return Capacity * MinimumLevelPerc / 100.0;
            }
        }
        [XmlIgnore]
        public double MinimumLevelG
        {
            get
            {
                // Example: a level of 300 with a specific weight of 1.2 gives 360.
                double reval = MinimumLevel;
                try
                {
                    reval *= GetSw();
                }
                catch
                {
                }
                return reval;
            }
        }
        [XmlIgnore]
        public double AdviseLevel
        {
            set
            {
                try
                {
                    // Same conversion as MinimumLevel. Example: 450 with capacity 3000 gives 15 %.
                    AdviseLevelPerc = value * 100 / Capacity;
                }
                catch
                {

                }
            }
            get
            {
                // Example: 3000 × 15 / 100 = 450.
                return Capacity * AdviseLevelPerc / 100.0;
            }
        }
        [XmlIgnore]
        public double AdviseLevelG
        {
            get
            {
                // Example: 450 with a specific weight of 1.2 gives 540. With no linked colorant,
                // the value stays 450.
                double reval = AdviseLevel;
                try
                {
                    reval *= GetSw();
                }
                catch
                {
                }
                return reval;
            }
        }

        /// <summary>
        /// Forwarded like Capacity. Writing to a secondary changes the primary's flag, and every
        /// secondary linked to that primary sees it.
        /// </summary>
        public bool IsExternal
        {
            set
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                _Parent.Parent[_LinkedCanisterIndex].Settings.IsExternal = value;
                                return;
                            }
                        }
                    }
                }
                _IsExternal = value;
            }
            get
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                return _Parent.Parent[_LinkedCanisterIndex].Settings.IsExternal;
                            }
                        }
                    }
                }
                return _IsExternal;
            }
        }
        /// <summary>
        /// Serialized as a nested element. On a linked secondary, the getter returns the primary's
        /// own ExtData object, so changes made through it change the primary directly.
        /// </summary>
        public CanisterExternalData ExtData
        {
            set
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                _Parent.Parent[_LinkedCanisterIndex].Settings.ExtData = value;
                                return;
                            }
                        }
                    }
                }
                // Accepts null. A null ExtData makes CloneInfoFrom and Clone throw until
                // ValidateData creates a new one.
                _ExtData = value;
            }
            get
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                return _Parent.Parent[_LinkedCanisterIndex].Settings.ExtData;
                            }
                        }
                    }
                }
                return _ExtData;
            }
        }
        /// <summary>
        /// Forwarded with the same checks as IsExternal.
        /// </summary>
        public bool IsAlwaysAvailable
        {
            set
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                _Parent.Parent[_LinkedCanisterIndex].Settings.IsAlwaysAvailable = value;
                                return;
                            }
                        }
                    }
                }
                _IsAlwaysAvailable = value;
            }
            get
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                return _Parent.Parent[_LinkedCanisterIndex].Settings.IsAlwaysAvailable;
                            }
                        }
                    }
                }
                return _IsAlwaysAvailable;
            }
        }
        /// <summary>
        /// Serialized as a plain number and not checked against the list size. Changing it switches
        /// every forwarding property at once.
        /// </summary>
        public int LinkedCanisterIndex
        {
            set
            {
                // Only the index is stored. No values are copied, so the secondary's old local
                // fields come back into use when the link is cleared.
                _LinkedCanisterIndex = value;
            }
            get
            {
                return _LinkedCanisterIndex;
            }
        }
        /// <summary>
        /// Setting true has no effect; only setting false clears the link. A link is made by
        /// setting LinkedCanisterIndex.
        /// </summary>
        [XmlIgnore]
        public bool IsLinkedSecondaryCanister 
        { 
            set
            {
                if (value == false)
                {
                    _LinkedCanisterIndex = -1;
                }
            }
            get 
            { 
                // Example: -1 gives false, and 0 gives true, linking to the first canister in the
                // list.
                return _LinkedCanisterIndex >= 0 ; 
            } 
        }

        /// <summary>
        /// Forwarded to the primary's Settings like the other hardware settings. Only the local
        /// field is read by CloneInfoFrom.
        /// </summary>
        public E_DispensingType DefaultDispensingType
        {
            set
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                _Parent.Parent[_LinkedCanisterIndex].Settings.DefaultDispensingType = value;
                                return;
                            }
                        }
                    }
                }
                _DefaultDispensingType = value;
            }
            get
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                return _Parent.Parent[_LinkedCanisterIndex].Settings.DefaultDispensingType;
                            }
                        }
                    }
                }
                return _DefaultDispensingType;
            }
        }

        /// <summary>
        /// Same forwarding as DefaultDispensingType. A value of NotSet is kept as it is.
        /// </summary>
        public E_DispensingType CombinedUnderThresholdDispensingType
        {
            set
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                _Parent.Parent[_LinkedCanisterIndex].Settings.CombinedUnderThresholdDispensingType = value;
                                return;
                            }
                        }
                    }
                }
                _CombinedUnderThresholdDispensingType = value;
            }
            get
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                return _Parent.Parent[_LinkedCanisterIndex].Settings.CombinedUnderThresholdDispensingType;
                            }
                        }
                    }
                }
                return _CombinedUnderThresholdDispensingType;
            }
        }

        /// <summary>
        /// Unlike the hardware settings, this property and the tag and barcode forward to the
        /// primary Canister object rather than to its Settings.
        /// </summary>
        public string CanisterName
        {
            set
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                // Forwards to the primary Canister object itself, not to its
                                // Settings, so the Canister's own handling applies.
                                _Parent.Parent[_LinkedCanisterIndex].CanisterName = value;
                                return;
                            }
                        }
                    }
                }
                // Throws on null. Names are stored trimmed.
                _CanisterName = value.Trim();
            }
            get
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                // Reads the primary Canister's name, whatever that object returns,
                                // rather than the primary's Settings field.
                                return _Parent.Parent[_LinkedCanisterIndex].CanisterName;
                            }
                        }
                    }
                }
                // An empty name falls back to the parent's circuit number as text.
                if (_CanisterName != "")
                {
                    return _CanisterName;
                }
                if (_Parent != null)
                {
                    // The fallback is computed on each read and never stored, so _CanisterName
                    // stays empty and is saved empty.
                    return _Parent.Circuit.ToString();
                }
                // Reached only with an empty name and no parent, for example on a freshly
                // deserialized copy.
                return "";
            }
        }
        /// <summary>
        /// Unlike CanisterName, the tag and barcode are stored as given, with no trimming and no
        /// fallback.
        /// </summary>
        public string CanisterTag
        {
            set
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                _Parent.Parent[_LinkedCanisterIndex].CanisterTag = value;
                                return;
                            }
                        }
                    }
                }
                // Null is stored as given here, with no check.
                _CanisterTag = value;
            }
            get
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                return _Parent.Parent[_LinkedCanisterIndex].CanisterTag;
                            }
                        }
                    }
                }
                return _CanisterTag;
            }
        }
        public string CanisterBarcode
        {
            set
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                _Parent.Parent[_LinkedCanisterIndex].CanisterBarcode = value;
                                return;
                            }
                        }
                    }
                }
                _CanisterBarcode = value;
            }
            get
            {
                if (IsLinkedSecondaryCanister == true)
                {
                    // Take value from primary
                    if (_Parent != null)
                    {
                        if (_Parent.Parent != null)
                        {
                            if (_Parent.Parent.Count > _LinkedCanisterIndex)
                            {
                                return _Parent.Parent[_LinkedCanisterIndex].CanisterBarcode;
                            }
                        }
                    }
                }
                return _CanisterBarcode;
            }
        }
        /// <summary>
        /// Any positive server canister number marks this canister as a client of a shared
        /// canister. Zero or a negative number means it is not.
        /// </summary>
        [XmlIgnore]
        public bool IsSharedCanisterClient
        {
            // Not serialized; derived from SharedCanisterNumberOnServer on each read.
            get
            {
                return (_SharedCanisterNumberOnServer > 0);
            }
        }

        /// <summary>
        /// Stored as given. No range check is made, and it is never forwarded to a primary.
        /// </summary>
        public int SharedCanisterNumberOnServer
        {
            set
            {
                _SharedCanisterNumberOnServer = value;
            }
            get
            {
                return _SharedCanisterNumberOnServer;
            }
        }

        /// <summary>
        /// Same rules as CanisterAssociation.Load. A missing file counts as success and keeps the
        /// defaults. With a null parent, the outer catch returns false.
        /// </summary>
        public bool Load()
        {
            bool reval = false;
            try
            {
                try
                {
                    // A null _Parent throws here. The inner catch swallows it, reval stays false,
                    // and ValidateData still runs.
                    if (System.IO.File.Exists(_Parent.GetXmlFullFileName(E_CanisterDataType.CanisterSettings)) == true)
                    {
                        // Deserialization goes through the parameterless constructor, so the copy
                        // gets its own ExtData and no parent.
                        XmlSerializer Serializer = new XmlSerializer(typeof(VelvoVex.CanisterSettings));
                        VelvoVex.CanisterSettings _Info;
                        using (TextReader _TextReader = new StreamReader(_Parent.GetXmlFullFileName(E_CanisterDataType.CanisterSettings)))
                        {
                            _Info = (VelvoVex.CanisterSettings)Serializer.Deserialize(_TextReader);
                        }
                        // Copies into this instance, so its parent and its ExtData object stay the
                        // same while their values change.
                        CloneInfoFrom(_Info);
                        _Info = null;
                        reval = true;
                    }
                    else
                    {
                        // A missing file is not an error. The current values, normally the field
                        // defaults, are then validated and kept.
                        reval = true;
                    }
                }
                catch
                {
                }
                // Runs after both success and failure, so out-of-range values from the file, or
                // left from before, are corrected every time.
                ValidateData();
            }
            catch
            {
                reval = false;
            }
            return reval;

        }
        /// <summary>
        /// Fixes only the canister's own fields. A secondary's forwarded values are not checked.
        /// Note the fallback capacity of 2000 differs from the field default of 3000.
        /// </summary>
        public bool ValidateData()
        {
            bool reval = false;
            try
            {
                // Example: a stored Capacity of 0 becomes 2000, and the levels then give 200 and
                // 300 at the default percentages.
                if ( _Capacity <= 0 )
                {
                    _Capacity = 2000 ; 
                }
                // A level of exactly 0 is also replaced, so a 0 % setting does not survive a load.
                if (_MinimumLevelPerc <= 0)
                {
                    _MinimumLevelPerc = 10;
                }
                if (_AdviseLevelPerc <= 0)
                {
                    _AdviseLevelPerc = 15;
                }
                if (_ExtData == null)
                {
                    // Replaces a missing ExtData so that the ExtData validation call below,
                    // CloneInfoFrom and Clone have an object to work on.
                    _ExtData = new CanisterExternalData(this);
                }
                // The result depends on ExtData's own validation.
                reval = _ExtData.ValidateData();
            }
            catch
            {
                reval = false;
            }
            return reval;
        }

        /// <summary>
        /// Same temp-file-then-move sequence as CanisterAssociation.Save.
        /// </summary>
        public bool Save()
        {
            bool reval = false;
            TextWriter tw = null;
            try
            {
                // With no parent there is no path, so the method returns false without touching
                // the file system.
                if (_Parent != null)
                {
                    string pXmlPathName = _Parent.GetXmlPath(E_CanisterDataType.CanisterSettings);
                    // An empty path also returns false. The parent decides which path it reports.
                    if (pXmlPathName != "")
                    {
                        try
                        {
                            string pTargetXmlFileName = _Parent.GetXmlFullFileName(E_CanisterDataType.CanisterSettings);
                            // Example: "settings.xml" gives "settings.xml.tmp" in the same folder,
                            // so the later Move stays in one directory.
                            string pTargetTempXmlFileName = pTargetXmlFileName + ".tmp";

                            if (System.IO.Directory.Exists(pXmlPathName) == false)
                            {
                                System.IO.Directory.CreateDirectory(pXmlPathName);
                            }

                            XmlSerializer serializer = new XmlSerializer(typeof(VelvoVex.CanisterSettings));
                            // StreamWriter overwrites any temporary file left by an earlier save.
                            tw = new StreamWriter(pTargetTempXmlFileName);
                            // Properties are read through their getters, so on a linked secondary
                            // with a parent the file holds the primary's forwarded values.
                            serializer.Serialize(tw, this);
                            // The writer must be closed before the temporary file can be moved.
                            tw.Close();
                            if (System.IO.File.Exists(pTargetXmlFileName) == true)
                            {
                                System.IO.File.Delete(pTargetXmlFileName);
                            }
                            DateTime pStart = System.DateTime.Now;

                            // Ends once the old file is gone, or when the millisecond component of
                            // the elapsed time reaches 250. It does not sleep between checks.
                            while (System.IO.File.Exists(pTargetXmlFileName) == true)
                            {
                                TimeSpan Elapsed = System.DateTime.Now - pStart;
                                if (Elapsed.Milliseconds >= 250)
                                {
                                    break;
                                }
                            }
                            // If the target still exists, Move throws, the inner catch returns
                            // false, and the .tmp file stays where it is.
                            System.IO.File.Move(pTargetTempXmlFileName, pTargetXmlFileName);
                            reval = true;
                        }
                        catch
                        {
                            reval = false;
                        }
                    }
                }

            }
            catch
            {
                // Reached only if something outside the inner try throws, such as the path lookups
                // on the parent.
                reval = false;
                try
                {
                    if (tw != null)
                    {
                        tw.Close();
                        tw.Dispose();
                        tw = null;
                    }
                }
                catch
                {
                }
            }
            
            return reval;
        }
        /// <summary>
        /// Copies values into the existing ExtData object rather than taking over the source's
        /// ExtData. _ExtData must not be null here.
        /// </summary>
        public void CloneInfoFrom( VelvoVex.CanisterSettings pSource )
        {
            try
            {
                 // A null pSource throws here, and the exception is rethrown to the caller.
                 _EBoardAddress= pSource._EBoardAddress;
                 // PumpNumber is never forwarded, so reading the property and reading the field
                 // give the same value.
                 _PumpNumber = pSource.PumpNumber;
                 // Reads through the public getters, so a source that is itself linked and has a
                 // parent gives the primary's values. Freshly loaded copies have no parent and
                 // give their own values.
                 _Capacity = pSource.Capacity;
                 _MinimumLevelPerc = pSource.MinimumLevelPerc;
                 _AdviseLevelPerc = pSource.AdviseLevelPerc;
                 _IsExternal = pSource.IsExternal;
                 _IsAlwaysAvailable = pSource.IsAlwaysAvailable;
                // A null source ExtData leaves the target's ExtData values unchanged rather than
                // clearing them.
                if (pSource.ExtData != null)
                {
                    // Only these ExtData fields are copied. Any others in ExtData keep their
                    // current values.
                    _ExtData.AgitationGroup = pSource.ExtData.AgitationGroup;
                    _ExtData.InternalCapacity = pSource.ExtData.InternalCapacity;
                    _ExtData.InternalCurrentLevel = pSource.ExtData.InternalCurrentLevel;
                    _ExtData.InternalMinimumLevelPerc = pSource.ExtData.InternalMinimumLevelPerc;
                    _ExtData.PumpLtPerMin = pSource.ExtData.PumpLtPerMin;
                }
                // The raw index is copied. From then on, if this instance has a parent, its
                // forwarding properties follow the new link.
                _LinkedCanisterIndex = pSource.LinkedCanisterIndex;
                // These remaining values are read from the source's private fields, so a linked
                // source gives its own stored values here, not the primary's.
                _DefaultDispensingType = pSource._DefaultDispensingType;
                _CombinedUnderThresholdDispensingType = pSource._CombinedUnderThresholdDispensingType;
                // The raw name is copied, so an empty name stays empty and the circuit fallback is
                // not stored.
                _CanisterName = pSource._CanisterName;
                _CanisterBarcode = pSource._CanisterBarcode;
                _CanisterTag = pSource._CanisterTag;
                _SharedCanisterNumberOnServer = pSource._SharedCanisterNumberOnServer;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Returns the associated colorant's specific weight, or 1.0 when there is no parent, no
        /// association, or no colorant linked.
        /// </summary>
        private double GetSw()
        {
            double reval = 1.0;
            try
            {
                // Goes through the Parent property. The values read below come from the owning
                // canister's Association, not from this settings object.
                if (Parent != null)
                {
                    if (Parent.Association != null)
                    {
                        // IsNotAssociated is true when there is no colorant ID above zero and no
                        // code, and the weight is then ignored.
                        if (Parent.Association.IsNotAssociated == false)
                        {
                            // Used as the association holds it. CanisterAssociation's own
                            // ValidateData after a load turns zero or less into 1.
                            reval = Parent.Association.ColorantSW;
                        }
                    }
                }
            }
            catch
            {
                // Any exception while reading the association gives the neutral factor, so volumes
                // stay unchanged.
                reval = 1.0;
            }
            return reval;
        }
        public object Clone()
        {
            try
            {
                // The shallow copy shares the same parent Canister and link index, so the clone
                // forwards to the same primary.
                CanisterSettings reval = (CanisterSettings)MemberwiseClone();
                // Deep-copies ExtData so the clone does not share it. The field is set, not the
                // ExtData setter, which on a linked secondary writes to the primary.
                reval._ExtData = (CanisterExternalData)_ExtData.Clone();
                return reval;
            }
            catch (Exception ex)
            {

                // A null _ExtData makes the deep copy throw, and the exception is passed on to the
                // caller.
                throw ex;
            }
        }
    }
}
