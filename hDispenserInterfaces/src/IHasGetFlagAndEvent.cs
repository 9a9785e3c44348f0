/*
 * Adds a FlagChanged event to flag querying, using the plain EventHandler signature.
 */
using System;

namespace hDispenserInterfaces
{
    public interface IHasGetFlagAndEvent 
        :
        IHasGetFlag
    {
        event EventHandler FlagChanged;
    }
}
