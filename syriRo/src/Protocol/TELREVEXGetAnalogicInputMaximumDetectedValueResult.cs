using System;
using velveVex;
using hSharedStringsPCL;
using hDispenserInterfaces;
using hStorageManagementPCL;
using hCommunicationProtocol.TELREVEX;

namespace syriRo.Protocol
{
    /// <summary>
    /// Oggetto per ricezione di valore massimo rilevato per catena ingressi analogici
    /// </summary>
    public class TELREVEXGetAnalogicInputMaximumDetectedValueResult : TELREVEXBaseRefreshableWriteableArea<TELREVEXGetAnalogicInputMaximumDetectedValueResult>
    {
        #region Definizione variabili di stato

        /// <summary>
        /// Backing value for a board with no children; a parent with children reports through its
        /// children instead.
        /// </summary>
        private Int16 _Value;

        #endregion

        #region Costruttori e Distruttori

        /// <summary>
        /// Costruttore
        /// </summary>
        public TELREVEXGetAnalogicInputMaximumDetectedValueResult()
            : base()
        {
        }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="pRefreshDrv">Driver trasporto dati da utilizzare durante le richieste Refresh()</param>
        public TELREVEXGetAnalogicInputMaximumDetectedValueResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
        {
            RefreshDrv = pRefreshDrv;
        }

        #endregion

        #region Proprietà

        /// <summary>
        /// Valore massimo rilevato sull'ingresso analogico
        /// </summary>
        public Int16 Value
        {
            get
            {
                Int16 vRes = 0;

                // Exactly one child passes its value through; several children (or none at all)
                // give -1, because no single maximum applies.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                    {
                        vRes = ((TELREVEXGetAnalogicInputMaximumDetectedValueResult)Childs[0]).Value;
                    }
                    else
                    {
                        vRes = -1;
                    }
                }
                else
                {
                    vRes = _Value;
                }

                return vRes;
            }
            set
            {
                // Only a real change is propagated and notified, so repeated equal sets raise no
                // PropertyChanged.
                if (_Value != value)
                {
                    _Value = value;

                    if (HasChilds)
                    {
                        // The parent's new value is copied to every child.
                        foreach (var vItem in Childs)
                        {
                            ((TELREVEXGetAnalogicInputMaximumDetectedValueResult)vItem).Value = value;
                        }
                    }

                    OnPropertyChanged("Value");
                }
            }
        }

        #endregion

        #region Metodi di Interfaccia

        /// <summary>
        /// Imposta valori da risposta comando TELREVEX
        /// </summary>
        /// <param name="pTELREVEXResult">Risposta comando TELREVEX</param>
        /// <returns>Indica se il comando è andato a buon fine</returns>
        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            Boolean vRes = false;

            try
            {
                // Signed 16-bit read from offset 0; errors are swallowed and reported as a false
                // return.
                Value = pTELREVEXResult.GetInt16FromSubByteArray(0, pTELREVEXResult.SAETNOfBytes);

                vRes = true;
            }
            catch
            {
                vRes = false;
            }

            return vRes;
        }

        /// <summary>
        /// Esegue Serializzazione dati e scrive in parametro che deve essere precedentemente inizializzato
        /// </summary>
        /// <param name="pArgs">Argomenti da scrivere su STM32</param>
        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            try
            {
                // Serialises Value into bytes 0..1 of the write arguments, which the caller has
                // prepared beforehand.
                pArgs.SetInt16InSubByteArray(Value, 0, SAETNOfBytes);
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region ToString

        /// <summary>
        /// Oggetto -> stringa
        /// </summary>
        /// <returns>Stringa</returns>
        public override String ToString()
        {
            return Value.ToString();
        }

        #endregion

        #region Proprietà di interfaccia
        /// <summary>
        /// Indirizzo di scrittura in area
        /// </summary>
        public override Int32 TELREVEXAddress
        {
            get
            {
                // Address 746 lies 2 bytes after the minimum value at 744.
                return 746;
            }
        }
        /// <summary>
        /// Numero di byte da scrivere in area
        /// </summary>
        public override Int32 SAETNOfBytes
        {
            get
            {
                return 2;
            }
        }
        #endregion
    }
}
