using HERO_License;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace hAMSLicenseDataModel {
    /// <summary>
    /// Model for a user, a licensing user is the vendor.</summary>
    public class User : INotifyPropertyChanged {
        // ID is on both insert and response
        /// <summary>
        /// CSP database identifier.</summary>
        [Browsable(false)]
        [JsonProperty(PropertyName = "id")]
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

        /// <summary>
        /// The code this company is associated with for license only.</summary>
        [JsonProperty(PropertyName = "code")]
        public string Code {
            get {
                return f_Code;
            }
            set {
                if (f_Code != value) {
                    f_Code = value;
                    RaisePropertyChanged("Code");
                }
            }
        }
        /// <summary>
        /// Display name i.e. vendor name.</summary>
        [JsonProperty(PropertyName = "displayname")]
        public string DisplayName {
            get {
                return f_DisplayName;
            }
            set {
                if (f_DisplayName != value) {
                    f_DisplayName = value;
                    RaisePropertyChanged("DisplayName");
                }
            }
        }
        /// <summary>
        /// Email address used to log in (any EMail address but it is our way (using EMail) to
        /// successfully identify this company for activation requests.</summary>
        [JsonProperty(PropertyName = "emailaddress")]
        public string EMailAddress {
            get {
                return f_EMailAddress;
            }
            set {
                if (f_EMailAddress != value) {
                    f_EMailAddress = value;
                    RaisePropertyChanged("EMailAddress");
                }
            }
        }
        /// <summary>
        /// Vendor id of the hosting server.</summary>
        [JsonProperty(PropertyName = "vendorid")]
        public string VendorId {
            get {
                return f_VendorId;
            }
            set {
                if (f_VendorId != value) {
                    f_VendorId = value;
                    RaisePropertyChanged("VendorId");
                }
            }
        }
        /// <summary>
        /// Additional features this user has access to.</summary>
        [Browsable(false)]
        [JsonProperty(PropertyName = "additionalfeatures")]
        public string AdditionalFeatures {
            get {
                return f_AdditionalFeatures;
            }
            set {
                if (f_AdditionalFeatures != value) {
                    f_AdditionalFeatures = value;
                    RaisePropertyChanged("AdditionalFeatures");
                }
            }
        }
        /// <summary>
        /// Default language 6 digits with country code preference is 9999xx.</summary>
        [Browsable(false)]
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
        /// New models are recognized on the first save operation and all following save
        /// operations where no changes have been detected.</summary>
        [Browsable(false)]
        public bool IsNew {
            get {
                return f_IsNew;
            }
            set {
                if (f_IsNew != value) {
                    f_IsNew = value;
                    RaisePropertyChanged("IsNew");
                }
            }
        }
        /// <summary>
        /// Flag is on when a change to any property has been recorded.</summary>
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
        /// <summary>
        /// Default additions is a dictionary of additions based on the software ID. This object
        /// is filled when LoadDefaultAdditions is called.</summary>
        [Browsable(false)]
        public Dictionary<int, List<string>> DefaultAdditions {
            get {
                return f_DefaultAdditions;
            }
            set {
                if (f_DefaultAdditions != value) {
                    f_DefaultAdditions = value;
                    RaisePropertyChanged("DefaultAdditions");
                }
            }
        }
        /// <summary>
        /// Code "C1" with DisplayName "North" gives "C1 | North".
        /// </summary>
        public override string ToString() {
            return string.Format("{0} | {1}",
                this.Code,
                this.DisplayName
            );
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every change except NeedToSave itself sets NeedToSave, but only while a PropertyChanged
        /// handler is attached. Excluding NeedToSave keeps a reset to false from being undone at
        /// once.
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
        /// Based on the AdditionalFeatures, we load up the DefaultAdditions dictionary so this
        /// user model might be used in virtual mode by setting a user property only without any
        /// outside license risk if the property is incorrecty set. For this, we use these 
        /// additional features on No Hardware and Hardware host devices only.</summary>
        /// <returns>true or false upon a successful load</returns>
        public bool LoadDefaultAdditions() {
            // AdditionalFeatures is a ';'-separated list of entries, each a software id optionally
            // followed by feature characters in parentheses. For "7(AB);9" the dictionary gets key
            // 7 with "A" and "B", and key 9 with an empty list, provided both ids name HPChampion
            // or HPUltra. Other ids are ignored. Existing keys and items are kept across calls.
            // Returns true unless something throws.
            bool retVal = false;

            try {

                // Split always returns at least one element, so an empty AdditionalFeatures yields
                // one empty entry that fails the integer check, and a trailing ';' behaves the
                // same. A null AdditionalFeatures throws here and the exception reaches the
                // caller.
                string[] _swid = AdditionalFeatures.Split(';');
                if ( _swid.Length > 0 ) {
                    foreach ( string _swString in _swid ) {
                        string _siItemAsString = "";
                        string _siFeaturesAsString = "";

                        // Check to see if this is a premium request (R32)
                        if ( _swString.Contains('(') ) {
                            // Everything from the first '(' on is the feature part. Without a '('
                            // the whole entry is the id.
                            _siItemAsString = _swString.Substring(0, _swString.IndexOf('('));
                            _siFeaturesAsString = _swString.Substring(_swString.IndexOf('('), _swString.Length - _swString.IndexOf('('));
                        }
                        else {
                            _siItemAsString = _swString;
                        }

                        // Check for a integer type
                        int _siItemAsInt = -1;
                        if ( int.TryParse(_siItemAsString, out _siItemAsInt) ) {

                            // The entry already parsed as an integer, so Enum.Parse accepts it
                            // even with no named member of that value; such values match no case.
                            E_SoftwareID _siItemAsEnum = (E_SoftwareID)Enum.Parse(typeof(E_SoftwareID), _siItemAsString);
                            switch ( _siItemAsEnum ) {
                                case E_SoftwareID.HPChampion:
                                case E_SoftwareID.HPUltra:
                                    // Create a dictionary entry for this software type
                                    if ( !DefaultAdditions.ContainsKey(_siItemAsInt) ) {
                                        // The key is added even with no feature characters.
                                        DefaultAdditions.Add(_siItemAsInt, new List<string>());
                                    }

                                    if ( _siFeaturesAsString != "" ) {
                                        List<string> _list = DefaultAdditions[_siItemAsInt];

                                        // Populate the list
                                        foreach ( char c in _siFeaturesAsString ) {
                                            // One code per character, with parentheses dropped and
                                            // duplicates skipped: "(ABA)" adds "A" and "B".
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
                }

                retVal = true;
            }
            catch ( Exception Ex) {
                throw Ex;
            }
            return retVal;
        }
        /// <summary>
        /// Fields start as "" and false, so a new user is neither new nor marked for saving until
        /// something sets those flags.
        /// </summary>
        private string f_Code = "";
        private string f_DisplayName = "";
        private string f_EMailAddress = "";
        private string f_VendorId = "";
        private string f_AdditionalFeatures = "";
        private string f_Language = "";
        private bool f_IsNew = false;
        private bool f_NeedToSave = false;
        /// <summary>
        /// The dictionary starts empty. Assigning null makes LoadDefaultAdditions throw on its
        /// first matching entry.
        /// </summary>
        private Dictionary<int, List<string>> f_DefaultAdditions = new Dictionary<int, List<string>>();
    }
}
