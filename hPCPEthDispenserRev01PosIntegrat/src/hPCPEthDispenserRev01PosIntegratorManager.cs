/*
 * Adapts a dispenser driver to the host's POS driver contract. Initialize builds the driver
 * through GetDriverInstance, subscribes to its events and loads the scale setup, and most later
 * members work through the shared _Drv field. OpenConnection shows the driver's connection page
 * and, when the dispenser reaches normal mode, starts a separate STA thread that owns the status
 * window kept in _StatusWin. DispenseFormula and the GETFORMULA text command turn a host formula
 * into a driver production, remember the formula in _LastRequiredFormula for label events, and
 * build a can-by-can report once the run ends. GetExternalCommandsOutputFile parses line-based
 * commands and answers in an INI-style block, while driver events become modal dialogs, label and
 * restart requests, or dispense-test files ending in a checksum line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Media;
using BelvaNo;
using velveVex;
using syriRo.Dispenser;
using syriRo.UserControls;
using syriRo.ViewModels;
using ZalbeTro;
using hDispenserInterfaces;
using hStorageManagementPCL;
using hWinStoreableStreamService;
using hTELREVEXConnectionHelper;
using hUnitConverter;
using hDefaultScalePCL;
using hCommunicationProtocol.TELREVEX;
using hSharedStringsPCL;
using System.ComponentModel.Design;
using SelbeBex.Statics;

namespace hPCPEthDispenserRev01PosIntegrator
{
    /// <summary>
    /// Adapter between the colour-mixing program's driver interfaces and the dispenser driver.
    /// Every public member catches its own exceptions; most log and return a default, while
    /// connection, dispensing and settings entry points log and rethrow.
    /// </summary>
    public class hPCPEthDispenserRev01PosIntegratorManager : CyleLia
                                                            ,IGenericDriverForPOS
    {
        #region Private fields

        /// <summary>
        /// Assigned first thing in Initialize, under the runtime type's name, before anything that
        /// can fail; the catch blocks throughout the class write through it.
        /// </summary>
        private ILog                            _Log = null;
        /// <summary>
        /// The concrete driver built in Initialize. Nearly every member reaches the dispenser
        /// through it. Dispose unhooks its events and sets it back to null, after which the Drv
        /// property returns null as well.
        /// </summary>
        private SAETPCPRev1Dispenser            _Drv = null;
        /// <summary>
        /// Backing field of POSSharedSettings. It is written only through that property, including
        /// inside Initialize and Dispose, so its LanguageChanged and SynchUnitsRequired
        /// subscriptions always follow the current instance.
        /// </summary>
        private IPOSSharedSettings              _POSSharedSettings = null;
        /// <summary>
        /// Source of the permission flags pushed to the driver. Initialize writes this field
        /// directly and subscribes by hand, while later assignments go through
        /// CurrentLoginAvailableOptions, which moves the PropertyChanged subscription from the old
        /// instance to the new one.
        /// </summary>
        private ILoginInfo                      _LoginInfo = null;
        /// <summary>
        /// The status window, created on its own STA thread by InitializeStatusWindow after a
        /// successful OpenConnection. It is null before that and after CloseConnection or Dispose;
        /// the connection-lost handler relies on it, and the status show and hide methods do
        /// nothing while it is null.
        /// </summary>
        private wContainerWindow                _StatusWin = null;
        /// <summary>
        /// Local copy returned by the AvailableColorants getter. It stays null until the setter
        /// receives a non-null collection.
        /// </summary>
        private List<IAvailableColorant>        _AvailableColorants = null;
        /// <summary>
        /// Lists the scale plugins found in the Scales folder. The same instance is handed to every
        /// scale selection view model, so the calibration, dispense and test scale dialogs all work
        /// from one plugin list.
        /// </summary>
        private SerialScalePluginSelector       _SerialScalePluginSelector = null;
        /// <summary>
        /// Scale configuration loaded from the Scales folder. Initialize edits it in memory when it
        /// turns a legacy index into a code or disables a scale that cannot be created, and the
        /// calibration configuration handler may copy the dispense scale into the empty calibration
        /// slot.
        /// </summary>
        private ScalesManager                   _ScalesManager = null;
        /// <summary>
        /// Last formula passed to DispenseFormula or to the silent GETFORMULA command. The label
        /// handler reads its components to list colorants the printed can never received. It is
        /// never cleared, so it keeps the previous formula until the next one replaces it.
        /// </summary>
        private IDispensingFormula              _LastRequiredFormula = null;
        /// <summary>
        /// Read by each external command when it runs. When true, commands go through the driver's
        /// SilentCommands object instead of opening windows, and PURGEAT, PURGEALLAT,
        /// GODISPENSEMODE, GOSTANDBYMODE, GETFORMULA, READYTODISPENSE and ABORT are accepted only
        /// then.
        /// </summary>
        private bool                            _IsSilent = false;
        /// <summary>
        /// Read only when the status window is built, both for the window arguments and to hide it
        /// from the taskbar, so changing it after OpenConnection does not affect a window that
        /// already exists.
        /// </summary>
        private bool                            _IsInvisible = false;
        /// <summary>
        /// Set to true only while a silent purge, purge-at or get-formula command is running. An
        /// ABORT command is accepted only while it is true.
        /// </summary>
        private bool                            _SilentAbortCommandEnabled = false;

        #endregion

        #region CyleLia properties

        /// <summary>
        /// The getter hands out the internal list itself, not a copy. Edits made through it change
        /// what the getter returns later but never reach the driver, which receives colorants only
        /// from the setter.
        /// </summary>
        public ICollection<IAvailableColorant> AvailableColorants 
        { 
            get 
            { 
                return _AvailableColorants; 
            } 
            set 
            {
                // Errors in this setter go to a message box and are not written to the log, unlike
                // most members of this class.
                try
                {
                    // Rebuilt from scratch on every set. A null value leaves both the local list
                    // and the driver's colorants unchanged.
                    ObservableCollection<IColorantInfo>     aNewColorants = new ObservableCollection<IColorantInfo>();
                    
                    if(value != null)
                    {
                        // The incoming collection is copied item by item into a new list, so later
                        // changes to the caller's collection are not seen here.
                        _AvailableColorants = new List<IAvailableColorant>();
                        foreach(IAvailableColorant tmpColorant in value)
                        {
                            _AvailableColorants.Add(tmpColorant);
                        }

                        // Builds one BaseColorantInfo per colorant in the same order, copying
                        // code, description, ID, specific weight and external codes before the
                        // display colour is filled in.
                        for(int i = 0; i < _AvailableColorants.Count; i++)
                        {
                            // aNewColorants[i] relies on the two lists growing in step, one item
                            // per loop pass. The "as IHasDisplayColor" cast assumes
                            // BaseColorantInfo implements that interface.
                            aNewColorants.Add(new BaseColorantInfo() { ColorantCode = _AvailableColorants[i].ColorantCode,
                                                                       ColorantDescription = _AvailableColorants[i].ColorantDescription,
                                                                       ColorantID = _AvailableColorants[i].ColorantID,
                                                                       ColorantSW = _AvailableColorants[i].ColorantSW,
                                                                       ExtCodes = _AvailableColorants[i].ExternalCode
                                                                     });
                      
                            // BitConverter on a little-endian machine puts the ARGB int into bytes
                            // in B, G, R, A order. So byte 2 is red, 1 is green and 0 is blue. For
                            // example 0xFF102030 gives R=0x10, G=0x20, B=0x30.
                            Byte[] colorantColorBytes = BitConverter.GetBytes(_AvailableColorants[i].ColorantColorARGB);
                            // Only a 4-byte value passes this check. The alpha byte at index 3 is
                            // never copied, so only red, green and blue reach the driver and
                            // transparency is dropped.
                            if(colorantColorBytes != null && colorantColorBytes.Length == 4)
                            {
                                (aNewColorants[i] as IHasDisplayColor).DisplayColor_R = colorantColorBytes[2];
                                (aNewColorants[i] as IHasDisplayColor).DisplayColor_G = colorantColorBytes[1];
                                (aNewColorants[i] as IHasDisplayColor).DisplayColor_B = colorantColorBytes[0];
                            }
                        }

                        // Assumes Initialize has already created _Drv. If it has not, the
                        // exception is shown in a message box instead of being thrown.
                        _Drv.AvailableColorants = aNewColorants;
                    }
                }
                catch (System.Exception ex)
                {
					// The full exception text is shown. If the failure came before the assignment
					// to _Drv, the driver keeps its earlier colorants while the local list may
					// already hold the new ones.
					MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				}
            } 
        }

        /// <summary>
        /// Maps each driver canister to a BelvaNo.Canister for the host: colorant code, ID and
        /// specific weight, current level in ml, capacity, minimum level, and the driver's warning
        /// level as AdviseLevel. The colorant description, available level and circuit list are not
        /// carried over; circuits are only checked so that gaps can be logged.
        /// </summary>
        public ICollection<BelvaNo.ICanister> Canisters 
        { 
            get 
            {
                // Returns a fresh snapshot built from the driver's canisters. Changes made to it
                // never reach the driver.
                List<BelvaNo.ICanister>       aReturnValue = new List<BelvaNo.ICanister>();
                
                try
                {
                    if(_Drv != null)
                    {
                        if(_Drv.Canisters != null)
                        {
                            // Canisters are read by index in driver order, so position i in the
                            // returned list matches driver canister i, and the log messages below
                            // number them from 1.
                            for(int i = 0; i < _Drv.Canisters.Count; i++)
                            {
                                aReturnValue.Add(new BelvaNo.Canister() { Association = new BelvaNo.CanisterAssociation() { ColorantCode = _Drv.Canisters[i].Association.ColorantCode,
                                                                                                            ColorantID = _Drv.Canisters[i].Association.ColorantID,
                                                                                                            SpecificWeight = _Drv.Canisters[i].Association.ColorantSW
                                                                                                          },
                                                               LocalData = new BelvaNo.CanisterLocalData() { CurrentLevelMl = _Drv.Canisters[i].LocalData.CurrentLevel
                                                                                                   },
                                                               Settings = new BelvaNo.CanisterSettings() { Capacity = _Drv.Canisters[i].Settings.Capacity,
                                                                AdviseLevel = _Drv.Canisters[i].Settings.WarningLevel,
                                                                MinimumLevel = _Drv.Canisters[i].Settings.MinimumLevel
                                                              }
                                                 });

                                // A missing or empty circuit list only produces a warning. The
                                // canister is still returned.
                                if(_Drv.Canisters[i].Settings.Circuits != null)
                                {
                                    if(_Drv.Canisters[i].Settings.Circuits.Count <= 0)
                                    {
                                        _Log.WarnFormat("No circuits associated for canisters {0}", i + 1);
                                    }
                                }
                                else
                                {
                                    _Log.WarnFormat("Driver circuits list of canister {0} = null", i + 1);
                                }
                            }
                        }
                        else
                        {
                            _Log.Warn("Canisters list = null");
                        }
                    }
                    else
                    {
                        _Log.Warn("Driver = null");
                    }
                }
                catch (System.Exception ex)
                {
					// On any failure the caller gets an empty list rather than a partial one.
					aReturnValue = new List<BelvaNo.ICanister>();
                    _Log.Error("Runtime error", ex);
                }

                return aReturnValue;
            } 
        }

        /// <summary>
        /// Setting the same instance again does nothing. The setter does not push a new instance's
        /// current permissions to the driver; they reach it only when that instance next raises
        /// PropertyChanged for LoginAvailableOptions.
        /// </summary>
        public ILoginInfo CurrentLoginAvailableOptions 
        { 
            get 
            {
                return _LoginInfo;
            } 
            set 
            {
                // The setter moves the PropertyChanged subscription from the old instance to the
                // new one, so a LoginInfo assigned here drives permissions.
                if(_LoginInfo != value)
                {
                    if(_LoginInfo != null)
                    {
                        _LoginInfo.PropertyChanged -= _LoginInfo_PropertyChanged;
                    }

                    _LoginInfo = value;

                    if(_LoginInfo != null)
                    {
                        _LoginInfo.PropertyChanged += _LoginInfo_PropertyChanged;
                    }
                }
            } 
        }

        /// <summary>
        /// As with the login setter, assigning a new instance only moves the subscriptions; its
        /// language and units are applied to the driver only when it raises LanguageChanged or
        /// SynchUnitsRequired.
        /// </summary>
        public IPOSSharedSettings POSSharedSettings
        {
            get
            {
                return _POSSharedSettings;
            }
            set
            {
                if (_POSSharedSettings != value)
                {
                    // Unsubscribes from the old settings before swapping them in, so a replaced
                    // instance no longer reaches this manager. Setting null, as Dispose does, only
                    // unsubscribes.
                    if (_POSSharedSettings != null)
                    {
                        _POSSharedSettings.LanguageChanged -= _POSSharedSettings_LanguageChanged;

                        _POSSharedSettings.SynchUnitsRequired -= _POSSharedSettings_SynchUnitsRequired;
                    }

                    _POSSharedSettings = value;

                    if (_POSSharedSettings != null)
                    {
                        _POSSharedSettings.LanguageChanged += _POSSharedSettings_LanguageChanged;

                        _POSSharedSettings.SynchUnitsRequired += _POSSharedSettings_SynchUnitsRequired;
                    }
                }
            }
        }

        /// <summary>
        /// A plain flag with no side effects. Each external command reads it when it runs, so
        /// switching it between commands changes which branch the next command takes.
        /// </summary>
        public bool IsSilent
        {
            get
            {
                return _IsSilent;
            }
            set
            {
	            _IsSilent = value;
            }
        }

        public bool IsInvisible
        {
          get
          {
            return _IsInvisible;
          }
          set
          {
            _IsInvisible = value;
          }
        }

        /// <summary>
        /// Direct access to the concrete driver for derived integrators or the host. It is null
        /// before Initialize and after Dispose.
        /// </summary>
        public SAETPCPRev1Dispenser             Drv { get { return _Drv; } }

        /// <summary>
        /// Reads the live driver mode on every access instead of caching it. Disconnected is also
        /// the answer when the driver is missing or reading it throws.
        /// </summary>
        public E_ConnectionState ConnectionState 
        { 
            get 
            {
                E_ConnectionState               aReturnValue = E_ConnectionState.Disconnected;

                try
                {
                    if(_Drv != null)
                    {
                        // Only normal, dispensing and fault count as connected or demo. Any other
                        // mode reports Disconnected.
                        switch (_Drv.DispenserMode)
                        {
                            case E_DispenserMode.normal:
                            case E_DispenserMode.dispensing:
                            case E_DispenserMode.fault:
                                // With null connection settings the state stays Disconnected even
                                // though the mode is one of the three active ones.
                                if(_Drv.ConnectionSettings != null)
                                {
                                    if (_Drv.ConnectionSettings.IsDemoMode)
                                    {
                                        aReturnValue = E_ConnectionState.Demo;
                                    }
                                    else
                                    {
                                        aReturnValue = E_ConnectionState.Connected;
                                    }
                                }
                                else
                                {
                                    _Log.Warn("Driver connection settings = null");
                                }
                                break;
                        }
                    }
                    else
                    {
                        _Log.Warn("Driver = null");
                    }
                }
                catch (System.Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }

                return aReturnValue;
            } 
        }

        /// <summary>
        /// Walks from the driver to its board command driver and then to the SP driver list,
        /// logging which link is missing. Any missing link or exception gives an empty string.
        /// </summary>
        public string FirmwareVersion 
        { 
            get 
            {
               string                           aReturnValue = "";
               
               try
               {
                   if(_Drv != null)
                   {
                       if(_Drv.BoardCmdDrv != null)
                       {
                           // The firmware version is taken from the first SP driver only. An empty
                           // list returns "" without a warning.
                           if(_Drv.BoardCmdDrv.SPDrv != null)
                           {
                               if(_Drv.BoardCmdDrv.SPDrv.Count > 0)
                               {
                                   if(_Drv.BoardCmdDrv.SPDrv[0].Version != null)
                                   {
                                       aReturnValue = _Drv.BoardCmdDrv.SPDrv[0].Version.SWVersion;
                                   }
                                   else
                                   {
                                       _Log.Warn("_Drv.BoardCmdDrv.SPDrv[0].Version = null");
                                   }
                               }
                           }
                           else
                           {
                               _Log.Warn("_Drv.BoardCmdDrv.SPDrv = null");
                           }
                       }
                       else
                       {
                           _Log.Warn("Board cmd driver = null");
                       }
                   }
                   else
                   {
                       _Log.Warn("Driver = null");
                   }
               }
               catch (System.Exception ex)
               {
                   aReturnValue = "";
                   _Log.Error("Runtime error", ex);
               }

                return aReturnValue;
            } 
        }

        public E_DriverUnitMode UnitMode 
        { 
            get 
            {
                // Fixed to millilitres. Because of this, the unit synchronisation below always
                // runs, since it never sees DrivenSystem.
                return E_DriverUnitMode.Millilitres;
            } 
        }

        /// <summary>
        /// A new list is built on each call, so a caller that changes it does not affect later
        /// calls.
        /// </summary>
        public virtual List<int> AssociatedDispenserIndexes
        {
            get
            {
                // Dispenser indexes the host program maps to this driver. Derived drivers can
                // override the list.
                return new List<int>() { 1, 2, 3, 4, 5, 6, 9, 11, 12, 13, 14, 16, 17, 18, 19, 25 };
            }
        }

        /// <summary>
        /// Virtual so a derived driver can report its own display name.
        /// </summary>
        public virtual string DriverName
        {
            get { return "PCP dispenser driver rev1 (Ethernet/USB)"; }
        }

        /// <summary>
        /// The driver manages its reports itself. In line with that, HasReportPage is false and
        /// ShowReport only throws NotSupportedException, which it catches and shows.
        /// </summary>
        public E_ReportManagementMode ReportManagement 
        { 
            get 
            {
                return E_ReportManagementMode.DriverSelfManaged;
            } 
        }

        public bool IsInternal { get { return false; } }

        /// <summary>
        /// The enum value is cast to short because the interface exposes the driver type as a
        /// number.
        /// </summary>
        public short POSDriverType { get { return (short)E_POSDriverType.DriverV2; } }

        /// <summary>
        /// Virtual so a derived driver can report a different index; the value is returned as it
        /// stands.
        /// </summary>
        public virtual int DevelopedDriverIndex { get { return 4; } }

        /// <summary>
        /// This class handles such commands in GetExternalCommandsOutputFile.
        /// </summary>
        public bool CanManageExternalCommands { get { return true; } }

        /// <summary>
        /// Each page flag here lines up with the matching Show method of this class:
        /// ShowAutodiagnosticPage and ShowReport only throw and show an error, and both their flags
        /// are false, while every page flagged true has a Show method that opens it.
        /// </summary>
        public bool HasAutoDiagnosticPage { get { return false; } }

        /// <summary>
        /// The file this flag refers to is located by GetExportationIssFileFullPath.
        /// </summary>
        public bool HasExportationISS { get { return true; } }

        /// <summary>
        /// Virtual, so a derived driver can turn the maintenance page off.
        /// </summary>
        public virtual bool HasMaintenancePage { get { return true; } }

        public bool HasManualCommandsPage { get { return true; } }

        public bool HasReportPage { get { return false; } }

        public bool HasDispenserSettingsPage { get { return true; } }

        public bool HasTestPage { get { return true; } }

        public bool HasStatusPage { get { return true; } }

        public bool HasSeparatedCalibrationPage { get { return true; } }

        #endregion

        #region CyleLia events

        /// <summary>
        /// Raised only from this class's handler for the driver's own label event.
        /// </summary>
        public event PrintLabelRequiredEventHandler         PrintLabelRequired;
        /// <summary>
        /// Any exception thrown by a subscriber is logged here and does not travel back into the
        /// driver that raised the original event.
        /// </summary>
        private void OnPrintLabelRequired(PrintLabelRequiredEventArgs pArgs)
        {
            try
            {
                // Copying the delegate to a local is not done. The null check and the call assume
                // no one unsubscribes between them.
                if(PrintLabelRequired != null)
                {
                    PrintLabelRequired(this, pArgs);
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        public event EventHandler                           RestartApplicationNeeded;
        /// <summary>
        /// Has no catch of its own; both callers, the restart and forced-close handlers, wrap it
        /// and log any exception.
        /// </summary>
        private void OnRestartApplicationNeeded()
        {
            if (RestartApplicationNeeded != null)
            {
                RestartApplicationNeeded(this, EventArgs.Empty);
            }
        }

        #endregion

        #region _TELREVEXDrv events
        /// <summary>
        /// Forwards the driver's restart request unchanged as RestartApplicationNeeded.
        /// </summary>
        private void _TELREVEXDrv_RestartApplicationRequired(object sender, System.EventArgs e)
        {
            try
            {
               OnRestartApplicationNeeded();
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        
        /// <summary>
        /// Opens the calibration scale dialog modally. The default copy below changes
        /// _ScalesManager before the dialog opens, so when the calibration slot was empty the
        /// dialog already shows the dispense scale.
        /// </summary>
        private void _TELREVEXDrv_CalibrationScaleConfigurationRequired(object sender, System.EventArgs e)
        {
            try
            {
                // Reuses the dispense scale for calibration only when the dispense scale is fully
                // set and the calibration scale is completely unset. This way an explicit
                // calibration choice is never overwritten.
                if(!string.IsNullOrEmpty(_ScalesManager.DispensesScaleCode) && 
                   !string.IsNullOrEmpty(_ScalesManager.DispensesScalePortName) && 
                   string.IsNullOrEmpty(_ScalesManager.CalibrationScaleCode) &&
                   string.IsNullOrEmpty(_ScalesManager.CalibrationScalePortName))
                {
                    _ScalesManager.CalibrationScaleCode = _ScalesManager.DispensesScaleCode;
                    _ScalesManager.CalibrationScalePortName = _ScalesManager.DispensesScalePortName;
                }

                // The view model receives the current synchronization context, so this handler
                // must run on the UI thread for callbacks to reach it.
                TELREVEXScaleSelectionVM                myVm = new TELREVEXScaleSelectionVM(_Drv, _SerialScalePluginSelector, _ScalesManager, E_ScalePurpose.Calibration, System.Threading.SynchronizationContext.Current);
                // ShowMainWindow blocks until the user closes the scale dialog, so the driver's
                // event call returns only then.
                ShowMainWindow(new ScaleSelectionUC(myVm));
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Unlike the calibration handler, no defaults are copied here; the dialog starts from
        /// whatever dispense scale is configured.
        /// </summary>
        private void _TELREVEXDrv_DispenseScaleConfigurationRequired(object sender, System.EventArgs e)
        {
            try
            {
                TELREVEXScaleSelectionVM                myVm = new TELREVEXScaleSelectionVM(_Drv, _SerialScalePluginSelector, _ScalesManager, E_ScalePurpose.Dispenses, System.Threading.SynchronizationContext.Current);
                ShowMainWindow(new ScaleSelectionUC(myVm));
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Passes true so the status window hides again by itself. Nothing is shown while the
        /// status window has not been created yet.
        /// </summary>
        private void _TELREVEXDrv_ShowStatusRequired(object sender, EventArgs e)
        {
            try
            {
                ShowDispenserStatus(true);
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// The driver supplies the production to run. The window is modal, so the driver's event
        /// call waits until the user closes it.
        /// </summary>
        private void _TELREVEXDrv_ShowDispenseWinFromCalibrationTest(object sender, DispenseTestFromCalibrationEventArgs pArgs)
        {
            try
            {
                UserControl                         uc = _Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Production, pArgs.Production);
                ShowMainWindow(uc);
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Unlike the other driver event handlers, this one rethrows, so failures propagate
                // back into the driver that raised the event.
                throw;
            }
        }

        /// <summary>
        /// Builds the host's label arguments from the can the driver has just finished and raises
        /// PrintLabelRequired. When the event carries no can, the host is still notified, with
        /// LastDispensedCan left unset.
        /// </summary>
        void _TELREVEXDrv_PrintLabelRequired(object sender, PrintLabelEventArgs e)
        {
            try
            {
                PrintLabelRequiredEventArgs         myArgs = new PrintLabelRequiredEventArgs();

                if (e.DispensedCan != null) 
                {
                    // A can counts as successful only for status succeed. Every other status,
                    // partialOut included, gives Result false.
                    myArgs.LastDispensedCan = new DispensedCan() { CanNumber = e.DispensedCan.Info.CurrentCan,
                                                                   Result = e.DispensedCan.Status == E_DispensingCanStatus.succeed };

                    // One entry per item the driver put into the can, in can order, with the real
                    // required and dispensed amounts; DispensedByWeight is true only for items
                    // dispensed by weight.
                    List<IDispensedFormulaComponent>            DispensedComponents = new List<IDispensedFormulaComponent>();

                    for (int i = 0; i < e.DispensedCan.Count; i++)
                    {
                        DispensedComponents.Add ( new DispensedFormulaComponent() { ColorantCode = e.DispensedCan[i].ComponentInfo.ColorantCode,
                                                                                    ColorantID = e.DispensedCan[i].ComponentInfo.ColorantID,
                                                                                    DispensedByWeight = (e.DispensedCan[i].DispensingType == E_DispensingType.Weight), 
                                                                                    RequiredMl = e.DispensedCan[i].Amount.RequiredAmount.Ml,
                                                                                    RequiredG = e.DispensedCan[i].Amount.RequiredAmount.G,
                                                                                    DispensedMl = e.DispensedCan[i].Amount.DispensedAmount.Ml,
                                                                                    DispensedG = e.DispensedCan[i].Amount.DispensedAmount.G
                                                                                  } );
                    }

                    // Adds required components that have no item in the dispensed can, with zero
                    // dispensed amounts, so the label lists the whole formula. It assumes
                    // DispenseFormula or GETFORMULA has already set _LastRequiredFormula. Matching
                    // is by colorant code and is case-sensitive here.
                    for(int i = 0; i < _LastRequiredFormula.Components.Count; i ++)
                    {
                        IRequiredFormulaComponent   myComp = _LastRequiredFormula.Components.ElementAt(i);

                        // Worked example: a formula with A, B and C and a can holding items for A
                        // and C gives a label list of A and C with real amounts, followed by B
                        // with its required amounts and zero dispensed.
                        if(e.DispensedCan.Count(item => item.ComponentInfo.ColorantCode.Equals(myComp.ColorantCode)) <= 0)
                        {
                            DispensedComponents.Add ( new DispensedFormulaComponent() { ColorantCode = myComp.ColorantCode,
                                                                                    ColorantID = myComp.ColorantID,
                                                                                    DispensedByWeight = false, 
                                                                                    RequiredG = myComp.RequiredG,
                                                                                    DispensedG = 0,
                                                                                    RequiredMl = myComp.RequiredMl,
                                                                                    DispensedMl = 0
                                                                                  } );
                        }
                    }

                    myArgs.LastDispensedCan.Colorants = DispensedComponents;
                }

                // Raised in every case, including when the event had no can.
                OnPrintLabelRequired(myArgs);
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region Maintenance management
        /// <summary>
        /// Subscribed by ShowMainWindow only while a maintenance window is open. It opens the
        /// canisters page as a nested modal window on top of the maintenance dialog.
        /// </summary>
        private void _Maintenance_ShowCanisters(object sender, EventArgs e)
        {
            try
            {
                ShowMainWindow(_Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Canisters));              
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Same as the canisters handler, for the manual commands page.
        /// </summary>
        private void _Maintenance_ShowManualCommands(object sender, EventArgs e)
        {
            try
            {
                ShowMainWindow(_Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.ManualCommands));
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion


        #region Connection lost management
        /// <summary>
        /// Treated like an explicit restart request: the host is asked to restart the application.
        /// </summary>
        private void _TELREVEXDrv_ConnectionForcedlyClosed(object sender, System.EventArgs e)
        {
            try
            {
                _Log.Info("Connection forcedly closed from TELREVEX drv -> restart application");
                OnRestartApplicationNeeded();
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// If _StatusWin is null, the access throws before any dialog opens; the error is logged
        /// and pArgs.TryToRestore keeps the value the driver gave it.
        /// </summary>
        private void _TELREVEXDrv_ConnectionLostDetected(object sender, ConnectionLostDetectedEventArgs pArgs)
        {
            try
            {
                // The dialog is opened on the status window's dispatcher thread, and Invoke blocks
                // until it closes. TryToRestore is therefore set before the driver reads it. This
                // needs _StatusWin to exist, which happens only after a successful OpenConnection.
                _StatusWin.Dispatcher.Invoke(new Action(() =>
                {
                    // Created inside the invoked delegate, so SynchronizationContext.Current here
                    // is the status thread's context, not the caller's.
                    TELREVEXManageConnectionLostVM  myVm = new TELREVEXManageConnectionLostVM(System.Threading.SynchronizationContext.Current);
                    ManageConnectionLostUC      uc = new ManageConnectionLostUC(myVm);
                    ShowMainWindow(uc);

                    // Any result other than TryToRestore, including simply closing the dialog,
                    // sets false.
                    pArgs.TryToRestore = myVm.Result == E_TELREVEXManageConnectionLostVMResult.TryToRestore;
                }));
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region Dispenses test management
        /// <summary>
        /// The path is the Results subfolder of the DispensesTest folder that the driver reports
        /// for its project test section.
        /// </summary>
        private void _TELREVEXDrv_OpenDispensesTestFolderRequired(object sender, EventArgs e)
        {
            try
            {
                // The final "true" argument is passed through as the driver's own flag. Explorer
                // opens the folder only when it already exists; nothing is created here.
                string                              aResultsPath = Path.Combine(_Drv.GetPathForSection(E_StorableItemSection.TestSubFolder, E_StorableItemSectionOwner.Project, true, "DispensesTest"), "Results");

                if (Directory.Exists(aResultsPath))
                {
                    System.Diagnostics.Process.Start(aResultsPath);
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Same flow as the dispense scale handler, but the dialog is opened for the DispensesTest
        /// purpose.
        /// </summary>
        private void _TELREVEXDrv_DispenseTestScaleConfigurationRequired(object sender, EventArgs e)
        {
            try
            {
                TELREVEXScaleSelectionVM                myVm = new TELREVEXScaleSelectionVM(_Drv, _SerialScalePluginSelector, _ScalesManager, E_ScalePurpose.DispensesTest, System.Threading.SynchronizationContext.Current);
                ShowMainWindow(new ScaleSelectionUC(myVm));
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Writes one canister's test results to a text file, an Excel-oriented file, or both,
        /// depending on which paths the event carries. The layout is a header with date, time,
        /// canister, colorant and global factors; one summary row per test group; then a grid with
        /// the required amounts and every valid dispense of each group side by side. Each file ends
        /// with its own checksum line.
        /// </summary>
        private void _TELREVEXDrv_SaveDispensesTestResultsOnFileRequired(object sender, SaveCanisterDispensesTestOnFilesEventArgs pArgs)
        {
            try
            {
                // All rows are collected here with "___" placeholders first, so the text and Excel
                // files are built from the same content.
                List<string>                        myLines = new List<string>();

                // "___" marks a column break while the lines are built. Each output format later
                // replaces it with its own delimiter, so field text must not contain "___".
                string                              aSeparator = "___";
                // Every value is rounded to the decimal places of the test scale, or the dispense
                // scale if there is none. The default is 2.
                int                                 aDigits = GetCurrentTestScaleDigits();
 
                myLines.Add(string.Format("Date{0}{1}{2}", aSeparator, DateTime.Now.ToShortDateString(), aSeparator));
                // "hh" is a 12-hour clock with no AM/PM marker, so 09:15 and 21:15 are written the
                // same way.
                myLines.Add(string.Format("Time{0}{1}{2}", aSeparator, pArgs.CanisterTestResults.StartingDT.ToString("hh:mm:ss"), aSeparator));
                // Header rows are label, value and a trailing separator, so in the text file each
                // of them ends with a tab.
                myLines.Add(string.Format("Canister{0}{1}{2}", aSeparator, pArgs.CanisterTestResults.CanisterName, aSeparator));
                myLines.Add(string.Format("Colorant{0}{1}{2}", aSeparator, pArgs.InvolvedCanister.Association.ColorantCode, aSeparator));

                string                              aUsedGlobalFactors = "";
                int                                 aInvolvedCircuitsCount = 0;
                // A null circuit list throws here, and the outer catch then skips both files with
                // only a log entry.
                for(int i = 0; i < pArgs.InvolvedCanister.Settings.Circuits.Count; i ++)
                {
                    TELREVEXCircuit                     myCircuit = pArgs.InvolvedCanister.Settings.Circuits[i] as TELREVEXCircuit;

                    // A circuit's factor is listed only if at least one dispense of this canister
                    // used it. Circuits that are not TELREVEXCircuit, or have no calibration, are
                    // skipped.
                    if(pArgs.CanisterTestResults.Any(item => item.Any(item2 => item2.DispensingCanItem != null && item2.DispensingCanItem.Any(item3 => item3.Circuit.Equals(myCircuit)))))
                    {
                        if(myCircuit != null && myCircuit.CastedCalibration != null)
                        {
                            aInvolvedCircuitsCount ++;
                            // Each involved circuit adds its display name, "=", its global
                            // threshold factor and a separator.
                            aUsedGlobalFactors += string.Format("{0}={1}{2}", myCircuit.Settings.DisplayName, myCircuit.CastedCalibration.VolumetricThresholds.GlobalThreshold.Factor, aSeparator);
                        }
                    }
                }

                // Only the label changes with the count: "Global factor" for exactly one circuit,
                // "Global factors" otherwise, including zero.
                if(aInvolvedCircuitsCount == 1)
                {
                    aUsedGlobalFactors = aUsedGlobalFactors.Insert(0, string.Format("Global factor{0}", aSeparator));
                }
                else
                {
                    aUsedGlobalFactors = aUsedGlobalFactors.Insert(0, string.Format("Global factors{0}", aSeparator));
                }
                // For example, two circuits give "Global factors___C1=1.02___C2=0.98___" before
                // substitution, which becomes one tab-separated row in the text file.
                myLines.Add(aUsedGlobalFactors);
                myLines.Add("");
                // Nine header columns that line up with the nine values of GetGroupFormattedLine:
                // label, required ml, valid count, standard deviation in ml and in percent,
                // average, minimum, maximum and circuits.
                myLines.Add(string.Format("Summary{0}ml{1}Count{2}Standard deviation ml{3}Standard deviation %{4}Average{5}Min{6}Max{7}Involved circuits{8}", aSeparator, aSeparator, aSeparator, aSeparator, aSeparator, aSeparator, aSeparator, aSeparator, aSeparator));

                for(int i = 0; i < pArgs.CanisterTestResults.Count; i ++)
                {
                    // Groups are labelled from 1 as Test1, Test2 and so on. A group whose line
                    // cannot be built, such as one with no valid dispense, leaves an empty row.
                    myLines.Add(GetGroupFormattedLine(pArgs.CanisterTestResults[i], i, aSeparator, aDigits));
                }

                myLines.Add("");

                // One header block per test group. Each block has the same five columns as the
                // per-dispense cells written below (ml, g, tolerance, deviation and a trailing
                // separator).
                string                              aTestLine = "";
                for (int i = 0; i < pArgs.CanisterTestResults.Count; i++)
                {
                    // Each block starts with a separator, so the grid's first column stays empty
                    // above the row labels. With two groups the line reads "___ml___g___In
                    // tolerance___Dev %______ml___g___In tolerance___Dev %___".
                    aTestLine += string.Format("{0}ml{1}g{2}In tolerance{3}Dev %{4}", aSeparator, aSeparator, aSeparator, aSeparator, aSeparator);
                }
                myLines.Add(aTestLine);

                //max dispenses number
                {
                    // Row 0 holds the required ml and g of each group. Rows 1..N hold the Nth
                    // valid dispense of every group side by side, where N is the largest valid
                    // count of any group. Max throws on an empty result list, and the outer catch
                    // then aborts the whole export.
                    int                             aMaxDispensesNumber = pArgs.CanisterTestResults.Max(item => item.Count(item2 => item2.Type == E_DispenseTestResultType.Valid));
                    // Example: groups with 3 and 1 valid dispenses give rows Test, 1, 2 and 3, and
                    // the second group's cells are blank in rows 2 and 3.
                    for (int i = 0; i <= aMaxDispensesNumber; i++)
                    {
                        if (i == 0)
                        {
                            aTestLine = string.Format("Test");
                        }
                        else
                        {
                            aTestLine = string.Format("{0}", i);
                        }
                        aTestLine += aSeparator;

                        for (int j = 0; j < pArgs.CanisterTestResults.Count; j++)
                        {
                            DispenseTestResultGroup  myGroup = pArgs.CanisterTestResults[j];
                            // Where is lazy, so every Any, First, Count and ElementAt call below
                            // walks the group again.
                            IEnumerable<DispenseTestResultItem>     myDispensesCollection = myGroup.Where(item => item.Type == E_DispenseTestResultType.Valid);

                            if (i == 0)
                            {
                                // First() reads only valid items, so the check uses the valid
                                // collection. A group with no valid dispenses writes 0.
                                if (myDispensesCollection.Any())
                                {
                                    // Row 0 takes the required amounts from the first valid
                                    // dispense, so every dispense of a group is taken to share
                                    // them.
                                    aTestLine += string.Format("{0}", GetRoundedDouble(myDispensesCollection.First().DispensingCanItem.Amount.RequiredAmount.Ml, aDigits));
                                }
                                else
                                {
                                    aTestLine += string.Format("{0}", 0);
                                }
                                aTestLine += aSeparator;

                                if (myDispensesCollection.Any())
                                {
                                    aTestLine += string.Format("{0}", GetRoundedDouble(myDispensesCollection.First().DispensingCanItem.Amount.RequiredAmount.G, aDigits));
                                }
                                else
                                {
                                    aTestLine += string.Format("{0}", 0);
                                }
                                aTestLine += aSeparator;

                                // Three separators fill the tolerance, deviation and trailing
                                // columns of this group's five-column block in the required-amount
                                // row.
                                aTestLine += aSeparator;
                                aTestLine += aSeparator;
                                aTestLine += aSeparator;
                            }
                            else
                            {
                                // Adds a separator before every group after the first: the empty
                                // fifth column of the group before, so data cells stand under their
                                // header blocks.
                                if (j > 0)
                                {
                                    aTestLine += aSeparator;
                                }

                                // Groups with fewer valid dispenses than the row number get empty
                                // cells, so the columns stay aligned.
                                if(myDispensesCollection.Count() >= i)
                                {
                                    // Rows are numbered from 1, so row i shows the valid dispense
                                    // at index i - 1.
                                    DispenseTestResultItem  item = myDispensesCollection.ElementAt(i - 1);
                                    aTestLine += GetDispenseFormattedLine(item, aSeparator, aDigits);
                                }
                                else
                                {
                                    aTestLine += GetDispenseFormattedLine(null, aSeparator, aDigits);
                                }
                            }
                        }

                        myLines.Add(aTestLine);
                    }
                }

                myLines.Add("");

                //export
                string  aTotalFileStr = "",
                        aLine = "";
                
                // StreamWriter replaces any existing file at this path. A path that cannot be
                // opened throws, and the outer catch then skips the Excel file as well.
                if(string.IsNullOrEmpty(pArgs.TxtFilePath) == false)
                {
                    // The text file uses tabs. The checksum covers the concatenation of every line
                    // after substitution, without line breaks, and is written as the last line
                    // with no trailing newline. Any change to line content or order changes the
                    // checksum.
                    using(StreamWriter aWriter = new StreamWriter(pArgs.TxtFilePath))
                    {
                        foreach(string curLine in myLines)
                        {
                            //for txt
                            aLine = curLine.Replace(aSeparator, "\t");
                            aTotalFileStr += aLine; //without separators
                        
                            aWriter.WriteLine(aLine);
                        }

                        //checksum
                        string  aCheckSumStr = GetCheckSumStr(aTotalFileStr);
                        aWriter.Write(aCheckSumStr);
                    }
                }

                //Excel compatible file
                aTotalFileStr = "";
                // The accumulated text is reset so that this checksum covers only the Excel lines
                // after their own substitution, which differ from the text lines.
                if (!string.IsNullOrEmpty(pArgs.ExcelFilePath))
                {
                    using (StreamWriter aWriter = new StreamWriter(pArgs.ExcelFilePath))
                    {
                        foreach (string curLine in myLines)
                        {
                            // The caller picks the mode for each export through
                            // ExcelOnCsvStandard.
                            if (pArgs.ExcelOnCsvStandard)
                            {
                                // Locale mode turns both ',' and '.' into the local decimal
                                // separator and uses the local list separator between columns.
                                // Commas inside text fields become decimal marks too.
                                aLine = curLine.Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(aSeparator, CultureInfo.CurrentCulture.TextInfo.ListSeparator);
                            }
                            else
                            {
                                // Invariant mode makes '.' the decimal mark and ',' the column
                                // separator. Replace order matters: commas in the data are changed
                                // before the separators become commas.
                                aLine = curLine.Replace(",", ".").Replace(aSeparator, ","); 
                            }
                            aTotalFileStr += aLine; //without separators
                            
                            aWriter.WriteLine(aLine);
                        }

                        //checksum
                        {
                            string  aCheckSumStr = GetCheckSumStr(aTotalFileStr);
                            // Written last and without a newline, as in the text file.
                            aWriter.Write(aCheckSumStr);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Writes the tests of every canister into one table: a date and time header, a
        /// twelve-column heading and one row per valid dispense. Unlike the per-canister export
        /// there are no global factors, summary rows or grid. The text and Excel output rules below
        /// match that handler line for line.
        /// </summary>
        private void _TELREVEXDrv_SaveAllDispensesTestResultsOnFileRequired(object sender, SaveAllCanistersDispensesTestOnFilesEventArgs pArgs)
        {
            try
            {
                List<string>                        myLines = new List<string>();

                string                              aSeparator = "___";
                
                int                                 aDigits = GetCurrentTestScaleDigits();

                myLines.Add(string.Format("Date{0}{1}{2}", aSeparator, DateTime.Now.ToShortDateString(), aSeparator));
                myLines.Add(string.Format("Time{0}{1}{2}", aSeparator, pArgs.TestResults.StartingDT.ToString("hh:mm:ss"), aSeparator));
                myLines.Add("");

                // Twelve header columns matching the twelve values built by
                // GetAdvDispenseFormattedLine.
                myLines.Add(string.Format("Canister{0}Colorant code{1}Dispense number{2}Required ml{3}Dispensed ml{4}Required g{5}Dispensed g{6}In tolerance{7}Deviation %{8}Start time{9}End time{10}Circuits{11}", aSeparator, aSeparator, aSeparator, aSeparator, aSeparator, aSeparator, aSeparator, aSeparator, aSeparator, aSeparator, aSeparator, aSeparator));

                // One row per valid dispense across every canister, every group and every
                // dispense. Invalid dispenses are left out of the file.
                for(int i = 0; i < pArgs.TestResults.Count; i ++)
                {
                    // TestResults[i] is one canister's results, [i][j] one of its test groups and
                    // [i][j][z] one dispense of that group.
                    for(int j = 0; j < pArgs.TestResults[i].Count; j ++)
                    {
                        for(int z = 0; z < pArgs.TestResults[i][j].Count; z ++)
                        {
                           if(pArgs.TestResults[i][j][z].Type == E_DispenseTestResultType.Valid)
                           {
                               myLines.Add(GetAdvDispenseFormattedLine(pArgs.TestResults[i][j][z], aSeparator, aDigits));
                           }
                        }
                    }
                }

                myLines.Add("");

                //export
                string  aTotalFileStr = "",
                        aLine = "";
                if (String.IsNullOrEmpty(pArgs.TxtFilePath) == false)
                {
                    using (StreamWriter aWriter = new StreamWriter(pArgs.TxtFilePath))
                    {
                        foreach (string curLine in myLines)
                        {
                            //for txt
                            aLine = curLine.Replace(aSeparator, "\t");
                            aTotalFileStr += aLine; //without separators

                            aWriter.WriteLine(aLine);
                        }

                        //checksum
                        string  aCheckSumStr = GetCheckSumStr(aTotalFileStr);
                        aWriter.Write(aCheckSumStr);
                    }
                }

                //Excel compatible file
                aTotalFileStr = "";
                if (!string.IsNullOrEmpty(pArgs.ExcelFilePath))
                {
                    using (StreamWriter aWriter = new StreamWriter(pArgs.ExcelFilePath))
                    {
                        foreach (string curLine in myLines)
                        {
                            if (pArgs.ExcelOnCsvStandard)
                            {
                                aLine = curLine.Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator).Replace(aSeparator, CultureInfo.CurrentCulture.TextInfo.ListSeparator);
                            }
                            else
                            {
                                aLine = curLine.Replace(",", ".").Replace(aSeparator, ",");
                            }
                            aTotalFileStr += aLine; //without separators

                            aWriter.WriteLine(aLine);
                        }

                        //checksum
                        {
                            string  aCheckSumStr = GetCheckSumStr(aTotalFileStr);
                            aWriter.Write(aCheckSumStr);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion
        #region _POSSharedSettings events

        /// <summary>
        /// Applies the host's language to the shared strings and relabels the driver's day, drop
        /// and step units with the new resource text.
        /// </summary>
        private void _POSSharedSettings_LanguageChanged(object sender, System.EventArgs e)
        {
            try
            {
                // LanguageID is a culture name such as "en-US". An unknown name makes the
                // CultureInfo constructor throw; the error is logged and the unit symbols keep
                // their old text.
                string aNewCultureStr = _POSSharedSettings.LanguageID;
                if (!string.IsNullOrEmpty(aNewCultureStr))
                {
                    // Resource strings are resolved through this culture, so the unit symbols
                    // below pick up the new language. An empty LanguageID, which Initialize sets,
                    // leaves the culture unchanged.
                    hSharedStringsPCL.SharedString.CurrentCulture = new System.Globalization.CultureInfo(aNewCultureStr);

                    // The hard casts assume each base unit has that concrete type. A different
                    // type throws NullReferenceException, which is only logged.
                    if (_Drv?.BaseUnits != null)
                    {
                        (_Drv.BaseUnits.DaysUnit as SingleBlockUnit).Symbol = hSharedStringsPCL.Properties.Resources.DaysShort;
                        (_Drv.BaseUnits.DaysHoursUnit as FractionUnit).IntegerSymbol = hSharedStringsPCL.Properties.Resources.DaysShort;

                        (_Drv.BaseUnits.IntDropsUnit as SingleBlockUnit).Symbol = hSharedStringsPCL.Properties.Resources.Drops.ToLower();
                        (_Drv.BaseUnits.DoubleDropsUnit as SingleBlockUnit).Symbol = hSharedStringsPCL.Properties.Resources.Drops.ToLower();
                        (_Drv.BaseUnits.StepsUnit as SingleBlockUnit).Symbol = hSharedStringsPCL.Properties.Resources.Steps.ToLower();
                    }
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Copies the host's five unit choices into the driver: BaseUnit to BasesUnit,
        /// CanisterLevelUnit to CurrentLevelUnit, CanistersCapacityUnit to CapacityUnit,
        /// ColorantsUnit to ComponentsUnit and FillUnit to FillUpUnit. A null driver throws on the
        /// first assignment, which is only logged.
        /// </summary>
        private void _POSSharedSettings_SynchUnitsRequired(object sender, System.EventArgs e)
        {
            try
            {
                E_DriverUnitMode aUnitMode = this.UnitMode;
                if (aUnitMode != E_DriverUnitMode.DrivenSystem)
                {
                    // Each unit is copied only when it is a FractionUnit or a SingleBlockUnit. Any
                    // other type, or null, leaves the driver's current unit in place.
                    if(_POSSharedSettings.BaseUnit is FractionUnit)
                    {
                        _Drv.CustomizablesUnits.BasesUnit = (_POSSharedSettings.BaseUnit as FractionUnit);
                    }
                    else if (_POSSharedSettings.BaseUnit is SingleBlockUnit)
                    {
                        _Drv.CustomizablesUnits.BasesUnit = (_POSSharedSettings.BaseUnit as SingleBlockUnit);
                    }

                    if (_POSSharedSettings.CanisterLevelUnit is FractionUnit)
                    {
                        _Drv.CustomizablesUnits.CurrentLevelUnit = (_POSSharedSettings.CanisterLevelUnit as FractionUnit);
                    }
                    else if (_POSSharedSettings.CanisterLevelUnit is SingleBlockUnit)
                    {
                        _Drv.CustomizablesUnits.CurrentLevelUnit = (_POSSharedSettings.CanisterLevelUnit as SingleBlockUnit);
                    }

                    if (_POSSharedSettings.CanistersCapacityUnit is FractionUnit)
                    {
                        _Drv.CustomizablesUnits.CapacityUnit = (_POSSharedSettings.CanistersCapacityUnit as FractionUnit);
                    }
                    else if (_POSSharedSettings.CanistersCapacityUnit is SingleBlockUnit)
                    {
                        _Drv.CustomizablesUnits.CapacityUnit = (_POSSharedSettings.CanistersCapacityUnit as SingleBlockUnit);
                    }

                    if (_POSSharedSettings.ColorantsUnit is FractionUnit)
                    {
                        _Drv.CustomizablesUnits.ComponentsUnit = (_POSSharedSettings.ColorantsUnit as FractionUnit);
                    }
                    else if (_POSSharedSettings.ColorantsUnit is SingleBlockUnit)
                    {
                        _Drv.CustomizablesUnits.ComponentsUnit = (_POSSharedSettings.ColorantsUnit as SingleBlockUnit);
                    }

                    if (_POSSharedSettings.FillUnit is FractionUnit)
                    {
                        _Drv.CustomizablesUnits.FillUpUnit = (_POSSharedSettings.FillUnit as FractionUnit);
                    }
                    else if (_POSSharedSettings.FillUnit is SingleBlockUnit)
                    {
                        _Drv.CustomizablesUnits.FillUpUnit = (_POSSharedSettings.FillUnit as SingleBlockUnit);
                    }
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        /// <summary>
        /// Mirrors the host's permission flags onto the driver's operation switches whenever the
        /// whole array is replaced.
        /// </summary>
        private void _LoginInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A PropertyChanged raised with a null name throws at the Equals call; the exception
            // is only logged.
            try
            {
                // Only a change to the whole permission array is acted on. Changing single
                // elements in place raises no event and is ignored.
                if(e.PropertyName.Equals("LoginAvailableOptions"))
                {
                    if(_Drv != null)
                    {
                        if(_Drv.UserAvailableOperationsManagement != null)
                        {
                            if(_LoginInfo != null)
                            {
                                if(_LoginInfo.LoginAvailableOptions != null)
                                {
                                    // The array is indexed by permission enum value. Initialize
                                    // sizes it from the enum's value count, which assumes the
                                    // values are 0..n-1.
                                    _Drv.UserAvailableOperationsManagement.CanisterAvailableOperations.SetAssociationCommand = _LoginInfo.LoginAvailableOptions[(int)E_LoginPermissions.canistersSetAssociation];
                                    // The assignments run in order, so if the array is shorter
                                    // than an index used here, the exception stops the rest:
                                    // earlier switches are updated and later ones keep their old
                                    // values.
                                    _Drv.UserAvailableOperationsManagement.ManualCommandsAvailableOperations.ShowFullRangeSpeed = _LoginInfo.LoginAvailableOptions[(int)E_LoginPermissions.showFullRangeSpeed];
                                    _Drv.UserAvailableOperationsManagement.DispensingAvailableOperations.AllowIgnorePurgeAlarm = _LoginInfo.LoginAvailableOptions[(int)E_LoginPermissions.allowIgnorePurgeAlarm];
                                    _Drv.UserAvailableOperationsManagement.CanisterAvailableOperations.ShowFullEmptyButtonsInRefillWin = _LoginInfo.LoginAvailableOptions[(int)E_LoginPermissions.showCompleteEmptyButtonsInRefillWin];
                                    // Capacity editing is gated by the
                                    // showPackAvailabilityOnCansDelete permission and
                                    // warning-level editing by
                                    // activeAllStepsOfCanisterManipulation. The names do not
                                    // match, and other code assigns the same permissions by these
                                    // indexes.
                                    _Drv.UserAvailableOperationsManagement.CanisterAvailableOperations.AllowCanisterCapacityEdit = _LoginInfo.LoginAvailableOptions[(int)E_LoginPermissions.showPackAvailabilityOnCansDelete];
                                    _Drv.UserAvailableOperationsManagement.CanisterAvailableOperations.AllowWarnAndAdviseLevelEdit = _LoginInfo.LoginAvailableOptions[(int)E_LoginPermissions.activeAllStepsOfCanisterManipulation];
                                    _Drv.UserAvailableOperationsManagement.CircuitAvailableOperations.ChangePurgeSettings = _LoginInfo.LoginAvailableOptions[(int)E_LoginPermissions.showPurgeModeSettings];
                                    _Drv.UserAvailableOperationsManagement.CanistersAvailableOperations.ShowAdvancedSettings = _LoginInfo.LoginAvailableOptions[(int)E_LoginPermissions.showCanistersAdvancedSettings];

                                    // For an XFDispenser, level setting stays disabled whatever
                                    // permissions are granted.
                                    if(_Drv is XFDispenser)
                                    {
                                        _Drv.UserAvailableOperationsManagement.CanistersAvailableOperations.CanistersSetLevel = false;
                                        _Drv.UserAvailableOperationsManagement.CanisterAvailableOperations.ChangeLevelDirectly = false;
                                    }
                                    else
                                    {
                                        _Drv.UserAvailableOperationsManagement.CanistersAvailableOperations.CanistersSetLevel = _LoginInfo.LoginAvailableOptions[(int)E_LoginPermissions.setLevel];
                                        _Drv.UserAvailableOperationsManagement.CanisterAvailableOperations.ChangeLevelDirectly = _LoginInfo.LoginAvailableOptions[(int)E_LoginPermissions.setLevel];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Builds the driver, wires its events, loads the scale configuration and creates default
        /// settings and login objects. Returns true only when the scales file and the scale plugins
        /// both load. On false, POSSharedSettings and _LoginInfo stay null.
        /// </summary>
        public bool Initialize()
        {
            // Steps run in a fixed order: logger, platform stream manager, driver and its events,
            // scale plugins and configuration, each scale, and finally the default settings and
            // login objects.
            bool                                aReturnValue = false;

            try
            {
                // Named after the runtime type, so a derived integrator logs under its own class
                // name.
                _Log = LogManager.GetLogger(this.GetType().Name);
                
				// Must run before the driver is created, because the driver's storage depends on
				// the platform stream manager set here.
				hStorageManagementPCL.Common.SetSpecificPlatformStreamManager(new hWinStreamManager());

                // The hard cast fails if an override of GetDriverInstance returns a type other
                // than SAETPCPRev1Dispenser.
                _Drv = (SAETPCPRev1Dispenser)GetDriverInstance(GetDataPath(), new TELREVEXConnectionHelper_Win());

                // Each of these twelve subscriptions is removed again in Dispose. If Initialize
                // fails after this point, they stay in place until Dispose runs.
                _Drv.RestartApplicationRequired += _TELREVEXDrv_RestartApplicationRequired;

                _Drv.CalibrationScaleConfigurationRequired += _TELREVEXDrv_CalibrationScaleConfigurationRequired;
                _Drv.DispenseScaleConfigurationRequired += _TELREVEXDrv_DispenseScaleConfigurationRequired;
                _Drv.PrintLabelRequired += _TELREVEXDrv_PrintLabelRequired;
                _Drv.ShowStatusRequired += _TELREVEXDrv_ShowStatusRequired;

                _Drv.ShowDispenseWinFromCalibrationTest += _TELREVEXDrv_ShowDispenseWinFromCalibrationTest;

                _Drv.ConnectionLostDetected += _TELREVEXDrv_ConnectionLostDetected;
                _Drv.ConnectionForcedlyClosed += _TELREVEXDrv_ConnectionForcedlyClosed;

                _Drv.SaveDispensesTestResultsOnFileRequired += _TELREVEXDrv_SaveDispensesTestResultsOnFileRequired;
                _Drv.DispenseTestScaleConfigurationRequired += _TELREVEXDrv_DispenseTestScaleConfigurationRequired;
                _Drv.OpenDispensesTestFolderRequired += _TELREVEXDrv_OpenDispensesTestFolderRequired;
                _Drv.SaveAllDispensesTestResultsOnFileRequired += _TELREVEXDrv_SaveAllDispensesTestResultsOnFileRequired;

                _SerialScalePluginSelector = new SerialScalePluginSelector();
                // The same folder serves as both the plugin search path and the scales manager
                // file location.
                string  aFileName = _Drv.GetPathForSection(E_StorableItemSection.Device, E_StorableItemSectionOwner.Project, true, "Scales");
                _SerialScalePluginSelector.PluginPath = aFileName;

                _ScalesManager = new ScalesManager(aFileName);

                // When loading fails, Initialize returns false, but the driver already exists and
                // its events are already wired.
                if(_ScalesManager.Load())
                {
                    // A null plugin list also makes Initialize return false.
                    List<AvailableScalePlugin>         aAvailableScales = _SerialScalePluginSelector.GetAvailableScales();
                    if(aAvailableScales != null)
                    {
                        // Shared by both blocks. If the calibration code is empty and its index is
                        // -1, myScale keeps the dispense scale found above, and that scale is then
                        // used for calibration too.
                        VSerialScale                   myScale = null;

                        //dispenses
                        if(_ScalesManager.DispensesScaleEnabled)
                        {
                            // A disabled dispense scale skips this block and leaves myScale null
                            // for the calibration block below.
                            if(string.IsNullOrEmpty(_ScalesManager.DispensesScaleCode))
                            {
                                //Code empty -> search by index
                                //old V1 compatibility
                                if (_ScalesManager.DispensesScaleIndex != -1)
                                {
                                    // Legacy configuration stores an index instead of a code; -1
                                    // means no scale was chosen.
                                    myScale = GetScaleCodeFromPreviousDriverVersion(aAvailableScales, _ScalesManager.DispensesScaleIndex);
                                    // The code found is written back into the in-memory
                                    // configuration, so later lookups go by code.
                                    if(myScale != null)
                                    {
                                        //update scale source
                                        _ScalesManager.DispensesScaleCode = myScale.ScaleCode;
                                    }
                                }
                            }
                            else
                            {
                                //Code valid -> search by code
                                try
                                {
                                    // Codes are matched exactly, case included. An exception here
                                    // is logged locally, so one bad plugin entry does not end
                                    // Initialize.
                                    myScale = aAvailableScales.FirstOrDefault(item => item.Scale?.ScaleCode != null && item.Scale.ScaleCode.Equals(_ScalesManager.DispensesScaleCode))?.Scale as VSerialScale;
                                }
                                catch(System.Exception ex)
                                {
                                    _Log.Error("Runtime error", ex);
                                }
                            }


                            //scale base on code str
                            if (myScale != null)
                            {
                                // Default parameters are passed as null so that the scale's own
                                // defaults apply.
                                VSerialScale          aNewScaleInstance = Utilities.GetNewScaleInstance(myScale, _ScalesManager.DispenseScaleParameters.AreAllDefaultData ? null : _ScalesManager.DispenseScaleParameters, _ScalesManager.DispensesScalePortName);
                                // The driver's scale is assigned even when creation returned null,
                                // clearing any previous scale.
                                _Drv.DispenseScaleDrv = (hDefaultScalePCL.IDefaultScale)aNewScaleInstance;
                                // The IDefaultScale cast just above passes null through; a created
                                // scale that does not implement that interface throws and makes
                                // Initialize return false.
                                if(aNewScaleInstance == null)
                                {
                                    _Log.Warn("Unable to create a new instance of desired scale for dispense purpose");
                                    // When no scale can be created, dispensing by weight is
                                    // disabled both in the configuration and in the driver's
                                    // features.
                                    _ScalesManager.DispensesScaleEnabled = false;
                                    _Drv.CastedDispenserFeatures.HasScale = false;
                                }
                            }
                            else
                            {
                                // Reached when neither the code nor the legacy index matched a
                                // plugin.
                                _Log.WarnFormat("Unable to create a new instance of desired scale for dispense purpose");
                                _ScalesManager.DispensesScaleEnabled = false;
                                _Drv.CastedDispenserFeatures.HasScale = false;
                            }
                        }

                        //calibration
                        if(_ScalesManager.CalibrationScaleEnabled)
                        {
                            if(string.IsNullOrEmpty(_ScalesManager.CalibrationScaleCode))
                            {
                                //Code empty -> search by index
                                //old V1 compatibility
                                if (_ScalesManager.CalibrationScaleIndex != -1)
                                {
                                    myScale = GetScaleCodeFromPreviousDriverVersion(aAvailableScales, _ScalesManager.CalibrationScaleIndex);
                                    if (myScale != null)
                                    {
                                        //update scale source
                                        _ScalesManager.CalibrationScaleCode = myScale.ScaleCode;
                                    }
                                }
                            }
                            else
                            {
                                //Code valid -> search by code
                                try
                                {
                                    myScale = aAvailableScales.FirstOrDefault(item => item.Scale?.ScaleCode != null && item.Scale.ScaleCode.Equals(_ScalesManager.CalibrationScaleCode))?.Scale as VSerialScale;
                                }
                                catch (System.Exception ex)
                                {
                                    _Log.Error("Runtime error", ex);
                                }
                            }


                            if (myScale != null)
                            {
                                VSerialScale       aNewScaleInstance = Utilities.GetNewScaleInstance(myScale, _ScalesManager.CalibrationScaleParameters.AreAllDefaultData ? null : _ScalesManager.CalibrationScaleParameters, _ScalesManager.CalibrationScalePortName);
                                _Drv.CalibrationScaleDrv = (hDefaultScalePCL.IDefaultScale)aNewScaleInstance;
                                if(aNewScaleInstance == null)
                                {
                                    _Log.Warn("Unable to create a new instance of desired scale for calibration purpose");
                                    // A calibration scale failure only disables the calibration
                                    // scale; HasScale in the driver features is left as it was.
                                    _ScalesManager.CalibrationScaleEnabled = false;
                                }
                            }
                            else
                            {
                                _Log.Warn("Unable to create a new instance of desired scale for calibration purpose");
                                _ScalesManager.CalibrationScaleEnabled = false;
                            }
                        }

                        //init shared setting structure whit default value
                        POSSharedSettings = new POSSharedSettings();
                        POSSharedSettings.LanguageID = "";

                        // The field is assigned directly, so an instance set earlier through
                        // CurrentLoginAvailableOptions is replaced without being unsubscribed.
                        _LoginInfo = new LoginInfo();
                        // One flag per permission, all false by default, so nothing privileged is
                        // allowed until the host sets the array.
                        int aPermissionsCount = Enum.GetValues(typeof(E_LoginPermissions)).Length;
                        // For example, an enum with 12 values gives a 12-element array with every
                        // flag false.
                        _LoginInfo.LoginAvailableOptions = new bool[aPermissionsCount];

                        // Subscribed by hand because the property setter is bypassed above.
                        _LoginInfo.PropertyChanged += _LoginInfo_PropertyChanged;

                        _Log.Debug("New instance");
                        // True is returned only here, after both scales have been handled and the
                        // default objects created.
                        aReturnValue = true;
                    }
                    else
                    {
                        _Log.Warn("Unable to load scales from plugin");
                    }
                }
                else
                {
                    _Log.Warn("Unable to load scales manager file");
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
                aReturnValue = false;
            }

            return aReturnValue;
        }

        /// <summary>
        /// Derived integrators can supply a compatible dispenser and data folder.
        /// </summary>
        protected virtual hVirtualDispenser GetDriverInstance(string pDataPath, TELREVEXConnectionHelper_Win pConnectionHelper)
        {
            // Default driver, built with the data folder and the Windows connection helper that
            // Initialize passes in.
            return new SAETPCPRev1Dispenser(pDataPath, pConnectionHelper);
        }

		/// <summary>
		/// Data folder of this driver: Driver\PCPEthDispenserRev01 below the folder from
		/// GalraTo.HERODataPath. Virtual, so derived drivers can use another folder.
		/// </summary>
		protected virtual string GetDataPath()
        {
            return Path.Combine(Path.Combine(GalraTo.HERODataPath, "Driver"), "PCPEthDispenserRev01");
        }

		/// <summary>
		/// Not virtual. It gives MAIN\Plugins\PCPEthDispenserRev01 below the folder from
		/// GalraTo.HEROBinPath, and GetExportationIssFileFullPath builds on it.
		/// </summary>
		protected string GetPluginsPath()
        {
            return Path.Combine(Path.Combine(Path.Combine(GalraTo.HEROBinPath, "MAIN"), "Plugins"), "PCPEthDispenserRev01");
        }
        #region CyleLia Methods

        /// <summary>
        /// Shows the driver's connection page modally and reports whether the dispenser ended up in
        /// normal mode; on true it also starts the status window thread. A missing driver or
        /// settings gives false with a warning, and exceptions are logged and rethrown.
        /// </summary>
        public bool OpenConnection(bool pForcedDemoMode)
        {
            try
            {
                bool                                aReturnValue = false;

                if(_Drv != null)
                {
                    if(_Drv.ConnectionSettings != null)
                    {
                        if (_Drv.ConnectionSettings.BoardSettings != null)
                        {
                            // A false argument never turns demo mode off; it only leaves the
                            // stored setting alone.
                            if(pForcedDemoMode)
                            {
                                //ask to driver mode!
                                if(!_Drv.ConnectionSettings.IsDemoMode)
                                {
                                    // Writing IsDemoMode changes the driver's connection settings;
                                    // it is only ever set to true here. Whether this persists
                                    // depends on the driver.
                                    _Drv.ConnectionSettings.IsDemoMode = true;
                                }
                            }

                            //open base management windows until driver is opened or skipped from user
                            ShowMainWindow(_Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Connection));

                            //get driver mode
                            aReturnValue = _Drv.DispenserMode == E_DispenserMode.normal;
              
                            // Only normal mode counts: a dispenser already in dispensing or fault
                            // mode gives false and no status window, even though ConnectionState
                            // reports it as connected. Each successful call starts a new status
                            // thread and window, and the new window replaces _StatusWin.
                            if(aReturnValue)
                            {
                                try
		                        {
                                    // The status window runs its own modal loop on a separate STA
                                    // thread, because WPF windows need STA and ShowDialog would
                                    // otherwise block the caller. _StatusWin is assigned on that
                                    // thread, so it can still be null just after this returns.
                                    Thread aStatusWindowThread = new Thread(InitializeStatusWindow);
                                    // The apartment state has to be set before Start, since a
                                    // running thread cannot change it.
                                    aStatusWindowThread.SetApartmentState(ApartmentState.STA);
                                    aStatusWindowThread.Start();
		                        }
		                        catch (System.Exception ex)
		                        {
                                    _Log.Error("Runtime error", ex);
		                        }
                            }
                        }
                        else
                        {
                            _Log.Warn("Board settings = null");
                        }
                    }
                    else
                    {
                        _Log.Warn("Driver connection settings = null");
                    }
                }
                else
                {
                    _Log.Warn("Driver = null");
                }

                return aReturnValue;
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Closes the driver connection, then the status window. It returns true unless an
        /// exception escapes the outer block, which is logged and rethrown.
        /// </summary>
        public bool CloseConnection()
        {
            try
            {
                bool                                aReturnValue = true;

                if(_Drv != null)
                {
                    _Drv.CloseConnection();
                }

                try
		        {
		            if (_StatusWin != null)
		            {
		                // Called on the caller's thread, although the window was created on the
		                // status thread. A failure is logged by the inner catch, _StatusWin then
		                // stays set, and the method still returns true.
		                _StatusWin.ForceToClose();
		                // The returned task is not awaited, so this causes no wait.
		                Task.Delay(1000);
		                _StatusWin = null;
		            }
		        }
		        catch (System.Exception ex)
		        {
                    _Log.Error("Runtime error", ex);
		        }

                return aReturnValue;

            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Virtual. The result is ExportationFile\PCPEthDispenserRev01.iss below the plugins
        /// folder; on an exception the empty string is returned.
        /// </summary>
        public virtual string GetExportationIssFileFullPath()
        {
            string                                  aReturnValue = "";

            try
            {
                aReturnValue = Path.Combine(Path.Combine(this.GetPluginsPath(), "ExportationFile"), "PCPEthDispenserRev01.iss");
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return aReturnValue;
        }
        /// <summary>
        /// Shows the production dialog modally and builds the report from the can statuses
        /// afterwards. The formula is kept for label printing.
        /// </summary>
        public IDispensingReport DispenseFormula(IDispensingFormula pDispensingFormula)
        {
            // Returned unchanged when the driver is null.
            IDispensingReport                       aReturnValue = new DispensingReport();

            try
            {
                if(_Drv != null)
                {
                    // Stored before the production window opens, so label events raised during
                    // dispensing merge against this formula.
                    _LastRequiredFormula = pDispensingFormula;
                    
                    hDispensingProduction           aProduction = GetProductionFromStarterFormula(pDispensingFormula);

                    // A null formula gets through the conversion above as an empty production but
                    // throws at the switch below, which is logged and rethrown.
                    E_PrintLabelMode                aPrintMode = E_PrintLabelMode.none;
                    // Any mode not listed leaves printing at none.
                    switch(pDispensingFormula.LabelPrintMode)
                    {
                        case E_LabelPrintMode.Automatic:
                            aPrintMode = E_PrintLabelMode.automatic;
                            break;

                        case E_LabelPrintMode.OnDone:
                            aPrintMode = E_PrintLabelMode.onDone;
                            break;

                        case E_LabelPrintMode.OnOnlySucceed:
                            aPrintMode = E_PrintLabelMode.onOnlySucceed;
                            break;

                        case E_LabelPrintMode.OnOnlyFailed:
                            aPrintMode = E_PrintLabelMode.onOnlyFailed;
                            break;

                        case E_LabelPrintMode.None:
                            break;
                    }

                    // The production window is modal, so GetReport runs only after it closes and
                    // reads the final status of every can.
                    ShowMainWindow(_Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Production, aProduction, false, aPrintMode));
                    aReturnValue = GetReport(aProduction, pDispensingFormula);
                }
                else
                {
                    _Log.Warn("Driver = null");
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }

            return aReturnValue;
        }

        /// <summary>
        /// Overload without a formula; in silent mode GETFORMULA then works on a null formula and
        /// reports wrongData.
        /// </summary>
        public string GetExternalCommandsOutputFile(string pInputFile)
        {
            IDispensingReport                       aDispReport = null;
            return GetExternalCommandsOutputFile(pInputFile, null, ref aDispReport);
        }
      
        /// <summary>
        /// Overload that discards the report built by GETFORMULA.
        /// </summary>
        public string GetExternalCommandsOutputFile(string pInputFile, IDispensingFormula pFormula)
        {
            IDispensingReport                       aDispReport = null;
            return GetExternalCommandsOutputFile(pInputFile, pFormula, ref aDispReport);
        }

        /// <summary>
        /// Runs one text command and answers in an INI-like block. Example: input "PURGE\r\n3"
        /// gives "[GENERAL]", "INPUT=PURGE", "RESULT=" with the enum's number, an empty
        /// "DESCRIPTION=" and "CANS=0", joined by CRLF. pReport is written only by GETFORMULA, and
        /// an exception outside the per-command catches is logged and rethrown.
        /// </summary>
        public string GetExternalCommandsOutputFile(string pInputFile, IDispensingFormula pFormula, ref IDispensingReport pReport)
        {
            try
            {
                string                              aReturnValue = "[GENERAL]\r\n";

                E_SilentCommandResult               aResultEnum = E_SilentCommandResult.commandFormatNotValid;
                string                              aDescription = "";
                // Becomes 1 only when GETFORMULA dispenses its can successfully.
                int                                 aCansNumber = 0;
                string                              aCanistersPartialResult = "";

                // Line 0 is the command name and later lines are its arguments. Empty lines are
                // dropped, so arguments cannot be empty. An input with no lines returns
                // commandFormatNotValid.
                string[]                            aLines = pInputFile.Split(new string[]{"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
                // Lines are split on CRLF only, so text with bare LF line ends is read as one line
                // and its command name will not match any case.
                if(aLines.Count() > 0)
                {
                    aReturnValue += "INPUT=" + aLines[0] + "\r\n";

                    // Matching is exact and case-sensitive; an unknown name falls through and
                    // reports commandFormatNotValid.
                    switch(aLines[0])
                    {
                        // These commands are accepted but do nothing, so they report
                        // commandFormatNotValid.
                        case "MAIN":
                            break;
                        case "QUIT":
                        case "RESET":
                        case "VERSION":
                        case "CANISTERS":
                        case "MANUAL":
                            break;

                        // Reports every canister's association and levels in a [CANISTERS] section
                        // appended after the general block.
                        case "SETTINGS":
                            try
                            {
                                // The canister count comes first, followed by one block of keys
                                // per canister.
                                aCanistersPartialResult = string.Format("NUMBER={0}\r\n", _Drv.Canisters.Count());
                                for (int i = 0; i < _Drv.Canisters.Count; i++)
                                {
                                    hDispenserInterfaces.ICanister aCan = _Drv.Canisters[i];
                                    // Canister keys are 1-based and zero-padded to two digits, for
                                    // example canister 3 becomes "03_CODE".
                                    string aStrNumberIndex = (i + 1).ToString().PadLeft(2, '0');
                                    aCanistersPartialResult += string.Format("{0}_CODE={1}\r\n", aStrNumberIndex, aCan.Association.ColorantCode);
                                    aCanistersPartialResult += string.Format("{0}_DESCRIPTION={1}\r\n", aStrNumberIndex, aCan.Association.ColorantDescription);
                                    // F0 rounds to whole units in the current culture, for example
                                    // a capacity of 1250.6 is written as 1251.
                                    aCanistersPartialResult += string.Format("{0}_SIZE={1:F0}\r\n", aStrNumberIndex, aCan.Settings.Capacity);
                                    aCanistersPartialResult += string.Format("{0}_LEVEL={1:F0}\r\n", aStrNumberIndex, aCan.LocalData.CurrentLevel);
                                    aCanistersPartialResult += string.Format("{0}_WARNING={1:F0}\r\n", aStrNumberIndex, aCan.Settings.WarningLevel);
                                    aCanistersPartialResult += string.Format("{0}_MINIMUM={1:F0}\r\n", aStrNumberIndex, aCan.Settings.MinimumLevel);
                                    // AVAILABLE is the driver's available level, written the same
                                    // way.
                                    aCanistersPartialResult += string.Format("{0}_AVAILABLE={1:F0}\r\n", aStrNumberIndex, aCan.LocalData.AvailableLevel);
                                    // TOPURGE is 1 if any of the canister's TELREVEX circuits needs a
                                    // purge. The cast of the circuit-specific settings assumes the
                                    // TELREVEX type.
                                    aCanistersPartialResult += string.Format("{0}_TOPURGE={1}\r\n", aStrNumberIndex, (aCan.Settings.Circuits.Any(myItem => myItem is TELREVEXCircuit && ((myItem as TELREVEXCircuit).Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.IsPurgeNeeded()) ? "1" : "0"));
                                }
                                aResultEnum = E_SilentCommandResult.commandExecuted;
                            }
                            catch (System.Exception ex)
                            {
                                _Log.Error("Runtime error", ex);
                                aResultEnum = E_SilentCommandResult.internalError;
                            }
                            break;

                        case "PURGE":
                            try
                            {
                                // A missing or non-numeric canister line throws and is reported as
                                // internalError.
                                int aCanNumber = int.Parse(aLines[1]);
                                if (IsSilent == false)
                                {
                                    // In interactive mode a false result, including an invalid or
                                    // unassociated canister, is reported as outOfTolerance.
                                    if (PurgeOne(aCanNumber))
                                    {
                                        aResultEnum = E_SilentCommandResult.commandExecuted;
                                    }
                                    else
                                    {
                                        aResultEnum = E_SilentCommandResult.outOfTolerance;
                                    }
                                }
                                else
                                {
                                    // ABORT is accepted only while this flag is set. The driver
                                    // call blocks, so an ABORT has to arrive on another thread. An
                                    // exception skips the reset and leaves the flag set.
                                    _SilentAbortCommandEnabled = true;
                                    aResultEnum = _Drv.SilentCommands.Purge(aCanNumber);
                                    _SilentAbortCommandEnabled = false;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                _Log.Error("Runtime error", ex);
                                aResultEnum = E_SilentCommandResult.internalError;
                            }
                            break;

						case "PURGEAT":
							try
							{
                                if (IsSilent)
                                {
                                    int aCanNumber = int.Parse(aLines[1]);
                                    // Unparsable volumes become 0, because the helper logs the
                                    // error and does not throw.
                                    double aMl = ParseDoubleManagingDecimalSeparator(aLines[2]);
                                    int aCycles = int.Parse(aLines[3]);

                                    _SilentAbortCommandEnabled = true;
                                    aResultEnum = _Drv.SilentCommands.PurgeAt(aCanNumber, aMl, aCycles);
                                    _SilentAbortCommandEnabled = false;
                                }
                                else
                                {
                                    aResultEnum = E_SilentCommandResult.commandFormatNotValid;
                                }
                            }
							catch (System.Exception ex)
							{
                                _Log.Error("Runtime error", ex);
								aResultEnum = E_SilentCommandResult.internalError;
							}
                            break;

                        case "PURGEALL":
                            try
                            {
                                bool aUseNormalMode = true;
                                // In silent mode zero or one purge can is handled directly. Two or
                                // more cans fall back to the interactive purge window even though
                                // silent mode is on.
                                if(IsSilent)
                                {
                                    // Collects purge cans for every circuit. A Circuits object
                                    // that is not TELREVEXCircuits makes the cast give null and
                                    // the call throw, which reports internalError.
                                    IEnumerable<TELREVEXPurgeDispensingCan> myPurgeDispensingCans = ((_Drv.Circuits as TELREVEXCircuits).GetPurgeDispensingCans(false));
                                    if (myPurgeDispensingCans != null)
                                    {
                                        if(myPurgeDispensingCans.Count() == 0)
                                        {
                                            // Nothing to purge counts as executed without any
                                            // window or driver command.
                                            aUseNormalMode = false;
                                            aResultEnum = E_SilentCommandResult.commandExecuted;
                                        }
                                        else if(myPurgeDispensingCans.Count() == 1)
                                        {
                                            aUseNormalMode = false;

                                            _SilentAbortCommandEnabled = true;
                                            // The single purge can is sent through the silent
                                            // GetFormula call, in the same way as a formula can.
                                            aResultEnum = _Drv.SilentCommands.GetFormula(myPurgeDispensingCans.First());
                                            _SilentAbortCommandEnabled = false;
                                        }
                                    }
                                }

                                if(aUseNormalMode)
                                {
                                    // A purge window opens here. False means the driver is missing
                                    // or some purge can ended in a status outside the accepted
                                    // ones.
                                    if (PurgeAll(false))
                                    {
                                        aResultEnum = E_SilentCommandResult.commandExecuted;
                                    }
                                    else
                                    {
                                        aResultEnum = E_SilentCommandResult.outOfTolerance;
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                _Log.Error("Runtime error", ex);
                                aResultEnum = E_SilentCommandResult.internalError;
                            }
                            break;

                        case "PURGEIFALARM":
                            try
                            {
                                bool aUseNormalMode = true;
                                if(IsSilent)
                                {
                                    // Same as PURGEALL except that only circuits in purge alarm
                                    // are collected.
                                    IEnumerable<TELREVEXPurgeDispensingCan> myPurgeDispensingCans = ((_Drv.Circuits as TELREVEXCircuits).GetPurgeDispensingCans(true));
                                    if (myPurgeDispensingCans != null)
                                    {
                                        if(myPurgeDispensingCans.Count() == 0)
                                        {
                                            aUseNormalMode = false;
                                            aResultEnum = E_SilentCommandResult.commandExecuted;
                                        }
                                        else if(myPurgeDispensingCans.Count() == 1)
                                        {
                                            aUseNormalMode = false;

                                            _SilentAbortCommandEnabled = true;
                                            aResultEnum = _Drv.SilentCommands.GetFormula(myPurgeDispensingCans.First());
                                            _SilentAbortCommandEnabled = false;
                                        }
                                    }
                                }

                                if(aUseNormalMode)
                                {
                                    if (PurgeAll(true))
                                    {
                                        aResultEnum = E_SilentCommandResult.commandExecuted;
                                    }
                                    else
                                    {
                                        aResultEnum = E_SilentCommandResult.outOfTolerance;
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                _Log.Error("Runtime error", ex);
                                aResultEnum = E_SilentCommandResult.internalError;
                            }
                            break;

                        // Accepted only in silent mode; any other mode reports
                        // commandFormatNotValid.
                        case "PURGEALLAT":
                            try
                            {
                                if(IsSilent)
                                {
                                    double aMl = ParseDoubleManagingDecimalSeparator(aLines[1]);
                                    int aCycles = int.Parse(aLines[2]);

                                    _SilentAbortCommandEnabled = true;
                                    aResultEnum =  _Drv.SilentCommands.PurgeAllAt(aMl, aCycles);
                                    _SilentAbortCommandEnabled = false;
                                }
                                else
                                {
                                    aResultEnum = E_SilentCommandResult.commandFormatNotValid;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                _Log.Error("Runtime error", ex);
                                aResultEnum = E_SilentCommandResult.internalError;
                            }
                            break;

                        // Every argument line has the form "canister;level". For example
                        // "3;1200,5" sets canister 3 to 1200.5, since the level accepts either ','
                        // or '.' as decimal mark.
                        case "FILLUP":
                            try
                            {
                                for (int i = 1; i < aLines.Count(); i ++)
                                {
                                    // Empty fields are dropped, so "3;;1200" still yields two
                                    // fields.
                                    string[]    aLevels = aLines[i].Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
                                    if(aLevels.Length >= 2)
                                    {
                                        // A non-numeric canister field throws and ends the command
                                        // with internalError.
                                        int                 aCanNumber = int.Parse(aLevels[0]);
                                        // Lines with an out-of-range or unassociated canister, or
                                        // fewer than two fields, are skipped silently. The command
                                        // still reports commandExecuted.
                                        if(aCanNumber > 0 && aCanNumber <= _Drv.Canisters.Count && _Drv.Canisters[aCanNumber - 1].Association.IsAssociated)
                                        {
                                            double          aLevel = ParseDoubleManagingDecimalSeparator(aLevels[1]);
                                            // The level is saved per canister at once, so a later
                                            // failure keeps the levels already set.
                                            _Drv.Canisters[aCanNumber - 1].LocalData.SetLevel(aLevel);
                                            _Drv.Canisters[aCanNumber - 1].LocalData.Save();
                                        }
                                    }
                                }
                                aResultEnum = E_SilentCommandResult.commandExecuted;
                            }
                            catch (System.Exception ex)
                            {
                                _Log.Error("Runtime error", ex);
                                aResultEnum = E_SilentCommandResult.internalError;
                            }
                            break;

                        // Opens the maintenance page, with an optional override of manual command
                        // availability that lasts only for this call.
                        case "MAINTENANCE":
                            try
                            {
                                // -1 stands for no argument given.
                                int                 aManualCommandsAvailable = -1;

                                // Optional argument: 0 hides manual commands and 1 shows them. Any
                                // other value, or none, keeps the current setting.
                                if (aLines.Length > 1)
                                {
                                    // A non-numeric argument throws before anything changes, so no
                                    // window opens and internalError is reported.
                                    aManualCommandsAvailable = int.Parse(aLines[1]);
                                }

                                bool                aOldVal = _Drv.UserAvailableOperationsManagement.MaintenanceAvailableOperations.ManualCommandsAvailable;
                                try
                                {
                                    if (aManualCommandsAvailable >= 0)
                                    {
                                        if (aManualCommandsAvailable == 0)
                                        {
                                            _Drv.UserAvailableOperationsManagement.MaintenanceAvailableOperations.ManualCommandsAvailable = false;
                                        }
                                        else if(aManualCommandsAvailable == 1)
                                        {
                                            _Drv.UserAvailableOperationsManagement.MaintenanceAvailableOperations.ManualCommandsAvailable = true;
                                        }
                                    }
                                    
                                    // Always shows the page, whether or not maintenance is due.
                                    // Its return value is ignored, so the command reports
                                    // commandExecuted however the page was closed.
                                    ShowMaintenance(false);

                                    aResultEnum = E_SilentCommandResult.commandExecuted;
                                }
                                catch
                                {
                                    // Rethrowing here still runs the finally block first, then
                                    // lets the outer catch report internalError.
                                    throw;
                                }
                                finally
                                {
                                    // The original availability is restored even if the
                                    // maintenance window throws, so the override applies only to
                                    // this call.
                                    _Drv.UserAvailableOperationsManagement.MaintenanceAvailableOperations.ManualCommandsAvailable = aOldVal;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                _Log.Error("Runtime error", ex);
                                aResultEnum = E_SilentCommandResult.internalError;
                            }
                            break;

						case "GODISPENSEMODE":
							try
							{
                                if(IsSilent)
                                {
                                    // The driver's answer is cast to the command result enum.
                                    aResultEnum = (E_SilentCommandResult)_Drv.SilentCommands.GoDispenseMode();
                                }
                                else
                                {
                                    aResultEnum = E_SilentCommandResult.commandFormatNotValid;
                                }
							}
							catch (System.Exception ex)
							{
                                _Log.Error("Runtime error", ex);
								aResultEnum = E_SilentCommandResult.internalError;
							}
                            break;

						case "GOSTANDBYMODE":
							try
							{
                                if(IsSilent)
                                {
                                    aResultEnum = (E_SilentCommandResult)_Drv.SilentCommands.GoStandbyMode();
                                }
                                else
                                {
                                    aResultEnum = E_SilentCommandResult.commandFormatNotValid;
                                }
							}
							catch (System.Exception ex)
							{
                                _Log.Error("Runtime error", ex);
								aResultEnum = E_SilentCommandResult.internalError;
							}
                            break;

                        // Dispenses through the driver's silent interface and hands the report
                        // back through pReport.
                        case "GETFORMULA":
							try
                            {
                                if (IsSilent)
                                {
                                    // Stored before the check below, so even a formula that yields
                                    // no cans replaces the one kept for labels.
                                    _LastRequiredFormula = pFormula;                                    
  
                                    hDispensingProduction           aProduction = GetProductionFromStarterFormula(pFormula);
                                    // Returns wrongData when the formula is null or has no cans.
                                    // Only the first can is dispensed, so CANS is at most 1.
                                    if(aProduction.Count == 0)
                                    {
                                        aResultEnum = E_SilentCommandResult.wrongData;   
                                    }
                                    else
                                    {   
                                        _SilentAbortCommandEnabled = true;
                                        // Blocks until the driver finishes or an ABORT arrives.
                                        aResultEnum = _Drv.SilentCommands.GetFormula(aProduction[0]);
                                        _SilentAbortCommandEnabled = false;
                                        if (aResultEnum == E_SilentCommandResult.commandExecuted)
                                        {
                                            aCansNumber = 1;
                                        }

                                        // The report is built whatever the result, from the can
                                        // statuses the driver left behind.
                                        pReport = GetReport(aProduction, pFormula);
                                    }
                                }
                                else
                                {
                                    aResultEnum = E_SilentCommandResult.commandFormatNotValid;
                                }
							}
							catch (System.Exception ex)
							{
                                _Log.Error("Runtime error", ex);
								aResultEnum = E_SilentCommandResult.internalError;
							}
                            break;

                        case "READYTODISPENSE":
							try
							{
                                if(IsSilent)
                                {
                                    // Passes the driver's answer through unchanged.
                                    aResultEnum = _Drv.SilentCommands.ReadyToDispense();
                                }
                                else
                                {
                                    aResultEnum = E_SilentCommandResult.commandFormatNotValid;
                                }
							}
							catch (System.Exception ex)
							{
                                _Log.Error("Runtime error", ex);
								aResultEnum = E_SilentCommandResult.internalError;
							}
                            break;
                        
                        case "ABORT":
							try
							{
                                // Accepted only while a silent blocking command is running. The
                                // flag is cleared first, so a second ABORT is rejected.
                                if(IsSilent && _SilentAbortCommandEnabled)
                                {
                                    _SilentAbortCommandEnabled = false;
                                    // Runs on the thread that handles this ABORT while the
                                    // blocking command is still running on another one.
                                    _Drv.SilentCommands.Abort();
                                    aResultEnum = E_SilentCommandResult.commandExecuted;
                                }
                                else
                                {
                                    aResultEnum = E_SilentCommandResult.commandFormatNotValid;
                                }
							}
							catch (System.Exception ex)
							{
                                _Log.Error("Runtime error", ex);
								aResultEnum = E_SilentCommandResult.internalError;
							}
                            break;
                    }
                }

                // RESULT is the numeric enum value. DESCRIPTION is always empty. The [CANISTERS]
                // section is added only when SETTINGS has produced output.
                aReturnValue += string.Format("RESULT={0}\r\nDESCRIPTION={1}\r\nCANS={2}", (int)aResultEnum, aDescription, aCansNumber);

                // Only SETTINGS fills this text. If SETTINGS fails partway, the lines built so far
                // are still sent, together with internalError.
                if (aCanistersPartialResult != "")
                {
                    // For example, two canisters give "[CANISTERS]", then "NUMBER=2", then the
                    // keys starting with 01_ and those starting with 02_.
                    aReturnValue += string.Format("\r\n[CANISTERS]\r\n{0}", aCanistersPartialResult);
                }

                return aReturnValue;
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Releases the driver, the settings and login subscriptions and the status window.
        /// Exceptions are logged, not rethrown, so an error partway leaves the remaining steps
        /// undone.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if(_Drv != null)
                {
                    // The driver is disposed before its events are unhooked, so events raised
                    // during Dispose still reach these handlers.
                    _Drv.Dispose();

                    _Drv.RestartApplicationRequired -= _TELREVEXDrv_RestartApplicationRequired;

                    _Drv.CalibrationScaleConfigurationRequired -= _TELREVEXDrv_CalibrationScaleConfigurationRequired;
                    _Drv.DispenseScaleConfigurationRequired -= _TELREVEXDrv_DispenseScaleConfigurationRequired;
                    _Drv.ShowStatusRequired -= _TELREVEXDrv_ShowStatusRequired;
                    _Drv.ShowDispenseWinFromCalibrationTest -= _TELREVEXDrv_ShowDispenseWinFromCalibrationTest;
                    _Drv.PrintLabelRequired -= _TELREVEXDrv_PrintLabelRequired;

                    _Drv.ConnectionLostDetected -= _TELREVEXDrv_ConnectionLostDetected;
                    _Drv.ConnectionForcedlyClosed -= _TELREVEXDrv_ConnectionForcedlyClosed;

                    _Drv.OpenDispensesTestFolderRequired -= _TELREVEXDrv_OpenDispensesTestFolderRequired;
                    _Drv.SaveDispensesTestResultsOnFileRequired -= _TELREVEXDrv_SaveDispensesTestResultsOnFileRequired;
                    _Drv.DispenseTestScaleConfigurationRequired -= _TELREVEXDrv_DispenseTestScaleConfigurationRequired;
                    _Drv.SaveAllDispensesTestResultsOnFileRequired -= _TELREVEXDrv_SaveAllDispensesTestResultsOnFileRequired;

                    _Drv = null;
                }

                if (_POSSharedSettings != null)
                {
                    // Assigned through the property so that its setter unsubscribes both events.
                    POSSharedSettings = null;
                }

                if (_LoginInfo != null)
                {
                    // Unsubscribed by hand because the field is cleared directly, not through the
                    // property.
                    _LoginInfo.PropertyChanged -= _LoginInfo_PropertyChanged;
                    _LoginInfo = null;
                }

                if (_StatusWin != null)
                {
                    // Called from the disposing thread even though the window belongs to the
                    // status thread. Any cross-thread failure is only logged.
                    _StatusWin.ForceToClose();
                    _StatusWin = null;
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// The percentages go straight to the driver features; without a driver or features nothing
        /// happens.
        /// </summary>
        public void SetDispenserMaximumSpeeds(double pMaxDefaultSpeedPerc, double pMaxCalibrationSpeedPerc)
        {
            try
            {
                if(_Drv?.CastedDispenserFeatures != null)
                {
                    _Drv.CastedDispenserFeatures.SetDispenserMaximumSpeeds(pMaxDefaultSpeedPerc, pMaxCalibrationSpeedPerc);
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Opens the canisters page modally. The "closed" message is logged even when
        /// ShowMainWindow fails, because it shows its own error box and does not rethrow. A null
        /// driver throws before that and is shown in a message box here.
        /// </summary>
        public void ShowCanisters()
        {
            try
            {
                _Log.Info("Canisters page opened");

                ShowMainWindow(_Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Canisters));

                _Log.Info("Canisters page closed");
            }
            catch(Exception ex)
            {
                _Log.Error("Runtime error", ex);
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Same flow as ShowCanisters, for the manual commands page.
        /// </summary>
        public void ShowManualCommands()
        {
            try
            {
                _Log.Info("Manual commands page opened");

                ShowMainWindow(_Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.ManualCommands));

                _Log.Info("Manual commands page closed");
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Same flow as ShowCanisters, for the calibration page.
        /// </summary>
        public void ShowCalibrationPage()
        {
            try
            {
                _Log.Info("Calibration page opened");

                ShowMainWindow(_Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Calibration));

                _Log.Info("Calibration page closed");
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

		/// <summary>
		/// Opens the settings for dispenser index 0.
		/// </summary>
		public void ShowSettings()
		{
			try
			{
				ShowSettings(0);
			}
			catch (System.Exception ex)
			{
				_Log.Error("Runtime error", ex);
				throw;
			}
		}

        /// <summary>
        /// Errors here are shown in a message box and not rethrown.
        /// </summary>
        public void ShowSettings(int pDispenserIndex)
        {
            try
            {
                _Log.Info("Settings page opened");

                if(_LoginInfo != null)
                {
                    if(_LoginInfo.LoginAvailableOptions != null)
                    {
                        // Users with the full-range speed permission get the advanced page. With
                        // no login data at all the advanced page is shown as well.
                        if(_LoginInfo.LoginAvailableOptions[(int)E_LoginPermissions.showFullRangeSpeed])
                        {
                            ShowMainWindow(_Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.AdvancedSettings));
                        }
                        else
                        {
                            ShowMainWindow(_Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Settings));
                        }
                    }
                    else
                    {
                        ShowMainWindow(_Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.AdvancedSettings));
                    }
                }
                else
                {
                    ShowMainWindow(_Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.AdvancedSettings));
                }

                _Log.Info("Settings page closed");
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Same flow as ShowCanisters, for the dispenses test page.
        /// </summary>
        public void ShowDispenserTests()
        {
            try
            {
                _Log.Info("Dispenses test page opened");

                ShowMainWindow(_Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.DispensesTest));

                _Log.Info("Dispenses test page closed");
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Always throws NotSupportedException, which is logged and shown in a message box.
        /// </summary>
        public void ShowReport()
        {
            try
            {
                throw new NotSupportedException("Current driver doesn't have report page");
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Returns true when maintenance ended with Ok or was not required. The result is passed
        /// back through _MaintenanceResult, which ShowMainWindow sets when the dialog closes.
        /// </summary>
        public bool ShowMaintenance(bool pOnlyIfNeeded)
        {
            // Any exception, including a null driver, gives false.
            bool                                aReturnValue = false;

            try
            {
                _Log.InfoFormat("Maintenance page required: pOnlyIfNeeded = {0}", pOnlyIfNeeded);

                // Reset before each call so that a result left by an earlier maintenance window is
                // not reused.
                _MaintenanceResult = E_MaintenanceResult.Failed;
                // The driver returns null when pOnlyIfNeeded is set and nothing needs maintenance.
                UserControl                         myMaintenanceWin = _Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Maintenance, null, pOnlyIfNeeded);
                if (myMaintenanceWin != null)
                {
                    // ShowMainWindow writes _MaintenanceResult only when the control is a
                    // MaintenanceUC whose DataContext is a TELREVEXMaintenanceVM; otherwise the
                    // Failed set above stands.
                    ShowMainWindow(myMaintenanceWin);
                }
                else
                {
                    _MaintenanceResult = E_MaintenanceResult.NotRequired;
                }

                switch (_MaintenanceResult)
                {
                    case E_MaintenanceResult.Ok:
                        _Log.Info("Maintenance page closed: Result = Ok");
                        break;

                    case E_MaintenanceResult.Failed:
                        _Log.Warn("Maintenance page closed: Result = Failed");
                        break;

                    case E_MaintenanceResult.NotRequired:
                        _Log.Info("Maintenance page closed: Result = NotRequired");
                        break;
                }
                // Ok and NotRequired give true, Failed gives false.
                aReturnValue = !(_MaintenanceResult == E_MaintenanceResult.Failed);
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
                aReturnValue = false;
            }

            return aReturnValue;
        }

        /// <summary>
        /// Always throws NotSupportedException, which is logged and shown in a message box.
        /// </summary>
        public void ShowAutodiagnosticPage()
        {
            try
            {
                throw new NotSupportedException("Current driver doesn't have autodiagnostic page");
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Does nothing until OpenConnection has started the status window.
        /// </summary>
        public void ShowDispenserStatus(bool pHideAutomatically)
        {
            try
            {
                if (_StatusWin != null)
                {
                    _StatusWin.ShowMe(pHideAutomatically);
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        public void HideDispenserStatus()
        {
            try
            {
                if (_StatusWin != null)
                {
                    _StatusWin.HideMe();
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Shared between ShowMaintenance, which resets and reads it, and ShowMainWindow, which
        /// sets it after a maintenance window closes.
        /// </summary>
        private E_MaintenanceResult             _MaintenanceResult = E_MaintenanceResult.Failed;

        /// <summary>
        /// Every dialog of this class opens here as a modal container window on the calling thread.
        /// Exceptions are shown in a message box and not rethrown, so callers cannot tell a failed
        /// window from one closed normally.
        /// </summary>
        private void ShowMainWindow(UserControl pUserControl)
        {
            try
            {
                //bind maintenance events (to manage manual command drivers commands)
                if(pUserControl is MaintenanceUC )
                {
                    // The maintenance view model's requests open nested pages through the handlers
                    // above; these subscriptions are removed again once the window closes.
                    MaintenanceUC                   myUC = pUserControl as MaintenanceUC;
                    if(myUC.DataContext != null && myUC.DataContext is syriRo.ViewModels.TELREVEXMaintenanceVM)
                    {
                        TELREVEXMaintenanceVM           myVmMaintenance = myUC.DataContext as TELREVEXMaintenanceVM;
                        myVmMaintenance.ShowCanisters += _Maintenance_ShowCanisters;
                        myVmMaintenance.ShowManualCommands += _Maintenance_ShowManualCommands;
                    }
                }

                //show
                ContainerWindowArgs                 args = new ContainerWindowArgs()
                {
                    UserControl = pUserControl
                };
                // A new container window is created for each call; nothing is reused between
                // dialogs.
                wContainerWindow                    win = new wContainerWindow(args);
                // The connection-lost dialog stays topmost so it cannot hide behind the status
                // window.
                if(args.UserControl is ManageConnectionLostUC)
                {
                    win.Topmost = true;
                }
                // Blocks until the user closes the window.
                win.ShowDialog();
                win = null;

                //unbind maintenance events
                if(pUserControl != null && pUserControl is MaintenanceUC)
                {
                    // Unsubscribing after close keeps the view model from calling into this
                    // manager later.
                    MaintenanceUC                   myUC = pUserControl as MaintenanceUC;
                    if(myUC.DataContext != null && myUC.DataContext is syriRo.ViewModels.TELREVEXMaintenanceVM)
                    {
                        TELREVEXMaintenanceVM           myVmMaintenance = myUC.DataContext as TELREVEXMaintenanceVM;
                        myVmMaintenance.ShowCanisters -= _Maintenance_ShowCanisters;
                        myVmMaintenance.ShowManualCommands -= _Maintenance_ShowManualCommands;

                        // Only doOnlyFurtherOperationRequest counts as success. Closing the window
                        // any other way counts as Failed.
                        _MaintenanceResult = (myVmMaintenance.Result == E_TELREVEXMaintenanceVMResult.doOnlyFurtherOperationRequest ? E_MaintenanceResult.Ok : E_MaintenanceResult.Failed);
                    }
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

		//background
        private void InitializeStatusWindow()
        {
            // Runs on the status thread. ShowDialog keeps that thread's message loop running until
            // the window closes, and the thread then ends; _StatusWin is not cleared when the
            // window closes by itself.
            try
            {
                // The status control is created on this thread, because WPF objects can only be
                // used on the thread that created them.
                ContainerWindowArgs         args = new ContainerWindowArgs()
                {
                    UserControl = _Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Status), 
                    Drv = _Drv,
                    IsIntegratorInvisible = IsInvisible
                };

                wContainerWindow      win = new wContainerWindow(args);
                // Hides the status window from the taskbar when the integrator runs invisibly.
                win.ShowInTaskbar = !IsInvisible;
                // Assigned before ShowDialog, which does not return while the window is open.
                _StatusWin = win;

                _StatusWin.ShowDialog();
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Purges every circuit, or only circuits in alarm, in one production window. Exceptions
        /// are logged and rethrown, and the command handlers turn them into internalError.
        /// </summary>
        private bool PurgeAll(bool pOnlyIfAlarm)
        {
            bool                                aReturnValue = false;

            try
            {
                if (_Drv != null)
                {
                    hDispensingProduction           aPurgeProduction = new hDispensingProduction();

                    //purge all
                    if (_Drv.Circuits != null && _Drv.Circuits is TELREVEXCircuits)
                    {
                        // Because of the type check above, a Circuits object of another type
                        // leaves the production empty, which counts as success.
                        IEnumerable<TELREVEXPurgeDispensingCan>     myPurgeDispensingCans = (_Drv.Circuits as TELREVEXCircuits).GetPurgeDispensingCans(pOnlyIfAlarm);
                        if (myPurgeDispensingCans != null && myPurgeDispensingCans.Count() > 0)
                        {
                            foreach (TELREVEXPurgeDispensingCan curPurgeDispensingCan in myPurgeDispensingCans)
                            {
                                aPurgeProduction.Add(curPurgeDispensingCan);
                            }
                        }
                    }

                    if (aPurgeProduction.Count > 0)
                    {
                        // Modal, so the can statuses below are read only after the window closes.
                        ShowMainWindow(_Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Production, aPurgeProduction));

                        // Counts as success when every purge can ended as succeeded, waiting for
                        // completion or just dispensed. Having nothing to purge also returns true.
                        aReturnValue = aPurgeProduction.All(item => item.Status == E_DispensingCanStatus.succeed ||
                                                                    item.Status == E_DispensingCanStatus.waitingCompletationCommand || 
                                                                    item.Status == E_DispensingCanStatus.doneJustDispensed);
                    }
                    else
                    {
                        aReturnValue = true;
                    }
                }
                else
                {
                    _Log.Warn("Driver = null");
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }

            return aReturnValue;
        }

        /// <summary>
        /// Purges a single canister given by a 1-based number. An invalid number, a missing
        /// association or a null driver gives false with a warning; exceptions are logged and
        /// rethrown.
        /// </summary>
        private bool PurgeOne(int pCanisterNumber)
        {
            bool                                aReturnValue = false;

            try
            {
                if (_Drv != null)
                {
                    // Canister numbers are 1-based.
                    if (pCanisterNumber > 0 && pCanisterNumber <= _Drv.Canisters.Count)
                    {
                        // The null-conditional access also covers a null entry in the canister
                        // list.
                        hDispenserInterfaces.ICanister myCanister = _Drv.Canisters[pCanisterNumber - 1];
                        if (myCanister?.Association != null && myCanister.Association.IsAssociated)
                        {
                            hDispensingProduction           aPurgeProduction = new hDispensingProduction();

                            //purge one
                            if ((_Drv.Circuits as TELREVEXCircuits) != null)
                            {
                                TELREVEXCircuits                        myCircuits = (_Drv.Circuits as TELREVEXCircuits);
                                TELREVEXPurgeDispensingCan              myPurgeDispensingCan = null;

                                myPurgeDispensingCan = myCircuits.GetCanisterPurgeDispensingCan(myCanister);
                                if(myPurgeDispensingCan != null)
                                {
                                    aPurgeProduction.Add(myPurgeDispensingCan);
                                }
                            }

                            if (aPurgeProduction.Count > 0)
                            {
                                ShowMainWindow(_Drv.GetUserControl(SAETPCPRev1Dispenser.E_TELREVEXViewModels.Production, aPurgeProduction));

                                aReturnValue = aPurgeProduction.All(item => item.Status == E_DispensingCanStatus.succeed ||
                                                                            item.Status == E_DispensingCanStatus.waitingCompletationCommand || 
                                                                            item.Status == E_DispensingCanStatus.doneJustDispensed);
                            }
                            else
                            {
                                // No purge can for this canister, or a Circuits object of another
                                // type, also lands here and counts as success.
                                aReturnValue = true;
                            }
                        }
                        else
                        {
                            _Log.WarnFormat("Canister {0} is not associated", pCanisterNumber);
                        }
                    }
                    else
                    {
                        _Log.WarnFormat("pCanisterNumber {0} is not valid", pCanisterNumber);
                    }
                }
                else
                {
                    _Log.Warn("Driver = null");
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }

            return aReturnValue;
        }

        /// <summary>
        /// Example: with a current culture that uses ',' as decimal mark, "12.5" and "12,5" both
        /// become "12,5" and parse as 12.5.
        /// </summary>
        private double ParseDoubleManagingDecimalSeparator(string pValueStr)
        {
            double                              aReturnValue = 0;

            try
            {
                string                          aDecimalSeparator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                // Accepts both ',' and '.' as decimal marks by mapping them to the current
                // culture's separator. Values with thousands separators are misread. On failure it
                // logs and returns 0.
                aReturnValue = double.Parse(pValueStr.Replace(",", aDecimalSeparator).Replace(".", aDecimalSeparator));
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return aReturnValue;
        }

        /// <summary>
        /// Turns a host formula into a production of TotalCans identical cans. Each can gets the
        /// formula's colour, barcode, keys and selections, plus one item per component whose
        /// colorant matches a canister. A null formula or any exception gives an empty production.
        /// </summary>
        private hDispensingProduction GetProductionFromStarterFormula(IDispensingFormula pFormula)
        {
            hDispensingProduction                   aReturnValue = new hDispensingProduction();

            try
            {
                if(pFormula != null)
                {
                    //packs color
                    int                             aPackRed = -1,
                                                    aPackGreen = -1,
                                                    aPackBlue = -1;
                    if (pFormula.HasColorInformation)
                    {
                        // The same little-endian ARGB byte order as for colorants. Without colour
                        // information the channels stay -1.
                        Byte[] packColorBytes = BitConverter.GetBytes(pFormula.ColorARGB);
                        if (packColorBytes != null && packColorBytes.Length == 4)
                        {
                            aPackRed = packColorBytes[2];
                            aPackGreen = packColorBytes[1];
                            aPackBlue = packColorBytes[0];
                        }
                    }

                    //packs
                    for (int i = 0; i < pFormula.TotalCans; i++)
                    {
                        // With TotalCans at 0 or below no can is added.
                        aReturnValue.Add(new hDispensingCan());
                        // Every can is dispensed by volume.
                        aReturnValue[i].DispensingType = E_DispensingType.Volume;
                        aReturnValue[i].Info.CurrentCan = i + 1;
                        aReturnValue[i].Info.HasDisplayColor = pFormula.HasColorInformation;
                        aReturnValue[i].Info.DisplayColor_R = aPackRed;
                        aReturnValue[i].Info.DisplayColor_G = aPackGreen;
                        aReturnValue[i].Info.DisplayColor_B = aPackBlue;
                        aReturnValue[i].Info.Barcodes = pFormula.Barcode;
                    }

                    for (int i = 0; i < aReturnValue.Count; i++)
                    {
                        // TotalCan is set in a second pass, once the final number of cans is
                        // known.
                        aReturnValue[i].Info.TotalCan = aReturnValue.Count;
                        if(pFormula.Keys != null)
                        {
                            foreach (string curKey in pFormula.Keys)
                            {
                                aReturnValue[i].Info.Keys.Add(curKey);
                            }
                        }
                        
                        if(pFormula.Selections != null)
                        {
                            foreach (string curSelection in pFormula.Selections)
                            {
                                aReturnValue[i].Info.Selections.Add(curSelection);
                            }
                        }
                    }

                    //base pack
                    aReturnValue.BaseCan = aReturnValue[0] as hDispensingCan;

                    //pack components
                    foreach (IRequiredFormulaComponent myComponent in pFormula.Components)
                    {
                        // A component of another type becomes null here and throws in the canister
                        // lookup whenever any canister exists, so the whole production is replaced
                        // by an empty one.
                        RequiredFormulaComponent        myRequiredComponent = myComponent as RequiredFormulaComponent;

                        //get the g.sp
                        hDispenserInterfaces.ICanister  myAssociatedCanister = _Drv.Canisters.FirstOrDefault(item => item.Association.ColorantCode.ToUpper().Equals(myRequiredComponent.ColorantCode.ToUpper()));
                        // Codes are compared in upper case, so "ab1" matches a canister holding
                        // "AB1". Only the first matching canister is used, and a component with no
                        // matching canister is left out of every can.
                        if (myAssociatedCanister != null)
                        {
                            foreach (hDispensingCan aCan in aReturnValue)
                            {
                                // A new item is made for each can, so every can holds its own item
                                // for the component.
                                hDispensingCanItem      aComponent = new hDispensingCanItem(aCan);

                                //no check mask it's a starter formula
                                aComponent.Amount.ColorantSW = myAssociatedCanister.Association.ColorantSW;
                                // The required amounts come from the formula, while the specific
                                // weight above comes from the canister's association.
                                aComponent.Amount.RequiredAmount.Ml = myRequiredComponent.RequiredMl;
                                aComponent.Amount.RequiredAmount.G = myRequiredComponent.RequiredG;
                                aComponent.ComponentInfo.ColorantID = myRequiredComponent.ColorantID;
                                aComponent.ComponentInfo.ColorantCode = myRequiredComponent.ColorantCode;

                                //purge request
                                if(myRequiredComponent.PurgeNeeded)
                                {
                                    // Marks the component so the driver purges before dispensing
                                    // it.
                                    aComponent.ApplicationSpecificInfo = new object[] { new TELREVEXPurgeSpecificRequests() { IsPurgeRequiredByFormula = true }};
                                }

                                aCan.Add(aComponent);
                            }
                        }
                    }
                }
                else
                {
                    _Log.Warn("Received formula = null");
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
                aReturnValue = new hDispensingProduction();
            }

            return aReturnValue;
        }

        /// <summary>
        /// Builds the host report from the can statuses left after a production run, matching each
        /// reported can against the formula's components. On an exception the error is logged and
        /// the report is returned without the Cans assignment.
        /// </summary>
        private DispensingReport GetReport(hDispensingProduction pProduction, IDispensingFormula pDispensingFormula)
        {
            DispensingReport                        aReturnValue = new DispensingReport();

            try
            {
                List<DispensedCan>                  aCans = new List<DispensedCan>();

                //manage can by can results
                DispensedCan                            aCan = null;
                // aPackResult decides whether the current can is added; aReadyToEnd stops the scan
                // after it.
                bool                                    aReadyToEnd = false,
                                                        aPackResult = true;

                // The first can that is not successful ends the scan. Cans after it are left out
                // of the report. A successful or partialOut can lets the scan continue.
                for (int i = 0; (i < pProduction.Count) && !aReadyToEnd; i++)
                {
                    aCan = new DispensedCan();
                    aCan.CanNumber = i + 1;

                    // Example: statuses succeed, failedVolTooLow, succeed give can 1 with Result
                    // true and can 2 with Result false, and can 3 is left out. With succeed
                    // followed by dispensing, only can 1 is reported.
                    switch (pProduction[i].Status)
                    {
                        //not completed status
                        case E_DispensingCanStatus.unknown:
                        case E_DispensingCanStatus.noOperationsToDo:
                        case E_DispensingCanStatus.readyToDispense:
                        case E_DispensingCanStatus.forcedNextFormula:
                        case E_DispensingCanStatus.dispensing:
                        case E_DispensingCanStatus.waitingFormulaEnd:
                        case E_DispensingCanStatus.waitingCompletationCommand:
                        case E_DispensingCanStatus.doneJustDispensed:
                        // Unfinished statuses are left out of the report entirely, as is any
                        // status not listed.
                        default:
                            aReadyToEnd = true;
                            aPackResult = false;
                            break;

                        //Manual stopped status
                        case E_DispensingCanStatus.abortedOnClose:
                        case E_DispensingCanStatus.abortedOut:
                        case E_DispensingCanStatus.abortedNotOut:
                        case E_DispensingCanStatus.discardedAffectedFromAbortNotOutOnClose:
                        case E_DispensingCanStatus.forcedNextFormulaAbortedOut:
                        case E_DispensingCanStatus.forcedNextFormulaAbortedOnClose:
                        case E_DispensingCanStatus.completedOut:
                        case E_DispensingCanStatus.completedOnClose:
                        case E_DispensingCanStatus.completedDiscardedNotOut:
                            aCan.Result = false;
                            aReadyToEnd = true;
                            aPackResult = true;
                            break;

                        //need to discard
                        case E_DispensingCanStatus.failedNeedToDiscard:
                        case E_DispensingCanStatus.failedAlarmNotOut:
                        case E_DispensingCanStatus.failedAlarmOut:
                        case E_DispensingCanStatus.failedIvalidActuatorsConf:
                        case E_DispensingCanStatus.failedVolTooLow:
                        case E_DispensingCanStatus.failedVolTooHigh:
                        case E_DispensingCanStatus.failedVolTooLowFault:
                        case E_DispensingCanStatus.failedVolTooHighFault:
                        case E_DispensingCanStatus.softwareExceptionFault:
                            aCan.Result = false;
                            aReadyToEnd = true;
                            aPackResult = true;
                            break;

                        //sucessfull
                        case E_DispensingCanStatus.succeed:
                        case E_DispensingCanStatus.partialOut:
                            aCan.Result = true;
                            aReadyToEnd = false;
                            aPackResult = true;
                            break;
                    }

                    if (aPackResult)
                    {
                        foreach (IRequiredFormulaComponent myRequiredComponent in pDispensingFormula.Components)
                        {
                            // Matching here is by exact, case-sensitive colorant code.
                            IEnumerable<hDispensingCanItem>     myDispensedComponents = pProduction[i].Where(item => item.ComponentInfo.ColorantCode.Equals(myRequiredComponent.ColorantCode)).Cast<hDispensingCanItem>();
                            // A component found exactly once in the can is reported with its real
                            // amounts. A missing or duplicated component is reported with its
                            // required amounts and zero dispensed.
                            if (myDispensedComponents != null && myDispensedComponents.Count() == 1)
                            {
                                hDispensingCanItem                  myDispensedComponent = myDispensedComponents.ElementAt(0);
                                aCan.Colorants.Add(new DispensedFormulaComponent()
                                {
                                    RequiredMl = myDispensedComponent.Amount.RequiredAmount.Ml,
                                    RequiredG = myDispensedComponent.Amount.RequiredAmount.G,
                                    DispensedMl = myDispensedComponent.Amount.DispensedAmount.Ml,
                                    DispensedG = myDispensedComponent.Amount.DispensedAmount.G,
                                    PurgeNeeded = false,
                                    DispensedByWeight = myDispensedComponent.DispensingType.Equals(E_DispensingType.Weight),
                                    ColorantID = myDispensedComponent.ComponentInfo.ColorantID,
                                    ColorantCode = myDispensedComponent.ComponentInfo.ColorantCode
                                });
                            }
                            else
                            {
                                //empty c.sp
                                aCan.Colorants.Add(new DispensedFormulaComponent()
                                {
                                    RequiredMl = myRequiredComponent.RequiredMl,
                                    RequiredG = myRequiredComponent.RequiredG,
                                    DispensedMl = 0,
                                    DispensedG = 0,
                                    PurgeNeeded = false,
                                    DispensedByWeight = false,
                                    ColorantID = myRequiredComponent.ColorantID,
                                    ColorantCode = myRequiredComponent.ColorantCode
                                });
                            }
                        }
                        aCans.Add(aCan);
                    }
                }

                // Reported cans keep their position numbers and run 1, 2 and so on without gaps,
                // because the scan stops at the first can that is not added.
                aReturnValue.Cans = aCans.ToArray();
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return aReturnValue;
        }

        /// <summary>
        /// Maps a legacy numeric scale index to the matching scale from the plugin list. Index
        /// values outside 0 to 3, or a code that no plugin offers, give null.
        /// </summary>
        private VSerialScale GetScaleCodeFromPreviousDriverVersion(List<AvailableScalePlugin> pFromPluginsAvailableScales, int pScaleIndex)
        {
            VSerialScale                   aReturnValue = null;

            try
            {
                VSerialScale               myTmpScale = null;
                // Index values 0 to 3 select the scale class that supplies the code to look up.
                // The returned scale is the instance from the plugin list, not the temporary one
                // created here.
                switch(pScaleIndex)
                {
                    case 0:
                        myTmpScale = new ZalbeTro.Scales.MettlerScale();
                        break;

                    case 1:
                        myTmpScale = new ZalbeTro.Scales.RadwagScale();
                        break;

                    case 2:
                        myTmpScale = new ZalbeTro.Scales.BacsaBS1100Scale();
                        break;

                    case 3:
                        myTmpScale = new ZalbeTro.Scales.SartoriusEntrisScale();
                        break;
                }

                if(myTmpScale != null)
                {
                    // The temporary instance only supplies its ScaleCode; the match is exact and
                    // case-sensitive.
                    aReturnValue = pFromPluginsAvailableScales.FirstOrDefault(item => item.Scale?.ScaleCode != null && item.Scale.ScaleCode.Equals(myTmpScale.ScaleCode))?.Scale as VSerialScale;
                    myTmpScale = null;
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return aReturnValue;
        }

        private string GetCheckSumStr(string pTotalFileStr)
        {
            // The bytes come from calviRen.Utilities.CalculateCheckSum with its flag set to true;
            // this method only formats them. An empty array gives an empty string.
            Byte[] myChecksum = calviRen.Utilities.CalculateCheckSum(pTotalFileStr, true);
            string                          aCheckSumStr = "";
            // Checksum bytes are written in decimal joined by "|" and ended with a tab, for
            // example bytes 12, 200, 7 give "12|200|7\t".
            for (int i = 0; i < myChecksum.Count(); i++)
            {
                aCheckSumStr += string.Format("{0}", myChecksum[i]);
                if (i < myChecksum.Count() - 1)
                {
                    aCheckSumStr += "|";
                }
                else
                {
                    aCheckSumStr += "\t";
                }
            }

            return aCheckSumStr;
        }

        /// <summary>
        /// Builds one summary row for a test group: nine values, each followed by the separator.
        /// Index 0 gives a row starting with "Test1". Any exception, such as a group without valid
        /// dispenses, leaves an empty string.
        /// </summary>
        private string GetGroupFormattedLine(DispenseTestResultGroup pGroup, int pTestItemIndex, string pSeparator, int pDigits)
        {
            string                              aReturnValue = "";

            try
            {
                // Only valid dispenses feed the count and the required ml, while the circuits
                // string below is chosen from every item, valid or not. The statistics come from
                // the group's own properties.
                IEnumerable<DispenseTestResultItem>     myDispensesCollection = pGroup.Where(item => item.Type == E_DispenseTestResultType.Valid);
                int                                     aValidDispensesCount = myDispensesCollection.Count();
                // First() throws when the group has no valid dispense; the line then stays empty.
                DispenseTestResultItem                  myFirstDispense = myDispensesCollection.First();
                // The circuit string is taken from the first item that has the most involved
                // circuits.
                string                                  aUsedCircuits = pGroup.First(item => item.InvolvedCircuits.Count == pGroup.Max(item2 => item2.InvolvedCircuits.Count)).InvolvedCircuitsStr;

                aReturnValue = string.Format("Test{0}{1}", pTestItemIndex + 1, pSeparator) +
                               string.Format("{0}{1}", GetRoundedDouble(myFirstDispense.DispensingCanItem.Amount.RequiredAmount.Ml, pDigits), pSeparator) +
                               string.Format("{0}{1}", aValidDispensesCount, pSeparator) +
                               string.Format("{0}{1}", GetRoundedDouble(pGroup.StdDeviationMl, pDigits), pSeparator) +
                               string.Format("{0}{1}", GetRoundedDouble(pGroup.CalculatedPercDeviation, pDigits), pSeparator) +
                               string.Format("{0}{1}", GetRoundedDouble(pGroup.Average, pDigits), pSeparator) +
                               string.Format("{0}{1}", GetRoundedDouble(pGroup.MinDispensedValue, pDigits), pSeparator) +
                               string.Format("{0}{1}", GetRoundedDouble(pGroup.MaxDispensedValue, pDigits), pSeparator) +
                               string.Format("{0}{1}", aUsedCircuits, pSeparator);
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return aReturnValue;
        }

        /// <summary>
        /// Builds the four cells of one dispense in the grid: dispensed ml, dispensed g, V or X,
        /// and deviation in percent, then a trailing separator. Any IsInTolerance value other than
        /// yes is written as X.
        /// </summary>
        private string GetDispenseFormattedLine(DispenseTestResultItem pDispense, string pSeparator, int pDigits)
        {
            string                              aReturnValue = "";

            try
            {
                if(pDispense != null)
                {
                    aReturnValue = string.Format("{0}{1}", GetRoundedDouble(pDispense.DispensingCanItem.Amount.DispensedAmount.Ml, pDigits), pSeparator) +
                                   string.Format("{0}{1}", GetRoundedDouble(pDispense.DispensingCanItem.Amount.DispensedAmount.G, pDigits), pSeparator) +
                                   string.Format("{0}{1}", (pDispense.IsInTolerance == E_TestItemInTolerance.yes ? "V" : "X"), pSeparator) + 
                                   string.Format("{0}", GetRoundedDouble(pDispense.DeviationPerc, pDigits));
                }
                else
                {
                    // A missing dispense gives three separators plus the trailing one, which fills
                    // the same four-column slot as a real result.
                    aReturnValue = string.Format("{0}{1}{2}", pSeparator, pSeparator, pSeparator);
                }

                // The trailing separator closes the last cell in both branches.
                aReturnValue += pSeparator;
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return aReturnValue;
        }

        /// <summary>
        /// round a double in order to have the selected digits number
        /// </summary>
        /// <param name="pDouble">the double to round</param>
        /// <param name="pDigits">the digits number</param>
        /// <returns></returns>
        private double GetRoundedDouble(double pDouble, int pDigits)
        {
            // Math.Round rounds halves to even by default, so with 2 digits 0.125 becomes 0.12. A
            // digit count outside 0 to 15 throws, which is logged and gives 0.
            double                              aReturnValue = 0;

            try
            {
                aReturnValue = Math.Round(pDouble, pDigits);
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return aReturnValue;
        }

        /// <summary>
        /// Builds one row of the all-canisters export: canister name through the Parent.Parent
        /// chain, colorant, "n of total", required and dispensed ml and g, V or X from
        /// IsToleranceOk, deviation in percent, start and end time, and circuits.
        /// </summary>
        private string GetAdvDispenseFormattedLine(DispenseTestResultItem pResult, string pSeparator, int pDigits)
        {
            string                              aReturnValue = "";

            try
            {
                // Times are written as hh:mm:ss, an underscore and unpadded milliseconds, so
                // 14:05:09.042 becomes "02:05:09_42".
                aReturnValue = string.Format("{0}{1}", pResult.Parent.Parent.CanisterName, pSeparator) +
                               string.Format("{0}{1}", pResult.DispensingCanItem.ComponentInfo.ColorantCode, pSeparator) +
                               string.Format("{0} of {1}{2}", pResult.CurrentDispenseNumber, pResult.TotalDispenseNumber, pSeparator) + 
                               string.Format("{0}{1}", GetRoundedDouble(pResult.DispensingCanItem.Amount.RequiredAmount.Ml, pDigits), pSeparator) +
                               string.Format("{0}{1}", GetRoundedDouble(pResult.DispensingCanItem.Amount.DispensedAmount.Ml, pDigits), pSeparator) +
                               string.Format("{0}{1}", GetRoundedDouble(pResult.DispensingCanItem.Amount.RequiredAmount.G, pDigits), pSeparator) +
                               string.Format("{0}{1}", GetRoundedDouble(pResult.DispensingCanItem.Amount.DispensedAmount.G, pDigits), pSeparator) +
                               string.Format("{0}{1}", (pResult.IsToleranceOk ? "V" : "X"), pSeparator) +
                               string.Format("{0}{1}", GetRoundedDouble(pResult.DeviationPerc, pDigits), pSeparator) + 
                               string.Format("{0}_{1}{2}", pResult.StartDT.ToString("hh:mm:ss"), pResult.StartDT.Millisecond, pSeparator) + 
                               string.Format("{0}_{1}{2}", pResult.EndDT.ToString("hh:mm:ss"), pResult.EndDT.Millisecond, pSeparator) + 
                               string.Format("{0}{1}", pResult.InvolvedCircuitsStr, pSeparator);
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return aReturnValue;
        }

        /// <summary>
        /// The test scale takes priority over the dispense scale. With no scale the result is 2
        /// decimal places.
        /// </summary>
        private int GetCurrentTestScaleDigits()
        {
            int                                 aReturnValue = 2;

            try
            {
                if (_Drv != null)
                {
                    if (_Drv.DispensesTestScaleDrv != null)
                    {
                        aReturnValue = _Drv.DispensesTestScaleDrv.ScaleDigits;
                    }
                    else if (_Drv.DispenseScaleDrv != null)
                    {
                        aReturnValue = _Drv.DispenseScaleDrv.ScaleDigits;
                    }
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return aReturnValue;
        }
        #endregion
    }
}
