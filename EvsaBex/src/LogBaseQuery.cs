using System;
using System.Collections.Generic;

namespace EvsaBex
{
    /// <summary> Base class for quering log files</summary> 
    public class LogBaseQuery
    {
        /// <summary> Indicates if the query was aborted by the user or because an error occurred</summary> 
        protected bool _Aborted=false;

        /// <summary> Indicates that the formulas inside log files should to be processed</summary> 
        protected bool _ProcessFormulas = true;

        private ProcessFileEventHendler eventProcessFilesEnd;
        private QueryProcessingEventHandler eventProcessProgress;

        public LogBaseQuery()
        {
            // Runs before any derived constructor body, so an override sees derived field
            // initializers but not values set in derived constructors.
            OnInitialize();
        }

        /// <summary> Indicates that the formulas inside log files should to be processed</summary> 
        public bool ProcessFormulas
        {
            get { return _ProcessFormulas; }
            set { _ProcessFormulas = value; }
        }

        public bool Aborted
        {
            get { return _Aborted; }
            set { _Aborted = value; }
        }

        /// <summary> Execute the file processing and raise events during the process </summary> 
        /// <param name="pFiles">Files to process</param> 
        /// <param name="pSelectedPeriod">Selected log period by user</param> 
        /// <remarks>Raise events (Initialize, ProcessingRow, Warnings, Errors, etc)</remarks>  
        public virtual void ProcessFiles(List<LogPeriod> pFiles, LogPeriod pSelectedPeriod)
        {
            try
            {
                // A previous abort must not stop a new run.
                _Aborted = false; // Reset the abort flag

                foreach (LogPeriod _File in pFiles)  // Loop all the files
                {
                    try
                    {
                        // Abort is checked only between files; once started, a file is read to its
                        // last row.
                        if (_Aborted)
                        {
                            break;
                        }

                        // The constructor create the object and open the parsing the file 
                        LogFile _LogFile = new LogFile(_File.FileInformation.FullName,pSelectedPeriod);

                        OnProgressStart();
                        if (_LogFile.Rows.Count >= 0)
                        {
                            List<LogRowDispenserFamily> _FormulaRows;
                            bool _ManagingFormula;

                            _FormulaRows = new List<LogRowDispenserFamily>();
                            _ManagingFormula = false;


                            foreach (LogRowBase _Row in _LogFile.Rows) // Loop all the rows of the file
                            {

                                // Every row reaches OnProcessingRow first, whether or not it
                                // belongs to a formula.
                                OnProcessingRow(_Row, _File); // Process the row

                                if (_ProcessFormulas)
                                {
                                    // Two-state grouping: outside a formula only a start row
                                    // matters; inside, dispensing rows accumulate until any other
                                    // row closes the group.
                                    if (_ManagingFormula)
                                    {
                                        // Any row other than a dispensing row closes the formula and processes it
                                        if (_Row is LogRowDispenserDispensed)
                                        {
                                            _FormulaRows.Add((LogRowDispenserDispensed)_Row);
                                        }
                                        else if (_Row is LogRowDispenserDispensingEvent)
                                        {
                                            _FormulaRows.Add((LogRowDispenserDispensingEvent)_Row);
                                        }
                                        else
                                        {
                                            // Only an end row is kept in the group; any other
                                            // closing row, including a new start row, is not added
                                            // and does not open a new formula.
                                            if (_Row is LogRowDispenserEndFormula)
                                            {
                                                _FormulaRows.Add((LogRowDispenserEndFormula)_Row);
                                            }
                                            _ManagingFormula = false;

                                            OnProcessingFormulas(new LogRowsDispenserCompleteFormula(_FormulaRows), _File);

                                            // Emptied after each close, so the end-of-file check
                                            // below does not report the same formula twice.
                                            _FormulaRows = new List<LogRowDispenserFamily>(); // Reset formula rows list
                                        }

                                    }
                                    else
                                    {
                                        // If the row is a start formula, start a new formula
                                        if (_Row is LogRowDispenserStartFormula)
                                        {
                                            // Begins with the start row so every reported formula
                                            // starts with it.
                                            _FormulaRows = new List<LogRowDispenserFamily>();
                                            _FormulaRows.Add((LogRowDispenserStartFormula)_Row);
                                            _ManagingFormula = true;
                                        }
                                    }
                                }


                                // IndexOf scans the list for every row and returns the first match
                                // for duplicates. Example: file 2 of 4 at row 50 of 200 gives 50%
                                // files and 25% rows.
                                OnProgress(pFiles.IndexOf(_File) + 1,
                                                pFiles.Count,
                                                _LogFile.Rows.IndexOf(_Row) + 1,
                                                _LogFile.Rows.Count);
                            }
                            // A formula still open when the file ends is reported without an end
                            // row.
                            if (_ProcessFormulas && _FormulaRows.Count > 0)
                            {
                                OnProcessingFormulas(new LogRowsDispenserCompleteFormula(_FormulaRows), _File);
                            }
                        }

                    }
                    catch
                    {
                        // An error on a single file aborts the run
                        _Aborted = true;
                    }
                }

                // The 100% progress event is sent only on a run that was not aborted.
                if (!_Aborted)
                {
                    OnProgressComplete();
                }

                // Raised on every run; handlers tell an abort apart by
                // ProcessFileEventArgs.Aborted.
                OnProcessFilesEnd();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary> Method executed before start the process</summary> 
        protected virtual void OnInitialize()
        {
        }


        /// <summary> Method executed during formula processing </summary> 
        protected virtual void OnProcessingFormulas(LogRowsDispenserCompleteFormula pCompleteFormula, LogPeriod pFile)
        {
        }

        /// <summary> Method executed during row processing </summary> 
        protected virtual void OnProcessingRow(LogRowBase pRow, LogPeriod pFile)
        {
        }

        /// <summary> Abort the process </summary> 
        public virtual void AbortProcessFile()
        {
            _Aborted = true;
        }

        #region "events"

        /// <summary> Called when the process finished </summary> 
        public event ProcessFileEventHendler ProcessFilesEnd
        {
            add { eventProcessFilesEnd += value; }
            remove { eventProcessFilesEnd -= value; }
        }

        /// <summary> Raise a ProcessFilesEnd event</summary> 
        protected virtual void OnProcessFilesEnd()
        {
            if (eventProcessFilesEnd != null)
            {
                eventProcessFilesEnd(this, new ProcessFileEventArgs(this._Aborted));
            }
        }

        /// <summary> Called when a progress message occurs </summary> 
        public event QueryProcessingEventHandler Progress
        {
            add { eventProcessProgress += value; }
            remove { eventProcessProgress -= value; }
        }

        /// <summary> Raise a Progress event </summary> 
        protected virtual void OnProgress(QueryProcessingEventArgs e)
        {
            if (eventProcessProgress != null)
            {
                eventProcessProgress(this, e);
            }
        }

        protected virtual void OnProgress(int pCurrentFile, int pFileCount)
        {
            try
            {
                OnProgress(pCurrentFile, pFileCount, 0, 0);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary> Raise a Progress event (by parameter) </summary> 
        protected virtual void OnProgress(int pCurrentFile, int pFileCount, int pCurrentRow, int pRowCount)
        {
            try
            {
                QueryProcessingEventArgs e = new QueryProcessingEventArgs();

                // Zero counts would divide by zero; the percentage then keeps the args' default
                // value.
                if (pFileCount != 0)
                {
                    e.ProgressBarFilesPercValue = pCurrentFile * 100.0 / pFileCount;
                }

                if (pRowCount != 0)
                {
                    e.ProgressBarRowsPercValue = pCurrentRow * 100.0 / pRowCount;
                }

                OnProgress(e);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        protected virtual void OnProgressComplete()
        {
            try
            {
                OnProgress(new QueryProcessingEventArgs(100.0, 100.0));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected virtual void OnProgressStart()
        {
            try
            {
                OnProgress(new QueryProcessingEventArgs(0.0, 0.0));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        #endregion
    }

    /// <summary> Base class for quering log files obtaining use statistics information </summary> 
    public class LogUseStatisticsBaseQuery : LogBaseQuery
    {
        /// <summary> Default constructor</summary> 
        /// <remarks>Calls LogUseStatisticsBaseQuery(bool pManageCustomers) with default parameter as true</remarks>
        public LogUseStatisticsBaseQuery() : this(true) { }
      
        /// <summary>
        /// Initialized before the constructor body, because the ManageCustomers setter writes into
        /// this collection.
        /// </summary>
        protected UseStatisticCollection _Statistics = new UseStatisticCollection();

        /// <summary> Constructor of the class</summary> 
        /// <param name="pManageCustomers">If the results must manage independently by Customer Folders.</param>
        public LogUseStatisticsBaseQuery(bool pManageCustomers)
        {
            ManageCustomers = pManageCustomers;
        }

        /// <summary> Calculated statistics</summary> 
        /// <remarks>If ManageCustomers is true, then the _Statistics member is a compound collection of UseStatisticsCollections with the SPKey that correspond to every customer:
        /// _Statistics[0]["@@TEST_SERVICE.TEST_PLU"];</remarks> 
        public virtual UseStatisticCollection Statistics
        {
            get { return _Statistics; }
            set { _Statistics = value; }
        }

        /// <summary> Managing mode of results </summary> 
        /// <remarks>See Statistics property</remarks> 
        public virtual bool ManageCustomers
        {
            // The mode lives on the collection, so assigning a new Statistics also replaces the
            // mode.
            get { return _Statistics.ManageCustomers; }
            set { _Statistics.ManageCustomers = value; }
        }
    }

    /// <summary> Statistic for the use of a product (single statistic) </summary>
    public class UseStatisticItem : ICloneable
    {
        private double _QtyMl;
        private double _QtyG;
        private int _UseCount;
        private string _Code="";

        /// <summary> Empty constructor </summary>
        public UseStatisticItem() {}

        /// <summary> Parameter constructor </summary> 
        /// <param name="pCode">Product code</param>
        public UseStatisticItem(string pCode) : this(pCode, 0d, 0d, 0, true) { } 

        /// <summary> Parameter constructor </summary> 
        /// <param name="pCode">Product code</param>
        /// <param name="pMl">Quantity in mililiters</param>
        /// <param name="pG">Quantity in grams</param>
        public UseStatisticItem(string pCode, double pMl , double pG) : this(pCode, pMl, pG, 1, true) {} 

        /// <summary> Parameter constructor </summary> 
        /// <param name="pCode">Product code</param>
        /// <param name="pMl">Quantity in mililiters, per one use (pQuantityPerOneUse to true)</param>
        /// <param name="pG">Quantity in grams, per one use (pQuantityPerOneUse to true)</param>
        /// <param name="pUses">Number of uses</param>
        public UseStatisticItem(string pCode, double pMl, double pG, int pUses)
            : this(pCode, pMl, pG, pUses, true) { }

        /// <summary> Parameter constructor </summary> 
        /// <param name="pCode">Product code</param>
        /// <param name="pMl">Quantity in mililiters</param>
        /// <param name="pG">Quantity in grams</param>
        /// <param name="pUses">Number of uses</param>
        /// <param name="pQuantityPerOneUse">If the quantity are for one use or total</param>
        public UseStatisticItem(string pCode, double pMl, double pG, int pUses, bool pQuantityPerOneUse)
        {
            try
            {
                _Code = pCode;
                this.AddUse(pMl, pG, pUses, pQuantityPerOneUse);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary> Product code </summary> 
        public string Code
        {
            get { return _Code; }
            set { _Code = value; }
        }

        /// <summary> Total quantity in mililiters </summary> 
        public double QtyMl
        {
            get { return _QtyMl; }
            set { _QtyMl = value; }
        }

        /// <summary> Total quantity in grams </summary> 
        public double QtyG
        {
            get { return _QtyG; }
            set { _QtyG = value; }
        }

        /// <summary> Number of uses </summary> 
        public int UseCount
        {
            get { return _UseCount; }
            set { _UseCount = value; }
        }

        /// <summary> Add one use </summary> 
        public void AddUse(double pMl, double pG)
        {
            try
            {
                AddUse(pMl, pG, 1, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary> Add multiple use </summary> 
        public void AddUse(double pMl, double pG, int pUses)
        {
            try
            {
                AddUse(pMl, pG, pUses, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary> Add multiple use with quantity per one use </summary> 
        public void AddUse(double pMl, double pG, int pUses, bool pQuantityPerOneUse)
        {
            try
            {
                // When both quantities are zero, nothing changes, including the use count.
                if (pMl != 0 || pG != 0)
                {
                    // Example: 2.5 ml for 4 uses adds 10 ml and 4 uses; when the quantity is a
                    // total, 2.5 ml is added once with 4 uses.
                    if (pQuantityPerOneUse)  // The quantity is sum for every use.
                    {
                        _QtyMl += (pMl * pUses);
                        _QtyG += (pG * pUses);
                    }
                    else
                    {
                        _QtyMl += pMl;
                        _QtyG += pG;
                    }

                    _UseCount += pUses;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary> Clone the object</summary> 
        public object Clone()
        {
            try
            {
                // A shallow copy is independent here because every field is a value type or an
                // immutable string.
                return this.MemberwiseClone();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }

    /// <summary> Collection of UseStatisticsItem </summary> 
    public class FilteredUseStatisticCollection : UseStatisticCollection
    {
        private UseStatisticCollection.E_FilterType _Type;
        private string _Filter="";

        /// <summary> Empty constructor </summary>
        public FilteredUseStatisticCollection() {}

        /// <summary> Use statistic filtration </summary>
        /// <param name="pFilter">Filter condition</param>
        /// <param name="pType">Filtration type</param> 
        public FilteredUseStatisticCollection(string pFilter, UseStatisticCollection.E_FilterType pType):this(pFilter, pType, null){}

        /// <summary> Use statistic filtration </summary>
        /// <param name="pFilter">Filter condition</param>
        /// <param name="pType">Filtration type</param> 
        /// <param name="pBaseClass">Extract the base property values (customer details) from this class</param> 
        public FilteredUseStatisticCollection(string pFilter, UseStatisticCollection.E_FilterType pType, UseStatisticCollection pBaseClass)
        {
            _Filter = pFilter;
            _Type = pType;
            // Without a base collection, the customer details and mode keep their defaults.
            if (pBaseClass != null)
            {
                this.CustomerFolderName = pBaseClass.CustomerFolderName;
                this.LinkedCustomer = pBaseClass.LinkedCustomer;
                this.ManageCustomers = pBaseClass.ManageCustomers;
            }
        }

        /// <summary> Filter condition </summary> 
        public string Filter
        {
            get { return _Filter; }
            set { _Filter = value; }
        }

        /// <summary> Filtration type </summary> 
        public UseStatisticCollection.E_FilterType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }
    }

    /// <summary> Collection of UseStatisticsCollection keyed by CustomerName property </summary> 
    public class CustomerUseStatisticCollection : System.Collections.ObjectModel.KeyedCollection<string, UseStatisticCollection>, ICloneable
    {
        protected override string GetKeyForItem(UseStatisticCollection item)
        {
            // Keys are upper-cased, so every lookup through this class ignores case; the
            // conversion uses the current culture.
            return item.CustomerFolderName.ToUpper();
        }

        public int IndexOf(string pCustomerFoderName)
        {
            try
            {
                // A missing key or a null name throws, which is reported as -1.
                UseStatisticCollection _Item = this[pCustomerFoderName.ToUpper()];

                return this.IndexOf(_Item);
            }
            catch
            {
                return -1;
            }
        }

        public bool ExistKey(string pCustomerFoderName)
        {
            try
            {
                return (this.IndexOf(pCustomerFoderName) >= 0);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Hides the base indexer so every key is upper-cased; the setter only replaces an existing
        /// customer and never adds one.
        /// </summary>
        public new UseStatisticCollection this[string pCustomerFoderName]
        {
            get
            {

                return base[pCustomerFoderName.ToUpper()];
            }
            set
            {
                try
                {

                    int _ItemIndex = this.IndexOf(pCustomerFoderName);
                    if (_ItemIndex >= 0)
                    {
                        // Setting by position lets KeyedCollection update its key map from the new
                        // item's folder name.
                        this[_ItemIndex] = value;
                    }
                    else
                    {
                        throw new System.Collections.Generic.KeyNotFoundException();
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public void RemoveEmptyItems()
        {
            try
            {
                // Walks backwards so RemoveAt does not shift indexes still to be visited.
                for (int _CustomerCollectionIndex = this.Count - 1; _CustomerCollectionIndex >= 0; _CustomerCollectionIndex--)
                {

                    if (this[_CustomerCollectionIndex].Count == 0)
                    {
                        this.RemoveAt(_CustomerCollectionIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public object Clone()
        {
            CustomerUseStatisticCollection _Clone;
            try
            {
                _Clone = new CustomerUseStatisticCollection();

                foreach (UseStatisticCollection _Collection in this)
                {
                    // Each customer collection is cloned on its own, and its key is computed again
                    // from its folder name when added.
                    _Clone.Add((UseStatisticCollection)_Collection.Clone());
                }

                return _Clone;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
    }

    /// <summary> Event args for use in ProcessFileEventHendler </summary> 
    public class ProcessFileEventArgs : System.EventArgs
    {
        /// <summary> If the event is called after process abort </summary> 
        public bool Aborted = false;

        /// <summary> Default constructor </summary> 
        public ProcessFileEventArgs() { }

        /// <summary> Parameter constructor </summary>
        /// <param name="pAborted">If the event is called after process abort</param> 
        public ProcessFileEventArgs(bool pAborted)
        {
            Aborted = pAborted;
        }
    }
}
