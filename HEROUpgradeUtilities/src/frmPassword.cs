/*
 * Modal prompt guarding an update section: it marks the request cancelled from the start and lets
 * it through only when OK is pressed with a password that matches CheckPassword exactly, case
 * included. The answer goes back to the caller only through the shared event-args object.
 */
using System;
using System.Windows.Forms;

namespace HERO_UpgradeUtilities
{
    /// <summary>
    /// Asks for the password that guards an update section; the request is let through
    /// (Cancel false) only when the typed password equals CheckPassword.
    /// </summary>
    public class frmPassword : Form
    {
        private DownloadUpdatePasswordRequiredEventArgs _Args;
        private TextBox txtPassword = new TextBox();

        public frmPassword(DownloadUpdatePasswordRequiredEventArgs pArgs, string pInfo)
        {
            _Args = pArgs;
            // Cancelled up front, so closing the box, pressing Cancel or Escape, or typing a wrong
            // password all leave the request refused.
            _Args.Cancel = true;

            Text = "Password";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(300, 110);
            MaximizeBox = false;
            MinimizeBox = false;

            Label lblInfo = new Label() { Text = pInfo, Left = 10, Top = 10, Width = 280 };
            txtPassword.Name = "txtPassword";
            txtPassword.UseSystemPasswordChar = true;
            txtPassword.SetBounds(10, 35, 280, 20);
            Button btnOk = new Button() { Name = "btnOk", Text = "OK", Left = 130, Top = 70, DialogResult = DialogResult.OK };
            Button btnCancel = new Button() { Name = "btnCancel", Text = "Cancel", Left = 215, Top = 70, DialogResult = DialogResult.Cancel };
            btnOk.Click += new EventHandler(btnOk_Click);
            Controls.AddRange(new Control[] { lblInfo, txtPassword, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The comparison is ordinal, so "abc" against "ABC" sets Cancel to true; when the form
            // is shown with ShowDialog, the OK button's DialogResult still closes it, right
            // password or wrong.
            _Args.Cancel = !txtPassword.Text.Equals(_Args.CheckPassword, StringComparison.Ordinal);
        }
    }
}
