using VelvoVex;

namespace TelbeLia
{
    /// <summary>
    /// Clase para el manejo de las direcciones de lectura y cantidad de datos
    /// de un esclavo ModBus. {Dirección inicial}{NOfWords}.
    /// </summary>
    public class ModBusAddressNOfWordsStrings
    {
        #region Constructores
        /// <summary>
        /// Crea una nueva instancia de la clase ModBus_AddressNOfWordsStrings.
        /// </summary>
        public ModBusAddressNOfWordsStrings()
            : this(0, 0, false)
        {
        }
        /// <summary>
        /// Crea una nueva instancia de la clase ModBus_AddressNOfWordsStrings.
        /// </summary>
        /// <param name="pStartingAddress">Dirección inicial de lectura.</param>
        /// <param name="pNOfWords">Cantidad de palabras a leer.</param>
        /// <param name="pIsWrite">Indica si es lectura o escritura.</param>
        public ModBusAddressNOfWordsStrings(int pStartingAddress, int pNOfWords, bool pIsWrite)
        {
            // All three fields must be set before Calculate runs, since it reads every one of
            // them.
            this._StartingAddress = pStartingAddress;
            this._NOfWords = pNOfWords;
            this._IsWrite = pIsWrite;
            // Results are computed eagerly; changing IsWrite, StartingAddress or NOfWords later
            // recalculates them.
            Calculate();
        }
        #endregion

        #region Propiedades Públicas
        /// <summary>
        /// Obtiene o establece la dirección incial de lectura.
        /// </summary>
        public int StartingAddress
        {
            get
            {
                return this._StartingAddress;
            }
            set
            {
                this._StartingAddress = value;
                Calculate();
            }
        }
        /// <summary>
        /// Obtiene o establece la cantidad de palabras a leer.
        /// </summary>
        public int NOfWords
        {
            get
            {
                return this._NOfWords;
            }
            set
            {
                this._NOfWords = value;
                Calculate();
            }
        }
        /// <summary>
        /// Obtiene la cadena de caracteres completa que resulta de convertir el
        /// valor numérico de la dirección inicial de lectura y la cantidad de
        /// palabras a leer en formato ModBus (MSB LSB MSB LSB).
        /// </summary>
        public byte[] CompleteByteArray
        {
            get
            {
                return this._CompleteByteArray;
            }
        }
        /// <summary>
        /// Obtiene la cadena de caracteres de la dirección inicial de lectura 
        /// en formato ModBus (MSB LSB).
        /// </summary>
        public byte[] StartingAddressByteArray
        {
            get
            {
                return this._StartingAddressByteArray;
            }
        }
        /// <summary>
        /// Obtiene la cadena de caracteres de la cantidad de palabras a 
        /// leer del esclavo en formato ModBus (MSB LSB).
        /// </summary>
        public byte[] NOfWordsByteArray
        {
            get
            {
                return this._NOfWordsByteArray;
            }
        }
        /// <summary>
        /// Obtiene un valor que indica si los datos existen y los cálculos se realizaron
        /// correctamente.
        /// </summary>
        public bool Succesful
        {
            get
            {
                return this._Succesful;
            }
        }
        /// <summary>
        /// Obtiene o establece un valor que indica si el mensaje es de escritura.
        /// La longitud del mensaje es diferente entre mensajes de escritura y lectura
        /// debido a que los mensajes de escritura incluyen un byte adicional que
        /// indica la cantidad de datos que se envía, debido a esto es importante
        /// indicar si el mensaje es de escritura.
        /// </summary>
        public bool IsWrite
        {
            get
            {
                return this._IsWrite;
            }
            set
            {
                // Followed by Calculate, so the byte arrays take the length of the new message type.
                this._IsWrite = value;
                Calculate();
            }
        }
        #endregion

        #region Métodos Privados
        private void Calculate()
        {
            try
            {
                this._Succesful = true;
                this._NOfWordsByteArray = new byte[2];
                this._StartingAddressByteArray = new byte[2];

                // ModBus addresses are zero-based on the wire, so address 1 is sent as 00 00 and
                // address 40 as 00 27.
                MemoryWord StartingAddressWord = new MemoryWord(this._StartingAddress - 1);
                MemoryWord NOfWordsWord;	// Abajo.
                if (this._IsWrite)
                {
                    NOfWordsWord = new MemoryWord(this._NOfWords);
                    // 5 bytes for a write: address MSB LSB, count MSB LSB, then the byte count.
                    this._CompleteByteArray = new byte[5];
                }
                else
                {
                    NOfWordsWord = new MemoryWord(this._NOfWords);
                    this._CompleteByteArray = new byte[4];
                }

                this._StartingAddressByteArray[0] = StartingAddressWord.GetMSB();
                this._StartingAddressByteArray[1] = StartingAddressWord.GetLSB();
                this._NOfWordsByteArray[0] = NOfWordsWord.GetMSB();
                this._NOfWordsByteArray[1] = NOfWordsWord.GetLSB();

                this._CompleteByteArray[0] = this._StartingAddressByteArray[0];
                this._CompleteByteArray[1] = this._StartingAddressByteArray[1];
                this._CompleteByteArray[2] = this._NOfWordsByteArray[0];
                this._CompleteByteArray[3] = this._NOfWordsByteArray[1];

                // The byte count is a single byte, so it holds at most 255; more than 127 words
                // wraps around when cast.
                if (this._IsWrite)
                {
                    // La cantidad de palabras del 3er byte, en mensajes de escritura, 
                    // debe ser multiplicada x 2, debido a que antes de enviar los datos el Master
                    // indica cuantos bytes (no palabras) enviará al esclavo en el mensaje.
                    this._CompleteByteArray[4] = (byte)(this._NOfWords * 2);
                }
            }
            catch
            {
                // On failure the arrays are reset to zeros and Succesful is false, so callers must
                // check it before sending.
                this._CompleteByteArray = new byte[4];
                this._NOfWordsByteArray = new byte[2];
                this._StartingAddressByteArray = new byte[2];
                this._Succesful = false;
            }
        }
        #endregion

        #region Campos Privados
        private int _StartingAddress;
        private byte[] _CompleteByteArray = new byte[4];
        private byte[] _StartingAddressByteArray = new byte[2];
        private byte[] _NOfWordsByteArray = new byte[2];
        private int _NOfWords;
        private bool _IsWrite;
        private bool _Succesful;
        #endregion
    }
}
