/*
 * This base class turns the result of an area read into property values and lets other threads
 * wait for the next completed read. FromTELREVEXReadAreaResult stores the error code and, when the
 * command executed, has the overridable FromTELREVEXByteArray decode the bytes. It stamps LastSync
 * only when decoding succeeds. A LastSync change notification then calls OnRefreshed, which
 * signals every registered waiter and raises Refreshed. Each WaitForNextRefresh call registers its
 * own event under the list lock, waits, and removes it again.
 */
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace syriRo.Protocol
{
    public abstract class TELREVEXBaseReadableArea<T> : TELREVEXBaseReadableArea where T : TELREVEXBaseReadableArea
    {
        public T GetCastedChild(int pIndex)
        {
            try
            {
                // The `as` cast gives null for a child that is not a T, while an index out of
                // range is logged and rethrown.
                return Childs[pIndex] as T;
            }
            catch (Exception ex)
            {                
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public List<T> CastedChilds
        {
            get
            {
                try
                {
                    List<T> retValue = new List<T>();

                    if (HasChilds)
                    {
                        foreach (ISAETCmdResult child in Childs)
                        {
                            // A child that is not a T throws InvalidCastException here, which is
                            // logged and rethrown, so no partial list is returned.
                            T item = (T)child;
                            retValue.Add(item);
                        }
                    }

                    return retValue;
                }
                catch (Exception ex)
                {                    
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }
    }

    public abstract class TELREVEXBaseReadableArea : TELREVEXCmdResult, ISAETReadableArea
    {
        //---------------------------------------------------------------------
        public virtual bool IsAvailableOnThisBoard { get { return true; } }

        public override ISAETCmdResult GetNewInstance(int pBoardIndex)
        {
            try
            {
                // The copy gets its own lock object and waiter list, so waiters on the copy and on
                // the instance it came from never signal each other.
                TELREVEXBaseReadableArea retValue = (TELREVEXBaseReadableArea)base.GetNewInstance(pBoardIndex);
                retValue._ListLockObj = new object();
                retValue._RefreshedWaiterList = new List<System.Threading.AutoResetEvent>();
                return retValue;
            }
            catch (Exception ex)
            {                
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        //---------------------------------------------------------------------
        public override bool OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string pPropertyName = null)
        {
            bool retValue = base.OnPropertyChanged(pPropertyName);
            
            // Any change notification named LastSync wakes the waiters and raises Refreshed,
            // whatever its cause.
            if (pPropertyName == "LastSync")
            {
                OnRefreshed();
            }

            return retValue;
        }

        //---------------------------------------------------------------------
        protected List<System.Threading.AutoResetEvent> _RefreshedWaiterList = new List<System.Threading.AutoResetEvent>();
        private object _ListLockObj = new object();
        public bool WaitForNextRefresh()
        {
            // A timeout of -1 makes WaitOne wait without limit.
            return WaitForNextRefresh(-1);
        }

        public bool WaitForNextRefresh(int pMinWaitingTime, int pTimeOut)
        {
            if (pMinWaitingTime > 0)
            {
                // The delay blocks the calling thread, and the waiter is registered only
                // afterwards, so a refresh that completes during the delay is not counted.
                System.Threading.Tasks.Task.Delay(pMinWaitingTime).Wait();
            }

            return WaitForNextRefresh(pTimeOut);
        }

        public virtual bool WaitForNextRefresh(int pTimeOut)
        {
            bool retValue = false;

            try
            {
                // Each call has its own event, registered before waiting starts. A refresh that
                // completes before registration is missed, and one that completes during the wait
                // is caught.
                System.Threading.AutoResetEvent waiter = new System.Threading.AutoResetEvent(false);
                lock (_ListLockObj)
                {
                    _RefreshedWaiterList.Add(waiter);
                }

                // Up to three waits are made, so with pTimeOut 1000 the call can block for about
                // 3000 ms before giving up; with -1 the first wait returns only on a signal.
                for (int i = 0; !retValue && i < 3; i++)
                {
                    retValue = waiter.WaitOne(pTimeOut);
                }

                // The event is removed even after a timeout, so OnRefreshed no longer signals it.
                lock (_ListLockObj)
                {
                    _RefreshedWaiterList.Remove(waiter);
                }
                waiter = null;
            }
            catch (Exception ex)
            {
                retValue = false;
                _Log.Error("Runtime error", ex);
            }

            if (!retValue)
            {
                _Log.WarnFormat("WaitForNextRequest exited for timeout: {0} msec, lastsynch: {1}:{2}", pTimeOut, LastSync.TimeOfDay, LastSync.TimeOfDay.Milliseconds);
            }

            return retValue;
        }

        public async Task<bool> WaitForNextRefreshAsync()
        {
            try
            {
                return await WaitForNextRefreshAsync(-1);
            }
            catch (Exception ex)
            {                
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public async Task<bool> WaitForNextRefreshAsync(int pTimeOut)
        {
            try
            {
                await Task.Yield();
                return await Task.Run(() => { return WaitForNextRefresh(pTimeOut); });
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public async Task<bool> WaitForNextRefreshAsync(int pMinWaitingTime, int pTimeOut)
        {
            // Unlike the synchronous overload, this delay does not block a thread. A value of 0
            // completes at once.
            await Task.Delay(pMinWaitingTime);
            return await WaitForNextRefreshAsync(pTimeOut);
        }

        //---------------------------------------------------------------------
        public virtual bool FromTELREVEXReadAreaResult(hCommunicationProtocol.TELREVEX.TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            try
            {
                // ErrorCode is stored before CmdExecuted is checked. The method returns
                // CmdExecuted even when decoding fails, in which case LastSync keeps its old
                // value.
                ErrorCode = pTELREVEXResult.ErrorCode;

                if (CmdExecuted)
                {
                    // The flag is raised around the decode and the LastSync stamp, and each change
                    // of it sends its own change notification.
                    IsRefreshingVariablesAfterReadDevice = true;

                    if (FromTELREVEXByteArray(pTELREVEXResult))
                    {
                        // Only a successful decode updates LastSync, so waiters and Refreshed
                        // handlers are woken only then.
                        LastSync = DateTime.Now;
                    }
                    IsRefreshingVariablesAfterReadDevice = false;
                }

                return CmdExecuted;
            }
            catch (Exception ex)
            {                
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public virtual bool FromTELREVEXByteArray(hCommunicationProtocol.TELREVEX.TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            try
            {
                // The read result is cast to the write-area argument type to reach its ByteArray.
                // If the cast fails, the error is logged and rethrown.
                return FromTELREVEXByteArray(((hCommunicationProtocol.TELREVEX.TelrevexSTMWriteAreaArgs)pTELREVEXResult).ByteArray);
            }
            catch (Exception ex)
            {                
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        //---------------------------------------------------------------------
        public virtual bool FromTELREVEXByteArray(byte[] pByteArray)
        {            
            // The default decodes nothing and returns false, so an area that does not override
            // this never gets LastSync stamped by a read.
            return false;
        }

        private bool _IsRefreshingVariablesAfterReadDevice;
        public bool IsRefreshingVariablesAfterReadDevice
        {
            get { return _IsRefreshingVariablesAfterReadDevice; }
            set
            {
                if (_IsRefreshingVariablesAfterReadDevice != value)
                {
                    _IsRefreshingVariablesAfterReadDevice = value;
                    OnPropertyChanged("IsRefreshingVariablesAfterReadDevice");
                }
            }
        }

        //---------------------------------------------------------------------
        public virtual int TELREVEXAddress
        {
            // Both properties throw unless a derived area overrides them with its address and byte
            // count.
            get { throw new NotSupportedException(); }
        }

        public virtual int SAETNOfBytes
        {
            get { throw new NotSupportedException(); }

        }

        ////---------------------------------------------------------------------
        public event EventHandler Refreshed;
        /// <summary>
        /// Every registered event is set under the list lock, and an AutoResetEvent stays set until
        /// its waiter consumes it. Refreshed is raised after the lock is released, and a handler
        /// that throws reaches the caller.
        /// </summary>
        internal virtual void OnRefreshed()
        {
            try
            {
                lock (_ListLockObj)
                {
                    foreach (System.Threading.AutoResetEvent item in _RefreshedWaiterList)
                    {
                        item.Set();
                    }
                }
            }
            catch (Exception ex)
            {                
                _Log.Error("Runtime error", ex);
            }

            if (Refreshed != null)
            {
                Refreshed(this, EventArgs.Empty);
            }
        }
    }
}
