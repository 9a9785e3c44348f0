using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DrareLix = HERO_UnitText;

namespace ZalbeTro
{
    /// <summary>
    /// Interfaccia base per le bilancia elettroniche.
    /// </summary>
    public abstract class VScale : IScale, hDefaultScalePCL.IDefaultScale, INotifyPropertyChanged
    {
        #region Variabili

        /// <summary>
        /// la modalità di funzionamento della bliancia, sia in comunicazione sia in simulazione
        /// </summary>
        protected hDefaultScalePCL.E_ScaleMode _ScaleMode;
        
        /// <summary>
        /// Lo stato della bilancia
        /// </summary>
        protected hDefaultScalePCL.E_ScaleStatus _ScaleStatus = hDefaultScalePCL.E_ScaleStatus.Unknow;

        /// <summary>
        /// Timeout impostato per il TARE
        /// </summary>
        protected int _TareTimeOut = 30000; //millisecondi
        
        /// <summary>
        /// Interval between repeated tare sends while the weight is still outside TareTolerance.
        /// </summary>
        protected int _TareReSendInterval = 2000; //millisecondi
        /// <summary>
        /// Pause after each tare send before the readings are checked again.
        /// </summary>
        protected int _TareWaitingTimeAfterSent = 50; //millisecondi
        protected Weight _TareTolerance;
        protected string _TareCommand = "T";

        /// <summary>
        /// Abilita la gestione del peso da azzerare in virtuale
        /// </summary>
        protected bool _VirtualTareManagementEnabled;

        /// <summary>
        /// Ultimo peso fisso rilevato
        /// </summary>
        protected SteadyWeight _CurrentWeight;

        /// <summary>
        /// Parametri di default per il rilevamento di un peso "stabile"
        /// </summary>
        protected Weight _DefaultSteadyTolerance;

        /// <summary>
        /// Lista dei pesi più recenti rilevati dalla bilancia
        /// </summary>
        protected List<Weight> _ReceivedWeights = new List<Weight>() ;
        
        /// <summary>
        /// Used when GetSteadyWeight is called without explicit values, and copied into the current
        /// settings.
        /// </summary>
        protected int _DefaultSteadyMinTime = 2000; //millisecondi

        protected int _DefaultSteadyMinCount = 6;

        /// <summary>
        /// Un oggetto di tipo Weight contenente la soglia di peso superata la quale
        /// si inizia a considerare che la bilancia sia pronta
        /// </summary>
        protected Weight _SteadyInformationFromScaleNecessaryThreshold;

        /// <summary>
        /// Se la stabilità è confermata dalla bilancia sempre, allora valore a true
        /// </summary>
        protected bool _SteadyInformationFromScaleAlwaysEnough;

        /// <summary>
        /// Quante volte consecutive la bilancia ha comunicato il raggiungimento di peso stabile
        /// </summary>
        protected int _SteadyInformationFromScaleCounter = 0;

        /// <summary>
        /// Minima informazione raggiunta per stimare il peso "maturo"
        /// </summary>
        protected int _SteadyInformationFromScaleMinCount = 6;

        /// <summary>
        /// Tempo massimo di attesa per il GetSteadyWeight
        /// </summary>
        protected int _SteadyTimeOut = 10000; //millisecondi

        /// <summary>
        /// Tempo entro il quale, trascorso dall'ultimo messaggio dalla bilancia,
        /// la bilancia viene considerata non più in collegamento
        /// </summary>
        protected System.Timers.Timer _CommunicationTimeOutTimer = new Timer(1000); //millisecondi

        /// <summary>
        /// Tempo di attesa per la connessione effettiva
        /// </summary>
        protected int _ConnectionTimeOut = 5000; //millisecondi

        /// <summary>
        /// Se negli ultimi MaxAllowedDataErrors dati ricevuti sono tutti errati, 
        /// allora viene resettata al ricezione
        /// </summary>
        protected int _MaxAllowedDataErrors = 3;

        /// <summary>
        /// Minimo numero di dati corretti per considerare la bilancia connessa
        /// </summary>
        protected int _ConnectionMinDataOkCount = 4;
        /// <summary>
        /// Consecutive counters: each good reading zeroes the error counter, and each bad one
        /// zeroes the good counter.
        /// </summary>
        protected int _DataErrorsCounter = 0;
        protected int _DataOkCounter = 0;

        /// <summary>
        /// Used by CheckForSteadyWeight. These follow the defaults, except while GetSteadyWeight
        /// holds its own values.
        /// </summary>
        protected Weight _CurrentSteadyTolerance;
        protected int _CurrentSteadyMinTime = 2000; //millisecondi
        protected int _CurrentSteadyMinCount = 6;

        /// <summary>
        /// Flag di controllo nel caso in cui tramite l'evento di uscita dei dati
        /// scali, si trovi un evento generato da un altro WeightReceived
        /// </summary>
        protected bool _RaisingWeight;

        /// <summary>
        /// Pause before GetSteadyWeight starts polling, so the window fills with fresh readings.
        /// </summary>
        protected int _DefaultGetSteadyWeightInitialWaiting = 1000;

        protected DrareLix.Unit _ScaleUnit;
        protected DrareLix.Unit _PCUnit;
        protected DrareLix.Unit _DeviceUnit;

        protected bool _AutodetectScaleDigits = true;

        /// <summary>
        /// Modalità di gestione del tare
        /// </summary>
        protected E_TareMode _TareMode;

        /// <summary>
        /// Tara applicata, nell'unità di misura della bilancia
        /// </summary>
        protected SteadyWeight _CurrentTareWeight;

        #region Variabili flusso

        /// <summary>
        /// The time readings must span before a flow rate is computed. It also sets how long
        /// history is kept.
        /// </summary>
        protected int _FlowRateSampleTime = 1500; //millisecondi

        /// <summary>
        /// In scale units per minute.
        /// </summary>
        protected double _CurrentScaleUnitPerMinuteFlowRate = 0;

        /// <summary>
        /// Passed to DetectedFlowRates when detection starts without explicit values.
        /// </summary>
        protected double _FlowRateLtPerMinutesToleranceAbs = 0.050;
        protected double _FlowRateLtPerMinutesTolerancePerc = 5;
        protected double _FlowRateSteadyMinTime = 1500;

        protected int _FlowRateSteadyAverageItemCount = 1;

        protected bool _IsDetectingSteadyFlowRate;
        protected DetectedFlowRates _DetectedSteadyFlowRate;

        #endregion
        
        #endregion

        #region Costruttori
        /// <summary>
        /// Crea un nuovo oggetto VScale
        /// </summary>
        public VScale()
        {
            try
            {
                // The fields must exist before OnInizialize, which is virtual and runs before any
                // subclass constructor body.
                CreateVariables();
                OnInizialize();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Inizializza i componenti aggiuntivi del costruttore, utile quando un opzione viene abilitata
        /// in tempi posteriori alla creazione dell'oggetto, in modo da poter comunque utilizzare tale opzione.
        /// </summary>
        protected virtual void OnInizialize()
        {
            try
            {
                // Each run of this base version adds one more Elapsed handler, and the timeout
                // handler then runs once per subscription.
                _CommunicationTimeOutTimer.Elapsed += new ElapsedEventHandler(_CommunicationTimeOutTimer_Elapsed);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region Proprietà
        public virtual string ScaleCode { get { return ""; } }
        public virtual string ScaleInfo { get { return ""; } }
        /// <summary>
        /// La modalità di comportamento di questa istanza in rapporto alla bilancia.
        /// </summary>
        public hDefaultScalePCL.E_ScaleMode ScaleMode
        {
            get
            {
                return _ScaleMode;
            }
            set
            {
                if (_ScaleMode != value)
                {
                    _ScaleMode = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Lo stato della bilancia. Vedi E_ScaleStatus per maggiori informazioni
        /// </summary>
        public hDefaultScalePCL.E_ScaleStatus ScaleStatus
        {
            get { return _ScaleStatus; }
            set
            {
                try
                {
                    if (_ScaleStatus != value)
                    {
                        // PropertyChanged is raised before ScaleStatusChanged.
                        _ScaleStatus = value;
                        OnPropertyChanged();
                        OnScaleStatusChanged();
                    }
                    // This runs on every assignment, even an unchanged one, so setting the same
                    // status still resets the current steady settings to the defaults.
                    SetCurrentSteadyVariables();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// La tolleranza di peso considerata "zero" da quando il tare viene eseguito.
        /// Il tare ha esito positivo non appena il peso è "fisso" e la sua entità
        /// in modulo è minore di TareToleranceWeight.
        /// </summary>
        public Weight TareTolerance
        {
            get { return _TareTolerance; }
            set
            {
                _TareTolerance = value;
            }
        }

        /// <summary>
        /// Valore della tolleranza di peso che definisce che la bilancia si è azzerata. 
        /// Il valore viene espresso nell'um corrente, come valore assoluto.
        /// Coincide con TareTolerance.ScaleWeight.
        /// </summary>
        public double TareToleranceWeight
        {
            get { return _TareTolerance.ScaleWeight; }
            set
            {
                if (_TareTolerance != null)
                    _TareTolerance.ScaleWeight = value;
            }
        }

        /// <summary>
        /// Millisecondi di attesa prima che il TARE abbia esito negativo se non si
        /// riscontra il TARE
        /// </summary>
        public int TareTimeOut
        {
            get
            {
                return _TareTimeOut;
            }
            set
            {
                _TareTimeOut = value;
            }
        }

        public int TareReSendInterval
        {
            get { return _TareReSendInterval; }
            set { _TareReSendInterval = value; }
        }

        public int TareWaitingTimeAfterSent
        {
            get { return _TareWaitingTimeAfterSent; }
            set { _TareWaitingTimeAfterSent = value; }
        }

        public string TareCommand
        {
            get { return _TareCommand; }
            set { _TareCommand = value; }
        }

        /// <summary>
        /// Peso corrente sulla bilancia
        /// </summary>
        public SteadyWeight CurrentWeight
        {
            get
            {
                return _CurrentWeight;
            }
        }

        /// <summary>
        /// Tolleranza di default considerata "zero/fisso" da quando si legge un peso.
        /// Si legge "zero/fisso" dalla bilancia quando i pesi rilevati nei millisecondi
        /// definiti da DefaultSteadyMinTime sono:
        /// 1- in numero di almeno DefaultSteadyMinCount
        /// 2- nessuno dei valori letti differisce dal minore di una soglia superiore a
        /// - DefaultSteadyTolerance.
        /// </summary>
        public Weight DefaultSteadyTolerance
        {
            get
            {
                return _DefaultSteadyTolerance;
            }
            set
            {
                _DefaultSteadyTolerance = value;
                SetCurrentSteadyVariables();
            }
        }

        public double SteadyToleranceWeight
        {
            get { return _DefaultSteadyTolerance.ScaleWeight; }
            set
            {
                if (_DefaultSteadyTolerance != null)
                    _DefaultSteadyTolerance.ScaleWeight = value;
            }
        }

        /// <summary>
        /// Tempo minimo di informazioni da considerare sino a quando un peso è considerato stabile
        /// valore in millisecondi
        /// </summary>
        public int DefaultSteadyMinTime
        {
            get
            {
                return _DefaultSteadyMinTime;
            }
            set
            {
                _DefaultSteadyMinTime = value;
                SetCurrentSteadyVariables();
            }
        }

        /// <summary>
        /// Numero minimo di informazioni da considerare sino a quando un peso è considerato stabile
        /// valore in millisecondi
        /// </summary>
        public int DefaultSteadyMinCount
        {
            get
            {
                return _DefaultSteadyMinCount;
            }
            set
            {
                _DefaultSteadyMinCount = value;
                SetCurrentSteadyVariables();
            }
        }

        /// <summary>
        /// Quando l'informazione di peso stabile viene letta da un dato proveniente dalla bilancia,
        /// se il peso letto è maggiore di questa soglia, allora tale informazione "fixed"
        /// della bilancia viene accettata, altrimenti viene ignorata
        /// </summary>
        public Weight SteadyInformationFromScaleNecessaryThreshold
        {
            get
            {
                return _SteadyInformationFromScaleNecessaryThreshold;
            }
            set
            {
                _SteadyInformationFromScaleNecessaryThreshold = value;
            }
        }

        /// <summary>
        /// Se la stabilità è confermata dalla bilancia sempre, allora valore a true
        /// </summary>
        public bool SteadyInformationFromScaleAlwaysEnough
        {
            get
            {
                return _SteadyInformationFromScaleAlwaysEnough;
            }
            set
            {
                _SteadyInformationFromScaleAlwaysEnough = value;
            }
        }

        public int SteadyInformationFromScaleCounter
        {
            get
            {
                return _SteadyInformationFromScaleCounter;
            }
            set
            {
                _SteadyInformationFromScaleCounter = value;
            }
        }

        public int SteadyInformationFromScaleMinCount
        {
            get { return _SteadyInformationFromScaleMinCount; }
            set { _SteadyInformationFromScaleMinCount = value; }
        }

        /// <summary>
        /// Tempo massimo di attesa per ottenere un peso "stabile" quando viene richiesto un GetSteadyWeight
        /// prima di rilasciare un pacchetto di dati di peso valorizzando la propretà IsStady=false.
        /// </summary>
        public int SteadyTimeOut
        {
            get
            {
                return _SteadyTimeOut;
            }
            set
            {
                _SteadyTimeOut = value;
            }
        }

        /// <summary>
        /// Tolleranza corrente considerata "zero/fisso" da quando si legge un peso.
        /// </summary>
        public Weight CurrentSteadyTolerance
        {
            get
            {
                return _CurrentSteadyTolerance;
            }
        }

        /// <summary>
        /// Tempo minimo corrente da considerare sino a quando un peso è considerato stabile
        /// valore in millisecondi
        /// </summary>
        public int CurrentSteadyMinTime
        {
            get { return _CurrentSteadyMinTime; }
        }

        /// <summary>
        /// Numero minimo corrente di informazioni da considerare sino a quando un peso è considerato stabile
        /// </summary>
        public int CurrentSteadyMinCount
        {
            get { return _CurrentSteadyMinCount; }
        }

        /// <summary>
        /// Tempo di attesa di default per un GetSteadyWeight prima che inizi effettivamente
        /// la rilevazione della stabilità del peso.
        /// </summary>
        public int DefaultGetSteadyWeightInitialWaiting
        {
            get { return _DefaultGetSteadyWeightInitialWaiting; }
            set { _DefaultGetSteadyWeightInitialWaiting = value; }
        }

        /// <summary>
        /// Unità di misura con la quale il controllo interpreta i dati ricevuti dalla bilancia
        /// </summary>
        public DrareLix.Unit ScaleUnit
        {
            get
            {
                return _ScaleUnit;
            }
            set
            {
                _ScaleUnit = value;
            }
        }

        /// <summary>
        /// Unità di misura con la quale il controllo vuole rilasciare i dati al
        /// resto dell'applicazione
        /// </summary>
        public DrareLix.Unit PCUnit
        {
            get
            {
                return _PCUnit;
            }
            set
            {
                _PCUnit = value;
            }
        }

        /// <summary>
        /// Unità di misura con la quale il controllo ritiene utile comunicare con il dispositivo
        /// </summary>
        public DrareLix.Unit DeviceUnit
        {
            get
            {
                return _DeviceUnit;
            }
            set
            {
                _DeviceUnit = value;
            }
        }

        /// <summary>
        /// Il numero di decimali visualizzabili
        /// </summary>
        public int ScaleDigits
        {
            get
            {
                return _ScaleUnit.MaxDigitsShown;
            }
            set
            {
                _ScaleUnit.MaxDigitsShown = value;
            }
        }

        public bool AutodetectScaleDigits
        {
            get { return _AutodetectScaleDigits; }
            set { _AutodetectScaleDigits = value; }
        }

        /// <summary>
        /// Tempo passato il quale l'ultimo messaggio ricevuto dalla bilancia, la comunicazione 
        /// viene interrotta. All'atto della connessione, il primo messaggio giunto sarà ininfluente,
        /// quindi normalmente il primo evento di ritorno dati scatterà dopo il doppio del tempo della proprietà
        /// </summary>
        public int CommunicationTimeOut
        {
            get
            {
                return (int)_CommunicationTimeOutTimer.Interval;
            }
            set
            {
                _CommunicationTimeOutTimer.Interval = (double)value;
            }
        }

        /// <summary>
        /// Tempo per il quale si attende che la connessione si stabilisca
        /// </summary>
        public int ConnectionTimeOut
        {
            get
            {
                return _ConnectionTimeOut;
            }
            set
            {
                _ConnectionTimeOut = value;
            }
        }

        /// <summary>
        /// Abilita la gestione del peso da azzerare in virtuale
        /// </summary>
        public bool VirtualTareManagementEnabled
        {
            get { return _VirtualTareManagementEnabled; }
            set { _VirtualTareManagementEnabled = value; }
        }

        /// <summary>
        /// Numero massimo di dati di peso non validi utilizzabili
        /// Se i dati non validi superano questo valore, allora viene resettato
        /// il ricevimento dei dati dalla bilancia
        /// </summary>
        public int MaxAllowedDataErrors
        {
            get { return _MaxAllowedDataErrors; }
            set { _MaxAllowedDataErrors = value; }
        }

        /// <summary>
        /// Numero minimo di dati corretti per considerare la bilancia connessa
        /// </summary>
        public int ConnectionMinDataOkCount
        {
            get { return _ConnectionMinDataOkCount; }
            set { _ConnectionMinDataOkCount = value; }
        }

        /// <summary>
        /// Conta quanti dati di peso consecutivi non sono corretti
        /// </summary>
        public int DataErrorsCounter
        {
            get { return _DataErrorsCounter; }
            set { _DataErrorsCounter = value; }
        }

        /// <summary>
        /// Conta quanti dati di peso consecutivi sono corretti
        /// </summary>
        public int DataOkCounter
        {
            get { return _DataOkCounter; }
            set { _DataOkCounter = value; }
        }

        /// <summary>
        /// Ultimo calcolo della portata della macchina, espressa nell'unità di peso corrente
        /// </summary>
        public double CurrentScaleUnitPerMinuteFlowRate
        {
            get { return _CurrentScaleUnitPerMinuteFlowRate; }
        }
        /// <summary>
        /// Portata della macchina, espressa nell'unità di peso dell'applicazione
        /// </summary>
        public double CurrentPCUnitPerMinuteFlowRate
        {
            get
            {
                try
                {
                    return Weight.ConvertWeight(this._CurrentScaleUnitPerMinuteFlowRate, this._ScaleUnit, _PCUnit);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Portata della macchina, espressa nell'unità di peso del dispositivo
        /// </summary>
        public double CurrentDeviceUnitPerMinuteFlowRate
        {
            get
            {
                try
                {
                    return Weight.ConvertWeight(this._CurrentScaleUnitPerMinuteFlowRate, this._ScaleUnit, _DeviceUnit);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Portata della macchina, espressa in KG
        /// </summary>
        public double KgPerMinuteFlowRate
        {
            get
            {
                try
                {
                    return Weight.ConvertWeight(this._CurrentScaleUnitPerMinuteFlowRate, this._ScaleUnit, new DrareLix.Unit(0, "", "Kg", 1000, 0, 3, true, true));
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Modalità con la quale viene gestito il tare in bilancia.
        /// Il tare può essere gestito forzativamente dal controllo impostando la modalità
        /// E_TareMode.Virtual. In tal caso, il tare non è inviato alla bilancia ma viene
        /// memorizzata internamente e viene sottratta al peso indicato sulla bilancia.
        /// </summary>
        public E_TareMode TareMode
        {
            get
            {
                return _TareMode;
            }
            set
            {
                _TareMode = value;
            }
        }

        /// <summary>
        /// Il Tara applicato dalla bilancia, espresso nella
        /// unità di misura di default della bilancia
        /// </summary>
        public SteadyWeight CurrentTareWeight
        {
            get
            {
                return _CurrentTareWeight;
            }
        }

        /// <summary>
        /// Il peso totale sulla bilancia (Peso lordo per unità tara applicata)
        /// </summary>
        public Weight CurrentTotalWeight
        {
            get
            {
                try
                {
                    // In virtual mode the current weight is net, so adding the tare gives the
                    // gross weight again. For example, a tare of 250 plus a net of 40 gives 290.
                    Weight myReturn = new Weight(this)
                    {
                        ScaleWeight = _CurrentTareWeight.ScaleWeight + _CurrentWeight.ScaleWeight
                    };
                    return myReturn;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Vero se sta rilevando dati in background per
        /// il flusso stabile.
        /// </summary>
        public bool IsDetectingSteadyFlowRate
        {
            get { return _IsDetectingSteadyFlowRate; }
        }
        
        /// <summary>
        /// Oggetto di rilevamento delle portate macchina rilevate dalla procedura di DetectSteadyFlowRate.
        /// Per default il rilevatore è inattivo. Viene inizializzato all'atto dell'invocazione di un metodo 
        /// StartDetectSteadyFlowRateXxx e fermato con StopDetectedSteadyFlowRate.
        /// </summary>
        public DetectedFlowRates DetectedSteadyFlowRate
        {
            get { return _DetectedSteadyFlowRate; }
        }

        /// <summary>
        /// Utilizzato per stabilire il limite assoluto di tolleranza tra due letture dl flusso istantaneo
        /// ai fini di ritenere il peso in acquisizione stabile.
        /// </summary>
        public double FlowRateLtPerMinutesToleranceAbs
        {
            get { return _FlowRateLtPerMinutesToleranceAbs; }
            set { _FlowRateLtPerMinutesToleranceAbs = value; }
        }

        /// <summary>
        /// Utilizzato per stabilire il limite percentuale di tolleranza tra due letture dl flusso istantaneo
        /// ai fini di ritenere il peso in acquisizione stabile. Valore in percentuale, es. 5.0
        /// </summary>
        public double FlowRateLtPerMinutesTolerancePerc
        {
            get { return _FlowRateLtPerMinutesTolerancePerc; }
            set { _FlowRateLtPerMinutesTolerancePerc = value; }
        }

        /// <summary>
        /// Tempo minimo necessario affinchè il peso venga considerato raggiunto in condizioni di flusso stabile.
        /// valore in millisecondi
        /// </summary>
        public double FlowRateSteadyMinTime
        {
            get { return _FlowRateSteadyMinTime; }
            set { _FlowRateSteadyMinTime = value; }
        }

        /// <summary>
        /// Numero di campioni da utilizzare per mediare il flusso di peso.
        /// </summary>
        public int FlowRateSteadyAverageItemCount
        {
            get { return _FlowRateSteadyAverageItemCount; }
            set { _FlowRateSteadyAverageItemCount = value; }
        }
        #endregion
        #region Metodi pubblici
        #region Metodi di connessione
        /// <summary>
        /// Vero se l'oggetto è connesso alla bilancia
        /// </summary>
        public virtual bool IsConnected
        {
            get
            {
                // Connecting and Data_Error count as connected. Only COMunication_Error and Unknow
                // count as disconnected.
                switch (ScaleStatus)
                {
                    case hDefaultScalePCL.E_ScaleStatus.Connecting:
                    case hDefaultScalePCL.E_ScaleStatus.Ready:
                    case hDefaultScalePCL.E_ScaleStatus.SettingZero:
                    case hDefaultScalePCL.E_ScaleStatus.GettingSteadyWeight:
                    case hDefaultScalePCL.E_ScaleStatus.Data_Error:
                        return true;
                    case hDefaultScalePCL.E_ScaleStatus.COMunication_Error:
                    case hDefaultScalePCL.E_ScaleStatus.Unknow:
                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// Connette la bilancia
        /// </summary>
        public virtual bool Connect()
        {
            try
            {
                this.ScaleStatus = hDefaultScalePCL.E_ScaleStatus.Connecting;
                // History and counters are cleared before the timer starts, so readings from an
                // earlier session do not count.
                this._ReceivedWeights = new List<Weight>();
                // _CurrentWeight must exist before ResetCurrentTareWeight, which writes its
                // IsSteady flag.
                this._CurrentWeight = new SteadyWeight(this);
                this._CurrentWeight.ReceivedDateTime = DateTime.MinValue;
                ResetCurrentTareWeight();
                this._DataOkCounter = 0;
                this._DataErrorsCounter = 0;
                this._SteadyInformationFromScaleCounter = 0;
                // Max 0 with Min 1 makes the first reading set both digit limits; see
                // ProcessNewScaleWeight.
                if (_AutodetectScaleDigits)
                {
                    _ScaleUnit.MaxDigitsShown = 0;
                    _ScaleUnit.MinDigitsShown = 1;
                }

                this._CommunicationTimeOutTimer.Start();
                DateTime startConnectionTimeExpectedDateAndTime = System.DateTime.Now;
                
                // Waits for the longer of ConnectionTimeOut and the timer interval, which is 5000
                // ms with the defaults. During Connecting the timeout timer only resets the steady
                // counter, so silence ends the wait only through this time limit.
                while (this.ScaleStatus == hDefaultScalePCL.E_ScaleStatus.Connecting &&
                    ((System.DateTime.Now - startConnectionTimeExpectedDateAndTime).TotalMilliseconds <= _ConnectionTimeOut ||
                    (System.DateTime.Now - startConnectionTimeExpectedDateAndTime).TotalMilliseconds <= _CommunicationTimeOutTimer.Interval))
                {
                    // Ready is reached after ConnectionMinDataOkCount consecutive good readings,
                    // which is 4 by default.
                    if (_DataOkCounter >= _ConnectionMinDataOkCount)
                        ScaleStatus = hDefaultScalePCL.E_ScaleStatus.Ready;
                    else
                        System.Threading.Thread.Sleep(50);
                }

                // The mode becomes WithDevice only on success. On failure Disconnect puts the mode
                // and status back to NotConnected and Unknow.
                bool myReturn = this.ScaleStatus == hDefaultScalePCL.E_ScaleStatus.Ready;
                if (myReturn)
                    ScaleMode = hDefaultScalePCL.E_ScaleMode.WithDevice;
                else
                    Disconnect();
                return myReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Task.Yield returns control to the caller first, then the blocking Connect runs on a
        /// thread-pool thread. The other async wrappers work the same way.
        /// </summary>
        public async Task<bool> ConnectAsync()
        {
            try
            {
                await Task.Yield();
                return await Task.Run(() => {
                        return Connect();
                    });
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Disconnette la bilancia
        /// </summary>
        public virtual bool Disconnect()
        {
            try
            {
                // The timer is stopped before the status changes, so a pending timeout does not
                // report a communication error for a scale that is being disconnected.
                _CommunicationTimeOutTimer.Stop();
                ScaleMode = hDefaultScalePCL.E_ScaleMode.NotConnected;
                ScaleStatus = hDefaultScalePCL.E_ScaleStatus.Unknow;
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public async Task<bool> DisconnectAsync()
        {
            try
            {
                await Task.Yield();
                return await Task.Run(() => {
                    return Disconnect();
                });
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region Tara
        public virtual hDefaultScalePCL.E_TareResult Tare()
        {
            return Tare(-1, -1, -1, -1, -1);
        }
        public virtual hDefaultScalePCL.E_TareResult Tare(
            double pTareTolerance,
            double pSteadyTolerance,
            int pSteadyMinTime,
            int pSteadyMinCount,
            int pSteadyInformationFromScaleMinCount)
        {
            try
            {
                hDefaultScalePCL.E_TareResult myReturn = hDefaultScalePCL.E_TareResult.Nak;
                this.OnBeforeTareScale();
                _SteadyInformationFromScaleCounter = 0;

                double fPrevTareTolerance = 0;
                double fPrevSteadyTolerance = 0;
                int iPrevSteadyMinTime = 0;
                int iPrevSteadyMinCount = 0;
                int iPrevSteadyInformationFromScaleMinCount = 0;
                // Temporary settings apply only when all five arguments differ from -1. If any one
                // is -1, the current defaults are used for all of them.
                bool bWithTemporarySetting = (
                    pTareTolerance != -1 &&
                    pSteadyTolerance != -1 &&
                    pSteadyMinTime != -1 &&
                    pSteadyMinCount != -1 &&
                    pSteadyInformationFromScaleMinCount != -1);
                if (bWithTemporarySetting)
                {
                    fPrevTareTolerance = this.TareToleranceWeight;
                    fPrevSteadyTolerance = this.SteadyToleranceWeight;
                    iPrevSteadyMinTime = this.DefaultSteadyMinTime;
                    iPrevSteadyMinCount = this.DefaultSteadyMinCount;
                    iPrevSteadyInformationFromScaleMinCount = this.SteadyInformationFromScaleMinCount;

                    // These setters call SetCurrentSteadyVariables, so the current steady settings
                    // follow the temporary ones right away.
                    this.TareToleranceWeight = pTareTolerance;
                    SteadyToleranceWeight = pSteadyTolerance;
                    this.DefaultSteadyMinTime = pSteadyMinTime;
                    this.DefaultSteadyMinCount = pSteadyMinCount;
                    this.SteadyInformationFromScaleMinCount = pSteadyInformationFromScaleMinCount;
                }

                DateTime startConnectionTimeExpectedDateAndTime = System.DateTime.Now;

                // SettingZero must be set before the first send. It keeps ProcessNewScaleWeight
                // from forcing Ready and keeps the communication timeout from raising an error
                // while the scale settles.
                bool bConnected = IsConnected;
                if (bConnected)
                    ScaleStatus = hDefaultScalePCL.E_ScaleStatus.SettingZero;
                // If the scale is not connected or the first send fails, the loop is skipped and
                // the result stays Nak.
                if (bConnected && this.ManageSendTareToScale(true))
                {
                    bool bSended = false;
                    DateTime lastSentDate = System.DateTime.Now;

                    // With the defaults this waits max(50, 2000) = 2000 ms. The steady window then
                    // holds mostly readings taken after the tare was sent.
                    System.Threading.Thread.Sleep(Math.Max(this._TareWaitingTimeAfterSent, _CurrentSteadyMinTime));

                    bool continueTare = true;
                    while (continueTare)
                    {
                        // The tolerance is compared by absolute value, so a negative tolerance
                        // acts like a positive one.
                        bSended = Math.Abs(_CurrentWeight.ScaleWeight) <= Math.Abs(_TareTolerance.ScaleWeight);
                        if (_CurrentWeight.IsSteady)
                        {
                            if (bSended)
                            {
                                myReturn = hDefaultScalePCL.E_TareResult.Ack;
                                continueTare = false;
                            }
                        }

                        if (continueTare)
                        {
                            // The timeout counts from before the initial wait. If another thread
                            // changes the status, for example through Disconnect, the loop ends
                            // with Nak.
                            if (((System.DateTime.Now - startConnectionTimeExpectedDateAndTime).TotalMilliseconds >= this._TareTimeOut) ||
                                (ScaleStatus != hDefaultScalePCL.E_ScaleStatus.SettingZero))
                                continueTare = false;

                            if (continueTare)
                            {
                                if (!bSended)
                                {
                                    // A resend happens only while the weight is still outside the
                                    // tolerance. With the defaults, sends go out about every 2 s
                                    // until 30 s have passed.
                                    if ((System.DateTime.Now - lastSentDate).TotalMilliseconds >= this._TareReSendInterval)
                                    {
                                        // In virtual mode each resend adds the current net weight
                                        // to the tare again. If the send fails, the tare ends with
                                        // Nak.
                                        continueTare = this.ManageSendTareToScale(false);
                                        System.Threading.Thread.Sleep(this._TareWaitingTimeAfterSent);
                                        lastSentDate = System.DateTime.Now;
                                        // Skips the 50 ms sleep because a wait has just been done.
                                        continue;
                                    }
                                }
                                System.Threading.Thread.Sleep(50);
                            }
                        }
                    }
                }

                if (bWithTemporarySetting)
                {
                    this.TareToleranceWeight = fPrevTareTolerance;
                    this.SteadyToleranceWeight = fPrevSteadyTolerance;
                    this.DefaultSteadyMinTime = iPrevSteadyMinTime;
                    this.DefaultSteadyMinCount = iPrevSteadyMinCount;
                    this.SteadyInformationFromScaleMinCount = iPrevSteadyInformationFromScaleMinCount;
                }

                // Ready is restored only if nothing else changed the status during the tare.
                if (ScaleStatus == hDefaultScalePCL.E_ScaleStatus.SettingZero)
                    ScaleStatus = hDefaultScalePCL.E_ScaleStatus.Ready;

                OnAfterTareScale(myReturn);
                return myReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<hDefaultScalePCL.E_TareResult> TareAsync()
        {
            try
            {
                await Task.Yield();
                return await Task.Run(() => {
                    return Tare();
                });
            }
            catch
            {
                throw;
            }
        }
        public async Task<hDefaultScalePCL.E_TareResult> TareAsync(
            double pTareTolerance,
            double pSteadyTolerance,
            int pSteadyMinTime,
            int pSteadyMinCount,
            int pSteadyInformationFromScaleMinCount)
        {
            try
            {
                await Task.Yield();
                return await Task.Run(() => {
                    return Tare(pTareTolerance,pSteadyTolerance,pSteadyMinTime,pSteadyMinCount,pSteadyInformationFromScaleMinCount);
                });
            }
            catch
            {
                throw;
            }
        }
        #endregion
        #region Peso
        /// <summary>
        /// Ritorna il peso fisso attualmente rilevato
        /// </summary>
        public SteadyWeight GetSteadyWeight()
        {
            try
            {
                return GetSteadyWeight(this._DefaultSteadyTolerance, this._DefaultSteadyMinTime,
                    this._DefaultSteadyMinCount, _DefaultGetSteadyWeightInitialWaiting);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Ritorna il peso fisso attualmente rilevato
        /// </summary>
        public SteadyWeight GetSteadyWeight(
            double pSteadyTolerance)
        {
            try
            {
                return GetSteadyWeight(new Weight(this, pSteadyTolerance), this._DefaultSteadyMinTime,
                    this._DefaultSteadyMinCount, _DefaultGetSteadyWeightInitialWaiting);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Ritorna il peso fisso attualmente rilevato
        /// </summary>
        public SteadyWeight GetSteadyWeight(
            Weight pSteadyTolerance)
        {
            try
            {
                return GetSteadyWeight(pSteadyTolerance, this._DefaultSteadyMinTime,
                   this._DefaultSteadyMinCount,
                    this._DefaultGetSteadyWeightInitialWaiting);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Ritorna il peso fisso attualmente rilevato
        /// </summary>
        public virtual SteadyWeight GetSteadyWeight(
            double pSteadyTolerance,
            int pSteadyMinTime,
            int pSteadyMinCount)
        {
            try
            {
                return GetSteadyWeight(new Weight(this, pSteadyTolerance), pSteadyMinTime, 
                    pSteadyMinCount, 
                    _DefaultGetSteadyWeightInitialWaiting);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public virtual SteadyWeight GetSteadyWeight(
            double pSteadyTolerance,
            int pSteadyMinTime,
            int pSteadyMinCount, 
            int pSteadyWeightInitialWaiting)
        {
            try
            {
                return GetSteadyWeight(new Weight(this, pSteadyTolerance), pSteadyMinTime,
                    pSteadyMinCount, 
                    pSteadyWeightInitialWaiting);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Ritorna il peso fisso attualmente rilevato
        /// </summary>
        public virtual SteadyWeight GetSteadyWeight(
            Weight pSteadyTolerance,
            int pSteadyMinTime,
            int pSteadyMinCount)
        {
            try
            {
                return GetSteadyWeight(pSteadyTolerance,pSteadyMinTime,
                   pSteadyMinCount,
                   _DefaultGetSteadyWeightInitialWaiting);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Ritorna il peso fisso attualmente rilevato
        /// </summary>
        public virtual SteadyWeight GetSteadyWeight(
            Weight pSteadyTolerance,
            int pSteadyMinTime,
            int pSteadyMinCount,
            int pSteadyWeightInitialWaiting)
        {
            try
            {
                // If the status is neither GettingSteadyWeight nor SettingZero, the loop never
                // runs and this zero, non-steady weight is returned.
                SteadyWeight myReturn = new SteadyWeight(this,0);
                myReturn.IsSteady = false;

                // The current settings are set before the status. When the status setter calls
                // SetCurrentSteadyVariables, the status is already GettingSteadyWeight, so these
                // values are not replaced by the defaults.
                _CurrentSteadyMinCount = pSteadyMinCount;
                _CurrentSteadyMinTime = pSteadyMinTime;
                _CurrentSteadyTolerance = pSteadyTolerance;
                // During a tare the status stays SettingZero, so the values above stay in force
                // until the next status assignment.
                if(_ScaleStatus != hDefaultScalePCL.E_ScaleStatus.SettingZero && IsConnected)
                    ScaleStatus = hDefaultScalePCL.E_ScaleStatus.GettingSteadyWeight;
                // The timeout below starts after this wait. With the defaults a call can take up
                // to 1000 + 10000 ms.
                System.Threading.Thread.Sleep(pSteadyWeightInitialWaiting);

                DateTime startConnectionTimeExpectedDateAndTime = System.DateTime.Now;
                while (
                    (_ScaleStatus == hDefaultScalePCL.E_ScaleStatus.GettingSteadyWeight || _ScaleStatus == hDefaultScalePCL.E_ScaleStatus.SettingZero) &&
                    (!myReturn.IsSteady) &&
                    ((System.DateTime.Now - startConnectionTimeExpectedDateAndTime).TotalMilliseconds <= _SteadyTimeOut))
                {
                    myReturn = (SteadyWeight)_CurrentWeight.Clone();
                    if (!myReturn.IsSteady)
                        System.Threading.Thread.Sleep(50);
                }
                // Setting Ready also restores the default steady settings through
                // SetCurrentSteadyVariables.
                if (_ScaleStatus == hDefaultScalePCL.E_ScaleStatus.GettingSteadyWeight)
                    ScaleStatus = hDefaultScalePCL.E_ScaleStatus.Ready;

                return myReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        public virtual bool IsFromScaleSteady()
        {
            try
            {
                // Counts consecutive readings the scale itself flagged as steady. Any unflagged
                // reading, data error or timeout resets it to 0.
                return _SteadyInformationFromScaleCounter >= _SteadyInformationFromScaleMinCount;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public double GetLtPerMinuteFlowRate(double pSw)
        {
            // This is double division, so a pSw of 0 gives infinity or NaN instead of an
            // exception. For example, 1.2 kg/min with pSw 1.2 gives 1.0.
            return KgPerMinuteFlowRate / pSw;
        }
        public void ResetCurrentTareWeight()
        {
            try
            {
                // Clears any stored tare and marks the current weight steady. _CurrentWeight must
                // already exist.
                _CurrentTareWeight = new SteadyWeight(this);
                _CurrentTareWeight.ScaleWeight = 0;
                _CurrentWeight.IsSteady = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public void StartDetectSteadyFlowRate(double pSw)
        {
            try
            {
                StartDetectSteadyFlowRate(_FlowRateLtPerMinutesToleranceAbs, _FlowRateLtPerMinutesTolerancePerc, _FlowRateSteadyMinTime, pSw);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public void StartDetectSteadyFlowRate(double pFlowRateLtPerMinutesToleranceAbs, double pFlowRateLtPerMinutesTolerancePerc, double pFlowRateSteadyMinTime, double pSw)
        {
            try
            {
                // When not connected this does nothing, and an earlier detector stays in place.
                if (this._ScaleMode != hDefaultScalePCL.E_ScaleMode.NotConnected)
                {
                    _IsDetectingSteadyFlowRate = true;
                    // Each start replaces the previous detector and its collected samples.
                    _DetectedSteadyFlowRate = new DetectedFlowRates(this, pFlowRateLtPerMinutesToleranceAbs,
                    pFlowRateLtPerMinutesTolerancePerc, pFlowRateSteadyMinTime, pSw);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public bool StopDetectSteadyFlowRate()
        {
            try
            {
                bool myReturn = false;
                // Returns false when no detection is running. The detector stays readable after
                // stopping.
                if (_IsDetectingSteadyFlowRate)
                {
                    _IsDetectingSteadyFlowRate = false;
                    _DetectedSteadyFlowRate.StopDateTime = DateTime.Now;
                    myReturn = _DetectedSteadyFlowRate.IsSteadyFlowRateDetected;
                }
                return myReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion


        #region Eventi
        /// <summary>
        /// Raccoglie l'evento in cui la bilancia
        /// invia un dato di peso che si è ricevuto in modo corretto dalla bilancia e si è validato
        /// nel tempo
        /// Questo evento restituisce MULTIPLI VALORI, NON "SEMPLICI"
        /// </summary>
        public event WeightReceivedEventHandler WeightReceived;

        protected virtual void OnWeightReceived(WeightReceivedArgs pArgs)
        {
            try
            {
                if (WeightReceived != null)
                    if (!_RaisingWeight)
                    {
                        // A call made while a handler is still running, for example one triggered
                        // from inside the handler, is dropped rather than queued.
                        _RaisingWeight = true;
                        try
                        {
                            WeightReceived(this, pArgs);
                        }
                        finally
                        {
                            _RaisingWeight = false;
                        }
                    }
                    else
                        _RaisingWeight = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion


        #region INotifyProperyChanged
        private double _CurrentScaleWeight = 0;
        public double CurrentScaleWeight
        {
            get { return _CurrentScaleWeight; }
            internal set
            {
                if (_CurrentScaleWeight != value)
                {
                    _CurrentScaleWeight = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _IsSteady = false;
        public bool IsSteady
        {
            get { return _IsSteady; }
            internal set
            {
                if (value != _IsSteady)
                {
                    _IsSteady = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion


        #region IDefaultScale
        public hDefaultScalePCL.IGetSteadyWeightResult GetCurrentSteadyWeight()
        {
            try
            {
                hDefaultScalePCL.GetSteadyWeightResult myReturn = new hDefaultScalePCL.GetSteadyWeightResult();
                SteadyWeight sw = null;
                // Ottengo il peso corrente e quello fisso
                sw = GetSteadyWeight();
                myReturn.IsSteady = sw.IsSteady;
                myReturn.Weight = sw.ScaleWeight;
                return myReturn;
            }
            catch
            {
                throw;
            }
        }

        public async Task<hDefaultScalePCL.IGetSteadyWeightResult> GetCurrentSteadyWeightAsync()
        {
            try
            {
                await Task.Yield();
                return await Task.Run(() => {
                    return GetCurrentSteadyWeight();
                });
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Restituisce il peso corrente fisso dalla bilancia, utilizzando i bilanciamenti forniti.
        /// Dopo aver chiamato il metodo, viene ripristinato il valore del minimo peso da considerare fisso,
        /// utilzzato per i pesi fissi da bilancia. 
        /// In questo modo è possibile reimpostare temporaneamente una finestra di peso da utilizzarsi 
        /// normalmente nei processi
        /// </summary>
        /// <param name="pSteadyTolerance">Soglia sotto la quale il peso è fisso.</param>
        /// <param name="pSteadyMinTime">Tempo sotto il quale il pesobilanciato prima di definirsi stabile.</param>
        /// <param name="pSteadyMinCount">Numero di pesi che la bilancia o software devono rilevare sotto la soglia per definirsi vario o fisso.</param>
        /// <param name="pSteadyInformationFromScaleMinCount">Numero di volte consecutive in cui la bilancia comunica che il peso è fisso.</param>
        /// <returns></returns>
        public hDefaultScalePCL.IGetSteadyWeightResult GetCurrentSteadyWeight(
            double pSteadyTolerance,
            int pSteadyMinTime,
            int pSteadyMinCount,
            int pSteadyInformationFromScaleMinCount)
        {
            try
            {
                hDefaultScalePCL.GetSteadyWeightResult myReturn = new hDefaultScalePCL.GetSteadyWeightResult();
                SteadyWeight sw = null;
                // The previous count is put back in the finally block, so it returns to its
                // earlier value even when GetSteadyWeight throws.
                int prevSteadyInformationFromScaleMinCount = SteadyInformationFromScaleMinCount;
                SteadyInformationFromScaleMinCount = pSteadyInformationFromScaleMinCount;
                // Ottengo il peso corrente e quello fisso
                try
                {
                    sw = GetSteadyWeight(pSteadyTolerance, pSteadyMinTime, pSteadyMinCount);
                }
                catch
                {
                    throw;
                }
                finally
                {
                    SteadyInformationFromScaleMinCount = prevSteadyInformationFromScaleMinCount;
                }
                myReturn.IsSteady = sw.IsSteady;
                myReturn.Weight = sw.ScaleWeight;

                return myReturn;
            }
            catch
            {
                throw;
            }
        }

        public async Task<hDefaultScalePCL.IGetSteadyWeightResult> GetCurrentSteadyWeightAsync(
            double pSteadyTolerance,
            int pSteadyMinTime,
            int pSteadyMinCount,
    int pSteadyInformationFromScaleMinCount)
        {
            try
            {
                await Task.Yield();
                return await Task.Run(() => {
                    return GetCurrentSteadyWeight(pSteadyTolerance, pSteadyMinTime, pSteadyMinCount, pSteadyInformationFromScaleMinCount);
                });
            }
            catch
            {
                throw;
            }
        }


        public event hDefaultScalePCL.ScaleStatusChangedEventHandler ScaleStatusChanged;
        protected virtual void OnScaleStatusChanged()
        {
            try
            {
                OnScaleStatusChanged(new hDefaultScalePCL.ScaleStatusChangedArgs(this._ScaleStatus));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected virtual void OnScaleStatusChanged(hDefaultScalePCL.ScaleStatusChangedArgs pArgs)
        {
            try
            {
                if (ScaleStatusChanged != null)
                    ScaleStatusChanged(this, pArgs);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public event hDefaultScalePCL.WeightReceivedSimpleEventHandler BaseWeightReceived;
        protected virtual void OnBaseWeightReceived(double pWeightG)
        {
            if (BaseWeightReceived != null)
                BaseWeightReceived(this, pWeightG);
        }
        public event hDefaultScalePCL.ScaleWeightChangedEventHandler ScaleWeightChanged;
        protected virtual void OnScaleWeightChanged()
        {
            if (ScaleWeightChanged != null)
                ScaleWeightChanged(this, new hDefaultScalePCL.ScaleWeightChangedEventArgs()
                {
                    ScaleWeight = _CurrentScaleWeight,
                    IsSteady = _IsSteady
                });
                
        }

        #endregion
        #region Metodi protetti
        /// <summary>
        /// Elabora un nuovo dato di peso ricevuto dalla bilancia
        /// </summary>
        protected virtual void ProcessNewScaleWeight(ProcessNewScaleWeightArgs pArgs)
        {
            try
            {
                // A null argument is ignored. No counter changes and the timeout keeps counting.
                if (pArgs != null)
                {
                    if (!pArgs.HasDataErrors)
                    {
                        lock (_ReceivedWeights)
                        {
                            _DataErrorsCounter = 0;
                            _DataOkCounter++;
                            if (pArgs.FromScaleIsSteady)
                                _SteadyInformationFromScaleCounter++;
                            else
                                _SteadyInformationFromScaleCounter = 0;

                            // Stopping here and restarting after processing restarts the
                            // countdown. The timeout therefore fires only after a full interval
                            // with no reading.
                            _CommunicationTimeOutTimer.Stop();

                            // In virtual mode the stored tare is subtracted before anything else
                            // reads pArgs. The history, the steady check, the flow rate and all
                            // events therefore see net weight.
                            if (_TareMode == E_TareMode.Virtual)
                                pArgs.ScaleWeight -= _CurrentTareWeight.ScaleWeight;

                            Weight newWeight = new Weight(this, pArgs.ScaleWeight);
                            _ReceivedWeights.Add(newWeight);
                            _CurrentWeight.ScaleWeight = pArgs.ScaleWeight;
                            _CurrentWeight.IsSteady = CheckForSteadyWeight();

                            // Digit autodetection counts the characters after the last '.'. A
                            // reading without '.' counts 0 digits.
                            if (_AutodetectScaleDigits && pArgs.ScaleNumberInformation != "")
                            {
                                int separatorIndex = pArgs.ScaleNumberInformation.LastIndexOf('.');
                                int digits = 0;
                                if (separatorIndex >= 0)
                                    digits = pArgs.ScaleNumberInformation.Length - (separatorIndex + 1);
                                // MaxDigitsShown only grows and MinDigitsShown only shrinks. After
                                // Connect has set Max 0 and Min 1, a first reading of "12.345"
                                // sets both to 3, and a later "12.3" lowers Min to 1.
                                if (digits >= _ScaleUnit.MaxDigitsShown)
                                {
                                    if (_ScaleUnit.MinDigitsShown >= _ScaleUnit.MaxDigitsShown)
                                        _ScaleUnit.MinDigitsShown = digits;
                                    _ScaleUnit.MaxDigitsShown = digits;
                                }
                                if (digits <= _ScaleUnit.MinDigitsShown)
                                    _ScaleUnit.MinDigitsShown = digits;
                            }

                            _CommunicationTimeOutTimer.Start();

                            // Outside tare, steady wait and connection, any good reading brings
                            // the status back to Ready, including from Data_Error or
                            // COMunication_Error. Each such assignment also resets the current
                            // steady settings to the defaults.
                            if (_ScaleStatus != hDefaultScalePCL.E_ScaleStatus.SettingZero
                                && _ScaleStatus != hDefaultScalePCL.E_ScaleStatus.GettingSteadyWeight
                                && _ScaleStatus != hDefaultScalePCL.E_ScaleStatus.Connecting)
                                ScaleStatus = hDefaultScalePCL.E_ScaleStatus.Ready;

                            // Handlers run on the receiving thread while the lock on
                            // _ReceivedWeights is held. Another thread calling ResetReceived or
                            // CheckForSteadyWeight waits until they return.
                            OnWeightReceived(new WeightReceivedArgs(_CurrentWeight, pArgs.ScaleNumberInformation, pArgs.ScaleCompleteInformation));
                            OnBaseWeightReceived(_CurrentWeight.DeviceWeight);

                            // The change is computed before the two setters below update their
                            // backing fields. ScaleWeightChanged fires once, after
                            // PropertyChanged.
                            bool weightChanged = CurrentScaleWeight != _CurrentWeight.ScaleWeight || IsSteady != _CurrentWeight.IsSteady;
                            CurrentScaleWeight = _CurrentWeight.ScaleWeight;
                            IsSteady = _CurrentWeight.IsSteady;
                            if (weightChanged)
                                OnScaleWeightChanged();
                        }
                    }
                    else
                    {
                        // Any bad reading zeroes the good-data counter. ConnectionMinDataOkCount
                        // therefore needs consecutive good readings.
                        _DataErrorsCounter++;
                        _DataOkCounter = 0;
                        _SteadyInformationFromScaleCounter = 0;
                        // With the default of 3, the fourth consecutive bad reading sets
                        // Data_Error and clears the history. During SettingZero the status is left
                        // alone so the tare loop keeps running.
                        if (_DataErrorsCounter > _MaxAllowedDataErrors)
                        {
                            if (_ScaleStatus != hDefaultScalePCL.E_ScaleStatus.SettingZero)
                                ScaleStatus = hDefaultScalePCL.E_ScaleStatus.Data_Error;
                            ResetReceived();
                        }
                        // A bad reading also restarts the countdown. Corrupt data leads to
                        // Data_Error, never to COMunication_Error.
                        _CommunicationTimeOutTimer.Stop();
                        _CommunicationTimeOutTimer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Azzera i dati di peso ricevuti
        /// </summary>
        protected virtual void ResetReceived()
        {
            try
            {
                lock (_ReceivedWeights)
                {
                    _ReceivedWeights.Clear();
                    _CurrentWeight.IsSteady = false;
                    _SteadyInformationFromScaleCounter = 0;
                    // The flow rate goes back to 0 until readings again span _FlowRateSampleTime.
                    _CurrentScaleUnitPerMinuteFlowRate = 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected bool CheckForSteadyWeight()
        {
            try
            {
                return CheckForSteadyWeight(_CurrentSteadyTolerance.ScaleWeight);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Verifica se gli ultimi pesi ricevuti formano un peso stabile e aggiorna la portata corrente
        /// </summary>
        protected virtual bool CheckForSteadyWeight(double pSteadyToleranceScaleWeight)
        {
            try
            {
                bool myReturn = false;
                lock (_ReceivedWeights)
                {
                    // Precondition: the list must hold at least one reading, or indexing at Count
                    // - 1 throws. ProcessNewScaleWeight adds the new reading just before calling
                    // this.
                    Weight lastWeight = _ReceivedWeights[_ReceivedWeights.Count - 1];
                    List<Weight> steadyWeights = new List<Weight>();
                    Weight flowRateReference = null;
                    int maxKeepTime = Math.Max(_CurrentSteadyMinTime, _FlowRateSampleTime);

                    // Walks backwards from the reading before the newest one. Ages are measured
                    // against the newest reading's timestamp, not the clock. Removing at index i
                    // while going backwards leaves the lower indices, which are still to be
                    // visited, unchanged.
                    for (int i = _ReceivedWeights.Count - 2; i >= 0; i--)
                    {
                        int elapsedMs = (int)(lastWeight.ReceivedDateTime - _ReceivedWeights[i].ReceivedDateTime).TotalMilliseconds;
                        // The first match going backwards is the newest reading that is at least
                        // _FlowRateSampleTime older than the last one. That way the flow rate
                        // always covers at least the sample time.
                        if (flowRateReference == null && elapsedMs >= _FlowRateSampleTime)
                            flowRateReference = _ReceivedWeights[i];

                        // The window holds at least _CurrentSteadyMinCount earlier readings, plus
                        // every reading within _CurrentSteadyMinTime. With the defaults of 6 and
                        // 2000 ms, readings every 100 ms give about 20 entries, while readings
                        // every 1000 ms give 6 entries spanning about 6 s.
                        if (steadyWeights.Count < _CurrentSteadyMinCount || elapsedMs <= _CurrentSteadyMinTime)
                            steadyWeights.Insert(0, _ReceivedWeights[i]);
                        else if (elapsedMs > maxKeepTime)
                            _ReceivedWeights.RemoveAt(i);
                    }

                    // The Count > 0 test keeps a minimum count of zero from reaching the min/max
                    // scan with an empty window.
                    if (steadyWeights.Count >= _CurrentSteadyMinCount && steadyWeights.Count > 0)
                    {
                        // The scale's own steady flag can skip the spread check only when
                        // AlwaysEnough is set. Otherwise the spread check runs only if the newest
                        // reading reaches the threshold or the scale says it is steady. With the
                        // default threshold of -1, readings below -1 depend on the scale's flag.
                        if (IsFromScaleSteady() && _SteadyInformationFromScaleAlwaysEnough)
                            myReturn = true;
                        else if (lastWeight.ScaleWeight >= _SteadyInformationFromScaleNecessaryThreshold.ScaleWeight || IsFromScaleSteady())
                        {
                            double minWeight = lastWeight.ScaleWeight;
                            double maxWeight = lastWeight.ScaleWeight;
                            for (int i = 0; i < steadyWeights.Count; i++)
                            {
                                if (steadyWeights[i].ScaleWeight < minWeight)
                                    minWeight = steadyWeights[i].ScaleWeight;
                                if (steadyWeights[i].ScaleWeight > maxWeight)
                                    maxWeight = steadyWeights[i].ScaleWeight;
                            }
                            // The tolerance is a plus-or-minus band, so the allowed spread is
                            // twice the tolerance. With 0.01, readings from 10.00 to 10.02 count
                            // as steady, but 10.00 to 10.03 do not.
                            if (maxWeight - minWeight <= 2 * pSteadyToleranceScaleWeight)
                                myReturn = true;
                        }
                    }

                    if (lastWeight != null && flowRateReference != null)
                    {
                        // Gives weight units per minute. For example, 10 g gained over 1500 ms is
                        // 10 * 60000 / 1500 = 400 g/min. The result is negative when weight is
                        // being removed.
                        _CurrentScaleUnitPerMinuteFlowRate = (lastWeight.ScaleWeight - flowRateReference.ScaleWeight) * 60000
                            / (lastWeight.ReceivedDateTime - flowRateReference.ReceivedDateTime).TotalMilliseconds;
                        // The steady flow detector gets a sample only when a flow rate was
                        // computed, so it gets none until readings span _FlowRateSampleTime.
                        if (_IsDetectingSteadyFlowRate)
                            _DetectedSteadyFlowRate.Add(_CurrentScaleUnitPerMinuteFlowRate);
                    }
                }
                return myReturn;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gestisce l'invio del tare alla bilancia oppure la sua memorizzazione in virtuale
        /// </summary>
        protected virtual bool ManageSendTareToScale(bool pIsFirst)
        {
            bool myReturn = false;
            try
            {
                switch (_TareMode)
                {
                    case E_TareMode.Virtual:
                        // Virtual tare accumulates. A tare of 0 with 250 on the scale becomes 250,
                        // and a later reading of 250 reports 0. A second tare with 5 net showing
                        // raises the tare to 255.
                        _CurrentTareWeight.ScaleWeight += _CurrentWeight.ScaleWeight;
                        myReturn = true;
                        break;
                    default:
                        // In device mode the scale zeroes itself. The weight on the scale at the
                        // first send is recorded only so CurrentTotalWeight can add it back, and
                        // resends do not add it again.
                        if (pIsFirst)
                            _CurrentTareWeight.ScaleWeight += _CurrentWeight.ScaleWeight;
                        myReturn = SendTareToScale();
                        break;
                }
            }
            catch
            {
                // Any exception becomes a failed send, which Tare reports as Nak.
                myReturn = false;
            }
            return myReturn;
        }

        protected virtual bool SendTareToScale()
        {
            // With no device to talk to, the send reports success, so a device-mode tare goes on
            // to wait for a zero reading.
            return true;
        }

        protected virtual void OnAfterTareScale(hDefaultScalePCL.E_TareResult myReturn)
        {
        }

        protected virtual void OnBeforeTareScale()
        {
        }

        /// <summary>
        /// Imposta le variabili di stabilità correnti con quelle di default
        /// </summary>
        protected virtual void SetCurrentSteadyVariables()
        {
            try
            {
                // While a steady weight is being fetched, the caller's settings are kept.
                if (_ScaleStatus != hDefaultScalePCL.E_ScaleStatus.GettingSteadyWeight)
                {
                    _CurrentSteadyTolerance = _DefaultSteadyTolerance;
                    _CurrentSteadyMinTime = _DefaultSteadyMinTime;
                    _CurrentSteadyMinCount = _DefaultSteadyMinCount;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region Metodi privati
        /// <summary>
        /// Crea le variabili di base
        /// </summary>
        private void CreateVariables()
        {
            try
            {
                _TareTolerance = new Weight(this, 0.01);
                _CurrentWeight = new SteadyWeight(this, 0);
                _CurrentWeight.ReceivedDateTime = DateTime.MinValue;
                _DefaultSteadyTolerance = new Weight(this, 0.01);
                // A threshold of -1 lets any reading of -1 or more go through the spread check
                // without the scale's steady flag.
                _SteadyInformationFromScaleNecessaryThreshold = new Weight(this, -1);
                _CurrentSteadyTolerance = new Weight(this, 0.01);
                _ScaleUnit = Weight.GetGramsUnit();
                _PCUnit = Weight.GetGramsUnit();
                _DeviceUnit = Weight.GetGramsUnit();
                ResetCurrentTareWeight();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Viene chiamato quando scatta il timer di timeout di comunicazione
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _CommunicationTimeOutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Non ha ricevuto nuovi pesi dalla bilancia: comunico errore e resetto le verifiche
                // di peso stabile
                _SteadyInformationFromScaleCounter = 0;
                // The timer runs on a thread-pool thread and, with AutoReset, keeps firing every
                // interval while no reading arrives. During Connecting and SettingZero only the
                // steady counter is reset.
                if (this._ScaleStatus != hDefaultScalePCL.E_ScaleStatus.Connecting
                    && _ScaleStatus != hDefaultScalePCL.E_ScaleStatus.SettingZero)
                {
                    ScaleStatus = hDefaultScalePCL.E_ScaleStatus.COMunication_Error;
                    // The current weight value is kept, but it is no longer marked steady and the
                    // flow rate reads 0 until new readings arrive.
                    ResetReceived();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        #endregion


        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName]string pPropertyName = null)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }

    }
}
