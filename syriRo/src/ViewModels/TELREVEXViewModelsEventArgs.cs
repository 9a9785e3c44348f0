using System;
using System.Collections.Generic;
using syriRo.Dispenser;

namespace syriRo.ViewModels
{
    /// <summary>
    /// A maintenance page asks its host to carry out a maintenance operation.
    /// </summary>
    public class MaintenanceOperationRequiredEventArgs : EventArgs
    {
        public TELREVEXMaintenanceOperation Operation { get; set; }
    }

    /// <summary>
    /// A canister page asks its host to purge these cans.
    /// </summary>
    public class PurgeCanistersRequiredEventArgs : EventArgs
    {
        public List<TELREVEXPurgeDispensingCan> RequiredCans { get; set; }
    }
}
