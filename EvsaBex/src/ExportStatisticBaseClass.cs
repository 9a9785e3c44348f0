using System;
using System.Windows.Forms;
using System.IO;

namespace EvsaBex
{
    /// <summary> Statistic export method result </summary> 
    public class ExportStatisticsResult
    {
        private UseStatisticCollection _Statistics;
        private bool _ExportationOk;
        private Exception _RunTimeException;
        private IExportUseStatistics _Sender;
        private string _FullPath = "";

        /// <summary> Create an empty instance of ExportStatisticsResult </summary>
        public ExportStatisticsResult()
        {
        }

        /// <summary> Create an empty instance of ExportStatisticsResult </summary>
        /// <param name="pSender">Object that exported the statistics</param>
        /// <param name="pFullPath">Destination path of the exported file</param>
        /// <param name="pStatistics">Exported statistics</param> 
        public ExportStatisticsResult(IExportUseStatistics pSender, string pFullPath, UseStatisticCollection pStatistics)
        {
            _Sender = pSender;
            _FullPath = pFullPath;
            _Statistics = pStatistics;
        }

        /// <summary> Destination path of the exported file </summary> 
        public string FullPath
        {
            get { return _FullPath; }
            set { _FullPath = value; }
        }

        /// <summary> Exported statistics </summary> 
        public UseStatisticCollection Statistics
        {
            get { return _Statistics; }
            set { _Statistics = value; }
        }

        /// <summary> If the method finished without errors </summary> 
        public bool ExportationOk
        {
            get { return _ExportationOk; }
            set { _ExportationOk = value; }
        }

        /// <summary> Exception raised during method execution, if any, otherwise null </summary>
        public Exception RunTimeException
        {
            get { return _RunTimeException; }
            set { _RunTimeException = value; }
        }

        /// <summary> Object that exported the statistics </summary> 
        public IExportUseStatistics Sender
        {
            get { return _Sender; }
            set { _Sender = value; }
        }
    }

    /// <summary> Base class for exporting statistics in generic format </summary> 
    public partial class ExportStatisticBaseClass:IExportUseStatistics
    {
        /// <summary> Description of the destination file</summary> 
        /// <remarks>Can be override by the calling class</remarks> 
        public virtual string FileDescription
        {
            get
            {
                try
                {
                    // By default the description equals the filter, so with FileExtension ".csv"
                    // the dialog filter becomes "*.csv|*.csv".
                    return FileFilterForSaveFileDialog;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary> If the file can only be opened if its already exists</summary> 
        /// <remarks>Can be override by the calling class</remarks> 
        public virtual bool OnlyIfAlreadyExists
        {
            get { return false; }
        }

        /// <summary> Filter associated with the destination file</summary> 
        /// <remarks>Normally "*.csv"</remarks> 
        public virtual string FileFilterForSaveFileDialog
        {
            get
            {
                try
                {
                    // FileExtension is expected to carry its leading dot, e.g. ".csv" gives
                    // "*.csv".
                    return "*" + FileExtension;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary> Description and filter associated with the destination file</summary> 
        /// <remarks>Normally "Comma Separated Values|*.csv"</remarks> 
        public virtual string FileDescriptionForSaveFileDialog
        {
            get
            {
                try
                {
                    // FileDialog.Filter needs "description|pattern" pairs, so a '|' inside
                    // FileDescription upsets the pairing and the dialog rejects the filter.
                    return FileDescription + "|" + FileFilterForSaveFileDialog;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary> Export statistics to a file, container or device </summary> 
        /// <param name="pFullPath">Full path of the destination file</param>
        /// <param name="pUseStatistics">Use statistics to export</param> 
        /// <param name="pStatisticsPeriod">Period used to calculate the statistics</param>
        /// <returns>Object containing the exportation result</returns>
        /// <remarks>Must to be override by the calling class</remarks> 
        public virtual ExportStatisticsResult ExportStatistics(string pFullPath, UseStatisticCollection pUseStatistics, LogPeriod pStatisticsPeriod)
        {
            // The base class exports nothing and returns null, which callers see the same as a
            // cancelled export.
            return null;
        }

        public virtual ExportStatisticsResult ExportMaintenance(string pFullPath,
            LogPeriod pExportPeriod,
            EvsaBex.Query.LogDispenserUseMaintenanceQuery pMaintenanceQuery)
        {
            // Same as ExportStatistics: the base returns null and does not export maintenance
            // data.
            return null;
        }

        /// <summary> Opens a select path dialog and return the selected full path </summary> 
        /// <returns>Full path of the selected folder or file</returns>
        public string OpenSelectPathWindows(string pDefaultPath)
        {
            try
            {
                string strDefaultPath;
                string strDefaultInitialFolder, strDefaultFileName;
                FileInfo file;
                string _Path;
                DialogResult _Result;

                _Path = "";

                strDefaultPath = pDefaultPath;
                strDefaultInitialFolder = "";
                strDefaultFileName = "";

                // A null default path passes this test, but HasExtension and Directory.Exists both
                // yield false for null, so the dialog opens with no default.
                if (strDefaultPath != "")
                {
                    // Only the presence of an extension decides file versus folder, so a folder
                    // whose name contains a dot is treated as a file path.
                    if (Path.HasExtension(strDefaultPath))
                    {
                        // The default path is a complete file path, 
                        // create FileInformation variable for manipulate path
                        try
                        {
                            // An invalid path throws here; the catch keeps the dialog usable and
                            // just drops the defaults.
                            file = new FileInfo(pDefaultPath);
                            strDefaultFileName = file.Name;

                            // The file name is kept even when its folder is missing, but it is
                            // applied below only when the initial folder was set.
                            if (Directory.Exists(file.Directory.FullName))
                            {
                                strDefaultInitialFolder = file.Directory.FullName;
                            }
                        }
                        catch
                        { } // The file path is not valid 

                    }
                    else
                    {
                        // The default path is a directory 
                        if (Directory.Exists(strDefaultPath))
                        {
                            strDefaultInitialFolder = strDefaultPath;
                        }
                    }
                }

                // Stays None when SelectionType matches neither case, and then an empty path is
                // returned without showing any dialog.
                _Result = DialogResult.None;
                switch (SelectionType)
                {
                    case E_ExportStatisticSelectionType.File:
                        FileDialog _Window;

                        // An open dialog only accepts an existing file, so the user cannot type a
                        // new name.
                        if (OnlyIfAlreadyExists)
                        {
                            _Window = new OpenFileDialog();
                            ((OpenFileDialog)_Window).Multiselect = false;
                        }
                        else
                        {
                            _Window = new SaveFileDialog();
                        }

                        _Window.Filter = FileDescriptionForSaveFileDialog;
                        _Window.Title = "Select the destination file";
                        _Window.DefaultExt = FileExtension;

                        if (strDefaultInitialFolder != "")
                        {
                            _Window.InitialDirectory = strDefaultInitialFolder;
                            if (strDefaultFileName != "")
                            {
                                _Window.FileName = strDefaultFileName;
                            }
                        }

                        _Result = _Window.ShowDialog();
                        if (_Result == DialogResult.OK)
                        {
                            _Path = _Window.FileName;
                        }

                        break;

                    case E_ExportStatisticSelectionType.Folder:
                        FolderBrowserDialog _FolderWindows = new FolderBrowserDialog();

                        _FolderWindows.ShowNewFolderButton = true;
                        _FolderWindows.Description = "Select the destination folder";

                        if (strDefaultInitialFolder != "")
                        {
                            _FolderWindows.SelectedPath = strDefaultInitialFolder;
                        }

                        _Result = _FolderWindows.ShowDialog();
                        if (_Result == DialogResult.OK)
                        {
                            _Path = _FolderWindows.SelectedPath;
                        }

                        break;
                }

                // An empty string means the user cancelled or no dialog was shown.
                return _Path;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary> Opens a select path dialog and exports the statistic using the selected path</summary> 
        /// <param name="pDefaultPath">Default path that appears in the select window</param>
        /// <param name="pUseStatistics">Use statistics to export</param> 
        /// <param name="pStatisticsPeriod">Period used to calculate the statistics</param> 
        /// <returns>Object containing the exportation result</returns>
        public ExportStatisticsResult SelectPathAndExportStatistics(string pDefaultPath, UseStatisticCollection pUseStatistics, LogPeriod pStatisticsPeriod)
        {
            ExportStatisticsResult _Result;

            _Result = null;
            try
            {
                string _Path;

                _Path = OpenSelectPathWindows(pDefaultPath);

                // On cancel no export runs and the result stays null.
                if (_Path != "")
                {
                    _Result = ExportStatistics(_Path, pUseStatistics, pStatisticsPeriod);
                }
            }
            catch (Exception ex)
            {
                // An exception thrown before ExportStatistics returns leaves _Result null, so a
                // failed result is created to carry it; the exception is never rethrown.
                if (_Result == null)
                {
                    _Result = new ExportStatisticsResult(this, "", pUseStatistics);
                }
                if (_Result != null)
                {
                    _Result.ExportationOk = false;
                    _Result.RunTimeException = ex;
                }
            }

            return _Result;
        }
    }

}
