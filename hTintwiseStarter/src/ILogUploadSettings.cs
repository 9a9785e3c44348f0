using EvsaBex;

namespace hTintwiseStarter
{
    /// <summary>
    /// Log upload settings interface
    /// </summary>
    public interface ILogUploadSettings
    {
        #region Properties

        /// <summary>
        /// Log uploader drv
        /// </summary>
        LogTintWiseProcessing LogUploader { get; set; }

        /// <summary>
        /// Upload enabled
        /// </summary>
        bool UploadEnable { get; set; }

        /// <summary>
        /// Log uploader settings
        /// </summary>
        LogTintWiseProcessingSettings LogUploaderSettings { get; set; }

        #endregion

        #region Public functions

        /// <summary>
        /// Get log upload info from file
        /// </summary>
        /// <param name="pXmlFullFileName">Xml full file name</param>
        /// <returns></returns>
        bool GetLogUploadInfoFromFile(string pXmlFullFileName);

        #endregion
    }
}
