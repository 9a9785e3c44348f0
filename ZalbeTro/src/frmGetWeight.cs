using System;
using System.Globalization;
using System.Windows.Forms;
using SelbeBex.Statics;

namespace ZalbeTro
{
    /// <summary>
    /// What the manual scale hands to its weight dialog, and what the dialog hands back.
    /// </summary>
    public class frmGetWeightArgs
    {
        /// <summary>
        /// The weight shown; on OK its ScaleWeight is the weight typed.
        /// </summary>
        public SteadyWeight CurrentWeight { get; set; }

        public LorleTor.TranslaterDrv Translater { get; set; }

        /// <summary>
        /// Shows the choice to take the typed weight as the next tare.
        /// </summary>
        public bool IsVirtualTareManagementEnabled { get; set; }

        public double TareWeight { get; set; }

        public bool IsChkTareManagementChecked { get; set; }
    }

    /// <summary>
    /// The manual scale's dialog: the operator reads the scale and types the weight.
    /// </summary>
    public class frmGetWeight : Form
    {
        private readonly frmGetWeightArgs _Args;
        private readonly TextBox txtWeight = new TextBox() { Name = "txtWeight", Left = 12, Top = 30, Width = 150 };
        private readonly CheckBox chkTareManagement = new CheckBox() { Name = "chkTareManagement", Left = 12, Top = 60, Width = 300 };

        public frmGetWeight(frmGetWeightArgs pArgs)
        {
            _Args = pArgs;
            LorleTor.TranslaterDrv translater = pArgs.Translater;
            Text = translater.GetString("Insert weight");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new System.Drawing.Size(330, 150);

            Label lblWeight = new Label() { Text = translater.GetString("Weight") + " (" + pArgs.CurrentWeight.ScaleUnit.Symbol + ")", Left = 12, Top = 8, Width = 300 };
            chkTareManagement.Text = translater.GetString("Use as tare") + " (" + translater.GetString("Tare") + ": " + pArgs.TareWeight.ToString(StringConversions.NFI) + ")";
            chkTareManagement.Visible = pArgs.IsVirtualTareManagementEnabled;
            Button btnOk = new Button() { Name = "btnOk", Text = translater.GetString("OK"), Left = 150, Top = 110 };
            Button btnCancel = new Button() { Name = "btnCancel", Text = translater.GetString("Cancel"), Left = 240, Top = 110, DialogResult = DialogResult.Cancel };
            btnOk.Click += btnOk_Click;
            Controls.AddRange(new Control[] { lblWeight, txtWeight, chkTareManagement, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            double weight;
            // A comma is read as the decimal point, as in the scales' own lines.
            if (!double.TryParse(txtWeight.Text.Trim().Replace(',', '.'), NumberStyles.Float, StringConversions.NFI, out weight))
            {
                txtWeight.Focus();
                return;
            }
            _Args.CurrentWeight.ScaleWeight = weight;
            _Args.IsChkTareManagementChecked = chkTareManagement.Checked;
            DialogResult = DialogResult.OK;
        }
    }
}
