using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace SelbeBex.HeroSocket
{
	/// <summary>
	/// Is the base socket communication class. It provides basic dunctions for send, receive and serve
	/// TCP Sockets
	/// </summary>
	public class SocketCommunicationBaseClass
	{
        /// <summary>
        /// The last used/sent Packet ID
        /// </summary>
		protected Byte _SendPacketID = 0;
        /// <summary>
        /// The minimal packet ID to be sent
        /// </summary>
		protected Byte _MinSendPacketID = 0;
        /// <summary>
        /// The maximal packet ID to be sent
        /// </summary>
        protected Byte _MaxSendPacketID = 255;
        /// <summary>
        /// A connection is established
        /// </summary>
        protected bool _IsConnected = false;
        /// <summary>
        /// The default RecieveTimeOut for a Socket in milliseconds
        /// </summary>
        protected int _StandardReceiveTimeOut = 250;
        /// <summary>
        /// The remote or local TCP Port number
        /// </summary>
        protected int _TCPPort = 55500;
        /// <summary>
        /// Flag, if the DataReceived event should be raised
        /// when a Acknoledge has been receveived
        /// </summary>
        protected bool _RaiseAckResponsesDataReceived = false;
        /// <summary>
        /// Flag, if the DataReceived event should be raised
        /// when a Reply has been receveived
        /// </summary>
        protected bool _RaiseReplyResponseDataReceive = false;
        /// <summary>
        /// Flag, if the DataReceived event should be raised
        /// when a realtime crticial command has been receveived
        /// </summary>
        protected bool _RaiseReservedCommandDataReceive = false;
        /// <summary>
        /// Holds a list of all currently pending commands
        /// </summary>
        protected SocketPendingCmdList _PendingCmdList = new SocketPendingCmdList();

        #region Constructor, Properties
        /// <summary>
        /// The base constructor calls the virtual OnInitialize, so a subclass override runs before
        /// that subclass's own constructor body. The client and server set their packet ID ranges
        /// there.
        /// </summary>
        public SocketCommunicationBaseClass()
        {
            this.OnInitialize();
        }

         ///<summary>
		///The last used/sent packet ID
		///</summary>
		virtual public Byte SendPacketID
		{
			get {return _SendPacketID;}
            set {_SendPacketID = value;}
		}
        /// <summary>
		/// The minimal packet ID to be sent
		///</summary>
		public Byte MinSendPacketID
		{
            get { return _MinSendPacketID; }
            set { _MinSendPacketID = value; }
		}
        /// <summary>
		/// The maximal packet ID to be sent
		///</summary>
		public Byte MaxSendPacketID
		{
            get { return _MaxSendPacketID; }
            set { _MaxSendPacketID = value; }
		}
		/// <summary>
		/// The default RecieveTimeOut for a Socket in milliseconds
		/// </summary>
        virtual public int StandardReceiveTimeOut
		{
            get { return _StandardReceiveTimeOut; }
            set { _StandardReceiveTimeOut = value; }
		}
		/// <summary>
		/// The remote or local TCP Port number
		/// </summary>
        virtual public int TCPPort
		{
            get { return _TCPPort; }
            set { _TCPPort = value; }
		}
		/// <summary>
		/// Returns true if a connection is established
		/// </summary>
        virtual public bool IsConnected
		{
            get { return _IsConnected; }
            set { _IsConnected = value; }
		}
		/// <summary>
		/// True, if the DataReceived event should be raised
		/// when a Acknoledge has been receveived
		/// </summary>
        virtual public bool RaiseAckResponsesDataReceived
		{
            get { return _RaiseAckResponsesDataReceived; }
            set { _RaiseAckResponsesDataReceived = value; }
		}
		/// <summary>
		///  If a client or server connection is established, will return this socket
		///</summary>
        virtual public System.Net.Sockets.Socket DefaultSender
		{
            get { return null; }
		}
		/// <summary>
		/// Flag, if the DataReceived event should be raised
		/// when a Reply has been receveived
		/// </summary>
        virtual public bool RaiseReplyResponseDataReceive
		{
            get { return _RaiseReplyResponseDataReceive; }
            set { _RaiseReplyResponseDataReceive = value; }
		}
		/// <summary>
		/// Flag, if the DataReceived event should be raised
		/// when a realtime crticial command has been receveived
		/// </summary>
        virtual public bool RaiseReservedCommandDataReceive
		{
            get { return _RaiseReservedCommandDataReceive; }
            set { _RaiseReservedCommandDataReceive = value; }
		}
        #endregion
        #region Functions

        /// <summary>
        /// Initializes the object
        /// </summary>
        protected virtual void OnInitialize()
        {
	        try
	        {

	        }
	        catch (Exception ex)
	        {
		        throw ex;
	        }
        }

		/// <summary>
		/// Increases the lact used PacketID by 1
		/// </summary>
        protected virtual void IncreaseSendPacketID()
        {
            try
            {
                // The counter wraps to the minimum when it reaches the maximum, or when it lies
                // below the range. For example, with the client range 129..255 the initial 0 jumps
                // straight to 129, and 255 wraps back to 129. Because of the >= test the byte is
                // never incremented past the maximum, so it cannot overflow.
                if (((_SendPacketID >= this.MaxSendPacketID) || (_SendPacketID < this.MinSendPacketID)))
                {
                    _SendPacketID = MinSendPacketID;
                }
                else
                {
                    _SendPacketID++;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
		/// <summary>
		/// Create a new SocketDataReceivedEventArgs object 
		/// and starts receiving from the given socket
		/// </summary>
        protected virtual void WaitForData(System.Net.Sockets.Socket pFromSocket)
        {
            try
            {
                SocketDataReceivedEventArgs myData = new SocketDataReceivedEventArgs(pFromSocket);
                // Each posted receive gets its own args object, which carries the socket into
                // OnDataReceived as AsyncState.
                pFromSocket.BeginReceive(myData.DataBuffer, 0, myData.DataBuffer.Length, 
                    SocketFlags.None, new AsyncCallback(this.OnDataReceived), myData);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #region EventCatching
		/// <summary>
		/// Catches all Events when Data arrives at the port
		/// Then checks the incoming packet and raises a new
		/// DataReceived Event if something relevant has been received
		/// </summary>
        protected virtual void OnDataReceived(IAsyncResult pAsyn)
        {
            // This is declared outside the try so the SocketException handler can pass it to the
            // disconnect event. It stays null if the cast fails, and the base disconnect raiser
            // ignores a null argument.
            SocketDataReceivedEventArgs theSockId = null;

            try
            {
                theSockId = (SocketDataReceivedEventArgs)(pAsyn.AsyncState);
                theSockId.ReceivedDateTime = System.DateTime.Now;
                int intCnt = 0;

                // A count of 0 from EndReceive means the remote side has shut down the stream.
                // That case is handled in the else branch below.
                intCnt = theSockId.FromSocket.EndReceive(pAsyn);
                if (intCnt != 0)  // There are a plenty empty data-events ... don't know how they are called
                {
                    try
                    {
                        theSockId.Command.AddReceivedBytes(theSockId.DataBuffer, intCnt);

                        // read the murdy rest
                        // --> could cause receiveing timeout if waiting for data and assume its complete
                        try
                        {
                            // This loop drains a packet that arrived split over several TCP reads,
                            // using blocking reads. A read that times out throws, and the empty
                            // catch ends the loop, so a packet still incomplete after the timeout
                            // is processed as it stands. It uses the field, not the
                            // StandardReceiveTimeOut property, so the server's per-client scaling
                            // does not apply here.
                            while ((!theSockId.Command.ReceptionComplete) && (intCnt > 0))
                            {
                                theSockId.FromSocket.ReceiveTimeout = _StandardReceiveTimeOut;
                                // Receive refills the buffer from index 0. Only the first intCnt
                                // bytes belong to this read, which is why the count is passed on.
                                intCnt = theSockId.FromSocket.Receive(theSockId.DataBuffer);
                                if (intCnt != 0) // There are a plenty empty data-events ... don't know how they are called
                                {
                                    theSockId.Command.AddReceivedBytes(theSockId.DataBuffer, intCnt);
                                }
                            }
                        }
                        catch (Exception ex) { }

                        // An ack is matched to its pending command by socket plus packet ID. If no
                        // entry exists, the lookup exception is swallowed, so an unmatched ack is
                        // dropped without raising DataReceived.
                        if ((theSockId.Command.CheckPacketTypeFlag(E_SocketPacketType.AckResponse)))
                        {
                            try
                            {
                                _PendingCmdList[new SocketPendingCommandKey(theSockId.FromSocket, theSockId.Command.PacketID)].AckReceived(theSockId.Command);
                                if (_RaiseAckResponsesDataReceived)
                                {
                                    // This calls the SocketDataReceivedEventArgs overload that
                                    // raises the events, not this receive callback.
                                    OnDataReceived(theSockId);
                                }
                            }
                            catch (Exception ex) { }
                        }
                        else
                        {
                            // The ack goes back over the socket the command came from, and before
                            // any event handler runs, so the sender's WaitForAck is not held up by
                            // slow handlers.
                            if ((theSockId.Command.AckRequired))
                            {
                                // send acknowledge message is requested
                                try
                                {
                                    SocketCmdBaseClass myAck = GetAckFor(theSockId.Command);
                                    this.SendUnprocessedByteArray(theSockId.FromSocket, myAck.GetSendByteArray());
                                }
                                catch (Exception ex) { }
                            }

                            // On default we raise an event ...
                            bool bRaise = true;
                            // A reply is stored in the pending entry under the same socket and ID
                            // key. A reply with no entry is dropped silently, but the event is
                            // still raised when RaiseReplyResponseDataReceive is set.
                            if ((theSockId.Command.CheckPacketTypeFlag(E_SocketPacketType.ReplyResponse)) )
                            {
	                            bRaise = RaiseReplyResponseDataReceive;
                                // its a reply ... check the command in the pending list and store this reply
	                            try
	                            {
                                    _PendingCmdList[new SocketPendingCommandKey(theSockId.FromSocket, theSockId.Command.PacketID)].ReplyReceived(theSockId.Command);
	                            }
	                            catch (Exception ex){}

                            }
                            
                            // if it is a reserved command we raise the event only if needed
                            if ((theSockId.Command.IsReservedCommand))
                            {
	                            // This check runs after the reply check and overrides its decision
	                            // for reserved commands.
	                            bRaise = _RaiseReservedCommandDataReceive;
                            }

                            if (bRaise)
                            {
                                OnDataReceived(theSockId);
                            }

                        }
                    }
                    catch (Exception ex) { }
                }
                else
                {
                    // The remote side has closed the connection
                    OnSocketDisconnectedDataReceived(theSockId);
                    // Returning here skips the re-arm of the receive, so no further read is posted
                    // on a socket the remote side has closed.
                    return;
                }

            // Continue waiting for further data
            WaitForData(theSockId.FromSocket);
            }
            catch (ObjectDisposedException ex)
            {
	            // The socket has been closed ... nothing to do
            }
            catch (SocketException SEx)
            {
                // Only this error code is reported as a disconnect. Any other socket error ends
                // receiving on this socket silently, because no new receive is posted.
                if (SEx.ErrorCode == 10054)
                {
                    // Its better if we use an Event for this otherwise
                    // the user has nu chance to clear his pending command list
                    // if eg. reacting on a request to shut down the socket 
                    OnSocketDisconnectedDataReceived(theSockId);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

		/// <summary>
		/// Creates a standard Acknoledge Response for the given SocketCmd
		/// </summary>
        protected virtual SocketCmdBaseClass GetAckFor(SocketCmdBaseClass pReceivedCmd)
        {
            try
            {
                return pReceivedCmd.GetAckResponse();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
		#endregion EventCatching
		/// <summary>
		/// Try to connect up.
        /// !!! retruns False by default. THIS method MUST be overriden in
        /// the sub-class
		/// </summary>
        virtual public bool Connect()
        {
            return false;
        }
		/// <summary>
		/// Disconnects from the host
		/// </summary>
        virtual public bool Disconnect()
        {
            // SendLeavingCmd reports failure in its result instead of throwing. The connected flag
            // is therefore cleared even when the leaving command could not be sent, for example
            // because DefaultSender is null in this class.
            bool bDone = false;
            try
            {
	            // always send the leaving command
	            SendLeavingCmd();

	            _IsConnected = false;
	            bDone = true;
            }
            catch (Exception ex)
            {
                bDone = false;
            }
            return bDone;
        }
		/// <summary>
		/// Send an explicit disconnect command
		/// </summary>
        virtual public SocketCmdSendResult SendLeavingCmd()
        {
	        return Send(SocketCmdBaseClass.GetBaseLeavingCmd());
        }
		/// <summary>
		/// Send an explicit disconnect command 
		/// </summary>
        virtual public SocketCmdSendResult SendLeavingCmd(System.Net.Sockets.Socket pSender)
        {
	        return Send(pSender, SocketCmdBaseClass.GetBaseLeavingCmd());
        }
		/// <summary>
		/// Sends an alive command
		/// </summary>
        virtual public SocketCmdSendResult SendAliveCmd()
        {
	        return Send(SocketCmdBaseClass.GetBaseAliveCmd());
        }
		/// <summary>
		/// Sends an alive command to the specified socket
		/// </summary>
        virtual public SocketCmdSendResult SendAliveCmd(System.Net.Sockets.Socket pSender)
        {
	        return Send(pSender, SocketCmdBaseClass.GetBaseAliveCmd());
        }
        /// <summary>
        /// Checks if the connection is still alive; returns false if not
        /// </summary>
        virtual public bool IsAlive()
        {
	        bool result = false;
	        try
	        {
		        // Any result other than Done, including an exception, counts as not alive.
		        result = SendAliveCmd().Result == E_SocketSendResult.Done;
	        }
	        catch
	        {
		        result = false;
	        }
	        return result;
        }
		/// <summary>
        /// Checks if the connection is still alive; returns false if not
		/// </summary>
        virtual public bool IsAlive(System.Net.Sockets.Socket pSender)
        {
            bool result = false;
	        try
	        {
		        result = SendAliveCmd(pSender).Result == E_SocketSendResult.Done;
	        }
	        catch
	        {
		        result = false;
	        }
	        return result;
        }
        /// <summary>
        /// Sends a command and waits for an acknoledge reponse if required
        /// </summary>
        virtual public SocketCmdSendResult Send(System.Net.Sockets.Socket _Sender, SocketCmdBaseClass pCmd)
        {
            SocketCmdSendResult ResultState = new SocketCmdSendResult(_Sender, pCmd);
            try
            {
                // When not connected, nothing is sent and no ID is consumed. The result keeps
                // whatever Result its constructor gave it.
                if (IsConnected)
                {
	                // Ack and reply packets keep the ID of the command they answer so the other
	                // side can find its pending entry. Only new commands draw the next ID.
	                if (!(pCmd.CheckPacketTypeFlag(E_SocketPacketType.ReplyResponse) || pCmd.CheckPacketTypeFlag(E_SocketPacketType.AckResponse)))
	                {
                    // dont increase id if it is a response
		                IncreaseSendPacketID();
                    pCmd.PacketID = _SendPacketID;
	                }

                    SocketPendingCmd myPendingCommand = null;
                    // The key pairs socket and ID, so the same ID can be pending on different
                    // sockets at once.
                    SocketPendingCommandKey myUnique = new SocketPendingCommandKey(_Sender, pCmd.PacketID);
                    if (pCmd.AckRequired)
                    {
	                    // add a new pending command
                        myPendingCommand = new SocketPendingCmd(ResultState);
                        // The entry is registered before the bytes go out, so an ack that arrives
                        // on the receive thread before WaitForAck starts still finds it.
                        _PendingCmdList.Add(myUnique, myPendingCommand);
                    }

                    // send the command
                    _Sender.Send(pCmd.GetSendByteArray());

                    if (pCmd.AckRequired)
                    {
	                    // wait for an answer
                        bool bAcknoledged = myPendingCommand.WaitForAck(StandardReceiveTimeOut);

	                    // Cleanup the pending command list
	                    try
	                    {
		                    // When a reply is still expected, the entry must stay so ReplyReceived
		                    // can find it. Unacknowledged entries are not removed here either.
		                    if (bAcknoledged && (!pCmd.CheckPacketTypeFlag(E_SocketPacketType.ReplyRequired)))
		                    {	// if a reply is required, ten the remove command will be passed to the reply method
		                    _PendingCmdList.Remove(myUnique);
	                    }

		                    }
		                    catch {}
                    }
                    else
                    {
	                    // Without an ack, Done only means the socket accepted the bytes.
	                    ResultState.Result = E_SocketSendResult.Done;
                    }

                    if (pCmd.CheckPacketTypeFlag(E_SocketPacketType.ReplyRequired))
                    {
	                    // A command with ReplyRequired but without AckRequired reaches this point
	                    // with no entry. One is created so WaitForReply has something to wait on.
	                    if (myPendingCommand == null)
	                    {	// fucked up something in the right order
		                    // kind of work around --> normally would have been added above
		                    myPendingCommand = new SocketPendingCmd(ResultState);
		                    _PendingCmdList.Add(myUnique, myPendingCommand);
	                    }
	                    myPendingCommand.WaitForReply();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are returned in the result rather than thrown to the caller.
                ResultState.RuntTimeErrorException = ex;
                ResultState.Result = E_SocketSendResult.ErrorDuringSending;
            }
            return ResultState;
        }
		/// <summary>
		/// Sends a command and waits for an acknoledge reponse if required
		/// </summary>
        virtual public SocketCmdSendResult Send(SocketCmdBaseClass pCmd)
        {
            SocketCmdSendResult ResultState = null;
            try
            {
                // DefaultSender is null in this class, so this overload only reaches a socket
                // through a subclass override.
                ResultState = Send(DefaultSender, pCmd);
            }
            catch (Exception ex)
            {
                ResultState = new SocketCmdSendResult(DefaultSender, pCmd) ;
                ResultState.RuntTimeErrorException = ex;
                ResultState.Result = E_SocketSendResult.ErrorDuringSending;
            }
            return ResultState;
        }

		/// <summary>
		/// Sends an ackknoledge response to the socket
		/// 
		/// </summary>
		/// <param name="_Sender"></param>
		/// <param name="pCmd"></param>
		/// <returns></returns>
        virtual public bool SendUnprocessedByteArray(System.Net.Sockets.Socket _Sender, byte[] pCmd)
        {
            bool bDone = false; 
            try
            {
	            // This returns true only when connected and Send did not throw. Not being
	            // connected returns false.
	            if (IsConnected)
	            {
		            _Sender.Send(pCmd);
		            return true;
	            }
            }
            catch
            {
	            bDone = false;
            }
            return bDone;
        }
		/// <summary>
		/// Sends an acknoledge response
		/// </summary>
		/// <param name="pCmd"></param>
        virtual public bool SendUnprocessedByteArray(byte[] pCmd)
        {
            bool bDone = false; 
            try
            {
	            bDone = SendUnprocessedByteArray(DefaultSender, pCmd);
            }
            catch
            {
	            bDone = false;
            }
            return bDone;
        }
		#endregion Functions
		#region Events
		/// <summary>
		/// The event to catch got a Data Event from the client/server
		/// </summary>
		public event SocketDataReceivedEventHandler DataReceived;
		/// <summary>
		/// The event to catch when a real-time crticial command has been 
		/// received
		/// </summary>
		public event SocketDataReceivedEventHandler ReservedCommandReceived;
		/// <summary>
		/// The event to catch when a alive command has been 
		/// received
		/// </summary>
		public event SocketDataReceivedEventHandler AliveCommandReceived;
		/// <summary>
		/// The event to catch when a leaving command has been 
		/// received
		/// </summary>
		public event SocketDataReceivedEventHandler LeavingCommandReceived;
        #region RaiseEvents
		/// <summary>
		/// Raises the DataReceived Event
		/// </summary>
		/// <param name="e"></param>
        protected virtual void OnDataReceived(SocketDataReceivedEventArgs e)
        {
	        try
	        {
		        // Reserved acks do not raise the reserved events. DataReceived is raised either
		        // way, after the reserved handlers, and outside this try. Exceptions from its
		        // handlers are swallowed by the receive callback.
		        if (e.Command.IsReservedCommand && !e.Command.CheckPacketTypeFlag(E_SocketPacketType.AckResponse))
		        {
			        OnReservedCommandReceived(e);
		        }
            }
	        catch {}
		        if ((DataReceived != null))
		        {
                    DataReceived(this, e);
		        }
        }
		/// <summary>
		/// Raises the RealTimeCriticalCommandReceived Event
		/// </summary>
		/// <param name="e"></param>
        public virtual void OnReservedCommandReceived(SocketDataReceivedEventArgs e)
        {
            // The generic reserved event fires first. The leaving event comes last because client
            // and server overrides close sockets there.
            if ((ReservedCommandReceived != null))
            {
                ReservedCommandReceived(this, e);
            }
            try
            {
                if ((e.Command.IsAliveReservedCommand))
                {
                    OnAliveCommandReceived(e);
                }
            }
            catch { }

            try
            {
                if ((e.Command.IsLeavingReservedCommand))
                {
                    OnLeavingCommandReceived(e);
                }
            }
            catch { }
        }
		/// <summary>
		/// Raises the AliveCommandReceived Event
		/// </summary>
		/// <param name="e"></param>
        public virtual void OnAliveCommandReceived(SocketDataReceivedEventArgs e)
        {
	        if ((AliveCommandReceived != null))
	        {
		        AliveCommandReceived(this, e);
	        }
        }
		/// <summary>
		/// Raises the LeavingCommandReceived Event
		/// </summary>
		/// <param name="e"></param>
        public virtual void OnLeavingCommandReceived(SocketDataReceivedEventArgs e)
        {
	        if ((LeavingCommandReceived != null))
	        {
            LeavingCommandReceived(this, e);
	        }
        }
        #endregion RaiseEvents
        #endregion Events
        #region MissedEvents
		/// <summary>
        /// The event to catch when a disconnect form the host
        /// has been received
		/// </summary>
        public event SocketDataReceivedEventHandler SocketDisconnectedDataReceived;
		#region RaiseMissedEvents
		/// <summary>
		/// Raises the SocketDisconnectedDataReceived Event
		/// </summary>
		/// <param name="e"></param>
        public virtual void OnSocketDisconnectedDataReceived(SocketDataReceivedEventArgs e)
        {
	        // A null argument comes from the receive callback when its AsyncState could not be
	        // read.
	        if ((SocketDisconnectedDataReceived != null) && (e != null))
	        {
            SocketDisconnectedDataReceived(this, e);
	        }
        }
        #endregion RaiseMissedEvents
        #endregion MissedEvents
    }
}
