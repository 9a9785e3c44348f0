/*
 * Loads the LanbeVan translation plug-in through TranslaterDrv and through the static
 * CTXTranslations, and checks lookups, culture fallback and form translation in en-US and it-IT.
 * One TranslationDataFolder, shared by every test of the class as an xUnit class fixture, copies
 * the plug-in DLL and its two satellite assemblies from the test output folder into a temp
 * Translation\CTX folder. The CTXTranslations test points the "PData" HERO path at that folder and
 * writes Language.INI there. For that reason the class sits in the "HERO_SW registry" collection,
 * and the fixture clears the path again in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HERO_CTXTranslations;
using LorleTor;
using SelbeBex.Statics;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// A HERO data folder whose Translation\CTX folder holds the LanbeVan plug-in as it ships: the
    /// DLL and its culture folders (en-US, it-IT) with the satellite assemblies.
    /// </summary>
    public class TranslationDataFolder : IDisposable
    {
        /// <summary>
        /// The GUID in the name keeps each fixture's folder apart from any other.
        /// </summary>
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "twtrans" + Guid.NewGuid().ToString("N"));

        public string PluginPath { get { return Path.Combine(Path.Combine(DataPath, "Translation"), "CTX"); } }

        public TranslationDataFolder()
        {
            // The satellite assemblies come from the culture subfolders next to the test assembly
            // and keep that same layout under PluginPath.
            string vBin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(PluginPath);
            File.Copy(Path.Combine(vBin, "LanbeVan.dll"), Path.Combine(PluginPath, "LanbeVan.dll"));
            foreach (string vCulture in new[] { "en-US", "it-IT" })
            {
                Directory.CreateDirectory(Path.Combine(PluginPath, vCulture));
                File.Copy(Path.Combine(Path.Combine(vBin, vCulture), "LanbeVan.resources.dll"), Path.Combine(Path.Combine(PluginPath, vCulture), "LanbeVan.resources.dll"));
            }
        }

        public void Dispose()
        {
            // Clears the path that the Language.INI test set, before the folder it points at is
            // deleted.
            SelbeBexTests.SetHeroPath("PData", null);
            // Delete failures are swallowed so that Dispose never throws.
            try { Directory.Delete(DataPath, true); } catch { }
        }
    }

    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with each other.
    /// </summary>
    [Collection("HERO_SW registry")]
    public class TranslationTests : IClassFixture<TranslationDataFolder>
    {
        private readonly TranslationDataFolder _Data;

        public TranslationTests(TranslationDataFolder pData)
        {
            _Data = pData;
        }

        [Fact]
        public void TranslaterDrvLoadsThePluginOfItsFolderAndLooksUpInTheCurrentCultureThenEnglish()
        {
            TranslaterDrv vDrv = new TranslaterDrv(_Data.PluginPath);
            Assert.True(vDrv.IsPluginReady);
            // Cultures are matched by folder name and sorted, so the order GetAvailableCultures
            // returns does not matter.
            Assert.Equal(new[] { "en-US", "it-IT" }, vDrv.GetAvailableCultures().Select(c => c.FolderName).OrderBy(n => n).ToArray());

            vDrv.SetCurrentCulture("it-IT");
            Assert.Equal("Attenzione", vDrv.GetString("Warning"));
            // Only letters, digits and '_' of the code count.
            Assert.Equal("Impostazioni", vDrv.GetString("&Settings..."));
            Assert.Equal("Controlla ora", vDrv.GetString("Check now"));
            // GetStrings returns the translations in the order of the codes.
            Assert.Equal(new[] { "Errore", "Stato" }, vDrv.GetStrings(new[] { "Error", "Status" }));
            Dictionary<string, string> vAll = new Dictionary<string, string>();
            // The enumerator yields the key and value of each entry of the current culture.
            for (System.Collections.IDictionaryEnumerator vEntries = vDrv.GetEnumerator(); vEntries.MoveNext(); )
                vAll[(string)vEntries.Key] = (string)vEntries.Value;
            Assert.Equal("Attenzione", vAll["Warning"]);

            // A culture the plug-in lacks falls back to English, then to the code or the default.
            vDrv.SetCurrentCulture("fr-FR");
            // fr-FR is not in the plug-in, so this key gives its English text.
            Assert.Equal("A database update is available, download it now?", vDrv.GetString("DatabaseDownloadNow"));
            Assert.Equal("No such code", vDrv.GetString("No such code"));
            // With false, an unknown code gives an empty string instead of the code.
            Assert.Equal("", vDrv.GetString("No such code", false));
            // A default string, when given, replaces the code.
            Assert.Equal("fallback", vDrv.GetString("No such code", "fallback"));
            vDrv.Dispose();
        }

        [Fact]
        public void TranslaterDrvListsACultureThatNoLookupHasLoadedYet()
        {
            TranslaterDrv vDrv = new TranslaterDrv(_Data.PluginPath);
            vDrv.SetCurrentCulture("it-IT");
            Dictionary<string, string> vAll = new Dictionary<string, string>();
            // The enumeration comes right after SetCurrentCulture with no GetString before it, and
            // must already see the it-IT entries.
            for (System.Collections.IDictionaryEnumerator vEntries = vDrv.GetEnumerator(); vEntries.MoveNext(); )
                vAll[(string)vEntries.Key] = (string)vEntries.Value;
            Assert.Equal("Attenzione", vAll["Warning"]);
            vDrv.Dispose();
        }

        [Fact]
        public void TranslaterDrvWithoutPluginGivesTheCodeBack()
        {
            // An existing folder without the DLL, and further down a folder that does not exist,
            // both leave the plug-in not ready.
            string vEmpty = Path.Combine(_Data.DataPath, "Empty");
            Directory.CreateDirectory(vEmpty);
            TranslaterDrv vDrv = new TranslaterDrv(vEmpty);
            Assert.False(vDrv.IsPluginReady);
            // Without a plug-in, GetString hands back the code.
            Assert.Equal("Warning", vDrv.GetString("Warning"));
            Assert.False(new TranslaterDrv(Path.Combine(_Data.DataPath, "Missing")).IsPluginReady);
        }

        [Fact]
        public void TranslateFormTranslatesByTagNameAndTextWithGridMenuAndComboButSkipsDoNotTranslate()
        {
            TranslaterDrv vDrv = new TranslaterDrv(_Data.PluginPath);
            vDrv.SetCurrentCulture("it-IT");
            using (Form vForm = new Form { Text = "Settings" })
            {
                // The four labels cover lookup by Tag, by Name and by Text, plus the
                // DoNotTranslate tag, which leaves its text as it is; "Error:" is found because
                // only letters, digits and '_' count.
                Label vByTag = new Label { Tag = "Warning", Text = "x" };
                Button vByName = new Button { Name = "Status", Text = "y" };
                Label vByText = new Label { Name = "label1", Text = "Error:" };
                Label vKept = new Label { Tag = "DoNotTranslate", Text = "Error" };
                DataGridView vGrid = new DataGridView();
                vGrid.Columns.Add("colInfo", "Information");
                MenuStrip vMenu = new MenuStrip();
                ToolStripMenuItem vItem = new ToolStripMenuItem("&License...");
                vItem.DropDownItems.Add("Check now");
                vMenu.Items.Add(vItem);
                ComboBox vCombo = new ComboBox();
                // The combo item with no translation keeps its text.
                vCombo.Items.AddRange(new object[] { "Question", "Unknown text" });
                // Nesting the labels in a Panel shows that TranslateForm reaches child controls.
                Panel vPanel = new Panel();
                vPanel.Controls.AddRange(new Control[] { vByTag, vByName, vByText, vKept });
                vForm.Controls.AddRange(new Control[] { vPanel, vGrid, vMenu, vCombo });

                Assert.True(vDrv.TranslateForm(vForm));

                // The form's own Text is translated too.
                Assert.Equal("Impostazioni", vForm.Text);
                Assert.Equal("Attenzione", vByTag.Text);
                Assert.Equal("Stato", vByName.Text);
                Assert.Equal("Errore", vByText.Text);
                Assert.Equal("Error", vKept.Text);
                Assert.Equal("Informazione", vGrid.Columns[0].HeaderText);
                Assert.Equal("Licenza", vItem.Text);
                Assert.Equal("Controlla ora", vItem.DropDownItems[0].Text);
                Assert.Equal(new object[] { "Domanda", "Unknown text" }, vCombo.Items.Cast<object>().ToArray());
            }
        }

        [Fact]
        public void CTXTranslationsTakesItsLanguageFromLanguageIniAndWritesTheChosenOneBack()
        {
            // Points the PData HERO path at the fixture folder, where CTXTranslations then finds
            // CTX\Language.INI.
            SelbeBexTests.SetHeroPath("PData", _Data.DataPath);
            string vIni = Path.Combine(Path.Combine(_Data.DataPath, "CTX"), "Language.INI");
            Directory.CreateDirectory(Path.GetDirectoryName(vIni));
            // The culture name goes under section Language, key Code.
            INIFile.WriteINIValue(vIni, "Language", "Code", "it-IT");

            Assert.Equal("Attenzione", CTXTranslations.GetString("Warning"));
            string[] vLanguages = CTXTranslations.GetAvailableLanguagesDescription();
            // The descriptions come as the languages' own names, English and italiano, sorted
            // before comparing.
            Assert.Equal(new[] { "English", "italiano" }, vLanguages.OrderBy(l => l).ToArray());

            // SetCurrentCulture takes an index into the description array and writes the chosen
            // culture code back to Language.INI.
            CTXTranslations.SetCurrentCulture(Array.IndexOf(vLanguages, "English"));
            Assert.Equal("en-US", INIFile.ReadINIValue(vIni, "Language", "Code", ""));
            Assert.Equal("Settings", CTXTranslations.GetString("Settings"));

            // A BaseFormGradient is translated like any other Form.
            using (SelbeBex.BaseFormGradient vForm = new SelbeBex.BaseFormGradient { Text = "Check now" })
            {
                CTXTranslations.SetCurrentCulture(Array.IndexOf(vLanguages, "italiano"));
                Assert.True(CTXTranslations.TranslateForm(vForm));
                Assert.Equal("Controlla ora", vForm.Text);
            }
        }
    }
}
