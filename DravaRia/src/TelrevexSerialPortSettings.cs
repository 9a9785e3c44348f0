/*
 * Holds five communication settings, each with a default, and raises PropertyChanged with the
 * property's name whenever a setter stores a different value. No other member is changed or
 * notified as a side effect, and setters accept any value, including zero, negatives or null for
 * PortName.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ComponentModel;

namespace DravaRia
{
    //This class contains all parameters used by object that will communicating with serial port
    public class TelrevexSerialPortSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults: "COM1" as port name, 300 receive timeout, 3 repeats, 30 inter-character and 10
        /// inter-frame timeout.
        /// </summary>
        private string _PortName = "COM1";
        private int _ReceiveTimeout = 300;
        private int _RepeatWhenFailedCount = 3;
        private int _InterCharTimeout = 30;
        private int _InterFrameTimeout = 10;
        public TelrevexSerialPortSettings() { }
        public string PortName
        {
            get { return _PortName; }
            set
            {
                // Assigning the current value is a no-op, so listeners only hear about real
                // changes.
                if (_PortName != value)
                {
                    _PortName = value;
                    OnPropertyChanged("PortName");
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
        public int InterCharTimeout
        {
            get { return _InterCharTimeout; }
            set
            {
                if (_InterCharTimeout != value)
                {
                    _InterCharTimeout = value;
                    OnPropertyChanged("InterCharTimeout");
                }
            }
        }
        public int InterFrameTimeout
        {
            get { return _InterFrameTimeout; }
            set
            {
                if (_InterFrameTimeout != value)
                {
                    _InterFrameTimeout = value;
                    OnPropertyChanged("InterFrameTimeout");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Checking for null lets setters run when no handler is subscribed; with subscribers,
        /// handlers run synchronously inside the setter.
        /// </summary>
        private void OnPropertyChanged(string pPropertyName) { if (PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName)); } }
    }
}
