using VelvoVex;

namespace TelbeLia
{
    /// <summary>
    /// Clase para argumentos del arreglo de escritura de un ModBus.
    /// </summary>
    public class ModBusWriteAreaArgs : WriteAreaArgs
    {
        #region Constructores
        /// <summary>
        /// Crea una nueva instancia de la clase ModBusWriteAreaArgs.
        /// </summary>
        public ModBusWriteAreaArgs()
        {
        }
        /// <summary>
        /// Crea una nueva instancia de la clase ModBusWriteAreaArgs.
        /// </summary>
        /// <param name="pAECVStartingAddress">Dirección inicial AECV de la escritura.</param>
        public ModBusWriteAreaArgs(int pAECVStartingAddress)
            : this(pAECVStartingAddress, new MemoryWordList(), true)
        {
        }
        /// <summary>
        /// Crea una nueva instancia de la clase ModBusWriteAreaArgs.
        /// </summary>
        /// <param name="pAECVStartingAddress">Dirección inicial AECV de la escritura.</param>
        /// <param name="pWordList">Lista de palabras a escribir.</param>
        public ModBusWriteAreaArgs(int pAECVStartingAddress, MemoryWordList pWordList)
            : this(pAECVStartingAddress, pWordList, true)
        {
        }
        /// <summary>
        /// Crea una nueva instancia de la clase ModBusWriteAreaArgs.
        /// </summary>
        /// <param name="pStartingAddress">Dirección inicial de la escritura.</param>
        /// <param name="pWordList">Lista de palabras a escribir.</param>
        /// <param name="pIsAECVStartingAddress">Indica si la dirección inicial 
        /// es AECV o ModBus.</param>
        public ModBusWriteAreaArgs(int pStartingAddress, MemoryWordList pWordList, bool pIsAECVStartingAddress)
        {
            // Lo primero que se hace es asignar la longitud del arreglo.
            // La dirección inicial no es necesaria para hacer cualquier conversión,pero
            // la longitud sí es importante, lo anterior porque la dirección inicial en
            // GARDENIA se calcula a través de la dirección inicial en ModBus y la longitud
            // de dicho arreglo, de ahí la importancia de saber la longitud antes de
            // realizar cualquier operación con la clase.

            // Asigna la lista de palabras.
            this.WordList = pWordList;

            // Si pStartingAddress es una dirección AECV.
            if (pIsAECVStartingAddress)
            {
                // WordList is assigned first because, per the comment above, the address
                // conversion depends on the array length.
                this.AECVStartingAddress = pStartingAddress;
            }
            // En caso contrario es una dirección ModBus.
            else
            {
                // Goes through the override so the AECV address is recomputed from this ModBus
                // address.
                this.StartingAddress = pStartingAddress;
            }
        }
        /// <summary>
        /// Crea una nueva instancia de la clase ModBusWriteAreaArgs.
        /// </summary>
        /// <param name="pIAECAddress">Interfaz a partir de la cual se crea la clase.</param>
        public ModBusWriteAreaArgs(IGetGARDENIAAddress pIAECAddress)
            : this(pIAECAddress.ModBusStartingAddress, new MemoryWordList(), false)
        {
        }
        /// <summary>
        /// Crea una nueva instancia de la clase ModBusWriteAreaArgs.
        /// </summary>
        /// <param name="pIAECAddress">Interfaz a partir de la cual se crea la clase.</param>
        /// <param name="pWordList">Lista de palabras a escribir.</param>
        public ModBusWriteAreaArgs(IGetGARDENIAAddress pIAECAddress, MemoryWordList pWordList)
            : this(pIAECAddress.ModBusStartingAddress, pWordList, false)
        {
        }
        #endregion

        #region Propiedades Públicas
        /// <summary>
        /// Obtiene o establece la dirección inicial de la escritura AECV.
        /// Si se utiliza éste atributo la dirección inicial ModBus se calcula 
        /// automáticamente.
        /// </summary>
        public int AECVStartingAddress
        {
            get
            {
                return this._AECVStartingAddress;
            }
            set
            {
                // Asigna la dirección inicial AECV.
                this._AECVStartingAddress = value;
                // Calcula el nuevo valor para la dirección inicial ModBus.
                base.StartingAddress = GARDENIAModBusAddressConversion.GetModBusStartingAddress(this._AECVStartingAddress);
            }
        }
        /// <summary>
        /// Obtiene o establece la dirección inicial de la escritura ModBus.
        /// Si se utiliza éste atributo la dirección inicial AECV se calcula 
        /// automáticamente.
        /// </summary>
        public override int StartingAddress
        {
            get
            {
                return base.StartingAddress;
            }
            set
            {
                // Asigna la dirección inicial ModBus.
                base.StartingAddress = value;
                // Calcula el nuevo valor para la dirección inicial AECV.
                this._AECVStartingAddress = GARDENIAModBusAddressConversion.GetAECVStartingAddress(base.StartingAddress);
            }
        }
        #endregion

        #region Campos Privados
        /// <summary>
        /// Remains 0 until an address is set through one of the constructors or setters.
        /// </summary>
        private int _AECVStartingAddress;
        #endregion
    }
}
