/*
 * Runs a dispensing production can by can on a background task, switching a page host between
 * child view models for placing and for dispensing each can. Start launches DoRunProcess, which
 * claims an interlocked flag so only one run proceeds, then for each can sets CurrentStatus,
 * waits, and reads the result from the child view model that OnCurrentStatusChanged built for that
 * status. Between placing and dispensing, the production list is grown with base-can clones or
 * trimmed to match the total can count reported by the current can. When the loop ends or throws,
 * the owning run resets the status to Undefined, clears the flag, raises Terminated and re-enables
 * connection restoring on the driver.
 */
using System;
using System.Linq;
using hDispenserInterfaces;
using System.Threading;
using System.ComponentModel;

namespace syriRo.ViewModels
{
    public class TELREVEXDispenseProductionPageHostVM :
          BasePageHostVM
          <
            IBasePageVM,
            E_TELREVEXDispenseProductionPageHostVMStatus
          >
    {
        syriRo.Dispenser.SAETPCPRev1Dispenser _Drv = null;
        hDispensingProduction _Production = null;
        SynchronizationContext _SynchronizationContext = null;
        /// <summary>
        /// Keeps the last working status; OnCurrentStatusChanged never overwrites it with Undefined
        /// or Terminated.
        /// </summary>
        E_TELREVEXDispenseProductionPageHostVMStatus _LastProcessedStatus = E_TELREVEXDispenseProductionPageHostVMStatus.Undefined;
        hDispensingCan _CurrentDispensingCan = null;

        /// <summary>
        /// When false, the place-can step is skipped and treated as an Ok result.
        /// </summary>
        bool _PlaceCanRequired = true;
        bool _RemoveCanRequired = true;
        /// <summary>
        /// 0 when idle and 1 while a run owns the process; changed only through Interlocked calls.
        /// </summary>
        int _Running = 0;

        public TELREVEXDispenseProductionPageHostVM (
            syriRo.Dispenser.SAETPCPRev1Dispenser pDrv,
            hDispensingProduction pProduction,
            bool pRemoveCanRequired,
            bool pPlaceCanRequired,
            SynchronizationContext pSynchronizationContext
        )
        {
            _Drv  = pDrv;
            _Production = pProduction;
            _SynchronizationContext = pSynchronizationContext;
            _PlaceCanRequired = pPlaceCanRequired;
            _RemoveCanRequired = pRemoveCanRequired;
        }

        public IDispensingProduction Production
        {
            get
            {
                return _Production;
            }
        }

        public E_TELREVEXDispenseProductionPageHostVMStatus LastProcessedStatus
        {
            get
            {
                return _LastProcessedStatus;
            }
        }

        public hDispensingCan CurrentDispensingCan
        {
            get
            {
                return _CurrentDispensingCan;
            }
            internal set
            {
                if (value != _CurrentDispensingCan)
                {
                    _CurrentDispensingCan = value;
                    OnPropertyChanged("CurrentDispensingCan");
                }
            }
        }

        /// <summary>
        /// Returns Purge when the first item is a purge can, and Dispensing for any other first
        /// item. Returns an empty string when the production is null or empty, or when reading it
        /// throws.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                string lReturn = "";

                try
                {
                    if (_Production != null &&
                        _Production.Count > 0)
                    {
                        if (_Production[0] is syriRo.Dispenser.TELREVEXPurgeDispensingCan)
                        {
                            lReturn = hSharedStringsPCL.Properties.Resources.Purge;
                        }
                        else
                        {
                            lReturn = hSharedStringsPCL.Properties.Resources.Dispensing;
                        }
                    }
                }
                catch (Exception lEx)
                {
                    _Log.Error("Runtime error", lEx);
                }

                return lReturn;
            }
        }

        public void Start()
        {
            (new System.Threading.Tasks.Task(DoRunProcess)).Start();
        }

        void DoRunProcess()
        {
            bool lOwner = false;
            try
            {
                // CompareExchange sets 1 only if the value was 0, so only the caller that sees 0
                // returned owns the run. A second concurrent Start sees 1 and does nothing.
                lOwner = Interlocked.CompareExchange(ref _Running, 1, 0) == 0;
                // An owner whose status is not Undefined skips the run, and the finally block
                // releases the flag it took.
                if (lOwner && CurrentStatus == E_TELREVEXDispenseProductionPageHostVMStatus.Undefined)
                {
                    // Connection restoring is off for the whole run and is turned back on in both
                    // the normal and the exception cleanup.
                    _Drv.Status.TryToRestoreConnectionEnabled = false;

                    for (int lIdx=0; lIdx < _Production.Count && !CurrentStatus.Equals( E_TELREVEXDispenseProductionPageHostVMStatus.Terminated); lIdx++)
                    {
                        CurrentDispensingCan = _Production[lIdx] as hDispensingCan;
                        // CurrentCan is 1-based, so the first can reports 1.
                        CurrentDispensingCan.Info.CurrentCan = lIdx + 1;

                        E_TELREVEXPlaceCanVMResult lPlaceCanResult = E_TELREVEXPlaceCanVMResult.Ok;
                        if (_PlaceCanRequired)
                        {
                            CurrentStatus = E_TELREVEXDispenseProductionPageHostVMStatus.PlaceCan;
                            WaitOne();
                            TELREVEXPlaceCanVM lPlaceCanVM = CurrentViewModel as TELREVEXPlaceCanVM;
                            lPlaceCanResult = lPlaceCanVM.Result;
                            // The child view model is disposed as soon as its result has been
                            // read.
                            lPlaceCanVM.Dispose();
                        }
                        if (lPlaceCanResult == E_TELREVEXPlaceCanVMResult.Ok)
                        {
                            // Resizes the production to the count the placed can reports. Example:
                            // with 2 cans, TotalCan 4 and a base can set, clones are added for x=2
                            // and x=3, so the count becomes 4 and every can gets TotalCan 4. With
                            // no base can, nothing changes.
                            if (CurrentDispensingCan.Info.TotalCan != _Production.Count)
                            {
                                if (CurrentDispensingCan.Info.TotalCan > _Production.Count)
                                {
                                    if (_Production.BaseCan != null)
                                    {
                                        for (int x = _Production.Count; x < CurrentDispensingCan.Info.TotalCan; ++x)
                                        {
                                            _Production.AddNewBaseCanClone();
                                        }
                                        foreach (IDispensingCan c in _Production)
                                        {
                                            c.Info.TotalCan = _Production.Count;
                                        }
                                    }
                                }
                                else
                                {
                                    // Removes from the end so that the remaining indices stay
                                    // valid. Example: with 3 cans and TotalCan 1, indices 2 and
                                    // then 1 are removed.
                                    for (int x = _Production.Count-1; x >= CurrentDispensingCan.Info.TotalCan; --x)
                                    {
                                        _Production.RemoveAt(x);
                                    }
                                    foreach (IDispensingCan c in _Production)
                                    {
                                        c.Info.TotalCan = _Production.Count;
                                    }
                                }
                            }

                            CurrentStatus = E_TELREVEXDispenseProductionPageHostVMStatus.Dispense;
                            WaitOne();

                            // Proceed moves on to the next can. Failed ends the loop through the
                            // Terminated status check.
                            switch ((CurrentViewModel as TELREVEXDispenseCanVM).Result)
                            {
                                case E_TELREVEXDispenseCanVMResult.Proceed:
                                    break;
                                case E_TELREVEXDispenseCanVMResult.CheckCanistersAndCompleteFormula:
                                    // Undoes the loop increment so the same can is processed
                                    // again. Example: lIdx 1 becomes 0, then the loop increment
                                    // brings it back to 1.
                                    lIdx--;
                                    break;
                                case E_TELREVEXDispenseCanVMResult.Failed:
                                    CurrentStatus = E_TELREVEXDispenseProductionPageHostVMStatus.Terminated;
                                    break;
                            }
                        }
                        else
                        {
                            CurrentStatus = E_TELREVEXDispenseProductionPageHostVMStatus.Terminated;
                        }
                    }

                    // Setting Undefined first leaves no child view model, because
                    // OnCurrentStatusChanged builds none for that status. The flag is then freed,
                    // and only after that is Terminated raised.
                    CurrentStatus = E_TELREVEXDispenseProductionPageHostVMStatus.Undefined;
                    lOwner = false;
                    Interlocked.Exchange(ref _Running, 0);
                    OnTerminated();
                    _Drv.Status.TryToRestoreConnectionEnabled = true;
                }
            }
            catch (Exception lEx)
            {
                // Only the owning run performs cleanup here. A caller that failed to claim the
                // flag only logs the error.
                _Log.Error("Runtime error", lEx);
                if (lOwner)
                {
                    CurrentStatus = E_TELREVEXDispenseProductionPageHostVMStatus.Undefined;
                    lOwner = false;
                    Interlocked.Exchange(ref _Running, 0);
                    OnTerminated();
                    _Drv.Status.TryToRestoreConnectionEnabled = true;
                }
            }
            finally
            {
                // lOwner is still true here only when the owner skipped the run body, because both
                // cleanup paths clear it first.
                if (lOwner)
                {
                    Interlocked.Exchange(ref _Running, 0);
                }
            }
        }

        /// <summary>
        /// Builds the child view model that matches the new status. DoRunProcess reads this view
        /// model back after its WaitOne call.
        /// </summary>
        protected override void OnCurrentStatusChanged()
        {
            try
            {
                base.OnCurrentStatusChanged();

                if (CurrentStatus != E_TELREVEXDispenseProductionPageHostVMStatus.Undefined &&
                   CurrentStatus != E_TELREVEXDispenseProductionPageHostVMStatus.Terminated)
                {
                    _LastProcessedStatus = CurrentStatus;
                }

                IBasePageVM lView = null;
                switch (CurrentStatus)
                {
                    case E_TELREVEXDispenseProductionPageHostVMStatus.PlaceCan:
                        // Tells the place-can view model whether the production has a base can.
                        lView = new TELREVEXPlaceCanVM(_Drv, CurrentDispensingCan, _SynchronizationContext, (_Production.BaseCan != null), E_TELREVEXPlaceCanVMPurpose.StandardDispense) { Parent = this };
                        break;

                    case E_TELREVEXDispenseProductionPageHostVMStatus.Dispense:
                        lView = new TELREVEXDispenseCanVM(_Drv, CurrentDispensingCan, _RemoveCanRequired, _SynchronizationContext) { Parent = this };
                        break;

                    case E_TELREVEXDispenseProductionPageHostVMStatus.Undefined:
                        break;

                    case E_TELREVEXDispenseProductionPageHostVMStatus.RemoveCan:
                        break;

                    case E_TELREVEXDispenseProductionPageHostVMStatus.Terminated:
                        break;

                }

                // Undefined, RemoveCan and Terminated leave CurrentViewModel null.
                CurrentViewModel = lView;
                // Only the place-can view model is started here. The dispense view model is
                // assigned but not started by this code.
                if (CurrentViewModel != null && CurrentViewModel is TELREVEXPlaceCanVM)
                {
                    (CurrentViewModel as TELREVEXPlaceCanVM).Start();
                }
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
            }
        }

        /// <summary>
        /// Logs the type of the outgoing child view model before the status changes.
        /// </summary>
        protected override void OnCurrentStatusChanging(PropertyChangingEventArgs e)
        {
            base.OnCurrentStatusChanging(e);

            if (CurrentViewModel != null)
            {
                _Log.DebugFormat("CurrentViewModelChanged: {0}", CurrentViewModel.GetType().Name);
            }
        }

        public event EventHandler Terminated;
        void OnTerminated()
        {
            if (Terminated != null)
            {
                Terminated(this, EventArgs.Empty);
            }
        }

    }
}
