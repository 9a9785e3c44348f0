/*
 * Lists one line per configured instance with its database name, licence type and trial days left,
 * built once when the dialog is created.
 */
using System.Windows.Forms;

namespace hTintwiseStarter
{
    /// <summary>
    /// The licence dialog of the tray menu: each instance's licence state and trial days left.
    /// </summary>
    internal class frmLicense : Form
    {
        internal readonly ListBox _List = new ListBox { Dock = DockStyle.Fill };

        public frmLicense(TintWiseStarter pStarter)
        {
            Text = Program._Translater.GetString("License");
            StartPosition = FormStartPosition.CenterScreen;
            Button cClose = new Button { Text = Program._Translater.GetString("Close"), Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(_List);
            Controls.Add(cClose);
            AcceptButton = cClose;
            foreach (InstanceSettings cInstance in pStarter.Settings.Instances)
            {
                // For a database Shop with 12 trial days left the line reads Shop, a colon, the
                // licence type, then (12).
                _List.Items.Add(string.Format("{0}: {1} ({2})", cInstance.DatabaseName, cInstance.License.LicenseType, cInstance.License.TrialDaysLeft));
            }
        }
    }
}
