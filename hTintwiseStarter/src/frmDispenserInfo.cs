/*
 * Lets the user pick an instance's dispenser driver from its available drivers and writes the
 * choice back to the instance settings only on OK.
 */
using System.Windows.Forms;

namespace hTintwiseStarter
{
    /// <summary>
    /// The dispenser information dialog: the instance's dispenser family (driver) is chosen here.
    /// </summary>
    internal class frmDispenserInfo : Form
    {
        internal readonly ComboBox _Drivers = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };

        public frmDispenserInfo(InstanceSettings pInstance)
        {
            Text = Program._Translater.GetString("Dispenser information");
            StartPosition = FormStartPosition.CenterScreen;
            foreach (object cDriver in pInstance.AvailableDrivers)
                _Drivers.Items.Add(cDriver);
            // A stored index beyond the list, for example 3 with two drivers, shows no selection
            // rather than throwing.
            _Drivers.SelectedIndex = pInstance.SelectedDriverIndex < _Drivers.Items.Count ? pInstance.SelectedDriverIndex : -1;
            Button cOk = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            // Only a changed choice is written back and flags the instance for restart; choosing
            // the same driver, or Cancel, leaves the settings untouched.
            cOk.Click += (s, e) => { if (_Drivers.SelectedIndex != pInstance.SelectedDriverIndex) { pInstance.SelectedDriverIndex = _Drivers.SelectedIndex; pInstance.RestartNeeded = true; } };
            Button cCancel = new Button { Text = Program._Translater.GetString("Cancel"), Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            Controls.Add(_Drivers);
            Controls.Add(cOk);
            Controls.Add(cCancel);
            AcceptButton = cOk;
            CancelButton = cCancel;
        }
    }
}
