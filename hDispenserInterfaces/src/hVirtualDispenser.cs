using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using hCommunicationProtocol.Virtual;
using hStorageManagementPCL;
using velveVex;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Asks the host to print the label of a can.
    /// </summary>
    public class PrintLabelEventArgs : EventArgs
    {
        public IDispensingCan DispensedCan { get; set; }
    }

    /// <summary>
    /// The base of a dispenser driver: canisters, circuits, alarms, units, data folders, mode,
    /// connection (open, then validate) and the preparation of cans to dispense. A driver
    /// overrides what its device does.
    /// </summary>
    public abstract class hVirtualDispenser : IDispenser
    {
        protected ILog _Log;
        protected IDispenserCommands _Commands;
        protected hAlarmsManager _AlarmsManager;
        protected IEnumerable<ICommunicationChannel> _CommunicationChannels;
        protected hDispenserBaseUnits _BaseUnits;
        protected hDispenserCustomizableUnits _SpecificUnits;

        private ICanisters _Canisters;
        private ICircuits _Circuits;
        private E_DispenserMode _DispenserMode = E_DispenserMode.Disconnected;
        private bool _CanChangeDispenserMode = true;
        private string _DataPath = "";
        private ObservableCollection<IColorantInfo> _AvailableColorants = new ObservableCollection<IColorantInfo>();
        private E_PrintLabelMode _PrintLabelMode = E_PrintLabelMode.Never;

        /// <summary>
        /// Runs Initialize, so a derived constructor finds its objects made before it sets
        /// DataPath.
        /// </summary>
        protected hVirtualDispenser()
        {
            Initialize();
        }

        /// <summary>
        /// Makes the logger and units; drivers make their own parts after calling it.
        /// </summary>
        public virtual void Initialize()
        {
            _Log = LogManager.GetLogger(GetType().Name);
            _BaseUnits = new hDispenserBaseUnits();
            _SpecificUnits = new hDispenserCustomizableUnits();
        }

        public ILog Log { get { return _Log; } }

        public hDispenserBaseUnits BaseUnits { get { return _BaseUnits; } }

        public hDispenserCustomizableUnits CustomizablesUnits { get { return _SpecificUnits; } }

        public virtual bool ManageCanisters { get { return false; } }

        public virtual ObservableCollection<IColorantInfo> AvailableColorants
        {
            get { return _AvailableColorants; }
            set { if (value != _AvailableColorants) { _AvailableColorants = value; OnPropertyChanged("AvailableColorants"); } }
        }

        public ICanisters Canisters
        {
            get { return _Canisters; }
            protected set { if (value != _Canisters) { _Canisters = value; OnPropertyChanged("Canisters"); } }
        }

        public ICircuits Circuits
        {
            get { return _Circuits; }
            protected set { if (value != _Circuits) { _Circuits = value; OnPropertyChanged("Circuits"); } }
        }

        protected virtual ICanisters GetCanistersNewInstance()
        {
            return new hCanisters(this);
        }

        public E_DispenserMode DispenserMode
        {
            get { return _DispenserMode; }
            protected set { if (value != _DispenserMode) { _DispenserMode = value; OnPropertyChanged("DispenserMode"); } }
        }

        public bool CanChangeDispenserMode
        {
            get { return _CanChangeDispenserMode; }
            set { if (value != _CanChangeDispenserMode) { _CanChangeDispenserMode = value; OnPropertyChanged("CanChangeDispenserMode"); } }
        }

        /// <summary>The root folder of the driver's files.</summary>
        public virtual string DataPath
        {
            get { return _DataPath; }
            set { if (value != _DataPath) { _DataPath = value; OnPropertyChanged("DataPath"); } }
        }

        public string GetPathForSection(E_StorableItemSection pSection, E_StorableItemSectionOwner pOwner)
        {
            return GetPathForSection(pSection, pOwner, false, null);
        }

        public string GetPathForSection(E_StorableItemSection pSection, E_StorableItemSectionOwner pOwner, bool pCreate)
        {
            return GetPathForSection(pSection, pOwner, pCreate, null);
        }

        /// <summary>
        /// DataPath\[owner\]section[\subDirectory]; the owner None is left out. With
        /// forceCreateNotExistingDirectory the folder is created through the stream manager.
        /// </summary>
        public string GetPathForSection(E_StorableItemSection pSection, E_StorableItemSectionOwner pOwner = E_StorableItemSectionOwner.None, bool forceCreateNotExistingDirectory = false, string subDirectory = null)
        {
            string myPath = _DataPath ?? "";
            if (pOwner != E_StorableItemSectionOwner.None)
                myPath = Path.Combine(myPath, pOwner.ToString());
            myPath = Path.Combine(myPath, pSection.ToString());
            if (!string.IsNullOrEmpty(subDirectory))
                myPath = Path.Combine(myPath, subDirectory);
            if (forceCreateNotExistingDirectory && !Common.ExistsDirectory(myPath))
                Common.CreateDirectory(myPath);
            return myPath;
        }

        public virtual IDispenserFeatures Features { get { return null; } }

        public IDispenserCommands Commands { get { return _Commands; } }

        public virtual bool HasSettingsPage { get { return false; } }
        public virtual void ShowSettingsPage() { }
        public virtual bool HasMaintenancePage { get { return false; } }
        public virtual void ShowMaintenancePage() { }
        public virtual bool NeedMaintenance { get { return false; } }
        public virtual bool HasCalibrationPage { get { return false; } }
        public virtual void ShowCalibrationPage() { }
        public virtual bool HasManualCommandsPage { get { return false; } }
        public virtual void ShowManualCommands() { }

        /// <summary>
        /// Opens the device's channels, then validates the connection.
        /// </summary>
        public bool OpenConnection()
        {
            bool myReturn = false;
            try
            {
                myReturn = DoOpenConnection() && ValidateConnection();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myReturn = false;
            }
            return myReturn;
        }

        protected virtual bool DoOpenConnection() { return true; }

        protected virtual bool ValidateConnection()
        {
            DispenserMode = E_DispenserMode.Standby;
            return true;
        }

        public virtual void CloseConnection()
        {
            DispenserMode = E_DispenserMode.Disconnected;
        }

        /// <summary>
        /// Sets the mode when changes are allowed.
        /// </summary>
        public virtual bool ChangeDispenserMode(E_DispenserMode pNewMode)
        {
            if (!_CanChangeDispenserMode)
                return false;
            DispenserMode = pNewMode;
            return true;
        }

        /// <summary>True while a blocking alarm is on.</summary>
        public virtual bool IsInAlarms(bool pRefreshStatus)
        {
            return _AlarmsManager != null && _AlarmsManager.BaseAlarms.Any(item => item.IsOn && item.IsBlocking);
        }

        public virtual bool IsReadyToDispense(bool pRefreshStatus)
        {
            return _DispenserMode == E_DispenserMode.Dispensing && !IsInAlarms(pRefreshStatus);
        }

        public IAlarmsManager AlarmsManager { get { return _AlarmsManager; } }

        /// <summary>
        /// Alarm events are then changed on that context (the UI thread).
        /// </summary>
        public void SetAlarmsSynchronizationContext(SynchronizationContext pContext)
        {
            _AlarmsManager?.SetSynchronizationContext(pContext);
        }

        public virtual bool ResetDispenserAlarms()
        {
            _AlarmsManager?.ResetAlarmEvents();
            return true;
        }

        /// <summary>
        /// Prepares every item of the can (ManageCanItemBeforePrepare, then
        /// PrepareCanItemToDispense); the can's result is the first item result that is not Ok,
        /// and a can prepared Ok is assigned to the device. The other flags are hints a driver may
        /// read in its overrides.
        /// </summary>
        public virtual E_PrepareCanToDispenseResult PrepareCanToDispense(IDispensingCan pCan, bool pIgnoreCanisterLevels = false, bool pIgnoreMaintenances = false, bool highAmount = false, bool ignoreVolumetricCheck = false, bool ignoreDensityCheck = false, bool priming = false, bool fullFormula = false)
        {
            E_PrepareCanToDispenseResult myReturn = E_PrepareCanToDispenseResult.Ok;
            try
            {
                pCan.ResetCurrentPrepareCanToDispenseResults();
                if (pCan.Count == 0)
                    myReturn = E_PrepareCanToDispenseResult.NoInvolvedItems;
                foreach (IDispensingCanItem myItem in pCan.ToList())
                {
                    ManageCanItemBeforePrepare(myItem);
                    E_PrepareCanToDispenseResult myItemResult = PrepareCanItemToDispense(myItem, pIgnoreCanisterLevels, pIgnoreMaintenances);
                    myItem.CurrentPrepareCanToDispenseResult = myItemResult;
                    if (myReturn == E_PrepareCanToDispenseResult.Ok && myItemResult != E_PrepareCanToDispenseResult.Ok)
                        myReturn = myItemResult;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myReturn = E_PrepareCanToDispenseResult.Undefined;
            }
            pCan.CurrentPrepareCanToDispenseResult = myReturn;
            // A prepared can is handed to the device, its circuits waiting to start (those already
            // completed, by an earlier run or in tolerance from the start, stay so); DispenseCanAsync
            // dispenses only such a can.
            pCan.Status = myReturn == E_PrepareCanToDispenseResult.Ok ? E_DispensingCanStatus.AssignedToDevice : E_DispensingCanStatus.NotDispensable;
            if (myReturn == E_PrepareCanToDispenseResult.Ok)
                foreach (IDispensingCanItem myItem in pCan)
                    foreach (IDispensingCanItemCircuit myCircuit in myItem.Where(myCircuit => myCircuit.CanItemStatus != E_DispensingCanItemStatus.Completed))
                        myCircuit.CanItemStatus = E_DispensingCanItemStatus.WaitingStart;
            return myReturn;
        }

        public virtual E_PrepareCanToDispenseResult PrepareCanItemToDispense(IDispensingCanItem pCanItem, bool pIgnoreCanisterLevels, bool pIgnoreMaintenances)
        {
            return pCanItem.Count > 0 ? E_PrepareCanToDispenseResult.Ok : E_PrepareCanToDispenseResult.NotAssociated;
        }

        public virtual void ManageCanItemBeforePrepare(IDispensingCanItem pCanItem) { }

        public E_PrintLabelMode PrintLabelMode
        {
            get { return _PrintLabelMode; }
            set { if (value != _PrintLabelMode) { _PrintLabelMode = value; OnPropertyChanged("PrintLabelMode"); } }
        }

        public event EventHandler<PrintLabelEventArgs> PrintLabelRequired;

        public void OnPrintLabelRequired(PrintLabelEventArgs pArgs)
        {
            PrintLabelRequired?.Invoke(this, pArgs);
        }

        public virtual void Dispose()
        {
            _Canisters?.Dispose();
            _Circuits?.Dispose();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string pPropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
        }
    }
}
