using System;
using velveVex;
using hSharedStringsPCL;
using hDispenserInterfaces;
using hStorageManagementPCL;
using hCommunicationProtocol.TELREVEX;

namespace syriRo.Protocol
{
    /// <summary>
    /// Oggetto per ricezione di durata di sopra soglia HP rilevato per catena ingressi analogici
    /// </summary>
    public class TELREVEXGetAnalogicInputValueAboveMaximumThresholdDurationResult : TELREVEXBaseRefreshableWriteableArea<TELREVEXGetAnalogicInputValueAboveMaximumThresholdDurationResult>
    {
        #region Definizione variabili di stato

        /// <summary>
        /// Minute count for a board with no children; a parent reads it from its child.
        /// </summary>
        private Int16 _Minutes;

        #endregion

        #region Costruttori e Distruttori

        /// <summary>
        /// Costruttore
        /// </summary>
        public TELREVEXGetAnalogicInputValueAboveMaximumThresholdDurationResult()
            : base()
        {
        }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="pRefreshDrv">Driver trasporto dati da utilizzare durante le richieste Refresh()</param>
        public TELREVEXGetAnalogicInputValueAboveMaximumThresholdDurationResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
        {
            RefreshDrv = pRefreshDrv;
        }

        #endregion

        #region Proprietà

        /// <summary>
        /// Durata in minuti del valore sopra soglia massima
        /// </summary>
        public Int16 Minutes
        {
            get
            {
                Int16 vRes = 0;

                // One child passes its minutes through; several children or an empty list give -1,
                // since no single duration applies.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                    {
                        vRes = ((TELREVEXGetAnalogicInputValueAboveMaximumThresholdDurationResult)Childs[0]).Minutes;
                    }
                    else
                    {
                        vRes = -1;
                    }
                }
                else
                {
                    vRes = _Minutes;
                }

                return vRes;
            }
            set
            {
                // Equal values are ignored, so nothing is propagated or notified.
                if (_Minutes != value)
                {
                    _Minutes = value;

                    if (HasChilds)
                    {
                        // The parent's value is pushed to all children.
                        foreach (var vItem in Childs)
                        {
                            ((TELREVEXGetAnalogicInputValueAboveMaximumThresholdDurationResult)vItem).Minutes = value;
                        }
                    }

                    OnPropertyChanged("Minutes");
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
                // Signed 16-bit read; a count above 32767 would appear negative, and parse errors
                // return false.
                Minutes = pTELREVEXResult.GetInt16FromSubByteArray(0, pTELREVEXResult.SAETNOfBytes);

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
                // Writes the minutes into bytes 0..1 of the prepared write arguments.
                pArgs.SetInt16InSubByteArray(Minutes, 0, SAETNOfBytes);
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
            return Minutes.ToString();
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
                // Address 750 follows the under-threshold duration at 748.
                return 750;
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
