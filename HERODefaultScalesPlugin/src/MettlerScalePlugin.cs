using ZalbeTro.Scales;

namespace HERO_DefaultScalesPlugin
{
    /// <summary>
    /// Plugin for Mettler Toledo scales.
    /// </summary>
    public class MettlerScalePlugin : MettlerScale
    {
        /// <summary>
        /// Constructor for the Mettler Toledo scale plugin
        /// </summary>
        public MettlerScalePlugin() : base() { }
    }
}
