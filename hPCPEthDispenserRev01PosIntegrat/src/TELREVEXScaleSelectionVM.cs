/*
 * Lets the user pick which serial scale model and PC serial port to use for one purpose
 * (dispenses, calibration or dispenses test), check the connection with a live weight reading and
 * a tare, and then save the choice. The constructor stores its collaborators and calls Initialize,
 * which builds the scale list from the plugin selector and fills the port list. Initialize then
 * loads the saved settings for the purpose from the scales manager into the selection indexes and
 * a working ScaleParameters object, and wires up the commands. TestCommand starts
 * RunTestOnNewThread on a task; it connects a temporary scale and sets TestStep to the tare
 * prompt, which enables TareCommand. A successful tare sets TestExecuted, and any change to the
 * scale, the port or the parameters clears it again. SaveCommand writes the selection back to the
 * scales manager, gives the dispenser a new scale driver, persists the settings and closes with
 * Ok, while UndoCommand closes with Undo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.IO.Ports;
using ZalbeTro;
using syriRo.Dispenser;
using hDefaultScalePCL;
using hDispenserInterfaces;
using System.Windows.Input;
using syriRo.ViewModels;
using hSharedStringsPCL.Properties;
using System.ComponentModel;
using hStorageManagementPCL;
using System.Threading;
using hUnitConverter;

namespace hPCPEthDispenserRev01PosIntegrator
{
    /// <summary>
    /// Manage configuration of scale selection
    /// </summary>
    public class TELREVEXScaleSelectionVM : BaseCloseablePageVM<E_TELREVEXScaleSelectionVMResult>
    {
        #region Private members

        /// <summary>
        /// Supplies the base units in Initialize, its type is checked in the SelectedScaleIndex
        /// setter, and it receives the new scale driver for the purpose when SaveCommand runs.
        /// </summary>
        private SAETPCPRev1Dispenser _DispenserParent;
        /// <summary>
        /// Queried once in Initialize; the order of its scales fixes the meaning of
        /// SelectedScaleIndex.
        /// </summary>
        private SerialScalePluginSelector _SerialScalePluginSelector;
        /// <summary>
        /// Holds the persisted settings for each purpose; Initialize reads it, SaveCommand writes
        /// it and calls Save, and UndoCommand may call Load.
        /// </summary>
        private ScalesManager _ScalesManager;
        /// <summary>
        /// Passed to every BaseCommandRelay built in Initialize.
        /// </summary>
        private SynchronizationContext _SynchronizationContext;
        /// <summary>
        /// Selects which group of scales manager fields Initialize reads and SaveCommand writes;
        /// any value other than the three handled cases falls to default, which loads and saves no
        /// scale data.
        /// </summary>
        private E_ScalePurpose _Purpose;
        /// <summary>
        /// Written straight to the field in Initialize, so no change notification is raised for it.
        /// </summary>
        private string _EnabledCheckBoxContent = "";
        private ScaleParameters _CurrentScaleParameters;
        /// <summary>
        /// Temporary scale created by RunTestOnNewThread for the connection test; the tare
        /// command's finally block and Dispose disconnect it and set it back to null.
        /// </summary>
        private VSerialScale _ScaleForComunicationTest;
        private List<VScale> _AvailableScales;
        /// <summary>
        /// -1 means no scale is selected; otherwise it is an index into _AvailableScales.
        /// </summary>
        private int _SelectedScaleIndex = -1;
        /// <summary>
        /// Created here so that the first RefreshPorts call in Initialize can clear and fill it;
        /// later refreshes reuse this same instance.
        /// </summary>
        private ObservableCollection<string> _AvailablePortsName = new ObservableCollection<string>();
        /// <summary>
        /// -1 means no port is selected; otherwise it is an index into _AvailablePortsName.
        /// </summary>
        private int _SelectedPortIndex = -1;
        /// <summary>
        /// False while a connection test is holding the scale; it is cleared in RunTestOnNewThread
        /// and set again when the test ends.
        /// </summary>
        private bool _IsEnabled = true;
        private string _TestStep = "";
        private string _ScaleWeight = "";
        /// <summary>
        /// Set true only after a successful tare, and required by SaveCommand when the scale is
        /// enabled.
        /// </summary>
        private bool _TestExecuted = false;
        /// <summary>
        /// Raw user choice; the public getter also ANDs it with IsEnabled.
        /// </summary>
        private bool _IsCurrentScaleEnabled = false;
        private bool _IsAdvancedParametersExpanderExpanded = false;
        private IUnit _IntUnit;
        private IUnit _GramsUnit;
        private IUnit _MSecUnit;

        #endregion

        #region Constructor

        /// <summary>
        /// Class instructor
        /// </summary>
        /// <param name="pDispenserParent">
        /// Dispenser component parenting this view model
        /// </param>
        /// <param name="pSerialScalePluginSelector">
        /// Scales available to be selected
        /// </param>
        /// <param name="pScalesManager">
        /// Scale manager component
        /// </param>
        /// <param name="pPurpose">
        /// Purpose of the configuration:
        /// Scale for dispensations or scale for calibrations
        /// </param>
        /// <param name="pSynchronizationContext">
        /// Context in which component is running
        /// </param>
        public TELREVEXScaleSelectionVM(SAETPCPRev1Dispenser pDispenserParent, SerialScalePluginSelector pSerialScalePluginSelector, ScalesManager pScalesManager, E_ScalePurpose pPurpose, SynchronizationContext pSynchronizationContext)
        {
            // Any failure in Initialize is logged and rethrown, so a view model is never handed
            // back half built.
            try
            {
                _DispenserParent = pDispenserParent;
                _SerialScalePluginSelector = pSerialScalePluginSelector;
                _SynchronizationContext = pSynchronizationContext;
                _ScalesManager = pScalesManager;
                _Purpose = pPurpose;

                // Must run after every field above is assigned, because Initialize reads all of
                // them, including the synchronization context that it passes to the commands.
                Initialize();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);

                throw;
            }
        }

        #endregion

        #region Public properties

        public SAETPCPRev1Dispenser DispenserParent
        {
            get
            {
                return _DispenserParent;
            }
        }


        /// <summary>
        /// Content of checkbox for "Use this scale".
        /// It is calculated based on this component purpose.
        /// </summary>
        public string EnabledCheckBoxContent
        {
            get
            {
                return _EnabledCheckBoxContent;
            }
        }

        /// <summary>
        /// The current comunication parameters of selected scale
        /// </summary>
        public ScaleParameters CurrentScaleParameters
        {
            get
            {
                return _CurrentScaleParameters;
            }

            // Only Initialize assigns this property, and the PropertyChanged handler is attached
            // to that instance alone.
            private set
            {
                if (_CurrentScaleParameters != value)
                {
                    _CurrentScaleParameters = value;
                    OnPropertyChanged("CurrentScaleParameters");
                }
            }
        }

        /// <summary>
        /// List of scales available to be selected
        /// </summary>
        public List<VScale> AvailableScales
        {
            get
            {
                return _AvailableScales;
            }

            internal set
            {
                // Reference comparison: assigning the same list instance again raises no
                // notification.
                if (value != _AvailableScales)
                {
                    _AvailableScales = value;
                    OnPropertyChanged("AvailableScales");
                }
            }
        }

        /// <summary>
        /// Index of selected scale instance
        /// </summary>
        public int SelectedScaleIndex
        {
            get
            {
                return _SelectedScaleIndex;
            }

            set
            {
                // Every assignment of a new index also clears TestExecuted and, for serial scales,
                // reloads the parameters for that scale.
                if (value != _SelectedScaleIndex)
                {
                    _SelectedScaleIndex = value;
                    OnPropertyChanged("SelectedScaleIndex");

                    // A test run against the previous scale no longer counts, so Save stays
                    // disabled until the test is run again.
                    TestExecuted = false;

                    // -1 clears the selection without touching the parameters.
                    if (_SelectedScaleIndex != -1)
                    {
                        try
                        {
                            // Only serial scales take part; for any other VScale the index changes
                            // but the parameters are left as they were.
                            if (_AvailableScales[_SelectedScaleIndex] is VSerialScale)
                            {
                                //In case of XF dispenser, Tolerance (in grams) must be set to 0,
                                //to avoid instable ' use' of built-in scale of that dispenser type
                                if (_DispenserParent != null
                                    && _DispenserParent is XFDispenser)
                                {
                                    // This writes to the shared instance held in _AvailableScales,
                                    // so the zero tolerance stays on that entry for later
                                    // selections too.
                                    _AvailableScales[_SelectedScaleIndex].DefaultSteadyTolerance.ScaleWeight = 0;
                                }

                                // Passes the selected scale and the working parameters to the
                                // utility. When this runs inside Initialize, it happens before the
                                // saved parameters are applied, so the saved values are written
                                // last.
                                Utilities.SynchronizeParametersFromScale(_AvailableScales[_SelectedScaleIndex] as VSerialScale, CurrentScaleParameters);

                                if (_AvailablePortsName != null)
                                {
                                    // With exactly one port on the machine, it is selected
                                    // automatically; with none or several, the port selection is
                                    // left as it was.
                                    if (_AvailablePortsName.Count == 1)
                                    {
                                        SelectedPortIndex = 0;
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // Errors are only logged, and the new index stays selected.
                            _Log.Error("Runtime error", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Available PC serial ports
        /// </summary>
        public ObservableCollection<string> AvailablePortsName
        {
            get
            {
                return _AvailablePortsName;
            }

            internal set
            {
                // RefreshPorts changes the existing collection in place, so this setter is only
                // reached when a different instance is assigned.
                if (value != _AvailablePortsName)
                {
                    _AvailablePortsName = value;
                    OnPropertyChanged("AvailablePortsName");
                }
            }
        }

        /// <summary>
        /// Index of selected PC serial port
        /// </summary>
        public int SelectedPortIndex
        {
            get
            {
                return _SelectedPortIndex;
            }

            set
            {
                if (value != _SelectedPortIndex)
                {
                    _SelectedPortIndex = value;
                    OnPropertyChanged("SelectedPortIndex");

                    // A different port invalidates the earlier test result, just as a scale change
                    // does.
                    TestExecuted = false;
                }
            }
        }


        /// <summary>
        /// Is the model enabled
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }

            set
            {
                if (value != _IsEnabled)
                {
                    _IsEnabled = value;
                    OnPropertyChanged("IsEnabled");
                    // IsCurrentScaleEnabled is announced too because its getter depends on
                    // IsEnabled; this makes the Save and Test commands, which listen for that
                    // name, re-evaluate whether they can run.
                    OnPropertyChanged("IsCurrentScaleEnabled");
                }
            }
        }


        /// <summary>
        /// Scale connection test execution step
        /// </summary>
        public string TestStep
        {
            get
            {
                return _TestStep;
            }

            // The value is compared against resource strings: TareCommand can run only while it
            // equals the CheckWeightAndTareScale prompt.
            internal set
            {
                if (value != _TestStep)
                {
                    _TestStep = value;
                    OnPropertyChanged("TestStep");
                }
            }
        }

        /// <summary>
        /// Scale weight, to be showed during connection test execution
        /// </summary>
        public string ScaleWeight
        {
            get
            {
                return _ScaleWeight;
            }

            // Filled in by the WeightReceived handler during a test and cleared when the tare
            // ends.
            private set
            {
                if (value != _ScaleWeight)
                {
                    _ScaleWeight = value;
                    OnPropertyChanged("ScaleWeight");
                }
            }
        }

        /// <summary>
        /// Scale connection test exection success or test not (yet) executed
        /// </summary>
        public bool TestExecuted
        {
            get
            {
                return _TestExecuted;
            }

            // Set true only by the Ok branch of TareCommand; scale, port and parameter changes set
            // it false.
            internal set
            {
                if (value != _TestExecuted)
                {
                    _TestExecuted = value;
                    OnPropertyChanged("TestExecuted");
                }
            }
        }

        /// <summary>
        /// The current scale is enabled for the current purpose or not.
        /// </summary>
        public bool IsCurrentScaleEnabled
        {
            get
            {
                // Returns false while a test is running even if the user ticked the box, so
                // TestCommand cannot start a second test. For example, a raw value of true with
                // IsEnabled false gives false.
                return _IsCurrentScaleEnabled && IsEnabled;
            }
            set
            {
                // Compared against the raw field, not the combined getter value.
                if (value != _IsCurrentScaleEnabled)
                {
                    _IsCurrentScaleEnabled = value;
                    OnPropertyChanged("IsCurrentScaleEnabled");
                }
            }
        }

        /// <summary>
        /// The 'Advanced scale parameters' Expander is Expanded or not
        /// </summary>
        public bool IsAdvancedParametersExpanderExpanded
        {
            get
            {
                // Only view state; no other member of this class reads it.
                return _IsAdvancedParametersExpanderExpanded;
            }
            set
            {
                if (value != _IsAdvancedParametersExpanderExpanded)
                {
                    _IsAdvancedParametersExpanderExpanded = value;
                    OnPropertyChanged("IsAdvancedParametersExpanderExpanded");
                }
            }
        }


        /// <summary>
        /// Command executed to save current data (scale selected info and type)
        /// </summary>
        public ICommand SaveCommand
        {
            get;

            set;
        }

        /// <summary>
        /// Command executed to reload saved data
        /// </summary>
        public ICommand UndoCommand
        {
            get;

            set;
        }

        /// <summary>
        /// Command executed to verify correct scale comunication and current configuration
        /// </summary>
        public ICommand TestCommand
        {
            get;

            set;
        }

        /// <summary>
        /// Command executed to Tare scale
        /// </summary>
        public ICommand TareCommand
        {
            get;

            set;
        }

        /// <summary>
        /// Command executed to refresh available serial ports
        /// </summary>
        public ICommand RefreshCOMPortsCommand
        {
            get;

            set;
        }

        /// <summary>
        /// Window title
        /// </summary>
        public override string WindowTitle
        {
            get
            {
                // Taken from the shared string resources, so it does not depend on the purpose.
                return Resources.ScaleConfiguration;
            }
        }

        /// <summary>
        /// The three unit objects are taken from the dispenser's BaseUnits once, in Initialize.
        /// </summary>
        public IUnit IntUnit
        {
            get
            {
                return _IntUnit;
            }
        }
        public IUnit GramsUnit
        {
            get
            {
                return _GramsUnit;
            }
        }
        public IUnit MSecUnit
        {
            get
            {
                return _MSecUnit;
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Properly initialize this component
        /// </summary>
        private void Initialize()
        {
            try
            {
                // Needs a non-null dispenser parent; otherwise the exception is logged and
                // rethrown to the constructor.
                _IntUnit = _DispenserParent.BaseUnits.IntWithoutSymbolUnit;
                _GramsUnit = _DispenserParent.BaseUnits.GramsUnit;
                _MSecUnit = _DispenserParent.BaseUnits.MillisecondsUnit;


                // Each plugin's Scale object is kept as is, in plugin order, so the indexes here
                // match SelectedScaleIndex.
                List<AvailableScalePlugin> availableScales = _SerialScalePluginSelector.GetAvailableScales();
                List<VScale> availableScalesList = new List<VScale>();
                foreach (var scalePlugin in availableScales)
                {
                    availableScalesList.Add(scalePlugin.Scale);
                }
                // Assigned through the property so that bindings are notified.
                AvailableScales = availableScalesList;

                // The ports must be listed before the loop at the end of Initialize looks up the
                // saved port name.
                RefreshPorts();

                string portName = "";
                int scaleCodeIndex = -1;
                //Settings loads
                CurrentScaleParameters = new ScaleParameters();
                // From now on, every PropertyChanged raised by the working parameters clears
                // TestExecuted.
                CurrentScaleParameters.PropertyChanged += new PropertyChangedEventHandler(CurrentScaleParameters_PropertyChanged);

                // Loads the saved state for this purpose only; the other purposes' settings in the
                // manager are not touched here.
                switch (_Purpose)
                {
                    case E_ScalePurpose.Dispenses:
                        // The enabled flag is set first; the port, scale and parameters are loaded
                        // only when the scale is enabled, so a disabled purpose starts with
                        // nothing selected.
                        IsCurrentScaleEnabled = _ScalesManager.DispensesScaleEnabled;
                        if (IsCurrentScaleEnabled)
                        {
                            portName = _ScalesManager.DispensesScalePortName;
                            // Matches the saved scale code against each plugin's ScaleCode; if the
                            // code is not among the plugins, FindIndex returns -1 and no scale is
                            // selected.
                            scaleCodeIndex = AvailableScales.FindIndex(item => (item.ScaleCode.Equals(_ScalesManager.DispensesScaleCode)));
                            if (scaleCodeIndex != -1)
                            {
                                // Going through the property runs the full setter: the tolerance
                                // change for that dispenser type, the parameter sync and the
                                // single-port auto-selection.
                                SelectedScaleIndex = scaleCodeIndex;
                            }

                            // Saved parameters are applied only when they hold something other
                            // than defaults; otherwise the values set while selecting the scale
                            // remain.
                            if (!_ScalesManager.DispenseScaleParameters.AreAllDefaultData)
                            {
                                Utilities.SynchronizeScaleParameters(_ScalesManager.DispenseScaleParameters, _CurrentScaleParameters);
                            }
                        }
                        // The checkbox text is set whether or not the scale is enabled.
                        _EnabledCheckBoxContent = Resources.UseScaleForDispense;
                        break;

                    case E_ScalePurpose.Calibration:
                        IsCurrentScaleEnabled = _ScalesManager.CalibrationScaleEnabled;
                        if (IsCurrentScaleEnabled)
                        {
                            portName = _ScalesManager.CalibrationScalePortName;
                            scaleCodeIndex = AvailableScales.FindIndex(item => (item.ScaleCode.Equals(_ScalesManager.CalibrationScaleCode)));
                            if (scaleCodeIndex != -1)
                            {
                                SelectedScaleIndex = scaleCodeIndex;
                            }

                            if (!_ScalesManager.CalibrationScaleParameters.AreAllDefaultData)
                            {
                                Utilities.SynchronizeScaleParameters(_ScalesManager.CalibrationScaleParameters, _CurrentScaleParameters);
                            }
                        }
                        _EnabledCheckBoxContent = Resources.UseScaleForCalibration;
                        break;

                    case E_ScalePurpose.DispensesTest:
                        // Saved data for the dispenses test is loaded only when the suggestion
                        // flag is on. Otherwise the flag is switched on in the manager's memory
                        // and nothing is selected; it is persisted only if Save runs.
                        if (_ScalesManager.SuggestDispensesTestScaleDataEnabled)
                        {
                            IsCurrentScaleEnabled = _ScalesManager.DispensesTestScaleEnabled;
                            if (IsCurrentScaleEnabled)
                            {
                                portName = _ScalesManager.DispensesTestScalePortName;
                                scaleCodeIndex = AvailableScales.FindIndex(item => (item.ScaleCode.Equals(_ScalesManager.DispensesTestScaleCode)));
                                if (scaleCodeIndex != -1)
                                {
                                    SelectedScaleIndex = scaleCodeIndex;
                                }

                                if (!_ScalesManager.DispensesTestScaleParameters.AreAllDefaultData)
                                {
                                    Utilities.SynchronizeScaleParameters(_ScalesManager.DispensesTestScaleParameters, _CurrentScaleParameters);
                                }
                            }
                        }
                        else
                        {
                            //If no suggestion/preset is enabled ad initial setup, scale for dispenses test use MUST BE enabled
                            _ScalesManager.SuggestDispensesTestScaleDataEnabled = true;
                        }
                        // Dispenses test reuses the dispense checkbox text.
                        _EnabledCheckBoxContent = Resources.UseScaleForDispense;
                        break;

                    // An unhandled purpose leaves the checkbox text at its initial value and loads
                    // nothing.
                    default:
                        break;
                }

                // Selects the saved port by exact name. This can replace the index 0 chosen
                // automatically by the scale setter, and RefreshPorts keeps each name only once,
                // so at most one entry matches.
                for (int portIndex = 0; portIndex < AvailablePortsName.Count; portIndex++)
                {
                    if (AvailablePortsName[portIndex].Equals(portName))
                    {
                        SelectedPortIndex = portIndex;
                    }
                }

                //Command dfinitions
                SaveCommand = new BaseCommandRelay(() =>
                {//Actions
                    // Each case copies the choices on screen into the manager fields for this
                    // purpose and replaces the dispenser's driver for that purpose.
                    switch (_Purpose)
                    {
                        case E_ScalePurpose.Dispenses:
                            // The enabled flag is stored first, and the branch below reads it back
                            // from the manager.
                            _ScalesManager.DispensesScaleEnabled = IsCurrentScaleEnabled;
                            if (_ScalesManager.DispensesScaleEnabled)
                            {
                                // Indexes the port list directly; the enabler guarantees a
                                // selected port and scale whenever the scale is enabled.
                                _ScalesManager.DispensesScalePortName = _AvailablePortsName[SelectedPortIndex];
                                // Same utility that Initialize uses, with the arguments in the
                                // opposite order, so the working parameters go into the manager's
                                // stored set.
                                Utilities.SynchronizeScaleParameters(_CurrentScaleParameters, _ScalesManager.DispenseScaleParameters);
                                // Builds a new driver instance for the saved selection, separate
                                // from the temporary one used by the test.
                                VSerialScale scaleForDispenses = Utilities.GetNewScaleInstance(_AvailableScales[SelectedScaleIndex] as VSerialScale, _CurrentScaleParameters, _AvailablePortsName[SelectedPortIndex]);
                                // On failure the scale code is cleared and the driver is dropped,
                                // but the port name and parameters written above are kept.
                                if (scaleForDispenses != null)
                                {
                                    _ScalesManager.DispensesScaleCode = scaleForDispenses.ScaleCode;
                                    _DispenserParent.DispenseScaleDrv = scaleForDispenses as IDefaultScale;
                                    _Log.InfoFormat("_DispenserParent.DispenseScaleDrv properly set (Model = {0}, Port = {1})", scaleForDispenses.GetType().Name, scaleForDispenses.Port.PortName);

                                }
                                else
                                {
                                    _ScalesManager.DispensesScaleCode = "";
                                    _DispenserParent.DispenseScaleDrv = null;
                                    _Log.Warn("Unable to create a new instance for _DispenserParent.DispenseScaleDrv");
                                }
                            }
                            else
                            {
                                _ScalesManager.DispensesScaleCode = "";
                                _ScalesManager.DispensesScalePortName = "";
                                _DispenserParent.DispenseScaleDrv = null;
                            }
                            // Only the dispenses purpose updates HasScale. It follows the enabled
                            // flag even when no driver instance could be created.
                            _DispenserParent.CastedDispenserFeatures.HasScale = _ScalesManager.DispensesScaleEnabled;
                            break;

                        case E_ScalePurpose.Calibration:
                            _ScalesManager.CalibrationScaleEnabled = IsCurrentScaleEnabled;
                            if (_ScalesManager.CalibrationScaleEnabled)
                            {
                                // Same sequence as the dispenses case: port, parameters, new
                                // instance, then code and driver.
                                _ScalesManager.CalibrationScalePortName = _AvailablePortsName[SelectedPortIndex];
                                Utilities.SynchronizeScaleParameters(_CurrentScaleParameters, _ScalesManager.CalibrationScaleParameters);
                                VSerialScale ScaleForCalibration = Utilities.GetNewScaleInstance(_AvailableScales[SelectedScaleIndex] as VSerialScale, _CurrentScaleParameters, _AvailablePortsName[SelectedPortIndex]);
                                if (ScaleForCalibration != null)
                                {
                                    _ScalesManager.CalibrationScaleCode = ScaleForCalibration.ScaleCode;
                                    _DispenserParent.CalibrationScaleDrv = ScaleForCalibration as IDefaultScale;
                                    _Log.InfoFormat("_DispenserParent.CalibrationScaleDrv properly set (Model = {0}, Port = {1})", ScaleForCalibration.GetType().Name, ScaleForCalibration.Port.PortName);

                                }
                                else
                                {
                                    _DispenserParent.CalibrationScaleDrv = null;
                                    _Log.Warn("Unable to create a new instance for _DispenserParent.CalibrationScaleDrv");
                                }
                            }
                            else
                            {
                                _ScalesManager.CalibrationScaleCode = "";
                                _ScalesManager.CalibrationScalePortName = "";
                                _DispenserParent.CalibrationScaleDrv = null;
                            }
                            break;

                        case E_ScalePurpose.DispensesTest:
                            _ScalesManager.DispensesTestScaleEnabled = IsCurrentScaleEnabled;
                            if (_ScalesManager.DispensesTestScaleEnabled)
                            {
                                // Same sequence for the dispenses test scale.
                                _ScalesManager.DispensesTestScalePortName = _AvailablePortsName[SelectedPortIndex];
                                Utilities.SynchronizeScaleParameters(_CurrentScaleParameters, _ScalesManager.DispensesTestScaleParameters);
                                VSerialScale scaleForDispensesTest = Utilities.GetNewScaleInstance(_AvailableScales[SelectedScaleIndex] as VSerialScale, _CurrentScaleParameters, _AvailablePortsName[SelectedPortIndex]);
                                if (scaleForDispensesTest != null)
                                {
                                    _ScalesManager.DispensesTestScaleCode = scaleForDispensesTest.ScaleCode;
                                    _DispenserParent.DispensesTestScaleDrv = scaleForDispensesTest as IDefaultScale;
                                    _Log.InfoFormat("_DispenserParent.DispensesTestScaleDrv properly set (Model = {0}, Port = {1})", scaleForDispensesTest.GetType().Name, scaleForDispensesTest.Port.PortName);

                                }
                                else
                                {
                                    _DispenserParent.DispensesTestScaleDrv = null;
                                    _Log.Warn("Unable to create a new instance for _DispenserParent.DispensesTestScaleDrv");
                                }
                            }
                            else
                            {
                                _ScalesManager.DispensesTestScaleCode = "";
                                _ScalesManager.DispensesTestScalePortName = "";
                                _DispenserParent.DispensesTestScaleDrv = null;
                            }
                            break;

                        default:
                            break;
                    }

                    // Persists all manager changes, including any flag change made in Initialize;
                    // it runs for every purpose, the default case included.
                    _ScalesManager.Save();

                    // Result is set before the close request so that whatever handles the close
                    // sees Ok.
                    Result = E_TELREVEXScaleSelectionVMResult.Ok;
                    OnCloseRequired();
                },
                    () =>
                    {//Enabler condition
                        bool result = false;

                        if (!IsEnabled)
                        {
                            // A connection test is in progress: saving must wait until it ends.
                            result = false;
                        }
                        else if (IsCurrentScaleEnabled)
                        {
                            //Enabled case: should test be executed for info integrity verification
                            result = (SelectedPortIndex != -1 && SelectedScaleIndex != -1 && TestExecuted);
                        }
                        else
                        {
                            // With the scale disabled, saving needs no test and clears the stored
                            // code, port and driver for this purpose.
                            result = true;
                        }

                        return result;
                    },
                    _SynchronizationContext
                );
                (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "IsCurrentScaleEnabled");
                (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "SelectedPortIndex");
                (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "SelectedScaleIndex");
                (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "TestExecuted");


                // Has no enabler, so it can run at any time.
                UndoCommand = new BaseCommandRelay(() =>
                    {
                        // When the manager reports unsaved changes, Load is called again before
                        // closing, so in-memory edits such as the flag Initialize may set are not
                        // kept.
                        if (_ScalesManager.SaveNeeded)
                        {
                            _ScalesManager.Load();
                        }

                        Result = E_TELREVEXScaleSelectionVMResult.Undo;
                        OnCloseRequired();
                    },
                    _SynchronizationContext
                );

                // Starts the test without waiting for it; the task reports its progress through
                // TestStep.
                TestCommand = new BaseCommandRelay(() =>
                    {
                        RunTest();
                    },
                    () =>
                    {
                        // IsCurrentScaleEnabled is false while a test holds the scale, so this
                        // also stops a second test from starting.
                        return IsCurrentScaleEnabled && SelectedPortIndex != -1 && SelectedScaleIndex != -1;
                    },
                    _SynchronizationContext
                );
                (TestCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "IsCurrentScaleEnabled");
                (TestCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "SelectedPortIndex");
                (TestCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "SelectedScaleIndex");


                // Second half of the test: it tares the scale that RunTestOnNewThread connected,
                // then releases it.
                TareCommand = new BaseCommandRelay(
                    async () =>
                    {
                        try
                        {
                            TestStep = Resources.TareInProgress;
                            // Relies on _ScaleForComunicationTest being connected; the enabler
                            // allows this only after TestStep has been set to the prompt, and that
                            // happens only after a successful Connect.
                            E_TareResult result = await _ScaleForComunicationTest.TareAsync();

                            switch (result)
                            {
                                // Only a successful tare marks the test as executed and so
                                // unblocks SaveCommand.
                                case E_TareResult.Ok:
                                    TestStep = Resources.Ok;
                                    TestExecuted = true;
                                    break;

                                case E_TareResult.Failed:
                                default:
                                    // Failed and any other result leave TestExecuted false, so the
                                    // user has to run the whole test again.
                                    TestStep = Resources.TareFailed;
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            _Log.Error("Runtime error", ex);
                        }
                        finally
                        {
                            // Whatever the outcome, the handler is removed, the port is
                            // disconnected and the test instance is dropped, so each test opens a
                            // fresh connection. The weight display is cleared and the view is
                            // enabled again.
                            _ScaleForComunicationTest.WeightReceived -= _ScaleForComunicationTest_WeightReceived;
                            _ScaleForComunicationTest.Disconnect();
                            _ScaleForComunicationTest = null;
                            ScaleWeight = "";
                            IsEnabled = true;
                        }
                    },
                    () =>
                    {
                        // TestStep must be exactly the tare prompt; after the tare, TestStep
                        // changes to a result message and the command disables itself.
                        return (!String.IsNullOrEmpty(TestStep) && TestStep.Equals(Resources.CheckWeightAndTareScale));
                    },
                    _SynchronizationContext
                );
                (TareCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "TestStep");


                // Re-reads the machine's port names into the same collection.
                RefreshCOMPortsCommand = new BaseCommandRelay(() =>
                {
                    RefreshPorts();
                },
                    _SynchronizationContext
                );

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);

                throw;
            }
        }

        /// <summary>
        /// Start scale connection test execution
        /// </summary>
        private void RunTest()
        {
            try
            {
                //The connection test must not run on the Dispatcher thread:
                //a new thread MUST be used!
                Task taskTest = new Task(RunTestOnNewThread);
                // The task is started and not awaited; RunTestOnNewThread catches and logs its own
                // exceptions.
                taskTest.Start();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Execute connection test on a new thread
        /// </summary>
        private void RunTestOnNewThread()
        {
            try
            {
                // Builds the temporary scale from the current scale, parameters and port
                // selection; the test command's enabler ensures both indexes are set.
                _ScaleForComunicationTest = Utilities.GetNewScaleInstance(_AvailableScales[SelectedScaleIndex] as VSerialScale, _CurrentScaleParameters, _AvailablePortsName[SelectedPortIndex]);
                if (_ScaleForComunicationTest != null)
                {
                    // The view is disabled before connecting, which also disables Save and Test
                    // through IsCurrentScaleEnabled.
                    IsEnabled = false;

                    TestStep = Resources.ConnectionInProgress;
                    // Connect reports success as a bool; on false the view is enabled again and an
                    // error step is shown.
                    if (_ScaleForComunicationTest.Connect())
                    {
                        // The weight handler is attached only after a successful connection, and
                        // it is detached in the tare command's finally block.
                        _ScaleForComunicationTest.WeightReceived += _ScaleForComunicationTest_WeightReceived;
                        // Setting this prompt is what enables TareCommand.
                        TestStep = Resources.CheckWeightAndTareScale;
                    }
                    else
                    {
                        // The unconnected instance stays in the field until the next test replaces
                        // it or Dispose disconnects it.
                        TestStep = Resources.ScaleConnectionError;
                        IsEnabled = true;
                    }
                }
                else
                {
                    // No instance was created, so IsEnabled and TestStep stay as they were.
                    _Log.Warn("Unable to start test: scale is null");
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Refresh available serial ports
        /// </summary>
        private void RefreshPorts()
        {
            try
            {
                // Cleared in place rather than replaced, so views bound to this collection see the
                // change.
                AvailablePortsName.Clear();

                // GetPortNames returns the serial port names found on the machine; the Contains
                // check keeps each name only once.
                string[] ports = SerialPort.GetPortNames();
                foreach (string port in ports)
                {
                    if (!AvailablePortsName.Contains(port))
                    {
                        AvailablePortsName.Add(port);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the list may be left partly filled.
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion

        #region Event handlers


        private void CurrentScaleParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                //Some scale parameters was changed by user: test must be rerunned
                //before scale could be selected
                TestExecuted = false;
            }
            catch
            { }

        }

        #region Event handlers for _ScaleForComunicationTest

        /// <summary>
        /// Formats each reading in grams for display; for example, a weight of 12.5 is shown as
        /// "12.5 g".
        /// </summary>
        void _ScaleForComunicationTest_WeightReceived(object sender, WeightReceivedArgs pWeight)
        {
            try
            {
                ScaleWeight = pWeight.ScaleWeight.ToString() + " g";
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }


        #endregion
        #endregion

        #region IDisposable Members

        /// <summary>
        /// The new delegate removes the handler because delegates with the same target and method
        /// compare equal. A test scale that is still open is disconnected here, because only the
        /// tare command would otherwise release it.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (CurrentScaleParameters != null)
                {
                    CurrentScaleParameters.PropertyChanged -= new PropertyChangedEventHandler(CurrentScaleParameters_PropertyChanged);
                }

                if (_ScaleForComunicationTest != null)
                {
                    _ScaleForComunicationTest.WeightReceived -= _ScaleForComunicationTest_WeightReceived;
                    _ScaleForComunicationTest.Disconnect();
                    _ScaleForComunicationTest = null;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion
    }
}
