using System;
using System.IO.Ports;
using SelbeBex.Statics;
using hDefaultScalePCL;

namespace ZalbeTro
{
    /// <summary>
    /// Scale driver for serial scales with new value for each line
    /// </summary>
    public class VSerialScale : VScale, IVSerialScale
    {
        //==========================================================================
        //Internal variables
        //ATTENTION: derivate classes has to use these objects to use the generic code

        /// <summary>
        /// Serial Port for communication with scale
        /// </summary>
        protected SerialPort _Port = new SerialPort();

        /// <summary>
        /// Information that marks the end of each line of scale (the string between two consecutive lines), always contains
        /// two bytes: 13 and 10
        /// </summary>
        protected string _EndInformationString = "\r\n";

        /// <summary>
        /// Waiting chars buffer.
        /// We do this trick because when Port DataReceived activates, not all data is present, so we need to create
        /// another buffer then we have to manage buffer after that all data is available.
        /// </summary>
        protected string _SerialPortBuffer = "";

        /// <summary>
        /// If usually we reads more than limit bytes we reset the buffer
        /// </summary>
        protected int _MaxBufferSize = 500; //bytes

        /// <summary>
        /// Dedicated object used to synchronize access to the buffer
        /// </summary>
        private readonly object _SerialPortBufferLock = new object();

        //==========================================================================
        //Constructors

        /// <summary>
        /// Basic constructor
        /// </summary>
        public VSerialScale()
        {
        }

        //==========================================================================
        //Public properties

        public int MaxBufferSize
        {
            get { return _MaxBufferSize; }
            set { _MaxBufferSize = value; }
        }

        /// <summary>
        /// Port for connection
        /// </summary>
        public SerialPort Port
        {
            get { return _Port; }
            set { _Port = value; }
        }

        /// <summary>
        /// Information that marks the end of each line of scale (the string between two consecutive lines), always contains
        /// two bytes: 13 and 10
        /// </summary>
        public string EndInformationString
        {
            get { return _EndInformationString; }
            set { _EndInformationString = value; }
        }

        //==========================================================================
        //Protected functions

        /// <summary>
        /// Send commands to device at connection time to initialize it
        /// </summary>
        protected virtual void SendConnectionCommands()
        {

        }

        /// <summary>
        /// Send commands to close connection with device
        /// </summary>
        protected virtual void SendDisconnectionCommands()
        {

        }

        /// <summary>
        /// Manage buffer of port DataReceived
        /// </summary>
        protected virtual void ManageBuffer()
        {
            try
            {
                string[] sLines = null;
                // A dedicated lock object is used, since the buffer string is reassigned inside
                // the lock.
                lock (_SerialPortBufferLock)
                {
                    // Splitting with RemoveEmptyEntries drops empty pieces, so consecutive
                    // terminators or a leading terminator never produce blank readings.
                    sLines = _SerialPortBuffer.Split(new string[] { _EndInformationString }, StringSplitOptions.RemoveEmptyEntries);
                    if (sLines != null)
                    {
                        if (sLines.Length > 0)
                        {
                            // When the buffer does not end with the terminator, the last piece is
                            // an incomplete line; it is kept for the next read and blanked here so
                            // it is not parsed twice.
                            if (_SerialPortBuffer.EndsWith(_EndInformationString))
                            {
                                //fine stringa
                                _SerialPortBuffer = "";
                            }
                            else
                            {
                                //metto l'ultima linea in _SerialPortBuffer e la tolgo da sLines
                                _SerialPortBuffer = sLines[sLines.Length - 1];
                                sLines[sLines.Length - 1] = "";
                            }
                        }
                        else
                        {
                            // Nothing but terminators was buffered, so the buffer is cleared
                            // rather than kept growing.
                            _SerialPortBuffer = "";
                        }
                    }
                }
                // Lines are parsed after leaving the lock; ManageScaleInformation and
                // ProcessNewScaleWeight run on the completed lines only, and blank entries are
                // skipped.
                if (sLines != null)
                {
                    if (sLines.Length > 0)
                    {
                        for (int i = 0; i < sLines.Length; i++)
                        {
                            if (sLines[i] != "")
                            {
                                ProcessNewScaleWeightArgs pNewWeightInfo = ManageScaleInformation(sLines[i]);
                                ProcessNewScaleWeight(pNewWeightInfo);
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Manage scale information
        /// </summary>
        /// <param name="pInfo"></param>
        /// <returns></returns>
        protected virtual ProcessNewScaleWeightArgs ManageScaleInformation(string pInfo)
        {
            try
            {
                ProcessNewScaleWeightArgs pResult = new ProcessNewScaleWeightArgs();

                string sWeightInfo = "";
                bool numbersExist = false;
                pResult.ScaleCompleteInformation = pInfo;
                // Collects the first run of digits, '.', ',' and '-' characters; spaces inside the
                // run are skipped, and any other character ends it once a digit or sign has been
                // seen.
                for (int i = 0; i < pInfo.Length; i++)
                {
                    if (Char.IsNumber(pInfo[i]) || pInfo[i] == '.' || pInfo[i] == ',' || pInfo[i] == '-')
                    {
                        sWeightInfo += pInfo[i].ToString();
                        numbersExist = true;
                    }
                    else
                    {
                        // Leading non-numeric text such as status letters is ignored; only a
                        // non-space character after the number stops the scan, e.g. "ES+  142.85
                        // kg" yields "142.85".
                        if (numbersExist == true && pInfo[i] != ' ') //when we are get the number and we obtain something different from number exit from info checking
                        {
                            break;
                        }
                    }
                }

                if (numbersExist == true)
                {
                    // A comma is treated as the decimal separator, so "142,85" parses as 142.85
                    // with the invariant-style format in StringConversions.NFI.
                    sWeightInfo = sWeightInfo.Trim().Replace(',', '.');
                    pResult.ScaleNumberInformation = sWeightInfo;
                    try
                    {
                        // A run such as "1.2.3" or "-" fails to parse and is reported through
                        // HasDataErrors instead of throwing.
                        pResult.ScaleWeight = double.Parse(sWeightInfo, StringConversions.NFI);
                        pResult.HasDataErrors = false;
                    }
                    catch
                    {
                        pResult.HasDataErrors = true;
                    }
                }
                else
                {
                    // A line with no numeric characters at all is flagged as a data error with
                    // ScaleWeight left at its default.
                    pResult.HasDataErrors = true;
                }

                return pResult;
            }
            catch
            {
                throw;
            }
        }

        //==========================================================================
        //Overridable class

        public override string ScaleCode { get { return "RS232 Scale"; } }

        public override string ScaleInfo { get { return ""; } }


        //==========================================================================
        //Overridable interface

        /// <summary>
        /// Initialize scale driver
        /// </summary>
        protected override void OnInizialize()
        {
            try
            {
                base.OnInizialize();

                // A threshold of one byte raises DataReceived for every arrival; the handler
                // reassembles full lines in the buffer. One byte is also the port's default, which
                // stays where the runtime (Mono) does not implement the setting.
                try { _Port.ReceivedBytesThreshold = 1; } catch (NotImplementedException) { }
                // Handlers are attached on every initialize call, so initializing twice on the
                // same port would process each line twice.
                _Port.DataReceived += new SerialDataReceivedEventHandler(_Port_DataReceived);
                _Port.PinChanged += new SerialPinChangedEventHandler(_Port_PinChanged);
                _Port.ErrorReceived += new SerialErrorReceivedEventHandler(_Port_ErrorReceived);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Open connection with scale and get first values (not necessary a steady value)
        /// </summary>
        /// <returns></returns>
        public override bool Connect()
        {
            bool bRes = false;
            try
            {
                // Status is set before opening, so a failed open still leaves it at Normal while
                // Connect returns false.
                ScaleStatus = E_ScaleStatus.Normal;
                _Port.Open();

                // Connection commands need the port open, so they are sent after Open and before
                // the base connection logic reads values.
                SendConnectionCommands();

                // Any exception from opening or sending commands is swallowed and reported only as
                // a false result.
                bRes = base.Connect();
            }
            catch (Exception)
            {
                bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// Close connection with scale
        /// </summary>
        /// <returns></returns>
        public override bool Disconnect()
        {
            try
            {
                // Disconnection commands are sent before the port is closed, since they cannot be
                // written afterwards.
                SendDisconnectionCommands();
                if (_Port.IsOpen)
                {
                    _Port.Close();
                }

                return base.Disconnect();
            }
            catch (Exception f)
            {
                throw f;
            }
        }

        /// <summary>
        /// Scale Tare
        /// </summary>
        protected override bool SendTareToScale()
        {
            try
            {
                // The tare command is followed by the same terminator used to split incoming
                // lines.
                _Port.Write(_TareCommand + _EndInformationString);
                return true;
            }
            catch
            {
                return false;
            }
        }

        //==========================================================================
        //Overridable Interface Properties

        public override bool IsConnected
        {
            get { return (_Port != null) ? _Port.IsOpen : false; }
        }
        
        //==========================================================================
        //Internal functions

        /// <summary>
        /// Happen when a new signal is generated by scale
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void _Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (_Port.IsOpen == true)
                {
                    // Reads repeatedly while bytes remain, because more data can arrive during
                    // processing of the previous chunk.
                    while (_Port.BytesToRead > 0)
                    {
                        lock (_SerialPortBufferLock)
                        {
                            // The port can be closed by Disconnect between the outer check and
                            // this point, so it is checked again under the lock.
                            if (_Port.IsOpen == true)
                            {
                                _SerialPortBuffer += _Port.ReadExisting();
                                ManageBuffer();

                                // If no terminator arrives and the pending partial line grows past
                                // MaxBufferSize characters, it is discarded to bound memory; e.g.
                                // with 500 and a scale sending no CR/LF, the buffer resets after
                                // about 500 characters.
                                if (_SerialPortBuffer.Length > _MaxBufferSize)
                                {
                                    _SerialPortBuffer = ""; //too many chars not received
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Happen when there is an error on scale port
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void _Port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Happen when a pin change on scale port
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void _Port_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
        }
    }
}
