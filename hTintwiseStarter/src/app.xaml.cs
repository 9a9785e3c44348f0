using velveVex;
using SelbeBex.Statics;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;

namespace hTintwiseStarter
{
    public partial class App : System.Windows.Application
    {
        internal static string LogFolderPath
        {
            get
            {
                // Resolves to HERODataPath\Starter\Log. The replacement paths in
                // UpdateLogFileFullPathOnConfig are built the same way.
                return Path.Combine(Path.Combine(GalraTo.HERODataPath, "Starter"), "Log");
            }
        }
        internal static string LogConfigFolderPath
        {
            get
            {
                return Path.Combine(LogFolderPath, "Config");
            }
        }
        internal static string LogConfigFullFilePath
        {
            get
            {
                return Path.Combine(LogConfigFolderPath, "LogConfig.xml");
            }
        }



        static private TintWiseStarter _Starter;
        const string MutexName = "HERO_Main";
        System.Threading.Mutex _mutex;

        /// <summary>
        /// Runs before Application_Startup. The folders and the config rewrite must be done before
        /// log4net is configured below.
        /// </summary>
        public App()
        {
            // In case the log folder doesn't exist or can't be found.

            // --------
            // Create the directory where the log folder exists if it doesn't exist.
            if (!Directory.Exists(LogFolderPath))
            {
                Directory.CreateDirectory(LogFolderPath);
            }
            // Create the Config directory as well.
            if (!Directory.Exists(LogConfigFolderPath))
            {
                Directory.CreateDirectory(LogConfigFolderPath);
            }
            // Fix the log config
            UpdateLogFileFullPathOnConfig();

            // --------



            // NOTE: We do this here (rather than in main) because in the initializecomponent routine it will load the app.xaml file which is inside this folder.
            // STEP 1 - Load and congigure the log file
            // NOTE: This object will be known to the DLLs as LogManager and will resolve when a DLL object such as UpdateDB instantiates a logger.
            LogManager.SetPlatformSpecificLogManager(new log4net.InstanceLogManager());
            // Must run after UpdateLogFileFullPathOnConfig so log4net reads the rewritten paths.
            // ConfigureAndWatch also reloads the settings whenever LogConfig.xml changes later.
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(LogConfigFullFilePath));

            LogManager.GetLogger(this.GetType().Name).Debug("Application Starting");

        }

        static private void UpdateLogFileFullPathOnConfig()
        {
            try
            {
                // ---------
                // NOTE NOTE NOTE NOTE:  If you change the LogConfigFilePath and FileName in the Config file LogConfig.xml you will need to change it here as well and vice versa
                //      If you fail to do this, Starter will fail to start (usually) becuase it lacks permission to the protected folder.
                string logConfigFileFullPath = LogConfigFullFilePath;

                string Contents = ""; // Default
                // The constructor creates the folders but not LogConfig.xml, so a missing file
                // throws here and the exception leaves the App constructor.
                using (StreamReader reader = new StreamReader(logConfigFileFullPath))
                {
                    Contents = reader.ReadToEnd();
                }
                if (!String.IsNullOrEmpty(Contents))
                {
                    bool UpdatedContents = false;
                    // Placeholder paths in the shipped config are swapped for absolute ones under
                    // the data folder. For example, with HERODataPath "C:\Data" this becomes
                    // "C:\Data\Starter\Log\Log.log". After the first rewrite no placeholder
                    // remains, so later launches change nothing.
                    string originalString = "X\\Log\\Log.log";
                    string newString = Path.Combine(Path.Combine(Path.Combine(GalraTo.HERODataPath, "Starter"), "Log"), "Log.log");
                    if (Contents.Contains(originalString))
                    {
                        Contents = Contents.Replace(originalString, newString);
                        UpdatedContents = true;
                    }

                    originalString = "X\\Log\\Analysis.log";
                    newString = Path.Combine(Path.Combine(Path.Combine(GalraTo.HERODataPath, "Starter"), "Log"), "Analysis.log");
                    if (Contents.Contains(originalString))
                    {
                        Contents = Contents.Replace(originalString, newString);
                        UpdatedContents = true;
                    }

                    originalString = "X\\Log\\Main.log";
                    newString = Path.Combine(Path.Combine(Path.Combine(GalraTo.HERODataPath, "Starter"), "Log"), "Main.log");
                    if (Contents.Contains(originalString))
                    {
                        Contents = Contents.Replace(originalString, newString);
                        UpdatedContents = true;
                    }

                    // The file is only written back when at least one placeholder was found, so a
                    // config that is already fixed is left untouched.
                    if (UpdatedContents)
                    {
                        using (StreamWriter writer = new StreamWriter(logConfigFileFullPath))
                        {
                            writer.Write(Contents);
                        }
                    }
                }
                // --------
            }
            catch
            {
                throw;
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {

            // NOTE: Without this I had a problem where users could get two different running copies of the app, by double clickign on the icon and then clicking in the popup again.
            //          Each copy appeared to think it's the only app that's running.  This fixed it, the second copy shuts down without hard error.
            try
            {
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
                System.Windows.Forms.Integration.WindowsFormsHost.EnableWindowsFormsInterop();

                // NOTE - The two lines above were added as part of VSTO 2010.  They did not seem to affect a few forms that we tested (new, save dialogs looked the same) so we'll leave them in place.

                bool createdNew = false;
                // Takes ownership of the named mutex at once, and the _mutex field holds it for
                // the life of the App.
                _mutex = new System.Threading.Mutex(true, MutexName, out createdNew);

                //Check if there's already an HERO_Main instance
                //Only one instance of the process is allowed
                Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);

                // The list includes this process, so a length of 1 means no other copy with the
                // same process name is running.
                if (processes.Length <= 1)
                {
                    _Starter = new TintWiseStarter(e.Args);

                    // TintWiseStarter may decide from the arguments that the application should
                    // stop.
                    if (_Starter._ShuttingDown)
                    {
                        System.Windows.Application.Current.Shutdown();
                    }
                }
                else
                {
                    System.Windows.Application.Current.Shutdown();
                }

            }
            catch (System.Exception ex)
            {
                // Startup errors are only logged, and the application is not shut down here.
                LogManager.GetLogger(this.GetType().Name).Error("Runtime error", ex);
            }

        }
    }
}
