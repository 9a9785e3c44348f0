/*
 * Holds the starter's persisted settings: shop and company names, startup option, last and default
 * instance, update download configuration, plugin folder and a list of per-instance settings that
 * each keep their own XML file. Construction fixes where the settings file and the update file
 * live, then optionally calls Load. Load reads the base file, makes sure at least one instance
 * exists, then loads every instance with its update and upload data and runs any pending log
 * upload. Save writes the base file and then each instance. Update info is read and written
 * through an UpgradeDownloader pointed at UpdateXmlPath.
 */
using System;
using System.Collections.Generic;
using SelbeBex.Statics;
using System.IO;
using SelbeBex.BaseClasses;
using System.Xml.Serialization;
using HERO_UpgradeUtilities;
using System.Windows.Forms;
using velveVex;
using HERO_ProcessManager;

namespace hTintwiseStarter
{
	public class StarterSettings : BaseSerializableClass, IUpdateSettings 
    {

        public StarterSettings()	:
			this(false)
		{
		}

		/// <summary>
		/// The file name and path must be set before Load, which reads from them. An Update.xml in
		/// the UpdateData folder of the current standard DB path takes precedence; without it the
		/// update file is looked for next to the settings, in HERODataPath\Starter\. Any exception
		/// here is swallowed, leaving the object partly set up.
		/// </summary>
		public StarterSettings(bool pLoad)
		{
			try
			{
				XmlFileName = "StarterSettings.xml";
				XmlPath = SelbeBex.Statics.GalraTo.HERODataPath + "\\" + "Starter";
                if (File.Exists(SelbeBex.Statics.GalraTo.TintWiseCurrentStandardDBPath + "\\" + "UpdateData\\" + "Update" + ".xml"))
                    UpdateXmlPath = SelbeBex.Statics.GalraTo.TintWiseCurrentStandardDBPath + "\\" + "UpdateData\\";
                else
				    _UpdateXmlPath = XmlPath + "\\";

                if (pLoad)
					Load();
			}
			catch
			{}
		}

        private List<InstanceSettings> _Instances		= new List<InstanceSettings>();
        private int _LastInstance;
        private int _DefaultInstance;

        private string _ShopName	= "";
		private string _CompanyName	= "";
        private E_StartUpOption _StartUpOption = E_StartUpOption.RunAll;

        private UpgradeDownloader _UpdateInfo = new UpgradeDownloader();
        private UpgradeDownloadManagerSettings _UpdateSettings = new UpgradeDownloadManagerSettings();
        private bool _UpdateEnable;

		private string _UpdateXmlPath		= "";

		private string _ExternalDriverPluginPath    = "";

        private bool _HasInformationPage = false;

        /// <summary>
        /// Excluded from XML serialization; the list grows and shrinks through the InstancesCount
        /// setter, and each instance is stored in its own file.
        /// </summary>
        [XmlIgnore]
        public List<InstanceSettings> Instances
        {
            get
            {
                return _Instances;
            }
        }

        public int InstancesCount
        {
            get
            {
                return _Instances.Count;
            }
            // Growing appends instances whose index is their list position, each writing to
            // Instances\Instance<n>.xml under XmlPath with n counting from 1; shrinking drops
            // entries from the end. Example: going from 1 to 3 adds Instance2.xml and
            // Instance3.xml, and going from 3 to 1 removes indices 2 then 1. Existing entries are
            // kept as they are, so only new ones get fresh settings.
            set
            {
                try
                {
                    for (int i = _Instances.Count; i < value; i++)
                    {
                        _Instances.Add(new InstanceSettings(this, i));
                        _Instances[i].XmlPath = Path.Combine(XmlPath, "Instances");
                        _Instances[i].XmlFileName = "Instance" + (i + 1) + ".xml";
                        if (!File.Exists(UpdateXmlPath + "Update" + ".xml"))
                            _Instances[i].UpdateInfoXmlFileName = "Update" + ".xml".Replace(".xml", "") + (i + 1) + ".xml";
                    }
                    for (int i = _Instances.Count - 1; i >= value; i--)
                    {
                        _Instances.RemoveAt(i);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public string ShopName
        {
            get
            {
                return _ShopName;
            }
            set
            {
                _ShopName = value;
            }
        }

        public string CompanyName
        {
            get
            {
                return _CompanyName;
            }
            set
            {
                _CompanyName = value;
            }
        }

        public E_StartUpOption StartUpOption
        {
            get
            {
                return _StartUpOption;
            }
            set
            {
                _StartUpOption = value;
            }
        }

        public int LastInstance
        {
            get
            {
                return _LastInstance;
            }
            set
            {
                _LastInstance = value;
            }
        }

        public int DefaultInstance
        {
            get
            {
                return _DefaultInstance;
            }
            set
            {
                _DefaultInstance = value;
            }
        }

        [XmlIgnore]
        public UpgradeDownloader UpdateInfo
        {
            get
            {
                return _UpdateInfo;
            }
            set
            {
                _UpdateInfo = value;
            }
        }

        public UpgradeDownloadManagerSettings UpdateSettings 
        {
            get { return _UpdateSettings; }
            set { _UpdateSettings = value; }
        }

        public bool UpdateEnable
        {
            get
            {
                return _UpdateEnable;
            }
            set
            {
                _UpdateEnable = value;
            }
        }

        [XmlIgnore]
        public bool IsStandardHEROSoftwareUpdate
        {
            get
            {
                bool lRes = false;

                try
                {
                    // Compares the section name case-insensitively; a missing downloader or an
                    // exception in the comparison gives false.
                    if (_UpdateInfo != null)
                        lRes = (_UpdateInfo.SectionName.Equals("HERO_TintWise_POS", StringComparison.OrdinalIgnoreCase));
                }
                catch
                {
                    lRes = false;
                }

                return lRes;
            }
        }

        [XmlIgnore]
        public bool SilentUpdate 
        { 
            get 
            {
                try
                {
                  return _UpdateSettings.UpdateCommandLine.Equals("/SILENT", StringComparison.OrdinalIgnoreCase);
                }
                catch (Exception ex) { throw ex; }
            } 
            set 
            {
                try
                {
                    // Setting false writes an empty command line, which also drops any other
                    // command line that was stored.
                    _UpdateSettings.UpdateCommandLine = value ? "/SILENT" : "";
                }
                catch (Exception ex) { throw ex; }
            } 
        }

        public string UpdateXmlPath
        {
            get
            {
                return _UpdateXmlPath;
            }
            set
            {
                _UpdateXmlPath = value;
            }
        }

        public string ExternalDriverPluginPath
        {
            get { return _ExternalDriverPluginPath; }
            set 
            {
                if (_ExternalDriverPluginPath != value)
                {
                    _ExternalDriverPluginPath = value;
                }
            }
        }

        public bool HasInformationPage
        {
            get { return _HasInformationPage; }
            set
            {
                if (_HasInformationPage != value)
                {
                    _HasInformationPage = value;
                }
            }
        }

        public bool IsUpdateDownloadLicensed()
        {
            bool lIsLicensed = false;
            try
            {
                // True when at least one instance license carries the Update flag; no instances,
                // or an exception, give false.
                for (int i = 0; i < _Instances.Count && !lIsLicensed; i++)
                {
                    if (_Instances[i].License.GetFlag(HERO_License.SoftwareLicenses.E_TintWisePosLicenseFlags.Update))
                        lIsLicensed = true;
                }

            }
            catch { lIsLicensed = false; }

            return lIsLicensed;
        }

		public bool LoadUpdateInfo()
		{
			bool lRes = false; 

			try
			{
                // A downloader is created only when none exists and Update.xml is present; the
                // result is true only if its Load succeeds.
                if (_UpdateInfo == null && File.Exists(_UpdateXmlPath + "Update" + ".xml"))
                    _UpdateInfo = new UpgradeDownloader();

                if (_UpdateInfo != null)
                {
                    _UpdateInfo.XmlPath = _UpdateXmlPath;
                    _UpdateInfo.XmlFileName = "Update" + ".xml";
                    _UpdateInfo.TempPath = _UpdateXmlPath + @"\Temp";

                    if (_UpdateInfo.Load())
                        lRes = true;
                }
			}
            catch { lRes = false; }

			return lRes;
		}

        public bool SaveUpdateInfo() 
		{
		    bool lRes = false;
            
            try
            {
                // With no downloader nothing is saved and the result stays false.
                if (_UpdateInfo == null)
                {
                    if (File.Exists(_UpdateXmlPath))
                        File.Delete(_UpdateXmlPath);
                }
                else
                {
                    _UpdateInfo.XmlPath = _UpdateXmlPath;
                    _UpdateInfo.XmlFileName = "Update" + ".xml";
                    lRes = _UpdateInfo.Save();
                }
            }
            catch { lRes = false;}
            return lRes;
		}

		public bool GetUpdateInfoFromFile( string pXmlFullFileName) 
		{
			bool lRes = false; 

			try
			{
				if (File.Exists(pXmlFullFileName))
				{
					// The file is read into a separate downloader first, so a failed load or a
					// cancelled password leaves the current update info untouched.
					UpgradeDownloader lUpdateInfo = new UpgradeDownloader();

                    lUpdateInfo.XmlFullFileName = pXmlFullFileName;
					lRes = lUpdateInfo.Load();
					if (lRes)
					{
						if  (lUpdateInfo.UserPassword != "")
						{
							DownloadUpdatePasswordRequiredEventArgs lUploadLogPasswordRequiredEventArgs = new DownloadUpdatePasswordRequiredEventArgs();
                            lUploadLogPasswordRequiredEventArgs.CheckPassword = lUpdateInfo.UserPassword;
							// The outcome of the password form is read back from Cancel on the
							// event args; cancelling makes the method return false.
							UpgradeDownloadManager.StaticShowUserPasswordForm(lUploadLogPasswordRequiredEventArgs, lUpdateInfo.SectionName);
							lRes = !lUploadLogPasswordRequiredEventArgs.Cancel;
						}
						if (lRes)
						{
							// The new info replaces the old but keeps its CurrentFileVersion, so
							// the version already recorded carries over. If no downloader existed
							// before, reading CurrentFileVersion throws and the method returns
							// false.
							FileVersion lCurrentVersion = _UpdateInfo.CurrentFileVersion;
							_UpdateInfo = lUpdateInfo;
							_UpdateInfo.CurrentFileVersion = lCurrentVersion;
                            lRes = this.SaveUpdateInfo();
						}
					}
				}
			}
			catch
			{
				lRes  = false;
			}

			return lRes;
		}

		public override bool Load()
		{
			bool lRes = false; 

		    try
		    {
        		lRes = base.Load();

                // An empty list, as after SetDefaultData, gets one instance before the
                // per-instance loading starts.
                if( _Instances.Count == 0)
				    InstancesCount = 1;

                // An instance that fails to load marks the result false, but the loop goes on with
                // the rest, skipping update, upload and log processing for that instance.
                for (int i=0; i< _Instances.Count; i++) 
					if(_Instances[i].Load())
                    {
                        // When the Update.xml at UpdateXmlPath exists, each instance is given it
                        // through GetUpdateInfoFromFile before its own update and upload info are
                        // loaded.
                        if(File.Exists(_UpdateXmlPath + "Update" + ".xml"))
                            _Instances[i].GetUpdateInfoFromFile(UpdateXmlPath + "Update" + ".xml");
					    _Instances[i].LoadUpdateInfo();
						_Instances[i].LoadUploadInfo();

                        // The pending log file is processed only when upload is enabled, its
                        // settings and uploader exist and the uploader reports work to do.
                        if (_Instances[i].UploadEnable && _Instances[i].LogUploaderSettings != null && _Instances[i].LogUploader != null && _Instances[i].LogUploader.NeedToProcess)
                        {
                            _Instances[i].LogUploader.ProcessTintWiseLogFile();
                        }
                    }
					else
						lRes = false;
			}
			catch (Exception ex)
			{
                // The exception is kept in _LastException for callers reading LastException, and
                // false is returned.
                _LastException = ex;
				lRes = false;
			}
			return lRes;
		}
		
		public override bool Save()
		{
			bool lRes = false; 

			try
			{
				lRes = base.Save();
				
                // Each instance is saved even after an earlier one fails; one failure is enough to
                // return false.
                for (int i=0; i< _Instances.Count; i++) 
					if(!_Instances[i].Save())
						lRes = false;
			}
			catch(Exception ex)
			{
                _LastException = ex;
				lRes = false;
			}
			return lRes;
		}
		
		/// <summary>
		/// These overrides add only XmlIgnore, keeping the file location and last error out of the
		/// serialized settings.
		/// </summary>
		[XmlIgnore]
		public override string XmlPath
		{
			get
			{
				return base.XmlPath;
			}
			set
			{
				base.XmlPath = value;
			}
		}

		[XmlIgnore]
		public override string XmlFileName
		{
			get
			{
				return base.XmlFileName;
			}
			set
			{
				base.XmlFileName = value;
			}
		}

		[XmlIgnore]
		public override Exception LastException
		{
			get
			{
                return base.LastException;
			}
		}

		protected override void SetDefaultData()
		{
			try 
			{
                // The instance list is emptied, so Load's empty-list check adds one instance.
                _Instances = new List<InstanceSettings>();
				_ShopName = "";
				_CompanyName = "";
				_StartUpOption = E_StartUpOption.RunAll;
				_LastInstance = 0;
                _DefaultInstance = 0;

                // Defaults start with no downloader and a path that names the UpdateData folder,
                // ending with a separator.
                _UpdateInfo = null;
                _UpdateEnable = false;
                _UpdateXmlPath = SelbeBex.Statics.GalraTo.TintWiseCurrentStandardDBPath + "\\UpdateData" + "\\";
				
                // Resolves to HERODataPath\Starter\Plugin; combining a one-element array returns
                // that element unchanged.
                _ExternalDriverPluginPath = Path.Combine(Path.Combine(new string[] { SelbeBex.Statics.GalraTo.HERODataPath + "\\" + "Starter" }), "Plugin");
                _HasInformationPage = false;
            }
			catch (Exception ex) 
            { 
                throw ex;
            }
		}

		protected override void DoCloneInfoFrom(object pClone)
		{
			try 
			{
				// A pClone that is not a StarterSettings throws on the cast, and the exception is
				// rethrown.
				StarterSettings lToClone = (StarterSettings) pClone;

				_ShopName = lToClone._ShopName;
				_CompanyName = lToClone._CompanyName;
				_StartUpOption = lToClone._StartUpOption;
				_LastInstance = lToClone._LastInstance;
                _DefaultInstance = lToClone._DefaultInstance;
                // Only the count is copied: the setter adds fresh InstanceSettings or removes
                // trailing ones, so instance contents are not taken from lToClone.
                InstancesCount = lToClone.InstancesCount;

                // The downloader object is shared with lToClone rather than copied; _UpdateXmlPath
                // is not copied.
                _UpdateInfo = lToClone._UpdateInfo;
                _UpdateSettings = lToClone._UpdateSettings;
                _UpdateEnable = lToClone._UpdateEnable;

                _ExternalDriverPluginPath = lToClone._ExternalDriverPluginPath;
                _HasInformationPage = lToClone._HasInformationPage;
			}
			catch (Exception ex) 
			{
                throw ex;
			}
		}
	}
}
