/*
 * Holds one canister's configurable settings: capacity in millilitres, warning and minimum
 * thresholds stored as percentages, naming and barcode, linked circuits, agitation group, batch
 * rules, tolerance mode, fill-up settings and presets. It raises property change notifications for
 * every setter, including the derived properties that depend on it. It also reads and writes
 * everything as XML. After construction, Initialize(parent) must run: it sets the parent chain,
 * which supplies the file name, the storage path and the circuit list used to resolve saved
 * circuit indexes. It also creates the circuits collection that FromXElement and ToXElement rely
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using hStorageManagementPCL;
using System.Collections.Specialized;
using System.Xml.Linq;
using System.ComponentModel;
using System.Collections;

namespace hDispenserInterfaces {
    #region hCanisterSettings class

    /// <summary>
    /// Canister settings class implementation
    /// </summary>
    public class hCanisterSettings: hStorableBaseItem, ICanisterSettings {
        /// <summary>Instance of private fill up settings object</summary>
        private ICanisterFillUpSettings _FillUpSettings = new hCanisterFillUpSettings();
        /// <summary>Instance of private fill up presets object</summary>
        private ICanisterFillUpPresets  _FillUpPresets = null;
        /// <summary>The capacity of the canister in milliliters default = 3000</summary>
        private double _Capacity = 3000;
        /// <summary>The default warning level of this canister settings a percentage of the capacity</summary>
        private double _WarningLevelPerc = 15.0;
        /// <summary>The default minimum level of this canister settings a percentage of the capacity</summary>
        private double _MinimumLevelPerc = 10;
        /// <summary>The default dispensing type of this canister settings</summary>
        private E_DispensingType _DefaultDispensingType = E_DispensingType.Volumetric;
        /// <summary>Instance of the parent object</summary>
        private ICanister  _Parent = null;
        /// <summary>Name of the canister</summary>
        private string _Name = "";
        /// <summary>Tag additional info of the canister</summary>
        private string _Tag = "";
        /// <summary>Barcode associated with this canister</summary>
        private string _Barcode = "";
        /// <summary>List of circuits associated with this canister</summary>
        private ObservableCollection<ICircuit> _Circuits = null;
        /// <summary>friendly display name of the canister</summary>
        private string _DisplayName = "";
        /// <summary>Dispensing tolerance object</summary>
        private IDispensingTolerance _Tolerance = null;
        /// <summary>Indicates whether tolerance mode is symmetrical or not (un-symmetrical)</summary>
        private E_ToleranceMode _ToleranceMode = E_ToleranceMode.Symmetrical;
        /// <summary>Indicates whether batches should be managed or not</summary>
        private bool _ManageBatches = false;
        /// <summary>Indicates whether is possible to fill without batch or not</summary>
        private bool _AllowFillUpWithoutBatch = true;
        /// <summary>The index of the agitation group inside the list of agitation groups, -1 if not used</summary>
        private int _AgitationGroupIndex = -1;

        #region Initialize and create
        /// <summary>
        /// constructor. Initialize new instance without parent canister
        /// </summary>
        public hCanisterSettings() : base() {
        }

        /// <summary>
        /// initialize new instance for new canister with its parent
        /// </summary>
        /// <param name="pParent"></param>
        public void Initialize(ICanister pParent) {
            // Initialize must run before loading or saving, because it creates the circuits
            // collection and sets the parent that the file name, storage path and circuit lookup
            // all go through. The logger is also obtained here rather than in the constructor.
            _Log = velveVex.LogManager.GetLogger("hCanisterSettings");
            try {
                _Parent = pParent;
                // The tolerance gets this instance as its parent and, together with the fill-up
                // settings, is registered as a child of this storable item. The presets object is
                // not added here, only when FillUpPresets is assigned.
                _Tolerance = new hDispensingTolerance() {
                    Parent = this
                };
                AddChild(_Tolerance);
                AddChild(FillUpSettings);
                // The file name uses the one-based canister number: parent index 0 gives "S1"
                // followed by the storage extension. The path comes from the object three levels
                // up (_Parent.Parent.Parent), so that whole chain must be non-null here.
                FileName = "S" + (_Parent.Index + 1).ToString() + _FileExtension;
                FilePath = _Parent.Parent.Parent.GetPathForSection(E_StorableItemSection.Settings, E_StorableItemSectionOwner.Canisters);
                _Circuits = new ObservableCollection<ICircuit>();
                // Subscribing here lets additions and removals raise Circuits notifications;
                // Dispose removes this handler again.
                _Circuits.CollectionChanged += _Circuits_CollectionChanged;
                _Log.DebugFormat("New instance: Settings of canister {0}", _Parent.Index + 1);
            }
            catch (Exception ex) {
                // Errors are logged and then rethrown, so the caller sees that initialization did
                // not complete.
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// create new instance of fill up presets object
        /// </summary>
        /// <returns>new instance</returns>
        public virtual ICanisterFillUpPresets GetNewFillUpPresetsInstance() {
            // A virtual factory that returns an empty preset container whose parent is this
            // instance. FromXElement calls it to build a fresh container before reading presets,
            // so a derived class overriding it controls the container type used on load.
            return new hCanisterFillUpPresets() {
                Parent = this
            };
        }
        #endregion

        #region Properties
        /// <summary>
        /// parent of this canister settings
        /// </summary>
        public ICanister Parent {
            get { return _Parent; }
            set {
                if(value != _Parent) {
                    _Parent = value;
                    OnPropertyChanged("Parent");
                }
            }
        }

        /// <summary>
        /// capacity of the canister
        /// </summary>
        public double Capacity {
            get { return _Capacity; }
            set {
                // Warning and minimum levels are derived from capacity and the stored percentages,
                // so changing capacity changes both absolute levels. Their notifications are
                // raised as well.
                if(value != _Capacity) {
                    _Capacity = value;
                    OnPropertyChanged("Capacity");
                    OnPropertyChanged("WarningLevel");
                    OnPropertyChanged("MinimumLevel");
                    try {
                        // Keeps the parent's current level within the new capacity: with a current
                        // level of 2500 and capacity lowered to 2000, the level becomes 2000. Any
                        // exception here, including one from the LocalData cast, is swallowed, so
                        // the capacity change itself always stands.
                        if(_Parent != null && _Parent.LocalData != null) {
                            (_Parent.LocalData as hCanisterLocalData).OnPropertyChanged("WithoutReservationCurrentLevel");
                            if(_Parent.LocalData.CurrentLevel > _Capacity) {
                                _Parent.LocalData.CurrentLevel = _Capacity;
                            }
                        }
                    }
                    catch {
                    }
                }
            }
        }

        /// <summary>
        /// warning level percentage
        /// </summary>
        public double WarningLevelPerc {
            get { return _WarningLevelPerc; }
            set {
                if(value != _WarningLevelPerc) {
                    // The value is clamped into 0–100 after storing: -5 becomes 0 and 130 becomes
                    // 100. The comparison above uses the unclamped input, so repeating an
                    // out-of-range value clamps again and raises the notifications again.
                    _WarningLevelPerc = value;
                    if(_WarningLevelPerc < 0) {
                        _WarningLevelPerc = 0;
                    }
                    else if(_WarningLevelPerc > 100) {
                        _WarningLevelPerc = 100;
                    }
                    OnPropertyChanged("WarningLevelPerc");
                    OnPropertyChanged("WarningLevel");
                }
            }
        }

        /// <summary>
        /// warning level the trackbar slider value 
        /// </summary>
        public double WarningLevel {
            // The absolute level is derived from capacity. With the defaults, 3000 ml × 15 / 100 =
            // 450 ml.
            get { return (this.Capacity * this.WarningLevelPerc) / 100; }
            set {
                try {
                    // Converted back to a percentage and passed through the clamping setter: 600
                    // ml with capacity 3000 gives 20%, and 3600 ml gives 120, stored as 100.
                    // Division is in doubles, so a zero capacity throws nothing; a positive value
                    // becomes infinity and is clamped to 100.
                    this.WarningLevelPerc = (value * 100) / this.Capacity;
                }
                catch(Exception ex) {
                    _Log.Error("Runtime error", ex);
                }
            }
        }

        /// <summary>
        /// minimum level percentage
        /// </summary>
        public double MinimumLevelPerc {
            get { return _MinimumLevelPerc; }
            set {
                if(value != _MinimumLevelPerc) {
                    // Same 0–100 clamping as the warning percentage, applied after the raw value
                    // is stored.
                    _MinimumLevelPerc = value;
                    if(_MinimumLevelPerc < 0) {
                        _MinimumLevelPerc = 0;
                    }
                    else if(_MinimumLevelPerc > 100) {
                        _MinimumLevelPerc = 100;
                    }
                    OnPropertyChanged("MinimumLevelPerc");
                    OnPropertyChanged("MinimumLevel");
                }
            }
        }

        /// <summary>
        /// minimum level the trackbar slider value 
        /// </summary>
        public double MinimumLevel {
            // With the defaults, 3000 ml × 10 / 100 = 300 ml.
            get { return (this.Capacity * this.MinimumLevelPerc) / 100; }
            set {
                try {
                    // For example, 150 ml on a 3000 ml canister gives 5%. Results outside 0–100
                    // are clamped by MinimumLevelPerc.
                    this.MinimumLevelPerc = (value * 100) / this.Capacity;
                }
                catch(Exception ex) {
                    _Log.Error("Runtime error", ex);
                }
            }
        }
        /// <summary>
        /// Name of the canister
        /// </summary>
        public string Name {
            get { return _Name; }
            set {
                if(value != _Name) {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Tag additional info of the canister
        /// </summary>
        public string Tag {
            get { return _Tag; }
            set {
                if(value != _Tag) {
                    _Tag = value;
                    OnPropertyChanged("Tag");
                }
            }
        }

        /// <summary>
        /// Barcode associated with this canister
        /// </summary>
        public string Barcode {
            get { return _Barcode; }
            set {
                if(value != _Barcode) {
                    _Barcode = value;
                    OnPropertyChanged("Barcode");
                }
            }
        }

        /// <summary>
        /// DisplayName friendly name of the canister
        /// </summary>
        public string DisplayName {
            get {
                // An empty stored name falls back to the one-based canister number, so parent
                // index 2 shows "3". Without a parent the access throws and an empty string is
                // returned instead.
                if(_DisplayName != "") {
                    return _DisplayName;
                }
                try {
                    return (this.Parent.Index + 1).ToString();
                }
                catch {
                    return "";
                }
            }
            set {
                if(value != _DisplayName) {
                    _DisplayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// Circuits many-to-one relationship associated with this canister		
        /// </summary>
        public ObservableCollection<ICircuit> Circuits {
            get {
                return _Circuits;
            }
            set {
                // Only the reference is swapped. The CollectionChanged handler attached in
                // Initialize remains on the collection it was attached to.
                if(value != _Circuits) {
                    _Circuits = value;
                    OnPropertyChanged("Circuits");
                }
            }
        }

        /// <summary>
        /// Default dispensing type
        /// </summary>
        public E_DispensingType DefaultDispensingType {
            get { return _DefaultDispensingType; }
            set {
                if(value != _DefaultDispensingType) {
                    _DefaultDispensingType = value;
                    OnPropertyChanged("DefaultDispensingType");
                }
            }
        }

        /// <summary>
        /// Dispensing tolerance object
        /// </summary>
        public IDispensingTolerance Tolerance {
            get { return _Tolerance; }
            set {
                if(_Tolerance != null) {
                    _Tolerance = value;
                    OnPropertyChanged("Tolerance");
                }
            }
        }

        /// <summary>
        /// Indicates whether tolerance mode is symmetrical or not (un-symmetrical)
        /// </summary>
        public E_ToleranceMode ToleranceMode {
            get {
                return _ToleranceMode;

            }
            set {
                // Also notifies the two boolean views, so controls bound to either one update
                // together.
                if(_ToleranceMode != value) {
                    _ToleranceMode = value;
                    OnPropertyChanged("ToleranceMode");
                    OnPropertyChanged("IsToleranceModeSymmetrical");
                    OnPropertyChanged("IsToleranceModeNotSymmetrical");
                }
            }
        }

        /// <summary>
        /// Indicates whether tolerance mode is symmetrical
        /// </summary>
        public bool IsToleranceModeSymmetrical {
            get {
                return _ToleranceMode == E_ToleranceMode.Symmetrical;
            }
            set {
                // Only true selects the symmetrical mode and false is ignored. The pair therefore
                // acts like two radio buttons, where setting the other property to true selects
                // the opposite mode.
                if(value) {
                    ToleranceMode = E_ToleranceMode.Symmetrical;
                }
            }
        }

        /// <summary>
        /// Indicates whether tolerance mode is not symmetrical
        /// </summary>
        public bool IsToleranceModeNotSymmetrical {
            get {
                return _ToleranceMode == E_ToleranceMode.NotSymmetrical;
            }
            set {
                if(value) {
                    ToleranceMode = E_ToleranceMode.NotSymmetrical;
                }
            }
        }

        /// <summary>
        /// The index of the agitation group inside the list of agitation groups, -1 if not used
        /// </summary>
        public virtual int AgitationGroupIndex {
            get {
                return _AgitationGroupIndex;
            }
            set {
                // AgitationGroup and HasAgitation are both computed from this index, so their
                // notifications are raised here too.
                if(_AgitationGroupIndex != value) {
                    _AgitationGroupIndex = value;
                    OnPropertyChanged("AgitationGroupIndex");
                    OnPropertyChanged("AgitationGroup");
                    OnPropertyChanged("HasAgitation");
                }
            }
        }

        /// <summary>
        /// The one based number of the agitation group inside the list of agitation groups, 0 if not used
        /// </summary>
        public int AgitationGroup {
            get {
                // A one-based view of the index: index -1 gives 0 (no group) and index 2 gives
                // group 3. Setting group 0 stores index -1.
                return AgitationGroupIndex + 1;
            }
            set {
                this.AgitationGroupIndex = value - 1;
            }
        }

        /// <summary>
        /// Indicates whether this canister has an agitation unit or not
        /// </summary>
        public virtual bool HasAgitation {
            get {
                // Derived only from the index: any index of 0 or above counts as having agitation,
                // and -1 does not.
                return (AgitationGroupIndex >= 0);
            }
            set {
            }
        }

        /// <summary>
        /// Indicates whether batches should be managed or not
        /// </summary>
        public bool ManageBatches {
            get {
                return _ManageBatches;
            }
            set {
                if(_ManageBatches != value) {
                    _ManageBatches = value;
                    // Turning batch management off forces AllowFillUpWithoutBatch on, so
                    // BatchInputRequired cannot stay true without batch management.
                    if(!_ManageBatches) {
                        this.AllowFillUpWithoutBatch = true;
                    }
                    OnPropertyChanged("ManageBatches");
                    OnPropertyChanged("BatchInputRequired");
                }
            }
        }

        /// <summary>
        /// Indicates whether is possible to fill without batch or not
        /// </summary>
        public bool AllowFillUpWithoutBatch {
            get {
                return _AllowFillUpWithoutBatch;
            }
            set {
                if(value != _AllowFillUpWithoutBatch) {
                    _AllowFillUpWithoutBatch = value;
                    OnPropertyChanged("AllowFillUpWithoutBatch");
                    OnPropertyChanged("BatchInputRequired");
                }
            }
        }

        /// <summary>
        /// Indicates whether is necessary to select a batch when filling the canister
        /// </summary>
        public bool BatchInputRequired {
            get {
                // True only when batches are managed and filling without a batch is not allowed,
                // for example ManageBatches true with AllowFillUpWithoutBatch false.
                return ManageBatches && !AllowFillUpWithoutBatch;
            }
        }

        /// <summary>
        /// object contains canister fill up default settings
        /// </summary>
        public ICanisterFillUpSettings FillUpSettings {
            get { return _FillUpSettings; }
            set {
                if(_FillUpSettings != value) {
                    _FillUpSettings = value;
                    OnPropertyChanged("FillUpSettings");
                }
            }
        }

        /// <summary>
        /// object contains list of canister fill up presets
        /// </summary>
        public ICanisterFillUpPresets FillUpPresets {
            get {
                return _FillUpPresets;
            }
            set {
                if(_FillUpPresets != value) {
                    // The previous presets object is removed from the children before the new one
                    // is added, so the children never hold two preset containers at once.
                    if(_FillUpPresets != null) {
                        Childs.Remove(_FillUpPresets);
                    }
                    _FillUpPresets = value;
                    AddChild(_FillUpPresets);
                    OnPropertyChanged("FillUpPresets");
                }
            }
        }
        #endregion

        #region methods

        #region Load/Save methods

        /// <summary>
        /// This is a slow method that will load the canister properties
        /// </summary>
        /// <param name="pArgs">XElement to load settings from it</param>
        /// <returns>Whether is correct or not</returns>
        public override bool FromXElement(XElement pArgs) {
            // xOk starts true and is cleared by an unparsable dispensing type, a failing preset or
            // tolerance, or any exception; failure is reported this way rather than thrown.
            // Capacity, WarningLevelPerc, MinimumLevelPerc, DefaultDispensingType and
            // CircuitsIndexesStr must be present. A missing one makes its cast or Value access
            // throw, and the catch returns false with the later settings unread.
            bool xOk = true;
            try {
                XElement xBaseElement = pArgs;
                // Accepts either the element for this class itself or a parent element that
                // contains it, looked up by ClassName.
                if(!pArgs.Name.LocalName.Equals(this.ClassName)) {
                    xBaseElement = pArgs.Element(this.ClassName);
                }
                // read Capacity
                this.Capacity = (double)xBaseElement.Element("Capacity");
                // read WarningLevelPerc
                this.WarningLevelPerc = (double)xBaseElement.Element("WarningLevelPerc");
                // read MinimumLevelPerc
                this.MinimumLevelPerc = (double)xBaseElement.Element("MinimumLevelPerc");
                // read DefaultDispensingType
                if(!Enum.TryParse<E_DispensingType>(xBaseElement.Element("DefaultDispensingType").Value, true, out _DefaultDispensingType)) {
                    // TryParse is case-insensitive and writes straight into the field, bypassing
                    // the setter. On failure it leaves the enum's default value in the field.
                    xOk = false;
                }
                else {
                    // The notification is raised by hand because the setter was not used.
                    OnPropertyChanged("DefaultDispensingType");
                }
                // read Name
                this.Name = (string)xBaseElement.Element("Name");
                // read Tag
                this.Tag = (string)xBaseElement.Element("Tag") ?? "";
                // read Barcode
                this.Barcode = (string)xBaseElement.Element("Barcode");
                // read DisplayName
                this.DisplayName = (string)xBaseElement.Element("DisplayName");
                // read Circuits indexes
                string xCircuitIndexes = (string)xBaseElement.Element("CircuitsIndexesStr");
                // Circuit indexes are zero-based positions in the circuit list held three levels
                // up. "0;3;" splits into 0 and 3, with the trailing empty entry dropped.
                int xCircuitIndex = -1;
                if(xCircuitIndexes.Length > 0) {
                    string[] xCircuitsArray = xCircuitIndexes.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if(xCircuitsArray.Length > 0) {
                        foreach(string xCircuitSingle in xCircuitsArray) {
                            xCircuitIndex = -1;
                            try {
                                // Non-numeric entries become -1 and end up in the warning branch
                                // below.
                                xCircuitIndex = int.Parse(xCircuitSingle);
                            }
                            catch {
                                xCircuitIndex = -1;
                            }
                            // Only indexes inside the available circuit list are resolved. With 4
                            // circuits, "5" is logged as a warning and skipped.
                            if(xCircuitIndex >= 0 && xCircuitIndex < this._Parent.Parent.Parent.Circuits.Count) {
                                ICircuit xCircuitToAdd = this._Parent.Parent.Parent.Circuits.GetCircuitByIndex(xCircuitIndex);
                                // A circuit already in the collection, whether repeated in the
                                // string or added earlier, is added only once.
                                if(!this._Circuits.Contains(xCircuitToAdd)) {
                                    this._Circuits.Add(xCircuitToAdd);
                                    // The ParentCanister assignment sits between setting the
                                    // circuit's children to skip the next change and restoring
                                    // their previous status. This link made during loading is
                                    // therefore handled under that status rather than as an
                                    // ordinary change.
                                    this._Circuits.Last().SetChildrenStatus(E_SynchronizableItemStatus.skipNextChange);
                                    this._Circuits.Last().ParentCanister = this.Parent;
                                    this._Circuits.Last().RestorePreviousChildrenStatus();
                                }
                            }
                            else {
                                _Log.Warn(String.Format("Unable to add circuit with index = {0} - min available index = 0, max = {1}", xCircuitIndex, this._Parent.Parent.Parent.Circuits.Count - 1));
                            }
                        }
                    }
                }
                // read agitation group index
                XElement xAgitationGroupIndex = xBaseElement.Element("AgitationGroupIndex");
                // A missing agitation index means no agitation group (-1).
                if(xAgitationGroupIndex != null) {
                    this.AgitationGroupIndex = (int)xAgitationGroupIndex;
                }
                else {
                    this.AgitationGroupIndex = -1;
                }
                // ManageBatches is read before AllowFillUpWithoutBatch because setting
                // ManageBatches to false forces the other flag to true; the reverse order would
                // overwrite the stored value. A missing element reads as false.
                this.ManageBatches = (xBaseElement.Element("ManageBatches")) != null ? (bool)xBaseElement.Element("ManageBatches") : false;
                this.AllowFillUpWithoutBatch = (xBaseElement.Element("AllowFillUpWithoutBatch")) != null ? (bool)xBaseElement.Element("AllowFillUpWithoutBatch") : false;
                // read ToleranceMode
                try {
                    // Enum.Parse here is case-sensitive. A missing element or an unknown name
                    // falls back to Symmetrical.
                    this.ToleranceMode = (E_ToleranceMode)Enum.Parse(typeof(E_ToleranceMode), xBaseElement.Element("ToleranceMode").Value);
                }
                catch {
                    this.ToleranceMode = E_ToleranceMode.Symmetrical;
                }
                // read FillUpSettings values
                XElement xFillUpSettings = xBaseElement.Element("FillUpSettings");
                if(xFillUpSettings != null) {
                    // Fill-up settings are loaded into the existing object, and its own result
                    // does not affect xOk.
                    this.FillUpSettings.FromXElement(xFillUpSettings);
                }
                // read FillUpPresets
                XElement xFillUpPresets = xBaseElement.Element("FillUpPresets");
                if(xFillUpPresets != null) {
                    IEnumerable<XElement> xListElement = xFillUpPresets.Elements();
                    if(xListElement != null && xListElement.Count() > 0) {
                        // A fresh container replaces the current presets only when the element has
                        // at least one child. An empty or missing element keeps the current
                        // presets.
                        FillUpPresets = GetNewFillUpPresetsInstance();
                        foreach(XElement xElement in xListElement) {
                            ICanisterFillUpPreset xPreset = FillUpPresets.GetNewPresetInstance();
                            // Each preset is created through the container's factory and added
                            // only while xOk is still true.
                            xOk &= xPreset.FromXElement(xElement);
                            if(xOk) {
                                FillUpPresets.AddChild(xPreset);
                            }
                        }
                    }
                }

                // The tolerance is read only if everything before it succeeded, and its result
                // becomes the final result.
                if(xOk && _Tolerance != null) {
                    XElement xTolerance = xBaseElement.Element("Tolerance");
                    if(xTolerance != null) {
                        xOk = _Tolerance.FromXElement(xTolerance);
                    }
                }
            }
            catch(Exception ex) {
                _Log.Error("Runtime error", ex);
                xOk = false;
            }
            return xOk;
        }

        /// <summary>
        /// This is a slow method that will save the canister properties
        /// </summary>
        /// <returns>XElement contains canister info</returns>
        public override XElement ToXElement() {
            // Returns null on any failure instead of throwing, so callers must check the result.
            XElement xReturnXElement = null;
            try {
                // save circuit indexes
                string xCircuits = "";
                string xCircuitIndex = "";
                // Each circuit index is written followed by ';', so circuits 2 and 5 give "2;5;",
                // the format FromXElement splits.
                for(int xCIndex = 0; xCIndex < this._Circuits.Count; xCIndex++) {
                    xCircuitIndex = this._Circuits[xCIndex].Settings.Index.ToString();
                    if(!xCircuits.Contains(";" + xCircuitIndex + ";")) {
                        xCircuits += xCircuitIndex + ";";
                    }
                }

                // Logging failures, such as a missing parent for the canister number, are caught
                // separately so they do not stop the save.
                try {
                    _Log.InfoFormat("Saving settings Canister{0}. Status={1}, Capacity={2:F3}ml, WarningLevelPerc={3}, MinimumLevelPerc={4}, Circuits={5}, AgitationGroup={6}",
                                    this.Parent.Index + 1, this.Status, this.Capacity, this.WarningLevelPerc, this.MinimumLevelPerc, xCircuits, this.AgitationGroup);
                }
                catch(Exception ex) {
                    _Log.Error("Unable to log Save canister settings", ex);
                }


                // Both branches write the same elements, except that FillUpPresets is added only
                // when a presets container exists and has children, each serialized by its own
                // ToXElement. AgitationGroup is written alongside AgitationGroupIndex, though
                // loading reads only the index.
                if(FillUpPresets != null && FillUpPresets.HasChilds) {
                    xReturnXElement = new XElement(this.ClassName,
                            new XElement("Capacity", this._Capacity),
                            new XElement("WarningLevelPerc", this._WarningLevelPerc),
                            new XElement("MinimumLevelPerc", this._MinimumLevelPerc),
                            new XElement("DefaultDispensingType", this._DefaultDispensingType),
                            new XElement("Name", this._Name),
                            new XElement("Tag", this._Tag),
                            new XElement("Barcode", this._Barcode),
                            new XElement("DisplayName", this._DisplayName),
                            new XElement("CircuitsIndexesStr", xCircuits),
                            new XElement("AgitationGroupIndex", this.AgitationGroupIndex),
                            new XElement("AgitationGroup", this.AgitationGroup),
                            new XElement("ManageBatches", this.ManageBatches),
                            new XElement("AllowFillUpWithoutBatch", this.AllowFillUpWithoutBatch),
                            new XElement("FillUpSettings", this.FillUpSettings.ToXElement()),
                            new XElement("Tolerance", this.Tolerance.ToXElement()),
                            new XElement("ToleranceMode", this.ToleranceMode),
                            new XElement("FillUpPresets", from myList in FillUpPresets.Childs select myList.ToXElement()));
                }
                else {
                    xReturnXElement = new XElement(this.ClassName,
                            new XElement("Capacity", this._Capacity),
                            new XElement("WarningLevelPerc", this._WarningLevelPerc),
                            new XElement("MinimumLevelPerc", this._MinimumLevelPerc),
                            new XElement("DefaultDispensingType", this._DefaultDispensingType),
                            new XElement("Name", this._Name),
                            new XElement("Tag", this._Tag),
                            new XElement("Barcode", this._Barcode),
                            new XElement("DisplayName", this._DisplayName),
                            new XElement("CircuitsIndexesStr", xCircuits),
                            new XElement("AgitationGroupIndex", this.AgitationGroupIndex),
                            new XElement("AgitationGroup", this.AgitationGroup),
                            new XElement("ManageBatches", this.ManageBatches),
                            new XElement("AllowFillUpWithoutBatch", this.AllowFillUpWithoutBatch),
                            new XElement("FillUpSettings", this.FillUpSettings.ToXElement()),
                            new XElement("Tolerance", this.Tolerance.ToXElement()),
                            new XElement("ToleranceMode", this.ToleranceMode));
                }
            }
            catch(Exception ex) {
                _Log.Error("Runtime error", ex);
                xReturnXElement = null;
            }
            return xReturnXElement;
        }
        #endregion

        /// <summary>
        /// Forwards item additions and removals as property change notifications, because the
        /// Circuits reference itself does not change on those.
        /// </summary>
        private void _Circuits_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            try {
                OnPropertyChanged("Circuits");
                OnPropertyChanged("DefaultAgitationGroupIndex");
            }
            catch(Exception ex) {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Clean resources and prepare instance to be deleted
        /// </summary>
        public void Dispose() {
            // Clears the string fields and detaches the collection handler registered in
            // Initialize, so the collection no longer calls into this instance. Errors are logged
            // and rethrown.
            try {
                _Name = null;
                _Tag = null;
                _Barcode = null;
                if(_Circuits != null) {
                    _Circuits.CollectionChanged -= _Circuits_CollectionChanged;
                    _Circuits = null;
                }
            }
            catch(Exception ex) {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        #endregion
    }
    #endregion
}
