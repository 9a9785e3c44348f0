/*
 * Reports a scale's type, its resolution in grams and its maximum weight, all read-only.
 */
namespace hDispenserInterfaces
{
    public interface IScaleFeatures
    {
        E_ScaleType ScaleType { get; }

        double ScaleResolutionG { get;  }
        
        double ScaleMaxWeight { get; }
    }
}
