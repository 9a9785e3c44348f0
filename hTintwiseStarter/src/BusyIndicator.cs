using System.Drawing;
using System.Windows.Forms;

namespace hTintwiseStarter
{
    /// <summary>
    /// The wait window shown while TintWise asks for it (ShowWaitWindowRequest / CancelWaitWindowRequest).
    /// </summary>
    internal class BusyIndicator : Form
    {
        public BusyIndicator()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            Size = new Size(240, 60);
            Controls.Add(new Label { Text = Program._Translater.GetString("Please wait..."), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }
    }
}
