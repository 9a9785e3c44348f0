using System;

namespace HERO_UpgradeUtilities
{
    /// <summary>
    /// How an UpgradeDownloadManager checks, asks, reminds and installs; kept by its owner's
    /// settings file.
    /// </summary>
    public class UpgradeDownloadManagerSettings
    {
        public E_CheckForUpdateMode CheckForUpdateMode { get; set; } = E_CheckForUpdateMode.StartUp;
        public E_DownloadingUpdateMode DownloadingUpdateMode { get; set; } = E_DownloadingUpdateMode.AskBeforeDownload;

        /// <summary>Hours between two scheduled checks.</summary>
        public int CheckIntervalHours { get; set; } = 24;
        public DateTime LastCheck { get; set; } = DateTime.MinValue;
        public DateTime LastUpdate { get; set; } = DateTime.MinValue;

        /// <summary>Milliseconds before a "remind me later" asks again.</summary>
        public int RemindMeLaterTime { get; set; } = 3600000;

        /// <summary>When "remind me tomorrow" was last chosen.</summary>
        public DateTime WaitForTomorrowLastCheckTime { get; set; } = DateTime.MinValue;

        /// <summary>True for the rest of the day on which "remind me tomorrow" was chosen.</summary>
        public bool WaitForTomorrow { get { return WaitForTomorrowLastCheckTime.Date == DateTime.Today; } }

        public string UpdateCommandLine { get; set; } = "";
        public string SenderCommandLine { get; set; } = "";

        /// <summary>True: the upgrade launcher installs once this program has closed.</summary>
        public bool CloseProcessWhenUpdate { get; set; } = true;
        public int StartUpdateWaitingTime { get; set; } = 1000;
        public int WaitingProcessCloseTimeOut { get; set; } = 5000;

        public bool IsCheckNeeded()
        {
            return DateTime.Now >= LastCheck.AddHours(CheckIntervalHours);
        }
    }
}
