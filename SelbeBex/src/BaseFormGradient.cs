using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace SelbeBex
{
    /// <summary>
    /// Base form of the styled forms: its background is a vertical gradient from white to BackColor.
    /// </summary>
    public class BaseFormGradient : Form
    {
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (ClientRectangle.Width <= 0 || ClientRectangle.Height <= 0)
                return;
            using (LinearGradientBrush vBrush = new LinearGradientBrush(ClientRectangle, Color.White, BackColor, 90f))
            {
                e.Graphics.FillRectangle(vBrush, ClientRectangle);
            }
        }
    }
}
