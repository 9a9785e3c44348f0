/*
 * Serializable socket settings: socket type, protocol, port and server address. By default they
 * describe a UDP datagram socket on port 9600.
 */
using System.Net.Sockets;
using System.Net;
using System.Xml.Serialization;
using System;

namespace VelvoVex
{
    [Serializable()]
    public class VSocketSettings
    {
        public VSocketSettings()
        {

        }

        private SocketType _socketType = SocketType.Dgram;
        private ProtocolType _protocolType = ProtocolType.Udp;
        private int _port = 9600;
        /// <summary>
        /// The address defaults to the IPAddress built from the integer 0 until a setter replaces
        /// it.
        /// </summary>
        private IPAddress _ServerIPAddress = new IPAddress(0);

        public System.Net.Sockets.SocketType socketType
        {
            get
            {
                return this._socketType;
            }
            set
            {
                this._socketType = value;
            }
        }

        public System.Net.Sockets.ProtocolType protocolType
        {
            get
            {
                return this._protocolType;
            }
            set
            {
                this._protocolType = value;
            }
        }

        public int port
        {
            get
            {
                return this._port;
            }
            set
            {
                this._port = value;
            }
        }

        /// <summary>
        /// Excluded from the XML; the address is written and read as text through
        /// ServerIPAddressString instead.
        /// </summary>
        [XmlIgnore()]
        public System.Net.IPAddress ServerIPAddress
        {
            get
            {
                return this._ServerIPAddress;
            }
            set
            {
                this._ServerIPAddress = value;
            }
        }

        /// <summary>
        /// The getter gives the address in text form. The setter trims the text before parsing it,
        /// so surrounding spaces are accepted; invalid text throws FormatException and null throws
        /// NullReferenceException.
        /// </summary>
        public string ServerIPAddressString
        {
            get
            {
                return this._ServerIPAddress.ToString();
            }
            set
            {
                try
                {
                    this._ServerIPAddress = IPAddress.Parse(value.Trim());
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }
}
