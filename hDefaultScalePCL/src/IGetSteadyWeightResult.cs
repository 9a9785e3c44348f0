/*
 * Result of a steady-weight read: a weight and a steady flag, both settable and observable through
 * change notifications.
 */
using System;
using System.ComponentModel;

namespace hDefaultScalePCL
{
    public interface IGetSteadyWeightResult : INotifyPropertyChanged
    {
        Boolean IsSteady
        { 
            get;
            set;
        }
        double Weight
        {
            get;
            set;
        }
    }
}
