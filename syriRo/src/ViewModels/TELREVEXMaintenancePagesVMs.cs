using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using hDispenserInterfaces;
using syriRo.Dispenser;
using syriRo.Protocol;

namespace syriRo.ViewModels
{
    /// <summary>
    /// The maintenance page: the maintenance operations due, each carried out through the host
    /// (MaintenanceOperationRequired) and then marked done, the cap tasks in the cap maintenance
    /// popup; from here the host can also be asked for the canisters page or the manual commands page.
    /// </summary>
    public class TELREVEXMaintenanceVM : BaseCloseablePageVMWithPopup<E_TELREVEXMaintenanceVMResult>
    {
        private readonly TELREVEXMaintenance _Maintenance;
        private TELREVEXMaintenanceOperation _SelectedOperation;

        public event EventHandler ShowCanisters;
        public event EventHandler ShowManualCommands;
        public event MaintenanceOperationRequiredEventHandler MaintenanceOperationRequired;

        public TELREVEXMaintenanceVM(TELREVEXMaintenance pMaintenance, SynchronizationContext pSynchronizationContext)
        {
            _Maintenance = pMaintenance;
            Result = E_TELREVEXMaintenanceVMResult.Failed;
            ShowCanistersCommand = new BaseCommandRelay(() => ShowCanisters?.Invoke(this, EventArgs.Empty), pSynchronizationContext);
            ShowManualCommandsCommand = new BaseCommandRelay(() => ShowManualCommands?.Invoke(this, EventArgs.Empty), pSynchronizationContext);
            ExecuteOperationCommand = new BaseCommandRelay(() => ExecuteOperation(SelectedOperation), () => SelectedOperation != null, pSynchronizationContext);
            (ExecuteOperationCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, nameof(SelectedOperation));
            OkCommand = new BaseCommandRelay(() =>
            {
                Result = _Maintenance.IsNeeded ? E_TELREVEXMaintenanceVMResult.Failed : E_TELREVEXMaintenanceVMResult.doOnlyFurtherOperationRequest;
                OnCloseRequired();
            }, pSynchronizationContext);
        }

        public ObservableCollection<TELREVEXMaintenanceOperation> Operations
        {
            get { return _Maintenance; }
        }

        public bool IsNeeded
        {
            get { return _Maintenance.IsNeeded; }
        }

        public TELREVEXMaintenanceOperation SelectedOperation
        {
            get { return _SelectedOperation; }
            set { if (value != _SelectedOperation) { _SelectedOperation = value; OnPropertyChanged("SelectedOperation"); } }
        }

        public ICommand ShowCanistersCommand { get; private set; }
        public ICommand ShowManualCommandsCommand { get; private set; }
        public ICommand ExecuteOperationCommand { get; private set; }
        public ICommand OkCommand { get; private set; }

        /// <summary>
        /// Hands the operation to the host, then records it as done now.
        /// </summary>
        public void ExecuteOperation(TELREVEXMaintenanceOperation pOperation)
        {
            if (pOperation == null)
            {
                return;
            }

            // A cap task of a dispenser with a cap runs in the cap maintenance popup (the popup of
            // MaintenanceUC), which opens the cap and closes it when the operator is done.
            if (pOperation.IsAvailable && (pOperation.Type == E_TELREVEXMaintenanceOperationType.WetCapSponge || pOperation.Type == E_TELREVEXMaintenanceOperationType.CleanCap))
            {
                TELREVEXCapMaintenanceOperationVM myCapVM = new TELREVEXCapMaintenanceOperationVM(pOperation);
                myCapVM.CloseRequired += (sender, e) => { IsPopupVisible = false; PopupViewModel = null; _Maintenance.Save(); OnPropertyChanged("IsNeeded"); };
                PopupViewModel = myCapVM;
                IsPopupVisible = true;
                myCapVM.Start();
                return;
            }

            MaintenanceOperationRequired?.Invoke(this, new MaintenanceOperationRequiredEventArgs() { Operation = pOperation });
            pOperation.Done();
            pOperation.ExecutionRequired = false;
            _Maintenance.Save();
            OnPropertyChanged("IsNeeded");
        }
    }

    /// <summary>
    /// The manual commands page: cap, elevator, alarm reset, and each pump started and stopped at
    /// its manual speed.
    /// </summary>
    public class TELREVEXManualCommandsVM : BaseCloseablePageVM<bool>
    {
        private readonly SAETPCPRev1Dispenser _DispenserParent;
        private E_DispenserOperationResult _LastOperationResult;

        public TELREVEXManualCommandsVM(SAETPCPRev1Dispenser pDispenserParent, SynchronizationContext pSynchronizationContext)
        {
            _DispenserParent = pDispenserParent;
            OpenCapCommand = new BaseCommandRelay(async () => LastOperationResult = await _DispenserParent.Commands.OpenCapAsync(), pSynchronizationContext);
            CloseCapCommand = new BaseCommandRelay(async () => LastOperationResult = await _DispenserParent.Commands.CloseCapAsync(), pSynchronizationContext);
            MoveElevatorUpCommand = new BaseCommandRelay(async () => LastOperationResult = await _DispenserParent.Commands.MoveElevatorUpAsync(), pSynchronizationContext);
            MoveElevatorDownCommand = new BaseCommandRelay(async () => LastOperationResult = await _DispenserParent.Commands.MoveElevatorDownAsync(), pSynchronizationContext);
            ResetAlarmsCommand = new BaseCommandRelay(() => _DispenserParent.ResetDispenserAlarms(), pSynchronizationContext);
            StartPumpCommand = new BaseCommandRelay(myIndex => { SetPump((int)myIndex, true); return null; }, null, pSynchronizationContext);
            StopPumpCommand = new BaseCommandRelay(myIndex => { SetPump((int)myIndex, false); return null; }, null, pSynchronizationContext);
        }

        public TELREVEXPumpManualSpeedItem[] PumpManualSpeeds
        {
            get { return _DispenserParent.CastedDispenserCommands.ManualPumpSpeed.PumpManualSpeeds; }
        }

        public E_DispenserOperationResult LastOperationResult
        {
            get { return _LastOperationResult; }
            private set { _LastOperationResult = value; OnPropertyChanged("LastOperationResult"); }
        }

        public ICommand OpenCapCommand { get; private set; }
        public ICommand CloseCapCommand { get; private set; }
        public ICommand MoveElevatorUpCommand { get; private set; }
        public ICommand MoveElevatorDownCommand { get; private set; }
        public ICommand ResetAlarmsCommand { get; private set; }
        public ICommand StartPumpCommand { get; private set; }
        public ICommand StopPumpCommand { get; private set; }

        /// <summary>
        /// Writes the pump's manual speed, then its bit of the manual pumps command word.
        /// </summary>
        public void SetPump(int pPumpIndex, bool pStart)
        {
            TELREVEXDispenserCommands myCommands = _DispenserParent.CastedDispenserCommands;
            if (pStart)
            {
                myCommands.ManualPumpSpeed.WriteOnDevice();
            }

            myCommands.ManualPumpsCW.SetFlag(pPumpIndex, pStart);
            myCommands.ManualPumpsCW.WriteOnDevice();
        }
    }

    /// <summary>
    /// The service page: the boards' versions, settings saved on the boards' EEPROM, and a reset
    /// of the boards.
    /// </summary>
    public class TELREVEXServiceVM : BaseCloseablePageVM<bool>
    {
        private readonly SAETPCPRev1Dispenser _DispenserParent;

        public TELREVEXServiceVM(SAETPCPRev1Dispenser pDispenserParent, SynchronizationContext pSynchronizationContext)
        {
            _DispenserParent = pDispenserParent;
            SaveOnEEPromCommand = new BaseCommandRelay(() => _DispenserParent.BoardCmdDrv.SaveDataOnEEProm(hCommunicationProtocol.TELREVEX.E_TelrevexSTMEEPromSections.All), pSynchronizationContext);
            ResetBoardsCommand = new BaseCommandRelay(() => _DispenserParent.BoardCmdDrv.ResetBoard(), pSynchronizationContext);
        }

        public string[] BoardsVersions
        {
            get { return _DispenserParent.BoardCmdDrv.SPDrv.Select(myDrv => myDrv.Version?.ToString() ?? "").ToArray(); }
        }

        public ICommand SaveOnEEPromCommand { get; private set; }
        public ICommand ResetBoardsCommand { get; private set; }
    }

    /// <summary>
    /// The dispenses test page: the canisters the test can run on, the results of the tests run,
    /// and the host asked to save them to files.
    /// </summary>
    public class TELREVEXDispensesTestVM : BaseCloseablePageVM<bool>
    {
        private readonly SAETPCPRev1Dispenser _DispenserParent;
        private E_DispenseTestVMStatus _Status = E_DispenseTestVMStatus.StandBy;

        public TELREVEXDispensesTestVM(SAETPCPRev1Dispenser pDispenserParent, SynchronizationContext pSynchronizationContext)
        {
            _DispenserParent = pDispenserParent;
            _DispenserParent.DispensesTestData.Load();
            SaveAllCommand = new BaseCommandRelay(SaveAll, pSynchronizationContext);
            OpenFolderCommand = new BaseCommandRelay(() => _DispenserParent.OnOpenDispensesTestFolderRequired(), pSynchronizationContext);
        }

        public TELREVEXDispenseTestAvailableCanisters AvailableCanisters
        {
            get { return _DispenserParent.DispensesTestData.AvailableCanisters; }
        }

        public DispenseTestResults Results
        {
            get { return _DispenserParent.DispensesTestData.Results; }
        }

        public E_DispenseTestVMStatus Status
        {
            get { return _Status; }
            set { if (value != _Status) { _Status = value; OnPropertyChanged("Status"); } }
        }

        public ICommand SaveAllCommand { get; private set; }
        public ICommand OpenFolderCommand { get; private set; }

        /// <summary>
        /// Asks the host to write all results in the dispenses test folder, named by the time the
        /// tests started.
        /// </summary>
        public void SaveAll()
        {
            string myName = System.IO.Path.Combine(_DispenserParent.DispensesTestData.FilePath ?? "", "DispensesTest_" + Results.StartingDT.ToString("yyyyMMdd_HHmmss"));
            _DispenserParent.OnSaveAllDispensesTestResultsOnFileRequired(new SaveAllCanistersDispensesTestOnFilesEventArgs()
            {
                TestResults = Results,
                TxtFilePath = myName + ".txt",
                ExcelFilePath = myName + ".csv",
                ExcelOnCsvStandard = true,
            });
        }
    }
}
