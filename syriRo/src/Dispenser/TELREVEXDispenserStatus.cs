/*
 * Keeps a local copy of a dispenser board's status areas (general, pumps, miscellaneous and
 * timers) and refreshes it either on demand or from a periodic timer. Initialize builds the four
 * areas from the parent dispenser. GetRefrashableEnumerable hands them in a fixed order to
 * RefreshList, which the synchronous, asynchronous and timer paths all use.
 * RefreshAutorefreshIntervals registers per-area refresh requests and starts the timer; each tick
 * asks the areas what needs refreshing, refreshes it and raises Refreshed. When a tick sees a
 * NO_RESPONSE error, it stops the timer and asks the parent to restore the connection, and it
 * restarts the timer only if that succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using hCommunicationProtocol.TELREVEX;
using velveVex;
using syriRo.Protocol;
using hTimers;
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    public class TELREVEXDispenserStatus : IDisposable
    {
        private ILog _Log;

        private SAETPCPRev1Dispenser _Parent;

        //---------------- REFRESH TIMER -------------------------//

        private Timer _AutomaticRefreshTimer = new Timer()
        {
            Enabled = false,
            IntervalMsec = 100
        };

        /// <summary>
        /// Defaults to true, so a tick that sees a NO_RESPONSE error tries to reconnect unless a
        /// caller turns this off.
        /// </summary>
        private bool _TryToRestoreConnectionEnabled = true;

        //---------------- STATUS VAR -------------------//

        private TELREVEXGetAllGeneralStatusResult _GeneralStatus;
        private TELREVEXGetPumpStepsAndSpeedResult _PumpsStatus;
        private TELREVEXGetAllMiscellaneousStatusResult _MiscellaneousStatus;
        /// <summary>
        /// Guards against starting a second reconnection attempt while one is already under way.
        /// </summary>
        private bool _IsManagingConnectionLost = false;
        private TELREVEXGetTimersResult _Timers;

        /// <param name="pParent"></param>
        public TELREVEXDispenserStatus(SAETPCPRev1Dispenser pParent)
        {
            // Initialize is async void and RefreshAllAsync yields before doing any work, so the
            // constructor returns before any initial refresh finishes.
            Initialize(pParent);
        }


        public bool AutomaticRefreshEnabled
        {
            get { return _AutomaticRefreshTimer.Enabled; }
            set
            {
                // Acts only on a real change, so enabling an already enabled timer never
                // subscribes the handler twice.
                if (AutomaticRefreshEnabled != value)
                {
                    if (value == true)
                    {
                        // The handler is attached before the timer starts, so the first tick
                        // already has a subscriber.
                        _AutomaticRefreshTimer.Elapsed += _AutomaticRefreshTimer_Elapsed;
                        _AutomaticRefreshTimer.Enabled = true;
                    }
                    else
                    {
                        // Busy-waits, polling every millisecond, until a running tick clears
                        // _AutomaticRefreshInProgress, so the handler is not detached in the
                        // middle of a refresh.
                        while (_AutomaticRefreshInProgress == true)
                        {
                            System.Threading.Thread.Sleep(1);
                        }

                        _AutomaticRefreshTimer.Elapsed -= _AutomaticRefreshTimer_Elapsed;
                        _AutomaticRefreshTimer.Enabled = false;
                    }
                    
                    OnPropertyChanged("Enabled");
                }
            }
        }

        public int AutomaticRefreshIntervalMsec
        {
            get { return _AutomaticRefreshTimer.IntervalMsec; }
            set
            {
                if (AutomaticRefreshIntervalMsec != value)
                {
                    // Negative intervals are clamped; for example -50 is stored on the timer as 0.
                    if (value < 0)
                    {
                        value = 0;
                    }
                    else if (value > Int32.MaxValue)
                    {
                        value = Int32.MaxValue;
                    }

                    _AutomaticRefreshTimer.IntervalMsec = value;

                    OnPropertyChanged("AutomaticRefreshIntervalMsec");
                }
            }
        }

        /// <param name="pParent"></param>
        internal async void Initialize(SAETPCPRev1Dispenser pParent)
        {
            try
            {
                // The logger is named after the runtime type, so a subclass logs under its own
                // name.
                _Log = LogManager.GetLogger(this.GetType().Name);

                _Parent = pParent;

                // Each status area receives the parent dispenser, while _Timers below is given the
                // parent's board command driver through RefreshDrv instead.
                _GeneralStatus = new TELREVEXGetAllGeneralStatusResult(_Parent);
                _PumpsStatus = new TELREVEXGetPumpStepsAndSpeedResult(_Parent);
                _MiscellaneousStatus = new TELREVEXGetAllMiscellaneousStatusResult(_Parent);

                _Timers = new TELREVEXGetTimersResult ()
                { 
                    RefreshDrv = _Parent.BoardCmdDrv
                };

                // The initial full refresh is attempted only when the board is already connected;
                // otherwise the areas keep their freshly constructed values.
                if (_Parent.BoardCmdDrv.IsConnected == true)
                {
                    await RefreshAllAsync();
                }

                _Log.Debug("New instance");
            }
            catch (Exception e)
            {
                // Initialize is async void, so this catch is the only place its errors surface;
                // they are logged and not rethrown.
                _Log.Error("Runtime error", e);
            }
        }

        public TELREVEXGetAllGeneralStatusResult GeneralStatus
        {
            get { return _GeneralStatus; }
            internal set { _GeneralStatus = value; }
        }

        public TELREVEXGetPumpStepsAndSpeedResult PumpsStatus
        {
            get { return _PumpsStatus; }
            internal set { _PumpsStatus = value; }
        }

        public TELREVEXGetAllMiscellaneousStatusResult MiscellaneousStatus
        {
            get { return _MiscellaneousStatus; }
            internal set { _MiscellaneousStatus = value; }
        }
        public bool TryToRestoreConnectionEnabled
        {
            get { return _TryToRestoreConnectionEnabled; }
            set
            {
                if (value != _TryToRestoreConnectionEnabled)
                {
                    _TryToRestoreConnectionEnabled = value;

                    OnPropertyChanged("TryToRestoreConnectionEnabled");
                }
            }
        }
        public TELREVEXGetTimersResult Timers
        {
            get
            {
                return (_Timers);
            }
            set
            {
                if (_Timers != value)
                {
                    _Timers = value;

                    OnPropertyChanged("Timers");
                }
            }
        }

        /// <summary>
        /// Builds a new list on every call, in the fixed order general status, pumps,
        /// miscellaneous, timers, and RefreshList refreshes them in that order.
        /// </summary>
        public IEnumerable<TELREVEXBaseRefreshableArea> GetRefrashableEnumerable()
        {
            try
            {
                List<TELREVEXBaseRefreshableArea> list = new List<TELREVEXBaseRefreshableArea>();

                list.Add((TELREVEXBaseRefreshableArea)_GeneralStatus);
                list.Add((TELREVEXBaseRefreshableArea)_PumpsStatus);
                list.Add((TELREVEXBaseRefreshableArea)_MiscellaneousStatus);
                list.Add((TELREVEXBaseRefreshableArea)_Timers);

                return (list);
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
            
        }

        public bool RefreshAll()
        {
            try
            {
                return( RefreshList(GetRefrashableEnumerable()) );
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }

        public bool RefreshList(IEnumerable<TELREVEXBaseRefreshableArea> pList)
        {
            try
            {
                // Starts true and is only ever cleared, so a single failing area makes the whole
                // result false; an empty list returns true.
                bool ret = true;

                foreach (var item in pList)
                {
                    // Every item is refreshed even after an earlier one fails; with results true,
                    // false, true, all three run and the method returns false.
                    if(item.Refresh() == false)
                    {
                        ret = false;
                    }
                }

                return (ret);
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }

        public async Task<bool> RefreshAllAsync()
        {
            try
            {
                // Yielding first makes the method return to its caller before any work starts,
                // including when Initialize calls it.
                await Task.Yield();

                // The blocking RefreshAll runs on a thread-pool thread, so the caller's thread is
                // not held while the areas refresh.
                return await Task.Run<bool>(() =>  RefreshAll() );
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }

        public void RefreshAutorefreshIntervals()
        {
            try
            {
                // The timer interval only sets how often the areas are asked whether a refresh is
                // due; the per-area intervals are carried by the request objects below.
                AutomaticRefreshIntervalMsec = _Parent.CastedDispenserFeatures.AutomaticRefreshIntervals.CheckForRefreshNeededIntervalMSec;

                //General status
                if (_GeneralStatusRefreshRequest == null)
                {
                    // The request is created and added to the area's AutomaticRefreshList only
                    // once; later calls just update its interval, so repeated calls never register
                    // duplicates.
                    _GeneralStatusRefreshRequest = new TELREVEXAutomaticRefreshRequest()
                    {
                        IntervalMSec = _Parent.CastedDispenserFeatures.AutomaticRefreshIntervals.GeneralStatusDuringStandByIntervalMSec
                    };

                    GeneralStatus.AutomaticRefreshList.Add(_GeneralStatusRefreshRequest);
                }
                else
                {
                    _GeneralStatusRefreshRequest.IntervalMSec = _Parent.CastedDispenserFeatures.AutomaticRefreshIntervals.GeneralStatusDuringStandByIntervalMSec;
                }
                
                //Miscellaneous status
                if (_MiscellaneousStatusRefreshRequest == null)
                {
                    _MiscellaneousStatusRefreshRequest = new TELREVEXAutomaticRefreshRequest()
                    {
                        IntervalMSec = _Parent.CastedDispenserFeatures.AutomaticRefreshIntervals.MiscellaneusStatusDuringStandByMSec
                    };

                    // Only general and miscellaneous status get a request here; this method
                    // schedules nothing for pumps or timers.
                    MiscellaneousStatus.AutomaticRefreshList.Add(_MiscellaneousStatusRefreshRequest);
                }
                else
                {
                    _MiscellaneousStatusRefreshRequest.IntervalMSec = _Parent.CastedDispenserFeatures.AutomaticRefreshIntervals.MiscellaneusStatusDuringStandByMSec;
                }

                // Enabled last, so the timer starts only after both requests are registered.
                AutomaticRefreshEnabled = true;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }

        #region Refreshed

        public event EventHandler Refreshed;

        /// <summary>
        /// Raises Refreshed synchronously on the calling thread; an exception from a handler is
        /// logged and swallowed, so it cannot break the refresh tick.
        /// </summary>
        public void OnStatusRefreshed()
        {
            try
            {
                if (Refreshed != null)
                {
                    Refreshed(this, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
            }
        }

        #endregion

        /// <summary>
        /// Declared volatile because it is written by the tick handler and polled by the
        /// AutomaticRefreshEnabled setter, which may run on a different thread.
        /// </summary>
        private volatile bool _AutomaticRefreshInProgress = false;
        /// <summary>
        /// Kept so RefreshAutorefreshIntervals can update the registered request instead of adding
        /// another one.
        /// </summary>
        private TELREVEXAutomaticRefreshRequest _GeneralStatusRefreshRequest;
        private TELREVEXAutomaticRefreshRequest _MiscellaneousStatusRefreshRequest;

        void _AutomaticRefreshTimer_Elapsed(object sender, EventArgs e)
        {
            // Set first, so a concurrent disable waits for the whole refresh part of this tick.
            _AutomaticRefreshInProgress = true;

            // Stays null when the parent is missing or disconnected, which makes the reconnection
            // block below do nothing.
            List<TELREVEXBaseRefreshableArea> refreshList = null;

            try
            {
                //Se il parent non è invalido e sono ancora connesso
                if((_Parent != null) && (_Parent.BoardCmdDrv.IsConnected == true))
                {
                    refreshList = new List<TELREVEXBaseRefreshableArea>();

                    foreach (var value in GetRefrashableEnumerable())
                    {
                        // Each area returns the items due for refresh, or null; they are merged so
                        // that a single RefreshList call serves the whole tick.
                        var tempList = value.GetAutomaticRefreshNeeded();

                        if(tempList != null)
                        {
                            refreshList.AddRange(tempList);
                        }
                    }

                    if((refreshList != null) && (refreshList.Count > 0))
                    {
                        // The result is ignored because failures are detected below through each
                        // item's ErrorCode; Refreshed is raised only when something was actually
                        // refreshed.
                        RefreshList(refreshList);

                        OnStatusRefreshed();
                    }
                }
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
            }

            // Cleared before the reconnection block because that block sets
            // AutomaticRefreshEnabled to false, and the setter would otherwise spin forever
            // waiting on this flag.
            _AutomaticRefreshInProgress = false;

            try
            {
                if ((refreshList != null) && (refreshList.Count > 0))
                {
                    // Reconnection is tried only when at least one refreshed item reports
                    // NO_RESPONSE and reconnection is allowed; other error codes leave refresh
                    // running.
                    if ((refreshList.Count(item => item.ErrorCode == E_TelrevexSTMErrorCodes.NO_RESPONSE) > 0) && (TryToRestoreConnectionEnabled == true))
                    {
                        // Only the Free and Authorized modes trigger an attempt; in any other mode
                        // the error is left as is and ticks continue.
                        if ((_Parent.DispenserMode == E_DispenserMode.Free) || (_Parent.DispenserMode == E_DispenserMode.Authorized))
                        {
                            if (_IsManagingConnectionLost == false)
                            {
                                // The flag is cleared once the attempt ends. After a failed
                                // attempt automatic refresh stays off until the connection is
                                // opened again.
                                _IsManagingConnectionLost = true;

                                //devo fermare il refresh delle stato altrigenti il comando sotto va in timeout e ci manca solo il sorpasso
                                AutomaticRefreshEnabled = false;

                                // Runs synchronously on this tick's thread while automatic refresh
                                // is off.
                                if (_Parent.TryToRestoreConnection() == true)
                                {
                                //devo riattivare il refresh
                                AutomaticRefreshEnabled = true;

                                    // After a successful reconnection, an Authorized dispenser is
                                    // switched to Free and back to Authorized, so the Authorized
                                    // mode change is applied again.
                                    if (_Parent.DispenserMode == E_DispenserMode.Authorized)
                                    {
                                        _Parent.ChangeDispenserMode(E_DispenserMode.Free);
                                        _Parent.ChangeDispenserMode(E_DispenserMode.Authorized);
                                    }
                                }

                                _IsManagingConnectionLost = false;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// disposedValue turns repeated calls into no-ops; disabling refresh first waits for any
        /// running tick before the timer is disposed and the status references are dropped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        AutomaticRefreshEnabled = false;

                        _AutomaticRefreshTimer.Dispose();

                        _GeneralStatus = null;
                        _PumpsStatus = null;
                        _GeneralStatusRefreshRequest = null;
                        _MiscellaneousStatusRefreshRequest = null;
                        _MiscellaneousStatus = null;

                        _Log = null;
                    }
                    catch (Exception e)
                    {
                        _Log.Error("Runtime error", e);
                    }
                    
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion


        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <param name="pPropertyName"></param>
        private void OnPropertyChanged(string pPropertyName)
        {
            // Handlers run synchronously on the caller's thread; with no subscribers, nothing is
            // raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }

        #endregion //PropertyChanged
    }
}
