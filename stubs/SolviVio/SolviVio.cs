// Stand-in for SolviVio, the outside library that reads TintWise's dispensing archives for
// TeltaVel.frmShowReports. Only the members 018 calls. One Jet .mdb archive per month,
// named yyyyMM.mdb, in Common.DataPath; tables Config(SFNames, KeyNames: '|'-joined), Cans(ID,
// Description), Components(ID, Code), Formulas(ID, Operator, Can_ID, Base_Name, SF, Keys: '|'-joined),
// Dispensings(ID, Formula_ID, ManagedDate: OA day number), Dispensed(Dispensing_ID, Component_ID, Ml, G).
// Jet OLE DB does not run on Mono: the readers are followed through the code only.
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;

namespace SolviVio
{
    public static class Common
    {
        /// <summary> Folder holding the monthly archives </summary>
        public static string DataPath = "";

        /// <summary> One Jet connection string per monthly archive that overlaps the range, oldest first </summary>
        public static List<string> GetOleDbConnectionStrings(DateTime pStart, DateTime pEnd)
        {
            List<string> Result = new List<string>();
            if (!Directory.Exists(DataPath))
            {
                return Result;
            }
            List<string> Files = new List<string>(Directory.GetFiles(DataPath, "*.mdb"));
            Files.Sort(StringComparer.OrdinalIgnoreCase);
            DateTime FirstMonth = new DateTime(pStart.Year, pStart.Month, 1);
            foreach (string File in Files)
            {
                DateTime Month;
                if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(File), "yyyyMM", null, System.Globalization.DateTimeStyles.None, out Month)
                    && Month >= FirstMonth && Month <= pEnd)
                {
                    Result.Add("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + File + ";Persist Security Info=False");
                }
            }
            return Result;
        }

        public static ReportSupportData GetSupportData(OleDbConnection pCon)
        {
            ReportSupportData Result = new ReportSupportData();
            using (OleDbDataReader rd = new OleDbCommand("SELECT SFNames, KeyNames FROM Config", pCon).ExecuteReader())
            {
                if (rd.Read())
                {
                    Result.Config.SFNames.AddRange(Convert.ToString(rd["SFNames"]).Split('|'));
                    Result.Config.KeyNames.AddRange(Convert.ToString(rd["KeyNames"]).Split('|'));
                }
            }
            using (OleDbDataReader rd = new OleDbCommand("SELECT ID, Description FROM Cans", pCon).ExecuteReader())
            {
                while (rd.Read())
                {
                    Result.Cans[Convert.ToInt32(rd["ID"])] = new ReportCan(Convert.ToString(rd["Description"]));
                }
            }
            using (OleDbDataReader rd = new OleDbCommand("SELECT ID, Code FROM Components", pCon).ExecuteReader())
            {
                while (rd.Read())
                {
                    Result.Components[Convert.ToInt32(rd["ID"])] = new ReportComponent(Convert.ToString(rd["Code"]));
                }
            }
            return Result;
        }

        /// <summary> The formulas with their cans dispensed between the OA days (0: unbounded) </summary>
        public static ReportFormulaList GetFormulas(OleDbConnection pCon, int pDateStart, int pDateEnd, ReportSupportData pSupport)
        {
            ReportFormulaList Result = new ReportFormulaList();
            Result.Config = pSupport.Config;
            Dictionary<int, ReportFormula> Formulas = new Dictionary<int, ReportFormula>();
            using (OleDbDataReader rd = new OleDbCommand("SELECT ID, Operator, Can_ID, Base_Name, SF, Keys FROM Formulas ORDER BY ID", pCon).ExecuteReader())
            {
                while (rd.Read())
                {
                    ReportFormula rf = new ReportFormula();
                    rf.Operator = Convert.ToString(rd["Operator"]);
                    rf.Can_ID = Convert.ToInt32(rd["Can_ID"]);
                    pSupport.Cans.TryGetValue(rf.Can_ID, out rf.Can);
                    rf.Base_Name = Convert.ToString(rd["Base_Name"]);
                    rf.SFList.AddRange(Convert.ToString(rd["SF"]).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
                    rf.Keys.AddRange(Convert.ToString(rd["Keys"]).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
                    Formulas.Add(Convert.ToInt32(rd["ID"]), rf);
                    Result.Add(rf);
                }
            }
            OleDbCommand cmd = new OleDbCommand("SELECT ID, Formula_ID, ManagedDate FROM Dispensings WHERE ManagedDate >= ? AND (? = 0 OR ManagedDate < ?) ORDER BY ManagedDate", pCon);
            cmd.Parameters.AddWithValue("@s", (double)pDateStart);
            cmd.Parameters.AddWithValue("@e1", pDateEnd);
            cmd.Parameters.AddWithValue("@e2", (double)pDateEnd + 1);
            Dictionary<int, ReportDispensing> Dispensings = new Dictionary<int, ReportDispensing>();
            using (OleDbDataReader rd = cmd.ExecuteReader())
            {
                while (rd.Read())
                {
                    ReportDispensing rd2 = new ReportDispensing();
                    rd2.ManagedDate = DateTime.FromOADate(Convert.ToDouble(rd["ManagedDate"]));
                    Dispensings.Add(Convert.ToInt32(rd["ID"]), rd2);
                    ReportFormula rf;
                    if (Formulas.TryGetValue(Convert.ToInt32(rd["Formula_ID"]), out rf))
                    {
                        rf.DispensedCans.Add(rd2);
                    }
                }
            }
            using (OleDbDataReader rd = new OleDbCommand("SELECT Dispensing_ID, Component_ID, Ml, G FROM Dispensed", pCon).ExecuteReader())
            {
                while (rd.Read())
                {
                    ReportDispensing rd2;
                    if (Dispensings.TryGetValue(Convert.ToInt32(rd["Dispensing_ID"]), out rd2))
                    {
                        ReportDispensedComponent dc = new ReportDispensedComponent();
                        dc.IDComponent = Convert.ToInt32(rd["Component_ID"]);
                        pSupport.Components.TryGetValue(dc.IDComponent, out dc.Component);
                        dc.Dispensed.Ml = Convert.ToDouble(rd["Ml"]);
                        dc.Dispensed.G = Convert.ToDouble(rd["G"]);
                        rd2.Add(dc);
                    }
                }
            }
            return Result;
        }
    }

    public class ReportConfig
    {
        public List<string> SFNames = new List<string>();
        public List<string> KeyNames = new List<string>();

        public string GetSFName(int pIndex)
        {
            return pIndex < SFNames.Count ? SFNames[pIndex] : "SF " + (pIndex + 1);
        }

        public string GetKeyName(int pIndex)
        {
            return pIndex < KeyNames.Count ? KeyNames[pIndex] : "Key " + (pIndex + 1);
        }
    }

    public class ReportSupportData
    {
        public ReportConfig Config = new ReportConfig();
        public Dictionary<int, ReportCan> Cans = new Dictionary<int, ReportCan>();
        public Dictionary<int, ReportComponent> Components = new Dictionary<int, ReportComponent>();
    }

    public class ReportCan
    {
        public string Description = "";
        public ReportCan(string pDescription) { Description = pDescription; }
    }

    public class ReportComponent
    {
        public string Code = "";
        public ReportComponent(string pCode) { Code = pCode; }
    }

    public class ReportQuantity
    {
        public double Ml;
        public double G;
    }

    public class ReportDispensedComponent
    {
        public ReportComponent Component;
        public int IDComponent;
        public ReportQuantity Dispensed = new ReportQuantity();
    }

    /// <summary> One dispensed can: its date and the components it received </summary>
    public class ReportDispensing : List<ReportDispensedComponent>
    {
        public DateTime ManagedDate;
    }

    public class ReportFormula
    {
        public string Operator = "";
        public ReportCan Can;
        public int Can_ID;
        public string Base_Name = "";
        public List<string> SFList = new List<string>();
        public List<string> Keys = new List<string>();
        public List<ReportDispensing> DispensedCans = new List<ReportDispensing>();
    }

    /// <summary> Formulas of one or more archives, with the widest SF, key and component counts </summary>
    public class ReportFormulaList : List<ReportFormula>
    {
        public ReportConfig Config = new ReportConfig();

        public void AddReportFormulaList(ReportFormulaList pList)
        {
            AddRange(pList);
            if (pList.Config.SFNames.Count > 0 || pList.Config.KeyNames.Count > 0)
            {
                Config = pList.Config;
            }
        }

        public int MaxSFCount
        {
            get { int Max = 0; foreach (ReportFormula rf in this) { Max = Math.Max(Max, rf.SFList.Count); } return Max; }
        }

        public int MaxKeysCount
        {
            get { int Max = 0; foreach (ReportFormula rf in this) { Max = Math.Max(Max, rf.Keys.Count); } return Max; }
        }

        public int MaxCompsCount
        {
            get
            {
                int Max = 0;
                foreach (ReportFormula rf in this)
                {
                    foreach (ReportDispensing rd in rf.DispensedCans)
                    {
                        Max = Math.Max(Max, rd.Count);
                    }
                }
                return Max;
            }
        }
    }
}
