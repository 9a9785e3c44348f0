/*
 * Lets the operator edit a dispenser's per-board connection settings, validate them, and close
 * with Ok, with edits discarded, or with RestartNow after one or two popups. The constructor
 * stores the sync context and purpose, sets DispenserParent, then Initialize builds the Save,
 * Retry, Undo and close-button commands over DispenserParent.ConnectionSettings. Save persists
 * ConnectionSettings, then copies the Ethernet values into the dispenser feature board settings.
 * With the DispenserSettingsVMRequest purpose, saving opens a settings-changed popup. Its close
 * goes through _Message_CloseRequired, which may open a restart prompt before the page closes.
 */
using hDispenserInterfaces;
using syriRo.Dispenser;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    /// <summary>
    /// Edits board connection settings; the purpose decides whether saving closes directly or first
    /// asks about restarting.
    /// </summary>
    public class TELREVEXDispenserConnectionSettingsVM : BaseCloseablePageVMWithPopup<E_TELREVEXDispenserConnectionSettingsVMResult>
    {
        /// <summary>
        /// Passed to the message popup and to every relay command except the close-button one.
        /// </summary>
        private SynchronizationContext _SynchronizationContext;
        /// <summary>
        /// Fixed at construction; read by IsConnectionFailedOwner and by the Save command to choose
        /// between closing with Ok and opening the message popup.
        /// </summary>
        private E_TELREVEXDispenserConnectionSettingsVMPurpose _Owner;
        private SAETPCPRev1Dispenser _DispenserParent;

        /// <summary>
        /// DispenserParent must be assigned before Initialize, which builds commands only when it
        /// is non-null. Setting the property later raises PropertyChanged but does not rebuild or
        /// resubscribe the commands.
        /// </summary>
        public TELREVEXDispenserConnectionSettingsVM(SAETPCPRev1Dispenser pDispenserParent, SynchronizationContext pSynchronizationContext, E_TELREVEXDispenserConnectionSettingsVMPurpose pOwner)
        {
            _SynchronizationContext = pSynchronizationContext;
            _Owner = pOwner;
            DispenserParent = pDispenserParent;

            Initialize();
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

        /// <summary>
        /// True only for the ConnectionFailedCheckParameters purpose; it has no change notification
        /// because the purpose never changes.
        /// </summary>
        public bool IsConnectionFailedOwner { get { return _Owner == E_TELREVEXDispenserConnectionSettingsVMPurpose.ConnectionFailedCheckParameters; } }

        /// <summary>
        /// Stays null, like RetryCommand and UndoCommand, when the page is built with a null
        /// dispenser.
        /// </summary>
        public ICommand SaveCommand { get; set; }

        public ICommand UndoCommand { get; set; }

        public ICommand RetryCommand { get; set; }
        
        public override string PopupTitle 
        {
            get { return hSharedStringsPCL.Properties.Resources.ConnectionSettings; } 
        }

        private void Initialize()
        {
            try
            {
                // With a null dispenser no command is created, including the close-button command
                // set below.
                if (DispenserParent != null)
                {
                    // Save runs before the purpose check, so the settings are already stored when
                    // the message popup appears or the page closes.
                    SaveCommand = new BaseCommandRelay(() => {
                        Save();
                        // On this path Result is left unset and the page stays open;
                        // _Message_CloseRequired sets Result and closes once the popup reports
                        // back.
                        if (_Owner == E_TELREVEXDispenserConnectionSettingsVMPurpose.DispenserSettingsVMRequest)
                        {
                            base.IsPopupVisible = true;
                            TELREVEXConnectionSettingsChangedVM tmpMessageVM = new TELREVEXConnectionSettingsChangedVM(_DispenserParent, _SynchronizationContext);
                            // The handler removes itself when it runs, so each popup instance
                            // triggers it at most once.
                            tmpMessageVM.CloseRequired += _Message_CloseRequired;
                            base.PopupViewModel = tmpMessageVM;
                        } 
                        else
                        {
                            // Every purpose other than DispenserSettingsVMRequest closes straight
                            // away with Ok.
                            Result = E_TELREVEXDispenserConnectionSettingsVMResult.Ok;
                            OnCloseRequired();
                        }
                    }, () =>
                    {
                        // Save is enabled only when every Ethernet board has a valid IP address
                        // and subnet mask and no two share an IP address, every virtual serial
                        // port board has a valid and distinct port name, and something has
                        // changed. Boards of any other connection type are not checked.
                        bool lIsValid = false;
                        // Starts true so a dispenser with no Ethernet boards passes this stage and
                        // moves on to the serial port check.
                        bool lValid = true;
                        var ethernetBoards = _DispenserParent.ConnectionSettings.BoardSettings.Where(
                            item => item.ConnectionType == E_TELREVEXConnectionType.Ethernet);
                        if (ethernetBoards != null && ethernetBoards.Count() > 0)
                        {
                            // All stops at the first board with an invalid address or mask, and
                            // the duplicate check below is then skipped.
                            lValid = ethernetBoards.All(
                                item => item.EthernetSettings.IsIPAddressValid && item.EthernetSettings.IsSubnetMaskAddressValid);
                            if (lValid)
                            {
                                var lDistinctIPAddresses = ethernetBoards.Select(item => item.EthernetSettings.IPAddress).Distinct();
                                // Counting distinct values finds duplicates: three Ethernet boards
                                // with two distinct addresses give 2 against 3, which disables
                                // Save.
                                lValid = lDistinctIPAddresses != null &&
                                    lDistinctIPAddresses.Count() == ethernetBoards.Count();
                            }
                        }

                        // The serial port stage runs only when the Ethernet stage passed;
                        // otherwise lIsValid stays false.
                        if (lValid)
                        {
                            bool lSerialPortsValid = true;
                            var virtualSerialPortBoards = _DispenserParent.ConnectionSettings.BoardSettings.Where(
                                item => item.ConnectionType == E_TELREVEXConnectionType.VirtualSerialPort);
                            if (virtualSerialPortBoards != null && virtualSerialPortBoards.Count() > 0)
                            {
                                lSerialPortsValid = virtualSerialPortBoards.All(
                                    item => item.VirtualSerialPortSettings.IsPortNameValid);
                                if (lSerialPortsValid)
                                {
                                    // Uses the same distinct-count test as the IP addresses: two
                                    // boards both naming one port give 1 against 2, which disables
                                    // Save.
                                    var lDistinctPortNames = virtualSerialPortBoards.Select(item => item.VirtualSerialPortSettings.PortName).Distinct();
                                    lSerialPortsValid = lDistinctPortNames != null &&
                                        lDistinctPortNames.Count() == virtualSerialPortBoards.Count();
                                }
                            }

                            if (lSerialPortsValid)
                            {
                                // Even fully valid settings keep Save disabled while SaveNeeded is
                                // false, so an unchanged page cannot be saved.
                                lIsValid = _DispenserParent.ConnectionSettings.SaveNeeded;
                            }
                        }
                        // lIsValid is set only at the SaveNeeded step, so any failed earlier stage
                        // returns false.
                        return lIsValid;
                    }, _SynchronizationContext);

                    (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(_DispenserParent.ConnectionSettings, "SaveNeeded");
                    // Validity depends on per-board fields, so each is watched; boards added to
                    // the list later are not subscribed.
                    foreach(TELREVEXBoardConnectionSettings tmpBoardSettings in _DispenserParent.ConnectionSettings.BoardSettings)
                    {
                        (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(tmpBoardSettings, "ConnectionType");
                        (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(tmpBoardSettings.EthernetSettings, "IPAddress");
                        (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(tmpBoardSettings.EthernetSettings, "IsIPAddressValid");
                        (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(tmpBoardSettings.EthernetSettings, "SubnetMask");
                        (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(tmpBoardSettings.EthernetSettings, "IsSubnetMaskAddressValid");
                        (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(tmpBoardSettings.VirtualSerialPortSettings, "IsPortNameValid");
                        (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(tmpBoardSettings.VirtualSerialPortSettings, "PortName");
                    }

                    // Retry saves with no validity check or restart prompt, and always returns Ok.
                    RetryCommand = new BaseCommandRelay(() =>
                    {
                        // A failure in ConnectionSettings.Save propagates out of Save, so Result
                        // and OnCloseRequired below are then skipped and the page stays open.
                        Save();
                        Result = E_TELREVEXDispenserConnectionSettingsVMResult.Ok;
                        OnCloseRequired();
                    }, _SynchronizationContext);

                    UndoCommand = new BaseCommandRelay(() =>
                    {
                        // Reloads only when there are unsaved edits, discarding them.
                        if (_DispenserParent.ConnectionSettings.SaveNeeded)
                        {
                            // Without unsaved edits nothing is reloaded. The page closes either
                            // way without setting Result, so Result keeps its prior value.
                            _DispenserParent.ConnectionSettings.Load();
                        }
                        OnCloseRequired();
                    }, _SynchronizationContext);
                    // The window's close button behaves as Undo.
                    base.CloseButtonCommand = new BaseCommandRelay(() =>
                    {
                        UndoCommand.Execute(null);
                    });
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Used by both the Save and Retry commands. The outer handler logs and rethrows failures
        /// of ConnectionSettings.Save, so neither command sets Result or closes the page in that
        /// case.
        /// </summary>
        private void Save()
        {
            try
            {
                _DispenserParent.ConnectionSettings.Save();
                try
                {
                    // Copies the Ethernet values, by the same index, into the dispenser feature
                    // board settings, so both lists must have matching order and length. A failure
                    // here is only logged, so the connection settings stay saved even if the copy
                    // fails.
                    for (int lCount = 0; lCount < _DispenserParent.ConnectionSettings.BoardSettings.Count; lCount++)
                    {
                        // Boards with any other connection type are skipped, and their feature
                        // board entries are left untouched.
                        if (_DispenserParent.ConnectionSettings.BoardSettings[lCount].ConnectionType == E_TELREVEXConnectionType.Ethernet)
                        {
                            var tmpSettings = _DispenserParent.ConnectionSettings.BoardSettings[lCount].EthernetSettings;
                            // If the feature list is shorter, indexing throws. The inner handler
                            // catches it, and boards copied before that index stay saved.
                            var tmpBoardSettings = _DispenserParent.CastedDispenserFeatures.BoardSettings[lCount];
                            var tmpBoardEthernetSettings = tmpBoardSettings.EthernetSettings;
                            // Five Ethernet values are copied: IP address, receive timeout, subnet
                            // mask, TCP port and packet reception timeout.
                            tmpBoardEthernetSettings.IPAddress = tmpSettings.IPAddress;
                            tmpBoardEthernetSettings.ReceiveTimeout = tmpSettings.ReceiveTimeout;
                            tmpBoardEthernetSettings.SubnetMask = tmpSettings.SubnetMask;
                            tmpBoardEthernetSettings.TCPPort = tmpSettings.TCPPort;
                            tmpBoardEthernetSettings.PacketReceptionTimeoutSec = tmpSettings.PacketReceptionTimeoutSec;
                            // Each feature board is saved right after its own copy rather than
                            // once at the end.
                            tmpBoardSettings.Save();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
            }
            catch(Exception ex)
            {
                _Log.Error("Run time error", ex);
                throw;
            }
        }

        /// <summary>
        /// Handles both the settings-changed message and the restart prompt that can follow it; any
        /// other result from the message keeps this page open.
        /// </summary>
        private void _Message_CloseRequired(object sender, EventArgs e)
        {
            // The handler logs and swallows exceptions, so a failure here leaves the page and
            // popup as they were.
            try
            {
                // The popup's type tells which step just closed: the settings-changed message or
                // the restart prompt.
                if (base.PopupViewModel is TELREVEXConnectionSettingsChangedVM)
                {
                    TELREVEXConnectionSettingsChangedVM tmpMessageVM = base.PopupViewModel as TELREVEXConnectionSettingsChangedVM;
                    // For results other than the two restart ones, the handler is removed but the
                    // popup is neither hidden nor cleared here.
                    tmpMessageVM.CloseRequired -= _Message_CloseRequired;
                    if (tmpMessageVM.Result == E_TELREVEXConnectionSettingsChangedVMResult.RestartNow)
                    {                        
                        // RestartNow from the message ends the page at once, with no restart
                        // prompt.
                        Result = E_TELREVEXDispenserConnectionSettingsVMResult.RestartNow;
                        base.IsPopupVisible = false;
                        base.PopupViewModel = null;
                        OnCloseRequired();
                    } 
                    else if (tmpMessageVM.Result == E_TELREVEXConnectionSettingsChangedVMResult.RestartNowAndAskRestartDispenser)
                    {
                        // Automatic reconnection and refresh are stopped before the operator is
                        // asked to restart the machine.
                        _DispenserParent.Status.TryToRestoreConnectionEnabled = false;
                        _DispenserParent.Status.AutomaticRefreshEnabled = false;
                        base.IsPopupVisible = false;
                        base.PopupViewModel = null;
                        // The popup is cleared and then shown again so the view switches to the
                        // new content.
                        base.IsPopupVisible = true;
                        // Unlike the message popup, the restart prompt is built without the sync
                        // context.
                        TELREVEXAskDispenserRestartVM tmpAskDispenserRestartVM = new TELREVEXAskDispenserRestartVM();
                        // The same handler is reused for the prompt and picks the branch below by
                        // type.
                        tmpAskDispenserRestartVM.CloseRequired += _Message_CloseRequired;
                        base.PopupViewModel = tmpAskDispenserRestartVM;
                    }
                }
                else if (base.PopupViewModel is TELREVEXAskDispenserRestartVM)
                {
                    (base.PopupViewModel as TELREVEXAskDispenserRestartVM).CloseRequired -= _Message_CloseRequired;
                    // Any close of the restart prompt leads to RestartNow.
                    Result = E_TELREVEXDispenserConnectionSettingsVMResult.RestartNow;
                    // Reconnection and automatic refresh, disabled in the
                    // RestartNowAndAskRestartDispenser branch, are not re-enabled anywhere in this
                    // class before the page closes.
                    base.IsPopupVisible = false;
                    base.PopupViewModel = null;
                    OnCloseRequired();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
    }
}
