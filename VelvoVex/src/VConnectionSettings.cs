/*
 * Connection configuration and the result types of serial-protocol exchanges. VConnectionSettings
 * is persisted as XML through BaseSerializableClass: it uses that class's XmlPath, XmlFileName and
 * Load, and overrides the copy and default hooks. It holds the communication mode, the serial-port
 * choice, the socket settings and the demo flags. SendMessageResult, ReceiveMessageResult and
 * VCmdResult carry the outcome of a send, a receive and a command, wrapping SPMessage buffers.
 * SlaveConnectionChangedEventArgs carries a slave-connected flag together with the serial pin
 * event that came with it.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.IO.Ports;
using SelbeBex.BaseClasses;

namespace VelvoVex
{
    [Serializable()]
    public class VConnectionSettings : BaseSerializableClass
    {
        private E_CommunicationMode _CommunicationMode;
        private bool _DemoMode;
        private bool _RetryingInDemoMode;
        private VSocketSettings _SocketSettings = new VSocketSettings();
        private bool _AutodetectSerialPort = true;
        private int _ComPortNumber = 1;

        /// <summary>
        /// Only names the file; the path is not set here and nothing is loaded.
        /// </summary>
        public VConnectionSettings()
        {
            this.XmlFileName = "Connection.xml";
        }

        /// <summary>
        /// The only constructor that loads straight away. The path and file name are assigned
        /// before Load runs, so the read uses them.
        /// </summary>
        public VConnectionSettings(string pXmlPath, string pXmlFileName)
        {
            this.XmlFileName = pXmlFileName;
            this.XmlPath = pXmlPath;
            this.Load();
        }

        /// <summary>
        /// Sets the path with the default file name but does not load; the caller has to call Load
        /// to read the file.
        /// </summary>
        public VConnectionSettings(string pXmlPath)
        {
            this.XmlPath = pXmlPath;
            this.XmlFileName = "Connection.xml";
        }

        /// <summary>
        /// Runtime-only flag, left out of the XML file by XmlIgnore; cloning and defaults both
        /// reset it to false.
        /// </summary>
        [XmlIgnore()]
        public bool RetryingInDemoMode
        {
            get { return this._RetryingInDemoMode; }
            set { this._RetryingInDemoMode = value; }
        }

        public VSocketSettings SocketSettings
        {
            get { return this._SocketSettings; }
            set { this._SocketSettings = value; }
        }

        public E_CommunicationMode CommunicationMode
        {
            get { return this._CommunicationMode; }
            set { this._CommunicationMode = value; }
        }

        public bool AutodetectSerialPort
        {
            get { return this._AutodetectSerialPort; }
            set { this._AutodetectSerialPort = value; }
        }

        public bool DemoMode
        {
            get { return this._DemoMode; }
            set { this._DemoMode = value; }
        }

        public int ComPortNumber
        {
            get { return this._ComPortNumber; }
            set { this._ComPortNumber = value; }
        }

        /// <summary>
        /// Copies every persisted field from pClone, which must be a VConnectionSettings or the
        /// cast throws InvalidCastException. SocketSettings is copied by reference, so both objects
        /// then share one VSocketSettings instance. RetryingInDemoMode is not copied but cleared.
        /// </summary>
        protected override void DoCloneInfoFrom(object pClone)
        {
            try
            {
                VConnectionSettings localClone = (VConnectionSettings)pClone;
                this._SocketSettings = localClone._SocketSettings;
                this._CommunicationMode = localClone._CommunicationMode;
                this._AutodetectSerialPort = localClone._AutodetectSerialPort;
                this._DemoMode = localClone._DemoMode;
                this._ComPortNumber= localClone._ComPortNumber;
                this._RetryingInDemoMode = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Restores the starting values: serial-port mode, autodetect on, port number 1, demo off
        /// and a fresh socket settings object. Any exception is swallowed.
        /// </summary>
        protected override void SetDefaultData()
        {
            try
            {
                this._SocketSettings = new VSocketSettings();
                this._CommunicationMode = E_CommunicationMode.SerialPort;
                this._AutodetectSerialPort = true;
                this._DemoMode = false;
                this._ComPortNumber = 1;
                this._RetryingInDemoMode = false;
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Outcome of one send. eResult starts as RunRimeError until the sender sets it. The four
    /// SPMessage fields, separate full and data messages for the master send and the slave
    /// response, start as empty Normal-mode messages and are non-null unless replaced.
    /// </summary>
    [Serializable()]
    public class SendMessageResult
    {
        private E_MessageResult _eResult = E_MessageResult.RunRimeError;
        private SPMessage _MsgFullSlaveResponse = new SPMessage();
        private SPMessage _MsgDataSlaveResponse = new SPMessage();
        private SPMessage _MsgFullMasterSend = new SPMessage();
        private SPMessage _MsgDataMasterSend = new SPMessage();
        private int _NumberOfSends;
        private int _NackErrorCode;
        /// <summary>
        /// Starts as a plain Exception instance rather than null, so readers can access it without
        /// a null check.
        /// </summary>
        private Exception _RunTimeException = new Exception();

        public SendMessageResult()
        {
        }

        public E_MessageResult eResult
        {
            get { return _eResult; }
            set { _eResult = value; }
        }

        public SPMessage MsgFullSlaveResponse
        {
            get { return _MsgFullSlaveResponse; }
            set { _MsgFullSlaveResponse = value; }
        }

        public SPMessage MsgDataSlaveResponse
        {
            get { return _MsgDataSlaveResponse; }
            set { _MsgDataSlaveResponse = value; }
        }

        public SPMessage MsgFullMasterSend
        {
            get { return _MsgFullMasterSend; }
            set { _MsgFullMasterSend = value; }
        }

        public SPMessage MsgDataMasterSend
        {
            get { return _MsgDataMasterSend; }
            set { _MsgDataMasterSend = value; }
        }

        public int NumberOfSends
        {
            get { return _NumberOfSends; }
            set { _NumberOfSends = value; }
        }

        public int NackErrorCode
        {
            get { return _NackErrorCode; }
            set { _NackErrorCode = value; }
        }

        public Exception RunTimeException
        {
            get { return _RunTimeException; }
            set { _RunTimeException = value; }
        }
    }

    /// <summary>
    /// Outcome of one receive. eResult starts as NoAnswer, so a result nobody has set reads as no
    /// reply.
    /// </summary>
    [Serializable()]
    public class ReceiveMessageResult
    {
        private E_MessageResult _eResult = E_MessageResult.NoAnswer;
        private SPMessage _MsgFullSlaveResponse = new SPMessage();
        private Exception _RunTimeException = new Exception();

        public ReceiveMessageResult()
        {
        }

        /// <summary>
        /// Builds the response buffer in the given string mode.
        /// </summary>
        public ReceiveMessageResult(E_SPMessageStringMode pSPStringMode)
        {
            _MsgFullSlaveResponse = new SPMessage(pSPStringMode);
        }

        public E_MessageResult eResult
        {
            get { return _eResult; }
            set { _eResult = value; }
        }

        public SPMessage MsgFullSlaveResponse
        {
            get { return _MsgFullSlaveResponse; }
            set { _MsgFullSlaveResponse = value; }
        }

        public Exception RunTimeException
        {
            get { return _RunTimeException; }
            set { _RunTimeException = value; }
        }

        //use _MsgFullSlaveResponse
        public E_SPMessageStringMode SPStringMode
        {
            // Setting the mode re-renders the response string from its unchanged bytes. Both
            // accessors throw NullReferenceException if MsgFullSlaveResponse has been set to null.
            get { return _MsgFullSlaveResponse.StringMode; }
            set { _MsgFullSlaveResponse.StringMode = value; }
        }
    }

    /// <summary>
    /// Base result of a device command. Its fields are protected and its properties virtual, so
    /// subclasses can reuse or override them. Every property is XmlIgnore, so XML serialization of
    /// a subclass leaves all of them out. eResult keeps the enum's default value unless the
    /// pInitMsgResult constructor is used.
    /// </summary>
    [Serializable()]
    public class VCmdResult
    {
        protected bool _CmdExecuted;
        protected E_MessageResult _eResult;
        protected int _NACKErrorCode;
        protected bool _InDemoMode;
        protected Exception _RunTimeException = new Exception();
        protected SendMessageResult _SendMsgResult = new SendMessageResult();

        public VCmdResult()
        {
        }

        public VCmdResult(E_MessageResult pInitMsgResult)
        {
            this._eResult = pInitMsgResult;
        }

        [XmlIgnore()]
        virtual public bool CmdExecuted
        {
            get { return _CmdExecuted; }
            set { _CmdExecuted = value; }
        }

        [XmlIgnore()]
        virtual public E_MessageResult eResult
        {
            get { return _eResult; }
            set { _eResult = value; }
        }

        [XmlIgnore()]
        virtual public int NackErrorCode
        {
            get { return _NACKErrorCode; }
            set { _NACKErrorCode = value; }
        }

        [XmlIgnore()]
        virtual public Exception RunTimeException
        {
            get { return _RunTimeException; }
            set { _RunTimeException = value; }
        }

        [XmlIgnore()]
        virtual public bool InDemoMode
        {
            get { return this._InDemoMode; }
            set { this._InDemoMode = value; }
        }

        [XmlIgnore()]
        virtual public SendMessageResult SendMsgResult
        {
            get { return _SendMsgResult; }
            set { _SendMsgResult = value; }
        }
    }

    /// <summary>
    /// Event data for a change in the slave connection, exposed to COM only through
    /// ComSlaveConnectionChangedEventArgsInterface because of ClassInterfaceType.None. SPe is a
    /// public field holding the serial pin event that came with the change. The parameterless
    /// constructor leaves SPe null and SlaveConnected false.
    /// </summary>
    [Serializable()]
    [Guid("1D53A3E8-EBBA-33C7-944E-E72A2064F938")]
    [ClassInterface(ClassInterfaceType.None)]
    public class SlaveConnectionChangedEventArgs : ComSlaveConnectionChangedEventArgsInterface
    {
        public SlaveConnectionChangedEventArgs()
        {
        }

        public SlaveConnectionChangedEventArgs(bool pSlaveConnected, SerialPinChangedEventArgs pSPe)
        {
            this.SlaveConnected = pSlaveConnected;
            this.SPe = pSPe;
        }
        private bool _SlaveConnected;
        public SerialPinChangedEventArgs SPe;

        public Boolean SlaveConnected
        {
            get { return _SlaveConnected; }
            set { _SlaveConnected = value; }
        }
    }
}
