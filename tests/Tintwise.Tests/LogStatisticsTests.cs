/*
 * Writes small TintWise log files into a per-test temp folder and runs EvsaBex's row parsers and
 * queries over them. Row builds one tab-separated line at a minute offset from the fixed Day,
 * WriteLog stores rows in a folder named after the customer and wraps the file in a LogPeriod, and
 * Formula emits a StartFormula row, one Dispensed row per can and an EndFormula row.
 * FormulaRecorder hooks LogBaseQuery to capture each grouped formula and each processed row. The
 * constructor sets the invariant culture so the dates and numbers written here parse back the
 * same, and Dispose restores the culture and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using EvsaBex;
using EvsaBex.Query;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// EvsaBex (020) on TintWise log files the tests write: one tab-separated row a line (date,
    /// time, family, type, information, addition, OA date), one folder per customer.
    /// </summary>
    public class LogStatisticsTests : IDisposable
    {
        /// <summary>
        /// A new folder per test instance, so customer folders of different tests never mix.
        /// </summary>
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "twlogs" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the constructor replaces it, so Dispose can put the caller's culture
        /// back.
        /// </summary>
        private readonly CultureInfo _Culture = Thread.CurrentThread.CurrentCulture;
        /// <summary>
        /// Seconds are zero, so the "T" time column loses nothing and a parsed row's Date equals
        /// Day exactly.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 3, 2, 10, 30, 0);

        public LogStatisticsTests()
        {
            Directory.CreateDirectory(_Dir);
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _Culture;
            try { Directory.Delete(_Dir, true); } catch { }
        }

        /// <summary>
        /// Columns in order: date ("d"), time ("T"), family, type, information, addition, OA date;
        /// under the invariant culture the first two are MM/dd/yyyy and HH:mm:ss. Example: pMinute
        /// 5 dates the row Day plus five minutes.
        /// </summary>
        private static string Row(int pMinute, string pFamily, string pType, string pInfo, string pAddition = "")
        {
            DateTime vDate = Day.AddMinutes(pMinute);
            return vDate.ToString("d") + "\t" + vDate.ToString("T") + "\t" + pFamily + "\t" + pType + "\t" + pInfo + "\t" + pAddition + "\t" + vDate.ToOADate().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The folder name is the customer: per-customer queries key their results by it (shopA
        /// shows up as SHOPA).
        /// </summary>
        private LogPeriod WriteLog(string pCustomer, string pName, params string[] pRows)
        {
            string vFolder = Path.Combine(_Dir, pCustomer);
            Directory.CreateDirectory(vFolder);
            string vPath = Path.Combine(vFolder, pName);
            File.WriteAllLines(vPath, pRows);
            return new LogPeriod(vPath);
        }

        /// <summary>
        /// Cans are dated one minute after the start and the end two minutes after; e.g. base
        /// quantity "ML=1000;G=1300", keys "K1|K2" and SF "S1|S2" give the addition
        /// "ML=1000;G=1300;KEYS=K1|K2;SF=S1|S2".
        /// </summary>
        private static string[] Formula(int pMinute, string pBase, string pBaseQty, string pKeys, string pSF, params string[] pCans)
        {
            List<string> vRows = new List<string> { Row(pMinute, "Dispenser", "StartFormula", pBase, pBaseQty + ";KEYS=" + pKeys + ";SF=" + pSF) };
            foreach (string vCan in pCans) vRows.Add(Row(pMinute + 1, "Dispenser", "Dispensed", vCan));
            vRows.Add(Row(pMinute + 2, "Dispenser", "EndFormula", "Ok"));
            return vRows.ToArray();
        }

        /// <summary> Test view of the grouped formulas; the grouping itself is LogBaseQuery's. </summary>
        private class FormulaRecorder : LogBaseQuery
        {
            public readonly List<LogRowsDispenserCompleteFormula> Formulas = new List<LogRowsDispenserCompleteFormula>();
            public readonly List<string> RowsSeen = new List<string>();
            /// <summary>
            /// Called once per formula LogBaseQuery has grouped, including formulas that never got
            /// an EndFormula row.
            /// </summary>
            protected override void OnProcessingFormulas(LogRowsDispenserCompleteFormula pCompleteFormula, LogPeriod pFile) { Formulas.Add(pCompleteFormula); }
            /// <summary>
            /// Stores the file name, not the row: the tests only count how many rows passed the
            /// period filter.
            /// </summary>
            protected override void OnProcessingRow(LogRowBase pRow, LogPeriod pFile) { RowsSeen.Add(pFile.FileInformation.Name); }
        }

        [Fact]
        public void LogRowIsReadWrittenBackAndCastToItsFamily()
        {
            // Dispensed information holds code=ml/g pairs separated by ';'; the -DEMOMODE-
            // addition sets DemoMode, and the value after the slash is the grams (12.6).
            string vDispensed = Row(0, "Dispenser", "Dispensed", "C1=10.5/12.6;C2=3/3.6", "-DEMOMODE-");
            LogRowBase vRow = new LogRowBase(vDispensed).ToCastedClass();
            LogRowDispenserDispensed vCan = Assert.IsType<LogRowDispenserDispensed>(vRow);
            Assert.True(vCan.DemoMode);
            Assert.Equal(Day, vCan.Date);
            Assert.Equal(new[] { "C1", "C2" }, vCan.DispensedFormula.Select(c => c.Code));
            Assert.Equal(12.6, vCan.DispensedFormula[0].QtyG);
            // Rebuilding the text from the parsed fields gives back the original line character
            // for character.
            vCan.CalculateLogRow();
            Assert.Equal(vDispensed, vCan.OnFileRow);

            LogRowConnectionFamily vConn = Assert.IsType<LogRowConnectionFamily>(new LogRowBase(Row(1, "Connection", "Successful", "Yes")).ToCastedClass());
            Assert.True(vConn.Successful && vConn.IsConnected);
            // The type column holds the canister number; "SW=1,25" is read as 1.25 despite the
            // invariant culture, and the remaining comma-separated words are the calibration
            // types.
            LogRowCalibrationFamily vCal = Assert.IsType<LogRowCalibrationFamily>(new LogRowBase(Row(2, "Calibration", "3", "Ok", "SW=1,25, Full, Quick")).ToCastedClass());
            Assert.Equal(3, vCal.Canister);
            Assert.Equal(1.25, vCal.SpecificWeight);
            Assert.Equal(new[] { "Full", "Quick" }, vCal.CalibrationTypes);
            // A line that does not split into the columns still casts, to the Unknown family,
            // without throwing.
            Assert.Equal(E_TWLogFamily.Unknown, new LogRowBase("garbage").ToCastedClass().Family);

            // The starter writes registration rows this way (InstanceSettings.LogRegistrationEventOnDriverLog).
            LogRowRegistrationFamily vReg = new LogRowRegistrationFamily();
            vReg.Family = E_TWLogFamily.Registration;
            vReg.DataSource = "Starter";
            vReg.DataType = "Licence";
            vReg.DataAdditions = "Trial";
            vReg.Date = Day;
            vReg.CalculateLogRow();
            LogRowRegistrationFamily vBack = Assert.IsType<LogRowRegistrationFamily>(new LogRowBase(vReg.OnFileRow).ToCastedClass());
            Assert.Equal(new[] { "Starter", "Licence", "Trial" }, new[] { vBack.DataSource, vBack.DataType, vBack.DataAdditions });
            Assert.Equal(Day, vBack.Date);
        }

        [Fact]
        public void ProcessFilesGroupsFormulasRaisesProgressAndEndAndAborts()
        {
            // B1 is complete with a dispensing event between its cans; B2 has no end and is
            // followed by a Main row and then B3's start; B3 stops at the end of the file.
            LogPeriod vFile = WriteLog("shopA", "Dispenser.log",
                Row(0, "Dispenser", "StartFormula", "B1", "ML=1000;G=1300"),
                Row(1, "Dispenser", "Dispensed", "C1=1/1.2"),
                Row(2, "Dispenser", "DispensingEvent", "Low level"),
                Row(3, "Dispenser", "Dispensed", "C1=1/1.2"),
                Row(4, "Dispenser", "EndFormula", "Ok"),
                Row(5, "Dispenser", "StartFormula", "B2", "ML=500;G=650"),
                Row(6, "Dispenser", "Dispensed", "C2=2/2.4"),
                Row(7, "Main", "TintWiseStarted", "5.2"),
                Row(8, "Dispenser", "StartFormula", "B3", "ML=250;G=300"),
                Row(9, "Dispenser", "Dispensed", "C3=3/3.6"));
            FormulaRecorder vQuery = new FormulaRecorder();
            List<QueryProcessingEventArgs> vProgress = new List<QueryProcessingEventArgs>();
            List<bool> vEnds = new List<bool>();
            vQuery.Progress += (s, e) => vProgress.Add(e);
            vQuery.ProcessFilesEnd += (s, e) => vEnds.Add(e.Aborted);
            vQuery.ProcessFiles(new List<LogPeriod> { vFile }, new LogPeriod(DateTime.MinValue, DateTime.MaxValue));

            // Each StartFormula opens a new group, so B2 and B3 are still reported, each with its
            // one can and no end row; the event row joins B1.
            Assert.Equal(new[] { "B1", "B2", "B3" }, vQuery.Formulas.Select(f => f.StartFormulaRow.BaseCode));
            Assert.Equal(new[] { 2, 1, 1 }, vQuery.Formulas.Select(f => f.DispensedFormulaRows.Count));
            Assert.Single(vQuery.Formulas[0].DispensingEventRows);
            Assert.NotNull(vQuery.Formulas[0].EndFormulaRow);
            Assert.Null(vQuery.Formulas[1].EndFormulaRow);
            Assert.Equal(1000, vQuery.Formulas[0].StartFormulaRow.BaseMl);
            Assert.Equal(50.0, vProgress[5].ProgressBarRowsPercValue);
            Assert.Equal(100.0, vProgress.Last().ProgressBarFilesPercValue);
            Assert.Equal(new[] { false }, vEnds);

            // A selected period keeps only the rows dated inside it.
            vQuery = new FormulaRecorder();
            // Only the rows at minutes 5 and 6 fall in the period, so both ends are included and
            // two rows are seen.
            vQuery.ProcessFiles(new List<LogPeriod> { vFile }, new LogPeriod(Day.AddMinutes(5), Day.AddMinutes(6)));
            Assert.Equal(2, vQuery.RowsSeen.Count);

            // Abort: the file being read is finished, the next one is not opened.
            LogPeriod vSecond = WriteLog("shopB", "Dispenser.log", Row(0, "Main", "TintWiseStarted", "5.1"));
            vQuery = new FormulaRecorder();
            vProgress.Clear();
            vEnds.Clear();
            // Abort is requested at the first progress event, yet all ten rows of the first file
            // are seen, the files bar never reaches 100 and the end event fires once with Aborted
            // true; a null period filters nothing.
            vQuery.Progress += (s, e) => { vProgress.Add(e); vQuery.AbortProcessFile(); };
            vQuery.ProcessFilesEnd += (s, e) => vEnds.Add(e.Aborted);
            vQuery.ProcessFiles(new List<LogPeriod> { vFile, vSecond }, null);
            Assert.Equal(10, vQuery.RowsSeen.Count);
            Assert.DoesNotContain(vProgress, e => e.ProgressBarFilesPercValue == 100.0);
            Assert.Equal(new[] { true }, vEnds);
        }

        [Fact]
        public void UseStatisticsAddUpMlAndGramsPerCode()
        {
            List<string> vRows = new List<string>();
            // Two cans of C1=10/12;C2=5/6 for 1000 ml of B1, then one can of C1=1/1.2 for 500 ml
            // of "b1".
            vRows.AddRange(Formula(0, "B1", "ML=1000;G=1300", "K1|K2", "S1|S2", "C1=10/12;C2=5/6", "C1=10/12;C2=5/6"));
            vRows.AddRange(Formula(10, "b1", "ML=500;G=650", "K1|K3", "S1", "C1=1/1.2"));
            List<LogPeriod> vFiles = new List<LogPeriod> { WriteLog("shopA", "Dispenser.log", vRows.ToArray()) };

            LogUseStatisticsBaseQuery Run(LogUseStatisticsBaseQuery pQuery)
            {
                pQuery.ProcessFiles(vFiles, null);
                return pQuery;
            }

            UseStatisticCollection vColorants = Run(new LogColorantsUseStatisticsQuery(false)).Statistics;
            // C1: 10 + 10 + 1 = 21 ml and 12 + 12 + 1.2 = 25.2 g over three cans; the sums are
            // floating point, hence six decimal places.
            Assert.Equal(21.0, vColorants["C1"].QtyMl, 6);
            Assert.Equal(25.2, vColorants["C1"].QtyG, 6);
            Assert.Equal(3, vColorants["C1"].UseCount);
            Assert.Equal(10.0, vColorants["C2"].QtyMl, 6);

            UseStatisticCollection vBases = Run(new LogBasesUseStatisticsQuery(false)).Statistics;
            // B1 and b1 fall into one entry, and the base quantity counts once per can: 1000 × 2 +
            // 500 = 2500 ml, 1300 × 2 + 650 = 3250 g, three uses.
            Assert.Single(vBases);
            Assert.Equal(2500.0, vBases["B1"].QtyMl);
            Assert.Equal(3250.0, vBases["B1"].QtyG);
            Assert.Equal(3, vBases["B1"].UseCount);

            UseStatisticCollection vKeys = Run(new LogFormulaKeyUseStatisticsQuery(false)).Statistics;
            // Without an index the whole key list is one code, joined with " - "; index 0 keeps
            // only the first key, so K1 totals 2000 + 500.
            Assert.Equal(2000.0, vKeys["K1 - K2"].QtyMl);
            Assert.Equal(500.0, vKeys["K1 - K3"].QtyMl);
            Assert.Equal(2500.0, Run(new LogFormulaKeyUseStatisticsQuery(0, false)).Statistics["K1"].QtyMl);

            // Index 1 takes the second SF value: only the first formula has one (S2, two cans);
            // "S1" alone has none and is not counted.
            UseStatisticCollection vSF = Run(new LogSFUseStatisticsQuery(1, false)).Statistics;
            Assert.Equal(new[] { "S2" }, vSF.Select(i => i.Code));
            Assert.Equal(2, vSF["S2"].UseCount);

            // Managed by customer: the uses go to the customer folder's collection.
            LogUseStatisticsBaseQuery vByCustomer = Run(new LogColorantsUseStatisticsQuery(true));
            // Managed by customer, the top collection stays empty and the uses land under the
            // upper-cased folder name.
            Assert.Empty(vByCustomer.Statistics);
            Assert.Equal(21.0, vByCustomer.Statistics.Customers["SHOPA"]["C1"].QtyMl, 6);
        }

        [Fact]
        public void TintWiseAndDatabaseVersionsAreCountedPerCustomer()
        {
            // shopA starts 5.1 then 5.2, shopB 5.2, shopC 5.1; shopA's entry stays 5.1 and its
            // later 5.2 is not counted, giving 5.1 two customers and 5.2 one.
            List<LogPeriod> vFiles = new List<LogPeriod>
            {
                WriteLog("shopA", "Main.log", Row(0, "Main", "TintWiseStarted", "5.1"), Row(1, "Main", "DatabaseConnection", "DB 3"), Row(2, "Main", "TintWiseStarted", "5.2")),
                WriteLog("shopB", "Main.log", Row(0, "Main", "TintWiseStarted", "5.2"), Row(1, "Main", "DatabaseConnection", "DB 3")),
                WriteLog("shopC", "Main.log", Row(0, "Main", "TintWiseStarted", "5.1"), Row(1, "Main", "DatabaseConnection", "DB 4")),
            };
            LogCustomerList vCustomers = new LogCustomerList();
            vCustomers.Items.Add(new LogCustomer("shopA", "Alpha Paints"));
            vCustomers.Items.Add(new LogCustomer("shopB", "Beta Colors"));
            vCustomers.Items.Add(new LogCustomer("shopC", "Gamma Decor"));

            LogTintWiseVersionQuery vVersions = new LogTintWiseVersionQuery();
            vVersions.ProcessFiles(vFiles, null);
            Assert.Equal(2, vVersions.TintWiseVersionCountDic["TintWise_POS 5.1"]);
            Assert.Equal(1, vVersions.TintWiseVersionCountDic["TintWise_POS 5.2"]);
            Assert.Equal("TintWise_POS 5.1", vVersions.TintWiseVersionDic["shopA"]);
            // After linking, the entry keyed by folder shopB holds the customer's name in place of
            // the version.
            vVersions.FindLinkedCustomers(vCustomers);
            Assert.Equal("Beta Colors", vVersions.TintWiseVersionDic["shopB"]);

            // With linking on and a customer list, results are keyed by customer name instead of
            // folder name.
            LogTintWiseVersionQuery vNamed = new LogTintWiseVersionQuery(true, vCustomers);
            vNamed.ProcessFiles(vFiles, null);
            Assert.Equal("TintWise_POS 5.2", vNamed.TintWiseVersionDic["Beta Colors"]);

            LogTintWiseDBVersionQuery vDB = new LogTintWiseDBVersionQuery(true, vCustomers);
            vDB.ProcessFiles(vFiles, null);
            Assert.Equal(2, vDB.DatabaseVersionCountDic["DB 3"]);
            Assert.Equal(1, vDB.DatabaseVersionCountDic["DB 4"]);
            Assert.Equal("DB 4", vDB.DatabaseVersionDic["Gamma Decor"]);
        }

        [Fact]
        public void LogProcessingExportsTheColorantStatisticToAFile()
        {
            // C1 totals 10 + 2.5 = 12.5 ml, 12 + 3 = 15 g over two cans; C2 has 5 ml, 6 g and one
            // use.
            WriteLog("Log", "Dispenser.log", Formula(0, "B1", "ML=1000;G=1300", "K1", "S1", "C1=10/12;C2=5/6", "C1=2.5/3"));
            string vWork = Path.Combine(_Dir, "LogUpload1");
            LogTintWiseProcessingSettings vSettings = new LogTintWiseProcessingSettings();
            vSettings.Customer.CustomerName = "Alpha Paints";
            // The export file is written into this work folder, as the later folder check shows.
            LogTintWiseProcessing vUploader = new LogTintWiseProcessing(vWork);
            vUploader.XmlPath = _Dir;
            vUploader.XmlFileName = "Upload.xml";
            Assert.True(vUploader.Load());
            vUploader.Settings = vSettings;
            vUploader.LogFolder = Path.Combine(_Dir, "Log");
            Assert.True(vUploader.NeedToProcess);

            ExportStatisticsResult vResult = vUploader.ProcessTintWiseLogFile();
            // The concatenation shows the exception text on failure and an empty message when
            // there is none.
            Assert.True(vResult.ExportationOk, "" + vResult.RunTimeException);
            // Semicolon-separated with a header row, one line per colorant code.
            Assert.Equal(new[] { "Code;Ml;G;Uses", "C1;12.5;15;2", "C2;5;6;1" }, File.ReadAllLines(vResult.FullPath));
            Assert.Equal(vWork, Path.GetDirectoryName(vResult.FullPath));
            Assert.False(vUploader.NeedToProcess);

            // The processed date is kept in the XML file, so the next start does not process again.
            LogTintWiseProcessing vNext = new LogTintWiseProcessing(vWork);
            vNext.XmlPath = _Dir;
            vNext.XmlFileName = "Upload.xml";
            Assert.True(vNext.Load());
            vNext.Settings = vSettings;
            Assert.False(vNext.NeedToProcess);
        }
    }
}
