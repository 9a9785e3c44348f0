/*
 * Runs TintWiseStarter end to end in one process. Each test points the PData and PFile registry
 * values at a fresh temporary folder and writes the settings, licence values, plug-ins or database
 * files its case needs. It then builds the starter with command-line arguments and inspects its
 * private fields through reflection. Dialogs the starter opens are found and answered by WinForms
 * timers, and background work is awaited by polling. The collection attribute makes xUnit run
 * tests sharing the "HERO_SW registry" collection one after another, since they all rewrite the
 * same machine-wide registry values.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HERO_License;
using HERO_License.SoftwareLicenses;
using Hero_TintWiseCL;
using hTintwiseStarter;
using Microsoft.Win32;
using SelbeBex.Statics;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// The starter (013) as App starts it: TintWiseStarter built with the command arguments on a
    /// HERO_SW data folder (registry PData/PFile -> temp folders), with TintWise as the
    /// stubs/Hero_TintWiseCL stand-in. No test reaches ExitProgram (Environment.Exit).
    /// </summary>
    [Collection("HERO_SW registry")]
    public class StarterTests : IDisposable
    {
        /// <summary>
        /// Machine-wide key whose PData and PFile values the constructor overwrites and Dispose
        /// deletes, so no other test may use them at the same time.
        /// </summary>
        private const string PathKey = @"HKEY_LOCAL_MACHINE\Software\HERO_SW\Path";
        /// <summary>
        /// A new Guid in "N" form (32 hex digits, no hyphens) gives every test instance its own
        /// folder, so leftovers from one test never reach another.
        /// </summary>
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "twstarter" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set by each test. It stays null if the starter's constructor throws, which is why
        /// Dispose checks it before touching the icon and licences.
        /// </summary>
        private TintWiseStarter _Starter;

        public StarterTests()
        {
            // Both folders must exist before the starter reads the paths; "data" receives
            // settings, translations and databases, and "bin" receives plug-ins.
            Directory.CreateDirectory(Path.Combine(_Dir, "data"));
            Directory.CreateDirectory(Path.Combine(_Dir, "bin"));
            // Registry.SetValue creates the key if it is missing; these values are what Dispose
            // later removes with DeleteValue.
            Registry.SetValue(PathKey, "PData", Path.Combine(_Dir, "data"));
            Registry.SetValue(PathKey, "PFile", Path.Combine(_Dir, "bin"));
            // App's part: the log manager the libraries get their loggers from.
            velveVex.LogManager.SetPlatformSpecificLogManager(new log4net.InstanceLogManager());
            // The board-check tool the starter runs from its own folder (stubs/CheckTelrevexBoards).
            _CheckTool = Path.Combine(Application.StartupPath, "HERO_CheckTelrevexBoards.exe");
            // The tool is copied in only when absent, and only then is its path kept. If a copy
            // was already there, the field is null so Dispose leaves a file it did not create.
            if (!File.Exists(_CheckTool))
                File.Copy(Path.Combine(Path.GetDirectoryName(new Uri(typeof(StarterTests).Assembly.CodeBase).LocalPath), "HERO_CheckTelrevexBoards.exe"), _CheckTool);
            else
                _CheckTool = null;
        }

        /// <summary>
        /// Non-null only when this instance copied the check tool itself; Dispose deletes exactly
        /// that file.
        /// </summary>
        private readonly string _CheckTool;

        /// <summary>
        /// Runs after every test, in order: tray icon, licences, registry values, temp folder, log
        /// manager, copied tool.
        /// </summary>
        public void Dispose()
        {
            if (_Starter != null)
            {
                // The icon is hidden before it is disposed so it does not linger in the
                // notification area after the test.
                NotifyIcon icon = Field<NotifyIcon>("_Icon");
                if (icon != null) { icon.Visible = false; icon.Dispose(); }
                // Each instance's licence is reset so the trial state a test created or altered
                // does not carry over to the next test on this machine.
                foreach (InstanceSettings instance in _Starter.Settings.Instances)
                    instance.License.ResetLicense();
            }
            // CreateSubKey opens the key, or creates it if missing. DeleteValue with false does
            // not throw when a value is already gone.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\HERO_SW\Path"))
            {
                key.DeleteValue("PData", false);
                key.DeleteValue("PFile", false);
            }
            // A failed delete, for instance a file still held by a plug-in loaded from the folder,
            // is swallowed so cleanup goes on to the remaining steps.
            try { Directory.Delete(_Dir, true); } catch { }
            // Undoes the log manager set in the constructor.
            velveVex.LogManager.SetPlatformSpecificLogManager(null);
            if (_CheckTool != null)
                File.Delete(_CheckTool);
        }

        /// <summary>
        /// Reads a private instance field declared on TintWiseStarter. A wrong name makes GetField
        /// return null and the call throw. A null field value casts to null for reference types,
        /// which the tests assert on directly.
        /// </summary>
        private T Field<T>(string pName)
        {
            return (T)typeof(TintWiseStarter).GetField(pName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_Starter);
        }

        /// <summary>Writes StarterSettings.xml and Instances\Instance1.xml as the starter saves them.</summary>
        private StarterSettings SaveSettings(int pSelectedDriverIndex, int pMatricola)
        {
            // One instance is configured, so Instances[0] is the only entry the starter will load.
            // The driver index and serial (Matricola) are the values each test varies.
            StarterSettings settings = new StarterSettings(false);
            settings.InstancesCount = 1;
            settings.Instances[0].SelectedDriverIndex = pSelectedDriverIndex;
            settings.Instances[0].Matricola = pMatricola;
            // Save must succeed, or the starter would run on settings the test never wrote.
            Assert.True(settings.Save());
            return settings;
        }

        [Fact]
        public void StartsTheTrialInstanceOnTintWiseWithTheArgumentsAndItsDriver()
        {
            // Random.Next(1, int.MaxValue) gives a serial from 1 to int.MaxValue - 1, so runs on
            // the same machine rarely share licence state.
            SaveSettings((int)BelvaNo.E_POSDevelopedDrivers.PCPInternalDriver, new Random().Next(1, int.MaxValue));

            // "ONLYDEMO:1" is the argument that ends up as ForceDemoMode below.
            _Starter = new TintWiseStarter(new[] { "/I", "ONLYDEMO:1" });

            // The starter did not begin shutting down during construction.
            Assert.False(_Starter._ShuttingDown);
            InstanceSettings instance = _Starter.Settings.Instances.Single();
            Assert.Equal(E_SoftwareLicenseType.Trial, instance.License.LicenseType);
            // The saved index PCPInternalDriver was resolved to a PCPInternalPOSDriver object.
            Assert.IsType<PCPInternalPOSDriver>(instance.SelectedDriver);

            TintWiseCL tintWise = Field<TintWiseCL>("_TintWiseCL");
            Assert.NotNull(tintWise);
            // UIStarted is already true when the constructor returns, so the instance was started
            // synchronously.
            Assert.True(tintWise.UIStarted);
            Assert.True(tintWise.StartInfo.ForceDemoMode);
            Assert.True(tintWise.StartInfo.ExternalCommandsSilent == false);
            // The internal driver is passed to TintWise as POSDrv_INTERNAL, cast to short to match
            // DispenserDriverType.
            Assert.Equal((short)POSDriverTypes.POSDrv_INTERNAL, tintWise.StartInfo.DispenserDriverType);
        }

        [Fact]
        public void AnExpiredInstanceIsNotRun()
        {
            // The serial is kept because the licence values below are tied to this instance's
            // licence paths.
            int matricola = new Random().Next(1, int.MaxValue);
            StarterSettings settings = SaveSettings((int)BelvaNo.E_POSDevelopedDrivers.PCPInternalDriver, matricola);
            TintWisePosLicense lic = settings.Instances[0].License;
            // The licence is checked once before its trial values are overwritten.
            lic.CheckLicense();
            Crypting crypting = new Crypting(Common.ActivationKey);
            // Stores 2 under TDL and a date three days in the past under TLCD; with these values
            // the starter reads the licence as Expired.
            StoreTrialValue(lic, "TDL", crypting.EncodeInt(2));
            StoreTrialValue(lic, "TLCD", crypting.EncodeDateTime(DateTime.Now.AddDays(-3)));

            // No ONLYDEMO argument here, so the licence alone decides whether the instance runs.
            _Starter = new TintWiseStarter(new[] { "/I" });

            Assert.Equal(E_SoftwareLicenseType.Expired, _Starter.Settings.Instances[0].License.LicenseType);
            // No TintWiseCL exists, so an expired instance is never started.
            Assert.Null(Field<TintWiseCL>("_TintWiseCL"));
        }

        /// <summary>TintWise's language list, which the tray menu is built from once TintWise reports its UI started.</summary>
        private void WriteTintWiseLanguages()
        {
            // The file goes under data\Translation, the data folder the registry points at.
            Directory.CreateDirectory(Path.Combine(_Dir, "data", "Translation"));
            // One tab-separated header row plus one en-GB row give the menu builder exactly one
            // language to offer.
            File.WriteAllText(Path.Combine(_Dir, "data", "Translation", "TintWiseLanguageCodes.txt"), "Name\tNativeName\tEnglishName\tDisplayName\tTintWiseName\r\n"
                + "en-GB\tEnglish (UK)\tEnglish (United Kingdom)\tEnglish\tENG\r\n");
        }

        /// <summary>Runs pOpen until it opens the licence dialog: closes it, and returns its lines and the balloon's text shown meanwhile (null if none).</summary>
        private static string[] LicenceDialogLines(Action pOpen, out string pBalloon)
        {
            // Both stay null if the dialog never appears while pOpen runs. Callers use that to
            // tell "no dialog" from "dialog with no lines".
            string[] shown = null;
            string balloon = null;
            // A WinForms timer ticks only while a message loop runs on this thread. It therefore
            // fires while pOpen is blocked inside the dialog's modal loop, polling every 200 ms.
            Timer closer = new Timer { Interval = 200 };
            closer.Tick += (s, e) =>
            {
                // Matched by type name, because the frmLicense type is not referenced by this
                // assembly.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "frmLicense");
                if (dialog == null) return;
                // Stopped first so a later tick cannot handle the same dialog again while it
                // closes.
                closer.Stop();
                // The balloon is read while the dialog is still up; the null-conditional yields
                // null when no BalloonWindow is open.
                balloon = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "BalloonWindow")?.Text;
                // The dialog must hold exactly one ListBox; each item becomes one returned line
                // through ToString.
                shown = dialog.Controls.OfType<ListBox>().Single().Items.Cast<object>().Select(o => o.ToString()).ToArray();
                // Closing ends the modal loop, so pOpen can return.
                dialog.Close();
            };
            closer.Start();
            // Blocks until the dialog is closed by the tick, or returns at once if no dialog
            // opens.
            pOpen();
            closer.Dispose();
            pBalloon = balloon;
            return shown;
        }

        /// <summary>
        /// The menu is built only after TintWise reports its UI started and a language list exists,
        /// hence WriteTintWiseLanguages before the starter.
        /// </summary>
        [Fact]
        public void TheTrayMenuIsBuiltOnceTheInstanceRuns()
        {
            SaveSettings((int)BelvaNo.E_POSDevelopedDrivers.PCPInternalDriver, new Random().Next(1, int.MaxValue));
            WriteTintWiseLanguages();
            _Starter = new TintWiseStarter(new[] { "/I" });

            ContextMenu menu = Field<ContextMenu>("_Menu");
            Assert.NotNull(menu);
            // The tray icon shows the same menu object held in _Menu, not a copy.
            Assert.Same(menu, Field<NotifyIcon>("_Icon").ContextMenu);
            string[] items = menu.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray();
            Assert.Contains(_Starter.Settings.Instances[0].Description, items);
            // Matched by prefix because the item text may carry more after "License".
            Assert.Contains(items, t => t.StartsWith("License"));
            Assert.Contains(items, t => t.StartsWith("Software Update"));

            // The License item opens the licence dialog with the instance's trial.
            string[] shown = LicenceDialogLines(() => menu.MenuItems.Cast<MenuItem>().First(m => m.Text.StartsWith("License")).PerformClick(), out _);
            Assert.NotNull(shown);
            // Assert.Single returns the dialog's only line, which names the trial.
            Assert.Contains("Trial", Assert.Single(shown));
        }

        [Fact]
        public void TheStarterRunsWithItsSavedSoftwareUpdateSettings()
        {
            StarterSettings settings = SaveSettings((int)BelvaNo.E_POSDevelopedDrivers.PCPInternalDriver, new Random().Next(1, int.MaxValue));
            // Both values are changed after the first save and saved again, so the starter must
            // read them back from disk rather than use defaults.
            settings.UpdateSettings.CheckForUpdateMode = HERO_UpgradeUtilities.E_CheckForUpdateMode.Scheduled;
            settings.UpdateSettings.CheckIntervalHours = 6;
            Assert.True(settings.Save());

            _Starter = new TintWiseStarter(new[] { "/I" });

            Assert.Equal(HERO_UpgradeUtilities.E_CheckForUpdateMode.Scheduled, _Starter.Settings.UpdateSettings.CheckForUpdateMode);
            // 6 hours, the interval saved above.
            Assert.Equal(6, _Starter.Settings.UpdateSettings.CheckIntervalHours);
        }

        [Fact]
        public void SilentSoftwareUpdatesTurnedOffInTheSettingsDialogStayOff()
        {
            StarterSettings settings = SaveSettings((int)BelvaNo.E_POSDevelopedDrivers.PCPInternalDriver, new Random().Next(1, int.MaxValue));
            // Starts from a saved true, so a false read back at the end can only come from the
            // dialog.
            settings.SilentUpdate = true;
            Assert.True(settings.Save());
            WriteTintWiseLanguages();
            _Starter = new TintWiseStarter(new[] { "/I" });

            // Software Update > Settings...: the user turns silent updates off in the grid and confirms.
            Timer editor = new Timer { Interval = 200 };
            editor.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "frmUpdateSettings");
                if (dialog == null) return;
                editor.Stop();
                PropertyGrid grid = dialog.Controls.OfType<PropertyGrid>().Single();
                // The change goes through the property descriptor, as an edit in the grid would,
                // on whatever object the grid shows.
                System.ComponentModel.TypeDescriptor.GetProperties(grid.SelectedObject)["SilentUpdate"].SetValue(grid.SelectedObject, false);
                // The dialog has a single Button, which confirms and closes it.
                dialog.Controls.OfType<Button>().Single().PerformClick();
            };
            editor.Start();
            // Item 1 of the "Software Update" submenu is the settings entry; the click blocks
            // until the timer confirms the dialog.
            Field<ContextMenu>("_Menu").MenuItems.Cast<MenuItem>().Single(m => m.Text == "Software Update").MenuItems[1].PerformClick();
            editor.Dispose();

            // Read from a newly built StarterSettings rather than _Starter.Settings, so the
            // assertion is about what was stored.
            Assert.False(new StarterSettings(true).SilentUpdate);
        }

        [Fact]
        public void ATrialWithFewDaysLeftShowsItsBalloonAndOpensTheLicenceDialog()
        {
            // Same trial set-up as the expired case, but with 3 stored under TDL and the current
            // time under TLCD.
            StarterSettings settings = SaveSettings((int)BelvaNo.E_POSDevelopedDrivers.PCPInternalDriver, new Random().Next(1, int.MaxValue));
            TintWisePosLicense lic = settings.Instances[0].License;
            lic.CheckLicense();
            Crypting crypting = new Crypting(Common.ActivationKey);
            StoreTrialValue(lic, "TDL", crypting.EncodeInt(3));
            StoreTrialValue(lic, "TLCD", crypting.EncodeDateTime(DateTime.Now));

            // Here the constructor itself opens the licence dialog, so the starter is built inside
            // the helper.
            string[] shown = LicenceDialogLines(() => _Starter = new TintWiseStarter(new[] { "/I" }), out string balloon);

            // The balloon reports the 3 days stored above.
            Assert.Contains("The license will expire in 3 days", balloon);
            // The dialog's single line shows the trial with its 3 days: "Trial (3)".
            Assert.Contains("Trial (3)", Assert.Single(shown));
        }

        /// <summary>
        /// A driver plug-in for the dispense test, built into HEROBinPath\Main\Plugins\TestDriver: it
        /// records what the starter asks and reports every colorant dispensed as required.
        /// </summary>
        private const string TestDriverSource = @"
using System; using System.Collections.Generic; using BelvaNo;
public class TestDriver : CyleLia
{
    public List<string> Calls = new List<string>();
    public List<int> AssociatedDispenserIndexes { get { return new List<int>(); } }
    public short POSDriverType { get { return 3; } }
    public string DriverName { get { return ""TestDriver""; } }
    public bool IsInternal { get { return false; } }
    public int DevelopedDriverIndex { get { return (int)E_POSDevelopedDrivers.PCPEthernetDriver; } }
    public E_ReportManagementMode ReportManagement { get { return E_ReportManagementMode.External; } }
    public E_DriverUnitMode UnitMode { get { return default(E_DriverUnitMode); } }
    public ILoginInfo CurrentLoginAvailableOptions { get; set; }
    public ICollection<IAvailableColorant> AvailableColorants { get; set; }
    public ICollection<ICanister> Canisters { get { return new List<ICanister>() { new Canister(), new Canister() { Association = new CanisterAssociation() { ColorantCode = ""W1"" } } }; } }
    public IPOSSharedSettings POSSharedSettings { get; set; }
    public string FirmwareVersion { get { return """"; } }
    public bool HasAutoDiagnosticPage { get { return false; } }
    public bool HasDispenserSettingsPage { get { return false; } }
    public bool HasExportationISS { get { return false; } }
    public bool HasMaintenancePage { get { return false; } }
    public bool HasManualCommandsPage { get { return false; } }
    public bool HasReportPage { get { return false; } }
    public bool HasSeparatedCalibrationPage { get { return false; } }
    public bool HasTestPage { get { return false; } }
    public bool HasStatusPage { get { return true; } }
    public E_ConnectionState ConnectionState { get; set; }
    public bool CanManageExternalCommands { get { return false; } }
    public bool IsSilent { get; set; }
    public bool IsInvisible { get; set; }
    public event PrintLabelRequiredEventHandler PrintLabelRequired;
    public event EventHandler RestartApplicationNeeded;
    public void SetDispenserMaximumSpeeds(double a, double b) { }
    public bool Initialize() { Calls.Add(""Initialize""); return true; }
    public bool OpenConnection(bool pDemoMode) { Calls.Add(""OpenConnection "" + pDemoMode); ConnectionState = pDemoMode ? E_ConnectionState.DEMO : E_ConnectionState.ON; return true; }
    public bool CloseConnection() { Calls.Add(""CloseConnection""); return true; }
    public IDispensingReport DispenseFormula(IDispensingFormula pFormula)
    {
        DispensedCan can = new DispensedCan() { CanNumber = 1, Result = true };
        foreach (IRequiredFormulaComponent c in pFormula.Components)
        {
            Calls.Add(""Dispense "" + c.ColorantCode + "" "" + c.RequiredMl);
            can.Colorants.Add(new DispensedFormulaComponent() { ColorantCode = c.ColorantCode, RequiredMl = c.RequiredMl, DispensedMl = c.RequiredMl });
        }
        DispensingReport report = new DispensingReport();
        report.Cans.Add(can);
        return report;
    }
    public void AskRestart() { RestartApplicationNeeded(this, EventArgs.Empty); }
    public void ShowCanisters() { }
    public bool ShowMaintenance(bool pOnlyIfNeeded) { return true; }
    public void ShowManualCommands() { }
    public void ShowSettings() { }
    public void ShowSettings(int pDispenserIndex) { }
    public void ShowDispenserTests() { }
    public void ShowDispenserStatus(bool pHideAutomatically) { Calls.Add(""ShowDispenserStatus "" + pHideAutomatically); }
    public void HideDispenserStatus() { }
    public string GetExportationIssFileFullPath() { return """"; }
    public void ShowReport() { }
    public string GetExternalCommandsOutputFile(string pInputFile) { return """"; }
    public string GetExternalCommandsOutputFile(string pInputFile, IDispensingFormula pFormula) { return """"; }
    public string GetExternalCommandsOutputFile(string pInputFile, IDispensingFormula pFormula, ref IDispensingReport pReport) { return """"; }
    public void ShowAutodiagnosticPage() { }
    public void ShowCalibrationPage() { }
    public void Dispose() { Calls.Add(""Dispose""); }
}";

        /// <summary>
        /// Compiles TestDriverSource at run time into bin\Main\Plugins\TestDriver\TestDriver.dll,
        /// referencing System.dll and the assembly that declares CyleLia. The compiled driver logs
        /// every Initialize, OpenConnection, Dispense, CloseConnection, Dispose and
        /// ShowDispenserStatus call in its public Calls list. It reports every component dispensed
        /// at its required ml in one can. It has two canisters, the first with no colorant and the
        /// second holding W1, and reports POSDriverType 3.
        /// </summary>
        private void BuildTestDriverPlugin()
        {
            string folder = Path.Combine(_Dir, "bin", "Main", "Plugins", "TestDriver");
            Directory.CreateDirectory(folder);
            // The output path in CompilerParameters makes the compiler write the assembly to disk,
            // where the starter's plug-in scan can find it.
            System.CodeDom.Compiler.CompilerParameters parameters = new System.CodeDom.Compiler.CompilerParameters(
                new[] { "System.dll", new Uri(typeof(BelvaNo.CyleLia).Assembly.CodeBase).LocalPath }, Path.Combine(folder, "TestDriver.dll"));
            System.CodeDom.Compiler.CompilerResults results = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(parameters, TestDriverSource);
            // On failure the message lists every compiler error, one per line.
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<System.CodeDom.Compiler.CompilerError>().Select(e => e.ToString())));
        }

        [Fact]
        public void ThePlugInFromThePluginsFolderIsConnectedAndADispenseRequestReachesIt()
        {
            BuildTestDriverPlugin();
            // The real 029/037 plug-in beside it: its class holds a WPF window, which Mono can't load, so it is skipped.
            Directory.CreateDirectory(Path.Combine(_Dir, "bin", "Main", "Plugins", "PCPEth"));
            File.Copy(Path.Combine(Path.GetDirectoryName(new Uri(typeof(StarterTests).Assembly.CodeBase).LocalPath), "hPCPEthDispenserRev01PosIntegrat.dll"),
                Path.Combine(_Dir, "bin", "Main", "Plugins", "PCPEth", "hPCPEthDispenserRev01PosIntegrat.dll"));
            // The saved index is PCPEthernetDriver, the index TestDriver reports as
            // DevelopedDriverIndex, so TestDriver is the driver the starter selects.
            SaveSettings((int)BelvaNo.E_POSDevelopedDrivers.PCPEthernetDriver, new Random().Next(1, int.MaxValue));

            _Starter = new TintWiseStarter(new[] { "/I", "ONLYDEMO:1" });

            InstanceSettings instance = _Starter.Settings.Instances[0];
            // Four built-in drivers in this order, then TestDriver; the copied PCPEth plug-in adds
            // no entry.
            Assert.Equal(new[] { "PCP dispenser driver rev0 (USB)", "Newton driver", "Manual driver", "Text-file driver", "TestDriver" },
                instance.AvailableDrivers.Select(d => d.DriverName).ToArray());
            BelvaNo.CyleLia driver = Field<BelvaNo.CyleLia>("_TwDrv");
            Assert.Same(instance.SelectedDriver, driver);
            // ONLYDEMO:1 made the starter call OpenConnection(true), which sets DEMO in
            // TestDriver.
            Assert.Equal(BelvaNo.E_ConnectionState.DEMO, driver.ConnectionState);
            TintWiseCL tintWise = Field<TintWiseCL>("_TintWiseCL");
            // The value 3 is TestDriver's POSDriverType, passed through to TintWise.
            Assert.Equal((short)3, tintWise.StartInfo.DispenserDriverType);

            TWDispenseRequestArgs request = new TWDispenseRequestArgs();
            // A formula with two components: W1 at 12.5 ml and R2 at 3 ml.
            request.pFormula = "[FORMULA]\r\nCANS=1\r\n[COMPONENTS]\r\nNUMBER=2\r\n01_CODE=W1\r\n01_ML=12.5\r\n02_CODE=R2\r\n02_ML=3\r\n";
            // Raised through TintWiseCL as TintWise would; the starter passes the components to
            // the driver and writes the result back into request.rReport.
            tintWise.RaiseDispenseFormulaRequest(ref request);

            // Calls is read by reflection because CyleLia does not expose it.
            System.Collections.Generic.List<string> calls = (System.Collections.Generic.List<string>)driver.GetType().GetField("Calls").GetValue(driver);
            // Initialize, then OpenConnection(true), then one Dispense per component in formula
            // order.
            Assert.Equal(new[] { "Initialize", "OpenConnection True", "Dispense W1 12.5", "Dispense R2 3" }, calls);
            Assert.Contains("01_CODE=W1", request.rReport);
            // DispensedMl equals RequiredMl in TestDriver, so component 01 reports 12.5.
            Assert.Contains("01_DISPENSEDML=12.5", request.rReport);

            // The driver asks for a restart: TintWise is closed, its end closes and disposes the driver, and starts the instance again.
            driver.GetType().GetMethod("AskRestart").Invoke(driver, null);
            // Closed is already true when AskRestart returns, so closing TintWise happens
            // synchronously on the event.
            Assert.True(tintWise.Closed);
            // The restart finishes in the background; WaitUntil polls for up to 15 seconds.
            WaitUntil(() => tintWise.UIStarted, "instance started again");
            // The same list grows, so the same driver object is closed, disposed, then initialized
            // and connected again.
            Assert.Equal(new[] { "Initialize", "OpenConnection True", "Dispense W1 12.5", "Dispense R2 3", "CloseConnection", "Dispose", "Initialize", "OpenConnection True" }, calls);
        }

        [Fact]
        public void TheAssociationCheckPassesOverACanisterWithNoColorantAndNamesTheColorantInNone()
        {
            // TestDriver's canisters are the first with no colorant and the second holding W1.
            BuildTestDriverPlugin();
            SaveSettings((int)BelvaNo.E_POSDevelopedDrivers.PCPEthernetDriver, new Random().Next(1, int.MaxValue));
            _Starter = new TintWiseStarter(new[] { "/I", "ONLYDEMO:1" });
            // The driver's first canister holds no colorant, its second W1; R2 is a known colorant in no canister.
            Field<BelvaNo.CyleLia>("_TwDrv").AvailableColorants = new[] { "W1", "R2" }.Select(c => (BelvaNo.IAvailableColorant)new BelvaNo.AvailableColorant() { ColorantCode = c }).ToList();

            TWCheckAssociationsArgs request = new TWCheckAssociationsArgs();
            request.pFormula = "[FORMULA]\r\nCANS=1\r\n[COMPONENTS]\r\nNUMBER=2\r\n01_CODE=W1\r\n01_ML=12.5\r\n02_CODE=R2\r\n02_ML=3\r\n";
            // Both components are checked against the canisters; the canister with no association
            // must not fail the check.
            Field<TintWiseCL>("_TintWiseCL").RaiseCheckAssociationRequest(ref request);

            Assert.False(request.rIsOk);
            // Each unassociated colorant is listed followed by "; ", so R2 alone gives "R2; ".
            Assert.Equal("R2; ", request.rNotAssociatedString);
        }

        [Fact]
        public void TheStatusItemOfAnInvisibleStartShowsTheDriversStatusPage()
        {
            BuildTestDriverPlugin();
            SaveSettings((int)BelvaNo.E_POSDevelopedDrivers.PCPEthernetDriver, new Random().Next(1, int.MaxValue));
            WriteTintWiseLanguages();
            _Starter = new TintWiseStarter(new[] { "/I", "ONLYDEMO:1" });

            // The click runs the handler synchronously, so the call is already logged when the
            // next line reads it.
            Field<ContextMenu>("_Menu").MenuItems.Cast<MenuItem>().Single(m => m.Text == "Status...").PerformClick();

            BelvaNo.CyleLia driver = Field<BelvaNo.CyleLia>("_TwDrv");
            // TestDriver has HasStatusPage true; the item calls ShowDispenserStatus with true as
            // the last driver call.
            Assert.Equal("ShowDispenserStatus True", ((System.Collections.Generic.List<string>)driver.GetType().GetField("Calls").GetValue(driver)).Last());
        }

        [Fact]
        public void TheStatisticsPlugInFromItsFolderUploadsOnceTheMachineIsOnline()
        {
            using (UpdateServerStandIn server = new UpdateServerStandIn())
            {
                // The statistics plug-in (stubs/RemoteStatisticsUploader) in HERODataPath\StatisticsData, its settings naming the server.
                string folder = Path.Combine(_Dir, "data", "StatisticsData");
                // The plug-in is loaded from data\StatisticsData, the data folder the registry
                // points at.
                Directory.CreateDirectory(folder);
                File.Copy(Path.Combine(Path.GetDirectoryName(new Uri(typeof(StarterTests).Assembly.CodeBase).LocalPath), "RemoteStatisticsUploader.dll"), Path.Combine(folder, "RemoteStatisticsUploader.dll"));
                // The server address ends in "stats/", so uploads land under the server's stats
                // folder.
                File.WriteAllText(Path.Combine(folder, "RemoteStatisticsUploader.xml"), "<Settings ServerAddress=\"" + server.Url + "stats/\"/>");
                // Kept to find the uploaded file, which is named after it.
                int matricola = new Random().Next(1, int.MaxValue);
                SaveSettings((int)BelvaNo.E_POSDevelopedDrivers.PCPInternalDriver, matricola);

                _Starter = new TintWiseStarter(new[] { "/I" });
                // CheckNet's DNS look-up fails on this machine: the test sets what it sets when online, before the upload round (5 s on).
                _Starter.Settings.Instances[0].InternetActive = true;

                // The upload is expected as stats\<serial>.txt in the server's folder.
                string uploaded = Path.Combine(server.Folder, "stats", matricola + ".txt");
                // The 15-second limit of WaitUntil covers the 5-second delay before the upload
                // round.
                WaitUntil(() => File.Exists(uploaded), "statistics uploaded");
                // The record is semicolon-separated: field 0 is "0" and field 4 is the instance's
                // serial.
                string[] record = File.ReadAllText(uploaded).Split(';');
                Assert.Equal("0", record[0]);
                Assert.Equal(matricola.ToString(), record[4]);
            }
        }

        /// <summary>
        /// Polls every 50 ms for at most 300 rounds (about 15 seconds), then asserts once more so
        /// the failure message names what never happened.
        /// </summary>
        private static void WaitUntil(Func<bool> pCondition, string pWhat)
        {
            for (int i = 0; i < 300 && !pCondition(); i++)
                System.Threading.Thread.Sleep(50);
            Assert.True(pCondition(), pWhat);
        }

        [Fact]
        public void OnATrialTheSoftwareUpdateIsRefusedAndTheDatabaseUpdateAsksTheUpdateServer()
        {
            using (UpdateServerStandIn server = new UpdateServerStandIn())
            {
                // The current database, with its update settings (UpdateData\Update.xml) naming the update server.
                string db = Path.Combine(_Dir, "data", "DB");
                // The database set-up: HDB.ini and NIT_AVDB.ini select database 1, named STD,
                // whose folder holds an empty main.mdb and the UpdateData folder for Update.xml.
                Directory.CreateDirectory(Path.Combine(db, "STD", "UpdateData"));
                File.WriteAllText(Path.Combine(db, "HDB.ini"), "[Path]\r\nCount=1\r\n");
                File.WriteAllText(Path.Combine(db, "NIT_AVDB.ini"), "[General]\r\nSelectedIndex=1\r\n[DB1]\r\nDBName=STD\r\n");
                File.WriteAllText(Path.Combine(db, "STD", "main.mdb"), "");
                // Section "DB" and Info.ini are what the starter's database downloader looks for
                // on the server.
                HERO_UpgradeUtilities.UpgradeDownloader dbUpdate = new HERO_UpgradeUtilities.UpgradeDownloader { SectionName = "DB", InfoFileName = "Info.ini" };
                dbUpdate.XmlFullFileName = Path.Combine(db, "STD", "UpdateData", "Update.xml");
                // The server answers with the Info.ini written below from its folder.
                dbUpdate.InfoWFM.WebAddress = server.Url;
                Assert.True(dbUpdate.Save());
                // Info.ini advertises version 1.2.3 of the DB section, which the request dialog
                // shows as "DB 1.2.3".
                File.WriteAllLines(Path.Combine(server.Folder, "Info.ini"), new[] { "[DB]", "Major=1", "Minor=2", "Private=3", "IsCrypted=0",
                    "WebAddress=" + server.Url + "files/", "FileName=setup.zip", "SetupFileName=setup.exe", "IsUpdateZipped=1" });
                StarterSettings settings = SaveSettings((int)BelvaNo.E_POSDevelopedDrivers.PCPInternalDriver, new Random().Next(1, int.MaxValue));
                // Updates are enabled both for the instance and globally.
                settings.Instances[0].UpdateEnable = true;
                settings.UpdateEnable = true;
                Assert.True(settings.Save());
                WriteTintWiseLanguages();

                _Starter = new TintWiseStarter(new[] { "/I" });

                // The database update checks the server at start and asks before downloading the version found: No drops it.
                Form request = null;
                // The form is polled from this thread until its handle exists, because Invoke
                // below needs a handle to post to.
                WaitUntil(() => (request = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "frmDownloadManagerRequest")) != null && request.IsHandleCreated, "download asked");
                Assert.EndsWith("DB 1.2.3", request.Controls.OfType<Label>().Single().Text);
                // Clicked through Invoke so it runs on the thread that created the dialog.
                request.Invoke((MethodInvoker)(() => request.Controls.OfType<Button>().Single(b => b.DialogResult == DialogResult.No).PerformClick()));
                HERO_UpgradeUtilities.UpgradeDownloadManager dbManager = Field<System.Collections.Generic.List<HERO_UpgradeUtilities.UpgradeDownloadManager>>("_UpdateManager").Single();
                // Dropping the update puts the downloader back to Unknown; this happens
                // asynchronously, hence the wait.
                WaitUntil(() => dbManager.Downloader.UpdateStatus == HERO_UpgradeUtilities.E_DownloadUpdateStatus.Unknown, "update dropped");

                // The software update needs the licence's Update flag, which a trial lacks: no manager, the menu hides it.
                Assert.Null(Field<HERO_UpgradeUtilities.UpgradeDownloadManager>("_SoftwareUpdateManager"));
                TintWiseCL tintWise = Field<TintWiseCL>("_TintWiseCL");
                NIT_PrjLogin.NIT_Login admin = new NIT_PrjLogin.NIT_Login();
                // A login at level ID 1 is raised as if TintWise reported it; the starter updates
                // the menu visibility from it.
                admin.CurrentLevel.ID = 1;
                tintWise.RaiseLoginChanged(ref admin);
                MenuItem[] items = Field<ContextMenu>("_Menu").MenuItems.Cast<MenuItem>().ToArray();
                Assert.False(items.Single(m => m.Text == "Software Update").Visible);
                Assert.True(items.Single(m => m.Text == "Database Update").Visible);
                // Clicked even while hidden, to show that its handler opens no progress form when
                // no software update manager exists.
                items.Single(m => m.Text == "Software Update").MenuItems[0].PerformClick();
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is HERO_UpgradeUtilities.frmProgress);
                // The database one opens its progress form.
                MenuItem checkNow = items.Single(m => m.Text == "Database Update").MenuItems[0];
                // Unlike the software item, the database "check now" entry is enabled and opens a
                // progress window titled with its section.
                Assert.True(checkNow.Enabled);
                checkNow.PerformClick();
                Form progress = Application.OpenForms.OfType<HERO_UpgradeUtilities.frmProgress>().Single();
                Assert.Equal("DB", progress.Text);
                // Closed here so no form outlives the test.
                progress.Close();
            }
        }

        /// <summary>
        /// Writes one encoded trial value to the licence's INI file (section "Trial") and under
        /// "Trial_" + name in both the current-user and local-machine registry paths the licence
        /// exposes, so every place holds the same value.
        /// </summary>
        private static void StoreTrialValue(TintWisePosLicense pLic, string pName, byte[] pEncoded)
        {
            // The encoded bytes are turned into the string form stored in all three places.
            string value = Common.GetStringFromByteArray(pEncoded);
            INIFile.WriteINIValue(pLic.LicenseFileCompletePath, "Trial", pName, value);
            Registry.SetValue(pLic.RegistryCurrentUserFullPath, "Trial_" + pName, value);
            Registry.SetValue(pLic.RegistryLocalMachineFullPath, "Trial_" + pName, value);
        }
    }
}
