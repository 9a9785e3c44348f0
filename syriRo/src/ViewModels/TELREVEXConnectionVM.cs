/*
 * Runs a connect-and-retry loop for a dispenser on a background task, showing one popup per step
 * and pausing until that popup closes. Start launches DoRunProcess, which sets CurrentStatus.
 * OnCurrentStatusChanged creates the popup view model for that status and subscribes
 * _Popup_CloseRequired. The worker then blocks in WaitOne. When a popup closes, the handler copies
 * its outcome into _IsDispenserConnected or _ConnectionProblemsResult, clears the popup and sets
 * WaitingARE so the worker can continue. The loop ends on a successful connection, an abort or an
 * unrecognized choice; it then stores Result and raises the close request.
 */
using hDispenserInterfaces;
using syriRo.Dispenser;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace syriRo.ViewModels
{
    public class TELREVEXConnectionVM : BaseCloseablePageVMAndHostWithPopup<E_TELREVEXConnectingVMStatus, E_TELREVEXConnectingVMResult,
        IBasePageVM, E_TELREVEXConnectingVMStatus>
    {
        private SynchronizationContext _SynchronizationContext;
        /// <summary>
        /// Written by the close handler when the connection-problems popup closes. It is read only
        /// after that popup's WaitOne.
        /// </summary>
        private E_TELREVEXManageConnectionProblemsVMResult _ConnectionProblemsResult = 0;
        /// <summary>
        /// Overwritten each time the driver-opening popup closes, so every loop pass reads the
        /// outcome of its own attempt.
        /// </summary>
        private bool _IsDispenserConnected = false;
        private SAETPCPRev1Dispenser _DispenserParent;

        public TELREVEXConnectionVM(SAETPCPRev1Dispenser pDispenserParent, SynchronizationContext pSynchronizationContext)
            : base()
        {
            _SynchronizationContext = pSynchronizationContext;
            DispenserParent = pDispenserParent;
            Start();
        }

        public SAETPCPRev1Dispenser DispenserParent
        {
            get { return _DispenserParent; }
            set
            {
                if (_DispenserParent != value)
                {
                    _DispenserParent = value;
                    OnPropertyChanged("DispenserParent");
                }
            }
        }

        public override IEnumerable<E_TELREVEXConnectingVMStatus> RelatedStatusList 
        {
            // Returns a new empty list on every read.
            get { return new List<E_TELREVEXConnectingVMStatus>(); } 
        }

        protected override void OnCurrentStatusChanged()
        {
            try
            {
                // No case assigns this variable, so every status change sets CurrentViewModel to
                // null. All content for the steps appears through the popup.
                IBasePageVM tmpViewModel = null;
                switch (CurrentStatus)
                {
                    case E_TELREVEXConnectingVMStatus.DriverOpeningConnection:
                        {
                            base.IsPopupVisible = true;
                            TELREVEXDriverOpeningConnectionVM tmpConnectionOpeningVM = new TELREVEXDriverOpeningConnectionVM(_DispenserParent);
                            tmpConnectionOpeningVM.CloseRequired += _Popup_CloseRequired;
                            base.PopupViewModel = tmpConnectionOpeningVM;
                            // Start is called only after the handler is subscribed and the popup
                            // is assigned, so a close raised during Start finds both in place.
                            tmpConnectionOpeningVM.Start();
                        }
                        break;
                    case E_TELREVEXConnectingVMStatus.ConnectionFailed:
                        {
                            base.IsPopupVisible = true;
                            TELREVEXManageConnectionProblemsVM tmpConnectionVM = new TELREVEXManageConnectionProblemsVM(_SynchronizationContext);
                            tmpConnectionVM.CloseRequired += _Popup_CloseRequired;
                            base.PopupViewModel = tmpConnectionVM;
                        }
                        break;
                    case E_TELREVEXConnectingVMStatus.OpeningSettingsPage:
                        {
                            base.IsPopupVisible = true;
                            // The settings popup's own outcome is not read. After it closes, the
                            // loop simply retries with whatever settings are then stored.
                            TELREVEXDispenserConnectionSettingsVM tmpSettingsVM = new TELREVEXDispenserConnectionSettingsVM(_DispenserParent, _SynchronizationContext, E_TELREVEXDispenserConnectionSettingsVMPurpose.ConnectionFailedCheckParameters);
                            tmpSettingsVM.CloseRequired += _Popup_CloseRequired;
                            base.PopupViewModel = tmpSettingsVM;
                        }
                        break;
                }
                // Any other status, including None, creates no popup.
                CurrentViewModel = tmpViewModel;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        public override string WindowTitle
        {
            get { return hSharedStringsPCL.Properties.Resources.Connection; }
        }

        private void Start()
        {
            try
            {
                // The loop blocks on WaitOne, so it runs on a separate task instead of the
                // constructor's thread. Exceptions are caught inside DoRunProcess.
                new Task(() =>
                {
                    DoRunProcess();
                }).Start();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        private void DoRunProcess()
        {
            try
            {
                // Runs only from the None status, so once the status has moved on, the loop is not
                // entered again.
                if (CurrentStatus == E_TELREVEXConnectingVMStatus.None)
                {
                    bool lKeepGoing = true;
                    E_TELREVEXConnectingVMResult lResult = E_TELREVEXConnectingVMResult.Failed;
                    while (lKeepGoing)
                    {
                        // Each pass starts a new connection attempt. Example: the first attempt
                        // fails and the user picks RetryDemoMode, so IsDemoMode becomes true; the
                        // next pass connects, and Result becomes Connected.
                        CurrentStatus = E_TELREVEXConnectingVMStatus.DriverOpeningConnection;
                        WaitOne();
                        if (_IsDispenserConnected)
                        {
                            lKeepGoing = false;
                            lResult = E_TELREVEXConnectingVMResult.Connected;
                        }
                        else
                        {
                            CurrentStatus = E_TELREVEXConnectingVMStatus.ConnectionFailed;
                            WaitOne();

                            switch (_ConnectionProblemsResult)
                            {
                                case E_TELREVEXManageConnectionProblemsVMResult.Retry:
                                    // Retry clears demo mode, so retrying after a demo-mode
                                    // attempt goes back to a normal connection.
                                    _DispenserParent.ConnectionSettings.IsDemoMode = false;
                                    break;
                                case E_TELREVEXManageConnectionProblemsVMResult.RetryDemoMode:
                                    _DispenserParent.ConnectionSettings.IsDemoMode = true;
                                    break;
                                case E_TELREVEXManageConnectionProblemsVMResult.OpenSettingsPage:
                                    // Waits for the settings popup to close, then falls through to
                                    // the next pass and tries to open the connection again.
                                    CurrentStatus = E_TELREVEXConnectingVMStatus.OpeningSettingsPage;
                                    WaitOne();
                                    break;
                                case E_TELREVEXManageConnectionProblemsVMResult.Abort:
                                    lKeepGoing = false;
                                    lResult = E_TELREVEXConnectingVMResult.Failed;
                                    break;
                                // A value not matched above ends the loop as Failed instead of
                                // retrying.
                                default:
                                    _Log.WarnFormat("Unable to recognize TELREVEXManageConnectionProblemsVM result (value = {0})", _ConnectionProblemsResult);
                                    lKeepGoing = false;
                                    lResult = E_TELREVEXConnectingVMResult.Failed;
                                    break;
                            }
                        }
                    }
                    // Result is set before the close request, so listeners that handle the close
                    // can read the final outcome.
                    Result = lResult;
                    OnCloseRequired();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        private void _Popup_CloseRequired(object sender, EventArgs e)
        {
            try
            {
                // The popup's type tells which step closed. Each branch unsubscribes and copies
                // that step's outcome before the popup is cleared.
                if(base.PopupViewModel is TELREVEXDriverOpeningConnectionVM)
                {
                    var lDriverOpeningConnectionVM = (base.PopupViewModel as TELREVEXDriverOpeningConnectionVM);
                    lDriverOpeningConnectionVM.CloseRequired -= _Popup_CloseRequired;
                    _IsDispenserConnected = lDriverOpeningConnectionVM.IsDriverConnected;
                }
                else if (base.PopupViewModel is TELREVEXManageConnectionProblemsVM)
                {
                    var lFailedConnectionVM = (base.PopupViewModel as TELREVEXManageConnectionProblemsVM);
                    lFailedConnectionVM.CloseRequired -= _Popup_CloseRequired;
                    _ConnectionProblemsResult = lFailedConnectionVM.Result;
                } 
                else if (base.PopupViewModel is TELREVEXDispenserConnectionSettingsVM)
                {
                    (base.PopupViewModel as TELREVEXDispenserConnectionSettingsVM).CloseRequired -= _Popup_CloseRequired;
                }
                // The popup is cleared before WaitingARE is set. Once released, the worker may set
                // the next status and place a new popup at once, and clearing the popup after Set
                // could wipe that new popup.
                base.IsPopupVisible = false;
                base.PopupViewModel = null;
                WaitingARE.Set();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
    }
}
