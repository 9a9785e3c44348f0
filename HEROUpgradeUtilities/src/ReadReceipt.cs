using System;
using System.IO;

namespace HERO_UpgradeUtilities
{
    /// <summary>
    /// The note sent back to the update server once an update is installed: which section and
    /// version, on which machine, when it was downloaded and installed.
    /// </summary>
    public class ReadReceipt
    {
        private UpgradeBaseClass _Owner;

        public DateTimeOffset DownloadUtcDatetime;
        public DateTimeOffset InstallationUtcDateTime;

        public ReadReceipt(UpgradeBaseClass pOwner)
        {
            _Owner = pOwner;
        }

        public string ReceiptFileName
        {
            get { return _Owner.SectionName + "_" + _Owner.UpdateFileVersion.ToString() + "_" + Environment.MachineName + ".txt"; }
        }

        /// <summary>Writes the receipt into pTempPath under ReceiptFileName.</summary>
        public bool CreateTempReceipt(string pTempPath)
        {
            try
            {
                File.WriteAllLines(Path.Combine(pTempPath, ReceiptFileName), new string[] {
                    "[ReadReceipt]",
                    "Section=" + _Owner.SectionName,
                    "Version=" + _Owner.UpdateFileVersion.ToString(),
                    "UpdateFile=" + _Owner.UpdateFileName,
                    "Computer=" + Environment.MachineName,
                    "User=" + Environment.UserName,
                    "Downloaded=" + DownloadUtcDatetime.UtcDateTime.ToString("o"),
                    "Installed=" + InstallationUtcDateTime.UtcDateTime.ToString("o") });
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
