/*
 * Drives a dispenser made of one or more boards through the hTELREVEXBoardCmdDrv command driver,
 * on top of the hVirtualDispenser base. Initialize builds the child objects: connection settings,
 * features, status, commands, configuration, canisters, circuits, maintenance, local data and
 * helpers. The DataPath setter then points them at their files and loads settings and features.
 * DoOpenConnection builds one channel per board and, for virtual serial boards, compares reported
 * MAC addresses with the stored board history, probing free ports to move swapped boards back;
 * ValidateConnection then loads stored data, reads board status and commands, and rebuilds the
 * alarm set before entering Manual mode. ChangeDispenserMode rewrites the per-board command and
 * agitation control words for each mode, and PrepareCanItemToDispense turns a colorant request
 * into volumetric or gravimetric circuit items with canister reservations, spread over several
 * circuits when the amount allows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using hStorageManagementPCL;
using hDispenserInterfaces;
using hCommunicationProtocol;
using hCommunicationProtocol.TELREVEX;
using hCommunicationProtocol.Virtual;
using hTimers;
using hUnitConverter;
using Common = hStorageManagementPCL.Common;
using hDefaultScalePCL;
using velveVex;
using hTELREVEXConnectionHelper;
using syriRo.Protocol;
using hSharedStringsPCL;
//DO NOT REMOVE THIS USING - THIS LINE IS USED FROM A PROJECT SPECIFIC PRE-BUILD INSTRUCTION
//hPCP_INSTRUCTION

namespace syriRo.Dispenser
{
    public partial class SAETPCPRev1Dispenser : hVirtualDispenser
    {

        #region delegate

        /// <summary>
        /// Handlers receive a ConnectionLostDetectedEventArgs whose TryToRestore value, left there
        /// by the listener, tells TryToRestoreConnection whether to try reopening the board
        /// channels once more or to give up and close.
        /// </summary>
        public delegate void ConnectionLostDetectedEventHandler(object sender, ConnectionLostDetectedEventArgs pArgs);

        /// <summary>
        /// Signature of ShowDispenseWinFromCalibrationTest; the args given to
        /// OnShowDispenseWinFromCalibrationTest reach handlers unchanged, with this dispenser as
        /// sender.
        /// </summary>
        public delegate void ShowDispenseWinFromCalibrationTestEventHandler(object sender, DispenseTestFromCalibrationEventArgs pArgs);

        /// <summary>
        /// Signature of SaveDispensesTestResultsOnFileRequired, for the results of a single
        /// canister; this class only raises the event, so the writing itself is left to the
        /// handler.
        /// </summary>
        public delegate void SaveDispensesTestResultsOnFileRequiredEventHandler(object sender, SaveCanisterDispensesTestOnFilesEventArgs pArgs);

        /// <summary>
        /// Signature of SaveAllDispensesTestResultsOnFileRequired, the all-canisters counterpart of
        /// the single-canister save event; as there, the handler does the writing.
        /// </summary>
        public delegate void SaveAllCanistersDispensesTestResultsOnFileRequiredEventHandler(object sender, SaveAllCanistersDispensesTestOnFilesEventArgs pArgs);

        /// <summary>
        /// Handlers get ready-to-show text; ValidateConnection sends through it the multi-line
        /// warning that lists which stored data fell back to default values.
        /// </summary>
        public delegate void ShowDriverMessageEventHandler(object sender, String pMessage);
        #endregion

        #region enum

        /// <summary>
        /// Picks the view model that GetViewModel builds. The later members are aliases carrying an
        /// earlier member's value, so Settings and DispenserSettings, for example, reach the
        /// StdDispenserSettings case. DispenserStatus and its aliases DisplayStatus and Status
        /// match no case in GetViewModel, so asking for them yields null.
        /// </summary>
        public enum E_TELREVEXViewModels
        {
            Connection,
            ManualCommands,
            AdvDispenserSettings,
            StdDispenserSettings,
            DispenseProduction,
            DispenserStatus,
            Circuits,
            Maintenance,
            AdvancedCanistersSettings,
            Canisters,
            Calibration,
            Service,
            DispensesTest,
            /// <summary>
            /// Aliases are defined by member name, not by number, so each keeps pointing at its
            /// target if the real members above are reordered; an integer value stored or compared
            /// elsewhere would not follow such a change.
            /// </summary>
            Connections = Connection,
            Commands = ManualCommands,
            AdvancedDispenserSettings = AdvDispenserSettings,
            AdvancedSettings = AdvDispenserSettings,
            DispenserSettings = StdDispenserSettings,
            Settings = StdDispenserSettings,
            CansSettings = Canisters,
            /// <summary>
            /// This alias leads to the AdvancedCanistersSettings view model, the one built without
            /// a SynchronizationContext, and not to the Canisters view model.
            /// </summary>
            CansSettingsOldV349 = AdvancedCanistersSettings,
            Dispense = DispenseProduction,
            Production = DispenseProduction,
            DisplayStatus = DispenserStatus,
            Status = DispenserStatus,
        }
        #endregion

        #region Variables

        //parent
        private hTELREVEXConnectionHelper.TELREVEXConnectionHelper _ConnectionHelper;

        /// <summary>
        /// Created in Initialize with this dispenser as Parent; the DataPath setter gives it a file
        /// path and loads it. DoOpenConnection reads its BoardSettings and IsDemoMode, may rewrite
        /// virtual port names while searching for moved boards, and saves it after each successful
        /// connection outside demo mode.
        /// </summary>
        private TELREVEXConnectionSettings _ConnectionSettings;

        /// <summary>
        /// Created in Initialize and loaded by the DataPath setter. It is exposed both as the
        /// interface Features and as CastedDispenserFeatures; board settings, multi-circuit
        /// thresholds, refresh intervals and the default dispensing type are all read from it.
        /// </summary>
        private TELREVEXDispenserFeatures _Features;
        /// <summary>
        /// Board status readings. ValidateConnection refreshes it as a whole, and its GeneralStatus
        /// children are the flag sources that CreateAlarms attaches to the alarms; Dispose disposes
        /// it and sets it to null.
        /// </summary>
        private TELREVEXDispenserStatus _Status;
        /// <summary>
        /// Compared with the boards by ValidateConnection once the status read has succeeded; the
        /// DataPath setter hands its children their paths.
        /// </summary>
        private TELREVEXDispenserConfiguration _Configuration;
        /// <summary>
        /// Stored per-board data. DoOpenConnection reads the MAC address saved for each board
        /// position; ValidateConnection loads it, checks it against the boards, saves it and reads
        /// its CheckResult to raise the free running counter alarms.
        /// </summary>
        private TELREVEXDispenserLocalData _DispenserLocalData;
        /// <summary>
        /// Maintenance operations. RefreshMaintenanceOperations replaces its Custom entries from
        /// local data, and both NeedMaintenance and the Maintenance view model read its IsNeeded.
        /// </summary>
        private TELREVEXMaintenance _Maintenance;


        /// <summary>
        /// Built in Initialize with this dispenser; the class only exposes it through a read-only
        /// property.
        /// </summary>
        private TELREVEXUserAvailableOperationsManagement _UserAvailableOperationsManagement;

        /// <summary>
        /// Non-null exactly while the extra general-status refresh of Automatic mode is registered;
        /// ManageMaintenanceGeneralStatusRequest reads that as its on or off state, so this field
        /// must only change inside that method.
        /// </summary>
        private syriRo.Protocol.TELREVEXAutomaticRefreshRequest _ManualCommandsGeneralStatusRequest;
        /// <summary>
        /// Created and disposed together with the refresh request above, and enabled from the
        /// moment it is created.
        /// </summary>
        private TELREVEXPumpsManualCommandEnableController _ManualCommandsPumpsController;

        private E_PrintLabelMode _PrintLabelMode;

        /// <summary>
        /// Re-entry guard for ResetDispenserAlarms, true only while one reset is running; the
        /// exception path clears it as well.
        /// </summary>
        private bool _IsResettingAlarms;


        /// <summary>
        /// Created with the instance and replaceable only from inside the assembly. Its SPDrv list
        /// holds one STM driver per board: DoOpenConnection pairs SPDrv[i] with BoardSettings[i],
        /// and TryToRestoreConnection reopens each driver's channel.
        /// </summary>
        private hTELREVEXBoardCmdDrv _BoardCmdDrv = new hTELREVEXBoardCmdDrv();

        #region Analysis

        /// <summary>
        /// Set only by InitializeAdvancedLogManagement, when the analysis log is enabled outside
        /// demo mode, and cleared by DisposeAdvancedLogManagement. LogAnalysisData writes to it,
        /// and its callers are the handlers attached under that same condition.
        /// </summary>
        private ILog _AnalysisLog = null;
        #endregion

        /// <summary>
        /// Created in Initialize with this dispenser and exposed read-only below.
        /// </summary>
        private TELREVEXDispenserSilentCommands _SilentCommands;

        public TELREVEXDispenserSilentCommands SilentCommands => _SilentCommands;

        /// <summary>
        /// Gets its directory from the DataPath setter, is loaded during validation and starts a
        /// new session each time the Calibration view model is requested.
        /// </summary>
        private TELREVEXCalibrationSessions _CalibrationSessions;

        /// <summary>
        /// Precomputed combinations; PrepareCanItemToDispense looks one up for a gravimetric can
        /// item that arrives with no circuits, and uses it only if every calculated circuit is
        /// still usable.
        /// </summary>
        private TELREVEXCombinedBuffer _CombinedBuffer;

        /// <summary>
        /// The three scale drivers are only stored here and announced through PropertyChanged; the
        /// ...ScaleConfigurationRequired events exist for asking the host to choose each of them.
        /// </summary>
        private IDefaultScale _DispenseScaleDrv;
        /// <summary>
        /// Created in Initialize with this dispenser; the public setter allows it to be replaced
        /// later, with a change notification.
        /// </summary>
        private ScaleReservationService _DispenseScaleReservationService;

        private IDefaultScale _CalibrationScaleDrv;

        /// <summary>
        /// Created in Initialize; loads its recirculated circuits after a good validation and
        /// restores default positions after every mode change.
        /// </summary>
        private TELREVEXRecirculationManager _RecirculationManager;

        /// <summary>
        /// Its path is the DispensesTest subfolder of the configuration section; it is loaded
        /// during validation and disposed in Dispose.
        /// </summary>
        private TELREVEXDispensesTestData _DispensesTestData;

        private IDefaultScale _DispensesTestScaleDrv;

        #endregion



        /// <summary>
        /// Public read access to the command driver; the setter is internal, so replacing it is
        /// limited to this assembly and raises no change notification.
        /// </summary>
        public hTELREVEXBoardCmdDrv BoardCmdDrv
        {
            get { return _BoardCmdDrv; }
            internal set { _BoardCmdDrv = value; }
        }


        #region Constructors

        /// <summary>
        /// Empty path and null helper: DataPath stays untouched, and DoOpenConnection builds no
        /// channels until SetPlatformSpecificConnectionHelper supplies a helper.
        /// </summary>
        public SAETPCPRev1Dispenser()
            : this("", null)
        {
        }

        /// <summary>
        /// The helper turns each board's connection settings into a communication channel; with a
        /// null helper DoOpenConnection hands the driver whatever _CommunicationChannels already
        /// holds.
        /// </summary>
        public SAETPCPRev1Dispenser(String pDataPath, hTELREVEXConnectionHelper.TELREVEXConnectionHelper pPlatforSpecificConnectionHelper)
        {
            _ConnectionHelper = pPlatforSpecificConnectionHelper;
            // An empty or null path leaves the base DataPath as it was, which keeps the setter's
            // loading steps from running.
            if (pDataPath != null && pDataPath != "")
                DataPath = pDataPath;
        }
        #endregion

        /// <summary>
        /// Always true: this driver manages canisters itself, with TELREVEXCanisters created by
        /// GetCanistersNewInstance; the two page flags below are fixed true in the same way.
        /// </summary>
        public override bool ManageCanisters
        {
            get { return true; }
        }

        public override bool HasManualCommandsPage
        {
            get { return true; }
        }

        public override bool HasMaintenancePage
        {
            get { return true; }
        }

        /// <summary>
        /// True when the stored maintenance says IsNeeded or when the circuits report that a purge
        /// is needed; either condition alone is enough.
        /// </summary>
        public override bool NeedMaintenance
        {
            get
            {
                return (_Maintenance != null && _Maintenance.IsNeeded) ||
                        (Circuits as TELREVEXCircuits).IsPurgeNeed();
            }
        }

        public override IDispenserFeatures Features
        {
            get { return _Features; }
        }

        /// <summary>
        /// Path data dove verranno inseriti i file di configurazione ed i dati dispenser specifici
        /// </summary>
        public override String DataPath
        {
            get
            {
                return base.DataPath;
            }
            set
            {
                // Setting the same path again reloads nothing. A new path recreates the validation
                // manager and reloads connection settings and features from it.
                if (DataPath != value)
                {
                    // The base value is stored first, so every GetPathForSection call below is
                    // made with the new DataPath already in place.
                    base.DataPath = value;

                    // A null or empty path skips only the validation manager rebuild; the child
                    // path assignments and loads below still run.
                    if (DataPath!=null && DataPath!="")
                    {
                        if (Common.AdvancedDataValidationManager != null)
                        {
                            // The handler is removed before the old manager is dropped, so that
                            // manager can no longer raise advice into this dispenser.
                            Common.AdvancedDataValidationManager.ShowAdvise -= _AdvancedDataValidationManager_ShowAdvise;
                            Common.AdvancedDataValidationManager = null;
                        }

                        // The manager sits on the static Common holder, so one instance serves the
                        // whole process and the last dispenser to set a path replaces it.
                        Common.AdvancedDataValidationManager = new hAdvancedDataValidationManager()
                        {
                            FileName = "AdvancedDataValidation.xml",
                            FilePath = GetPathForSection(E_StorableItemSection.ModifiableData)
                        };
                        // Load reads AdvancedDataValidation.xml from the ModifiableData section;
                        // Enabled below reflects what it loaded.
                        Common.AdvancedDataValidationManager.Load();

                        // Advice is received only when the loaded file enables validation;
                        // otherwise the new manager stays in Common without this handler.
                        if (Common.AdvancedDataValidationManager.Enabled)
                            Common.AdvancedDataValidationManager.ShowAdvise += _AdvancedDataValidationManager_ShowAdvise;
                    }

                    // These children must already exist, so DataPath can only be set after
                    // Initialize.
                    _Configuration.SetAllChildrenDataPath(true);
                    _Features.FilePath = GetPathForSection(E_StorableItemSection.ModifiableData, forceCreateNotExistingDirectory: true);
                    _Maintenance.DataPath = GetPathForSection(E_StorableItemSection.ConfigurationData, E_StorableItemSectionOwner.Maintenance, forceCreateNotExistingDirectory: true);
                    _DispenserLocalData.FilePath = GetPathForSection(E_StorableItemSection.ConfigurationData, forceCreateNotExistingDirectory: true);
                    _DispensesTestData.FilePath = GetPathForSection(E_StorableItemSection.ConfigurationData, forceCreateNotExistingDirectory: true, subDirectory: "DispensesTest");
                    _CalibrationSessions.DirectoryPath = GetPathForSection(E_StorableItemSection.Sessions, forceCreateNotExistingDirectory: true, subDirectory: "Sessions");
                    // Connection settings get their path before Load, so Load reads the file under
                    // the new path; features are loaded last, after their FilePath was set at the
                    // top of this block.
                    _ConnectionSettings.FilePath = GetPathForSection(E_StorableItemSection.ConfigurationData, forceCreateNotExistingDirectory: true);
                    _ConnectionSettings.Load();
                    _Features.Load();
                }
            }
        }

        /// <summary>
        /// Colorants disponibili -> proprietà ObservableCollection
        /// funzionante entro i confini del driver, dentro dataTagMixer ancora non va
        /// </summary>
        public override ObservableCollection<IColorantInfo> AvailableColorants
        {
            get
            {
                return base.AvailableColorants;
            }
            set
            {
                base.AvailableColorants = value;
                // Every assignment resyncs canister associations, even with the same collection;
                // adding or removing items inside the collection does not reach this setter.
                SynchCanistersAssociations();
            }
        }

        public TELREVEXDispenserLocalData DispenserLocalData
        {
            get { return _DispenserLocalData; }
            set
            {
                // Reference comparison: assigning the same object raises no PropertyChanged, and
                // the other settable properties below follow the same rule.
                if (_DispenserLocalData != value)
                {
                    _DispenserLocalData = value;
                    OnPropertyChanged("DispenserLocalData");
                }
            }
        }

        public TELREVEXRecirculationManager RecirculationManager
        {
            get
            {
                return _RecirculationManager;
            }
        }

        public TELREVEXDispenserFeatures CastedDispenserFeatures
        {
            get { return _Features; }
        }

        /// <summary>
        /// _Commands is a base field that Initialize fills with TELREVEXDispenserCommands; this
        /// as-cast is how the rest of the class reaches the per-board commands and agitation
        /// control words.
        /// </summary>
        public TELREVEXDispenserCommands CastedDispenserCommands
        {
            get { return _Commands as TELREVEXDispenserCommands; }
        }

        public TELREVEXConnectionSettings ConnectionSettings
        {
            get { return _ConnectionSettings; }
        }

        public TELREVEXDispenserStatus Status
        {
            get { return _Status; }
        }

        public TELREVEXDispenserConfiguration Configuration
        {
            get { return _Configuration; }
        }

        public TELREVEXMaintenance Maintenance
        {
            get { return _Maintenance; }
        }


        public IDefaultScale DispenseScaleDrv
        {
            get { return _DispenseScaleDrv; }
            set
            {
                if (value != _DispenseScaleDrv)
                {
                    _DispenseScaleDrv = value;
                    OnPropertyChanged("DispenseScaleDrv");
                }
            }
        }

        public IDefaultScale CalibrationScaleDrv
        {
            get { return _CalibrationScaleDrv; }
            set
            {
                if (value != _CalibrationScaleDrv)
                {
                    _CalibrationScaleDrv = value;
                    OnPropertyChanged("CalibrationScaleDrv");
                }
            }
        }

        public IDefaultScale DispensesTestScaleDrv
        {
            get { return _DispensesTestScaleDrv; }
            set
            {
                if (value != _DispensesTestScaleDrv)
                {
                    _DispensesTestScaleDrv = value;
                    OnPropertyChanged("DispensesTestScaleDrv");
                }
            }
        }

        public ScaleReservationService DispenseScaleReservationService
        {
            get { return _DispenseScaleReservationService; }
            set
            {
                if (_DispenseScaleReservationService != value)
                {
                    _DispenseScaleReservationService = value;
                    OnPropertyChanged("DispenseScaleReservationService");
                }
            }
        }

        public TELREVEXUserAvailableOperationsManagement UserAvailableOperationsManagement
        {
            get { return _UserAvailableOperationsManagement; }
        }

        /// <summary>
        /// PrepareCanItemToDispense reads the buffer through this property at each lookup, so a
        /// replaced buffer applies from the next preparation on.
        /// </summary>
        public TELREVEXCombinedBuffer CombinedBuffer
        {
            get { return _CombinedBuffer; }
            set
            {
                if (_CombinedBuffer != value)
                {
                    _CombinedBuffer = value;
                    OnPropertyChanged("CombinedBuffer");
                }
            }
        }

        public TELREVEXCalibrationSessions CalibrationSessions
        {
            get { return _CalibrationSessions; }
        }

        public TELREVEXDispensesTestData DispensesTestData
        {
            get { return _DispensesTestData; }
        }

        /// <summary>
        /// Metodo utilizzato dalla piattaforma android per settare il gestore per le connessioni custom sulla
        /// seriale virtuale di android
        /// </summary>
        /// <param name="pPlatformSpecificConnectionHelper"></param>
        public void SetPlatformSpecificConnectionHelper(hTELREVEXConnectionHelper.TELREVEXConnectionHelper pPlatformSpecificConnectionHelper)
        {
            // Takes effect at the next DoOpenConnection; a connection already open is not rebuilt
            // here.
            _ConnectionHelper = pPlatformSpecificConnectionHelper;
        }

        #region Events

        /// <summary>
        /// Evento sollevato quando il driver ha necessità di eseguire un restart dell'applicazione applicativa
        /// </summary>
        public event EventHandler RestartApplicationRequired;
        /// <summary>
        /// Raises with empty args and does nothing when no handler is attached. The
        /// scale-configuration, status and forced-close raisers below follow the same pattern.
        /// </summary>
        public void OnRestartApplicationRequired()
        {
            if (RestartApplicationRequired != null)
                RestartApplicationRequired(this, EventArgs.Empty);
        }
        /// <summary>
        /// Evento sollevato quando il driver ha necessità di identificare la bilancia di calibrazione da utilizzare
        /// </summary>
        public event EventHandler CalibrationScaleConfigurationRequired;
        public void OnCalibrationScaleConfigurationRequired()
        {
            if (CalibrationScaleConfigurationRequired != null)
                CalibrationScaleConfigurationRequired(this, EventArgs.Empty);
        }
        /// <summary>
        /// Evento sollevato quando il driver ha necessità di identificare la bilancia di dispensazione da utilizzare
        /// </summary>
        public event EventHandler DispenseScaleConfigurationRequired;
        public void OnDispenseScaleConfigurationRequired()
        {
            if (DispenseScaleConfigurationRequired != null)
                DispenseScaleConfigurationRequired(this, EventArgs.Empty);
        }

        /// <summary>
        /// Evento sollevato quando il driver ha necessità di identificare la bilancia di dispensazione custom da utilizzare
        /// </summary>
        public event EventHandler DispenseTestScaleConfigurationRequired;

        public void OnDispenseTestScaleConfigurationRequired()
        {
            if (DispenseTestScaleConfigurationRequired != null)
                DispenseTestScaleConfigurationRequired(this, EventArgs.Empty);
        }

        public event EventHandler ShowStatusRequired;
        public void OnShowStatusRequired()
        {
            if (ShowStatusRequired != null)
            {
                ShowStatusRequired(this, EventArgs.Empty);
            }
        }

        public event ShowDispenseWinFromCalibrationTestEventHandler ShowDispenseWinFromCalibrationTest;
        /// <summary>
        /// Forwards the caller's args unchanged, with this dispenser as sender.
        /// </summary>
        public void OnShowDispenseWinFromCalibrationTest(DispenseTestFromCalibrationEventArgs pArgs)
        {
            if (ShowDispenseWinFromCalibrationTest != null)
            {
                ShowDispenseWinFromCalibrationTest(this, pArgs);
            }
        }

        /// <summary>
        /// Evento sollevato quando si rileva la perdita della connessione 
        /// </summary>
        public event ConnectionLostDetectedEventHandler ConnectionLostDetected;
        /// <summary>
        /// Called only from TryToRestoreConnection, which passes the same args object on every
        /// round, so a listener sees the TryToRestore value it left the previous time.
        /// </summary>
        private void OnConnectionLostDetected(ConnectionLostDetectedEventArgs pArgs)
        {
            if (ConnectionLostDetected != null)
                ConnectionLostDetected(this, pArgs);
        }

        /// <summary>
        /// Evento sollevato quando carrier chiude forzatamente la connessione con il dispenser
        /// </summary>
        public event EventHandler ConnectionForcedlyClosed;
        /// <summary>
        /// Raised by TryToRestoreConnection after it has given up and closed the connection, so the
        /// host learns the link was dropped by the driver itself.
        /// </summary>
        public void OnConnectionForcedlyClosed()
        {
            if (ConnectionForcedlyClosed != null)
                ConnectionForcedlyClosed(this, EventArgs.Empty);
        }

        public event EventHandler OpenDispensesTestFolderRequired;
        public void OnOpenDispensesTestFolderRequired()
        {
            // Null-conditional invoke: with no handler the request is dropped. The save and
            // message raisers below behave the same way.
            OpenDispensesTestFolderRequired?.Invoke(this, EventArgs.Empty);
        }

        public event SaveDispensesTestResultsOnFileRequiredEventHandler SaveDispensesTestResultsOnFileRequired;
        public void OnSaveDispensesTestResultsOnFileRequired(SaveCanisterDispensesTestOnFilesEventArgs pArgs)
        {
            SaveDispensesTestResultsOnFileRequired?.Invoke(this, pArgs);
        }

        public event SaveAllCanistersDispensesTestResultsOnFileRequiredEventHandler SaveAllDispensesTestResultsOnFileRequired;

        public void OnSaveAllDispensesTestResultsOnFileRequired(SaveAllCanistersDispensesTestOnFilesEventArgs pArgs)
        {
            SaveAllDispensesTestResultsOnFileRequired?.Invoke(this, pArgs);
        }

        public event ShowDriverMessageEventHandler ShowDriverMessageRequired;
        public void OnShowDriverMessageRequired(String pMessage)
        {
            ShowDriverMessageRequired?.Invoke(this, pMessage);
        }

        #endregion

        /// <summary>
        /// Metodo utilizzato per l'apertura della connessione verso il dispenser
        /// </summary>
        /// <returns>True -> aperta correttamente
        /// False -> errore</returns>
        protected override bool DoOpenConnection()
        {
            // Holds the result of the latest open attempt; after the loop, the value left by the
            // last pass is what the method returns.
            Boolean myReturn = false;

            try
            {
                // Starts true so the loop always makes one pass; only a port change found by the
                // remap below can make it run again.
                Boolean myContinue = true;

                while (myContinue)
                {
                    // Stays false when helper or settings are missing, so the driver is then
                    // opened in real mode.
                    Boolean myDemoMode = false;

                    // Without a helper or settings no channels are built here, and the previous
                    // _CommunicationChannels go to the driver as they are.
                    if (_ConnectionHelper != null && _ConnectionSettings != null)
                    {
                        myDemoMode = _ConnectionSettings.IsDemoMode;

                        List<ICommunicationChannel> myChannels = new List<ICommunicationChannel>();

                        // Channels are added in BoardSettings order; the MAC check below relies on
                        // this when it pairs BoardSettings[i] with SPDrv[i].
                        foreach (TELREVEXBoardConnectionSettings myBoardConnectionSettings in _ConnectionSettings.BoardSettings)
                        {
                            switch (myBoardConnectionSettings.ConnectionType)
                            {
                                case E_TELREVEXConnectionType.VirtualSerialPort:
                                    myChannels.Add(_ConnectionHelper.GetCommunicationChannel(myBoardConnectionSettings.VirtualSerialPortSettings));

                                    _Log.DebugFormat("Virtual serial port communication channel created: {0}", myBoardConnectionSettings.VirtualSerialPortSettings);

                                    break;
                                case E_TELREVEXConnectionType.Ethernet:
                                    myChannels.Add(_ConnectionHelper.GetCommunicationChannel(myBoardConnectionSettings.EthernetSettings));

                                    _Log.DebugFormat("Ethernet communication channel created: {0}", myBoardConnectionSettings.EthernetSettings);

                                    break;
                                // An unknown type adds no channel, so every later channel sits one
                                // position earlier than its board in BoardSettings.
                                default:
                                    _Log.Warn("ConnectionType not recognized");
                                    break;
                            }
                        }

                        _CommunicationChannels = myChannels;
                    }

                    // All channels go to the driver at once together with the demo flag; the true
                    // or false result is logged and may still be overruled by the MAC check.
                    myReturn = _BoardCmdDrv.OpenConnection(_CommunicationChannels, myDemoMode);

                    if (myReturn)
                        _Log.Info(string.Format("Open connection result = True (DemoMode = {0})", myDemoMode));
                    else
                        _Log.Warn(string.Format("Open connection result = False (DemoMode = {0})", myDemoMode));

                    #region Check Start

                    // Stays null unless there is a virtual serial board, the board and driver
                    // counts agree and the stored history is no longer than the driver list; while
                    // it is null, neither the MAC rejection nor the port search runs.
                    AdvancedCheckSerialPortConnectionManager myAdvancedCheckSerialPortConnectionManager = null;

                    if (ConnectionSettings.BoardSettings.Count(item => item.ConnectionType == E_TELREVEXConnectionType.VirtualSerialPort) > 0)
                    { //ho almeno una seriale virtuale
                        if (ConnectionSettings.BoardSettings.Count == _BoardCmdDrv.SPDrv.Count)
                        {  //le schede da connettere sono tutte delle virtual serial port (posso quindi provare a fare gli ulteriori microcontrolli solo in questo caso)
                            // The MAC checks need the stored board history to be no longer than
                            // the connected board list, because board i is compared with history
                            // entry i by position.
                            if (!_DispenserLocalData.HasChilds ||
                            (_DispenserLocalData.HasChilds && _DispenserLocalData.Childs.Count <= _BoardCmdDrv.SPDrv.Count))
                            {
                                //esiste la lista dell'history delle schede
                                //oppure ci può essere che le schede abbiano lo stesso numero di schede della numerohistory
                                //le altre possono essere state aggiunte in un secondo momento (status, canister, ecc,,,) 
                                myAdvancedCheckSerialPortConnectionManager = new AdvancedCheckSerialPortConnectionManager();

                                // Only virtual serial boards get an item, so an item's position in
                                // the manager differs from its board index whenever an Ethernet
                                // board comes earlier in the list.
                                for (int i = 0; i < ConnectionSettings.BoardSettings.Count; i++)
                                {
                                    if (ConnectionSettings.BoardSettings[i].ConnectionType == E_TELREVEXConnectionType.VirtualSerialPort)
                                    {
                                        //need to follow port
                                        myAdvancedCheckSerialPortConnectionManager.Add(new AdvancedCheckSerialPortConnectionItem() { BoardConnectionSettings = ConnectionSettings.BoardSettings[i] });

                                        // Boards added after the history was saved have no stored
                                        // entry. Their LastUsedMACAddress stays unset.
                                        if (i < _DispenserLocalData.Childs.Count
                                            && _DispenserLocalData.Childs[i].BoardVersion != null)
                                        {
                                            myAdvancedCheckSerialPortConnectionManager.Last().LastUsedMACAddress = _DispenserLocalData.Childs[i].BoardVersion.MACAddress;
                                        }

                                        // A board that reported no version keeps CurrentMACAddress
                                        // unset.
                                        if (_BoardCmdDrv.SPDrv[i].Version != null)
                                        {
                                            myAdvancedCheckSerialPortConnectionManager.Last().CurrentMACAddress = _BoardCmdDrv.SPDrv[i].Version.MACAddress;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Worked case with four boards: two or three mismatches satisfy 1 < n < 4 and
                    // reject the connection, while one or four mismatches keep it.
                    if (myAdvancedCheckSerialPortConnectionManager != null && myReturn)
                    {
                        // A connection is rejected, and the port remap below runs, only when more
                        // than one board, but not all boards, report a MAC different from the last
                        // one used. A single mismatch is a replaced board, not swapped ports, so
                        // like a mismatch of all boards it is accepted as is.
                        if (myAdvancedCheckSerialPortConnectionManager.MissMACAddressMatchBoardsCounter > 1
    && myAdvancedCheckSerialPortConnectionManager.MissMACAddressMatchBoardsCounter < _BoardCmdDrv.SPDrv.Count)
                        {
                            myReturn = false; //multiple MAC address mismatch
                            // Close before the port search below, because the search opens each
                            // free port on its own and needs those ports released.
                            _BoardCmdDrv.CloseConnection();
                        }
                    }
                    #endregion
                    // The loop repeats only when the remap below moves at least one board to a
                    // different port. Each retry then rebuilds the channels from the updated port
                    // names.
                    myContinue = false;
                    // In demo mode nothing is saved and no port search runs, so myContinue stays
                    // false and one pass is all there is.
                    if (!_ConnectionSettings.IsDemoMode)
                    {
                        #region Connection save and advanced manage
                        // After a success every board's LastConnection is stamped and the settings
                        // file is saved once for all boards.
                        if (myReturn)
                        {
                            for (int i = 0; i < _ConnectionSettings.BoardSettings.Count; i++)
                            {
                                _ConnectionSettings.BoardSettings[i].LastConnection = DateTime.Now;
                            }
                            _ConnectionSettings.Save();
                        }
                        else
                        {
                            // A failure with no MAC manager, for instance when every board is
                            // Ethernet, skips the search and ends the method with false.
                            if (myAdvancedCheckSerialPortConnectionManager != null && myAdvancedCheckSerialPortConnectionManager.Count > 0)
                            {
                                // An empty port list is given one second to fill before being
                                // copied. After that it is used as it is, even if still empty.
                                if (ConnectionSettings.AvailablePorts.Count == 0)
                                {
                                    //Attesa 1 sec in caso lista porte null
                                    Task.Delay(1000).Wait();
                                }
                                //MACAddress miss match during connection
                                ObservableCollection<String> myAvailablePorts = new ObservableCollection<string>();

                                //copio tutte le porte disponibili
                                foreach (String myPort in ConnectionSettings.AvailablePorts)
                                {
                                    // A private copy of the port list, so ports taken by a match
                                    // can be removed without touching the settings.
                                    myAvailablePorts.Add(myPort);
                                }
                                //cerco dove possibile le porte specifiche per ottenere la giusta corrispondenza
                                for (int i = 0; i < myAdvancedCheckSerialPortConnectionManager.Count; i++)
                                {
                                    // Item i of the manager, which need not be board i.
                                    TELREVEXBoardConnectionSettings myBoardConnectionSettings = myAdvancedCheckSerialPortConnectionManager[i].BoardConnectionSettings;

                                    // Boards whose MAC already matches keep their port and are not
                                    // probed.
                                    if (myAdvancedCheckSerialPortConnectionManager[i].CurrentMACAddressMatchesWithLastUsedOne == false)
                                    {
                                        //cerco tra le schede collegate una con la MacAddress indicata
                                        TelrevexSTMCommDrv myTelrevexSTMCommDrv = null;
                                        Boolean myMacAddressFound = false;

                                        String mySaveCurrentPort = myBoardConnectionSettings.VirtualSerialPortSettings.PortName;

                                        for (int j = 0; j < myAvailablePorts.Count && myMacAddressFound == false; j++)
                                        {
                                            // The board's port name is changed in place while
                                            // probing. It is restored from mySaveCurrentPort when
                                            // no port answers with the expected MAC.
                                            myBoardConnectionSettings.VirtualSerialPortSettings.PortName = myAvailablePorts[j];

                                            // Each candidate port is opened by a separate STM
                                            // driver built through the same helper, outside the
                                            // main command driver.
                                            myTelrevexSTMCommDrv = new TelrevexSTMCommDrv() { CommChannel = _ConnectionHelper.GetCommunicationChannel(myBoardConnectionSettings.VirtualSerialPortSettings) };

                                            // A port that fails to open is skipped and the next
                                            // one is tried.
                                            if (myTelrevexSTMCommDrv.OpenConnection())
                                            {
                                                if ((myTelrevexSTMCommDrv.Version.MACAddress).SequenceEqual(myAdvancedCheckSerialPortConnectionManager[i].LastUsedMACAddress))
                                                {
                                                    // Recording the found MAC makes this item's current
                                                    // address equal to its last used one.
                                                    myAdvancedCheckSerialPortConnectionManager[i].CurrentMACAddress = myTelrevexSTMCommDrv.Version.MACAddress;

                                                    myMacAddressFound = true;
                                                    // A move was found, so the outer loop runs again and
                                                    // reconnects with the updated port names.
                                                    myContinue = true;
                                                    // A port that matched is taken out of the
                                                    // candidates, so two boards can never be given the
                                                    // same port.
                                                    myAvailablePorts.RemoveAt(j);
                                                }
                                                // The probe connection is closed whether or not the
                                                // MAC matched, freeing the port for the real
                                                // connection on the next pass.
                                                myTelrevexSTMCommDrv.CloseConnection();
                                            }

                                            myTelrevexSTMCommDrv = null;
                                        }

                                        if (myMacAddressFound == false)
                                        {
                                            myBoardConnectionSettings.VirtualSerialPortSettings.PortName = mySaveCurrentPort;
                                        }
                                    }
                                }

                                // When exactly one board is still unmatched and exactly one port
                                // is left, that port is assigned without a MAC check. The loop
                                // retries only if this changed the port name, which prevents an
                                // endless loop on the same port.
                                if (myAdvancedCheckSerialPortConnectionManager.MissMACAddressMatchBoardsCounter == 1
                                    && myAvailablePorts.Count == 1)
                                {
                                    // The one board still without a match is the one that receives
                                    // the last remaining port.
                                    AdvancedCheckSerialPortConnectionItem myItem = myAdvancedCheckSerialPortConnectionManager.FirstOrDefault(item => item.CurrentMACAddressMatchesWithLastUsedOne == false);

                                    if (myItem != null)
                                    {
                                        myContinue = !myItem.BoardConnectionSettings.VirtualSerialPortSettings.PortName.Equals(myAvailablePorts.First());

                                        myItem.BoardConnectionSettings.VirtualSerialPortSettings.PortName = myAvailablePorts.First();
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one raised inside a probe, ends every retry and makes
                // the method return false.
                myReturn = false;
                _Log.Error("Runtime error", ex);
            }

            return myReturn;
        }

        /// <summary>
        /// Metodo utilizzato per la chiusura della connessione verso il dispenser
        /// </summary>
        public override void CloseConnection()
        {
            // Automatic status refresh is switched off before the driver closes, so no refresh is
            // sent on closing channels. DispenserMode becomes Offline only if both steps succeed,
            // because exceptions are logged and rethrown before that line.
            try
            {
                if (_Status != null)
                {
                    _Status.AutomaticRefreshEnabled = false;
                }

                if (_BoardCmdDrv != null)
                    _BoardCmdDrv.CloseConnection();

                DispenserMode = E_DispenserMode.Offline;
                _Log.Info("Connection closed");
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Metodo utilizzato per raccogliere tutte le informazioni necessarie all'applicativo (caricate da remoto)
        /// </summary>
        /// <returns></returns>
        protected override Boolean ValidateConnection()
        {
            // Ends true only if both the status refresh and the commands refresh succeed; problems
            // while loading stored data only produce a warning for the user.
            Boolean myReturn = false;

            try
            {
                String myWarningMessage = "";

                try
                {
                    // Each flag records whether one part of the stored data was replaced by
                    // defaults because it could not be loaded; together they decide which lines
                    // the warning contains.
                    Boolean CanistersLevelsDefaultRestored = false,
                            CanistersSettingsDefaultRestored = false,
                            CanistersAssociationsDefaultRestored = false,
                            myCircuitsCalibrationDefaultRestored = false,
                            myCircuitsSettingsDefaultRestored = false;

                    // Maintenance is loaded before circuits and canisters are initialised.
                    _Maintenance.Load();
                    // Circuits are created for the largest number of reserved circuits that the
                    // current board count allows.
                    Circuits.InitCircuits(_Features.MaxNOfReservedCircuitsBasedOnNOfBoards, false);
                    // Any() is used for its side effect of stopping at the first circuit found
                    // restored to defaults. Both flags are therefore set from the first such
                    // circuit only.
                    Circuits.Any(item =>
                                {
                                    Boolean myItemReturn = false;

                                    try
                                    {
                                        // Circuits of another type return false and are passed
                                        // over.
                                        if (item is TELREVEXCircuit)
                                        {
                                            TELREVEXCircuit myItem = item as TELREVEXCircuit;

                                            if (!myCircuitsCalibrationDefaultRestored)
                                                myCircuitsCalibrationDefaultRestored = myItem.CastedCalibration.AutomaticallyRestoredToDefault ||
                                                                                       myItem.CastedCalibrationOptions.AutomaticallyRestoredToDefault ||
                                                                                       myItem.VolumetricCalibrationParameters.AutomaticallyRestoredToDefault;

                                            if (!myCircuitsSettingsDefaultRestored)
                                                myCircuitsSettingsDefaultRestored = (myItem.Settings as TELREVEXCircuitSettings).AutomaticallyRestoredToDefault;

                                            // Non-short-circuit OR; both operands are already
                                            // computed, so the result equals that of ||.
                                            myItemReturn = myCircuitsCalibrationDefaultRestored | myCircuitsSettingsDefaultRestored;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        _Log.Error("Runtime error", ex);
                                        // This writes the method's result, which is overwritten
                                        // later by RefreshAll. An error here alone does not fail
                                        // validation.
                                        myReturn = false;
                                    }

                                    return myItemReturn;
                                });

                    // Canisters are created for the configured count; each canister's LocalData,
                    // Settings and Association status then tells whether its load fell back to
                    // defaults.
                    Canisters.InitCanisters(Features.NOfCanisters);
                    CanistersLevelsDefaultRestored = Canisters.Any(item => item.LocalData.Status == E_SynchronizableItemStatus.RestoredToDefaultAfterLoadFailed);
                    CanistersSettingsDefaultRestored = Canisters.Any(item => item.Settings.Status == E_SynchronizableItemStatus.RestoredToDefaultAfterLoadFailed);
                    CanistersAssociationsDefaultRestored = Canisters.Any(item => item.Association.Status == E_SynchronizableItemStatus.RestoredToDefaultAfterLoadFailed);


                    // Local data, test data and calibration sessions load here; an exception from
                    // any of them jumps to the catch below and skips the warning.
                    _DispenserLocalData.Load();
                    _DispensesTestData.Load();
                    _CalibrationSessions.Load();

                    // Worked case: with only canister levels restored, the text is the header
                    // line, then a Verify line, then one indented canisters level line.
                    if (CanistersAssociationsDefaultRestored ||
                        CanistersLevelsDefaultRestored ||
                        CanistersSettingsDefaultRestored ||
                        myCircuitsCalibrationDefaultRestored ||
                        myCircuitsSettingsDefaultRestored)
                    {
                        myWarningMessage = hSharedStringsPCL.Properties.Resources.UnableToLoadTheFullDispenserConfiguration;

                        if (CanistersAssociationsDefaultRestored || CanistersLevelsDefaultRestored || CanistersSettingsDefaultRestored)
                        {
                            myWarningMessage += String.Format("\r\n{0}:",
                                                                hSharedStringsPCL.Properties.Resources.Verify);
                            if (CanistersLevelsDefaultRestored)
                                myWarningMessage += String.Format("\r\n\t{0}",
                                                                    hSharedStringsPCL.Properties.Resources.CanistersLevel.ToLower());
                            if (CanistersSettingsDefaultRestored)
                                myWarningMessage += String.Format("\r\n\t{0}",
                                                                    hSharedStringsPCL.Properties.Resources.CanistersSettings.ToLower());
                            if (CanistersAssociationsDefaultRestored)
                                myWarningMessage += String.Format("\r\n\t{0}",
                                                                    hSharedStringsPCL.Properties.Resources.CanistersAssociations.ToLower());
                        }
                        if (myCircuitsCalibrationDefaultRestored || myCircuitsSettingsDefaultRestored)
                        {
                            myWarningMessage += String.Format("\r\n{0}:",
                                                                hSharedStringsPCL.Properties.Resources.SomeDataHaveBeenRestoredToDefaultValues);
                            if (myCircuitsCalibrationDefaultRestored)
                                myWarningMessage += String.Format("\r\n\t{0}",
                                                                    hSharedStringsPCL.Properties.Resources.CircuitsCalibration.ToLower());
                            if (myCircuitsSettingsDefaultRestored)
                                myWarningMessage += String.Format("\r\n\t{0}",
                                                                    hSharedStringsPCL.Properties.Resources.CircuitsSettings.ToLower());
                        }

                        if (!String.IsNullOrEmpty(myWarningMessage))
                        {
                            OnShowDriverMessageRequired(myWarningMessage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }


                #region Check general status
                // Status is read before the configuration comparison and the command writes,
                // because both depend on what the boards report.
                myReturn = _Status.RefreshAll();

                if (myReturn)
                {
                    // Analysis logging attaches to status children, so it starts only after the
                    // status has been read successfully.
                    InitializeAdvancedLogManagement();

                    #region Check configuration
                    // The comparison result is not checked; configuration differences do not fail
                    // validation.
                    _Configuration.CompareAll();
                    #endregion

                    #region Check commands
                    // A failed commands refresh turns the result false, so none of the setup below
                    // runs and the dispenser goes Offline.
                    myReturn = CastedDispenserCommands.RefreshAll();

                    if (myReturn)
                    {
                        // The level and analog-input blocking flags are written to every board on
                        // each validation, so the boards always reflect the stored features.
                        CastedDispenserCommands.ValidateSpeedsFromBoard();

                        foreach (TELREVEXWriteCommandsControlWordArgs mySCW in CastedDispenserCommands.CommandsCW.CastedChilds)
                        {
                            mySCW.SetFlag(E_TELREVEXCmdFlags.IsLevelAlarmBlocker, CastedDispenserFeatures.IsLevelAlarmBlocker);
                            mySCW.SetFlag(E_TELREVEXCmdFlags.IsAnalogicInputAlarmBlocker, CastedDispenserFeatures.IsAnalogInputAlarmBlocker);

                            // Written on every board regardless of NeedToWrite.
                            mySCW.WriteOnDevice();
                        }
                    }
                    else
                    {
                        _Log.Warn("Refresh commands failed");
                    }
                    #endregion
                }
                else
                {
                    _Log.Warn("Refresh status failed");
                }
                #endregion

                if (myReturn)
                {

                    #region Features addictional manage
                    // Only boards whose analog input uses FromCsv do anything here; other
                    // management modes fall through the switch.
                    foreach (TELREVEXBoardSettings myBoardSettings in CastedDispenserFeatures.BoardSettings)
                    {
                        E_AnalogicInputValueManagementMode myAnalogicInputValueManagementMode = myBoardSettings.AnalogicInputSettings.AnalogicInputValueManagementMode;

                        switch (myAnalogicInputValueManagementMode)
                        {
                            case E_AnalogicInputValueManagementMode.FromCsv:
                                // Only the first board loads a converter file. Its name is built
                                // from the board index, so it is always AnalogInputConverter0.xml.
                                if (myBoardSettings.BoardIndex == 0)
                                {
                                    //fileName fisso
                                    String myFileNameWithPath = GetPathForSection(E_StorableItemSection.ModifiableData);

                                    myFileNameWithPath = Path.Combine(myFileNameWithPath, String.Format("AnalogInputConverter{0}.xml", myBoardSettings.BoardIndex));

                                    // A failed load is only logged, and validation goes on.
                                    if (myBoardSettings.AnalogicInputSettings.LoadConverterDataFromXDocument(myFileNameWithPath) == false)
                                    {
                                        _Log.WarnFormat("Board {0}: load file for analogic input value management failed", myBoardSettings.BoardIndex);
                                    }
                                }
                                break;
                        }
                    }
                    #endregion
                    #region Status addictional manage
                    // Each board's absorption reading takes the conversion factor from features
                    // again on every validation.
                    foreach (TELREVEXGetCurrentAbsorptionResult myCurrentAbsorption in _Status.MiscellaneousStatus.CurrentAbsorption.Childs)
                    {
                        myCurrentAbsorption.ConversionFactor = CastedDispenserFeatures.AbsorptionConversionFactor;
                    }

                    #endregion

                    #region init "inizializazione" di livello sensori ( se simulati )

                    try
                    {
                        // Runs only in demo mode; its errors are logged and do not fail
                        // validation.
                        if (ConnectionSettings.IsDemoMode)
                        {

                            foreach (TELREVEXCircuit myCircuit in Circuits)
                            {
                                if (myCircuit.Settings.DispenserSpecificSettings != null
                                    && myCircuit.Settings.DispenserSpecificSettings is TELREVEXDispenserSpecificCircuitSettings 
                                    && (myCircuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).HasLevelSensor)
                                {
                                    myCircuit.LevelSensorChanged(true);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _Log.Error("Runtime error", ex);
                    }

                    #endregion
                    //Crea Allarmi Dispenser
                    AlarmsManager.BaseAlarms.Clear();
                    // The alarm list was cleared just above, so repeated validations rebuild it
                    // instead of adding duplicates.
                    CreateAlarms();
                    // An alarm already standing on a board is on from the start: later only its changes raise it.
                    foreach (IAlarm myStandingAlarm in AlarmsManager.BaseAlarms)
                        myStandingAlarm.CheckFlagSources();
                    // Alarm events are set up only after every alarm exists and its standing state
                    // has been checked.
                    AlarmsManager.InitializeAlarmEvents();
                    //setup risorsa dispenser locali
                    DispenserLocalData.CheckWithBoards();
                    // Local data is saved straight after the board check, so what the check
                    // produced is kept for later connections.
                    DispenserLocalData.Save();

                    //manage multi board configuration
                    CastedDispenserFeatures.IsSimultaneous = CastedDispenserFeatures.BoardSettings.Any(item => item.IsSimultaneous == true);

                    // Both run after IsSimultaneous has been recomputed from the board settings.
                    CastedDispenserFeatures.ManageNumberOfCanistersChangedInComunicationTool();
                    CastedDispenserFeatures.ManageOptionalBoards();

                    //aggiorno dispConfig
                    CastedDispenserFeatures.UpdateDispenserConfiguration(true);

                    if (RecirculationManager != null)
                    {
                        RecirculationManager.LoadRecirculatedCircuits();
                    }

                    // - allarme free running counter warning o error 
                    hAlarm myAlarm = null;
                    // With no check result there is no free running counter alarm.
                    if (DispenserLocalData.CheckResult != null)
                    {
                        // Worked case: a deviation of 1 day, 2 hours and 30 minutes yields "1
                        // <days>, 2 <hours> <and> 30 <minutes>", each word taken in lower case
                        // from the shared resources.
                        TimeSpan myFreeRunningDeviation = DispenserLocalData.CheckResult.FreeRunningCounterDeviation;

                        //giorni
                        String myDaysStr = String.Format("{0} {1}, ", myFreeRunningDeviation.Days, hSharedStringsPCL.Properties.Resources.Days.ToLower());
                        //testo
                        String myHoursMinutesStr = String.Format("{0} {1} {2} ", myFreeRunningDeviation.Hours, hSharedStringsPCL.Properties.Resources.Hours.ToLower(), hSharedStringsPCL.Properties.Resources.And.ToLower());

                        myHoursMinutesStr = myHoursMinutesStr + String.Format("{0} {1}", myFreeRunningDeviation.Minutes, hSharedStringsPCL.Properties.Resources.Minutes.ToLower());


                        // controll for the alarm - whith warning or error
                        switch (DispenserLocalData.CheckResult.FreeRunningCounterCheckResult)
                        {
                            case E_LocalDataCheckResult.Warning: //warning con dispenser pair count
                                // IDs 10000 to 10002 sit outside the per-board range of 1000 + 100
                                // * n. They will collide if more than 89 boards are ever present.
                                myAlarm = new hAlarm()
                                {
                                    ID = 10000,
                                    Code = "FreeRunningCounterWarning",
                                    DisplayName = String.Format(SharedString.GetString("FreeRunningCounterWarning"), myDaysStr + myHoursMinutesStr),
                                    Note = "",
                                    Type = E_AlarmType.Warning,
                                    IsBlocking = false,
                                    SourceType = E_AlarmSourceType.Board,
                                    IsOn = true
                                };
                                // These alarms are not added to BaseAlarms: each is passed once to
                                // the event manager already on, with no flag source that could
                                // turn it off.
                                AlarmsManager.AlarmEvents.ManageBaseAlarmIsOnChanged(myAlarm);
                                myAlarm = null;
                                break;

                            // The error variant blocks, unlike the warning and multi-board
                            // variants.
                            case E_LocalDataCheckResult.Error:
                                myAlarm = new hAlarm()
                                {
                                    ID = 10001,
                                    Code = "FreeRunningCounterError",
                                    DisplayName = String.Format(SharedString.GetString("FreeRunningCounterError"), myDaysStr + myHoursMinutesStr),
                                    Note = "",
                                    Type = E_AlarmType.Error,
                                    IsBlocking = true,
                                    SourceType = E_AlarmSourceType.Board,
                                    IsOn = true
                                };
                                AlarmsManager.AlarmEvents.ManageBaseAlarmIsOnChanged(myAlarm);
                                myAlarm = null;
                                break;

                            //multiboard
                            case E_LocalDataCheckResult.MultiBoardNotMatch://warning in caso multiboard
                                // Fixed resource text, without the deviation.
                                myAlarm = new hAlarm()
                                {
                                    ID = 10002,
                                    Code = "FreeRunningCounterMultiboardNotMatch",
                                    DisplayName = hSharedStringsPCL.Properties.Resources.FreeRunningCounterMultiBoardNotMatch,
                                    Note = "",
                                    Type = E_AlarmType.Warning,
                                    IsBlocking = false,
                                    SourceType = E_AlarmSourceType.Board,
                                    IsOn = true
                                };
                                AlarmsManager.AlarmEvents.ManageBaseAlarmIsOnChanged(myAlarm);
                                myAlarm = null;
                                break;
                        }
                    }

                    //set the Autorefresh intervals read from the configuration 
                    _Status.RefreshAutorefreshIntervals();
                }

                if (myReturn)
                {
                    // Manual mode is the default entry state after a good validation; mode changes
                    // are allowed only from this point on.
                    DispenserMode = E_DispenserMode.Manual;
                    CanChangeDispenserMode = true;
                }
                else
                {
                    // A failed validation leaves CanChangeDispenserMode as it was.
                    DispenserMode = E_DispenserMode.Offline;
                }
            }
            catch (Exception ex)
            {
                myReturn = false;
                _Log.Error("Runtime error", ex);
            }

            return myReturn;
        }

        /// <summary>
        /// Builds BaseAlarms from the flags of every board's alarms status and logical status.
        /// Alarms shared by all boards use ID 1000 + flag; per-board alarms use 1000 + 100 * (board
        /// + 1) + flag, so a flag valued 7 on board 1 gets 1000 + 200 + 7 = 1207 and a Code of B2_
        /// followed by the flag name.
        /// </summary>
        private void CreateAlarms()
        {
            try
            {
                //alarms from board
                Array myValues = Enum.GetValues(typeof(E_TELREVEXAlarmFlags));
                IAlarm myAlarm = null;
                foreach (E_TELREVEXAlarmFlags myEnumFlag in myValues)
                {
                    switch (myEnumFlag)
                    {
                        // These three are one alarm each for the whole dispenser, with a flag
                        // source on every board.
                        case E_TELREVEXAlarmFlags.CanSensorErrorDuringDispense:
                        case E_TELREVEXAlarmFlags.CapOpenErrorDuringDispense:
                        case E_TELREVEXAlarmFlags.NoWeightIncreasingDuringGravimetricDispense:

                            // The ID has no board part, and the text is built with board index -1.
                            myAlarm = new hAlarm()
                            {
                                ID = 1000 + (int)myEnumFlag,
                                Code = myEnumFlag.ToString(),
                                DisplayName = GetAlarmDisplayName(myEnumFlag, -1),
                                Note = GetAlarmNotes(myEnumFlag, -1),
                                Type = E_AlarmType.Error,
                                IsBlocking = true
                            };

                            // One flag source per board, all watching the same bit of AlarmsWord.
                            foreach (TELREVEXGetAlarmsStatusResult myBoardReturn in Status.GeneralStatus.Alarms.CastedChilds)
                            {
                                myAlarm.AddFlagSource(new hAlarmFlagSource() { Flag = (int)myEnumFlag, PropertyName = "AlarmsWord", Source = myBoardReturn });
                            }

                            AlarmsManager.BaseAlarms.Add(myAlarm);
                            myAlarm = null;
                            break;
                        // From here on each case builds one alarm per board, each with a single
                        // flag source on its own board.
                        case E_TELREVEXAlarmFlags.HWValidationFailed:
                        case E_TELREVEXAlarmFlags.FPGAAlarm:
                            foreach (TELREVEXGetAlarmsStatusResult myBoardReturn in Status.GeneralStatus.Alarms.CastedChilds)
                            {
                                myAlarm = new hAlarm()
                                {
                                    ID = 1000 + 100 * (myBoardReturn.BoardIndex + 1) + (int)myEnumFlag,
                                    Code = String.Format("B{0}_{1}", myBoardReturn.BoardIndex + 1, myEnumFlag.ToString()),
                                    DisplayName = GetAlarmDisplayName(myEnumFlag, myBoardReturn.BoardIndex),
                                    Note = GetAlarmNotes(myEnumFlag, -1),
                                    Type = E_AlarmType.Error,
                                    IsBlocking = true
                                };

                                myAlarm.AddFlagSource(new hAlarmFlagSource() { Flag = (int)myEnumFlag, PropertyName = "AlarmsWord", Source = myBoardReturn });

                                AlarmsManager.BaseAlarms.Add(myAlarm);
                                myAlarm = null;
                            }
                            break;
                        // Only board 0's copy blocks; the text is built without a board number, so
                        // all copies read the same.
                        case E_TELREVEXAlarmFlags.TimeOutOpeningCap:
                            foreach (TELREVEXGetAlarmsStatusResult myBoardReturn in Status.GeneralStatus.Alarms.CastedChilds)
                            {
                                myAlarm = new hAlarm()
                                {
                                    ID = 1000 + 100 * (myBoardReturn.BoardIndex + 1) + (int)myEnumFlag,
                                    Code = String.Format("B{0}_{1}", myBoardReturn.BoardIndex + 1, myEnumFlag.ToString()),
                                    DisplayName = GetAlarmDisplayName(myEnumFlag, -1),
                                    Note = GetAlarmNotes(myEnumFlag, -1),
                                    Type = E_AlarmType.Error,
                                    IsBlocking = (myBoardReturn.BoardIndex == 0)
                                };

                                myAlarm.AddFlagSource(new hAlarmFlagSource() { Flag = (int)myEnumFlag, PropertyName = "AlarmsWord", Source = myBoardReturn });

                                AlarmsManager.BaseAlarms.Add(myAlarm);
                                myAlarm = null;
                            }
                            break;
                        // A per-board error that does not block.
                        case E_TELREVEXAlarmFlags.ECUFaultGenericAlarm:
                            foreach (TELREVEXGetAlarmsStatusResult myBoardReturn in Status.GeneralStatus.Alarms.CastedChilds)
                            {
                                myAlarm = new hAlarm()
                                {
                                    ID = 1000 + 100 * (myBoardReturn.BoardIndex + 1) + (int)myEnumFlag,
                                    Code = String.Format("B{0}_{1}", myBoardReturn.BoardIndex + 1, myEnumFlag.ToString()),
                                    DisplayName = GetAlarmDisplayName(myEnumFlag, myBoardReturn.BoardIndex),
                                    Note = GetAlarmNotes(myEnumFlag, -1),
                                    Type = E_AlarmType.Error,
                                    IsBlocking = false
                                };

                                myAlarm.AddFlagSource(new hAlarmFlagSource() { Flag = (int)myEnumFlag, PropertyName = "AlarmsWord", Source = myBoardReturn });

                                AlarmsManager.BaseAlarms.Add(myAlarm);
                                myAlarm = null;
                            }
                            // Decoding the owning board from the alarm ID assumes the ID scheme in
                            // CreateAlarms: 1000 + 100 * (board + 1) + flag, with this handler
                            // attached only to the SomeMotorsInOverCurrent flag whose value is
                            // taken as 68. For board 1 the ID is 1000 + 200 + 68 = 1268, and (1268
                            // - 1000 - 68) / 100 - 1 gives 1. Changing the enum value or the ID
                            // formula breaks this mapping silently.
                            break;
                        // Per-board warnings that do not block.
                        case E_TELREVEXAlarmFlags.TimeOutClosingCap:
                        case E_TELREVEXAlarmFlags.TimeOutElevatorUp:
                        case E_TELREVEXAlarmFlags.TimeOutElevatorDown:
                        case E_TELREVEXAlarmFlags.StdAgitatorGr1ElectricalFault:
                        case E_TELREVEXAlarmFlags.StdAgitatorGr2ElectricalFault:
                        case E_TELREVEXAlarmFlags.Out2OptAgitatorGr3ElectricalFault:
                        case E_TELREVEXAlarmFlags.Out3ElectricalFault:
                        case E_TELREVEXAlarmFlags.Out4ElectricalFault:
                        case E_TELREVEXAlarmFlags.Out5ElectricalFault:
                        case E_TELREVEXAlarmFlags.CapElectricalFault:
                        case E_TELREVEXAlarmFlags.ElevatorElectricalFault:
                        case E_TELREVEXAlarmFlags.InconsistentCmdGenericAlarm:
                            foreach (TELREVEXGetAlarmsStatusResult myBoardReturn in Status.GeneralStatus.Alarms.CastedChilds)
                            {
                                myAlarm = new hAlarm()
                                {
                                    ID = 1000 + 100 * (myBoardReturn.BoardIndex + 1) + (int)myEnumFlag,
                                    Code = String.Format("B{0}_{1}", myBoardReturn.BoardIndex + 1, myEnumFlag.ToString()),
                                    DisplayName = GetAlarmDisplayName(myEnumFlag, myBoardReturn.BoardIndex),
                                    Note = GetAlarmNotes(myEnumFlag, -1),
                                    Type = E_AlarmType.Warning,
                                    IsBlocking = false
                                };

                                myAlarm.AddFlagSource(new hAlarmFlagSource() { Flag = (int)myEnumFlag, PropertyName = "AlarmsWord", Source = myBoardReturn });

                                AlarmsManager.BaseAlarms.Add(myAlarm);
                                myAlarm = null;
                            }
                            break;
                        // Its text first holds an empty motor list;
                        // DetectedMotorsInOverCurrentChanged fills the list in when the alarm
                        // changes.
                        case E_TELREVEXAlarmFlags.SomeMotorsInOverCurrent:
                            foreach (TELREVEXGetAlarmsStatusResult myBoardReturn in Status.GeneralStatus.Alarms.CastedChilds)
                            {
                                myAlarm = new hAlarm()
                                {
                                    ID = 1000 + 100 * (myBoardReturn.BoardIndex + 1) + (int)myEnumFlag,
                                    Code = String.Format("B{0}_{1}", myBoardReturn.BoardIndex + 1, myEnumFlag.ToString()),
                                    DisplayName = GetAlarmDisplayName(myEnumFlag, myBoardReturn.BoardIndex),
                                    Note = GetAlarmNotes(myEnumFlag, -1),
                                    Type = E_AlarmType.Warning,
                                    IsBlocking = false
                                };

                                myAlarm.AddFlagSource(new hAlarmFlagSource() { Flag = (int)myEnumFlag, PropertyName = "AlarmsWord", Source = myBoardReturn });
                                // The same handler runs when the alarm turns on and when it turns
                                // off, to rebuild its text with the motor list.
                                Action<IAlarm> myDetectedMotorsInOverCurrentChangedMethod = new Action<IAlarm>((pOwnerAlarm) => DetectedMotorsInOverCurrentChanged(pOwnerAlarm));
                                myAlarm.AddIsOnMethod(myDetectedMotorsInOverCurrentChangedMethod);
                                myAlarm.AddIsOffMethod(myDetectedMotorsInOverCurrentChangedMethod);

                                AlarmsManager.BaseAlarms.Add(myAlarm);
                                myAlarm = null;
                            }
                            break;
                        // The blocking method reads the board's commands control word, whose
                        // blocking flags ValidateConnection wrote from features just before
                        // CreateAlarms runs.
                        case E_TELREVEXAlarmFlags.AnalogicInputUnderMinimumThreshold:
                        case E_TELREVEXAlarmFlags.AnalogicInputAboveMaximumThreshold:
                            foreach (TELREVEXGetAlarmsStatusResult myBoardReturn in Status.GeneralStatus.Alarms.CastedChilds)
                            {
                                myAlarm = new hAlarm()
                                {
                                    ID = 1000 + 100 * (myBoardReturn.BoardIndex + 1) + (int)myEnumFlag,
                                    Code = String.Format("B{0}_{1}", myBoardReturn.BoardIndex + 1, myEnumFlag.ToString()),
                                    DisplayName = GetAlarmDisplayName(myEnumFlag, myBoardReturn.BoardIndex),
                                    Note = GetAlarmNotes(myEnumFlag, -1),
                                    Type = E_AlarmType.Warning,
                                    IsBlocking = false
                                };

                                // Whether the alarm blocks is decided at run time by the board's
                                // control word, not by the fixed IsBlocking value.
                                myAlarm.SetIsCriticalAndBlockingMethod(CastedDispenserCommands.CommandsCW.GetCastedChild(myBoardReturn.BoardIndex).IsAnalogicInputAlarmBlocking);

                                myAlarm.AddFlagSource(new hAlarmFlagSource() { Flag = (int)myEnumFlag, PropertyName = "AlarmsWord", Source = myBoardReturn });

                                AlarmsManager.BaseAlarms.Add(myAlarm);
                                myAlarm = null;
                            }
                            break;
                        // Twenty-four pump flags share one per-board layout; whether they block
                        // follows IsLevelAlarmBlocking on the board's commands control word at run
                        // time.
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump1:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump2:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump3:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump4:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump5:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump6:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump7:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump8:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump9:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump10:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump11:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump12:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump13:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump14:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump15:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump16:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump17:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump18:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump19:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump20:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump21:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump22:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump23:
                        case E_TELREVEXAlarmFlags.LevelFailureMovingPump24:
                            foreach (TELREVEXGetAlarmsStatusResult myBoardReturn in Status.GeneralStatus.Alarms.CastedChilds)
                            {
                                myAlarm = new hAlarm()
                                {
                                    ID = 1000 + 100 * (myBoardReturn.BoardIndex + 1) + (int)myEnumFlag,
                                    Code = String.Format("B{0}_{1}", myBoardReturn.BoardIndex + 1, myEnumFlag.ToString()),
                                    DisplayName = GetAlarmDisplayName(myEnumFlag, myBoardReturn.BoardIndex),
                                    Note = GetAlarmNotes(myEnumFlag, -1),
                                    Type = E_AlarmType.Warning,
                                    IsBlocking = false
                                };
                                myAlarm.SetIsCriticalAndBlockingMethod(CastedDispenserCommands.CommandsCW.GetCastedChild(myBoardReturn.BoardIndex).IsLevelAlarmBlocking);

                                myAlarm.AddFlagSource(new hAlarmFlagSource() { Flag = (int)myEnumFlag, PropertyName = "AlarmsWord", Source = myBoardReturn });

                                AlarmsManager.BaseAlarms.Add(myAlarm);
                                myAlarm = null;

                            }
                            break;
                    }
                }
                //alarm from logical status
                foreach (TELREVEXGetLogicalStatusResult myBoardReturn in Status.GeneralStatus.LogicalStatus.CastedChilds)
                {
                    // Offset 90 is the fixed part for this alarm: board 0 gets 1190, board 1 gets
                    // 1290.
                    myAlarm = new hAlarm()
                    {
                        ID = 1000 + 100 * (myBoardReturn.BoardIndex + 1) + 90,
                        Code = String.Format("B{0}_{1}", myBoardReturn.BoardIndex + 1, "InitializationRequired"),
                        DisplayName = String.Format(hSharedStringsPCL.Properties.Resources.TheBoardHasBeenSwitchedOff, myBoardReturn.BoardIndex + 1),
                        Note = "",
                        Type = E_AlarmType.Warning,
                        IsBlocking = false
                    };

                    // Bit 25 of the logical status word is the flag watched for this board; the
                    // shown code gives no other name for it.
                    myAlarm.AddFlagSource(new hAlarmFlagSource() { Flag = 25, PropertyName = "StatusWord", Source = myBoardReturn });

                    AlarmsManager.BaseAlarms.Add(myAlarm);
                    myAlarm = null;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Rethrown, so ValidateConnection's outer catch returns false.
                throw;
            }

        }

        /// <summary>
        /// Text for a board alarm flag, looked up in shared strings by the flag's name; flags not
        /// listed return an empty string.
        /// </summary>
        public String GetAlarmDisplayName(E_TELREVEXAlarmFlags pFlag, int pBoardIndex)
        {
            String myReturn = "";

            switch (pFlag)
            {
                case E_TELREVEXAlarmFlags.CanSensorErrorDuringDispense:
                case E_TELREVEXAlarmFlags.NoWeightIncreasingDuringGravimetricDispense:
                    myReturn = SharedString.GetString(pFlag.ToString());

                    break;
                // When the features file does not state whether a cap exists (XmlHasCap has no
                // value), the safety sensors text replaces the cap text; both cap timeouts below
                // do the same.
                case E_TELREVEXAlarmFlags.CapOpenErrorDuringDispense:
                    myReturn = SharedString.GetString(pFlag.ToString());

                    if (CastedDispenserFeatures != null)
                    {
                        if (!CastedDispenserFeatures.XmlHasCap.HasValue)
                            myReturn = hSharedStringsPCL.Properties.Resources.SafetySensorsErrorDuringDispense;
                    }

                    break;
                case E_TELREVEXAlarmFlags.TimeOutOpeningCap:
                    myReturn = SharedString.GetString(pFlag.ToString());

                    if (CastedDispenserFeatures != null)
                    {
                        if (!CastedDispenserFeatures.XmlHasCap.HasValue)
                            myReturn = hSharedStringsPCL.Properties.Resources.TimeOutWaitingSafetySensors;
                    }

                    break;
                case E_TELREVEXAlarmFlags.TimeOutElevatorUp:
                case E_TELREVEXAlarmFlags.TimeOutElevatorDown:
                case E_TELREVEXAlarmFlags.AnalogicInputUnderMinimumThreshold:
                case E_TELREVEXAlarmFlags.AnalogicInputAboveMaximumThreshold:
                case E_TELREVEXAlarmFlags.StdAgitatorGr1ElectricalFault:
                case E_TELREVEXAlarmFlags.StdAgitatorGr2ElectricalFault:
                case E_TELREVEXAlarmFlags.Out2OptAgitatorGr3ElectricalFault:
                case E_TELREVEXAlarmFlags.Out3ElectricalFault:
                case E_TELREVEXAlarmFlags.Out4ElectricalFault:
                case E_TELREVEXAlarmFlags.Out5ElectricalFault:
                case E_TELREVEXAlarmFlags.CapElectricalFault:
                case E_TELREVEXAlarmFlags.ElevatorElectricalFault:
                case E_TELREVEXAlarmFlags.InconsistentCmdGenericAlarm:
                case E_TELREVEXAlarmFlags.ECUFaultGenericAlarm:
                case E_TELREVEXAlarmFlags.HWValidationFailed:
                case E_TELREVEXAlarmFlags.FPGAAlarm:
                    // These texts take the board number counting from 1. Callers passing -1 get 0
                    // in the text.
                    myReturn = String.Format(SharedString.GetString(pFlag.ToString()), pBoardIndex + 1);
                    break;
                case E_TELREVEXAlarmFlags.SomeMotorsInOverCurrent:
                    // The second placeholder is the motor list, left empty here.
                    myReturn = String.Format(SharedString.GetString(pFlag.ToString()), pBoardIndex + 1, "");
                    break;
                case E_TELREVEXAlarmFlags.TimeOutClosingCap:
                    myReturn = String.Format(SharedString.GetString(pFlag.ToString()), pBoardIndex + 1);

                    if (CastedDispenserFeatures != null)
                    {
                        if (!CastedDispenserFeatures.XmlHasCap.HasValue)
                            myReturn = hSharedStringsPCL.Properties.Resources.TimeOutWaitingSafetySensors;
                    }

                    break;
                // Worked case: Pump12Blocked leaves 12 after both replacements, so board index 0
                // reads as pump 12 on board 1.
                case E_TELREVEXAlarmFlags.Pump1Blocked:
                case E_TELREVEXAlarmFlags.Pump2Blocked:
                case E_TELREVEXAlarmFlags.Pump3Blocked:
                case E_TELREVEXAlarmFlags.Pump4Blocked:
                case E_TELREVEXAlarmFlags.Pump5Blocked:
                case E_TELREVEXAlarmFlags.Pump6Blocked:
                case E_TELREVEXAlarmFlags.Pump7Blocked:
                case E_TELREVEXAlarmFlags.Pump8Blocked:
                case E_TELREVEXAlarmFlags.Pump9Blocked:
                case E_TELREVEXAlarmFlags.Pump10Blocked:
                case E_TELREVEXAlarmFlags.Pump11Blocked:
                case E_TELREVEXAlarmFlags.Pump12Blocked:
                case E_TELREVEXAlarmFlags.Pump13Blocked:
                case E_TELREVEXAlarmFlags.Pump14Blocked:
                case E_TELREVEXAlarmFlags.Pump15Blocked:
                case E_TELREVEXAlarmFlags.Pump16Blocked:
                case E_TELREVEXAlarmFlags.Pump17Blocked:
                case E_TELREVEXAlarmFlags.Pump18Blocked:
                case E_TELREVEXAlarmFlags.Pump19Blocked:
                case E_TELREVEXAlarmFlags.Pump20Blocked:
                case E_TELREVEXAlarmFlags.Pump21Blocked:
                case E_TELREVEXAlarmFlags.Pump22Blocked:
                case E_TELREVEXAlarmFlags.Pump23Blocked:
                case E_TELREVEXAlarmFlags.Pump24Blocked:
                    try
                    {
                        // The pump number is parsed out of the enum name, so renaming these
                        // members breaks the text. A failed parse leaves an empty name.
                        Int32 myPumpNumber = Int32.Parse(pFlag.ToString().Replace("Pump", "").Replace("Blocked", ""));
                        myReturn = String.Format(SharedString.GetString("PumpBlockedOnBoard"),
                            myPumpNumber,
                            pBoardIndex + 1);
                    }
                    catch
                    {
                        // to avoid insurreccional exceptions
                    }
                    break;

                // Same parsing: LevelFailureMovingPump7 leaves 7.
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump1:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump2:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump3:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump4:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump5:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump6:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump7:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump8:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump9:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump10:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump11:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump12:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump13:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump14:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump15:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump16:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump17:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump18:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump19:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump20:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump21:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump22:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump23:
                case E_TELREVEXAlarmFlags.LevelFailureMovingPump24:
                    try
                    {
                        Int32 myPumpNumber = Int32.Parse(pFlag.ToString().Replace("LevelFailureMovingPump", ""));
                        myReturn = String.Format(
                            SharedString.GetString("LevelFailureMovingPump"),
                            myPumpNumber,
                            pBoardIndex + 1);
                    }
                    catch
                    {
                        // to avoid insurreccional exceptions
                    }
                    break;
            }

            return myReturn;
        }

        /// <summary>
        /// Always returns an empty string; both arguments are ignored.
        /// </summary>
        private String GetAlarmNotes(E_TELREVEXAlarmFlags pFlag, int pBoardIndex)
        {
            return "";
        }


        /// <summary>
        /// Inizializza le risorse comuni della seriale
        /// </summary>
        public override void Initialize()
        {
            // Creates every child object, most of them handed this dispenser, after the base
            // initialisation; failures are logged and rethrown.
            try
            {
                base.Initialize();

                // Unit holders are created after base.Initialize, so these instances replace any
                // the base may have set.
                _BaseUnits = new hDispenserBaseUnits();
                _SpecificUnits = new hDispenserCustomizableUnits();

                _UserAvailableOperationsManagement = new TELREVEXUserAvailableOperationsManagement(this);

                _ConnectionSettings = new TELREVEXConnectionSettings()
                {
                    Parent = this
                };

                _Features = new TELREVEXDispenserFeatures(this);
                _Status = new TELREVEXDispenserStatus(this);
                _Commands = new TELREVEXDispenserCommands(this);
                _Configuration = new TELREVEXDispenserConfiguration(this);

                // Creo Canister (comprese di aux)
                Canisters = GetCanistersNewInstance();

                //Creo Circuits (non comprese Aux)
                Circuits = new TELREVEXCircuits(this);

                _Maintenance = new TELREVEXMaintenance(this);
                _DispenserLocalData = new TELREVEXDispenserLocalData(this);
                // A new alarm manager for each Initialize; CreateAlarms fills it during
                // validation.
                _AlarmsManager = new hAlarmsManager(this);

                _DispenseScaleReservationService = new ScaleReservationService(this);
                _CombinedBuffer = new TELREVEXCombinedBuffer(this);
                _SilentCommands = new TELREVEXDispenserSilentCommands(this);
                _CalibrationSessions = new TELREVEXCalibrationSessions(this);
                _RecirculationManager = new TELREVEXRecirculationManager(this);
                _DispensesTestData = new TELREVEXDispensesTestData(this);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Factory used by Initialize for the canister collection.
        /// </summary>
        protected override ICanisters GetCanistersNewInstance()
        {
            return new TELREVEXCanisters(this);
        }

        /// <summary>
        /// Cambio la modalità di utilizzo del dispenser
        /// </summary>
        /// <param name="pNewMode"></param>
        public override Boolean ChangeDispenserMode(E_DispenserMode pNewMode)
        {
            // Stays false when a mode change is not allowed; a refused change is only logged.
            Boolean myReturn = false;

            try
            {
                E_DispenserMode myOldValue = DispenserMode;
                if (CanChangeDispenserMode)
                {
                    if (myOldValue != pNewMode)
                    {
                        myReturn = true;

                        // Boards collected here have their agitation turned back on after the mode
                        // switch, once their manual agitation commands have been cleared.
                        List<TELREVEXWriteAgitationControlWordArgs> myAgitationToRestart = new List<TELREVEXWriteAgitationControlWordArgs>();

                        switch (pNewMode)
                        {
                            // Offline turns off write-on-change and the extra status refresh
                            // before closing; CloseConnection itself sets DispenserMode to
                            // Offline, and the recirculation and agitation steps below still run
                            // afterwards.
                            case E_DispenserMode.Offline:
                                CastedDispenserCommands.SetAllWriteOnChanges(false);
                                ManageMaintenanceGeneralStatusRequest(false);
                                CloseConnection();
                                break;
                            // Manual: dispense start flags are cleared, and agitation restarts on
                            // boards set for automatic agitation while the others have
                            // AgitationMode turned off.
                            case E_DispenserMode.Manual:
                                ManageMaintenanceGeneralStatusRequest(false);

                                CastedDispenserCommands.SetAllWriteOnChanges(false);

                                // Worked case: three agitation words and two board settings;
                                // boards 0 and 1 follow IsAutomaticAgitationEnabled, board 2 is
                                // restarted.
                                for (int i = 0; i < CastedDispenserCommands.AgitationCW.Childs.Count; i++)
                                {
                                    TELREVEXWriteAgitationControlWordArgs myBoardSCW = CastedDispenserCommands.AgitationCW.GetCastedChild(i);
                                    // Boards that have a control word but no stored settings
                                    // restart agitation in Manual mode, while in Prime mode they
                                    // are stopped.
                                    if (i < CastedDispenserFeatures.BoardSettings.Count)
                                    {
                                        if (CastedDispenserFeatures.BoardSettings[i].IsAutomaticAgitationEnabled)
                                        {
                                            myAgitationToRestart.Add(myBoardSCW);
                                        }
                                        else
                                        {
                                            myBoardSCW.SetFlag(E_TELREVEXAgitationFlags.AgitationMode, false);
                                        }
                                    }
                                    else
                                    {
                                        myAgitationToRestart.Add(myBoardSCW);
                                    }                                    
                                }
                                
                                for (int i = 0; i < CastedDispenserCommands.CommandsCW.Childs.Count; i++)
                                {
                                    TELREVEXWriteCommandsControlWordArgs myBoardSCW = CastedDispenserCommands.CommandsCW.GetCastedChild(i);
                                    // Clearing the three start flags leaves no dispense pending
                                    // when the mode changes; with write-on-change off, only words
                                    // that actually changed are written.
                                    myBoardSCW.SetFlag(E_TELREVEXCmdFlags.StartGravimetricDispense, false);
                                    myBoardSCW.SetFlag(E_TELREVEXCmdFlags.StartVolumetricDispense, false);
                                    myBoardSCW.SetFlag(E_TELREVEXCmdFlags.ForceDispenseEnabled, false);                                    

                                    if (myBoardSCW.NeedToWrite)
                                    {
                                        myBoardSCW.WriteOnDevice();
                                    }
                                }
                                
                                break;
                            // Automatic: the extra general-status refresh and the pumps controller
                            // are switched on, AgitationMode is cleared on every board, and no
                            // board goes on the restart list.
                            case E_DispenserMode.Automatic:
                                ManageMaintenanceGeneralStatusRequest(true);

                                // These flags are set before write-on-change is turned on, so they
                                // are written by the final agitation loop's NeedToWrite check.
                                foreach (TELREVEXWriteAgitationControlWordArgs myBoardSCW in CastedDispenserCommands.AgitationCW.CastedChilds)
                                {
                                    myBoardSCW.SetFlag(E_TELREVEXAgitationFlags.AgitationMode, false);
                                }

                                // Automatic mode alone writes control words as soon as they
                                // change. The other modes write only where NeedToWrite is checked
                                // explicitly.
                                CastedDispenserCommands.SetAllWriteOnChanges(true);

                                for (int i = 0; i < CastedDispenserCommands.CommandsCW.Childs.Count; i++)
                                {
                                    TELREVEXWriteCommandsControlWordArgs myBoardSCW = CastedDispenserCommands.CommandsCW.GetCastedChild(i);
                                    myBoardSCW.SetFlag(E_TELREVEXCmdFlags.StartGravimetricDispense, false);
                                    myBoardSCW.SetFlag(E_TELREVEXCmdFlags.StartVolumetricDispense, false);
                                    myBoardSCW.SetFlag(E_TELREVEXCmdFlags.ForceDispenseEnabled, false);

                                    if (myBoardSCW.NeedToWrite)
                                    {
                                        myBoardSCW.WriteOnDevice();
                                    }
                                }

                                break;
                            // Prime: a board with StopAgitationDuringDispensing has agitation off
                            // even when automatic agitation is enabled.
                            case E_DispenserMode.Prime:
                                ManageMaintenanceGeneralStatusRequest(false);

                                CastedDispenserCommands.SetAllWriteOnChanges(false);

                                for (int i = 0; i < CastedDispenserCommands.AgitationCW.Childs.Count; i++)
                                {
                                    TELREVEXWriteAgitationControlWordArgs myBoardSCW = CastedDispenserCommands.AgitationCW.GetCastedChild(i);
                                    if (i < CastedDispenserFeatures.BoardSettings.Count)
                                    {
                                        if (CastedDispenserFeatures.BoardSettings[i].StopAgitationDuringDispensing)
                                        {
                                            myBoardSCW.SetFlag(E_TELREVEXAgitationFlags.AgitationMode, false);
                                        }
                                        else if (CastedDispenserFeatures.BoardSettings[i].IsAutomaticAgitationEnabled)
                                        {
                                            myAgitationToRestart.Add(myBoardSCW);
                                        }
                                        else
                                        {
                                            myBoardSCW.SetFlag(E_TELREVEXAgitationFlags.AgitationMode, false);
                                        }
                                    }
                                    else
                                    {
                                        myBoardSCW.SetFlag(E_TELREVEXAgitationFlags.AgitationMode, false);
                                    }                                    
                                }

                                for (int i = 0; i < CastedDispenserCommands.CommandsCW.Childs.Count; i++)
                                {
                                    TELREVEXWriteCommandsControlWordArgs myBoardSCW = CastedDispenserCommands.CommandsCW.GetCastedChild(i);
                                    myBoardSCW.SetFlag(E_TELREVEXCmdFlags.StartGravimetricDispense, false);
                                    myBoardSCW.SetFlag(E_TELREVEXCmdFlags.StartVolumetricDispense, false);
                                    myBoardSCW.SetFlag(E_TELREVEXCmdFlags.ForceDispenseEnabled, false);

                                    if (myBoardSCW.NeedToWrite)
                                    {
                                        myBoardSCW.WriteOnDevice();
                                    }
                                }
                                
                                break;
                            // Any other mode gives false, but the recirculation and agitation
                            // steps below still run and the base mode is left unchanged.
                            default:
                                myReturn = false;
                                break;
                        }

                        // Runs after every switch, Offline included.
                        RecirculationManager?.RestoreDefaultPositions(false);

                        //final (skip reinit agitation)
                        Array myFlagTypes = Enum.GetValues(typeof(E_TELREVEXAgitationFlags));

                        // Every board is visited: restart-list boards go through the sequence
                        // below, the others only have their pending changes written.
                        foreach (TELREVEXWriteAgitationControlWordArgs myBoardSCW in CastedDispenserCommands.AgitationCW.CastedChilds)
                        {
                            if (myAgitationToRestart.Contains(myBoardSCW))
                            {
                                foreach (E_TELREVEXAgitationFlags myFlag in myFlagTypes)
                                {
                                    // Manual agitation commands are cleared and written first;
                                    // AgitationMode is never cleared here.
                                    if (IsManualAgitationCommand(myFlag))
                                        myBoardSCW.SetFlag(myFlag, false);

                                }
                                if (myBoardSCW.NeedToWrite)
                                {
                                    myBoardSCW.WriteOnDevice();
                                }

                                // A 100 ms pause between clearing the manual commands and setting
                                // AgitationMode keeps the two writes separate on the board.
                                Task.Delay(100).Wait();

                                myBoardSCW.SetFlag(E_TELREVEXAgitationFlags.AgitationMode, true);
                            }
                            // This write carries AgitationMode on for restarted boards, or the
                            // pending changes for the rest.
                            if (myBoardSCW.NeedToWrite)
                            {
                                myBoardSCW.WriteOnDevice();
                            }
                        }

                        if (myReturn)
                        {
                            // The base mode is changed only after all board writes have finished.
                            // A failure in the base still leaves the boards reconfigured.
                            myReturn = base.ChangeDispenserMode(pNewMode);
                        }

                        if (myReturn)
                        {
                            _Log.DebugFormat("DispenserMode changed from {0} to {1}", myOldValue, DispenserMode);
                        }
                        else
                        {
                            _Log.WarnFormat("Change dispenser mode from {0} to {1} failed", myOldValue, pNewMode);
                        }
                    }
                    else
                    {
                        // Asking for the mode already in use counts as success and writes nothing.
                        myReturn = true;
                    }
                }
                else
                {
                    // Refused before any board write; the result stays false.
                    _Log.WarnFormat("Cannot change dispenser mode from {0} to {1}, 'CanChangeDispenserMode' is false", myOldValue, pNewMode);
                }
            }
            catch (Exception ex)
            {
                myReturn = false;
                _Log.Error("Runtime error", ex);
            }

            return myReturn;
        }

        /// <summary>
        /// Richiede la presenza di allarmi aggiornati al dispenser
        /// </summary>
        /// <param name="pRefreshStatus">Nel caso venga specificato a true, forza l'aggiornamento degli allarmi</param>
        /// <returns>Torna true se il dispenser dispone di allarmi</returns>
        public override Boolean IsInAlarms(Boolean pRefreshStatus)
        {
            Boolean myReturn = false;

            try
            {
                // The refresh result is ignored; a failed refresh leaves the previous readings in
                // use.
                if (pRefreshStatus)
                    _Status.GeneralStatus.Refresh();

                // The board's cumulative blocking flag is combined with the base alarms, so a
                // board-side blocking alarm counts even if no alarm object was built for it.
                myReturn = base.IsInAlarms(false) || _Status.GeneralStatus.LogicalStatus.CumulativeBlockingAlarms == true;
            }
            catch (Exception ex)
            {
                myReturn = false;
                _Log.Error("Runtime error", ex);
            }

            return myReturn;
        }

        /// <summary>
        /// Richiede se il dispenser è pronto ad effettuare una dispensazione
        /// </summary>
        /// <param name="pRefreshStatus">Nel caso venga specificato a true, forza l'aggiornamento dell'informazione</param>
        /// <returns>Torna true se il dispenser è pronto ad effettuare una dispensazione</returns>
        public override Boolean IsReadyToDispense(Boolean pRefreshStatus)
        {
            // Starts true so that, without a refresh, the logical status check below still runs.
            Boolean myReturn = true;

            try
            {
                // In demo mode the dispenser is always ready, whatever the status says.
                if (_BoardCmdDrv.DemoMode)
                {
                    myReturn = true;
                }
                else
                {
                    // A failed refresh makes the answer false without looking at the status.
                    if (pRefreshStatus)
                        myReturn = _Status.GeneralStatus.Refresh();

                    if (myReturn)
                    {
                        // Ready needs all dispensing enabled and no cumulative blocking alarm at
                        // the same time.
                        myReturn = _Status.GeneralStatus.LogicalStatus.AllDispenseEnable==true && _Status.GeneralStatus.LogicalStatus.CumulativeBlockingAlarms == false;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myReturn = false;
            }

            return myReturn;
        }

        /// <summary>
        /// Fills the can item with circuit items and stores the outcome in
        /// CurrentPrepareCanToDispenseResult, which is also returned. Order: resolve the dispensing
        /// type, then either check every circuit of a purge item, reuse a buffered combination, or
        /// pick circuits by colorant and choose a single- or multi-circuit preparation; finally
        /// copy a display colour and mark refills.
        /// </summary>
        public override E_PrepareCanToDispenseResult PrepareCanItemToDispense(IDispensingCanItem pCanItem, Boolean pIgnoreCanisterLevels, Boolean pIgnoreMaintenances)
        {
            try
            {
                #region rilascia eventuali refill programmati dopo la dispense
                // Any refill planned for after the dispense is cleared first. It is set again only
                // by ManageCanItemRefillReservations during this preparation.
                pCanItem.RefillAfterNextDispenseNeeded = false;
                #endregion rilascia eventuali refill programmati dopo la dispense

                // Resolved first, since every branch below switches on DispensingType.
                PrepareCanItemDispensingType(pCanItem);

                // Working copy of what remains to dispense, not of the full amount, so a resumed
                // item plans only the rest.
                hAmount myCanItemAmount = new hAmount();
                myCanItemAmount.FromAmount(pCanItem.Amount.RemainingToDispenseAmount);

                if (pCanItem is TELREVEXPurgeDispensingCanItem)
                {
                    //do niente, dispensazione su tutti i circuiti e valutazione finale
                    if (pIgnoreCanisterLevels)
                    {
                        // Ignoring levels, a purge item is prepared without any reservation.
                        pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.AlreadyPrepared;
                    }
                    else
                    {
                        E_PrepareCanToDispenseResult myResult = E_PrepareCanToDispenseResult.AlreadyPrepared;

                        // Each purge circuit is checked against its own required ml.
                        foreach (IDispensingCanItemCircuit myItem in pCanItem)
                        {
                            if (myItem.Circuit.ParentCanister.CanDispense(myItem.Amount.RequiredAmount.Ml))
                            {
                                myItem.CreateCanisterReservation();
                            }
                            else
                            {
                                // Purge requires every circuit to be dispensable. Reservations
                                // already created for earlier circuits are not released on this
                                // break.
                                myResult = E_PrepareCanToDispenseResult.NoItemsAvailable;//se almeno un canister non è dispenabile esco subito con valore false
                                break;
                            }
                        }

                        pCanItem.CurrentPrepareCanToDispenseResult = myResult;
                    }
                }
                else
                {
                    // Becomes true only when a buffered combination is fully usable; otherwise
                    // normal circuit selection runs.
                    Boolean mustContinue = false;

                    // A gravimetric can item with no circuits may reuse a precomputed combination
                    // from CombinedBuffer, rebuilt as volumetric items with the amount dispensed
                    // so far reset to 0.
                    if (pCanItem.DispensingType == E_DispensingType.GravimetricLimitedToCan && pCanItem.Count == 0)
                    {
                        TELREVEXCombinedItem myCombination = CombinedBuffer.FindCombinedItem(pCanItem);

                        // The combination must exist and hold at least one calculated circuit.
                        if (myCombination != null && myCombination.CalculatedCanItem != null && myCombination.CalculatedCanItem.Count > 0)
                        {
                            mustContinue = true;

                            List<IDispensingCanItemCircuit> myCombinedCircuits = new List<IDispensingCanItemCircuit>();

                            foreach (IDispensingCanItemCircuit myCombinationCalculatedCircuit in myCombination.CalculatedCanItem)
                            {
                                if (myCombinationCalculatedCircuit?.Circuit?.ParentCanister != null
                                    && myCombinationCalculatedCircuit.Circuit.ParentCanister.CanDispense(myCombinationCalculatedCircuit.Amount.RequiredAmount.Ml)
                                    && myCombinationCalculatedCircuit.DispenserCalibrationInfo != null
                                    && myCombinationCalculatedCircuit.DispenserCalibrationInfo is TELREVEXCombinedVolumetricCompControlWord)
                                {
                                    //creo elemento combinato coerente per calcolo live volumetrico rispetto a circuito calcolato
                                    hDispensingCanItemCircuit myCombinationNewItem = new hDispensingCanItemCircuit { DispensingType = E_DispensingType.VolumetricLimitedToCan, Circuit = myCombinationCalculatedCircuit.Circuit };
                                    // The amount is cloned so the buffered combination keeps its
                                    // own figures.
                                    myCombinationNewItem.Amount = (IDispensingAmount)myCombinationCalculatedCircuit.Amount.Clone();
                                    myCombinationNewItem.Amount.DispensedAmount.Amount = 0;
                                    // Each rebuilt item holds a canister reservation from here on.
                                    myCombinationNewItem.CreateCanisterReservation();

                                    TELREVEXCombinedVolumetricCompControlWord myCombinedVolumetricCompControlWord = myCombinationCalculatedCircuit.DispenserCalibrationInfo as TELREVEXCombinedVolumetricCompControlWord;

                                    // The new control word copies every dispense and suck-back
                                    // value and points at the new item.
                                    TELREVEXCombinedVolumetricCompControlWord myNewCombinedVolumetricCompControlWord = new TELREVEXCombinedVolumetricCompControlWord
                                    {
                                        Circuit = myCombinedVolumetricCompControlWord.Circuit,
                                        DecelerationRamp = myCombinedVolumetricCompControlWord.DecelerationRamp,
                                        DispenseSpeedRpm = myCombinedVolumetricCompControlWord.DispenseSpeedRpm,
                                        DispenseSteps = myCombinedVolumetricCompControlWord.DispenseSteps,
                                        NeedToChangeRamp = myCombinedVolumetricCompControlWord.NeedToChangeRamp,
                                        RelatedDispensingCanItemCircuit = myCombinationNewItem,
                                        //Data copy for suckBack
                                        DispenseDirection = myCombinedVolumetricCompControlWord.DispenseDirection,
                                        SuckBackDirection = myCombinedVolumetricCompControlWord.SuckBackDirection,
                                        SuckBackSpeedRpm = myCombinedVolumetricCompControlWord.SuckBackSpeedRpm,
                                        SuckBackSteps = myCombinedVolumetricCompControlWord.SuckBackSteps,
                                        WaitingTimeBeforeSuckBackDsec = myCombinedVolumetricCompControlWord.WaitingTimeBeforeSuckBackDsec,
                                    };

                                    // The original combination's control word is pointed at the
                                    // new item as well, so both words refer to the circuit that is
                                    // actually dispensed.
                                    myCombinedVolumetricCompControlWord.RelatedDispensingCanItemCircuit = myCombinationNewItem;
                                    myCombinationNewItem.DispenserCalibrationInfo = myNewCombinedVolumetricCompControlWord;

                                    myCombinedCircuits.Add(myCombinationNewItem);
                                }
                                else
                                {
                                    mustContinue = false;
                                    break;
                                }
                            }
                            if (mustContinue)
                            {
                                //sempre vero
                                pCanItem.Amount.ColorantSW = myCombinedCircuits[0].Amount.ColorantSW;

                                //Aggiunta items combinati
                                foreach (IDispensingCanItemCircuit myCombinedCircuit in myCombinedCircuits)
                                {
                                    pCanItem.Add(myCombinedCircuit);
                                }

                                // The item counts as prepared, and LastUsageDateTime refreshes the
                                // combination's usage time.
                                pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.AlreadyPrepared;
                                //refresh CounterRefresh
                                myCombination.LastUsageDateTime = DateTime.Now;
                            }
                            else
                            {
                                foreach (IDispensingCanItemCircuit myCombinedCircuit in myCombinedCircuits)
                                {
                                    // When any combined circuit fails, the reservations made for
                                    // the ones already built are committed to release them, and
                                    // preparation falls through to normal circuit selection.
                                    myCombinedCircuit.CommitCanisterReservation();
                                }
                            }
                        }
                        else
                        {
                            mustContinue = false;
                        }
                    }

                    if (!mustContinue)
                    {
                        //For isFake is handled the selection of an equals canister by selection from default combination
                        IEnumerable<ICanister> myCanisters = Canisters.GetCanistersByColorant(pCanItem.ComponentInfo);
                        // Only hDispensingCanItem items record the candidate canisters.
                        if (pCanItem is hDispensingCanItem) ((hDispensingCanItem)pCanItem).AvailableCanisters = myCanisters;

                        // No canister for the colorant leads to CommandNotManaged below.
                        if (myCanisters != null && myCanisters.Count() > 0)
                        {
                            // ColorantSW is taken from the first canister's association and copied
                            // into the working amount too, so both carry the same value.
                            pCanItem.Amount.ColorantSW = myCanisters.ElementAt(0).Association.ColorantSW;

                            myCanItemAmount.ColorantSW = pCanItem.Amount.ColorantSW;

                            List<ICircuit> myCircuits = new List<ICircuit>();

                            if (pCanItem.ApplicationSpecificInfo != null && pCanItem.ApplicationSpecificInfo.Count() > 0)
                            {
                                if (pCanItem.ApplicationSpecificInfo.FirstOrDefault(item => item is IEnumerable<ICircuit>) != null)
                                {
                                    // Explicit circuits are read from the first
                                    // ApplicationSpecificInfo entry that is a circuit list.
                                    myCircuits = ((IEnumerable<ICircuit>)pCanItem.ApplicationSpecificInfo.First(item => item is IEnumerable<ICircuit>)).ToList();
                                }
                            }

                            // Worked case: canisters at 500 and 200 put the 500 canister's
                            // circuits first; the sort is stable, so circuits of equal level keep
                            // their order.
                            if (myCircuits.Count == 0)
                            {
                                //calcolo dei migliori circuiti da utilizzare in base alla info di canister level       
                                myCircuits = myCanisters.SelectMany(myItem => myItem.Settings.Circuits).OrderByDescending(myItem => myItem.ParentCanister.LocalData.AvailableLevel).ToList();
                                // Refill handling runs only when levels count and some candidate
                                // canister already has a fill-up reservation for this item; the
                                // hook is empty in this class.
                                if (!pIgnoreCanisterLevels)
                                {
                                    List<ICanister> myCurrentCanistersWithReservation = myCanisters.Where(item => item.LocalData.GetFillUpDuringDispenseReservations(pCanItem).Count() > 0).ToList();

                                    if (myCurrentCanistersWithReservation != null && myCurrentCanistersWithReservation.Count > 0)
                                    {
                                        ManageCanItemRefillReservations(pCanItem, myCanItemAmount);
                                    }
                                }
                            }

                            // Explicit circuits from ApplicationSpecificInfo skip both the level
                            // ordering and the refill handling.
                            if (myCircuits != null && myCircuits.Count > 0)
                            {
                                // A calibration item keeps only its current calibration circuit,
                                // so the single-circuit branch is always taken.
                                if (pCanItem is TELREVEXCalibrationDispensingCanItem)
                                { //per calibrazione metto esclusivamente il circuito della current
                                    myCircuits.Clear();
                                    myCircuits.Add((pCanItem as TELREVEXCalibrationDispensingCanItem).CurrentCalibrationCircuit);
                                }

                                #region Tolerance management (default tolerance management)
                                // A default tolerance is replaced by a copy of the first circuit's
                                // canister tolerance when one exists.
                                if (pCanItem.Amount.HasDefaultTolerance)
                                {
                                    if (myCircuits[0].ParentCanister?.Settings?.Tolerance != null)
                                    {
                                        pCanItem.Amount.Tolerance = (IDispensingTolerance)myCircuits[0].ParentCanister.Settings.Tolerance.Clone();
                                    }
                                }
                                // From here on the tolerance is never null.
                                if (pCanItem.Amount.Tolerance == null)
                                {
                                    pCanItem.Amount.Tolerance = new hDispensingTolerance();
                                }

                                // Each physical tolerance is raised to at least half of the
                                // smallest drop calibration. For a 0.02 g drop the tolerance
                                // becomes at least 0.01, so a single drop can land inside
                                // tolerance.
                                Double myMinCalibrationIncrement = myCircuits.Where(item => item is TELREVEXCircuit).Min(item => (item as TELREVEXCircuit).CastedCalibration.DropCalibration.G); //G o Ml è uguale
                                pCanItem.Amount.Tolerance.PhysicalToleranceDownValue = Math.Max(pCanItem.Amount.Tolerance.PhysicalToleranceDownValue, myMinCalibrationIncrement / 2);
                                pCanItem.Amount.Tolerance.PhysicalToleranceUpValue = Math.Max(pCanItem.Amount.Tolerance.PhysicalToleranceUpValue, myMinCalibrationIncrement / 2);
                                #endregion Tolerance management (default tolerance management)

                                #region Formule per decidere parametri di calcolo circuiti
                                // A single circuit is used when only one exists, or when the
                                // amount is at or below the per-circuit minimum for its type. For
                                // a minimum of 2 ml, a 1.5 ml volumetric dispense is
                                // single-circuit.
                                if (myCircuits.Count == 1 ||
                                    (((pCanItem.DispensingType == E_DispensingType.VolumetricLimitedToCan) && (myCanItemAmount.Ml <= CastedDispenserFeatures.MultiCircuitsThresholds.VolumetricMinMlPerCircuit)) ||
                                    ((pCanItem.DispensingType == E_DispensingType.GravimetricLimitedToScale ||
                                    pCanItem.DispensingType == E_DispensingType.GravimetricLimitedToCan) && (myCanItemAmount.Ml <= CastedDispenserFeatures.MultiCircuitsThresholds.GravimetricMinMlPerCircuit))))
                                { //dispensazione di un solo circuito (monocircuito)
                                    #region Purge Settings (from Purge dispensing can item)

                                    // A purge request found in ApplicationSpecificInfo is written
                                    // into the first circuit's purge settings before IsPurgeNeeded
                                    // is asked below.
                                    if (pCanItem.ApplicationSpecificInfo != null && pCanItem.ApplicationSpecificInfo.Count() > 0)
                                    {
                                        Object myFound = pCanItem.ApplicationSpecificInfo.FirstOrDefault(item => item is TELREVEXPurgeSpecificRequests);

                                        if (myFound != null)
                                        {
                                            TELREVEXPurgeSpecificRequests myRequest = myFound as TELREVEXPurgeSpecificRequests;

                                            (myCircuits[0].Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.PurgeRequiredByFormula = myRequest.IsPurgeRequiredByFormula;
                                        }
                                    }
                                    #endregion Purge Settings (from Purge dispensing can item)

                                    #region Canister type management (based on can levels)
                                    // The whole amount is checked against the first circuit's
                                    // canister, unless levels are ignored.
                                    if (pIgnoreCanisterLevels || myCircuits[0].ParentCanister.CanDispense(myCanItemAmount.Ml))
                                    {
                                        #region Purge management
                                        // A needed purge blocks dispensing unless maintenances are
                                        // ignored; no circuit item or reservation is created then.
                                        if (!pIgnoreMaintenances && ((myCircuits[0].Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.IsPurgeNeeded()))
                                        {
                                            pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.NoItemsAvailableForMaintenanceSettings;
                                        }
                                        #endregion Purge management
                                        else
                                        {
                                            IDispensingCanItemCircuit myCanItemCircuit = null;
                                            switch (pCanItem.DispensingType)
                                            {
                                                // NoLimited adds no circuit and leaves the result
                                                // unchanged.
                                                case E_DispensingType.NoLimited:
                                                    //a questo punto ho già trovato il canister da dispensare
                                                    //preparo sul primo canister (ho già scelto il circuito), per le procedure monocanister il canister interessato deve essere il primo dell'item
                                                    break;
                                                // The reservation is made inside
                                                // CreateVolumetricCanItemCircuit.
                                                case E_DispensingType.VolumetricLimitedToCan:
                                                    myCanItemCircuit = CreateVolumetricCanItemCircuit(myCanItemAmount, myCircuits[0]);

                                                    pCanItem.Add(myCanItemCircuit);

                                                    pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.AlreadyPrepared;
                                                    break;
                                                // Gravimetric items get their reservation here, and
                                                // the item's status copies the circuit's, which is
                                                // Dispensed when the amount is already within
                                                // tolerance.
                                                case E_DispensingType.GravimetricLimitedToScale:
                                                case E_DispensingType.GravimetricLimitedToCan:
                                                    myCanItemCircuit = CreateGravimetricCanItemCircuit(myCanItemAmount, myCircuits[0], pCanItem.Amount.Tolerance);

                                                    myCanItemCircuit.CreateCanisterReservation();

                                                    pCanItem.CanItemStatus = myCanItemCircuit.CanItemStatus;
                                                    pCanItem.Add(myCanItemCircuit);

                                                    // A one-circuit gravimetric dispense item with tare
                                                    // before dispensing; boards waiting are computed
                                                    // before the dispense data, the same order as in the
                                                    // multi-circuit path.
                                                    TELREVEXGravimetricDispensingItem myGDSA = new TELREVEXGravimetricDispensingItem() { TareBeforeDispense = true };
                                                    myGDSA.AddPreparedCanItemCircuit(myCanItemCircuit);
                                                    myGDSA.CalculateBoardsWaitingStartDispensingItem();
                                                    myGDSA.PrepareDispenseData();

                                                    pCanItem.DispenserCalibrationInfo = myGDSA;
                                                    pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.AlreadyPrepared;
                                                    break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The canister cannot hold the amount, so no item is
                                        // prepared.
                                        pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.NoItemsAvailable;
                                    }//qua la quantità richiesta per il monocircuito non esiste -> errore senza preparazione
                                    #endregion Canister type management (based on can levels)
                                }
                                else
                                { //dispensazione di più circuiti (multicircuito)
                                    // NoLimited adds nothing here and leaves the result as it was.
                                    switch (pCanItem.DispensingType)
                                    {
                                        case E_DispensingType.NoLimited:
                                            break;
                                        case E_DispensingType.VolumetricLimitedToCan:
                                            PrepareCanItemToVolumetricMulticanisterDispense(pCanItem, myCanItemAmount, myCanisters, myCircuits, pIgnoreCanisterLevels, pIgnoreMaintenances);
                                            break;
                                        case E_DispensingType.GravimetricLimitedToScale:
                                        case E_DispensingType.GravimetricLimitedToCan:
                                            PrepareCanItemToGravimetricMulticanisterDispense(pCanItem, myCanItemAmount, myCanisters, myCircuits, pIgnoreCanisterLevels, pIgnoreMaintenances);
                                            break;
                                    }
                                }
                                #endregion Formule per decidere parametri di calcolo circuiti
                            }
                            else
                            {//nessun circuito per il colorante passato -> errore senza preparazione
                                // Canisters exist for the colorant but give no circuit.
                                pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.CommandNotManaged;
                            }
                        }
                        else
                        {//nessun canister per il colorante passato -> errore senza preparazione
                            pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.CommandNotManaged;
                        }
                    }
                }

                #region set canItem ComponentInfo DisplayColor (IsGraphicUsageRequired) #261
                try
                {
                    // The first circuit's canister association supplies the colour only when the
                    // component's RGB is all zero, which counts as no colour.
                    if (pCanItem != null && pCanItem.Count > 0)
                    {
                        IDispensingCanItemCircuit myFirstItem = pCanItem[0];
                        if (myFirstItem != null && myFirstItem.Circuit != null && myFirstItem.Circuit.ParentCanister != null && myFirstItem.Circuit.ParentCanister.Association != null && pCanItem.ComponentInfo is BaseColorantInfo)
                        {
                            BaseColorantInfo myComponentInfo = pCanItem.ComponentInfo as BaseColorantInfo;

                            //forzo l'aggiornamento da base colorant a colorant associato se presente su canister coinvolto
                            if (myComponentInfo.DisplayColor_R == 0 && myComponentInfo.DisplayColor_G == 0 && myComponentInfo.DisplayColor_B == 0)
                            {
                                ICanisterAssociation myCanisterAssociation = myFirstItem.Circuit.ParentCanister.Association;

                                myComponentInfo.DisplayColor_R = myCanisterAssociation.DisplayColor_R;
                                myComponentInfo.DisplayColor_G = myCanisterAssociation.DisplayColor_G;
                                myComponentInfo.DisplayColor_B = myCanisterAssociation.DisplayColor_B;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                #endregion

                #region manage RefillAfterNextDispense (updated from combined) #150
                // The refill flag, cleared at the start, can only have been set again by
                // ManageCanItemRefillReservations, which does nothing in this class.
                if (pCanItem.CurrentPrepareCanToDispenseResult == E_PrepareCanToDispenseResult.AlreadyPrepared
                    && pCanItem.RefillAfterNextDispenseNeeded == true)
                {
                    // Only circuits already dispensed or emptied get the refill flag, so it
                    // applies to the circuits that were actually used.
                    foreach (IDispensingCanItemCircuit myCanItemCircuit in pCanItem.Where(item => item.CanItemStatus == E_DispensingCanItemStatus.NoEmpty || item.CanItemStatus == E_DispensingCanItemStatus.Empty).ToList())
                    {
                        myCanItemCircuit.RefillAfterDispenseNeeded = true;
                    }
                }
                #endregion

                return pCanItem.CurrentPrepareCanToDispenseResult;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Exceptions are logged and rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// Empty hook, called only while levels count and a candidate canister already holds a
        /// fill-up reservation for this item; an override may set RefillAfterNextDispenseNeeded,
        /// which the end of PrepareCanItemToDispense then passes on to the used circuits.
        /// </summary>
        protected virtual void ManageCanItemRefillReservations(IDispensingCanItem pCanItem, IAmount pCurrentDispenseRequiredAmount)
        {

        }

        /// <summary>
        /// Clears the unfinished circuits of an earlier preparation before a new one; purge items
        /// keep all of theirs.
        /// </summary>
        public override void ManageCanItemBeforePrepare(IDispensingCanItem pCanItem)
        {
            try
            {
                if (!(pCanItem is TELREVEXPurgeDispensingCanItem))
                {
                    // The circuits of an earlier prepare that did not end done (never dispensed, or
                    // interrupted) give way to the new one, their canister reservations released;
                    // the item keeps what they dispensed.
                    List<IDispensingCanItemCircuit> myUsedCanItemsCircuit = pCanItem.Where(item => item.CanItemStatus != E_DispensingCanItemStatus.Completed).ToList();

                    if (myUsedCanItemsCircuit != null)
                    {
                        foreach (IDispensingCanItemCircuit myCanItemCircuit in myUsedCanItemsCircuit)
                        {
                            // Commit comes before removal; ToList above made a copy, so removing
                            // from the item during the loop is allowed.
                            myCanItemCircuit.CommitCanisterReservation();
                            pCanItem.Remove(myCanItemCircuit);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Resets alarms through the commands control word with write-on-change off, then rereads
        /// the alarm status when the reset succeeded.
        /// </summary>
        public override Boolean ResetDispenserAlarms()
        {
            Boolean myReturn = false;
            // The previous write-on-change setting is saved and restored after the reset, even
            // after an exception.
            Boolean myPrecendtAutoRefreshStatus = CastedDispenserCommands.CommandsCW.WriteOnChanges;

            try
            {
                // Re-entrant calls return false without resetting.
                if (!_IsResettingAlarms)
                {
                    _IsResettingAlarms = true;
                    CastedDispenserCommands.CommandsCW.WriteOnChanges = false;
                    myReturn = CastedDispenserCommands.CommandsCW.ResetAlarms();

                    if (myReturn)
                    {
                        // The refresh result is ignored; a successful reset stays true.
                        _Status.GeneralStatus.Alarms.Refresh();
                        myReturn = true;
                    }

                    _IsResettingAlarms = false;
                }
            }
            catch (Exception ex)
            {
                myReturn = false;
                _IsResettingAlarms = false;
                _Log.Error("Runtime error", ex);
            }
            // Restored on every path, including a re-entrant call that did nothing.
            CastedDispenserCommands.CommandsCW.WriteOnChanges = myPrecendtAutoRefreshStatus;
            return myReturn;
        }


        //dispositivo specifico pcp setup
        public override void Dispose()
        {
            try
            {
                // Handlers are removed first, because that step reads _Status, the features and
                // the commands, which are disposed and set to null next.
                DisposeAdvancedLogManagement();

                _Status.Dispose();
                _Status = null;
                _Features.Dispose();
                _Features = null;
                CastedDispenserCommands.Dispose();
                _Commands = null;
                _Configuration.Dispose();
                _Configuration = null;

                _CalibrationSessions.Dispose();
                _CalibrationSessions = null;

                _DispensesTestData.Dispose();
                _DispensesTestData = null;

                // The same unsubscribe as in the DataPath setter; the shared manager is dropped.
                if (Common.AdvancedDataValidationManager != null)
                {
                    Common.AdvancedDataValidationManager.ShowAdvise -= _AdvancedDataValidationManager_ShowAdvise;
                    Common.AdvancedDataValidationManager = null;
                }

                base.Dispose();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Writes one tab-separated line per finished can, for example MainLogEntry, Dispenser,
        /// DispenseCanEnded, 2;5, plus a DEMOMODE marker in demo mode; purge cans use Maintenance
        /// and PurgeCanEnded.
        /// </summary>
        public void LogDispenseCanTerminatedOnMainLog(IDispensingCan pCan)
        {
            try
            {
                String myLogEntry = "";

                Boolean isPurgeCan = pCan is TELREVEXPurgeDispensingCan;

                myLogEntry = "MainLogEntry\t";
                myLogEntry += String.Format("{0}\t", isPurgeCan ? "Maintenance" : "Dispenser");
                myLogEntry += String.Format("{0}\t", isPurgeCan ? "PurgeCanEnded" : "DispenseCanEnded");
                myLogEntry += String.Format("{0};{1}", pCan.Info.CurrentCan, pCan.Info.TotalCan);
                myLogEntry += String.Format("{0}", ConnectionSettings.IsDemoMode ? "\t-DEMOMODE-" : "");

                // Info for a dispensed or purged can, a warning for any other status; errors are
                // only logged.
                if (pCan.Status == E_DispensingCanStatus.Dispensed || pCan.Status == E_DispensingCanStatus.Purged)
                {
                    _Log.Info(myLogEntry);
                }
                else
                {
                    _Log.Warn(myLogEntry);
                }


            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Rebuilds the Custom operations from local data and flags expired ones; exceptions are
        /// rethrown.
        /// </summary>
        public void RefreshMaintenanceOperations()
        {
            try
            {
                //pulisco le custom
                for (int i = Maintenance.Count - 1; i >= 0; i--)
                {
                    // Walks backwards so RemoveAt does not skip the next entry.
                    if (Maintenance[i].Type == E_TELREVEXMaintenanceOperationType.Custom)
                    {
                        Maintenance.RemoveAt(i);
                    }
                }

                List<TELREVEXMaintenanceOperation> myCurrentMaintenances = DispenserLocalData.GetDispenserLocalDataMaintenanceRequiredOperations();

                if (myCurrentMaintenances != null && myCurrentMaintenances.Count > 0)
                {
                    foreach (TELREVEXMaintenanceOperation myTELREVEXMaintenanceOperation in myCurrentMaintenances)
                    {
                        Maintenance.Add(myTELREVEXMaintenanceOperation);
                    }
                }

                // Every expired operation, custom or not, is marked for execution; the flag is
                // never cleared here.
                foreach (TELREVEXMaintenanceOperation myTELREVEXMaintenanceOperation in Maintenance)
                {
                    if (myTELREVEXMaintenanceOperation.IsExpired)
                    {
                        myTELREVEXMaintenanceOperation.ExecutionRequired = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Tenta il ripristino della connessione utilizzando, se trovato il rule precedentemente caricato per ManualKeepAlive
        /// </summary>
        /// <returns></returns>
        public Boolean TryToRestoreConnection()
        {
            Boolean myReturn = false;

            try
            {
                _Log.Info("Connection lost detected: try to restore starting");

                Boolean myMustContinue = true;
                // One args object serves every round, so a TryToRestore value persists until a
                // listener changes it.
                ConnectionLostDetectedEventArgs myArgs = new ConnectionLostDetectedEventArgs();

                while (myMustContinue)
                {
                    OnConnectionLostDetected(myArgs);

                    _Log.InfoFormat("TryToRestore = {0}", myArgs.TryToRestore);

                    // The loop runs until a listener stops setting TryToRestore. With no listener
                    // it ends at once and forces the connection closed.
                    myMustContinue = myArgs.TryToRestore;

                    if (myMustContinue)
                    {
                        int myOkConnectionWithMinimumBoardCount = 0;

                        // Each board's channel is closed and reopened, and the count tracks how
                        // many came back.
                        foreach (TelrevexSTMCommDrv myTelrevexSTMCommDrv in _BoardCmdDrv.SPDrv)
                        {
                            myTelrevexSTMCommDrv.CommChannel.CloseConnection();
                            if (myTelrevexSTMCommDrv.CommChannel.OpenConnection())
                            {
                                myOkConnectionWithMinimumBoardCount++;
                            }
                        }

                        // The link is restored only if every board channel reopens. A partial
                        // success closes all channels again and asks the listener once more.
                        myReturn = myOkConnectionWithMinimumBoardCount == _BoardCmdDrv.SPDrv.Count;

                        if (myReturn)
                        {
                            _Log.Info("Connection properly restored");
                            myMustContinue = false;
                        }
                        else
                        {
                            foreach (TelrevexSTMCommDrv myTelrevexSTMCommDrv in _BoardCmdDrv.SPDrv)
                            {
                                myTelrevexSTMCommDrv.CommChannel.CloseConnection();
                            }
                        }
                    }
                }

                // After an abort the connection is closed and the host is told through
                // ConnectionForcedlyClosed.
                if (!myReturn)
                {
                    _Log.Info("Restore connection aborted. Force to close connection required");
                    CloseConnection();
                    OnConnectionForcedlyClosed();
                }

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return myReturn;

        }

        /// <summary>
        /// Shortens each board's off-timers by the time already passed since the last agitation
        /// switch, then writes them to the boards; does nothing in demo mode and rethrows errors.
        /// </summary>
        internal void WriteTimersBeforeAutomatic()
        {
            try
            {
                if (!BoardCmdDrv.DemoMode)
                {
                    // Boards that currently have AgitationMode set.
                    var myAgitationCommands = CastedDispenserCommands.AgitationCW.CastedChilds.Where(item => item.GetFlag(E_TELREVEXAgitationFlags.AgitationMode));
                    
                    // Timers are adjusted only when no more than one board is agitating and no
                    // board has an on-time running.
                    if (myAgitationCommands != null && myAgitationCommands.Count() <= 1)
                    {
                        // All is true on an empty list, so having no timers at all also passes.
                        if (Status.Timers.CastedChilds.All(item => item.TimerOnMsec <= 0))
                        {
                            // Off-timers of every board, flattened; zero and negative entries are
                            // left out.
                            var myTimers = Status.Timers.CastedChilds.SelectMany(item => item.TimerOffMSecList)?.Where(item => item > 0);

                            if (myTimers != null && myTimers.Count() > 0)
                            {
                                int? myMinTimers = myTimers?.Min();

                                if (myMinTimers != null)
                                {
                                    // Latest switch among boards that have one; Max over nullable
                                    // values gives null when none has.
                                    DateTime? myLastBoardSwitch = CastedDispenserCommands.AgitationCW.CastedChilds?.Where(item => item.LastAgitationModeSwitch != null)?.Max(item => item.LastAgitationModeSwitch);
                                    DateTime? myLastTimerSwitch = CastedDispenserCommands.AgitationCW.LastAgitationModeSwitch;

                                    TimeSpan? myTotalElapsedTime = null;

                                    if (myLastBoardSwitch != null && myLastTimerSwitch != null)
                                    {
                                        // When both are known, the more recent switch defines the
                                        // elapsed time.
                                        if (myLastTimerSwitch > myLastBoardSwitch)
                                        {
                                            myTotalElapsedTime = DateTime.Now - myLastTimerSwitch;
                                        }
                                        else
                                        {
                                            myTotalElapsedTime = DateTime.Now - myLastBoardSwitch;
                                        }
                                    }
                                    else if (myLastTimerSwitch != null)
                                    {
                                        myTotalElapsedTime = DateTime.Now - myLastTimerSwitch;
                                    }
                                    else if (myLastBoardSwitch != null)
                                    {
                                        myTotalElapsedTime = DateTime.Now - myLastBoardSwitch;
                                    }

                                    if (myTotalElapsedTime != null)
                                    {
                                        // Elapsed time since the last agitation switch is taken
                                        // off every off-timer, capped at the smallest positive
                                        // timer. For timers of 5000 and 8000 ms and 3000 ms
                                        // elapsed, they become 2000 and 5000, and no timer falls
                                        // below 0.
                                        int myMaxElapssedTime = Math.Min(myMinTimers.Value, (int)myTotalElapsedTime.Value.TotalMilliseconds);

                                        // Every board's list is shortened and written, entries
                                        // already at zero included.
                                        foreach (var myTimerResult in Status.Timers.CastedChilds)
                                        {
                                            var myCurrentTimers = myTimerResult.TimerOffMSecList;

                                            for (int i = 0; i < myCurrentTimers.Count; i++)
                                            {
                                                myCurrentTimers[i] = Math.Max(0, myCurrentTimers[i] - myMaxElapssedTime);
                                            }
                                            myTimerResult.TimerOffMSecList = myCurrentTimers;
                                            myTimerResult.WriteOnDevice();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public object GetViewModel(E_TELREVEXViewModels pViewModel)
        {
            return GetViewModel(pViewModel, null);
        }
        public object GetViewModel(E_TELREVEXViewModels pViewModel, hDispensingProduction pProduction)
        {
            return GetViewModel(pViewModel, pProduction, false);
        }
        /// <summary>
        /// Builds a new view model on each call, bound to the calling thread's
        /// SynchronizationContext; Calibration and Maintenance also act on the dispenser, and an
        /// unhandled value such as DispenserStatus gives null.
        /// </summary>
        public virtual object GetViewModel(E_TELREVEXViewModels pViewModel, hDispensingProduction pProduction, Boolean pMaintenanceOnlyIfNeeded)
        {
            try
            {
                object myReturn = null;

                switch (pViewModel)
                {
                    case E_TELREVEXViewModels.Connection:
                        myReturn = new syriRo.ViewModels.TELREVEXConnectionVM(this, SynchronizationContext.Current);
                        break;
                    case E_TELREVEXViewModels.ManualCommands:
                        myReturn = new syriRo.ViewModels.TELREVEXManualCommandsVM(this, SynchronizationContext.Current);
                        break;
                    case E_TELREVEXViewModels.AdvDispenserSettings:
                        myReturn = new syriRo.ViewModels.TELREVEXDispenserSettingsVM(this, syriRo.ViewModels.E_TELREVEXDispenserSettingsVMMode.Advanced, SynchronizationContext.Current);
                        break;
                    case E_TELREVEXViewModels.StdDispenserSettings:
                        myReturn = new syriRo.ViewModels.TELREVEXDispenserSettingsVM(this, syriRo.ViewModels.E_TELREVEXDispenserSettingsVMMode.Base, SynchronizationContext.Current);
                        break;
                    case E_TELREVEXViewModels.DispenseProduction:
                        // Production host with the given production and two true flags.
                        myReturn = new syriRo.ViewModels.TELREVEXDispenseProductionPageHostVM(this, pProduction, true, true, SynchronizationContext.Current);
                        break;
                    case E_TELREVEXViewModels.Circuits:
                        myReturn = new syriRo.ViewModels.TELREVEXCircuitsVM
                        {
                            CircuitsParent = Circuits as TELREVEXCircuits,
                            SynchronizationContext = SynchronizationContext.Current
                        };
                        break;
                    case E_TELREVEXViewModels.Calibration:
                        // Opening the calibration view starts a calibration session as a side
                        // effect.
                        CalibrationSessions.StartSession();
                        myReturn = new syriRo.ViewModels.TELREVEXCalibrationVM(this, SynchronizationContext.Current); 
                        break;
                    case E_TELREVEXViewModels.Maintenance:
                        RefreshMaintenanceOperations();
                        // Maintenance is refreshed first, so IsNeeded reflects the current local
                        // data when deciding whether to return null.
                        if (pMaintenanceOnlyIfNeeded && Maintenance.IsNeeded == false)
                        {
                            myReturn = null;
                        }
                        else
                        {
                            // Built over the maintenance collection, not over the dispenser.
                            myReturn = new syriRo.ViewModels.TELREVEXMaintenanceVM(Maintenance, SynchronizationContext.Current);
                        }
                        break;
                    case E_TELREVEXViewModels.Canisters:
                        myReturn = new syriRo.ViewModels.TELREVEXCanistersVM(this, SynchronizationContext.Current);
                        break;
                    case E_TELREVEXViewModels.AdvancedCanistersSettings:
                        // The only view model built without a SynchronizationContext.
                        myReturn = new syriRo.ViewModels.TELREVEXCanistersSettingsVM(this);
                        break;
                    case E_TELREVEXViewModels.Service:
                        myReturn = new syriRo.ViewModels.TELREVEXServiceVM(this, SynchronizationContext.Current);
                        break;
                    case E_TELREVEXViewModels.DispensesTest:
                        myReturn = new syriRo.ViewModels.TELREVEXDispensesTestVM(this, SynchronizationContext.Current);
                        break;
                }

                return myReturn;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        #region private

        /// <summary>
        /// Aligns every associated canister with the colorant list: a colorant matches a canister
        /// by code, or by ID when the colorant has one, and then each differing field is copied and
        /// logged. Canisters whose colorant is missing from a non-empty list lose their
        /// association.
        /// </summary>
        private void SynchCanistersAssociations()
        {
            try
            {
                //Modifico le associazioni dei canister sulla base delle modifiche al dictionary
                foreach (IColorantInfo myColorantInfoToSynch in AvailableColorants)
                {
                    foreach (ICanister myCanister in Canisters)
                    {
                        // Unassociated canisters are never touched. Int32.MinValue on a colorant
                        // means it has no ID, so only its code can match: code XY with ID MinValue
                        // matches a canister only if the canister's code is XY.
                        if (myCanister.Association.IsAssociated)
                        {
                            //verfica che corrispondano per Sw o per codice
                            if (myColorantInfoToSynch.ColorantCode.Equals(myCanister.Association.ColorantCode) ||
                                (myColorantInfoToSynch.ColorantID != Int32.MinValue && myColorantInfoToSynch.ColorantID.Equals(myCanister.Association.ColorantID)))
                            {
                                if (!myColorantInfoToSynch.ColorantCode.Equals(myCanister.Association.ColorantCode))
                                {
                                    _Log.InfoFormat("Canister {0}: association colorant code changed -> old value = {1}, new value = {2}", myCanister.Number, myCanister.Association.ColorantCode, myColorantInfoToSynch.ColorantCode);
                                    myCanister.Association.ColorantCode = myColorantInfoToSynch.ColorantCode;
                                }
                                if (!myColorantInfoToSynch.ColorantID.Equals(myCanister.Association.ColorantID))
                                {
                                    _Log.InfoFormat("Canister {0}: association colorant ID changed -> old value = {1}, new value = {2}", myCanister.Number, myCanister.Association.ColorantID, myColorantInfoToSynch.ColorantID);
                                    myCanister.Association.ColorantID = myColorantInfoToSynch.ColorantID;
                                }
                                if (!myColorantInfoToSynch.ColorantDescription.Equals(myCanister.Association.ColorantDescription))
                                {
                                    _Log.InfoFormat("Canister {0}: association colorant description changed -> old value = {1}, new value = {2}", myCanister.Number, myCanister.Association.ColorantDescription, myColorantInfoToSynch.ColorantDescription);
                                    myCanister.Association.ColorantDescription = myColorantInfoToSynch.ColorantDescription;
                                }
                                if (!myColorantInfoToSynch.DisplayColor_R.Equals(myCanister.Association.DisplayColor_R))
                                {
                                    _Log.DebugFormat("Canister {0}: association colorant R changed -> old value = {1}, new value = {2}", myCanister.Number, myCanister.Association.DisplayColor_R, myColorantInfoToSynch.DisplayColor_R);
                                    myCanister.Association.DisplayColor_R = myColorantInfoToSynch.DisplayColor_R;

                                    // Only the colour fields raise PropertyChanged for
                                    // Association, and only on hCanister instances.
                                    if (myCanister is hCanister) 
                                        (myCanister as hCanister).OnPropertyChanged("Association");
                                }
                                if (!myColorantInfoToSynch.DisplayColor_G.Equals(myCanister.Association.DisplayColor_G))
                                {
                                    _Log.DebugFormat("Canister {0}: association colorant G changed -> old value = {1}, new value = {2}", myCanister.Number, myCanister.Association.DisplayColor_G, myColorantInfoToSynch.DisplayColor_G);
                                    myCanister.Association.DisplayColor_G = myColorantInfoToSynch.DisplayColor_G;

                                    if (myCanister is hCanister)
                                        (myCanister as hCanister).OnPropertyChanged("Association");
                                }
                                if (!myColorantInfoToSynch.DisplayColor_B.Equals(myCanister.Association.DisplayColor_B))
                                {
                                    _Log.DebugFormat("Canister {0}: association colorant B changed -> old value = {1}, new value = {2}", myCanister.Number, myCanister.Association.DisplayColor_B, myColorantInfoToSynch.DisplayColor_B);
                                    myCanister.Association.DisplayColor_B = myColorantInfoToSynch.DisplayColor_B;

                                    if (myCanister is hCanister)
                                        (myCanister as hCanister).OnPropertyChanged("Association");
                                }
                                if (!myColorantInfoToSynch.ColorantSW.Equals(myCanister.Association.ColorantSW))
                                {
                                    _Log.InfoFormat("Canister {0}: association colorant SW changed -> old value = {1}, new value = {2}", myCanister.Number, myCanister.Association.ColorantSW, myColorantInfoToSynch.ColorantSW);
                                    myCanister.Association.ColorantSW = myColorantInfoToSynch.ColorantSW;
                                }
                                // External codes are compared only when both sides have them.
                                if (myColorantInfoToSynch.ExtCodes != null && myCanister.Association.ExtCodes != null && !myColorantInfoToSynch.ExtCodes.Equals(myCanister.Association.ExtCodes))
                                {
                                    _Log.InfoFormat("Canister {0}: association colorant external codes changed -> old value = {1}, new value = {2}", myCanister.Number, myCanister.Association.ExtCodes, myColorantInfoToSynch.ExtCodes);
                                    myCanister.Association.ExtCodes = myColorantInfoToSynch.ExtCodes;
                                }
                            }
                        }
                    }
                }

                if (AvailableColorants != null && AvailableColorants.Count > 0)
                {
                    foreach (ICanister myCanister in Canisters)
                    {
                        // An association is reset only when neither its code nor its ID appears in
                        // a non-empty colorant list. An empty list never removes associations.
                        if (myCanister.Association.IsAssociated &&
                            AvailableColorants.Count(item => item.ColorantCode.Equals(myCanister.Association.ColorantCode)) == 0 &&
                            AvailableColorants.Count(item => item.ColorantID.Equals(myCanister.Association.ColorantID)) == 0)
                        {
                            _Log.InfoFormat("Colorant '{0}' is been deleted: canister {1} association will be deleted", myCanister.Association.ColorantCode, myCanister.Number);
                            // Reset(true) clears the association of a canister whose colorant is
                            // gone.
                            myCanister.Association.Reset(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not thrown, so the AvailableColorants setter always
                // completes.
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Picks a group of gravimetric circuits that can share the amount: circuits are ordered,
        /// trimmed to one per board when boards are not simultaneous, and the worst is dropped
        /// until the primary circuit accepts the rest as secondaries and every canister can hold
        /// its part. Reservations are taken for a good group and released on any failure.
        /// </summary>
        private void PrepareCanItemToGravimetricMulticanisterDispense(IDispensingCanItem pCanItem, hAmount pAmount, IEnumerable<ICanister> pCanisters, List<ICircuit> pCircuits, Boolean pIgnoreCanisterLevels, Boolean pIgnoreMaintenances)
        {
            try
            {
                TELREVEXGravimetricDispensingItem myFinalGDSA = null;

                // The combined canister levels must exceed the amount strictly. An equal sum is
                // rejected unless levels are ignored.
                if (pIgnoreCanisterLevels || pCanisters.Sum(myItem => myItem.LocalData.AvailableLevel) > pAmount.Ml)
                {
                    List<ICircuit> myCircuits = null;
                    // Worked case for the level key: a canister at 600 with 3 circuits scores
                    // -200, one at 300 with 1 circuit scores -300, so the latter's circuit comes
                    // first. With the tail check, the second OrderBy is a full stable sort: tail
                    // order of magnitude becomes the main key and the level key only breaks ties.
                    if (CastedDispenserFeatures.CheckGravimetricTailOrderOfMagnitudeRequired)
                    {
                        //se selezionata valuto il circuito migliore anche per il tailMaxSpeed 
                        //Prima circuiti di canister più distribuiti dalla media liv canister
                        //poi circuito di col col più alta bulbMaxSpeed col minore "tailOrderOfMagnitude"
                        myCircuits = pCircuits.
                                            Where(item => item is TELREVEXCircuit).
                                            OrderBy(item => -(item as TELREVEXCircuit).ParentCanister.LocalData.AvailableLevel / pCircuits.Count(myCirc => myCirc.ParentCanister.Equals(item.ParentCanister))).
                                            OrderBy(item => (item as TELREVEXCircuit).CastedCalibration.GravimetricCalibration.MaxSpeed.GetTailOrderOfMagnitudeMl()).
                                            ToList();
                    }
                    else
                    {
                        //Prima circuiti di canister più distribuiti dalla media liv canister
                        //poi circuito di col col più alta bulbMaxSpeed
                        myCircuits = pCircuits.
                                            Where(item => item is TELREVEXCircuit).
                                            OrderBy(item => -(item as TELREVEXCircuit).ParentCanister.LocalData.AvailableLevel / pCircuits.Count(myCirc => myCirc.ParentCanister.Equals(item.ParentCanister))).
                                            ToList();
                    }

                    Boolean myIsDispensable = false;

                    if (!CastedDispenserFeatures.IsSimultaneous)
                    {
                        // Without simultaneous boards only the first circuit of each board is
                        // kept, because a board then drives one pump at a time.
                        var myBoardGroups = myCircuits.GroupBy(item => item.Settings.BoardIndex);

                        // Worked case: board 0 with c1 and c2 plus board 1 with c3 become c1, c3;
                        // groups and their items keep their order, so each board keeps its best
                        // circuit.
                        if (myBoardGroups.Any(item => item.Count() > 1))
                        {
                            myCircuits = new List<ICircuit>();

                            for (int i = 0; i < myBoardGroups.Count(); i++)
                            {
                                myCircuits.Add(myBoardGroups.ElementAt(i).ElementAt(0));
                            }
                        }
                    }

                    while (!myIsDispensable && myCircuits.Count > 0)
                    {
                        // Every candidate is built for the full amount; how the amount is shared
                        // is left to TryToAddSecondaryCircuits on the primary's calibration data.
                        IDispensingCanItemCircuit myFirstDispensingCanItemCircuit = CreateGravimetricCanItemCircuit(pAmount, myCircuits[0], pCanItem.Amount.Tolerance);

                        // If the first circuit is already within tolerance, no dispense is needed
                        // and the item is marked dispensed with only that circuit.
                        if (myFirstDispensingCanItemCircuit.CanItemStatus == E_DispensingCanItemStatus.Dispensed)
                        {
                            pCanItem.CanItemStatus = E_DispensingCanItemStatus.Dispensed;
                            pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.AlreadyPrepared;

                            myFinalGDSA = new TELREVEXGravimetricDispensingItem { TareBeforeDispense = true };
                            myFinalGDSA.AddPreparedCanItemCircuit(myFirstDispensingCanItemCircuit);
                            myIsDispensable = true;
                        }
                        else
                        {
                            // Secondaries are built for every remaining candidate at once.
                            List<IDispensingCanItemCircuit> mySecondaryItems = new List<IDispensingCanItemCircuit>();
                            for (int i = 1; i < myCircuits.Count; i++)
                            {
                                mySecondaryItems.Add(CreateGravimetricCanItemCircuit(pAmount, myCircuits[i], pCanItem.Amount.Tolerance));
                            }

                            Boolean myCanAddSecondaries = true;

                            if (mySecondaryItems.Count > 0)
                            {
                                myCanAddSecondaries = (myFirstDispensingCanItemCircuit.DispenserCalibrationInfo as TELREVEXGravimetricDispensingItemCircuit).TryToAddSecondaryCircuits(mySecondaryItems.Select(item => item.DispenserCalibrationInfo as TELREVEXGravimetricDispensingItemCircuit));
                            }

                            if (myCanAddSecondaries)
                            {
                                myFinalGDSA = new TELREVEXGravimetricDispensingItem { TareBeforeDispense = true };

                                myFinalGDSA.AddPreparedCanItemCircuit(myFirstDispensingCanItemCircuit);

                                foreach (IDispensingCanItemCircuit mySecondaryCanItemCircuit in mySecondaryItems)
                                {
                                    myFinalGDSA.AddPreparedCanItemCircuit(mySecondaryCanItemCircuit);
                                }

                                // All stops at the first canister that cannot take its part;
                                // circuits before it already hold a reservation.
                                myIsDispensable = myFinalGDSA.All(item =>
                                {
                                    Boolean myReturn = (pIgnoreCanisterLevels || (item.Circuit.ParentCanister.CanDispense(item.Amount.RequiredAmount.Ml)));

                                    if (myReturn)
                                        item.ParentDispensingCanItemCircuit.CreateCanisterReservation();

                                    return myReturn;
                                });

                                if (!myIsDispensable)
                                {
                                    // Every circuit of the group is committed on failure, so the
                                    // reservations taken so far are released before the next try.
                                    foreach (TELREVEXGravimetricDispensingItemCircuit myItem in myFinalGDSA)
                                    {
                                        myItem.ParentDispensingCanItemCircuit.CommitCanisterReservation();
                                    }

                                    myFinalGDSA = null;
                                }
                            }

                            if (!myIsDispensable)
                            { //tolgo il meno performante e riprovo
                                // When the candidates do not fit, the last circuit, the worst by
                                // the ordering above, is dropped and the search retries with one
                                // circuit fewer.
                                myCircuits.Remove(myCircuits.Last());
                            }
                        }
                    }

                    // In the already-in-tolerance case no circuit is added and no dispense item is
                    // attached; the item is left Dispensed and prepared.
                    if (myIsDispensable)
                    {
                        if (pCanItem.CanItemStatus != E_DispensingCanItemStatus.Dispensed)
                        {
                            if (pCanItem.ApplicationSpecificInfo != null && pCanItem.ApplicationSpecificInfo.Count() > 0)
                            {
                                Object myFound = pCanItem.ApplicationSpecificInfo.FirstOrDefault(item => item is TELREVEXPurgeSpecificRequests);

                                if (myFound != null)
                                {
                                    TELREVEXPurgeSpecificRequests myRequest = myFound as TELREVEXPurgeSpecificRequests;

                                    foreach (TELREVEXGravimetricDispensingItemCircuit myItem in myFinalGDSA)
                                    {
                                        (myItem.Circuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.PurgeRequiredByFormula = myRequest.IsPurgeRequiredByFormula;
                                    }
                                }
                            }

                            // Purge needs are checked on the whole group after the formula request
                            // has been written into each circuit.
                            myIsDispensable = pIgnoreMaintenances || myFinalGDSA.All(myItem => (!(myItem.Circuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.IsPurgeNeeded()));

                            if (myIsDispensable)
                            {
                                foreach (TELREVEXGravimetricDispensingItemCircuit myItem in myFinalGDSA)
                                {
                                    pCanItem.Add(myItem.ParentDispensingCanItemCircuit);
                                }

                                // The group is attached before boards waiting and dispense data
                                // are computed, as in the single-circuit path.
                                pCanItem.DispenserCalibrationInfo = myFinalGDSA;
                                myFinalGDSA.CalculateBoardsWaitingStartDispensingItem();
                                myFinalGDSA.PrepareDispenseData();
                                pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.AlreadyPrepared;
                            }
                            else
                            {
                                pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.NoItemsAvailableForMaintenanceSettings;

                                foreach (TELREVEXGravimetricDispensingItemCircuit myItem in myFinalGDSA)
                                {
                                    myItem.ParentDispensingCanItemCircuit.CommitCanisterReservation();
                                }

                                myFinalGDSA = null;
                            }
                        }
                    }
                    else
                    { //non è dispensabile il multicanister
                        pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.NoItemsAvailable;
                    }
                }
                else
                { //non è dispensabile il multicanister
                    pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.NoItemsAvailable;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// A circuit's share weight when several canisters dispense one colorant together: its
        /// pump's theoretical ml-per-step factor, so a high-flow pump takes twice the share.
        /// </summary>
        private Double GetCircuitMulticanisterWeight(ICircuit pCircuit, hAmount pAmount)
        {
            // Circuits without TELREVEX settings weigh 1. Worked case: factors 0.4 and 0.2 give
            // shares of two thirds and one third.
            TELREVEXDispenserSpecificCircuitSettings mySettings = pCircuit?.Settings?.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings;
            return mySettings != null ? mySettings.ThreoreticalCalibrationFactor : 1d;
        }

        /// <summary>
        /// Splits a volumetric amount over several circuits, trying weighted shares first and, if
        /// no circuit count works, filling canisters one after another. Every failed try releases
        /// its reservations, and the chosen set must pass the purge check before it is added to the
        /// item.
        /// </summary>
        private void PrepareCanItemToVolumetricMulticanisterDispense(IDispensingCanItem pCanItem, hAmount pAmount, IEnumerable<ICanister> pCanisters, List<ICircuit> pCircuits, Boolean pIgnoreCanisterLevels, Boolean pIgnoreMaintenances)
        {
            try
            {
                // The candidate canisters together must hold strictly more than the amount, unless
                // levels are ignored.
                if (pIgnoreCanisterLevels || pCanisters.Sum(myItem => myItem.LocalData.AvailableLevel) > pAmount.Ml)
                {
                    // The number of volumetric circuits is capped by amount divided by the
                    // per-circuit minimum. For 7 ml and a 2 ml minimum that is 3 circuits at most.
                    Int32 myMaximumVolumetricCircuits = Math.Min((int)Math.Truncate(pAmount.Ml / CastedDispenserFeatures.MultiCircuitsThresholds.VolumetricMinMlPerCircuit), pCircuits.Count);
                    Boolean myHasParallelPumpDispense = false;
                    var myBoardsGroupingCircuits = pCircuits.GroupBy(myItem => myItem.Settings.BoardIndex);

                    // Simultaneous dispense across boards counts as parallel as soon as the
                    // circuits span two boards.
                    if (CastedDispenserFeatures.AllowMultiBoardSimultaneousDispense == true)
                    {
                        myHasParallelPumpDispense = myBoardsGroupingCircuits.Count() > 1;
                    }

                    if (!(myHasParallelPumpDispense) && CastedDispenserFeatures.IsSimultaneous)
                    {
                        // Parallel dispense on a single board needs a board with more than one
                        // circuit and an ActualMaxSimultaneous above 1.
                        myHasParallelPumpDispense = myBoardsGroupingCircuits.FirstOrDefault(myGroup => myGroup.Count() > 1 && CastedDispenserFeatures.BoardSettings[myGroup.Key].ActualMaxSimultaneous > 1) != null;
                    }

                    Boolean myIsDispensable = false;
                    List<IDispensingCanItemCircuit> myFinalCalibrationControlWords = new List<IDispensingCanItemCircuit>();

                    if (myHasParallelPumpDispense)
                    {
                        //si usano diversi circuiti a parità di canister
                        Int32 myTotalCircuits = pCircuits.Count;

                        // With parallel pumps the search starts from all circuits and removes one
                        // at a time. Without them it starts from one circuit and adds one at a
                        // time.
                        while (!myIsDispensable && myTotalCircuits >= 1)
                        {
                            myFinalCalibrationControlWords.Clear();

                            // When circuits come from the level ordering, each shrink drops the
                            // circuit of the emptiest canister.
                            IEnumerable<ICircuit> myChosenCircuits = pCircuits.Take(myTotalCircuits);

                            Double myTotalMulticanisterCalculatedWeight = myChosenCircuits.Sum(myItem => GetCircuitMulticanisterWeight(myItem, pAmount));

                            myIsDispensable = true;

                            foreach (ICircuit myCircuit in myChosenCircuits)
                            {
                                hAmount myCircuitAmount = new hAmount();
                                myCircuitAmount.FromAmount(pAmount);

                                // Each circuit's share is proportional to its weight. With weights
                                // 2 and 1 on 9 ml, the shares are 6 ml and 3 ml.
                                myCircuitAmount.Amount = myCircuitAmount.Amount * GetCircuitMulticanisterWeight(myCircuit, pAmount) / myTotalMulticanisterCalculatedWeight;

                                // Worked case: 9 ml over weights 2 and 1 with a 4 ml minimum gives
                                // 6 and 3 ml; 3 ml is below the minimum, so the try fails and one
                                // circuit takes all 9 ml next.
                                if (myCircuitAmount.Ml >= CastedDispenserFeatures.MultiCircuitsThresholds.VolumetricMinMlPerCircuit)
                                    if (pIgnoreCanisterLevels || myCircuit.ParentCanister.CanDispense(myCircuitAmount.Ml))
                                    {
                                        myFinalCalibrationControlWords.Add(CreateVolumetricCanItemCircuit(myCircuitAmount, myCircuit));
                                    }
                                    else
                                    {
                                        myIsDispensable = false;
                                        break;
                                    }
                                else
                                {
                                    myIsDispensable = false;
                                    break;
                                }
                            }

                            if (!myIsDispensable)
                            {
                                // The failed set's reservations, made in
                                // CreateVolumetricCanItemCircuit, are released.
                                myTotalCircuits--;

                                foreach (IDispensingCanItemCircuit myCanItemCircuit in myFinalCalibrationControlWords)
                                {
                                    myCanItemCircuit.CommitCanisterReservation();
                                }
                            }
                        }
                    }
                    else
                    {
                        //Non utilizzo parallelismi di dispense, utilizzo un numero crescente di pompe comunque sommando sempre un volume maggiore di treshold
                        Int32 myTotalCircuits = 1;

                        // Worked case: 7 ml with a 2 ml minimum allows up to 3 circuits; one
                        // circuit taking all 7 ml is tried first, and more are added only when a
                        // canister cannot hold its share.
                        while (!myIsDispensable && myTotalCircuits <= myMaximumVolumetricCircuits)
                        {
                            myFinalCalibrationControlWords.Clear();

                            IEnumerable<ICircuit> myChosenCircuits = pCircuits.Take(myTotalCircuits);

                            Double myTotalMulticanisterCalculatedWeight = myChosenCircuits.Sum(myItem => GetCircuitMulticanisterWeight(myItem, pAmount));
                            myIsDispensable = true;

                            foreach (ICircuit myCircuit in myChosenCircuits)
                            {
                                hAmount myCircuitAmount = new hAmount();
                                myCircuitAmount.FromAmount(pAmount);

                                myCircuitAmount.Amount = myCircuitAmount.Amount * GetCircuitMulticanisterWeight(myCircuit, pAmount) / myTotalMulticanisterCalculatedWeight;

                                if (myCircuitAmount.Ml >= CastedDispenserFeatures.MultiCircuitsThresholds.VolumetricMinMlPerCircuit)
                                    if (pIgnoreCanisterLevels || myCircuit.ParentCanister.CanDispense(myCircuitAmount.Ml))
                                    {
                                        myFinalCalibrationControlWords.Add(CreateVolumetricCanItemCircuit(myCircuitAmount, myCircuit));
                                    }
                                    else
                                    {
                                        myIsDispensable = false;
                                        break;
                                    }
                                else
                                {
                                    myIsDispensable = false;
                                    break;
                                }
                            }

                            if (!myIsDispensable)
                            {
                                myTotalCircuits++;

                                foreach (IDispensingCanItemCircuit myCanItemCircuit in myFinalCalibrationControlWords)
                                {
                                    myCanItemCircuit.CommitCanisterReservation();
                                }
                            }
                        }
                    }

                    // Fallback: only canisters holding more than the per-circuit minimum take
                    // part.
                    if (!myIsDispensable)
                    {
                        //secondo tentativo con multi canister sullo stesso parallelismo di pompe
                        IEnumerable<ICanister> myFilteredCanisters = pCanisters.Where(myItem => myItem.LocalData.AvailableLevel > CastedDispenserFeatures.MultiCircuitsThresholds.VolumetricMinMlPerCircuit);

                        // Circuits are grouped by canister, keeping canister order.
                        var myGroupedCircuits = myFilteredCanisters.SelectMany(myItem =>
                        {
                            IEnumerable<ICircuit> myReturn = myItem.Settings.Circuits;

                            // A canister that cannot give the minimum to each of its circuits is
                            // limited to its first circuit.
                            if (myItem.LocalData.AvailableLevel < CastedDispenserFeatures.MultiCircuitsThresholds.VolumetricMinMlPerCircuit * myItem.Settings.Circuits.Count
                                && myItem.Settings.Circuits.Count > 0)
                            {
                                List<ICircuit> myNewCircuits = new List<ICircuit>();

                                myNewCircuits.Add(myItem.Settings.Circuits[0]);

                                myReturn = myNewCircuits;
                            }

                            return myReturn;
                        }).GroupBy(myItem => myItem.ParentCanister);

                        if (myFilteredCanisters != null && myFilteredCanisters.Count() > 1)
                        {
                            // The fallback fills canisters in order up to their level, then splits
                            // each canister's share evenly across its circuits. At least two
                            // canisters are used.
                            if (myGroupedCircuits.Sum(myItem => myItem.Key.LocalData.AvailableLevel) >= pAmount.Ml)
                            {
                                // Starts from two canisters and adds one per failed try.
                                Int32 myTotalUsableCanisters = 2;//min multicanister

                                while (!myIsDispensable && myTotalUsableCanisters <= myFilteredCanisters.Count())
                                {
                                    myFinalCalibrationControlWords.Clear();

                                    var myCanisterGroupedCircuits = myGroupedCircuits.Take(myTotalUsableCanisters);
                                    Double myPartialAmount = pAmount.Amount;

                                    myIsDispensable = false;

                                    foreach (var myIterator in myCanisterGroupedCircuits)
                                    {
                                        hAmount myCircuitAmount = new hAmount();
                                        myCircuitAmount.FromAmount(pAmount);

                                        // Worked case: 10 ml with levels 6 and 8 takes 6 ml from
                                        // the first and 4 ml from the second, and stops there.
                                        myCircuitAmount.Amount = Math.Min(myPartialAmount, myIterator.Key.LocalData.AvailableLevel);
                                        myPartialAmount -= myCircuitAmount.Amount;

                                        // Share per circuit: 6 ml taken from a canister with 3
                                        // circuits gives 2 ml each.
                                        myCircuitAmount.Amount = myCircuitAmount.Amount / (myIterator.Count());

                                        foreach (ICircuit myCircuit in myIterator)
                                        {
                                            myFinalCalibrationControlWords.Add(CreateVolumetricCanItemCircuit(myCircuitAmount, myCircuit));
                                        }

                                        // Once the amount is covered, later canisters are not
                                        // used.
                                        if (myPartialAmount <= 0)
                                        {
                                            myIsDispensable = true;
                                            break;
                                        }
                                    }

                                    if (!myIsDispensable)
                                    {
                                        myTotalUsableCanisters++;

                                        foreach (IDispensingCanItemCircuit myCanItemCircuit in myFinalCalibrationControlWords)
                                        {
                                            myCanItemCircuit.CommitCanisterReservation();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The result set here is written again with the same value further
                                // down.
                                pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.NoItemsAvailable;
                            }
                        }
                        else
                        {
                            pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.NoItemsAvailable;
                        }
                    }

                    if (myIsDispensable)
                    {
                        if (pCanItem.ApplicationSpecificInfo != null && pCanItem.ApplicationSpecificInfo.Count() > 0)
                        {
                            Object myFound = pCanItem.ApplicationSpecificInfo.FirstOrDefault(item => item is TELREVEXPurgeSpecificRequests);

                            if (myFound != null)
                            {
                                TELREVEXPurgeSpecificRequests myRequest = myFound as TELREVEXPurgeSpecificRequests;

                                foreach (IDispensingCanItemCircuit myCircuit in myFinalCalibrationControlWords)
                                {
                                    (myCircuit.Circuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.PurgeRequiredByFormula = myRequest.IsPurgeRequiredByFormula;
                                }
                            }
                        }

                        // Circuits are added to the item only after the purge check; their
                        // reservations already exist from creation.
                        if (pIgnoreMaintenances || myFinalCalibrationControlWords.All(myItem => !(myItem.Circuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.IsPurgeNeeded()))
                        {
                            foreach (IDispensingCanItemCircuit myCircuit in myFinalCalibrationControlWords)
                            {
                                pCanItem.Add(myCircuit);
                            }

                            pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.AlreadyPrepared;
                        }
                        else
                        {
                            foreach (IDispensingCanItemCircuit myCanItemCircuit in myFinalCalibrationControlWords)
                            {
                                myCanItemCircuit.CommitCanisterReservation();
                            }
                            pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.NoItemsAvailableForMaintenanceSettings;
                        }
                    }
                    else
                    {//non è dispensabile il multicanister per motivi vari
                        pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.NoItemsAvailable;
                    }
                }
                else
                {//non è dispensabile il multicanister
                    pCanItem.CurrentPrepareCanToDispenseResult = E_PrepareCanToDispenseResult.NoItemsAvailable;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        private void PrepareCanItemDispensingType(IDispensingCanItem pCanItem)
        {
            try
            {
                if (pCanItem.DispensingType == E_DispensingType.SystemConfigured)
                {
                    // SystemConfigured is resolved from the parent item first, then from the
                    // dispenser default, so no later code sees SystemConfigured.
                    if (pCanItem.Parent != null && pCanItem.Parent.DispensingType != E_DispensingType.SystemConfigured)
                    {
                        pCanItem.DispensingType = pCanItem.Parent.DispensingType;
                    }
                    else
                    {
                        pCanItem.DispensingType = CastedDispenserFeatures.DefaultDispensingType;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds one volumetric circuit item for the given amount, copied in as RequiredAmount; a
        /// caller that does not keep the item releases its reservation by commit.
        /// </summary>
        private IDispensingCanItemCircuit CreateVolumetricCanItemCircuit(IAmount pAmount, ICircuit pCircuit)
        {
            try
            {
                hDispensingCanItemCircuit myCanItemCircuit = new hDispensingCanItemCircuit { DispensingType = E_DispensingType.VolumetricLimitedToCan, Circuit = pCircuit };

                myCanItemCircuit.Amount.RequiredAmount.FromAmount(pAmount);
                myCanItemCircuit.CreateCanisterReservation();
                // Calibration data is looked up from the full requested ml, after the reservation
                // for that amount has been made.
                myCanItemCircuit.DispenserCalibrationInfo = (pCircuit as TELREVEXCircuit).CastedCalibration.GetVolumetricItemForFormula(pAmount.Ml);
                myCanItemCircuit.Circuit = pCircuit;

                return myCanItemCircuit;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds one gravimetric circuit item with its calibration data but without a reservation,
        /// which callers create when they keep the item.
        /// </summary>
        private IDispensingCanItemCircuit CreateGravimetricCanItemCircuit(IAmount pAmount, ICircuit pCircuit, IDispensingTolerance pTolerance)
        {
            try
            {
                // A missing tolerance falls back to the circuit's canister tolerance and may still
                // be null.
                if (pTolerance == null)
                {
                    pTolerance = pCircuit?.ParentCanister?.Settings?.Tolerance;
                }

                hDispensingCanItemCircuit myItem = new hDispensingCanItemCircuit();

                // Every gravimetric circuit item is created as limited to scale, whatever the can
                // item's type.
                myItem.DispensingType = E_DispensingType.GravimetricLimitedToScale;
                myItem.Circuit = pCircuit;

                myItem.Amount.RequiredAmount.FromAmount(pAmount);

                TELREVEXGravimetricDispensingItemCircuit myTELREVEXGravimetricItem = new TELREVEXGravimetricDispensingItemCircuit()
                {
                    ParentDispensingCanItemCircuit = myItem,
                    GravimetricType = E_TELREVEXGravimetricItemCircuitType.StandardPrimaryCircuit,
                    IsSameBoardThanPrimary = true
                };

                // Calibration data is computed in grams with the chosen tolerance.
                myTELREVEXGravimetricItem.SingleCircuitCalibrationData = (pCircuit as TELREVEXCircuit).CastedCalibration.GravimetricCalibration.GetGravimetricDispensingData(pAmount.G, pTolerance);

                // Amount already within tolerance: the item starts as Dispensed, which callers
                // check.
                if (myTELREVEXGravimetricItem.SingleCircuitCalibrationData.StartMode == E_GravimetricDispenseStartMode.AlreadyInTolerance)
                {
                    myItem.CanItemStatus = E_DispensingCanItemStatus.Dispensed;
                }

                myTELREVEXGravimetricItem.ExpectedAmount.ExpectedStopPointG = pAmount.G;
                // The expected weight is handled at two decimal digits, and refreshing and weight
                // sending go on after the stop point.
                myTELREVEXGravimetricItem.ExpectedAmount.ScaleWeightDigits = 2;
                myTELREVEXGravimetricItem.ExpectedAmount.StopRefreshAfterStopPoint = false;
                myTELREVEXGravimetricItem.ExpectedAmount.StopSendWeightAfterStopPoint = false;
                // A single fraction point starting at 0 g with fraction 1 sends the whole weight
                // to this circuit.
                myTELREVEXGravimetricItem.ExpectedAmount.WeightFractionPoints.Add(new TELREVEXGravimetricDispensingCircuitWeightFractionPoint { StartingPointG = 0, WeightFraction = 1 });

                myItem.DispenserCalibrationInfo = myTELREVEXGravimetricItem;
                myItem.Circuit = pCircuit;

                return myItem;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        private void ManageMaintenanceGeneralStatusRequest(Boolean pEnable)
        {
            try
            {
                // Enabling or disabling is done only when the state actually changes, so repeated
                // calls add no duplicate refresh request and dispose nothing twice.
                if (pEnable != (_ManualCommandsGeneralStatusRequest != null))
                {
                    if (pEnable)
                    {
                        // Interval taken from features, with no immediate refresh.
                        _ManualCommandsGeneralStatusRequest = new TELREVEXAutomaticRefreshRequest()
                        {
                            IntervalMSec = CastedDispenserFeatures.AutomaticRefreshIntervals.GeneralStatusDuringOperationIntervalMSec,
                            RefreshOnceAsap = false
                        };

                        // Added to the general status automatic refresh list; the pumps controller
                        // starts enabled.
                        Status.GeneralStatus.AutomaticRefreshList.Add(_ManualCommandsGeneralStatusRequest);
                        _ManualCommandsPumpsController = new TELREVEXPumpsManualCommandEnableController(this) { Enabled = true };
                    }
                    else
                    {
                        // Removed by reference, then the controller is disposed.
                        Status.GeneralStatus.AutomaticRefreshList.Remove(_ManualCommandsGeneralStatusRequest);
                        _ManualCommandsGeneralStatusRequest = null;
                        _ManualCommandsPumpsController.Dispose();
                        _ManualCommandsPumpsController = null;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

        }

        /// <summary>
        /// Rewrites the text of the latest event of an over-current alarm with the motors the board
        /// reports, both when it turns on and when it turns off; at most three attempts, back to
        /// back.
        /// </summary>
        private void DetectedMotorsInOverCurrentChanged(IAlarm pOwner)
        {
            try
            {
                if (pOwner != null)
                {
                    //cerco l'ultimo evento su tale owner
                    Boolean myCanContinue = true;
                    Int32 myCounter = 0;

                    // The over-current motor list is tried up to 3 times; each failed attempt is
                    // only logged.
                    while (myCanContinue && myCounter < 3)
                    {
                        // Newest event first, for this alarm only.
                        var myEvents = AlarmsManager.AlarmEvents.Where(item => item.BaseAlarm.Equals(pOwner))?.OrderByDescending(item => item.DateTime);

                        if (myEvents != null && myEvents.Count() > 0)
                        {
                            IAlarmEvent myAlarm = myEvents.First();

                            if (myAlarm != null)
                            {
                                Int32 myBoardIndex = (pOwner.ID - 1000 - 68) / 100 - 1;

                                if (Status?.MiscellaneousStatus?.InOverCurrentMotors != null)
                                {
                                    if (Status.MiscellaneousStatus.InOverCurrentMotors.HasChilds)
                                    {
                                        // The board index must fall within the reported boards.
                                        if (myBoardIndex < Status.MiscellaneousStatus.InOverCurrentMotors.Childs.Count)
                                        {
                                            Boolean myContinue = true;

                                            // Motor data is re-read only when it is older than the
                                            // last alarm read.
                                            if (Status.MiscellaneousStatus.InOverCurrentMotors.LastSync < Status.GeneralStatus.Alarms.LastSync)
                                            {
                                                myContinue = Status.MiscellaneousStatus.InOverCurrentMotors.Refresh();
                                            }

                                            if (myContinue)
                                            {
                                                // Worked case: motors 2 and 5 give the list 2, 5.
                                                List<Int32> myMotorIndexes = Status.MiscellaneousStatus.InOverCurrentMotors.CastedChilds[myBoardIndex].InOverCurrentDetectedMotors;

                                                if (myMotorIndexes.Count > 0)
                                                {
                                                    String myMotorsString = "";
                                                    for (int i = 0; i < myMotorIndexes.Count; i++)
                                                    {
                                                        myMotorsString += String.Format("{0}", myMotorIndexes[i]);

                                                        if (i < myMotorIndexes.Count - 1)
                                                        {
                                                            myMotorsString += ", ";
                                                        }
                                                    }
                                                    // The event's text is rewritten, not the alarm's own
                                                    // DisplayName.
                                                    myAlarm.DisplayName = String.Format(hSharedStringsPCL.Properties.Resources.SomeMotorsInOverCurrent, myBoardIndex + 1, myMotorsString);

                                                    // Logged only while the alarm is on; turning it off
                                                    // still rewrites the text.
                                                    if (pOwner.IsOn)
                                                        _Log.Warn(String.Format("Detected in over current motors (attempt {0}): {1}", myCounter + 1, myMotorsString));

                                                    myCanContinue = false;
                                                }
                                                else
                                                {
                                                    _Log.Warn(String.Format("Unable to detected in over current motors (attempt {0}): no motor in overcurrent read from board {1}", myCounter + 1, myBoardIndex));
                                                }
                                            }
                                            else
                                            {
                                                _Log.Warn(String.Format("Unable to detected in over current motors (attempt {0}): Status.MiscellaneousStatus.InOverCurrentMotors.Refresh failed", myCounter + 1));
                                            }
                                        }
                                        else
                                        {
                                            _Log.Warn(String.Format("Unable to detected in over current motors (attempt {0}): Board index {1} is not valid (Status.MiscellaneousStatus.InOverCurrentMotors childs count = {2}", myCounter + 1, myBoardIndex, Status.MiscellaneousStatus.InOverCurrentMotors.Childs.Count));
                                        }
                                    }
                                    else
                                    {
                                        _Log.Warn(String.Format("Unable to detected in over current motors (attempt {0}): Status.MiscellaneousStatus.InOverCurrentMotors doens't have childs", myCounter + 1));
                                    }
                                }
                                else
                                {
                                    _Log.Warn(String.Format("Unable to detected in over current motors (attempt {0}): Status.MiscellaneousStatus.InOverCurrentMotors is null", myCounter + 1));
                                }
                            }
                            else
                            {
                                _Log.Warn(String.Format("Unable to detected in over current motors: First alarm with ID = {0} is null", pOwner.ID));
                            }
                        }
                        else
                        {
                            _Log.Warn(String.Format("Unable to detected in over current motors: No one alarm with ID = {0} found", pOwner.ID));
                        }

                        // The counter rises only on a failed attempt.
                        if (myCanContinue)
                        {
                            myCounter++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Tells which agitation flags ChangeDispenserMode clears before restarting agitation on a
        /// board.
        /// </summary>
        private Boolean IsManualAgitationCommand(E_TELREVEXAgitationFlags pFlag)
        {
            Boolean myReturn = false;

            try
            {
                switch (pFlag)
                {
                    // AgitationMode is never treated as a manual command.
                    case E_TELREVEXAgitationFlags.AgitationMode:
                        myReturn = false;
                        break;
                    // Any flag not listed below counts as a manual command and is cleared before
                    // agitation restarts.
                    case E_TELREVEXAgitationFlags.CmdStartManualStdAgitationGr1:
                    case E_TELREVEXAgitationFlags.CmdManualOptionalBoardAgitationGr3:
                    default:
                        myReturn = true;
                        break;
                    case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut1:
                    case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut2:
                    case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut3:
                    case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut4:
                    case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut5:
                    case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut6:
                    case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut7:
                    case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut8:
                    case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut9:
                    case E_TELREVEXAgitationFlags.CmdManualAgitationExtOut10:
                        // An external output is excluded from clearing when a circuit uses it as
                        // its enabled recirculation valve, so restarting agitation does not close
                        // that valve.
                        myReturn = !(Circuits.Any(item =>
                    {
                        Boolean myIsValveCommand = false;

                        ICircuitSettings mySettings = (item as TELREVEXCircuit)?.Settings;

                        IXElementSerializableItem myDispenserSpecificSettings = mySettings?.DispenserSpecificSettings;

                        if (myDispenserSpecificSettings != null)
                        {
                            TELREVEXCircuitRecirculationSettings myRecirculationSettings = (myDispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings)?.RecirculationSettings;

                            // Only recirculation settings that are enabled and complete count.
                            if (myRecirculationSettings != null && myRecirculationSettings.IsEnableAndHasAllData)
                            {
                                if (myRecirculationSettings.RecirculationValveCommand == pFlag)
                                {
                                    myIsValveCommand = true;
                                }
                            }
                        }

                        return myIsValveCommand;
                    }));

                        break;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // An error answers false, so the flag is left as it is.
                myReturn = false;
            }

            return myReturn;
        }

        #region Analysis
        /// <summary>
        /// Called from ValidateConnection after a good status read; outside demo mode it
        /// initialises filters and, when the analysis log is enabled, attaches the log handlers.
        /// </summary>
        private void InitializeAdvancedLogManagement()
        {
            try
            {
                // In demo mode nothing happens, not even filter initialisation.
                if (_ConnectionSettings.IsDemoMode == false && _Status != null && _Status.GeneralStatus != null && _Status.MiscellaneousStatus != null)
                {
                    if (CastedDispenserFeatures.AnalysisLogEnabled)
                    {
                        // Logger named AnalysisLog from the velveVex LogManager.
                        _AnalysisLog = velveVex.LogManager.GetLogger("AnalysisLog");

                        if (CastedDispenserCommands != null && CastedDispenserCommands.CommandsCW != null)
                        {
                            // Commands are subscribed at collection level, the status readings
                            // below per board.
                            CastedDispenserCommands.CommandsCW.FlagChanged += _CommandsChild_FlagChanged;
                        }
                        if (_Status.GeneralStatus.PhysicalInput != null && _Status.GeneralStatus.PhysicalInput.HasChilds)
                        {
                            foreach (TELREVEXGetPhysicalInputStatusResult myChild in _Status.GeneralStatus.PhysicalInput.Childs)
                            {
                                myChild.FlagChanged += _PhysicalInputChild_FlagChanged;
                            }
                        }
                        if (_Status.GeneralStatus.PhysicalOutput != null && _Status.GeneralStatus.PhysicalOutput.HasChilds)
                        {
                            foreach (TELREVEXGetPhysicalOutputStatusResult myChild in _Status.GeneralStatus.PhysicalOutput.Childs)
                            {
                                myChild.FlagChanged += _PhysicalOutputChild_FlagChanged;
                            }
                        }
                        if (_Status.GeneralStatus.Alarms != null && _Status.GeneralStatus.Alarms.HasChilds)
                        {
                            foreach (TELREVEXGetAlarmsStatusResult myChild in _Status.GeneralStatus.Alarms.Childs)
                            {
                                myChild.FlagChanged += _AlarmsChild_FlagChanged;
                            }
                        }
                    }

                    // Filters are always initialised. The log handlers are attached only when the
                    // analysis log is enabled.
                    if (_Status.MiscellaneousStatus.AnalogicInputValue != null && _Status.MiscellaneousStatus.AnalogicInputValue.HasChilds)
                    {
                        foreach (TELREVEXGetCurrentAnalogicInputValueResult myChild in _Status.MiscellaneousStatus.AnalogicInputValue.Childs)
                        {
                            myChild.InitializeFilter();
                            if (CastedDispenserFeatures.AnalysisLogEnabled)
                            {
                                myChild.PropertyChanged += _AnalogicInputValueChild_PropertyChanged;
                            }
                        }
                    }
                    if (CastedDispenserFeatures.AnalysisLogEnabled)
                    {
                        foreach (var myBoardSettings in CastedDispenserFeatures.BoardSettings)
                        {
                            myBoardSettings.AnalogicInputSettings.PropertyChanged += AnalogicInputSettings_PropertyChanged;
                        }
                    }

                    if (_Status.MiscellaneousStatus.CurrentAbsorption != null && _Status.MiscellaneousStatus.CurrentAbsorption.HasChilds)
                    {
                        foreach (TELREVEXGetCurrentAbsorptionResult myChild in _Status.MiscellaneousStatus.CurrentAbsorption.Childs)
                        {
                            myChild.InitializeFilter();
                            if (CastedDispenserFeatures.AnalysisLogEnabled)
                            {
                                myChild.PropertyChanged += _CurrentAbsorptionChild_PropertyChanged;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// Removes the handlers that InitializeAdvancedLogManagement attached, under the same demo
        /// and enabled conditions.
        /// </summary>
        private void DisposeAdvancedLogManagement()
        {
            try
            {
                if (_ConnectionSettings.IsDemoMode == false && CastedDispenserFeatures.AnalysisLogEnabled)
                {
                    if (_Status != null && _Status.GeneralStatus != null && _Status.MiscellaneousStatus != null)
                    {
                        if (CastedDispenserCommands != null && CastedDispenserCommands.CommandsCW != null)
                        {
                            CastedDispenserCommands.CommandsCW.FlagChanged -= _CommandsChild_FlagChanged;
                        }
                        if (_Status.GeneralStatus.PhysicalInput != null && _Status.GeneralStatus.PhysicalInput.HasChilds)
                        {
                            foreach (TELREVEXGetPhysicalInputStatusResult myChild in _Status.GeneralStatus.PhysicalInput.Childs)
                            {
                                myChild.FlagChanged -= _PhysicalInputChild_FlagChanged;
                            }
                        }
                        if (_Status.GeneralStatus.PhysicalOutput != null && _Status.GeneralStatus.PhysicalOutput.HasChilds)
                        {
                            foreach (TELREVEXGetPhysicalOutputStatusResult myChild in _Status.GeneralStatus.PhysicalOutput.Childs)
                            {
                                myChild.FlagChanged -= _PhysicalOutputChild_FlagChanged;
                            }
                        }
                        if (_Status.GeneralStatus.Alarms != null && _Status.GeneralStatus.Alarms.HasChilds)
                        {
                            foreach (TELREVEXGetAlarmsStatusResult myChild in _Status.GeneralStatus.Alarms.Childs)
                            {
                                myChild.FlagChanged -= _AlarmsChild_FlagChanged;
                            }
                        }
                        if (_Status.MiscellaneousStatus.AnalogicInputValue != null && _Status.MiscellaneousStatus.AnalogicInputValue.HasChilds)
                        {
                            foreach (TELREVEXGetCurrentAnalogicInputValueResult myChild in _Status.MiscellaneousStatus.AnalogicInputValue.Childs)
                            {
                                myChild.PropertyChanged -= _AnalogicInputValueChild_PropertyChanged;
                            }
                        }
                        foreach (var myBoardSettings in CastedDispenserFeatures.BoardSettings)
                        {
                            myBoardSettings.AnalogicInputSettings.PropertyChanged -= AnalogicInputSettings_PropertyChanged;
                        }

                        if (_Status.MiscellaneousStatus.CurrentAbsorption != null && _Status.MiscellaneousStatus.CurrentAbsorption.HasChilds)
                        {
                            foreach (TELREVEXGetCurrentAbsorptionResult myChild in _Status.MiscellaneousStatus.CurrentAbsorption.Childs)
                            {
                                myChild.PropertyChanged -= _CurrentAbsorptionChild_PropertyChanged;
                            }
                        }
                    }
                    // The logger reference is cleared only inside the enabled branch.
                    _AnalysisLog = null;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// The sender is a TELREVEXChangedFlagEventSender carrying the board, flag, value and
        /// status word bytes.
        /// </summary>
        private void _CommandsChild_FlagChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is TELREVEXChangedFlagEventSender)
                {
                    TELREVEXChangedFlagEventSender mySender = sender as TELREVEXChangedFlagEventSender;

                    // Every commands flag change is logged before the absorption filter check.
                    LogAnalysisData("Commands", mySender.ByteArray, mySender.Flag.ToString(), mySender.BoardIndex, mySender.Value);

                    E_TELREVEXCmdFlags myCmdFlag = (E_TELREVEXCmdFlags)mySender.Flag;
                    switch (myCmdFlag)
                    {
                        case E_TELREVEXCmdFlags.AutomaticSync:
                        case E_TELREVEXCmdFlags.ForceDispenseEnabled:
                        case E_TELREVEXCmdFlags.ResetAlarms:
                        case E_TELREVEXCmdFlags.StartGravimetricDispense:
                        case E_TELREVEXCmdFlags.StartVolumetricDispense:
                            // Dispense, reset and sync commands clear the board's
                            // current-absorption filter, so older samples do not blend into the
                            // new reading.
                            _Status.MiscellaneousStatus.CurrentAbsorption.CastedChilds[mySender.BoardIndex].CurrentAbsorptionFilter.ResetFilterValueList();
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// Logs only the converted absorption with its symbol, without a status word.
        /// </summary>
        private void _CurrentAbsorptionChild_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("CurrentConvertedAbsorptionWithSymbol") && sender != null && sender is TELREVEXGetCurrentAbsorptionResult)
                {
                    TELREVEXGetCurrentAbsorptionResult mySender = sender as TELREVEXGetCurrentAbsorptionResult;

                    LogAnalysisData("Absorption", null, e.PropertyName, mySender.BoardIndex, mySender.CurrentConvertedAbsorptionWithSymbol);
                }

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// Every alarm flag change is logged with its status word.
        /// </summary>
        private void _AlarmsChild_FlagChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is TELREVEXChangedFlagEventSender)
                {
                    TELREVEXChangedFlagEventSender mySender = sender as TELREVEXChangedFlagEventSender;

                    LogAnalysisData("Alarms", mySender.ByteArray, mySender.Flag.ToString(), mySender.BoardIndex, mySender.Value);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// Copies a board's filtered analog input value into its analog input settings when that
        /// board's IAnalogin entry is enabled; this handler exists only with the analysis log
        /// enabled, so the copy happens only then.
        /// </summary>
        private void _AnalogicInputValueChild_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("CurrentFilteredValue") && sender != null && sender is TELREVEXGetCurrentAnalogicInputValueResult)
                {
                    TELREVEXGetCurrentAnalogicInputValueResult mySender = sender as TELREVEXGetCurrentAnalogicInputValueResult;

                    // The board index must fall within the board settings.
                    if (CastedDispenserFeatures.BoardSettings.Count > mySender.BoardIndex)
                    {
                        // The first IAnalogin entry in the board's IO setup must exist. If it does
                        // not, ElementAt throws and the error is logged.
                        if (CastedDispenserFeatures.BoardSettings.ElementAt(mySender.BoardIndex).IOConfiguration.Where(item => item.DefaultMeaning == E_SAETIOFlags.IAnalogin).ElementAt(0).IsEnabled)
                        {
                            CastedDispenserFeatures.BoardSettings.ElementAt(mySender.BoardIndex).AnalogicInputSettings.FromBoardValue = mySender.CurrentFilteredValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// Logs the converted temperature string under the property name Temperature.
        /// </summary>
        private void AnalogicInputSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("ConvertedTemperatureValueStr") && sender != null && sender is TELREVEXAnalogicInputSettings)
                {
                    TELREVEXAnalogicInputSettings mySender = sender as TELREVEXAnalogicInputSettings;

                    LogAnalysisData("AnalogicInput", null, "Temperature", mySender.BoardParent.BoardIndex, mySender.ConvertedTemperatureValueStr);
                }

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// Only flags listed in the board's AnalysisLogRequiredInputFlags are logged.
        /// </summary>
        private void _PhysicalInputChild_FlagChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is TELREVEXChangedFlagEventSender)
                {
                    TELREVEXChangedFlagEventSender mySender = sender as TELREVEXChangedFlagEventSender;

                    Int32 myBoardIndex = mySender.BoardIndex;
                    E_TELREVEXPhysicalInputStatusFlags myTELREVEXFlag = (E_TELREVEXPhysicalInputStatusFlags)mySender.Flag;

                    if (CastedDispenserFeatures.BoardSettings.ElementAt(myBoardIndex).AnalysisLogRequiredInputFlags.Contains(myTELREVEXFlag))
                    {
                        LogAnalysisData("PhysicalInput", mySender.ByteArray, myTELREVEXFlag.ToString(), mySender.BoardIndex, mySender.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// Output flags fall into three groups: the internal ones listed first are never logged,
        /// agitation groups 1 and 2 always are with canister details, and the rest, group 3
        /// included, only when listed for the board.
        /// </summary>
        private void _PhysicalOutputChild_FlagChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is TELREVEXChangedFlagEventSender)
                {
                    TELREVEXChangedFlagEventSender mySender = sender as TELREVEXChangedFlagEventSender;

                    E_TELREVEXPhysicalOutputFlags myFlag = ((E_TELREVEXPhysicalOutputFlags)mySender.Flag);
                    switch (myFlag)
                    {
                        //a meno che non siano specificate tolgo tutti allarmi inutili, in quanto non presenti fisicamente (switchati  ad ogni dispensazione e ciclando)
                        case E_TELREVEXPhysicalOutputFlags.IIAlarm:
                        case E_TELREVEXPhysicalOutputFlags.OCircuitBoardActive:
                        case E_TELREVEXPhysicalOutputFlags.OAlarmsPage:
                        case E_TELREVEXPhysicalOutputFlags.OTimersPagVolumetricControlWordeNum:
                        case E_TELREVEXPhysicalOutputFlags.ODispensePage:
                        case E_TELREVEXPhysicalOutputFlags.OAdcChannel:
                            break;
                        case E_TELREVEXPhysicalOutputFlags.OAgitationGr1:
                        case E_TELREVEXPhysicalOutputFlags.OAgitationGr2:
                        case E_TELREVEXPhysicalOutputFlags.OAgitationGr3:
                            Boolean myMustLog = true;

                            //ignora OAgitationGr3
                            if (myFlag == E_TELREVEXPhysicalOutputFlags.OAgitationGr3)
                            {
                                myMustLog = CastedDispenserFeatures.BoardSettings.ElementAt(mySender.BoardIndex).AnalysisLogRequiredOutputFlags.Contains(E_TELREVEXPhysicalOutputFlags.OAgitationGr3);
                            }

                            if (myMustLog)
                            {
                                //get canister involved per approfondire solo su elementi agitati
                                LogAnalysisData("PhysicalOutput", mySender.ByteArray, myFlag.ToString(), mySender.BoardIndex, mySender.Value, GetAgitationDetails(myFlag));
                            }
                            break;
                        default:
                            if (CastedDispenserFeatures.BoardSettings.ElementAt(mySender.BoardIndex).AnalysisLogRequiredOutputFlags.Contains(myFlag))
                            {
                                LogAnalysisData("PhysicalOutput", mySender.ByteArray, myFlag.ToString(), mySender.BoardIndex, mySender.Value);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// Builds a bracketed list of the canisters whose agitation group matches the given group
        /// on any board, for example (Canister=3;CurrentLevel=1.25;); no match gives ().
        /// </summary>
        private String GetAgitationDetails(E_TELREVEXPhysicalOutputFlags pAgitationGr)
        {
            String myReturn = "(";
            try
            {
                List<int> myAgitationsGroups = new List<int>();
                // An output other than the three groups leaves 0, which selects groups 0, 3, 6 and
                // so on.
                int myAgGr = 0;

                switch (pAgitationGr)
                {
                    case E_TELREVEXPhysicalOutputFlags.OAgitationGr1:
                        myAgGr = 1;
                        break;
                    case E_TELREVEXPhysicalOutputFlags.OAgitationGr2:
                        myAgGr = 2;
                        break;
                    case E_TELREVEXPhysicalOutputFlags.OAgitationGr3:
                        myAgGr = 3;
                        break;
                }

                foreach (var myBoardSetting in CastedDispenserFeatures.BoardSettings)
                {
                    // Agitation groups are numbered three per board. Group 2 on board 1 is 1 * 3 +
                    // 2 = 5.
                    myAgitationsGroups.Add(myBoardSetting.BoardIndex * 3 + myAgGr);
                }

                foreach (var myCanister in Canisters)
                {
                    if (myCanister.Settings.HasAgitation && myAgitationsGroups.Contains(myCanister.Settings.AgitationGroup))
                    {
                        myReturn += "Canister=" + myCanister.Number + ";";
                        // Level rounded to three decimals.
                        myReturn += "CurrentLevel=" + Math.Round(myCanister.LocalData.CurrentLevel, 3) + ";";
                    }
                }
                myReturn = myReturn + ")";
            }
            catch (Exception ex)
            {
                // On an error the partly built text is returned, without the closing bracket.
                _Log.Error("Runtime error", ex);
            }

            return myReturn;
        }

        /// <summary>
        /// Same entry with no Details field.
        /// </summary>
        private void LogAnalysisData(String pElementName, Byte[] pStatusWord, String pPropertyName, Int32 pBoardIndex, Object pDetectedValue)
        {
            LogAnalysisData(pElementName, pStatusWord, pPropertyName, pBoardIndex, pDetectedValue, "");
        }
        /// <summary>
        /// Writes one analysis line; a status word adds its bits, and non-empty details add a
        /// Details field.
        /// </summary>
        private void LogAnalysisData(String pElementName, Byte[] pStatusWord, String pPropertyName, Int32 pBoardIndex, Object pDetectedValue, String pDetails)
        {
            try
            {
                // Worked case: a 2-byte status word becomes a 16-character string of 0 and 1.
                if (pStatusWord != null)
                {
                    String myFlagsReadable = "";
                    // Each byte is expanded into 8 characters of 0 and 1, in the order given by
                    // ByteBitFlagConversion, for the analysis log.
                    for (int j = 0; j < pStatusWord.Length * 8; j++)
                    {
                        myFlagsReadable += ByteBitFlagConversion.GetFlag(pStatusWord, j) ? "1" : "0";
                    }
                    if (pDetails != "")
                    {
                        _AnalysisLog.InfoFormat("Analysis: Element={0};StatusWord={1};Property={2};BoardIndex={3};DetectedValue={4};Details={5};", pElementName, myFlagsReadable.ToString(), pPropertyName, pBoardIndex, pDetectedValue, pDetails);
                    }
                    else
                    {

                        _AnalysisLog.InfoFormat("Analysis: Element={0};StatusWord={1};Property={2};BoardIndex={3};DetectedValue={4};", pElementName, myFlagsReadable.ToString(), pPropertyName, pBoardIndex, pDetectedValue);
                    }
                }
                else
                {
                    if (pDetails != "")
                    {
                        _AnalysisLog.InfoFormat("Analysis: Element={0};StatusWord=;Property={1};BoardIndex={2};DetectedValue={3};Details={4};", pElementName, pPropertyName, pBoardIndex, pDetectedValue, pDetails);
                    }
                    else
                    {
                        _AnalysisLog.InfoFormat("Analysis: Element={0};StatusWord=;Property={1};BoardIndex={2};DetectedValue={3};", pElementName, pPropertyName, pBoardIndex, pDetectedValue);
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Turns a data validation advice into an alarm: its text comes from a translated custom
        /// message, a custom message or the default for the action type, in that order, and its
        /// type from the action type.
        /// </summary>
        private void _AdvancedDataValidationManager_ShowAdvise(object sender, hAdvancedDataValidationAdviseEventArgs e)
        {
            try
            {
                // Worked case: events with IDs 3 then 7 in the range give 8.
                int myAlarmMaxID = 1;
                // The new ID comes after the last event in the range 1 to 100. It is not the
                // highest ID, and it can go past 100.
                var myLastAlarms = AlarmsManager?.AlarmEvents?.Where(item => item.ID >= 1 && item.ID <= 100);
                if (myLastAlarms != null && myLastAlarms.Count() > 0)
                {
                    myAlarmMaxID = myLastAlarms.Last().ID + 1;
                }

                String myMessage = "";

                String mySentToUser = e.NewValue != null ? e.NewValue.ToString() : "";
                String mySentToUserOld = e.PreviousValue != null ? e.PreviousValue.ToString() : "";
                String myMinimum = e.InvolvedThreshold.MinValue != null ? e.InvolvedThreshold.MinValue : "";
                String myMaximum = e.InvolvedThreshold.MaxValue != null ? e.InvolvedThreshold.MaxValue : "";

                // Custom messages can use {0} for the new value, {1} for the previous value, {2}
                // for the minimum and {3} for the maximum.
                object[] myParams = new object[] { mySentToUser, mySentToUserOld, myMinimum, myMaximum };

                // A translation code is used only if its text exists; otherwise a warning is
                // logged and the custom message is tried.
                if (!String.IsNullOrEmpty(e.InvolvedThreshold.CustomMessageTranslationCode))
                {
                    if (!String.IsNullOrEmpty(SharedString.GetString(e.InvolvedThreshold.CustomMessageTranslationCode)))
                    {
                        myMessage = String.Format(SharedString.GetString(e.InvolvedThreshold.CustomMessageTranslationCode), myParams);
                    }
                    else
                    {
                        _Log.Warn(String.Format("Custom translated message with code '{0}' doesn't exist", e.InvolvedThreshold.CustomMessageTranslationCode));
                    }
                }

                if (String.IsNullOrEmpty(myMessage) && !String.IsNullOrEmpty(e.InvolvedThreshold.CustomMessage))
                {
                    myMessage = String.Format(e.InvolvedThreshold.CustomMessage, myParams);
                }

                // Default texts: info uses property, class, old and new value; warn adds minimum
                // and maximum; error uses new value, property, minimum and maximum.
                if (String.IsNullOrEmpty(myMessage))
                {
                    switch (e.InvolvedThreshold.ActionType)
                    {
                        case E_AdvancedDataValidationThresholdRequiredActionType.ManageInfo:
                        default:
                            myMessage = String.Format(hSharedStringsPCL.Properties.Resources.AdvancedDataValidationDefaultInfoMessage,
                                    e.InvolvedItem.PropertyName,
                                    e.InvolvedItem.ContainerClassName,
                                    mySentToUserOld,
                                    mySentToUser);
                            break;
                        case E_AdvancedDataValidationThresholdRequiredActionType.ManageWarn:
                            myMessage = String.Format(hSharedStringsPCL.Properties.Resources.AdvancedDataValidationDefaultWarnMessage,
                                    e.InvolvedItem.PropertyName,
                                    e.InvolvedItem.ContainerClassName,
                                    mySentToUserOld,
                                    mySentToUser,
                                    myMinimum,
                                    myMaximum);
                            break;
                        case E_AdvancedDataValidationThresholdRequiredActionType.ManageError:
                            myMessage = String.Format(hSharedStringsPCL.Properties.Resources.AdvancedDataValidationDefaultErrorMessage,
                                    mySentToUser,
                                    e.InvolvedItem.PropertyName,
                                    myMinimum,
                                    myMaximum);
                            break;
                    }
                }

                // The alarm has no code and no flag source, so its IsOn is set only here.
                hAlarm myAlarm = new hAlarm()
                {
                    ID = myAlarmMaxID,
                    DisplayName = myMessage
                };

                switch (e.InvolvedThreshold.ActionType)
                {
                    case E_AdvancedDataValidationThresholdRequiredActionType.ManageInfo:
                    default:
                        myAlarm.Type = E_AlarmType.Information;
                        break;
                    case E_AdvancedDataValidationThresholdRequiredActionType.ManageWarn:
                        myAlarm.Type = E_AlarmType.Warning;
                        // Only warnings mark the advice as handled. Info and error advice still go
                        // back to the caller as not handled.
                        e.Handled = true;
                        break;
                    case E_AdvancedDataValidationThresholdRequiredActionType.ManageError:
                        myAlarm.Type = E_AlarmType.Error;
                        break;
                }

                AlarmsManager.BaseAlarms.Add(myAlarm);
                // IsOn is set after the alarm is added, so the manager sees the change of state.
                myAlarm.IsOn = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }


    }
}
