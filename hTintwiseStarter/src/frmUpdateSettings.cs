using System.Windows.Forms;

namespace hTintwiseStarter
{
    /// <summary>
    /// The update settings dialog of the tray menu (the update's settings, edited in a property grid).
    /// </summary>
    internal class frmUpdateSettings : Form
    {
        public frmUpdateSettings(IUpdateSettings pUpdateSettings, InstanceSettings pInstance)
        {
            Text = Program._Translater.GetString("Update settings");
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = pUpdateSettings });
            Button cOk = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(cOk);
            AcceptButton = cOk;
        }
    }
}
