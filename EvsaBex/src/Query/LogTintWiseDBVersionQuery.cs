/*
 * Collects the database version reported by each customer. Each database connection row in the
 * scanned files maps the customer to the row's version; the customer is named by the customer list
 * when one is loaded, or else by the file's folder. Only the first version seen per customer is
 * kept, and a count records how many customers hold each version. ProcessFiles walks the files
 * from last to first, feeds each row to OnProcessingRow, reports progress and stops after the
 * first file that throws. FindLinkedCustomers can then swap each dictionary value for the customer
 * name looked up by its key.
 */
using System;
using System.Collections.Generic;

namespace EvsaBex.Query
{
    public class LogTintWiseDBVersionQuery : LogUseStatisticsBaseQuery
    {
        #region Class members definitions
        private LogCustomerList _Customers;

        /// <summary>
        /// Maps customer key to version; row processing adds each key once and never updates it.
        /// </summary>
        private Dictionary<string, string> _DatabaseVersionDic = new Dictionary<string, string>();
        /// <summary>
        /// Maps each version to the number of customers recorded with it.
        /// </summary>
        private Dictionary<string, int> _DatabaseVersionCountDic = new Dictionary<string, int>();
        #endregion

        #region Initializers
        public LogTintWiseDBVersionQuery()
            : base()
        {
        }

        public LogTintWiseDBVersionQuery(bool pManageCustomers)
            : base(pManageCustomers)
        {
        }

        public LogTintWiseDBVersionQuery(bool pManageCustomers, LogCustomerList pCustomerList)
            : base(pManageCustomers)
        {
            _Customers = pCustomerList;
        }
        #endregion

        #region Overrideds

        protected override void OnInitialize()
        {
            base.OnInitialize();

            _ProcessFormulas = false;
        }

        protected override void OnProcessingRow(LogRowBase pRow, LogPeriod pFile)
        {
            try
            {
                if (pRow is LogRowMainDatabaseConnection)
                {
                    #region if LogRowMainDatabaseConnection


                    LogRowMainDatabaseConnection RowConn = (LogRowMainDatabaseConnection)pRow;
                    string DBVersion = RowConn.Version;
                    string CustomerDBName = "";
                    if (_Customers != null && _Customers.Items.Count > 0)
                    {
                        CustomerDBName = _Customers.GetFromLocalFolderName(pFile.FolderName).CustomerName;
                    }
                    else
                    {
                        CustomerDBName = pFile.FolderName;
                    }

                    // Only the first connection row per customer counts. Because files are scanned
                    // from last to first, that is the first row met in reverse order. For example,
                    // rows for customer C with versions 2 and then 3 record 2 and raise the count
                    // for 2 by one.
                    if (!DatabaseVersionDic.ContainsKey(CustomerDBName))
                    {
                        DatabaseVersionDic.Add(CustomerDBName, DBVersion);

                        if (DatabaseVersionCountDic.ContainsKey(DBVersion))
                        {
                            DatabaseVersionCountDic[DBVersion]++;
                        }
                        else
                        {
                            DatabaseVersionCountDic.Add(DBVersion, 1);
                        }
                    }

                    #endregion

                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        public override void ProcessFiles(List<LogPeriod> pFiles, LogPeriod pSelectedPeriod)
        {
            try
            {
                _Aborted = false;
                LogPeriod File;
                // Reverse order: with three files, the file positions passed to OnProgress are 3,
                // 2, 1, because they come from IndexOf plus one.
                for (int i = pFiles.Count - 1; i >= 0; i--)
                {
                    File = pFiles[i];
                    // A file that fails to load or parse aborts the run.
                    try
                    {
                        #region Process file
                        // The catch below sets this flag, so the file after a failed one ends the
                        // loop.
                        if (_Aborted)
                        {
                            break;
                        }

                        LogFile FileData = new LogFile(File.FileInformation.FullName, pSelectedPeriod);
                        OnProgressStart();
                        if (FileData.Rows.Count >= 0)
                        {
                            foreach (LogRowBase RowBase in FileData.Rows)
                            {
                                OnProcessingRow(RowBase, File);
                                // The row position is also 1-based, taken from the row's index in
                                // the loaded file.
                                OnProgress(pFiles.IndexOf(File) + 1, pFiles.Count, FileData.Rows.IndexOf(RowBase) + 1, FileData.Rows.Count);
                            }
                        }

                        #endregion


                    }
                    catch
                    {
                        _Aborted = true;
                    }
                }

                // Completion is reported only when no file failed, while OnProcessFilesEnd runs in
                // both cases.
                if (!_Aborted)
                {
                    OnProgressComplete();
                }

                OnProcessFilesEnd();
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        #endregion

        /// <summary>
        /// Returns the live dictionary; setting it replaces the instance that row processing fills.
        /// </summary>
        public Dictionary<string, string> DatabaseVersionDic
        {
            #region DatabaseVersionDic

            get { return _DatabaseVersionDic; }
            set
            {
                if (_DatabaseVersionDic != value)
                {
                    _DatabaseVersionDic = value;
                }
            }

            #endregion
        }

        public Dictionary<string, int> DatabaseVersionCountDic
        {
            #region DatabaseVersionCountDic

            get { return _DatabaseVersionCountDic; }
            set
            {
                if (_DatabaseVersionCountDic != value)
                {
                    _DatabaseVersionCountDic = value;
                }
            }

            #endregion
        }

        public LogCustomerList Customers
        {
            #region Customers

            get { return _Customers; }
            set
            {
                if (_Customers != value)
                {
                    _Customers = value;
                }
            }

            #endregion
        }

        /// <summary>
        /// Requires Customers to be set. The keys are copied first so the dictionary is not
        /// enumerated while its values are written. After the call each value is a customer name
        /// rather than a version, and DatabaseVersionCountDic is unchanged.
        /// </summary>
        public void FindLinkedCustomers()
        {
            try
            {
                //Tanto per cominciare vado a cercare i nomi per i TW_POS
                foreach (string Key in new List<string>(DatabaseVersionDic.Keys))
                {
                    DatabaseVersionDic[Key] = _Customers.GetFromLocalFolderName(Key).CustomerName;
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
    }
}
