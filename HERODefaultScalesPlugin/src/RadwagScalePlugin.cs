using ZalbeTro.Scales;

namespace HERO_DefaultScalesPlugin
{
    /// <summary>
    /// Implementation of the RADWAG weight balances.
    /// </summary>
    public class RadwagScalePlugin : RadwagScale
    {
        /// <summary>
        /// Constructor for the RADWAG scale plugin
        /// </summary>
        public RadwagScalePlugin() : base() { }
    }

}
