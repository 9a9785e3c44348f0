/*
 * Base driver for a colorant dispenser: it holds connection settings, calibration, canisters,
 * purge settings and can-height settings, and it runs formulas through a control, place-can,
 * elevator and dispense sequence. ControlAndDispenseFormula loops over pails. For each pail it
 * calls ControlForDispensing, which asks the host through events whether to go on, and then
 * DispenseFormula on a clone of the formula. DispenseQueue drains DispensingQueue in the same way
 * and waits on _WaitingForQueue, which queue changes, InterruptQueue and ForceStopWaitingOnQueue
 * signal. The Async methods run these on new threads, allowing one at a time through _AsyncBusy.
 * The constructor calls OnInitializeClass, which wires the queue change handler that wakes the
 * waiting loop.
 */
using System;
using hDispenserInterfaces;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using SelbeBex;
using LorleTor;

using VelvoVex.Properties;




namespace VelvoVex
{
	#region class VDispenser

	/// <summary>
	/// Supporting class for dispenser driving.
	/// </summary>
	[Serializable]
	public abstract partial class VDispenser : IDisposable, IHasConnectionSettings
	{


        #region protected attributes
        /// <summary>
        /// Protected attribute. Refreshing status thread timing.
        /// </summary>
        protected int _RefreshStatusInterval = 500;
        /// <summary>
        /// Protected attribute. Query if a Slave is connected.
        /// </summary>
        protected bool _SlaveConnected = false;
        /// <summary>
        /// Protected attribute. Actual formulation sorting mode.
        /// </summary>
        protected E_SortingMode _FormulaSortingMode = E_SortingMode.Descendent;
		/// <summary>
		/// Protected attribute. Actual formula that is being processed, read or simulated in the dispenser.
		/// </summary>
		protected DispensingFormula _ActualFormula = null;
        /// <summary>
        /// Public attribute. If an abort order has been sented.
        /// </summary>
        public bool _AbortSent = false;
        /// <summary>
        /// Protected attribute. Dispnser calibration data path.
        /// </summary>
        protected string _DataPath = null;
        /// <summary>
        /// Protected attribute. Calibration for the driver.
        /// </summary>
        protected IVolumetricCalibrationDataList _Calibration = new VolumetricCalibrationDataList();
        /// <summary>
        /// Protected attribute. Canister list object.
        /// </summary>
        protected CanisterList _Canisters = null;
        /// <summary>
        /// Protected attribute. Enabled to manage canisters list.
        /// </summary>
        protected bool _ManageCanisters = true;
        /// <summary>
        /// Protected attribute. Actual operation mode.
        /// </summary>
        protected E_DispenserMode _Mode = E_DispenserMode.NotInitialized;
        /// <summary>
        /// Protected attribute. Actual dispensing quantity confirmation mode.
        /// </summary>
        protected E_ConfirmRequestType _ConfirmPlaceType = E_ConfirmRequestType.PlaceCan;
        /// <summary>
        /// Protected attribute. Actual dispensing queue object.
        /// </summary>
        protected DispensingFormulaQueue _DispensingQueue = new DispensingFormulaQueue();
        /// <summary>
        /// Protected attribute. Diagnostic log path.
        /// </summary>
        protected string _DiagnosticLogPath = null;
        /// <summary>
        /// Protected attribute. Log Counter.
        /// </summary>
        protected int _LogCont = 0;
        /// <summary>
        /// Protected attribute. Board Initialization Counter.
        /// </summary>
        protected int _BoardInitializationCounter = 0;
        /// <summary>
        /// Protected attribute. DispenserStatus.
        /// </summary>
        protected IGetStatusResult _Status = null;
        /// <summary>
        /// Protected attribute. purge settings values.
        /// </summary>
        protected IPurgeSettingsList _PurgeSettings = null;
        /// <summary>
        /// Protected object for locked.
        /// </summary>
        protected object _LockObject = new object();
        /// <summary>
        /// Protected attribute. Waiting for queue AutoResetEvent object.
        /// </summary>
        protected AutoResetEvent _WaitingForQueue = new AutoResetEvent(false);
        /// <summary>
        /// Protected attribute. Parent list.
        /// </summary>
        protected VDispenserList _ParentList = null;
        /// <summary>
        /// Protected attribute. Colorants for the driver.
        /// </summary>
        protected AvailableColorants _Colorants = null;
        /// <summary>
        /// Protected attribute. DefaultDispensingType.
        /// </summary>
        protected E_DispensingType _DefaultDispensingType = E_DispensingType.NotSet;
        /// <summary>
        /// Protected attribute. Infrastructure translater object.
        /// </summary>
        protected TranslaterDrv _Translater = new TranslaterDrv();
        /// <summary>
        /// Protected attribute. True if driver and device supports socket connection.
        /// </summary>
        protected bool _AllowSocketConnection = false;
        /// <summary>
        /// Protected attribute. True if the serial port must always be autodetected.
        /// </summary>
        protected bool _AlwaysAutodetectSerialPort = false;
        /// <summary>
        /// Protected attribute. Hold connection infrastructure data.
        /// </summary>
        protected VConnectionSettings _ConnectionSettings = new VConnectionSettings(); 
        /// <summary>
        /// Protected attribute. LogInType.
        /// </summary>
        protected E_LoginType _LoginType = E_LoginType.CustomerAdministrator;
        /// <summary>
        /// Protected attribute. Setting for manage heights of elevator.
        /// </summary>
        protected VCanHeightManagementSettings _CanHeightManagementSettings = null;
        /// <summary>
        /// Protected attribute. True if the can sensor must be enabled again after dispensing.
        /// </summary>
        protected bool _NeedToReEnableCanSensorAfterDispensed = false;
        /// <summary>
        /// Protected attribute. True if the print report plugin is managed.
        /// </summary>
        protected bool _ManagePrintReportPlugin = false;
        /// <summary>
        /// Protected attribute. True if the customer production management plugin is managed.
        /// </summary>
        protected bool _ManageCustomerProductionManagementPlugin = false;
        /// <summary>
        /// Protected attribute. True if the dispensing queue must be interrupted.
        /// </summary>
        protected bool _InterruptQueue = false;
        /// <summary>
        /// Private attribute. True while an asynchronous operation is running.
        /// </summary>
        private bool _AsyncBusy = false;
        /// <summary>
        /// Private attribute. Arguments of the asynchronous ControlAndDispenseFormula.
        /// </summary>
        private ControlAndDispenseFormulaArgs _AsyncControlAndDispenseFormulaArgs = null;
        /// <summary>
        /// Private attribute. Result of the asynchronous ControlAndDispenseFormula.
        /// </summary>
        private ControlAndDispenseFormulaResult _AsyncControlAndDispenseFormulaResult = null;
        /// <summary>
        /// Private attribute. Formula of the asynchronous DispenseFormula.
        /// </summary>
        private DispensingFormula _AsyncDispenseFormulaArgs = null;
        /// <summary>
        /// Private attribute. Report of the asynchronous DispenseFormula.
        /// </summary>
        private DispensingFormulaReport _AsyncDispenseFormulaResult = null;
		#endregion // protected attributes

        #region public properties

        /// <summary>
        /// Protected property. COM port number held by the connection settings.
        /// </summary>
        protected int _ComPortNumber
        {
            // The port is stored inside _ConnectionSettings, so assigning a new ConnectionSettings
            // object also changes the port this property and ComPortNumber report.
            get { return _ConnectionSettings.ComPortNumber; }
            set { _ConnectionSettings.ComPortNumber = value; }
        }

        /// <summary>
        /// Public property. True if user must be advised when multi canister is not optimized.
        /// </summary>
        public virtual bool AdviseIfNotOptimizedMultiCanister
        {
            // The base driver always asks for the advice; a derived driver can override this to
            // turn it off.
            get { return true; }
        }

        /// <summary>
        /// Public property. Canister list.
        /// </summary>
        public virtual CanisterList Canisters
        {
            get { return _Canisters; }
            set { _Canisters = value; }
        }

        /// <summary>
        /// Public property. Enabled to manage canisters list.
        /// </summary>
        public virtual bool ManageCanisters
        {
            get { return _ManageCanisters; }
            set
            {
                // Setting true with no list creates one bound to this driver and initializes it.
                // Setting false keeps any existing list.
                _ManageCanisters = value;
                if (_ManageCanisters && _Canisters == null)
                {
                    _Canisters = new CanisterList(this);
                    _Canisters.InitCanisters();
                }
            }
        }

        /// <summary>
        /// Public property. Number of canisters.
        /// </summary>
        public virtual int NumberOfCanisters
        {
            get
            {
                // With no canister list the count is 0, which also makes every circuit number fail
                // the 1..Count range checks in ManageTolerances and ManageDispensingType.
                if (_Canisters != null) return _Canisters.Count;
                return 0;
            }
            set
            {
                try
                {
                    // The list is rebuilt only when it is missing or the count differs. With 8
                    // canisters, setting 8 does nothing, while setting 12 calls InitCanisters(12)
                    // on the existing list.
                    if (_Canisters == null || value != _Canisters.Count)
                    {
                        if (_Canisters == null) _Canisters = new CanisterList(this);
                        _Canisters.InitCanisters(value);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Public property. Dispenser data path.
        /// </summary>
        public virtual string DataPath
        {
            get { return _DataPath; }
            set
            {
                // Exactly one trailing separator is removed, so "C:\Data\" becomes "C:\Data". Null
                // and empty values are stored unchanged.
                string Path = value;
                if (Path != null && Path.Length > 0)
                {
                    if (Path[Path.Length - 1] == '\\' || Path[Path.Length - 1] == '/') Path = Path.Substring(0, Path.Length - 1);
                }
                _DataPath = Path;

                // Once the driver is initialized, a new path reloads every calibration entry at
                // once. Before initialization only the path is stored.
                if (Mode != E_DispenserMode.NotInitialized && Calibration != null) Calibration.LoadAll();
            }
        }

        /// <summary>
        /// Public property. Calibration for the driver.
        /// </summary>
        public virtual IVolumetricCalibrationDataList Calibration
        {
            get { return _Calibration; }
            set { _Calibration = value; }
        }

        /// <summary>
        /// Public property. Actual operation mode.
        /// </summary>
        public virtual E_DispenserMode Mode
        {
            get { return _Mode; }
            set
            {
                // Changes from or to NotInitialized are ignored, and so are repeated values. This
                // setter can therefore never move the driver out of NotInitialized, and ChangeMode
                // then reports false.
                if (_Mode != value && _Mode != E_DispenserMode.NotInitialized && value != E_DispenserMode.NotInitialized)
                {
                    DispenserModeChangedEventArgs e = new DispenserModeChangedEventArgs();
                    e.PreviousMode = _Mode;
                    // OnDispenserModeChanging may return a different mode than requested. That
                    // returned mode is what gets stored and reported as ActualMode, and
                    // OnDispenserModeChanged skips the event if it equals the previous mode.
                    _Mode = OnDispenserModeChanging(value);
                    e.ActualMode = _Mode;
                    OnDispenserModeChanged(e);
                }
            }
        }

        /// <summary>
        /// Public property. Board Initialization Counter.
        /// </summary>
        public virtual int BoardInitializationCounter
        {
            get { return _BoardInitializationCounter; }
            set { _BoardInitializationCounter = value; }
        }

        /// <summary>
        /// Public property. Dispenser status.
        /// </summary>
        public virtual IGetStatusResult Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        /// <summary>
        /// Public property. True if the dispenser works in demo mode.
        /// </summary>
        public virtual bool DemoMode
        {
            // The getter is also true while the settings are retrying in demo mode. The setter
            // writes only DemoMode, so setting false during such a retry still reads back true.
            get { return _ConnectionSettings.DemoMode || _ConnectionSettings.RetryingInDemoMode; }
            set { _ConnectionSettings.DemoMode = value; }
        }

        /// <summary>
        /// Public property. Refreshing status thread timing.
        /// </summary>
        public virtual int RefreshStatusInterval
        {
            get { return _RefreshStatusInterval; }
            set { _RefreshStatusInterval = value; }
        }

        /// <summary>
        /// Public property. Actual formula.
        /// </summary>
        public virtual DispensingFormula ActualFormula
        {
            get { return _ActualFormula; }
            set { _ActualFormula = value; }
        }

        /// <summary>
        /// Public property. Actual formulation sorting mode.
        /// </summary>
        public virtual E_SortingMode FormulationSortingMode
        {
            get { return _FormulaSortingMode; }
            set { _FormulaSortingMode = value; }
        }

        /// <summary>
        /// Public property. COM port number.
        /// </summary>
        public virtual int ComPortNumber
        {
            // Read-only here; the port changes through _ComPortNumber or through
            // ConnectionSettings, for example after autodetection.
            get { return _ComPortNumber; }
        }

        /// <summary>
        /// Public property. Diagnostic log path.
        /// </summary>
        public virtual string DiagnosticLogPath
        {
            get { return _DiagnosticLogPath; }
            set
            {
                string Path = value;
                if (Path != null && Path.Length > 0)
                {
                    // Trailing separators are trimmed the same way as DataPath. LogOnFile combines
                    // this path with the monthly file name.
                    if (Path[Path.Length - 1] == '\\' || Path[Path.Length - 1] == '/') Path = Path.Substring(0, Path.Length - 1);
                }
                _DiagnosticLogPath = Path;
            }
        }

        /// <summary>
        /// Public property. Purge settings values.
        /// </summary>
        public virtual IPurgeSettingsList PurgeSettings
        {
            get { return _PurgeSettings; }
            set { _PurgeSettings = value; }
        }

        /// <summary>
        /// Public property. Actual dispensing quantity confirmation mode.
        /// </summary>
        public virtual E_ConfirmRequestType ConfirmPlaceCanType
        {
            get { return _ConfirmPlaceType; }
            set { _ConfirmPlaceType = value; }
        }

        /// <summary>
        /// Public property. Parent list.
        /// </summary>
        public virtual VDispenserList ParentList
        {
            get { return _ParentList; }
            set { _ParentList = value; }
        }

        /// <summary>
        /// Public property. Index of this dispenser in the parent list, -1 if not found.
        /// </summary>
        public virtual int ParentListDispenserIndex
        {
            get
            {
                // Stays -1 when there is no parent list, the list is empty or IndexOf throws.
                // Otherwise the value comes straight from IndexOf.
                int Index = -1;
                try
                {
                    if (_ParentList != null && _ParentList.Count > 0) return _ParentList.IndexOf(this);
                }
                catch
                { }
                return Index;
            }
        }

        /// <summary>
        /// Public property. Dispensing queue.
        /// </summary>
        public virtual DispensingFormulaQueue DispensingQueue
        {
            get { return _DispensingQueue; }
            set { _DispensingQueue = value; }
        }

        /// <summary>
        /// Public property. Colorants for the driver.
        /// </summary>
        public virtual AvailableColorants Colorants
        {
            get { return _Colorants; }
            set { _Colorants = value; }
        }

        /// <summary>
        /// Public property. DefaultDispensingType.
        /// </summary>
        public virtual E_DispensingType DefaultDispensingType
        {
            get { return _DefaultDispensingType; }
            set { _DefaultDispensingType = value; }
        }

        /// <summary>
        /// Public property. Infrastructure translater object.
        /// </summary>
        public virtual TranslaterDrv Translater
        {
            get { return _Translater; }
            set { _Translater = value; }
        }

        /// <summary>
        /// Public property. True if driver and device supports socket connection.
        /// </summary>
        public virtual bool AllowSocketConnection
        {
            // Read-only; a derived driver sets _AllowSocketConnection. When it is false,
            // OpenConnectionWithSettings rewrites a saved socket mode to serial port.
            get { return _AllowSocketConnection; }
        }

        /// <summary>
        /// Public property. True if the serial port must always be autodetected.
        /// </summary>
        public virtual bool AlwaysAutodetectSerialPort
        {
            // When true, OpenConnectionWithSettings autodetects the serial port even if the saved
            // settings do not ask for it.
            get { return _AlwaysAutodetectSerialPort; }
        }

        /// <summary>
        /// Public property. Connection infrastructure data.
        /// </summary>
        public virtual VConnectionSettings ConnectionSettings
        {
            get { return _ConnectionSettings; }
            set { _ConnectionSettings = value; }
        }

        /// <summary>
        /// Public property. LogInType.
        /// </summary>
        public virtual E_LoginType LoginType
        {
            get { return _LoginType; }
            set { _LoginType = value; }
        }

        /// <summary>
        /// Public property. True if shared canister events are handled.
        /// </summary>
        public virtual bool SharedCanisterEventsManaged
        {
            get
            {
                bool result = false;
                try
                {
                    // True as soon as a handler is attached to either shared canister event; they
                    // are the same events that OnSharedCanisterRequest and
                    // OnSharedCanisterSendNeeded raise.
                    result = (SharedCanisterRequest != null || SharedCanisterSendNeeded != null);
                }
                catch
                { }
                return result;
            }
        }

        /// <summary>
        /// Public property. Setting for manage heights of elevator.
        /// </summary>
        public virtual VCanHeightManagementSettings CanHeightManagementSettings
        {
            get { return _CanHeightManagementSettings; }
            set { _CanHeightManagementSettings = value; }
        }

        /// <summary>
        /// Public property. True if the print report plugin is managed.
        /// </summary>
        public virtual bool ManagePrintReportPlugin
        {
            get { return _ManagePrintReportPlugin; }
            set { _ManagePrintReportPlugin = value; }
        }

        /// <summary>
        /// Public property. True if the customer production management plugin is managed.
        /// </summary>
        public virtual bool ManageCustomerProductionManagementPlugin
        {
            get { return _ManageCustomerProductionManagementPlugin; }
            set { _ManageCustomerProductionManagementPlugin = value; }
        }

        /// <summary>
        /// Public static property. Driver version.
        /// </summary>
        public static string DispenserDriverVersion
        {
            get
            {
                try
                {
                    // Windows Forms reports the product version of the running application, so the
                    // value follows the host executable rather than this class.
                    return Application.ProductVersion;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        #endregion // public properties

		#region 	 ------------	Public Methods	--------------

        #region public functions
		
		/// <summary>
		/// Public method. Shows Connection Settings Window. 
		/// </summary>
		/// <returns>
		/// E_ConnectionSettingsResult.ConnectionSettingsOK if user accept.
		/// </returns>
		public virtual DialogResult ShowConnectionSettings(frmConnectionSettingsArgs pArgs)
		{
			try
			{
                // A null argument becomes a normal call bound to this driver, and arguments
                // without a driver get this one, so the dialog always has a driver to edit.
                if (pArgs == null) pArgs = new frmConnectionSettingsArgs(this, frmConnectionSettingsArgs.E_ConnectionSettingsFormReason.NormalCall);
                else if (pArgs.Drv == null) pArgs.Drv = this;

                frmConnectionSettings cs = new frmConnectionSettings(pArgs);
                cs.ShowDialog();
                cs.Dispose();

                // The return value of ShowDialog is not used; the result is whatever the dialog
                // wrote into pArgs.Result before closing.
                return pArgs.Result;
                
            }
			catch(Exception ex)
			{
				throw ex;
			}
			
		}

        public virtual DialogResult ShowConnectionSettings()
        {
            try
            {
                // Same as passing null: a normal-reason call bound to this driver.
                return ShowConnectionSettings(null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

		/// <summary>
		/// Public method. Change the dispenser operation mode.
		/// </summary>
		/// <param name="pNewMode"> New dispenser operation mode. </param>
		/// <returns>true if OK</returns>
		public virtual bool ChangeMode(E_DispenserMode pNewMode)
		{
			try
			{
				// Goes through the Mode setter, so the mode-changing hook and the changed event
				// run here.
				Mode = pNewMode;
                // True when the mode ended up as requested, including when it already was. False
                // when the setter ignored the change because NotInitialized was involved, or when
                // OnDispenserModeChanging chose another mode.
                return (_Mode == pNewMode);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}


        public virtual ControlFormulaResult ControlFormula(DispensingFormula pFormula)
        {
            try
            {
                // The whole check is delegated to Utilities.ControlFormula with this driver.
                // ControlForDispensing acts on the eResult it returns.
                return Utilities.ControlFormula(pFormula, this);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        public virtual void ManageTolerances(DispensingFormula pFormula)
		{
			try
			{
				// Circuits are 1-based, so only lines with a circuit from 1 to Canisters.Count get
				// tolerances. Tolerances already set on a line are kept.
				for(int i=0; i<pFormula.Count; i++)
				{
					if(pFormula[i].Circuit > 0 && pFormula[i].Circuit <= this.Canisters.Count)
					{
						if(pFormula[i].AdviseTolerance == null)
							pFormula[i].AdviseTolerance = (DispensingTolerance)((DispensingTolerance)this.Calibration.GetItemFromCircuit(pFormula[i].Circuit).AdviseTolerance).Clone(); 
						if(pFormula[i].MaximumTolerance == null)
							pFormula[i].MaximumTolerance = (DispensingTolerance)((DispensingTolerance)this.Calibration.GetItemFromCircuit(pFormula[i].Circuit).MaximumTolerance).Clone();
					}
				}
			}
			catch
			{}
		}


        /// <summary>
        /// Controls if is possible to dispense synchronized formula's in the dispenser and execute it. 
        /// </summary>
        /// <param name="pCDFormula"></param>
        /// <returns></returns>
        public virtual ControlAndDispenseFormulaResult ControlAndDispenseFormula(ControlAndDispenseFormulaArgs pCDFormula)
		{
			try
			{
                #region _rit_226 fix
                ControlAndDispenseFormulaResult Result = null;
                // A formula with no dispensing type takes the driver default before any pail is
                // controlled or dispensed.
                if (pCDFormula.Formula.DispensingType == E_DispensingType.NotSet)
                {
                    pCDFormula.Formula.DispensingType = DefaultDispensingType;
                }

                // A partial result from an earlier run is continued in place, so reports and
                // counters from earlier pails are kept.
                if (pCDFormula.PartialResult != null)
                {
                    Result = pCDFormula.PartialResult;                    
                }
                else
                {
                    Result = new ControlAndDispenseFormulaResult(pCDFormula.ID);

                    // A fresh multi-pail run always restarts at pail 1, whatever CurrentPail held.
                    // A value of 0 or less is left as it is.
                    if (!pCDFormula.SingleCanDispensing && pCDFormula.CurrentPail > 0)
                    {
                        pCDFormula.CurrentPail = 1;
                    }

                }
                Result.SingleCanDispensing = pCDFormula.SingleCanDispensing;

                // The result is padded with null reports so that report index = pail - 1. For
                // example, resuming at CurrentPail 4 with one stored report adds nulls at indexes
                // 1 and 2, and pail 4's report then lands at index 3.
                for (int i = Result.Count; i < (pCDFormula.CurrentPail - 1); i++)
                {
                    Result.Add((DispensingFormulaReport)null);
                }

                int TotalToDispense = 0;

                // For single-can dispensing the end bound equals CurrentPail, so the loop below
                // runs exactly one pail; CurrentPail 3 gives i = 2 only. Otherwise a positive
                // PartialTotalPails overrides TotalPails.
                if (pCDFormula.SingleCanDispensing)
                {
                    TotalToDispense = pCDFormula.CurrentPail;
                }
                else
                {
                    if (pCDFormula.PartialTotalPails > 0)
                    {
                        TotalToDispense = pCDFormula.PartialTotalPails;
                    }
                    else
                    {
                        TotalToDispense = pCDFormula.TotalPails;
                    }
                }
                #endregion

                // When not initialized nothing is dispensed, but the Terminated event is still
                // raised and the result, possibly only padding, is returned.
                if (_Mode != E_DispenserMode.NotInitialized)
				{
                    // The formula takes the run's ID, so each clone dispensed below carries the
                    // same ID as the result.
                    pCDFormula.Formula.ID = pCDFormula.ID;

                    bool eventResult = false;

					// ControlForDispensing switches to Dispense mode, so the mode from before the
					// run is kept here and restored after the loop.
					E_DispenserMode ActualMode = _Mode;

                    OnControlAndDispenseFormulaStarted(new ControlAndDispenseFormulaEventArgs(pCDFormula, Result));

					// The loop stops at the first pail whose control is refused or whose
					// dispensing does not end with Ok.
					for(int i=(pCDFormula.CurrentPail - 1); i<TotalToDispense && !eventResult; i++)
					{
                        pCDFormula.CurrentPail = (i + 1);

                        // A refused control adds no report for that pail and counts neither as
                        // dispensed nor as interrupted.
                        bool ControlResult = ControlForDispensing(pCDFormula);

                        eventResult = !ControlResult;

                        if (!eventResult)
                        {
                            StartingTerminatedDispensingEventArgs sde = new StartingTerminatedDispensingEventArgs(pCDFormula.Formula, E_StartingTerminatedDispensing.Starting, true, (i + 1), pCDFormula.TotalPails);
                            OnStartingTerminatedDispensing(sde);

                            pCDFormula.Formula.CurrentCan = pCDFormula.CurrentPail;
                            pCDFormula.Formula.TotalCans = pCDFormula.TotalPails;
                            
                            // Each pail dispenses a clone, so changes DispenseFormula makes to the
                            // formula do not carry over to the next pail.
                            DispensingFormulaReport dFormulaReport = this.DispenseFormula((DispensingFormula)pCDFormula.Formula.Clone());

                            Result.Add(dFormulaReport);

                            sde.Operation = E_StartingTerminatedDispensing.Terminated;
                            sde.Report = dFormulaReport;
                            // Only E_DispenseResult.Ok counts as dispensed; any other result adds
                            // one to Interrupted and ends the loop.
                            sde.Successful = (dFormulaReport.eResult == E_DispenseResult.Ok);
                            if (sde.Successful) Result.TotalDispensed++;
                            else Result.Interrupted++;

                            // The same event object is raised again with Operation set to
                            // Terminated; OnStartingTerminatedDispensing uses that value to
                            // re-enable the can sensor.
                            OnStartingTerminatedDispensing(sde);

                            // The bound is read again after every pail, so a handler that changes
                            // PartialTotalPails or TotalPails during the run changes how many
                            // pails are done.
                            if (!pCDFormula.SingleCanDispensing)
                            {
                                if (pCDFormula.PartialTotalPails > 0) TotalToDispense = pCDFormula.PartialTotalPails;
                                else TotalToDispense = pCDFormula.TotalPails;
                            }

                            eventResult = !sde.Successful;
						}
					}

                    // Compared with TotalPails, not the partial count. Dispensing 2 of 5 pails
                    // with PartialTotalPails 2 gives TotalDispensed 2 and AllDispensed false.
                    Result.AllDispensed = (Result.TotalDispensed == pCDFormula.TotalPails);

                    if (_Mode != ActualMode) ChangeMode(ActualMode);		
				}
				OnControlAndDispenseFormulaTerminated(new ControlAndDispenseFormulaEventArgs(pCDFormula,Result));
				return Result;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}



        public bool ControlForDispensing(DispensingFormula pFormula)
        {
            try
            {
                // Any exception from the control sequence becomes false, the same value as a
                // cancel.
                return this.ControlForDispensing(new ControlAndDispenseFormulaArgs(pFormula), true);
            }
            catch
            {
                return false;
            }
        }

        public bool ControlForDispensing()
        {
            // Runs with empty arguments, so the place-can events see a new argument object rather
            // than a real formula.
            return this.ControlForDispensing(new ControlAndDispenseFormulaArgs(), false);
        }

        /// <summary>
        /// Advise of place can and alert for more cans needed. Valid for SMS
        /// </summary>
        /// <param name="pFormula"></param>
        /// <returns></returns>
        public bool ControlForDispensing(ControlAndDispenseFormulaArgs pCDFormula)
        {
            return this.ControlForDispensing(pCDFormula, true);
        }
        
        /// <summary>
        /// Advise of place can and alert for more cans needed. Valid for SMS
        /// </summary>
        /// <param name="pFormula"></param>
        /// <returns></returns>
        public bool ControlForDispensing(ControlAndDispenseFormulaArgs pCDFormula, bool pControlFormula)
        {
            // EventResult true means stop. The method returns its negation, so true means the can
            // is in place and dispensing may go on.
            bool AlertForMoreCanNeeded = true;
            bool EventResult = false;

            try
            {
                // The flag is cleared for each pail. Only the IgnoreCanSensor choice below sets it
                // again, and the Terminated dispensing event reads it.
                _NeedToReEnableCanSensorAfterDispensed = false;

                AlertForMoreCanNeeded = true;
                EventResult = false;

                _NeedToReEnableCanSensorAfterDispensed = false;

                // The formula check repeats while the handler answers Retry. DispenseAnyway goes
                // on despite the failed check, and any other answer cancels the pail.
                while (AlertForMoreCanNeeded && !EventResult)
                {
                    ControlFormulaResult cf = ControlFormula(pCDFormula.Formula);
                    if (cf.eResult == E_ControlFormulaResult.DispensingOk)
                    {
                        AlertForMoreCanNeeded = false;
                        EventResult = false;
                    }
                    else
                    {
                        DispensigFormulaControlFailedEventArgs dfcfea = new DispensigFormulaControlFailedEventArgs(pCDFormula.Formula, cf);
                        OnDispensigFormulaControlFailed(dfcfea);

                        switch (dfcfea.Result)
                        {
                            case E_DispensigFormulaControlFailed.Retry:
                                AlertForMoreCanNeeded = true;
                                EventResult = false;
                                break;
                            case E_DispensigFormulaControlFailed.DispenseAnyway:
                                AlertForMoreCanNeeded = false;
                                EventResult = false;
                                break;
                            default:
                                AlertForMoreCanNeeded = false;
                                EventResult = true;
                                break;
                        }

                    }
                }

                if (!EventResult)
                {
                    // Dispense mode is entered before the place-can prompts;
                    // ControlAndDispenseFormula restores the previous mode at the end of the run.
                    if (_Mode != E_DispenserMode.Dispense) ChangeMode(E_DispenserMode.Dispense);

                    if (!EventResult)
                    {
                        // Any alarm is restored before asking for the can; the return value is not
                        // checked here, since IsInAlarm is checked again after confirmation.
                        RestoreAlarm();

                        PlaceCanEventArgs pce = new PlaceCanEventArgs(pCDFormula.CurrentPail, pCDFormula.TotalPails, pCDFormula.Formula);
                        OnBeforePlaceCan(pce);
                        // A BeforePlaceCan handler that sets Handled skips confirmation and
                        // AfterPlaceCan and makes this method return false, so the pail is not
                        // dispensed.
                        EventResult = pce.Handled;

                        if (!EventResult)
                        {
                            AlertForMoreCanNeeded = true;
                            // Confirmation is asked again until the dispenser is ready, the user
                            // cancels, an alarm cannot be restored, or the can-height steps fail.
                            while (AlertForMoreCanNeeded)
                            {
                                ConfirmRequestEventArgs e = new ConfirmRequestEventArgs(_ConfirmPlaceType, false, pCDFormula);
                                OnConfirmRequest(e);

                                // A false ConfirmResult cancels the pail at once.
                                if (e.ConfirmResult)
                                {
                                    #region Can Height Management
                                    // Can-height steps run only for a formula with lines that are
                                    // not all dispensed externally, with settings present,
                                    // supported and enabled. Otherwise the code goes straight to
                                    // the readiness check.
                                    if (pCDFormula.Formula.Count > 0
                                        && !(pCDFormula.Formula.IsAllExternally)
                                        && _CanHeightManagementSettings != null 
                                        && _CanHeightManagementSettings.IsSupported 
                                        && _CanHeightManagementSettings.Enabled
                                        )
                                    {
                                        CanHeightItem item = null;
                                        DispensingFormulaInformation formulaInfo = pCDFormula.Formula.Information;
                                        if (formulaInfo != null)
                                        {
                                            // The formula information's CanHeight is tested right
                                            // after this search; zero or less means no usable
                                            // height, and the handler decides what to do.
                                            item = _CanHeightManagementSettings.SearchCanHeightItemAndManageFormulaInformation(pCDFormula.Formula);

                                            if (formulaInfo.CanHeight <= 0)
                                            {
                                                CanHeightItemNotFoundEventArgs chinfe = new CanHeightItemNotFoundEventArgs(item);
                                                OnCanHeightItemNotFound(chinfe);

                                                switch (chinfe.Result)
                                                {
                                                    // Ignore, and any unlisted answer, raises the
                                                    // elevator until the can sensor, without a height
                                                    // check.
                                                    case E_CanHeightItemNotFoundResult.Ignore:
                                                    default:
                                                        MoveElevator(E_SMSPLiftArg.Up, true);
                                                        break;
                                                    case E_CanHeightItemNotFoundResult.Cancel:
                                                        EventResult = true;
                                                        break;
                                                    // The handler's item supplies code, capacity and
                                                    // height for the formula. A new can not yet listed
                                                    // is added, and the settings are saved. The elevator
                                                    // is not moved in this branch.
                                                    case E_CanHeightItemNotFoundResult.NewCanCalibrated:
                                                        formulaInfo.CanCode = chinfe.Item.CanCode;
                                                        formulaInfo.CanCapacity = chinfe.Item.CanCapacity;
                                                        formulaInfo.CanHeight = chinfe.Item.CanHeight;

                                                        if (chinfe.Item.IsNewCan && _CanHeightManagementSettings.Cans.IndexOf(chinfe.Item) < 0) _CanHeightManagementSettings.AddCan(chinfe.Item);
                                                        _CanHeightManagementSettings.Save();
                                                        break;
                                                    case E_CanHeightItemNotFoundResult.CalibrateCanHeight:
                                                        // Calibration saves the can but leaves the elevator
                                                        // up; a failed calibration cancels the pail.
                                                        EventResult = !CalibrateCanHeight(item, true, false);
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                bool MoveElevatorToCan = true;
                                                // Repeats only when the height check fails and the
                                                // handler answers Retry; every other outcome leaves
                                                // the loop after one move.
                                                while (MoveElevatorToCan == true)
                                                {
                                                    MoveElevatorToCan = false;

                                                    MoveElevatorToCanHeightArgs mecha = new MoveElevatorToCanHeightArgs(item);
                                                    MoveElevatorToCanHeightResult mechr = this.MoveElevatorToCanHeight(mecha);
                                                    if (mechr != null)
                                                    {
                                                        switch (mechr.Result)
                                                        {
                                                            case E_MoveElevatorToCanHeightResult.Done:
                                                                // The detected height must fall inside the tolerance
                                                                // for the can height, and the can sensor must see
                                                                // the can. For example, height 200 with tolerance 5
                                                                // accepts 195 through 205.
                                                                double itol = _CanHeightManagementSettings.Tolerance.GetToleranceG(mechr.Item.CanHeight);

                                                                if (
                                                                    mechr.DetectedCanHeight >= (mechr.Item.CanHeight - itol) && mechr.DetectedCanHeight <= (mechr.Item.CanHeight + itol)
                                                                    && mechr.DetectedCanSensor
                                                                    )
                                                                {
                                                                }
                                                                else
                                                                {
                                                                    #region chch_fail
                                                                    CanHeightItemCheckFailedEventArgs chchfe = new CanHeightItemCheckFailedEventArgs(mechr);
                                                                    this.OnCanHeightItemCheckFailed(chchfe);
                                                                    switch (chchfe.Result)
                                                                    {
                                                                        case E_CanHeighItemCheckFailedResult.Cancel:
                                                                            EventResult = true;
                                                                            break;
                                                                        case E_CanHeighItemCheckFailedResult.Retry:
                                                                            MoveElevatorToCan = true; ;
                                                                            break;
                                                                        case E_CanHeighItemCheckFailedResult.IgnoreCanSensor:
                                                                            // The sensor is disabled only when the status
                                                                            // reports no can. The flag makes
                                                                            // OnStartingTerminatedDispensing re-enable it once
                                                                            // this pail's dispensing ends.
                                                                            if (!_Status.CanSensor)
                                                                            {
                                                                                _NeedToReEnableCanSensorAfterDispensed = true;

                                                                                this.TemporaryCanSensorEnableSet(false);
                                                                            }
                                                                            break;
                                                                        case E_CanHeighItemCheckFailedResult.GotoCanSensor:
                                                                            MoveElevator(E_SMSPLiftArg.Up, true);
                                                                            break;
                                                                        case E_CanHeighItemCheckFailedResult.CalibrateCanHeight:
                                                                            EventResult = !this.CalibrateCanHeight(item, true, false);
                                                                            break;
                                                                        default:
                                                                            EventResult = true;
                                                                            break;
                                                                    }
                                                                    #endregion
                                                                }
                                                                break;
                                                            // Failed, Cancel and any unknown result all cancel
                                                            // the pail; Cancel is listed apart but does the
                                                            // same.
                                                            case E_MoveElevatorToCanHeightResult.Failed:
                                                            default:
                                                                EventResult = true;
                                                                break;
                                                            case E_MoveElevatorToCanHeightResult.Cancel:
                                                                EventResult = true;
                                                                break;
                                                        }//switch
                                                    }//if else
                                                    else
                                                    {
                                                        // A driver that returns no result cancels the pail.
                                                        EventResult = true;
                                                    }
                                                }//while
                                            }

                                        }//if
                                    }

                                    if (EventResult)
                                    {
                                        AlertForMoreCanNeeded = false;
                                    }
                                    #endregion

                                    #region can sensor not detected
                                    if (!EventResult)
                                    {

                                        // Ready ends the confirmation loop with success. Otherwise
                                        // an alarm leads to the restore loop, and a plain
                                        // not-ready state asks for confirmation again.
                                        if (IsReadyToDispense(true))
                                        {
                                            AlertForMoreCanNeeded = false;
                                            EventResult = false;
                                        }
                                        else if (IsInAlarm(false))
                                        {
                                            AlertForMoreCanNeeded = true;
                                            while (AlertForMoreCanNeeded)
                                            {
                                                DispenserInAlarmEventArgs ale = new DispenserInAlarmEventArgs();
                                                OnDispenserInAlarm(ale);
                                                // The handler chooses between restoring again after
                                                // a failed restore and giving up, which cancels the
                                                // pail.
                                                if (ale.TryToRestore)
                                                {
                                                    if (RestoreAlarm())
                                                    {
                                                        AlertForMoreCanNeeded = false;
                                                        EventResult = false;
                                                    }
                                                    else
                                                    {
                                                        AlertForMoreCanNeeded = true;
                                                        EventResult = false;
                                                    }
                                                }
                                                else
                                                {
                                                    AlertForMoreCanNeeded = false;
                                                    EventResult = true;
                                                }
                                            }
                                            // After a successful restore the confirmation loop
                                            // runs again, so the user confirms the can once more
                                            // before readiness is checked again.
                                            AlertForMoreCanNeeded = !EventResult;
                                        }
                                        else
                                        {
                                            AlertForMoreCanNeeded = true;
                                            EventResult = false;
                                        }
                                    }
                                    #endregion
                                }
                                else
                                {
                                    AlertForMoreCanNeeded = false;
                                    EventResult = true;
                                }
                            }
                            if (!EventResult)
                            {
                                OnAfterPlaceCan(pce);
                                // An AfterPlaceCan handler that sets Handled cancels the pail
                                // after the can was accepted.
                                EventResult = pce.Handled;
                            }
                        }
                    }
                }

                return !EventResult;
            }
            catch
            {
                return false;
            }

        }


        /// <summary>
        /// Not all dispenser drivers implements this function.
        /// </summary>
        /// <returns></returns>
        public virtual MoveElevatorToCanHeightResult MoveElevatorToCanHeight(MoveElevatorToCanHeightArgs pArgs)
        {
            try
            {
                // The result carries the item even when the code below throws; in that case its
                // other fields are left as the constructor set them.
                MoveElevatorToCanHeightResult mechr = new MoveElevatorToCanHeightResult(pArgs.Item);

                try
                {
                    bool b = false;
                    if (_CanHeightManagementSettings != null && _CanHeightManagementSettings.IsSupported)
                    {
                        // Elevator position = sensor height - can height + offset. For example,
                        // sensor 400 mm, can 150 mm and offset 10 mm give 260 mm.
                        b = this.MoveElevatorAt((_CanHeightManagementSettings.CanSensorHeightMm - pArgs.Item.CanHeight) + _CanHeightManagementSettings.OffsetAfterCanSensorMm, true);
                    }

                    // The detected height is the reverse of that formula: sensor height - current
                    // position. Without can-height settings this line throws, and the inner catch
                    // returns the partly filled result.
                    mechr.DetectedCanHeight = (_CanHeightManagementSettings.CanSensorHeightMm - GetCurrentElevatorPositionMm());
                    if (this.DemoMode)
                    {
                        // In demo mode the detected height equals the item's height, so the
                        // tolerance check in ControlForDispensing passes.
                        mechr.DetectedCanHeight = pArgs.Item.CanHeight;
                    }

                    mechr.DetectedCanSensor = _Status.CanSensor;

                    // Done needs a successful move and a non-negative height. Otherwise
                    // _AbortSent, which MoveElevatorUnderCanSensor clears after its own abort,
                    // tells a cancel apart from a failure. The base MoveElevatorAt returns false,
                    // so the base driver never reports Done.
                    if (b && mechr.DetectedCanHeight >= 0) mechr.Result = E_MoveElevatorToCanHeightResult.Done;
                    else if (_AbortSent) mechr.Result = E_MoveElevatorToCanHeightResult.Cancel;
                    else mechr.Result = E_MoveElevatorToCanHeightResult.Failed;
                }
                catch
                {
                }

                return mechr;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Call GetCurrentElevatorPositionMm of new MS (WGSIDispenser2011_05_REV01) version.
        /// </summary>
        /// <returns></returns>
        public virtual double GetCurrentElevatorPositionMm()
        {
            try
            {
                // Refreshes the position from the device by default.
                return this.GetCurrentElevatorPositionMm(true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Not all dispenser drivers implements this function.
        /// </summary>
        /// <returns></returns>
        public virtual double GetCurrentElevatorPositionMm(bool pRefreshFromDevice)
        {
            // -1 means the position is not available; callers treat any negative value as unknown.
            return -1;
        }

        /// <summary>
        /// Call MoveElevator of new MS (WGSIDispenser2011_05_REV01) version.
        /// </summary>
        /// <param name="pMovementType"></param>
        /// <returns></returns>
        public virtual bool MoveElevator(E_SMSPLiftArg pMovementType)
        {
            try
            {
                // Waits for the movement to finish by default.
                return this.MoveElevator(pMovementType, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Not all dispenser drivers implements this function.
        /// It starts the stepper motor board mounted on the elevator in the indicated direction.
        /// </summary>
        /// <param name="pMovementType"></param>
        /// <param name="pWaitUntilComplete"></param>
        /// <returns></returns>
        public virtual bool MoveElevator(E_SMSPLiftArg pMovementType, bool pWaitUntilComplete)
        {
            // The base driver has no elevator; false tells callers the movement did not happen.
            return false;
        }

        /// <summary>
        /// Not all dispenser drivers implements this function.
        /// The elevator is moved to the indicated height.
        /// </summary>
        /// <param name="pMm"></param>
        /// <param name="pWaitUntilComplete"></param>
        /// <returns></returns>
        public virtual bool MoveElevatorAt(double pMm, bool pWaitUntilComplete)
        {
            // The base driver returns false, which sends MoveElevatorUnderCanSensor to its
            // fallback and makes MoveElevatorToCanHeight report Failed or Cancel.
            return false;
        }

        /// <summary>
        /// Not all dispenser drivers implements this function.
        /// If CanSensor is detected the elevator is lowerd until the detected height or if not detected until the elevator is in down position.
        /// If not detected the elevator continues:
        ///    - If pWaitUntilComplete == true moves downward for 3 seconds, after that the comand is aborted
        ///    - If pWaitUntilComplete == false moves downward until it stops   
        /// </summary>
        /// <param name="pWaitUntilComplete"></param>
        /// <returns></returns>
        public virtual bool MoveElevatorUnderCanSensor(bool pWaitUntilComplete)
        {
            bool b = false;

            try
            {
                // Returns false if the status cannot be refreshed, because the can sensor reading
                // below comes from _Status.
                if (RefreshStatus())
                {
                    if (_Status.CanSensor)
                    {
                        double d = GetCurrentElevatorPositionMm(true);
                        bool abort = true;
                        
                        if (d >= 0)
                        {
                            // A position above 50 mm moves 50 mm lower; from 180 mm the target is
                            // 130 mm. A position from 0 to 50 mm goes fully down. A position of
                            // exactly 0 is already at the bottom.
                            if (d > 0)
                            {
                                if ((d - 50) > 0) 
                                {
                                    if (MoveElevatorAt((d - 50), pWaitUntilComplete)) b = true;
                                    else abort = false;
                                }
                                else
                                {
                                    b = MoveElevator(E_SMSPLiftArg.Down, pWaitUntilComplete);
                                }
                            }
                            else b = true;
                        }
                        else abort = false;

                        if (!abort && !b)
                        {
                            if (pWaitUntilComplete)
                            {
                                // Starts a downward move without waiting, lets it run three
                                // seconds, then aborts it. _AbortSent is cleared so this stop is
                                // not later taken as a user cancel.
                                b = MoveElevator(E_SMSPLiftArg.Down, false);
                                if (b)
                                {
                                    Thread.Sleep(3000);
                                    Abort();
                                    _AbortSent = false;
                                    b = true;
                                }
                            }
                            else
                            {
                                b = MoveElevator(E_SMSPLiftArg.Down, false);
                            }
                        }
                    }
                    else
                    {
                        b = true;
                    }
                }
            }
            catch
            {
                b = false;
            }

            return b;
        }
        
        /// <summary>
        /// Moves down the elevator, then moves it up to the CanSensor's height and saves the data for can height in database. Moves down the elevator at the end.
        /// If pSaveIfSuccessful is set to true(default) the new values will save also in database.
        /// </summary>
        /// <param name="pItem"></param>
        /// <returns></returns>
        public virtual bool CalibrateCanHeight(CanHeightItem pItem)
        {
            // Saves an identified item and moves the elevator down at the end.
            return this.CalibrateCanHeight(pItem, true, true);
        }

        /// <summary>
        /// Moves down the elevator, then moves it up to the CanSensor's height and saves the data for can height in database. Moves down the elevator at the end.
        /// If pSaveIfSuccessful is set to true(default) the new values will save also in database.
        /// </summary>
        /// <param name="pItem"></param>
        /// <returns></returns>
        public virtual bool CalibrateCanHeight(CanHeightItem pItem, bool pSaveIfSuccessful)
        {
            // Always moves the elevator down at the end.
            return this.CalibrateCanHeight(pItem, pSaveIfSuccessful, true);
        }

        /// <summary>
        /// Moves down the elevator, then moves it up to the CanSensor's height and saves the data for can height in database. If pMoveDownAfterCalibration is set to true(default) will move down the elevator at the end.
        /// If pSaveIfSuccessful is set to true(default) the new values will save also in database.
        /// </summary>
        /// <param name="pItem"></param>
        /// <returns></returns>
        public virtual bool CalibrateCanHeight(CanHeightItem pItem, bool pSaveIfSuccessful, bool pMoveDownAfterCalibration)
        {
            bool b = false;

            try
            {
                // Returns false without moving anything when the can-height settings are missing
                // or disabled.
                if (_CanHeightManagementSettings != null && _CanHeightManagementSettings.Enabled)
                {
                    if (pItem == null) pItem = new CanHeightItem();

                    // Goes fully down, pauses 200 ms, then goes up until the can sensor, so the
                    // height is always measured from an upward approach.
                    this.MoveElevator(E_SMSPLiftArg.Down, true);
                    Thread.Sleep(200);
                    this.MoveElevator(E_SMSPLiftArg.Up, true);
                    if (_Status.CanSensor)
                    {
                        double d = GetCurrentElevatorPositionMm(true);

                        if (d >= 0)
                        {
                            // Can height = sensor height - elevator position; position 250 under a
                            // 400 mm sensor gives 150 mm. Zero or less is treated as failure.
                            double d2 = (_CanHeightManagementSettings.CanSensorHeightMm - d);

                            if (d2 > 0)
                            {
                                pItem.CanHeight = d2;
                                b = true;

                                // Only an item with a code, a description or a capacity is stored;
                                // an item not yet listed is added before saving.
                                if (pSaveIfSuccessful && (pItem.CanCode != "" || pItem.CanDescription != "" || pItem.CanCapacity > 0))
                                {
                                    if (_CanHeightManagementSettings.Cans.IndexOf(pItem) < 0) 
                                        _CanHeightManagementSettings.AddCan(pItem);
                                    _CanHeightManagementSettings.Save();
                                }

                            }
                        }
                    }

                    // The final lowering does not wait, so the method can return while the
                    // elevator is still moving.
                    if(pMoveDownAfterCalibration) this.MoveElevator(E_SMSPLiftArg.Down, false);

                }
            }
            catch
            {
                b = false;
            }

            return b;
        }


        public void DispenseQueue()
        {
            try
            {
                // Ends on its own once the queue is empty.
                this.DispenseQueue(true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected virtual void GoDispenseQueueMode()
        {
            try
            {
                // Keeps waiting for new elements after the queue empties, until InterruptQueue is
                // called.
                this.DispenseQueue(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected virtual void DispenseQueue(bool pEndAutomatically)
        {
            bool Started = false;
            E_DispenserMode BackupMode = _Mode;
            try
            {
                // A call made while a run is busy does nothing here, but still raises
                // DispensingQueueTerminated below.
                if (!_DispensingQueue.IsBusy)
                {
                    
                    OnDispensingQueueStarting();
                    _DispensingQueue.IsBusy = true;
                    Started = true;



                    // When not initialized, the busy flag is set and cleared again and no element
                    // is dispensed.
                    if (_Mode != E_DispenserMode.NotInitialized)
                    {
                        // A stale interrupt request from an earlier run is cleared, and the
                        // dispenser waits in StandBy between elements.
                        _InterruptQueue = false;
                        BackupMode = _Mode;
                        ChangeMode(E_DispenserMode.StandBy);

                        // In automatic mode the loop ends when the queue is empty. In queue mode
                        // it ends only when interrupted.
                        while ((_DispensingQueue.Count > 0 || !pEndAutomatically) && !_InterruptQueue)
                        {
                            if (_DispensingQueue.Count > 0)
                            {
                                DispensingQueueElement e = _DispensingQueue.CurrentQueueElement;

                                DispensingQueueElementStartingEventArgs sea = new DispensingQueueElementStartingEventArgs();
                                sea.QueueElement = e;
                                OnDispensingQueueElementStarting(sea);
                                // A starting handler that sets Handled skips the element without
                                // dequeuing it. Automatic mode then stops, while queue mode offers
                                // the same element again on the next pass.
                                if (!sea.Handled)
                                {

                                    ControlAndDispenseFormulaResult r = this.ControlAndDispenseFormula(e.CDFormula);
                                    e.CDReport = r;

                                    DispensingQueueElementTerminatedEventArgs dea = new DispensingQueueElementTerminatedEventArgs();
                                    dea.QueueElement = e;
                                    dea.Result = r;
                                    OnDispensingQueueElementTerminated(dea);

                                    // An element that ended with interrupted pails stops an
                                    // automatic run; queue mode goes on with the next element. A
                                    // refused control counts as neither, so the automatic run
                                    // continues.
                                    if (!r.AllDispensed && _DispensingQueue.CurrentQueueElement.CDReport.Interrupted > 0) 
                                        _InterruptQueue = pEndAutomatically;

                                    // The element leaves the queue only after its Terminated
                                    // event, so handlers still see it as the current element.
                                    _DispensingQueue.Dequeue();
                                }
                                else
                                {
                                    _InterruptQueue = pEndAutomatically;
                                }
                            }
                            else
                            {
                                OnDispensingQueueStartWaiting();

                                // Reset clears a signal left by an earlier change, so the thread
                                // sleeps until the next queue change, interrupt or forced wake-up.
                                _WaitingForQueue.Reset();
                                _WaitingForQueue.WaitOne();

                                OnDispensingQueueStopWaiting();
                            }
                        }

                        // Restores the mode from before the run, which ControlAndDispenseFormula
                        // may have left as StandBy.
                        ChangeMode(BackupMode);
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the busy flag and mode are restored and the exception is
                // rethrown; DispensingQueueTerminated is not raised in this case.
                if (Started)
                {
                    _DispensingQueue.IsBusy = false;
                    try { ChangeMode(BackupMode); }
                    catch { }
                }
                throw ex;
            }

            // The busy flag of a run started here is cleared after the try block, so its
            // Terminated event sees the queue as not busy.
            if (Started) _DispensingQueue.IsBusy = false;

            try
            {
                OnDispensingQueueTerminated();
            }
            catch
            {
            }

        }

        public virtual void InterruptQueue()
        {
            try
            {
                // Only a busy queue is interrupted. The Set wakes a waiting loop so it sees the
                // flag; a loop busy dispensing stops after the current element.
                if (_DispensingQueue.IsBusy)
                {
                    _InterruptQueue = true;
                    _WaitingForQueue.Set();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public virtual void ForceStopWaitingOnQueue()
        {
            try
            {
                // Wakes a waiting loop without asking it to stop; in queue mode it finds the queue
                // empty and waits again.
                _WaitingForQueue.Set();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The queue events are raised by the On methods below, which swallow handler exceptions so
        /// a faulty handler cannot stop the queue.
        /// </summary>
        public virtual event DispensingQueueElementStartingEventHendler DispensingQueueElementStarting;
        public virtual event DispensingQueueElementTerminatedEventHendler DispensingQueueElementTerminated;
        public virtual event EventHandler DispensingQueueStarting;
        public virtual event EventHandler DispensingQueueTerminated;
        public virtual event EventHandler DispensingQueueStartWaiting;
        public virtual event EventHandler DispensingQueueStopWaiting;


        protected virtual void OnDispensingQueueStarting()
        {
            try
            {
                if (DispensingQueueStarting != null) DispensingQueueStarting(this, EventArgs.Empty);
            }
            catch
            {
            }
        }

        protected virtual void OnDispensingQueueTerminated()
        {
            try
            {
                if (DispensingQueueTerminated != null) DispensingQueueTerminated(this, EventArgs.Empty);
            }
            catch
            {
            }
        }

        protected virtual void OnDispensingQueueStartWaiting()
        {
            try
            {
                if (DispensingQueueStartWaiting != null) DispensingQueueStartWaiting(this, EventArgs.Empty);
            }
            catch
            {
            }
        }

        protected virtual void OnDispensingQueueStopWaiting()
        {
            try
            {
                if (DispensingQueueStopWaiting != null) DispensingQueueStopWaiting(this, EventArgs.Empty);
            }
            catch
            {
            }
        }

        protected virtual void OnDispensingQueueElementStarting(DispensingQueueElementStartingEventArgs pArgs)
        {
            try
            {
                if (DispensingQueueElementStarting != null) DispensingQueueElementStarting(this, pArgs);
            }
            catch
            {
            }
        }

        protected virtual void OnDispensingQueueElementTerminated(DispensingQueueElementTerminatedEventArgs pArgs)
        {
            try
            {
                if (DispensingQueueElementTerminated != null) DispensingQueueElementTerminated(this, pArgs);
            }
            catch
            {
            }
        }
     


        private void _DispensingQueue_GenericChanged(object sender, DispensingQueueElementGenericChangedEventArgs e)
        {
            try
            {
                // Any change to a queue element wakes the waiting loop, but only while a run is
                // busy; otherwise the signal would wait until the next Reset.
                if (_DispensingQueue.IsBusy) _WaitingForQueue.Set();

            }
            catch
            {
            }
        }



        public virtual void ManageDispensingType(DispensingFormula pFormula)
        {
            try
            {
                // Lines with no type take the formula's type, so the formula type is settled
                // first.
                if (pFormula.DispensingType == E_DispensingType.NotSet) pFormula.DispensingType = this.DefaultDispensingType;

                for (int i = 0; i < pFormula.Count; i++)
                {
                    // Purge formulas ignore canister settings and give every line the formula
                    // type, or Volumetric when the formula has none.
                    if (!pFormula.IsPurgeFormula)
                    {
                        if (pFormula[i].DispensingType == E_DispensingType.NotSet)
                        {
                            // A canister default takes precedence over the formula type. Lines
                            // with an out-of-range circuit keep NotSet.
                            if (pFormula[i].Circuit > 0 && pFormula[i].Circuit <= _Canisters.Count)
                            {
                                if (_Canisters.GetItemFromCircuit(pFormula[i].Circuit).Settings.DefaultDispensingType != E_DispensingType.NotSet)
                                    pFormula[i].DispensingType = _Canisters.GetItemFromCircuit(pFormula[i].Circuit).Settings.DefaultDispensingType;
                                else
                                    pFormula[i].DispensingType = pFormula.DispensingType;
                            }

                            try
                            {
                                if (pFormula[i].DispensingType == E_DispensingType.Combined)
                                {
                                    int Circuit = pFormula[i].Circuit;
                                    if (Circuit > 0 && Circuit <= _Canisters.Count)
                                    {
                                        Canister c = _Canisters.GetItemFromCircuit(Circuit);

                                        if (c.Settings.CombinedUnderThresholdDispensingType != E_DispensingType.NotSet)
                                        {
                                            double Threshold = this.Calibration.GetItemFromCircuit(Circuit).GravimetricAutoCalibrationThrG;
                                            // Combined lines below the circuit's gravimetric
                                            // threshold switch to the canister's fallback type.
                                            // For example, threshold 2.0 g and ReqG 1.5 g switch,
                                            // while 2.0 g stays Combined. An exception only skips
                                            // this step.
                                            if (pFormula[i].ReqG < Threshold) pFormula[i].DispensingType = c.Settings.CombinedUnderThresholdDispensingType;
                                        }
                                    }
                                }
                            }
                            catch
                            { }
                        }
                    }
                    else
                    {
                        if (pFormula.DispensingType == E_DispensingType.NotSet)
                        {
                            pFormula[i].DispensingType = E_DispensingType.Volumetric;
                        }
                        else
                        {
                            pFormula[i].DispensingType = pFormula.DispensingType;
                        }

                    }


                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }




        protected virtual void LogObjectOnFile(object pLogObj)
        {
            try
            {
                string LogString = "";
                #region log object

                // Nothing is logged without a diagnostic path.
                if (this._DiagnosticLogPath != null && this._DiagnosticLogPath != "")
                {
                    if (pLogObj is string) LogString = (string)pLogObj;
                    else if (pLogObj is SPDiagnostic)
                    {
                        SPDiagnostic Diag = (SPDiagnostic)pLogObj;

                        // A diagnostic object is written only when it has sent messages. It is
                        // then reset, so each line counts the messages since the previous one.
                        // Other object types log an empty string, which LogOnFile ignores.
                        if (Diag.SentMSG > 0)
                        {
                            LogString = "Diagnostic" + "\t";
                            LogString += "SentMSG:" + Diag.SentMSG.ToString() + "\t";
                            LogString += "ExecutedMSG:" + Diag.ExecutedMSG.ToString() + "\t";
                            // Failed = sent - executed; 120 sent and 117 executed log FailedMSG:3.
                            LogString += "FailedMSG:" + (Diag.SentMSG - Diag.ExecutedMSG).ToString() + "\t";
                            LogString += "NotExecutedMSG:" + Diag.NotExecutedMSG.ToString() + "\t";
                            LogString += "NackErrors:" + Diag.NackErrors.ToString() + "\t";
                            LogString += "NoAnswerErrors:" + Diag.NoAnswerErrors.ToString() + "\t";
                            LogString += "OtherErrors:" + Diag.OtherErrors.ToString();
                            Diag.Reset();
                        }
                    }

                    LogOnFile(LogString);
                }
                #endregion
            }
            catch
            {
            }

        }


        public virtual void LogOnFile(string pLogString)
        {
            try
            {
                // One log file per month, named year.month with no leading zero on the month.
                string FileName = DateTime.Now.Year.ToString() + "." + DateTime.Now.Month.ToString();

                if (pLogString != "")
                {
                    #region Log string on file

                    // With no diagnostic path this combination throws, and the catch drops the
                    // entry.
                    FileName = Path.Combine(this._DiagnosticLogPath, FileName + ".log");

                    if (!Directory.Exists(this._DiagnosticLogPath)) Directory.CreateDirectory(this._DiagnosticLogPath);

                    // The counter numbers entries across calls and files for the life of this
                    // instance.
                    this._LogCont++;

                    // The lock serializes appends from threads sharing this driver instance.
                    lock (_LockObject)
                    {
                        using (StreamWriter LogFile = File.AppendText(FileName))
                        {
                            // Entry fields are tab-separated: counter, short date, long time,
                            // milliseconds, text.
                            string Entry = this._LogCont.ToString() + "\t" + DateTime.Now.ToShortDateString().ToString() + "\t" + DateTime.Now.ToLongTimeString().ToString() + "\t" + DateTime.Now.Millisecond.ToString() + "\t" + pLogString;

                            LogFile.WriteLine(Entry);
                            LogFile.Close();
                        }
                    }


                    #endregion
                }

            }
            catch
            {
            }
        }


        #endregion // public functions

        #endregion	// ------------	Public Methods	--------------


        #region protected functions

        /// <summary>
        /// Protected method. Initializes the COM port number and the queue events.
        /// </summary>
        protected virtual void OnInitializeClass()
        {
            // The starting port comes from the application default settings. The queue handler
            // must be wired here, or the waiting queue loop would never wake on new elements.
            _ComPortNumber = Properties.Settings.Default.DefaultComPort;
            _DispensingQueue.ElementGenericChanged += new DispensingQueueElementGenericChangedEventHendler(_DispensingQueue_GenericChanged);
        }

        /// <summary>
        /// Not all dispenser drivers implements this function.
        /// Temporarily enables or disables the can sensor.
        /// </summary>
        /// <param name="pEnable"></param>
        protected virtual void TemporaryCanSensorEnableSet(bool pEnable)
        {
        }

        /// <summary>
        /// Called before the operation mode changes. Returns the mode to set.
        /// </summary>
        /// <param name="pNewMode"></param>
        /// <returns></returns>
        protected virtual E_DispenserMode OnDispenserModeChanging(E_DispenserMode pNewMode)
        {
            // The base accepts the requested mode; an override may return another one, which the
            // Mode setter stores instead.
            return pNewMode;
        }

        #endregion // protected functions


        #region extern interface
        #region IDispenser Members

        #region special functions
        /// <summary>
        /// Public virtual constructor.
        /// </summary>
        public VDispenser()
        {
            // Because OnInitializeClass is virtual, a derived override runs before the derived
            // constructor body has set any of its own fields.
            OnInitializeClass();
        }

        /// <summary>
        /// Public method. Shows a calibration dialog to calibrate can height.
        /// </summary>
        /// <returns></returns>
        public virtual DialogResult ShowCanHeightCalibration()
        {
            try
            {
                // Cancel is returned without a dialog unless the driver is initialized and
                // can-height management is supported.
                DialogResult dr = DialogResult.Cancel;

                if (Mode != E_DispenserMode.NotInitialized && _CanHeightManagementSettings != null && _CanHeightManagementSettings.IsSupported)
                {
                    frmCanHeightCalibration frm = new frmCanHeightCalibration(new frmCanHeightCalibrationArgs(this));
                    dr = frm.ShowDialog();
                    frm.Dispose();
                }
                return dr;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Public method. Attemps to open the connection with the current connection settings.
        /// </summary>
        public virtual bool OpenConnectionWithSettings(string pDataPath)
        {
            bool result = false;
            try
            {
                // Setting DataPath can reload calibration. Any exception, including one from
                // opening, returns false.
                this.DataPath = pDataPath;
                result = this.OpenConnectionWithSettings();
            }
            catch 
            { result = false; }
            return result;
        }


        /// <summary>
        /// Public method. Attemps to open the connection with the current connection settings.
        /// </summary>
        public virtual bool OpenConnectionWithSettings()
        {
            bool result = false;
            try
            {
                // Connection settings are read from "Connection" under DataPath, so DataPath must
                // be set first; a null path throws and gives false.
                _ConnectionSettings.XmlPath = Path.Combine(this.DataPath, "Connection");
                _ConnectionSettings.Load();

                bool bRetry = true;
                // Opening repeats as long as the connection-failed handling asks for a retry.
                while (bRetry && !result)
                {
                    bRetry = false;

                    // A saved socket mode on a driver without socket support is switched to serial
                    // port and written back.
                    if (_ConnectionSettings.CommunicationMode == E_CommunicationMode.Socket && !_AllowSocketConnection)
                    {
                        _ConnectionSettings.CommunicationMode = E_CommunicationMode.SerialPort;
                        _ConnectionSettings.Save();
                    }

                    switch (_ConnectionSettings.CommunicationMode)
                    {
                        case E_CommunicationMode.Socket:
                            result = this.OpenConnection(_ConnectionSettings.SocketSettings);
                            break;
                        case E_CommunicationMode.SerialPort:
                        default:
                            if (_ConnectionSettings.AutodetectSerialPort || _AlwaysAutodetectSerialPort)
                            {
                                int apn = _ConnectionSettings.ComPortNumber;
                                result = this.OpenConnectionWithAutodetect(_ConnectionSettings.ComPortNumber, _ConnectionSettings.DemoMode || _ConnectionSettings.RetryingInDemoMode);
                                // A detected port that differs from the saved one is written back
                                // to the connection settings.
                                if (result && apn != this.ComPortNumber)
                                {
                                    _ConnectionSettings.ComPortNumber = this.ComPortNumber;
                                    _ConnectionSettings.Save();
                                }
                            }
                            else
                            {
                                result = this.OpenConnection(_ConnectionSettings.ComPortNumber, _ConnectionSettings.DemoMode || _ConnectionSettings.RetryingInDemoMode);
                            }
                            break;
                    }


                    if (!result)
                    {
                        ConnectionFailedEventArgs cfe = new ConnectionFailedEventArgs();
                        // OnConnectionFailed may show the settings dialog, and its answer decides
                        // whether to retry.
                        this.OnConnectionFailed(cfe);
                        bRetry = cfe.Retry;
                    }
                }
            }
            catch
            { result = false; }

            return result;
        }

        /// <summary>
        /// Public method. Attemps to open the connection and updates the com port number if is changed.
        /// </summary>
        /// <returns> true if connection has open </returns>
        public virtual bool OpenConnectionWithAutodetect(int pPortNumber, bool pDemoMode, string pDataPath)
        {
            try
            {
                // Sets DataPath first, which may reload calibration.
                this.DataPath = pDataPath;
                return OpenConnectionWithAutodetect(pPortNumber, pDemoMode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Public method. Attemps to open the connection and goes to StandBy operation mode.
        /// </summary>
        /// <returns> true if connection has open </returns>
        public virtual bool OpenConnectionWithAutodetect(bool pDemoMode)
        {
            try
            {
                int PortNumber = this.ComPortNumber;
                bool Result = this.OpenConnectionWithAutodetect(PortNumber, pDemoMode);
                // Unlike OpenConnectionWithSettings, a changed port is saved to the application
                // default settings that OnInitializeClass reads.
                if (Result && PortNumber != this.ComPortNumber)
                {
                    Properties.Settings.Default.DefaultComPort = this.ComPortNumber;
                    Properties.Settings.Default.Save();
                }
                return Result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Public method. Attemps to open the connection with Autodetect in the DataPath given.
        /// </summary>
        /// <returns> true if connection has open </returns>
        public virtual bool OpenConnectionWithAutodetect(bool pDemoMode, string pDataPath)
        {
            try
            {
                this.DataPath = pDataPath;
                return this.OpenConnectionWithAutodetect(pDemoMode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public virtual bool OpenConnection(int pPortNumber, bool pDemoMode, string pDataPath)
        {
            // Sets DataPath, which may reload calibration, before opening on the given port.
            this.DataPath = pDataPath;
            return this.OpenConnection(pPortNumber, pDemoMode);
        }

        /// <summary>
        /// Public method. Shows the advanced settings dialog window.
        /// </summary>
        public virtual void ShowAdvancedSettings()
        {
            try
            {
                // Passes false to the advanced settings overload.
                this.ShowAdvancedSettings(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// For future development.
        /// </summary>
        /// <returns></returns>
        public virtual bool ControlForExtCanisterFull()
        {
            // The base driver always reports the external canister as not full.
            return true;
        }

        /// <summary>
        /// Not all drivers implement this function. If driver doesn't implement it, don't raise an exception, just return false to alert that it does nothing.
        /// </summary>
        /// <returns></returns>
        public virtual bool DispenserMultiCanisterCustomOptimization(VDispenser pDrv, DispensingFormula pFormula, int pIndex, ref int pFavoriteCircuit, List<int> pAvailableCanisters)
        {
            // False tells the caller that no custom optimization was made.
            return false;
        }

        /// <summary>
        /// Not all drivers implement this function. If driver doesn't implement it, don't raise an exception, 
        /// just return true, otherwise if an exception is raised the plugin print report cannot be used.
        /// </summary>
        /// <returns></returns>
        public virtual bool LoadPrintReportPlugin(string pPluginPath, string pInterfaceName)
        {
            return true;
        }

        /// <summary>
        /// Not all drivers implement this function. If driver doesn't implement it, don't raise an exception, 
        /// just return true, otherwise if an exception is raised the plugin print report cannot be used.
        /// </summary>
        /// <returns></returns>
        public virtual bool LoadCustomerProductionManagementPlugin(string pInterfaceName)
        {
            return true;
        }

        #endregion special functions

        #region events

        /// <summary>
        /// Most events below are raised by On methods without a try block, so a handler exception
        /// reaches the caller.
        /// </summary>
        public virtual event DispenserModeChangedEventHandler DispenserModeChanged;
        public virtual event SlaveConnectionChangedEventHandler SlaveConnectionChanged;
        public virtual event StatusRefreshedEventHandler StatusRefreshed;
		public virtual event SteadyWeightRequestEventHandler SteadyWeightRequest;
		public virtual event SteadyWeightRequestEventHandler TareScaleRequest;
		public virtual event OverDispensedEventHandler OverDispensed;
		public virtual event ConfirmRequestEventHandler ConfirmRequest;
		public virtual event StartingTerminatedDispensingEventHandler StartingTerminatedDispensing;
		public virtual event DispensigFormulaControlFailedEventHandler DispensigFormulaControlFailed;
		public virtual event DispenserInAlarmEventHandler DispenserInAlarm;
		public virtual event ControlAndDispenseFormulaEventHandler ControlAndDispenseFormulaStarted;
		public virtual event ControlAndDispenseFormulaEventHandler ControlAndDispenseFormulaTerminated;
		public virtual event PlaceCanEventHandler BeforePlaceCan;
		public virtual event PlaceCanEventHandler AfterPlaceCan;
		public virtual event AnomalousReportEventHandler AnomalousReport;
        public virtual event ConnectionFailedEventHandler ConnectionFailed;
        public virtual event SharedCanisterRequestEventHandler SharedCanisterRequest;
        public virtual event SharedCanisterSendNeededEventHandler SharedCanisterSendNeeded;
        public virtual event CanHeightItemNotFoundEventHandler CanHeightItemNotFound;
        public virtual event CanHeightItemCheckFailedEventHandler CanHeightItemCheckFailed;

        public virtual event EventHandler ShowCanisterNeeded;



        protected virtual bool IsShowCanisterNeededEventHandled()
        {
            bool result = false;

            try
            {
                // The check is wrapped so a failure counts as not handled.
                result = (ShowCanisterNeeded != null);
            }
            catch
            { }

            return result;
        }

        protected virtual void OnShowCanisterNeeded()
        {
            try
            {
                // Raised only when a handler is attached; handler exceptions are swallowed.
                if (this.IsShowCanisterNeededEventHandled()) this.ShowCanisterNeeded(this, EventArgs.Empty);
            }
            catch
            { }
        }


        protected virtual void OnBeforePlaceCan(PlaceCanEventArgs e)
        {
            try
            {
                // ControlForDispensing reads Handled on this object after the handler returns.
                if (this.BeforePlaceCan != null) this.BeforePlaceCan(this, e);
            }
            catch
            { }

        }

        protected virtual void OnAfterPlaceCan(PlaceCanEventArgs e)
        {
            try
            {
                if (this.AfterPlaceCan != null) this.AfterPlaceCan(this, e);
            }
            catch
            { }

        }


        protected virtual void OnControlAndDispenseFormulaStarted(ControlAndDispenseFormulaEventArgs e)
        {
            try
            {
                if (this.ControlAndDispenseFormulaStarted != null) this.ControlAndDispenseFormulaStarted(this, e);
            }
            catch
            { }
        }

        protected virtual void OnControlAndDispenseFormulaTerminated(ControlAndDispenseFormulaEventArgs e)
        {
            try
            {
                if (this.ControlAndDispenseFormulaTerminated != null) this.ControlAndDispenseFormulaTerminated(this, e);
            }
            catch
            { }
        }


        #region evenmankak onf
        protected virtual void OnDispenserModeChanged(DispenserModeChangedEventArgs e)
        {
            // Nothing is raised when the mode chosen by OnDispenserModeChanging equals the
            // previous one.
            if (this.DispenserModeChanged != null && e.ActualMode != e.PreviousMode)
                this.DispenserModeChanged(this, e);
        }

        protected virtual void OnSlaveConnectionChanged(SlaveConnectionChangedEventArgs e)
        {
            if (this.SlaveConnectionChanged != null)
                this.SlaveConnectionChanged(this, e);
        }

        protected virtual void OnStatusRefreshed()
        {
            if (this.StatusRefreshed != null)
                this.StatusRefreshed(this, new StatusRefreshedEventArgs(_Status));
        }

        protected virtual void OnSteadyWeightRequest(SteadyWeightRequestEventArgs e)
        {
            if (this.SteadyWeightRequest != null)
            {
                // The handler starts from a cleared result, so one that sets nothing reports
                // failure with weight 0.
                e.eventResult.Succesful = false;
                e.eventResult.IsInTimeOut = false;
                e.eventResult.Weight = 0;
                e.eventResult.SteadyTime = 0;
                this.SteadyWeightRequest(this, e);

            }
            else
            {
                // Without a handler the request ends as a time-out with weight 0; SteadyTime is
                // left as it was.
                e.eventResult.Weight = 0;
                e.eventResult.Succesful = false;
                e.eventResult.IsInTimeOut = true;
            }
        }

        protected virtual void OnTareScaleRequest(SteadyWeightRequestEventArgs e)
        {
            if (this.TareScaleRequest != null)
            {
                // Same clearing as the steady weight request, so both requests share one result
                // layout.
                e.eventResult.Succesful = false;
                e.eventResult.IsInTimeOut = false;
                e.eventResult.Weight = 0;
                e.eventResult.SteadyTime = 0;
                this.TareScaleRequest(this, e);

            }
            else
            {
                // Without a handler the tare request fails as a time-out.
                e.eventResult.Weight = 0;
                e.eventResult.Succesful = false;
                e.eventResult.IsInTimeOut = true;
            }
        }

        protected virtual void OnOverDispensed(OverDispensedEventArgs e)
        {
            if (this.OverDispensed != null)
                this.OverDispensed(this, e);
        }

        protected virtual void OnConfirmRequest(ConfirmRequestEventArgs e)
        {
            if (this.ConfirmRequest != null)
                this.ConfirmRequest(this, e);
        }

        protected virtual void OnStartingTerminatedDispensing(StartingTerminatedDispensingEventArgs e)
        {
            try
            {
                // The can sensor disabled by IgnoreCanSensor is re-enabled when dispensing ends.
                // The flag stays set until the next ControlForDispensing, so a later Terminated
                // event re-enables it again.
                if (e.Operation == E_StartingTerminatedDispensing.Terminated && _NeedToReEnableCanSensorAfterDispensed)
                {
                    this.TemporaryCanSensorEnableSet(true);
                }

                if (this.StartingTerminatedDispensing != null)
                    this.StartingTerminatedDispensing(this, e);
            }
            catch (Exception ex)
            {
                // Unlike the other On methods with a try block, handler exceptions are passed on;
                // they leave ControlAndDispenseFormula.
                throw ex;
            }
        }

        protected virtual void OnDispensigFormulaControlFailed(DispensigFormulaControlFailedEventArgs e)
        {
            if (this.DispensigFormulaControlFailed != null)
                this.DispensigFormulaControlFailed(this, e);
        }

        protected virtual void OnDispenserInAlarm(DispenserInAlarmEventArgs e)
        {
            if (this.DispenserInAlarm != null)
                this.DispenserInAlarm(this, e);
        }

        protected virtual void OnAnomalousReport(AnomalousReportEventArgs e)
        {
            if (this.AnomalousReport != null)
                this.AnomalousReport(this, e);
        }

        protected virtual void OnConnectionFailed(ConnectionFailedEventArgs e)
        {
            try
            {
                if (this.ConnectionFailed != null)
                    this.ConnectionFailed(this, e);

                // The settings dialog opens only when the handler did not already ask to retry and
                // asked for the window. OK, Yes and Retry from it mean retry.
                if (!e.Retry)
                {
                    if (e.ShowConnectionSettongsWindows)
                    {
                        DialogResult dr = this.ShowConnectionSettings(new frmConnectionSettingsArgs(this, frmConnectionSettingsArgs.E_ConnectionSettingsFormReason.ProblemsDuringConnection));
                        switch (dr)
                        {
                            case DialogResult.OK:
                            case DialogResult.Yes:
                            case DialogResult.Retry:
                                e.Retry = true;
                                break;
                            default:
                                e.Retry = false;
                                break;
                        }
                    }
                }
            }
            catch
            { }
        }

        internal virtual void OnSharedCanisterRequest(object sender, SharedCanisterRequestEventArgs e)
        {
            try
            {
                if (this.SharedCanisterRequest != null)
                {
                    // Handled is set before the handler runs, so a handler can clear it; with no
                    // handler it is false.
                    e.Handled = true;
                    this.SharedCanisterRequest(sender, e);
                }
                else
                {
                    e.Handled = false;
                }
            }
            catch
            { }
        }

        internal virtual void OnSharedCanisterSendNeeded(object sender, SharedCanisterSendNeededEventArgs e)
        {
            try
            {
                if (this.SharedCanisterSendNeeded != null)
                {
                    // Same rule as the shared canister request.
                    e.Handled = true;
                    this.SharedCanisterSendNeeded(sender, e);
                }
                else
                {
                    e.Handled = false;
                }
            }
            catch
            { }
        }

        protected virtual void OnCanHeightItemNotFound(CanHeightItemNotFoundEventArgs e)
        {
            // Without a handler the args keep their default Result, which ControlForDispensing
            // then acts on.
            if (this.CanHeightItemNotFound != null)
                this.CanHeightItemNotFound(this, e);
        }

        protected virtual void OnCanHeightItemCheckFailed(CanHeightItemCheckFailedEventArgs e)
        {
            // Without a handler ControlForDispensing acts on the default Result of the args.
            if (this.CanHeightItemCheckFailed != null)
                this.CanHeightItemCheckFailed(this, e);
        }

        public virtual void Dispose()
        {
            try
            {
                // Disposing only closes the connection and swallows errors.
                this.CloseConnection();
            }
            catch
            { }
        }
        #endregion Eventos onf

        #region Async
        /// <summary>
        /// Raised on the worker thread, not on the caller's thread.
        /// </summary>
        public event AsyncControlAndDispenseFormulaResultEventHendler AsyncControlAndDispenseFormulaResult;
        public event AsyncDispenseFormulaResultEventHendler AsyncDispenseFormulaResult;

        /// <summary>
        /// Sends the 'AsyncControlAndDispenseFormula' result event.
        /// </summary>
        /// <param name="e"></param>
        protected void OnAsyncControlAndDispenseFormulaResult(AsyncControlAndDispenseFormulaResultEventArgs e)
        {
            try
            {
                if (this.AsyncControlAndDispenseFormulaResult != null) this.AsyncControlAndDispenseFormulaResult(this, e);
            }
            catch
            { }
        }

        /// <summary>
        /// Sends the 'AsyncDispenseFormula' result event.
        /// </summary>
        /// <param name="e"></param>
        protected void OnAsyncDispenseFormulaResult(AsyncDispenseFormulaResultEventArgs e)
        {
            try
            {
                if (this.AsyncDispenseFormulaResult != null) this.AsyncDispenseFormulaResult(this, e);
            }
            catch
            { }
        }

        /// <summary>
        /// Starts AsyncExecuteControlAndDispenseFormula thread with the parameters defined in the argument given.
        /// </summary>
        /// <param name="pCDFormula"></param>
        /// <returns></returns>
        public bool AsyncControlAndDispenseFormula(ControlAndDispenseFormulaArgs pCDFormula)
        {
            bool result = false;
            try
            {
                // One async operation runs at a time across all Async methods. The arguments go
                // through a field because ThreadStart passes none.
                if (!_AsyncBusy)
                {
                    _AsyncBusy = true;
                    _AsyncControlAndDispenseFormulaArgs = pCDFormula;
                    Thread t = new Thread(new ThreadStart(this.AsyncExecuteControlAndDispenseFormula));
                    t.Start();
                    result = true;
                }
            }
            catch
            { result = false; }
            return result;
        }

        public bool AsyncDispenseQueue()
        {
            // Runs DispenseQueue on a new thread and ends when the queue is empty.
            return this.AsyncDispenseQueue(true);
        }
        
        public bool AsyncGoDispenseQueueMode()
        {
            // Runs queue mode on a new thread until InterruptQueue is called.
            return this.AsyncDispenseQueue(false);
        }

        public bool AsyncDispenseQueue(bool pEndAutomatically)
        {
            bool result = false;
            try
            {
                // Queue threads release the busy flag when DispenseQueue returns, so a skipped call
                // from another caller leaves it set.
                if (!_AsyncBusy)
                {
                    _AsyncBusy = true;
                    Thread t = null;

                    // Exceptions from the queue run are swallowed on the thread, so only the queue
                    // events report the outcome.
                    if (pEndAutomatically) 
                        t = new Thread(new ThreadStart(delegate { try { this.DispenseQueue(); } catch { } _AsyncBusy = false; }));
                    else
                        t = new Thread(new ThreadStart(delegate { try { this.GoDispenseQueueMode(); } catch { } _AsyncBusy = false; }));


                    t.Start();
                    result = true;
                }
            }
            catch
            { result = false; }
            return result;
        }

        /// <summary>
        /// Start the ControlAndDispenseFormula function usign the parameters given with the 'AsyncControlAndDispenseFormula' event.
        /// </summary>
        private void AsyncExecuteControlAndDispenseFormula()
        {
            try
            {
                _AsyncControlAndDispenseFormulaResult = this.ControlAndDispenseFormula(_AsyncControlAndDispenseFormulaArgs);
            }
            catch
            {
                // A failed run is reported as an empty result with zero dispensed and zero
                // interrupted.
                _AsyncControlAndDispenseFormulaResult = new ControlAndDispenseFormulaResult();
                _AsyncControlAndDispenseFormulaResult.TotalDispensed = 0;
                _AsyncControlAndDispenseFormulaResult.Interrupted = 0;
            }

            // The event comes before the busy flag is released, so an Async call made from the
            // handler returns false.
            this.OnAsyncControlAndDispenseFormulaResult(new AsyncControlAndDispenseFormulaResultEventArgs(_AsyncControlAndDispenseFormulaArgs, _AsyncControlAndDispenseFormulaResult));

            _AsyncControlAndDispenseFormulaArgs = null;
            _AsyncControlAndDispenseFormulaResult = null;

            // The busy flag is released only after the fields are cleared.
            _AsyncBusy = false;
        }

        /// <summary>
        /// Starts AsyncExecuteDispenseFormula thread with the parameters defined in the argument given.
        /// </summary>
        /// <param name="pCDFormula"></param>
        /// <returns></returns>
        public bool AsyncDispenseFormula(DispensingFormula pFormula)
        {
            bool result = false;
            try
            {
                // Shares the busy flag with the other Async methods.
                if (!_AsyncBusy)
                {
                    _AsyncBusy = true;
                    _AsyncDispenseFormulaArgs = pFormula;
                    Thread t = new Thread(new ThreadStart(this.AsyncExecuteDispenseFormula));
                    t.Start();
                    result = true;
                }
            }
            catch
            { result = false; }
            return result;
        }

        /// <summary>
        /// Start the DispenseFormula function usign the parameters given with the 'AsyncDispenseFormula' event.
        /// </summary>
        private void AsyncExecuteDispenseFormula()
        {
            try
            {
                _AsyncDispenseFormulaResult = this.DispenseFormula(_AsyncDispenseFormulaArgs);
            }
            catch
            {
                _AsyncControlAndDispenseFormulaResult = new ControlAndDispenseFormulaResult();
                _AsyncControlAndDispenseFormulaResult.TotalDispensed = 0;
                _AsyncControlAndDispenseFormulaResult.Interrupted = 0;
            }
            // The fields are cleared and the busy flag released only after the event, so the
            // handler cannot start a new async operation.
            this.OnAsyncDispenseFormulaResult(new AsyncDispenseFormulaResultEventArgs(_AsyncDispenseFormulaArgs, _AsyncDispenseFormulaResult));
            _AsyncDispenseFormulaArgs = null;
            _AsyncDispenseFormulaResult = null;

            _AsyncBusy = false;
        }



        #endregion Async

        #endregion // events 

        #endregion // IDispenser Members

        #endregion // extern interface
    }


    #endregion class VDispenser

}
