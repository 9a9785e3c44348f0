namespace AlbeVel
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Collects the bytes of a bar code as they arrive. A pause of TimeOutMSec after the last byte
    /// ends the code: it becomes MsgString and BufferChanged is raised (on a timer thread), unless
    /// it is shorter than MinBytes, in which case it is dropped.
    /// </summary>
    public class TimeredBuffer
    {
        private readonly List<byte> _Bytes = new List<byte>();
        private readonly System.Timers.Timer _Timer = new System.Timers.Timer();
        private string _MsgString = "";
        private int _MinBytes = 1;
        private bool _AllowAlphanumericChars = true;

        public event EventHandler BufferChanged;

        public TimeredBuffer()
        {
            _Timer.AutoReset = false;
            _Timer.Interval = 250;
            _Timer.Elapsed += (s, e) => EndOfMessage();
        }

        public string MsgString
        {
            get { return _MsgString; }
        }

        public int MinBytes
        {
            get { return _MinBytes; }
            set { _MinBytes = value; }
        }

        public double TimeOutMSec
        {
            get { return _Timer.Interval; }
            set { _Timer.Interval = value; }
        }

        /// <summary>
        /// Read by the reader's validation: when false, only digits make a valid code.
        /// </summary>
        public bool AllowAlphanumericChars
        {
            get { return _AllowAlphanumericChars; }
            set { _AllowAlphanumericChars = value; }
        }

        public void Add(byte pByte)
        {
            lock (_Bytes)
            {
                _Bytes.Add(pByte);
                _Timer.Stop();
                _Timer.Start();
            }
        }

        private void EndOfMessage()
        {
            lock (_Bytes)
            {
                if (_Bytes.Count < _MinBytes)
                {
                    _Bytes.Clear();
                    return;
                }
                _MsgString = Encoding.ASCII.GetString(_Bytes.ToArray());
                _Bytes.Clear();
            }
            EventHandler vHandler = BufferChanged;
            if (vHandler != null)
                vHandler(this, EventArgs.Empty);
        }
    }
}
