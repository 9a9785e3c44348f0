/*
 * Holds socket connection settings (server address, port, receive timeout, repeat count) and
 * notifies listeners through PropertyChanged. The server address can be set either as an IPAddress
 * or as text; the text setter parses and forwards to the IPAddress setter, which raises change
 * events for both views.
 */
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;

namespace DravaRia
{
    public class TelrevexSocketSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Socket and protocol type have no properties and raise no events; they are visible only
        /// inside the assembly and default to stream over TCP.
        /// </summary>
        internal SocketType _socketType = SocketType.Stream;
        internal ProtocolType _protocolType = ProtocolType.Tcp;
        private int _Port = 9600;
        private IPAddress _ServerIPAddress = new IPAddress(0);
        private int _ReceiveTimeout = 300;
        private int _RepeatWhenFailedCount = 2;
        public TelrevexSocketSettings() { }
        public int Port
        {
            get { return _Port; }
            set
            {
                if (_Port != value)
                {
                    _Port = value;
                    OnPropertyChanged("Port");
                }
            }
        }
        public IPAddress ServerIPAddress
        {
            get { return _ServerIPAddress; }
            set
            {
                // IPAddress does not overload !=, so this compares references: an equal but
                // separate IPAddress object is still stored and raises both events.
                if (_ServerIPAddress != value)
                {
                    _ServerIPAddress = value;
                    OnPropertyChanged("ServerIPAddress");
                    // Raised too so listeners bound to the text form refresh when the address is
                    // set directly.
                    OnPropertyChanged("ServerIPAddressString");
                }
            }
        }
        public string ServerIPAddressString
        {
            // Throws NullReferenceException if ServerIPAddress was set to null.
            get { return _ServerIPAddress.ToString(); }
            set
            {
                // Surrounding whitespace is removed before parsing; null or unparsable text throws
                // and leaves the stored address unchanged.
                try { ServerIPAddress = IPAddress.Parse(value.Trim()); }
                catch (System.Exception error)
                {
                    throw error;
                }
            }
        }
        public int ReceiveTimeout
        {
            get { return _ReceiveTimeout; }
            set
            {
                if (_ReceiveTimeout != value)
                {
                    _ReceiveTimeout = value;
                    OnPropertyChanged("ReceiveTimeout");
                }
            }
        }
        public int RepeatWhenFailedCount
        {
            get { return _RepeatWhenFailedCount; }
            set
            {
                if (_RepeatWhenFailedCount != value)
                {
                    _RepeatWhenFailedCount = value;
                    OnPropertyChanged("RepeatWhenFailedCount");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Shared by every setter; with no subscribers nothing is raised.
        /// </summary>
        private void OnPropertyChanged(string pPropertyName) { if (PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName)); } }
    }
}
