/*
 * Drives a two-stage operator popup during calibration. First it asks the operator to empty the
 * can and put it back, then it asks whether the canister was refilled. The private _Status value
 * selects the stage, and every bound property (message, icon visibility, button texts) is computed
 * from it, so setting Status is what switches the page. OkCommand moves from the first stage to
 * the second; in the second stage it records the refill on the canister's local data before
 * closing. CancelCommand closes from either stage with a result that tells the caller which stage
 * and answer ended the popup, and both second-stage answers reset the options' dispensed total.
 */
using hDispenserInterfaces;
using syriRo.Dispenser;
using System;
using System.Windows.Input;
using hSharedStringsPCL.Properties;
using hStorageManagementPCL;

namespace syriRo.ViewModels
{
    #region Page

    public class TELREVEXCalibrationEmptyCanCheckingCanisterRefillVM : BaseCloseablePageVM<E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMResult>
    {
        #region Instances

        /// <summary>
        /// Shared with the calling calibration flow: it supplies the dispensed amount, the circuit
        /// whose canister is refilled, and the dispensed-total counter that both second-stage
        /// answers reset.
        /// </summary>
        private TELREVEXCalibrationOptions _Options;
        /// <summary>
        /// Not assigned in the constructor, so the page starts at the enum's default value;
        /// Message's default branch shows the empty-can instructions for any value other than
        /// FillConfirm.
        /// </summary>
        private E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMStatus _Status;

        #endregion

        #region Constructors
        
        public TELREVEXCalibrationEmptyCanCheckingCanisterRefillVM(TELREVEXCalibrationOptions pOptions)
        {
            _Options = pOptions;

            // Commands are built here so they already exist when the view binds to them.
            InitializeCommands();
        }

        #endregion

        #region Public Properties

        public string Message
        {
            get
            {
                string l_Return = "";

                switch(_Status)
                {
                    case E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMStatus.EmptyCan:
                    default:
                        // Three numbered instruction lines, starting with a line break.
                        l_Return = String.Format("\r\n1. {0}\r\n2.  {1}\r\n3.  {2}",
                            hSharedStringsPCL.Properties.Resources.EmptyTheCan,
                            hSharedStringsPCL.Properties.Resources.PlaceAgainTheCanInDispensingPosition,
                            hSharedStringsPCL.Properties.Resources.ClickOk
                            ); 
                        break;
                    case E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMStatus.FillConfirm:
                        l_Return = hSharedStringsPCL.Properties.Resources.IsBeenTheCanisterRefilled;
                        break;
                }

                return l_Return;
            }
        }

        /// <summary>
        /// In FillConfirm only the No and Yes icons show, and in EmptyCan only Undo and Ok; the
        /// same two buttons are relabelled by OkButtonText and UndoButtonText.
        /// </summary>
        public bool IsNoIconVisible
        {
            get { return _Status == E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMStatus.FillConfirm; }
        }
        public bool IsUndoIconVisible
        {
            get { return _Status == E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMStatus.EmptyCan; }
        }
        public bool IsYesIconVisible
        {
            get { return _Status == E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMStatus.FillConfirm; }
        }
        public bool IsOkIconVisible
        {
            get { return _Status == E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMStatus.EmptyCan; }
        }

        public string OkButtonText
        {
            get { return _Status == E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMStatus.EmptyCan ? hSharedStringsPCL.Properties.Resources.Ok : hSharedStringsPCL.Properties.Resources.Yes; }
        }
        public string UndoButtonText
        {
            get { return _Status == E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMStatus.EmptyCan ? hSharedStringsPCL.Properties.Resources.Undo : hSharedStringsPCL.Properties.Resources.No; }
        }

        public E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMStatus Status
        {
            get { return _Status; }
            // None of the properties computed from _Status raise change events of their own, so
            // this setter raises one for each. A new property that depends on _Status needs its
            // name added here, or the view keeps showing its stale value. Nothing is raised when
            // the value is unchanged.
            internal set
            {
                if (value != _Status)
                {
                    _Status = value;
                    OnPropertyChanged("Status");
                    OnPropertyChanged("Message");
                    OnPropertyChanged("IsNoIconVisible");
                    OnPropertyChanged("IsYesIconVisible");
                    OnPropertyChanged("IsOkIconVisible");
                    OnPropertyChanged("IsUndoIconVisible");
                    OnPropertyChanged("OkButtonText");
                    OnPropertyChanged("UndoButtonText");
                }
            }
        }

        public override string PopupTitle
        {
            get
            {
                return hSharedStringsPCL.Properties.Resources.OperationRequired;
            }
        }

        #endregion

        #region Commands

        public ICommand OkCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        private void InitializeCommands()
        {
            try
            {
                OkCommand = new BaseCommandRelay(() => 
                {
                    // In the first stage Ok only switches to the refill question and leaves the
                    // popup open.
                    if (_Status == E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMStatus.EmptyCan)
                        Status = E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMStatus.FillConfirm;
                    else
                    {
                        // Yes to the refill question raises the canister's local level by
                        // DispensedMl and saves it. This runs before UpdateTotalDispensedMl, so
                        // the refill uses the value read before the reset.
                        _Options.CircuitParent.ParentCanister.LocalData.FillUp(_Options.DispensedMl);
                        _Options.CircuitParent.ParentCanister.LocalData.Save();

                        _Options.UpdateTotalDispensedMl(E_DispensedMlOperation.Reset); 

                        Result = E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMResult.OkAndRefilled;

                        OnCloseRequired();
                    }
                });


                CancelCommand = new BaseCommandRelay(() =>
                {                    
                    // Undo in the first stage ends with Cancel. No in the second stage ends with
                    // Ok and resets the dispensed total without changing the canister level, so
                    // the caller can tell a refill (OkAndRefilled) from a plain confirmation.
                    if (_Status == E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMStatus.EmptyCan)
                        Result = E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMResult.Cancel;
                    else
                    {
                        Result = E_TELREVEXCalibrationEmptyCanCheckingCanisterRefillVMResult.Ok;
                        _Options.UpdateTotalDispensedMl(E_DispensedMlOperation.Reset);  
                    }

                    OnCloseRequired();
                });
            }
            catch(Exception ex)
            {
                // Catches only failures while the relays are being built; exceptions thrown later,
                // when a command runs, are not handled here.
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion
    }

    #endregion
}
