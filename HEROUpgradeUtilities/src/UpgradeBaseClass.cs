/*
 * Holds the settings that an update's downloader and uploader share, plus the two transfer
 * managers they work through. The constructor builds a ReadReceipt bound to this object and
 * assigns the update manager through the UpdateWFM setter, so that manager's WebClient events are
 * hooked before anything runs. Those handlers re-raise download progress and completion as this
 * object's own events, and they are virtual so a subclass can act on them. DoCloneInfoFrom and
 * SetDefaultData overwrite or reset the fields but keep both managers' WebClients, so the hooks
 * stay in place. CreateTempPath must run before ClearTempFolder, which needs the folder to exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using SelbeBex.BaseClasses;
using SelbeBex.Statics;

namespace HERO_UpgradeUtilities
{
    /// <summary>
    /// What the downloader and the uploader share: the info file and the update on the web or FTP
    /// (a WebFileManager each), the section of the info file, the temp folder and the update
    /// description, kept in an XML file through BaseSerializableClass.
    /// </summary>
    public class UpgradeBaseClass : BaseSerializableClass
    {
        #region Fields
        protected WebFileManager _InfoWFM;
        protected WebFileManager _UpdateWFM;
        /// <summary>
        /// Empty means no folder has been chosen yet; CreateTempPath then picks a default and keeps
        /// it.
        /// </summary>
        protected string _TempPath = "";
        protected string _SectionName = "";
        protected string _InfoFileName = "";
        protected bool _InfoUseDirectLink = false;
        protected string _InfoDirectLink = "";
        protected FileVersion _UpdateFileVersion = new FileVersion();
        protected bool _IsCrypted = false;
        protected string _UpdateFileName = "";
        protected string _UpdateDirectLink = "";
        protected bool _UpdateUseDirectLink = false;
        protected string _SetupFileName = "";
        protected bool _ReadReceiptRequired = false;
        protected bool _IsUpdateZipped = false;
        protected string _UserPassword = "";
        protected List<string> _UpdateInformation = new List<string>();
        /// <summary>
        /// Built once in the constructor; it reads the section, version and file name from this
        /// object when called, so it follows later changes to them.
        /// </summary>
        protected ReadReceipt _ReadReceipt;
        /// <summary>
        /// Cleared by DoCloneInfoFrom and set again by SetDefaultData; IsFirstLoad reports it.
        /// </summary>
        protected bool _IsFirstLoad = true;
        #endregion

        public UpgradeBaseClass()
        {
            _ReadReceipt = new ReadReceipt(this);
            // Both managers are assigned through the properties rather than the fields, because
            // the UpdateWFM setter is what hooks the WebClient events; writing _UpdateWFM directly
            // would leave DownloadFileCompleted and DownloadProgressChanged silent.
            InfoWFM = new WebFileManager();
            UpdateWFM = new WebFileManager();
        }

        #region Properties
        /// <summary>
        /// Unlike UpdateWFM, nothing is hooked here, so transfers of the info file raise none of
        /// this class's events.
        /// </summary>
        public WebFileManager InfoWFM { get { return _InfoWFM; } set { _InfoWFM = value; } }

        /// <summary>
        /// The update's transfers are followed: their end and progress reach the subclasses and the
        /// events below.
        /// </summary>
        public WebFileManager UpdateWFM
        {
            get { return _UpdateWFM; }
            set
            {
                _UpdateWFM = value;
                // The handlers go on this manager's own WebClient, which is why DoCloneInfoFrom
                // and SetDefaultData copy into it with CopyFrom instead of assigning a new
                // manager.
                _UpdateWFM.Client.DownloadFileCompleted += new AsyncCompletedEventHandler(Client_DownloadFileCompleted);
                _UpdateWFM.Client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);
                _UpdateWFM.Client.UploadFileCompleted += new UploadFileCompletedEventHandler(Client_UploadFileCompleted);
            }
        }

        public string SectionName { get { return _SectionName; } set { _SectionName = value; } }
        public string InfoFileName { get { return _InfoFileName; } set { _InfoFileName = value; } }
        public bool InfoUseDirectLink { get { return _InfoUseDirectLink; } set { _InfoUseDirectLink = value; } }
        public string InfoDirectLink { get { return _InfoDirectLink; } set { _InfoDirectLink = value; } }
        public FileVersion UpdateFileVersion { get { return _UpdateFileVersion; } set { _UpdateFileVersion = value; } }
        public bool IsCrypted { get { return _IsCrypted; } set { _IsCrypted = value; } }
        public string UpdateFileName { get { return _UpdateFileName; } set { _UpdateFileName = value; } }
        public string UpdateDirectLink { get { return _UpdateDirectLink; } set { _UpdateDirectLink = value; } }
        public bool UpdateUseDirectLink { get { return _UpdateUseDirectLink; } set { _UpdateUseDirectLink = value; } }
        public string SetupFileName { get { return _SetupFileName; } set { _SetupFileName = value; } }
        public bool ReadReceiptRequired { get { return _ReadReceiptRequired; } set { _ReadReceiptRequired = value; } }
        public bool IsUpdateZipped { get { return _IsUpdateZipped; } set { _IsUpdateZipped = value; } }
        public string UserPassword { get { return _UserPassword; } set { _UserPassword = value; } }
        public List<string> UpdateInformation { get { return _UpdateInformation; } set { _UpdateInformation = value; } }

        /// <summary>Set by the owner before Load; not part of the XML file.</summary>
        [XmlIgnore]
        public string TempPath { get { return _TempPath; } set { _TempPath = value; } }

        /// <summary>True until a Load found the XML file.</summary>
        [XmlIgnore]
        public bool IsFirstLoad { get { return _IsFirstLoad; } }

        /// <summary>
        /// Kept out of the XML file, so the receipt's download and install times live only in
        /// memory.
        /// </summary>
        [XmlIgnore]
        public ReadReceipt ReadReceipt { get { return _ReadReceipt; } }
        #endregion

        #region Methods
        /// <summary>
        /// With no temp path set, a folder of the section under the system temp folder is used.
        /// </summary>
        protected void CreateTempPath()
        {
            if (_TempPath == "")
            {
                // For example, section "Main" gives a folder HERO_Upgrade_Main under
                // Path.GetTempPath(), and an empty section gives HERO_Upgrade_. A path that is
                // already set, whether by the owner or by an earlier call, is kept even if
                // SectionName changes later.
                _TempPath = Path.Combine(Path.GetTempPath(), "HERO_Upgrade_" + _SectionName);
            }
            // Directory.CreateDirectory does nothing when the folder already exists, so repeated
            // calls change nothing.
            Directory.CreateDirectory(_TempPath);
        }

        /// <summary>
        /// Empties the temp folder; with pKeepInfoFile the info file that was just read stays.
        /// </summary>
        protected void ClearTempFolder(bool pKeepInfoFile)
        {
            // The folder must exist, so CreateTempPath has to run first; otherwise
            // DirectoryInfo.GetFiles throws DirectoryNotFoundException.
            DirectoryInfo VW_Dir = new DirectoryInfo(_TempPath);
            foreach (FileInfo VW_File in VW_Dir.GetFiles())
            {
                // The name test ignores case: with _InfoFileName "info.xml" and pKeepInfoFile
                // true, a file named "INFO.XML" stays and every other file is deleted.
                if (!(pKeepInfoFile && VW_File.Name.Equals(_InfoFileName, StringComparison.OrdinalIgnoreCase)))
                {
                    VW_File.Delete();
                }
            }
            foreach (DirectoryInfo VW_Sub in VW_Dir.GetDirectories())
            {
                // Subfolders are deleted with all their contents whatever pKeepInfoFile says.
                VW_Sub.Delete(true);
            }
        }

        protected override void DoCloneInfoFrom(object pClone)
        {
            UpgradeBaseClass VW_Clone = (UpgradeBaseClass)pClone;
            // CopyFrom takes only the address, user name and password, so this object's
            // WebClients, and the handlers on the update one, stay in place.
            _InfoWFM.CopyFrom(VW_Clone._InfoWFM);
            _UpdateWFM.CopyFrom(VW_Clone._UpdateWFM);
            _SectionName = VW_Clone._SectionName;
            _InfoFileName = VW_Clone._InfoFileName;
            _InfoUseDirectLink = VW_Clone._InfoUseDirectLink;
            _InfoDirectLink = VW_Clone._InfoDirectLink;
            _UpdateFileVersion = (FileVersion)VW_Clone._UpdateFileVersion.Clone();
            _IsCrypted = VW_Clone._IsCrypted;
            _UpdateFileName = VW_Clone._UpdateFileName;
            _UpdateDirectLink = VW_Clone._UpdateDirectLink;
            _UpdateUseDirectLink = VW_Clone._UpdateUseDirectLink;
            _SetupFileName = VW_Clone._SetupFileName;
            _ReadReceiptRequired = VW_Clone._ReadReceiptRequired;
            _IsUpdateZipped = VW_Clone._IsUpdateZipped;
            _UserPassword = VW_Clone._UserPassword;
            // A new list holding the same strings, so adding to or removing from one object's list
            // leaves the other's unchanged.
            _UpdateInformation = new List<string>(VW_Clone._UpdateInformation);
            // Once data has been taken from another object, this one no longer counts as a first
            // load; TempPath and the receipt's dates are not copied.
            _IsFirstLoad = false;
        }

        protected override void SetDefaultData()
        {
            // Resetting through CopyFrom of a fresh manager empties the address and credentials
            // while the existing WebClients and their hooks remain.
            _InfoWFM.CopyFrom(new WebFileManager());
            _UpdateWFM.CopyFrom(new WebFileManager());
            _SectionName = "";
            _InfoFileName = "";
            _InfoUseDirectLink = false;
            _InfoDirectLink = "";
            _UpdateFileVersion = new FileVersion();
            _IsCrypted = false;
            _UpdateFileName = "";
            _UpdateDirectLink = "";
            _UpdateUseDirectLink = false;
            _SetupFileName = "";
            _ReadReceiptRequired = false;
            _IsUpdateZipped = false;
            _UserPassword = "";
            _UpdateInformation = new List<string>();
            _IsFirstLoad = true;
        }
        #endregion

        #region Events
        /// <summary>The update file's download has ended (done or cancelled).</summary>
        public event AsyncCompletedEventHandler DownloadFileCompleted;

        /// <summary>Progress of the update file's download.</summary>
        public event DownloadProgressChangedEventHandler DownloadProgressChanged;

        /// <summary>
        /// Re-raises the event with this object as sender, so listeners see the UpgradeBaseClass
        /// rather than the WebClient; an override that skips the base call stops
        /// DownloadFileCompleted.
        /// </summary>
        protected virtual void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (DownloadFileCompleted != null)
            {
                DownloadFileCompleted(this, e);
            }
        }

        /// <summary>
        /// Follows the same pattern as the completion handler; frmProgress reads
        /// e.ProgressPercentage through this event.
        /// </summary>
        protected virtual void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (DownloadProgressChanged != null)
            {
                DownloadProgressChanged(this, e);
            }
        }

        /// <summary>
        /// Empty here, so the end of an upload started through UpdateWFM reaches no event of this
        /// class unless a subclass overrides this method.
        /// </summary>
        protected virtual void Client_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
        {
        }
        #endregion
    }
}
