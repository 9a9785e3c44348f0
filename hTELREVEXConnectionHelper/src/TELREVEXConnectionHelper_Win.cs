namespace hTELREVEXConnectionHelper
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using hCommunicationProtocol.Virtual;
    using System.IO.Ports;
    using DravaRia;

    #endregion

    /// <summary>
    /// Class that helps to the connection process
    /// </summary>
    public class TELREVEXConnectionHelper_Win : TELREVEXConnectionHelper
    {
        /// <summary>
        /// Gets the available serial ports.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<string> GetAvailableSerialPorts()
        {
            try
            {
                // GetPortNames reads the port names Windows has registered, so the array can be
                // empty when no port exists, and the names come in no guaranteed order.
                return SerialPort.GetPortNames();
            }
            catch (Exception ex)
            {
                // Every failure is logged first and then thrown again, so callers still have to
                // handle it.
                _Log.Error("Runtime error", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Factory Method. Build a communication channel. This is the concret implementation for ethernet communication channel
        /// </summary>
        /// <param name="pArgs"></param>
        /// <returns></returns>
        public override ICommunicationChannel GetCommunicationChannel(ISAETEthernetConnectionSettings pArgs)
        {
            try
            {
                // The values are copied as given, without checks, so an invalid IP string, port or
                // timeout reaches the channel unchanged.
                TelrevexSocketSettings lSocketSettings = new TelrevexSocketSettings()
                {
                    Port = pArgs.TCPPort,
                    ServerIPAddressString = pArgs.IPAddress,
                    ReceiveTimeout = pArgs.ReceiveTimeout
                };

                TelrevexEthernetCommunicationChannel lChannel = new TelrevexEthernetCommunicationChannel();
                // The channel is only built and given its settings here; no connection is opened,
                // so an unreachable address surfaces later, not in this try block.
                lChannel.ChannelSettings = lSocketSettings;

                return lChannel;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Factory Method. Build a communication channel. This is the concret implementation for virtual serial communication channel
        /// </summary>
        /// <param name="pArgs"></param>
        /// <returns></returns>
        public override ICommunicationChannel GetCommunicationChannel(ISAETVirtualSerialPortConnectionSettings pArgs)
        {
            try
            {
                TelrevexSerialPortSettings lSerialPortSettings = new TelrevexSerialPortSettings()
                {
                    PortName = pArgs.PortName,
                    ReceiveTimeout = pArgs.ReceiveTimeout
                }; 

                TelrevexSerialPortCommunicationChannel lChannel = new TelrevexSerialPortCommunicationChannel();
                // As with the ethernet channel, the port is not opened here, so a missing or busy
                // port name fails only when the channel is used.
                lChannel.ChannelSettings = lSerialPortSettings;

                return lChannel;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw ex;
            }
        }
    }
}
