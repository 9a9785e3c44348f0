/*
 * Bundles the download manager that raised a request, the request text and its event args so they
 * travel together. The parameterless constructor leaves both references null and RequestString
 * empty.
 */
using HERO_UpgradeUtilities;
using System;

namespace hTintwiseStarter
{
    public class frmDownloadManagerRequestArgs
    {
        public UpdateDownloadManagerRequestEventArgs EventArgs;

        public UpgradeDownloadManager Sender;

        public string RequestString = "";

        public frmDownloadManagerRequestArgs()
        {
        }

        public frmDownloadManagerRequestArgs(UpgradeDownloadManager pSender, string pRequestString, UpdateDownloadManagerRequestEventArgs pEventArgs)
        {
            RequestString = pRequestString;
            EventArgs = pEventArgs;
            Sender = pSender;
        }
    }
}
