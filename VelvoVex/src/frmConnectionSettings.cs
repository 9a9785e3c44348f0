/*
 * Shows the driver's connection settings in a fixed dialog and, on OK or Retry, writes every
 * control back into the same ConnectionSettings object before saving it. The caller passes the
 * reason for opening in the args and reads the outcome from Args.Result after the dialog closes:
 * OK for a normal call, Retry after connection problems, and Cancel otherwise. Options the driver
 * forbids are disabled: the socket choice when AllowSocketConnection is false, and the autodetect
 * box when AlwaysAutodetectSerialPort is true.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace VelvoVex
{
    /// <summary>Arguments of the connection settings window: the driver and why the window opens.</summary>
    public class frmConnectionSettingsArgs
    {
        /// <summary>
        /// Chooses the OK button's text and the result it gives: Retry for
        /// ProblemsDuringConnection, OK for NormalCall.
        /// </summary>
        public enum E_ConnectionSettingsFormReason
        {
            NormalCall,
            ProblemsDuringConnection
        }

        public VDispenser Drv;
        public E_ConnectionSettingsFormReason Reason;
        /// <summary>
        /// Stays Cancel unless the dialog is closed through the OK/Retry button.
        /// </summary>
        public DialogResult Result = DialogResult.Cancel;

        public frmConnectionSettingsArgs(VDispenser pDrv, E_ConnectionSettingsFormReason pReason)
        {
            Drv = pDrv;
            Reason = pReason;
        }
    }

    /// <summary>
    /// Edits the driver's connection settings (serial port or socket, autodetect, demo mode) and
    /// saves them to Connection.xml on OK. After a failed connection it offers Retry.
    /// </summary>
    public class frmConnectionSettings : Form
    {
        private readonly frmConnectionSettingsArgs _Args;
        internal RadioButton rbSerial = new RadioButton();
        internal RadioButton rbSocket = new RadioButton();
        internal NumericUpDown nudComPort = new NumericUpDown();
        internal CheckBox chkAutodetect = new CheckBox();
        internal CheckBox chkDemoMode = new CheckBox();
        internal TextBox txtIPAddress = new TextBox();
        internal NumericUpDown nudPort = new NumericUpDown();
        internal Button btnOk = new Button();
        internal Button btnCancel = new Button();

        public frmConnectionSettings(frmConnectionSettingsArgs pArgs)
        {
            _Args = pArgs;
            VConnectionSettings cs = pArgs.Drv.ConnectionSettings;
            string T(string s) { return pArgs.Drv.Translater != null ? pArgs.Drv.Translater.GetString(s, true) : s; }

            Text = T("Connection settings");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false; MinimizeBox = false;
            ClientSize = new Size(320, 230);

            rbSerial.Text = T("Serial port"); rbSerial.SetBounds(10, 10, 140, 22);
            rbSocket.Text = T("Socket"); rbSocket.SetBounds(160, 10, 140, 22);
            rbSocket.Enabled = pArgs.Drv.AllowSocketConnection;
            // Serial is chosen unless the saved mode is Socket and sockets are allowed, so a saved
            // Socket mode with sockets not allowed opens on serial.
            rbSerial.Checked = cs.CommunicationMode != E_CommunicationMode.Socket || !pArgs.Drv.AllowSocketConnection;
            rbSocket.Checked = !rbSerial.Checked;

            Label lCom = new Label { Text = T("COM port"), Bounds = new Rectangle(10, 42, 140, 20) };
            nudComPort.Minimum = 1; nudComPort.Maximum = 256; nudComPort.SetBounds(160, 40, 80, 22);
            // NumericUpDown.Value throws outside 1..256, so the saved number is clamped: 0 shows
            // as 1 and 300 as 256.
            nudComPort.Value = Math.Max(1, Math.Min(256, cs.ComPortNumber));
            chkAutodetect.Text = T("Autodetect"); chkAutodetect.SetBounds(10, 70, 290, 22);
            chkAutodetect.Checked = cs.AutodetectSerialPort;
            // When disabled, the box still shows the stored value and saves it again on OK.
            chkAutodetect.Enabled = !pArgs.Drv.AlwaysAutodetectSerialPort;

            Label lIp = new Label { Text = T("IP address"), Bounds = new Rectangle(10, 102, 140, 20) };
            txtIPAddress.SetBounds(160, 100, 140, 22);
            Label lPort = new Label { Text = T("Port"), Bounds = new Rectangle(10, 132, 140, 20) };
            nudPort.Minimum = 0; nudPort.Maximum = 65535; nudPort.SetBounds(160, 130, 80, 22);
            // Without socket settings the IP box stays empty and the port shows 0.
            if (cs.SocketSettings != null)
            {
                txtIPAddress.Text = cs.SocketSettings.ServerIPAddressString;
                // Clamped to 0..65535 for the same reason as the COM port.
                nudPort.Value = Math.Max(0, Math.Min(65535, cs.SocketSettings.port));
            }

            chkDemoMode.Text = T("Demo mode"); chkDemoMode.SetBounds(10, 160, 290, 22);
            chkDemoMode.Checked = cs.DemoMode;

            btnOk.Text = (pArgs.Reason == frmConnectionSettingsArgs.E_ConnectionSettingsFormReason.ProblemsDuringConnection) ? T("Retry") : T("OK");
            btnOk.SetBounds(140, 195, 80, 26);
            btnOk.Click += btnOk_Click;
            btnCancel.Text = T("Cancel"); btnCancel.SetBounds(230, 195, 80, 26);
            btnCancel.DialogResult = DialogResult.Cancel;
            // Enter presses btnOk, which has no DialogResult of its own, so the form closes only
            // after its handler has saved.
            AcceptButton = btnOk; CancelButton = btnCancel;

            Controls.AddRange(new Control[] { rbSerial, rbSocket, lCom, nudComPort, chkAutodetect, lIp, txtIPAddress, lPort, nudPort, chkDemoMode, btnOk, btnCancel });
            // Result is set only in btnOk_Click, so closing by Cancel, Esc or the title bar leaves
            // it Cancel.
            FormClosed += (s, e) => { if (_Args.Result != DialogResult.OK && _Args.Result != DialogResult.Retry) _Args.Result = DialogResult.Cancel; };
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            VConnectionSettings cs = _Args.Drv.ConnectionSettings;
            // Serial and socket fields are both saved, whichever mode is chosen.
            cs.CommunicationMode = rbSocket.Checked ? E_CommunicationMode.Socket : E_CommunicationMode.SerialPort;
            cs.ComPortNumber = (int)nudComPort.Value;
            cs.AutodetectSerialPort = chkAutodetect.Checked;
            cs.DemoMode = chkDemoMode.Checked;
            // Created when missing so that the port can be stored.
            if (cs.SocketSettings == null) cs.SocketSettings = new VSocketSettings();
            // A blank IP box leaves the stored address unchanged.
            if (txtIPAddress.Text.Trim() != "") cs.SocketSettings.ServerIPAddressString = txtIPAddress.Text.Trim();
            cs.SocketSettings.port = (int)nudPort.Value;
            cs.Save();

            _Args.Result = (_Args.Reason == frmConnectionSettingsArgs.E_ConnectionSettingsFormReason.ProblemsDuringConnection) ? DialogResult.Retry : DialogResult.OK;
            // Setting DialogResult ends a modal dialog; Close also ends a form shown without
            // ShowDialog.
            DialogResult = _Args.Result;
            Close();
        }
    }
}
