/*
 * Holds and saves the settings of one dispenser station, and drives its license check, its update
 * download data, its log upload data and a remote statistics plugin. Public properties without
 * XmlIgnore are written by the serializable base class. DispenserType, Matricola and
 * LicenseUsageType have no fields here; they forward to the license object, so they are saved
 * through this XML too. Load reads the XML, records failures in the dispenser log and then checks
 * the license. CheckStatisticsDll copies newer plugin folders into place and then calls
 * LoadStatisticsDll, which creates the uploader that GetLogUploadInfoForDll needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using HERO_License;
using HERO_License.SoftwareLicenses;
using HERO_UpgradeUtilities;
using Microsoft.Win32;
using SelbeBex;
using SelbeBex.BaseClasses;
using velveVex;
using System.Drawing;
using hUnitConverter;
using EvsaBex;
using BelvaNo;
using NIT_Licence;
using System.Net;
using System.Diagnostics;
namespace hTintwiseStarter
{
    /// <summary>
    /// There is one object per station, numbered from 0 by Instance. Parent links back to the
    /// owning StarterSettings and is not serialized.
    /// </summary>
    public class InstanceSettings : BaseSerializableClass, IUpdateSettings, ILogUploadSettings
    {
        #region Private fields...
        /// <summary>
        /// Zero-based station number. Description and the temp and log upload folder names show it
        /// plus one.
        /// </summary>
        private int _Instance;
        private int _DatabaseID;
        private string _DatabaseName = "";
        private string _InstanceDataPath = "";
        private StarterSettings _Parent;
        private int _DispenserCanisters;
        private string _StoredDescription = "";
        private Icon _CustomIcon;
        private string _CustomIconFileName = "";
        /// <summary>
        /// Set to null by SetDefaultData. LoadUpdateInfo and SaveUpdateInfo each handle null as a
        /// separate case.
        /// </summary>
        private UpgradeDownloader _UpdateInfo = new UpgradeDownloader();
        private bool _UpdateEnable;
        private UpgradeDownloadManagerSettings _UpdateSettings = new UpgradeDownloadManagerSettings();
        private bool _IsFirstLoad;
        private TintWisePosLicense _License;
        private bool _PreviousLicenseRegistered;
        /// <summary>
        /// Set by ShowDispenserInfo after its dialog closes; callers read it through RestartNeeded.
        /// </summary>
        private bool _RestartNeeded;
        /// <summary>
        /// Per-instance update file name inside XmlPath. A shared Update.xml under the standard
        /// database path takes precedence in LoadUpdateInfo and SaveUpdateInfo.
        /// </summary>
        private string _UpdateInfoXmlFileName = "Update.xml";
        private string _UploadInfoXmlFileName = "Upload.xml";
        private string _UpdateDataXmlPath = "";

        private LogTintWiseProcessing _LogUploader = new LogTintWiseProcessing();
        private LogTintWiseProcessingSettings _LogUploaderSettings = new LogTintWiseProcessingSettings();
        private bool _UploadEnable;
        private List<IGenericDriverForPOS> _AvailableDrivers = new List<IGenericDriverForPOS>();
        /// <summary>
        /// -1 means no driver is chosen. The value is matched against each driver's
        /// DevelopedDriverIndex and is not used as a list position.
        /// </summary>
        private int _SelectedDriverIndex = -1;
        private velveVex.ILog _Log;

        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

        private bool _InternetActive;

        /// <summary>
        /// Created by LoadStatisticsDll; stays null until a plugin instance is created.
        /// </summary>
        private hRemoteStatisticsUploader.IRemoteStatisticsUploader _RemoteStatisticsUploader;
        private string _StatisticsDllPath = Path.Combine(Statics.GalraTo.HERODataPath, "StatisticsData");
        /// <summary>
        /// A version of 0.0.0 means no installed statistics plugin has been found.
        /// CheckStatisticsDll uses this to choose between comparing versions and copying an update
        /// folder in directly.
        /// </summary>
        private Version _StatisticsDllVersion = new Version(0, 0, 0);
        /// <summary>
        /// CheckStatisticsDll treats each subfolder here as a candidate plugin update.
        /// </summary>
        private string _StatisticsDllUpdatePath = Path.Combine(Statics.GalraTo.TintWiseCurrentStandardDBPath, "UpdateData");
        #endregion
        /// <summary>
        /// Parameterless constructor, as XML deserialization requires. Parent and Instance must be
        /// set afterwards by the caller.
        /// </summary>
        public InstanceSettings() 
        {
            // The license object exists from construction, so DispenserType, Matricola and
            // LicenseUsageType, which forward to it, can be set during deserialization.
            _License = new TintWisePosLicense(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }, 0);
            _Log = LogManager.GetLogger("InstanceSettings");
        }

        public InstanceSettings(StarterSettings pParent, int pInstance)
        {
            _Parent = pParent;
            _Instance = pInstance;
            // The instance number is narrowed to a byte for the license, so instance 2 gives 2.
            _License = new TintWisePosLicense(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }, (byte)pInstance);
            _Log = LogManager.GetLogger("InstanceSettings");
        }

        #region Public properties
        /// <summary>
        /// Builds the dispenser log path from the driver local path. Any failure returns whatever
        /// path was built so far instead of throwing.
        /// </summary>
        [XmlIgnore()]
        public string LogFileFullPath
        {
            get
            {
                string _Path = "";
                try
                {
                    _Path = Statics.GalraTo.TintWiseARCHIDriverLocalPath;
                    // A selected driver decides whether this is Newton. The dispenser subtype
                    // decides only when no driver is selected, so a selected PCP driver with a
                    // Newton300 subtype stays on the base path.
                    var flgNewton = false;
                    if (SelectedDriver != null)
                    {
                        if ((E_TintWiseDriverID)SelectedDriver.POSDriverType == E_TintWiseDriverID.Newton)
                            flgNewton = true;
                    }
                    else if (DispenserType == E_TintWisePosSubID.Newton300 || DispenserType == E_TintWisePosSubID.Newton200)
                        flgNewton = true;
                    // Replace changes every occurrence of ARCHI, so a base path X\ARCHI\Local
                    // becomes X\Newton_Teo\Local before Log\Dispenser.log is appended.
                    if (flgNewton)
                        _Path = _Path.Replace("ARCHI", "Newton_Teo");
                    _Path = Path.Combine(_Path, @"Log\Dispenser.log");
                }
                catch (Exception)
                { }
                return _Path;
            }
        }

        [XmlIgnore]
        public bool RestartNeeded
        {
            get { return _RestartNeeded; }
            set { _RestartNeeded = value; }
        }

        [XmlIgnore]
        public bool PreviousLicenseRegistered
        {
            get { return _PreviousLicenseRegistered; }
            set { _PreviousLicenseRegistered = value; }
        }

        /// <summary>
        /// Stored in the license object rather than a field here. It is still serialized because it
        /// has no XmlIgnore.
        /// </summary>
        public E_TintWisePosSubID DispenserType
        {
            get { return _License.DispenserType; }
            set { _License.DispenserType = value; }
        }
        public int Instance
        {
            get { return _Instance; }
            set { _Instance = value; }
        }
        public E_TintWiseLicenseUsageType LicenseUsageType
        {
            get { return _License.LicenseUsageType; }
            set { _License.LicenseUsageType = value; }
        }

        /// <summary>
        /// Always reports Unknown and discards any assignment.
        /// </summary>
        [XmlIgnore]
        public E_TintWiseDispenserFamily DispenserFamily
        {
            get { return E_TintWiseDispenserFamily.Unknown; }
            set { }
        }

        /// <summary>
        /// Dispenser serial number held in the license. Zero means not yet entered, which
        /// HasAllInformation and WriteEMachineOnIni rely on.
        /// </summary>
        public int Matricola
        {
            get { return _License.Matricola; }
            set { _License.Matricola = value; }
        }

        public string DatabaseName
        {
            get { return _DatabaseName; }
            set { _DatabaseName = value; }

        }

        public int DatabaseID
        {
            get { return _DatabaseID; }
            set { _DatabaseID = value; }
        }

        public string InstanceDataPath
        {
            get { return _InstanceDataPath; }
            set { _InstanceDataPath = value; }
        }

        [XmlIgnore]
        public StarterSettings Parent
        {
            get { return _Parent; }
            set { _Parent = value; }
        }
        public int DispenserCanisters
        {
            get { return _DispenserCanisters; }
            set { _DispenserCanisters = value; }
        }

        public string StoredDescription
        {
            get { return _StoredDescription; }
            set { _StoredDescription = value; }
        }

        /// <summary>
        /// Falls back to a generated name when no description is stored: instance 0 gives TintWise
        /// and instance 2 gives TintWise_3. Assigning an empty string restores the generated name.
        /// </summary>
        [XmlIgnore]
        public string Description
        {
            get
            {
                string _Desc = "";
                if (_StoredDescription != "")
                    _Desc = _StoredDescription;
                else
                {
                    _Desc = "TintWise";
                    if (_Instance != 0)
                        _Desc += "_" + (_Instance + 1).ToString();
                }
                return _Desc;
            }
            set { _StoredDescription = value; }
        }

        [XmlIgnore]
        public Icon CustomIcon
        {
            get { return _CustomIcon; }
            set { _CustomIcon = value; }
        }

        public string CustomIconFileName
        {
            get { return _CustomIconFileName; }
            set { _CustomIconFileName = value; }
        }

        [XmlIgnore()]
        public UpgradeDownloader UpdateInfo
        {
            get { return _UpdateInfo; }
            set { _UpdateInfo = value; }
        }

        public bool UpdateEnable
        {
            get { return _UpdateEnable; }
            set { _UpdateEnable = value; }
        }

        public UpgradeDownloadManagerSettings UpdateSettings
        {
            get { return _UpdateSettings; }
            set { _UpdateSettings = value; }
        }

        public bool IsFirstLoad
        {
            get { return _IsFirstLoad; }
            set { _IsFirstLoad = value; }
        }

        [XmlIgnore]
        public TintWisePosLicense License
        {
            get { return _License; }
        }

        [XmlIgnore]
        public string UpdateInfoXmlFileName
        {
            get { return _UpdateInfoXmlFileName; }
            set { _UpdateInfoXmlFileName = value; }
        }

        [XmlIgnore]
        public string UploadInfoXmlFileName
        {
            get { return _UploadInfoXmlFileName; }
            set { _UploadInfoXmlFileName = value; }
        }

        /// <summary>
        /// True only when the update command line is exactly /SILENT, ignoring case. Setting false
        /// clears the whole command line, not just that switch.
        /// </summary>
        [XmlIgnore()]
        public bool SilentUpdate
        {
            get
            {
                try
                {
                    return _UpdateSettings.UpdateCommandLine.Equals("/SILENT", StringComparison.OrdinalIgnoreCase);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            set
            {
                try
                {
                    if (value)
                        _UpdateSettings.UpdateCommandLine = "/SILENT";
                    else
                        _UpdateSettings.UpdateCommandLine = "";
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        [XmlIgnore()]
        public LogTintWiseProcessing LogUploader
        {
            get { return _LogUploader; }
            set { _LogUploader = value; }
        }

        public bool UploadEnable
        {
            get { return _UploadEnable; }
            set { _UploadEnable = value; }
        }


        public LogTintWiseProcessingSettings LogUploaderSettings
        {
            get { return _LogUploaderSettings; }
            set { _LogUploaderSettings = value; }
        }

        public string UpdateDataXmlPath
        {
            get { return _UpdateDataXmlPath; }
            set { _UpdateDataXmlPath = Statics.GalraTo.TintWiseCurrentStandardDBPath + @"\UpdateData\"; }
        }

        [XmlIgnore]
        public List<IGenericDriverForPOS> AvailableDrivers
        {
            get { return _AvailableDrivers; }
            set
            {
                if (_AvailableDrivers != value)
                    _AvailableDrivers = value;             
            }
        }

        /// <summary>
        /// Searches on every read for the driver whose DevelopedDriverIndex equals
        /// SelectedDriverIndex. Returns null when the index is -1, the list is null or no driver
        /// matches.
        /// </summary>
        [XmlIgnore]
        public IGenericDriverForPOS SelectedDriver
        {
            get
            {
                IGenericDriverForPOS _Selected = null;
                if(_AvailableDrivers != null)
                    _Selected = _AvailableDrivers.FirstOrDefault(item => item.DevelopedDriverIndex.Equals(_SelectedDriverIndex));
                
                return _Selected;
            }
        }

        /// <summary>
        /// Serialized, so the chosen driver is restored by index. The driver list itself is
        /// supplied at runtime and is not serialized.
        /// </summary>
        public int SelectedDriverIndex
        {
            get { return _SelectedDriverIndex; }
            set
            {
                if (_SelectedDriverIndex != value)
                    _SelectedDriverIndex = value;                
            }
        }

        /// <summary>
        /// Set by CheckNet and not serialized.
        /// </summary>
        [XmlIgnore]
        public bool InternetActive
        {
            get { return _InternetActive; }
            set
            {
                if (_InternetActive != value)
                    _InternetActive = value;
            }
        }

        [XmlIgnore]
        public hRemoteStatisticsUploader.IRemoteStatisticsUploader RemoteStatisticsUploader
        {
            get { return _RemoteStatisticsUploader;}
            set
            {
                if (_RemoteStatisticsUploader != value)
                    _RemoteStatisticsUploader = value;
            }
        }

        /// <summary>
        /// Serialized with the other settings. CheckStatisticsDll stores a file version here and
        /// LoadStatisticsDll an assembly version, so the value depends on which of them ran last.
        /// </summary>
        public Version StatisticsDllVersion
        {
            get { return _StatisticsDllVersion; }
            set
            {
                if (_StatisticsDllVersion != value)
                    _StatisticsDllVersion = value;                
            }
        }

        public string StatisticsDllPath
        {
            get { return _StatisticsDllPath; }
            set
            {
                if (_StatisticsDllPath != value)
                    _StatisticsDllPath = value;                
            }
        }

        public string StatisticsDllUpdatePath
        {
            get { return _StatisticsDllUpdatePath; }
            set 
            {
                if (_StatisticsDllUpdatePath != value)
                    _StatisticsDllUpdatePath = value;
            }
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Appends one registration-family row to the log at LogFileFullPath, creating its folder
        /// if needed. Returns false on any failure instead of throwing.
        /// </summary>
        public bool LogRegistrationEventOnDriverLog(string pSource, string pType, string pAdditions)
        {
            bool retValue = false;
            try
            {
                LogRowRegistrationFamily _LogRow = new LogRowRegistrationFamily();
                _LogRow.Family = E_TWLogFamily.Registration;
                _LogRow.DataSource = pSource;
                _LogRow.DataType = pType;
                _LogRow.DataAdditions = pAdditions;
                _LogRow.Date = DateTime.Now;              
                // The row text is read only after CalculateLogRow runs, once every field of the
                // row has been set.
                _LogRow.CalculateLogRow();
                System.IO.FileInfo _FileInfo = new FileInfo(LogFileFullPath);
                if (!Directory.Exists(_FileInfo.DirectoryName))
                    Directory.CreateDirectory(_FileInfo.DirectoryName);
                // Opened with append set to true, so earlier rows in the log are kept.
                StreamWriter _SW = new StreamWriter(_FileInfo.FullName, true);
                _SW.WriteLine(_LogRow.OnFileRow);
                _SW.Close();
                retValue = true;
            }
            catch { retValue = false; }
            return retValue;
        }

        /// <summary>
        /// Same as the overload below with no driver object, so the external-driver speed push is
        /// skipped.
        /// </summary>
        public bool WriteEMachineOnIni()
        {
            return WriteEMachineOnIni(null);
        }

        /// <summary>
        /// Writes the machine type and Eureka flag into shared static settings and two speed values
        /// into the driver INI file. Returns true only when a driver is selected; the INI writes do
        /// not affect the result.
        /// </summary>
        public bool WriteEMachineOnIni(CyleLia pTwDrv)
        {
            bool _RetValue = false;
            try
            {
                if (SelectedDriver != null)
                {
                    Statics.GalraTo.TintWiseINIMachineType = (int)SelectedDriver.POSDriverType;
                    // Only the PCP case changes more than the machine type. The other listed
                    // drivers keep the POSDriverType value written above.
                    switch ((E_TintWiseDriverID)SelectedDriver.POSDriverType)
                    {
                        case E_TintWiseDriverID.PCP:
                            {
                                // For a PCP driver, the subtypes listed here clear the Eureka
                                // flag. Every other subtype sets the flag and replaces the machine
                                // type with TintWiseMT3.
                                if (DispenserType == E_TintWisePosSubID.PCP320 || DispenserType == E_TintWisePosSubID.Newton20X || DispenserType == E_TintWisePosSubID.PCP200 || DispenserType == E_TintWisePosSubID.PCP30x || DispenserType == E_TintWisePosSubID.PCP31x || DispenserType == E_TintWisePosSubID.PCP40x || DispenserType == E_TintWisePosSubID.PCP41x || DispenserType == E_TintWisePosSubID.ANGEL)
                                    Statics.GalraTo.TintWiseINIIsEureka = false;
                                else
                                {
                                    Statics.GalraTo.TintWiseINIIsEureka = true;
                                    Statics.GalraTo.TintWiseINIMachineType = (int)HE_MachineType.TintWiseMT3;
                                }
                                break;
                            }
                        case E_TintWiseDriverID.Manual:
                            {
                                break;
                            }
                        case E_TintWiseDriverID.Newton:
                            {
                                break;
                            }
                        case E_TintWiseDriverID.External:
                            {
                                break;
                            }
                    }
                    _RetValue = true;
                }

                // Speeds are written when a serial number exists, or for any non-Newton driver
                // even without one.
                if (HasAllInformation() || (E_TintWiseDriverID)SelectedDriver.POSDriverType != E_TintWiseDriverID.Newton)
                {
                    double _fltMdsp = 0;
                    double _fltMcsp = 0;
                    bool _bSetValue = false;

                    // The checks below run in order, and later matches overwrite earlier values,
                    // so their order decides the result. The shared Eureka flag is read here, so
                    // for a non-PCP driver it keeps whatever value it last held.
                    if (Statics.GalraTo.TintWiseINIIsEureka || DispenserType == E_TintWisePosSubID.Eureka600 || DispenserType == E_TintWisePosSubID.Eureka600SS || DispenserType == E_TintWisePosSubID.EurekaH || DispenserType == E_TintWisePosSubID.EurekaV || DispenserType == E_TintWisePosSubID.Eureka300 || DispenserType == E_TintWisePosSubID.Eureka500 || DispenserType == E_TintWisePosSubID.Eureka300SS || DispenserType == E_TintWisePosSubID.SmartEureka500 || DispenserType == E_TintWisePosSubID.SmartEureka300)
                    {
                        _bSetValue = true;
                        _fltMdsp = 60.0;
                        _fltMcsp = 95.0;
                    }
                    if (DispenserType == E_TintWisePosSubID.PCP320 || DispenserType == E_TintWisePosSubID.Newton20X ||
                        DispenserType == E_TintWisePosSubID.PCP200 || DispenserType == E_TintWisePosSubID.ANGEL)
                    {
                        // For these subtypes the serial number decides. PCP320 with serial 17000
                        // gets 45 and 50. With serial 16948 it gets 50 and 70, because the test is
                        // strictly greater. Newton20X always gets 45 and 50.
                        if (DispenserType.Equals(E_TintWisePosSubID.Newton20X) || Matricola > 16948)
                        {
                            _bSetValue = true;
                            _fltMdsp = 45.0;
                            _fltMcsp = 50.0;
                        }
                        else
                        {
                            _bSetValue = true;
                            _fltMdsp = 50.0;
                            _fltMcsp = 70.0;
                        }
                    }
                    if (DispenserType.Equals(E_TintWisePosSubID.PCP30x) || DispenserType.Equals(E_TintWisePosSubID.PCP31x) || DispenserType.Equals(E_TintWisePosSubID.PCP40x) || DispenserType.Equals(E_TintWisePosSubID.PCP41x))
                    {
                        _bSetValue = true;
                        _fltMdsp = 50;
                        _fltMcsp = 70;
                    }
                    if (DispenserType == E_TintWisePosSubID.PCP50x)
                    {
                        _bSetValue = true;
                        _fltMcsp = 100;
                        _fltMdsp = 60;
                    }
                    // Universal usage comes last, so it overrides any subtype values with 60 and
                    // 95 and also forces the Eureka flag on.
                    if (LicenseUsageType == E_TintWiseLicenseUsageType.Universal)
                    {
                        _bSetValue = true;
                        Statics.GalraTo.TintWiseINIIsEureka = true;
                        _fltMdsp = 60;
                        _fltMcsp = 95;
                    }
                    // If no rule matched, the INI is left unchanged. Values are written with the
                    // current culture's ToString, so 60.0 is written as 60.
                    if (_bSetValue)
                    {
                        Statics.INIFile.WriteINIValue(Statics.GalraTo.TintWiseARCHIDriverINIConfigurationPath, "Parameters", "MDSP", _fltMdsp.ToString());
                        Statics.INIFile.WriteINIValue(Statics.GalraTo.TintWiseARCHIDriverINIConfigurationPath, "Parameters", "MCSP", _fltMcsp.ToString());
                    }
                    // For an external driver the same speeds also go to the driver object. If no
                    // rule matched, both values passed are 0.
                    if (SelectedDriver != null && (E_TintWiseDriverID)SelectedDriver.POSDriverType == E_TintWiseDriverID.External && pTwDrv != null && !pTwDrv.IsInternal)
                    {
                        pTwDrv.SetDispenserMaximumSpeeds(_fltMdsp, _fltMcsp);
                    }
                }
            }
            catch
            { _RetValue = false; }
            return _RetValue;

        }

        /// <summary>
        /// Treats the instance as complete once a nonzero serial number is set; no other field is
        /// checked.
        /// </summary>
        public bool HasAllInformation()
        {
            try
            {
                return (Matricola != 0);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reloads the icon from CustomIconFileName relative to XmlPath. An empty name or a missing
        /// file leaves the current icon unchanged.
        /// </summary>
        public bool RefreshIcon()
        {
            bool _RetValue = false;
            try
            {
                if (_CustomIconFileName != "")
                {
                    string _FullPath = Path.Combine(XmlPath, _CustomIconFileName);
                    if (File.Exists(_FullPath))
                    {
                        _CustomIcon = null;
                        _CustomIcon = new Icon(_FullPath);
                    }
                }
            }
            catch
            { _RetValue = false; }
            return _RetValue;
        }

        /// <summary>
        /// Shows the dispenser dialog with restart detection enabled.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowDispenserInfo(System.Windows.Forms.Form pOwnerParent)
        {
            return ShowDispenserInfo(false, pOwnerParent);
        }

        /// <summary>
        /// Snapshots the usage type, NewPos flag, driver index and subtype, shows the modal dialog,
        /// then compares old and new values to set RestartNeeded. The comparison runs whichever
        /// button closed the dialog.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowDispenserInfo(bool pIsRestartDisabled, System.Windows.Forms.Form pOwnerParent)
        {
            try
            {
                E_TintWiseLicenseUsageType _BkLicenseUsageType = License.LicenseUsageType;
                bool _BkNewPos = License.GetFlag(E_TintWisePosLicenseFlags.NewPos);
                System.Windows.Forms.DialogResult _DlgResult = System.Windows.Forms.DialogResult.Cancel;
                int _SelectedDriverIndex = this.SelectedDriverIndex;
                E_TintWisePosSubID _BkSubID = License.DispenserType;
                // The dialog receives this instance, so its edits are already applied when it
                // closes; that is why the old values are copied first.
                frmDispenserInfo _Frm = new frmDispenserInfo(this);
                _DlgResult = _Frm.ShowDialog();
                _Frm.Dispose();

                // Reset first so a flag from an earlier call never carries over. With
                // pIsRestartDisabled true it stays false.
                _RestartNeeded = false;
                if (!pIsRestartDisabled)
                {
                    // Moving into or out of single-dispenser usage needs a restart. A change
                    // between two other usage types does not.
                    if (_BkLicenseUsageType == E_TintWiseLicenseUsageType.SingleDispenser && License.LicenseUsageType != E_TintWiseLicenseUsageType.SingleDispenser)
                        _RestartNeeded = true;
                    if (!_RestartNeeded)
                    {
                        if (_BkLicenseUsageType != E_TintWiseLicenseUsageType.SingleDispenser && License.LicenseUsageType == E_TintWiseLicenseUsageType.SingleDispenser)
                            _RestartNeeded = true;
                        if (!_RestartNeeded)
                        {
                            if (_BkNewPos != License.GetFlag(E_TintWisePosLicenseFlags.NewPos))
                                _RestartNeeded = true;
                            if (!_RestartNeeded)
                            {
                                if (_SelectedDriverIndex != this.SelectedDriverIndex)
                                    _RestartNeeded = true;
                                if (!_RestartNeeded)
                                {
                                    try
                                    {
                                        // A subtype change needs a restart only with a
                                        // non-internal driver, and only when the old subtype
                                        // leaves its name-prefix group. A name starting with A2
                                        // changed to one starting with A4 restarts, while A4 to A5
                                        // stays in one group and does not. An old subtype in no
                                        // group never restarts here.
                                        if (License != null && _BkSubID != License.DispenserType)
                                        {
                                            if (SelectedDriver != null && !SelectedDriver.IsInternal)
                                            {
                                                string _BkSubIDStr = _BkSubID.ToString();
                                                string _NewSubIDStr = License.DispenserType.ToString();
                                                bool _BkIsPCP30X = _BkSubIDStr.StartsWith("AS") || _BkSubIDStr.StartsWith("A1");
                                                bool _BkIsPCP40X = _BkSubIDStr.StartsWith("A2");
                                                bool _BkIsPCP50X = _BkSubIDStr.StartsWith("A4") || _BkSubIDStr.StartsWith("A5") || _BkSubIDStr.StartsWith("A7") || _BkSubIDStr.StartsWith("A9");
                                                bool _NewIsPCP30X = _NewSubIDStr.StartsWith("AS") || _NewSubIDStr.StartsWith("A1");
                                                bool _NewIsPCP40X = _NewSubIDStr.StartsWith("A2");
                                                bool _NewIsPCP50X = _NewSubIDStr.StartsWith("A4") || _NewSubIDStr.StartsWith("A5") || _NewSubIDStr.StartsWith("A7") || _NewSubIDStr.StartsWith("A9");
                                                if ((_BkIsPCP30X && !_NewIsPCP30X) || (_BkIsPCP40X && !_NewIsPCP40X) || (_BkIsPCP50X && !_NewIsPCP50X))
                                                    _RestartNeeded = true;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Errors in this last check are only logged, so the dialog
                                        // result is still returned.
                                        _Log.Error("Runtime error", ex);
                                    }
                                }
                            }
                        }
                    }
                }

                return _DlgResult;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Chooses where update data comes from: a shared Update.xml under the standard database
        /// UpdateData folder wins over the per-instance file in XmlPath. Returns the loader's
        /// result, or false when nothing was loaded.
        /// </summary>
        public bool LoadUpdateInfo()
        {
            bool _RetValue = false;
            try
            {
                // After SetDefaultData the loader is null. A new loader is created only if the
                // per-instance file exists, and it is not loaded in this call, so the result stays
                // false and only a second call loads it.
                if (_UpdateInfo == null)
                {
                    if (File.Exists(Path.Combine(XmlPath, UpdateInfoXmlFileName)))
                        _UpdateInfo = new UpgradeDownloader();

                }
                else if (_UpdateInfo != null && File.Exists(@Statics.GalraTo.TintWiseCurrentStandardDBPath + @"\UpdateData\" + "Update.xml"))
                {
                    _UpdateInfo.XmlPath = Statics.GalraTo.TintWiseCurrentStandardDBPath + @"\UpdateData\";
                    _UpdateInfo.XmlFileName = "Update.xml";
                    // Each instance gets its own temp folder named from its number plus one, so
                    // instance 0 uses XmlPath\Temp1.
                    _UpdateInfo.TempPath = XmlPath + @"\Temp" + (_Instance + 1).ToString();
                    _RetValue = _UpdateInfo.Load();
                }
                else if (_UpdateInfo != null)
                {
                    _UpdateInfo.XmlPath = XmlPath;
                    _UpdateInfo.XmlFileName = UpdateInfoXmlFileName;
                    _UpdateInfo.TempPath = XmlPath + @"\Temp" + (_Instance + 1).ToString();
                    _RetValue = _UpdateInfo.Load();
                }
            }
            catch
            { _RetValue = false; }
            return _RetValue;
        }

        /// <summary>
        /// Uses the same choice of location as LoadUpdateInfo. With no loader, the per-instance
        /// file is deleted so it is not read back later.
        /// </summary>
        public bool SaveUpdateInfo()
        {
            bool _RetValue = false;
            try
            {
                if (_UpdateInfo == null)
                {
                    if (File.Exists(Path.Combine(XmlPath, UpdateInfoXmlFileName)))
                        File.Delete(Path.Combine(XmlPath, UpdateInfoXmlFileName));
                }
                else if (_UpdateInfo != null && File.Exists(@Statics.GalraTo.TintWiseCurrentStandardDBPath + @"\UpdateData\" + "Update.xml"))
                {
                    // Replace applies only to the folder literal, so the target is the same
                    // UpdateData folder that LoadUpdateInfo reads.
                    _UpdateInfo.XmlPath = Statics.GalraTo.TintWiseCurrentStandardDBPath + @"\UpdateData\".Replace("Update.xml", "");
                    _UpdateInfo.XmlFileName = "Update.xml";
                    _RetValue = _UpdateInfo.Save();
                }
                else if (_UpdateInfo != null)
                {
                    _UpdateInfo.XmlPath = XmlPath;
                    _UpdateInfo.XmlFileName = UpdateInfoXmlFileName;
                    _RetValue = _UpdateInfo.Save();
                }
            }
            catch
            { _RetValue = false; }
            return _RetValue;
        }

        /// <summary>
        /// Rebuilds the log uploader from the stored upload settings. Without settings data the
        /// uploader stays null and the method returns false.
        /// </summary>
        public bool LoadUploadInfo()
        {
            bool _RetValue = false;
            try
            {
                _LogUploader = null;
                if (_LogUploaderSettings != null && _LogUploaderSettings.HasData)
                {
                    // Each instance gets its own working folder, so instance 1 uses
                    // XmlPath\LogUpload2.
                    _LogUploader = new LogTintWiseProcessing(XmlPath + "\\LogUpload" + (_Instance + 1).ToString());
                    _LogUploader.XmlFileName = UploadInfoXmlFileName;
                    _LogUploader.XmlPath = XmlPath;
                    _LogUploader.Load();
                    // Settings are assigned after Load, so the settings held by this instance
                    // replace any Settings value Load left.
                    _LogUploader.Settings = _LogUploaderSettings;
                    _RetValue = true;
                }
            }
            catch
            { _RetValue = false; }
            return _RetValue;
        }
        
        /// <summary>
        /// Saves the uploader built by LoadUploadInfo. If that left it null, the exception is
        /// caught and false is returned.
        /// </summary>
        public bool SaveUploadInfo()
        {
            bool _RetValue = false;
            try
            {
                _RetValue = _LogUploader.Save();
            }
            catch
            { _RetValue = false; }
            return _RetValue;
        }

        /// <summary>
        /// Imports update download data from an external XML file. The file is adopted only when it
        /// loads and its section name differs from HERO_TintWise_POS, ignoring case. A non-empty
        /// user password is asked for first, and cancelling returns false.
        /// </summary>
        public bool GetUpdateInfoFromFile(string pXmlFullFileName)
        {
            bool _RetValue = false;
            try
            {
                if (System.IO.File.Exists(pXmlFullFileName))
                {
                    UpgradeDownloader _Tmp = new UpgradeDownloader();
                    _Tmp.XmlFullFileName = pXmlFullFileName;
                    _RetValue = _Tmp.Load();
                    if (_RetValue && !_Tmp.SectionName.Equals("HERO_TintWise_POS", StringComparison.OrdinalIgnoreCase))
                    {
                        if (_Tmp.UserPassword != "")
                        {
                            DownloadUpdatePasswordRequiredEventArgs _Pwd = new DownloadUpdatePasswordRequiredEventArgs();
                            _Pwd.CheckPassword = _Tmp.UserPassword;
                            UpgradeDownloadManager.StaticShowUserPasswordForm(_Pwd, _Tmp.SectionName);
                            _RetValue = !_Pwd.Cancel;
                        }
                        if (_RetValue)
                        {
                            // The current file version is carried over from the old data, so
                            // importing new download settings keeps the recorded version. The
                            // result then comes from SaveUpdateInfo.
                            Statics.FileVersion _BkCurrentFileVersion = _UpdateInfo.CurrentFileVersion;
                            _UpdateInfo = _Tmp;
                            _UpdateInfo.CurrentFileVersion = _BkCurrentFileVersion;
                            _RetValue = SaveUpdateInfo();
                        }
                    }

                }
            }
            catch
            {
                _RetValue = false;
            }
            return _RetValue;
        }

        /// <summary>
        /// Imports log upload settings from an XML file that must load and contain data. On success
        /// the uploader is rebuilt by LoadUploadInfo.
        /// </summary>
        public bool GetLogUploadInfoFromFile(string pXmlFullFileName)
        {
            bool _RetValue = false;
            try
            {
                if (System.IO.File.Exists(pXmlFullFileName))
                {
                    LogTintWiseProcessingSettings _Tmp = new LogTintWiseProcessingSettings();
                    _Tmp.XmlFullFileName = pXmlFullFileName;
                    if (_Tmp.Load() && _Tmp.HasData)
                    {
                        _RetValue = true;
                        if (_Tmp.Customer != null && _Tmp.Customer.DispenserSerialNumber != "")
                        {
                            // The serial is compared as text with the license serial, so 1234
                            // matches "1234" but not "01234". A mismatch in serial or subtype asks
                            // the user, and No aborts the import.
                            if (_Tmp.Customer.DispenserSerialNumber != _License.Matricola.ToString() || _Tmp.Customer.DispenserType != _License.DispenserType)
                                _RetValue = (MessageBox.Show(Program._Translater.GetString("The dispenser information are not compatible, import the file anyway?"), Program._Translater.GetString("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes);
                        }
                        if (_RetValue)
                        {
                            _LogUploaderSettings = _Tmp;
                            this.LoadUploadInfo();
                        }
                    }
                }
            }
            catch
            {
                _RetValue = false;
            }
            return _RetValue;
        }

        /// <summary>
        /// Asks NIT_ModLicence whether this computer is registered. If not, it imports the
        /// remaining trial days from the registry into the license, but only once per user. Errors
        /// at any step are swallowed, leaving PreviousLicenseRegistered false if the lookup itself
        /// failed.
        /// </summary>
        public void CheckForPreviousRegistration()
        {
            try
            {
                _PreviousLicenseRegistered = false;

                #region Prepare NITLic preregistration object
                // Check if this computer is already registered with the old version
                NIT_ModLicence _Lic = new NIT_ModLicence();
                string _PreReg = "NIT\r\nDP\r\nNCDF";
                _Lic.Attiva(ref _PreReg);
                _PreviousLicenseRegistered = _Lic.Registrato(@"DA", @"0");
                if (!_PreviousLicenseRegistered)
                {
                    try
                    {
                        // An empty or missing CheckUpdate value means the import has not run yet.
                        // The value is set to yes before the trial value is read, so even a failed
                        // parse below is not retried on a later call.
                        string _Tmp = (string)Registry.GetValue(Registry.CurrentUser + @"\Software\VB and VBA Program Settings\ArchiSettings\NI-Tech", "CheckUpdate", "");
                        if (_Tmp == null || _Tmp == "")
                        {
                            // Once is enough to check if register the old preregistration
                            Registry.SetValue(Registry.CurrentUser + @"\Software\VB and VBA Program Settings\ArchiSettings\NI-Tech", "CheckUpdate", "yes");
                            string _Trial = (string)Registry.GetValue(Registry.CurrentUser + @"\Software\VB and VBA Program Settings\ArchiSettings\NI-Tech", "g", "");
                            if (_Trial != "")
                            {
                                _Trial = _Lic.DeCriptaStringa(_Trial);
                                int _TrialDaysLeft = Int32.Parse(_Trial);
                                // The lower of the license's remaining days and the imported value
                                // wins, so 20 days left and 12 imported gives 12. The license is
                                // then reset and checked again on that value.
                                License.FirstTimeTrialDays = Math.Min(License.TrialDaysLeft, _TrialDaysLeft);
                                License.ResetLicense();
                                License.CheckLicense();
                            }
                        }
                    }
                    catch
                    { }
                }
                #endregion
            }
            catch
            { }
        }

        /// <summary>
        /// Fills the store number and shop name of the statistics uploader from a Store.Ini at a
        /// fixed path under C:\HERO_SW. The uploader must already exist from LoadStatisticsDll;
        /// otherwise the error is logged and false is returned.
        /// </summary>
        public bool GetLogUploadInfoForDll()
        {
            bool retValue = false;
            try
            {
                string _ServerMapIniFile = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(@"C:\", "HERO_SW"), "Data"), "Driver"), "ARCHI"), "Local"), @"Store.Ini");
                // Because of the short-circuit &&, LoadXmlSettings is called only when the INI
                // file exists.
                if (File.Exists(_ServerMapIniFile) && _RemoteStatisticsUploader.LoadXmlSettings(""))
                {
                    _RemoteStatisticsUploader.StoreNumber = SelbeBex.Statics.INIFile.ReadINIValue(_ServerMapIniFile, @"Information", @"StoreNumber", null);
                    _RemoteStatisticsUploader.ShopName = SelbeBex.Statics.INIFile.ReadINIValue(_ServerMapIniFile, "Information", "StoreName", "");
                    retValue = true;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
            return retValue;
        }

        /// <summary>
        /// Keeps the installed statistics plugin current, then loads it. First it records the file
        /// version of the installed plugin. Then it scans each update subfolder and copies its
        /// files into the plugin path when its plugin is newer, or when no plugin is installed and
        /// none is loaded.
        /// </summary>
        public bool CheckStatisticsDll()
        {
            bool retValue = false;
            try
            {
                List<SelbeBex.Statics.PluginServices.AvailablePlugin> _Plugins = null;
                if (Directory.Exists(StatisticsDllPath) && StatisticsDllPath != "" && Directory.Exists(StatisticsDllPath))
                {
                    string _ParentName = ""; 
                    DirectoryInfo _Local = new DirectoryInfo(StatisticsDllPath);

                    _ParentName = _Local.Name;
                    // If the folder cannot be listed, the null result makes Count throw, and the
                    // method returns false through the catch. With several plugins, the last one's
                    // version is kept.
                    _Plugins = FindPluginsNoFileBlock(StatisticsDllPath, "IRemoteStatisticsUploader");
                    if (_Plugins.Count > 0)
                    {
                        foreach(var actPlugin in _Plugins)
                        {
                            _StatisticsDllVersion = new Version(FileVersionInfo.GetVersionInfo(actPlugin.assemblyPath).FileVersion);
                        }
                    }
                }
                if (StatisticsDllUpdatePath != "" && Directory.Exists(StatisticsDllUpdatePath))
                {
                    Version _LocalVersion = null;
                    bool _UpdateActionNeeded = false;
                    List<SelbeBex.Statics.PluginServices.AvailablePlugin> _UpdatePlugins = null;
                    DirectoryInfo _UpdateFolder = null;
                    string _ParentName = "";
                    
                    _ParentName = new DirectoryInfo(StatisticsDllUpdatePath).Name;
                    // Only immediate subfolders are scanned; DLLs placed directly in the update
                    // path are not considered.
                    foreach (var actPath in Directory.GetDirectories(StatisticsDllUpdatePath))
                    {
                        _UpdateFolder = new DirectoryInfo(actPath);
                        string _XmlPath = Path.Combine(_ParentName, _UpdateFolder.Name);
                        _UpdatePlugins = FindPluginsNoFileBlock(_UpdateFolder.FullName, "IRemoteStatisticsUploader");
                        if (_UpdatePlugins.Count > 0)
                        {
                            foreach (var actPlugin in _UpdatePlugins)
                            {
                                // Classes whose full name contains hRemote are skipped, so only
                                // other implementations of the interface lead to copying.
                                if (actPlugin.className.Contains("hRemote"))
                                    continue;
                                // The stored version is not updated after a copy, so every
                                // subfolder newer than the installed plugin is copied in
                                // enumeration order. With 1.2.0 installed and subfolders holding
                                // 1.3.0 and 1.1.0, only the first is copied.
                                if (_StatisticsDllVersion != new Version(0,0,0))
                                {
                                    Version _NewVersion = new Version(FileVersionInfo.GetVersionInfo(Path.Combine(_UpdateFolder.FullName, actPlugin.PluginFileName)).FileVersion);
                                    _LocalVersion = StatisticsDllVersion;
                                    if (_NewVersion > _LocalVersion)
                                    {
                                        _UpdateActionNeeded = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    // With no installed version and no loaded uploader, the folder
                                    // is copied straight in without a version check. Each matching
                                    // plugin class repeats the copy over the same files.
                                    if (RemoteStatisticsUploader == null)
                                    {
                                        Directory.CreateDirectory(StatisticsDllPath);
                                        foreach (var file in Directory.GetFiles(_UpdateFolder.FullName))
                                        {
                                            System.IO.File.Copy(file, Path.Combine(StatisticsDllPath, new System.IO.FileInfo(file).Name), true);
                                        }
                                    }
                                }
                            }
                        }
                        // This flag is reset after each copy, so only subfolders holding a newer
                        // version are copied.
                        if (_UpdateActionNeeded)
                        {
                            _UpdateActionNeeded = false;
                            _UpdatePlugins = null;
                            foreach (var file in Directory.GetFiles(_UpdateFolder.FullName))
                            {
                                System.IO.File.Copy(file, Path.Combine(StatisticsDllPath, new System.IO.FileInfo(file).Name), true);
                            }
                        }
                    }
                }
                // Reached only if the steps above did not throw; its result becomes the method's
                // result.
                retValue = LoadStatisticsDll();

            }
            catch (Exception ex)
            {
                retValue = false;
                _Log.Error("Runtime error", ex);
            }
            return retValue;
        }

        /// <summary>
        /// Creates an instance of each plugin class found in the plugin path. The last one that
        /// succeeds becomes RemoteStatisticsUploader and sets the stored version to its assembly
        /// version, which can differ from the file version CheckStatisticsDll compares.
        /// </summary>
        public bool LoadStatisticsDll()
        {
            bool retValue = false;
            try
            {
                List<SelbeBex.Statics.PluginServices.AvailablePlugin> _Plugins = null;
                if (StatisticsDllPath != "" && Directory.Exists(StatisticsDllPath))
                {
                    string _ParentName = ""; ;
                    DirectoryInfo _Local = new DirectoryInfo(StatisticsDllPath);
                    _ParentName = _Local.Name;
                    AppDomain.CurrentDomain.SetupInformation.PrivateBinPath = StatisticsDllPath;
                    _Plugins = FindPluginsNoFileBlock(StatisticsDllPath, "IRemoteStatisticsUploader"); 
                    if (_Plugins.Count > 0)
                    {
                        foreach (var actPlugin in _Plugins)
                        {
                            var _InnerPath = new FileInfo(actPlugin.assemblyPath);
                            // A null from createInstance skips that class and leaves any earlier
                            // uploader in place.
                            object _ObjReturned = SelbeBex.Statics.PluginServices.createInstance(actPlugin);
                            if (_ObjReturned != null)
                            {
                                System.Reflection.AssemblyName _Asn = System.Reflection.AssemblyName.GetAssemblyName(actPlugin.assemblyPath);
                                _StatisticsDllVersion = _Asn.Version;
                                RemoteStatisticsUploader = (hRemoteStatisticsUploader.IRemoteStatisticsUploader)_ObjReturned;
                                retValue = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
            return retValue;
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Logs a missing file before loading. After a failed load it logs the exception and keeps
        /// a copy of the failed XML. The license check runs whatever the load result, and the
        /// method returns only the base load result.
        /// </summary>
        public override bool Load()
        {
            bool retValue = false;
            try
            {
                //Log my file attempting to load
                if (!File.Exists(this.XmlFullFileName))
                    this.LogRegistrationEventOnDriverLog("InstanceSettings", "Load", "FileMissing: " + this.XmlFullFileName);

                retValue = base.Load();

                //Log my file attempting to load
                if (retValue == false)
                {
                    string _InformationLog = "-No Exception-";
                    // Line breaks are replaced with | so the whole exception stays on one log row.
                    if (this.LastException != null) _InformationLog = this.LastException.ToString().Replace("\r\n", "|");
                    this.LogRegistrationEventOnDriverLog("InstanceSettings", "LoadFailed", _InformationLog);
                    //Copy Failed file
                    try
                    {
                        //Backup cause the final load failed
                        string _XmlFolder = Path.Combine(this.XmlPath, "Failed");
                        if (!Directory.Exists(_XmlFolder))
                            Directory.CreateDirectory(_XmlFolder);
                        // The copy is named from the current date and time, with parts that are
                        // not zero-padded and precision to the minute. A second failure in the
                        // same minute makes File.Copy throw, because it does not overwrite, and
                        // the catch ignores that.
                        string _DestinationCopyFile = Path.Combine(_XmlFolder, DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() +
                                "-" + DateTime.Now.Day.ToString() + "_" + DateTime.Now.Hour.ToString() + "-" + DateTime.Now.Minute.ToString() + ".xml");
                        File.Copy(this.XmlFullFileName, _DestinationCopyFile);
                        this.LogRegistrationEventOnDriverLog("InstanceSettings", "CreatedFailedFileCopy", _DestinationCopyFile);
                    }
                    catch { }
                }

                #region Now check license...
                // Runs after base.Load, so the forwarded license fields read from the XML are in
                // place. Only instance 0 with a non-demo license looks for a previous
                // registration.
                _License.CheckLicense();
                // Check if this computer is already registered with the old version
                if (Instance == 0 && License.LicenseType != E_SoftwareLicenseType.Demo)
                    CheckForPreviousRegistration();
                #endregion
            }
            catch
            { }
            return retValue;
        }
        /// <summary>
        /// These overrides only pass through to the base class and add XmlIgnore, so the paths and
        /// last exception are not written into the settings file.
        /// </summary>
        [XmlIgnore()]
        public override string XmlPath
        {
            get
            { return base.XmlPath; }
            set
            {
                base.XmlPath = value;
            }
        }

        [XmlIgnore()]
        public override string XmlFileName
        {
            get
            { return base.XmlFileName; }
            set
            {
                base.XmlFileName = value;
            }
        }

        [XmlIgnore()]
        public override Exception LastException
        {
            get { return base.LastException; }
        }

        #endregion
        #region Protected functions
        /// <summary>
        /// Resets every saved value to its empty state. The update loader becomes null, which
        /// LoadUpdateInfo and SaveUpdateInfo handle as their own case, and IsFirstLoad is set to
        /// true.
        /// </summary>
        protected override void SetDefaultData()
        {
            try
            {
                this.DispenserType = E_TintWisePosSubID.None;
                this.Matricola = 0;
                this._DatabaseName = "";
                this._DatabaseID = 0;
                this._InstanceDataPath = "";
                this._DispenserCanisters = 0;
                this._StoredDescription = "";
                this._CustomIcon = null;
                this._CustomIconFileName = "";
                this._UpdateInfo = null;
                this._UpdateSettings = new UpgradeDownloadManagerSettings();
                this._UpdateEnable = false;
                this._LogUploaderSettings = new LogTintWiseProcessingSettings();
                this._UploadEnable = false;
                this._SelectedDriverIndex = -1;
                this._IsFirstLoad = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Copies the saved values from another instance and clears IsFirstLoad. Instance, Parent,
        /// license usage type and the driver list are not copied. The icon is reloaded from the
        /// copied file name because the Icon object itself is not copied.
        /// </summary>
        protected override void DoCloneInfoFrom(object pClone)
        {
            try
            {
                // The cast throws for any other type, and the exception reaches the caller.
                InstanceSettings _Cln = (InstanceSettings)pClone;
                
                this.DispenserType = _Cln.DispenserType;
                this.Matricola = _Cln.Matricola;
                this._DatabaseName = _Cln._DatabaseName;
                this._DatabaseID = _Cln._DatabaseID;
                this._InstanceDataPath = _Cln._InstanceDataPath;
                this._StoredDescription = _Cln._StoredDescription;
                this._CustomIconFileName = _Cln._CustomIconFileName;
                this._DispenserCanisters = _Cln._DispenserCanisters;
                this._UpdateInfo = _Cln._UpdateInfo;
                this._UpdateSettings = _Cln._UpdateSettings;
                this._UpdateEnable = _Cln._UpdateEnable;
                this._LogUploaderSettings = _Cln._LogUploaderSettings;
                this._UploadEnable = _Cln._UploadEnable;
                this._SelectedDriverIndex = _Cln._SelectedDriverIndex;
                this._IsFirstLoad = false;

                this.RefreshIcon();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Resolves a public host name to decide whether the internet is reachable and stores the
        /// result in InternetActive. Any DNS failure counts as offline.
        /// </summary>
        public bool CheckNet()
        {
            bool _RetValue = false;
            try
            {
                // Only the first resolved address is checked; as text it must be longer than six
                // characters.
                if (Dns.GetHostAddresses("www.google.com")[0].ToString().Length > 6)
                {
                    _RetValue = true;
                }
                else
                {
                    _RetValue = false;
                }
            }
            catch (Exception ex)
            {
                _RetValue = false;
                _Log.Error("Runtime error", ex);
            }
            // GetHashCode of a bool is 1 for true and 0 for false, which this message relies on.
            _Log.DebugFormat("Internet state is: {0} (1 if true, 0 if false)", _RetValue.GetHashCode());
            InternetActive = _RetValue;
            return _RetValue;
        }

        /// <summary>
        /// Lists the public, non-abstract types in each DLL of a folder that implement the named
        /// interface, matched by name ignoring case. Assemblies are loaded from their bytes rather
        /// than their path, so the files are not held open and CheckStatisticsDll can overwrite
        /// them later.
        /// </summary>
        private static List<SelbeBex.Statics.PluginServices.AvailablePlugin> FindPluginsNoFileBlock(string pStrPath, string pStrInterface)
        {
            List<SelbeBex.Statics.PluginServices.AvailablePlugin> pArrResult = new List<SelbeBex.Statics.PluginServices.AvailablePlugin>();
            try
            {
                // Only files matching *.dll are probed.
                string[] _Files = Directory.GetFileSystemEntries(pStrPath, "*.dll");
                for (int i = 0; i < _Files.Length; i++)
                {
                    // A DLL that cannot be read, loaded or inspected is skipped silently, so one
                    // bad file does not hide the others.
                    try
                    {
                        byte[] _ReadedBytes = File.ReadAllBytes(_Files[i]);
                        System.Reflection.Assembly _Assembly = System.Reflection.Assembly.Load(_ReadedBytes);
                        Type[] _Types = _Assembly.GetTypes();
                        foreach (Type actType in _Types)
                        {
                            if (actType.IsPublic && (actType.Attributes & System.Reflection.TypeAttributes.Abstract) != System.Reflection.TypeAttributes.Abstract)
                            {
                                Type _TypeVST = actType.GetInterface(pStrInterface, true);
                                if (_TypeVST != null)
                                {
                                    SelbeBex.Statics.PluginServices.AvailablePlugin _Current = new SelbeBex.Statics.PluginServices.AvailablePlugin();
                                    _Current.assemblyPath = _Files[i];
                                    _Current.className = actType.FullName;
                                    pArrResult.Add(_Current);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
                // A folder that cannot be listed yields null rather than an empty list, so callers
                // that read Count will throw.
                pArrResult = null;
            }
            return pArrResult;
        }
    }
}
