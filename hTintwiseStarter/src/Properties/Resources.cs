using System.Drawing;

namespace hTintwiseStarter.Properties
{
    /// <summary>
    /// The starter's resources: the tray icon (TintWise_POS.ico, embedded).
    /// </summary>
    internal static class Resources
    {
        internal static Icon TintWise_POS
        {
            get { return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("hTintwiseStarter.Properties.TintWise_POS.ico")); }
        }
    }
}
