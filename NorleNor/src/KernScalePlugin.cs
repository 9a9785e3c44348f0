/*
 * Exposes KernScale as a subclass in this namespace that adds only a parameterless constructor.
 */
using ZalbeTro.Scales;

namespace NorleNor
{
    public class KernScalePlugin : KernScale
    {
        public KernScalePlugin() :base(){ }
    }
}
