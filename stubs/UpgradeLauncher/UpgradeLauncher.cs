// Stand-in for HERO_UpgradeLauncher.exe, the upgrade launcher that UpgradeDownloader.ExecuteUpgrade
// copies into its temp folder and starts with
//   WaitingTime:<ms> WaitingProcess:"<name>" WaitingTimeOut:<ms> UpgradeFile:"<setup>"
//   UpgradeArguments:"<args>" SenderFile:"<program>" SenderArguments:"<args>"
// It waits, waits (up to the time-out) for the calling program to close, runs the setup to its
// end, then starts the calling program again. What it did goes to HERO_UpgradeLauncher.log beside it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace HERO_UpgradeLauncher
{
    public static class Program
    {
        public static int Main(string[] pArgs)
        {
            Dictionary<string, string> VW_Args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string VW_Arg in pArgs)
            {
                int VW_Colon = VW_Arg.IndexOf(':');
                if (VW_Colon > 0) VW_Args[VW_Arg.Substring(0, VW_Colon)] = VW_Arg.Substring(VW_Colon + 1).Trim('"');
            }
            string VW_LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HERO_UpgradeLauncher.log");
            Action<string> Log = delegate(string pLine) { File.AppendAllText(VW_LogFile, pLine + Environment.NewLine); };

            Thread.Sleep(Number(VW_Args, "WaitingTime"));
            Stopwatch VW_Watch = Stopwatch.StartNew();
            string VW_Waiting = Value(VW_Args, "WaitingProcess");
            while (VW_Waiting != "" && Process.GetProcessesByName(VW_Waiting).Length > 0 && VW_Watch.ElapsedMilliseconds < Number(VW_Args, "WaitingTimeOut"))
            {
                Thread.Sleep(50);
            }

            int VW_ExitCode = Run(Value(VW_Args, "UpgradeFile"), Value(VW_Args, "UpgradeArguments"), true);
            Log("upgrade " + Value(VW_Args, "UpgradeFile") + " exit " + VW_ExitCode);
            if (VW_ExitCode == 0 && File.Exists(Value(VW_Args, "SenderFile")))
            {
                Run(Value(VW_Args, "SenderFile"), Value(VW_Args, "SenderArguments"), false);
                Log("restarted " + Value(VW_Args, "SenderFile"));
            }
            return VW_ExitCode;
        }

        private static string Value(Dictionary<string, string> pArgs, string pName)
        {
            string VW_Value;
            return pArgs.TryGetValue(pName, out VW_Value) ? VW_Value : "";
        }

        private static int Number(Dictionary<string, string> pArgs, string pName)
        {
            int VW_Value;
            return int.TryParse(Value(pArgs, pName), out VW_Value) ? VW_Value : 0;
        }

        private static int Run(string pFile, string pArguments, bool pWait)
        {
            ProcessStartInfo VW_Info = new ProcessStartInfo(pFile, pArguments);
            VW_Info.UseShellExecute = false;
            Process VW_Process = Process.Start(VW_Info);
            if (!pWait) return 0;
            VW_Process.WaitForExit();
            return VW_Process.ExitCode;
        }
    }
}
