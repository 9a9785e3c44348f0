// STAND-IN: the sign-in dialog of the AMS licence service client (see hAMSLicenseBackEndHandler.cs).
using System;
using System.Windows.Forms;

namespace hAMSLicense
{
    /// <summary>
    /// Sign-in form: OK sends the user name and masked password to the handler's Authenticate as a
    /// desktop login; Cancel or Escape cancels.
    /// </summary>
    public class formAmsLicenseLogin : Form
    {
        private readonly hAMSLicenseBackEndHandler _Handler;
        private readonly TextBox _User = new TextBox { Left = 10, Top = 10, Width = 200 };
        private readonly TextBox _Password = new TextBox { Left = 10, Top = 40, Width = 200, UseSystemPasswordChar = true };
        private readonly Button _Ok = new Button { Text = "OK", Left = 10, Top = 70 };
        private readonly Button _Cancel = new Button { Text = "Cancel", Left = 100, Top = 70, DialogResult = DialogResult.Cancel };

        public formAmsLicenseLogin(hAMSLicenseBackEndHandler pHandler)
        {
            _Handler = pHandler;
            Text = "AMS login";
            Controls.AddRange(new Control[] { _User, _Password, _Ok, _Cancel });
            AcceptButton = _Ok;
            CancelButton = _Cancel;
            _Ok.Click += async (s, e) =>
            {
                // The dialog closes with OK only once the service accepted the login.
                if (await _Handler.Authenticate(_User.Text, _Password.Text, (int)hAMSLicenseBackEndHandler.enAuthType.atDESKTOP))
                {
                    DialogResult = DialogResult.OK;
                }
            };
        }
    }
}
