using VelvoVex;
using SelbeBex;

namespace TelbeLia
{
    /// <summary>
    /// Clase para argumentos del arreglo de lectura de un Modbus.
    /// </summary>
    public class ModBusReadAreaArgs : ReadAreaArgs
    {
        #region Constructores
        /// <summary>
        /// Crea una nueva instancia de la clase ModbusReadAreaArgs.
        /// </summary>
        public ModBusReadAreaArgs()
        {
        }
        /// <summary>
        /// Crea una nueva instancia de la clase ModbusReadAreaArgs.
        /// </summary>
        /// <param name="pStartingAddress">Dirección inicial de la lectura.</param>
        /// <param name="pNOfWords">Cantidad de palabras a leer.</param>
        /// <param name="pIsAECVStartingAddress">Indica si la dirección inicial
        /// es una dirección AECV o una dirección ModBus.</param>
        public ModBusReadAreaArgs(int pStartingAddress, int pNOfWords, bool pIsAECVStartingAddress)
        {
            // Lo primero que se hace es asignar la longitud del arreglo.
            // La dirección inicial no es necesaria para hacer cualquier conversión,pero
            // la longitud sí es importante, lo anterior porque la dirección inicial en
            // GARDENIA se calcula a través de la dirección inicial en ModBus y la longitud
            // de dicho arreglo, de ahí la importancia de saber la longitud antes de
            // realizar cualquier operación con la clase.

            // Asigna la cantidad de palabras.
            this.NOfWords = pNOfWords;

            // Si pStartingAddress es una dirección AECV.
            if (pIsAECVStartingAddress)
            {
                // Setting this property also recalculates the ModBus StartingAddress, so NOfWords
                // must already be set, as the comment above explains.
                this.AECVStartingAddress = pStartingAddress;
            }
            // En caso contrario es una dirección ModBus.
            else
            {
                // The override recalculates the AECV address from the ModBus one, keeping both
                // addresses in step whichever is set.
                this.StartingAddress = pStartingAddress;
            }
        }
        /// <summary>
        /// Crea una nueva instancia de la clase ModbusReadAreaArgs.
        /// </summary>
        /// <param name="pAECVStartingAddress">Dirección inicial de la lectura AECV.</param>
        /// <param name="pNOfWords">Cantidad de palabras a leer.</param>
        public ModBusReadAreaArgs(int pAECVStartingAddress, int pNOfWords)
            : this(pAECVStartingAddress, pNOfWords, true)
        {
        }
        /// <summary>
        /// Crea una nueva instancia de la clase ModbusReadAreaArgs.
        /// La lectura se realiza únicamente de dos palabras.
        /// </summary>
        /// <param name="pAECVStartingAddress">Dirección inicial de la lectura AECV.</param>
        public ModBusReadAreaArgs(int pAECVStartingAddress)
            : this(pAECVStartingAddress, 2, true)
        {
        }
        /// <summary>
        /// Crea una nueva instancia de la clase ModbusReadAreaArgs.
        /// La lectura se realiza únicamente de dos palabras.
        /// </summary>
        /// <param name="pStartingAddress">Dirección inicial de la lectura.</param>
        /// <param name="pIsAECVStartingAddress">Indica si la dirección inicial 
        /// es AECV o ModBus.</param>
        public ModBusReadAreaArgs(int pStartingAddress, bool pIsAECVStartingAddress)
            : this(pStartingAddress, 2, pIsAECVStartingAddress)
        {
        }
        /// <summary>
        /// Crea una nueva instancia de la clase ModbusReadAreaArgs.
        /// A partir de una clase que implemente las interfaces IGetGARDENIAAddress, 
        /// IGetModBusAddress y IPutModBusAddress.
        /// </summary>
        /// <param name="pIAECAddress">Clase que implemente las interfaces 
        /// IGetGARDENIAAddress, IGetModBusAddress y IPutModBusAddress.</param>
        public ModBusReadAreaArgs(IGetGARDENIAAddress pIAECAddress)
            : this(pIAECAddress.ModBusStartingAddress, pIAECAddress.ModBusNOfWords, false)
        {
        }
        #endregion

        #region Propiedades Públicas
        /// <summary>
        /// Obtiene o establece la dirección inicial de la lectura AECV.
        /// Si se utiliza éste atributo la dirección inicial ModBus se calcula 
        /// automáticamente.
        /// </summary>
        public int AECVStartingAddress
        {
            get
            {
                // Updated from both setters, so it is always the AECV counterpart of the current
                // ModBus address.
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
        /// Obtiene o establece la dirección inicial de la lectura ModBus.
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
        /// Stays 0 until one of the address setters runs.
        /// </summary>
        private int _AECVStartingAddress;
        #endregion
    }
}
