/*
 * Drives a set of boards, one communication driver per board held in a list, and runs area reads
 * and writes, EEPROM saves, bootloader enabling and resets either on one board or on all of them.
 * TELREVEXDrvList owns the drivers and offers per-index or sequential all-board operations, while
 * hTELREVEXBoardCmdDrv attaches channels to them and dispatches commands, using the argument
 * object itself as the result. A negative board index means broadcast: area commands fan out
 * through child results processed in parallel, and the other commands run over the drivers in
 * parallel. Channels are attached only in OpenConnection, and demo mode answers Ok without
 * touching any driver.
 */
using hCommunicationProtocol.TELREVEX;
using hCommunicationProtocol.Virtual;
using velveVex;
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace syriRo.Protocol
{
    /// <summary>
    /// A driver's position in the list is its board index, and every overload taking an index
    /// treats a negative value as all boards.
    /// </summary>
    public class TELREVEXDrvList : List<TelrevexSTMCommDrv>, IDisposable
    {
        #region Constructors

        /// <summary>
        /// The default list holds one driver without a channel; ReInitialize resizes it later.
        /// </summary>
        public TELREVEXDrvList() : this(1) { }

        public TELREVEXDrvList(int pCount)
        {
            try
            {
                ReInitialize(pCount);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        } 
        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// True only when the list is non-empty and every driver exists with an open channel; an
        /// empty list or any exception while checking reads as not connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                bool returnValue = false;
                try
                {
                    if (this.Count > 0)
                        returnValue = this.All((myItem) => ((myItem != null) && (myItem.CommChannel != null) && (myItem.CommChannel.IsOpen)));
                }
                catch
                {
                    return returnValue;
                }
                return returnValue;
            }
        } 
        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Drops the current drivers and creates pCount new ones, so earlier channel assignments
        /// are lost; a count of zero or less leaves the list empty. A list whose drivers are all
        /// open throws InvalidOperationException instead, while a partially open list counts as not
        /// connected and is rebuilt.
        /// </summary>
        public void ReInitialize(int pCount)
        {
            try
            {
                if (!IsConnected)
                {
                    Clear();
                    for (int i = 0; i < pCount; i++)
                        Add(new TelrevexSTMCommDrv());
                }
                else
                    throw new InvalidOperationException();
            }
            catch
            {
                throw;
            }
        }

        public void CloseConnection()
        {
            try
            {
                CloseConnection(-1);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// A negative index closes drivers in index order; an exception from one driver propagates
        /// and the later drivers are not closed. A non-negative index outside the list throws.
        /// </summary>
        public void CloseConnection(int pIndex)
        {
            try
            {
                if (pIndex < 0)
                {
                    for (int i = 0; i < this.Count; i++)
                        CloseConnection(i);
                }
                else
                    this[pIndex].CloseConnection();
            }
            catch
            {
                throw;
            }
        }

        public bool OpenConnection()
        {
            return OpenConnection(-1);
        }

        public bool OpenConnection(int pIndex)
        {
            bool returnValue = false;
            try
            {
                if (pIndex < 0)
                {
                    returnValue = true;
                    // The open call sits in the loop's iterator, so the condition is rechecked
                    // after each board: with three boards where board 1 fails, boards 0 and 1 are
                    // tried and board 2 is never opened. An empty list returns true.
                    for (int i = 0; ((i < Count) & returnValue); returnValue = this[i].OpenConnection(), i++) ;
                }
                else
                    returnValue = this[pIndex].OpenConnection();
            }
            catch
            {
                // Any exception while opening, including an index outside the list, is reported as
                // false instead of being thrown.
                returnValue = false;
            }

            return returnValue;
        }



        #region EEPROM


        /// <summary>
        /// With a negative index every board is read in turn, and the returned result is the entry
        /// at NotOkIndex when that index is zero or more; otherwise the freshly constructed result
        /// is returned, not any board's reading.
        /// </summary>
        public TelrevexSTMReadAreaResult ReadArea(int pIndex, TelrevexSTMReadAreaArgs pReadArea)
        {
            try
            {
                TelrevexSTMReadAreaResult returnValue = new TelrevexSTMReadAreaResult();
                if (pIndex >= 0)
                    returnValue = this[pIndex].ReadArea(pReadArea);
                else
                {
                    var myResults = ReadArea(pReadArea);
                    int i = myResults.NotOkIndex;
                    if (i >= 0)
                        returnValue = myResults[i];
                }
                return returnValue;
            }
            catch
            {
                throw;
            }
        }

        public TelrevexSTMReadAreaResultList ReadArea(TelrevexSTMReadAreaArgs pReadArea)
        {
            try
            {
                TelrevexSTMReadAreaResultList returnValue = new TelrevexSTMReadAreaResultList();
                for (int i = 0; i < this.Count; i++)
                    returnValue.Add(this[i].ReadArea(pReadArea));
                return returnValue;
            }
            catch
            {
                throw;
            }
        }

        public E_TelrevexSTMErrorCodes WriteArea(int pIndex, TelrevexSTMWriteAreaArgs pWriteArea)
        {
            try
            {
                E_TelrevexSTMErrorCodes returnValue = E_TelrevexSTMErrorCodes.GenericError;
                if (pIndex >= 0)
                    returnValue = this[pIndex].WriteArea(pWriteArea);
                else
                {
                    // FirstOrDefault yields the first non-Ok code in board order; when all boards
                    // return Ok, or the list is empty, it yields the enum's zero value.
                    returnValue = WriteArea(pWriteArea).FirstOrDefault((item) => item != E_TelrevexSTMErrorCodes.Ok);
                }
                return returnValue;
            }
            catch
            {
                throw;
            }
        }

        public List<E_TelrevexSTMErrorCodes> WriteArea(TelrevexSTMWriteAreaArgs pWriteArea)
        {
            try
            {
                List<E_TelrevexSTMErrorCodes> returnValue = new List<E_TelrevexSTMErrorCodes>();
                for (int i = 0; i < this.Count; i++)
                    returnValue.Add(this[i].WriteArea(pWriteArea));
                return returnValue;
            }
            catch
            {
                throw;
            }
        }


        
        /// <summary>
        /// Saves the section on every board in index order and returns one code per board in the
        /// same order; an exception stops the loop and propagates.
        /// </summary>
        public List<E_TelrevexSTMErrorCodes> SaveOnEEProm(E_TelrevexSTMEEPromSections pSection)
        {
            try
            {
                List<E_TelrevexSTMErrorCodes> returnValue = new List<E_TelrevexSTMErrorCodes>();
                for (int i = 0; i < this.Count; i++)
                    returnValue.Add(this[i].SaveDataOnEEProm(pSection));
                return returnValue;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Saves all sections; a negative index reaches every board through the overload below.
        /// </summary>
        public E_TelrevexSTMErrorCodes SaveOnEEProm(int pBoardIndex)
        {
            try
            {
                return SaveOnEEProm(pBoardIndex, E_TelrevexSTMEEPromSections.All);
            }
            catch
            {
                throw;
            }
        }

        public E_TelrevexSTMErrorCodes SaveOnEEProm(int pBoardIndex, E_TelrevexSTMEEPromSections pSection)
        {
            try
            {
                E_TelrevexSTMErrorCodes returnValue = E_TelrevexSTMErrorCodes.GenericError;
                if (pBoardIndex >= 0)
                    returnValue = this[pBoardIndex].SaveDataOnEEProm(pSection);
                else
                {
                    // Keeps the first non-Ok code in board order, e.g. codes Ok, X, Y give X; if
                    // none fails, including when there are no boards, the result is Ok.
                    List<E_TelrevexSTMErrorCodes> myResults = SaveOnEEProm(pSection);
                    bool breakIt = false;
                    for (int i = 0; (i < myResults.Count) && (!breakIt); i++)
                        if (myResults[i] != E_TelrevexSTMErrorCodes.Ok)
                        {
                            returnValue = myResults[i];
                            breakIt = true;
                        }

                    if (!breakIt)
                        returnValue = E_TelrevexSTMErrorCodes.Ok;
                }
                return returnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion EEPROM
        #endregion Public Methods

        #region IDisposable Members

        /// <summary>
        /// Closing runs before clearing and errors are swallowed, so if any close throws, the list
        /// keeps its drivers and the later boards are not closed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                CloseConnection();
                base.Clear();
            }
            catch
            {
            }
        }

        #endregion

    }

    /// <summary>
    /// Keeps the demo and connected flags, attaches channels to the driver list on connect, and
    /// turns each command into driver calls, recording the code and sync time on the argument
    /// object.
    /// </summary>
    public class hTELREVEXBoardCmdDrv
    {
        #region Constructors

        public hTELREVEXBoardCmdDrv()
        {

            // The logger is named after the runtime type, so a subclass logs under its own name.
            _Log = LogManager.GetLogger(GetType().Name);

            // InitializeClass is virtual and called from this constructor, so an override runs
            // before a subclass's own constructor body.
            InitializeClass();
        } 
        #endregion Constructors

        #region Private Fields

        private velveVex.ILog _Log;
        /// <summary>
        /// The field initializer builds a one-driver list; OpenConnection resizes it to the channel
        /// count.
        /// </summary>
        private TELREVEXDrvList _SPDrv = new TELREVEXDrvList();

        private bool _DemoMode = false;
        private bool _IsConnected = false;
        #endregion Private Fields


        #region Public Properties

        
        
        
        /// <summary>
        /// Commands index into whichever list is set here and broadcasts size their children from
        /// its Count; replacing it does not close the previous list.
        /// </summary>
        public virtual TELREVEXDrvList SPDrv
        {
            get {
                return _SPDrv;
            }
            set {
                _SPDrv = value;
            }
        }
        
        
        public virtual bool DemoMode
        {
            get {
                return _DemoMode;
            }
            set {
                _DemoMode = value;
            }
        }
        
        /// <summary>
        /// The flag is set only by OpenConnection, CloseConnection and this setter; it is never
        /// read back from the drivers.
        /// </summary>
        public virtual bool IsConnected
        {
            get {
                return _IsConnected;
            }
            set {
                _IsConnected = value;
            }
        }
        #endregion Public Properties
        #region Public Methods





        public bool OpenConnection(IEnumerable<ICommunicationChannel> pChannels)
        {
            return OpenConnection(pChannels, false);
        }

        public bool OpenConnection(IEnumerable<ICommunicationChannel> pChannels, bool pDemoMode)
        {
            try
            {
                bool connected = false;
                _DemoMode = pDemoMode;

                // Copying the channels enumerates pChannels once and gives the count used to
                // resize the list; channel i is then attached to driver i.
                var myChannels = new List<ICommunicationChannel>(pChannels);

                // Demo mode is already stored, so it changes even when this throws because every
                // current driver is still open; that exception is rethrown.
                _SPDrv.ReInitialize(myChannels.Count);
                // In demo mode the new drivers get no channels and are never opened, yet the
                // result is connected and commands answer Ok from their demo branches.
                if (!_DemoMode)
                {
                    for (int i = 0; i < myChannels.Count; i++)
                    {
                        _SPDrv[i].CommChannel = myChannels[i];
                    }
                    connected = _SPDrv.OpenConnection();
                }
                else
                    connected = true;
                // After a failed open all drivers are closed again, including those opened before
                // the failing one; errors from closing are ignored so false is still returned.
                if (!connected)
                {
                    try
                    {
                        _SPDrv.CloseConnection();
                    }
                    catch
                    {

                    }
                }

                _IsConnected = connected;
                return connected;
            }
            catch
            {
                throw;
            }

        }

        public void CloseConnection()
        {
            try
            {
                if (_SPDrv != null)
                {
                    _SPDrv.CloseConnection(-1); //-1 = ALL
                }
                // The flag is cleared only when closing did not throw; an exception leaves it
                // unchanged.
                _IsConnected = false;
            }
            catch
            {
                throw;
            }
        }
        #endregion Public Methods

        #region Protected Methods

        protected virtual void InitializeClass()
        {
        }
        #endregion Protected Methods

        
        #region Commands

        #region WriteArea Cmd
        public ISAETCmdResult WriteArea(ISAETWriteableArea pArgs)
        {
            ISAETCmdResult returnValue = null;
            try
            {
                // The argument object doubles as the result: the code and sync time are written
                // onto it and it is returned to the caller.
                returnValue = pArgs;
                if (pArgs.IsBroadcast)
                {
                    // One child per driver is prepared with indexes 0..Count-1, and each child is
                    // written by a recursive call in parallel; codes and sync times land on the
                    // children, not on this object's own fields.
                    returnValue.PrepareChilds(_SPDrv.Count);
                    Parallel.ForEach(returnValue.Childs, (myItem) => WriteArea((ISAETWriteableArea)myItem));
                }
                else
                {
                    // Demo mode marks success and stamps the time without any driver call.
                    if (_DemoMode)
                    {
                        returnValue.CmdExecuted = true;
                        returnValue.ErrorCode = E_TelrevexSTMErrorCodes.Ok;
                        returnValue.LastSync = DateTime.Now;
                    }
                    else
                    {
                        // An index outside the driver list throws here and ends in the
                        // RuntimeError branch. LastSync is stamped only on success, so a failed
                        // write keeps the previous sync time.
                        returnValue.ErrorCode = _SPDrv[pArgs.BoardIndex].WriteArea(pArgs.ToTELREVEXWriteAreaArgs());
                        if (returnValue.CmdExecuted)
                            returnValue.LastSync = DateTime.Now;
                        else
                            _Log.WarnFormat("WriteArea failed: Type={0}, BoardIndex={1}, ErrorCode={2}", pArgs.GetType().Name, pArgs.BoardIndex, returnValue.ErrorCode);
                    }
                }
            }
            catch (Exception ex)
            {
                // The result is null only when pArgs itself is null, since it is assigned first;
                // pArgs.IsBroadcast then throws and a fresh result carries RuntimeError.
                if (returnValue == null)
                    returnValue = new TELREVEXCmdResult();
                returnValue.ErrorCode = E_TelrevexSTMErrorCodes.RuntimeError;
                _Log.Error("Runtime error", ex);
            }

            return returnValue;
        }
        #endregion

        #region WriteCustomArea Cmd
        /// <summary>
        /// Same flow as WriteArea, except that pCmd is passed to the driver and to every recursive
        /// broadcast call.
        /// </summary>
        public ISAETCmdResult WriteCustomArea(ISAETWriteableArea pArgs, E_TelrevexSTMCmds pCmd)
        {
            ISAETCmdResult returnValue = null;
            try
            {
                returnValue = pArgs;
                if (pArgs.IsBroadcast)
                {
                    returnValue.PrepareChilds(_SPDrv.Count);
                    Parallel.ForEach(returnValue.Childs, (myItem) => WriteCustomArea((ISAETWriteableArea)myItem, pCmd));
                }
                else
                {
                    if (_DemoMode)
                    {
                        returnValue.CmdExecuted = true;
                        returnValue.ErrorCode = E_TelrevexSTMErrorCodes.Ok;
                        returnValue.LastSync = DateTime.Now;
                    }
                    else
                    {
                        returnValue.ErrorCode = _SPDrv[pArgs.BoardIndex].WriteArea(pArgs.ToTELREVEXWriteAreaArgs(), pCmd);
                        if (returnValue.CmdExecuted)
                            returnValue.LastSync = DateTime.Now;
                        else
                            _Log.WarnFormat("WriteArea failed: Type={0}, BoardIndex={1}, ErrorCode={2}", pArgs.GetType().Name, pArgs.BoardIndex, returnValue.ErrorCode);
                    }
                }
            }
            catch (Exception ex)
            {
                if (returnValue == null)
                    returnValue = new TELREVEXCmdResult();
                returnValue.ErrorCode = E_TelrevexSTMErrorCodes.RuntimeError;
                _Log.Error("Runtime error", ex);
            }

            return returnValue;
        }
        #endregion WriteCustomArea Cmd

        
        #region ReadArea Cmd
        public ISAETCmdResult ReadArea(ISAETReadableArea pArgs)
        {
            ISAETCmdResult returnValue = null;
            try
            {
                returnValue = pArgs;
                if (pArgs.IsBroadcast)
                {
                    returnValue.PrepareChilds(_SPDrv.Count);
                    Parallel.ForEach(returnValue.Childs, (myItem) => ReadArea((ISAETReadableArea)myItem));
                }
                else
                {
                    // An area not available on this board is answered as Ok without a read, just
                    // like demo mode, so a broadcast over mixed boards can still succeed;
                    // ReadCustomArea has no such check.
                    if (_DemoMode || !pArgs.IsAvailableOnThisBoard)
                    {
                        returnValue.CmdExecuted = true;
                        returnValue.ErrorCode = E_TelrevexSTMErrorCodes.Ok;
                        returnValue.LastSync = DateTime.Now;
                    }
                    else
                    {
                        // Reads SAETNOfBytes bytes starting at TELREVEXAddress; the data is copied
                        // into pArgs only when the code is Ok, and LastSync is stamped after that
                        // copy.
                        TelrevexSTMReadAreaResult myResult = _SPDrv[pArgs.BoardIndex].ReadArea(new TelrevexSTMReadAreaArgs(pArgs.TELREVEXAddress, pArgs.SAETNOfBytes));
                        returnValue.ErrorCode = myResult.ErrorCode;
                        if (returnValue.CmdExecuted)
                        {
                            pArgs.FromTELREVEXReadAreaResult(myResult);
                            returnValue.LastSync = DateTime.Now;
                        }
                        else
                            if (returnValue.ErrorCode == E_TelrevexSTMErrorCodes.SectionOutdated)
                            _Log.DebugFormat("ReadArea failed: Type={0}, BoardIndex={1}, ErrorCode={2}", pArgs.GetType().Name, pArgs.BoardIndex, returnValue.ErrorCode);
                        else
                            _Log.WarnFormat("ReadArea failed: Type={0}, BoardIndex={1}, ErrorCode={2}", pArgs.GetType().Name, pArgs.BoardIndex, returnValue.ErrorCode);
                    }
                }
            }
            catch (Exception ex)
            {
                if (returnValue == null)
                    returnValue = new TELREVEXCmdResult();
                returnValue.ErrorCode = E_TelrevexSTMErrorCodes.RuntimeError;
                _Log.Error("Runtime error", ex);
            }

            return returnValue;
        }
        #endregion

        #region ReadCustomArea Cmd
        /// <summary>
        /// Same flow as ReadArea with pCmd passed to the driver, but without the availability
        /// check, so every single-board call outside demo mode reaches the driver.
        /// </summary>
        public ISAETCmdResult ReadCustomArea(ISAETReadableArea pArgs, E_TelrevexSTMCmds pCmd)
        {
            ISAETCmdResult returnValue = null;
            try
            {
                returnValue = pArgs;
                if (pArgs.IsBroadcast)
                {
                    returnValue.PrepareChilds(_SPDrv.Count);
                    Parallel.ForEach(returnValue.Childs, (myItem) => ReadCustomArea((ISAETReadableArea)myItem, pCmd));
                }
                else
                {
                    if (_DemoMode)
                    {
                        returnValue.CmdExecuted = true;
                        returnValue.ErrorCode = E_TelrevexSTMErrorCodes.Ok;
                        returnValue.LastSync = DateTime.Now;
                    }
                    else
                    {
                        TelrevexSTMReadAreaResult myResult = _SPDrv[pArgs.BoardIndex].ReadArea(new TelrevexSTMReadAreaArgs(pArgs.TELREVEXAddress, pArgs.SAETNOfBytes), pCmd);
                        returnValue.ErrorCode = myResult.ErrorCode;
                        if (returnValue.CmdExecuted)
                        {
                            pArgs.FromTELREVEXReadAreaResult(myResult);
                            returnValue.LastSync = DateTime.Now;
                        }
                        else
                            if (returnValue.ErrorCode == E_TelrevexSTMErrorCodes.SectionOutdated)
                            _Log.DebugFormat("ReadArea failed: Type={0}, BoardIndex={1}, ErrorCode={2}", pArgs.GetType().Name, pArgs.BoardIndex, returnValue.ErrorCode);
                        else
                            _Log.WarnFormat("ReadArea failed: Type={0}, BoardIndex={1}, ErrorCode={2}", pArgs.GetType().Name, pArgs.BoardIndex, returnValue.ErrorCode);
                    }
                }
            }
            catch (Exception ex)
            {
                if (returnValue == null)
                    returnValue = new TELREVEXCmdResult();
                returnValue.ErrorCode = E_TelrevexSTMErrorCodes.RuntimeError;
                _Log.Error("Runtime error", ex);
            }

            return returnValue;
        }
        #endregion

        #region EEProm
        /// <summary>
        /// Saves the section on all boards.
        /// </summary>
        public E_TelrevexSTMErrorCodes SaveDataOnEEProm(E_TelrevexSTMEEPromSections pSection)
        {
            return SaveDataOnEEProm(-1, pSection);
        }

        public E_TelrevexSTMErrorCodes SaveDataOnEEProm(int pBoardIndex, E_TelrevexSTMEEPromSections pSection)
        {
            E_TelrevexSTMErrorCodes myReturn = E_TelrevexSTMErrorCodes.GenericError;
            try
            {
                if (pBoardIndex < 0)
                {
                    var myResults = new List<E_TelrevexSTMErrorCodes>();
                    // Each board is saved by a recursive call in parallel, so result order does
                    // not follow board order; results are added under a lock because all parallel
                    // bodies share one list.
                    Parallel.ForEach(_SPDrv, (myItem) =>
                    {
                        // The board index is recovered with IndexOf, a linear search of the driver
                        // list for each board.
                        E_TelrevexSTMErrorCodes myItemResult = SaveDataOnEEProm(_SPDrv.IndexOf(myItem), pSection);
                        lock (myResults)
                            myResults.Add(myItemResult);
                    });
                    // The total is the numerically lowest code, starting from GenericError: with
                    // no boards it stays GenericError, and any board code above GenericError is
                    // reported as GenericError. This differs from the first-failure rule of
                    // EnableBootloader.
                    E_TelrevexSTMErrorCodes myTotalResult = E_TelrevexSTMErrorCodes.GenericError;
                    for (int i = 0; i < myResults.Count; i++)
                        if (myResults[i] < myTotalResult)
                            myTotalResult = myResults[i];
                    myReturn = myTotalResult;
                }
                else
                {
                    if (_DemoMode)
                    {
                        myReturn = E_TelrevexSTMErrorCodes.Ok;
                    }
                    else
                    {
                        myReturn = _SPDrv[pBoardIndex].SaveDataOnEEProm(pSection);
                        if (myReturn != E_TelrevexSTMErrorCodes.Ok)
                            _Log.WarnFormat("SaveOnEEProm failed: Section={0}, BoardIndex={1}, ErrorCode={2}", pSection, pBoardIndex, myReturn);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception, such as an index outside the driver list, becomes RuntimeError.
                myReturn = E_TelrevexSTMErrorCodes.RuntimeError;
                _Log.Error("Runtime error", ex);
            }

            return myReturn;
        } 
        #endregion


        
        /// <summary>
        /// Enables the bootloader on all boards.
        /// </summary>
        public E_TelrevexSTMErrorCodes EnableBootloader()
        {
            return EnableBootloader(-1);
        }

        /// <summary>
        /// Broadcast runs in parallel; the returned code is the first failure reported by a board,
        /// or Ok when every board succeeds. With no boards it stays GenericError.
        /// </summary>
        public E_TelrevexSTMErrorCodes EnableBootloader(int pBoardIndex)
        {
            E_TelrevexSTMErrorCodes myReturn = E_TelrevexSTMErrorCodes.GenericError;
            try
            {
                if (pBoardIndex < 0)
                {
                    object myLock = new object();
                    bool myFailed = false;
                    Parallel.ForEach(_SPDrv, (myItem) =>
                    {
                        E_TelrevexSTMErrorCodes myItemResult = EnableBootloader(_SPDrv.IndexOf(myItem));
                        // The failure kept is the first stored in completion order under the lock,
                        // not in board order; each Ok result overwrites the previous one until a
                        // non-Ok code is stored, after which later results are ignored.
                        lock (myLock)
                            if (!myFailed)
                            {
                                myReturn = myItemResult;
                                myFailed = (myItemResult != E_TelrevexSTMErrorCodes.Ok);
                            }
                    });
                }
                else
                {
                    if (_DemoMode)
                    {
                        myReturn = E_TelrevexSTMErrorCodes.Ok;
                    }
                    else
                    {
                        // Success is logged at info level and failure as a warning, so every call
                        // outside demo mode leaves a log line.
                        myReturn = _SPDrv[pBoardIndex].EnableBootloader();
                        if (myReturn == E_TelrevexSTMErrorCodes.Ok)
                            _Log.InfoFormat("EnableBootloader: BoardIndex={0}, ErrorCode={1}", pBoardIndex, myReturn);
                        else
                            _Log.WarnFormat("EnableBootloader: BoardIndex={0}, ErrorCode={1}", pBoardIndex, myReturn);
                    }
                }
            }
            catch (Exception ex)
            {
                myReturn = E_TelrevexSTMErrorCodes.RuntimeError;
                _Log.Error("Runtime error", ex);
            }

            return myReturn;
        }

        /// <summary>
        /// Resets all boards.
        /// </summary>
        public E_TelrevexSTMErrorCodes ResetBoard()
        {
            return ResetBoard(-1);
        }

        /// <summary>
        /// Broadcast has the same result rule as EnableBootloader.
        /// </summary>
        public E_TelrevexSTMErrorCodes ResetBoard(int pBoardIndex)
        {
            E_TelrevexSTMErrorCodes myReturn = E_TelrevexSTMErrorCodes.GenericError;
            try
            {
                if (pBoardIndex < 0)
                {
                    object myLock = new object();
                    bool myFailed = false;
                    Parallel.ForEach(_SPDrv, (myItem) =>
                    {
                        // The other boards are still reset after a failure, because the parallel
                        // loop is never stopped.
                        E_TelrevexSTMErrorCodes myItemResult = ResetBoard(_SPDrv.IndexOf(myItem));
                        lock (myLock)
                            if (!myFailed)
                            {
                                myReturn = myItemResult;
                                myFailed = (myItemResult != E_TelrevexSTMErrorCodes.Ok);
                            }
                    });
                }
                else
                {
                    if (_DemoMode)
                        myReturn = E_TelrevexSTMErrorCodes.Ok;
                    else
                    {
                        // As with the bootloader, success logs at info level and failure as a
                        // warning.
                        myReturn = _SPDrv[pBoardIndex].ResetBoard();
                        if (myReturn == E_TelrevexSTMErrorCodes.Ok)
                            _Log.InfoFormat("ResetBoard: BoardIndex={0}, ErrorCode={1}", pBoardIndex, myReturn);
                        else
                            _Log.WarnFormat("ResetBoard: BoardIndex={0}, ErrorCode={1}", pBoardIndex, myReturn);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception, such as an index outside the driver list, becomes RuntimeError.
                myReturn = E_TelrevexSTMErrorCodes.RuntimeError;
                _Log.Error("Runtime error", ex);
            }

            return myReturn;
        }
        #endregion

        
    }
}
