using System;
using velveVex;
using hSharedStringsPCL;
using hDispenserInterfaces;
using hStorageManagementPCL;
using hCommunicationProtocol.TELREVEX;

namespace syriRo.Protocol
{
    /// <summary>
    /// Oggetto per ricezione di valore minima rilevato per catena ingressi analogici
    /// </summary>
    public class TELREVEXGetAnalogicInputMinimumDetectedValueResult : TELREVEXBaseRefreshableWriteableArea<TELREVEXGetAnalogicInputMinimumDetectedValueResult>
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
        public TELREVEXGetAnalogicInputMinimumDetectedValueResult()
            : base()
        {
        }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="pRefreshDrv">Driver trasporto dati da utilizzare durante le richieste Refresh()</param>
        public TELREVEXGetAnalogicInputMinimumDetectedValueResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
        {
            RefreshDrv = pRefreshDrv;
        }

        #endregion

        #region Proprietà

        /// <summary>
        /// Valore minimo rilevato sull'ingresso analogico
        /// </summary>
        public Int16 Value
        {
            get
            {
                Int16 vRes = 0;

                // With children, a value is only reported when there is exactly one child; several
                // children (or an empty child list) yield -1 as a marker that no single value
                // applies.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                    {
                        vRes = ((TELREVEXGetAnalogicInputMinimumDetectedValueResult)Childs[0]).Value;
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
                // Only a real change updates the children and raises PropertyChanged, so setting
                // the same value again stays silent.
                if (_Value != value)
                {
                    _Value = value;

                    if (HasChilds)
                    {
                        // A value set on a parent is pushed down to every child, keeping them all
                        // in step with the parent.
                        foreach (var vItem in Childs)
                        {
                            ((TELREVEXGetAnalogicInputMinimumDetectedValueResult)vItem).Value = value;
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
                // Reads a signed 16-bit value from offset 0 across the two bytes of the area; any
                // parse failure turns into a false return instead of an exception.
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
                // Writes Value into the first two bytes of pArgs, which must already be sized for
                // this area.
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
                // Area address 744 comes just before the maximum value at 746; each of these areas
                // is 2 bytes wide.
                return 744;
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
