using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using syriRo.Dispenser;
using syriRo.Protocol;

namespace syriRo.ViewModels
{
    /// <summary>
    /// Whether a manual agitation is running, for the canisters page's start and stop buttons.
    /// </summary>
    public class TELREVEXAgitationBindingBool : INotifyPropertyChanged
    {
        private bool _IsWorking;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsWorking
        {
            get { return _IsWorking; }
            set { if (value != _IsWorking) { _IsWorking = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsWorking")); } }
        }
    }

    /// <summary>
    /// One agitation group on the canisters page: starts and stops the group's manual agitation
    /// through the board's agitation command word, and, when it manages the timer, stops it again
    /// after RequiredTimerValueS seconds.
    /// </summary>
    public class TELREVEXAgitationGroupBindableItem : IDisposable
    {
        private readonly SAETPCPRev1Dispenser _DispenserParent;
        private readonly bool _ManageTimer;
        private System.Threading.Timer _StopTimer;

        public TELREVEXAgitationGroupBindableItem(SAETPCPRev1Dispenser pDispenserParent, TELREVEXAgitationItemConfiguration pConfiguration, bool pManageTimer)
        {
            _DispenserParent = pDispenserParent;
            Configuration = pConfiguration;
            _ManageTimer = pManageTimer;
            StartCmd = new BaseCommandRelay(() => SetAgitation(true), () => !BindingBool.IsWorking, null);
            StopCmd = new BaseCommandRelay(() => SetAgitation(false), () => BindingBool.IsWorking, null);
            (StartCmd as BaseCommandRelay).AddCanExecuteOnPropertyChanged(BindingBool, nameof(TELREVEXAgitationBindingBool.IsWorking));
            (StopCmd as BaseCommandRelay).AddCanExecuteOnPropertyChanged(BindingBool, nameof(TELREVEXAgitationBindingBool.IsWorking));
        }

        public TELREVEXAgitationItemConfiguration Configuration { get; private set; }

        public TELREVEXAgitationBindingBool BindingBool { get; } = new TELREVEXAgitationBindingBool();

        /// <summary>
        /// How long a manual start runs, in seconds; 0 runs until stopped.
        /// </summary>
        public int RequiredTimerValueS { get; set; }

        public List<TELREVEXAgitationGroupBindableItem> ParentList { get; set; }

        public ICommand StartCmd { get; private set; }

        public ICommand StopCmd { get; private set; }

        private void SetAgitation(bool pValue)
        {
            TELREVEXWriteAgitationControlWordArgs myAgitationCW = _DispenserParent.CastedDispenserCommands.AgitationCW;
            myAgitationCW.SetFlag(Configuration.BoardIndex, (E_TELREVEXAgitationFlags)(Configuration.Index + 1), pValue);
            myAgitationCW.WriteOnDevice();
            BindingBool.IsWorking = pValue;

            _StopTimer?.Dispose();
            _StopTimer = null;
            if (pValue && _ManageTimer && RequiredTimerValueS > 0)
            {
                _StopTimer = new System.Threading.Timer(myState => { if (BindingBool.IsWorking) SetAgitation(false); }, null, RequiredTimerValueS * 1000, System.Threading.Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            _StopTimer?.Dispose();
            _StopTimer = null;
        }
    }
}
