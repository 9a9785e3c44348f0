/*
 * Keeps the start, stop, speed and direction edit switches of every manual pump entry in line with
 * the dispenser's status. While enabled, it listens for property changes on the children of the
 * logical status, the manual command word and the working pumps. A StatusWord change runs
 * DoDispenseEnableCheck, and a PumpsWord or PumpsCmdsControlWord change runs DoWorkingPumpsCheck.
 * DoDispenseEnableCheck sets or clears _AllDispenseDisableByStatus, which DoWorkingPumpsCheck
 * reads to decide whether any start may be enabled. Both checks report failure by returning false
 * after logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace syriRo.Dispenser
{
    using velveVex;
    using Protocol;
    public class TELREVEXPumpsManualCommandEnableController : IDisposable
    {
        private SAETPCPRev1Dispenser _Drv;
        private ILog _Log;
        /// <summary>
        /// Static, so the locked sections of every controller instance run one at a time.
        /// </summary>
        private static object _LockObject = new object();
        /// <summary>
        /// True while the sensor, cap or alarm status forbids dispensing; while it is set, no pump
        /// may be started manually.
        /// </summary>
        private bool _AllDispenseDisableByStatus;
        #region Start Stop
        public TELREVEXPumpsManualCommandEnableController(SAETPCPRev1Dispenser pDrv)
        {
            _Log = LogManager.GetLogger(this.GetType().Name);
            this._Drv = pDrv;
        }
        private bool _Enabled;
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                try
                {
                    // Only a change of value starts or stops watching, so setting the same value
                    // again does not add subscriptions; calling StartWatch directly a second time
                    // would add a second subscription.
                    if (_Enabled != value)
                    {
                        _Enabled = value;
                        if (value)
                        {
                            this.StartWatch();
                        }
                        else
                        {
                            this.StopWatch();
                        }
                    }
                }
                catch (Exception exc)
                {
                    _Log.Error("Runtime error", exc);
                    throw;
                }
            }
        }
        public void StartWatch()
        {
            try
            {
                // If a child is not of the expected type, the cast yields null and the
                // subscription throws, which is logged and rethrown.
                foreach (var item in this._Drv.Status.GeneralStatus.LogicalStatus.Childs)
                {
                    (item as TELREVEXGetLogicalStatusResult).PropertyChanged += this.LogicalStatus_PropertyChanged;
                }
                foreach (var item in this._Drv.CastedDispenserCommands.ManualPumpsCW.Childs)
                {
                    (item as TELREVEXWritePumpsManualCommandsControlWordArgs).PropertyChanged += this.PumpsManualCommands_PropertyChanged;
                }
                foreach (var item in this._Drv.Status.GeneralStatus.WorkingPumps.Childs)
                {
                    (item as TELREVEXGetWorkingPumpsResult).PropertyChanged += this.WorkingPumpsStatus_PropertyChanged;
                }
                // Clearing the flag first lets DoDispenseEnableCheck apply a blocked status again.
                // DoWorkingPumpsCheck is run explicitly because the unblocked branch of that check
                // only runs it after a change of the flag.
                _AllDispenseDisableByStatus = false;
                this.DoDispenseEnableCheck();
                this.DoWorkingPumpsCheck();
            }
            catch (Exception exc)
            {
                this._Log.Error("Runtime error", exc);
                throw;
            }
        }

        private void WorkingPumpsStatus_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Other property names are ignored, and any exception is swallowed so that it does
                // not propagate back to the object raising the event.
                if(e.PropertyName.Equals("PumpsWord"))
                {
                    this.DoWorkingPumpsCheck();
                }
            }
            catch { }
        }

        private void PumpsManualCommands_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("PumpsCmdsControlWord"))
                {
                    this.DoWorkingPumpsCheck();
                }
            }
            catch { }
        }



        private void LogicalStatus_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName.Equals("StatusWord"))
                {
                    this.DoDispenseEnableCheck();
                }
            }
            catch { }
        }
        public void StopWatch()
        {
            try
            {
                
                foreach (var item in this._Drv.Status.GeneralStatus.LogicalStatus.Childs)
                {
                    (item as TELREVEXGetLogicalStatusResult).PropertyChanged -= this.LogicalStatus_PropertyChanged;
                }
                foreach (var item in this._Drv.CastedDispenserCommands.ManualPumpsCW.Childs)
                {
                    (item as TELREVEXWritePumpsManualCommandsControlWordArgs).PropertyChanged -= this.PumpsManualCommands_PropertyChanged;
                }
                foreach (var item in this._Drv.Status.GeneralStatus.WorkingPumps.Childs)
                {
                    (item as TELREVEXGetWorkingPumpsResult).PropertyChanged -= this.WorkingPumpsStatus_PropertyChanged;
                }
            }
            catch (Exception exc)
            {
                // Unlike StartWatch, a failure here is logged but not rethrown.
                this._Log.Error("Runtime error", exc);
            }
        }
        #endregion

        #region Checks
        /// <summary>
        /// Returns true unless an exception was caught and logged.
        /// </summary>
        public bool DoDispenseEnableCheck()
        {
            bool ret = false;
            try
            {
                // Dispensing is blocked when the can sensor or the cap state does not enable it,
                // or when a blocking alarm is active.
                if (!this._Drv.Status.GeneralStatus.LogicalStatus.CanSensorDispenseEnable || !this._Drv.Status.GeneralStatus.LogicalStatus.CapOpenedDispenseEnable || this._Drv.Status.GeneralStatus.LogicalStatus.CumulativeBlockingAlarms)
                {
                    // Only the transition into the blocked state disables every start switch and
                    // resets all manual command words; further blocked notifications change
                    // nothing.
                    if (!this._AllDispenseDisableByStatus)
                    {
                        lock(_LockObject)
                        {
                            this._AllDispenseDisableByStatus = true;
                            // All with a lambda that always returns true walks every entry, and is
                            // used only for its side effect.
                            this._Drv.CastedDispenserCommands.ManualPumpSpeed.PumpManualSpeeds.All(myItem =>
                            {
                                myItem.EditEnabled.StartEnabled = false;
                                return true;
                            });
                            this._Drv.CastedDispenserCommands.ManualPumpsCW.ResetAll();
                        }
                    }
                }
                else if (this._AllDispenseDisableByStatus)
                {
                    // On the transition out of the blocked state, the flag is cleared and
                    // DoWorkingPumpsCheck restores the start switches from the pump state.
                    this._AllDispenseDisableByStatus = false;
                    this.DoWorkingPumpsCheck();
                }
                ret = true;
            }
            catch (Exception exc)
            {
                ret = false;
                this._Log.Error("Runtime error", exc);
            }
            return ret;
        }
        public bool DoWorkingPumpsCheck()
        {
            bool ret = false;
            try
            {
                // Shares the static lock with the disabling branch of DoDispenseEnableCheck.
                lock (_LockObject)
                {
                    TELREVEXBoardIndexCircuits myCirc = null;
                    //BoardIndex ; List<PumpIndex>
                    Dictionary<int, List<int>> activePump = new Dictionary<int, List<int>>();
                    //workingPump
                    bool[] workingPump = new bool[24 * this._Drv.BoardCmdDrv.SPDrv.Count];
                    //canEnableStart
                    bool[] canEnableStart = new bool[24 * this._Drv.BoardCmdDrv.SPDrv.Count];
                    // The arrays hold 24 slots per SPDrv entry, but only the first Circuits.Count
                    // slots are written back. While blocked, every start stays false and the
                    // per-board rules below are skipped.
                    for (int i = 0; i < canEnableStart.Length; i++)
                    {
                        canEnableStart[i] = !this._AllDispenseDisableByStatus;
                    }
                    // A pump counts as working when the status reports it or its manual command
                    // flag is set. Circuit numbers passed to TELREVEXBoardIndexCircuits are
                    // 1-based, hence i + 1. Every board that has a circuit gets an entry, even
                    // when none of its pumps are working.
                    for (int i = 0; i < this._Drv.Circuits.Count; i++)
                    {
                        //Working pumps and manually selected
                        workingPump[i] = this._Drv.Status.GeneralStatus.WorkingPumps.GetPumpStatus(i) || this._Drv.CastedDispenserCommands.ManualPumpsCW.GetFlag(i);
                        myCirc = new TELREVEXBoardIndexCircuits(i + 1);
                        if (!activePump.Keys.Contains(myCirc.BoardIndex))
                        {
                            activePump.Add(myCirc.BoardIndex, new List<int>());
                        }
                        if (workingPump[i])
                        {
                            activePump[myCirc.BoardIndex].Add(myCirc.PumpIndexOnBoard);
                        }
                    }
                    if (!this._AllDispenseDisableByStatus)
                    {
                        for (int i = 0; i < workingPump.Length; i++)
                        {
                            // A pump that is already working cannot be started again.
                            canEnableStart[i] = !workingPump[i];
                        }
                        int myBoardIndexSetting = -1;
                        int myCircIndex = -1;
                        for (int i = 0; i < this._Drv.CastedDispenserFeatures.BoardSettings.Count; i++)
                        {
                            myBoardIndexSetting = this._Drv.CastedDispenserFeatures.BoardSettings[i].BoardIndex;
                            // When a board already runs its maximum number of simultaneous pumps,
                            // start is disabled on each of its pumps that is not running. For
                            // example, with a limit of 2 and pumps 3 and 7 running, no other pump
                            // on that board can start. The board is looked up by its BoardIndex,
                            // but its slots are taken from its position i in BoardSettings. A
                            // BoardIndex that no circuit maps to makes the lookup throw
                            // KeyNotFoundException, and false is returned before any switch is
                            // updated.
                            if (activePump[myBoardIndexSetting].Count >= this._Drv.CastedDispenserFeatures.BoardSettings[i].ActualMaxSimultaneous)
                            {
                                for (int j = 0; j < 24; j++)
                                {
                                    myCircIndex = i * TELREVEXBoardIndexCircuits.PumpsPerBoard + j;
                                    myCirc = new TELREVEXBoardIndexCircuits(myCircIndex + 1);
                                    if (!activePump[myBoardIndexSetting].Contains(myCirc.PumpIndexOnBoard))
                                    {
                                        canEnableStart[myCircIndex] = false;
                                    }
                                }
                            }
                        }
                        // When multi-board dispensing is not allowed and any pump is running,
                        // every configured board with no running pump has all 24 starts disabled.
                        if (!this._Drv.CastedDispenserFeatures.AllowMultiBoardSimultaneousDispense)
                        {
                            if (workingPump.Count(myItem => myItem) >= 1)
                            {
                                for (int i = 0; i < this._Drv.CastedDispenserFeatures.BoardSettings.Count; i++)
                                {
                                    if (activePump[this._Drv.CastedDispenserFeatures.BoardSettings[i].BoardIndex].Count == 0)
                                    {
                                        for (int j = 0; j < 24; j++)
                                        {
                                            canEnableStart[j + i * 24] = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Stop is offered only for working pumps, direction can be edited only while
                    // the pump is stopped, and speed is always editable.
                    for (int i = 0; i < this._Drv.Circuits.Count; i++)
                    {
                        this._Drv.CastedDispenserCommands.ManualPumpSpeed.PumpManualSpeeds[i].IsWorking = workingPump[i];
                        this._Drv.CastedDispenserCommands.ManualPumpSpeed.PumpManualSpeeds[i].EditEnabled.StartEnabled = canEnableStart[i];
                        this._Drv.CastedDispenserCommands.ManualPumpSpeed.PumpManualSpeeds[i].EditEnabled.StopEnabled = workingPump[i];
                        this._Drv.CastedDispenserCommands.ManualPumpSpeed.PumpManualSpeeds[i].EditEnabled.EditSpeedEnabled = true;
                        this._Drv.CastedDispenserCommands.ManualPumpSpeed.PumpManualSpeeds[i].EditEnabled.EditDirectionEnabled = !workingPump[i];
                    }
                    ret = true;
                }
            }
            catch (Exception exc)
            {
                ret = false;
                this._Log.Error("Runtime error", exc);
            }
            return ret;
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Unsubscribes and drops the driver only while enabled; a disabled controller keeps its
        /// driver reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if(this._Enabled)
                    {
                        this.StopWatch();
                        this._Drv = null;
                    }
                }
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
