using System;
using System.Net.Sockets;

namespace SelbeBex.HeroSocket
{
    public delegate void SocketDataReceivedEventHandler(object sender, SocketDataReceivedEventArgs e);

    public delegate void SocketClientConnectionEventHandler(object sender, SocketClientConnectionEventArgs e);

    /// <summary>
    /// A packet being received from a socket. DataBuffer is sized to the bytes the packet still
    /// misses, so one read never takes bytes of the next packet.
    /// </summary>
    public class SocketDataReceivedEventArgs : EventArgs
    {
        private byte[] _DataBuffer = null;

        public SocketDataReceivedEventArgs(Socket pFromSocket)
        {
            FromSocket = pFromSocket;
            Command = new SocketCmdBaseClass();
            ReceivedDateTime = DateTime.Now;
        }

        public Socket FromSocket { get; private set; }

        public SocketCmdBaseClass Command { get; private set; }

        public DateTime ReceivedDateTime { get; set; }

        public byte[] DataBuffer
        {
            get
            {
                int vMissing = Math.Max(Command.MissingBytes, 1);
                if (_DataBuffer == null || _DataBuffer.Length != vMissing)
                    _DataBuffer = new byte[vMissing];
                return _DataBuffer;
            }
        }
    }

    public class SocketClientConnectionEventArgs : EventArgs
    {
        public SocketClientConnectionEventArgs(Socket pClientSocket, int pClientListIndex)
        {
            ClientSocket = pClientSocket;
            ClientListIndex = pClientListIndex;
        }

        public Socket ClientSocket { get; private set; }

        /// <summary>Index in the server's client list; -1 once the client is removed from it.</summary>
        public int ClientListIndex { get; set; }
    }
}
