using System;
using HERO_MPUSBDrv;
using VelvoVex;

namespace TelbeLia
{
    /// <summary>
    /// Clase para gestionar la comunicación con dispositivos controlados por el TELREVEX.
    /// </summary>
    public class TELREVEXMasterDrv : ITelrevexGardeniaMasterDrv, IMasterDrv
    {
        /// <summary>
        /// Inicializa una nueva instancia de la clase TELREVEX_MasterDrv.
        /// </summary>
        public TELREVEXMasterDrv()
        {
            // Runs while the _Drv field initializer has already created the USB driver, so it can
            // use it.
            this.OnInitialize();
        }
        /// <summary>
        /// Código que se ejecuta cuando se inicializa el objeto.
        /// </summary>
        protected void OnInitialize()
        {
        }
        /// <summary>
        /// Cierra la conexión abierta.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                // Cierra la conexión abierta.
                this._Drv.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Abre la conexión previamente definida.
        /// </summary>
        /// <returns></returns>
        public bool OpenConnection()
        {
            return this.OpenConnection(this.PortNumber);
        }
        /// <summary>
        /// Abre la conexión en el Port asignado.
        /// </summary>
        /// <param name="pPortNumber">Puerto a abrir.</param>
        /// <returns></returns>
        public bool OpenConnection(int pPortNumber)
        {
            bool Result = false;

            try
            {
                PortNumber = pPortNumber;
                // Opens the instance just set through PortNumber, so the port argument always
                // takes effect first.
                Result = this._Drv.OpenInstance(this._Drv.Instance);
            }
            catch
            {
                // Any failure to open is reported as false instead of an exception.
                Result = false;
            }

            return Result;
        }
        /// <summary>
        /// Obtiene o establece el número del port al cual está conectado el dispositivo.
        /// Los TELREVEX están conectados por el puerto USB, pero realmente podemos identificar
        /// cuantos TELREVEX están conectados, para determinar si es el puerto 2 realmente sería
        /// el segundo TELREVEX. 
        /// El portNumber mínimo definido es 1 => TELREVEX 1.
        /// </summary>
        public int PortNumber
        {
            get
            {
                // Port numbers start at 1 and map to negative instances: port 1 is instance -2,
                // port 2 is instance -3.
                return - (this._Drv.Instance + 1);
            }
            set
            {
                // Inverse of the getter: setting port 3 stores instance -4.
                this._Drv.Instance = (-value) - 1;
            }
        }
        /// <summary>
        /// Obtiene un valor que indica si el drv está abierto.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return this._Drv.IsOpened;
            }
        }
        /// <summary>
        /// Obtiene información acerca de la comunicación realizada por la clase.
        /// </summary>
        public SPDiagnostic MSGDiagnostic
        {
            get
            {
                return this._MSGDiagnostic;
            }
        }
        /// <summary>
        /// Método para leer un área en un dispositivo controlado por TELREVEX.
        /// </summary>
        /// <param name="pReadArea">Argumentos para leer un área en el esclavo.</param>
        /// <returns>Datos obtenidos de la lectura.</returns>
        public TelrevexGardeniaReadAreaResult ReadArea(TelrevexGardeniaReadAreaArgs pReadArea)
        {
            TelrevexGardeniaReadAreaResult Result = new TelrevexGardeniaReadAreaResult(E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB);

            try
            {
                // A request without a TELREVEX part returns BadConnection and counts as OtherErrors
                // without touching the device.
                if (pReadArea.TELREVEXAvailable)
                {
                    // Zero bytes is rejected with code 3 and counted as a NACK, even though
                    // nothing was sent.
                    if (pReadArea.SAETNOfBytes > 0)
                    {
                        MPUSBReadAreaArgs MPUSBRead = new MPUSBReadAreaArgs(pReadArea.TELREVEXAddress, pReadArea.SAETNOfBytes);
                        // SentMSG is incremented only after the call returns, so an exception here
                        // is counted under OtherErrors, not as sent.
                        Result.TelrevexResult = this._Drv.ReadArea(MPUSBRead);

                        // Incrementa, en 1, la cantidad de mensajes enviados.
                        this._MSGDiagnostic.SentMSG++;

                        // Respuesta del TELREVEX.
                        if (Result.TelrevexResult.Successful)
                        {
                            Result.eResult = E_MessageResult.OK;
                            // Incrementa, en 1, la cantidad de mensajes ejecutados.
                            this._MSGDiagnostic.ExecutedMSG++;
                        }
                        else
                        {
                            Result.eResult = E_MessageResult.NackError;
                            // Code 2 marks a device-side failure, to separate it from the code 3
                            // data errors.
                            Result.NackErrorCode = 2;	// Device Problem: dispositivo errado.
                            // Incrementa, en 1, la cantidad de errores de comunicación.
                            this._MSGDiagnostic.NackErrors++;
                        }
                    }
                    else
                    {
                        Result.eResult = E_MessageResult.NackError;
                        Result.NackErrorCode = 3;	// Data Problem: valor leido inválido.
                        // Incrementa, en 1, la cantidad de errores de comunicación.
                        this._MSGDiagnostic.NackErrors++;
                    }
                }
                else
                {
                    Result.eResult = E_MessageResult.BadConnection;
                    // Incrementa, en 1, la cantidad de errores de comunicación.
                    this._MSGDiagnostic.OtherErrors++;
                }
            }
            catch (Exception ex)
            {
                Result.eResult = E_MessageResult.RunTimeError;
                Result.RunTimeException = ex;
                // Incrementa, en 1, la cantidad de errores de comunicación.
                this._MSGDiagnostic.OtherErrors++;
            }

            return Result;
        }
        /// <summary>
        /// Método para escribir un área en un dispositivo controlado por TELREVEX.
        /// </summary>
        /// <param name="pWriteArea">Argumentos para escribir un área en el esclavo.</param>
        /// <returns>Resultado de la operación.</returns>
        public SendMessageResult WriteArea(TelrevexGardeniaWriteAreaArgs pWriteArea)
        {
            SendMessageResult Result = new SendMessageResult();

            try
            {
                if (pWriteArea.TELREVEXAvailable)
                {
                    // The USB write arguments come ready-made from the request; no address
                    // conversion happens here.
                    MPUSBWriteAreaArgs MPUSBWrite = pWriteArea.TelrevexArgs;

                    if (MPUSBWrite.NOfBytes > 0)
                    {
                        // Unlike the read path, no address or word list is copied into the result;
                        // only success is reported.
                        bool WriteResult = this._Drv.WriteArea(MPUSBWrite);

                        // Incrementa, en 1, la cantidad de mensajes enviados.
                        this._MSGDiagnostic.SentMSG++;

                        // Respuesta del TELREVEX.
                        if (WriteResult)
                        {
                            Result.eResult = E_MessageResult.OK;
                            // Incrementa, en 1, la cantidad de mensajes ejecutados.
                            this._MSGDiagnostic.ExecutedMSG++;
                        }
                        else
                        {
                            Result.eResult = E_MessageResult.NackError;
                            // Device problem: placa incorrecta en el TELREVEX o aplicación incorrecta en
                            // el TELREVEX. Este código de error se utiliza para seleccionar la placa
                            // del TELREVEX, no necesariamente indica que la aplicación cargada en el SEAT
                            // sea incorrecta.
                            Result.NackErrorCode = 2;
                            // Incrementa, en 1, la cantidad de errores de comunicación.
                            this._MSGDiagnostic.NackErrors++;
                        }
                    }
                    else
                    {
                        Result.eResult = E_MessageResult.NackError;
                        // Data problem: Cantidad de bytes inválido.
                        Result.NackErrorCode = 3;
                        // Incrementa, en 1, la cantidad de errores de comunicación.
                        this._MSGDiagnostic.NackErrors++;
                    }
                }
                else
                {
                    Result.eResult = E_MessageResult.BadConnection;
                    // Incrementa, en 1, la cantidad de errores de comunicación.
                    this._MSGDiagnostic.OtherErrors++;
                }
            }
            catch (Exception ex)
            {
                Result.eResult = E_MessageResult.RunTimeError;
                Result.RunTimeException = ex;
                // Incrementa, en 1, la cantidad de errores de comunicación.
                this._MSGDiagnostic.OtherErrors++;
            }

            return Result;
        }
        /// <summary>
        /// Guarda las variables contenidas en la memoria del dispositivo controlado por el TELREVEX
        /// en su memoria no volátil (EEProm).
        /// </summary>
        public VelvoVex.SendMessageResult SaveDataOnEEProm()
        {
            SendMessageResult Result = new SendMessageResult();

            try
            {
                // Asks the device to commit its working memory to EEPROM; counted as a sent
                // message like a read or write.
                bool WriteResult = this._Drv.SaveOnEEProm();

                // Incrementa, en 1, la cantidad de mensajes enviados.
                this._MSGDiagnostic.SentMSG++;

                // Respuesta del TELREVEX.
                if (WriteResult)
                {
                    Result.eResult = E_MessageResult.OK;
                    // Incrementa, en 1, la cantidad de mensajes ejecutados.
                    this._MSGDiagnostic.ExecutedMSG++;
                }
                else
                {
                    Result.eResult = E_MessageResult.NackError;
                    // Device problem: el dispositivo no guardó los datos.
                    Result.NackErrorCode = 2;
                    // Incrementa, en 1, la cantidad de errores de comunicación.
                    this._MSGDiagnostic.NackErrors++;
                }
            }
            catch (Exception ex)
            {
                Result.eResult = E_MessageResult.RunTimeError;
                Result.RunTimeException = ex;
                // Incrementa, en 1, la cantidad de errores de comunicación.
                this._MSGDiagnostic.OtherErrors++;
            }

            return Result;
        }
        /// <summary>
        /// Actualiza el firmware del TELREVEX. Actualiza el firmware de bajo nivel del TELREVEX 
        /// y los dispositivos controlados por éste.
        /// La actualización del firmware del TELREVEX es a través de un "Bootload", para
        /// poder realizar una actualización del firmware es necesario utilizar una
        /// herramienta para quitarle el Vid y Pid a la tarjeta de manera que ésta
        /// quede "linkeada" como un dispositivo USB cuyo proveedor del driver es
        /// "Generic Bulk N/A", sólo en ese estado la actualización del firmware se
        /// realiza sin ningún problema. Luego de realizada la actualización hay que
        /// volver a remover el syscode mediante la misma herramienta.
        /// </summary>
        /// <param name="pHexFileFullPath">AppCode a cargar en el TELREVEX, incluye la ruta completa.</param>
        /// <param name="pTurnOffDispenserMessage">Mensaje que se pedirá para desconectar el dispensador de USB.</param>
        /// <param name="pTurnOnDispenserMessage">Mensaje que se pedirá para conectar el dispensador después de la programación.</param>
        /// <param name="pMessageTitle">Título de los mensajes anteriores.</param>
        /// <returns>Verdadero si la actualización fué correcta, Falso 
        /// en caso contrario.</returns>
        /// <exception cref="System.Exception">Error es que el dispensador no es un TELREVEX o no existe
	    /// el archivo del dispositivo.</exception>
        public bool UpdateFirmware(string pHexFileFullPath, string pTurnOffDispenserMessage, string pTurnOnDispenserMessage, string pMessageTitle)
        {
            // Exceptions pass straight to the caller, unlike the read and write methods, which
            // wrap them in the result.
            return this._Drv.ProgramDevice(pHexFileFullPath, pTurnOffDispenserMessage, pTurnOnDispenserMessage, pMessageTitle);
        }
        /// <summary>
        /// Actualiza el firmware del TELREVEX. Actualiza el firmware de bajo nivel del TELREVEX 
        /// y los dispositivos controlados por éste.
        /// La actualización del firmware del TELREVEX es a través de un "Bootload", para
        /// poder realizar una actualización del firmware es necesario utilizar una
        /// herramienta para quitarle el Vid y Pid a la tarjeta de manera que ésta
        /// quede "linkeada" como un dispositivo USB cuyo proveedor del driver es
        /// "Generic Bulk N/A", sólo en ese estado la actualización del firmware se
        /// realiza sin ningún problema. Luego de realizada la actualización hay que
        /// volver a remover el syscode mediante la misma herramienta.
        /// </summary>
        /// <param name="pHexFileFullPath">AppCode a cargar en el TELREVEX, incluye la ruta completa.</param>
        /// <returns>Verdadero si la actualización fué correcta, Falso 
        /// en caso contrario.</returns>
        /// <exception cref="System.Exception">Error es que el dispensador no es un TELREVEX o no existe
	    /// el archivo del dispositivo.</exception>
        public bool UpdateFirmware(string pHexFileFullPath)
        {
            // Like the overload above, errors are thrown rather than returned.
            return this._Drv.ProgramDevice(pHexFileFullPath);
        }
        /// <summary>
        /// Obtiene la cantidad de dispositivos TELREVEX estén conectados a la PC.
        /// </summary>
        /// <returns></returns>
        public static int GetDeviceCount()
        {
            try
            {
                // Creates a separate driver instance only to count devices, leaving this object's
                // own connection untouched.
                return new MPUSBDrv().GetDeviceCount();
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace.
                throw ex;
            }
        }
        /// <summary>
        /// Obtiene el tipo comunicación utilizado por la clase.
        /// </summary>
        public E_TelrevexGardeniaCommunicationType CommunicationType
        {
            get
            {
                return E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB;
            }
        }
        #region Campos Privados
        // Driver de bajo nivel para comunicar el TELREVEX.
        private MPUSBDrv _Drv = new MPUSBDrv();
        // Información de los mensajes que se envían y reciben.
        private SPDiagnostic _MSGDiagnostic = new SPDiagnostic();
        #endregion

    }
}
