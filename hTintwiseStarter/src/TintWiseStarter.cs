/*
 * Runs as a tray-resident starter that prepares, launches and supervises the instances listed in
 * StarterSettings, and connects the hosted _TintWiseCL user interface to a driver plug-in held in
 * _TwDrv. The constructor does all start-up work in a fixed order: argument parsing, driver
 * discovery, license and board checks, one LicensedProcessManager per instance, the chosen
 * start-up option and the update managers. Any failure there leaves _ShuttingDown set instead of
 * throwing. Once the UI reports it has started, LanguageChanged rebuilds the tray menu and the
 * file watcher, and ManageMenuVisibleEnable keeps item visibility in step with login, license and
 * process status. Callbacks from _TintWiseCL, _TwDrv, the process and update managers, the network
 * and the file watchers all work on shared fields such as _LoginType, _RestartingInstance and
 * _TintWiseStartStatus, so a restart depends on RestartInstance setting _RestartingInstance before
 * Instance_ProcessExited runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using velveVex;
using SelbeBex;
using HERO_ProcessManager;
using HERO_UpgradeUtilities;
using Hero_TintWiseCL;
using BelvaNo;
using System.Text;
using System.Resources;
using System.Reflection;
using HERO_StarterUtilities;
using System.IO;
using NIT_PrjLogin;
using NIT_DBDrv;
using hUnitConverter;
using System.Net.NetworkInformation;
using System.Windows.Input;
using HERO_SynchTestPOS;
using hTintwiseHelper;
using EvsaBex;

namespace hTintwiseStarter
{
    internal partial class TintWiseStarter
    {
        #region Enums

        /// <summary>
        /// Start-up stage of the hosted UI. Only UIStarted is assigned in this part of the class,
        /// and RestartInstance, TintWiseStarter_InstanceClick and the maximize predicate act only
        /// once that value has been reached.
        /// </summary>
        private enum E_TintWiseCLStartStatus
        {
            None = 0,
            PreparedToStart = 1,
            StartingUI = 2,
            UIStarted = 3
        }

        /// <summary>
        /// Login category derived from a login level ID. ID 0 maps to HEROLogin, ID 1 to
        /// CustomerAdministrator and every other ID to Other, both in _TintWiseCL_LoginChanged and
        /// in _LoginFSW_Renamed. Only the first two values unlock the update submenus.
        /// </summary>
        public enum E_LoginType
        {
            HEROLogin = 0,
            CustomerAdministrator = 1,
            Other = 2
        }

        #endregion //Enums

        #region Private members

        /// <summary>
        /// Tray icon. It is created in the constructor, gets its menu from LanguageChanged, and is
        /// disposed and set to null by ExitProgram.
        /// </summary>
        private NotifyIcon _Icon;
        /// <summary>
        /// Tray context menu, rebuilt from scratch by every LanguageChanged call;
        /// ManageMenuVisibleEnable relies on the order of its items.
        /// </summary>
        private ContextMenu _Menu;
        /// <summary>
        /// Set on any fatal start-up failure and at the start of ExitProgram. Later constructor
        /// stages are skipped while it is true, and the upload loop checks it before each pass.
        /// </summary>
        internal bool _ShuttingDown;
        /// <summary>
        /// Arguments as they remain after the CommandArguments setter has removed a leading
        /// /AUTORESTARTED marker.
        /// </summary>
        private string[] _CommandArguments;
        /// <summary>
        /// One process manager per settings instance, in the same order as _Settings.Instances, so
        /// list indexes and instance indexes match.
        /// </summary>
        private List<LicensedProcessManager> _Instances;
        private StarterSettings _Settings;
        /// <summary>
        /// Database update managers, at most one per instance. One is created only for an instance
        /// that has the update license flag or an Update.xml file, and has updates enabled.
        /// </summary>
        private List<UpgradeDownloadManager> _UpdateManager;
        /// <summary>
        /// Software update manager. It stays null unless update download is licensed and enabled in
        /// the settings.
        /// </summary>
        private UpgradeDownloadManager _SoftwareUpdateManager;

        /// <summary>
        /// While true, ManageMenuVisibleEnable returns without touching the menu. It is set during
        /// construction and while an instance click is handled.
        /// </summary>
        private bool _Loading;
        /// <summary>
        /// True when the first argument was /AUTORESTARTED. In that case an update recorded within
        /// the last two hours is reported as successful.
        /// </summary>
        private bool _AutomaticRestarted;
        /// <summary>
        /// Records what the last balloon was about, so _Icon_BalloonTipClicked knows whether a
        /// click should open the license dialog.
        /// </summary>
        private BaloonInformation _BaloonInformation;
        /// <summary>
        /// Menu index of the first item after the per-instance items. Offset +0 is a separator, +1
        /// the software update submenu and +2 the database update submenu.
        /// </summary>
        private int _UpdateMenuItemStartingIndex;
        private E_LoginType _LoginType;
        /// <summary>
        /// Command that shows the main page. InitialOperations builds it and the instance menu
        /// click executes it.
        /// </summary>
        private ICommand _MaximizePOSCommand;
        /// <summary>
        /// Watches the instance temp folder for renamed dat files. A rename to the login file name
        /// or the license file name triggers _LoginFSW_Renamed.
        /// </summary>
        private FileSystemWatcher _TintWiseDatFSW;
        /// <summary>
        /// Serializes ManageMenuVisibleEnable, which is reached from the UI thread and also from
        /// watcher, network and manager callbacks.
        /// </summary>
        private object _LockObject;
        /// <summary>
        /// Re-entry guard: a second request while the license dialog is open is ignored.
        /// </summary>
        private bool _ShowingLicense;
        /// <summary>
        /// Index of the instance that RestartInstance asked to close, or -1 when none.
        /// Instance_ProcessExited relaunches that index instead of ending the program.
        /// </summary>
        private int _RestartingInstance;
        /// <summary>
        /// The single statistics upload thread. IsUploading checks it so that only one upload
        /// thread runs at a time.
        /// </summary>
        private Thread _UploadThread;
        private TintWiseCL _TintWiseCL;
        private TintWiseStartInfo _TintWiseStartInfo;
        /// <summary>
        /// Current progress of the hosted UI; see E_TintWiseCLStartStatus.
        /// </summary>
        private E_TintWiseCLStartStatus _TintWiseStartStatus;
        /// <summary>
        /// Splash window shown after the UI starts unless /I was passed; ExitProgram closes it.
        /// </summary>
        private TintWiseSplashScreenWindow _SplashWindow;
        private ILog _Log;

        /// <summary>
        /// Set by a /S argument, compared without regard to case.
        /// </summary>
        private bool _IsSilentArgument;
        /// <summary>
        /// Set by a /I argument; it suppresses the splash window in _TintWiseCL_TintWiseUIStarted.
        /// </summary>
        private bool _IsInvisibleArgument;
        /// <summary>
        /// Set by an ONLYDEMO:1 argument, compared without regard to case.
        /// </summary>
        private bool _IsOnlyDemoArgument;

        /// <summary>
        /// Checked in _TintWiseCL_CheckMaintenanceRequest. While it is false, that handler re-reads
        /// the configuration and re-synchronizes the shared settings before maintenance is shown.
        /// </summary>
        private bool _IsTintWisePOSConfigurationSynchronized;
        /// <summary>
        /// Driver plug-in in use. DisposeExternalDriver closes it, unhooks its events and sets it
        /// to null; the handlers below either check it for null or rely on it being set.
        /// </summary>
        private CyleLia _TwDrv;
        /// <summary>
        /// Wait window that is shown and hidden when the hosted UI asks for it; it is kept out of
        /// the taskbar.
        /// </summary>
        private BusyIndicator _BusyIndicator;
        /// <summary>
        /// Last busy state reported by the hosted UI.
        /// </summary>
        private bool _TintWiseIsBusy;

        /// <summary>
        /// Last configuration read from the hosted UI. It supplies the language and the unit ID
        /// used for labels.
        /// </summary>
        private Hero_TintWiseCL.Class_Config _CurrentPOSConfig;
        /// <summary>
        /// Whether the driver's status window is currently shown. The Status menu item toggles it,
        /// and the main page window-state handler updates it.
        /// </summary>
        private bool _TwDrvStatusWindowVisibile;

        /// <summary>
        /// Watcher whose events send an ABORT external command to the driver. DisposeExternalDriver
        /// unhooks and disposes it together with the driver.
        /// </summary>
        private FileSystemWatcher _SilentAbortCommandFSW;

        #endregion //Private members

        #region Constructors

        /// <summary>
        /// Runs the whole start-up sequence without ever throwing. It leaves _ShuttingDown true
        /// when drivers cannot be loaded, when the dispenser information dialog is cancelled, or
        /// when any step raises an exception. All fields get defaults first, so the catch block and
        /// later handlers never meet null lists or settings.
        /// </summary>
        public TintWiseStarter(string[] pCommandArguments)
        {
            // An empty array rather than null, so CommandArgumentsLine yields "" until the setter
            // runs.
            _CommandArguments = new string[0];
            _Instances = new List<LicensedProcessManager>();
            _Settings = new StarterSettings(true);
            _UpdateManager = new List<UpgradeDownloadManager>();

            _BaloonInformation = new BaloonInformation();
            _LoginType = E_LoginType.Other;
            _LockObject = new object();
            // -1 means no restart is pending; Instance_ProcessExited compares this value with the
            // index of the exiting instance.
            _RestartingInstance = -1;

            _Converter = new hTintWiseExternalDrvConverter();

            _BusyIndicator = new BusyIndicator() { ShowInTaskbar = false };

            try
            {
                // Keeps ManageMenuVisibleEnable idle until all managers exist; it is cleared near
                // the end of the successful path.
                _Loading = true;

                _Log = LogManager.GetLogger("TintWiseStarter");

                // Flags are read from the raw arguments, before the setter strips /AUTORESTARTED,
                // so /S, /I and ONLYDEMO:1 are found in any position. They are compared without
                // regard to case.
                if (pCommandArguments.Length >= 1)
                {
                    _Log.DebugFormat("First Argument = {0}", pCommandArguments.GetValue(0));
                    foreach (string argument in pCommandArguments)
                    {
                        if (argument.Equals("/S", StringComparison.CurrentCultureIgnoreCase))
                        {
                            _Log.Debug("Silent argument found");
                            _IsSilentArgument = true;
                        }
                        else if (argument.Equals("/I", StringComparison.CurrentCultureIgnoreCase))
                        {
                            _Log.Debug("Invisible argument found");
                            _IsInvisibleArgument = true;
                        }
                        else if (argument.Equals("ONLYDEMO:1", StringComparison.CurrentCultureIgnoreCase))
                        {
                            _IsOnlyDemoArgument = true;
                        }
                    }
                }

                
                _Converter.Initialize();

                // The plugin folder is always the Main\Plugins folder under the bin path. The
                // settings are updated and saved only when the stored value differs, and only in
                // that case is the folder created.
                string cExternalDriversPluginPath = System.IO.Path.Combine(System.IO.Path.Combine(Statics.GalraTo.HEROBinPath, "Main"), "Plugins");
                if (! _Settings.ExternalDriverPluginPath.Equals(cExternalDriversPluginPath))
                {
                    _Settings.ExternalDriverPluginPath = cExternalDriversPluginPath;
                    if (!Directory.Exists(_Settings.ExternalDriverPluginPath))
                        Directory.CreateDirectory(_Settings.ExternalDriverPluginPath);
                    _Settings.Save();
                }

                // Driver discovery must run before the instance checks, because SelectedDriver and
                // SelectedDriverIndex are resolved against the AvailableDrivers list of instance
                // 0.
                if (!LoadAvailableDrivers())
                {
                    _ShuttingDown = true;
                }

                // CheckNet runs before the license query. For an unpaid, not yet registered
                // license that has a pending request file and internet access, the online status
                // is queried, and the call blocks on .Result until the answer arrives.
                _Settings.Instances[0].CheckNet();
                if (!_Settings.Instances[0].PreviousLicenseRegistered && _Settings.Instances[0].License.LicenseType != HERO_License.E_SoftwareLicenseType.Paid)
                {
                    if(_Settings.Instances[0].License.PendingRequestFileExists && _Settings.Instances[0].InternetActive)
                    {
                        bool myReturn = _Settings.Instances[0].License.CheckOnlineLicenseStatus().Result.requestStatus == (int)hAMSLicense.E_RequestStatus.Accepted;
                    }
                }

                if (!_ShuttingDown)
                {
                    // The setter detects and strips /AUTORESTARTED. It runs only when start-up has
                    // not already failed.
                    CommandArguments = pCommandArguments;

                    _Icon = new NotifyIcon();
                    _Icon.Icon = hTintwiseStarter.Properties.Resources.TintWise_POS;
                    _Icon.Visible = true;
                    // _Menu is still null at this point. LanguageChanged builds the menu and
                    // assigns it to the icon after the UI has started.
                    _Icon.ContextMenu = _Menu;
                    // Balloon clicks are routed through _BaloonInformation, which is set by
                    // whichever method showed the balloon.
                    _Icon.BalloonTipClicked += new EventHandler(_Icon_BalloonTipClicked);

                    // Set when the dispenser dialog path has already read the board data; the
                    // later LoadLicenseDataFromBoard(false) call is then skipped.
                    bool cRestartInstancesIfNeeded = false;
                    if (!_ShuttingDown)
                    {
                        // The loop stops at the first instance whose dialog leads to shutdown.
                        for (int i = 0; ((i < _Settings.Instances.Count) && (!_ShuttingDown)); i++)
                        {
                            bool cCreateFormTest = true;

                            if (_Settings.Instances[i].SelectedDriver == null)
                            {
                                // First fallback for an instance without a driver: the dispenser
                                // family returned by Utilities, where -1 means none was found.
                                int cIndexDispenserFamilyFromTintWise = Utilities.GetDispenserFamilyFromTintWise();
                                if (cIndexDispenserFamilyFromTintWise != -1)
                                {
                                    _Settings.Instances[i].SelectedDriverIndex = cIndexDispenserFamilyFromTintWise;
                                }
                                else
                                {
                                    // Second fallback, used only for an unregistered license. The
                                    // board data is read with license writing enabled, then the
                                    // user is asked through the dispenser information dialog.
                                    if (!_Settings.Instances[i].PreviousLicenseRegistered)
                                    {
                                        _Settings.Instances[i].LogRegistrationEventOnDriverLog("OpenDispenserInfoPage", "MissingInformation", "");
                                        _Log.Warn("Missing information");

                                        LoadLicenseDataFromBoard(true);
                                        cRestartInstancesIfNeeded = true;
                                        cCreateFormTest = false;

                                        DialogResult cDialogResult = _Settings.Instances[i].ShowDispenserInfo(true, null);
                                        // Cleared because the dialog may set it while the
                                        // instances have not yet started.
                                        _Settings.Instances[i].RestartNeeded = false;

                                        if (cDialogResult != System.Windows.Forms.DialogResult.OK)
                                        {
                                            _ShuttingDown = true;
                                        }
                                        else
                                        {
                                            // Pressing OK without choosing a driver (index -1)
                                            // still shuts down; any other index lets start-up
                                            // continue.
                                            _ShuttingDown = _Settings.Instances[i].SelectedDriverIndex == -1;
                                        }
                                    }
                                }
                            }

                            // Runs for every instance except one that went through the dispenser
                            // dialog. The form is shown invisibly at a manual position and closed
                            // at once.
                            if (cCreateFormTest)
                            {
                                FormTest _Form = new FormTest();
                                _Form.StartPosition = FormStartPosition.Manual;
                                _Form.Visible = false;
                                _Form.Show();
                                _Form.Close();
                            }
                        }
                    }

                    if (!_ShuttingDown)
                    {
                        // The board check runs only when instance 0 uses an internal driver. The
                        // checker is a separate executable in the starter's own folder, and the
                        // starter blocks until it ends.
                        if (_Settings != null && _Settings.Instances != null && _Settings.Instances.Count > 0 && _Settings.Instances[0].SelectedDriver != null && _Settings.Instances[0].SelectedDriver.IsInternal)
                        {
                            Process cCheckTELREVEXBoardsProcess = new Process();
                            cCheckTELREVEXBoardsProcess.StartInfo.FileName = Path.Combine(System.Windows.Forms.Application.StartupPath, "HERO_CheckTelrevexBoards.exe");
                            cCheckTELREVEXBoardsProcess.Start();
                            cCheckTELREVEXBoardsProcess.WaitForExit();
                            int cExitCode = cCheckTELREVEXBoardsProcess.ExitCode;
                            // Exit code 1 is the only code treated as "problems detected"; any
                            // other code is logged at debug level.
                            if (cExitCode == 1)
                            {
                                _Log.Info("CheckTELREVEXBoards: Problems detected");
                                AdministratorInfo cAdminInfo = new AdministratorInfo();

                                // Administrators skip the question. Anyone else is asked, and only
                                // Yes starts the repair run.
                                if (cAdminInfo.IsAdmin || System.Windows.Forms.MessageBox.Show(Program._Translater.GetString("Found a problem on a USB connection. Would you like to solve it automatically ?"), Program._Translater.GetString("Question"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                                {
                                    // The same process object is started again with an argument,
                                    // through the shell with the runas verb so Windows asks for
                                    // elevation. The starter waits again and logs the new exit
                                    // code.
                                    cCheckTELREVEXBoardsProcess.StartInfo.Arguments = "\\F";
                                    cCheckTELREVEXBoardsProcess.StartInfo.UseShellExecute = true;
                                    cCheckTELREVEXBoardsProcess.StartInfo.Verb = "runas";
                                    cCheckTELREVEXBoardsProcess.Start();
                                    cCheckTELREVEXBoardsProcess.WaitForExit();
                                    cExitCode = cCheckTELREVEXBoardsProcess.ExitCode;
                                    _Log.Info(string.Format("CheckTELREVEXBoards: Fix problems process terminated (ExitCode = {0})", cExitCode));
                                }
                                else
                                {
                                    _Log.Info("CheckTELREVEXBoards: User abort process - problems not resolved");
                                }
                            }
                            else
                            {
                                _Log.Debug(string.Format("CheckTELREVEXBoards: No problems detected (ExitCode = {0})", cExitCode));
                            }
                        }

                        // Reads the board data without writing license fields, unless the
                        // dispenser dialog path has already done a read.
                        if (! cRestartInstancesIfNeeded)
                            LoadLicenseDataFromBoard(false);

                        // The managers are built in settings order and wired to the exit, start
                        // and status handlers before any instance runs, so the first status change
                        // already reaches the menu logic.
                        for (int i = 0; i < _Settings.Instances.Count; i++)
                        {
                            LicensedProcessManager cNewManager = new LicensedProcessManager(_Settings.Instances[i], "");

                            cNewManager.ProcessExited += new EventHandler(Instance_ProcessExited);
                            cNewManager.ProcessStarted += new EventHandler(Instance_ProcessStarted);
                            cNewManager.ProcessStatusChanged += new ProcessStatusChangedEventHandler(Instance_ProcessStatusChanged);

                            _Instances.Add(cNewManager);
                        }

                        // An out-of-range index falls back to 0. Example: with 2 instances, a
                        // stored DefaultInstance of 5 becomes 0.
                        if (_Settings.DefaultInstance < 0 || _Settings.DefaultInstance >= _Instances.Count)
                            _Settings.DefaultInstance = 0;

                        if (_Settings.LastInstance < 0 || _Settings.LastInstance >= _Instances.Count)
                            _Settings.LastInstance = 0;

                        switch (_Settings.StartUpOption)
                        {
                            case E_StartUpOption.RunAll:
                                // For each instance that starts: wait 250 ms, then poll every
                                // millisecond while its status is RIMInstance. With several
                                // instances each one is hidden, and only the default instance is
                                // shown at the end.
                                for (int i = 0; i < _Instances.Count; i++)
                                {
                                    if (RunInstance(i))
                                    {
                                        Thread.Sleep(250);
                                        while (_Instances[i].Status == E_ProcessStatus.RIMInstance)
                                        {
                                            Thread.Sleep(1);
                                        }

                                        if (_Instances.Count > 1)
                                        {
                                            _Instances[i].Hide();
                                        }
                                    }
                                }
                                // The default instance is shown even when its own RunInstance call
                                // returned false.
                                _Instances[_Settings.DefaultInstance].Show();

                                _Settings.LastInstance = _Settings.DefaultInstance;
                                break;

                            case E_StartUpOption.RunLastInstance:
                                // The last-used instance is started, and LastInstance is left
                                // unchanged.
                                RunInstance(_Settings.LastInstance);
                                break;

                            case E_StartUpOption.RunDefaultInstance:
                                RunInstance(_Settings.DefaultInstance);

                                _Settings.LastInstance = _Settings.DefaultInstance;
                                break;
                        }

                        // A database update manager is created for each instance that has the
                        // UpdateDownload flag or an Update.xml file in the standard database
                        // folder, provided the instance has updates enabled.
                        for (int i = 0; i < _Instances.Count; i++)
                        {
                            if (_Instances[i].License.GetFlag(HERO_License.SoftwareLicenses.E_TintWisePosLicenseFlags.UpdateDownload) || System.IO.File.Exists(Statics.GalraTo.TintWiseCurrentStandardDBPath + "\\UpdateData\\Update.xml"))
                            {
                                if (_Settings.Instances[i].UpdateEnable)
                                {
                                    try
                                    {
                                        // After an automatic restart with LastUpdate less than two
                                        // hours old, the update is treated as installed: the
                                        // current version takes the update file version and the
                                        // status becomes UpdateSuccessful. Example: LastUpdate at
                                        // 10:00 gives 12:00, which is later than a current time of
                                        // 11:30, so the update counts as done; at 12:30 it would
                                        // not.
                                        if (_AutomaticRestarted)
                                        {
                                            if (_Settings.Instances[i].UpdateSettings.LastUpdate.AddHours(2.0) > DateTime.Now)
                                            {
                                                _Settings.Instances[i].UpdateInfo.CurrentFileVersion = _Settings.Instances[i].UpdateInfo.UpdateFileVersion;
                                                _Settings.Instances[i].UpdateInfo.UpdateStatus = E_DownloadUpdateStatus.UpdateSuccessful;
                                            }
                                            else
                                            {
                                                _Settings.Instances[i].UpdateInfo.CurrentFileVersion = Statics.GalraTo.TintWiseCurrentStandardDBInfo.CurrentDBVersion;
                                            }
                                        }
                                        else
                                        {
                                            // In every other case the current version is read from
                                            // the installed standard database.
                                            _Settings.Instances[i].UpdateInfo.CurrentFileVersion = Statics.GalraTo.TintWiseCurrentStandardDBInfo.CurrentDBVersion;
                                        }
                                    }
                                    catch (Exception cExcError)
                                    {
                                        _Log.Error("Runtime error", cExcError);
                                        // On error the version is reset to a new FileVersion, so
                                        // the manager still receives a value.
                                        _Settings.Instances[i].UpdateInfo.CurrentFileVersion = new Statics.FileVersion();
                                    }

                                    // A restart started by the update manager passes
                                    // /AUTORESTARTED first, followed by the current arguments. The
                                    // CommandArguments setter recognises and removes that marker
                                    // on the next start.
                                    _Settings.Instances[i].UpdateSettings.SenderCommandLine = "/AUTORESTARTED " + CommandArgumentsLine;
                                    // Database updates do not close the running instance.
                                    _Settings.Instances[i].UpdateSettings.CloseProcessWhenUpdate = false;

                                    UpgradeDownloadManager cNewManager = new UpgradeDownloadManager(_Settings.Instances[i].UpdateSettings, _Settings.Instances[i].UpdateInfo, i);
                                    cNewManager.Request += new UpdateDownloadManagerRequestEventHandler(UpdateManager_Request);
                                    cNewManager.UpdateStatusChanged += new DownloadUpdateStatusChangedEventHandler(UpdateManager_UpdateStatusChanged);

                                    _UpdateManager.Add(cNewManager);
                                }
                            }
                        }

                        // Software update handling follows the database case, but it uses the
                        // global settings and the executable version info of instance 0.
                        if (_Settings.IsUpdateDownloadLicensed())
                        {
                            if (_Settings.UpdateEnable)
                            {
                                try
                                {
                                    if (_AutomaticRestarted)
                                    {
                                        // The status is marked successful only within two hours of
                                        // the last update. The current version is reloaded from
                                        // the executable in every case.
                                        if (_Settings.UpdateSettings.LastUpdate.AddHours(2.0) > DateTime.Now)
                                            _Settings.UpdateInfo.UpdateStatus = E_DownloadUpdateStatus.UpdateSuccessful;
                                    }

                                    _Settings.UpdateInfo.CurrentFileVersion.LoadFromFileVersionInfo(_Instances[0].ExeFileInfo.VersionInfo);
                                }
                                catch (Exception cExcError)
                                {
                                    _Log.Error("Runtime error", cExcError);
                                    _Settings.UpdateInfo.CurrentFileVersion = new Statics.FileVersion();
                                }

                                _Settings.UpdateSettings.SenderCommandLine = "/AUTORESTARTED " + CommandArgumentsLine;

                                _SoftwareUpdateManager = new UpgradeDownloadManager(_Settings.UpdateSettings, _Settings.UpdateInfo);
                                _SoftwareUpdateManager.Request += new UpdateDownloadManagerRequestEventHandler(UpdateManager_Request);
                                _SoftwareUpdateManager.UpdateStatusChanged += new DownloadUpdateStatusChangedEventHandler(UpdateManager_UpdateStatusChanged);
                            }
                        }
                        // Menu management becomes active from here on. The refresh below runs only
                        // if the menu has already been built.
                        _Loading = false;
                        if (_Menu != null)
                        {
                            ManageMenuVisibleEnable();
                        }
                    }
                    else
                    {
                        // Drops the icon reference when start-up failed after the icon was
                        // created.
                        _Icon = null;
                    }
                }

                try
                {
                    if (!_ShuttingDown)
                    {
                        // Network changes trigger the database update check and the upload thread
                        // again. CheckNet runs again before the statistics check.
                        NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
                        Settings.Instances[0].CheckNet();
                        // The upload thread is started only when CheckStatisticsDll returns true.
                        // Errors in this block are logged and do not stop start-up.
                        if(_Settings.Instances[0].CheckStatisticsDll())
                        {
                            StartUploadThread();
                        }
                    }
                }
                catch (Exception cExcError)
                {
                    _Log.Error("Runtime error", cExcError);
                }
            }
            catch (Exception cExcError)
            {
                // Any exception from the start-up sequence is shown to the user and turned into a
                // shutdown request instead of propagating.
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);

                _ShuttingDown = true;
            }
        }

        #endregion //Constructors

        #region Properties

        public ICommand MaximizePOSCommand
        {
            get { return _MaximizePOSCommand; }
            internal set { _MaximizePOSCommand = value; }
        }

        public E_LoginType LoginType
        {
            get { return _LoginType; }
            set { _LoginType = value; }
        }

        /// <summary>
        /// The setter checks for a leading /AUTORESTARTED in any case. If found, it sets
        /// _AutomaticRestarted, removes the marker and copies the rest in order. Example:
        /// {"/AUTORESTARTED", "/S"} gives {"/S"}; {"/S"} is stored as it is; null is stored as null
        /// with _AutomaticRestarted false.
        /// </summary>
        public string[] CommandArguments
        {
            get
            {
                return _CommandArguments;
            }
            set
            {
                try
                {
                    // Reset first, so each assignment decides the flag anew.
                    _AutomaticRestarted = false;
                    if (value != null)
                    {
                        if (value.Length > 0)
                        {
                            if (value[0].Equals("/AUTORESTARTED", StringComparison.OrdinalIgnoreCase))
                                _AutomaticRestarted = true;
                        }
                    }

                    if (!_AutomaticRestarted)
                    {
                        _CommandArguments = value;
                    }
                    else
                    {
                        // The array is one shorter than the input; an input of just
                        // {"/AUTORESTARTED"} gives an empty array.
                        _CommandArguments = new string[value.Length - 1];
                        for (int i = 1; i < value.Length; i++)
                        {
                            _CommandArguments[i - 1] = value[i];
                        }
                    }
                }
                catch (Exception cExcError)
                {
                    Utilities.ShowErrorMessage(cExcError);
                }
            }
        }

        /// <summary>
        /// Joins the stored arguments with single spaces and no quoting. Example: {"/S",
        /// "ONLYDEMO:1"} gives "/S ONLYDEMO:1"; a null or empty array gives "".
        /// </summary>
        public string CommandArgumentsLine
        {
            get
            {
                try
                {
                    string cReturn = "";
                    if (_CommandArguments != null)
                    {
                        for (int i = 0; i < _CommandArguments.Length; i++)
                        {
                            if (cReturn != "")
                                cReturn += " ";
                            cReturn += _CommandArguments[i];
                        }
                    }

                    return cReturn;
                }
                catch (Exception cExcError)
                {
                    throw cExcError;
                }
            }
        }

        public List<LicensedProcessManager> Instances
        {
            get { return _Instances; }
        }

        public StarterSettings Settings
        {
            get { return _Settings; }
        }
        #endregion //Properties

        #region Methods

        /// <summary>
        /// Removes the login and license files from the instance temp folder. A missing file is not
        /// an error; the method returns false only when a check or a delete throws.
        /// </summary>
        private bool DeleteDatFile()
        {
            bool cReturn = false;
            try
            {
                cReturn = true;

                if (File.Exists(Statics.GalraTo.TintWiseInstanceLoginFileFullPath))
                    File.Delete(Statics.GalraTo.TintWiseInstanceLoginFileFullPath);

                if (File.Exists(Statics.GalraTo.TintWiseInstanceLicenseFileFullPath))
                    File.Delete(Statics.GalraTo.TintWiseInstanceLicenseFileFullPath);
            }
            catch
            {
                cReturn = false;
            }

            return cReturn;
        }

        /// <summary>
        /// Removes the instance exit file if present. It returns false only when the check or the
        /// delete throws.
        /// </summary>
        private bool DeleteInstanceExitFile()
        {
            bool cReturn = false;
            try
            {
                cReturn = true;

                if (File.Exists(Statics.GalraTo.TintWiseInstanceExitFileFullPath))
                    File.Delete(Statics.GalraTo.TintWiseInstanceExitFileFullPath);
            }
            catch
            {
                cReturn = false;
            }

            return cReturn;
        }

        /// <summary>
        /// Tears the driver down in this order: close the connection, unhook its events so no later
        /// callback reaches this object, dispose it, set it to null. The abort-command watcher is
        /// released only when a driver was present. Errors are logged and swallowed.
        /// </summary>
        private void DisposeExternalDriver()
        {
            try
            {
                if (_TwDrv != null)
                {
                    _TwDrv.CloseConnection();
                    _TwDrv.PrintLabelRequired -= _TwDrv_PrintLabelRequired;
                    _TwDrv.RestartApplicationNeeded -= _TwDrv_RestartApplicationNeeded;
                    _TwDrv.Dispose();
                    _TwDrv = null;

                    if (_SilentAbortCommandFSW != null)
                    {
                        _SilentAbortCommandFSW.Created -= _SilentAbortCommandsFSW_CheckRequired;
                        _SilentAbortCommandFSW.Renamed -= _SilentAbortCommandsFSW_CheckRequired;
                        _SilentAbortCommandFSW.Changed -= _SilentAbortCommandsFSW_CheckRequired;
                        _SilentAbortCommandFSW.Dispose();
                        _SilentAbortCommandFSW = null;
                    }
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        /// <summary>
        /// Final shutdown. It always ends the process through Environment.Exit(1) in the finally
        /// block, even if Application.Exit throws, so code after a call to ExitProgram never runs.
        /// </summary>
        private void ExitProgram()
        {
            try
            {
                // Set first, so the upload loop and later handlers can see that shutdown is in
                // progress.
                _ShuttingDown = true;
                DisposeExternalDriver();

                // Hiding the icon before disposing it removes it from the tray at once. If _Icon
                // is null, the exception here skips every later step of this block, Save included,
                // but the process still exits.
                _Icon.Visible = false;
                _Icon.Dispose();
                _Icon = null;

                if (_SplashWindow != null)
                    _SplashWindow.Close();

                // The settings are saved before the update managers are aborted.
                _Settings.Save();

                if (_SoftwareUpdateManager != null)
                    _SoftwareUpdateManager.Abort();

                for (int i = 0; i < _UpdateManager.Count; i++)
                {
                    if (_UpdateManager[i] != null)
                        _UpdateManager[i].Abort();
                }

                // The upload thread itself is aborted too, because the parameterless overload
                // passes true.
                StopUploadThread();

                _Log.Debug("Exit succesfully");
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }

            try
            {
                _Log.Debug("Closing application");
                System.Windows.Forms.Application.Exit();
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
            finally 
            {
                Environment.Exit(1);
            }
        }

        private void ForceInstanceToExit()
        {
            ForceInstanceToExit(0);
        }

        /// <summary>
        /// Closes the hosted UI with CloseTintWise(true). Failures are logged and not rethrown, so
        /// a caller such as RestartInstance keeps its state even if the close did not happen.
        /// </summary>
        private void ForceInstanceToExit(int pIndex)
        {
            try
            {
                _TintWiseCL.CloseTintWise(true);
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        private short GetDriverFromLicense() { return GetDriverFromLicense(null); }
        /// <summary>
        /// Returns the POS driver type of instance 0's selected driver, or 1 when no driver is
        /// selected. It also calls WriteEMachineOnIni with pTwDrv, which is null when called
        /// through the parameterless overload.
        /// </summary>
        private short GetDriverFromLicense(CyleLia pTwDrv)
        {
            short cReturn = 1;
            try
            {
                if (_Settings.Instances[0].SelectedDriver != null)
                {
                    cReturn = _Settings.Instances[0].SelectedDriver.POSDriverType;
                }

                _Settings.Instances[0].WriteEMachineOnIni(pTwDrv);
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
            return cReturn;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive text over the top-level items only. It returns
        /// the first match, or -1 when nothing matches or the menu is null.
        /// </summary>
        private int GetMenuItemIndex(string pItemText)
        {
            int cReturn = -1;
            try
            {
                if (_Menu != null && _Menu.MenuItems != null)
                {
                    for (int i = 0; ((i < _Menu.MenuItems.Count) && (cReturn < 0)); i++)
                    {
                        if (_Menu.MenuItems[i].Text.Equals(pItemText))
                            cReturn = i;
                    }
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
            return cReturn;
        }

        /// <summary>
        /// Prepares state for each UI session. LanguageChanged calls it every time the UI starts or
        /// its configuration changes, so each step must be safe to repeat.
        /// </summary>
        private void InitialOperations() 
        {
            try
            {
                // The CanExecute predicate logs myReturn and returns its negation. myReturn is
                // true only when the UI has reached UIStarted and its window state is not 2.
                // Example: UIStarted with state 1 gives myReturn true and CanExecute false; a null
                // _TintWiseCL gives CanExecute true.
                _MaximizePOSCommand = new RelayCommand(MaximizePOS, () => 
                { 
                    bool myReturn = false;
                    int cTintWiseMainWindowStatus = -1;
                    if (_TintWiseCL != null)
                    {
                        myReturn = (_TintWiseCL.CurrentWindowState != 2) && (_TintWiseStartStatus == E_TintWiseCLStartStatus.UIStarted);
                        cTintWiseMainWindowStatus = _TintWiseCL.CurrentWindowState;
                    }

                    _Log.InfoFormat("Is maximize POS main page command visible = {0} (Current window state = {1}, DllStatus = {2})", myReturn, cTintWiseMainWindowStatus, _TintWiseStartStatus);

                    return !myReturn;
                });

                // The marker files are cleared before the watcher starts.
                DeleteDatFile();

                DeleteInstanceExitFile();

                // The previous watcher is disposed before it is replaced, so repeated calls do not
                // pile up Renamed handlers.
                if (_TintWiseDatFSW != null)
                    _TintWiseDatFSW.Dispose();
                // Only renames are handled, for files with the dat extension in the instance temp
                // folder.
                _TintWiseDatFSW = new FileSystemWatcher(Statics.GalraTo.TintWiseInstanceTempPath, "*" + Statics.GalraTo.TintWiseInstanceDatFileExtension);
                _TintWiseDatFSW.Renamed += _LoginFSW_Renamed;
                _TintWiseDatFSW.EnableRaisingEvents = true;
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        /// <summary>
        /// Maps the UI language code to a culture and switches the translator. It then rebuilds the
        /// watcher and the whole tray menu, so every menu text is translated again.
        /// </summary>
        private void LanguageChanged(string pNewLanguageCode)
        {
            try
            {
                string cCulture = "";
                string cNewTintWiseLanguageCode = pNewLanguageCode;
                string cLanguageCodesTxtFile = System.IO.Path.Combine(System.IO.Path.Combine(Statics.GalraTo.HERODataPath, "Translation"), "TintWiseLanguageCodes.txt");

                // The translator is pointed at the Starter translation folder and shared with
                // LanguageTranslation before any string is looked up.
                Program._Translater.PluginPath = Path.Combine(Statics.GalraTo.HERODataPath, "Translation\\Starter");
                LanguageTranslation.Translater = Program._Translater;

                List<TintWiseLanguage> cTintWiseLanguageList = StarterUtilities.StaticGetTintWiseLanguages(cLanguageCodesTxtFile);

                // There is no break, so if several entries share the code the last one wins. With
                // no match cCulture stays empty and the current culture is kept.
                for (int i = 0; i < cTintWiseLanguageList.Count; i++)
                {
                    TintWiseLanguage cCurrentItem = cTintWiseLanguageList[i];
                    if (string.CompareOrdinal(cCurrentItem.TintWiseName, cNewTintWiseLanguageCode) == 0)
                    {
                        cCulture = cCurrentItem.Name;
                    }
                }

                if (cCulture != "")
                {
                    Program._Translater.SetCurrentCulture(cCulture);
                }

                InitialOperations();

                // Items are added in the order ManageMenuVisibleEnable expects: one per instance
                // at 0..N-1, a separator at N, software update at N+1, database update at N+2,
                // another separator, License, then an optional Status item. Example: with 2
                // instances the update submenus are at 3 and 4.
                _Menu = new ContextMenu();
                for (int i = 0; i < _Settings.InstancesCount; i++)
                {
                    _Menu.MenuItems.Add(new MenuItem(_Settings.Instances[i].Description, new EventHandler(TintWiseStarter_InstanceClick)));
                }
                // Index of the first separator, directly after the instance items.
                _UpdateMenuItemStartingIndex = _Settings.Instances.Count;
                _Menu.MenuItems.Add(new MenuItem("-"));

                // The submenu order matters: index 0 is "Check now" and index 1 is "Settings", as
                // ManageMenuVisibleEnable expects.
                MenuItem cUpdateMenu = new MenuItem(Program._Translater.GetString("Software Update"));
                cUpdateMenu.MenuItems.Add(Program._Translater.GetString("Check now") + "...", new EventHandler(SofwareUpdate_CheckNowClick));
                cUpdateMenu.MenuItems.Add(Program._Translater.GetString("Settings") + "...", new EventHandler(SofwareUpdate_SettingsClick));
                _Menu.MenuItems.Add(cUpdateMenu);

                cUpdateMenu = new MenuItem(Program._Translater.GetString("Database Update"));
                cUpdateMenu.MenuItems.Add(Program._Translater.GetString("Check now") + "...", new EventHandler(DatabaseUpdate_CheckNowClick));
                cUpdateMenu.MenuItems.Add(Program._Translater.GetString("Settings") + "...", new EventHandler(DatabaseUpdate_SettingsClick));
                _Menu.MenuItems.Add(cUpdateMenu);

                _Menu.MenuItems.Add(new MenuItem("-"));

                _Menu.MenuItems.Add(new MenuItem(Program._Translater.GetString("License") + "...", new EventHandler(TintWiseStarter_LicenseClick)));
                
                // The Status item exists only when the driver is invisible and has a status page,
                // so it comes after all the fixed indexes.
                if (_TwDrv != null && _TwDrv.IsInvisible && _TwDrv.HasStatusPage)
                {
                    _Menu.MenuItems.Add(new MenuItem(Program._Translater.GetString("Status") + "...", new EventHandler(TintWiseStarter_StatusClick)));
                }

                // Replaces the empty menu assigned in the constructor, then applies visibility at
                // once.
                _Icon.ContextMenu = _Menu;

                ManageMenuVisibleEnable();
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        /// <summary>
        /// Fills instance 0's driver list with four internal drivers, then with plug-ins found in
        /// subfolders of the plugin path. It returns true unless an exception occurs; a missing or
        /// empty plugin path does not count as a failure.
        /// </summary>
        private bool LoadAvailableDrivers()
        {
            bool cReturn = false;
            try
            {
                _Settings.Instances[0].AvailableDrivers.Add(new PCPInternalPOSDriver());
                _Settings.Instances[0].AvailableDrivers.Add(new NewtonInternalPOSDriver());
                _Settings.Instances[0].AvailableDrivers.Add(new ManualInternalPOSDriver());
                _Settings.Instances[0].AvailableDrivers.Add(new TextFileInternalPOSDriver());


                cReturn = true;

                // Each direct subfolder is searched for plug-ins; files directly in the root
                // folder are not scanned.
                if (Settings.ExternalDriverPluginPath != "" && System.IO.Directory.Exists(Settings.ExternalDriverPluginPath))
                {
                    List<Statics.PluginServices.AvailablePlugin> cPluginsAvailable = null;
                    DirectoryInfo cDirInfo = null;

                    DirectoryInfo cRootDirInfo = new DirectoryInfo(Settings.ExternalDriverPluginPath);
                    string cRootDirInfoName = cRootDirInfo.Name;

                    string cDirectoryRelativePath = "";

                    foreach (string cDirectoryPath in System.IO.Directory.GetDirectories(Settings.ExternalDriverPluginPath))
                    {
                        cDirInfo = new DirectoryInfo(cDirectoryPath);
                        // The relative path is the root folder name plus the subfolder name, for
                        // example "Plugins\X" for a subfolder X. AppendPrivatePath adds it to the
                        // app domain's private probing path, which is relative to the application
                        // base directory.
                        cDirectoryRelativePath = Path.Combine(cRootDirInfoName, cDirInfo.Name);

                        AppDomain.CurrentDomain.AppendPrivatePath(cDirectoryRelativePath);

                        // Only types implementing CyleLia are instantiated. A null instance
                        // is skipped silently.
                        cPluginsAvailable = Statics.PluginServices.findPlugins(cDirInfo.FullName, "CyleLia");
                        if (cPluginsAvailable.Count > 0)
                        {
                            foreach (Statics.PluginServices.AvailablePlugin cPluginAvailable in cPluginsAvailable)
                            {
                                string cDllName = new FileInfo(new FileInfo(cPluginAvailable.assemblyPath).Name).Name;

                                CyleLia cPlugin = (CyleLia)Statics.PluginServices.createInstance(cPluginAvailable);
                                if (cPlugin != null)
                                {
                                    _Settings.Instances[0].AvailableDrivers.Add(cPlugin);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);

                cReturn = false;
            }

            try
            {
                // Only a failed load is logged here, at warning level.
                if (cReturn == false)
                    _Log.Warn("Unable to load available drivers...TintWiseStarter will be closed");
            }
            catch
            {
            }
            return cReturn;
        }

        /// <summary>
        /// Writes one tab-separated main log line, with a DEMOMODE tag when the driver is in DEMO.
        /// With a null driver the exception is logged instead.
        /// </summary>
        private void LogProductionTerminatedOnMainLog()
        {
            try
            {
                string cLogLine = "MainLogEntry\tDispenser\tDispenseProductionTerminated";
                cLogLine +=  (_TwDrv.ConnectionState == BelvaNo.E_ConnectionState.DEMO) ? "\t-DEMOMODE-" : "";
                _Log.Info(cLogLine);
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        /// <summary>
        /// Reads dispenser data from the connected boards. When pSetLicenseData is true, it copies
        /// the first successful read into instance 0 and the driver ini. Every step is logged to
        /// instance 0's log file, and no exception leaves the method.
        /// </summary>
        private void LoadLicenseDataFromBoard(bool pSetLicenseData)
        {
            SynchTestPOS cTestPOS = null;
            try
            {
                if (_Settings != null && _Settings.Instances != null && _Settings.Instances.Count > 0)
                {
                    System.IO.StreamWriter cWriter = null;
                    string cFunctionName = "LoadLicenseDataFromBoard";

                    try
                    {
                        // The log file is opened in append mode and closed at the end of this
                        // block.
                        cWriter = new System.IO.StreamWriter(new FileInfo(_Settings.Instances[0].LogFileFullPath).FullName, true);

                        // Without a selected driver, the first available driver's index is chosen,
                        // so AvailableDrivers must already be loaded.
                        if (_Settings.Instances[0].SelectedDriver == null)
                        {
                            _Settings.Instances[0].SelectedDriverIndex = _Settings.Instances[0].AvailableDrivers[0].DevelopedDriverIndex;
                        }
                        if (_Settings.Instances[0].SelectedDriver != null && _Settings.Instances[0].SelectedDriver.IsInternal)
                        {
                            // Board reading applies only to internal drivers and to dispenser
                            // types other than the six listed Gammax types. Those types get a "Not
                            // required" log entry.
                            if (_Settings.Instances[0].DispenserType != HERO_License.SoftwareLicenses.E_TintWisePosSubID.Gammax2
                                                                     && _Settings.Instances[0].DispenserType != HERO_License.SoftwareLicenses.E_TintWisePosSubID.Gammax2Performance
                                                                     && _Settings.Instances[0].DispenserType != HERO_License.SoftwareLicenses.E_TintWisePosSubID.GammaxPerformance
                                                                     && _Settings.Instances[0].DispenserType != HERO_License.SoftwareLicenses.E_TintWisePosSubID.GammaxPerformance8
                                                                     && _Settings.Instances[0].DispenserType != HERO_License.SoftwareLicenses.E_TintWisePosSubID.GammaxS
                                                                     && _Settings.Instances[0].DispenserType != HERO_License.SoftwareLicenses.E_TintWisePosSubID.GammaxS8
                                                                     )
                            {
                                string cPath = Statics.GalraTo.TintWiseARCHIDriverINIConfigurationPath;
                                // A missing value reads as 0. A non-numeric NumberOfCircuits value
                                // throws here, and the exception is written to the log file.
                                int cCanistersCount = int.Parse(Statics.INIFile.ReadINIValue(cPath, "Parameters", "NumberOfCircuits", "0"));
                                // Demo mode counts as active only for the exact string "-1".
                                bool cAlreadyInDemo = Statics.INIFile.ReadINIValue(cPath, "Parameters", "DemoMode", "0").Equals("-1", StringComparison.OrdinalIgnoreCase);

                                // Skipped for calibration vehicle licenses and when the ini
                                // already shows demo mode.
                                if (_Settings.Instances[0].LicenseUsageType != HERO_License.SoftwareLicenses.E_TintWiseLicenseUsageType.ForCalibrationVehicle && !cAlreadyInDemo)
                                {
                                    try
                                    {
                                        string cSynchDataDir = Path.Combine(Statics.GalraTo.HERODataPath, "POSLicenseDataFromBoard");
                                        if (!System.IO.Directory.Exists(cSynchDataDir))
                                        {
                                            System.IO.Directory.CreateDirectory(cSynchDataDir);
                                        }

                                        // 0 canisters, which is also the default when the ini has
                                        // no value, is treated as 16.
                                        if (cCanistersCount == 0)
                                        {
                                            cCanistersCount = 16;
                                        }

                                        // cExit becomes true when boards are found, when a
                                        // connection with more than 16 canisters fails, or on the
                                        // pass that switches to 32. Example: with 16 canisters the
                                        // open fails, so the next pass uses 32 and is the last one
                                        // whatever its result.
                                        bool cExit = false;
                                        bool cMustTryWith16Canisters = false;
                                        while (!cExit)
                                        {
                                            if (cMustTryWith16Canisters)
                                            {
                                                cCanistersCount = 32;
                                                cExit = true;
                                            }
                                            cTestPOS = new SynchTestPOS(cCanistersCount, cSynchDataDir);

                                            LogMessage("Opening connection...(" + cCanistersCount.ToString() + ")", cFunctionName, cWriter);
                                            if (cTestPOS.OpenConnection())
                                            {
                                                // Zero boards is logged but does not set cExit.
                                                if (cTestPOS.PluggedTELREVEXBoardsCount > 0)
                                                {
                                                    cExit = true;
                                                    // There is one result per board; results and
                                                    // DataList entries are matched by index.
                                                    List<E_ReadWriteResult> cReadResultList = cTestPOS.Read();

                                                    if (pSetLicenseData)
                                                    {
                                                        bool cDataHasBeenRead = false;
                                                        // Only the first board with an Ok result is used;
                                                        // later boards are only logged.
                                                        for (int i = 0; i < cTestPOS.DataList.Count && ! cDataHasBeenRead; i++)
                                                        {
                                                            if (cReadResultList[i] == E_ReadWriteResult.Ok)
                                                            {
                                                                _Settings.Instances[0].DispenserCanisters = cTestPOS.DataList[i].CanistersNumber;
                                                                Statics.INIFile.WriteINIValue(cPath, "Parameters", "NumberOfCircuits", cTestPOS.DataList[i].CanistersNumber.ToString());
                                                                // The board count is canisters / 17 + 1 in integer
                                                                // arithmetic: 16 gives 1, 17 gives 2, 32 gives 2, 34
                                                                // gives 3.
                                                                Statics.INIFile.WriteINIValue(cPath, "Parameters", "NumberOfElBoards", ((cTestPOS.DataList[i].CanistersNumber / 17) + 1).ToString());

                                                                _Settings.Instances[0].DispenserType = HERO_License.SoftwareLicenses.TintWisePosLicense.DispenserTypesEnumAssociations.GetEnumValueFromIndex(cTestPOS.DataList[i].DispenserType);
                                                                // The serial number string must be numeric.
                                                                // Otherwise int.Parse throws, after the earlier
                                                                // fields were already written, and the empty catch
                                                                // around the board loop swallows the exception.
                                                                _Settings.Instances[0].Matricola = int.Parse(cTestPOS.DataList[i].SerialNumber);

                                                                cDataHasBeenRead = true;
                                                            }
                                                        }
                                                    }


                                                    string cString = "";
                                                    // Builds one summary such as "Board index 0:
                                                    // Canisters number = 16; ...; Board index 1:
                                                    // PortNotOpen; ", with "; " after every entry. A
                                                    // non-Ok result adds only its enum name.
                                                    for (int i = 0; i < cReadResultList.Count; i++, cString += "; ")
                                                    {
                                                        cString += "Board index " + i.ToString() + ": ";
                                                        switch (cReadResultList[i])
                                                        {
                                                            case E_ReadWriteResult.Ok:
                                                                cString += string.Format("Canisters number = {0}; DispenserType = {1}; Serial number = {2}", cTestPOS.DataList[i].CanistersNumber, cTestPOS.DataList[i].DispenserType, cTestPOS.DataList[i].SerialNumber);
                                                                break;
                                                            case E_ReadWriteResult.Nothing:
                                                            case E_ReadWriteResult.NakDetected:
                                                            case E_ReadWriteResult.NoSyncByte:
                                                            case E_ReadWriteResult.DecryptionFailed:
                                                            case E_ReadWriteResult.PortNotOpen:
                                                            default:
                                                                cString += cReadResultList[i].ToString();
                                                                break;
                                                        }
                                                    }

                                                    LogMessage("Read data : " + cString, cFunctionName, cWriter);
                                                }
                                                else
                                                {
                                                    LogMessage("0 boards detected", cFunctionName, cWriter);
                                                }
                                            }
                                            else
                                            {
                                                LogMessage("Connection failed", cFunctionName, cWriter);
                                                // With 16 or fewer canisters, a failed open
                                                // schedules one more try with 32; a larger count
                                                // ends the loop.
                                                if (cCanistersCount <= 16)
                                                {
                                                    cMustTryWith16Canisters = true;
                                                }
                                                else
                                                {
                                                    cExit = true;
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    // The last SynchTestPOS created is disposed whether the loop
                                    // ended normally or threw.
                                    try
                                    {
                                        if (cTestPOS != null)
                                        {
                                            cTestPOS.Dispose();
                                            cTestPOS = null;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                else
                                {
                                    LogMessage("Demo mode = true", cFunctionName, cWriter);
                                }
                            }
                            else
                            {
                                LogMessage("Not required", cFunctionName, cWriter);
                            }
                        }
                    }
                    catch (Exception cError)
                    {
                        LogMessage(cError.ToString(), cFunctionName, cWriter);
                    }

                    if (cWriter != null)
                    {
                        cWriter.Close();
                        cWriter.Dispose();
                        cWriter = null;
                    }
                }
            }
            catch
            {
                // Final fallback: it only disposes the test object and logs nothing.
                try
                {
                    if (cTestPOS != null)
                    {
                        cTestPOS.Dispose();
                        cTestPOS = null;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Appends a line of the form "date&lt;TAB&gt;time&lt;TAB&gt;caller: message", using the
        /// current culture's short date and long time. A null writer makes it a no-op, and write
        /// errors are swallowed.
        /// </summary>
        private void LogMessage(string pMessage, string pCallerFunction, System.IO.StreamWriter pWriter)
        {
            try
            {
                if (pWriter != null)
                {
                    pWriter.WriteLine(DateTime.Now.ToShortDateString() + "\t" + DateTime.Now.ToLongTimeString() + "\t" + pCallerFunction + ": " + pMessage);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Applies visibility and enabled state to the tray menu based on login type, licenses and
        /// process status, under _LockObject. It returns without changes while _Loading is true,
        /// and it depends on the fixed item order built by LanguageChanged.
        /// </summary>
        private bool ManageMenuVisibleEnable()
        {
            bool cReturn = false;
            try
            {
                if (!_Loading)
                {
                    lock (_LockObject)
                    {

                        //Manage Update menu
                        bool cEnableUpdateMenu = false;

                        // Only HEROLogin and CustomerAdministrator may see the update submenus.
                        if (_LoginType == E_LoginType.CustomerAdministrator || _LoginType == E_LoginType.HEROLogin)
                            cEnableUpdateMenu = true;

                        // The software update submenu needs an allowed login and a licensed update
                        // download.
                        if (cEnableUpdateMenu && _Settings.IsUpdateDownloadLicensed())
                        {
                            _Menu.MenuItems[_UpdateMenuItemStartingIndex + 1].Visible = true;
                        }
                        else
                        {
                            _Menu.MenuItems[_UpdateMenuItemStartingIndex + 1].Visible = false;
                        }

                        // The database update submenu needs an allowed login plus either instance
                        // 0's UpdateDownload flag or an Update.xml file.
                        if (cEnableUpdateMenu && _Instances[0].License.GetFlag(HERO_License.SoftwareLicenses.E_TintWisePosLicenseFlags.UpdateDownload))
                        {
                            _Menu.MenuItems[_UpdateMenuItemStartingIndex + 2].Visible = true;
                        }
                        else if (cEnableUpdateMenu && File.Exists(Statics.GalraTo.TintWiseCurrentStandardDBPath + "\\UpdateData\\Update.xml"))
                        {
                            _Menu.MenuItems[_UpdateMenuItemStartingIndex + 2].Visible = true;
                        }
                        else
                        {
                            _Menu.MenuItems[_UpdateMenuItemStartingIndex + 2].Visible = false;
                        }

                        // The separator before the submenus is shown only when at least one of
                        // them is visible.
                        _Menu.MenuItems[_UpdateMenuItemStartingIndex + 0].Visible = (_Menu.MenuItems[_UpdateMenuItemStartingIndex + 1].Visible || _Menu.MenuItems[_UpdateMenuItemStartingIndex + 2].Visible);

                        bool cThereIsARunImInstance = false;
                        // Instance items are enabled for every known status, while Unknown leaves
                        // the item as it was. A RIMInstance status is also recorded for the step
                        // below.
                        for (int i = 0; i < _Instances.Count; i++)
                        {
                            switch (_Instances[i].Status)
                            {
                                case E_ProcessStatus.RIMInstance:
                                    cThereIsARunImInstance = true;
                                    _Menu.MenuItems[i].Enabled = true;
                                    break;

                                case E_ProcessStatus.Running:
                                    _Menu.MenuItems[i].Enabled = true;
                                    break;

                                case E_ProcessStatus.Starting:
                                    _Menu.MenuItems[i].Enabled = true;
                                    break;

                                case E_ProcessStatus.Stopping:
                                case E_ProcessStatus.Stopped:
                                    _Menu.MenuItems[i].Enabled = true;
                                    break;

                                case E_ProcessStatus.Unknown:
                                    break;
                            }
                        }
                        
                        // While any instance is in RIMInstance, every top-level item is disabled,
                        // including the separators and License.
                        if (cThereIsARunImInstance)
                        {
                            for (int i = 0; i < _Menu.MenuItems.Count; i++)
                            {
                                _Menu.MenuItems[i].Enabled = false;
                            }
                        }
                        else
                        {
                            // Otherwise the item directly after the instance items is enabled. The
                            // License item is found by its translated text, so if the text does
                            // not match, that item is left as it is.
                            _Menu.MenuItems[_Instances.Count].Enabled = true;

                            int itemLicenseIndex = GetMenuItemIndex(Program._Translater.GetString("License") + "...");
                            if (itemLicenseIndex >= 0)
                                _Menu.MenuItems[itemLicenseIndex].Enabled = true;

                            //Manage Update Menu
                            if (_Menu.MenuItems[_UpdateMenuItemStartingIndex + 1].Visible)
                            {
                                _Menu.MenuItems[_UpdateMenuItemStartingIndex + 1].Enabled = true;
                                _Menu.MenuItems[_UpdateMenuItemStartingIndex + 1].MenuItems[1].Enabled = true;
                                try
                                {
                                    // "Check now" needs updates enabled and a completed first
                                    // load; "Settings" is always enabled while the submenu is
                                    // visible. Any error disables "Check now".
                                    _Menu.MenuItems[_UpdateMenuItemStartingIndex + 1].MenuItems[0].Enabled = (_Settings.UpdateEnable && !_Settings.UpdateInfo.IsFirstLoad);
                                }
                                catch (Exception cExcError)
                                {
                                    _Log.Error("Runtime error", cExcError);
                                    _Menu.MenuItems[_UpdateMenuItemStartingIndex + 1].MenuItems[0].Enabled = false;
                                }
                            }
                            else
                            {
                                _Menu.MenuItems[_UpdateMenuItemStartingIndex + 1].Enabled = false;
                            }

                            if (_Menu.MenuItems[_UpdateMenuItemStartingIndex + 2].Visible)
                            {
                                _Menu.MenuItems[_UpdateMenuItemStartingIndex + 2].Enabled = true;
                                _Menu.MenuItems[_UpdateMenuItemStartingIndex + 2].MenuItems[1].Enabled = true;
                                try
                                {
                                    // Same rule for the database submenu, using instance 0's
                                    // settings.
                                    _Menu.MenuItems[_UpdateMenuItemStartingIndex + 2].MenuItems[0].Enabled = (_Settings.Instances[0].UpdateEnable && !_Settings.Instances[0].UpdateInfo.IsFirstLoad);
                                }
                                catch (Exception cExcError)
                                {
                                    _Log.Error("Runtime error", cExcError);
                                    _Menu.MenuItems[_UpdateMenuItemStartingIndex + 2].MenuItems[0].Enabled = false;
                                }
                            }
                            else
                            {
                                _Menu.MenuItems[_UpdateMenuItemStartingIndex + 2].Enabled = false;
                            }
                        }
                    }
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                cReturn = false;
            }

            return cReturn;
        }

        /// <summary>
        /// Asks the hosted UI to show its main page, and logs the window state before and after
        /// together with the untyped result.
        /// </summary>
        private void MaximizePOS()
        {
            try
            {
                _Log.DebugFormat("Maximize POS required - Current main page status = {0}", _TintWiseCL.CurrentWindowState);

                dynamic cMaximizeResult = _TintWiseCL.SetMainPageVisible(true);

                _Log.DebugFormat("Maximize POS command result: {0} - Current main page status = {1}", cMaximizeResult, _TintWiseCL.CurrentWindowState);
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        /// <summary>
        /// Acts only once the UI has started. It records the index, then closes the UI, so that
        /// when Instance_ProcessExited later reports this index it relaunches instead of ending the
        /// program. Before UIStarted the request is ignored.
        /// </summary>
        private void RestartInstance(int pIndex)
        {
            try
            {
                if (_TintWiseStartStatus == E_TintWiseCLStartStatus.UIStarted)
                {
                    _RestartingInstance = pIndex;
                    ForceInstanceToExit(pIndex);
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        /// <summary>
        /// Builds "Closing application to install" followed by the manager's text tag (or its
        /// section name when the tag is empty) and the update version. It records CloseForUpdate
        /// for instance 0, so a click on this balloon does nothing further.
        /// </summary>
        private void ShowClosingBaloon(UpgradeDownloadManager pManager)
        {
            try
            {
                string cClosingBaloonMsg = Program._Translater.GetString("Closing application to install") + " ";
                if (pManager.TextTag != "")
                {
                    cClosingBaloonMsg += pManager.TextTag + " " + pManager.Downloader.UpdateFileVersion.ToString();
                }
                else
                {
                    cClosingBaloonMsg += pManager.Downloader.SectionName + " " + pManager.Downloader.UpdateFileVersion.ToString();
                }

                _BaloonInformation.Info = E_BaloonInformation.CloseForUpdate;
                _BaloonInformation.InstanceIndex = 0;
                _Icon.ShowBalloonTip(Utilities.BaloonTimeout, Program._Translater.GetString("Information"), cClosingBaloonMsg, ToolTipIcon.Info);
            }
            catch (Exception cExcErr)
            {
                throw cExcErr;
            }
        }

        /// <summary>
        /// Opens the license dialog without ending the program afterwards.
        /// </summary>
        private void ShowLicense()
        {
            try
            {
                ShowLicense(false);
            }
            catch (Exception cExcErr)
            {
                throw cExcErr;
            }
        }

        /// <summary>
        /// Shows the modal license dialog, one at a time. It then restarts each instance whose
        /// RestartNeeded flag was set during the dialog, and ends the program when asked to and
        /// only one instance exists.
        /// </summary>
        private void ShowLicense(bool pCloseIfExpired)
        {
            try
            {
                if (!_ShowingLicense)
                {
                    _ShowingLicense = true;
                    // The flags are cleared first, so only changes made while the dialog is open
                    // trigger restarts.
                    for (int i = 0; i < _Settings.Instances.Count; i++)
                        _Settings.Instances[i].RestartNeeded = false;

                    frmLicense cLicenseDlg = new frmLicense(this);
                    DialogResult cDlgResult = cLicenseDlg.ShowDialog();
                    // The dialog result is read before Dispose is called.
                    cLicenseDlg.Dispose();
                    if (cDlgResult == DialogResult.OK)
                    {
                        ManageMenuVisibleEnable();
                    }

                    for (int i = 0; i < _Settings.Instances.Count; i++)
                    {
                        if (_Settings.Instances[i].RestartNeeded)
                            RestartInstance(i);
                    }

                    // ExitProgram does not return, so _ShowingLicense is not reset on that path.
                    if (_Instances.Count == 1 && pCloseIfExpired)
                        ExitProgram();

                    _ShowingLicense = false;
                }
            }
            catch (Exception cExcErr)
            {
                throw cExcErr;
            }
        }

        /// <summary>
        /// Shows a license balloon for a trial or expired license of the given instance and may
        /// open the license dialog. Other license types and out-of-range indexes do nothing.
        /// </summary>
        private void ShowLicenseBaloon(int pIndex)
        {
            try
            {
                if (pIndex >= 0 && pIndex < _Instances.Count && _Instances[pIndex].License != null)
                {
                    bool cNeeedToClose = false;
                    HERO_License.SoftwareLicenses.TintWisePosLicense cLicense = (HERO_License.SoftwareLicenses.TintWisePosLicense)_Instances[pIndex].License;
                    string cInformation = "";
                    string cCaption = Program._Translater.GetString("HERO TintWise POS License");
                    ToolTipIcon cToolTipIcon = ToolTipIcon.Info;
                    bool cToolTipOpenThisMenu = false;

                    switch (cLicense.LicenseType)
                    {
                        case HERO_License.E_SoftwareLicenseType.Trial:
                            _BaloonInformation.Info = E_BaloonInformation.License;
                            // Trial thresholds: 10 days or fewer turn the icon into a warning, and
                            // 5 days or fewer also open the dialog. Example: 7 days gives a
                            // warning balloon only, 3 days a warning plus the dialog, 12 days an
                            // info balloon.
                            if (cLicense.TrialDaysLeft <= 10)
                            {
                                cToolTipIcon = ToolTipIcon.Warning;
                                cToolTipOpenThisMenu = cLicense.TrialDaysLeft <= 5;
                            }
                            else
                            {
                                cToolTipIcon = ToolTipIcon.Info;
                                cToolTipOpenThisMenu = false;
                            }
                            cInformation = _Settings.Instances[pIndex].Description + ": " + Program._Translater.GetString("The license will expire in") + " " + cLicense.TrialDaysLeft + " " + Program._Translater.GetString("days") + ", " + Program._Translater.GetString("Please provide for registration");
                            break;

                        // Expired: an error balloon, the dialog opened at once, and the program
                        // ends after it when only one instance exists. Info is reset to None, so
                        // clicking this balloon does nothing.
                        case HERO_License.E_SoftwareLicenseType.Expired:
                            _BaloonInformation.Info = E_BaloonInformation.None;
                            cToolTipIcon = ToolTipIcon.Error;
                            cToolTipOpenThisMenu = true;
                            cNeeedToClose = true;
                            cInformation = _Settings.Instances[pIndex].Description + ": " + Program._Translater.GetString("License expired") + ", " + Program._Translater.GetString("Please provide for registration");
                            break;
                    }

                    if (cInformation != "")
                    {
                        _BaloonInformation.InstanceIndex = pIndex;

                        _Settings.Instances[pIndex].LogRegistrationEventOnDriverLog("ShowLicenseBaloon", cLicense.LicenseType.ToString(), cInformation);
                        _Log.InfoFormat("ShowLicenseBaloon Type={0}, Info={1}", cLicense.LicenseType.ToString(), cInformation);

                        // The balloon is shown for 3000 ms; a click on it is routed by the
                        // _BaloonInformation set above.
                        _Icon.ShowBalloonTip(3000, cCaption, cInformation, cToolTipIcon);
                    }

                    if (cToolTipOpenThisMenu)
                    {
                        ShowLicense(_Instances.Count == 1 && cNeeedToClose);
                    }
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        /// <summary>
        /// Modal update-settings dialog for either the global settings or instance 0's settings. On
        /// OK the settings are saved and the menu refreshed.
        /// </summary>
        private void ShowSettings(IUpdateSettings pUpdateSettings)
        {
            try
            {
                frmUpdateSettings cDlg = new frmUpdateSettings(pUpdateSettings, Settings.Instances[0]);
                DialogResult cResult = cDlg.ShowDialog();
                cDlg.Dispose();

                if (cResult == System.Windows.Forms.DialogResult.OK)
                {
                    _Settings.Save();
                    ManageMenuVisibleEnable();
                }
            }
            catch (Exception cExcErr)
            {
                throw cExcErr;
            }
        }

        /// <summary>
        /// Copies the login level's enable flags into a bool array indexed by E_LoginPermissions
        /// and hands it to the driver. Permission value n reads cLevelEnable[n + 1], so permission
        /// 0 takes element 1.
        /// </summary>
        private void UpdateAvailableOptions(NIT_Login pCurrentLogin)
        {
            try
            {
                Array LoginValues = Enum.GetValues(typeof(E_LoginPermissions));
                bool[] cPermissionsLogin = new bool[LoginValues.Length];

                foreach (E_LoginPermissions cPermission in LoginValues)
                {
                    cPermissionsLogin[(int)cPermission] = pCurrentLogin.CurrentLevel.cLevelEnable[(int)cPermission + 1];
                }

                _TwDrv.CurrentLoginAvailableOptions.LoginAvailableOptions = cPermissionsLogin;

            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        /// <summary>
        /// Converts a database unit into a display unit. Fraction 1 gives a SingleBlockUnit with
        /// Factor and the code as its symbol. Otherwise ShowFractional gives a FractionUnit, and
        /// failing that a SingleBlockUnit with Conversion as the factor and no symbol. Minimum and
        /// maximum digits both equal Decimals, and on error the method returns null.
        /// </summary>
        private IUnit GetConvertedHUnit(NIT_DBDrv.Class_Unit pPOSUnit)
        {
            IUnit cReturn = null;
            try
            {
                if (pPOSUnit.Fraction == 1f)
                {
                    SingleBlockUnit cSingleBlockUnit = new SingleBlockUnit();
                    cSingleBlockUnit.Factor = pPOSUnit.Factor;
                    cSingleBlockUnit.Symbol = pPOSUnit.Code;
                    cSingleBlockUnit.Code = pPOSUnit.Code;
                    cSingleBlockUnit.Description = pPOSUnit.Description;
                    cSingleBlockUnit.Id = pPOSUnit.ID;
                    cSingleBlockUnit.IsByWeight = pPOSUnit.ByWeight;
                    cSingleBlockUnit.MinDigits = pPOSUnit.Decimals;
                    cSingleBlockUnit.MaxDigits = pPOSUnit.Decimals;

                    cReturn = cSingleBlockUnit;
                }
                else if (pPOSUnit.ShowFractional)
                {
                    FractionUnit cFractionUnit = new FractionUnit();
                    cFractionUnit.Factor = pPOSUnit.Factor;
                    cFractionUnit.Fraction = pPOSUnit.Fraction;
                    cFractionUnit.IntegerSymbol = pPOSUnit.Fraction_Symbol;
                    cFractionUnit.Code = pPOSUnit.Code;
                    cFractionUnit.Description = pPOSUnit.Description;
                    cFractionUnit.Id = pPOSUnit.ID;
                    cFractionUnit.IsByWeight = pPOSUnit.ByWeight;
                    cFractionUnit.MinDigits = pPOSUnit.Decimals;
                    cFractionUnit.MaxDigits = pPOSUnit.Decimals;

                    cReturn = cFractionUnit;
                }
                else
                {
                    SingleBlockUnit cConversionUnit = new SingleBlockUnit();
                    cConversionUnit.Factor = pPOSUnit.Conversion;
                    cConversionUnit.Symbol = "";
                    cConversionUnit.Code = pPOSUnit.Code;
                    cConversionUnit.Description = pPOSUnit.Description;
                    cConversionUnit.Id = pPOSUnit.ID;
                    cConversionUnit.IsByWeight = pPOSUnit.ByWeight;
                    cConversionUnit.MinDigits = pPOSUnit.Decimals;
                    cConversionUnit.MaxDigits = pPOSUnit.Decimals;

                    cReturn = cConversionUnit;
                }
            }
            catch (Exception cError)
            {
                _Log.Error("Runtime error", cError);
            }
            return cReturn;
        }

        #endregion

        #region TwDrv Events

        /// <summary>
        /// Handlers in this region answer callbacks from the hosted UI, mostly by forwarding to the
        /// driver when one is loaded. Handlers started by a user action show errors to the user;
        /// background ones only log them.
        /// </summary>
        void _TintWiseCL_AutodiagnosticClicked()
        {
            try
            {
                if (_TwDrv != null)
                {
                    _TwDrv.ShowAutodiagnosticPage();
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        /// <summary>
        /// Only drivers with a separate calibration page react.
        /// </summary>
        void _TintWiseCL_CalibrationClicked()
        {
            try
            {
                if (_TwDrv != null)
                {
                    if (_TwDrv.HasSeparatedCalibrationPage)
                    {
                        _TwDrv.ShowCalibrationPage();
                    }
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        void _TintWiseCL_CancelWaitWindowRequest()
        {
            try
            {
                _BusyIndicator.Hide();
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        void _TintWiseCL_CanistersClicked()
        {
            try
            {
                if (_TwDrv != null)
                {
                    _TwDrv.ShowCanisters();
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        /// <summary>
        /// For each component of the converted formula, the colorant must be in the driver's
        /// available colorants and also be associated with some canister. Failing codes are listed
        /// as "C1; C2; ". Example: components A and B with B unassigned give rIsOk false and "B; ".
        /// On any exception pArgs is left unchanged.
        /// </summary>
        void _TintWiseCL_CheckAssociationRequest(ref TWCheckAssociationsArgs pArgs)
        {
            try
            {
                string cNotAssociatedString = "";
                bool cAllColorantsAreAssociated = true;

                TWDispenseRequestArgs cArgs = new TWDispenseRequestArgs();
                cArgs.pFormula = pArgs.pFormula;

                DispensingFormula cFormula = _Converter.GetDispensingFormula(cArgs);
                foreach (IRequiredFormulaComponent item in cFormula.Components)
                {
                    // A canister whose Association is null holds no colorant and is skipped.
                    if (!(_TwDrv.AvailableColorants.Any(c => c.ColorantCode.Equals(item.ColorantCode))
                        && _TwDrv.Canisters.Any(d => d.Association != null && d.Association.ColorantCode.Equals(item.ColorantCode))))
                    {
                        cAllColorantsAreAssociated = false;
                        cNotAssociatedString += string.Format("{0}; ", item.ColorantCode);
                    }
                }

                pArgs.rIsOk = cAllColorantsAreAssociated;
                pArgs.rNotAssociatedString = cNotAssociatedString;
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        /// <summary>
        /// Synchronizes the shared driver settings when the flag says they are not yet
        /// synchronized, then lets the driver decide on maintenance. pShowOnlyIfNeeded is passed
        /// through and the driver's answer is returned in rMaintenanceOk.
        /// </summary>
        void _TintWiseCL_CheckMaintenanceRequest(ref TWCheckMaintenanceArgs pArgs)
        {
            try
            {
                if (_TwDrv != null)
                {
                    if (!_IsTintWisePOSConfigurationSynchronized)
                    {
                        _CurrentPOSConfig = _TintWiseCL.GetCurrentTintWiseConfig();
                        if (_CurrentPOSConfig != null)
                        {
                            SynchExternalDrvSharedSettings();
                        }
                    }

                    pArgs.rMaintenanceOk = _TwDrv.ShowMaintenance(pArgs.pShowOnlyIfNeeded);
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        /// <summary>
        /// Replaces the driver's colorant list with the converted components of the UI's current
        /// database.
        /// </summary>
        void _TintWiseCL_ComponentsChanged(bool pIsOnMainLoad)
        {
            try
            {
                if (_TwDrv != null)
                {
                    _TwDrv.AvailableColorants = _Converter.GetAvailableColorants(_TintWiseCL.GetCurrentTintWiseDBDrv().cComponents);
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        /// <summary>
        /// A configuration change repeats the synchronization and language handling done at UI
        /// start, which also rebuilds the tray menu and the login watcher.
        /// </summary>
        void _TintWiseCL_ConfigurationChanged()
        {
            try
            {
                _CurrentPOSConfig = _TintWiseCL.GetCurrentTintWiseConfig();
                if (_CurrentPOSConfig != null)
                {
                    SynchExternalDrvSharedSettings();
                    LanguageChanged(_CurrentPOSConfig.Language);
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        /// <summary>
        /// Converts the request, logs the start of production, dispenses synchronously through the
        /// driver, then logs the end. With External report management, the driver's report is
        /// written back into the request. A null conversion result dispenses nothing.
        /// </summary>
        void _TintWiseCL_DispenseFormulaRequest(ref TWDispenseRequestArgs pFormula)
        {
            try
            {
                if (_TwDrv != null && _Converter != null)
                {
                    DispensingFormula cFormula = _Converter.GetDispensingFormula(pFormula);
                    if(cFormula != null)
                    {
                        LogProductionStartingOnMainLog(pFormula.pFormula);
                        IDispensingReport cReport = _TwDrv.DispenseFormula(cFormula);
                        LogProductionTerminatedOnMainLog();

                        if (_TwDrv.ReportManagement == E_ReportManagementMode.External && cReport != null)
                        {
                            if (_Converter.UpdateReport(pFormula, cReport))
                            {
                                _Log.Info("Report updated successfully");
                            }
                            else
                            {
                                _Log.Warn("Update dispense report failed");
                            }
                        }
                    }
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        void _TintWiseCL_DispenserSettingsClicked()
        {
            try
            {
                if (_TwDrv != null)
                {
                    _TwDrv.ShowSettings();
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        void _TintWiseCL_DispenserTestClicked()
        {
            try
            {
                if (_TwDrv != null)
                {
                    _TwDrv.ShowDispenserTests();
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        /// <summary>
        /// Returns the driver's ISS file path after replacing the Exportations folder under the log
        /// folder with a fresh, timestamped copy of the log files.
        /// </summary>
        void _TintWiseCL_ExportationISSFileRequest(ref TWStringRequestArgs pArgs)
        {
            try
            {
                if (_TwDrv != null)
                {
                    string cIssFile = _TwDrv.GetExportationIssFileFullPath();

                    string cExportationsFolder = Path.Combine(App.LogFolderPath, "Exportations");
                    if (Directory.Exists(cExportationsFolder))
                    {
                        // Any earlier export is removed completely, including its subfolders.
                        Directory.Delete(cExportationsFolder, true);
                    }
                    Directory.CreateDirectory(cExportationsFolder);

                    DateTime cExportationDateTime = DateTime.Now;
                    // The subfolder is named Year-Month-Day_Hour.Minute without zero padding, so
                    // 9:05 produces "_9.5".
                    cExportationsFolder = Path.Combine(cExportationsFolder, string.Format("{0}-{1}-{2}_{3}.{4}", cExportationDateTime.Year, cExportationDateTime.Month, cExportationDateTime.Day, cExportationDateTime.Hour, cExportationDateTime.Minute));
                    Directory.CreateDirectory(cExportationsFolder);

                    // Only files directly in the log folder are copied; the Exportations subfolder
                    // is not.
                    string[] cAllTintWiseLogFiles = Directory.GetFiles(App.LogFolderPath);
                    if (cAllTintWiseLogFiles != null)
                    {
                        FileInfo cFileInfo = null;
                        foreach (string cLogFile in cAllTintWiseLogFiles)
                        {
                            cFileInfo = new FileInfo(cLogFile);
                            System.IO.File.Copy(cFileInfo.FullName, Path.Combine(cExportationsFolder, cFileInfo.Name), true);
                        }
                    }

                    pArgs.rResult = cIssFile;
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        /// <summary>
        /// Handles an external command file. The formula string is converted when it is non-empty.
        /// An input file makes the driver produce the output file and possibly a report. The
        /// "terminated" log entry and the report update run only when both the formula and a report
        /// exist.
        /// </summary>
        void _TintWiseCL_ExternalCommandRequest(ref TWExtCmdArgs pArgs)
        {
            try
            {
                DispensingFormula cFormula = null;
                TWDispenseRequestArgs cArgs = null;
                if (pArgs.pFormula != "")
                {
                    cArgs = new TWDispenseRequestArgs();
                    cArgs.pFormula = pArgs.pFormula;

                    cFormula = _Converter.GetDispensingFormula(cArgs);
                }

                if (pArgs.pInputFile != "")
                {
                    IDispensingReport cReport = null;

                    LogProductionStartingOnMainLog(pArgs.pFormula);

                    pArgs.rOutputFile = _TwDrv.GetExternalCommandsOutputFile(pArgs.pInputFile, cFormula, ref cReport);

                    if (cFormula != null && cReport != null)
                    {
                        LogProductionTerminatedOnMainLog();

                        if (_TwDrv.ReportManagement == E_ReportManagementMode.External)
                        {
                            if (_Converter.UpdateReport(cArgs, cReport))
                            {
                                // The report is passed back to the caller only when the update
                                // succeeds.
                                pArgs.rReport = cArgs.rReport;
                                _Log.Info("Report successfully updated");
                            }
                            else
                            {
                                _Log.Warn("Update dispense report failed");
                            }
                        }
                    }
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        /// <summary>
        /// Sets rResult true only when the settings report an information page; otherwise rResult
        /// keeps the value it came with.
        /// </summary>
        void _TintWiseCL_InformationClicked(ref TWBooleanRequestArgs pArgs)
        {
            try
            {
                if (_Settings.HasInformationPage)
                {
                    pArgs.rResult = true;
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        void _TintWiseCL_IsBusyChanged(ref bool pIsBusy)
        {
            _TintWiseIsBusy = pIsBusy;
        }

        /// <summary>
        /// ON yields true; OFF, DEMO and a null driver yield false. Any other connection state
        /// leaves rResult unchanged.
        /// </summary>
        void _TintWiseCL_IsDriverConnectedRequest(ref TWBooleanRequestArgs pArgs)
        {
            try
            {
                if (_TwDrv != null)
                {
                    switch (_TwDrv.ConnectionState)
                    {
                        case BelvaNo.E_ConnectionState.ON:
                            pArgs.rResult = true;
                            break;
                        case BelvaNo.E_ConnectionState.OFF:
                        case BelvaNo.E_ConnectionState.DEMO:
                            pArgs.rResult = false;
                            break;
                    }
                }
                else
                {
                    pArgs.rResult = false;
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        void _TintWiseCL_LicenseClicked()
        {
            try
            {
                ShowLicense(false);
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        /// <summary>
        /// Derives _LoginType from the level ID and refreshes the menu when it exists. It then
        /// passes the level, operator and logout flag, plus the permission array, to the driver.
        /// </summary>
        void _TintWiseCL_LoginChanged(ref NIT_Login CurrentLogin)
        {
            try
            {
                short cLanguage = CurrentLogin.cDrvLanguage.CurrentLanguage;

                switch (CurrentLogin.CurrentLevel.ID)
                {
                    case 0:
                        _LoginType = E_LoginType.HEROLogin;
                        break;
                    case 1:
                        _LoginType = E_LoginType.CustomerAdministrator;
                        break;
                    default:
                        _LoginType = E_LoginType.Other;
                        break;
                }

                if (_Menu != null)
                {
                    ManageMenuVisibleEnable();
                }

                if (_TwDrv != null)
                {
                    _TwDrv.CurrentLoginAvailableOptions.CurrentLevelId = CurrentLogin.CurrentLevel.ID;
                    _TwDrv.CurrentLoginAvailableOptions.CurrentLevelName = CurrentLogin.CurrentLevel.LevelName;

                    // The operator ID is copied only when the operator has a level; otherwise the
                    // previous ID stays.
                    if (CurrentLogin.CurrentOperator.cLevel != null)
                        _TwDrv.CurrentLoginAvailableOptions.CurrentOperatorId = CurrentLogin.CurrentOperator.cLevel.ID;

                    _TwDrv.CurrentLoginAvailableOptions.CurrentOperatorName = CurrentLogin.CurrentOperator.OperatorName;
                    _TwDrv.CurrentLoginAvailableOptions.IsLogoutLevel = CurrentLogin.IsLogoutLevel;

                    UpdateAvailableOptions(CurrentLogin);
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        /// <summary>
        /// Writes the UI's log request to the starter log, including the Argument field only when
        /// it is non-empty.
        /// </summary>
        void _TintWiseCL_LogRequest(string pFamily, string pType, string pInformation, string pArgument)
        {
            try
            {
                if (string.IsNullOrEmpty(pArgument))
                {
                    _Log.InfoFormat("TintWise Log entry Family={0}; Type={1}; Information={2};", pFamily, pType, pInformation);
                }
                else
                {
                    _Log.InfoFormat("TintWise Log entry Family={0}; Type={1}; Information={2}; Argument={3}", pFamily, pType, pInformation, pArgument);
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        /// <summary>
        /// State 0 hides the main page and, for an invisible driver with a status page, its status
        /// window. State 2 shows that status window. Other states are only logged.
        /// </summary>
        void _TintWiseCL_MainPageWindowStateChanged(short pWindowState)
        {
            try
            {
                _Log.DebugFormat("Main page WindowState changed : {0}", pWindowState);

                bool cIsTwDrvStatus = _TwDrv != null && _TwDrv.IsInvisible && _TwDrv.HasStatusPage;

                if (pWindowState == 0)
                {
                    _TintWiseCL.SetMainPageVisible(false);
                    if (cIsTwDrvStatus)
                    {
                        _TwDrv.HideDispenserStatus();
                        _TwDrvStatusWindowVisibile = false;
                    }
                }
                else if (pWindowState == 2)
                {
                    if (cIsTwDrvStatus)
                    {
                        _TwDrv.ShowDispenserStatus(false);
                        _TwDrvStatusWindowVisibile = true;
                    }
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        void _TintWiseCL_ManualCommandsClicked()
        {
            try
            {
                if (_TwDrv != null)
                {
                    _TwDrv.ShowManualCommands();
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        void _TintWiseCL_ReportsClicked()
        {
            try
            {
                if (_TwDrv != null)
                {
                    if (_TwDrv.HasReportPage)
                    {
                        _TwDrv.ShowReport();
                    }
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        void _TintWiseCL_ShowWaitWindowRequest()
        {
            try
            {
                _BusyIndicator.Show();
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        /// <summary>
        /// Marks the UI as started, which enables restart and maximize handling. It then applies
        /// the configuration and language, shows the splash window unless /I was passed, and makes
        /// the main page visible when its state is 0.
        /// </summary>
        void _TintWiseCL_TintWiseUIStarted()
        {
            try
            {
                _Log.Info("UI started successfully");
                _TintWiseStartStatus = E_TintWiseCLStartStatus.UIStarted;

                _CurrentPOSConfig = _TintWiseCL.GetCurrentTintWiseConfig();
                if (_CurrentPOSConfig != null)
                {
                    SynchExternalDrvSharedSettings();
                    LanguageChanged(_CurrentPOSConfig.Language);
                }

                if (!_IsInvisibleArgument)
                {
                    _Log.Debug("Showing splash screen window");
                    // The splash window receives the UI object by reference.
                    _SplashWindow = new TintWiseSplashScreenWindow(ref _TintWiseCL);
                    _SplashWindow.Show();
                }
                else
                {
                    _Log.Debug("Is silent argument found");
                }

                if (_TintWiseCL.CurrentWindowState == 0)
                {
                    _TintWiseCL.SetMainPageVisible(true);
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        /// <summary>
        /// Builds label text for the last dispensed can and asks the UI to print it. Each colorant
        /// is formatted with the configured component unit: fractional units use millilitres, and
        /// other units use grams when by weight, else millilitres. Lines look like "C1:value " and
        /// "C1:value\n"; a colorant with nothing dispensed gets only "C1:".
        /// </summary>
        void _TwDrv_PrintLabelRequired(object sender, PrintLabelRequiredEventArgs e)
        {
            try
            {
                // A null _CurrentPOSConfig throws here, so no label is printed and the exception
                // is logged.
                int cUnitId = _CurrentPOSConfig.UnitIDComponents;
                NIT_DBDrv.Class_Unit cUnit = _TintWiseCL.GetCurrentTintWiseCustomDBDrv().cUnits.FindUnit(cUnitId);


                TWPrintOneLabelArgs cPrintArgs = new TWPrintOneLabelArgs();

                if (e.LastDispensedCan != null)
                {
                    cPrintArgs.pHasReport = true;

                    IUnit cUnitConversion;
                    foreach (IDispensedFormulaComponent cComponent in e.LastDispensedCan.Colorants)
                    {
                        if (cUnit.ShowFractional)
                        {
                            FractionUnit cFractionConversion = new FractionUnit();
                            cFractionConversion.Code = cUnit.Code;
                            cFractionConversion.Factor = cUnit.Factor;
                            cFractionConversion.Fraction = cUnit.Fraction;
                            cFractionConversion.IntegerSymbol = cUnit.Fraction_Symbol;
                            cFractionConversion.MinDigits = 1;
                            cFractionConversion.MaxDigits = cUnit.Decimals;

                            cUnitConversion = cFractionConversion;
                            cUnitConversion.Number = cComponent.DispensedMl;
                        }
                        else
                        {
                            SingleBlockUnit cSingleBlockConversion = new SingleBlockUnit();
                            cSingleBlockConversion.Code = cUnit.Code;
                            cSingleBlockConversion.Factor = cUnit.Factor;
                            cSingleBlockConversion.Fraction = cUnit.Fraction;
                            cSingleBlockConversion.Symbol = cUnit.Code;
                            cSingleBlockConversion.MinDigits = 1;
                            cSingleBlockConversion.MaxDigits = cUnit.Decimals;
                            cSingleBlockConversion.IsByWeight = cUnit.ByWeight;

                            cUnitConversion = cSingleBlockConversion;

                            if (cUnit.ByWeight)
                            {
                                cUnitConversion.Number = cComponent.DispensedG;
                            }
                            else
                            {
                                cUnitConversion.Number = cComponent.DispensedMl;
                            }
                        }

                        if (cComponent.DispensedMl > 0 || cComponent.DispensedG > 0)
                        {
                            cPrintArgs.pReportOneLine  += string.Format("{0}:{1} ", cComponent.ColorantCode, cUnitConversion.ViewFullString);
                            cPrintArgs.pReportMoreLines += string.Format("{0}:{1}\n", cComponent.ColorantCode, cUnitConversion.ViewFullString);
                        }
                        else
                        {
                            cPrintArgs.pReportOneLine += string.Format("{0}:", cComponent.ColorantCode);
                            cPrintArgs.pReportMoreLines += string.Format("{0}:\n", cComponent.ColorantCode);
                        }
                    }
                }
                else
                {
                    // Without a can, the label is printed without report text.
                    cPrintArgs.pHasReport = false;
                }

                _TintWiseCL.PrintOneDispensingLabel(ref cPrintArgs);
            }
            catch (Exception cError)
            {
                _Log.Error("Runtime error", cError);
            }
        }

        /// <summary>
        /// Handles a restart request from the driver: instance 0 is flagged, and RestartInstance(0)
        /// closes the UI, which happens only once the UI has started.
        /// </summary>
        void _TwDrv_RestartApplicationNeeded(object sender, EventArgs e)
        {
            try
            {
                _Log.Info("Restart application required from low level driver");
                _Settings.Instances[0].RestartNeeded = true;
                RestartInstance(0);
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        #endregion TwDrv Events

        #region Menù Events

        /// <summary>
        /// Shows the main page when the UI has started and its window state is not 1. _Loading
        /// keeps menu refreshes quiet in the meantime, and the menu is refreshed once at the end.
        /// </summary>
        private void TintWiseStarter_InstanceClick(object sender, EventArgs e)
        {
            try
            {
                _Loading = true;

                MenuItem cMenu = (MenuItem)sender;
                
                if (_TintWiseStartStatus == E_TintWiseCLStartStatus.UIStarted)
                {
                    if (_TintWiseStartStatus == E_TintWiseCLStartStatus.UIStarted)
                    {
                        if(_TintWiseCL.CurrentWindowState != 1)
                        {
                            MaximizePOSCommand.Execute(null);
                        }
                    }
                }

                _Loading = false;
                ManageMenuVisibleEnable();
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        /// <summary>
        /// Opens the software update progress form; nothing happens if that manager was not
        /// created.
        /// </summary>
        private void SofwareUpdate_CheckNowClick(object sender, EventArgs e)
        {
            try
            {
                if (_SoftwareUpdateManager != null)
                {
                    _SoftwareUpdateManager.ShowProgressForm();
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        private void SofwareUpdate_SettingsClick(object sender, EventArgs e)
        {
            try
            {
                ShowSettings(_Settings);
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        /// <summary>
        /// Uses only the first database update manager.
        /// </summary>
        private void DatabaseUpdate_CheckNowClick(object sender, EventArgs e)
        {
            try
            {
                if (_UpdateManager.Count > 0 && _UpdateManager[0] != null)
                {
                    _UpdateManager[0].ShowProgressForm();
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        private void DatabaseUpdate_SettingsClick(object sender, EventArgs e)
        {
            try
            {
                ShowSettings(_Settings.Instances[0]);
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        /// <summary>
        /// Logs the request on the driver log, then opens the license dialog.
        /// </summary>
        private void TintWiseStarter_LicenseClick(object sender, EventArgs e)
        {
            try
            {
                _Settings.Instances[0].LogRegistrationEventOnDriverLog("OpenRegistrationPage", "StarterIcon", _LoginType.ToString());
                _Log.InfoFormat("Open registration page from starter icon with LoginType={0}", LoginType);
                ShowLicense();
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        /// <summary>
        /// Toggles the driver status window based on the last known visibility.
        /// </summary>
        private void TintWiseStarter_StatusClick(object sender, EventArgs e)
        {
            try
            {
                _TwDrv.ShowDispenserStatus(!_TwDrvStatusWindowVisibile);
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        #endregion //Menù Events

        #region Icon Events

        /// <summary>
        /// Only a License balloon opens the dialog. In every case the info is reset to None, so a
        /// second click does nothing.
        /// </summary>
        private void _Icon_BalloonTipClicked(object sender, EventArgs e)
        {
            try
            {
                switch (_BaloonInformation.Info)
                {
                    case E_BaloonInformation.None:
                        break;

                    case E_BaloonInformation.CloseForUpdate:
                        break;

                    case E_BaloonInformation.License:
                        _Settings.Instances[0].LogRegistrationEventOnDriverLog("OpenRegistrationPage", "StarterBaloon", _LoginType.ToString());
                        _Log.InfoFormat("Balloon click show license with LoginType={0}", LoginType);
                        ShowLicense();
                        break;
                }

                _BaloonInformation.Info = E_BaloonInformation.None;
            }
            catch (Exception cError)
            {
                _Log.Error("Runtime error", cError);
                Utilities.ShowErrorMessage(cError);
            }
        }

        #endregion //Icon Events

        #region Manager Events

        /// <summary>
        /// Marks the matching database update manager busy while this instance is in RIMInstance,
        /// and the software update manager busy while any instance is. It then refreshes the menu.
        /// </summary>
        private void Instance_ProcessStatusChanged(object sender, ProcessStatusChangedEventArgs e)
        {
            try
            {
                LicensedProcessManager cSender = (LicensedProcessManager)sender;

                UpgradeDownloadManager cUploadPdbManager = FindUploadDatabaseManager(cSender);
                if (cUploadPdbManager != null)
                    cUploadPdbManager.IsProcessBusy = e.CurrentStatus == E_ProcessStatus.RIMInstance;

                if (_SoftwareUpdateManager != null)
                {
                    bool cFreeOfProcess = false;
                    // The loop stops at the first RIMInstance, so the flag is true if any instance
                    // has that status.
                    for (int i = 0; i < _Instances.Count && !cFreeOfProcess; i++)
                    {
                        cFreeOfProcess = _Instances[i].Status == E_ProcessStatus.RIMInstance;
                    }
                    _SoftwareUpdateManager.IsProcessBusy = cFreeOfProcess;
                }

                ManageMenuVisibleEnable();
            }
            catch (Exception cError)
            {
                _Log.Error("Runtime error", cError);
                Utilities.ShowErrorMessage(cError);
            }
        }

        /// <summary>
        /// Returns the first database update manager whose NumericTag equals the sender's Instance,
        /// but only for senders with the UpdateDownload flag. It returns null otherwise or on
        /// error.
        /// </summary>
        private UpgradeDownloadManager FindUploadDatabaseManager(LicensedProcessManager pSender)
        {
            UpgradeDownloadManager cReturn = null;
            try
            {
                if (pSender.License.GetFlag(HERO_License.SoftwareLicenses.E_TintWisePosLicenseFlags.UpdateDownload))
                {
                    if (_UpdateManager != null)
                    {
                        for (int i = 0; (i < _UpdateManager.Count && cReturn == null); i++)
                        {
                            if (_UpdateManager[i].NumericTag == pSender.Instance)
                                cReturn = _UpdateManager[i];
                        }
                    }
                }
            }
            catch
            {
                cReturn = null;
            }

            return cReturn;
        }

        /// <summary>
        /// Refreshes the menu when an instance starts.
        /// </summary>
        private void Instance_ProcessStarted(object sender, EventArgs e)
        {
            try
            {
                LicensedProcessManager cSender = (LicensedProcessManager)sender;

                ManageMenuVisibleEnable();
            }
            catch (Exception cExcError)
            {
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        /// <summary>
        /// The driver plug-in is closed and disposed first (RunInstance takes it up again).
        /// If the exiting instance is the one being restarted, the others are hidden and it is
        /// relaunched after a delay. Any other exit ends the whole program, first closing the
        /// remaining instances and leaving an exit file when there are several.
        /// </summary>
        private void Instance_ProcessExited(object sender, EventArgs e)
        {
            try
            {
                LicensedProcessManager cManager = (LicensedProcessManager)sender;
                // IndexOf gives -1 when the sender is not in the list.
                int cExitInstanceIndex = _Instances.IndexOf(cManager);
                DisposeExternalDriver();

                if (_RestartingInstance == cExitInstanceIndex)
                {
                    _RestartingInstance = -1;

                    for (int i = 0; i < _Instances.Count; i++)
                    {
                        // During a restart, the other running instances are hidden, not closed.
                        if (i != cExitInstanceIndex && _Instances[i].IsRunning)
                            _Instances[i].Hide();
                    }

                    DeleteInstanceExitFile();

                    // The relaunch happens on another thread after a delay, so this handler
                    // returns first.
                    DelayedRunInstance(cExitInstanceIndex);
                }
                else
                {
                    if (_Instances.Count > 1)
                    {
                        // The exit file is created and its handle released before the other
                        // instances are closed, so it already exists while they exit.
                        File.Create(Statics.GalraTo.TintWiseInstanceExitFileFullPath).Close();

                        for (int i = 0; i < _Instances.Count; i++)
                        {
                            if (i != cExitInstanceIndex && _Instances[i].IsRunning)
                                _Instances[i].Close();
                        }
                    }

                    ExitProgram();
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        /// <summary>
        /// Starts a new foreground thread (the default kind) that waits 500 ms and then runs the
        /// instance. Exceptions on either thread are swallowed.
        /// </summary>
        private void DelayedRunInstance(int pIndex)
        {
            try
            {
                Thread cLocalThread = new Thread(new ParameterizedThreadStart(DoDelayedRunInstance));

                cLocalThread.Start(pIndex);
            }
            catch
            {

            }
        }

        private void DoDelayedRunInstance(object pIndex)
        {
            try
            {
                Thread.Sleep(500);
                RunInstance((int)pIndex);
            }
            catch
            {

            }
        }

        #endregion //Manager Events

        #region UpdateManager Events

        /// <summary>
        /// The reply defaults to Yes. A prompt is built for already-downloaded or
        /// previously-downloaded updates, with different text for the software manager and for
        /// database managers, followed by the tag or section name and the version. The request form
        /// is shown unless WaitForTomorrow is set, in which case the reply stays Yes without
        /// asking.
        /// </summary>
        private void UpdateManager_Request(object sender, UpdateDownloadManagerRequestEventArgs e)
        {
            try
            {
                string cMsg = "";

                e.Reply = E_UpdateRequestReply.Yes;

                UpgradeDownloadManager cManager = (UpgradeDownloadManager)sender;

                // Only the software update manager counts as the software case.
                bool cIsDriver = sender.Equals(_SoftwareUpdateManager);

                switch (e.RequestType)
                {
                    case E_UpdateDownloadManagerRequest.AlreadyDownloaded:
                        if(cIsDriver){
                            cMsg = Program._Translater.GetString("SoftwareDownloadNow", "A new version of the software is available, download it now?");
                        }
                        else
                        {
                            cMsg = Program._Translater.GetString("DatabaseDownloadNow", "A database update is available, download it now?");
                        }
                        break;

                    case E_UpdateDownloadManagerRequest.PreviouslyDownloaded:
                        if (cIsDriver)
                        {
                            cMsg = Program._Translater.GetString("SoftwareInstallNow", "A new version of the software is ready, install it now?");
                        }
                        else
                        {
                            cMsg = Program._Translater.GetString("DatabaseInstallDownloadNow", "A database update is ready, install it now?");
                        }
                        break;

                    case E_UpdateDownloadManagerRequest.AvailableVersion:
                        break;
                }

                if (cMsg != "")
                {
                    cMsg += "\r\n";
                    if (cManager.TextTag != "")
                    {
                        cMsg += cManager.TextTag + " " + cManager.Downloader.UpdateFileVersion.ToString();
                    }
                    else
                    {
                        cMsg += cManager.Downloader.SectionName + " " + cManager.Downloader.UpdateFileVersion.ToString();
                    }
                    if (!cManager.Settings.WaitForTomorrow)
                    {
                        frmDownloadManagerRequest cFrmRequest = new frmDownloadManagerRequest(new frmDownloadManagerRequestArgs(cManager, cMsg, e));
                        cFrmRequest.ShowDialog();
                        cFrmRequest.Dispose();
                    }
                }
            }
            catch (Exception cError)
            {
                _Log.Error("Runtime error", cError);
            }
        }

        /// <summary>
        /// Mostly logs the new status. UpdateAvailable and InstallPreviouslyDownloaded save the
        /// downloader state, UpdateSuccessful tells the UI that the database folder changed, and
        /// UpdateDownloaded installs at once when the manager is set to close automatically and
        /// instance 0 allows silent updates.
        /// </summary>
        private void UpdateManager_UpdateStatusChanged(object sender, DownloadUpdateStatusChangedEventArgs e)
        {
            try
            {
                UpgradeDownloadManager cManager = (UpgradeDownloadManager)sender;

                switch (e.CurrentStatus)
                {
                    case E_DownloadUpdateStatus.AvailableAlreadyDownloaded:
                        _Log.Info("Update file download complete");
                        break;

                    case E_DownloadUpdateStatus.AvailableDownloading:
                        _Log.Info("Downloading update file");
                        break;

                    case E_DownloadUpdateStatus.CheckForUpdate:
                        _Log.Info("Downloading update info from FTP");
                        break;

                    case E_DownloadUpdateStatus.Checked:
                        _Log.Info("Info file download complete");
                        break;

                    case E_DownloadUpdateStatus.Installing:
                        _Log.Info("Installing update");
                        break;

                    case E_DownloadUpdateStatus.InstallPreviouslyDownloaded:
                        cManager.Downloader.Save();
                        break;

                    case E_DownloadUpdateStatus.PreviouslyDownloadedUnzipping:
                        _Log.Info("Unzipping update file");
                        break;

                    case E_DownloadUpdateStatus.UpdateSuccessful:
                        // Runs for any manager reporting success, the software manager included.
                        _TintWiseCL.ManageDatabaseFolderChanged();
                        _Log.Info("Update successful");
                        break;

                    case E_DownloadUpdateStatus.UpdateAvailable:
                        cManager.Downloader.Save();
                        _Log.Info("An update is available");
                        break;

                    case E_DownloadUpdateStatus.UpdateDownloaded:
                        _Log.Info("Update setup is ready");
                        if (cManager.Settings.DownloadingUpdateMode == E_DownloadingUpdateMode.AutomaticallyClose && _Settings.Instances[0].SilentUpdate)
                        {
                            cManager.Downloader.ExecuteUpgrade(cManager.Settings.UpdateCommandLine);
                        }
                        break;

                    case E_DownloadUpdateStatus.None:
                        break;
                }
            }
            catch (Exception cError)
            {
                _Log.Error("Runtime error", cError);
            }
        }

        #endregion //UpdateManager Events

        #region NetworkChange Events

        /// <summary>
        /// When the network becomes available, CheckNet runs, and if it succeeds instance 0's
        /// database update is checked at once; the upload thread is started either way. When the
        /// network goes away, running uploads are aborted but the thread is not.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            try
            {
                if (e.IsAvailable)
                {
                    if (_Settings.Instances[0].CheckNet())
                    {
                        if (_Instances[0].License.GetFlag(HERO_License.SoftwareLicenses.E_TintWisePosLicenseFlags.UpdateDownload) || File.Exists(Statics.GalraTo.TintWiseCurrentStandardDBPath + "\\UpdateData\\Update.xml"))
                        {
                            //Database Update
                            if (_Settings.Instances[0].UpdateEnable)
                            {
                                try
                                {
                                    _Settings.Instances[0].UpdateInfo.CurrentFileVersion = Statics.GalraTo.TintWiseCurrentStandardDBInfo.CurrentDBVersion;

                                    // The last-check time is reset before checking. An empty
                                    // _UpdateManager list throws here, and the catch resets the
                                    // current version.
                                    _UpdateManager[0].Settings.WaitForTomorrowLastCheckTime = DateTime.Now;
                                    _UpdateManager[0].CheckForUpdate();
                                }
                                catch (Exception cExcError)
                                {
                                    _Log.Error("Runtime error", cExcError);
                                    _Settings.Instances[0].UpdateInfo.CurrentFileVersion = new Statics.FileVersion();
                                }
                            }
                        }
                    }

                    StartUploadThread();
                }
                else
                {
                    StopUploadThread(false);
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        #endregion NetworkChange Events

        #region LoginDatFileSystem Events

        /// <summary>
        /// Reacts to renamed dat files. A rename to the login file name updates the login type and
        /// the menu; a rename to the license file name deletes that file and opens the license
        /// dialog.
        /// </summary>
        private void _LoginFSW_Renamed(object sender, RenamedEventArgs e)
        {
            try
            {
                // A short 25 ms pause before acting on the rename.
                Thread.Sleep(25);
                if (e.Name.Equals(Statics.GalraTo.TintWiseInstanceLoginFileName, StringComparison.OrdinalIgnoreCase))
                {
                    switch (Statics.GalraTo.GetCurrentLoginIndex())
                    {
                        case 0:
                            _LoginType = E_LoginType.HEROLogin;
                            break;
                        case 1:
                            _LoginType = E_LoginType.CustomerAdministrator;
                            break;
                        default:
                            _LoginType = E_LoginType.Other;
                            break;
                    }
                    ManageMenuVisibleEnable();
                }
                else if (e.Name.Equals(Statics.GalraTo.TintWiseInstanceLicenseFileName, StringComparison.OrdinalIgnoreCase))
                {
                    System.IO.File.Delete(Statics.GalraTo.TintWiseInstanceLicenseFileFullPath);

                    _Settings.Instances[0].LogRegistrationEventOnDriverLog("OpenRegistrationPage", "TintWiseMenu", LoginType.ToString());
                    _Log.InfoFormat("Open registration page from TintWise menu with login type={0}", LoginType);

                    // Watcher events arrive on a thread-pool thread, so the dialog runs on its own
                    // STA thread, which Windows Forms dialogs require.
                    Thread cShowLicense = new Thread(ShowLicense);
                    cShowLicense.SetApartmentState(ApartmentState.STA);
                    cShowLicense.Start();
                }
            }
            catch (Exception cExcError)
            {
                Utilities.ShowErrorMessage(cExcError);
            }
        }

        #endregion //LoginDatFileSystem Events

        #region Silent File System Watchers

        /// <summary>
        /// Any create, rename or change event sends the ABORT external command to the driver. With
        /// a null driver, the exception is logged.
        /// </summary>
        void _SilentAbortCommandsFSW_CheckRequired(object sender, FileSystemEventArgs e)
        {
            try
            {
                _TwDrv.GetExternalCommandsOutputFile("ABORT");
            }
            catch (Exception cError)
            {
                _Log.Error("Runtime error", cError);
            }
        }

        #endregion

        #region Pubblic methods

        /// <summary>
        /// Starts the upload thread only when none is alive.
        /// </summary>
        public void StartUploadThread()
        {
            try
            {
                if (! IsUploading())
                {
                    _UploadThread = new Thread(DoUploadThread);
                    _UploadThread.Start();
                }
            }
            catch (Exception cError)
            {
                _Log.Error("Runtime error", cError);
            }
        }

        /// <summary>
        /// True only while an upload thread exists and is alive.
        /// </summary>
        public bool IsUploading()
        {
            bool cReturn = false;
            try
            {
                if(_UploadThread != null)
                {
                    if (_UploadThread.IsAlive)
                    {
                        cReturn = true;
                    }
                }
            }
            catch
            {
                cReturn = false;
            }
            return cReturn;
        }

        public void StopUploadThread() { StopUploadThread(true); }
        /// <summary>
        /// Does nothing unless an upload thread is alive. It aborts the upload of every instance
        /// that has uploads enabled and an uploader configured, and aborts the thread itself only
        /// when pAbortThread is true.
        /// </summary>
        public void StopUploadThread(bool pAbortThread)
        {
            try
            {
                if (IsUploading())
                {
                    foreach (InstanceSettings cInstanceSettings in _Settings.Instances)
                    {
                        if (cInstanceSettings.UploadEnable && cInstanceSettings.LogUploaderSettings != null && cInstanceSettings.LogUploader != null )
                        {
                            cInstanceSettings.LogUploader.AbortUpload();
                        }
                    }

                    if (pAbortThread)
                    {
                        _UploadThread.Abort();
                    }
                }
            }
            catch (Exception cError)
            {
                _Log.Error("Runtime error", cError);
            }
        }

        /// <summary>
        /// Waits 5 seconds, then makes exactly one pass over the instances unless shutdown has
        /// begun. cFirstDone is set on the first pass, so the loop never repeats. Each instance
        /// with an uploader and internet access starts uploading with instance 0's driver index,
        /// the store data and its own Matricola.
        /// </summary>
        public void DoUploadThread()
        {
            try
            {
                bool cFirstDone = false;
                while(! _ShuttingDown && ! cFirstDone)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(5));
                    cFirstDone = true;
                    foreach (InstanceSettings cInst in _Settings.Instances)
                    {
                        string cStoreName = "";
                        int cStoreNumber = 0;
                        // The store data is read again for each instance.
                        GetStoreInfo(ref cStoreNumber, ref cStoreName);

                        if (cInst.RemoteStatisticsUploader != null && cInst.InternetActive)
                        {
                            cInst.RemoteStatisticsUploader.Start(Settings.Instances[0].SelectedDriverIndex, DateTime.Now, cStoreName, cStoreNumber, cInst.Matricola.ToString());
                        }
                    }
                }
            }
            catch (Exception cError)
            {
                _Log.Error("Runtime error", cError);
            }
        }

        #endregion // Pubblic methods

        #region Private methods

        /// <summary>
        /// Reads the store name and number from Store.Ini under a fixed absolute folder. An empty
        /// or "0" number leaves pStoreNumber unchanged; a non-numeric one is logged, with the name
        /// already set.
        /// </summary>
        private void GetStoreInfo(ref int pStoreNumber, ref string pStoreName)
        {
            try
            {
                string cArchiPath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine("C:\\", "HERO_SW"), "Data"), "Driver"), "ARCHI"), "Local");
                string cIniPath = System.IO.Path.Combine(cArchiPath, "Store.Ini");

                pStoreName = Statics.INIFile.ReadINIValue(cIniPath, "Information", "StoreName", "");

                string cStoreNumber = Statics.INIFile.ReadINIValue(cIniPath, "Information", "StoreNumber", "");

                if (cStoreNumber != "" && cStoreNumber != "0")
                {
                    pStoreNumber = int.Parse(cStoreNumber);
                }
            }
            catch (Exception cError)
            {
                _Log.Error("Runtime error", cError);
            }
        }
        #endregion // Private methods
    }
}
