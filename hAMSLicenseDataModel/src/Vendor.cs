/*
 * Holds one vendor record whose public properties map to JSON field names, and whose settable
 * properties raise PropertyChanged only when the value actually changes. Once any handler is
 * attached, each such change also sets NeedToSave, which works as a dirty flag that callers must
 * reset themselves. LoadRestrictions turns the AllowedLicenses and WarningLicenses strings into
 * AllowedSoftwareDic and WarningSoftwareDic, keyed by software ID. Call it after those strings are
 * set, and note that it adds to the existing dictionaries without clearing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Newtonsoft.Json;
using HERO_License;

namespace hAMSLicenseDataModel
{
    public class Vendor : INotifyPropertyChanged
    {
        // Mandatory ZUMO properties
        // See http://blogs.msdn.com/b/carlosfigueira/archive/2013/11/25/mobile-engagement-and-the-azure-mobile-services-.net-sdk-part-i.aspx

        [JsonProperty(PropertyName = "id")]
        [Browsable(false)]
        public string Id { get; set; }

        /// <summary>
        /// These service fields are auto-properties that raise no change notification, so writing
        /// them never sets NeedToSave; Browsable(false) hides them from property-grid editors.
        /// </summary>
        [JsonProperty(PropertyName = "__createdAt")]
        [Browsable(false)]
        public DateTimeOffset? EntityCreatedAt { get; set; }

        [JsonProperty(PropertyName = "__updatedAt")]
        [Browsable(false)]
        public DateTimeOffset? EntityUpdatedAt { get; set; }

        [JsonProperty(PropertyName = "__version")]
        [Browsable(false)]
        public String EntityVersion { get; set; }

        [JsonProperty(PropertyName = "__deleted")]
        [Browsable(false)]
        public bool EntityDeleted { get; set; }

        /// <summary>
        /// Each notifying setter below compares the old and new values and does nothing when they
        /// are equal, so assigning the same value again neither fires PropertyChanged nor sets
        /// NeedToSave; strings compare by content.
        /// </summary>
        [JsonProperty(PropertyName = "code")]
        public string Code
        {
            get { return _Code; }
            set 
            { 
                if (_Code != value)
                {
                    _Code = value;
                    this.RaisePropertyChanged("Code");
                }
            }
        }
        /// <summary>
        /// Defaults to empty rather than null, though a JSON null or an explicit null assignment
        /// can still store null.
        /// </summary>
        string _Code = "";

        [JsonProperty(PropertyName = "displayname")]
        public string DisplayName
        {
            get { return _DisplayName; }
            set 
            { 
                if( _DisplayName != value )
                {
                    _DisplayName = value;
                    this.RaisePropertyChanged("DisplayName");
                }
            }
        }
        string _DisplayName = "";

        [JsonProperty(PropertyName = "type")]
        public int Type
        {
            get { return _Type; }
            set 
            { 
                if( _Type != value )
                {
                    _Type = value;
                    this.RaisePropertyChanged("Type");
                }
            }
        }
        /// <summary>
        /// A new vendor starts with Type 1 rather than 0.
        /// </summary>
        int _Type = 1;

        [JsonProperty(PropertyName = "ownervendor")]
        public string OwnerVendor
        {
            get { return _OwnerVendor; }
            set 
            { 
                if( _OwnerVendor != value )
                {
                    _OwnerVendor = value;
                    this.RaisePropertyChanged("OwnerVendor");
                }
            }
        }
        string _OwnerVendor = "";

        bool _CanManageUsers;
        [JsonProperty(PropertyName = "Canmanageusers")]
        public bool CanManageUsers
        {
            get { return _CanManageUsers; }
            set 
            { 
                if( _CanManageUsers != value )
                {
                    _CanManageUsers = value;
                    this.RaisePropertyChanged("CanManageUsers");
                }
            }
        }

        bool _CanManageRequests;
        [JsonProperty(PropertyName = "canmanagerequests")]
        public bool CanManageRequests
        {
            get { return _CanManageRequests; }
            set 
            { 
                if( _CanManageRequests != value )
                {
                    _CanManageRequests = value;
                    this.RaisePropertyChanged("CanManageRequests");
                }
            }
        }

        bool _CanCreateRequests;
        [JsonProperty(PropertyName = "cancreaterequests")]
        public bool CanCreateRequests
        {
            get { return _CanCreateRequests; }
            set 
            { 
                if( _CanCreateRequests != value )
                {
                    _CanCreateRequests = value;
                    this.RaisePropertyChanged("CanCreateRequests");
                }
            }
        }

        /// <summary>
        /// Semicolon-separated license list parsed by LoadRestrictions; changing it does not
        /// refresh AllowedSoftwareDic until that method runs again.
        /// </summary>
        string _AllowedLicenses = "";
        [Browsable(false)]
        [JsonProperty(PropertyName = "allowedlicenses")]
        public string AllowedLicenses
        {
            get { return _AllowedLicenses; }
            set
            {
                if (_AllowedLicenses != value)
                {
                    _AllowedLicenses = value;
                    this.RaisePropertyChanged("AllowedLicenses");
                }
            }
        }

        /// <summary>
        /// Same format as AllowedLicenses, parsed into WarningSoftwareDic.
        /// </summary>
        string _WarningLicenses = "";
        [Browsable(false)]
        [JsonProperty(PropertyName = "warninglicenses")]
        public string WarningLicenses
        {
            get { return _WarningLicenses; }
            set
            {
                if (_WarningLicenses != value)
                {
                    _WarningLicenses = value;
                    this.RaisePropertyChanged("WarningLicenses");
                }
            }
        }

        /// <summary>
        /// Dirty flag set by RaisePropertyChanged and never cleared anywhere in this class, so
        /// callers must reset it to false themselves.
        /// </summary>
        bool _NeedToSave = false;
        [Browsable(false)]
        public bool NeedToSave
        {
            get { return _NeedToSave; }
            set
            {
                if (_NeedToSave != value)
                {
                    _NeedToSave = value;
                    this.RaisePropertyChanged("NeedToSave");
                }
            }
        }

        /// <summary>
        /// Changing IsNew also marks NeedToSave, like any other notifying property.
        /// </summary>
        bool _IsNew = false;
        [Browsable(false)]
        public bool IsNew
        {
            get { return _IsNew; }
            set
            {
                if (_IsNew != value)
                {
                    _IsNew = value;
                    this.RaisePropertyChanged("IsNew");
                }
            }
        }

        /// <summary>
        /// Maps each software ID to its product codes: a null list for IDs that carry no products,
        /// and a list of one-character strings for the TintWise IDs. LoadRestrictions fills it by
        /// calling Add directly, which bypasses the setter and raises no notification.
        /// </summary>
        Dictionary<int, List<string>> _AllowedSoftwareDic = new Dictionary<int, List<string>>();
        [Browsable(false)]
        public Dictionary<int, List<string>> AllowedSoftwareDic
        {
            get { return _AllowedSoftwareDic; }
            set
            {
                // Compares references, so assigning a different dictionary with the same contents
                // still notifies.
                if (_AllowedSoftwareDic != value)
                {
                    _AllowedSoftwareDic = value;
                    this.RaisePropertyChanged("AllowedSoftwareDic");
                }
            }
        }

        /// <summary>
        /// Same shape as AllowedSoftwareDic, filled from WarningLicenses.
        /// </summary>
        Dictionary<int, List<string>> _WarningSoftwareDic = new Dictionary<int, List<string>>();
        [Browsable(false)]
        public Dictionary<int, List<string>> WarningSoftwareDic
        {
            get { return _WarningSoftwareDic; }
            set
            {
                if (_WarningSoftwareDic != value)
                {
                    _WarningSoftwareDic = value;
                    this.RaisePropertyChanged("WarningSoftwareDic");
                }
            }
        }

        public override string ToString()
        {
            // A null Code formats as an empty string, so this never returns null.
            return string.Format("{0}", this.Code);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners, then sets NeedToSave for any property other than NeedToSave itself.
        /// Trace: with a handler attached, changing Code from "A" to "B" fires "Code", then sets
        /// NeedToSave to true, which fires "NeedToSave" once. That nested call stops at the name
        /// check, which prevents endless recursion. A later change fires only its own event,
        /// because NeedToSave is already true.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            // With no subscriber, nothing is raised and NeedToSave stays unchanged, so values
            // assigned before anything subscribes, such as during deserialization, do not count as
            // edits.
            if (this.PropertyChanged != null)
            {
                // Handlers run before the dirty flag is set, so inside a handler NeedToSave may
                // still read false.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

                if (propertyName != "NeedToSave")
                    this.NeedToSave = true;
            }
        }

        /// <summary>
        /// Returns true once both strings are processed and rethrows any exception, so it never
        /// returns false. Entries that do not parse as an integer are skipped silently, as are IDs
        /// that fall to the default branch.
        /// </summary>
        public Boolean LoadRestrictions()
        {
            Boolean isOk = false;
            try
            {
                // A null or empty string leaves the dictionary as it is.
                if (AllowedLicenses != null && AllowedLicenses != "") // Allowed
                {
                    // Each entry is an integer ID, optionally followed by products in parentheses.
                    // An empty entry, such as one after a trailing semicolon, fails TryParse below
                    // and is skipped.
                    string[] tmpTab = AllowedLicenses.Split(';');
                    if (tmpTab.Length > 0)
                    {
                        foreach (string t in tmpTab)
                        {
                            string tmpSoftwareID = "";
                            string tmpProducts = "";

                            if (t.Contains('('))
                            {
                                // Trace for "7(AB)": IndexOf('(') is 1, so the ID is "7" and
                                // tmpProducts is "(AB)". The parentheses are kept here and
                                // filtered out in the character loop.
                                tmpSoftwareID = t.Substring(0, t.IndexOf('('));
                                tmpProducts = t.Substring(t.IndexOf('('), t.Length - t.IndexOf('('));
                            }
                            else
                            {
                                tmpSoftwareID = t;
                            }

                            int tmpIntSoftwareID = -1;
                            // TryParse guards Enum.Parse, because a numeric string always parses
                            // into the enum even when no member has that value; such values fall
                            // to the default branch.
                            if (int.TryParse(tmpSoftwareID, out tmpIntSoftwareID))
                            {
                                E_SoftwareID softwareID = (E_SoftwareID)Enum.Parse(typeof(E_SoftwareID), tmpSoftwareID);
                                switch (softwareID)
                                {
                                    case E_SoftwareID.NotDefine:
                                        continue;
                                    case E_SoftwareID.hAccount:
                                    case E_SoftwareID.hMake:
                                    case E_SoftwareID.hAsprova:
                                    case E_SoftwareID.hSpeCal:
                                    case E_SoftwareID.hAMS:

                                        // These IDs get a null product list, and any parenthesized
                                        // products after them are ignored. ContainsKey keeps a
                                        // repeated ID from throwing on Add.
                                        if (!AllowedSoftwareDic.ContainsKey(tmpIntSoftwareID))
                                            AllowedSoftwareDic.Add(tmpIntSoftwareID, null);

                                        continue;
                                    case E_SoftwareID.TintWise:
                                    case E_SoftwareID.TintWisePOS:

                                        // A repeated ID reuses the list already stored, so
                                        // products from several entries merge.
                                        if (!AllowedSoftwareDic.ContainsKey(tmpIntSoftwareID))
                                            AllowedSoftwareDic.Add(tmpIntSoftwareID, new List<string>());

                                        if (tmpProducts != "")
                                        {
                                            List<string> tmpProdList = AllowedSoftwareDic[tmpIntSoftwareID];

                                            // Each character other than '(' and ')' becomes one
                                            // product code, and duplicates are skipped: "(ABA)"
                                            // adds "A" and "B".
                                            foreach (char c in tmpProducts)
                                            {
                                                if (!tmpProdList.Contains(c.ToString()))
                                                    if (c != '(' && c != ')')
                                                        tmpProdList.Add(c.ToString());
                                            }

                                        }

                                        continue;

                                    default:
                                        continue;
                                }
                            }
                        }
                    }
                }

                // Mirrors the allowed-license parse exactly but fills WarningSoftwareDic, so any
                // change to the format must be made in both blocks.
                if (WarningLicenses != null && WarningLicenses != "") //Warning
                {
                    string[] tmpTab = WarningLicenses.Split(';');
                    if (tmpTab.Length > 0)
                    {
                        foreach (string t in tmpTab)
                        {
                            string tmpSoftwareID = "";
                            string tmpProducts = "";

                            if (t.Contains('('))
                            {
                                tmpSoftwareID = t.Substring(0, t.IndexOf('('));
                                tmpProducts = t.Substring(t.IndexOf('('), t.Length - t.IndexOf('('));
                            }
                            else
                            {
                                tmpSoftwareID = t;
                            }

                            int tmpIntSoftwareID = -1;
                            if (int.TryParse(tmpSoftwareID, out tmpIntSoftwareID))
                            {
                                E_SoftwareID softwareID = (E_SoftwareID)Enum.Parse(typeof(E_SoftwareID), tmpSoftwareID);
                                switch (softwareID)
                                {
                                    case E_SoftwareID.NotDefine:
                                        continue;
                                    case E_SoftwareID.hAccount:
                                    case E_SoftwareID.hMake:
                                    case E_SoftwareID.hAsprova:
                                    case E_SoftwareID.hSpeCal:
                                    case E_SoftwareID.hAMS:

                                        if (!WarningSoftwareDic.ContainsKey(tmpIntSoftwareID))
                                            WarningSoftwareDic.Add(tmpIntSoftwareID, null);

                                        continue;
                                    case E_SoftwareID.TintWise:
                                    case E_SoftwareID.TintWisePOS:

                                        if (!WarningSoftwareDic.ContainsKey(tmpIntSoftwareID))
                                            WarningSoftwareDic.Add(tmpIntSoftwareID, new List<string>());

                                        if (tmpProducts != "")
                                        {
                                            List<string> tmpProdList = WarningSoftwareDic[tmpIntSoftwareID];

                                            foreach (char c in tmpProducts)
                                            {
                                                if (!tmpProdList.Contains(c.ToString()))
                                                    if (c != '(' && c != ')')
                                                        tmpProdList.Add(c.ToString());
                                            }

                                        }

                                        continue;

                                    default:
                                        continue;
                                }
                            }
                        }
                    }
                }

                // Reached only when both strings were processed without an exception.
                isOk = true;
            }
            catch (Exception exc)
            {
                // Rethrows to the caller; entries added before the failure stay in the
                // dictionaries.
                throw exc;
            }

            return isOk;
        }

    }
}
