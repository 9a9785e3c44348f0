using System;
using System.IO.Ports;
using VelvoVex;

namespace TelbeLia
{
    /// <summary>
    /// Clase para emular un esclavo GARDENIA.
    /// </summary>
    public class GARDENIAMasterDrv : ModBusDrv, ITelrevexGardeniaMasterDrv, IMasterDrv
    {
        #region Constructores
        /// <summary>
        /// Crea una nueva instancia de la clase GARDENIA_MasterDrv.
        /// </summary>
        public GARDENIAMasterDrv()
            : base()
        {
        }
        /// <summary>
        /// Crea una nueva instancia de la clase GARDENIA_MasterDrv.
        /// </summary>
        /// <param name="pSlaveAddress">Dirección del dispositivo esclavo.</param>
        public GARDENIAMasterDrv(int pSlaveAddress)
            : base(pSlaveAddress)
        {
        }
        /// <summary>
        /// Crea una nueva instancia de la clase GARDENIA_MasterDrv.
        /// </summary>
        /// <param name="pSlaveAddress">Dirección del dispositivo esclavo.</param>
        /// <param name="pSP">Puerto serie que se utilizará para la comunicación.</param>
        public GARDENIAMasterDrv(int pSlaveAddress, SerialPort pSP)
            : base(pSlaveAddress, pSP)
        {
        }
        #endregion

        #region Miemros Públicos
        /// <summary>
        /// Método para leer un área en un dispositivo esclavo.
        /// </summary>
        /// <param name="pReadArea">Argumentos para leer un área en el esclavo.</param>
        /// <returns>Datos obtenidos de la lectura.</returns>       
        public TelrevexGardeniaReadAreaResult ReadArea(TelrevexGardeniaReadAreaArgs pReadArea)
        {
            TelrevexGardeniaReadAreaResult Result = new TelrevexGardeniaReadAreaResult(E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus);

            try
            {
                if (pReadArea.GARDENIAAvailable)
                {
                    // Passes the request to the ModBus read, so TelrevexGardeniaReadAreaArgs must also work
                    // as ModBusReadAreaArgs.
                    ModBusReadAreaResult ReadResult = base.ReadArea(pReadArea);

                    // Convierte el resultado en la clase que utiliza la función.
                    Result.WordList = ReadResult.WordList;
                    Result.eResult = ReadResult.eResult;
                    Result.MsgDataMasterSend = ReadResult.MsgDataMasterSend;
                    Result.MsgDataSlaveResponse = ReadResult.MsgDataSlaveResponse;
                    Result.MsgFullMasterSend = ReadResult.MsgFullMasterSend;
                    Result.MsgFullSlaveResponse = ReadResult.MsgFullSlaveResponse;
                    Result.NackErrorCode = ReadResult.NackErrorCode;
                    Result.NumberOfSends = ReadResult.NumberOfSends;
                    Result.RunTimeException = ReadResult.RunTimeException;
                }
                else
                {
                    // Requests without an GARDENIA part return BadConnection and never reach the serial
                    // line.
                    Result.eResult = E_MessageResult.BadConnection;
                }
            }
            catch (Exception ex)
            {
                Result.eResult = E_MessageResult.RunTimeError;
                Result.RunTimeException = ex;
            }

            return Result;
        }
        /// <summary>
        /// Método para escribir un área en un dispositivo esclavo.
        /// </summary>
        /// <param name="pWriteArea">Argumentos para escribir un área en el esclavo.</param>
        /// <returns>Resultado de la operación.</returns>
        public SendMessageResult WriteArea(TelrevexGardeniaWriteAreaArgs pWriteArea)
        {
            SendMessageResult Result = new SendMessageResult();

            try
            {
                if (pWriteArea.GARDENIAAvailable)
                {
                    // The ModBus result is returned unchanged; the communication type is not
                    // recorded on it, unlike ReadArea.
                    Result = base.WriteArea(pWriteArea);
                }
                else
                {
                    Result.eResult = E_MessageResult.BadConnection;
                }
            }
            catch (Exception ex)
            {
                Result.eResult = E_MessageResult.RunTimeError;
                Result.RunTimeException = ex;
            }

            return Result;
        }
        /// <summary>
        /// Obtiene el tipo comunicación utilizado por la clase.
        /// </summary>
        public E_TelrevexGardeniaCommunicationType CommunicationType
        {
            get
            {
                // Fixed value, used to tell this driver apart from the USB one behind the shared
                // interface.
                return E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus;
            }
        }
        #endregion
    }
}
