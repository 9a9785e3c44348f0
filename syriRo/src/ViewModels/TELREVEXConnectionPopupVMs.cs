using System;
using System.Threading;
using System.Windows.Input;
using hDispenserInterfaces;
using hSharedStringsPCL.Properties;
using syriRo.Dispenser;

namespace syriRo.ViewModels
{
    /// <summary>
    /// Shown when the boards could not be reached: retry, retry in demo mode, open the connection
    /// settings, or give up. The choice is the Result.
    /// </summary>
    public class TELREVEXManageConnectionProblemsVM : BaseCloseablePageVM<E_TELREVEXManageConnectionProblemsVMResult>
    {
        public TELREVEXManageConnectionProblemsVM(SynchronizationContext pSynchronizationContext)
        {
            RetryCommand = new BaseCommandRelay(() => Close(E_TELREVEXManageConnectionProblemsVMResult.Retry), pSynchronizationContext);
            RetryDemoModeCommand = new BaseCommandRelay(() => Close(E_TELREVEXManageConnectionProblemsVMResult.RetryDemoMode), pSynchronizationContext);
            OpenSettingsPageCommand = new BaseCommandRelay(() => Close(E_TELREVEXManageConnectionProblemsVMResult.OpenSettingsPage), pSynchronizationContext);
            AbortCommand = new BaseCommandRelay(() => Close(E_TELREVEXManageConnectionProblemsVMResult.Abort), pSynchronizationContext);
            _CloseButtonCommand = AbortCommand;
        }

        public ICommand RetryCommand { get; private set; }
        public ICommand RetryDemoModeCommand { get; private set; }
        public ICommand OpenSettingsPageCommand { get; private set; }
        public ICommand AbortCommand { get; private set; }

        private void Close(E_TELREVEXManageConnectionProblemsVMResult pResult)
        {
            Result = pResult;
            OnCloseRequired();
        }
    }

    /// <summary>
    /// After the connection settings are saved: restart the program now, or first ask the
    /// operator to restart the dispenser too.
    /// </summary>
    public class TELREVEXConnectionSettingsChangedVM : BaseCloseablePageVM<E_TELREVEXConnectionSettingsChangedVMResult>
    {
        private readonly SAETPCPRev1Dispenser _DispenserParent;

        public TELREVEXConnectionSettingsChangedVM(SAETPCPRev1Dispenser pDispenserParent, SynchronizationContext pSynchronizationContext)
        {
            _DispenserParent = pDispenserParent;
            RestartNowCommand = new BaseCommandRelay(() => Close(E_TELREVEXConnectionSettingsChangedVMResult.RestartNow), pSynchronizationContext);
            RestartNowAndAskRestartDispenserCommand = new BaseCommandRelay(() => Close(E_TELREVEXConnectionSettingsChangedVMResult.RestartNowAndAskRestartDispenser), pSynchronizationContext);
        }

        public ICommand RestartNowCommand { get; private set; }
        public ICommand RestartNowAndAskRestartDispenserCommand { get; private set; }

        private void Close(E_TELREVEXConnectionSettingsChangedVMResult pResult)
        {
            Result = pResult;
            OnCloseRequired();
        }
    }

    /// <summary>
    /// Asks the operator to switch the dispenser off and on; closing it goes on with the restart.
    /// </summary>
    public class TELREVEXAskDispenserRestartVM : BaseCloseablePageVM<bool>
    {
        public TELREVEXAskDispenserRestartVM()
        {
            OkCommand = new BaseCommandRelay(() => { Result = true; OnCloseRequired(); });
        }

        public ICommand OkCommand { get; private set; }
    }
}
