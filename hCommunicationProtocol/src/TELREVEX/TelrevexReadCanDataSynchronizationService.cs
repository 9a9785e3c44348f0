/*
 * Serializes CAN read requests through the STM driver using a background state machine. Callers
 * add elements to a shared queue under a write lock, and the first AddToQueue starts ManageQueue.
 * ManageQueue cycles through four states. ReInitializing starts a new batch. ManagingRequests
 * sends up to four requests for distinct device addresses. ReadingFlags polls the board's ready
 * flags. ReadingData fetches the replies. Each element's outcome goes into its Status, and its
 * WaitingARE is set so the caller can resume. WaitMinInterPacketTime spaces every driver call, and
 * Dispose cancels the loop and releases all queued waiters.
 */
using velveVex;
 using System;
 using System.Collections.Generic;
 using System.Linq;
 using System.Threading;
 using System.Threading.Tasks;
 using E_TelrevexSTMPacketErrorCodes = hCommunicationProtocol.TELREVEX.E_TelrevexSTMErrorCodes;
 
 namespace hCommunicationProtocol.TELREVEX
 {
    public class TelrevexReadCanDataSynchronizationService : IDisposable
    {
        #region Variables
        /// <summary>
        /// The driver performs the CAN writes and reads and also supplies the timeouts and the
        /// minimum spacing between operations.
        /// </summary>
        TelrevexSTMCommDrv _Drv;
        ILog _Log;
        /// <summary>
        /// Guards Queue: AddToQueue, RemoveFromQueue and Dispose take the write lock, and the loop
        /// takes the read lock while it picks and sends a request.
        /// </summary>
        ReaderWriterLockSlim _Locker = new ReaderWriterLockSlim();

        /// <summary>
        /// The loop's current state; it is Undefined until the loop first runs and is set back to
        /// Undefined by Dispose.
        /// </summary>
        E_ReadCanServiceStatus _Status;

        Task _ManagingQueueTask;
        CancellationTokenSource _ManagingQueueCancellationToken;
        /// <summary>
        /// Time of the last driver operation, which WaitMinInterPacketTime measures from.
        /// </summary>
        DateTime _LastCanOperationExecutionDateTime = DateTime.Now;

        int _SentMsgCount = 0;
        int _ReceivedMsgCount = 0;
        int _MatchedMsgCount = 0;
        #endregion Variables

        #region Constructor
        public TelrevexReadCanDataSynchronizationService(TelrevexSTMCommDrv pDrv)
        {
            _Drv = pDrv;
            _Log = LogManager.GetLogger(this.GetType().Name);
        }
        #endregion Constructor

        #region Public
        public E_ReadCanServiceStatus Status { get { return this._Status; } }

        /// <summary>
        /// Null until the first AddToQueue. The loop only changes element statuses and never
        /// removes entries, so removal happens only through RemoveFromQueue.
        /// </summary>
        public List<TelrevexReadCanRequestQueueElement> Queue { get; private set; }

        public void AddToQueue(TelrevexReadCanRequestQueueElement pItem)
        {
            try
            {
                _Locker.EnterWriteLock();
                try
                {
                    // Queue is null only on the first call, so the managing task is started at
                    // most once from here.
                    if (this.Queue == null)
                    {
                        this.Queue = new List<TelrevexReadCanRequestQueueElement>();
                        if (this._Status == E_ReadCanServiceStatus.Undefined && this._ManagingQueueTask == null)//La cola no esta gestionandose(No hay nada enviandose por el Canbus)
                        {
                            // ManageQueue is async void, so this task finishes at the loop's first
                            // await; after that the loop runs on continuations, and this field
                            // only records that the loop was started.
                            this._ManagingQueueTask = new Task(() => { this.ManageQueue(); });
                            this._ManagingQueueTask.Start();
                        }
                    }
                    this.Queue.Add(pItem);
                    // The AddedToQueue status is what makes the element eligible for selection in
                    // the ManagingRequests state.
                    pItem.Status = E_ReadCanQueueElementStatus.AddedToQueue;
                }
                finally
                {
                    _Locker.ExitWriteLock();
                }
            }
            catch (Exception ex) { _Log.Error("Runtime error", ex); throw; }
        }

        /// <summary>
        /// Removing an element that is already in the current batch does not take it out of that
        /// batch; the loop still finishes it and signals it.
        /// </summary>
        public void RemoveFromQueue(TelrevexReadCanRequestQueueElement pItem)
        {
            try
            {
                _Locker.EnterWriteLock();
                try
                {
                    if (this.Queue != null)
                        this.Queue.Remove(pItem);
                }
                finally
                {
                    _Locker.ExitWriteLock();
                }
            }
            catch (Exception ex) { _Log.Error("Runtime error", ex); throw; }
        }

        async private void ManageQueue()
        {
            try
            {
                _ManagingQueueCancellationToken = new CancellationTokenSource();
                this._Status = E_ReadCanServiceStatus.ReInitializing;
                // The current batch: at most four elements, each with a different DeviceAddress.
                List<TelrevexReadCanRequestQueueElement> myInvolvedItems = null;
                while (!_ManagingQueueCancellationToken.IsCancellationRequested)
                {
                    try
                    {
                    switch (this._Status)
                    {
                        case E_ReadCanServiceStatus.ReInitializing:
                            myInvolvedItems = new List<TelrevexReadCanRequestQueueElement>();
                            this._Status = E_ReadCanServiceStatus.ManagingRequests;
                            // Stamping the time here makes the first send of each batch wait the
                            // full minimum interval.
                            _LastCanOperationExecutionDateTime = DateTime.Now;
                            break;
                        case E_ReadCanServiceStatus.ManagingRequests:
                            await WaitMinInterPacketTime();
                            if (!_ManagingQueueCancellationToken.IsCancellationRequested)
                            {
                                // Queue is non-null here, because the task is started only after
                                // AddToQueue has created it.
                                this._Locker.EnterReadLock();
                                try
                                {
                                    // Picks the first waiting element whose device has no request
                                    // in the batch, so each device has at most one outstanding
                                    // request. With queued A, A, B, the first A and then B are
                                    // sent, and the second A waits for the next batch.
                                    TelrevexReadCanRequestQueueElement item = this.Queue.Where(_ => _.Status == E_ReadCanQueueElementStatus.AddedToQueue && myInvolvedItems.Count(myInvolved => myInvolved.DeviceAddress.Equals(_.DeviceAddress)) == 0).FirstOrDefault();
                                    if (item != null)
                                    {
                                        this._LastCanOperationExecutionDateTime = DateTime.Now;
                                        {
                                            // If the write fails, the element stays AddedToQueue
                                            // and is tried again on a later pass.
                                            if (this._Drv.WriteCanPacket(item.CanPacketArgs) == E_TelrevexSTMPacketErrorCodes.Successful)
                                            {
                                                item.Status = E_ReadCanQueueElementStatus.WaitingForReply;
                                                myInvolvedItems.Add(item);
                                                if (myInvolvedItems.Count() >= 4)
                                                {
                                                    this._Status = E_ReadCanServiceStatus.ReadingFlags;
                                                }
                                            }
                                        }
                                    }
                                    else if (myInvolvedItems.Count() > 0)
                                    {
                                        this._Status = E_ReadCanServiceStatus.ReadingFlags;
                                    }
                                }
                                finally
                                {
                                    this._Locker.ExitReadLock();
                                }
                            }
                            break;
                        case E_ReadCanServiceStatus.ReadingFlags:
                            await WaitMinInterPacketTime();
                            if (!_ManagingQueueCancellationToken.IsCancellationRequested)
                            {
                                this._LastCanOperationExecutionDateTime = DateTime.Now;
                                // If the flag read fails, statuses stay unchanged and the timeout
                                // checks below still run.
                                var flagsRes = this._Drv.ReadCanMessageReadyFlags();
                                if (flagsRes.ErrorCode == E_TelrevexSTMPacketErrorCodes.Successful)
                                {
                                    foreach (var item in myInvolvedItems.Where(item => item.Status == E_ReadCanQueueElementStatus.WaitingForReply).ToList())
                                    {
                                        if (flagsRes.IsMessageReadyForDevice(item.DeviceAddress))
                                        {
                                            item.Status = E_ReadCanQueueElementStatus.ReplyReadyOnBoard;
                                        }
                                    }
                                }
                                // The all-ready check comes first, so a fully ready batch goes on
                                // to read data even if its timeouts have passed.
                                if (myInvolvedItems.All(item => item.Status == E_ReadCanQueueElementStatus.ReplyReadyOnBoard))
                                {
                                    this._Status = E_ReadCanServiceStatus.ReadingData;
                                }
                                else if (myInvolvedItems.All(item => item.IsWaitingFromMoreThan(this._Drv.CanbusReceiveReplyTimeOutMSec)))
                                {
                                    foreach (var item in myInvolvedItems)
                                    {
                                        item.Status = E_ReadCanQueueElementStatus.FailedForTimedOut;
                                        item.WaitingARE.Set();
                                    }
                                    this._Status = E_ReadCanServiceStatus.ReInitializing;
                                }
                                else if (myInvolvedItems.FirstOrDefault(item => item.Status == E_ReadCanQueueElementStatus.ReplyReadyOnBoard && item.IsWaitingFromMoreThan(this._Drv.CanbusReceiveReplyExpiringTimeOutMSec)) != null)
                                {                                    
                                    foreach (var item in myInvolvedItems.Where(item => item.Status != E_ReadCanQueueElementStatus.ReplyReadyOnBoard).ToList())
                                    {
                                        item.Status = E_ReadCanQueueElementStatus.FailedForTimedOut;
                                        item.WaitingARE.Set();
                                        myInvolvedItems.Remove(item);
                                    }
                                    this._Status = E_ReadCanServiceStatus.ReadingData;
                                }
                            }
                            break;
                        case E_ReadCanServiceStatus.ReadingData:
                            await WaitMinInterPacketTime();
                            if (!_ManagingQueueCancellationToken.IsCancellationRequested)
                            {
                                this._LastCanOperationExecutionDateTime = DateTime.Now;
                                // Requests data for every address still in the batch at once.
                                var dataRes = this._Drv.ReadCanMessageData(myInvolvedItems.Select(item => item.DeviceAddress).ToArray());
                                if (dataRes.Successful)
                                {
                                    // Each result is matched to a batch element by DeviceAddress;
                                    // results with no matching element are ignored.
                                    foreach (var myResult in dataRes.MessageData)
                                    {
                                        var myInvolved = myInvolvedItems.FirstOrDefault(item => item.DeviceAddress.Equals(myResult.DeviceAddress));                                        
                                        if (myInvolved!=null)
                                        {
                                            myInvolved.CanPacketResult = myResult;
                                            myInvolved.Status = E_ReadCanQueueElementStatus.ProperlyManaged;
                                            myInvolved.WaitingARE.Set();
                                        }
                                    }
                                    // Batch elements that got no result are failed, and a warning
                                    // is logged for each.
                                    var remainingOnes = myInvolvedItems.Where(item => item.Status != E_ReadCanQueueElementStatus.ProperlyManaged);
                                    if (remainingOnes != null && remainingOnes.Count() > 0)
                                    {
                                        foreach (var myInvolved in remainingOnes.ToList())
                                        {
                                            myInvolved.Status = E_ReadCanQueueElementStatus.FailedForTimedOut;
                                            myInvolved.WaitingARE.Set();
                                            _Log.WarnFormat("Wrong ReadCanData result, DeviceAddress {0} does not match with any results", myInvolved.DeviceAddress);
                                        }
                                    }
                                    this._Status = E_ReadCanServiceStatus.ReInitializing;
                                }
                                else if(myInvolvedItems.All(item=>item.IsWaitingFromMoreThan(this._Drv.CanbusReceiveReplyTimeOutMSec)))
                                {
                                    foreach (var item in myInvolvedItems)
                                    {
                                        item.Status = E_ReadCanQueueElementStatus.FailedForTimedOut;
                                        item.WaitingARE.Set();
                                    }
                                    this._Status = E_ReadCanServiceStatus.ReInitializing;
                                }
                            }
                            break;
                    }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in a step fails the batch elements not yet managed, so
                        // their callers are released, and then starts a new batch.
                        _Log.Error("Runtime error", ex);
                        if (myInvolvedItems != null)
                            foreach (var item in myInvolvedItems.Where(item => item.Status != E_ReadCanQueueElementStatus.ProperlyManaged).ToList())
                            {
                                item.Status = E_ReadCanQueueElementStatus.FailedForTimedOut;
                                item.WaitingARE.Set();
                            }
                        this._Status = E_ReadCanServiceStatus.ReInitializing;
                    }
                }
            }
            catch (Exception ex) { _Log.Error("Runtime error", ex); }
        }

        /// <summary>
        /// Waits for the rest of the minimum interval since the last driver operation. For example,
        /// with a 20 ms minimum and 5 ms elapsed it waits 15 ms; zero or negative remaining time
        /// means no wait.
        /// </summary>
        async Task WaitMinInterPacketTime()
        {
            try
            {
                int timeToWait = this._Drv.InterCanbusPacketReadWriteOperationMinTimeMsec - (int)(DateTime.Now - _LastCanOperationExecutionDateTime).TotalMilliseconds;
                if (timeToWait > 0)
                    try
                    {
                        await Task.Delay(timeToWait, _ManagingQueueCancellationToken.Token);                                    
                    }
                    catch { }
            }
            catch (Exception ex) { _Log.Error("Runtime error", ex); }
        }

        /// <summary>
        /// Stops the loop and sets WaitingARE on every queued element so blocked callers return.
        /// Element statuses are left as they were.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_ManagingQueueCancellationToken != null)
                    _ManagingQueueCancellationToken.Cancel();
                _Locker.EnterWriteLock();
                try
                {
                    if (this.Queue != null)
                        foreach (var item in this.Queue)
                            item.WaitingARE.Set();
                }
                finally
                {
                    _Locker.ExitWriteLock();
                }
                this._Status = E_ReadCanServiceStatus.Undefined;
            }
            catch (Exception ex) { _Log.Error("Runtime error", ex); }
        }
        #endregion Public
    }
}
