using System;
using velveVex;
using hSharedStringsPCL;
using System.Linq;
using hDispenserInterfaces;
using hStorageManagementPCL;
using hCommunicationProtocol.TELREVEX;
using System.Collections.Generic;

namespace syriRo.Protocol
{
    /// <summary>
    /// Oggetto per ricezione overcurrent motori
    /// </summary>
    public class TELREVEXGetInOverCurrentMotorsResult : TELREVEXBaseRefreshableArea<TELREVEXGetInOverCurrentMotorsResult>, IHasGetFlag
    {
        #region Definizione variabili di stato

        /// <summary>
        /// Bit flags for the motors, one bit per motor; this area is read-only and has no write
        /// path.
        /// </summary>
        private Byte[] _MotorsWord;

        #endregion

        #region Costruttori e Distruttori

        /// <summary>
        /// Costruttore
        /// </summary>
        public TELREVEXGetInOverCurrentMotorsResult()
            : base()
        {
            // Starts as 2 zero bytes, meaning no motor flagged, so SequenceEqual in the setter
            // never meets a null array.
            _MotorsWord = new Byte[SAETNOfBytes];
        }

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="pRefreshDrv">Driver trasporto dati da utilizzare durante le richieste Refresh()</param>
        public TELREVEXGetInOverCurrentMotorsResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
        {
            RefreshDrv = pRefreshDrv;
        }

        #endregion

        #region Proprietà

        /// <summary>
        /// Motori in overcurrent
        /// </summary>
        public List<Int32> InOverCurrentDetectedMotors
        {
            get
            {
                List<Int32> vRes = new List<int>();

                try
                {
                    // A parent returns an empty list; per-motor flags are read only on boards
                    // without children.
                    if (!HasChilds)
                    {
                        // Motors are numbered from 1: bit index 0 is reported as motor 1. Two
                        // bytes cover 16 motors.
                        for (int vCtr = 0; vCtr < MotorsWord.Length * 8; vCtr++)
                        {
                            if (GetFlag(vCtr)) vRes.Add(vCtr + 1);
                        }
                    }
                }
                catch (Exception vEx)
                {
                    _Log.Error("Runtime error", vEx);

                    // On any error an empty list is returned instead of a partial one.
                    vRes = new List<Int32>();
                }

                return vRes;
            }
        }

        /// <summary>
        /// Flag dei motori in overcurrent
        /// </summary>
        public Byte[] MotorsWord
        {
            get
            {
                Byte[] vRes = null;

                if (HasChilds)
                {
                    // The parent joins its children's flag bytes in child order, so each child
                    // adds 2 bytes (16 bits) to the result.
                    List<Byte> vRes_Temp = new List<Byte>();

                    foreach (var vItem in Childs)
                    {
                        if (vItem != null)
                        {
                            vRes_Temp.AddRange(((TELREVEXGetInOverCurrentMotorsResult)vItem).MotorsWord);
                        }
                        else
                        {
                            // A null child is filled with 2 zero bytes so that the children after
                            // it keep their byte positions.
                            vRes_Temp.AddRange(new byte[SAETNOfBytes]);
                        }
                    }

                    vRes = vRes_Temp.ToArray();
                }
                else
                {
                    vRes = _MotorsWord;
                }

                return vRes;
            }
            set
            {
                // SequenceEqual compares contents. A null value throws here, and FromTELREVEXByteArray
                // catches that as a failure.
                if (!_MotorsWord.SequenceEqual(value))
                {
                    // The incoming array is stored as it is, not copied, and each child is
                    // given its own 2-byte slice of it.
                    _MotorsWord = value;

                    if (HasChilds)
                    {
                        Int32 vIndex = 0;
                        foreach (var vItem in Childs)
                        {
                            ((TELREVEXGetInOverCurrentMotorsResult)vItem).MotorsWord = value.Skip(vIndex++ * SAETNOfBytes).Take(SAETNOfBytes).ToArray();
                        }
                    }

                    OnPropertyChanged("MotorsWord");
                }
            }
        }

        #endregion

        #region Metodi di Interfaccia

        /// <summary>
        /// Imposta valori da risposta comando TELREVEX
        /// </summary>
        /// <param name="pByteArray">Risposta comando TELREVEX</param>
        /// <returns>Indica se il comando è andato a buon fine</returns>
        public override Boolean FromTELREVEXByteArray(Byte[] pByteArray)
        {
            Boolean vRes = false;

            try
            {
                // The raw response is used as the flag bytes as it is, with no length check
                // against SAETNOfBytes.
                MotorsWord = pByteArray;

                vRes = true;
            }
            catch (Exception vEx)
            {
                vRes = false;

                _Log.Error("Runtime error", vEx);
            }

            return vRes;
        }

        /// <summary>
        /// Restituisce lo stato del flag del motore in overcurrent
        /// </summary>
        /// <param name="pFlag">Numero del motore [0 - ...]</param>
        /// <returns>Stato del motore</returns>
        public bool GetFlag(int pFlag)
        {
            try
            {
                // pFlag is a 0-based bit index across MotorsWord; errors are logged and then
                // thrown again to the caller.
                return ByteBitFlagConversion.GetFlag(MotorsWord, pFlag);
            }
            catch (Exception vEx)
            {
                _Log.Error("Runtime error", vEx);

                throw;
            }
        }

        #endregion

        #region Overrides

        public override bool IsAvailableOnThisBoard
        {
            get
            {
                Boolean vRes = false;

                try
                {
                    // Only a leaf with a valid board index can say whether it is available; a
                    // parent or a negative index gives false.
                    if (!HasChilds && BoardIndex >= 0)
                    {
                        // The index is checked against the driver's board list before it is used;
                        // a missing driver or list gives false.
                        if (RefreshDrv?.SPDrv != null && BoardIndex < RefreshDrv.SPDrv.Count)
                        {
                            TelrevexSTMGetVersionResult vVersion = RefreshDrv.SPDrv[BoardIndex].Version;

                            if (vVersion != null)
                            {
                                // Availability depends on the version the board reported; with no
                                // version known, the result stays false.
                                vRes = vVersion.HasInOverCurrentMotorsData;
                            }
                        }
                    }
                }
                catch (Exception vEx)
                {
                    _Log.Error("Runtime error", vEx);

                    vRes = false;
                }

                return vRes;
            }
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
                // Address 724 is separate from the 744–753 analog and counter block.
                return 724;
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
