/*
 * Areas here are read from a dispenser board through a command driver. They also decide, via
 * optional lists of automatic refresh requests, when an area or its children are due to be read
 * again. ParentDispenser supplies a driver when none is set, and Refresh uses it to read the area.
 * A successful Refresh clears the one-shot requests. GetAutomaticRefreshNeeded walks the child
 * tree and returns the areas whose requests are due, or null when none are. The request list locks
 * its own changes and checks, because a timer and other code touch it concurrently.
 */
using syriRo.Dispenser;
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace syriRo.Protocol
{
    public abstract class TELREVEXBaseRefreshableArea<T> : TELREVEXBaseRefreshableArea where T : TELREVEXBaseRefreshableArea
    {
        public T GetCastedChild(int pIndex)
        {
            try
            {
                // The `as` cast gives null for a child that is not a T, while an index out of
                // range throws, is logged and is rethrown.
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
                            // Unlike GetCastedChild, this direct cast throws InvalidCastException
                            // on the first child that is not a T, so the whole property fails
                            // rather than returning a partial list.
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

    public abstract class TELREVEXBaseRefreshableArea : TELREVEXBaseReadableArea
    {
        protected hTELREVEXBoardCmdDrv _RefreshDrv;
        protected SAETPCPRev1Dispenser _ParentDispenser;

        /// <summary>
        /// The type test runs on the runtime type of the object being built, so only derived areas
        /// that implement IAutomaticRefreshSupported get a request list; every other area keeps
        /// null and never reports itself as due.
        /// </summary>
        public TELREVEXBaseRefreshableArea()
        {            
            try
            {
                if (this is IAutomaticRefreshSupported)
                {
                    AutomaticRefreshList = new TELREVEXAutomaticRefreshRequestList();
                }
                else
                {
                    AutomaticRefreshList = null;
                }
            }
            catch
            {                
                throw;
            }
        }
                
        public virtual hTELREVEXBoardCmdDrv RefreshDrv
        { 
            get 
            {
                return _RefreshDrv;
            } 
            set
            {
                // Assigning the same driver again raises no change notification.
                if (_RefreshDrv != value)
                {
                    _RefreshDrv = value;
                    OnPropertyChanged("RefreshDrv");
                }
                else
                {
                    //do nothing, no OnPropertyChanged
                }
            }
        }

        public virtual SAETPCPRev1Dispenser ParentDispenser
        { 
            get 
            {
                return _ParentDispenser;
            } 
            set
            {
                if (_ParentDispenser != value)
                {
                    _ParentDispenser = value;
                    
                    if (_ParentDispenser != null)
                    {
                        // A driver already assigned takes precedence over the dispenser's
                        // BoardCmdDrv. Because this writes the field directly, no RefreshDrv
                        // change notification is raised. Setting the parent to null leaves the
                        // current driver in place.
                        if (_RefreshDrv == null)
                        {
                            _RefreshDrv = _ParentDispenser.BoardCmdDrv;

                        }
                    }                    
                    
                    OnPropertyChanged("ParentDispenser");
                }
                else
                {
                    //do nothing, no OnPropertyChanged
                }
            }
        }
   
        public virtual async Task<bool> RefreshAsync()
        {
            try
            {
                // Yield hands control back to the caller before the blocking Refresh is queued on
                // the thread pool. Refresh catches its own exceptions, so this catch only sees
                // failures of the task machinery.
                await Task.Yield();
                return await Task.Run(() => { return Refresh(); });
            }
            catch (Exception ex)
            {                
                _Log.Error("Runtime error", ex);
                return false;
            }
        }

        public virtual bool Refresh()
        {
            bool retValue = false;
            try
            {
                // With no driver, or a driver that is not connected, nothing is read and false is
                // returned after a warning.
                if (_RefreshDrv != null && _RefreshDrv.IsConnected)
                {
                    _RefreshDrv.ReadArea(this);
                    // The result is taken from CmdExecuted after the driver has read this area,
                    // not from a return value of ReadArea.
                    retValue = CmdExecuted;

                    // One-shot requests are cleared only after a successful read, so a failed read
                    // leaves them due on the next check.
                    if(retValue && AutomaticRefreshList != null)
                    {
                        AutomaticRefreshList.ReportRefreshed();
                    }
                }
                else
                {
                    _Log.Warn("Cannot refresh without a connected driver");
                }
            }
            catch (Exception ex)
            {
                retValue = false;
                _Log.Error("Runtime error", ex);
            }
            return retValue;
        }

        #region AutomaticRefreshList
        public TELREVEXAutomaticRefreshRequestList AutomaticRefreshList { get; private set; }

        /// <summary>
        /// The result is null when nothing is due or the area has no request list, so callers must
        /// test for null before enumerating.
        /// </summary>
        public IEnumerable<TELREVEXBaseRefreshableArea> GetAutomaticRefreshNeeded()
        {
            try
            {
                IEnumerable<TELREVEXBaseRefreshableArea> retValue = null;

                if (AutomaticRefreshList != null)
                {
                    if (HasChilds)
                    {
                        // Every child must be a TELREVEXBaseRefreshableArea, otherwise the lambda
                        // dereferences null. The oldest child timestamp decides for the whole
                        // group.
                        DateTime oldestChildSync = Childs.Min<ISAETCmdResult, DateTime>(item => (item as TELREVEXBaseRefreshableArea).LastSync);
                        // Example: children last synced at 10:00:00 and 10:00:05, one request of
                        // 2000 ms, now 10:00:06: the oldest timestamp is 6000 ms old, which is at
                        // least 2000, so every child is returned.
                        if (AutomaticRefreshList.IsRefreshNeeded(oldestChildSync))
                        {
                            //Refresh of parent needed   => Refresh the childs aswell
                            retValue = new List<TELREVEXBaseRefreshableArea>();
                            foreach (ISAETCmdResult item in Childs)
                            {
                                (retValue as List<TELREVEXBaseRefreshableArea>).Add((TELREVEXBaseRefreshableArea)item);
                            }
                        }

                        // The group as a whole is not due, so each refreshable child is asked on
                        // its own, and the lists that are not null are merged. Children without a
                        // request list return null and add nothing.
                        if (retValue == null)
                        {
                            //To avoid unneccesary reading of long childs lists, we should check all childs, before that this Area is refreshed.
                            if (Childs.Count > 0)
                            {
                                foreach (ISAETCmdResult childResult in Childs)
                                {
                                    if (childResult is TELREVEXBaseRefreshableArea)
                                    {
                                        IEnumerable<TELREVEXBaseRefreshableArea> retValueChild = (childResult as TELREVEXBaseRefreshableArea).GetAutomaticRefreshNeeded();
                                        if (retValueChild != null)
                                        {
                                            if (retValue == null)
                                            {
                                                retValue = new List<TELREVEXBaseRefreshableArea>();
                                            }
                                            (retValue as List<TELREVEXBaseRefreshableArea>).AddRange(retValueChild);
                                        }
                                    }
                                }
                            }
                        }

                        // The one-shot flags of this area's requests are cleared after the check,
                        // whether or not anything was found due.
                        AutomaticRefreshList.ReportRefreshed();
                    }
                    else
                    {
                        // A leaf area compares its own last sync time against its own requests and
                        // returns just itself when due.
                        if (AutomaticRefreshList.IsRefreshNeeded(_LastSync))
                        {
                            List<TELREVEXBaseRefreshableArea> refreshables = new List<TELREVEXBaseRefreshableArea>();
                            refreshables.Add(this);
                            retValue = refreshables;
                        }
                    }
                }
                return retValue;
            }
            catch(Exception ex)
            {    
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        
        #endregion
    }

    /// <summary>
    /// Add, Remove and RemoveAll are declared with `new`, so they hide the List methods rather than
    /// override them. The lock applies only to calls made through a reference of this type; calls
    /// through a List reference or other List members are not locked.
    /// </summary>
    public class TELREVEXAutomaticRefreshRequestList : List<TELREVEXAutomaticRefreshRequest>
    {
        protected velveVex.ILog _Log;
        public TELREVEXAutomaticRefreshRequestList()
            :base()
        {
            _Log = velveVex.LogManager.GetLogger(this.GetType().Name);
        }

        protected object _LockAutomaticRefreshList = new object();
        public new void Add(TELREVEXAutomaticRefreshRequest item)
        {
            try
            {
                lock (_LockAutomaticRefreshList)
                {
                    base.Add(item);
                }
            }
            catch (Exception ex)
            {                
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public new void Remove(TELREVEXAutomaticRefreshRequest item)
        {
            try
            {
                lock (_LockAutomaticRefreshList)
                {
                    base.Remove(item);
                }
            }
            catch (Exception ex)
            {                
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public new void RemoveAll(Predicate<TELREVEXAutomaticRefreshRequest> match)
        {
            try
            {
                lock (_LockAutomaticRefreshList)
                {
                    base.RemoveAll(match);
                }
            }
            catch (Exception ex)
            {                
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// The result is true as soon as any request is due. An empty list is never due.
        /// </summary>
        public bool IsRefreshNeeded(DateTime pLastSynch)
        {
            try
            {
                // Locked like Add and Remove: the timer reads the list while a dispense adds or removes its request.
                lock (_LockAutomaticRefreshList)
                    return (this.FirstOrDefault(item => item.IsRefreshNeeded(pLastSynch)) != null);
            }
            catch (Exception ex)
            {                
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Only RefreshOnceAsap is reset; each request's interval stays in force.
        /// </summary>
        public void ReportRefreshed()
        {
            try
            {
                lock (_LockAutomaticRefreshList)
                {
                    foreach (TELREVEXAutomaticRefreshRequest item in this)
                    {
                        item.RefreshOnceAsap = false;
                    }
                }
            }
            catch (Exception ex)
            {                
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
    }

    /// <summary>
    /// A request is due either once on demand, through RefreshOnceAsap, or whenever at least
    /// IntervalMSec has passed since the last sync.
    /// </summary>
    public class TELREVEXAutomaticRefreshRequest
    {
        public int IntervalMSec { get; set; }

        public bool RefreshOnceAsap { get; set; }

        public bool IsRefreshNeeded(DateTime pLastSynch)
        {
            try
            {
                bool retValue;
                // Example: with IntervalMSec 500, a last sync 300 ms ago is not due and one 600 ms
                // ago is due. With RefreshOnceAsap set, the request is due regardless of time.
                if (RefreshOnceAsap == false)
                {
                    TimeSpan ts = (DateTime.Now - pLastSynch);
                    // Total milliseconds are compared as a double. With IntervalMSec 0 or less, the request
                    // is always due. A LastSync in the future gives a negative span, so the
                    // request is not due.
                    retValue = (ts.TotalMilliseconds >= IntervalMSec);
                }
                else
                {
                    retValue = true;
                }
                return retValue;
            }
            catch
            {                
                throw;
            }
        }
    }
}
