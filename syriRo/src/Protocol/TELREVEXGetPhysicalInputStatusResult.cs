using hDispenserInterfaces;
using syriRo.Dispenser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace syriRo.Protocol
{
    /// <summary>
    /// Classe che rappresenta lo stato degli input della scheda<br />
    /// (0 = OK, 1 = Input attivo)
    /// </summary>
    public class TELREVEXGetPhysicalInputStatusResult : TELREVEXBaseRefreshableArea<TELREVEXGetPhysicalInputStatusResult>, IHasGetFlagAndEvent
    {
        #region Variabili
        /// <summary>
        /// Stato della scheda
        /// </summary>
        private Byte[] _StatusWord;
        /// <summary>
        /// Se ancora non è il primo ciclo o meno
        /// </summary>
        private Boolean _IsFirstCycle = true;
        /// <summary>
        /// Ultima data/ora nella quale ho aperto il tappo
        /// </summary>
        private DateTime _LastCapOpened = DateTime.MaxValue;
        /// <summary>
        /// Ultima data/ora nella quale ho chiuso il tappo
        /// </summary>
        private DateTime _LastCapClosed = DateTime.MaxValue;
        #endregion
        #region Costruttori
        /// <summary>
        /// Costruttore senza parametri
        /// </summary>
        public TELREVEXGetPhysicalInputStatusResult()
            : base()
        {
            this._StatusWord = new Byte[SAETNOfBytes];
        }
        /// <summary>
        /// Costruttore con parametri
        /// </summary>
        /// <param name="pRefreshDrv">Driver Refresh</param>
        public TELREVEXGetPhysicalInputStatusResult(hTELREVEXBoardCmdDrv pRefreshDrv) : this()
        {
            this.RefreshDrv = pRefreshDrv;
        }
        #endregion
        #region Proprietà pubbliche
        /// <summary>
        /// Stato della scheda
        /// </summary>
        public Byte[] StatusWord
        {
            get
            {
                Byte[] ReturnValue = null;

                // With children, the words are concatenated rather than merged. Board n's bits
                // start at n × SAETNOfBytes bytes, and a null child is padded with zeros to keep
                // that offset.
                if (this.HasChilds && this.Childs.Count > 0)
                {
                    List<Byte> lRetValue = new List<Byte>();

                    foreach (var ChildCmd in this.Childs)
                    {
                        if (ChildCmd != null)
                            lRetValue.AddRange(((TELREVEXGetPhysicalInputStatusResult)ChildCmd).StatusWord);
                        else
                            lRetValue.AddRange(new Byte[this.SAETNOfBytes]);
                    }

                    ReturnValue = lRetValue.ToArray();
                }
                else
                {
                    ReturnValue = this._StatusWord;
                }

                return ReturnValue;
            }
            set
            {
                if (!this._StatusWord.SequenceEqual(value))
                {
                    Boolean TmpCapClosed = true;
                    // Only the first 3 of the 5 bytes are snapshotted and compared later. Changes
                    // confined to bytes 3–4 do not trigger the level-sensor refresh.
                    Byte[] TmpStatusWord = new Byte[3];

                    #region Check If Cap Open For Updating Last CapOpened/Closed
                    // The old cap-closed bit is read before _StatusWord is overwritten, so an open
                    // or close edge can be detected. With no parent it defaults to closed, and
                    // then no edge handling runs.
                    if (!this.HasChilds && this.BoardIndex == 0 && this.ParentDispenser != null)
                    {
                        TmpCapClosed = this.GetFlag(E_TELREVEXPhysicalInputStatusFlags.ICapClosed);
                    }
                    #endregion

                    Boolean HasChilds = this.HasChilds;

                    //Se non ho figli e ho il dispenser collegato, copio lo stato precedente per controllare se cambia qualcosa..
                    if (!HasChilds && this.ParentDispenser != null)
                    {
                        for (Int32 i = 0; i < 3; i++)
                        {
                            TmpStatusWord[i] = this._StatusWord[i];
                        }
                    }

                    List<E_TELREVEXPhysicalInputStatusFlags> ChangedFlags = new List<E_TELREVEXPhysicalInputStatusFlags>();
                    String[] TELREVEXStatusNames = Enum.GetNames(typeof(E_TELREVEXPhysicalInputStatusFlags));
                    E_TELREVEXPhysicalInputStatusFlags TELREVEXStatus = E_TELREVEXPhysicalInputStatusFlags.IAvailable1;
                    foreach (String TELREVEXFlagName in TELREVEXStatusNames)
                    {
                        TELREVEXStatus = (E_TELREVEXPhysicalInputStatusFlags)Enum.Parse(typeof(E_TELREVEXPhysicalInputStatusFlags), TELREVEXFlagName);

                        // The per-flag diff also has to run before the assignment, while
                        // _StatusWord still holds the previous word.
                        if (ByteBitFlagConversion.GetFlag(value, (Int32)TELREVEXStatus) != ByteBitFlagConversion.GetFlag(this._StatusWord, (Int32)TELREVEXStatus))
                        {
                            ChangedFlags.Add(TELREVEXStatus);
                        }
                    }

                    this._StatusWord = value;

                    //
                    //(Al posto di un WatcherCaptosition di una volta..)
                    //
                    if (!HasChilds && this.BoardIndex == 0 && this.ParentDispenser != null)
                    {
                        #region Gestione cambiamento StatusWord
                        // A closed-to-open edge stamps the open time. An open-to-closed edge
                        // stamps the close time and lets purge alarms count the cycle.
                        if (TmpCapClosed && !this.GetFlag(E_TELREVEXPhysicalInputStatusFlags.ICapClosed))
                        {
                            this.LastCapOpened = DateTime.Now;
                        }
                        if (!TmpCapClosed && this.GetFlag(E_TELREVEXPhysicalInputStatusFlags.ICapClosed))
                        {
                            this.LastCapClosed = DateTime.Now;

                            //Aggiungo la data ed ora dell'operazione svolta per il relativo controllo/allarme del numero di cicli di apertura/chiusura del tappo
                            if (this.ParentDispenser.Features.HasCap)
                            {
                                foreach (ICircuit tmpCircuit in this.ParentDispenser.Circuits.Where((ICircuit myItem) => myItem is TELREVEXCircuit && ((TELREVEXDispenserSpecificCircuitSettings)((TELREVEXCircuit)myItem).Settings.DispenserSpecificSettings).PurgeSettings.CapOpenedPurgeAlarm.IsEnabled == true))
                                {
                                    ((TELREVEXDispenserSpecificCircuitSettings)((TELREVEXCircuit)tmpCircuit).Settings.DispenserSpecificSettings).PurgeSettings.CapOpenedPurgeAlarm.CheckIfNeeded();
                                }
                            }
                        }
                        #endregion
                    }

                    if (!HasChilds && this.ParentDispenser != null)
                    {
                        Boolean SomethingChanged = false;
                        // The first accepted change always counts as a change, so the circuit
                        // level sensors get their initial state even if the first 3 bytes match
                        // the zeroed array.
                        if (this._IsFirstCycle)
                        {
                            //se è il primo ciclo da quando è montato il dispenser -> lo stato dovrà essere forzatamente rinfrescato!
                            this._IsFirstCycle = false;
                            SomethingChanged = true;
                        }
                        if (!SomethingChanged)
                        {
                            for (Int32 i = 0; i < 3; i++)
                            {
                                if (this._StatusWord[i] != TmpStatusWord[i])
                                {
                                    SomethingChanged = true;
                                }
                            }
                        }

                        #region Mark circuits as Washing in Progress
                        //Aggiorno il sensore di livello dei circuiti di questa board che ne sono dotati
                        if (SomethingChanged)
                        {
                            foreach (ICircuit tmpCircuit in this.ParentDispenser.Circuits.Where((myItem) => (myItem is TELREVEXCircuit && (((TELREVEXCircuit)myItem).Settings.BoardIndex.Equals(this.BoardIndex) && ((TELREVEXDispenserSpecificCircuitSettings)myItem.Settings.DispenserSpecificSettings).HasLevelSensor))))
                            {
                                // The circuit's BoardOutputIndex is used directly as an input-flag
                                // bit index on this board.
                                Boolean ActualIsWashing = this.GetFlag((E_TELREVEXPhysicalInputStatusFlags)tmpCircuit.Settings.BoardOutputIndex);

                                ((TELREVEXCircuit)tmpCircuit).LevelSensorChanged(ActualIsWashing);
                            }
                        }
                        #endregion

                        // Board 0 recomputes the logical cap status here because the logical
                        // result uses this board's ICapClosed input. The input must already be
                        // stored before this call.
                        if (this.BoardIndex == 0)
                        {
                            //Verifichiamo lo stato del tappo e se non l'abbiamo trovato chiuso tutto, allora sicuramente sarà aperto o in fase di chiusura..
                            this.ParentDispenser.Status.GeneralStatus.LogicalStatus.GetCastedChild(this.BoardIndex).SetCurrentCapStatus();
                        }
                    }

                    if (HasChilds)
                    {
                        Int32 ChildIndex = 0;
                        foreach (ISAETCmdResult tmpChild in this.Childs)
                        {
                            ((TELREVEXGetPhysicalInputStatusResult)tmpChild).StatusWord = value.Skip(ChildIndex++ * this.SAETNOfBytes).Take(this.SAETNOfBytes).ToArray();
                        }
                    }

                    // FlagChanged events fire only after the word is stored and the children are
                    // updated, so handlers read the new values.
                    foreach (E_TELREVEXPhysicalInputStatusFlags ChangedFlag in ChangedFlags)
                    {
                        this.OnFlagChanged(ChangedFlag);
                    }

                    this.OnPropertyChanged("StatusWord");
                }
            }
        }

        /// <summary>
        /// Ultima data/ora nella quale ho aperto il tappo
        /// </summary>
        public DateTime LastCapOpened
        {
            get { return this._LastCapOpened; }
            set
            {
                if (this._LastCapOpened != value)
                {
                    this._LastCapOpened = value;
                    this.OnPropertyChanged("LastCapOpened");
                    this.OnPropertyChanged("LastCapOpenedTime");
                }
            }
        }

        /// <summary>
        /// Ultima data/ora nella quale ho chiuso il tappo
        /// </summary>
        public DateTime LastCapClosed
        {
            get { return this._LastCapClosed; }
            set
            {
                if (this._LastCapClosed != value)
                {
                    this._LastCapClosed = value;
                    this.OnPropertyChanged("LastCapClosed");
                    this.OnPropertyChanged("LastCapOpenedTime");
                }
            }
        }

        /// <summary>
        /// Ritorna il tempo d'apertura del tappo
        /// </summary>
        public TimeSpan LastCapOpenedTime
        {
            get
            {
                try
                {
                    if (this.HasChilds)
                    {
                        return this.GetCastedChild(0).LastCapOpenedTime;
                    }
                    else
                    {
                        TimeSpan RetValue = new TimeSpan(0, 0, 0);

                        // If the last close is later than the last open, the result is the closed
                        // duration. If the cap is still open, the result is the time elapsed since
                        // it opened. With no open recorded (MaxValue), the result is zero.
                        // Example: opened at 10:00:00 and closed at 10:00:12 gives 12 s.
                        if (this.LastCapClosed > this.LastCapOpened)
                        {
                            RetValue = this.LastCapClosed - this.LastCapOpened;
                        }
                        else if (DateTime.Now > LastCapOpened)
                        {
                            RetValue = DateTime.Now - this.LastCapOpened;
                        }

                        return RetValue;
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }
        #endregion
        #region Metodi pubblici
        /// <summary>
        /// Aggiorna il valore in funzione dell'array di byte
        /// </summary>
        /// <param name="pByteArray">Array di byte rappresentante un intero TELREVEX</param>
        /// <returns>True = Conversione riuscita con successo, False = Altrimenti</returns>
        public override Boolean FromTELREVEXByteArray(Byte[] pByteArray)
        {
            Boolean RetValue = false;

            try
            {
                this.StatusWord = pByteArray;

                RetValue = true;
            }
            catch (Exception ex)
            {
                RetValue = false;

                _Log.Error("Runtime error", ex);
            }

            return RetValue;
        }

        /// <summary>
        /// Ritorna il valore di un determinato flag
        /// </summary>
        /// <param name="pFlag">Flag richiesto</param>
        /// <returns>Valore del determinato flag</returns>
        public Boolean GetFlag(Int32 pFlag)
        {
            try
            {
                return ByteBitFlagConversion.GetFlag(this.StatusWord, pFlag);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Ritorna il valore di un determinato flag
        /// </summary>
        /// <param name="pFlag">Flag richiesto</param>
        /// <returns>Valore del determinato flag</returns>
        public Boolean GetFlag(E_TELREVEXPhysicalInputStatusFlags pFlag)
        {
            try
            {
                return ByteBitFlagConversion.GetFlag(this.StatusWord, (Int32)pFlag);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Ritorna il valore di un determinato flag per dispenser multi-board
        /// </summary>
        /// <param name="pBoardIndex">Indice board da testare</param>
        /// <param name="pFlag">Flag richiesto</param>
        /// <returns>Valore del determinato flag</returns>
        public Boolean GetFlag(Int32 pBoardIndex, E_TELREVEXPhysicalInputStatusFlags pFlag)
        {
            try
            {
                if (pBoardIndex == this.BoardIndex)
                {
                    return this.GetFlag(pFlag);
                }
                else
                {
                    return this.GetCastedChild(pBoardIndex).GetFlag(pFlag);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        #endregion
        #region ToString()
        /// <summary>
        /// Ritorna una stringa rappresentante i valori della classe
        /// </summary>
        /// <returns>Stringa rappresentante i valori della classe</returns>
        public override String ToString()
        {
            return this._StatusWord.ToString();
        }
        #endregion
        #region Event FlagChanged
        /// <summary>
        /// Evento raised quando cambia un flag
        /// </summary>
        public event EventHandler FlagChanged;
        /// <summary>
        /// Event raised quando ho un cambiamento di flag
        /// </summary>
        /// <param name="pChangedFlag">Flag changed</param>
        private void OnFlagChanged(E_TELREVEXPhysicalInputStatusFlags pChangedFlag)
        {
            if (this.FlagChanged != null)
            {
                TELREVEXChangedFlagEventSender EvSender = new TELREVEXChangedFlagEventSender();
                EvSender.Flag = pChangedFlag;
                EvSender.BoardIndex = this.BoardIndex;
                // The value is read with this instance's own board index, so it always comes from
                // the local word rather than from a child.
                EvSender.Value = this.GetFlag(this.BoardIndex, pChangedFlag);
                EvSender.ByteArray = this.StatusWord;

                this.FlagChanged(EvSender, EventArgs.Empty);
            }
        }
        #endregion
        #region Riferimenti a valori TELREVEX
        public override Int32 TELREVEXAddress
        {
            get { return 457; }
        }

        public override Int32 SAETNOfBytes
        {
            get { return 5; }
        }
        #endregion
    }
}
