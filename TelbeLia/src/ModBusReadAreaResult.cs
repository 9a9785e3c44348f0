using System;
using VelvoVex;

namespace TelbeLia
{
    /// <summary>
    /// Clase para resultado del arreglo de lectura de un Modbus.
    /// </summary>
    [Serializable]
    public class ModBusReadAreaResult : ReadAreaResult
    {
        #region Constructores
        /// <summary>
        /// Crea una nueva instancia de la clase ModBusReadAreaResult.
        /// </summary>
        public ModBusReadAreaResult()
        {
        }
        /// <summary>
        /// Crea una nueva instancia de la clase ModBusReadAreaResult.
        /// </summary>
        /// <param name="pReadArea">Resultado a partir del cual se crea la nueva instancia.</param>
        private ModBusReadAreaResult(ReadAreaResult pReadArea)
        {
            // Copies every field of the base result so that ModBus-specific code can use the same
            // data as a ModBusReadAreaResult.
            try
            {
                // The WordList reference is shared with the source result rather than copied.
                this.WordList = pReadArea.WordList;
                this.eResult = pReadArea.eResult;
                this.MsgDataMasterSend = pReadArea.MsgDataMasterSend;
                this.MsgDataSlaveResponse = pReadArea.MsgDataSlaveResponse;
                this.MsgFullMasterSend = pReadArea.MsgFullMasterSend;
                this.MsgFullSlaveResponse = pReadArea.MsgFullSlaveResponse;
                this.NackErrorCode = pReadArea.NackErrorCode;
                this.NumberOfSends = pReadArea.NumberOfSends;
                this.RunTimeException = pReadArea.RunTimeException;
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" loses the original stack trace.
                throw ex;
            }
        }
        #endregion

        #region Métodos Públicos
        /// <summary>
        /// Método para convertir la clase SendMessageResult a la clase actual.
        /// </summary>
        /// <param name="pSendMsgResult">Mensaje a convertir.</param>
        /// <returns>Nueva clase convertida.</returns>
        public static ModBusReadAreaResult FromSendMessageResult(SendMessageResult pSendMsgResult)
        {
            try
            {
                // Converts in two steps: SendMessageResult to ReadAreaResult in the base class,
                // then a field copy into this type.
                return new ModBusReadAreaResult(ReadAreaResult.FromSendMessageResult(pSendMsgResult));
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" discards the original stack trace.
                throw ex;
            }
        }
        #endregion
    }
}
