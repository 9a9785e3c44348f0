/*
 * Opens TeltaVel's frmShowReports on a March 2026 period, checks which buttons are enabled and
 * that no frmWait is left open, then fills its private grid by hand and calls its private
 * ExportCSV through reflection. The constructor points the HERO_SW Path registry values PData and
 * TintWise, and SolviVio.Common.DataPath, at a fresh temp folder. Dispose restores the thread
 * culture and removes both registry values. The Collection attribute stops xUnit from running this
 * class in parallel with the other classes in the same collection, which use the same registry
 * key.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using TeltaVel;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// TeltaVel's frmShowReports (018) on Xvfb, reading through the SolviVio stand-in. The stand-in's
    /// archives are Jet .mdb files, which Mono cannot open (its OleDb is not implemented), so the
    /// form is opened on a period with no archive, and the CSV export runs on a filled grid.
    /// </summary>
    [Collection("HERO_SW registry")]
    public class ReportsTests : IDisposable
    {
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "twreports" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the test switches to it-IT, so Dispose can put the original culture
        /// back.
        /// </summary>
        private readonly CultureInfo _Culture = Thread.CurrentThread.CurrentCulture;

        public ReportsTests()
        {
            Directory.CreateDirectory(_Dir);
            using (RegistryKey vKey = Registry.LocalMachine.CreateSubKey(@"Software\HERO_SW\Path"))
            {
                vKey.SetValue("PData", _Dir);
                vKey.SetValue("TintWise", Path.Combine(_Dir, "Main.exe"));
            }
            SolviVio.Common.DataPath = _Dir;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _Culture;
            using (RegistryKey vKey = Registry.LocalMachine.CreateSubKey(@"Software\HERO_SW\Path"))
            {
                vKey.DeleteValue("PData", false);
                vKey.DeleteValue("TintWise", false);
            }
            try { Directory.Delete(_Dir, true); } catch { }
        }

        private static T Field<T>(Form pForm, string pName)
        {
            // Reads a private field of the form by name; a wrong name makes GetField return null
            // and the call throw.
            return (T)typeof(frmShowReports).GetField(pName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pForm);
        }

        [Fact]
        public void ShowReportsOpensAndExportsCsvWithTheCultureListSeparator()
        {
            // it-IT's list separator is ";", which the expected CSV uses.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
            // The period bounds are passed as OLE Automation dates.
            using (frmShowReports vForm = new frmShowReports(new DateTime(2026, 3, 1).ToOADate(), new DateTime(2026, 3, 31).ToOADate(), "Store 7", "Alpha Paints", false))
            {
                vForm.WindowState = FormWindowState.Normal;
                vForm.Show();
                Application.DoEvents();
                Assert.True(Field<Button>(vForm, "btnExit").Enabled);
                // Export stays disabled while no report has been loaded.
                Assert.False(Field<Button>(vForm, "btnExport").Enabled);
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is frmWait);

                DataGridView vGrid = Field<DataGridView>(vForm, "dgReports");
                Assert.Empty(vGrid.Columns);
                foreach (string vHeader in new[] { "Store #", "Operator", "Date", "Base", "Col #1", "Col #1 Qty" })
                    vGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = vHeader });
                // The hidden Operator column is left out of the export, as the expected header
                // shows.
                vGrid.Columns[1].Visible = false;
                // The null quantity cell is written as an empty field; each line ends with a
                // trailing separator.
                vGrid.Rows.Add("Store 7", "", "02/03/2026", "B1", "C1", null);

                string vCsv = Path.Combine(_Dir, "report.csv");
                typeof(frmShowReports).GetMethod("ExportCSV", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vForm, new object[] { vCsv });
                Assert.Equal(new[] { "Store #;Date;Base;Col #1;Col #1 Qty;", "Store 7;02/03/2026;B1;C1;;" }, File.ReadAllLines(vCsv));
                vForm.Close();
            }
            // Disposing the form at the end of the using block removes it from
            // Application.OpenForms.
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is frmShowReports);
        }
    }
}
