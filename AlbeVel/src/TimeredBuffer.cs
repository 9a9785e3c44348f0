namespace AlbeVel
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Collects the bytes of a bar code as they arrive. A pause of TimeOutMSec after the last byte
    /// ends the code: it becomes MsgString and BufferChanged is raised, unless it is shorter than
    /// MinBytes, in which case it is dropped. Bytes added on a thread that runs a message loop (keys
    /// typed on a form) are timed by a form timer, so the event comes on that thread; others (the
    /// serial port's) by a timer thread, which raises the event.
    /// </summary>
    public class TimeredBuffer
    {
        private readonly List<byte> _Bytes = new List<byte>();
        private readonly System.Timers.Timer _Timer = new System.Timers.Timer();
        private System.Windows.Forms.Timer _FormTimer;
        private double _TimeOutMSec = 250;
        private string _MsgString = "";
        private int _MinBytes = 1;
        private bool _AllowAlphanumericChars = true;

        public event EventHandler BufferChanged;

        public TimeredBuffer()
        {
            _Timer.AutoReset = false;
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
            get { return _TimeOutMSec; }
            set { _TimeOutMSec = value; }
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
                if (Application.MessageLoop)
                {
                    if (_FormTimer == null)
                    {
                        _FormTimer = new System.Windows.Forms.Timer();
                        _FormTimer.Tick += (s, e) => { _FormTimer.Stop(); EndOfMessage(); };
                    }
                    _FormTimer.Stop();
                    _FormTimer.Interval = (int)_TimeOutMSec;
                    _FormTimer.Start();
                }
                else
                {
                    _Timer.Stop();
                    _Timer.Interval = _TimeOutMSec;
                    _Timer.Start();
                }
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
