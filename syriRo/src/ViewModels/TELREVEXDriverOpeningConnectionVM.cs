/*
 * Start runs the dispenser's OpenConnection on a thread-pool task and publishes the progress
 * through Status and IsDriverConnected with change notifications. Once the attempt ends,
 * successfully or not, the outcome is copied to Result and the close request is raised.
 */
using System;
using System.Threading.Tasks;
using hDispenserInterfaces;
using syriRo.Dispenser;

namespace syriRo.ViewModels
{
    /// <summary>
    /// The connection page's "connecting" step: opens the driver's connection to its boards on a
    /// background task, then asks to be closed with IsDriverConnected telling how it went.
    /// </summary>
    public class TELREVEXDriverOpeningConnectionVM : BaseCloseablePageVM<E_TELREVEXDriverOpeningConnectionVMStatus, bool>
    {
        private readonly SAETPCPRev1Dispenser _DispenserParent;
        private bool _IsDriverConnected;
        private E_TELREVEXDriverOpeningConnectionVMStatus _Status = E_TELREVEXDriverOpeningConnectionVMStatus.Connecting;

        public TELREVEXDriverOpeningConnectionVM(SAETPCPRev1Dispenser pDispenserParent)
        {
            _DispenserParent = pDispenserParent;
        }

        public bool IsDriverConnected
        {
            get { return _IsDriverConnected; }
            private set { if (value != _IsDriverConnected) { _IsDriverConnected = value; OnPropertyChanged("IsDriverConnected"); } }
        }

        public E_TELREVEXDriverOpeningConnectionVMStatus Status
        {
            get { return _Status; }
            private set { if (value != _Status) { _Status = value; OnPropertyChanged("Status"); } }
        }

        public Task Start()
        {
            // Running on a pool task keeps the caller's thread free; property changes and the
            // close request are therefore raised from that task's thread.
            return Task.Run(() =>
            {
                try
                {
                    Status = E_TELREVEXDriverOpeningConnectionVMStatus.Connecting;
                    IsDriverConnected = _DispenserParent.OpenConnection();
                }
                catch (Exception ex)
                {
                    // An exception counts as a failed connection, so the page still reaches its
                    // close request.
                    _Log.Error("Runtime error", ex);
                    IsDriverConnected = false;
                }

                // InfoMsg follows every attempt, whether it connected or not.
                Status = E_TELREVEXDriverOpeningConnectionVMStatus.InfoMsg;
                // Result is set before the close request so handlers read the final outcome.
                Result = IsDriverConnected;
                OnCloseRequired();
            });
        }
    }
}
