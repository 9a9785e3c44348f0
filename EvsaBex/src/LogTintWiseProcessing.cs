/*
 * Holds the upload settings, a CSV exporter for colorant use statistics, and the processing job
 * that runs them. The caller checks NeedToProcess, which compares the settings' interval with
 * LastProcessedDate, and then calls ProcessTintWiseLogFile. That method queries every *.log file
 * in LogFolder over the period from LastProcessedDate to now and writes the result as a
 * time-stamped CSV into WorkingPath. Only after a successful export does it move LastProcessedDate
 * forward and Save, so a failed or aborted run covers the same period again next time. AbortUpload
 * stops the query of the current run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using HERO_License.SoftwareLicenses;
using SelbeBex.BaseClasses;
using SelbeBex.Statics;

namespace EvsaBex
{
    /// <summary> The dispenser the upload settings were made for </summary>
    public class LogUploadCustomer
    {
        public string CustomerName = "";
        public string DispenserSerialNumber = "";
        public E_TintWisePosSubID DispenserType;
    }

    /// <summary>
    /// Statistics upload settings, imported from an XML file by the starter.
    /// </summary>
    public class LogTintWiseProcessingSettings : BaseSerializableClass
    {
        public LogUploadCustomer Customer = new LogUploadCustomer();
        /// <summary> Days between two processings </summary>
        public int ProcessingIntervalDays = 1;

        [XmlIgnore]
        public bool HasData
        {
            // A null customer or an empty customer name counts as no settings, which keeps
            // NeedToProcess false.
            get { return Customer != null && Customer.CustomerName != ""; }
        }

        protected override void SetDefaultData()
        {
            Customer = new LogUploadCustomer();
            ProcessingIntervalDays = 1;
        }

        protected override void DoCloneInfoFrom(object pClone)
        {
            LogTintWiseProcessingSettings Cln = (LogTintWiseProcessingSettings)pClone;
            // The customer object is shared with the clone rather than copied, so changing one's
            // customer fields changes the other's.
            Customer = Cln.Customer;
            ProcessingIntervalDays = Cln.ProcessingIntervalDays;
        }
    }

    /// <summary> Writes a use statistic as "code;ml;g;uses" lines under a header </summary>
    public class ExportUseStatisticsCsv : ExportStatisticBaseClass
    {
        public override ExportStatisticsResult ExportStatistics(string pFullPath, UseStatisticCollection pUseStatistics, LogPeriod pStatisticsPeriod)
        {
            ExportStatisticsResult Result = new ExportStatisticsResult(this, pFullPath, pUseStatistics);
            // Any exception, such as a bad path or a locked file, is stored in RunTimeException
            // instead of being thrown. ExportationOk is only set after the writer has closed.
            try
            {
                using (StreamWriter Writer = new StreamWriter(pFullPath))
                {
                    Writer.WriteLine("Code;Ml;G;Uses");
                    foreach (UseStatisticItem Item in pUseStatistics)
                    {
                        // Quantities are formatted with StringConversions.NFI. UseCount uses the
                        // default format.
                        Writer.WriteLine(Item.Code + ";" + Item.QtyMl.ToString(StringConversions.NFI) + ";" + Item.QtyG.ToString(StringConversions.NFI) + ";" + Item.UseCount);
                    }
                }
                Result.ExportationOk = true;
            }
            catch (Exception ex)
            {
                Result.RunTimeException = ex;
            }
            return Result;
        }
    }

    /// <summary>
    /// Processes the TintWise dispenser logs (LogFolder, *.log) since the last processing and
    /// exports the colorant use statistics into its working folder, where the upload takes them.
    /// Its state (LastProcessedDate) is kept in its XML file.
    /// </summary>
    public class LogTintWiseProcessing : BaseSerializableClass
    {
        private string _WorkingPath = "";
        private string _LogFolder = "";
        private LogTintWiseProcessingSettings _Settings = new LogTintWiseProcessingSettings();
        private LogColorantsUseStatisticsQuery _Query;

        /// <summary>
        /// These two public fields are the job's saved state. The other public members carry
        /// XmlIgnore.
        /// </summary>
        public DateTime LastProcessedDate = DateTime.MinValue;
        public string LastExportedFile = "";

        public LogTintWiseProcessing() { }

        public LogTintWiseProcessing(string pWorkingPath)
        {
            _WorkingPath = pWorkingPath;
        }

        [XmlIgnore]
        public string WorkingPath
        {
            get { return _WorkingPath; }
            set { _WorkingPath = value; }
        }

        /// <summary> Folder of the dispenser logs; the TintWise driver's Log folder when not set </summary>
        [XmlIgnore]
        public string LogFolder
        {
            // An empty setting means the default folder, so assigning "" brings the default back.
            get { return _LogFolder != "" ? _LogFolder : Path.Combine(GalraTo.TintWiseARCHIDriverLocalPath, "Log"); }
            set { _LogFolder = value; }
        }

        [XmlIgnore]
        public LogTintWiseProcessingSettings Settings
        {
            get { return _Settings; }
            set { _Settings = value; }
        }

        [XmlIgnore]
        public bool NeedToProcess
        {
            // For example, a run at 08:00 with an interval of 1 day is due again from 08:00 the
            // next day. With MinValue (never processed) the job is due at once, and with an
            // interval of 0 it is due on every check.
            get { return _Settings != null && _Settings.HasData && DateTime.Now >= LastProcessedDate.AddDays(_Settings.ProcessingIntervalDays); }
        }

        /// <summary> Returns the export result, null when aborted or there is no log </summary>
        public ExportStatisticsResult ProcessTintWiseLogFile()
        {
            if (!Directory.Exists(LogFolder))
            {
                return null;
            }
            // Now is read once, so the period end, the file name and the new LastProcessedDate all
            // use the same instant. Rows dated later wait for the next run.
            DateTime Now = DateTime.Now;
            // The period includes both ends.
            LogPeriod Period = new LogPeriod(LastProcessedDate, Now);
            List<LogPeriod> Files = new List<LogPeriod>();
            // Every *.log file is handed over whatever its date. Only the period passed with the
            // files limits which rows are counted.
            foreach (string File in Directory.GetFiles(LogFolder, "*.log"))
            {
                Files.Add(new LogPeriod(File));
            }
            // A new query is made on each run, so AbortUpload reaches the query that is running
            // now.
            _Query = new LogColorantsUseStatisticsQuery(false);
            _Query.ProcessFiles(Files, Period);
            if (_Query.Aborted)
            {
                return null;
            }
            // Creating a folder that already exists does nothing, so the working path can be
            // missing on the first run.
            Directory.CreateDirectory(_WorkingPath);
            ExportStatisticsResult Result = new ExportUseStatisticsCsv().ExportStatistics(Path.Combine(_WorkingPath, "Colorants_" + Now.ToString("yyyyMMddHHmmss") + ".csv"), _Query.Statistics, Period);
            // After a failed export LastProcessedDate does not move, so the next run covers the
            // same period again.
            if (Result.ExportationOk)
            {
                LastProcessedDate = Now;
                LastExportedFile = Result.FullPath;
                Save();
            }
            return Result;
        }

        /// <summary>
        /// Before the first processing there is no query, and the call does nothing.
        /// </summary>
        public void AbortUpload()
        {
            if (_Query != null)
            {
                _Query.AbortProcessFile();
            }
        }

        protected override void SetDefaultData()
        {
            LastProcessedDate = DateTime.MinValue;
            LastExportedFile = "";
        }

        protected override void DoCloneInfoFrom(object pClone)
        {
            LogTintWiseProcessing Cln = (LogTintWiseProcessing)pClone;
            LastProcessedDate = Cln.LastProcessedDate;
            LastExportedFile = Cln.LastExportedFile;
        }
    }
}
