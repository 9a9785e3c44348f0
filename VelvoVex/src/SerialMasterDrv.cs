/*
 * Drives a master that frames requests, sends them to a slave over a serial port or a socket, and
 * collects and checks each reply. Every SendMessage call goes through ExecuteSendMessage, which
 * joins start, address, data, checksum and stop into one frame and writes it up to RepeatSend
 * times. Each reply from GetResponse goes to ProcessSlaveResponse, which strips it, checks the
 * checksum and then checks the data. The OpenConnection overloads pick the transport from
 * CommunicationMode, set ShouldBeOpened and run ValidateConnection, and ResetSerialPort reopens
 * the link only while ShouldBeOpened stays true. Send attempts and reopening share one lock and
 * the time of the last byte seen, and each outcome feeds the diagnostic counters and the
 * CommunicationError event.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Net; 
using System.Net.Sockets;

namespace VelvoVex 
{
    /// <summary>Driver de comunicação SerialPort - Master</summary>
    public class SerialMasterDrv : IDisposable, IMasterDrv
    {
        #region Atributos privados
        /// <summary>
        /// Controle de troca de mensagens entre threads
        /// </summary>
        object _LockObject = new object();

        /// <summary>Objeto SerialPort</summary>
        SerialPort _SP = new SerialPort();

        /// <summary>
        /// Chooses which of GetSum16, GetCRC16 or GetCRCXor CalculateCRC uses; write it through
        /// CRCType so that _CRCLenght follows it.
        /// </summary>
        private E_CrcType _CRCType;

        /// <summary>
        /// Number of checksum bytes that GetDataSlaveResponseMsg and CheckIfValidCRC take from the
        /// end of a reply, just before the stop bytes. It stays 0 until the CRCType or SPStringMode
        /// setter calls GetCRCLenght, so replies are not cut until then. The public CRCLenght
        /// setter is overwritten the next time either of those setters runs.
        /// </summary>
        private int _CRCLenght;

        /// <summary>Mensagem de início enviada pelo Master</summary>
        private SPMessage _MsgStart = new SPMessage();

        /// <summary>Mensagem do endereço de destino</summary>
        private SPMessage _MsgAddress = new SPMessage();

        /// <summary>Mensagem de término enviada pelo Master</summary>
        private SPMessage _MsgStop = new SPMessage();

        /// <summary>Mensagem de dados</summary>
        private SPMessage _MsgData = new SPMessage();

        /// <summary>Timeout para recebimento da mensagem</summary>
        private int _TimeOutOnReceive = 300;

        /// <summary>Timeout do intervalo entre primeiro byte e segundo byte recebido</summary>
        private int _TimeInterFrame = 50;

        /// <summary>Timeout do intervalo entre caracter de envio e caracter de recebimento</summary>
        private int _TimeInterChar = 40;

        /// <summary>Numero de repetições para envio da mensagem</summary>
        private int _RepeatSend = 3;

        /// <summary>
        /// Realizar controle do calculo de CRC no momento do recebimento da mensagem
        /// </summary>
        private bool _ControlCRCOnReceive = true;

        /// <summary>
        /// Controla se deseja controlar a conexão com o escravo através do CTS
        /// </summary>
        private bool _ControlSlaveConnectionBeforeSend = false;

        /// <summary>
        /// Desabilita OnSPDataReceived durante a chamada do método GetResponse
        /// </summary>
        private bool _DisableReceivedEventInGetResponse = true;

        /// <summary>
        /// Estrutura de diagnóstico de comunicação
        /// </summary>
        private SPDiagnostic _MSGDiagnostic = new SPDiagnostic();

        /// <summary>
        /// Each of these four flags records whether the matching handler is attached to _SP right
        /// now. The Raise* setters subscribe or unsubscribe only when a flag changes, so writing a
        /// flag directly would leave it out of step with the real subscription.
        /// </summary>
        private bool _RaiseSPDataReceivedEvent = false;
        private bool _RaiseSPError = false;
        private bool _RaiseSPPinChangedEvent = false;
        private bool _RaiseSPDisposedEvent = false;

        /// <summary>
        /// Time of the last byte received or of the last frame sent. ExecuteSendMessage waits until
        /// TimeInterFrame has passed since this time before it writes, and GetResponse measures its
        /// silence timeouts from it, so the two methods share this value.
        /// </summary>
        private DateTime _LastCharTime = DateTime.Now;

        /// <summary>
        /// Sinaliza se a classe está em uso
        /// </summary>
        private bool _IsBusy;

        /// <summary>
        /// CheckCommunicationError raises CommunicationError only when a result's status differs
        /// from this value. It starts at Restored, so results whose status is Restored raise
        /// nothing until another status has been seen.
        /// </summary>
        private E_CommunicationErrorStatus _CommunicationErrorStatus = E_CommunicationErrorStatus.Restored;

        /// <summary>
        /// indica que a comunicação deve ser aberta
        /// ou seja, o método Open foi chamado
        /// Close ou erro de comunicação muda este valor para false
        /// </summary>
        private bool _ShouldBeOpened;

        /// <summary>
        /// True only while an OpenConnection overload runs ValidateConnection.
        /// CheckCommunicationError ignores every result produced during that time, so probing the
        /// slave while opening does not fire CommunicationError.
        /// </summary>
        protected bool _ValidatingConnection = false;

        /// <summary>
        /// Decides whether sends, receives, port naming and reopening use _SP or _ClientSocket.
        /// Change it through CommunicationMode, which refuses a different mode while the link is
        /// open; the VSocketSettings and VConnectionSettings overloads of OpenConnection write this
        /// field directly.
        /// </summary>
        protected E_CommunicationMode _CommunicationMode = E_CommunicationMode.SerialPort;
        
        /// <summary>
        /// Null until a socket-mode open or ResetSerialPort creates it; each of those replaces it
        /// with a new Socket.
        /// </summary>
        protected System.Net.Sockets.Socket _ClientSocket;

        /// <summary>
        /// Supplies ServerIPAddress, port, socketType and protocolType for every new socket. In
        /// socket mode PortName and PortNumber read and write its port.
        /// </summary>
        protected VSocketSettings _SocketSettings = new VSocketSettings();

        /// <summary>
        /// Target of SendTo and Connect, built from _SocketSettings in the socket branch of
        /// OpenConnection(int). GetResponse passes it by ref to ReceiveFrom, which overwrites it
        /// with the address of whoever sent the reply, so later sends go to that address.
        /// </summary>
        protected EndPoint _ServerEndPoint;

        /// <summary>
        /// One logger shared by all instances. The catch blocks on the send, receive, reset and
        /// reply-checking paths log here before they turn the exception into a result or rethrow
        /// it.
        /// </summary>
        private static readonly velveVex.ILog _Log = velveVex.LogManager.GetLogger("SerialMasterDrv");
        #endregion
        #region Construtores e destrutores
        /// <summary>Contrutor básico</summary>
        public SerialMasterDrv() { OnInitializeClass(); }
        #endregion
        #region Métodos & propriedades
        /// <summary>
        /// The OpenConnection overloads set this to whether the link opened, and CloseConnection
        /// clears it before anything else. ResetSerialPort reopens only while it is true, and in
        /// socket mode IsOpen returns it.
        /// </summary>
        public bool ShouldBeOpened { get { return _ShouldBeOpened; } set { _ShouldBeOpened = value; } }
        /// <summary>Objeto que controla a porta serial</summary>
        public virtual SerialPort SP
        {
            get { return _SP; }
            set
            {
                // The handlers attached through the Raise* properties move to the new port.
                bool vDisposed = _RaiseSPDisposedEvent, vDataReceived = _RaiseSPDataReceivedEvent, vError = _RaiseSPError, vPinChanged = _RaiseSPPinChangedEvent;
                // The Raise* setters act on whichever port _SP holds, and only when the flag
                // changes. Clearing them before the swap therefore unhooks the handlers from the
                // old port. Without this step, restoring true afterwards would do nothing and no
                // event would reach the new port.
                RaiseSPDisposedEvent = RaiseSPDataReceivedEvent = RaiseSPError = RaiseSPPinChangedEvent = false;
                // The old port is neither closed nor disposed here.
                _SP = value;
                RaiseSPDisposedEvent = vDisposed;
                RaiseSPDataReceivedEvent = vDataReceived;
                RaiseSPError = vError;
                RaiseSPPinChangedEvent = vPinChanged;
            }
        }
        /// <summary>
        /// Indica o status da linha CTS. Se true, indica que o periférico está conectado.
        /// </summary>
        public virtual bool CtsHolding { get { return _SP.CtsHolding; } }
        public virtual bool CDHolding { get { return _SP.CDHolding; } }
        /// <summary>Mensagem de início enviada pelo Master</summary>
        public virtual SPMessage MsgStart { get { return _MsgStart; } set { _MsgStart = value; } }
        /// <summary>Mensagem do endereço de destino</summary>
        public virtual SPMessage MsgAddress { get { return _MsgAddress; } set { _MsgAddress = value; } } 
        /// <summary>Mensagem de término enviada pelo Master</summary>
        public virtual SPMessage MsgStop { get { return _MsgStop; } set { _MsgStop = value; } }
        /// <summary>Mensagem de dados</summary>
        public virtual SPMessage MsgData { get { return _MsgData; } set { _MsgData = value; } }
        /// <summary>Tipo do calculo do CRC(0-desabilitado 1-Xor 2-Soma 2bytes 3-CRC 16)</summary>
        public virtual E_CrcType CRCType { get { return _CRCType; } set { _CRCType = value; GetCRCLenght(); } }
        /// <summary>Timeout para recebimento da mensagem</summary>
        public virtual int TimeOutOnReceive { get { return _TimeOutOnReceive; } set { _TimeOutOnReceive = value; } }
        /// <summary>Timeout do intervalo entre primeiro byte e segundo byte recebido</summary>
        public virtual int TimeInterFrame { get { return _TimeInterFrame; } set { _TimeInterFrame = value; } }
        /// <summary>Timeout do intervalo entre caracter de envio e caracter de recebimento</summary>
        public virtual int TimeInterChar { get { return _TimeInterChar; } set { _TimeInterChar = value; } }
        /// <summary>Numero de repetições para envio da mensagem</summary>
        public virtual int RepeatSend { get { return _RepeatSend; } set { _RepeatSend = value; } }
        /// <summary>Realizar controle do calculo de CRC no momento do recebimento da mensagem</summary>
        public virtual bool ControlCRCOnReceive { get { return _ControlCRCOnReceive; } set { _ControlCRCOnReceive = value; } }
        /// <summary>Tamanho do CRC em bytes</summary>
        public virtual int CRCLenght { get { return _CRCLenght; } set { _CRCLenght = value; } }
        /// <summary>Controla se deseja controlar a conexão com o escravo através do CTS quando solicita o envio de uma mensagem</summary>
        public virtual bool ControlSlaveConnectionBeforeSend { get { return _ControlSlaveConnectionBeforeSend; } set { _ControlSlaveConnectionBeforeSend = value; } }
        /// <summary>Desabilita OnSPDataReceived durante a chamada do método GetResponse</summary>
        public virtual bool DisableReceivedEventInGetResponse { get { return _DisableReceivedEventInGetResponse; } set { _DisableReceivedEventInGetResponse = value; } }
        /// <summary>Indica se o evento SPDisposedEvent será disparado</summary>
        public virtual bool RaiseSPDisposedEvent { 
            get { return _RaiseSPDisposedEvent; } 
            set {
                // Subscribing only on a change keeps the handler from being attached twice when
                // true is assigned again. Removing it with a new delegate works because delegates
                // for the same method and target compare equal.
                if (_RaiseSPDisposedEvent != value)
                {
                    if (value)
                        _SP.Disposed += new EventHandler(OnSPDisposed);
                    else
                        _SP.Disposed -= new EventHandler(OnSPDisposed);
                }
                _RaiseSPDisposedEvent = value;
            }
        }
        /// <summary>Indica se o evento SPDataReceivedEvent será disparado</summary>
        public virtual bool RaiseSPDataReceivedEvent
        {
            get { return _RaiseSPDataReceivedEvent; }
            set
            {
                if (_RaiseSPDataReceivedEvent != value)
                {
                    if (value)
                        _SP.DataReceived += new SerialDataReceivedEventHandler(OnSPDataReceived);
                    else
                        _SP.DataReceived -= new SerialDataReceivedEventHandler(OnSPDataReceived);
                }
                _RaiseSPDataReceivedEvent = value;
            }
        }
        /// <summary>Indica se o evento SPError será disparado</summary>
        public virtual bool RaiseSPError
        {
            get { return _RaiseSPError; }
            set
            {
                if (_RaiseSPError != value)
                {
                    if (value)
                        _SP.ErrorReceived += new SerialErrorReceivedEventHandler(OnSPErrorReceived);
                    else
                        _SP.ErrorReceived -= new SerialErrorReceivedEventHandler(OnSPErrorReceived);
                }
                _RaiseSPError = value;
            }
        }
        /// <summary>Indica se o evento SSerialPinChangedEvent será disparado</summary>
        public virtual bool RaiseSPPinChangedEvent
        {
            get { return _RaiseSPPinChangedEvent; }
            set
            {
                if (_RaiseSPPinChangedEvent != value)
                {
                    if (value)
                        _SP.PinChanged += new SerialPinChangedEventHandler(OnSPPinChanged);
                    else
                        _SP.PinChanged -= new SerialPinChangedEventHandler(OnSPPinChanged);
                }
                _RaiseSPPinChangedEvent = value;
            }
        }
        /// <summary>Estrutura de diagnóstico de comunicação</summary>
        public SPDiagnostic MSGDiagnostic { get { return _MSGDiagnostic; } set { _MSGDiagnostic = value; } }

        public string PortName 
        {
            get
            {
                string vRet = "";
                // In socket mode the name is the socket port as text: port 5000 reads back as
                // "5000". OpenConnection(string) can therefore parse it back into a number.
                if (_CommunicationMode == E_CommunicationMode.SerialPort)
                {
                    vRet = _SP.PortName;
                }
                else
                {
                    vRet = _SocketSettings.port.ToString();
                }

                return (vRet);
            }
            set
            {
                try
                {
                    if (_CommunicationMode == E_CommunicationMode.SerialPort)
                    {
                        _SP.PortName = value;
                    }
                    else
                    {
                        // int.Parse throws FormatException for text that is not a number, and the
                        // catch rethrows it, so a bad name in socket mode reaches the caller.
                        _SocketSettings.port = int.Parse(value);
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        public int PortNumber
        {
            get
            {
                int vRet = 0;
                try
                {
                    if (_CommunicationMode == E_CommunicationMode.SerialPort)
                    {
                        // Only names of the form COMn give a number: "COM3" becomes "3" and then
                        // 3. A name such as "/dev/ttyS0" makes int.Parse throw, and the getter
                        // returns 0.
                        vRet = int.Parse(_SP.PortName.Replace("COM", "").Trim());
                    }
                    else
                    {
                        vRet = _SocketSettings.port;
                    }
                }
                catch
                {
                    vRet = 0;
                }

                return (vRet);
            }
            set
            {
                try
                {
                    if (_CommunicationMode == E_CommunicationMode.SerialPort)
                    {
                        // Always builds a COMn name, so a port named any other way cannot be set
                        // through this property.
                        _SP.PortName = "COM" + value.ToString();
                    }
                    else
                    {
                        _SocketSettings.port = value;
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        public virtual bool IsOpen
        {
            get
            {
                bool vRet = false;
                try
                {
                    if (_CommunicationMode == E_CommunicationMode.SerialPort)
                    {
                        vRet = _SP.IsOpen;
                    }
                    else
                    {
                        // No open flag is kept for a socket, so socket mode reports ShouldBeOpened
                        // instead. A socket that has failed still reads as open until
                        // CloseConnection runs, so ExecuteSendMessage skips its first
                        // ResetSerialPort whenever the driver was opened.
                        vRet = this._ShouldBeOpened;
                    }
                }
                catch
                {
                    // Any exception from SerialPort.IsOpen reads as closed.
                    vRet = false;
                }
                return (vRet);
            }
        }

        public E_CommunicationMode CommunicationMode
        {
            get
            {
                return (this._CommunicationMode);
            }
            set
            {
                try
                {
                    // While the link is open, or meant to be open, assigning the current mode is
                    // accepted and ignored, and assigning another mode throws
                    // InvalidOperationException. Otherwise the mode simply changes.
                    if (this._ShouldBeOpened || this.IsOpen)
                    {
                        if (value != this._CommunicationMode)
                            throw new InvalidOperationException();
                    }
                    else
                    {
                        this._CommunicationMode = value;
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }

            }
        }

        public VSocketSettings SocketSettings
        {
            get
            {
                return (this._SocketSettings);
            }
            set
            {
                // New settings take effect only at the next OpenConnection. ResetSerialPort builds
                // its socket from the new type and protocol but keeps the old _ServerEndPoint.
                this._SocketSettings = value;
            }
        }

        /// <summary>
        /// Hex by default. GetCRCLenght reads it because the XOR checksum takes a different number
        /// of bytes in Normal mode.
        /// </summary>
        protected E_SPMessageStringMode _SPStringMode = E_SPMessageStringMode.Hex; 

        public E_SPMessageStringMode SPStringMode
        {
            get
            {
                return (_SPStringMode);
            }
            set
            {
                _SPStringMode = value;
                // For CRCXor the CRC length depends on the string mode, so it is recomputed here
                // as well as in the CRCType setter; the two properties can be set in either order.
                GetCRCLenght();
                // Any exception from the four messages is swallowed after the mode and the CRC
                // length have already changed. Messages set later through MsgStart, MsgAddress,
                // MsgStop or MsgData keep their own mode.
                try
                {
                    _MsgAddress.StringMode = value;
                    _MsgStart.StringMode = value;
                    _MsgStop.StringMode = value;
                    _MsgData.StringMode = value;
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Sinaliza o estado da senha como ocupada
        /// </summary>
        private void SetBusy() { _IsBusy = true; }
        /// <summary>
        /// Sinaliza o estado da senha como desocupada
        /// </summary>
        private void ResetBusy() { _IsBusy = false; }
        /// <summary>
        /// Aguarda até que o estado da senha seja desocupado
        /// </summary>
        private void WaitNotBusy() { while (_IsBusy) { }; }

        /// <summary>
        /// Envia a mensagem para o Slave e recebe a resposta efetuando a validação,
        /// quantidade de repetições e calculo da mensagem.
        /// </summary>
        /// <param name="pMsgData">Mensagem que será enviada para o MTE</param>
        /// <param name="pProcessSlaveResponse">Determina se o método ProcessSlaveResponse será chamado</param>
        /// <returns>SendMessageResult</returns>
        protected virtual SendMessageResult ExecuteSendMessage(SPMessage pMsgData, bool pProcessSlaveResponse)
        { 
            SendMessageResult vResult = new SendMessageResult();

            try
            {
                // The three-argument overload can still throw: from inside its
                // UnauthorizedAccessException handler, for example from OnExecuteSendMessageEnd,
                // or when CheckCommunicationError rethrows. Here those exceptions become a
                // RunRimeError result, so callers of SendMessage get a result instead of an
                // exception.
                vResult = ExecuteSendMessage(pMsgData, pProcessSlaveResponse, true);
            }
            catch (Exception vException)
            {
                _Log.Error("Run time error", vException);
                vResult.eResult = E_MessageResult.RunRimeError;
                vResult.RunTimeException = vException;
            }

            return vResult;
        }

        /// <summary>
        /// Envia a mensagem para o Slave e recebe a resposta efetuando a validação,
        /// quantidade de repetições e calculo da mensagem.
        /// </summary>
        /// <param name="pMsgData">Mensagem que será enviada para o MTE</param>
        /// <param name="pProcessSlaveResponse">Determina se o método ProcessSlaveResponse será chamado</param>
        /// <returns>SendMessageResult</returns>
        protected virtual SendMessageResult ExecuteSendMessage(SPMessage pMsgData, bool pProcessSlaveResponse, bool pIsPrimary)
        {
            SendMessageResult vResult = new SendMessageResult();
            // Stays false unless the link is open or reopens. The UnauthorizedAccessException
            // handler reuses it for its reopen loop.
            bool vExecute = false;

            try
            {                
                // Runs before the link check, so a subclass hook sees every call, including calls
                // that end as SPNotAvailable.
                OnExecuteSendMessageStart();
                vExecute = IsOpen;

                // A closed link is reopened once here. ResetSerialPort does nothing unless
                // ShouldBeOpened is true, so after CloseConnection the call returns SPNotAvailable
                // without touching the port.
                if (vExecute == false)
                    vExecute = ResetSerialPort();

                if (vExecute)
                {
                    // Aguardando timeout necessário para envio da mensagem
                    bool vStartTrasmit = false;                    
                    // With ControlSlaveConnectionBeforeSend in serial mode, a low CTS line means
                    // no slave, and the call ends as SlaveNotDetected without sending. Socket mode
                    // always transmits.
                    if (_ControlSlaveConnectionBeforeSend && (_CommunicationMode == E_CommunicationMode.SerialPort))
                    {
                        vStartTrasmit = _SP.CtsHolding;
                    }
                    else
                    {
                        vStartTrasmit = true;
                    }
                    
                    if (vStartTrasmit)
                    {
                        // From here on vStartTrasmit is reused as the loop's done flag, and it
                        // turns true once an attempt succeeds.
                        vStartTrasmit = false;

                        // SentMSG is counted once per call, while ExecutedMSG and the error
                        // counters below are counted once per attempt. With RepeatSend 3, one call
                        // can add 1 to SentMSG and up to 3 to NoAnswerErrors.
                        _MSGDiagnostic.SentMSG++;
                        // Both are created in the driver's string mode, so the appended parts and
                        // the checksum use the same mode.
                        SPMessage vMsgFullMasterSend = new SPMessage(_SPStringMode);
                        SPMessage vCRCMasterSend = new SPMessage(_SPStringMode);
                        // The data sent becomes the driver's MsgData, so the parameterless
                        // SendMessage overloads resend the most recent data.
                        _MsgData = pMsgData;
                        // The frame is start, address, data, checksum, stop. Start and address
                        // come from the shared MsgStart and MsgAddress, so every call goes to the
                        // address currently set.
                        vMsgFullMasterSend.Add(_MsgStart);
                        vMsgFullMasterSend.Add(_MsgAddress);
                        vMsgFullMasterSend.Add(_MsgData);
                        // This hook may change or replace the frame before the checksum is taken,
                        // so the checksum covers its changes.
                        BeforeProcessCRCOnSendMessage(ref vMsgFullMasterSend);
                        // The checksum is taken over what GetMsgByteArray returns for the length
                        // of the start sequence, then appended after the data. With NoCRC,
                        // CalculateCRC returns an empty array and nothing is added.
                        vCRCMasterSend.MsgByteArray = CalculateCRC(vMsgFullMasterSend.GetMsgByteArray(_MsgStart.MsgByteArray.Length));
                        vMsgFullMasterSend.Add(vCRCMasterSend);
                        vMsgFullMasterSend.Add(_MsgStop);
                        // Both values are captured before BeforeSendMessage, which receives the
                        // frame by ref. A frame that hook replaces is what goes on the wire but
                        // not what is stored here. ProcessSlaveResponse later passes these to
                        // CheckIfValidCRC and CheckIfValidData.
                        vResult.MsgDataMasterSend = _MsgData.Clone();
                        vResult.MsgFullMasterSend = vMsgFullMasterSend.Clone();
                        BeforeSendMessage(ref vMsgFullMasterSend);

                        vResult.NumberOfSends = 0;
                        // The loop stops after the first successful attempt or after RepeatSend
                        // attempts. A RepeatSend of 0 or less sends nothing and leaves eResult as
                        // SendMessageResult starts it.
                        while (vStartTrasmit == false && vResult.NumberOfSends < _RepeatSend)
                        {
                            lock (_LockObject)
                            {
                                // Incremented inside the lock before sending, so NumberOfSends
                                // counts every attempt that started, including one that threw.
                                vResult.NumberOfSends = vResult.NumberOfSends + 1;
                                // Spins on the clock, holding the lock, until TimeInterFrame ms
                                // have passed since the last byte seen or sent. With the default
                                // 50 ms, a retry after a reply that ended 10 ms ago waits about 40
                                // ms.
                                while (DateTime.Now < _LastCharTime.AddMilliseconds(_TimeInterFrame))
                                {
                                    // aguarda pelo tempo minimo entre frames
                                }

                                // Leftover input, such as a late reply to an earlier attempt, is
                                // thrown away, so GetResponse sees only bytes that arrive after
                                // this write.
                                if ((_CommunicationMode == E_CommunicationMode.SerialPort) && (SP.BytesToRead > 0))
                                {
                                    SP.ReadExisting();
                                }
                                // When no reply is read, the next frame's gap counts from this
                                // moment. GetResponse stamps the time again when it starts and on
                                // each byte.
                                _LastCharTime = DateTime.Now;
                                switch (_CommunicationMode)
                                {
                                    case E_CommunicationMode.SerialPort:
                                        SP.Write(vMsgFullMasterSend.MsgByteArray, 0, vMsgFullMasterSend.MsgByteArray.Length);
                                        break;

                                    case E_CommunicationMode.Socket:
                                        _ClientSocket.SendTo(vMsgFullMasterSend.MsgByteArray, _ServerEndPoint);
                                        break;
                                }

                                // Without response processing, the first write counts as success,
                                // so the frame is sent only once whatever RepeatSend is.
                                if (pProcessSlaveResponse)
                                {
                                    // aguarda pela resposta da mensagem
                                    ReceiveMessageResult vRecResult = GetResponse();
                                    // The raw reply is stored even when GetResponse failed, so a
                                    // caller can inspect whatever bytes arrived.
                                    vResult.MsgFullSlaveResponse = vRecResult.MsgFullSlaveResponse;
                                    // A reply that arrives but fails ProcessSlaveResponse keeps
                                    // the CRCError, NACKResponse or RunRimeError that method set,
                                    // and the loop tries again.
                                    if (vRecResult.eResult == E_MessageResult.Ok)
                                    {
                                        // processa a resposta
                                        if (ProcessSlaveResponse(ref vResult))
                                        {
                                            vResult.eResult = E_MessageResult.Ok;
                                            vStartTrasmit = true;
                                        }
                                    }
                                    else
                                    {
                                        // Receive failures such as NoAnswer are copied through and
                                        // also lead to another attempt.
                                        vResult.eResult = vRecResult.eResult;
                                        vResult.RunTimeException = vRecResult.RunTimeException;

                                    }
                                }
                                else
                                {
                                    vStartTrasmit = true;
                                    vResult.eResult = E_MessageResult.Ok;
                                }

                                switch (vResult.eResult)
                                {
                                    case E_MessageResult.Ok:
                                        _MSGDiagnostic.ExecutedMSG++;
                                        break;
                                    case E_MessageResult.CRCError:
                                        _MSGDiagnostic.CRCErrors++;
                                        break;
                                    case E_MessageResult.NACKResponse:
                                        _MSGDiagnostic.NackErrors++;
                                        break;
                                    case E_MessageResult.NoAnswer:
                                        _MSGDiagnostic.NoAnswerErrors++;
                                        break;
                                    // Statuses without a counter of their own share OtherErrors.
                                    case E_MessageResult.SPNotAvailable:
                                    case E_MessageResult.SlaveNotDetected:
                                    case E_MessageResult.RunRimeError:
                                        _MSGDiagnostic.OtherErrors++;
                                        break;
                                }
                            }                            
                        }
                    }
                    else
                    {
                        vResult.eResult = E_MessageResult.SlaveNotDetected;
                    }
                }
                else
                {
                    vResult.eResult = E_MessageResult.SPNotAvailable;
                }
            }
            catch (UnauthorizedAccessException vException)
            {
                _Log.Error("Run time error", vException);
                // This exception leads to a reopen and a single retry instead of an immediate
                // failure. Only the first call retries: the retry passes pIsPrimary false, so a
                // second UnauthorizedAccessException ends as RunRimeError instead of recursing
                // again.
                if (pIsPrimary)
                {
                    vExecute = false;
                    // Makes up to RepeatSend reopen attempts, waiting 10, 20, 30 ms and so on
                    // before each. With RepeatSend 3 and every reopen failing, the waits add up to
                    // 60 ms.
                    for (int i = 0; i < _RepeatSend && !vExecute; i++)
                    {
                        System.Threading.Thread.Sleep((i * 10) + 10);
                        vExecute = ResetSerialPort();
                    }

                    if (vExecute)
                    {
                        // The retry runs the whole send again, with its own counters and its own
                        // CheckCommunicationError, and its result replaces this one. The
                        // CheckCommunicationError below then sees the same status and raises
                        // nothing new.
                        vResult = ExecuteSendMessage(pMsgData, pProcessSlaveResponse, false);

                    }
                    else
                    {
                        vResult.eResult = E_MessageResult.RunRimeError;
                        vResult.RunTimeException = vException;
                    }

                }
                else
                {
                    vResult.eResult = E_MessageResult.RunRimeError;
                    vResult.RunTimeException = vException;
                }

                // OnExecuteSendMessageEnd is called only on this path, and an exception from it
                // leaves this method.
                OnExecuteSendMessageEnd();
            }
            catch (Exception vException)
            {
                // Any other failure, including one thrown by a hook or by the transport write,
                // ends the call at once with no further attempts.
                _Log.Error("Run time error", vException);
                vResult.eResult = E_MessageResult.RunRimeError;
                vResult.RunTimeException = vException;
            }

            // Runs for every outcome, so CommunicationError fires on a status change whether the
            // failure came from the link check, the loop or a caught exception.
            CheckCommunicationError(vResult);

            return vResult;
        }

        /// <summary>
        /// Método disparado após o ExecuteSendMessage
        /// </summary>
        protected virtual void OnExecuteSendMessageEnd()
        {
        }
        /// <summary>
        /// Método disparado antes do ExecuteSendMessage
        /// </summary>
        protected virtual void OnExecuteSendMessageStart()
        {

        }
        /// <summary>
        /// Tenta reabrir a conexão com o escravo
        /// </summary>
        /// <returns></returns>
        public virtual bool ResetSerialPort()
        {
            bool vRet = false;
            try
            {
                // Does nothing and returns false after CloseConnection or before any open, so a
                // closed driver is never reopened behind the caller's back.
                if (this._ShouldBeOpened)
                {
                    _Log.Debug("Reset serial port starting");
                    // Takes the send lock, so no attempt in ExecuteSendMessage writes while the
                    // port is being closed and opened.
                    lock (_LockObject)
                    {
                        #region "Serial Port"
                        if (_CommunicationMode == E_CommunicationMode.SerialPort)
                        {
                            try
                            {
                                // Errors while closing are only logged, and the open below is
                                // still tried.
                                _SP.Close();
                            }
                            catch (Exception e)
                            {
                                _Log.Error("Run time error closing serial port", e);
                            }
                            System.Threading.Thread.Sleep(10);

                            try
                            {
                                _SP.Open();
                                // Returns the real open state. A port that fails to open yields
                                // false, and ExecuteSendMessage then reports SPNotAvailable.
                                vRet = _SP.IsOpen;
                            }
                            catch (Exception e)
                            {
                                _Log.Error("Run time error opening serial port", e);
                            }

                        }
                        #endregion
                        #region "Ethernet"
                        else
                        {
                            // Fecha socket atual
                            try
                            {
                                // Errors while closing the old socket, including the case where
                                // there is none yet, are logged, and the new socket is still made.
                                _ClientSocket.Close();
                            }
                            catch (Exception e)
                            {
                                _Log.Error("Run time error clocing socket", e);
                            }

                            // A closed Socket cannot be reused, so a new one is made. It takes its
                            // type and protocol from the current _SocketSettings but reaches the
                            // existing _ServerEndPoint.
                            _ClientSocket = new Socket(_SocketSettings.ServerIPAddress.AddressFamily
                                       , _SocketSettings.socketType
                                       , _SocketSettings.protocolType);
                            // Protocols other than UDP and TCP leave vRet false.
                            switch (_SocketSettings.protocolType)
                            {
                                case ProtocolType.Udp:
                                    {
                                        // UDP has no connection to make, so a new socket counts as
                                        // reopened, and SendTo addresses each datagram.
                                        vRet = true;
                                    } break;

                                case ProtocolType.Tcp:
                                    {                                        
                                        try
                                        {
                                            // TCP must reach the server again; a refused
                                            // connection is logged and leaves vRet false.
                                            _ClientSocket.Connect(_ServerEndPoint);
                                            vRet = true;
                                        }
                                        catch (Exception e)
                                        {
                                            _Log.Error("Run time error opening socket", e);
                                        }
                                    } break;
                            }
                        }
                        #endregion
                    }
                }
            }
            catch (Exception vException)
            {
                // Any other exception, for example from creating the socket, also yields false.
                _Log.Error("Run time error", vException);
                vRet = false;
            }

            return vRet;
        }
        /// <summary>Método chamado no momento da criação</summary>
        protected virtual void OnInitializeClass()
        {
            // Turns on CTS monitoring so that OnSPPinChanged can raise SlaveConnectionChanged.
            // This virtual method is called from the constructor, so an override runs before the
            // derived class's constructor body.
            RaiseSPPinChangedEvent = true;
        }

        protected virtual void GetCRCLenght()
        {
            // Sum16 and CRC16 produce two raw bytes in every string mode. Any type without a case,
            // including NoCRC, gets 0, which turns off checksum stripping and checking on receive.
            switch(_CRCType)
            {
                case E_CrcType.Sum16:
                case E_CrcType.CRC16:
                    _CRCLenght = 2;
                    break;
                case E_CrcType.CRCXor:
                    // The two hex digits GetCRCXor formats are 2 bytes as text, 1 byte in hex mode.
                    _CRCLenght = _SPStringMode == E_SPMessageStringMode.Normal ? 2 : 1;
                    break;
                default:
                    _CRCLenght = 0;
                    break;
            }
        }

        protected virtual ReceiveMessageResult GetResponse()
        {
            // Collects one reply. In serial mode it polls the port byte by byte, drops bytes until
            // the start sequence matches, and ends on a matched stop sequence, on silence after
            // some bytes, or on timeout. In socket mode it makes one ReceiveFrom call.
            ReceiveMessageResult vRec = new ReceiveMessageResult(this._SPStringMode);
            DateTime vStart = DateTime.Now;

            // While polling, the DataReceived handler is removed so it cannot read bytes the poll
            // expects. It is added back after the switch even when an exception occurred, because
            // the catch below does not return.
            if ((_DisableReceivedEventInGetResponse) && (_RaiseSPDataReceivedEvent) && (_CommunicationMode == E_CommunicationMode.SerialPort))
            {
                _SP.DataReceived -= new SerialDataReceivedEventHandler(OnSPDataReceived);
            }

            try
            {
                // Stamped again here, so the no-byte timeout counts from the start of the wait and
                // not from the write.
                _LastCharTime = DateTime.Now;
                // Ok is set in advance; in serial mode only the timeout branches or a caught
                // exception change it.
                vRec.eResult = E_MessageResult.Ok;
                switch (this._CommunicationMode)
                {
                    case E_CommunicationMode.SerialPort:
                        bool vExecReceive = true;
                        // Polls without sleeping until a byte arrives, so the thread stays busy
                        // for the whole wait.
                        while (vExecReceive)
                        {
                            if (SP.BytesToRead > 0)
                            {
                                byte vByte = (byte)SP.ReadByte();
                                _LastCharTime = DateTime.Now;

                                // Descarta bytes até encontrar o início da mensagem
                                bool vValidStart;
                                // Once the collected bytes cover the start sequence, every later
                                // byte is kept.
                                if (vRec.MsgFullSlaveResponse.MsgByteArray.Length >= _MsgStart.MsgByteArray.Length)
                                {
                                    vValidStart = true;
                                }
                                else
                                {
                                    // Before that, a byte is kept only if it equals the start byte
                                    // at the next position. With start {0x02}, the input 0xFF 0x02
                                    // 0x10 keeps 0x02 0x10. A byte that breaks a partial match is
                                    // dropped, but the bytes already matched stay.
                                    vValidStart = vByte == _MsgStart.MsgByteArray[vRec.MsgFullSlaveResponse.MsgByteArray.Length];
                                }

                                if (vValidStart)
                                {
                                    vRec.MsgFullSlaveResponse.Add(vByte);
                                }

                                // Without stop bytes, the frame can end only on silence or on
                                // timeout.
                                if (_MsgStop.MsgByteArray.Length > 0)
                                {
                                    bool vValidEndFrame = false;
                                    // The stop sequence is looked for only after at least
                                    // start-plus-stop bytes, so the stop bytes cannot overlap the
                                    // start.
                                    if (vRec.MsgFullSlaveResponse.MsgByteArray.Length >= _MsgStart.MsgByteArray.Length + _MsgStop.MsgByteArray.Length)
                                    {
                                        vValidEndFrame = true;
                                        for (int i = 0; i < _MsgStop.MsgByteArray.Length; i++)
                                        {
                                            // Compares the last stop-length bytes with the stop
                                            // sequence in order. With start {0x02}, stop {0x03}
                                            // and the bytes 02 41 03 collected, the last byte
                                            // matches and receiving ends at once. A data byte
                                            // equal to a one-byte stop sequence ends the frame in
                                            // the same way.
                                            if (vRec.MsgFullSlaveResponse.MsgByteArray[vRec.MsgFullSlaveResponse.MsgByteArray.Length - (_MsgStop.MsgByteArray.Length - i)] != _MsgStop.MsgByteArray[i])
                                            {
                                                vValidEndFrame = false;
                                                break;
                                            }
                                        }

                                        if (vValidEndFrame)
                                        {
                                            vRec.eResult = E_MessageResult.Ok;
                                            vExecReceive = false;
                                        }
                                    }
                                }
                            }

                            // Timeouts are checked only while still receiving. All three checks
                            // run, and a later check can overwrite the result of an earlier one.
                            if (vExecReceive)
                            {
                                // Verifica se acabou o timeout entre caracteres 
                                if (DateTime.Now > _LastCharTime.AddMilliseconds(_TimeOutOnReceive))
                                {
                                    vRec.eResult = E_MessageResult.NoAnswer;
                                    vExecReceive = false;
                                }
                                // Verifica se acabou o timeout de recebimento
                                if (DateTime.Now > vStart.AddMilliseconds(2 * _TimeOutOnReceive))
                                {
                                    vRec.eResult = E_MessageResult.NoAnswer;
                                    vExecReceive = false;
                                }
                                // Verifica se o timeout entre frames foi ultrapassado
                                if (vRec.MsgFullSlaveResponse.MsgByteArray.Length > 0 && DateTime.Now > _LastCharTime.AddMilliseconds(_TimeInterFrame))
                                {
                                    // After TimeInterFrame ms of silence with bytes already held,
                                    // it waits 5 ms more and, if nothing is pending, treats the
                                    // frame as complete with Ok. Because this check runs after the
                                    // two above, silence after partial data becomes Ok and not
                                    // NoAnswer whenever TimeInterFrame is shorter than the
                                    // timeout, as with the defaults 50 and 300.
                                    System.Threading.Thread.Sleep(5);
                                    if (_SP.BytesToRead == 0)
                                    {
                                        vRec.eResult = E_MessageResult.Ok;
                                        vExecReceive = false;
                                    }
                                }
                            }
                        }
                        break;

                    case E_CommunicationMode.Socket:
                        // The socket read waits at most TimeOutOnReceive ms. A timeout throws, is
                        // logged, and leaves the count at -1, which gives NoAnswer.
                        _ClientSocket.ReceiveTimeout = this._TimeOutOnReceive;
                        byte[] vBufferReceive = new byte[_ClientSocket.ReceiveBufferSize];
                        int vCountReceive = -1;
                        try
                        {
                            // No start or stop handling applies here: the bytes of this single
                            // read are the whole reply.
                            vCountReceive= _ClientSocket.ReceiveFrom(vBufferReceive, ref _ServerEndPoint);
                        }
                        catch (Exception vException)
                        {
                            _Log.Error("Run time error", vException);
                        }

                        // A zero-byte read, such as from a TCP connection the peer has closed,
                        // also counts as NoAnswer.
                        if (vCountReceive > 0)
                        {
                            // The reply is trimmed to the bytes actually read, not the whole
                            // receive buffer.
                            byte[] vReceiveTemp = new byte[vCountReceive];
                            for (int i = 0; i < vCountReceive; i++)
                            {
                                vReceiveTemp[i] = vBufferReceive[i];
                            }
                            vRec.MsgFullSlaveResponse.MsgByteArray = vReceiveTemp;
                            vRec.eResult = E_MessageResult.Ok;
                        }
                        else
                        {
                            vRec.eResult = E_MessageResult.NoAnswer;
                        }

                        break;
                }
            }
            catch (Exception vException)
            {
                _Log.Error("Run time error", vException);
                vRec.eResult = E_MessageResult.RunRimeError;
                vRec.RunTimeException = vException;
            }

            if ((_DisableReceivedEventInGetResponse) && (_RaiseSPDataReceivedEvent) && (_CommunicationMode == E_CommunicationMode.SerialPort))
            {
                _SP.DataReceived += new SerialDataReceivedEventHandler(OnSPDataReceived);
            }

            return vRec;
        }

        protected virtual bool ProcessSlaveResponse(ref SendMessageResult pSendMsgResult)
        {
            bool vRet = false;

            try
            {
                // Steps in order: a hook may change the raw reply; start, stop and checksum are
                // cut off; the checksum is checked if ControlCRCOnReceive is set; then the data
                // hook runs and CheckIfValidData accepts or rejects the data. Returns true only
                // when every check passes, with eResult Ok.
                SPMessage vFullSlaveResponse = pSendMsgResult.MsgFullSlaveResponse;
                SPMessage vDataSlaveResponse = new SPMessage(this._SPStringMode);
                // vFullSlaveResponse is a local reference, so a hook that replaces the message by
                // ref changes what is checked here but not pSendMsgResult.MsgFullSlaveResponse.
                BeforeProcessReceivedMessage(ref vFullSlaveResponse);
                vDataSlaveResponse = GetDataSlaveResponseMsg(vFullSlaveResponse);

                // The stripped data is stored even when the checks below fail.
                pSendMsgResult.MsgDataSlaveResponse = vDataSlaveResponse;

                vRet = true;
                // With ControlCRCOnReceive off, any checksum is still stripped but never compared.
                if (_ControlCRCOnReceive)
                {
                    if (CheckIfValidCRC(vDataSlaveResponse, vFullSlaveResponse, pSendMsgResult.MsgDataMasterSend, pSendMsgResult.MsgFullMasterSend))
                    {
                        vRet = true;
                    }
                    else
                    {
                        vRet = false;
                        pSendMsgResult.eResult = E_MessageResult.CRCError;
                    }

                }

                if (vRet)
                {
                    // Runs only after the checksum passed or was skipped. It receives the local
                    // data variable, so a replacement made by ref goes to CheckIfValidData but is
                    // not stored in MsgDataSlaveResponse.
                    AfterProcessedCRCOnReceivedMessage(ref vDataSlaveResponse);

                    int vNackErrorCode = 0;
                    if (CheckIfValidData(vDataSlaveResponse, vFullSlaveResponse, pSendMsgResult.MsgDataMasterSend, pSendMsgResult.MsgFullMasterSend, ref vNackErrorCode))
                    {
                        vRet = true;
                    }
                    else
                    {
                        vRet = false;
                        pSendMsgResult.eResult = E_MessageResult.NACKResponse;
                        pSendMsgResult.NackErrorCode = vNackErrorCode;
                    }
                }
            }
            catch (Exception vException)
            {
                _Log.Error("Run time error", vException);
                vRet = false;
                pSendMsgResult.eResult = E_MessageResult.RunRimeError;
                pSendMsgResult.RunTimeException = vException;
            }

            // Success overwrites any earlier status, such as a NoAnswer left by a previous
            // attempt.
            if (vRet)
            {
                pSendMsgResult.eResult = E_MessageResult.Ok;
            }

            return vRet;            
        }

        protected virtual bool CheckIfValidCRC(SPMessage pDataSlaveResponseMsg, SPMessage pFullSlaveResponseMsg, SPMessage pDataMasterSendMsg, SPMessage pFullMasterSendMsg)
        {
            try
            {
                // Recomputes the checksum over the stripped data and compares it with the bytes
                // just before the stop sequence. With start 1, stop 1, CRC length 2 and an 8-byte
                // reply, vIndexStart is 8 - 1 - 2 = 5, so bytes 5 and 6 are compared, while the
                // data was bytes 1 to 4.
                bool vRet = true;
                // With a CRC length of 0, every reply passes.
                if (this._CRCLenght > 0)
                {
                    SPMessage vCRCMessage = new SPMessage(this._SPStringMode);
                    vCRCMessage.MsgByteArray = CalculateCRC(pDataSlaveResponseMsg.MsgByteArray);
                    // If this index falls outside the reply, the resulting exception is logged and
                    // rethrown, and ProcessSlaveResponse turns it into RunRimeError.
                    int vIndexStart = pFullSlaveResponseMsg.MsgByteArray.Length - this._MsgStop.MsgByteArray.Length - this._CRCLenght;
                    for (int i = 0; i < vCRCMessage.MsgByteArray.Length; i++)
                    {
                        if (vCRCMessage.MsgByteArray[i] != pFullSlaveResponseMsg.MsgByteArray[vIndexStart + i])
                        {
                            vRet = false;
                            break;
                        }
                    }
                }


                return vRet;
            }
            catch (Exception vException)
            {
                _Log.Error("Run time error", vException);
                throw vException;
            }
        }

        
        protected virtual bool CheckIfValidData(SPMessage pDataSlaveResponseMsg, SPMessage pFullSlaveResponseMsg, SPMessage pDataMasterSendMsg, SPMessage pFullMasterSendMsg, ref int pNackErrorCode)
        {
            // The base class accepts every reply with a NACK code of 0. A subclass can override
            // this to inspect the data and report a NACK code, and ExecuteSendMessage then
            // retries.
            pNackErrorCode = 0;
            return true;
        }

        /// <summary>
        /// Retorna somente os bytes de dados retirando os bytes de inicio, fim e crc
        /// </summary>
        /// <param name="pFullSlaveResponseMsg">Mensagem em bytes completa recebida do escravo</param>
        /// <returns>Retorna somente os bytes de dados</returns>
        protected SPMessage GetDataSlaveResponseMsg(SPMessage pFullSlaveResponseMsg)
        {
            try
            {
                // Cuts in this order: start from the front, stop from the back, then the CRC from
                // the new back. For S A D1 D2 C1 C2 E with one start byte, one stop byte and two
                // CRC bytes, this gives A D1 D2 C1 C2 E, then A D1 D2 C1 C2, then A D1 D2, so the
                // address stays with the data.
                SPMessage vRet = pFullSlaveResponseMsg.Clone();


                if (this._MsgStart.MsgByteArray.Length > 0)
                {
                    vRet.RemoveByte(0, _MsgStart.MsgByteArray.Length);
                }
                if (this._MsgStop.MsgByteArray.Length > 0)
                {
                    vRet.RemoveByte(vRet.MsgByteArray.Length - _MsgStop.MsgByteArray.Length, _MsgStop.MsgByteArray.Length);
                }
                if (this._CRCLenght > 0)
                {
                    vRet.RemoveByte(vRet.MsgByteArray.Length - this._CRCLenght, this._CRCLenght);
                }

                return vRet;
            }

            catch (Exception vException)
            {
                _Log.Error("Run time error", vException);
                throw vException;
            }
        }

        /// <summary>
        /// Método chamado antes do calculo do CRC no momento do envio da mensagem
        /// </summary>
        /// <param name="pSendMessage">Mensagem completa que será enviada para o escravo</param>
        protected virtual void BeforeProcessCRCOnSendMessage(ref SPMessage pSendMessage)
        {
            
        }

        /// <summary>
        /// Método chamado antes do envio da mensagem para o escravo
        /// </summary>
        /// <param name="pSendMessage">Mensagem completa que será enviada para o escravo</param>
        protected virtual void BeforeSendMessage(ref SPMessage pSendMessage)
        {
            
        }

        /// <summary>
        /// Método chamado antes do processamento da mensagem recebida
        /// </summary>
        /// <param name="pReceivedMessage">Mensagem completa que foi recebida para o escravo</param>
        protected virtual void BeforeProcessReceivedMessage(ref SPMessage pReceivedMessage)
        {
            
        }

        /// <summary>
        /// Método chamado após a validação do CRC da mensagem recebida
        /// </summary>
        /// <param name="pReceivedMessage">Dados da mensagem recebida do escravo</param>
        protected virtual void AfterProcessedCRCOnReceivedMessage(ref SPMessage pReceivedMessage)
        {
            
        }

        /// <summary>Realiza o calculo do CRClic XOR</summary>
        private byte[] GetCRCXor(byte[] pMessage)
        {
            try
            {
                SPMessage vMsgRet = new SPMessage(this._SPStringMode);
                byte vCrc = 0;
                // The start bytes are folded into the XOR here, because the receive side passes
                // data with the start removed.
                for (int i = 0; i < _MsgStart.MsgByteArray.Length; i++)
                {
                    vCrc ^= _MsgStart.MsgByteArray[i];
                }
                for (int i = 0; i < pMessage.Length; i++)
                {
                    vCrc ^= (byte)(pMessage[i]);
                }

                // Formats the XOR as uppercase hex without padding, and a result of odd length
                // gets a leading zero: 0x0A becomes "A" and then "0A", while 0x3C stays "3C". The
                // text then goes through SPMessage in the current string mode.
                string cMsg = string.Format("{1:X}", vCrc, vCrc);
                if ((cMsg.Length + 1) % 2 == 0)
                {
                    cMsg = cMsg.Insert(0, "0");
                }
                vMsgRet.Add(new SPMessage(_SPStringMode, cMsg));
                return vMsgRet.MsgByteArray;
            }
            catch (Exception vException)
            {
                throw vException;
            }
        }

        /// <summary>Realiza o calculo do CRClic 16</summary>
        private byte[] GetCRC16(byte[] pMessage)
        {
            try
            {
                byte[] vRet = new byte[2];

                // Starts at 0xFFFF and XORs each byte into the low bits, then shifts right eight
                // times, XOR-ing 0xA001 whenever a 1 bit falls out.
                ushort vCRC16 = 0xFFFF;
                byte vCRCHi = 0xFF;
                byte vCRCLo = 0xFF;

                byte[] vMsg = new byte[pMessage.Length];
                for (int i = 0; i < pMessage.Length; i++)
                {
                    vMsg[i] = pMessage[i];
                }

                for (int i = 0; i < vMsg.Length; i++)
                {
                    vCRC16 ^= vMsg[i];

                    //Calculo do CRC - Maiores informações no codigo de exemplo do Modbus
                    for (int vCount = 0; vCount < 8; vCount++)
                    {
                        ushort vFlgSrl = (ushort)(vCRC16 & 1);
                        vCRC16 = (ushort)((vCRC16 >> 1) & 0x7FFF);
                        if (vFlgSrl == 1)
                        {
                            vCRC16 = (ushort)(vCRC16 ^ 0xA001);
                        }
                    }
                }

                //Retira o MSB e LSB do codigo do CRC
                vRet[1] = vCRCHi = (byte)((vCRC16 >> 8) & 0xFF);
                // Low byte first, then high byte, and frames carry and compare the checksum in
                // that order; GetSum16 uses the opposite order.
                vRet[0] = vCRCLo = (byte)(vCRC16 & 0xFF);

                return vRet;
            }
            catch (Exception vException)
            {
                throw vException;
            }
        }

        /// <summary>Realiza o calculo da soma de 16 bits</summary>
        private byte[] GetSum16(byte[] pMessage)
        {
            try
            {
                byte[] vRet = new byte[2];

                // The sum starts at the message length and adds each byte: for {0x01, 0x02} that
                // is 2 + 1 + 2 = 5. Bits above 16 are dropped, and the result is high byte first,
                // {0x00, 0x05}.
                long vSoma = pMessage.Length;
                for (int i = 0; i < pMessage.Length; i++)
                {
                    vSoma += pMessage[i];
                }
                vRet[0] = (byte)((vSoma & 0xFF00) / 0x100);
                vRet[1] = (byte)(vSoma & 0xFF);

                return vRet;
            }
            catch (Exception vException)
            {
                throw vException;
            }
        }

        /// <summary>
        /// Closes serial port
        /// </summary>
        public virtual void CloseConnection()
        {
            {
                // Cleared first, so that a later ResetSerialPort no longer reopens the link and
                // IsOpen reads false in socket mode.
                this._ShouldBeOpened = false;

                // In either mode both transports are closed, the mode's own one first, and every
                // error is swallowed.
                switch (_CommunicationMode)
                {
                    case E_CommunicationMode.SerialPort:
                        try
                        {
                            if (_SP != null)
                            {
                                if (_SP.IsOpen)
                                {
                                    _SP.Close();
                                }
                            }
                        }
                        catch
                        {
                        }

                        try
                        {
                            if (_ClientSocket != null)
                            {
                                _ClientSocket.Close();
                            }
                        }
                        catch
                        {
                        }
                        break;

                    case E_CommunicationMode.Socket:
                        try
                        {
                            if (_ClientSocket != null)
                            {
                                _ClientSocket.Close();
                            }
                        }
                        catch
                        {
                        }

                        try
                        {
                            if (_SP != null)
                            {
                                if (_SP.IsOpen)
                                {
                                    _SP.Close();
                                }
                            }
                        }
                        catch
                        {
                        }
                        break;
                }
            }
        }
        
        /// <summary>Opens serial port</summary>
        public virtual bool OpenConnection(int pPortNumber)
        {
            bool vRet = false;

            try
            {
                switch (_CommunicationMode)
                {
                    case E_CommunicationMode.SerialPort:                        
                        // In serial mode the number becomes a COMn name, and
                        // OpenConnection(string) does the work.
                        vRet = OpenConnection("COM" + pPortNumber.ToString());
                        break;

                    case E_CommunicationMode.Socket:
                        // The port is stored in the settings, so PortNumber and PortName read it
                        // back afterwards.
                        _SocketSettings.port = pPortNumber;

                        _ClientSocket = new Socket(_SocketSettings.ServerIPAddress.AddressFamily
                                                                , _SocketSettings.socketType
                                                                , _SocketSettings.protocolType);

                        // Built once per open, and ResetSerialPort reuses it.
                        _ServerEndPoint = new IPEndPoint(_SocketSettings.ServerIPAddress, _SocketSettings.port);

                        switch (_SocketSettings.protocolType)
                        {
                            // TCP connects now, and a refused connection throws into the catch,
                            // which returns false. UDP needs no connection, so opening succeeds
                            // without contacting the server.
                            case ProtocolType.Tcp:
                                _ClientSocket.Connect(_ServerEndPoint);
                                break;
                            case ProtocolType.Udp:
                                break;
                        }

                        vRet = true;
                        // Set before validation so that ExecuteSendMessage, which in socket mode
                        // treats ShouldBeOpened as open, can send while ValidateConnection runs.
                        _ShouldBeOpened = vRet;
                        if (vRet)
                        {
                            // The flag keeps CheckCommunicationError quiet while
                            // ValidateConnection runs.
                            _ValidatingConnection = true;
                            vRet = ValidateConnection();
                            _ValidatingConnection = false;
                            // A failed validation closes the link again, which also clears
                            // ShouldBeOpened.
                            if (vRet == false)
                                this.CloseConnection();
                        }

                        break;
                }
            }
            catch
            {
                vRet = false;
            }
            
            return vRet;
        }

        public virtual bool OpenConnection(VSocketSettings pSocketSettings)
        {
            bool vRet = false;

            try
            {
                this._SocketSettings = pSocketSettings;

                // Writes the mode field directly, without the CommunicationMode setter's check, so
                // this switches to socket mode even while a serial port is open.
                this._CommunicationMode = E_CommunicationMode.Socket;
                // The parameterless overload then opens at _SocketSettings.port through
                // OpenConnection(int).
                vRet = this.OpenConnection();
            }
            catch
            {
                vRet = false;
            }

            return (vRet);
        }

        public virtual bool OpenConnection(VConnectionSettings pConnectionSettings)
        {
            bool vRet = false;

            try
            {
                // Takes both the socket settings and the mode from the argument, again without the
                // CommunicationMode setter's check.
                this._SocketSettings = pConnectionSettings.SocketSettings;
                this._CommunicationMode = pConnectionSettings.CommunicationMode;
                switch (this._CommunicationMode)
                {
                    case E_CommunicationMode.SerialPort:                        
                        // The COM number becomes a COMn name through PortNumber, and the port is
                        // then opened by that name.
                        this.PortNumber = pConnectionSettings.ComPortNumber;                        
                        vRet = this.OpenConnection(this.PortName);
                        break;
                    case E_CommunicationMode.Socket:                        
                        // In socket mode PortNumber reads back the port from the settings just
                        // stored.
                        vRet = this.OpenConnection(this.PortNumber);
                        break;
                }
            }
            catch
            {
                vRet = false;
            }

            return (vRet);
        }

        /// <summary>Opens serial port</summary>
        public virtual bool OpenConnection()
        {
            bool vRet = false;

            try
            {
                // Reopens with whatever the driver already holds: the current serial port name, or
                // the port in _SocketSettings.
                switch(this._CommunicationMode)
                {
                    case E_CommunicationMode.SerialPort:
                        vRet = OpenConnection(this.PortName);
                        break;
                    case E_CommunicationMode.Socket:
                        vRet = OpenConnection(this.PortNumber);
                        break;
                }
            }
            catch
            {
                vRet = false;
            }

            return vRet;
        }
        
        /// <summary>Opens serial port</summary>        
        public virtual bool OpenConnection(string pPortName)
        {
            bool vRet = false;

            try
            {
                switch(_CommunicationMode)
                {
                    case E_CommunicationMode.SerialPort:

                        // With _SP null, nothing is opened and false is returned.
                        if (_SP != null)
                        {
                            // An open port is closed first, because SerialPort does not allow
                            // PortName to change while the port is open.
                            if (_SP.IsOpen)
                            {
                                _SP.Close();
                            }
                            _SP.PortName = pPortName;
                            // If Open throws, the empty catch below returns false and leaves
                            // ShouldBeOpened as it was.
                            _SP.Open();
                            vRet = _SP.IsOpen;
                            _ShouldBeOpened = vRet;
                            if (vRet)
                            {
                                _ValidatingConnection = true;
                                vRet = ValidateConnection();
                                _ValidatingConnection = false;
                                if (vRet == false)
                                    CloseConnection();
                            }
                            
                        }
                        break;

                    case E_CommunicationMode.Socket:
                        // In socket mode the name must be a port number; anything else throws
                        // FormatException, and the call returns false.
                        vRet = OpenConnection(int.Parse(pPortName));
                        break;
                }
            }
            catch
            {                
            }
            return vRet;
        }

        /// <summary>
        /// Controls if the driver is properly connected with the slave hardware
        /// </summary>
        /// <returns>true - slave is ok, false - slave is not connected</returns>
        public virtual bool ValidateConnection()
        {
            bool vRet = false;

            try
            {
                // The base check only repeats ShouldBeOpened, which the OpenConnection overloads
                // have just set to true, so it passes. An override can test the slave instead, and
                // sends made during that test do not raise CommunicationError.
                vRet = this._ShouldBeOpened;
            }
            catch
            {
                vRet = false;
            }

            return vRet;
        }
        
        /// <summary>Opens serial port with specified SerialPort instance</summary>        
        public virtual bool OpenConnection(SerialPort pSP)
        {
            bool vRet = false;

            try
            {
                // A null port, or socket mode, leaves everything unchanged and returns false.
                if (pSP != null)
                    if (_CommunicationMode == E_CommunicationMode.SerialPort)
                    {
                        // The given port replaces _SP, and the handlers attached through the
                        // Raise* properties move to it.
                        SP = pSP;
                        // A port that is already open is used as it is, without applying a name or
                        // settings.
                        if (!_SP.IsOpen)
                        {
                            _SP.Open();
                        }
                        vRet = _SP.IsOpen;
                        this._ShouldBeOpened = vRet;
                        if (vRet)
                        {
                            _ValidatingConnection = true;
                            vRet = ValidateConnection();
                            _ValidatingConnection = false;
                            if (vRet == false)
                                CloseConnection();
                        }
                    }
            }
            catch
            {
                vRet = false;
            }

            return vRet;
        }

        
        protected virtual byte[] CalculateCRC(byte[] pMessage)
        {
            try
            {
                byte[] vCRC;

                // Used both for sending and for checking replies, so both directions use the same
                // algorithm. Any value not listed, such as NoCRC, gives an empty array, so no
                // checksum is appended.
                switch(_CRCType)
                {
                    case E_CrcType.Sum16:
                        vCRC = this.GetSum16(pMessage);
                        break;
                    case E_CrcType.CRC16:
                        vCRC = this.GetCRC16(pMessage);
                        break;
                    case E_CrcType.CRCXor:
                        vCRC = this.GetCRCXor(pMessage);
                        break;
                    default:
                    case E_CrcType.NoCRC:
                        vCRC = new byte[0];
                        break;
                }

                return vCRC;
            }
            catch (Exception vException)
            {
                throw vException;
            }
        }

        
        #region virtual overloads
        /// <summary>Sends message to EE</summary>      
        public virtual SendMessageResult SendMessage(SPMessage pMsgData, bool pProcessSlaveResponse)
        {
            // Every public send goes through the exception-catching overload, so callers receive
            // failures as eResult values.
            return ExecuteSendMessage(pMsgData, pProcessSlaveResponse);
        }

        /// <summary>Sends message to EE</summary>      
        public virtual SendMessageResult SendMessage(bool pProcessSlaveResponse)
        {
            // Resends the driver's current MsgData, which each send replaces with the data it was
            // given.
            return SendMessage(_MsgData, pProcessSlaveResponse);
        }

        /// <summary>Sends message to EE</summary>      
        public virtual SendMessageResult SendMessage(SPMessage pMsgData)
        {
            // Waits for the reply and checks it by default.
            return SendMessage(pMsgData, true);
        }
        /// <summary>Sends message to EE</summary>      
        public virtual SendMessageResult SendMessage()
        {
            return SendMessage(_MsgData, true);
        }
        #endregion

        /// <summary>Faz o calculo dos tempos de envio interframe e intercaracter - (1msec offset, velocidade x3 de segurança)</summary>
        public virtual void AutoSetTimeInter()
        {
            AutoSetTimeInter(1, 3);
        }
                
        /// <summary>Faz o calculo dos tempos de envio interframe e intercaracter - use (0,0) sem offset e velocidade ideal</summary>
        /// <param name="pAddOffsetMsec">Tempo em msec para mais ou para menos</param>
        /// <param name="pMulSecurity">Multiplica a velocidade pelo valor informado. Valor menor que 1 elimina o multiplicador.</param>
        public virtual void AutoSetTimeInter(int pAddOffsetMsec, double pMulSecurity)
        {
            // Reads BaudRate from _SP, so set the baud rate before calling.
            try
            {
                // Values below 1 are raised to 1, so a call with (0, 0) behaves like (1, 1).
                if (pAddOffsetMsec < 1) pAddOffsetMsec = 1;
                if (pMulSecurity < 1) pMulSecurity = 1;

                // At 9600 baud with factor 3 and offset 1: 1000 / 9600 × 38.5 × 3 ≈ 12.03, rounded
                // to 12, plus 1 gives 13 ms between frames. Math.Round on a decimal rounds a
                // midpoint to even, so 12.5 becomes 12.
                _TimeInterFrame = (int)(Math.Round((decimal)((1000d / _SP.BaudRate) * (38.5 * pMulSecurity)), 0) + pAddOffsetMsec);
                // The 2 ms floor matters at fast rates: at 115200 baud with factor 1 and offset 1
                // the formula gives 0 + 1 = 1, which is raised to 2.
                if (_TimeInterFrame < 2)
                    _TimeInterFrame = 2;

                // Same formula with 16.5: at 9600 baud, factor 3 and offset 1 it gives about 5.16,
                // rounded to 5, plus 1, so 6 ms.
                _TimeInterChar = (int)(Math.Round((decimal)((1000d / _SP.BaudRate) * (16.5 * pMulSecurity)), 0) + pAddOffsetMsec);                
                if (_TimeInterChar < 2)
                    _TimeInterChar = 2;
            }
            catch (Exception vException)
            {
                throw vException; 
            }
        }

        /// <summary>
        /// Evento dispara quando o status de comunicação com o escravo muda
        /// </summary>
        public event SlaveConnectionChangedEventHandler SlaveConnectionChanged;

        /// <summary>
        /// Evento dispara quando o status de comunicação com o escravo muda
        /// </summary>
        public event CommunicationErrorEventHandler CommunicationError;

        /// <summary>
        /// Evento dispara quando o status de comunicação com o escravo muda
        /// </summary>
        protected virtual void OnSlaveConnectionChanged(SlaveConnectionChangedEventArgs e)
        {
            if (SlaveConnectionChanged != null)
            {
                // Handlers run on the thread that reported the change; for CTS changes that is the
                // thread on which SerialPort raises PinChanged.
                SlaveConnectionChanged(this, e);
            }
        }

        /// <summary>
        /// Evento dispara quando o status de comunicação com o escravo muda
        /// </summary>
        protected virtual void OnCommunicationError(CommunicationErrorEventArgs e)
        {
            if (CommunicationError != null)
            {
                // Called only from CheckCommunicationError, so handlers see changes of status, not
                // every failure, on the thread that sent the message.
                CommunicationError(this, e);
            }
        }
        
        /// <summary>
        /// Analisa o resultado do envio da mensagem e dispara o evento CommunicationError
        /// apenas se ocorreu uma mudança no estado da comunicação.
        /// </summary>
        /// <param name="pResult">Resultado do envio da mensagem</param>
        protected virtual void CheckCommunicationError(SendMessageResult pResult)
        {
            try
            {
                // Results produced while a connection is being validated are ignored entirely and
                // do not update the stored status.
                if (_ValidatingConnection == false)
                {
                    CommunicationErrorEventArgs vEA = new CommunicationErrorEventArgs(pResult);
                    // Several results with the same status in a row raise one event, at the first
                    // of them, and the stored status changes only when the event is raised.
                    if (vEA.Status != _CommunicationErrorStatus)
                    {
                        _CommunicationErrorStatus = vEA.Status;
                        OnCommunicationError(vEA);
                    }
                }
            }
            catch (Exception vException)
            {
                _Log.Error("Run time error", vException);
                throw vException;
            }
        }

        /// <summary>Método chamado no evento SerialPort.DataReceived</summary>
        /// <param name="sender">Objeto SerialPort</param>
        /// <param name="e">Argumentos do evento</param>
        public virtual void OnSPDataReceived(object sender, SerialDataReceivedEventArgs e)
        {

        }

        /// <summary>Método chamado no evento SerialPort.Disposed</summary>
        /// <param name="sender">Objeto SerialPort</param>
        /// <param name="e">Argumentos do evento</param>
        public virtual void OnSPDisposed(object sender, EventArgs e)
        {

        }

        /// <summary>Método chamado no evento SerialPort.ErrorReceived</summary>
        /// <param name="sender">Objeto SerialPort</param>
        /// <param name="e">Argumentos do evento</param>
        public virtual void OnSPErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {

        }

        /// <summary>Método chamado no evento SerialPort.PinChanged</summary>
        /// <param name="sender">Objeto SerialPort</param>
        /// <param name="e">Argumentos do evento</param>
        public virtual void OnSPPinChanged(object sender, SerialPinChangedEventArgs e)
        {
            // Only CTS changes count, and only while the port is open. A held CTS line reports the
            // slave as connected, and a dropped line reports it as disconnected.
            if (e.EventType == SerialPinChange.CtsChanged)
            {
                if (_SP.IsOpen)
                {
                    if (_SP.CtsHolding)
                    {
                        OnSlaveConnectionChanged(new SlaveConnectionChangedEventArgs(true, e));
                    }
                    else
                    {
                        OnSlaveConnectionChanged(new SlaveConnectionChangedEventArgs(false, e));
                    }
                }
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Close connection and dispose
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                // Closes both transports first, then disposes the serial port. Errors are logged
                // and not thrown.
                this.CloseConnection();
                if (_SP != null)
                {
                    _SP.Dispose();
                }
            }
            catch (Exception e)
            {
                _Log.Error("Run time error", e);
            }
        }

        #endregion

        /// <summary>
        /// Returns the port names
        /// </summary>
        /// <returns></returns>
        public static string[] GetPortNames()
        {
            // Mono lists /dev/tty*, while a "COMn" port name opens the file COMn of the working directory there: those count too.
            return SerialPort.GetPortNames().Concat(System.IO.Directory.GetFiles(".", "COM*").Select(System.IO.Path.GetFileName)).ToArray();
        }
    }
}
