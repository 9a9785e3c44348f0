/*
 * Holds one vendor license or re-activation request as a bindable model that can be parsed for
 * feature additions and saved to or loaded from an XML file. Most backed setters assign and raise
 * PropertyChanged only when the value really changes, and RaisePropertyChanged then sets
 * NeedToSave, so edits mark the model dirty once a handler is attached. LoadAdditions turns the
 * RequestAdditions and ActivationAdditions strings into per-software dictionaries of one-character
 * feature codes. SaveToFile writes a fixed set of properties under a root element named after the
 * runtime type, and LoadFromFile reads them back from that same root, so both must see the same
 * type.
 */
using HERO_License;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace hAMSLicenseDataModel {
/// <summary>
/// Model for a license (CSP) request or re-activation (REQ) request
/// submitted by a vendor.</summary>
    public class PendingRequest: INotifyPropertyChanged {
        /// <summary>
        /// CSP database identifier.</summary>
        [Browsable(false)]
        public string Id { get; set; }
        /// <summary>
        /// Document creation timestamp.</summary>
        [JsonProperty(PropertyName = "__createdAt")]
        [Browsable(false)]
        public DateTimeOffset? EntityCreatedAt { get; set; }
        /// <summary>
        /// Document updated timestamp.</summary>
        [JsonProperty(PropertyName = "__updatedAt")]
        [Browsable(false)]
        public DateTimeOffset? EntityUpdatedAt { get; set; }
        /// <summary>
        /// Document version</summary>
        [JsonProperty(PropertyName = "__version")]
        [Browsable(false)]
        public string EntityVersion { get; set; }
        /// <summary>
        /// Document deleted (soft).</summary>
        [JsonProperty(PropertyName = "__deleted")]
        [Browsable(false)]
        public bool EntityDeleted { get; set; }


        // This document's unique user id and the linked user record id
        /// <summary>
        /// Original requestor user record id.</summary>
        [JsonProperty(PropertyName = "userid")]
        public string UserId { get; set; }

        /// <summary>
        /// Software code.</summary>
        [JsonProperty(PropertyName = "swid")]
        public int SwId {
            get {
                return f_SwId;
            }
            set {
                // The inequality check keeps a re-assignment of the same value from raising
                // PropertyChanged or setting NeedToSave; the other backed properties use the same
                // pattern.
                if ( f_SwId != value ) {
                    f_SwId = value;
                    RaisePropertyChanged("SwId");
                }
            }
        }
        /// <summary>
        /// Activation request code.</summary>
        [JsonProperty(PropertyName="requestcode")]
        public string RequestCode {
            get {
                return f_RequestCode;
            }
            set {
                if (f_RequestCode != value) {
                    f_RequestCode = value;
                    RaisePropertyChanged("RequestCode");
                }
            }
        }

        /// <summary>
        /// Request status, during processing</summary>
        [JsonProperty(PropertyName = "requeststatus")]
        public int RequestStatus {
            get {
                return f_RequestStatus;
            }
            set {
                if (f_RequestStatus != value) {
                    f_RequestStatus = value;
                    RaisePropertyChanged("RequestStatus");
                }
            }
        }
        /// <summary>
        /// Request status notes returned by backend processor.</summary>
        [JsonProperty(PropertyName = "requeststatusnotes")]
        public string RequestStatusNotes {
            get {
                return f_RequestStatusNotes;
            }
            set {
                if (f_RequestStatusNotes != value) {
                    f_RequestStatusNotes = value;
                    RaisePropertyChanged("RequestStatusNotes");
                }
            }
        }

        /// <summary>
        /// Request type to submit to backend.</summary>
        [JsonProperty(PropertyName = "requesttype")]
        public int RequestType {
            get {
                return f_RequestType;
            }
            set {
                if (f_RequestType != value) {
                    f_RequestType = value;
                    RaisePropertyChanged("RequestType");
                }
            }
        }
        /// <summary>
        /// Free-text notes that go out under the JSON name requestnotes; unlike the properties
        /// around it, this one has no summary but is still a visible, change-tracked property.
        /// </summary>
        [JsonProperty(PropertyName = "requestnotes")]
        public string RequestNotes {
            get {
                return f_RequestNotes;
            }
            set {
                if (f_RequestNotes != value) {
                    f_RequestNotes = value;
                    RaisePropertyChanged("RequestNotes");
                }
            }
        }
        /// <summary>
        /// Raw additions text that LoadAdditions parses into RequestAdditionsDic. The expected
        /// shape is a software number, optionally followed by feature characters in parentheses,
        /// such as "N(AB)".
        /// </summary>
        [Browsable(false)]
        [JsonProperty(PropertyName = "requestadditions")]
        public string RequestAdditions {
            get {
                return f_RequestAdditions;
            }
            set {
                if (f_RequestAdditions != value) {
                    f_RequestAdditions = value;
                    RaisePropertyChanged("RequestAdditions");
                }
            }
        }
        /// <summary>
        /// Request expried date (days from CSP response).</summary>
        [Browsable(false)]
        [JsonProperty(PropertyName = "expireddt")]
        public DateTimeOffset? ExpiredDT { get; set; }
        /// <summary>
        /// Dispenser serial number (if provided during license request)</summary>
        [JsonProperty(PropertyName = "dispenserserialnumber")]
        public string DispenserSerialNumber {
            get {
                return f_DispenserSerialNumber;
            }
            set {
                if (f_DispenserSerialNumber != value) {
                    f_DispenserSerialNumber = value;
                    RaisePropertyChanged("DispenserSerialNumber");
                }
            }
        }
        /// <summary>
        /// Dispenser model id (integer form of a DispenserTypes enum).</summary>
        [JsonProperty(PropertyName = "dispensermodelid")]
        public int DispenserModelId {
            get {
                return f_DispenserModelId;
            }
            set {
                if (f_DispenserModelId != value) {
                    f_DispenserModelId = value;
                    RaisePropertyChanged("DispenserModelId");
                }
            }
        }

        // These two entries are a convenience to avoid having the vendor server retrieving
        // the USER MASTER record (and others. We use the text and NOT the GUIDS for
        // cross company platform portability )
        /// <summary>
        /// EMail address to notify when dispenser is re-activated (Usually the enduser)</summary>
        [JsonProperty(PropertyName = "notificationemailaddress")]
        public string NotificationEMailAddress {
            get {
                return f_NotificationEMailAddress;
            }
            set {
                if (f_NotificationEMailAddress != value) {
                    f_NotificationEMailAddress = value;
                    RaisePropertyChanged("NotificationEMailAddress");
                }
            }
        }
        /// <summary>
        /// Vendor id of the hosting backend.</summary>
        [JsonProperty(PropertyName = "vendorid")]
        public string VendorId { get; set; }

        /// <summary>
        /// Response activation (license generated by host server).</summary>
        [JsonProperty(PropertyName = "activationcode")]
        public string ActivationCode {
            get {
                return f_ActivationCode;
            }
            set {
                if (f_ActivationCode != value) {
                    f_ActivationCode = value;
                    RaisePropertyChanged("ActivationCode");
                }
            }
        }
        /// <summary>
        /// Same "number(features)" shape as RequestAdditions, parsed by LoadAdditions into
        /// ActivationAdditionsDic.
        /// </summary>
        [Browsable(false)]
        [JsonProperty(PropertyName = "activationadditions")]
        public string ActivationAdditions {
            get {
                return f_ActivationAdditions;
            }
            set {
                if (f_ActivationAdditions != value) {
                    f_ActivationAdditions = value;
                    RaisePropertyChanged("ActivationAdditions");
                }
            }
        }
        /// <summary>
        /// Language preference.</summary>
        [JsonProperty(PropertyName = "language")]
        public string Language {
            get {
                return f_Language;
            }
            set {
                if (f_Language != value) {
                    f_Language = value;
                    RaisePropertyChanged("Language");
                }
            }
        }
        /// <summary>
        /// Activation period in days.</summary>
        [Browsable(false)]
        public int ActivationDays {
            // Has no JsonProperty attribute, so Json.NET uses the property name itself; SaveToFile
            // and LoadFromFile do not include it.
            get {
                return f_ActivationDays;
            }
            set {
                if (f_ActivationDays != value) {
                    f_ActivationDays = value;
                    RaisePropertyChanged("ActivationDays");
                }
            }
        }

        // Offline requests have a pre-defined request type, 16 and 32 (ofline re-activation)
        [Browsable(false)]
        public bool IsOfflineRequest {
            get {
                // Computed from RequestType on every read, so it raises no change event of its
                // own; binding code watching it must react to the RequestType notification
                // instead.
                return (RequestType == 16 || RequestType == 32);
            }
        }
        /// <summary>
        /// Dirty flag set by RaisePropertyChanged after any other property changes; setting it to
        /// false after a save also raises a notification, but the name check there keeps that from
        /// setting it back to true.
        /// </summary>
        [Browsable(false)]
        public bool NeedToSave {
            get {
                return f_NeedToSave;
            }
            set {
                if (f_NeedToSave != value) {
                    f_NeedToSave = value;
                    RaisePropertyChanged("NeedToSave");
                }
            }
        }

        // New is set when the model created, then set to false upon save
        public bool IsNew {
            get {
                return f_IsNew;
            }
            // IsNew and IsNewOnline also go through RaisePropertyChanged, so flipping either one
            // sets NeedToSave when a handler is attached. Unlike most flags here they lack
            // Browsable(false) and so show in property grids.
            set {
                if (f_IsNew != value) {
                    f_IsNew = value;
                    RaisePropertyChanged("IsNew");
                }
            }
        }
        // NewOnLine is important for new and modified records. This attribute determines 
        // whether its a new record the server has never seen, or a modification to an
        // existing record. This allows us to sync data while the input id can remain
        // the same.
        // true = server create operation
        // false = server update operation
        public bool IsNewOnline {
            get {
                return f_IsNewOnline;
            }
            set {
                if (f_IsNewOnline != value) {
                    f_IsNewOnline = value;
                    RaisePropertyChanged("IsNewOnline");
                }
            }
        }
        /// <summary>
        /// Keyed by the software number from RequestAdditions, with each value a list of distinct
        /// one-character feature strings. The dictionary is created with the model and filled by
        /// LoadAdditions, which merges into it rather than clearing it.
        /// </summary>
        [Browsable(false)]
        public Dictionary<int, List<string>> RequestAdditionsDic {
            get {
                return f_RequestAdditionsDic;
            }
            set {
                if (f_RequestAdditionsDic != value) {
                    f_RequestAdditionsDic = value;
                    RaisePropertyChanged("RequestAddtionsDic");
                }
            }
        }

        /// <summary>
        /// Same layout as RequestAdditionsDic, filled by LoadAdditions from ActivationAdditions.
        /// </summary>
        [Browsable(false)]
        public Dictionary<int, List<string>> ActivationAdditionsDic {
            get {
                return f_ActivationAdditionsDic;
            }
            set {
                if (f_ActivationAdditionsDic != value) {
                    f_ActivationAdditionsDic = value;
                    RaisePropertyChanged("ActivationAdditionsDic");
                }
            }
        }
        /// <summary>
        /// Produces "code||status", for example RequestCode "ABC" with RequestStatus 2 gives
        /// "ABC||2".
        /// </summary>
        public override string ToString() {
            return string.Format("{0}||{1}",
                this.RequestCode,
                this.RequestStatus
            );
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached, so properties set before binding (for
        /// example during LoadFromFile on an unbound model) leave NeedToSave untouched. Setting
        /// NeedToSave re-enters this method with "NeedToSave", which notifies and stops, bounding
        /// the recursion to one extra call.
        /// </summary>
        public void RaisePropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                if (propertyName != "NeedToSave") {
                    this.NeedToSave = true;
                }
            }
        }


        /// <summary>
        /// Parses both additions strings into their dictionaries and adds entries only for
        /// HPChampion and HPUltra. retVal is never changed, so the method returns false whenever it
        /// completes, and parse errors surface as exceptions.
        /// </summary>
        public bool LoadAdditions() {
            bool retVal = false;

            // Any exception, including one from Enum.Parse, is rethrown to the caller by the catch
            // below.
            try {
                #region Requst additions

                // RequestAdditions -si (feature modifer)
                if ( ( ( RequestAdditions != null ) )
                    && ( RequestAdditions != "" ) ) {
                    string _siItemAsString = "";
                    string _siFeaturesAsString = "";

                    // Check to see if this is a premium request (R32)
                    if ( RequestAdditions.Contains('(' ) ) {
                        // Splits at the first '(': "N(AB)" gives the item "N" and the feature text
                        // "(AB)". The feature text keeps both parentheses and anything after ')',
                        // so "N(AB)C" yields features A, B and C.
                        _siItemAsString = RequestAdditions.Substring(0, RequestAdditions.IndexOf('('));
                        _siFeaturesAsString = RequestAdditions.Substring(RequestAdditions.IndexOf('('), RequestAdditions.Length - RequestAdditions.IndexOf('('));
                    }
                    else {
                        // Without parentheses the whole string is the item, so "N" alone creates
                        // an empty feature list if N is a matching software value.
                        _siItemAsString = RequestAdditions;
                    }

                    // Check for a integer type
                    int _siItemAsInt = -1;
                    // A non-numeric item, such as "X(AB)", makes TryParse fail and the string is
                    // ignored without error.
                    if ( int.TryParse(_siItemAsString, out _siItemAsInt) ) {

                        // Enum.Parse accepts any numeric string that fits the enum's range, even
                        // one with no named member; such values simply match no case in the switch
                        // below.
                        E_SoftwareID _siItemAsEnum = (E_SoftwareID)Enum.Parse(typeof(E_SoftwareID), _siItemAsString);
                        switch ( _siItemAsEnum ) {
                            case E_SoftwareID.HPChampion:
                            case E_SoftwareID.HPUltra:
                                // Create a dictionary entry for this software type
                                if ( !RequestAdditionsDic.ContainsKey(_siItemAsInt) ) {
                                    RequestAdditionsDic.Add(_siItemAsInt, new List<string>());
                                }

                                if ( _siFeaturesAsString != "" ) {
                                    // The list is taken by reference, so adds go straight into the
                                    // dictionary entry.
                                    List<string> _list = RequestAdditionsDic[_siItemAsInt];

                                    // Populate the list
                                    foreach ( char c in _siFeaturesAsString ) {
                                        // Each character becomes its own entry; duplicates and
                                        // parentheses are skipped, so "(AAB)" adds "A" then "B".
                                        // Other characters, such as spaces or commas, are kept as
                                        // features.
                                        if (
                                               !_list.Contains(c.ToString())
                                               &&
                                               c != '('
                                               &&
                                               c != ')'
                                           ) {
                                            _list.Add(c.ToString());
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
                #endregion

                #region Activation additions


                // ActivationAdditions -si (feature modifer)
                if ( ( ( ActivationAdditions != null ) )
                    && ( ActivationAdditions != "" ) ) {
                    // Same parsing as the request block, applied to ActivationAdditions and
                    // filling ActivationAdditionsDic, with the same HPChampion and HPUltra filter
                    // and duplicate rules.
                    string _siItemAsString = "";
                    string _siFeaturesAsString = "";

                    // Check to see if this is a premium request (R32)
                    if ( ActivationAdditions.Contains('(') ) {
                        _siItemAsString = ActivationAdditions.Substring(0, ActivationAdditions.IndexOf('('));
                        _siFeaturesAsString = ActivationAdditions.Substring(ActivationAdditions.IndexOf('('), ActivationAdditions.Length - ActivationAdditions.IndexOf('('));
                    }
                    else {
                        _siItemAsString = ActivationAdditions;
                    }

                    // Check for a integer type
                    int _siItemAsInt = -1;
                    if ( int.TryParse(_siItemAsString, out _siItemAsInt) ) {

                        E_SoftwareID _siItemAsEnum = (E_SoftwareID)Enum.Parse(typeof(E_SoftwareID), _siItemAsString);
                        switch ( _siItemAsEnum ) {
                            case E_SoftwareID.HPChampion:
                            case E_SoftwareID.HPUltra:
                                // Create a dictionary entry for this software type
                                if ( !ActivationAdditionsDic.ContainsKey(_siItemAsInt) ) {
                                    ActivationAdditionsDic.Add(_siItemAsInt, new List<string>());
                                }

                                if ( _siFeaturesAsString != "" ) {
                                    List<string> _list = ActivationAdditionsDic[_siItemAsInt];

                                    // Populate the list
                                    foreach ( char c in _siFeaturesAsString ) {
                                        if (
                                               !_list.Contains(c.ToString())
                                               && c != '('
                                               && c != ')'
                                           ) {
                                            _list.Add(c.ToString());
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
                #endregion
            }
            catch ( Exception ) {
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
            return retVal;
        }
        /// <summary>
        /// Load the specified XDocument into the pending request model. 
        /// </summary>
        /// <param name="pFilePath">Path of an XML file saved for this model.</param>
        /// <returns>true or false</returns>
        public bool LoadFromFile(string pFilePath) {
            bool retVal = false;

            XDocument _doc = null;
            // The root name comes from the runtime type, matching what SaveToFile writes for the
            // same type; a file saved by another type fails at the first lookup.
            string _rootElement = GetType().Name;

            try {
                XmlReaderSettings _settings = new XmlReaderSettings();
                // DTDs are prohibited and no resolver is set, so a file containing a DOCTYPE makes
                // the reader throw, and the catch turns that into false.
                _settings.DtdProcessing = DtdProcessing.Prohibit;
                _settings.XmlResolver = null;
                using ( XmlReader _reader = XmlReader.Create(pFilePath, _settings) ) {
                    _doc = XDocument.Load(_reader);
                }

                // A missing element makes Element return null and the Value access throw; a
                // non-numeric value makes int.Parse throw. Either way the method returns false,
                // but properties assigned before the failure keep their new values. ExpiredDT and
                // the Entity fields are not read back.
                Id = _doc.Element(_rootElement).Element("Id").Value;
                UserId = _doc.Element(_rootElement).Element("UserId").Value;
                SwId = int.Parse(_doc.Element(_rootElement).Element("SwId").Value);
                RequestCode = _doc.Element(_rootElement).Element("RequestCode").Value;
                RequestNotes = _doc.Element(_rootElement).Element("RequestNotes").Value;
                RequestStatus = int.Parse(_doc.Element(_rootElement).Element("RequestStatus").Value);
                RequestStatusNotes = _doc.Element(_rootElement).Element("RequestStatusNotes").Value;
                RequestType = int.Parse(_doc.Element(_rootElement).Element("RequestType").Value);
                RequestAdditions = _doc.Element(_rootElement).Element("RequestAdditions").Value;
                DispenserSerialNumber = _doc.Element(_rootElement).Element("DispenserSerialNumber").Value;
                DispenserModelId = int.Parse(_doc.Element(_rootElement).Element("DispenserModelId").Value);
                NotificationEMailAddress = _doc.Element(_rootElement).Element("NotificationEMailAddress").Value;
                VendorId = _doc.Element(_rootElement).Element("VendorId").Value;
                ActivationCode = _doc.Element(_rootElement).Element("ActivationCode").Value;
                ActivationAdditions = _doc.Element(_rootElement).Element("ActivationAdditions").Value;
                Language = _doc.Element(_rootElement).Element("Language").Value;

                // Reached only when every element was present and every number parsed.
                retVal = true;
            }
            catch ( Exception ) {
                // Missing files, bad XML and missing elements all end here as false, with no
                // detail kept.
                retVal = false;
            }
            return retVal;

        }

        /// <summary>
        /// Save this request model to a given path and filename.
        /// </summary>
        /// <param name="pSavePath">
        /// Path to save, if empty the current directory is used. No checking for valid drive or path support.</param>
        /// <param name="pFileName">Filename to save as (appended to path).</param>
        /// <returns>true or false.</returns>
        public bool SaveToFile(string pSavePath, string pFileName) {
            bool retVal = false;
            // Used only when pFileName is exactly ""; a null pFileName makes Path.Combine throw,
            // and the catch then returns false.
            string _saveFilename = "PendingRequest.xml";
            if ( pFileName != "" ) {
                _saveFilename = pFileName;
            }
            try {
                XDocument _xdoc = null;
                // Elements with null content are written empty, so a null Id or a null ExpiredDT
                // becomes an empty element; LoadFromFile then reads such a string back as ""
                // rather than null. Integers are written as text that int.Parse reads back.
                _xdoc = new XDocument(
                    new XElement(GetType().Name,
                        new XElement("Id", Id),
                        new XElement("UserId", UserId),
                        new XElement("SwId", SwId),
                        new XElement("RequestCode", RequestCode),
                        new XElement("RequestStatus", RequestStatus),
                        new XElement("RequestStatusNotes", RequestStatusNotes),
                        new XElement("RequestType", RequestType),
                        new XElement("RequestNotes", RequestNotes),
                        new XElement("RequestAdditions", RequestAdditions),
                        new XElement("ExpiredDT", ExpiredDT),
                        new XElement("DispenserSerialNumber", DispenserSerialNumber),
                        new XElement("DispenserModelId", DispenserModelId),
                        new XElement("NotificationEMailAddress", NotificationEMailAddress),
                        new XElement("VendorId", VendorId),
                        new XElement("ActivationCode", ActivationCode),
                        new XElement("ActivationAdditions", ActivationAdditions),
                        new XElement("Language", Language)
                    )
                );

                // A null pSavePath is not "", so it reaches Path.Combine, which throws, and the
                // method returns false. If pFileName is rooted, Path.Combine returns it as is and
                // the directory is ignored.
                if ( pSavePath != "" ) {
                    _xdoc.Save(Path.Combine(pSavePath, _saveFilename));
                }
                else {
                    // Falls back to the process working directory, which can differ from the
                    // application folder.
                    _xdoc.Save(Path.Combine(Environment.CurrentDirectory, _saveFilename));
                }
                // XDocument.Save replaces any existing file of the same name.
                retVal = true;
            }
            catch ( Exception ) {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// The numeric and flag fields start at 0 and false, so a new model reports RequestType 0,
        /// is not offline, and has NeedToSave and IsNew both false until they are set.
        /// </summary>
        private int f_SwId;
        private int f_RequestStatus;
        private int f_RequestType;
        private int f_DispenserModelId;
        private int f_ActivationDays;
        private bool f_NeedToSave;
        private bool f_IsNew;
        private bool f_IsNewOnline;
        /// <summary>
        /// String fields start as "" so their properties read empty rather than null until
        /// assigned, which lets LoadAdditions see an empty value and skip parsing.
        /// </summary>
        private string f_RequestCode = "";
        private string f_RequestStatusNotes = "";
        private string f_RequestNotes = "";
        private string f_RequestAdditions = "";
        private string f_DispenserSerialNumber = "";
        private string f_NotificationEMailAddress = "";
        private string f_ActivationCode = "";
        private string f_ActivationAdditions = "";
        private string f_Language = "";
        /// <summary>
        /// The dictionaries are created with the model, so LoadAdditions can add keys without a
        /// null check; replacing them through the setters with null would break that.
        /// </summary>
        private Dictionary<int, List<string>> f_RequestAdditionsDic = new Dictionary<int, List<string>>();
        private Dictionary<int, List<string>> f_ActivationAdditionsDic = new Dictionary<int, List<string>>();
    }

}
