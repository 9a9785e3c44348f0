/*
 * Represents one dispenser canister on a numbered circuit inside a CanisterList. It owns a
 * settings part, a local level data part and an association part, and each is built with a
 * back-reference to this canister. When the settings mark it as a linked secondary, the LocalData
 * and Association properties send reads and writes to the canister at the linked index in the
 * parent list, so linked canisters share one level and association. Load, Save and Clone use the
 * canister's own fields instead. Each part persists itself, and GetXmlPath and GetXmlFullFileName
 * build the per-circuit XML file names from the parent's DataPath.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SelbeBex;
using System.Runtime.InteropServices;

namespace VelvoVex
{
    /// <summary>
    /// Canister class
    /// Creation date: 15/03/2013
    /// </summary>
    #region Enumerations   
    public enum E_CanisterDataType
    {
        /// <summary>
        /// These values choose the folder and file prefix in GetXmlPath and GetXmlFullFileName:
        /// settings (S) and association (A) both go in Settings, and local data (L) goes in Local.
        /// </summary>
        CanisterSettings,
        CanisterLocalData,
        CanisterAssociation
    }
    #endregion

    #region CLR Settings
    // ClassInterfaceType.None exposes the class to COM only through its implemented interfaces,
    // and the fixed Guid keeps its COM class identity the same across builds.
    [ClassInterface(ClassInterfaceType.None), Guid("1D811AE8-E51A-6911-911E-E72A2114F938")]
    #endregion
    [Serializable()]
    public class Canister : ComCanisterInterface, ICloneable
    {        
        #region Private members
        /// <summary>
        /// This list supplies DataPath for file names and is searched by index for linked
        /// canisters. It is null after the parameterless constructor, so the redirections are
        /// skipped and GetXmlPath returns an empty string.
        /// </summary>
        private CanisterList _Parent = null;
        /// <summary>
        /// The circuit number names the XML files. Taken minus one, it is the list index that
        /// linked canisters point at in GetLinkedSecondaryIndexes.
        /// </summary>
        private int _Circuit = 0;
        private CanisterSettings _Settings = null;
        private CanisterLocalData _LocalData = null;
        private CanisterAssociation _Association = null;
        #endregion

        #region Constructors
        /// <summary>
        /// The parameterless constructor is used by XmlSerializer; the parent and circuit must be
        /// assigned afterwards.
        /// </summary>
        public Canister() : this(null, 0)
        { }
        /// <summary>
        /// The circuit stays 0 until it is assigned.
        /// </summary>
        public Canister(CanisterList pParent) : this(pParent, 0)
        { }
        /// <summary>
        /// The parts are built here with this canister as their parent, so they exist before any
        /// Load. CanisterLocalData reaches settings, association and file paths through that
        /// parent.
        /// </summary>
        public Canister(CanisterList pParent, int pCircuit)
        {
            _Parent = pParent;
            _Circuit = pCircuit;
            _Settings = new CanisterSettings(this);
            _LocalData = new CanisterLocalData(this);
            _Association = new CanisterAssociation(this);
        }
        #endregion

        #region Public properties        
        /// <summary>
        /// The parent is not written by XmlSerializer, so a deserialized canister has no parent
        /// until one is assigned.
        /// </summary>
        [XmlIgnore]
        public CanisterList Parent
        {
            get { return _Parent; }
            set{_Parent = value;}
        }       
        public int Circuit
        {
            get { return _Circuit; }
            set { _Circuit = value; }
        }
        public CanisterSettings Settings
        {
            get{return _Settings;}
            set{_Settings = value;}
        }
        /// <summary>
        /// A linked secondary canister returns the local data of the canister at
        /// LinkedCanisterIndex, so both share one level. An index out of range falls back to its
        /// own data.
        /// </summary>
        public CanisterLocalData LocalData
        {
            get
            {
                if (_Settings != null && 
                    _Settings.IsLinkedSecondaryCanister && 
                    _Parent != null &&
                    _Parent.Count > _Settings.LinkedCanisterIndex)
                {
                    return _Parent[_Settings.LinkedCanisterIndex].LocalData;
                }                    
                return _LocalData;
            }
            set
            {
                if (_Settings != null &&
                    _Settings.IsLinkedSecondaryCanister &&
                    _Parent != null &&
                    _Parent.Count > _Settings.LinkedCanisterIndex)
                {
                    // On a linked secondary this replaces the primary's local data, and the
                    // secondary's own _LocalData stays unchanged.
                    _Parent[_Settings.LinkedCanisterIndex].LocalData = value;
                }
                else
                {
                    _LocalData = value;
                }
            }
        }
        public CanisterAssociation Association
        {
            get
            {
                // This uses the same redirection rule as LocalData. The condition is checked on
                // every access, so a change to IsLinkedSecondaryCanister or LinkedCanisterIndex
                // switches the target at once.
                if (_Settings != null &&
                    _Settings.IsLinkedSecondaryCanister &&
                    _Parent != null &&
                    _Parent.Count > _Settings.LinkedCanisterIndex)
                {
                    return _Parent[_Settings.LinkedCanisterIndex].Association;
                }
                return _Association;
            }
            set
            {
                if (_Settings != null &&
                    _Settings.IsLinkedSecondaryCanister &&
                    _Parent != null &&
                    _Parent.Count > _Settings.LinkedCanisterIndex)
                {
                    _Parent[_Settings.LinkedCanisterIndex].Association = value;
                }
                else
                {
                    _Association = value;
                }
            }
        }
        #endregion
        public string CanisterName
        {
            get
            {
                try
                {
                    // The value passes through to the settings object. With null settings the
                    // access throws a NullReferenceException, and the catch rethrows it; tag and
                    // barcode behave the same way.
                    return _Settings.CanisterName;
                }
                catch (Exception E)
                {
                    throw E;
                }
                
            }
            set
            {
                try
                {
                    _Settings.CanisterName = value;
                }
                catch (Exception E)
                {
                    throw E;
                }
            }
        }
        public string CanisterTag
        {
            get
            {
                try
                {
                    return _Settings.CanisterTag;
                }
                catch (Exception E)
                {
                    throw E;
                }

            }
            set
            {
                try
                {
                    _Settings.CanisterTag = value;
                }
                catch (Exception E)
                {
                    throw E;
                }
            }
        }
        public string CanisterBarcode
        {
            get
            {
                try
                {
                    return _Settings.CanisterBarcode;
                }
                catch (Exception E)
                {
                    throw E;
                }

            }
            set
            {
                try
                {
                    _Settings.CanisterBarcode = value;
                }
                catch (Exception E)
                {
                    throw E;
                }
            }
        }

        #region Public methods
        /// <summary>
        /// Collects the list indexes of canisters linked to this one, searching recursively. The
        /// link index is compared with Circuit-1, which assumes circuits are 1-based and in list
        /// order. A link cycle would recurse without end.
        /// </summary>
        public List<int> GetLinkedSecondaryIndexes()
        {
            try
            {
                List<int> Result = new List<int>();
                // This throws when there is no parent. Matching uses LinkedCanisterIndex alone and
                // does not check IsLinkedSecondaryCanister. Example: for circuit 2, a canister at
                // index 4 with LinkedCanisterIndex 1 is added as 4. The recursive call then adds
                // every canister whose link index equals that canister's circuit minus one.
                for (int i = 0; i < _Parent.Count; i++)
                {
                    Canister CheckCanister = _Parent[i];
                    if(CheckCanister.Circuit != Circuit && CheckCanister.Settings.LinkedCanisterIndex==(Circuit-1))
                    {
                        Result.Add(i);
                        Result.AddRange(CheckCanister.GetLinkedSecondaryIndexes());
                    }
                }
                // The recursive results are appended after their direct link, so sorting is needed
                // to return the indexes in list order.
                Result.Sort();
                return Result;
            }
            catch (Exception E)
            {
                throw E;
            }
        }
        #endregion
        [XmlIgnore]
        public bool IsSharedCanisterClient
        {
            get
            {
                try
                {
                    // Any exception while reading, for example from null Settings, reports the
                    // canister as not a shared client.
                    return Settings.IsSharedCanisterClient;
                }
                catch
                { 
                    return false; 
                }
            }
        }
        #region I/O methods
        public bool Load()
        {
            return Load(true, true, true);
        }
        /// <summary>
        /// Settings load first, because association and local data depend on them. Loading stops at
        /// the first failure, and later parts are not loaded.
        /// </summary>
        public bool Load(bool pSettings, bool pLocalData, bool pAssociation)
        {
            bool Result = true;
            try
            {                
                if (Result && pSettings)
                {
                    // These calls use the private fields rather than the redirecting properties,
                    // so a linked secondary loads its own association and local data, not the
                    // primary's.
                    Result = _Settings.Load();
                }
                if (Result && pAssociation)
                {
                    Result = _Association.Load();
                }
                if (Result && pLocalData)
                {
                    Result = _LocalData.Load();
                }
            }
            catch 
            {
                Result = false;
            }
            return Result;
        }
        public bool Save()
        {
            return Save(true, true, true);
        }
        public bool Save(bool pSettings, bool pLocalData, bool pAssociation)
        {
            // Local data is saved before association, the reverse of the Load order. As in Load,
            // saving stops after the first part that returns false, and an exception becomes
            // false.
            bool Result = true;
            try
            {
                if (Result && pSettings)
                {
                    Result = _Settings.Save();
                }
                if (Result && pLocalData)
                {
                    Result = _LocalData.Save();
                }
                if (Result && pAssociation)
                {
                    Result = _Association.Save();
                }
            }
            catch 
            {
                Result = false;
            }
            return Result;
        }
        /// <summary>
        /// Association and settings files share the Settings folder and are told apart by their
        /// prefix. Returns an empty string when there is no parent or data path, and Save treats
        /// that as "do not persist".
        /// </summary>
        public string GetXmlPath(E_CanisterDataType pDataType)
        {
            try
            {
                string Result = "";
                // Without a parent or data path the empty result flows into GetXmlFullFileName,
                // and CanisterLocalData.Save checks this empty path to skip writing.
                if (_Parent != null && _Parent.DataPath != "")
                {
                    Result = _Parent.DataPath + "\\";
                    switch (pDataType)
                    {
                        case E_CanisterDataType.CanisterSettings:
                            Result += "Settings";
                            break;
                        case E_CanisterDataType.CanisterLocalData:
                            Result += "Local";
                            break;
                        case E_CanisterDataType.CanisterAssociation:
                            Result += "Settings";
                            break;
                    }
                }
                return Result;
            }
            catch (Exception E)
            {
                throw E;
            }
        }
        /// <summary>
        /// Example: association data for circuit 3 becomes &lt;DataPath&gt;\Settings\A3.xml, next
        /// to the settings file S3.xml. A value outside the three cases gets no prefix, so the file
        /// name is only the circuit number.
        /// </summary>
        public string GetXmlFullFileName(E_CanisterDataType pDataType)
        {
            try
            {
                string FileNameStart = "";
                switch (pDataType)
                {
                    case E_CanisterDataType.CanisterSettings:
                        FileNameStart = "S";
                        break;
                    case E_CanisterDataType.CanisterLocalData:
                        FileNameStart = "L";
                        break;
                    case E_CanisterDataType.CanisterAssociation:
                        FileNameStart = "A";
                        break;
                }
                // Example: local data for circuit 3 becomes <DataPath>\Local\L3.xml.
                return GetXmlPath(pDataType) + "\\" + FileNameStart + _Circuit.ToString() + ".xml";
            }
            catch (Exception E)
            {
                throw E;
            }
        }
        #endregion

        #region ICloneable Members

        public object Clone()
        {
            try
            {
                // Assigning the fields directly bypasses the linked-canister redirection, so the
                // cloned data stays in the clone and is never written into the primary
                // canister in the shared parent list.
                Canister Result = (Canister)this.MemberwiseClone();
                // Settings is assigned through its property setter, which sets the field directly.
                // MemberwiseClone shares the parent list and circuit with the clone.
                // CanisterLocalData.Clone is a member-wise copy too, so the cloned local data
                // still names this canister, not the clone, as its parent.
                Result.Settings = (CanisterSettings)_Settings.Clone();
                Result._LocalData = (CanisterLocalData)_LocalData.Clone();
                Result._Association = (CanisterAssociation)_Association.Clone();
                return Result;
            }
            catch (Exception E)
            {
                throw E;
            }
        }

        #endregion
    }
}
