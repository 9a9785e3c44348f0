using System;
using System.IO.Ports;
using VelvoVex;
using SelbeBex;

namespace TelbeLia
{
    /// <summary>
    /// Clase para Emular equipos serie que siguen el protocolo ModBus.
    /// </summary>
    public class ModBusDrv : SerialMasterDrv
    {
        #region Constructores
        /// <summary>
        /// Crea una nueva instancia de la clase ModBusDrv.
        /// </summary>
        public ModBusDrv()
        {
        }
        /// <summary>
        /// Crea una nueva instancia de la clase ModBusDrv.
        /// </summary>
        /// <param name="pSlaveAddress">Dirección del dispositivo esclavo.</param>
        public ModBusDrv(int pSlaveAddress)
        {
            // Only the one-byte address frame is rebuilt here; serial settings and the default
            // address of 1 come from OnInitializeClass, and the order in which the base class runs
            // it is not shown here.
            this.SlaveAddress = pSlaveAddress;
        }
        /// <summary>
        /// Crea una nueva instancia de la clase ModBusDrv.
        /// </summary>
        /// <param name="pSlaveAddress">Dirección del dispositivo esclavo.</param>
        /// <param name="pSP">Puerto serie que se utilizará para la comunicación.</param>
        public ModBusDrv(int pSlaveAddress, SerialPort pSP)
        {
            // The port is stored before the address is set, so OnInitializeClass, whenever the
            // base class calls it, configures this same port.
            this.SP = pSP;
            this.SlaveAddress = pSlaveAddress;
        }
        #endregion

        #region Miembros Protegidos
        /// <summary>
        /// Método que se ejecuta cuando se inicializa una nueva clase de este tipo.
        /// </summary>
        protected override void OnInitializeClass()
        {
            // Llama al método de la clase base.
            base.OnInitializeClass();

            // Configura los parámetros seriales para que utilice ModBus.
            this.SP.BaudRate = 9600;
            // ModBus RTU framing at 9600 baud, 8 data bits, even parity, one stop bit; a slave
            // configured differently will answer with garbage or not at all.
            this.SP.Parity = Parity.Even;
            this.SP.DataBits = 8;
            this.SP.StopBits = StopBits.One;
            this.SP.Handshake = Handshake.None;

            // Define CRC de ModBus.
            this.CRCType = E_CrcType.ModBus;

            // Utiliza CRC en el recibo de datos.
            base.ControlCRCOnReceive = true;

            // No tomará el control de la conexión antes de transmitir.
            base.ControlSlaveConnectionBeforeSend = false;

            // Configura el tiempo mínimo y máximo de recibo de datos, en milisegundos.
            this.AutoSetTimeInter(5, 5);

            // Tiempo máximo de espera entre Maestro - Esclavo.
            base.TimeOutOnReceive = 500;

            // Envía el mensaje hasta que lo reciba correctamente.
            this.RepeatSend = 5;

            // Configura la dirección del dispositivo esclavo.
            this.SlaveAddress = 1;
        }
        /// <summary>
        /// Método encargado de validar la respuesta de un esclavo.
        /// </summary>
        /// <param name="pDataSlaveResponseMsg">Datos de la respuesta a validar.</param>
        /// <param name="pFullSlaveResponseMsg">Mensaje completo de la respuesta a validar.</param>
        /// <param name="pDataMasterSendMsg">Datos del mensaje enviado por el Maestro.</param>
        /// <param name="pFullMasterSendMsg">Mensaje completo enviado por el Maestro.</param>
        /// <param name="pNackErrorCode">Código de error de NACK si es que existe uno, en caso 
        /// contrario su valor inicial es cero.</param>
        /// <returns>Verdadero si la respuesta es válida, Falso en caso contrario.</returns>
        protected override bool CheckIfValidData(SPMessage pDataSlaveResponseMsg, SPMessage pFullSlaveResponseMsg, SPMessage pDataMasterSendMsg, SPMessage pFullMasterSendMsg, ref int pNackErrorCode)
        {
            try
            {
                // Defaults to failure, so any path that forgets to set the flag reports an error
                // instead of a false success.
                bool OKResult = false;	// Asume que hay error en la respuesta.

                // Si el bit mas significativo está en 1 indica un error del esclavo.
                if ((pFullSlaveResponseMsg.MsgByteArray[1] & 0x80) != 0)
                {
                    OKResult = false;
                    // Code 1 is the only NACK reason this method produces; the exception code byte
                    // that follows in the slave frame is not read.
                    pNackErrorCode = 1;		// Error de fallo del esclavo.
                }
                // Mensaje correcto.
                else
                {
                    OKResult = true;
                }

                // Only the function byte is checked here; CRC is checked by the base class because
                // ControlCRCOnReceive is set.
                return OKResult;
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this method.
                throw ex;
            }
        }
        #endregion

        #region Miembros Públicos
        /// <summary>
        /// Obtiene o establece la dirección del dispositivo esclavo.
        /// </summary>
        public int SlaveAddress
        {
            get
            {
                return this._SlaveAddress;
            }
            set
            {
                try
                {
                    // MsgAddress holds exactly one byte, so values above 255 are truncated by the
                    // byte cast.
                    base.MsgAddress.Clear(); // Limpia arreglo.
                    // The field is updated only after the address bytes were rebuilt, so a failure
                    // leaves the old value in place.
                    base.MsgAddress.Add((byte)value);
                    this._SlaveAddress = value;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Método para leer un área en un dispositivo esclavo.
        /// </summary>
        /// <param name="pReadArea">Argumentos para leer un área en el esclavo.</param>
        /// <returns>Datos obtenidos de la lectura.</returns>
        public ModBusReadAreaResult ReadArea(ModBusReadAreaArgs pReadArea)
        {
            ModBusReadAreaResult Result = new ModBusReadAreaResult();

            try
            {
                // Zero or negative counts are rejected locally with code 3 and nothing is sent.
                if (pReadArea.NOfWords > 0)
                {
                    SPMessage Msg = new SPMessage();
                    // Function 3 reads holding registers; the request carries address and count as
                    // MSB LSB MSB LSB.
                    Msg.Add(3);	// Identificador de función solicitada al esclavo.

                    // Realiza los cálculos para determinar el contenido del mensaje.
                    ModBusAddressNOfWordsStrings AddressNumber = new ModBusAddressNOfWordsStrings(pReadArea.StartingAddress, pReadArea.NOfWords, false);

                    // Agrega la dirección inicial de lectura y la catidad de palabras a leer.
                    if (AddressNumber.Succesful)
                    {
                        // The read variant of CompleteByteArray is 4 bytes, with no byte count
                        // appended.
                        Msg.Add(new SPMessage(AddressNumber.CompleteByteArray));

                        // Envía el mensaje al esclavo.
                        Result = ModBusReadAreaResult.FromSendMessageResult(this.SendMessage(Msg));

                        // Si lo envió correctamente obtiene los datos de la respuesta del esclavo.
                        if (Result.eResult == E_MessageResult.OK)
                        {
                            // Hay que tomar únicamente los datos a partir del 4to byte de la respuesta.
                            byte[] AllSlaveData = Result.MsgDataSlaveResponse.MsgByteArray;
                            // The first 3 data bytes are skipped before the register values; with
                            // 2 words requested, a 7-byte data response yields 4 value bytes.
                            if (AllSlaveData.Length > 3)
                            {
                                // Copies everything after the first 3 bytes; any extra trailing
                                // bytes become extra words and trip the count check below.
                                byte[] ValuesOnly = new byte[AllSlaveData.Length - 3];
                                for (int i = 3; i < AllSlaveData.Length; i++)
                                {
                                    ValuesOnly[i - 3] = AllSlaveData[i];
                                }

                                // Asigna los datos recibidos a la lista de las palabras devueltas.
                                Result.WordList.SetModBusByteArray(ValuesOnly);

                                // Valida que la cantidad de palabras recibidas sea correcta.
                                if (Result.WordList.Count != pReadArea.NOfWords)
                                {
                                    // Cantidad de palabras recibidas incorrecta.
                                    Result.eResult = E_MessageResult.NackError;
                                    // A reply whose word count differs from the request is
                                    // reported as NackError code 3, though WordList keeps what was
                                    // received.
                                    Result.NackErrorCode = 3;	// Data Problem: valor leido inválido.	
                                }
                            }
                            else
                            {
                                // Cantidad de palabras recibidas incorrecta.
                                Result.eResult = E_MessageResult.NackError;
                                // A response of 3 bytes or fewer carries no values and is treated
                                // the same as a wrong word count.
                                Result.NackErrorCode = 3;	// Data Problem: valor leido inválido.					
                            }
                        }
                    }
                    else
                    {
                        Result.eResult = E_MessageResult.NackError;
                        Result.NackErrorCode = 3;	// Data Problem: valor leido inválido.
                    }
                }
                else
                {
                    Result.eResult = E_MessageResult.NackError;
                    Result.NackErrorCode = 3;	// Data Problem: valor leido inválido.
                }
            }
            catch (Exception ex)
            {
                // Exceptions are never thrown to the caller; they are returned inside the result
                // with RunTimeError.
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
        public SendMessageResult WriteArea(ModBusWriteAreaArgs pWriteArea)
        {
            SendMessageResult Result = new SendMessageResult();

            try
            {
                // An empty word list is rejected with code 3 before anything is sent.
                if (pWriteArea.WordList.Count > 0)
                {
                    SPMessage Msg = new SPMessage();
                    // Function 16 writes multiple registers: address, register count, byte count,
                    // then the data.
                    Msg.Add(16);	// Identificador de función solicitada al esclavo.

                    // Realiza los cálculos para determinar el contenido del mensaje.
                    ModBusAddressNOfWordsStrings AddressNumber = new ModBusAddressNOfWordsStrings(pWriteArea.StartingAddress, pWriteArea.WordList.Count, true);

                    if (AddressNumber.Succesful)
                    {
                        // With IsWrite true this array is 5 bytes; the fifth is the byte count, 2
                        // per word.
                        Msg.Add(new SPMessage(AddressNumber.CompleteByteArray));
                        // The data must follow the byte count directly and its length must match
                        // twice the word count, or the slave will reject the frame.
                        Msg.Add(new SPMessage(pWriteArea.WordList.ModBusByteArray));

                        // Envía el mensaje al esclavo.
                        Result = this.SendMessage(Msg);
                    }
                    else
                    {
                        Result.eResult = E_MessageResult.NackError;
                        Result.NackErrorCode = 3;	// Data Problem: valor leido inválido.
                    }
                }
                else
                {
                    Result.eResult = E_MessageResult.NackError;
                    Result.NackErrorCode = 3;	// Data Problem: valor leido inválido.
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
        /// Método para escribir un bit en un dispositivo esclavo.
        /// </summary>
        /// <param name="pWriteSingleBit">Argumentos para escribir el bit.</param>
        /// <returns>Resultado de la operación.</returns>
        public SendMessageResult WriteSingleBit(ModBusWriteSingleBitArgs pWriteSingleBit)
        {
            SendMessageResult Result = new SendMessageResult();

            try
            {
                SPMessage Msg = new SPMessage();
                // Function 5 writes a single coil: address followed by FF 00 for on or 00 00 for
                // off.
                Msg.Add(5);	// Identificador de función solicitada al esclavo.

                // Realiza los cálculos para determinar el contenido del mensaje.
                // NOfWords no se utiliza en escritura de bit único, ni IsWrite.
                ModBusAddressNOfWordsStrings AddressNumber = new ModBusAddressNOfWordsStrings(pWriteSingleBit.StartingAddress, 0, true);

                if (AddressNumber.Succesful)
                {
                    // Only the two address bytes are sent, not the full address-and-count array.
                    Msg.Add(new SPMessage(AddressNumber.StartingAddressByteArray));

                    if (pWriteSingleBit.BitStatus)
                    {
                        // ModBus accepts only FF 00 or 00 00 for a coil; any other value is an
                        // illegal data value.
                        Msg.Add(0xFF);	// Valor del MSB del campo de datos.
                        Msg.Add(0x00);	// Valor del LSB del campo de datos.
                    }
                    else
                    {
                        Msg.Add(0x00);	// Valor del MSB del campo de datos.
                        Msg.Add(0x00);	// Valor del LSB del campo de datos.
                    }

                    // Este comando del ModBus Master puede tomar más de 500 ms.
                    // Por eso no se utiliza el TimeOutOnReceive que define el usuario.
                    int OldTimeout = this.TimeOutOnReceive;
                    // Raised to 1500 ms only for this call and restored afterwards so later
                    // messages use the configured timeout again.
                    this.TimeOutOnReceive = 1500;
                    Result = this.SendMessage(Msg);
                    // If SendMessage throws, this restore is skipped and the 1500 ms timeout stays
                    // in effect.
                    this.TimeOutOnReceive = OldTimeout;
                }
                else
                {
                    Result.eResult = E_MessageResult.NackError;
                    Result.NackErrorCode = 3;	// Data Problem: valor leido inválido.
                }
            }
            catch (Exception ex)
            {
                Result.eResult = E_MessageResult.RunTimeError;
                Result.RunTimeException = ex;
            }

            return Result;
        }
        #endregion

        #region Campos Privados
        /// <summary>
        /// Matches the default address set in OnInitializeClass.
        /// </summary>
        private int _SlaveAddress = 1;
        #endregion
    }
}
