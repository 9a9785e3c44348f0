using VelvoVex;

namespace TelbeLia
{
    /// <summary>
    /// Clase para argumentos de la escritura de un bit único en un Modbus.
    /// </summary>
    public class ModBusWriteSingleBitArgs : WriteSingleBitArgs
    {
        #region Constructores
        /// <summary>
        /// Crea una nueva instancia de la clase ModBusWriteSingleBitArgs.
        /// </summary>
        public ModBusWriteSingleBitArgs()
        {
        }
        /// <summary>
        /// Crea una nueva instancia de la clase ModBusWriteSingleBitArgs.
        /// </summary>
        /// <param name="pStartingAddress">Dirección del bit a escribir.</param>
        public ModBusWriteSingleBitArgs(int pStartingAddress)
            : this(pStartingAddress, false)
        {
        }
        /// <summary>
        /// Crea una nueva instancia de la clase ModBusWriteSingleBitArgs.
        /// </summary>
        /// <param name="pStartingAddress">Dirección del bit a escribir.</param>
        /// <param name="pBitStatus">Nuevo valor del bit.</param>
        public ModBusWriteSingleBitArgs(int pStartingAddress, bool pBitStatus)
        {
            // Writes the inherited fields directly; unlike the area args, the address is never
            // converted from AECV.
            this._BitStatus = pBitStatus;
            this._StartingAddress = pStartingAddress;
        }
        #endregion
    }
}
