using System.Windows.Forms;

namespace hTintwiseStarter
{
    /// <summary>
    /// An empty form the starter shows and closes at once for each instance at start-up.
    /// </summary>
    internal class FormTest : Form
    {
        public FormTest()
        {
            ShowInTaskbar = false;
        }
    }
}
