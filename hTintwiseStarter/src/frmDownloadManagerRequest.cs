/*
 * Shows the update request text with Yes and No buttons, each writing its answer into the
 * request's event arguments before closing the dialog.
 */
using System.Windows.Forms;

namespace hTintwiseStarter
{
    /// <summary>
    /// Asks whether an available update is downloaded/installed now; the answer goes back through
    /// the request's arguments.
    /// </summary>
    internal class frmDownloadManagerRequest : Form
    {
        public frmDownloadManagerRequest(frmDownloadManagerRequestArgs pArgs)
        {
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label { Text = pArgs.RequestString, Dock = DockStyle.Fill });
            Button cYes = new Button { Text = Program._Translater.GetString("Yes"), Dock = DockStyle.Bottom, DialogResult = DialogResult.Yes };
            cYes.Click += (s, e) => pArgs.EventArgs.Reply = HERO_UpgradeUtilities.E_UpdateRequestReply.Yes;
            Button cNo = new Button { Text = Program._Translater.GetString("No"), Dock = DockStyle.Bottom, DialogResult = DialogResult.No };
            // No answers Undo; closing the window any other way sets no reply, so the arguments
            // keep whatever they already held.
            cNo.Click += (s, e) => pArgs.EventArgs.Reply = HERO_UpgradeUtilities.E_UpdateRequestReply.Undo;
            Controls.Add(cYes);
            Controls.Add(cNo);
        }
    }
}
