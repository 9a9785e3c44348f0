/*
 * Shows the driver's can-height settings as a list and edits one can's code, description and
 * capacity in the fields below it. Selecting a row copies its item into the fields. Calibrate
 * writes the fields into the selected item, or into a new one when no row is selected, and passes
 * it to the driver's CalibrateCanHeight. It then rebuilds the list from the settings. Each row
 * keeps its CanHeightItem in Tag, which is how selection and calibration find the item behind a
 * row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VelvoVex
{
    public class frmCanHeightCalibrationArgs
    {
        public VDispenser Drv;

        public frmCanHeightCalibrationArgs(VDispenser pDrv)
        {
            Drv = pDrv;
        }
    }

    /// <summary>
    /// Lists the cans with known heights; Calibrate measures the selected (or a new) can with the
    /// elevator and the can sensor and saves it to the can-height settings.
    /// </summary>
    public class frmCanHeightCalibration : Form
    {
        private readonly frmCanHeightCalibrationArgs _Args;
        internal ListView lvCans = new ListView();
        internal TextBox txtCode = new TextBox();
        internal TextBox txtDescription = new TextBox();
        internal NumericUpDown nudCapacity = new NumericUpDown();
        internal Button btnCalibrate = new Button();
        internal Button btnClose = new Button();

        public frmCanHeightCalibration(frmCanHeightCalibrationArgs pArgs)
        {
            _Args = pArgs;
            // Falls back to the untranslated text when the driver has no Translater.
            string T(string s) { return pArgs.Drv.Translater != null ? pArgs.Drv.Translater.GetString(s, true) : s; }

            Text = T("Can height calibration");
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(460, 330);

            lvCans.View = View.Details; lvCans.FullRowSelect = true; lvCans.MultiSelect = false;
            lvCans.SetBounds(10, 10, 440, 200);
            lvCans.Columns.Add(T("Code"), 100); lvCans.Columns.Add(T("Description"), 160);
            lvCans.Columns.Add(T("Capacity"), 80); lvCans.Columns.Add(T("Height mm"), 80);
            lvCans.SelectedIndexChanged += (s, e) =>
            {
                // Also reached when FillList clears the items and nothing is left selected.
                if (lvCans.SelectedItems.Count == 0) return;
                CanHeightItem it = (CanHeightItem)lvCans.SelectedItems[0].Tag;
                txtCode.Text = it.CanCode; txtDescription.Text = it.CanDescription;
                // NumericUpDown.Value throws outside Minimum (0) and Maximum (100000), so the
                // capacity is clamped: 250000 shows as 100000 and -5 as 0.
                nudCapacity.Value = (decimal)Math.Max(0, Math.Min((double)nudCapacity.Maximum, it.CanCapacity));
            };

            Label l1 = new Label { Text = T("Code"), Bounds = new Rectangle(10, 222, 90, 20) };
            txtCode.SetBounds(100, 220, 120, 22);
            Label l2 = new Label { Text = T("Description"), Bounds = new Rectangle(230, 222, 80, 20) };
            txtDescription.SetBounds(310, 220, 140, 22);
            Label l3 = new Label { Text = T("Capacity"), Bounds = new Rectangle(10, 252, 90, 20) };
            nudCapacity.Maximum = 100000; nudCapacity.DecimalPlaces = 2; nudCapacity.SetBounds(100, 250, 120, 22);

            btnCalibrate.Text = T("Calibrate"); btnCalibrate.SetBounds(270, 290, 85, 28);
            btnCalibrate.Click += btnCalibrate_Click;
            btnClose.Text = T("Close"); btnClose.SetBounds(365, 290, 85, 28);
            // Close returns OK and, as the CancelButton, is also pressed by Esc.
            btnClose.DialogResult = DialogResult.OK;
            CancelButton = btnClose;

            Controls.AddRange(new Control[] { lvCans, l1, txtCode, l2, txtDescription, l3, nudCapacity, btnCalibrate, btnClose });
            FillList();
        }

        internal void FillList()
        {
            lvCans.Items.Clear();
            VCanHeightManagementSettings s = _Args.Drv.CanHeightManagementSettings;
            // With no settings the list stays empty.
            if (s == null) return;
            foreach (CanHeightItem it in s.Cans)
            {
                // The height is shown with one decimal in the current culture, e.g. 120 as 120.0.
                ListViewItem li = new ListViewItem(new[] { it.CanCode, it.CanDescription, it.CanCapacity.ToString(), it.CanHeight.ToString("0.0") });
                li.Tag = it;
                lvCans.Items.Add(li);
            }
        }

        private void btnCalibrate_Click(object sender, EventArgs e)
        {
            // With no row selected a new item is calibrated; either way the fields overwrite the
            // item's code, description and capacity before the driver is called.
            CanHeightItem it = (lvCans.SelectedItems.Count > 0) ? (CanHeightItem)lvCans.SelectedItems[0].Tag : new CanHeightItem();
            it.CanCode = txtCode.Text; it.CanDescription = txtDescription.Text; it.CanCapacity = (double)nudCapacity.Value;
            if (!_Args.Drv.CalibrateCanHeight(it))
                MessageBox.Show(this, _Args.Drv.Translater.GetString("Calibration failed", true), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // The list is rebuilt whatever the outcome, so the rows match the settings afterwards;
            // the selection is lost with the cleared items.
            FillList();
        }
    }
}
