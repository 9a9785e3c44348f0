using ZalbeTro.Scales;

namespace HERO_DefaultScalesPlugin
{
    /// <summary>
    /// Plugin for Sartorius Entris scales.
    /// </summary>
    public class SartoriusEntrisScalePlugin : SartoriusEntrisScale
    {
        /// <summary>
        /// Constructor for the Sartorius Entris scale plugin; all setup comes from
        /// SartoriusEntrisScale.
        /// </summary>
        public SartoriusEntrisScalePlugin() : base() { }
    }
}
