using System;
using System.Net.Sockets;

namespace SelbeBex.HeroSocket
{
    /// <summary>
    /// Outcome of sending a command, from the least to the most severe (a server sending to all its
    /// clients keeps the most severe).
    /// </summary>
    public enum E_SocketSendResult
    {
        NotSent = 0,
        Done,
        Aborted,
        AckTimeOut,
        ReplyTimeOut,
        ErrorDuringSending
    }

    public class SocketCmdSendResult
    {
        public SocketCmdSendResult(Socket pSender, SocketCmdBaseClass pCommand)
        {
            Sender = pSender;
            Command = pCommand;
            Result = E_SocketSendResult.NotSent;
        }

        public Socket Sender { get; private set; }

        public SocketCmdBaseClass Command { get; private set; }

        public E_SocketSendResult Result { get; set; }

        public SocketCmdBaseClass AckCommand { get; set; }

        public SocketCmdBaseClass ReplyCommand { get; set; }

        public Exception RuntTimeErrorException { get; set; }
    }
}
