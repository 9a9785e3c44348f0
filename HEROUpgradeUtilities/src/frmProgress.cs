/*
 * Small window bound to an UpgradeDownloadManager: on construction it subscribes to the manager's
 * status changes, the downloader's progress and the manager's internal requests, and it removes
 * the same handlers when it closes. Any of these handlers may run off the UI thread, so all three
 * pass their work through OnUIThread. Status and progress updates are posted without waiting,
 * while a request waits for the user's Yes or No, because the reply is written into the event
 * args.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace HERO_UpgradeUtilities
{
    /// <summary>
    /// Shows an UpgradeDownloadManager's status and download progress, lets the user check for an
    /// update, and answers the manager's requests while it is open.
    /// </summary>
    public class frmProgress : Form
    {
        private UpgradeDownloadManager _Manager;
        private Label lblStatus = new Label();
        private ProgressBar pbDownload = new ProgressBar();

        public frmProgress(UpgradeDownloadManager pManager)
        {
            _Manager = pManager;

            Text = _Manager.TextTag != "" ? _Manager.TextTag : _Manager.Downloader.SectionName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new System.Drawing.Size(360, 110);
            MaximizeBox = false;

            lblStatus.Name = "lblStatus";
            lblStatus.SetBounds(10, 10, 340, 20);
            lblStatus.Text = _Manager.Downloader.UpdateStatus.ToString();
            pbDownload.Name = "pbDownload";
            pbDownload.SetBounds(10, 35, 340, 20);
            Button btnCheck = new Button() { Name = "btnCheck", Text = "Check", Left = 190, Top = 70 };
            Button btnClose = new Button() { Name = "btnClose", Text = "Close", Left = 275, Top = 70 };
            // Check starts a new check through the manager; the label and the bar then follow the
            // events it raises.
            btnCheck.Click += delegate { _Manager.CheckForUpdate(false); };
            btnClose.Click += delegate { Close(); };
            Controls.AddRange(new Control[] { lblStatus, pbDownload, btnCheck, btnClose });

            _Manager.UpdateStatusChanged += new DownloadUpdateStatusChangedEventHandler(Manager_UpdateStatusChanged);
            _Manager.Downloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Downloader_DownloadProgressChanged);
            _Manager.InternalRequest += new UpdateDownloadManagerRequestEventHandler(Manager_InternalRequest);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // A new delegate for the same method and target compares equal, so this removes the
            // handler added in the constructor; without it the manager would keep calling into the
            // closed form.
            _Manager.UpdateStatusChanged -= new DownloadUpdateStatusChangedEventHandler(Manager_UpdateStatusChanged);
            _Manager.Downloader.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(Downloader_DownloadProgressChanged);
            _Manager.InternalRequest -= new UpdateDownloadManagerRequestEventHandler(Manager_InternalRequest);
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Runs on the form's thread; pWait holds the caller until done. A form closed meanwhile
        /// is skipped, so the manager's own handling of the event goes on.
        /// </summary>
        private void OnUIThread(MethodInvoker pAction, bool pWait)
        {
            try
            {
                if (!InvokeRequired) pAction();
                else if (pWait) Invoke(pAction);
                else BeginInvoke(pAction);
            }
            catch { }
        }

        private void Manager_UpdateStatusChanged(object sender, DownloadUpdateStatusChangedEventArgs e)
        {
            OnUIThread(delegate { lblStatus.Text = e.CurrentStatus.ToString(); }, false);
        }

        private void Downloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Clamped to 0..100, the ProgressBar's default range, because its Value setter throws
            // outside that range: 105 shows as 100 and -3 as 0.
            OnUIThread(delegate { pbDownload.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage)); }, false);
        }

        /// <summary>Yes lets the download or install go on, No drops it.</summary>
        private void Manager_InternalRequest(object sender, UpdateDownloadManagerRequestEventArgs e)
        {
            // Waits (true) so that e.Reply is set before this handler returns to whoever raised
            // the event.
            OnUIThread(delegate
            {
                // Any request other than InstallUpdateRequest is put to the user as a download
                // question.
                string VW_Question = e.RequestType == E_UpdateDownloadManagerRequest.InstallUpdateRequest ? "Install the update now?" : "Download the update now?";
                // Yes gives Ok and No gives Undo; the message box is owned by this form, uses its
                // title, and names the section and version.
                e.Reply = MessageBox.Show(this, VW_Question + "\r\n" + _Manager.Downloader.SectionName + " " + _Manager.Downloader.UpdateFileVersion.ToString(),
                    Text, MessageBoxButtons.YesNo) == DialogResult.Yes ? E_UpdateRequestReply.Ok : E_UpdateRequestReply.Undo;
            }, true);
        }
    }
}
