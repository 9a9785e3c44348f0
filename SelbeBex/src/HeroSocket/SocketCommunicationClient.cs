using System;
using System.Net;
using System.Net.Sockets;


namespace SelbeBex.HeroSocket
{
	/// <summary>
	/// The client related part of the communication class
	/// </summary>
	public class SocketCommunicationClient : SocketCommunicationBaseClass
	{
        /// <summary>
        /// Server IP Address if we are connected to a remote host
        /// </summary>
		protected string _ServerIPAddress = "";
		/// <summary>
		/// The local socket endpoint
		/// </summary>
        protected IPEndPoint _LocalEndPoint = null;
		/// <summary>
		/// The Remote socket endpoint
		/// </summary>
        protected IPEndPoint _ServerEndPoint = null;
		/// <summary>
		/// The client socket
		/// </summary>
        protected Socket _ClientSocket = null;
        #region Constructor, Properties
        /// <summary>
        /// OnInitialize has already run through the base constructor by the time this body
        /// executes.
        /// </summary>
        public SocketCommunicationClient()
        {
        }

        /// <summary>
		/// The client socket
		/// </summary>
		public Socket ClientSocket
		{
            get { return _ClientSocket; }
            set { _ClientSocket = value; }
		}
        /// <summary>
		/// The local socket endpoint
		/// </summary>
		public IPEndPoint LocalEndPoint
		{
            get { return _LocalEndPoint; }
            set { _LocalEndPoint = value; }
		}
        /// <summary>
		/// The remote socket endpoint
		/// </summary>
		public IPEndPoint ServerEndPoint
		{
            get { return _ServerEndPoint; }
            // Setting the endpoint also copies its address and port. Connect rebuilds the endpoint
            // from those copies, so this is how an assigned endpoint takes effect.
            set
            {
                _ServerEndPoint = value;
                try
                {
	                if (value != null)
	                {
		                _ServerIPAddress = value.Address.ToString();
                        _TCPPort = value.Port;
	                }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
		}
        /// <summary>
        /// The IP of the remote server to connect to
        /// </summary>
        public string ServerIPAddress
        {
            get { return _ServerIPAddress; }
            set { _ServerIPAddress = value; }
        }
        #endregion
        #region Functions
		/// <summary>
		/// Initializes the client 
		/// </summary>
        protected override void OnInitialize()
        {
            try
            {
                base.OnInitialize();
                // The client uses IDs 129..255 and the server 0..128, so IDs issued by the two
                // sides never coincide.
                _MinSendPacketID = 129;
                _MaxSendPacketID = 255;
                _LocalEndPoint = null;
                _ServerEndPoint = null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
		/// <summary>
		/// Tries to connect to the host
		/// </summary>
        public override bool Connect()
        {
            bool bDone = false;
            try
            {
	            // An empty address skips connecting and returns false. A malformed one makes
	            // IPAddress.Parse throw, which also gives false. Only IPv4 is used.
	            if (!_IsConnected && _ServerIPAddress != "")
	            {
                    _ServerEndPoint = new IPEndPoint(IPAddress.Parse(_ServerIPAddress), _TCPPort);
		            _ClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		            if (_LocalEndPoint != null)
		            {
			            _ClientSocket.Bind(_LocalEndPoint);
		            }
		            _ClientSocket.Connect(_ServerEndPoint);
                    // The flag is set before receiving starts, because Send and the ack path both
                    // check it and may be triggered from the first received packet.
                    _IsConnected = true;
		            WaitForData(_ClientSocket);
                    bDone = true;
	            }
            }
            catch
            {
                bDone = false;
            }
            return bDone;
        }
		/// <summary>
		/// Disconnects from the host
		/// </summary>
        public override bool Disconnect()
        {
            bool bDone = false; 
            try
            {
	            // The leaving command must go out while the socket is still open, so
	            // base.Disconnect runs before Close.
	            if (_IsConnected)
	            {
		            // sending leaving command
		            base.Disconnect();
		            _ClientSocket.Close();
		            _ClientSocket = null;
	            }

	            bDone = true;
            }
            catch
            {
	            bDone = false;
            }
            return bDone;
        }
		/// <summary>
		///  If a connection is established, will return the socket
		///</summary>
        override public System.Net.Sockets.Socket DefaultSender
		{
			get {return _ClientSocket;}
		}
		#region RaiseEvents
        /// <summary>
        /// Raises the LeavingCommandReceived Event
        /// </summary>
        /// <param name="e"></param>
        public override void OnLeavingCommandReceived(SocketDataReceivedEventArgs e)
        {
	        try
	        {
		        // raise
		        base.OnLeavingCommandReceived(e);

		        // can this happend ?
		        if (e.FromSocket == _ClientSocket)
		        {
			        // The order is: LeavingCommandReceived (raised above), then
			        // ServerDisconnecting, abort pending commands, Disconnect, and finally
			        // ServerDisconnected.
			        OnServerDisconnecting();

			        // Cancel all pending commands
			        if (_PendingCmdList != null)
			        {
				        foreach (SocketPendingCmd myCmd in _PendingCmdList.Values)
				        {
					        myCmd.AbortPendingCommand();
				        }
			        }

			        // disconnect
			        Disconnect();

			        // and at last raise a new event
			        OnServerDisconnected();

		        }
	        }
	        catch {}
        }
        /// <summary>
        /// Raises the OnSocketDisconnectedDataReceived Event
        /// </summary>
        /// <param name="e"></param>
        public override void OnSocketDisconnectedDataReceived(SocketDataReceivedEventArgs e)
        {
	        try
	        {
		        // Unlike the leaving path, the socket is closed before pending commands are
		        // aborted, and no ServerDisconnecting event is raised. The base event fires for
		        // every socket.
		        if (e.FromSocket == _ClientSocket)
		        {
			        // disconnect socket
			        Disconnect();
			        // Cancel all pending commands
			        if (_PendingCmdList != null)
			        {
				        foreach (SocketPendingCmd myCmd in _PendingCmdList.Values)
				        {
					        myCmd.AbortPendingCommand();
				        }
			        }
			        // and at last raise a new event
			        OnServerDisconnected();
		        }
                base.OnSocketDisconnectedDataReceived(e);
            }
	        catch {}
        }

        #region RaiseAdditionalEvents

        /// <summary>
        /// The event to catch when a disconnecting from the host is in process
        /// has been received
        /// </summary>
        public event EventHandler ServerDisconnecting;
        /// <summary>
        /// Raises the ServerDisconnecting Event
        /// </summary>
        protected virtual void OnServerDisconnecting()
        {
	        if ((ServerDisconnecting != null))
	        {
		        ServerDisconnecting(this, System.EventArgs.Empty);
	        }
        }
        /// <summary>
        /// The event to catch when already disconnected form the host
        /// has been received
        /// </summary>
        public event EventHandler ServerDisconnected;
        /// <summary>
        /// Raises the ServerDisconnected Event
        /// </summary>
        protected virtual void OnServerDisconnected()
        {
	        if ((ServerDisconnected != null))
	        {
		        ServerDisconnected(this, System.EventArgs.Empty);
	        }
        }

		#endregion RaiseAdditionalEvents

		#endregion RaiseEvents

		#endregion Functions

	}
}
