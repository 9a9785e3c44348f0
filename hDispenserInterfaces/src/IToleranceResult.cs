/*
 * Carries the tolerated range for a required amount: settable minimum and maximum from the
 * physical tolerance, settable minimum and maximum from the dispense tolerance, and read-only
 * calculated bounds and truncate flag.
 */
using System.ComponentModel;

namespace hDispenserInterfaces
{
    public interface IToleranceResult
        :
            INotifyPropertyChanged
    {
        double RequiredAmount { get; }

        double MinimumToleratedValueFromPhysicalTolerance { get; set; }
        
        double MaximumAvailableValueFromPhysicalTolerance { get; set;  }
        
        double MinimumToleratedValueFromDispenseTolerance { get; set; }
        
        double MaximumToleratedValueFromDispenseTolerance { get; set; }
        
        double MinimumCalculatedToleratedValue { get; }
        
        double MaximumCalculatedToleratedValue { get; }
        
        bool TruncateAvailable { get; }
    }
}
