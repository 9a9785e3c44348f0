using System;
using System.Collections.Generic;
using System.IO;

namespace EvsaBex
{
    /// <summary>
    /// A log file (FileInformation) in its customer folder (FolderName), or a selected date range
    /// (From, To; DateTime.MinValue/MaxValue mean unbounded).
    /// </summary>
    public class LogPeriod
    {
        private FileInfo _FileInformation;
        private DateTime _From = DateTime.MinValue;
        private DateTime _To = DateTime.MaxValue;

        public LogPeriod() { }

        public LogPeriod(string pFullPath)
        {
            _FileInformation = new FileInfo(pFullPath);
        }

        public LogPeriod(DateTime pFrom, DateTime pTo)
        {
            _From = pFrom;
            _To = pTo;
        }

        public FileInfo FileInformation
        {
            get { return _FileInformation; }
            set { _FileInformation = value; }
        }

        /// <summary> Name of the folder holding the file, that is the customer folder </summary>
        public string FolderName
        {
            get { return _FileInformation == null ? "" : _FileInformation.Directory.Name; }
        }

        public DateTime From
        {
            get { return _From; }
            set { _From = value; }
        }

        public DateTime To
        {
            get { return _To; }
            set { _To = value; }
        }

        public bool Contains(DateTime pDate)
        {
            return pDate >= _From && pDate <= _To;
        }
    }

    /// <summary>
    /// The rows of one log file, each cast to its family class; with a selected period only rows
    /// dated inside it are kept.
    /// </summary>
    public class LogFile
    {
        private List<LogRowBase> _Rows = new List<LogRowBase>();

        public LogFile(string pFullPath, LogPeriod pSelectedPeriod)
        {
            foreach (string Line in File.ReadAllLines(pFullPath))
            {
                if (Line.Trim() == "")
                {
                    continue;
                }
                LogRowBase Row = new LogRowBase(Line).ToCastedClass();
                if (pSelectedPeriod == null || pSelectedPeriod.Contains(Row.Date))
                {
                    _Rows.Add(Row);
                }
            }
        }

        public List<LogRowBase> Rows
        {
            get { return _Rows; }
        }
    }

    public class LogCustomer
    {
        public string CustomerName = "";
        public string LocalFolderName = "";

        public LogCustomer() { }

        public LogCustomer(string pLocalFolderName, string pCustomerName)
        {
            LocalFolderName = pLocalFolderName;
            CustomerName = pCustomerName;
        }
    }

    /// <summary> Customers by the local folder that holds their log files </summary>
    public class LogCustomerList
    {
        private List<LogCustomer> _Items = new List<LogCustomer>();

        public List<LogCustomer> Items
        {
            get { return _Items; }
            set { _Items = value; }
        }

        /// <summary> The customer of the folder (case ignored), null when none </summary>
        public LogCustomer GetFromLocalFolderName(string pLocalFolderName)
        {
            return _Items.Find(delegate (LogCustomer C) { return C.LocalFolderName.Equals(pLocalFolderName, StringComparison.OrdinalIgnoreCase); });
        }
    }
}
