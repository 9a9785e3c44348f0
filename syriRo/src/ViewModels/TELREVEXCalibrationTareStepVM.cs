/*
 * Runs the scale tare step of a calibration and reports Ok or Failed through Result before asking
 * the page to close. Start runs DoTare on a background task. If a calibration scale driver is
 * present in Poll mode, and the step is not for a dispenses test, the tare is automatic and the
 * page closes by itself. Every other path switches to a manual prompt, where the user finishes the
 * step with OkCommand or CancelCommand. Changing TareVMStatus also raises change notifications for
 * Message, ButtonsVisible and PopupTitle, which are derived from it.
 */
using hDispenserInterfaces;
using velveVex;
using syriRo.Dispenser;
using hDefaultScalePCL;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    public class TELREVEXCalibrationTareStepVM : BaseCloseablePageVM<IBasePageVM, E_TELREVEXCalibrationTareStepVMResult>
    {
        /// <summary>
        /// May be null; DoTare then logs a warning and falls back to the manual prompt.
        /// </summary>
        private SAETPCPRev1Dispenser _DispenserParent;
        /// <summary>
        /// When true, DoTare always asks for a manual tare, whatever the scale mode.
        /// </summary>
        private bool _IsForDispensesTest;

        public TELREVEXCalibrationTareStepVM(SAETPCPRev1Dispenser pDispenserParent) : this(pDispenserParent, false)
        {
        }

        public TELREVEXCalibrationTareStepVM(SAETPCPRev1Dispenser pDispenserParent, bool pIsForDispensesTest)
        {
            _DispenserParent = pDispenserParent;
            _IsForDispensesTest = pIsForDispensesTest;

            // Commands are created here, so they exist before Start can switch the view to the
            // manual prompt.
            InitializeCommands();
        }

        private E_TELREVEXCalibrationTareStepVMStatus _TareVMStatus;
        public E_TELREVEXCalibrationTareStepVMStatus TareVMStatus
        {
            get
            {
                return _TareVMStatus;
            }
            set
            {
                // Notifications are raised only on a real change, and they cover the three derived
                // properties because each one reads this status.
                if (value != _TareVMStatus)
                {
                    _TareVMStatus = value;
                    OnPropertyChanged("TareVMStatus");
                    OnPropertyChanged("Message");
                    OnPropertyChanged("ButtonsVisible");
                    OnPropertyChanged("PopupTitle");
                }
            }
        }

        public string Message
        {
            get
            {
                // Any status other than the two in-progress ones yields an empty message.
                string lResult = "";

                switch (_TareVMStatus)
                {
                    case E_TELREVEXCalibrationTareStepVMStatus.AutomaticTareInProgress:
                        lResult = hSharedStringsPCL.Properties.Resources.TareInProgress;
                        break;

                    case E_TELREVEXCalibrationTareStepVMStatus.ManualTareInProgress:
                        // Builds a heading line, a blank line, then three numbered instructions
                        // separated by CRLF.
                        lResult = String.Format("{0}:\r\n\r\n1.  {1}\r\n2.  {2}\r\n3.  {3}", hSharedStringsPCL.Properties.Resources.PleasePerformFollowing, hSharedStringsPCL.Properties.Resources.PressTareOnScale, hSharedStringsPCL.Properties.Resources.LetScaleStabilizeOnZero, hSharedStringsPCL.Properties.Resources.ClickOk);
                        break;
                }

                return lResult;
            }
        }

        public bool ButtonsVisible
        {
            get
            {
                return (this.TareVMStatus == E_TELREVEXCalibrationTareStepVMStatus.ManualTareInProgress);
            }
        }

        /// <summary>
        /// The manual prompt shows the "operation required" title; every other status, including
        /// the initial one, shows "operation in progress".
        /// </summary>
        public override string PopupTitle
        {
            get
            {
                switch (this.TareVMStatus)
                {
                    case E_TELREVEXCalibrationTareStepVMStatus.ManualTareInProgress:
                        return hSharedStringsPCL.Properties.Resources.OperationRequired;

                    default:
                        return hSharedStringsPCL.Properties.Resources.OperationInProgress;
                }
            }
        }

        public void Start()
        {
            try
            {
                // Start returns at once; this catch only covers creating and starting the task,
                // and exceptions thrown inside DoTare end up in the task instead.
                new Task(new Action(DoTare)).Start();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        private void DoTare()
        {
            try
            {
                if (_DispenserParent != null)
                {
                    if (_IsForDispensesTest == true)
                    {
                        TareVMStatus = E_TELREVEXCalibrationTareStepVMStatus.ManualTareInProgress;
                    }
                    else
                    {
                        // The driver is tared automatically only when it exists and is in Poll
                        // mode; otherwise the user must tare the scale by hand.
                        if ((_DispenserParent.CalibrationScaleDrv != null) && (_DispenserParent.CalibrationScaleDrv.ScaleMode == E_ScaleMode.Poll))
                        {
                            TareVMStatus = E_TELREVEXCalibrationTareStepVMStatus.AutomaticTareInProgress;
                            // Only an AutoTare result counts as Ok; any other tare result is
                            // Failed. Result is set before closing so whoever handles the close
                            // can read it.
                            Result = ((_DispenserParent.CalibrationScaleDrv.Tare() == E_TareResult.AutoTare) ? E_TELREVEXCalibrationTareStepVMResult.Ok : E_TELREVEXCalibrationTareStepVMResult.Failed);
                            OnCloseRequired();
                        }
                        else
                        {
                            TareVMStatus = E_TELREVEXCalibrationTareStepVMStatus.ManualTareInProgress;
                        }
                    }
                }
                else
                {
                    _Log.Warn("Unable to tare scale: dispenser = null");
                    TareVMStatus = E_TELREVEXCalibrationTareStepVMStatus.ManualTareInProgress;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Rethrown after logging, so the failure ends up in the task started by Start.
                throw;
            }
        }

        #region Commands

        public ICommand OkCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        private void InitializeCommands()
        {
            try
            {
                OkCommand = new BaseCommandRelay(new Action(OkCommand_Executed));
                CancelCommand = new BaseCommandRelay(new Action(CancelCommand_Executed));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        private void OkCommand_Executed()
        {
            // Confirms the manual tare the user was asked to perform.
            Result = E_TELREVEXCalibrationTareStepVMResult.Ok;
            OnCloseRequired();
        }

        private void CancelCommand_Executed()
        {
            // Cancelling the manual prompt is reported as Failed, the same result as a failed
            // automatic tare.
            Result = E_TELREVEXCalibrationTareStepVMResult.Failed;
            OnCloseRequired();
        }

        #endregion Commands
    }
}
