using HERO_UpgradeUtilities;

namespace hTintwiseStarter
{
    /// <summary>
    /// Update settings interface class
    /// </summary>
    public interface IUpdateSettings
    {
        #region Properties

        /// <summary>
        /// Update settings
        /// </summary>
        UpgradeDownloadManagerSettings UpdateSettings { get; set; }

        /// <summary>
        /// Update info
        /// </summary>
        UpgradeDownloader UpdateInfo { get; set; }

        /// <summary>
        /// Automatic updates enable
        /// </summary>
        bool UpdateEnable { get; set; }

        /// <summary>
        /// True to make silent updates
        /// </summary>
        bool SilentUpdate { get; set; }

        #endregion

        #region Public functions

        /// <summary>
        /// Get update info from file
        /// </summary>
        /// <param name="pXmlFullFileName">Full filename</param>
        /// <returns></returns>
        bool GetUpdateInfoFromFile(string pXmlFullFileName);

        #endregion
    }
}
