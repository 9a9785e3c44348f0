/*
 * Holds the outcome of comparing a dispensed amount with a required one: read-only amounts, a
 * settable verdict, absolute and percentage deviations, and an optional number of rounding
 * decimals.
 */
using System.ComponentModel;

namespace hDispenserInterfaces
{
    public interface IIsInToleranceResult
        :
            INotifyPropertyChanged
    {
        double RequiredAmount { get; }
        
        double DispensedAmount { get; }

        bool IsInTolerance { get; set; }
        
        double AbsoluteDeviation { get; set; }
        
        double PercentageDeviation { get; set; }

        int? RoundDecimals { get; set; }
    }
}
