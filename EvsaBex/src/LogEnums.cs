namespace EvsaBex
{
    /// <summary>
    /// Family column of a TintWise log row.
    /// </summary>
    public enum E_TWLogFamily
    {
        Unknown,
        Main,
        Connection,
        Maintenance,
        Dispenser,
        DataChanged,
        Calibration,
        Board,
        Registration
    }

    /// <summary>
    /// Type column of the families whose types are coded (see Common.HasCodifiedType).
    /// </summary>
    public enum E_TWLogType
    {
        Unknown,
        Successful,
        Disconnected,
        TintWiseStarted,
        DatabaseConnection,
        StartFormula,
        Dispensed,
        DispensingEvent,
        EndFormula
    }

    /// <summary>
    /// Information column of a calibration row.
    /// </summary>
    public enum E_CalibrationResult
    {
        Unknown,
        Ok,
        Failed
    }

    public enum E_ExportStatisticSelectionType
    {
        File,
        Folder
    }

    public static class Common
    {
        /// <summary>
        /// Main, Connection and Dispenser rows carry an E_TWLogType in their type column; the other
        /// families keep it as raw text.
        /// </summary>
        public static bool HasCodifiedType(E_TWLogFamily pFamily)
        {
            return pFamily == E_TWLogFamily.Main || pFamily == E_TWLogFamily.Connection || pFamily == E_TWLogFamily.Dispenser;
        }
    }

    /// <summary> Progress of a query, in percent of the files and of the rows of the current file </summary>
    public class QueryProcessingEventArgs : System.EventArgs
    {
        public double ProgressBarFilesPercValue;
        public double ProgressBarRowsPercValue;

        public QueryProcessingEventArgs() { }

        public QueryProcessingEventArgs(double pFilesPerc, double pRowsPerc)
        {
            ProgressBarFilesPercValue = pFilesPerc;
            ProgressBarRowsPercValue = pRowsPerc;
        }
    }

    public delegate void QueryProcessingEventHandler(object sender, QueryProcessingEventArgs e);

    public delegate void ProcessFileEventHendler(object sender, ProcessFileEventArgs e);

    public interface IExportUseStatistics
    {
        string FileExtension { get; }
        E_ExportStatisticSelectionType SelectionType { get; }
        ExportStatisticsResult ExportStatistics(string pFullPath, UseStatisticCollection pUseStatistics, LogPeriod pStatisticsPeriod);
        ExportStatisticsResult SelectPathAndExportStatistics(string pDefaultPath, UseStatisticCollection pUseStatistics, LogPeriod pStatisticsPeriod);
    }
}
