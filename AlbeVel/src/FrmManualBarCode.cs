/*
 * Builds a fixed-size, top-most dialog in code, with a text box for the code, an orange message
 * label and OK and Cancel buttons. The caller reads the trimmed text through ManualDetected and
 * can set Message to tell the user why an earlier entry was refused.
 */
namespace AlbeVel
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Manual entry of a bar code: the typed code is ManualDetected when the dialog returns OK;
    /// Message shows why the previous entry was refused.
    /// </summary>
    public class FrmManualBarCode : Form
    {
        private readonly TextBox txtBarCode = new TextBox();
        private readonly Label lblMessage = new Label();
        private readonly Button btnOK = new Button();
        private readonly Button btnCancel = new Button();

        public FrmManualBarCode(CheckBarCodeArgs pBarCodeArgs)
        {
            // An empty description falls back to the generic "Bar code" caption.
            Text = pBarCodeArgs.Description == "" ? "Bar code" : pBarCodeArgs.Description;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            ClientSize = new Size(320, 110);

            txtBarCode.Name = "txtBarCode";
            txtBarCode.SetBounds(10, 10, 300, 24);
            lblMessage.Name = "lblMessage";
            lblMessage.ForeColor = Color.DarkOrange;
            lblMessage.SetBounds(10, 40, 300, 20);
            btnOK.Name = "btnOK";
            btnOK.Text = "OK";
            // Because the button carries a DialogResult, clicking it closes a modal ShowDialog
            // with that result and no click handler is needed.
            btnOK.DialogResult = DialogResult.OK;
            btnOK.SetBounds(150, 70, 75, 30);
            btnCancel.Name = "btnCancel";
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.SetBounds(235, 70, 75, 30);

            Controls.AddRange(new Control[] { txtBarCode, lblMessage, btnOK, btnCancel });
            // Enter acts as OK and Esc as Cancel.
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            // Once the form is visible, any text in the box is selected and focused, so the next
            // keystrokes or scan replace it.
            Shown += (s, e) => { txtBarCode.SelectAll(); txtBarCode.Focus(); };
        }

        public string ManualDetected
        {
            // Leading and trailing spaces are dropped, so "  123 " reads as "123" and a box of
            // blanks reads as "".
            get { return txtBarCode.Text.Trim(); }
        }

        public string Message
        {
            get { return lblMessage.Text; }
            set { lblMessage.Text = value; }
        }
    }
}
