using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using velveVex;

namespace hUnitConverter
{
    /// <summary>
    /// Class that represent a Unit composed by UnitBlocks
    /// </summary>
    public class Unit : IUnit
    {
        /// <summary>
        /// _Id: Numero identificativo dell'oggetto
        /// </summary>
        private int _Id;
        /// <summary>
        /// _Code: Stringa contenente il codice dell'unità di misura
        /// </summary>
        private string _Code = "";
        /// <summary>
        /// _Description: Stringa contenente la descrizione estesa dell'unità di misura
        /// </summary>
        private string _Description = "";
        /// <summary>
        /// _IsByWeight: Booleano che mi indica se l'unità di misura è a volume o a peso
        /// </summary>
        private bool _IsByWeight;
        /// <summary>
        /// _LockingSettingsAutomaticRefresh: Variabile booleana, se è vera blocca l'aggiornamento delle impostazioni
        /// </summary>
        private bool _LockingSettingsAutomaticRefresh;
        /// <summary>
        /// _CustomDecimalSeparator: Uso questo campo per cambiare il separatore dei decimali solo nella funzione che calcola il valore della stringa
        /// </summary>
        private string _CustomDecimalSeparator = "";
        /// <summary>
        /// _Blocks: Collection Dei Blocchi di misura dell'unità. Questi possono essere anche figli di altri blocchi
        /// </summary>
        protected ObservableCollection<IUnitBlock> _Blocks = new ObservableCollection<IUnitBlock>();
        /// <summary>
        /// _Number: Valore base dell'unità di misura (Quello in grado di essere trasformato nei vari blocchi)
        /// </summary>
        private double _Number = 0;
        /// <summary>
        /// _NumberSpecificWeight: Valore del peso specifico dell'unità a volume (Solo se IsByWeight=False)
        /// </summary>
        private double _NumberSpecificWeight = 1;
        /// <summary>
        /// LastSetNumberMode: Riferimento del tipo di modifica dell'ultima modifica del valore di Number
        /// </summary>
        private E_UnitSetNumberMode _LastSetNumberMode;
        /// <summary>
        /// _LockingValuesAutomaticRefresh: Variabile booleana, se è vera blocca l'aggiornamento del numero
        /// </summary>
        private bool _LockingValuesAutomaticRefresh = false;
        /// <summary>
        /// _Log: Logger nel quale scrivere le informazioni di debug, warning ed errori
        /// </summary>
        private ILog _Log = LogManager.GetLogger("hUnitConverter.Unit");

        /// <summary>
        /// OutputNFI: Formato dei numeri in fase di output
        /// </summary>
        internal System.Globalization.NumberFormatInfo OutputNFI = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;

        #region " COSTRUTTORE E INIZIALIZZATORE "

        /// <summary>
        /// Constructor
        /// </summary>
        public Unit()
        {
            // Only this constructor calls Initialize. The IUnitSettings constructor reaches
            // EraseBlocks through LoadFromSourceUnit, so overrides of Initialize do not run on
            // that path.
            Initialize();
        }

        /// <summary>
        /// Constructor from IUnitSettings
        /// </summary>
        /// <param name="pSourceSettings">IUnitSettings that contain source values</param>
        public Unit(IUnitSettings pSourceSettings)
        {
            try
            {
                // Only Id, Code, Description, IsByWeight and cloned blocks are taken from the
                // source. Number, NumberSpecificWeight and CustomDecimalSeparator keep their
                // defaults of 0, 1 and "".
                LoadFromSourceUnit(pSourceSettings);
            }
            catch (Exception er)
            {
                _Log.Error("Runtime error", er);
                throw;
            }
        }

        /// <summary>
        /// Prima inizializzazione
        /// </summary>
        protected virtual void Initialize()
        {
            EraseBlocks();
        }

        /// <summary>
        /// Eliminazione blocchi dell'unità
        /// </summary>
        private void EraseBlocks()
        {
            // The handler is removed and then added again, so repeated calls leave exactly one
            // subscription on the collection. Clear raises a Reset action, which
            // _Blocks_CollectionChanged ignores.
            try
            {
                if (Blocks != null)
                {
                    _Blocks.Clear();
                    // Remove collection eventHandler
                    try
                    {
                        _Blocks.CollectionChanged -= _Blocks_CollectionChanged;
                    }
                    catch { }
                }
                else
                    // Inizializzo il nuovo oggetto
                    Blocks = new ObservableCollection<IUnitBlock>();
                // Inizializzo i gestori di eventi del nuovo oggetto
                _Blocks.CollectionChanged += _Blocks_CollectionChanged;
            }
            catch (Exception er)
            {
                _Log.Error("Runtime error", er);
            }
        }

        #endregion

        #region " GESTIONE NOMI E ID "

        /// <summary>
        /// Id: Numero identificativo dell'oggetto
        /// </summary>
        public int Id
        {
            get { return _Id; }
            set
            {
                if (_Id != value)
                {
                    _Id = value;
                    OnPropertyChanged(nameof(Id), value);
                }
            }
        }

        /// <summary>
        /// Code: Stringa contenente il codice dell'unità di misura
        /// </summary>
        public string Code
        {
            get { return _Code; }
            set
            {
                if (_Code != value)
                {
                    _Code = value;
                    OnPropertyChanged(nameof(Code), value);
                }
            }
        }

        /// <summary>
        /// Description: Stringa contenente la descrizione estesa dell'unità di misura
        /// </summary>
        public string Description
        {
            get { return _Description; }
            set
            {
                if (_Description != value)
                {
                    _Description = value;
                    OnPropertyChanged(nameof(Description), value);
                }
            }
        }

        /// <summary>
        /// IsByWeight: Booleano che mi indica se l'unità di misura è a volume o a peso
        /// </summary>
        public bool IsByWeight
        {
            get { return _IsByWeight; }
            set
            {
                if (_IsByWeight != value)
                {
                    _IsByWeight = value;
                    OnPropertyChanged(nameof(IsByWeight), value);
                }
            }
        }

        /// <summary>
        /// CustomDecimalSeparator: Uso questo campo per cambiare il separatore dei decimali solo nella funzione che calcola il valore della stringa
        /// </summary>
        public string CustomDecimalSeparator
        {
            get { return _CustomDecimalSeparator; }
            set
            {
                if (_CustomDecimalSeparator != value)
                {
                    _CustomDecimalSeparator = value;
                    // Ridefinisco l'informazione di formattazione
                    if (_CustomDecimalSeparator == "")
                        OutputNFI = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
                    else
                    {
                        // The current culture's NumberFormatInfo can be read-only. Clone gives a
                        // writable copy, so changing the separator does not touch the culture. An
                        // empty separator goes back to the culture's own format.
                        OutputNFI = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone();
                        OutputNFI.NumberDecimalSeparator = _CustomDecimalSeparator;
                    }
                    OnPropertyChanged(nameof(CustomDecimalSeparator), _CustomDecimalSeparator);
                }
            }
        }

        #endregion

        #region " GESTIONE BLOCCHI "

        #region FUNZIONI PUBBLICHE

        /// <summary>
        /// Blocks: Collection Dei Blocchi di misura dell'unità. Questi possono essere anche figli di altri blocchi
        /// </summary>
        public ObservableCollection<IUnitBlock> Blocks
        {
            get { return _Blocks; }
            set
            {
                // Only blocks added after this assignment get Parent set by the handler. Blocks
                // already inside the new collection keep whatever Parent they had.
                if (_Blocks != value)
                {
                    // Remove collection eventHandler
                    _Blocks.CollectionChanged -= _Blocks_CollectionChanged;
                    _Blocks = value;
                    // Create collection eventHandler
                    _Blocks.CollectionChanged += _Blocks_CollectionChanged;
                    OnPropertyChanged(nameof(Blocks), null);
                }
            }
        }

        #endregion

        #endregion

        #region " AUTOMATISMI "

        #region SETTINGS

        /// <summary>
        /// LockingSettingsAutomaticRefresh: Variabile booleana, se è vera blocca l'aggiornamento delle impostazioni
        /// </summary>
        public bool LockingSettingsAutomaticRefresh
        {
            get { return _LockingSettingsAutomaticRefresh; }
            set
            {
                if (_LockingSettingsAutomaticRefresh != value)
                {
                    _LockingSettingsAutomaticRefresh = value;
                    foreach (IUnitBlock myUnitBlock in Blocks)
                        myUnitBlock.UnlockSettingsAutomaticRefresh(false);
                    OnPropertyChanged(nameof(LockingSettingsAutomaticRefresh), value);
                }
            }
        }

        /// <summary>
        /// Resolution: the Resolution of the entire Unit is the Resolution of the last UnitBlock
        /// </summary>
        public double Resolution
        {
            // The finest step is taken from the last block, and the value is 0 when there are no
            // blocks.
            get
            {
                if ((_Blocks != null) && (_Blocks.Count > 0))
                    return _Blocks.ElementAt(_Blocks.Count - 1).Resolution;
                return 0;
            }
        }

        /// <summary>
        /// LockSettingsAutomaticRefresh: Blocca l'aggiornamento automatico delle impostazioni
        /// </summary>
        public void LockSettingsAutomaticRefresh()
        {
            LockingSettingsAutomaticRefresh = true;
        }

        /// <summary>
        /// UnlockSettingsAutomaticRefresh: Sblocca l'aggiornamento automatico delle impostazioni
        /// </summary>
        public void UnlockSettingsAutomaticRefresh(bool pPerformRefresh)
        {
            LockingSettingsAutomaticRefresh = false;
            if (pPerformRefresh)
                RefreshSettings();
        }

        /// <summary>
        /// RefreshSettings: In grado di aggiornare tutte le proprietà delle impostazioni per ogni blocco
        /// </summary>
        public virtual void RefreshSettings()
        {
            if ((Blocks != null) && (Blocks.Count > 0))
                Blocks.ElementAt(0).RefreshSettings();
        }

        #endregion

        #region VALUES

        /// <summary>
        /// Number: Valore base dell'unità di misura (Quello in grado di essere trasformato nei vari blocchi)
        /// </summary>
        public double Number
        {
            get { return _Number; }
            set { SetNumberProperty(value, E_UnitSetNumberMode.Direct); }
        }

        /// <summary>
        /// LastSetNumberMode: Riferimento del tipo di modifica dell'ultima modifica del valore di Number
        /// </summary>
        public E_UnitSetNumberMode LastSetNumberMode
        {
            get { return _LastSetNumberMode; }
            set
            {
                if (_LastSetNumberMode != value)
                {
                    _LastSetNumberMode = value;
                    OnPropertyChanged(nameof(LastSetNumberMode), value);
                }
            }
        }

        /// <summary>
        /// SetNumberProperty: Metodo in grado di modificare correttamente le proprietà Number, Volume e Peso
        /// </summary>
        private void SetNumberProperty(double value, E_UnitSetNumberMode pSetMode)
        {
            // The mode is recorded even when the value does not change, so a later
            // NumberSpecificWeight change knows which quantity to keep fixed.
            LastSetNumberMode = pSetMode;
            if (_Number != value)
            {
                _Number = value;
                // Comunico il cambiamento ai blocchi
                if ((Blocks != null) && (Blocks.Count > 0))
                    Blocks.ElementAt(0).Number = value;
                // Propago l'informazione
                OnPropertyChanged(nameof(Number), value);
                // These properties are derived from Number and have no notification of their own,
                // so they are raised here.
                OnPropertyChanged(nameof(ViewFullString), null);
                OnPropertyChanged(nameof(ViewNumberWeight), null);
                OnPropertyChanged(nameof(ViewNumberRest), null);
                OnPropertyChanged(nameof(NumberVolume), null);
                OnPropertyChanged(nameof(NumberWeight), null);
            }
        }

        /// <summary>
        /// NumberVolume: Valore dell'unità di misura espresso a volume
        /// </summary>
        public double NumberVolume
        {
            get
            {
                try
                {
                    // Number holds a weight when IsByWeight is true. With Number 10 and
                    // NumberSpecificWeight 2, NumberVolume is 5, and setting NumberVolume to 5
                    // stores 10.
                    if (IsByWeight)
                        return Number / NumberSpecificWeight;
                    return Number;
                }
                catch (Exception er)
                {
                    _Log.Error("Runtime error", er);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (IsByWeight)
                        SetNumberProperty(value * NumberSpecificWeight, E_UnitSetNumberMode.ByVolume);
                    else
                        SetNumberProperty(value, E_UnitSetNumberMode.ByVolume);
                }
                catch (Exception er)
                {
                    _Log.Error("Runtime error", er);
                    throw;
                }
            }
        }

        /// <summary>
        /// NumberWeight: Valore dell'unità di misura espresso a peso
        /// </summary>
        public double NumberWeight
        {
            get
            {
                try
                {
                    // Number holds a volume when IsByWeight is false. With Number 10 and
                    // NumberSpecificWeight 2, NumberWeight is 20, and setting NumberWeight to 20
                    // stores 10.
                    if (IsByWeight)
                        return Number;
                    return Number * NumberSpecificWeight;
                }
                catch (Exception er)
                {
                    _Log.Error("Runtime error", er);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (IsByWeight)
                        SetNumberProperty(value, E_UnitSetNumberMode.ByWeight);
                    else
                        SetNumberProperty(value / NumberSpecificWeight, E_UnitSetNumberMode.ByWeight);
                }
                catch (Exception er)
                {
                    _Log.Error("Runtime error", er);
                    throw;
                }
            }
        }

        /// <summary>
        /// NumberSpecificWeight: Valore del peso specifico dell'unità a volume (Solo se IsByWeight=False)
        /// </summary>
        public double NumberSpecificWeight
        {
            get { return _NumberSpecificWeight; }
            set
            {
                // Zero, negative and NaN values are ignored without notice. This keeps the
                // divisions in NumberVolume and NumberWeight away from zero.
                if ((_NumberSpecificWeight != value) && (value > 0))
                {
                    double oldValue = _NumberSpecificWeight;
                    _NumberSpecificWeight = value;
                    OnPropertyChanged(nameof(NumberSpecificWeight), value);

                    // The quantity the user entered last stays fixed, and the other one follows
                    // the new specific weight. In Direct or Undefined mode, Number itself stays
                    // fixed.
                    switch (LastSetNumberMode)
                    {
                        // Se il modo di applicazione dell'ultima modifica di Number è il seguente
                        case E_UnitSetNumberMode.ByVolume:
                            // Take ByVolume by weight, Number 10, old weight 2 (volume 5), new
                            // weight 4. Number becomes 20 and the volume stays 5.
                            if (IsByWeight)
                                SetNumberProperty(Number * value / oldValue, E_UnitSetNumberMode.ByVolume);
                            else
                                OnPropertyChanged(nameof(NumberWeight), null);
                            break;
                        case E_UnitSetNumberMode.ByWeight:
                            // Take ByWeight by volume, Number 10, old weight 2 (weight 20), new
                            // weight 4. Number becomes 5 and the weight stays 20. The mode is
                            // passed again, so it is not changed to Direct.
                            if (IsByWeight)
                                OnPropertyChanged(nameof(NumberVolume), null);
                            else
                                SetNumberProperty(Number * oldValue / value, E_UnitSetNumberMode.ByWeight);
                            break;
                        case E_UnitSetNumberMode.Undefined:
                        case E_UnitSetNumberMode.Direct:
                        default:
                            if (IsByWeight)
                                OnPropertyChanged(nameof(NumberVolume), null);
                            else
                                OnPropertyChanged(nameof(NumberWeight), null);
                            break;
                    }
                }
            }
        }

        #endregion

        #region VIEW BLOCKS PROPERTY

        /// <summary>
        /// ViewFullString: Proprietà che costruisce la stringa usata per la visualizzazione
        /// </summary>
        public string ViewFullString
        {
            get
            {
                string myString = "";
                if (_Blocks != null)
                {
                    foreach (IUnitBlock myBlock in _Blocks)
                    {
                        // Blocks with an empty text are skipped. The rest are joined with single
                        // spaces.
                        if (myBlock.ViewFullString != "")
                            myString += myBlock.ViewFullString + " ";
                    }
                }
                return myString.Trim();
            }
            set
            {
                try
                {
                    if (_Blocks != null)
                    {
                        // Values are locked while the blocks receive their texts, so each block
                        // does not recompute on its own. The unlock skips the refresh because
                        // Number is set from the sum right after.
                        LockValuesAutomaticRefresh();
                        // Reimposto la stringa
                        string WorkedString = value.ToUpper();
                        WorkedString = WorkedString.Trim();
                        // Ciclo per ogni blocco alla ricerca della sua stringa
                        foreach (IUnitBlock myBlock in _Blocks)
                        {
                            string BlockSymbol = myBlock.Symbol.ToUpper();
                            // A block without a symbol is terminated by the next space.
                            if (BlockSymbol == "")
                                BlockSymbol = " ";
                            // Blocks are matched in collection order, and each match consumes its
                            // text. With symbols FT and IN, "5ft 3in" gives "5" to the first
                            // block. It gives "3" to the second, and the remainder is empty.
                            int SymbolIndex = WorkedString.IndexOf(BlockSymbol);
                            // Se il simbolo è presente
                            if (SymbolIndex >= 0)
                            {
                                myBlock.ViewNumberString = WorkedString.Substring(0, SymbolIndex).Trim();
                                WorkedString = WorkedString.Substring(SymbolIndex + BlockSymbol.Length).Trim();
                            }
                            // L'unica cosa legittima che posso fare se non trovo il blocco è mettere zero alle eventuali parti non presenti
                            else if ((_Blocks.IndexOf(myBlock) == _Blocks.Count - 1) && (myBlock.Symbol == ""))
                                myBlock.ViewNumberString = WorkedString;
                            else
                                myBlock.ViewNumberString = "";
                        }
                        // If the sum equals the current Number, SetNumberProperty does nothing.
                        // The blocks keep the parsed texts and no notifications are raised.
                        UnlockValuesAutomaticRefresh(false);
                        // Dopo aver aggiornato la stringa, aggiorno la Number-Base
                        Number = Blocks.Sum(myBlock => myBlock.ViewNumberWeight);
                    }
                }
                catch { throw; }
            }
        }

        /// <summary>
        /// ViewNumberWeight: Somma dei valori visualizzati dei vari blocchi
        /// </summary>
        public double ViewNumberWeight
        {
            get
            {
                if ((_Blocks != null) && (_Blocks.Count > 0))
                    return _Blocks.Sum(myBlock => myBlock.ViewNumberWeight);
                return 0d;
            }
        }

        /// <summary>
        /// ViewNumberRest: Proprietà in lettura della parte in virgola del valore massimo (Mantiene però il segno)
        /// </summary>
        public double ViewNumberRest
        {
            get
            {
                double myNumberRest = 0;
                IUnitBlock myLastUnitBlock = null;
                try
                {
                    // Last throws when no block matches or the collection is empty. The throw is
                    // swallowed, so the result is then 0.
                    myLastUnitBlock = _Blocks.Last(myBlock => (myBlock.Number != 0) || (myBlock.ViewNumberRest != 0));
                }
                catch { }
                if (myLastUnitBlock != null)
                    myNumberRest = myLastUnitBlock.ViewNumberRest;
                // Rounding to 8 decimals drops floating-point noise left by the block arithmetic.
                return Math.Round(myNumberRest, 8);
            }
        }

        #endregion

        #region VALUES

        /// <summary>
        /// LockingValuesAutomaticRefresh: Variabile booleana, se è vera blocca l'aggiornamento del numero
        /// </summary>
        public bool LockingValuesAutomaticRefresh
        {
            get { return _LockingValuesAutomaticRefresh; }
            set
            {
                if (_LockingValuesAutomaticRefresh != value)
                {
                    // Every block receives the same flag before this Unit's own field changes.
                    foreach (IUnitBlock myUnitBlock in _Blocks)
                        myUnitBlock.LockingValuesAutomaticRefresh = value;
                    _LockingValuesAutomaticRefresh = value;
                    OnPropertyChanged(nameof(LockingValuesAutomaticRefresh), value);
                }
            }
        }

        /// <summary>
        /// LockValuesAutomaticRefresh: Blocca l'aggiornamento automatico del numero
        /// </summary>
        public void LockValuesAutomaticRefresh()
        {
            LockingValuesAutomaticRefresh = true;
        }

        /// <summary>
        /// UnlockValuesAutomaticRefresh: Sblocca l'aggiornamento automatico del numero
        /// </summary>
        public void UnlockValuesAutomaticRefresh(bool pPerformRefresh)
        {
            LockingValuesAutomaticRefresh = false;
            if (pPerformRefresh)
                RefreshValues();
        }

        /// <summary>
        /// RefreshValues: In grado di aggiornare tutte le proprietà dei valori per ogni blocco
        /// </summary>
        public void RefreshValues()
        {
            // Comunico il cambiamento ai blocchi
            if ((_Blocks != null) && (_Blocks.Count > 0))
                _Blocks.ElementAt(0).RefreshValues();
        }

        #endregion

        /// <summary>
        /// Metodo che gestisce l'aggiornamento degli eventHandler del UnitBlock se avviene una modifica alla collection
        /// </summary>
        private void _Blocks_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Parent is only assigned on Add and Replace. Removed or cleared blocks keep their
            // reference to this Unit.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    if (e.NewItems != null) // Se ho aggiunto elementi -> Li metto in collegamento col padre
                        foreach (IUnitBlock myObject in e.NewItems)
                            myObject.Parent = this;
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region " EV. PROPERTY CHANGE "

        /// <summary>
        /// We implement the INotifyPropertyChanged interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Metodo che propaga l'evento di una modifica di una proprietà
        /// </summary>
        /// <param name="pPropertyName">nome della proprietà che ha subito la modifica</param>
        protected virtual void OnPropertyChanged(string pPropertyName, object pValue)
        {
            // Notifico l'avvenuto cambiamento
            if (PropertyChanged != null)
            {
                // Null values are not logged, so the derived-property notifications raised from
                // SetNumberProperty leave no debug lines. Nothing is logged when there are no
                // subscribers.
                if (pValue != null)
                    _Log.DebugFormat("PropertyChanged: {0}={1}", pPropertyName, pValue);
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }

        #endregion

        #region " CLONE E COPIA E INIZIALIZZO "

        /// <summary>
        /// Metodo che genera un clone dell'oggetto corrente
        /// </summary>
        public object Clone()
        {
            try
            {
                // MemberwiseClone copies every field, including Number, OutputNFI and the
                // PropertyChanged delegate. Subscribers of the original therefore also receive the
                // clone's notifications.
                IUnit myUnit = (IUnit)this.MemberwiseClone();
                ((IUnitSettings)myUnit).Blocks = new ObservableCollection<IUnitBlock>();
                // The clone needs its own collection before this call. LoadFromSourceUnit runs
                // EraseBlocks, which would otherwise clear the original's shared collection and
                // leave no blocks to copy.
                myUnit.LoadFromSourceUnit(this);
                return myUnit;
            }
            catch (Exception er)
            {
                _Log.Error("Runtime error", er);
                throw;
            }
        }

        /// <summary>
        /// Metodo che effettua l'assegnazione dei valori partendo da un'altra unità di misura
        /// </summary>
        public virtual void LoadFromSourceUnit(IUnitSettings pSourceSettings)
        {
            try
            {
                // Both locks are held while blocks are replaced, so blocks do not refresh one by
                // one. Settings are unlocked and refreshed before values.
                LockSettingsAutomaticRefresh();
                LockValuesAutomaticRefresh();
                // Erase the actual blocks
                EraseBlocks();
                // Set the UnitSettings parameters
                this.Id = pSourceSettings.Id;
                this.Code = pSourceSettings.Code;
                this.Description = pSourceSettings.Description;
                this.IsByWeight = pSourceSettings.IsByWeight;
                // Add blocks
                if (pSourceSettings.Blocks != null)
                    foreach (IUnitBlock myUnitBlock in pSourceSettings.Blocks)
                    {
                        // Each block is cloned, so the source Unit and this Unit never share block
                        // instances.
                        IUnitBlock newBlock = (IUnitBlock)myUnitBlock.Clone();
                        newBlock.Parent = this;
                        Blocks.Add(newBlock);
                    }
                UnlockSettingsAutomaticRefresh(true);
                UnlockValuesAutomaticRefresh(true);
            }
            catch (Exception er)
            {
                _Log.Error("Runtime error", er);
                throw;
            }
        }

        #endregion
    }
}
