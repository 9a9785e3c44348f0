namespace AlbeVel
{
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
    using System.IO.Ports;
    using System.Globalization;
    
	/// <summary>
	/// Gestione della lettura del codice a barre tramite dispositivo collegato alla porta seriale
	/// </summary>
    public class DrvBarCodeReader
	{
        public enum E_BarCodeReaderMode
        {
            SeriaPort,
            Keyboard
        }

		private bool _Enabled;
		private string _Buffer;
		private SerialPort _SP = new SerialPort();
		private DrvBarCodeReader.E_BarCodeReaderMode _BarCodeMode = E_BarCodeReaderMode.Keyboard;
		private double _InterFrameTime;
		private TimeredBuffer _GTimeredBuffer = new TimeredBuffer();
		private string _Code= "";
		private string _Description = "";
        private System.Windows.Forms.Form _Parent;
        private bool _Result;
        private bool _IsOverriden;
        /// <summary>
        /// Invariant-style format with "." as decimal separator, shared by all instances.
        /// </summary>
        public static NumberFormatInfo _nfi;
        private bool _ManageFullBarcodeForCustomReport = true;

        static DrvBarCodeReader()
        {
            _nfi = new System.Globalization.NumberFormatInfo();
            _nfi.NumberDecimalSeparator = ".";
        }

		/// <summary>
		/// Costruttore della classe
		/// </summary>
		/// <param name="pParent">Form chiamante passata come referente di tipo System.Windows.Forms.Form</param>
        public DrvBarCodeReader(System.Windows.Forms.Form pParent)
        {
            _Parent = pParent;
            // KeyPreview makes the form see keys before its focused control, so keyboard-wedge
            // scans are captured anywhere on it.
            _Parent.KeyPress += new KeyPressEventHandler(Parent_KeyPress);
            _Parent.KeyPreview = true;
            Inizializza();
        }
        public DrvBarCodeReader(System.Windows.Forms.Form pParent,string pCode)
        {
            Code = pCode;
            _Parent = pParent;
            _Parent.KeyPress += new KeyPressEventHandler(Parent_KeyPress);
            _Parent.KeyPreview = true;
            Inizializza();
        }
        public DrvBarCodeReader(System.Windows.Forms.Form pParent, string pCode,string pDescription)
        {
            Code = pCode;
            Description = pDescription;
            _Parent = pParent;
            _Parent.KeyPress += new KeyPressEventHandler(Parent_KeyPress);
            _Parent.KeyPreview = true;
            Inizializza();
        }

        private void Parent_KeyPress(object sender, KeyPressEventArgs e)
        {
            if(Enabled && _BarCodeMode == E_BarCodeReaderMode.Keyboard)
            {
                
                // The cast keeps only the low byte of the character, so non-ASCII input is
                // altered.
                GTimeredBuffer.Add((byte)e.KeyChar);
            }
        }

		/// <summary>
		/// Abilita/disabilita il dispositivo
		/// </summary>
		public bool Enabled
		{
			get { return _Enabled; }
			set
			{
				// The flag is stored before opening the port, so if Open throws, Enabled still
				// reads true.
				_Enabled = value;
				try
				{                    
                    // In Keyboard mode only the flag changes; the serial port is left as is.
                    if (_BarCodeMode == E_BarCodeReaderMode.SeriaPort)
                    {
                        if (value==true)
                        {
                            if (!SP.IsOpen)
                            {
                                SP.Open();
                            }
                        }
                        else
                        {
                            if (SP.IsOpen)
                            {
                                SP.Close();
                            }
                        }
                    }
				}
				catch(Exception Err)
				{
					throw Err;
				}
			}
		}
		/// <summary>
		/// Dichiarazione del componente SERIALE
		/// </summary>
		public SerialPort SP
		{
			get { return _SP; }
			set { _SP = value; }
		}
		/// <summary>
		/// Macchina del dispositivo di lettura
		/// </summary>
		public E_BarCodeReaderMode BarCodeMode
		{
			get { return _BarCodeMode; }
			set 
			{
				_BarCodeMode = value;
				if (_Enabled)
				{
					// Reapplies Enabled so a switch to SeriaPort opens the port at once. Switching
					// to Keyboard does not close an open port.
					Enabled = true;
				}
			}
		}
		/// <summary>
		/// Tempo tra i frame
		/// </summary>
		public double InterFrameTime
		{
			get { return _InterFrameTime; }
			set { _InterFrameTime = value; }
		}

		/// <summary>
		/// Buffer del codice a barre decodificato
		/// </summary>
		public string buffer
		{
			// The setter raises NewBarCode with the text and its numeric form.
			get { return _Buffer; }
			set
			{
				_Buffer = value;
				NewBarCodeEventArgs oArgs = new NewBarCodeEventArgs();
				oArgs.Sbuffer = _Buffer;
				try
				{
					// Any non-numeric, empty or out-of-range text ends up as -1, e.g. "12A" gives
					// -1.
					oArgs.Lbuffer = long.Parse(_Buffer);
				}
				catch
				{
					oArgs.Lbuffer = -1;
				}
				this.OnNewBarCode(oArgs);
			}
		}
		/// <summary>
		/// TimeredBuffer implementa la struttura dati con la gestione tempi tra i caratteri
		/// </summary>
		public TimeredBuffer GTimeredBuffer
		{
			get { return _GTimeredBuffer; }
			set { _GTimeredBuffer = value; }
		}
        /// <summary>
        /// Codice di riferimento da confrontare con il barcode letto
        /// </summary>
        public string Code
        {
            get { return _Code; }
            set { _Code = value; }
        }
        /// <summary>
        /// Descrizione associata al codice che compare in fase di lettura
        /// </summary>
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        /// <summary>
        /// Risultato del barcode letto rispetto al codice di riferimento associato
        /// </summary>
        public bool Result
        {
            get { return _Result; }
            set { _Result = value; }
        }
        public bool IsOverriden
        {
            get { return _IsOverriden; }
            set { _IsOverriden = value; }
        }
       
        public bool AllowAlphanumericChars
        {
            get { return _GTimeredBuffer.AllowAlphanumericChars; }
            set { _GTimeredBuffer.AllowAlphanumericChars = value; }
        }

        public bool ManageFullBarcodeForCustomReport
        {
            get { return _ManageFullBarcodeForCustomReport; }
            set { _ManageFullBarcodeForCustomReport = value; }
        }

		public delegate void NewBarCodeEventHandler(object sender, NewBarCodeEventArgs e);

		/// <summary>
		/// Evento di uscita di new BarCode
		/// </summary>
		public event NewBarCodeEventHandler NewBarCode;

		protected virtual void OnNewBarCode(NewBarCodeEventArgs e)
		{
            if (NewBarCode != null)
            {
                // Case-insensitive match against any of the ';'-separated codes in Code; Result is
                // only updated when someone listens to NewBarCode.
                if (Array.Exists(Code.Split(';'), c => c.Trim().ToUpper() == buffer.Trim().ToUpper()))
                {   
                    Result = true;
                }
                else
                {
                    Result = false;
                }
			    NewBarCode(this, e);
            }
		}

		#region  "Proprietà Public Costruttore"

		/// <summary>
		/// Returns true for an empty string. When alphanumerics are allowed every character passes.
		/// </summary>
		public virtual bool BufferValidate(string pBuffer)
		{
			bool Result = true;
			try
			{
				char tmpChar;
				for (int I = 0; I < pBuffer.Length; I++)
				{
					tmpChar = char.Parse(pBuffer.Substring(I, 1));
                    if (!AllowAlphanumericChars)
                    {
                        // Char.IsNumber also accepts non-ASCII digits and numeric symbols, not
                        // only 0-9.
                        if (!(Char.IsNumber(tmpChar)))
                        {
                            Result = false;
                            break;
                        }
                    }
				}
			}
			catch (Exception Err)
			{
                throw Err;
            }
            return Result;
        }

		#endregion

		/// <summary>
		/// Funzione di inizializzazione del costruttore
		/// </summary>
		private void Inizializza()
		{
			try
			{
				//---- INIZIALIZZAZIONE PROPERTIES ---- 
				InterFrameTime = 250d;
				// Set the field, not the property, so the port is not touched during construction.
				_Enabled = false;
				
				// Characters more than 250 ms apart are treated as separate frames.
				GTimeredBuffer.TimeOutMSec = InterFrameTime;
				
				// Replaces the instance created by the field initializer, so DataReceived is wired
				// to this one only.
				_SP = new SerialPort();
				
				// ---- INIZIALIZZAZIONE EVENTI ---
				_SP.DataReceived += new SerialDataReceivedEventHandler(OnSPDataReceived);
				GTimeredBuffer.BufferChanged += new EventHandler(_GTimeredBuffer_BufferChanged);
				// Frames shorter than 3 bytes are not reported as a barcode.
				GTimeredBuffer.MinBytes = 3;
			}
			catch (Exception Err)
			{
				throw Err;
			}
		}

		private void _GTimeredBuffer_BufferChanged(object sender, EventArgs e)
		{
			// Invalid reads are dropped silently; no event is raised and Result keeps its previous
			// value.
			if (BufferValidate(GTimeredBuffer.MsgString))
			{
				buffer = GTimeredBuffer.MsgString;
			}
		}

		#region  "SERIALE"
		/// <summary>
		/// Gestisce la ricezione dati dalla porta seriale
		/// </summary>
        internal virtual void OnSPDataReceived(object sender, System.EventArgs e)
		{
            // Runs on the SerialPort worker thread, not the UI thread, so NewBarCode handlers are
            // raised off the UI thread.
            if (_BarCodeMode == E_BarCodeReaderMode.SeriaPort)
            {
                byte Carattere = 0;
                try
                {
                    while (SP.BytesToRead > 0)
                    {
                        Carattere = (byte)SP.ReadByte();
                        // Bytes are still drained while disabled, so data arriving then is
                        // discarded, not queued.
                        if (Enabled)
                        {
                            GTimeredBuffer.Add(Carattere);
                        }
                    }
                }
                catch (Exception Err)
                {
                    throw Err;
                }
            }
        }
		#endregion
	}
}
