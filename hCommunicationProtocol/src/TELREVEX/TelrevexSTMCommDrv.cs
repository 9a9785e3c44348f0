/*
 * Drives a board over an ICommunicationChannel with a request/reply packet protocol.
 * OpenConnection opens the channel and then validates it by reading the version area into
 * _Version. SendPacket uses _Version to decide which commands may be sent and to build and parse
 * every frame. Each higher-level operation (chunked area reads and writes, EEPROM save, boot
 * enable, reset, CAN writes and reads, FPGA command and data) builds a TelrevexSTMSendPacketArgs
 * and goes through SendPacket, which serializes the exchange under a static lock and checks that
 * the reply echoes the request. Failures come back as E_TelrevexSTMErrorCodes, false or null
 * rather than exceptions. CloseConnection clears _Version and releases the CAN reading service, so
 * a reopen must validate again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using hCommunicationProtocol.Virtual;

using velveVex;


namespace hCommunicationProtocol.TELREVEX
    {
    /// <summary>
    /// TelrevexSTM communication class
    /// </summary>
    public class TelrevexSTMCommDrv : INotifyPropertyChanged
        {
        #region private constants and fields

        /// <summary>
        /// Message logger
        /// </summary>
        private static ILog _Log = LogManager.GetLogger("TelrevexSTMCommDrv");

        /// <summary>
        /// Lock object
        /// </summary>
        private static object _LockObj = new object();

        /// <summary>
        /// Minimum time in mSec between a can-read and canwrite operation towards the same can-bus packet
        /// </summary>
        private int _InterCanbusPacketReadWriteOperationMinTimeMsec = 250;

        /// <summary>
        /// Expiring timeout for can message reading
        /// </summary>
        private int _CanbusReceiveReplyExpiringTimeOutMSec = 2500;

        /// <summary>
        /// Wait timeout for can message reading sync
        /// </summary>
        private int _CanbusReceiveReplyTimeOutMSec = 3500;

        /// <summary>
        /// Longest wait in mSec for a PCPSimultaneous board's FPGA to report a nonzero revision
        /// </summary>
        private const int FPGARevisionWaitTimeOutMSec = 10000;

        /// <summary>
        /// Parsed version area of the connected board. It is null before the first RefreshVersion
        /// and after CloseConnection, and while it is null SendPacket refuses every command except
        /// READ_VERSION. It is also passed to the frame build and parse calls, so its contents
        /// shape every packet.
        /// </summary>
        private TelrevexSTMGetVersionResult _Version;

        /// <summary>
        /// Created lazily by ManagedReadCanMessageDataAsync under _LockObj, and disposed and nulled
        /// by CloseConnection, so the next managed read builds a fresh one.
        /// </summary>
        private TelrevexReadCanDataSynchronizationService _ReadCanDataService;

        /// <summary>
        /// Channel used for every exchange. OpenConnection(pCommChannel) writes this field
        /// directly, so that path raises no CommChannel change notification.
        /// </summary>
        private ICommunicationChannel _CommChannel;

        #endregion // private constants and fields

        #region public properties


        /// <summary>
        /// Gets the CAN message reading service
        /// </summary>
        public TelrevexReadCanDataSynchronizationService ReadCanDataService
            {
            get
                {
                return _ReadCanDataService;
                }
            }

        /// <summary>
        /// Get / Sets the CommChannel object (SIM, COM port, UDP, TCP, LXIBUS etc.)
        /// </summary>
        public ICommunicationChannel CommChannel
            {
            get
                {
                return _CommChannel; 
                }
            // Assigning the same instance again is ignored, so PropertyChanged fires only on a
            // real change; the timeout setters below follow the same rule.
            set
                {
                if (_CommChannel != value)
                    {
                    _CommChannel = value;
                    OnPropertyChanged("CommChannel");
                    }
                }
            }

        /// <summary>
        /// Gets the info on current product & software version
        /// </summary>
        public TelrevexSTMGetVersionResult Version
            {
            get
                {
                return _Version;
                }
            }

        /// <summary>
        /// Minimum time in mSec between a can-read and canwrite operation towards the same can-bus packet
        /// </summary>
        public int InterCanbusPacketReadWriteOperationMinTimeMsec
            {
            get
                {
                return _InterCanbusPacketReadWriteOperationMinTimeMsec;
                }
            set
                {
                if (_InterCanbusPacketReadWriteOperationMinTimeMsec != value)
                    {
                    _InterCanbusPacketReadWriteOperationMinTimeMsec = value;
                    OnPropertyChanged("InterCanbusPacketReadWriteOperationMinTimeMsec");
                    }
                }
            }

        /// <summary>
        /// Expiring timeout for can message reading
        /// </summary>
        public int CanbusReceiveReplyExpiringTimeOutMSec
            {
            get
                {
                return _CanbusReceiveReplyExpiringTimeOutMSec;
                }
            set
                {
                if (_CanbusReceiveReplyExpiringTimeOutMSec != value)
                    {
                    _CanbusReceiveReplyExpiringTimeOutMSec = value;
                    OnPropertyChanged("CanbusReceiveReplyExpiringTimeOutMSec");
                    }
                }
            }

        /// <summary>
        /// Timeout for can message reading 
        /// </summary>
        public int CanbusReceiveReplyTimeOutMSec
            {
            get
                {
                return _CanbusReceiveReplyTimeOutMSec;
                }
            set
                {
                if (_CanbusReceiveReplyTimeOutMSec != value)
                    {
                    _CanbusReceiveReplyTimeOutMSec = value;
                    OnPropertyChanged("CanbusReceiveReplyTimeOutMSec");
                    }
                }
            }

        #endregion // public properties
        #region public methods

        /// <summary>
        /// Opens the connection to peer via the set communication channel
        /// </summary>
        /// <returns></returns>
        public bool OpenConnection()
            {
            // Stays false when no channel is set, when the channel refuses to open, or when
            // validation fails.
            bool l_Ret = false;
            try
                {
                _Log.Debug("OpenConnection started");
                if (_CommChannel != null)
                    {
                    // first try to open communication channel
                    if (_CommChannel.IsOpen)
                        {
                        // An already open channel is reused as is, but it still goes through
                        // validation below.
                        l_Ret = true;
                        }
                    else
                        {
                        // The return value of the channel's own OpenConnection decides whether
                        // validation is attempted at all.
                        l_Ret = _CommChannel.OpenConnection();
                        }

                    if (l_Ret)
                        {
                        // now check validity (TelrevexSTM protocol required)
                        if (!ValidateConnection())
                            {
                            _Log.Debug("ValidateConnection failed");
                            // The channel is closed on failed validation even if it was already
                            // open before this call, so a caller's open channel can end up closed
                            // here.
                            _CommChannel.CloseConnection();
                            l_Ret = false;
                            }
                        }
                    }
                _Log.DebugFormat("OpenConnection result: {0}", l_Ret);
                }
            catch (Exception e)
                {
                // An exception leaves l_Ret at whatever it held when thrown; nothing closes the
                // channel on this path.
                _Log.Error("OpenConnection failed", e);
                }

            return l_Ret;
            }

        /// <summary>
        /// Opens a comm channel and uses it to initialize TelrevexSTM communication
        /// </summary>
        /// <param name="pCommChannel"></param>
        /// <returns></returns>
        public bool OpenConnection(ICommunicationChannel pCommChannel)
            {
            bool l_Ret = false;
            try
                {
                // Replaces the channel without comparing to the old one and without closing it;
                // the old channel is left as it was.
                _CommChannel = pCommChannel;
                l_Ret = OpenConnection();
                }
            catch (Exception e)
                {
                _Log.Error("Runtime error", e);
                }
            return l_Ret;
            }

        /// <summary>
        /// Vlaidates connections using current opened CommChannel
        /// </summary>
        /// <returns></returns>
        public bool ValidateConnection()
            {
            bool l_Ret = false;
            try
                {
                // Validation waits for a nonzero FPGA revision on PCPSimultaneous boards, at most
                // FPGARevisionWaitTimeOutMSec, so OpenConnection also returns for a board whose
                // FPGA is not yet programmed.
                l_Ret = RefreshVersion(true);
                }
            catch (Exception e)
                {
                _Log.Error("Runtime error", e);
                l_Ret = false;
                }
            return l_Ret;
            }

        /// <summary>
        /// Reads the version area with READ_VERSION and parses it into a fresh _Version. With
        /// pWaitForFPGA set and a PCPSimultaneous board it keeps rereading while the FPGA revision
        /// is zero. Returns the parse result of the last read, or false on an exception.
        /// </summary>
        public bool RefreshVersion(bool pWaitForFPGA)
            {
            bool l_Ret = false;
            try
                {
                bool l_Loop = true;
                // Start time for the FPGA wait. DateTime.Now is wall-clock time, so the elapsed
                // check below follows any system clock change.
                DateTime l_Start = DateTime.Now;
                while (l_Loop)
                    {
                    // A new object on each pass means no field from an earlier read survives into
                    // the next parse. It also makes _Version non-null for the ReadArea call below;
                    // READ_VERSION itself needs no version, but the frame is built with this empty
                    // object.
                    _Version = new TelrevexSTMGetVersionResult();
                    // TELREVEXAddress 0 and SAETNOfBytes define the area to fetch. ReadArea splits
                    // it into as many packets as the area args report and concatenates the data in
                    // order.
                    TelrevexSTMReadAreaResult result = this.ReadArea(
                        new TelrevexSTMReadAreaArgs()
                            {
                            TELREVEXAddress = 0,
                            SAETNOfBytes = TelrevexSTMGetVersionResult.SAETNOfBytes,
                            },
                        E_TelrevexSTMCmds.READ_VERSION);
                    // Only the outcome of this parse is returned. After a timeout on a board whose
                    // revision stayed zero, true can still come back with FPGARevisionNumber still
                    // 0.
                    l_Ret = _Version.FromTELREVEXByteArray(result);
                    // notify changes to protocol Version
                    this.OnPropertyChanged("Version");
                    // now ckeck FPGA revision number
                    if (pWaitForFPGA)
                        {
                        // Non-PCPSimultaneous boards end the loop after one read whatever their
                        // revision number.
                        if (_Version.BoardType == E_BoardType.PCPSimultaneous)
                            {
                            // Only a PCPSimultaneous board whose FPGA revision reads as zero
                            // repeats the loop. The whole version area is read again every 250 ms
                            // until a nonzero revision arrives, FPGARevisionWaitTimeOutMSec has
                            // passed or an exception ends the loop.
                            if (_Version.FPGARevisionNumber == 0 && (DateTime.Now - l_Start).TotalMilliseconds < FPGARevisionWaitTimeOutMSec)
                                {
                                // Blocks the calling thread. With the 10000 ms limit and 250 ms
                                // pauses, a board stuck at revision zero is read about forty
                                // times, fewer if each read itself takes time, and a Version
                                // notification is raised on every pass.
                                Task.Delay(250).Wait();
                                }
                            else
                                {
                                l_Loop = false;
                                }
                            }
                        else
                            {
                            l_Loop = false;
                            }
                        }
                    else
                        {
                        l_Loop = false;
                        }
                    }
                }
            catch (Exception e)
                {
                _Log.Error("Runtime error", e);
                // On an exception _Version keeps the object created on this pass, so it is
                // non-null even though the read failed.
                l_Ret = false;
                }
            return l_Ret;
            }

        /// <summary>
        /// Closes the connection to peer and releases the CAN message reading service
        /// </summary>
        /// <returns></returns>
        public bool CloseConnection()
            {
            bool l_Ret = false;
            try
                {
                // With no channel nothing is cleared, the reading service is left in place and
                // false is returned.
                if (_CommChannel != null)
                    {
                    if (_Version != null)
                        {
                        // Clearing the version first makes every version-gated command fail with
                        // DataFormatError until a new RefreshVersion succeeds.
                        _Version = null;
                        }
                    // The result of closing the channel is what this method returns; disposing the
                    // reading service below does not change it.
                    l_Ret = _CommChannel.CloseConnection();
                    if (_ReadCanDataService != null)
                        {
                        // Disposal happens after the channel is closed, so the service does not
                        // start new exchanges on a channel that is still open.
                        _ReadCanDataService.Dispose();
                        _ReadCanDataService = null;
                        }
                    _Log.Debug("Connection properly closed");
                    }
                }
            catch (Exception e)
                {
                _Log.Error("Runtime error", e);
                }
            return l_Ret;
            }

        /// <summary>
        /// Sends one request frame and waits for its reply. The command must be allowed by the
        /// current _Version state and the channel must be open. The reply is parsed and its command
        /// and address are compared with the request, and for most commands its length as well. The
        /// outcome is given only through ErrorCode; exceptions are logged and turned into
        /// RunTimeError.
        /// </summary>
        public TelrevexSTMSendPacketResult SendPacket(TelrevexSTMSendPacketArgs pArgs)
            {
            // The result object is created up front so every path, including the catch, returns a
            // non-null result with an ErrorCode set.
            TelrevexSTMSendPacketResult l_Ret = new TelrevexSTMSendPacketResult();
            try
                {
                if (_CommChannel != null && _CommChannel.IsOpen)
                    {
                    bool l_Send = false;

                    // Any command not named in this switch leaves l_Send false and ends as
                    // DataFormatError without touching the channel.
                    switch (pArgs.Command)
                        {
                        // commands that can be sent also without _Version
                        case E_TelrevexSTMCmds.READ_VERSION:
                            l_Send = true;
                            break;
                        // commands that need _Version to be sent
                        case E_TelrevexSTMCmds.READ_RAM:
                        case E_TelrevexSTMCmds.BOOT_EN:
                        case E_TelrevexSTMCmds.FPGA_CMD:
                        case E_TelrevexSTMCmds.FPGA_DATA:
                        case E_TelrevexSTMCmds.READ_TELREVEX_TEST:
                        case E_TelrevexSTMCmds.RESET_BOARD:
                            l_Send = (_Version != null);
                            break;
                        // commands that need _Version to be sent and data that are > 0 bytes
                        case E_TelrevexSTMCmds.WRITE_RAM:
                        case E_TelrevexSTMCmds.SAVE_DATA:
                        case E_TelrevexSTMCmds.WRITE_TELREVEX_TEST:
                            // A null Data list throws here and is reported as RunTimeError; an
                            // empty one is rejected as DataFormatError.
                            l_Send = (_Version != null && pArgs.Data.Count > 0);
                            break;
                        // commands whose data length doesn't care _Version
                        case E_TelrevexSTMCmds.WRITE_CAN:
                        case E_TelrevexSTMCmds.READ_CAN:
                            l_Send = (_Version != null);
                            break;
                        }

                    if (l_Send)
                        {
                        byte[] l_Reply = null;
                        // _LockObj is static, so exchanges from every instance of this driver in
                        // the process are serialized, and managed CAN reads share the same lock
                        // for creating their service. Only the send and receive are inside it;
                        // parsing happens outside.
                        lock (_LockObj)
                            {
                            // The full frame is built from the request with the current _Version,
                            // so any change to version-dependent framing shows up in both this
                            // call and the parse below.
                            l_Reply = this._CommChannel.SendAndReceive(pArgs.GetFullByteList(this._Version).ToArray());
                            }
                        if (l_Reply != null && l_Reply.Length > 0)
                            {
                            // The parser's own error code is kept when parsing fails, so a caller
                            // sees that code rather than ReplyNotMatch.
                            l_Ret.ErrorCode = l_Ret.GetFromFullByteList(l_Reply, this._Version);
                            if (l_Ret.Successful)
                                {
                                bool l_MatchLenght = pArgs.Lenght.Equals(l_Ret.Lenght);
                                // For READ_CAN, WRITE_CAN and FPGA_CMD the reply length is not
                                // compared; command and address must still match.
                                if (pArgs.Command == E_TelrevexSTMCmds.READ_CAN || pArgs.Command == E_TelrevexSTMCmds.WRITE_CAN || pArgs.Command == E_TelrevexSTMCmds.FPGA_CMD) 
                                    {
                                    l_MatchLenght = true;
                                    }
                                // Example: a READ_RAM request at address 10 that gets a READ_RAM
                                // reply at address 10 with the same length completes normally,
                                // while a reply at address 12 becomes ReplyNotMatch even though it
                                // parsed correctly.
                                if ((pArgs.Command.Equals(l_Ret.Command) && pArgs.Address.Equals(l_Ret.Address)) && l_MatchLenght)
                                    {
                                    l_Ret.ErrorCode = E_TelrevexSTMErrorCodes.NormalCompletation;
                                    }
                                else
                                    {
                                    l_Ret.ErrorCode = E_TelrevexSTMErrorCodes.ReplyNotMatch;
                                    _Log.WarnFormat("Received packet ({0},{1},{2}) not match sent packet ({3},{4},{5})", l_Ret.Command, l_Ret.Address, l_Ret.Lenght, pArgs.Command,pArgs.Address,pArgs.Lenght);
                                    }
                                }
                            else
                                {
                                _Log.WarnFormat("GetFromFullByteList failed for packet {0},{1},{2}", pArgs.Command, pArgs.Address, pArgs.Lenght);
                                }
                            }
                        else
                            {
                            // An empty or null reply is split into two codes: CommunicationLost
                            // when the channel reports a lost connection, otherwise
                            // NoAnswerReceived.
                            if (_CommChannel.ConnectionLost)
                                {
                                l_Ret.ErrorCode = E_TelrevexSTMErrorCodes.CommunicationLost;
                                }
                            else
                                {
                                l_Ret.ErrorCode = E_TelrevexSTMErrorCodes.NoAnswerReceived;
                                }
                            _Log.WarnFormat("Packet reception failed ({0},{1},{2};ErrorCode = {3})", pArgs.Command, pArgs.Address, pArgs.Lenght, l_Ret.ErrorCode);
                            }
                        }
                    else
                        {
                        // Reached for unknown commands, for a missing _Version, or for a write
                        // command with no data.
                        l_Ret.ErrorCode = E_TelrevexSTMErrorCodes.DataFormatError;
                        }
                    }
                else
                    {
                    // A null or closed channel is reported without any attempt to open it.
                    l_Ret.ErrorCode = E_TelrevexSTMErrorCodes.NoCommunicationChannel;
                    }
                }
            catch (Exception e)
                {
                _Log.Error("SendPacket error", e);
                l_Ret.ErrorCode = E_TelrevexSTMErrorCodes.RunTimeError;
                }

            return l_Ret;
            }

        /// <summary>
        /// Request to EEProm saving
        /// </summary>
        /// <param name="pIndex"></param>
        /// <returns></returns>
        public E_TelrevexSTMErrorCodes SaveDataOnEEProm(E_TelrevexSTMEEPromSections pIndex)
            {
            // Undefined is what comes back for a section that is neither one of the listed AA40
            // sections nor Broadcast, and in that case nothing is sent.
            E_TelrevexSTMErrorCodes l_Ret = E_TelrevexSTMErrorCodes.Undefined;
            try
                {
                if ((pIndex == E_TelrevexSTMEEPromSections.AA40_MAIN) || 
                    (pIndex == E_TelrevexSTMEEPromSections.AA40_CAL20V) ||
                    (pIndex == E_TelrevexSTMEEPromSections.AA40_CAL20V1) ||
                    (pIndex == E_TelrevexSTMEEPromSections.AA40_CAL40V) ||
                    (pIndex == E_TelrevexSTMEEPromSections.AA40_CAL40V1) ||
                    (pIndex == E_TelrevexSTMEEPromSections.AA40_CAL200V) ||
                    (pIndex == E_TelrevexSTMEEPromSections.AA40_CAL200V1))
                    {
                    TelrevexSTMAreaPacketElements l_PacketInfo = new TelrevexSTMAreaPacketElements();
                    // Fixed address for the save request; the section number is sent as the single
                    // data byte below.
                    l_PacketInfo.Address = new TelrevexSTMAreaAddressDefinition(0, 56);
                    l_PacketInfo.Data = new Byte[] { (byte)pIndex };
                    TelrevexSTMSendPacketArgs l_ArgsSendPacket = new TelrevexSTMSendPacketArgs(E_TelrevexSTMCmds.SAVE_DATA, l_PacketInfo);
                    l_Ret = this.SendPacket(l_ArgsSendPacket).ErrorCode;
                    }
                else
                    {
                    if (pIndex == E_TelrevexSTMEEPromSections.Broadcast)
                        {
                        // Distinct removes duplicate numeric values, so enum aliases are saved
                        // only once.
                        Array l_Values = Enum.GetValues(typeof(E_TelrevexSTMEEPromSections)).Cast<E_TelrevexSTMEEPromSections>().Distinct().ToArray();
                        E_TelrevexSTMEEPromSections l_CurrItem = E_TelrevexSTMEEPromSections.Broadcast;
                        for (int i = 0; i < l_Values.Length; ++i)
                            {
                            l_CurrItem = (E_TelrevexSTMEEPromSections)l_Values.GetValue(i);
                            if (l_CurrItem != E_TelrevexSTMEEPromSections.Broadcast)
                                {
                                // Each non-Broadcast value goes through this method again in enum
                                // order. A value outside the listed sections returns Undefined,
                                // and since that is not NormalCompletation it stops the loop like
                                // a real failure does.
                                l_Ret = this.SaveDataOnEEProm(l_CurrItem);
                                if (l_Ret != E_TelrevexSTMErrorCodes.NormalCompletation)
                                    {
                                    // Sections after the first failure are not saved, and the
                                    // failing code becomes the method result.
                                    break;
                                    }
                                }
                            }
                        }
                    }
                }
            catch (Exception e)
                {
                // Errors from SendPacket come back as codes; this catch covers exceptions while
                // building the packet or enumerating sections.
                l_Ret = E_TelrevexSTMErrorCodes.RunTimeError;
                _Log.Error("SaveDataOnEEProm Failed", e);
                }
            return l_Ret;
            }

        /// <summary>
        /// Request to Boot Mode activation
        /// </summary>
        /// <returns></returns>
        public E_TelrevexSTMErrorCodes EnableBootloader()
            {
            E_TelrevexSTMErrorCodes l_Ret = E_TelrevexSTMErrorCodes.Undefined;
            try
                {
                TelrevexSTMAreaPacketElements l_PacketInfo = new TelrevexSTMAreaPacketElements();
                // Address and one zero data byte give the frame the area shape that SendPacket and
                // the frame builder expect; BOOT_EN needs only a valid _Version to be sent.
                l_PacketInfo.Address = new TelrevexSTMAreaAddressDefinition(0, (byte)1);
                l_PacketInfo.Data = new Byte[1];
                TelrevexSTMSendPacketArgs l_ArgsSendPacket = new TelrevexSTMSendPacketArgs(E_TelrevexSTMCmds.BOOT_EN, l_PacketInfo);
                l_Ret = this.SendPacket(l_ArgsSendPacket).ErrorCode;
                }
            catch (Exception e)
                {
                l_Ret = E_TelrevexSTMErrorCodes.RunTimeError;
                _Log.Error("EnableBootloader Failed", e);
                }
            return l_Ret;
            }

        /// <summary>
        /// Request to board reset
        /// </summary>
        /// <returns></returns>
        public E_TelrevexSTMErrorCodes ResetBoard()
            {
            E_TelrevexSTMErrorCodes l_Ret = E_TelrevexSTMErrorCodes.Undefined;
            try
                {
                TelrevexSTMAreaPacketElements l_PacketInfo = new TelrevexSTMAreaPacketElements();
                l_PacketInfo.Address = new TelrevexSTMAreaAddressDefinition(0, (byte)1);
                l_PacketInfo.Data = new Byte[1];
                // Same one-byte frame as EnableBootloader, sent with RESET_BOARD. Whether a reply
                // arrives depends on the board, and a missing reply is reported as
                // NoAnswerReceived.
                TelrevexSTMSendPacketArgs l_ArgsSendPacket = new TelrevexSTMSendPacketArgs(E_TelrevexSTMCmds.RESET_BOARD, l_PacketInfo);
                l_Ret = this.SendPacket(l_ArgsSendPacket).ErrorCode;
                }
            catch (Exception e)
                {
                l_Ret = E_TelrevexSTMErrorCodes.RunTimeError;
                _Log.Error("ResetBoard Failed", e);
                }
            return l_Ret;
            }

        /// <summary>
        /// Defines an area of TelrevexSTM storage memory to be written and requests a write operation
        /// if specified area needs multiple transfers, requests will be done
        /// TelrevexSTM must be initialized before calling this method!
        /// </summary>
        /// <param name="pArgs"></param>
        /// <returns></returns>
        public E_TelrevexSTMErrorCodes WriteArea(TelrevexSTMWriteAreaArgs pArgs)
            {
            // The plain overload always writes RAM; use the two-argument form for SAVE_DATA or
            // WRITE_TELREVEX_TEST.
            return WriteArea(pArgs, E_TelrevexSTMCmds.WRITE_RAM);
            }

        /// <summary>
        /// Defines an area of TelrevexSTM storage memory to be written and requests a write operation
        /// if specified area needs multiple transfers, requests will be done
        /// TelrevexSTM must be initialized before calling this method!
        /// </summary>
        /// <param name="pArgs"></param>
        /// <param name="pCmd"></param>
        /// <returns></returns>
        public E_TelrevexSTMErrorCodes WriteArea(TelrevexSTMWriteAreaArgs pArgs, E_TelrevexSTMCmds pCmd)
            {
            E_TelrevexSTMErrorCodes l_Ret = E_TelrevexSTMErrorCodes.Undefined;
            try
                {
                // Any other command returns Undefined without sending anything.
                if (pCmd == E_TelrevexSTMCmds.WRITE_RAM || pCmd == E_TelrevexSTMCmds.SAVE_DATA || pCmd == E_TelrevexSTMCmds.WRITE_TELREVEX_TEST)
                    {
                    // Packet count comes from the area args, and each chunk is built with that
                    // count and its index. A count of zero sends nothing and returns Undefined.
                    int l_N = pArgs.SendPacketCount;
                    for (int i = 0; i < l_N; ++i)
                        {
                        TelrevexSTMSendPacketArgs l_ArgsSendPacket = new TelrevexSTMSendPacketArgs(pCmd, pArgs.GetPacketAreaElements(l_N, i));
                        l_Ret = this.SendPacket(l_ArgsSendPacket).ErrorCode;
                        // Writing stops at the first failed chunk, so earlier chunks stay written
                        // on the board and the returned code is that of the failing chunk.
                        if (l_Ret != E_TelrevexSTMErrorCodes.NormalCompletation)
                            {
                            break;
                            }
                        }
                    }
                }
            catch (Exception e)
                {
                l_Ret = E_TelrevexSTMErrorCodes.RunTimeError;
                _Log.Error("WriteArea failed", e);
                }
            return l_Ret;
            }
        
        /// <summary>
        /// Gets an area of TelrevexSTM storage memory
        /// if specified area needs multiple transfers, requests will be done
        /// TelrevexSTM must be initialized before calling this method!
        /// </summary>
        /// <param name="pArea">Area start address and # of bytes</param>
        /// <returns></returns>
        public TelrevexSTMReadAreaResult ReadArea(TelrevexSTMReadAreaArgs pArea)
            {
            try
                {
                // Fixed to READ_RAM; the version read in RefreshVersion uses the two-argument
                // overload with READ_VERSION.
                return this.ReadArea(pArea, E_TelrevexSTMCmds.READ_RAM);
                }
            catch (Exception e)
                {
                throw e;
                }
            }

        /// <summary>
        /// Gets an area of TelrevexSTM storage memory
        /// if specified area needs multiple transfers, requests will be done
        /// TelrevexSTM must be initialized before calling this method!
        /// </summary>
        /// <param name="pArea">Area start address and # of bytes</param>
        /// <param name="pCmd"></param>
        /// <returns></returns>
        public TelrevexSTMReadAreaResult ReadArea(TelrevexSTMReadAreaArgs pArea, E_TelrevexSTMCmds pCmd)
            {
            TelrevexSTMReadAreaResult l_Ret = null;
            try
                {
                // The result starts at the requested address with zero bytes, so a command outside
                // the read set returns an empty result with no packet sent.
                l_Ret = new TelrevexSTMReadAreaResult(pArea.TELREVEXAddress, 0);
                if (pCmd == E_TelrevexSTMCmds.READ_RAM || pCmd == E_TelrevexSTMCmds.READ_VERSION || pCmd == E_TelrevexSTMCmds.READ_TELREVEX_TEST)
                    {
                    // Each packet reads one address slice taken from the area args by index, and
                    // replies are appended in request order.
                    int l_N = pArea.SendPacketCount;
                    List<byte> l_ByteList = new List<byte>();
                    for (int i = 0; i < l_N; ++i)
                        {
                        TelrevexSTMSendPacketArgs l_ArgsSendPacket = new TelrevexSTMSendPacketArgs(pCmd, pArea.GetPacketAreaAddressDefinition(i));
                        TelrevexSTMSendPacketResult l_SendResult = this.SendPacket(l_ArgsSendPacket);
                        // The result code is overwritten by each packet, so after the loop it
                        // holds the last packet's code: NormalCompletation when all succeeded,
                        // otherwise the first failure's code.
                        l_Ret.ErrorCode = l_SendResult.ErrorCode;
                        if (!l_Ret.Successful)
                            {
                            break;
                            }
                        else
                            {
                            l_ByteList.AddRange(l_SendResult.Data);
                            }
                        }
                    // Runs after a break as well, so a failed read still carries the bytes of the
                    // packets that succeeded before the failure, with a non-success ErrorCode.
                    l_Ret.AddByteArray(l_ByteList.ToArray());
                    }
                }
            catch (Exception e)
                {
                _Log.Error("Runtime error", e);
                // Bytes gathered before the exception are not added to the result on this path.
                l_Ret.ErrorCode = E_TelrevexSTMErrorCodes.RunTimeError;
                }
            return l_Ret;
            }


        /// <summary>
        /// Writes the specified packet to the canbus adapter device
        /// </summary>
        /// <param name="pArgs"></param>
        /// <returns></returns>
        public E_TelrevexSTMErrorCodes WriteCanPacket(TelrevexWriteCanPacketArgs pArgs)
            {
            E_TelrevexSTMErrorCodes l_Ret = E_TelrevexSTMErrorCodes.Undefined;
            try
                {
                // The CAN write args are passed to SendPacket as they are, so the version check,
                // the lock and the reply matching (without the length check) all apply.
                TelrevexSTMSendPacketResult l_Result = this.SendPacket(pArgs);
                l_Ret = l_Result.ErrorCode;
                if (l_Result.Successful)
                    {
                    // The first TelrevexCanPacketId.NOfBytes reply data bytes must equal the sent
                    // CAN id. A shorter reply throws and is reported as RunTimeError.
                    byte[] rxId = l_Result.Data.GetRange(0, (int)TelrevexCanPacketId.NOfBytes).ToArray();
                    // Example: if the id serializes to bytes 01 02 03 04, the reply data must
                    // start with exactly 01 02 03 04, otherwise the result becomes ReplyNotMatch
                    // although the exchange succeeded.
                    byte[] sentId = pArgs.CanId.GetByteList().ToArray();
                    if (!rxId.SequenceEqual(sentId))
                        {
                        _Log.Warn("WriteCanPacket failed, sent id doesn't match received id");
                        l_Ret = E_TelrevexSTMErrorCodes.ReplyNotMatch;
                        }
                    }
                }
            catch (Exception e)
                {
                l_Ret = E_TelrevexSTMErrorCodes.RunTimeError;
                _Log.Error("WriteCanPacket failed", e);
                }
            return l_Ret;
            }

        /// <summary>
        /// Sends a READ_CAN at address 0 with length 1 and no extra data bytes. The returned flags
        /// are filled by the result's own parser from the raw send result, including its error
        /// code.
        /// </summary>
        public TelrevexReadCanMessageReadyFlagsResult ReadCanMessageReadyFlags()
            {
            TelrevexReadCanMessageReadyFlagsResult l_Ret = new TelrevexReadCanMessageReadyFlagsResult();
            try
                {
                TelrevexSTMSendPacketArgs l_Args = new TelrevexSTMSendPacketArgs(E_TelrevexSTMCmds.READ_CAN, new TelrevexSTMAreaAddressDefinition(0, 1));
                TelrevexSTMSendPacketResult l_SendResult = this.SendPacket(l_Args);
                l_Ret.GetFromReceivedPacket(l_SendResult);
                }
            catch (Exception e)
                {
                _Log.Error("Runtime error", e);
                l_Ret.ErrorCode = E_TelrevexSTMErrorCodes.RunTimeError;
                }
            return l_Ret;
            }

        /// <summary>
        /// Sends a READ_CAN whose data is the read-data selector followed by the requested device
        /// indices. Duplicates are dropped in first-seen order, and the frame length is set to the
        /// data size.
        /// </summary>
        public TelrevexReadCanMessageDataResult ReadCanMessageData(params byte[] pCanDeviceIndexList)
            {
            TelrevexReadCanMessageDataResult l_Ret = new TelrevexReadCanMessageDataResult();
            try
                {
                // The four-item limit is checked before duplicates are removed, so five copies of
                // one index are rejected even though only one would be sent.
                if (pCanDeviceIndexList != null && pCanDeviceIndexList.Length > 0 && pCanDeviceIndexList.Length <= 4)
                    {
                    TelrevexSTMSendPacketArgs l_Args = new TelrevexSTMSendPacketArgs(E_TelrevexSTMCmds.READ_CAN, new TelrevexSTMAreaAddressDefinition(0, 1));
                    // send a read data command
                    l_Args.Data.Add((byte)1);
                    // set a unique list of canbus packet device numbers to be read
                    List<byte> l_Distinct = new List<byte>();
                    foreach (byte b in pCanDeviceIndexList)
                        {
                        if (!l_Distinct.Contains(b))
                            {
                            l_Distinct.Add(b);
                            }
                        }
                    // Example: indices {3, 1, 3} give data [1, 3, 1] — the selector, then 3 and 1
                    // — and a length of 3.
                    l_Args.Data.AddRange(l_Distinct);
                    // The length is set after the data list is complete; the Lenght cast to byte
                    // keeps it in a single byte.
                    l_Args.Lenght = (byte)l_Args.Data.Count;
                    TelrevexSTMSendPacketResult l_SendResult = this.SendPacket(l_Args);
                    l_Ret.GetFromReceivedPacket(l_SendResult);
                    }
                else
                    {
                    _Log.Error("pCanDeviceList cannot be empty and can contain 4 items maximum");
                    l_Ret.ErrorCode = E_TelrevexSTMErrorCodes.DataFormatError;
                    }
                }
            catch (Exception e)
                {
                _Log.Error("Runtime error", e);
                l_Ret.ErrorCode = E_TelrevexSTMErrorCodes.RunTimeError;
                }
            return l_Ret;
            }

        /// <summary>
        /// Makes canbus communication from Canbus input message managed (using the 
        /// ReadCanDataService queue in order to match request-reply)
        /// </summary>
        /// <param name="pArgs"></param>
        /// <returns></returns>
        public async Task<TelrevexCanPacketMessage> ManagedReadCanMessageDataAsync(TelrevexWriteCanPacketArgs pArgs)
            {
            // Stays null only until one of the branches below assigns a result; every path returns
            // a non-null message.
            TelrevexCanPacketMessage l_Ret = null;
            try
                {
                // Makes the method return an incomplete task to its caller before the blocking
                // wait below, instead of blocking inside the caller's call.
                await Task.Yield();
                // Creating the service under the static lock means concurrent callers share one
                // service instance instead of each making their own.
                lock (_LockObj)
                    {
                    if (_ReadCanDataService == null)
                        {
                        _ReadCanDataService = new TelrevexReadCanDataSynchronizationService(this);
                        }
                    }

                if (pArgs != null && pArgs.CanId != null)
                    {
                    TelrevexReadCanRequestQueueElement l_WaitingCanElement = new TelrevexReadCanRequestQueueElement()
                        {
                        CanPacketArgs = pArgs,
                        Status = E_ReadCanQueueElementStatus.New,
                        };
                    // Once queued, the request is served by the reading service, which writes the
                    // status and result on the element and signals its wait handle.
                    _ReadCanDataService.AddToQueue(l_WaitingCanElement);
                    // Waits at most CanbusReceiveReplyTimeOutMSec (3500 ms by default) and blocks
                    // the thread running this continuation.
                    if (l_WaitingCanElement.WaitingARE.WaitOne(CanbusReceiveReplyTimeOutMSec))
                        {
                        if (l_WaitingCanElement.Status == E_ReadCanQueueElementStatus.ProperlyManaged)
                            {
                            l_Ret = l_WaitingCanElement.CanPacketResult;
                            }
                        else
                            {
                            // A signal with any status other than ProperlyManaged is reported the
                            // same way as a timeout.
                            l_Ret = new TelrevexCanPacketMessage()
                                {
                                ErrorCode = E_TelrevexSTMErrorCodes.NoAnswerReceived,
                                };
                            }
                        }
                    else
                        {
                        l_Ret = new TelrevexCanPacketMessage()
                            {
                            ErrorCode = E_TelrevexSTMErrorCodes.NoAnswerReceived,
                            };
                        }
                    // The element is removed after both a reply and a timeout, so a late reply has
                    // no queued request to match.
                    _ReadCanDataService.RemoveFromQueue(l_WaitingCanElement);
                    }
                else
                    {
                    // A null request or a request without a CAN id is rejected, although the
                    // reading service has already been created above.
                    l_Ret = new TelrevexCanPacketMessage()
                        {
                        ErrorCode = E_TelrevexSTMErrorCodes.DataFormatError,
                        };
                    }
                }
            catch (Exception e)
                {
                // If a result already exists it is kept and only its code is overwritten, so any
                // received CAN data stays on the message.
                if (l_Ret == null)
                    {
                    l_Ret = new TelrevexCanPacketMessage()
                        {
                        ErrorCode = E_TelrevexSTMErrorCodes.RunTimeError,
                        };
                    }
                else
                    {
                    l_Ret.ErrorCode = E_TelrevexSTMErrorCodes.RunTimeError;
                    }
                _Log.Error("Runtime error", e);
                }
            return l_Ret;
            }


        /// <summary>
        /// Writes the specified FPGA command packet
        /// </summary>
        /// <param name="pArgs"></param>
        /// <returns></returns>
        public TelrevexSTMSendPacketResult WriteFPGACommand(TelrevexWriteFPGACMDArgs pArgs)
            {
            TelrevexSTMSendPacketResult l_Ret = null;
            try
                {
                // Goes through SendPacket, where FPGA_CMD replies are matched on command and
                // address only.
                l_Ret = this.SendPacket(pArgs);
                if (l_Ret.ErrorCode == E_TelrevexSTMErrorCodes.NormalCompletation)
                    {
                    // Ack is written back into the caller's args: true only when the second reply
                    // data byte is 0x01. A reply with fewer than two data bytes throws and the
                    // method returns null.
                    pArgs.Ack = l_Ret.Data[1].Equals((byte)0x01);
                    }
                }
            catch (Exception e)
                {
                // Unlike the other wrappers, an exception yields null rather than a result with
                // RunTimeError, so callers must check for null.
                l_Ret = null;
                _Log.Error("WriteCanPacket failed", e);
                }
            return l_Ret;
            }

        /// <summary>
        /// Writes the specified FPGA data packet
        /// </summary>
        /// <param name="pArgs"></param>
        /// <returns></returns>
        public E_TelrevexSTMErrorCodes WriteFPGADataPacket(TelrevexWriteFPGADataPacketArgs pArgs)
            {
            E_TelrevexSTMErrorCodes l_Ret = E_TelrevexSTMErrorCodes.Undefined;
            try
                {
                // Only the error code is returned; any reply data in the send result is dropped.
                TelrevexSTMSendPacketResult l_Result = this.SendPacket(pArgs);
                l_Ret = l_Result.ErrorCode;
                }
            catch (Exception e)
                {
                l_Ret = E_TelrevexSTMErrorCodes.RunTimeError;
                _Log.Error("Runtime error", e);
                }
            return l_Ret;
            }



        #endregion // public methods
        #region INotifyPropertyChanged events and functions

        /// <summary>
        /// Property Changed notification event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies that a property has been changed
        /// </summary>
        /// <param name="pPropertyName"></param>
        protected virtual void OnPropertyChanged(string pPropertyName)
            {
            // Handlers run synchronously on the calling thread, so a notification from the
            // RefreshVersion loop arrives on whatever thread called OpenConnection or
            // RefreshVersion.
            if (this.PropertyChanged != null)
                {
                this.PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
                }
            }
        }


    #endregion // INotifyPropertyChanged events and functions
    }
