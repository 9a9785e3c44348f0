/*
 * Manages one socket link to a server whose address, port, socket type, protocol and timeouts come
 * from TelrevexSocketSettings, which is assigned through ChannelSettings before OpenConnection is
 * called. OpenConnection pings the server and connects for TCP, or just creates the socket for
 * other protocols, and keeps the socket only on success. SendAndReceive sends through Send and
 * waits for a reply whose first, third and fourth bytes echo the request, retrying up to
 * RepeatWhenFailedCount times. Send and SendAndReceive act only while the open flag is true;
 * OpenConnection sets that flag and CloseConnection clears it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using velveVex;
using hCommunicationProtocol.Virtual;

namespace DravaRia
{
    /// <summary>
    /// Network channel: open, send and retried request/reply over a socket built from
    /// TelrevexSocketSettings. All socket use is serialised on _LockObj, which is static, so every
    /// instance of this class shares one lock.
    /// </summary>
    public class TelrevexEthernetCommunicationChannel : ICommunicationChannel
    {
        private ILog _Log = LogManager.GetLogger("TelrevexEthernetCommunicationChannel");
        private static object _LockObj = new object();
        private TelrevexSocketSettings _ChannelSettings = new TelrevexSocketSettings();
        private Socket _ClientSocket;
        private EndPoint _ServerEndPoint;
        private bool _IsOpen = false;
        /// <summary>
        /// Set only when Send fails inside SendAndReceive, and reset at the start of each
        /// OpenConnection.
        /// </summary>
        private bool _ConnectionLost = false;
        /// <summary>
        /// Stamped after each ReceiveFrom call that does not throw; SendAndReceive measures the
        /// pause before the next send from it, and starting at MinValue makes the first computed
        /// delay negative, so there is no wait.
        /// </summary>
        private DateTime _LatestPacketSent = DateTime.MinValue;
        /// <summary>
        /// Minimum gap in ms between a reply and the next send; with 0 the computed delay is never
        /// positive.
        /// </summary>
        private int _MinPauseBetweenPacketsMSec = 0;


        public object ChannelSettings
        {
            get { return _ChannelSettings; }
            set
            {
                try
                {
                    // A value of another type makes the cast throw InvalidCastException, which is
                    // rethrown to the caller; a null value is stored as is.
                    _ChannelSettings = (TelrevexSocketSettings)value;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public bool IsOpen
        {
            // Requires both a stored socket and the flag, so the socket field alone does not mean
            // the channel is usable.
            get { return (_ClientSocket != null) && _IsOpen; }
        }

        public bool ConnectionLost
        {
            get { return _ConnectionLost; }
        }
        /// <summary>
        /// Opens communication channel with parameters from settings object
        /// </summary>
        /// <returns>The open connection.</returns>
        public bool OpenConnection()
        {
            bool Result = false;
            _ConnectionLost = false;
            try
            {
                _Log.DebugFormat("Trying OpenConnection with {0} Port={1}", _ChannelSettings.ServerIPAddressString, _ChannelSettings.Port);
                lock (_LockObj)
                {
                    // The new socket and endpoint are built in locals and copied to the fields
                    // only on success, so a failed attempt leaves the previous socket and endpoint
                    // fields in place.
                    Socket _CS = new Socket(_ChannelSettings.ServerIPAddress.AddressFamily, _ChannelSettings._socketType, _ChannelSettings._protocolType);
                    EndPoint _SEP = new IPEndPoint(_ChannelSettings.ServerIPAddress, _ChannelSettings.Port);
                    switch (_ChannelSettings._protocolType)
                    {
                        case ProtocolType.Tcp:
                            // For TCP a failed ping skips Connect and makes the open fail; an
                            // exception from Connect is caught below and returns false.
                            Result = ExecutePing();
                            if (Result)
                            {
                                _CS.ReceiveTimeout = _ChannelSettings.ReceiveTimeout;
                                _CS.Connect(_SEP);
                            }
                            break;
                        // Other protocols, such as UDP, need no connect step because Send
                        // addresses each datagram with SendTo, so the socket is usable at once.
                        default:
                            Result = true;
                            break;
                    }
                    if (Result)
                    {
                        _ClientSocket = _CS;
                        _ServerEndPoint = _SEP;
                    }
                    // Reached only when nothing threw, so a failed ping sets the flag to false,
                    // but an exception from Connect leaves the flag as it was.
                    _IsOpen = Result;
                }
            }
            catch (Exception ex)
            {
                Result = false;
                _Log.Error("Runtime error", ex);
            }
            _Log.DebugFormat("OpenConnection Result={0}", Result);
            return Result;
        }

        public bool OpenConnection(object pSettings)
        {
            try
            {
                // A wrong settings type throws here and is logged and rethrown, while failures
                // inside OpenConnection come back as false.
                ChannelSettings = pSettings;
                return OpenConnection();
            }
            catch (Exception ex)
            {
                _Log.Error("OpenConnection RunTimeError", ex);
                throw;
            }
        }

        /// <summary>
        /// Closes Open Channel
        /// </summary>
        /// <returns>Return true</returns>
        public bool CloseConnection()
        {
            // Errors from Close or Dispose are swallowed and the flag is cleared anyway, so the
            // method always returns true.
            try
            {
                _Log.Debug("CloseConnection");
                if (_ClientSocket != null)
                {
                    lock (_LockObj)
                    {
                        _ClientSocket.Close();
                        _ClientSocket.Dispose();
                        _ClientSocket = null;
                    }
                }
            }
            catch
            {
            }
            _IsOpen = false;
            return true;
        }

        public bool Send(byte[] pByteArray)
        {
            bool result = false;
            try
            {
                if (_IsOpen)
                {
                    lock (_LockObj)
                    {
                        _ClientSocket.SendTo(pByteArray, _ServerEndPoint);
                        // Succeeds on a connected TCP socket or on any non-TCP socket; a TCP
                        // socket that has lost its connection yields false.
                        result = _ClientSocket.Connected || _ClientSocket.ProtocolType != ProtocolType.Tcp;
                    }
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                // Socket errors add their SocketErrorCode to the logged message, other exceptions
                // log a plain message, and both return false.
                SocketException se = ex as SocketException;
                string errMSg = "Runtime error";
                if (se != null)
                {
                    SocketError se2 = se.SocketErrorCode;
                    errMSg += string.Format("(SocketErrorCode = {0})", se2);
                }
                _Log.ErrorFormat(errMSg, ex);
            }
            return result;
        }

        public byte[] SendAndReceive(byte[] pByteArray)
        {
            byte[] result = null;
            try
            {
                // A closed channel returns null without any attempt.
                if (_IsOpen)
                {
                    int repeatCount = 0;
                    // Each pass sends once, and passes repeat until a matching reply arrives or
                    // RepeatWhenFailedCount passes have run, so a count of 0 or 1 still makes one
                    // attempt.
                    do
                    {
                        repeatCount++;
                        lock (_LockObj)
                        {
                            #region predelaj pred posiljanjem na sledeci posiljanje
                            // Wait equals the minimum pause minus the time since the last reply,
                            // rounded to whole ms; for example, a 50 ms pause with 20 ms elapsed
                            // waits 30 ms, while more than 50 ms elapsed gives a negative value
                            // and no wait.
                            double delayMSec = Math.Round(_MinPauseBetweenPacketsMSec - (DateTime.Now - _LatestPacketSent).TotalMilliseconds, 0);
                            if (delayMSec > 0)
                            {
                                Task.Delay((int)delayMSec).Wait();
                            }
                            #endregion
                            // Send takes _LockObj again; C# locks are re-entrant for the thread
                            // that holds them, so this nested call does not block.
                            if (Send(pByteArray))
                            {
                                bool stayInLoop = false;
                                do
                                {
                                    stayInLoop = false;
                                    DateTime sendingDT = DateTime.Now;
                                    _ClientSocket.ReceiveTimeout = _ChannelSettings.ReceiveTimeout;
                                    // Sized to the socket's receive buffer so a whole datagram
                                    // fits.
                                    byte[] Receivedbuffer = new byte[_ClientSocket.ReceiveBufferSize];
                                    int receiveResult = -1;
                                    try
                                    {
                                        // ReceiveFrom overwrites _ServerEndPoint with the sender's
                                        // endpoint; a timeout or other error is swallowed and
                                        // leaves receiveResult at -1, which ends the inner loop
                                        // with no result, so the outer loop sends again.
                                        receiveResult = _ClientSocket.ReceiveFrom(Receivedbuffer, ref _ServerEndPoint);
                                        _LatestPacketSent = DateTime.Now;
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    if (receiveResult > 0) //something received
                                    {
                                        #region Kontrola vsebine prejetega paketa
                                        // A reply is accepted when its bytes 0, 2 and 3 equal the
                                        // request's, with byte 1 not compared, and only the
                                        // received length is copied out; a request shorter than
                                        // four bytes throws here and ends in the outer catch.
                                        if (Receivedbuffer[0].Equals(pByteArray[0]) &&
                                           Receivedbuffer[2].Equals(pByteArray[2]) &&
                                           Receivedbuffer[3].Equals(pByteArray[3]))
                                        {
                                            result = new byte[receiveResult];
                                            for (int i = 0; i < receiveResult; i++)
                                            {
                                                result[i] = Receivedbuffer[i];
                                            }
                                        }
                                        else
                                        {
                                            _Log.WarnFormat("Sent packet {0},{1},{2},{3} not match received packet {4},{5},{6},{7}"
                                                , pByteArray[0],
                                                pByteArray[1],
                                                pByteArray[2],
                                                pByteArray[3],
                                                Receivedbuffer[0],
                                                Receivedbuffer[1],
                                                Receivedbuffer[2],
                                                Receivedbuffer[3]);
                                            // A mismatched reply keeps the wait going only while
                                            // less than ReceiveTimeout ms have passed since this
                                            // receive started; for example, with 1000 ms a
                                            // mismatch after 200 ms reads again.
                                            if ((DateTime.Now - sendingDT).TotalMilliseconds < _ChannelSettings.ReceiveTimeout)
                                            {
                                                stayInLoop = true;
                                            }
                                        }
                                        #endregion
                                    }
                                } while (stayInLoop);
                            }
                            else
                            {
                                // A failed send marks the connection lost and forces repeatCount
                                // to the limit, so the outer loop ends after this pass.
                                _ConnectionLost = true;
                                repeatCount = _ChannelSettings.RepeatWhenFailedCount;
                            }
                        }
                    } while (repeatCount < _ChannelSettings.RepeatWhenFailedCount && result == null);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the method returns null, since result is set only after a
                // full match.
                _Log.Error("Send RunTimeError", ex);
            }
            return result;
        }

        /// <summary>
        /// Sends one ICMP echo to the server address; any status other than Success, or an
        /// exception, gives false.
        /// </summary>
        private bool ExecutePing()
        {
            bool Result = false;
            try
            {
                System.Net.NetworkInformation.Ping myPing = new System.Net.NetworkInformation.Ping();
                System.Net.NetworkInformation.PingReply reply = myPing.Send(_ChannelSettings.ServerIPAddress);
                switch (reply.Status)
                {
                    case System.Net.NetworkInformation.IPStatus.Success:
                        Result = true;
                        break;

                    default:
                        _Log.WarnFormat("PingReplay status = {0}", reply.Status);
                        Result = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
            return Result;
        }

        /// <summary>
        /// Closes and then reopens with the current settings; CloseConnection always returns true,
        /// so the result is that of OpenConnection.
        /// </summary>
        private bool RestoreConnection()
        {
            bool Result = false;
            try
            {
                Result = CloseConnection();
                if (Result)
                {
                    Result = OpenConnection();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                Result = false;
            }
            return Result;
        }
    }
}
