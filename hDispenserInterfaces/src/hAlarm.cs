using velveVex;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;


namespace hDispenserInterfaces
{																	  
    /// <summary>
    /// An alarm whose on/off state is set directly or derived from flag sources. Switching state
    /// raises events and runs the registered on or off callbacks. CreateAlarmEvent takes a snapshot
    /// of the alarm, with blocking and critical state optionally decided by delegates.
    /// </summary>
    public class hAlarm : IAlarm, IBaseAlarm, INotifyPropertyChanged, IDisposable
    {
        #region IAlarm Members
        
        protected ILog _Log;
        public hAlarm()
        {
            try
            {
                // The logger is named after the runtime type, so subclasses log under their own
                // name.
                _Log = LogManager.GetLogger(this.GetType().Name);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// -1 is the ID until one is assigned.
        /// </summary>
        private int _ID = -1;

        public int ID
        {
            get { return _ID; }
            set 
            {
                if (value != _ID)
                {
                    _ID = value;
                    OnPropertyChanged("ID");
                }
            }
        }
        private bool _IsOn;

        public virtual bool IsOn
        {
            get { return _IsOn; }
            set 
            {
                // All effects below run only on a real transition. Setting the current value again
                // does nothing.
                if (value != _IsOn)
                {
                    _IsOn = value;
                    // The timestamp is set before any notification, so handlers already read the
                    // new LastIsOnChanged. It uses local time.
                    _LastIsOnChanged = DateTime.Now;
                    OnPropertyChanged("IsOn");
                    OnPropertyChanged("LastIsOnChanged");
                    // The on/off callbacks run last, after both PropertyChanged notifications.
                    OnIsOnChanged();
                }
            }
        }

        private string _Code = "";

        public string Code
        {
            get { return _Code; }
            set
            {
                if (value != _Code)
                {
                    _Code = value;
                    OnPropertyChanged("Code");
                }
            }
        }

        private string _DisplayName = "";
        public string DisplayName
        {
            get
            {
                // Falls back to Code when the display name is null or empty.
                if (!string.IsNullOrEmpty(_DisplayName))
                    return _DisplayName;
                else
                    return _Code;
            }
            set
            {
                if (value != _DisplayName)
                {
                    _DisplayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        private E_AlarmType _Type;

        public E_AlarmType Type
        {
            get { return _Type; }
            set
            {
                if (value != _Type)
                {
                    _Type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        private bool _IsBlocking;

        public bool IsBlocking
        {
            get { return _IsBlocking; }
            set
            {
                if (value != _IsBlocking)
                {
                    _IsBlocking = value;
                    OnPropertyChanged("IsBlocking");
                }
            }
        }

        /// <summary>
        /// Stays at DateTime.MinValue until IsOn changes for the first time. Only the IsOn setter
        /// writes it.
        /// </summary>
        private DateTime _LastIsOnChanged = DateTime.MinValue;

        public virtual DateTime LastIsOnChanged
        {
            get { return _LastIsOnChanged; }
        }

        #region Sources
        /// <summary>
        /// Lista contenente le sorgenti che scatenano il flag di allarme
        /// </summary>
        protected List<IAlarmFlagSource> _Sources;

        /// <summary>
        /// Funzione da chiamare per determinare se questo allarme è bloccante
        /// </summary>
        protected Func<IAlarm, bool> _IsBlockingMethod;

        /// <summary>
        /// Funzione da chiamare per determinare se questa istanza può o meno essere impostata critica. Se nullo
        /// E_AlarmType non viene impostata
        /// </summary>
        protected Func<IAlarm, bool> _IsCriticalMethod;
        #endregion

        private string _Note = "";

        public string Note
        {
            get { return _Note; }
            set
            {
                if (_Note != value)
                {
                    _Note = value;
                    OnPropertyChanged("Note");
                }
            }
        }

        public bool HasNote
        {
            // Treats both null and empty as having no note.
            get { return (this.Note != null) && (this.Note != ""); }
        }

        private E_AlarmSourceType _SourceType;

        public E_AlarmSourceType SourceType
        {
            get { return _SourceType; }
            set
            {
                if (_SourceType != value)
                {
                    _SourceType = value;
                    OnPropertyChanged("SourceType");
                }
            }
        }

        /// <summary>
        /// Defaults to true.
        /// </summary>
        private bool _RaiseAlarmEventOnChanges = true;

        public bool RaiseAlarmEventOnChanges
        {
            get { return _RaiseAlarmEventOnChanges; }
            set
            {
                if (_RaiseAlarmEventOnChanges != value)
                {
                    _RaiseAlarmEventOnChanges = value;
                    OnPropertyChanged("RaiseAlarmEventOnChanges");
                }
            }
        }

        /// <summary>
        /// Imposta la funzione da chiamare per il check del Blocking. Se null il Blocking non viene controllato
        /// </summary>
        /// <param name="pIsBlockingFunction">Is Blocking funciton</param>
        public void SetIsBlockingMethod(Func<IAlarm, bool> pIsBlockingFunction)
        {
            try
            {
                _IsBlockingMethod = pIsBlockingFunction;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Imposta la funzione da chiamare per il check che l'enumerativo sia da impostare critico
        /// </summary>
        /// <param name="pIsCriticalFunction">Is Critical function</param>
        public void SetIsCriticalMethod(Func<IAlarm, bool> pIsCriticalFunction)
        {
            try
            {
                _IsCriticalMethod = pIsCriticalFunction;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Imposta la funzione da chiamare per il check del Blocking e dell'Enumerativo
        /// </summary>
        /// <param name="pIsCriticalAndBlockingFunction">A function that return true if the alarms is Critical & Blocking</param>
        public void SetIsCriticalAndBlockingMethod(Func<IAlarm, bool> pIsCriticalAndBlockingFunction)
        {
            try
            {
                // Both fields hold the same delegate. CreateAlarmEvent detects this and derives
                // the critical type from the blocking result instead of calling the delegate a
                // second time.
                _IsBlockingMethod = pIsCriticalAndBlockingFunction;
                _IsCriticalMethod = pIsCriticalAndBlockingFunction;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Lista dei metodi da chiamare quando l'allarme passa ad on (flag su on)
        /// </summary>
        protected List<Action<IAlarm>> _IsOnMethods;

        /// <summary>
        /// Aggiunge un metodo alla lista dei metodi da chiamare quando l'allarme passa ad on (flag su on)
        /// </summary>
        /// <param name="pIsOnAction">Metodo da aggiungere alla lista</param>
        public void AddIsOnMethod(Action<IAlarm> pIsOnAction)
        {
            try
            {
                // A null action is ignored, and the list is created on first use. Duplicates are
                // allowed, so an action added twice runs twice.
                if (pIsOnAction != null)
                {
                    if (_IsOnMethods == null)
                        _IsOnMethods = new List<Action<IAlarm>>();

                    _IsOnMethods.Add(pIsOnAction);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Lista dei metodi da chiamare quando l'allarme passa ad off (flag su off)
        /// </summary>
        protected List<Action<IAlarm>> _IsOffMethods;

        /// <summary>
        /// Aggiunge un metodo alla lista dei metodi da chiamare quando l'allarme passa ad off (flag su off)
        /// </summary>
        /// <param name="pIsOffAction">Metodo da aggiungere alla lista</param>
        public void AddIsOffMethod(Action<IAlarm> pIsOffAction)
        {
            try
            {
                if (pIsOffAction != null)
                {
                    if (_IsOffMethods == null)
                        _IsOffMethods = new List<Action<IAlarm>>();

                    _IsOffMethods.Add(pIsOffAction);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Rimuove un metodo dalla lista dei metodi da chiamare quando l'allarme passa ad on (flag su on)
        /// </summary>
        /// <param name="pIsOnAction">Metodo da rimuovere dalla lista</param>
        public void RemoveIsOnMethod(Action<IAlarm> pIsOnAction)
        {
            try
            {
                // List.Remove drops only the first matching occurrence. Any error is silently
                // swallowed.
                if (pIsOnAction != null && _IsOnMethods != null)
                    _IsOnMethods.Remove(pIsOnAction);
            }
            catch 
            {}
        }

        /// <summary>
        /// Rimuove un metodo dalla lista dei metodi da chiamare quando l'allarme passa ad off (flag su off)
        /// </summary>
        /// <param name="pIsOffAction">Metodo da rimuovere dalla lista</param>
        public void RemoveIsOffMethod(Action<IAlarm> pIsOffAction)
        {
            try
            {
                if (pIsOffAction != null && _IsOffMethods != null)
                    _IsOffMethods.Remove(pIsOffAction);
            }
            catch
            {}
        }

        public virtual object Clone()
        {
            // This is a shallow copy. The clone shares the sources list, the callback lists, the
            // delegates, the logger and the current event subscribers with the original.
            return this.MemberwiseClone();
        }
        #endregion

        // Interfaccia IBaseAlarm
        #region IBaseAlarm Members

        /// <summary>
        /// Aggiunge una sorgente da cui prendere il flag di allarme
        /// </summary>
        /// <param name="pSource">Sorgente di allarme da aggiungere</param>
        public void AddFlagSource(IAlarmFlagSource pSource)
        {
            try
            {
                if (pSource != null)
                {
                    // A null source is ignored, and the list is created on first use.
                    if (_Sources == null)
                        _Sources = new List<IAlarmFlagSource>();

                    // The parent is set before the source joins the list. SourceType switches to
                    // FlagSource and is not reset by ClearFlagOnSources.
                    pSource.Parent = this;
                    _Sources.Add(pSource);

                    this.SourceType = E_AlarmSourceType.FlagSource;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Pulisce la lista delle sorgenti di allarmi impostate
        /// </summary>
        public void ClearFlagOnSources()
        {
            try
            {
                // The list stays non-null and empty after clearing, so the next CheckFlagSources
                // finds no active source and sets IsOn to false.
                if (_Sources != null)
                    _Sources.Clear();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public IEnumerable<IAlarmFlagSource> GetFlagSources()
        {
            try
            {
                // Returns null if no source was ever added. Otherwise it returns the live list,
                // not a copy.
                return _Sources;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public IAlarmEvent CreateAlarmEvent()
        {
            try
            {
                // Stamps the event with local time.
                return this.CreateAlarmEvent(DateTime.Now);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Metodo che crea un oggetto di Evento dell'allarme
        /// </summary>
        /// <param name="pEventDateTime"></param>
        /// <returns></returns>
        public IAlarmEvent CreateAlarmEvent(DateTime pEventDateTime)
        {
            try
            {
                // Copies the alarm's current fields. IsBlocking and Type may still be overridden
                // by the delegates below.
                hAlarmEvent ev = new hAlarmEvent()
                {
                    DateTime = pEventDateTime,
                    Code = this.Code,
                    DisplayName = this.DisplayName,
                    ID = this.ID,
                    IsBlocking = this.IsBlocking,
                    Status = this.IsOn ? E_AlarmStatus.OnIssued : E_AlarmStatus.OffIssued,
                    Note = this.Note,
                    SourceType = this.SourceType,
                    Type = this.Type,
                    IsLastEventForThisAlarm = true,
                    BaseAlarm = this
                };

                // checking blocking 
                if (_IsBlockingMethod != null)
                    ev.IsBlocking = this._IsBlockingMethod(this);

                // chekcing enumerativo
                if (this.Type != E_AlarmType.Critical && _IsCriticalMethod != null)
                {
                    // Delegate Equals compares both target and method. Two separately created
                    // delegates for the same method on the same target are therefore also treated
                    // as the shared case.
                    if (this._IsBlockingMethod != null && this._IsCriticalMethod.Equals(_IsBlockingMethod))
                    {
                        if (ev.IsBlocking)
                            ev.Type = E_AlarmType.Critical;
                    }
                    else
                        if (this._IsCriticalMethod(this))
                            ev.Type = E_AlarmType.Critical;
                }

                return ev;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Verifica le sorgenti di allarme e imposta lo stato in base ad esse. Restituisce anche questo valore.
        /// </summary>
        /// <returns>Valore di allarme (IsOn)</returns>
        public bool CheckFlagSources()
        {
            // With no sources, IsOn is left untouched and its current value is returned.
            bool ret = this._IsOn;
            try
            {
                if (_Sources != null)
                {
                    // The alarm is on if any source reports on. FirstOrDefault stops at the first
                    // one that does, so sources after it are not queried.
                    ret = (this._Sources.FirstOrDefault<IAlarmFlagSource>(myItem => myItem.GetFlagOnSource()) != null);
                    this.IsOn = ret;
                }
            }
            catch (Exception ex)
            {
                // On an error the method returns false, while IsOn may keep its previous value.
                ret = false;
                _Log.Error("Runtime error", ex);
            }

            return ret;
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }
        public event EventHandler IsOnChanged;
        protected virtual void OnIsOnChanged()
        {
            try
            {
                // IsOnChanged fires before the callbacks. An exception from a handler is caught
                // below, and the callbacks are then skipped.
                if (IsOnChanged != null)
                    IsOnChanged(this, EventArgs.Empty);

                // This reads IsOn again, so a handler that flips the state changes which list
                // runs. Any flip also re-enters this method through the setter.
                if (IsOn)
                {
                    if (this._IsOnMethods != null && this._IsOnMethods.Count > 0)
                        // chiamo i metodi
                        foreach (var myItem in _IsOnMethods)
                            myItem(this);
                }
                else
                {
                    if (this._IsOffMethods != null && this._IsOffMethods.Count > 0)
                        // chiamo i metodi
                        foreach (var myItem in _IsOffMethods)
                            myItem(this);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the IsOn setter that called this
                // method always completes.
                _Log.Error("Runtime error", ex);
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only the callback lists and the delegates are released. Sources and event
                // subscribers are kept.
                if (disposing)
                {
                    try
                    {
                        // clear actions lists
                        _IsOnMethods = null;
                        _IsOffMethods = null;

                        // clean method references
                        _IsBlockingMethod = null;
                        _IsCriticalMethod = null;
                    }
                    catch { }
                }

                // Nothing checks this flag elsewhere, so the Add methods still work after disposal
                // and recreate the lists.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
