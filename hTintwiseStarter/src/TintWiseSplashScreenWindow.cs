using System.Drawing;
using System.Windows.Forms;
using Hero_TintWiseCL;

namespace hTintwiseStarter
{
    /// <summary>
    /// The splash window shown when TintWise reports its UI started; it closes itself after a few
    /// seconds. A WinForms form, like the rest of the tray program's windows.
    /// </summary>
    internal class TintWiseSplashScreenWindow : Form
    {
        private readonly Timer _Timer = new Timer { Interval = 3000 };

        public TintWiseSplashScreenWindow(ref TintWiseCL pTintWiseCL)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            Size = new Size(320, 120);
            Controls.Add(new Label { Text = "TintWise", Font = new Font(FontFamily.GenericSansSerif, 24f), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            _Timer.Tick += (s, e) => { _Timer.Stop(); Close(); };
            _Timer.Start();
        }
    }
}
