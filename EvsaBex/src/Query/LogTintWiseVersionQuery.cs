/*
 * Collects which program version each customer runs, using the started rows in the scanned files.
 * The version is prefixed with a fixed label, and the customer is named through the customer list
 * when it has entries, or by the file's folder otherwise. Only the first version met per customer
 * is kept and counted. ProcessFiles visits files from last to first, passes every row to
 * OnProcessingRow with progress reports, and marks the run aborted at the first file that throws.
 * FindLinkedCustomers afterwards replaces each stored value with a customer name from a given
 * list.
 */
using System;
using System.Collections.Generic;

namespace EvsaBex.Query
{
    public class LogTintWiseVersionQuery : LogUseStatisticsBaseQuery
    {
        #region Class members definitions
        private LogCustomerList _Customers;


        private string _LastTintWiseVersion = "";
        /// <summary>
        /// Maps customer key to the labelled version string.
        /// </summary>
        private Dictionary<string, string> _TintWiseVersionDic = new Dictionary<string, string>();
        /// <summary>
        /// Maps each labelled version to the number of customers recorded with it; it is
        /// incremented only when a new customer key is added.
        /// </summary>
        private Dictionary<string, int> _TintWiseVersionCountDic = new Dictionary<string, int>();
        #endregion

        #region Initializers
        public LogTintWiseVersionQuery()
            : base()
        {
        }

        public LogTintWiseVersionQuery(bool pManageCustomers)
            : base(pManageCustomers)
        {
        }

        public LogTintWiseVersionQuery(bool pManageCustomers, LogCustomerList pCustomerList)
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
                if (pRow is LogRowMainTintWiseStarted)
                {
                    #region if LogRowMainTintWiseStarted


                    LogRowMainTintWiseStarted RowStarted = (LogRowMainTintWiseStarted)pRow;

                    // The label is the literal prefix, one space and the row's version, so
                    // customers running the same version share one count key.
                    string TintWiseVersion = String.Format("TintWise_POS {0}", RowStarted.Version);

                    string CustomerDBName = "";
                    if (_Customers != null && _Customers.Items.Count > 0)
                    {
                        CustomerDBName = _Customers.GetFromLocalFolderName(pFile.FolderName).CustomerName;
                    }
                    else
                    {
                        CustomerDBName = pFile.FolderName;
                    }

                    // Later started rows for a known customer are ignored even when their version
                    // differs, so the count tracks customers rather than program starts: ten
                    // starts by one customer add 1.
                    if (!TintWiseVersionDic.ContainsKey(CustomerDBName))
                    {
                        TintWiseVersionDic.Add(CustomerDBName, TintWiseVersion);

                        if (TintWiseVersionCountDic.ContainsKey(TintWiseVersion))
                        {
                            TintWiseVersionCountDic[TintWiseVersion]++;
                        }
                        else
                        {
                            TintWiseVersionCountDic.Add(TintWiseVersion, 1);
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
                // Walks from the last file to the first; progress positions still come from each
                // file's list index, so they count down.
                for (int i = pFiles.Count - 1; i >= 0; i--)
                {
                    File = pFiles[i];
                    // A file that fails to load aborts the run.
                    try
                    {
                        #region Process file
                        // A failure in the previous file sets this flag, which ends the loop
                        // before the next file is read.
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
                                // Reports file and row positions as 1-based values out of their
                                // totals.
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

                // Completion is skipped after a failure, while OnProcessFilesEnd runs in both
                // cases.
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

        #region Public methods

        public string LastTintWiseVersion
        {
            #region LastTintWiseVersion

            get { return _LastTintWiseVersion; }
            set
            {
                if (_LastTintWiseVersion != value)
                {
                    _LastTintWiseVersion = value;
                }
            }

            #endregion
        }

        /// <summary>
        /// OnProcessingRow uses this list to name customers; a null or empty list falls back to
        /// folder names.
        /// </summary>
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
        /// Exposes the live dictionary that OnProcessingRow fills.
        /// </summary>
        public Dictionary<string, string> TintWiseVersionDic
        {
            #region TintWiseVersionDic

            get { return _TintWiseVersionDic; }
            set
            {
                if (_TintWiseVersionDic != value)
                {
                    _TintWiseVersionDic = value;
                }
            }

            #endregion
        }

        public Dictionary<string, int> TintWiseVersionCountDic
        {
            #region TintWiseVersionCountDic

            get { return _TintWiseVersionCountDic; }
            set
            {
                if (_TintWiseVersionCountDic != value)
                {
                    _TintWiseVersionCountDic = value;
                }
            }

            #endregion
        }

        /// <summary>
        /// Uses the list passed in, not Customers. The keys are copied before the loop so values
        /// can be rewritten. Afterwards each value is a customer name instead of a version, and the
        /// count dictionary is left unchanged.
        /// </summary>
        public void FindLinkedCustomers(LogCustomerList pCustomers)
        {
            try
            {
                //Tanto per cominciare vado a cercare i nomi per i TW_POS
                foreach (string Key in new List<string>(TintWiseVersionDic.Keys))
                {
                    TintWiseVersionDic[Key] = pCustomers.GetFromLocalFolderName(Key).CustomerName;
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        #endregion
    }
}
