/*
 * Describes a maintenance operation that can expire, be flagged for execution, carry display texts
 * and hold nested operations of the same kind.
 */
namespace syriRo.Dispenser
{
    using System.Collections.Generic;

    public interface ISAETMaintenanceOperation
    {
        bool IsExpired { get; }

        bool ExecutionRequired { get; set; }

        string Description { get; }

        string HelpMessage { get; }

        string Informations { get; }

        List<ISAETMaintenanceOperation> IncludedOperations { get; }
    }
}
