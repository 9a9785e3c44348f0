/*
 * Tracks the colorant level of one canister and reads and writes that state as XML. The stored
 * value _WithoutReservationCurrentLevel is the base level. CurrentLevel subtracts what open
 * dispense reservations have already dispensed, NotReservedCurrentLevel subtracts what they hold
 * back, and AvailableLevel also subtracts the canister's minimum level. Reservations are added
 * before a dispense and committed afterwards, which moves their dispensed amount into the stored
 * level. Fill-up, set-level and gram variants all end in writes to the stored level, and each
 * change raises a chain of notifications for the derived properties. Initialize supplies the
 * parent canister, logger and storage file, and most members depend on that parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using velveVex;
using hStorageManagementPCL;
using System.Xml.Linq;

namespace hDispenserInterfaces
{
    public class hCanisterLocalData : hStorableBaseItem, ICanisterLocalData, IDisposable
    {
        #region Private Properties

        ICanister _Parent = null;
        /// <summary>
        /// Stored level in ml, before any reservation is subtracted; every other level property is
        /// computed from this value.
        /// </summary>
        double _WithoutReservationCurrentLevel = 0;
        int _TotalSteps = 0;
        string _CurrentBatch = "";
        DateTime _LastMovementDateTime = DateTime.MinValue;
        /// <summary>
        /// Subtracted from the capacity when CurrentLevel is set above capacity, then reset to
        /// zero.
        /// </summary>
        double _LastDosedMl = 0;
        /// <summary>
        /// Set whenever CurrentBatch raises a change and cleared after loading from or writing to
        /// XML, so it reports a batch change since the last load or save.
        /// </summary>
        bool _BatchChanged = false;
        /// <summary>
        /// Open dispense reservations; each one lowers the level views until CommitReservation
        /// removes it.
        /// </summary>
        List<IDispensingCanItemCircuit> _Reservations = new List<IDispensingCanItemCircuit>();
        /// <summary>
        /// Guards the stored level and both reservation lists; it is public, so code outside this
        /// class can lock on it too.
        /// </summary>
        public object _LockObject = new object();
        /// <summary>
        /// Fill-up reservations made during a dispense; they are only kept and removed here and
        /// never change the level.
        /// </summary>
        List<ICanisterFillUpDuringDispenseReservation> _FillUpDuringDispenseReservations = new List<ICanisterFillUpDuringDispenseReservation>();
        /// <summary>
        /// This initial instance is the one the constructor registers with AddChild.
        /// </summary>
        ICanisterLastFillUpData _LastFillUp = new hCanisterLastFillUpData();
        bool _FillUpEnabledByLevelSensor = true;

        #endregion

        #region Public Properties

        /// <summary>
        /// Becomes true when CurrentBatch changes and false again after FromXElement or ToXElement.
        /// </summary>
        public bool BatchChanged
        {
            get { return _BatchChanged; }
        }

        #endregion

        #region (ICanisterLocalData) Properties

        public ICanister Parent
        {
            get
            { return _Parent; }
            set
            {
                // A new parent only raises a change notification; the file name and path set by
                // Initialize stay as they are.
                if (value != _Parent)
                {
                    _Parent = value;
                    this.OnPropertyChanged("Parent");
                }
            }
        }

        /// <summary>
        /// Example: stored 500 ml, one open reservation requiring 120 ml with 30 dispensed, minimum
        /// 50: not reserved 500 - 120 = 380, available 380 - 50 = 330. A negative result becomes 0.
        /// </summary>
        public double AvailableLevel
        {
            get
            {
                try
                {
                    double myAvailableLevel = 0;

                    // GetSettings returns null without a parent, so this line then throws.
                    myAvailableLevel = NotReservedCurrentLevel - this.GetSettings().MinimumLevel;
                    if (myAvailableLevel < 0)
                    {
                        myAvailableLevel = 0;
                    }

                    return myAvailableLevel;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }


        /// <summary>
        /// CurrentRoundedLevel= current level of canister with rounded value (2 decimal digits). Sola lettura
        /// </summary>
        public double CurrentRoundedLevel
        {
            get 
            {
                double myCurrentRoundedLevel = 0;

                try
                {
                    // Errors are logged and 0 is returned instead of being passed on.
                    myCurrentRoundedLevel = Math.Round(this.CurrentLevel, 2);
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                
                return myCurrentRoundedLevel;
            }
        }

        /// <summary>
        /// NotReservedCurrentLevel= current level of canister in Ml without any reserved amount
        /// </summary>
        public double NotReservedCurrentLevel
        {
            get
            {
                try
                {
                    lock (_LockObject)
                    {
                        // Each reservation counts with the larger of its required and dispensed
                        // ml, so an overrun holds back what actually left. Example: stored 400,
                        // reservations (100 required, 20 dispensed) and (50 required, 70
                        // dispensed) give 400 - 100 - 70 = 230. The result never drops below 0.
                        return Math.Max(0, (this._WithoutReservationCurrentLevel - this._Reservations.Sum(myItem => Math.Max(myItem.Amount.RequiredAmount.Ml, myItem.Amount.DispensedAmount.Ml))));
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);

                    throw;
                }
            }
        }

        /// <summary>
        /// CurrentLevel= current level of canister in Ml without any reservation. Internal Set.
        /// </summary>
        public double WithoutReservationCurrentLevel
        {
            get { return _WithoutReservationCurrentLevel; }
            // Only code in the same assembly can write the stored level; negative values are
            // clamped to 0.
            internal set
            {
                if (value < 0)
                {
                    value = 0;
                }

                // The notification is raised only on a real change and outside the lock.
                if (_WithoutReservationCurrentLevel != value)
                {
                    lock (_LockObject)
                    {
                        _WithoutReservationCurrentLevel = value;
                    }
                    this.OnPropertyChanged("WithoutReservationCurrentLevel");
                }
            }
        }

        /// <summary>
        /// CurrentLevel= current level of canister in Ml. Support Set.
        /// </summary>
        public virtual double CurrentLevel
        {
            get 
            {
                double myCurrentLevel = 0;

                try
                {
                    // Without a parent, or when the canister is not associated, the level reads as
                    // 0 whatever is stored.
                    if (_Parent != null && _Parent.Association.IsNotAssociated == false)
                    {
                        lock (_LockObject)
                        {
                            // Only the dispensed part of each open reservation is subtracted, so
                            // this is what is physically left. Example: stored 500 with 40 ml
                            // dispensed so far by an open reservation gives 460.
                            myCurrentLevel = Math.Max(0, (this._WithoutReservationCurrentLevel - this._Reservations.Sum(myItem => myItem.Amount.DispensedAmount.Ml)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }

                return myCurrentLevel;
            }
            set 
            {
                // The new value is applied as a difference from the reservation-adjusted level, so
                // amounts already dispensed by open reservations stay subtracted. Example: stored
                // 500, 40 dispensed, current 460; setting 300 adds -160, giving stored 340 and
                // current 300.
                double myCurrentLevel = CurrentLevel;
                if (value != myCurrentLevel)
                {
                    lock (_LockObject)
                    {
                        if (_Parent != null)
                        {
                            ICanisterSettings mySettings = GetSettings();
                            // A value above capacity becomes capacity minus _LastDosedMl. That
                            // field is then reset, so the reduction applies only once.
                            if (value > mySettings.Capacity)
                            {
                                value = mySettings.Capacity - _LastDosedMl;
                                _LastDosedMl = 0;
                            }
                        }

                        // The setter takes the same lock again; C# locks are reentrant on one
                        // thread, so this does not block.
                        this.WithoutReservationCurrentLevel += (value - myCurrentLevel);
                    }
                }
            }

        }

        /// <summary>
        /// CurrentLevelG= current level of canister in G.
        /// </summary>
        public double CurrentLevelG
        {
            get
            {
                try
                {
                    // Ml times the specific weight from GetSw. Example: 200 ml with weight 1.5 is
                    // 300 g; the setter divides back, so 300 g becomes 200 ml.
                    return CurrentLevel * GetSw();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            set
            {
                try
                {
                    CurrentLevel = value / GetSw();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public double CurrentLevelPerc
        {
            set
            {
                try
                {
                    // Percent is clamped to 0..100, then converted against the capacity. Example:
                    // 40 with capacity 2000 ml sets 800 ml.
                    if (value < 0)
                    {
                        value = 0;
                    }
                    if (value > 100)
                    {
                        value = 100;
                    }
                    this.CurrentLevel = value * this.GetSettings().Capacity / 100;
                }
                catch
                {
                    throw;
                }
            }

            get
            {
                // Rounded to two decimals. Example: 800 ml of 2000 ml reads as 40.
                return Math.Round(((this.CurrentLevel * 100) / GetSettings().Capacity), 2);
            }
        }

        /// <summary>
        /// TotalSteps= total canisters motor steps counter
        /// </summary>
        public int TotalSteps
        {
            get { return _TotalSteps; }
            set
            {
                // Like the other simple setters here, a notification is raised only when the value
                // changes.
                if (value != _TotalSteps)
                {
                    _TotalSteps = value;
                    this.OnPropertyChanged("TotalSteps");
                }
            }
        }

        /// <summary>
        /// Current batch
        /// </summary>
        public string CurrentBatch 
        {
            get { return _CurrentBatch; }
            set
            {
                if (value != _CurrentBatch)
                {
                    _CurrentBatch = value;
                    this.OnPropertyChanged("CurrentBatch");
                }
            }
        }

        /// <summary>
        /// Returns the Level status of canister: No Level Status = 0, Alarm if Level beyond the min Level = Min Level (-1), Warning if is between the Warining Level and Min Level =  Warning Level (-1), Ok if is greater than Warning Level
        /// </summary>
        public E_CanisterLevelStatus LevelStatus
        {
            get
            {
                // Unknown is returned when the settings can't be read, for example without a
                // parent.
                E_CanisterLevelStatus myStatus = E_CanisterLevelStatus.Unknown;

                try
                {
                    ICanisterSettings mySettings = GetSettings();
                    // Minimum is checked first, so a level at or below minimum is Alarm even
                    // though it is also below warning. Example: minimum 100, warning 300: 100
                    // gives Alarm, 250 Warning, 301 Ok.
                    if (this.CurrentLevel <= mySettings.MinimumLevel)
                    {
                        myStatus = E_CanisterLevelStatus.Alarm;
                    }
                    else if (this.CurrentLevel <= mySettings.WarningLevel)
                    {
                        myStatus = E_CanisterLevelStatus.Warning;
                    }
                    else
                    {
                        myStatus = E_CanisterLevelStatus.Ok;
                    }
                }
                catch (Exception ex)
                {
                    myStatus = E_CanisterLevelStatus.Unknown;
                    _Log.Error("Runtime error", ex);
                }
                return myStatus;
            }
        }

        /// <summary>
        /// Last movement time, from which keep track of the time from last movement (updated after every dispensing)
        /// </summary>
        public DateTime LastMovementDateTime
        {
            // DateTime.MinValue means no movement was recorded, which GetTimeFromLastMovement
            // reads as zero elapsed time.
            get { return _LastMovementDateTime; }
            set
            {
                if (value != _LastMovementDateTime)
                {
                    _LastMovementDateTime = value;
                    this.OnPropertyChanged("LastMovementDateTime");
                }
            }
        }

        /// <summary>
        /// Last fill up with which I have determined the level in CurrentLevel
        /// </summary>
        public ICanisterLastFillUpData LastFillUp
        {
            get { return _LastFillUp; }
            set
            {
                if (_LastFillUp != value)
                {
                    _LastFillUp = value;
                    this.OnPropertyChanged("LastFillUp");
                }
            }
        }

        public bool FillUpEnabledByLevelSensor
        {
            get { return _FillUpEnabledByLevelSensor; }
            set
            {
                if (value != _FillUpEnabledByLevelSensor)
                {
                    _FillUpEnabledByLevelSensor = value;
                    this.OnPropertyChanged("FillUpEnabledByLevelSensor");
                }
            }
        }

        #endregion

        #region Constructors

        public hCanisterLocalData()
        {
            // Registers the initial LastFillUp object with the base item through AddChild.
            this.AddChild(LastFillUp);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns null when no parent is set; callers that read a setting from the result then
        /// throw.
        /// </summary>
        ICanisterSettings GetSettings()
        {
            try
            {
                ICanisterSettings mySettings = null;
                if (_Parent != null)
                {
                    mySettings = _Parent.Settings;
                }

                return mySettings;

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns 1 when there is no parent, no association, a weight of 0 or below, or an error.
        /// With 1, gram conversions give the same numbers as ml.
        /// </summary>
        double GetSw()
        {
            double result = 1;
        
            try
            {
                if (_Parent != null && _Parent.Association != null && _Parent.Association.ColorantSW > 0)
                {
                    result = _Parent.Association.ColorantSW;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                result = 1;
            }

            return result;
        }

        #endregion

        #region Public Methods

        public void HasDispensed(ICircuit pCircuit, double pMl)
        {
            try
            {
                lock (_LockObject)
                {
                    // A circuit that holds a reservation is counted later, at CommitReservation;
                    // subtracting here as well would count the same ml twice. Example: stored 500,
                    // an unreserved circuit dispenses 20, stored becomes 480.
                    if (_Reservations.FirstOrDefault(myItem => myItem.Circuit.Equals(pCircuit)) == null)
                    {
                        this.WithoutReservationCurrentLevel -= pMl;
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
        /// FillUp aggiunge quanto indicato alla quantita del colorante. Restituisce la quantita finale di colorante nel canister.
        /// </summary>
        /// <param name="pMl"></param>
        public double FillUp(double pMl)
        {
            // An empty batch leaves the current batch unchanged.
            return FillUp(pMl, "");
        }

        /// <summary>
        /// FillUp aggiunge quanto indicato alla quantita del colorante. Restituisce la quantita finale di colorante nel canister.
        /// </summary>
        /// <param name="pMl"></param>
        /// <param name="pCurrentBatch"></param>
        /// <returns></returns>
        public double FillUp(double pMl, string pCurrentBatch)
        {

            try
            {
                double myReducedFillUp = pMl;
                // Reductions apply only to positive amounts and only when fill-up settings exist.
                // The percentage is taken first, then the fixed ml. Example: 1000 ml with 2% and 5
                // ml adds 1000 - 20 - 5 = 975 ml.
                if (pMl > 0)
                {
                    if (_Parent?.Settings?.FillUpSettings != null)
                    {
                        //Riduco se richiesto da parametri della macchina
                        myReducedFillUp = pMl - (_Parent.Settings.FillUpSettings.AutomaticReductionPerc * pMl / 100);
                        myReducedFillUp -= _Parent.Settings.FillUpSettings.AutomaticReduction;
                    }
                }

                // Goes through the stored-level setter, so the result is clamped at 0 and
                // notifications follow.
                this.WithoutReservationCurrentLevel += myReducedFillUp;

                // The record keeps the reduced amount actually added. Its date has no time of day,
                // and the previous batch is read before the batch is replaced.
                LastFillUp.FillUpType = E_CanisterFillUpType.FillUp;
                LastFillUp.Date = DateTime.Now.Date;
                LastFillUp.PreviousBatch = CurrentBatch;
                LastFillUp.AmountMl = myReducedFillUp;

                if (pMl > 0)
                {
                    // The unreduced request is kept for the next fill-up, and only when it was
                    // positive.
                    LastFillUp.AmountMlForNextFillUp = pMl;
                }

                if (pCurrentBatch != "")
                {
                    CurrentBatch = pCurrentBatch;
                }

                // Without a parent this line throws after the level and record have already
                // changed; the catch below only logs it.
                _Log.InfoFormat("FillUp: Canister={0}, AmountMl={1:f1}, ReducedAmountMl={2:f1}, CurrentLevel={3:f1}, CurrentBatch={4}, PreviousBatch={5}", _Parent.Number, pMl, myReducedFillUp, CurrentLevel, CurrentBatch, LastFillUp.PreviousBatch);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            // Returns the reservation-adjusted level, not the stored one, even after an error.
            return CurrentLevel;
        }

        /// <summary>
        /// FillUpG aggiunge quanto indicato alla quantita del colorante. Restituisce la quantita finale di colorante nel canister.
        /// </summary>
        /// <param name="pG"></param>
        /// <returns></returns>
        public double FillUpG(double pG)
        {
            try
            {
                return FillUpG(pG, "");
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// FillUpG aggiunge quanto indicato alla quantita del colorante. Restituisce la quantita finale di colorante nel canister.
        /// </summary>
        /// <param name="pG"></param>
        /// <param name="pCurrentBatch"></param>
        /// <returns></returns>
        public double FillUpG(double pG, string pCurrentBatch)
        {
            try
            {
                double mySw = GetSw();

                // Grams become ml for the fill-up, and the returned level becomes grams again.
                // Example: weight 1.25, 500 g fills 400 ml; a resulting 1200 ml returns 1500 g.
                return FillUp(pG / mySw, pCurrentBatch) * mySw;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// SetLevel setta quanto indicato alla quantita del colorante. Restituisce la quantita finale di colorante nel canister.
        /// </summary>
        /// <param name="pMl"></param>
        /// <returns></returns>
        public double SetLevel(double pMl)
        {
            return SetLevel(pMl, "");
        }

        /// <summary>
        /// SetLevel setta quanto indicato alla quantita del colorante. Restituisce la quantita finale di colorante nel canister.
        /// </summary>
        /// <param name="pMl"></param>
        /// <param name="pCurrentBatch"></param>
        /// <returns></returns>
        public double SetLevel(double pMl, string pCurrentBatch)
        {
            try
            {
                // The record is written before the level, with the requested amount; the capacity
                // cap in the CurrentLevel setter can make the real level differ, which the return
                // value shows.
                LastFillUp.FillUpType = E_CanisterFillUpType.Set;
                LastFillUp.Date = DateTime.Now.Date;
                LastFillUp.PreviousBatch = CurrentBatch;
                LastFillUp.AmountMl = pMl;

                CurrentLevel = pMl;

                if (pCurrentBatch != "")
                {
                    CurrentBatch = pCurrentBatch;
                }

                _Log.InfoFormat("SetLevel: Canister={0}, AmountMl={1:f1}, CurrentLevel={2:f1}, CurrentBatch={3}, PreviousBatch={4}", _Parent.Number, pMl, CurrentLevel, CurrentBatch, LastFillUp.PreviousBatch);

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return CurrentLevel;
        }

        /// <summary>
        /// SetLevelG setta quanto indicato alla quantita del colorante. Restituisce la quantita finale di colorante nel canister.
        /// </summary>
        /// <param name="pG"></param>
        /// <returns></returns>
        public double SetLevelG(double pG)
        {
            return SetLevelG(pG, "");
        }

        /// <summary>
        /// SetLevelG setta quanto indicato alla quantita del colorante. Restituisce la quantita finale di colorante nel canister.
        /// </summary>
        /// <param name="pG"></param>
        /// <param name="pCurrentBatch"></param>
        /// <returns></returns>
        public double SetLevelG(double pG, string pCurrentBatch)
        {
            // Grams become ml with the specific weight, e.g. 300 g at 1.5 sets 200 ml.
            return SetLevel(pG / GetSw(), pCurrentBatch);
        }

        /// <summary>
        /// SetLevelFull setta il livello a capacita massima del canister. Restituisce il livello corrente nel canister.
        /// </summary>
        /// <returns></returns>
        public double SetLevelFull()
        {
            return SetLevelFull("");
        }

        /// <summary>
        /// SetLevelFull setta il livello a capacita massima del canister. Restituisce il livello corrente nel canister.
        /// </summary>
        /// <param name="pCurrentBatch"></param>
        /// <returns></returns>
        public double SetLevelFull(string pCurrentBatch)
        {
            try
            {
                // Capacity is not above capacity, so the setter applies no _LastDosedMl reduction
                // here. Without a parent the error is only logged and the level is unchanged.
                SetLevel(GetSettings().Capacity, pCurrentBatch);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return CurrentLevel;
        }

        /// <summary>
        /// SetLevelEmpty setta il livello del canister a 0. Restituisce il livello corrente nel canister.
        /// </summary>
        /// <returns></returns>
        public double SetLevelEmpty()
        {
            return SetLevelEmpty("");
        }

        /// <summary>
        /// SetLevelEmpty setta il livello del canister a 0. Restituisce il livello corrente nel canister.
        /// </summary>
        /// <param name="pCurrentBatch"></param>
        /// <returns></returns>
        public double SetLevelEmpty(string pCurrentBatch)
        {
            try
            {
                // Because the level is set as a difference, open reservations keep their dispensed
                // amount in the stored level. Example: stored 500 with 40 dispensed: current 460,
                // set 0, stored 40. Committing later brings stored to 0.
                SetLevel(0, pCurrentBatch);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return CurrentLevel;
        }

        /// <summary>
        /// Restituisce true se il erogazione per il colorante e possibile. Nel caso il colorante sia in stato di alarm restituisce false
        /// </summary>
        /// <returns></returns>
        public bool CanDispense()
        {
            // With 0 requested, this still needs an available level strictly above 0.
            return CanDispense(0);
        }

        /// <summary>
        /// Restituisce true se il erogazione per il colorante e possibile. Nel caso il colorante sia in stato di alarm o se il colorante non è sufficiente per l'erogazione richiesta restituisce false
        /// </summary>
        /// <returns></returns>
        public virtual bool CanDispense(double pML)
        {
            bool myReturnValue = false;

            try
            {
                // The comparison is strict. Example: with 100 ml available, 99.9 passes and 100
                // fails. An alarm status blocks any request, and errors give false.
                if (LevelStatus != E_CanisterLevelStatus.Alarm && AvailableLevel - pML > 0)
                {
                    myReturnValue = true;
                }
            }
            catch (Exception ex)
            {
                myReturnValue = false;
                _Log.Error("Runtime error", ex);
            }

            return myReturnValue;
        }
        
        public void Initialize(ICanister pParent)
        {
            // The logger is set before the try block so that the catch can log.
            _Log = LogManager.GetLogger(this.ClassName);

            try
            {
                _Parent = pParent;
                // The file name uses the one-based index, e.g. index 0 gives "L1" followed by
                // _FileExtension.
                this.FileName = "L" + (_Parent.Index + 1).ToString() + _FileExtension;
                // The storage path is asked from the object three Parent steps up from this item.
                this.FilePath = this._Parent.Parent.Parent.GetPathForSection(E_StorableItemSection.Local, E_StorableItemSectionOwner.Canisters, true);

                _Log.DebugFormat("New instance: Local data of canister {0}", _Parent.Index + 1);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public void AddReservation(IDispensingCanItemCircuit pReservation)
        {
            try
            {
                lock (_LockObject)
                {
                    // Duplicates and recirculation reservations are ignored. Once added, the
                    // required amount counts in NotReservedCurrentLevel, and the dispensed amount
                    // counts in CurrentLevel as it grows.
                    if (_Reservations.Contains(pReservation) == false && pReservation.IsRecirculation == false)
                    {
                        _Reservations.Add(pReservation);
                        _Log.DebugFormat("Reservation added: Circuit={0}, Ml={1}, TotalReservation={2}", pReservation.Circuit.Settings.PumpNumber, pReservation.Amount.RequiredAmount.Ml, _Reservations.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public void CommitReservation(IDispensingCanItemCircuit pReservation)
        {
            try
            {
                lock (_LockObject)
                {
                    // Unknown reservations are ignored, so a second commit of the same reservation
                    // changes nothing.
                    if (_Reservations.Contains(pReservation))
                    {
                        _Reservations.Remove(pReservation);

                        if (pReservation.IsRecirculation == false)
                        {
                            // The dispensed ml was already subtracted in CurrentLevel, so moving
                            // it into the stored level leaves CurrentLevel unchanged. Example:
                            // stored 500, 40 dispensed, current 460; after commit, stored 460 and
                            // current 460.
                            this.WithoutReservationCurrentLevel -= pReservation.Amount.DispensedAmount.Ml;

                            //Se è un-de-association non genera variazione di CurrentLevel - ma comunque deve generare la scrittura
                            if (pReservation.Amount.DispensedAmount.Ml.Equals(0))
                            {
                                // The stored-level setter raises nothing when the value does not
                                // change. NotReservedCurrentLevel still changes, because the
                                // required amount is no longer held back.
                                this.OnPropertyChanged("WithoutReservationCurrentLevel");
                            }

                            _Log.DebugFormat("Reservation committed: Circuit={0}, Ml={1}, TotalReservation={2}", pReservation.Circuit.Settings.PumpNumber, pReservation.Amount.DispensedAmount.Ml, _Reservations.Count);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public IEnumerable<IDispensingCanItemCircuit> GetReservations()
        {
            try
            {
                // Returns the list field itself, so callers see later additions and removals.
                return this._Reservations;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public TimeSpan GetTimeFromLastMovement
        {
            get
            {
                TimeSpan myTimeSpan = new TimeSpan(0);

                try
                {
                    // Zero when no movement is recorded; otherwise the time since then by the
                    // local clock.
                    if (_LastMovementDateTime != DateTime.MinValue)
                    {
                        myTimeSpan = DateTime.Now - _LastMovementDateTime;
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }

                return myTimeSpan;
            }
        }

        public void AddFillUpDuringDispenseReservation(ICanisterFillUpDuringDispenseReservation pReservation)
        {
            try
            {
                lock (_LockObject)
                {
                    // Reservations without a can item are not stored but are still logged. The
                    // same reservation can be added more than once.
                    if (pReservation.ReservedCanItem != null)
                    {
                        this._FillUpDuringDispenseReservations.Add(pReservation);
                    }
                    _Log.DebugFormat("FillUpDuringDispenseReservation added: ColorantCode={0}, Type={1}, Amount={2}, ByWeight={3}, TotalReservation={4}", pReservation.ReservedCanItem?.ComponentInfo != null ? pReservation.ReservedCanItem.ComponentInfo.ColorantCode : "", pReservation.AmountType, pReservation.FillUpStaticAmount, pReservation.IsFillUpStaticAmountByWeight, _FillUpDuringDispenseReservations.Count);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public void CommitFillUpDuringDispenseReservation(IDispensingCanItem pCanItem)
        {
            try
            {
                lock (_LockObject)
                {
                    // The lookup returns a copy, so removing items inside the loop does not change
                    // the sequence being read. The lock is taken again in the called methods,
                    // which is allowed on the same thread.
                    IEnumerable<ICanisterFillUpDuringDispenseReservation> myReservations = GetFillUpDuringDispenseReservations(pCanItem);
                    if (myReservations != null)
                    {
                        foreach (ICanisterFillUpDuringDispenseReservation myReservation in myReservations)
                        {
                            CommitFillUpDuringDispenseReservation(myReservation);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public void CommitFillUpDuringDispenseReservation(ICanisterFillUpDuringDispenseReservation pReservation)
        {
            try
            {
                lock (_LockObject)
                {
                    // List.Remove removes one occurrence only, so a reservation added twice needs
                    // two commits.
                    if (this._FillUpDuringDispenseReservations.Contains(pReservation))
                    {
                        this._FillUpDuringDispenseReservations.Remove(pReservation);
                        _Log.DebugFormat("FillUpDuringDispenseReservation committed: ColorantCode={0}, Type={1}, Amount={2}, ByWeight={3}, TotalReservation={4}", pReservation.ReservedCanItem.ComponentInfo != null ? pReservation.ReservedCanItem.ComponentInfo.ColorantCode : "", pReservation.AmountType, pReservation.FillUpStaticAmount, pReservation.IsFillUpStaticAmountByWeight, _FillUpDuringDispenseReservations.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public IEnumerable<ICanisterFillUpDuringDispenseReservation> GetFillUpDuringDispenseReservations()
        {
            try
            {
                lock (_LockObject)
                {
                    // The lock covers only handing out the reference; the caller gets the list
                    // field itself.
                    return this._FillUpDuringDispenseReservations;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public IEnumerable<ICanisterFillUpDuringDispenseReservation> GetFillUpDuringDispenseReservations(IDispensingCanItem pCanItem)
        {
            try
            {
                lock (_LockObject)
                {
                    // Matching compares references with ==, and the result is a copy made under
                    // the lock.
                    return this._FillUpDuringDispenseReservations.Where(item => item.ReservedCanItem == pCanItem).ToList();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public void ClearFillUpDuringDispenseReservations()
        {
            try
            {
                lock (_LockObject)
                {
                    this._FillUpDuringDispenseReservations.Clear();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        #endregion

        #region Common

        public override bool OnPropertyChanged(string pPropertyName)
        {
            bool myReturnValue = base.OnPropertyChanged(pPropertyName);

            // A change of the stored level notifies the three levels built on it. The CurrentLevel
            // notification then calls this method again, which notifies rounded, percent, gram and
            // status.
            if (pPropertyName.Equals("WithoutReservationCurrentLevel"))
            {
                this.OnPropertyChanged("CurrentLevel");
                this.OnPropertyChanged("NotReservedCurrentLevel");
                this.OnPropertyChanged("AvailableLevel");
            }

            //Notifico modifica anche delle proprietà calcolate dipendenti
            if (pPropertyName.Equals("CurrentLevel"))
            {
                this.OnPropertyChanged("CurrentRoundedLevel");
                this.OnPropertyChanged("CurrentLevelPerc");
                this.OnPropertyChanged("CurrentLevelG");
                this.OnPropertyChanged("LevelStatus");
            }

            // Any batch change, including the one made when loading, sets the flag; loading clears
            // it again afterwards.
            if (pPropertyName.Equals("CurrentBatch"))
            {
                _BatchChanged = true;
            }

            return myReturnValue;
        }

        public override bool FromXElement(XElement pArgs)
        {
            bool myReturnValue = false;

            try
            {
                XElement myRootElement = pArgs;

                // Accepts either the element for this class or a parent that contains a child
                // named after the class.
                if (pArgs.Name.LocalName.Equals(this.ClassName) == false)
                {
                    myRootElement = pArgs.Element(this.ClassName);
                }
                //if CurrentLevel of XML is missing, 0 is assigned to avoid exception
                CurrentLevel = ((double?)myRootElement.Element("CurrentLevel")).HasValue ? (double)myRootElement.Element("CurrentLevel") : 0;
                // A missing element here makes the cast throw; the method then returns false, and
                // the level already applied stays.
                LastMovementDateTime = (DateTime)myRootElement.Element("LastMovementDateTime");
                TotalSteps = (int)myRootElement.Element("TotalSteps");
                // A missing batch element gives null.
                CurrentBatch = (string)myRootElement.Element("CurrentBatch");

                XElement myLastFillUpElement = myRootElement.Element("LastFillUp");
                if (myLastFillUpElement != null)
                {
                    LastFillUp.FromXElement(myLastFillUpElement);
                }
                // Cleared last, because setting CurrentBatch above has just set it.
                _BatchChanged = false;

                myReturnValue = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myReturnValue = false;
            }

            return myReturnValue;
        }

        public override XElement ToXElement()
        {
            XElement myReturnElement = null;

            try
            {
                // Writes the reservation-adjusted level, not the stored one. When read back
                // through the CurrentLevel setter, that value is applied as a difference from the
                // current level.
                myReturnElement = new XElement(this.ClassName,
                    new XElement("CurrentLevel", this.CurrentLevel), 
                    new XElement("LastMovementDateTime", _LastMovementDateTime), 
                    new XElement("TotalSteps", _TotalSteps), 
                    new XElement("CurrentBatch", _CurrentBatch),
                    new XElement("LastFillUp", LastFillUp.ToXElement()));
                
                // Creating the XML counts as saving the batch, so the flag is cleared; on error,
                // null is returned instead.
                _BatchChanged = false;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myReturnElement = null;
            }

            return myReturnElement;
        }

        #endregion

        public void Dispose()
        {
            try
            {
                // Only the batch field is cleared, without a change notification.
                _CurrentBatch = null;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
    }
}
