using System;
using velveVex;
using hSharedStringsPCL;
using System.Linq;
using hDispenserInterfaces;
using hStorageManagementPCL;
using hCommunicationProtocol.TELREVEX;

namespace syriRo.Protocol
{
    /// <summary>
    /// Oggetto per ricezione di free running counter
    /// </summary>
    public class TELREVEXGetFreeRunningCounterResult : TELREVEXBaseRefreshableWriteableArea<TELREVEXGetFreeRunningCounterResult>
    {
        #region Definizione variabili di stato

        /// <summary>
        /// Unsigned, so the full 0..65535 range of the 2-byte counter can be stored.
        /// </summary>
        private UInt16 _FreeRunningCounter;

        #endregion

        #region Costruttori e Distruttori

        /// <summary>
        /// Costruttore
        /// </summary>
        public TELREVEXGetFreeRunningCounterResult()
            : base()
        {
        }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="pRefreshDrv">Driver trasporto dati da utilizzare durante le richieste Refresh()</param>
        public TELREVEXGetFreeRunningCounterResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
        {
            RefreshDrv = pRefreshDrv;
        }

        #endregion

        #region Proprietà

        /// <summary>
        /// Valore del free running counter (minimo tra le schede figlie)
        /// </summary>
        public UInt16 FreeRunningCounter
        {
            get
            {
                // A parent reports the smallest counter among its children. Min throws on an empty
                // child list.
                if (HasChilds)
                {
                    return Childs.Min((myItem) =>
                    {
                        return ((TELREVEXGetFreeRunningCounterResult)myItem).FreeRunningCounter;
                    });
                }
                else
                {
                    return _FreeRunningCounter;
                }
            }
            set
            {
                // A change is pushed to all children and raises PropertyChanged; equal values are
                // ignored.
                if (_FreeRunningCounter != value)
                {
                    _FreeRunningCounter = value;

                    if (HasChilds)
                    {
                        foreach (var vItem in Childs)
                        {
                            ((TELREVEXGetFreeRunningCounterResult)vItem).FreeRunningCounter = value;
                        }
                    }

                    OnPropertyChanged("FreeRunningCounter");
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
                // The signed read is reinterpreted as unsigned, so for example -1 becomes 65535
                // and the high values are kept.
                FreeRunningCounter = (UInt16)pTELREVEXResult.GetInt16FromSubByteArray(0, pTELREVEXResult.SAETNOfBytes);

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
                // Cast back to Int16 so the bit pattern is kept, for example 65535 is written as
                // -1 (0xFFFF).
                pArgs.SetInt16InSubByteArray((Int16)FreeRunningCounter, 0, SAETNOfBytes);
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
            return FreeRunningCounter.ToString();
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
                // Address 752 follows the threshold-duration areas at 748 and 750.
                return 752;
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
