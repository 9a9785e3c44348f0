using hDispenserInterfaces;
using syriRo.Dispenser;
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace syriRo.Protocol
{
    /// <summary>
    /// Classe che rappresenta lo stato logico della scheda<br />
    /// (0 = OK, altro = Errore)
    /// </summary>
    public class TELREVEXGetLogicalStatusResult : TELREVEXBaseRefreshableArea<TELREVEXGetLogicalStatusResult>, IHasGetFlag
    {
        #region Variabili
        /// <summary>
        /// Operazione corrente
        /// </summary>
        private E_TELREVEXStatusFlags _CurrentOperationStatus;
        /// <summary>
        /// Stato della scheda
        /// </summary>
        private Byte[] _StatusWord;
        /// <summary>
        /// Stato del tappo
        /// </summary>
        private E_CapStatus _CapStatus;
        /// <summary>
        /// Se sto verificando sincronismo sensore di presenza
        /// </summary>
        private Boolean _IsCheckingCanSensorSynch;
        /// <summary>
        /// Se ho verificato sincronismo
        /// </summary>
        private Boolean _IsCanSensorSynchChecked;
        /// <summary>
        /// Lista stato corrente
        /// </summary>
        private List<E_TELREVEXStatusFlags> _CurrentStatusList = new List<E_TELREVEXStatusFlags>();
        /// <summary>
        /// Oggetto di lock per la lista di stato corrente
        /// </summary>
        private object _CurrentStatusListLockObj = new object();
        /// <summary>
        /// Data/Ora nella quale ho rilevato la presenza in continuo del sensore
        /// </summary>
        private DateTime _CanSensorOnStartingDateTime = DateTime.MaxValue;
        #endregion
        #region Costruttori
        /// <summary>
        /// Costruttore senza parametri
        /// </summary>
        public TELREVEXGetLogicalStatusResult()
            : base()
        {
            this._StatusWord = new Byte[SAETNOfBytes];
        }
        /// <summary>
        /// Costruttore con parametri
        /// </summary>
        /// <param name="pRefreshDrv">Driver refresh</param>
        public TELREVEXGetLogicalStatusResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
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
                Byte[] rRetValue = null;

                if (this.HasChilds)
                {
                    if (this.Childs.Count == 1)
                    {
                        rRetValue = ((TELREVEXGetLogicalStatusResult)this.Childs[0]).StatusWord;
                    }
                    else
                    {
                        // With several boards the word is merged byte by byte. Bits cleared in the
                        // mask take the AND of all children, so they read 1 only when every board
                        // has them set. Bits set in the mask end up as the AND of those bits
                        // across boards, ORed with the same bits of each later child. Each later
                        // child contributes (acc & (child | mask)) | (child & mask). Example, byte
                        // 0 with mask 252: with acc 0x01 and child 0x04, the result is (0x01 &
                        // 0xFD) | 0x04 = 0x05.
                        Int32[] AndMask = new Int32[] { 252, 255, 255, 15 };
                        // The OR mask holds the same values as the AND mask. Changing one without
                        // the other changes which bits are combined and how.
                        Int32[] OrMask = new Int32[] { 252, 255, 255, 15 };

                        foreach (ISAETCmdResult tmpChild in this.Childs)
                        {
                            if (tmpChild != null)
                            {
                                TELREVEXGetLogicalStatusResult tmpChildLogRes = (TELREVEXGetLogicalStatusResult)tmpChild;

                                if (rRetValue == null)
                                {
                                    // The first non-null child is cloned so the merge below never
                                    // writes into that child's own status array.
                                    rRetValue = (Byte[])tmpChildLogRes.StatusWord.Clone();
                                }
                                else
                                {
                                    // This assumes every child's StatusWord has at least
                                    // SAETNOfBytes bytes and that both masks have exactly that
                                    // many entries (4).
                                    for (Int32 i = 0; i < SAETNOfBytes; i++)
                                    {
                                        Int32 OrBits = tmpChildLogRes.StatusWord[i] | OrMask[i];
                                        Int32 AndBits = tmpChildLogRes.StatusWord[i] & AndMask[i];

                                        rRetValue[i] = (Byte)((rRetValue[i] & OrBits) | AndBits);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no children the internal array is returned directly, not a copy, so a
                    // caller that mutates it bypasses change detection.
                    rRetValue = this._StatusWord;
                }

                return rRetValue;
            }
            set
            {
                // Only a real change does any work. An equal array raises no events and does not
                // touch the children. A null value would make SequenceEqual throw.
                if (!this._StatusWord.SequenceEqual(value))
                {
                    List<String> ChangedFlags = new List<String>();
                    String[] TELREVEXStatusNames = Enum.GetNames(typeof(E_TELREVEXStatusFlags));
                    E_TELREVEXStatusFlags TELREVEXStatus = E_TELREVEXStatusFlags.InitializationRequired;
                    Boolean IsFlagSet = false;

                    // The current-status list is rebuilt from scratch. It holds only flags that
                    // just went from 0 to 1 in this update, not every flag that is currently set.
                    lock (this._CurrentStatusListLockObj)
                    {
                        this._CurrentStatusList.Clear();
                    }

                    foreach (String TELREVEXFlagName in TELREVEXStatusNames)
                    {
                        // Every enum name is parsed back to its value, and that value is used as
                        // the bit index. If two names share a value, that bit is compared twice
                        // and listed twice in ChangedFlags.
                        TELREVEXStatus = (E_TELREVEXStatusFlags)Enum.Parse(typeof(E_TELREVEXStatusFlags), TELREVEXFlagName);

                        IsFlagSet = ByteBitFlagConversion.GetFlag(value, (Int32)TELREVEXStatus);

                        // The comparison is against the old _StatusWord, so it has to run before
                        // the assignment below.
                        if (IsFlagSet != ByteBitFlagConversion.GetFlag(this._StatusWord, (Int32)TELREVEXStatus))
                        {
                            ChangedFlags.Add(TELREVEXFlagName);

                            if (IsFlagSet)
                            {
                                lock (this._CurrentStatusListLockObj)
                                {
                                    this._CurrentStatusList.Add(TELREVEXStatus);
                                }
                            }
                        }
                    }


                    // This runs before _StatusWord is replaced. With children it reads their
                    // lists, which still hold values from their previous update, because the
                    // children are only updated further down.
                    this.RefreshCurrentStatusString();
                    this._StatusWord = value;

                    //
                    //(Al posto di un WatcherCaptposition di una volta..)
                    //
                    if (this.BoardIndex == 0)
                    {
                        this.SetCurrentCapStatus();
                    }

                    // The same whole value is pushed to every child. Each child then does its own
                    // diff and raises its own events.
                    if (this.HasChilds)
                    {
                        foreach (ISAETCmdResult tmpChild in this.Childs)
                        {
                            Int32 i = this.Childs.IndexOf(tmpChild);

                            ((TELREVEXGetLogicalStatusResult)tmpChild).StatusWord = value;
                        }
                    }

                    this.OnPropertyChanged("StatusWord");

                    // The flag names match property names, so a changed bit raises PropertyChanged
                    // for the property of the same name.
                    foreach (String PropertyName in ChangedFlags)
                    {
                        this.OnPropertyChanged(PropertyName);
                    }

                    // AllDispenseEnable has no flag of its own, so its notification is raised
                    // whenever either of its two inputs changes.
                    if (ChangedFlags.Contains("CanSensorDispenseEnable") || ChangedFlags.Contains("CapOpenedDispenseEnable"))
                    {
                        this.OnPropertyChanged("AllDispenseEnable");
                    }
                }
            }
        }

        /// <summary>
        /// Stato del tappo
        /// </summary>
        public E_CapStatus CapStatus
        {
            get
            {
                if (this.HasChilds)
                {
                    // With children, the cap state always comes from child 0. This matches the
                    // board-0-only update in the StatusWord setter.
                    return this.GetCastedChild(0).CapStatus;
                }
                
                return this._CapStatus;
            }
            set
            {
                if (this._CapStatus != value)
                {
                    this._CapStatus = value;
                    this.OnPropertyChanged("CapStatus");
                }
            }
        }


        /// <summary>
        /// Se pompe abilitate per i dispenser con tappo (per quelli senza tappo restituisce CanSensorDispenseEnable)
        /// </summary>
        public Boolean AllDispenseEnable
        {
            get
            {
                return (this.CanSensorDispenseEnable && this.CapOpenedDispenseEnable);
            }
        }

        /// <summary>
        /// DispenseEnable dal CAN sensor
        /// </summary>
        public Boolean CanSensorDispenseEnable
        {
            get
            {
                // In demo mode dispensing is always enabled, whatever the status word says.
                if (this.RefreshDrv != null && this.RefreshDrv.DemoMode)
                { return true; }

                return this.GetFlag(E_TELREVEXStatusFlags.CanSensorDispenseEnable);
            }
        }

        /// <summary>
        /// DispenseEnable tappo aperto
        /// </summary>
        public Boolean CapOpenedDispenseEnable
        {
            get
            {
                if (this.RefreshDrv != null && this.RefreshDrv.DemoMode)
                { return true; }

                return this.GetFlag(E_TELREVEXStatusFlags.CapOpenedDispenseEnable);
            }
        }

        /// <summary>
        /// Agitatore primario abilitato
        /// </summary>
        public Boolean PrimaryAgitationInProgress
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.AgitationGr1InProgress); }
        }

        /// <summary>
        /// Output esterno gruppo di agitazione 3 abilitato
        /// </summary>
        public Boolean AgitationGr3InProgress
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.AgitationGr3InProgress); }
        }

        /// <summary>
        /// Output esterno 1 abilitato
        /// </summary>
        public Boolean ExtOut1InProgress
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.ExtOut1InProgress); }
        }

        /// <summary>
        /// Output esterno 2 abilitato
        /// </summary>
        public Boolean ExtOut2InProgress
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.ExtOut2InProgress); }
        }

        /// <summary>
        /// Output esterno 3 abilitato
        /// </summary>
        public Boolean ExtOut3InProgress
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.ExtOut3InProgress); }
        }

        /// <summary>
        /// Output esterno 4 abilitato
        /// </summary>
        public Boolean ExtOut4InProgress
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.ExtOut4InProgress); }
        }

        /// <summary>
        /// Output esterno 5 abilitato
        /// </summary>
        public Boolean ExtOut5InProgress
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.ExtOut5InProgress); }
        }

        /// <summary>
        /// Output esterno 6 abilitato
        /// </summary>
        public Boolean ExtOut6InProgress
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.ExtOut6InProgress); }
        }

        /// <summary>
        /// Output esterno 7 abilitato
        /// </summary>
        public Boolean ExtOut7InProgress
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.ExtOut7InProgress); }
        }

        /// <summary>
        /// Output esterno 8 abilitato
        /// </summary>
        public Boolean ExtOut8InProgress
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.ExtOut8InProgress); }
        }

        /// <summary>
        /// Output esterno 9 abilitato
        /// </summary>
        public Boolean ExtOut9InProgress
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.ExtOut9InProgress); }
        }

        /// <summary>
        /// Output esterno 10 abilitato
        /// </summary>
        public Boolean ExtOut10InProgress
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.ExtOut10InProgress); }
        }


        /// <summary>
        /// Apertura in corso
        /// </summary>
        public Boolean CapOpening
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.CapOpening); }
        }

        /// <summary>
        /// Chiusura in corso
        /// </summary>
        public Boolean CapClosing
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.CapClosing); }
        }

        /// <summary>
        /// Montacarichi in salita in corso
        /// </summary>
        public Boolean ElevatorMovingUp
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.ElevatorMovingUp); }
        }

        /// <summary>
        /// Montacarichi in discesa in corso
        /// </summary>
        public Boolean ElevatorMovingDown
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.ElevatorMovingDown); }
        }


        /// <summary>
        /// Procedura del punzone in corso
        /// </summary>
        public Boolean PuncherProcedureInProgress
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.PuncherProcedureInProgress); }
        }

        /// <summary>
        /// Procedura del punzone completata
        /// </summary>
        public Boolean PuncherProcedureCompleted
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.PuncherProcedureCompleted); }
        }

        /// <summary>
        /// Procedura di posizionamento richiesta
        /// </summary>
        public Boolean ElevatorGoToProcedureInProgress
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.ElevatorGoToProcedureInProgress); }
        }


        /// <summary>
        /// A cup position partial or complete delivering in progress..
        /// </summary>
        public Boolean AtLeastOnePumpWorking
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.AtLeastOnePumpWorking); }
        }

        /// <summary>
        /// The Delivery has been performed in volumetric mode
        /// </summary>
        public Boolean VolumetricDispensing
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.VolumetricDispensing); }
        }

        /// <summary>
        /// The Delivery has been performed in gravimetric mode
        /// </summary>
        public Boolean GravimetricDispensing
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.GravimetricDispensing); }
        }

        /// <summary>
        /// Inizializzazione richiesta
        /// </summary>
        public Boolean InitializationRequired
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.InitializationRequired); }
        }

        /// <summary>
        /// Cumulative Blocking Alarms
        /// </summary>
        public Boolean CumulativeBlockingAlarms
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.CumulativeBlockingAlarms); }
        }

        /// <summary>
        /// The dispensing has been terminated won't go to gravi ones.
        /// </summary>
        public Boolean DispenseTerminated
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.DispenseTerminated); }
        }

        /// <summary>
        /// The combined delivery could not be accepted. The types of tubes requested are not configured correctly.
        /// </summary>
        public Boolean GravimetricReportNotOkForCombined
        {
            get { return this.GetFlag(E_TELREVEXStatusFlags.GravimetricReportNotOkForCombined); }
        }


        /// <summary>
        /// Operazione corrente
        /// </summary>
        public E_TELREVEXStatusFlags CurrentOperationStatus
        {
            get { return this._CurrentOperationStatus; }
            internal set
            {
                if (this._CurrentOperationStatus != value)
                {
                    this._CurrentOperationStatus = value;
                    this.OnPropertyChanged("CurrentOperationStatus");
                }
            }
        }

        /// <summary>
        /// Impostazioni sensore di presenza con sincronismo
        /// </summary>
        public TELREVEXCanSensorSynchSettings CanSensorSynchSettings
        {
            get
            {
                try
                {
                    // If any link in the chain is missing or the cast fails, the exception is
                    // swallowed and null is returned. Callers must treat null as "synch check not
                    // configured".
                    return (TELREVEXCanSensorSynchSettings)(this._ParentDispenser.CastedDispenserFeatures.PlaceCanSettings.CanSensorSynchSettings);
                }
                catch { }

                return null;
            }
        }
        #endregion
        #region Metodi pubblici
        /// <summary>
        /// Effettua il check del sincronismo sensore di presenza
        /// </summary>
        public void StartCheckCanSensorSynch()
        {
            try
            {
                // The check starts only if it is not already running, is enabled with a positive
                // FilterSec, and the dispenser has a can sensor. A second call while running is
                // ignored.
                if (!this._IsCheckingCanSensorSynch && this.CanSensorSynchSettings != null && this.CanSensorSynchSettings.Enabled && this.CanSensorSynchSettings.FilterSec > 0 && this.ParentDispenser.CastedDispenserFeatures.HasCanSensor)
                {
                    //Indico che sto iniziando a verificare sincronismo
                    this._IsCheckingCanSensorSynch = true;

                    // If the sensor is already on, timing starts now. If it is off, the start time
                    // stays at MaxValue until OnPropertyChanged sees the flag turn on.
                    if (this.CanSensorDispenseEnable)
                    {
                        this._CanSensorOnStartingDateTime = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        /// <summary>
        /// Fa terminare la verifica del sincronismo del sensore di prenza
        /// </summary>
        public void StopCheckCanSensorSynch()
        {
            try
            {
                //Stoppo checking
                this._IsCheckingCanSensorSynch = false;

                //Resetto data di partenza
                this._CanSensorOnStartingDateTime = DateTime.MaxValue;

                //Indico che non ho checkato il sincronismo
                this.IsCanSensorSynchChecked = false;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        /// <summary>
        /// Se il sincronismo del sensore di presenza è stato verificato
        /// </summary>
        public Boolean IsCanSensorSynchChecked
        {
            get { return this._IsCanSensorSynchChecked; }
            private set
            {
                if (this._IsCanSensorSynchChecked != value)
                {
                    this._IsCanSensorSynchChecked = value;
                    this.OnPropertyChanged("IsCanSensorSynchChecked");
                }
            }
        }

        /// <summary>
        /// Evento raised quando una proprietà interna è stata modificata
        /// </summary>
        /// <param name="pPropertyName">Nome proprietà</param>
        /// <returns>True = Evento riuscito con successo, False = Altrimenti</returns>
        public override Boolean OnPropertyChanged(String pPropertyName)
        {
            Boolean RetValue = base.OnPropertyChanged(pPropertyName);

            // The synch timing piggybacks on property notifications. It is only checked when a
            // CanSensorDispenseEnable change or a "LastSync" notification arrives, so it cannot
            // complete without those events.
            if (this.CanSensorSynchSettings != null && this._IsCheckingCanSensorSynch)
            {
                if (pPropertyName.Equals("CanSensorDispenseEnable"))
                {
                    if (this.CanSensorDispenseEnable)
                    {
                        this._CanSensorOnStartingDateTime = DateTime.Now;
                    }
                    else
                    {
                        // When the sensor drops, the timer resets and the checked state is
                        // cleared, so the full FilterSec must elapse again after the next
                        // activation.
                        this._CanSensorOnStartingDateTime = DateTime.MaxValue;
                        this.IsCanSensorSynchChecked = false;
                    }
                }

                if (pPropertyName.Equals("LastSync") || pPropertyName.Equals("CanSensorDispenseEnable"))
                {
                    if (this._CanSensorOnStartingDateTime < DateTime.MaxValue)
                    {
                        if (this.CanSensorDispenseEnable)
                        {
                            if (!this.IsCanSensorSynchChecked)
                            {
                                // Example: with FilterSec = 3, if the sensor turned on at
                                // 10:00:00, the first LastSync at or after 10:00:03 marks the
                                // synch as checked.
                                if ((DateTime.Now - this._CanSensorOnStartingDateTime).TotalSeconds >= this.CanSensorSynchSettings.FilterSec)
                                {
                                    this.IsCanSensorSynchChecked = true;
                                }
                            }
                        }
                    }
                }
            }

            return RetValue;
        }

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
                // This goes through the setter, so diffing, event raising and propagation to
                // children all happen here. An exception is logged and reported as false rather
                // than rethrown.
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
                // This reads the merged word when there are children, so the flag reflects all
                // boards combined.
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
        public Boolean GetFlag(E_TELREVEXStatusFlags pFlag)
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
        public Boolean GetFlag(Int32 pBoardIndex, E_TELREVEXStatusFlags pFlag)
        {
            try
            {
                // A board index equal to this instance's own index is read locally. Any other
                // index is treated as a child position, so pBoardIndex must be a valid child
                // index.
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
        #region Metodi privati
        /// <summary>
        /// Rinfresca la stringa dello stato corrente
        /// </summary>
        private void RefreshCurrentStatusString()
        {
            try
            {
                List<E_TELREVEXStatusFlags> CurrentStatusList = null;

                if (this.HasChilds)
                {
                    // Child lists are concatenated in child order. If the same flag appears on two
                    // boards it appears twice, which does not affect the priority lookup.
                    CurrentStatusList = new List<E_TELREVEXStatusFlags>();

                    foreach (ISAETCmdResult tmpChild in this.Childs)
                    {
                        Int32 BoardIndex = this.Childs.IndexOf(tmpChild);

                        CurrentStatusList.AddRange(((TELREVEXGetLogicalStatusResult)tmpChild)._CurrentStatusList);
                    }
                }
                else CurrentStatusList = this._CurrentStatusList;


                if (CurrentStatusList.Count > 0)
                {
                    Int32 Index = -1;

                    // This is a fixed priority order: blocking alarms first, then dispensing, cap,
                    // puncher, elevator, agitation, and finally pumps. The first match wins.
                    Index = CurrentStatusList.IndexOf(E_TELREVEXStatusFlags.CumulativeBlockingAlarms);
                    if (Index < 0) { Index = CurrentStatusList.IndexOf(E_TELREVEXStatusFlags.VolumetricDispensing); }
                    if (Index < 0) { Index = CurrentStatusList.IndexOf(E_TELREVEXStatusFlags.GravimetricDispensing); }
                    if (Index < 0) { Index = CurrentStatusList.IndexOf(E_TELREVEXStatusFlags.CapOpening); }
                    if (Index < 0) { Index = CurrentStatusList.IndexOf(E_TELREVEXStatusFlags.CapClosing); }
                    if (Index < 0) { Index = CurrentStatusList.IndexOf(E_TELREVEXStatusFlags.PuncherProcedureInProgress); }
                    if (Index < 0) { Index = CurrentStatusList.IndexOf(E_TELREVEXStatusFlags.ElevatorMovingUp); }
                    if (Index < 0) { Index = CurrentStatusList.IndexOf(E_TELREVEXStatusFlags.ElevatorMovingDown); }
                    if (Index < 0) { Index = CurrentStatusList.IndexOf(E_TELREVEXStatusFlags.ElevatorGoToProcedureInProgress); }
                    if (Index < 0) { Index = CurrentStatusList.IndexOf(E_TELREVEXStatusFlags.AgitationGr1InProgress); }
                    if (Index < 0) { Index = CurrentStatusList.IndexOf(E_TELREVEXStatusFlags.AgitationGr2InProgress); }
                    if (Index < 0) { Index = CurrentStatusList.IndexOf(E_TELREVEXStatusFlags.AgitationGr3InProgress); }
                    if (Index < 0) { Index = CurrentStatusList.IndexOf(E_TELREVEXStatusFlags.AtLeastOnePumpWorking); }

                    // If none of the listed flags just turned on, CurrentOperationStatus keeps its
                    // previous value instead of being cleared.
                    if (Index >= 0)
                    {
                        this.CurrentOperationStatus = CurrentStatusList[Index];
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Verifica lo stato del tappo
        /// </summary>
        public void SetCurrentCapStatus()
        {
            try
            {
                E_CapStatus CurrentCapStatus = E_CapStatus.Undefined;

                // The precedence is: the dispense-enable bit first, then the opening and closing
                // bits. Only when none of those is set is the physical closed input consulted,
                // with an intermediate position assumed otherwise.
                if (this.CapOpenedDispenseEnable)
                {
                    CurrentCapStatus = E_CapStatus.Opened;
                }
                else if (this.CapOpening)
                {
                    CurrentCapStatus = E_CapStatus.Opening;
                }
                else if (this.CapClosing)
                {
                    CurrentCapStatus = E_CapStatus.Closing;
                }
                else if (this.ParentDispenser != null)
                {
                    // This reads board 0's physical input, so it depends on that input having been
                    // updated already. The physical-input setter calls this method after it writes
                    // its own word.
                    if (this.ParentDispenser.Status.GeneralStatus.PhysicalInput.GetCastedChild(0).GetFlag(E_TELREVEXPhysicalInputStatusFlags.ICapClosed))
                    {
                        CurrentCapStatus = E_CapStatus.Closed;
                    }
                    else
                    {
                        CurrentCapStatus = E_CapStatus.StoppedAtMiddlePosition;
                    }
                }
                else
                {
                    // Without a parent dispenser there is no input to check, and the cap is
                    // assumed closed.
                    CurrentCapStatus = E_CapStatus.Closed;
                }

                this.CapStatus = CurrentCapStatus;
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
            // Byte[].ToString returns the type name, not the contents.
            return this._StatusWord.ToString();
        }
        #endregion
        #region Riferimenti a valori TELREVEX
        /// <summary>
        /// Indirizzo TELREVEX della classe
        /// </summary>
        public override Int32 TELREVEXAddress
        {
            get { return 453; }
        }

        /// <summary>
        /// Numero totale di bytes TELREVEX
        /// </summary>
        public override Int32 SAETNOfBytes
        {
            get { return 4; }
        }
        #endregion
    }
}
