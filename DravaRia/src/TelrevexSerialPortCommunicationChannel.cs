/*
 * Drives a serial port named in TelrevexSerialPortSettings, opened at 9600 baud with 8 data bits,
 * no parity, one stop bit and no handshake. Send waits until InterFrameTimeout ms have passed
 * since the last byte went out or came in, drops unread input and writes the frame. SendAndReceive
 * calls Send and then polls the port byte by byte into a 64-byte buffer until the buffer fills,
 * the gap after a received byte exceeds InterCharTimeout, or ReceiveTimeout passes, repeating up
 * to RepeatWhenFailedCount times. Opening, closing, sending and receiving all hold one static lock
 * shared by every instance.
 */
using System;
using System.IO.Ports;
using velveVex;
using hCommunicationProtocol.Virtual;

namespace DravaRia
{
    /// <summary>
    /// Class to implement serial port communication channel
    /// </summary>
    public class TelrevexSerialPortCommunicationChannel : ICommunicationChannel
    {
        private ILog _Log = LogManager.GetLogger("TelrevexSerialPortCommunicationChannel");
        private static object _LockObj = new object();
        private TelrevexSerialPortSettings _ChannelSettings = new TelrevexSerialPortSettings();

        private SerialPort _SP;
        private bool _ConnectionLost = false;
        /// <summary>
        /// Shared clock for both timeouts: Send waits on it before writing, and SendAndReceive
        /// measures the gap between received bytes from it.
        /// </summary>
        private DateTime _LastCharDT = DateTime.Now; // Time when last char was sent or received

        public object ChannelSettings
        {
            get { return _ChannelSettings; }
            set
            {
                try
                {
                    // A value of another type makes the cast throw InvalidCastException, which is
                    // rethrown; a null value is stored as is.
                    _ChannelSettings = (TelrevexSerialPortSettings)value;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public bool IsOpen
        {
            // Reads SerialPort.IsOpen directly, so no separate open flag is kept.
            get { return (_SP != null) && _SP.IsOpen; }
        }

        public bool ConnectionLost
        {
            get { return _ConnectionLost; }
        }
        /// <summary>
        /// Opens communicational channel with parameters given by Settings object
        /// </summary>
        /// <returns>Result of operation true if no error</returns>
        public bool OpenConnection()
        {
            bool Result = false;
            _ConnectionLost = false;
            try
            {
                _Log.DebugFormat("Trying OpenConnection Port={0}", _ChannelSettings.PortName);
                lock (_LockObj)
                {
                    // Only the port name comes from the settings, and speed and framing are fixed
                    // here; Open throws if the port is missing or in use, which returns false and
                    // leaves any earlier port in _SP.
                    SerialPort NewSP = new SerialPort(_ChannelSettings.PortName, 9600, Parity.None, 8, StopBits.One);
                    NewSP.Handshake = Handshake.None;
                    NewSP.Open();
                    if (NewSP.IsOpen)
                    {
                        _SP = NewSP;
                        Result = true;
                    }
                }
            }
            catch
            {
                Result = false;
            }
            _Log.DebugFormat("OpenConnection Result={0}", Result);
            return Result;
        }

        public bool OpenConnection(object pSettings)
        {
            try
            {
                // A wrong settings type throws here and is logged and rethrown, while open
                // failures come back as false.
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
        /// Closes open channel
        /// </summary>
        /// <returns></returns>
        public bool CloseConnection()
        {
            try
            {
                _Log.Debug("CloseConnection");
                if (_SP != null)
                {
                    lock (_LockObj)
                    {
                        // Close is called only on an open port, but Dispose always runs; errors
                        // are swallowed and true is returned in every case.
                        if (_SP.IsOpen)
                        {
                            _SP.Close();
                        }
                        _SP.Dispose();
                        _SP = null;
                    }
                }
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Sends data to communicational channel
        /// </summary>
        /// <param name="pByteArray">Data to be sent</param>
        /// <returns>Result true if data sent</returns>
        public bool Send(byte[] pByteArray)
        {
            bool result = false;
            try
            {
                if (IsOpen)
                {
                    lock (_LockObj)
                    {
                        TimeSpan currentTimeSpan;
                        // Busy-waits rather than sleeping; with an InterFrameTimeout of 20 ms and
                        // the last byte 5 ms ago, it spins about 15 ms more.
                        do
                        {
                            currentTimeSpan = DateTime.Now - _LastCharDT;
                        }
                        while (currentTimeSpan.TotalMilliseconds <= _ChannelSettings.InterFrameTimeout); //wait inter frame timeout
                        // Leftover bytes are discarded so the reads after this write see only the
                        // reply to this frame.
                        if (_SP.BytesToRead > 0)
                        {
                            _SP.ReadExisting();//clear buffer
                        }
                        _SP.Write(pByteArray, 0, pByteArray.Length);
                        // Stamping the write time makes the next Send wait out the inter-frame gap
                        // from this frame.
                        _LastCharDT = DateTime.Now;
                    }
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Send RunTimeError", ex);
            }
            return result;
        }

        /// <summary>
        /// Sends data to communicational channel and receives response
        /// </summary>
        /// <param name="pByteArray">Data to be sent</param>
        /// <returns>Received array</returns>
        public byte[] SendAndReceive(byte[] pByteArray)
        {
            byte[] result = null;
            try
            {
                if (IsOpen)
                {
                    int repeatCount = 0;
                    do
                    {
                        repeatCount++;
                        lock (_LockObj)
                        {
                            // Send takes _LockObj again; C# locks are re-entrant for the thread
                            // that holds them, so this nested call does not block.
                            if (Send(pByteArray))
                            {
                                // Starts the ReceiveTimeout window that bounds the whole read
                                // loop.
                                DateTime sendingDT = DateTime.Now; // datum in cas posiljanja paketa
                                _LastCharDT = DateTime.Now;
                                byte[] buffer = new byte[64]; // bufer za dato buffer
                                int receivedLength = 0; // dolzina prejetega dataframa
                                TimeSpan elapsed;
                                do
                                {
                                    if (_SP.BytesToRead > 0)
                                    {
                                        // Reads one byte per pass when one is waiting, and
                                        // otherwise keeps spinning without sleeping.
                                        buffer[receivedLength] = (byte)_SP.ReadByte();
                                        receivedLength++;
                                        _LastCharDT = DateTime.Now;
                                    }
                                    // Stops before the next write would index past the 64-byte
                                    // buffer.
                                    if (receivedLength >= buffer.Length) // buffer full
                                    {
                                        break;
                                    }
                                    // The inter-char limit applies only after the first byte, so
                                    // the wait for the first byte is bounded by ReceiveTimeout
                                    // alone; for example, an InterCharTimeout of 10 ms ends the
                                    // frame once 10 ms pass with no new byte.
                                    if (receivedLength != 0) //already received first byte
                                    {
                                        if ((DateTime.Now - _LastCharDT).TotalMilliseconds > _ChannelSettings.InterCharTimeout)
                                        {
                                            break;
                                        }
                                    }
                                    elapsed = DateTime.Now - sendingDT;
                                } while (elapsed.TotalMilliseconds <= _ChannelSettings.ReceiveTimeout); //timeout
                                if (receivedLength >= buffer.Length)
                                {
                                    result = buffer;
                                }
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
                // Port errors during reading are logged here, and the method returns null.
                _Log.Error("Send RunTimeError", ex);
            }
            return result;
        }
    }
}
