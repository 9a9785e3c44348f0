/*
 * Exercises the upgrade library end to end against a local server process: one Python script per
 * fixture serves a temp folder over HTTP and FTP, and each test gets its own random subfolder of
 * it plus a private work folder. Tests write an Info.ini into their subfolder and point an
 * UpgradeDownloader or UpgradeUploader at the matching address. They then drive checks, downloads,
 * unzipping and setup runs, polling with WaitFor because the library reports back on other
 * threads. The payload setup.exe is compiled once per fixture, copied into each test, and proves
 * it ran by writing its arguments to installed.txt.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using HERO_UpgradeUtilities;
using SelbeBex.Statics;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>The update server stand-in (stubs/UpdateServer) on a folder of its own.</summary>
    public sealed class UpdateServerStandIn : IDisposable
    {
        /// <summary>
        /// The script's process; Dispose closes its standard input and waits up to 3 seconds for it
        /// to exit.
        /// </summary>
        private readonly Process _Server;
        /// <summary>
        /// Root folder handed to the script; a fresh GUID per fixture keeps separate runs from
        /// sharing files.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "upd-srv-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Base addresses built from the two ports the script prints at start; each ends with a
        /// slash so a site name can be appended directly.
        /// </summary>
        public readonly string Url, FtpUrl;

        /// <summary>A setup program (the update's payload) that records its arguments beside itself and exits.</summary>
        public readonly Lazy<string> Setup;

        /// <summary>
        /// Walks up from the test binaries' folder until one holds Tintwise.sln, so the script path
        /// resolves however deep the output folder sits; if no folder has it, GetDirectoryName ends
        /// at null and the next Path.Combine throws.
        /// </summary>
        public static string RepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Tintwise.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        public UpdateServerStandIn()
        {
            Directory.CreateDirectory(Folder);
            // Both paths are quoted so spaces in the repository or temp path survive argument
            // splitting.
            ProcessStartInfo info = new ProcessStartInfo("python3", "\"" + Path.Combine(RepoRoot(), "stubs", "UpdateServer", "updateserver.py") + "\" \"" + Folder + "\"");
            // Streams can only be redirected with shell execution off.
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            _Server = Process.Start(info);
            // ReadLine blocks until the script prints; if it exits first, ReadLine returns null,
            // Trim throws and the fixture fails.
            string[] ports = _Server.StandardOutput.ReadLine().Trim().Split(' ');
            Url = "http://127.0.0.1:" + ports[0] + "/";
            FtpUrl = "ftp://127.0.0.1:" + ports[1] + "/";
            // Compiled at most once per fixture and only when a test first needs a payload; the
            // program writes its space-joined arguments to installed.txt beside its own
            // executable, which is how tests see that setup ran and with what.
            Setup = new Lazy<string>(() =>
            {
                CompilerParameters parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(Folder, "setup.exe") };
                CompilerResults results = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                    "class Setup { static void Main(string[] a) { System.IO.File.WriteAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, \"installed.txt\"), string.Join(\" \", a)); } }");
                // Lazy keeps a factory exception, so after a compile error every later test
                // reading Setup fails as well.
                Assert.False(results.Errors.HasErrors);
                return parameters.OutputAssembly;
            });
        }

        /// <summary>
        /// Every failure is swallowed so a script that already exited or a locked file can't fail
        /// the run; the folder may then stay behind.
        /// </summary>
        public void Dispose()
        {
            try { _Server.StandardInput.Close(); _Server.WaitForExit(3000); Directory.Delete(Folder, true); } catch { }
        }
    }

    /// <summary>Each test's own folder on the server, under its HTTP and FTP addresses.</summary>
    sealed class ServerSite { public string Url, FtpUrl, Folder; }

    /// <summary>Mono's WinForms takes one UI thread at a time: the tests with forms run alone.</summary>
    [CollectionDefinition("UpgradeForms", DisableParallelization = true)]
    public class UpgradeFormsCollection { }

    [Collection("UpgradeForms")]
    public class UpgradeTests : IClassFixture<UpdateServerStandIn>, IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets a fresh GUID site and never sees
        /// another test's Info.ini.
        /// </summary>
        private readonly ServerSite _Server;
        /// <summary>
        /// Scratch folder for the downloader's temp files, its xml, and the built setup.
        /// </summary>
        private readonly string _Work = Path.Combine(Path.GetTempPath(), "upd-work-" + Guid.NewGuid().ToString("N"));

        private readonly UpdateServerStandIn _Fixture;

        public UpgradeTests(UpdateServerStandIn pServer)
        {
            _Fixture = pServer;
            string site = Guid.NewGuid().ToString("N");
            // All three share the site GUID, so a file written under Folder is reachable at both
            // Url and FtpUrl.
            _Server = new ServerSite { Url = pServer.Url + site + "/", FtpUrl = pServer.FtpUrl + site + "/", Folder = Path.Combine(pServer.Folder, site) };
            Directory.CreateDirectory(_Server.Folder);
            Directory.CreateDirectory(_Work);
        }

        public void Dispose()
        {
            try { Directory.Delete(_Work, true); Directory.Delete(_Server.Folder, true); } catch { }
        }

        /// <summary>
        /// Copies the fixture's compiled setup into pFolder as setup.exe; File.Copy throws if that
        /// file already exists, so each folder is built only once.
        /// </summary>
        private string BuildSetup(string pFolder)
        {
            Directory.CreateDirectory(pFolder);
            File.Copy(_Fixture.Setup.Value, Path.Combine(pFolder, "setup.exe"));
            return Path.Combine(pFolder, "setup.exe");
        }

        /// <summary>
        /// Writes the site's Info.ini with one section: pVersion split on dots gives Major, Minor
        /// and Private, so it needs three parts such as "1.2.3"; the download address points at
        /// this site's files/ folder. With pCrypted the string values go through
        /// StringCrypter.Crypt while numbers and flags stay plain.
        /// </summary>
        private void WriteInfo(string pSection, string pVersion, bool pCrypted, params string[] pExtra)
        {
            Func<string, string> C = v => pCrypted ? StringCrypter.Crypt(v) : v;
            string[] v = pVersion.Split('.');
            List<string> lines = new List<string> { "[" + pSection + "]", "Major=" + v[0], "Minor=" + v[1], "Private=" + v[2],
                "IsCrypted=" + (pCrypted ? "1" : "0"), "WebAddress=" + C(_Server.Url + "files/"), "FileName=" + C("setup.zip"),
                "SetupFileName=" + C("setup.exe"), "IsUpdateZipped=1", "UpdateInformationCount=1", "UpdateInformation_0=" + C("New colours") };
            // Extra lines pass unchanged except those containing Password=, whose value is crypted
            // with the rest: "UserPassword=secret" keeps its key and gets the crypted secret; only
            // the text between the first and second '=' is kept as the value.
            lines.AddRange(pExtra.Select(x => x.Contains("Password=") ? x.Split('=')[0] + "=" + C(x.Split('=')[1]) : x));
            File.WriteAllLines(Path.Combine(_Server.Folder, "Info.ini"), lines);
        }

        /// <summary>
        /// The downloader reads Info.ini from this site's root and keeps its temp files and xml
        /// under the work folder; pCurrentVersion is what the server's version is compared against.
        /// </summary>
        private UpgradeDownloader Downloader(string pSection, string pCurrentVersion)
        {
            UpgradeDownloader downloader = new UpgradeDownloader();
            downloader.SectionName = pSection;
            downloader.InfoFileName = "Info.ini";
            downloader.InfoWFM.WebAddress = _Server.Url;
            downloader.TempPath = Path.Combine(_Work, "temp");
            downloader.XmlFullFileName = Path.Combine(_Work, "Update.xml");
            downloader.CurrentFileVersion = new FileVersion(pCurrentVersion);
            return downloader;
        }

        /// <summary>
        /// Polls every 20 ms for up to 20 seconds, then asserts once more so a timeout fails with
        /// pWhat as the message.
        /// </summary>
        private static void WaitFor(Func<bool> pCondition, string pWhat)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!pCondition() && watch.ElapsedMilliseconds < 20000) Thread.Sleep(20);
            Assert.True(pCondition(), pWhat);
        }

        /// <summary>
        /// Server 2.1.0 against current 2.0.9 is an update; after raising the current version to
        /// 2.1.0, the same file reads as UpToDate, so an equal version doesn't count as newer.
        /// CheckInfoFile returns true both times.
        /// </summary>
        [Fact]
        public void CheckInfoFile_FindsANewerVersion_NotAnEqualOne()
        {
            WriteInfo("HERO_TintWise_POS", "2.1.0", false);
            UpgradeDownloader downloader = Downloader("HERO_TintWise_POS", "2.0.9");

            Assert.True(downloader.CheckInfoFile());
            Assert.Equal(E_DownloadUpdateStatus.UpdateAvailable, downloader.UpdateStatus);
            Assert.Equal("2.1.0", downloader.UpdateFileVersion.ToString());
            Assert.Equal("New colours", downloader.UpdateInformation.Single());

            downloader.CurrentFileVersion = new FileVersion("2.1.0");
            Assert.True(downloader.CheckInfoFile());
            Assert.Equal(E_DownloadUpdateStatus.UpToDate, downloader.UpdateStatus);
        }

        /// <summary>
        /// With IsCrypted=1 the downloader must turn the address, file name and information line
        /// back into the plain values WriteInfo crypted.
        /// </summary>
        [Fact]
        public void CheckInfoFile_ReadsCryptedFields()
        {
            WriteInfo("DB", "1.2.3", true);
            UpgradeDownloader downloader = Downloader("DB", "1.0.0");

            Assert.True(downloader.CheckInfoFile());
            Assert.Equal(E_DownloadUpdateStatus.UpdateAvailable, downloader.UpdateStatus);
            Assert.Equal(_Server.Url + "files/", downloader.UpdateWFM.WebAddress);
            Assert.Equal("setup.zip", downloader.UpdateFileName);
            Assert.Equal("New colours", downloader.UpdateInformation.Single());
        }

        /// <summary>
        /// Manual check mode means nothing happens until CheckForUpdate is called; Automatic
        /// downloading and CloseProcessWhenUpdate off lead the test to expect setup run with the
        /// /SILENT command line.
        /// </summary>
        [Fact]
        public void Manager_DownloadsWithProgress_Unzips_RunsSetup_AndUploadsTheReadReceipt()
        {
            string setup = BuildSetup(Path.Combine(_Work, "build"));
            Directory.CreateDirectory(Path.Combine(_Server.Folder, "files"));
            // The zip holds setup.exe at files/setup.zip, matching the WebAddress and FileName
            // that WriteInfo writes.
            ZipFileCompression.CompressFiles(Path.Combine(_Server.Folder, "files", "setup.zip"), setup);
            WriteInfo("DB", "1.2.3", false, "ReadReceipt=1");
            UpgradeDownloader downloader = Downloader("DB", "1.0.0");
            // The test expects a receipt here named section_version_machine.txt, for example
            // DB_1.2.3_ followed by the machine name, holding Version=1.2.3.
            downloader.ReadReceiptWFM.WebAddress = _Server.Url + "receipts/";
            int progress = 0;
            List<E_DownloadUpdateStatus> seen = new List<E_DownloadUpdateStatus>();
            UpgradeDownloadManager manager = new UpgradeDownloadManager(new UpgradeDownloadManagerSettings
            {
                CheckForUpdateMode = E_CheckForUpdateMode.Manual,
                DownloadingUpdateMode = E_DownloadingUpdateMode.Automatic,
                CloseProcessWhenUpdate = false,
                UpdateCommandLine = "/SILENT"
            }, downloader);
            // Handlers may run on library threads, hence the lock on seen and Interlocked on
            // progress.
            manager.UpdateStatusChanged += (s, e) => { lock (seen) seen.Add(e.CurrentStatus); };
            downloader.DownloadProgressChanged += (s, e) => Interlocked.Increment(ref progress);

            manager.CheckForUpdate();

            // installed.txt lands in temp because the setup is unzipped there and writes beside
            // itself.
            string installed = Path.Combine(_Work, "temp", "installed.txt");
            // The setup may have created the file and not yet written its arguments.
            WaitFor(() => File.Exists(installed) && File.ReadAllText(installed) == "/SILENT", "setup ran with its arguments");
            string receipt = Path.Combine(_Server.Folder, "receipts", "DB_1.2.3_" + Environment.MachineName + ".txt");
            WaitFor(() => File.Exists(receipt), "read receipt uploaded");
            Assert.Contains("Version=1.2.3", File.ReadAllLines(receipt));
            Assert.True(progress > 0);
            // Statuses before unzipping are skipped; from UnzippingUpdateFile on, the next four
            // must be exactly these, in this order.
            lock (seen)
                Assert.Equal(new[] { E_DownloadUpdateStatus.UnzippingUpdateFile, E_DownloadUpdateStatus.UpdateSetupReady, E_DownloadUpdateStatus.InstallingUpdate, E_DownloadUpdateStatus.UpToDate },
                    seen.SkipWhile(x => x != E_DownloadUpdateStatus.UnzippingUpdateFile).Take(4).ToArray());
        }

        /// <summary>
        /// Drives the progress form as a user would: clicking btnCheck must carry the check through
        /// download to install and leave the download bar at 100.
        /// </summary>
        [Fact]
        public void ProgressForm_ChecksAndFollowsTheDownloadToTheInstall()
        {
            Directory.CreateDirectory(Path.Combine(_Server.Folder, "files"));
            ZipFileCompression.CompressFiles(Path.Combine(_Server.Folder, "files", "setup.zip"), BuildSetup(Path.Combine(_Work, "build")));
            WriteInfo("DB", "1.2.3", false);
            UpgradeDownloadManager manager = new UpgradeDownloadManager(new UpgradeDownloadManagerSettings
            {
                CheckForUpdateMode = E_CheckForUpdateMode.Manual,
                DownloadingUpdateMode = E_DownloadingUpdateMode.Automatic,
                CloseProcessWhenUpdate = false
            }, Downloader("DB", "1.0.0"));

            manager.ShowProgressForm();
            // Exactly one frmProgress must be open, or Single throws.
            Form form = Application.OpenForms.OfType<frmProgress>().Single();
            ((Button)form.Controls.Find("btnCheck", true)[0]).PerformClick();
            string installed = Path.Combine(_Work, "temp", "installed.txt");
            Stopwatch watch = Stopwatch.StartNew();
            // The test thread owns the form here, so it pumps messages with DoEvents while waiting
            // rather than sleeping in WaitFor; the extra DoEvents after the loop flushes the last
            // updates before the bar is read.
            while (!File.Exists(installed) && watch.ElapsedMilliseconds < 20000) { Application.DoEvents(); Thread.Sleep(10); }
            Application.DoEvents();

            Assert.True(File.Exists(installed));
            Assert.Equal(100, ((ProgressBar)form.Controls.Find("pbDownload", true)[0]).Value);
            form.Close();
            // Closing the form must take it out of OpenForms.
            Assert.Empty(Application.OpenForms.OfType<frmProgress>());
        }

        /// <summary>
        /// With AskBeforeDownload, the first download request is answered RemindMeLater; after
        /// RemindMeLaterTime the same request must come again, and Undo must drop the update back
        /// to Unknown without ever downloading setup.zip.
        /// </summary>
        [Fact]
        public void ScheduledCheck_AsksBeforeDownload_RemindsLater_ThenDropsTheUpdate()
        {
            WriteInfo("DB", "1.2.3", false);
            UpgradeDownloader downloader = Downloader("DB", "1.0.0");
            UpgradeDownloadManagerSettings settings = new UpgradeDownloadManagerSettings
            {
                CheckForUpdateMode = E_CheckForUpdateMode.Manual,
                DownloadingUpdateMode = E_DownloadingUpdateMode.AskBeforeDownload,
                RemindMeLaterTime = 100
            };
            UpgradeDownloadManager manager = new UpgradeDownloadManager(settings, downloader);
            E_UpdateRequestReply[] replies = { E_UpdateRequestReply.RemindMeLater, E_UpdateRequestReply.Undo };
            List<E_UpdateDownloadManagerRequest> asked = new List<E_UpdateDownloadManagerRequest>();
            // replies is indexed by the count of earlier requests, so a third request would throw
            // inside the handler.
            manager.Request += (s, e) => { lock (asked) { e.Reply = replies[asked.Count]; asked.Add(e.RequestType); } };

            // settings is the object the manager holds, and its mode becomes Scheduled only after
            // the Request handler is attached.
            settings.CheckForUpdateMode = E_CheckForUpdateMode.Scheduled;
            manager.StartWaitForCheckSchedule();

            WaitFor(() => { lock (asked) return asked.Count == 2; }, "asked again after the reminder");
            WaitFor(() => downloader.UpdateStatus == E_DownloadUpdateStatus.Unknown, "update dropped");
            Assert.Equal(new[] { E_UpdateDownloadManagerRequest.DownloadUpdateRequest, E_UpdateDownloadManagerRequest.DownloadUpdateRequest }, asked.ToArray());
            // A LastCheck within the last minute shows the scheduled check ran.
            Assert.True(settings.LastCheck > DateTime.Now.AddMinutes(-1));
            Assert.False(File.Exists(Path.Combine(_Work, "temp", "setup.zip")));
        }

        /// <summary>
        /// Two RemindMeLater answers and then Undo: the reminder's own request must accept
        /// RemindMeLater and ask once more, so three requests come before the update is dropped.
        /// </summary>
        [Fact]
        public void RemindMeLater_AnsweredToTheReminder_AsksAgain()
        {
            WriteInfo("DB", "1.2.3", false);
            UpgradeDownloader downloader = Downloader("DB", "1.0.0");
            UpgradeDownloadManager manager = new UpgradeDownloadManager(new UpgradeDownloadManagerSettings
            {
                CheckForUpdateMode = E_CheckForUpdateMode.Manual,
                DownloadingUpdateMode = E_DownloadingUpdateMode.AskBeforeDownload,
                RemindMeLaterTime = 100
            }, downloader);
            E_UpdateRequestReply[] replies = { E_UpdateRequestReply.RemindMeLater, E_UpdateRequestReply.RemindMeLater, E_UpdateRequestReply.Undo };
            int asked = 0;
            // Interlocked.Increment returns the new count, so subtracting one yields indexes 0, 1,
            // 2 in order even if requests arrive on different threads.
            manager.Request += (s, e) => e.Reply = replies[Interlocked.Increment(ref asked) - 1];

            manager.CheckForUpdate();

            WaitFor(() => downloader.UpdateStatus == E_DownloadUpdateStatus.Unknown, "asked a third time, then dropped");
            Assert.Equal(3, asked);
        }

        /// <summary>
        /// With the close-process flag true, the test expects ExecuteUpgrade to hand over to
        /// HERO_UpgradeLauncher: the status becomes ProcessClosingRequired, setup later runs with
        /// /SILENT, and the launcher's log in temp records a restart.
        /// </summary>
        [Fact]
        public void ExecuteUpgrade_WithCloseProcess_RunsTheLauncher()
        {
            string setup = BuildSetup(Path.Combine(_Work, "build"));
            Directory.CreateDirectory(Path.Combine(_Server.Folder, "files"));
            ZipFileCompression.CompressFiles(Path.Combine(_Server.Folder, "files", "setup.zip"), setup);
            WriteInfo("HERO_TintWise_POS", "3.0.0", false);
            UpgradeDownloader downloader = Downloader("HERO_TintWise_POS", "2.0.0");
            Assert.True(downloader.CheckInfoFile());
            Assert.True(downloader.StartDownloadUpdate());
            WaitFor(() => downloader.UpdateStatus == E_DownloadUpdateStatus.UpdateSetupReady, "setup ready");

            string cwd = Environment.CurrentDirectory;
            // ExecuteUpgrade runs from the launcher assembly's folder; the previous directory is
            // restored in finally so other tests keep theirs.
            Environment.CurrentDirectory = Path.GetDirectoryName(typeof(HERO_UpgradeLauncher.Program).Assembly.Location);
            try { downloader.ExecuteUpgrade("/SILENT", "--version", true, 0, 200); }
            finally { Environment.CurrentDirectory = cwd; }

            Assert.Equal(E_DownloadUpdateStatus.ProcessClosingRequired, downloader.UpdateStatus);
            string installed = Path.Combine(_Work, "temp", "installed.txt");
            // The setup may have created the file and not yet written its arguments.
            WaitFor(() => File.Exists(installed) && File.ReadAllText(installed) == "/SILENT", "the launcher ran the setup with its arguments");
            string log = Path.Combine(_Work, "temp", "HERO_UpgradeLauncher.log");
            WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("restarted"), "the launcher started the program again");
        }

        /// <summary>
        /// CheckInfoFile blocks while frmPassword is open, so a second thread types into it; the
        /// wrong password must make it return false, the right one true, leaving UpdateAvailable
        /// and the typed password stored.
        /// </summary>
        [Fact]
        public void PasswordGuardedSection_RefusedWithAWrongPassword()
        {
            WriteInfo("DB", "1.2.3", true, "UserPassword=secret");
            UpgradeDownloader downloader = Downloader("DB", "1.0.0");
            UpgradeDownloadManager manager = new UpgradeDownloadManager(new UpgradeDownloadManagerSettings { CheckForUpdateMode = E_CheckForUpdateMode.Manual }, downloader);

            foreach (string typed in new[] { "wrong", "secret" })
            {
                // A new answering thread per attempt, joined before the next, so the two attempts
                // never overlap.
                Thread answer = new Thread(() => AnswerPasswordForm(typed));
                answer.Start();
                Assert.Equal(typed == "secret", downloader.CheckInfoFile());
                answer.Join();
            }
            Assert.Equal(E_DownloadUpdateStatus.UpdateAvailable, downloader.UpdateStatus);
            Assert.Equal("secret", downloader.UserPassword);
        }

        /// <summary>
        /// Runs off the form's thread: waits for the form and its handle, which Invoke needs, then
        /// marshals the typing and the OK click onto the form's thread.
        /// </summary>
        private static void AnswerPasswordForm(string pTyped)
        {
            Form form = null;
            WaitFor(() => (form = Application.OpenForms.OfType<frmPassword>().FirstOrDefault()) != null && form.IsHandleCreated, "password form shown");
            form.Invoke((MethodInvoker)delegate
            {
                form.Controls.Find("txtPassword", true)[0].Text = pTyped;
                ((Button)form.Controls.Find("btnOk", true)[0]).PerformClick();
            });
        }

        /// <summary>
        /// Publishes twice over FTP into pub/; after the second upload setup.zip is gone. The
        /// exported xml then configures a fresh downloader, which at 4.0.1 must find 4.0.2 and
        /// unzip setup2.exe.
        /// </summary>
        [Fact]
        public void Uploader_PublishesOverFtp_ReplacesItsLastUpload_TheDownloaderFindsIt()
        {
            string setup = BuildSetup(Path.Combine(_Work, "build"));
            string setup2 = Path.Combine(_Work, "build", "setup2.exe");
            // A second payload under another name, so what gets unzipped shows which upload the
            // downloader received.
            File.Copy(setup, setup2);
            UpgradeUploader uploader = new UpgradeUploader();
            uploader.SectionName = "HERO_TintWise_POS";
            uploader.InfoFileName = "Info.ini";
            uploader.InfoWFM.WebAddress = _Server.FtpUrl + "pub/";
            uploader.UpdateWFM.WebAddress = _Server.FtpUrl + "pub/";
            uploader.TempPath = Path.Combine(_Work, "upload");
            uploader.IsCrypted = true;
            uploader.IsUpdateZipped = true;
            uploader.UpdateInformation.Add("Spring range");
            int published = 0;
            uploader.UploadCompleteUpdateSuccessful += (s, e) => Interlocked.Increment(ref published);
            // The pub folder must exist on the server side before the first upload.
            Directory.CreateDirectory(Path.Combine(_Server.Folder, "pub"));

            Assert.True(uploader.StartUploadCompleteUpdate(setup, new FileVersion(4, 0, 1)));
            WaitFor(() => published == 1, "update published");
            Assert.True(File.Exists(Path.Combine(_Server.Folder, "pub", "setup.zip")));
            Assert.True(uploader.StartUploadCompleteUpdate(setup2, new FileVersion(4, 0, 2)));
            WaitFor(() => published == 2, "update published again");
            Assert.False(File.Exists(Path.Combine(_Server.Folder, "pub", "setup.zip")));
            string xml = Path.Combine(_Work, "ForDownloader.xml");
            Assert.True(uploader.ExportXmlFileForDownloader(xml));

            UpgradeDownloader downloader = new UpgradeDownloader();
            downloader.XmlFullFileName = xml;
            // The server address and section come only from the exported xml; the temp path and
            // current version are set after Load.
            Assert.True(downloader.Load());
            downloader.TempPath = Path.Combine(_Work, "temp");
            downloader.CurrentFileVersion = new FileVersion(4, 0, 1);
            Assert.True(downloader.CheckInfoFile());
            Assert.Equal(E_DownloadUpdateStatus.UpdateAvailable, downloader.UpdateStatus);
            Assert.Equal("4.0.2", downloader.UpdateFileVersion.ToString());
            Assert.Equal("Spring range", downloader.UpdateInformation.Single());
            Assert.True(downloader.StartDownloadUpdate());
            WaitFor(() => downloader.UpdateStatus == E_DownloadUpdateStatus.UpdateSetupReady, "published update downloaded and unzipped");
            Assert.True(File.Exists(Path.Combine(_Work, "temp", "setup2.exe")));
        }
    }
}
