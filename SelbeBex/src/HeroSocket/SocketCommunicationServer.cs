using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace SelbeBex.HeroSocket
{
	/// <summary>
	/// The server related part of the communication
	/// </summary>
    public class SocketCommunicationServer : SocketCommunicationBaseClass
    {
        /// <summary>
        /// The local endpoint
        /// </summary>
		protected IPEndPoint _LocalEndPoint = null;
        /// <summary>
        ///  A collection of all client sockets accepted
        /// </summary>
		protected List <Socket>_Clients = null;
        /// <summary>
        ///  Hereby you can change the accept count of this socket server
        /// </summary>
		protected int _ServerListenBackLog = 10;
        /// <summary>
        /// The server socket
        /// </summary>
        protected Socket _ServerSocket = null;
		/// <summary>
		/// Limits the max. number of clients
		/// </summary>
        protected int _MaxConnectedClientAccepted = -1;
        /// <summary>
        /// Set to false if you want to handle the cleanup client sockets yourself
        /// The list keeps all client sockets used (accepted) even after the client has been disconneced
        /// so the index of the SocketDataReceivedEventArgs is always the right index
        /// </summary>
        protected bool _RemoveClientsAutomaticallyWhenDisconnected = true;
        /// <summary>
        /// An Internal flag, if the server is still listening on the local endpoint
        /// </summary>
        protected bool _AcceptingNewClients = false;
        #region Constructor, Properties
        public SocketCommunicationServer()
        {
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
		/// The Socket IDs of the all clients
		/// </summary>
		public List <Socket>Clients
		{
            get { return _Clients; }
            set { _Clients = value; }
		}
        /// <summary>
		///  The server socket
		/// </summary>
		public Socket ServerSocket
		{
            get { return _ServerSocket; }
            set { _ServerSocket = value; }
		}
        /// <summary>
        ///  Hereby you can change the accept count of this socket server
        /// because once accepted clients cannot be disconnected.
        /// Default value is 10.
        /// </summary>
        public int ServerListenBackLog
        {
            get { return _ServerListenBackLog; }
            set { _ServerListenBackLog = value; }
        }
        /// <summary>
		/// Limits the max. number of clients
		/// </summary>
        public int MaxConnectedClientAccepted
        {
            get { return _MaxConnectedClientAccepted; }
            set { _MaxConnectedClientAccepted = value; }
        }

        /// <summary>
        /// Set to false if you want to handle the cleanup of disconnected client sockets yourself
        /// The collection keeps all client sockets used (accepted) even after the client has been disconneced
        /// so the index of the SocketDataReceivedEventArgs is always the right index among all client that has been connected
        /// </summary>
        public bool RemoveClientsAutomaticallyWhenDisconnected
        {
            get { return _RemoveClientsAutomaticallyWhenDisconnected; }
            set { _RemoveClientsAutomaticallyWhenDisconnected = value; }
        }

        /// <summary>
        /// An Internal flag, if the server is still listening on the local endpoint
        /// </summary>
        public bool AcceptingNewClients
        {
            get { return _AcceptingNewClients; }
        }
        #endregion
        #region Functions

		/// <summary>
		/// Initializes the server
		/// </summary>
        protected override void OnInitialize()
        {
            try
            {
                base.OnInitialize();
                // Accepting a client sets the send command id implicitly into 0 or 128
                _MinSendPacketID = 0;
                _MaxSendPacketID = 128;
                _LocalEndPoint = new IPEndPoint(IPAddress.Any, _TCPPort);
                _Clients = new List<Socket>();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
		/// <summary>
		/// Creates a new server socket, binds to the Local Endpoint and waits for clients
		/// </summary>
        public override bool Connect()
        {
            bool bDone = false;
            try
            {
	            if (!_IsConnected)
	            {
                    _ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		            // Bind the socket to the local endpoint and listen to the incoming sockets
                    _ServerSocket.Bind(_LocalEndPoint);
                    _ServerSocket.Listen(_ServerListenBackLog);
                    _AcceptingNewClients = true;
                    _ServerSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
		            _IsConnected = true;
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
		/// Disconnects the server and all its clients
		/// </summary>
        public override bool Disconnect()
        {
            bool bDone = false;
            try
            {
	            if (_IsConnected)
	            {
		            // sending leaving command
		            base.Disconnect();

		            _ServerSocket.Close();
		            // and all clients
		            for (int i = 0; i <= _Clients.Count - 1; i++)
		            {
                        try
                        {
				            _Clients[i].Close();
				            _Clients[i] = null;
                        }
                        catch { }
		            }
		            _Clients = new List<Socket>();
		            _ServerSocket = null;
	            }
	            bDone = true;
            }
            catch
            {
	            bDone = false;
            }
        return bDone;

        }

        #region Send
		/// <summary>
		/// Sends a command to all clients
		/// </summary>
        public override SocketCmdSendResult Send(SocketCmdBaseClass pCmd)
        {
            SocketCmdSendResult ResultState = new SocketCmdSendResult(_ServerSocket, pCmd);
            try
            {
                if (_IsConnected)
                {
		            for (int i = 0; i <= _Clients.Count - 1; i++)
		            {
			            if (_Clients[i] != null)
			            {
                            SocketCmdSendResult myResult = base.Send(_Clients[i], pCmd);
                            if ((int)myResult.Result > (int)ResultState.Result)
				            {
					            ResultState.Result = myResult.Result;
				            }
                        }
		            }
                }
            }
            catch (Exception ex)
            {
                ResultState.RuntTimeErrorException = ex;
                ResultState.Result = E_SocketSendResult.ErrorDuringSending;
            }
            return ResultState;
        }
		/// <summary>
		/// Sends an acknowledge response to all clients
		/// </summary>
        public override bool SendUnprocessedByteArray(byte[] pCmd)
        {
            bool bDone = false;
            try
            {
                if (_IsConnected)
                {
                    bDone = true;
                    for (int i = 0; i <= _Clients.Count - 1; i++)
                    {
                        if (_Clients[i] != null)
                        {
                            if (!base.SendUnprocessedByteArray(_Clients[i], pCmd))
                            {
                                bDone = false;
                            }
                        }
                    }
                }
            }
            catch
            {
                bDone = false;
            }
            return bDone;
        }
		/// <summary>
		/// Measures the max. time the send command should wait for an acknowledge
		/// </summary>
        override public int StandardReceiveTimeOut
        {
            get { return _StandardReceiveTimeOut * _Clients.Count; }
            set { _StandardReceiveTimeOut = value; }
        }
        #endregion

        #region Receive
        /// <summary>
        /// Raises the LeavingCommandReceived Event
        /// </summary>
        /// <param name="e"></param>
        public override void OnLeavingCommandReceived(SocketDataReceivedEventArgs e)
        {
	        try
	        {
		        // Find the stage of the client
		        int myClientIndex = _Clients.IndexOf(e.FromSocket);
		        if (myClientIndex >= 0)
		        {
			        SocketClientConnectionEventArgs myClData = new SocketClientConnectionEventArgs(e.FromSocket, myClientIndex);

			        // Cancel all pending commands
			        if (_PendingCmdList != null)
			        {
				        foreach (SocketPendingCmd myCmd in _PendingCmdList.Values)
				        {
					        try
					        {
                                if ((myCmd._PendingCmd.Sender.Equals(e.FromSocket)))
						        {
							        // Cancel only pending commands from this sender
							        myCmd.AbortPendingCommand();
						        }
					        }
					        catch {}
				        }
			        }

			        OnClientDisconnecting(myClData);

			        // Disconnect the client and remove it from the clients list
			        _Clients[myClientIndex].Close();

			        if (_RemoveClientsAutomaticallyWhenDisconnected)
			        {
				        _Clients.RemoveAt(myClientIndex);
				        myClData.ClientListIndex = -1;
			        }
			        else
			        {
				        _Clients[myClientIndex] = null;
			        }

			        OnClientDisconnected(myClData);
		        }

                base.OnLeavingCommandReceived(e);
            }
	        catch {}
        }
		/// <summary>
		/// Raises the SocketDisconnectedDataReceived
		/// </summary>
        public override void OnSocketDisconnectedDataReceived(SocketDataReceivedEventArgs e)
        {
	        try
	        {
		        // Find the stage of the client
		        int myClientIndex = _Clients.IndexOf(e.FromSocket);
		        if (myClientIndex >= 0)
		        {
			        // Cancel all pending commands
			        if (_PendingCmdList != null)
			        {
				        foreach (SocketPendingCmd myCmd in _PendingCmdList.Values)
				        {
					        try
					        {
                                if ((myCmd._PendingCmd.Sender.Equals(e.FromSocket)))
						        {
							        // Cancel only pending commands from this sender
							        myCmd.AbortPendingCommand();
						        }
					        }
					        catch {}
				        }
			        }

			        try
			        {
				        _Clients[myClientIndex].Close();
			        }
			        catch {}

			        if (_RemoveClientsAutomaticallyWhenDisconnected)
			        {
				        _Clients.RemoveAt(myClientIndex);
				        myClientIndex = -1;
			        }
			        else
			        {
				        _Clients[myClientIndex] = null;
			        }

			        // raise a new disconnect event
			        OnClientDisconnected(new SocketClientConnectionEventArgs(e.FromSocket ,myClientIndex));
		        }

                // and finally raise the disconnect event
                base.OnSocketDisconnectedDataReceived(e);
            }
	        catch {}
        }

		/// <summary>
		/// Triggered when a client connects
		/// </summary>
        public void OnClientConnect(IAsyncResult asyn)
        {
	        try
	        {
		        if (_ServerSocket != null)
		        {
			        // find what client
			        Socket clientSocket = _ServerSocket.EndAccept(asyn);
			        int myClientIndex = -1;
			        for (int i = 0; i <= _Clients.Count - 1; i++)
			        {
				        if (_Clients[i] == null)
				        {
					        // in between where a client has leaved is now a new palce
					        _Clients[i] = clientSocket;
					        myClientIndex = i;
					        break;
				        }
			        }
			        // Did not fond a spot for this new client?
			        if (myClientIndex < 0)
			        {
				        _Clients.Add(clientSocket);
				        myClientIndex = _Clients.Count - 1;
			        }
			        try
			        {
				        OnClientConnected(new SocketClientConnectionEventArgs(clientSocket, myClientIndex));
			        }
			        catch {}

			        // And wait for further data
			        WaitForData(clientSocket);

			        // Now wait for a next client if not set otherwise
			        if (_MaxConnectedClientAccepted <= 0 || _Clients.FindAll(c => c != null).Count < _MaxConnectedClientAccepted)
			        {
				        _ServerSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
			        }
			        else
			        {
				        _ServerSocket.Close();
				        _AcceptingNewClients = false;
			        }
		        }
	        }
	        catch (ObjectDisposedException ex)
	        {
		        // Socket been closed ... nothing to do
	        }
	        catch
	        {
		        // Accepting this client failed: wait for a next one
		        try
		        {
			        _ServerSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
		        }
		        catch {}
	        }
        }
        #endregion

        public SocketCmdSendResult SendToClient(Socket pClient, SocketCmdBaseClass pCmd)
        {
            try
            {
                return base.Send(pClient, pCmd);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public SocketCmdSendResult SendToClient(int pClient, SocketCmdBaseClass pCmd)
        {
            try
            {
                return base.Send(_Clients[pClient], pCmd);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
		/// <summary>
		/// Checks whether the given client is still alive
		/// </summary>
        public bool IsClientAlive(Socket pClient)
        {
            try
            {
                return base.IsAlive(pClient);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public bool IsClientAlive(int pClient)
        {
            try
            {
                return base.IsAlive(_Clients[pClient]);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


		/// <summary>
		/// The event to catch when a remote client has connected to this host
		/// </summary>
		public event SocketClientConnectionEventHandler ClientConnected;
		/// <summary>
		/// Raises the ClientConnected Event
		/// </summary>
		/// <param name="e"></param>
        protected virtual void OnClientConnected(SocketClientConnectionEventArgs e)
        {
	        if ((ClientConnected != null))
	        {
            ClientConnected(this, e);
	        }
        }
		/// <summary>
		/// The event to catch when a remote client is disconnecting from this host
		/// </summary>
		public event SocketClientConnectionEventHandler ClientDisconnecting;
		/// <summary>
		/// Raises the ClientDisconnecting Event
		/// </summary>
		/// <param name="e"></param>
        protected virtual void OnClientDisconnecting(SocketClientConnectionEventArgs e)
        {
	        if ((ClientDisconnecting != null))
	        {
            ClientDisconnecting(this, e);
	        }
        }

		/// <summary>
		/// The event to catch when a remote client has disconnected from the host
		/// </summary>
		public event SocketClientConnectionEventHandler ClientDisconnected;
		/// <summary>
		/// Raises the ClientDisconnected Event
		/// </summary>
		/// <param name="e"></param>
        protected virtual void OnClientDisconnected(SocketClientConnectionEventArgs e)
        {
	        if ((ClientDisconnected != null))
	        {
            ClientDisconnected(this, e);
	        }
		        try
		        {
			        if (!this._AcceptingNewClients)
			        {
				        if (_MaxConnectedClientAccepted <= 0 || _Clients.FindAll(c => c != null).Count < _MaxConnectedClientAccepted)
				        {
                            _AcceptingNewClients = true;
					        _ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					        _ServerSocket.Bind(_LocalEndPoint);
					        _ServerSocket.Listen(_ServerListenBackLog);
					        _ServerSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
				        }
                    }
		        }
		        catch {}
        }

        #endregion Functions
    }
}
