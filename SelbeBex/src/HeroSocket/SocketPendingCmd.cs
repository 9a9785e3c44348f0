using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace SelbeBex.HeroSocket
{
    /// <summary>
    /// Key of a sent command waiting for its acknowledge or reply: the socket and the packet id.
    /// </summary>
    public struct SocketPendingCommandKey
    {
        public readonly Socket Sender;
        public readonly Byte PacketID;

        public SocketPendingCommandKey(Socket pSender, Byte pPacketID)
        {
            Sender = pSender;
            PacketID = pPacketID;
        }
    }

    /// <summary>
    /// A sent command waiting for its acknowledge and, when asked, its reply.
    /// </summary>
    public class SocketPendingCmd
    {
        public SocketCmdSendResult _PendingCmd;
        private readonly ManualResetEvent _AckEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _ReplyEvent = new ManualResetEvent(false);
        private bool _Aborted = false;

        public SocketPendingCmd(SocketCmdSendResult pPendingCmd)
        {
            _PendingCmd = pPendingCmd;
        }

        public void AckReceived(SocketCmdBaseClass pAck)
        {
            _PendingCmd.AckCommand = pAck;
            _AckEvent.Set();
        }

        public void ReplyReceived(SocketCmdBaseClass pReply)
        {
            _PendingCmd.ReplyCommand = pReply;
            _ReplyEvent.Set();
        }

        /// <summary>Waits for the acknowledge; the result becomes Done, AckTimeOut or Aborted.</summary>
        public bool WaitForAck(int pTimeOut)
        {
            bool vAcknowledged = _AckEvent.WaitOne(pTimeOut) && !_Aborted;
            _PendingCmd.Result = vAcknowledged ? E_SocketSendResult.Done : (_Aborted ? E_SocketSendResult.Aborted : E_SocketSendResult.AckTimeOut);
            return vAcknowledged;
        }

        /// <summary>Waits for the reply (the command's ReplyTimeOut); the result becomes Done, ReplyTimeOut or Aborted.</summary>
        public void WaitForReply()
        {
            bool vReplied = _ReplyEvent.WaitOne(_PendingCmd.Command.ReplyTimeOut) && !_Aborted;
            _PendingCmd.Result = vReplied ? E_SocketSendResult.Done : (_Aborted ? E_SocketSendResult.Aborted : E_SocketSendResult.ReplyTimeOut);
        }

        /// <summary>Stops the waits at once with the result Aborted.</summary>
        public void AbortPendingCommand()
        {
            _Aborted = true;
            _AckEvent.Set();
            _ReplyEvent.Set();
        }
    }

    /// <summary>
    /// The commands waiting for an answer; shared by the sending and the receiving threads. Adding
    /// a key already there replaces the old entry (packet ids are reused).
    /// </summary>
    public class SocketPendingCmdList : Dictionary<SocketPendingCommandKey, SocketPendingCmd>
    {
        public new SocketPendingCmd this[SocketPendingCommandKey pKey]
        {
            get { lock (this) { return base[pKey]; } }
        }

        public new void Add(SocketPendingCommandKey pKey, SocketPendingCmd pCmd)
        {
            lock (this) { base[pKey] = pCmd; }
        }

        public new bool Remove(SocketPendingCommandKey pKey)
        {
            lock (this) { return base.Remove(pKey); }
        }

        public new List<SocketPendingCmd> Values
        {
            get { lock (this) { return new List<SocketPendingCmd>(base.Values); } }
        }
    }
}
