/*
 * Describes one periodic maintenance task that can be stored, serialized and disposed: a name, an
 * ExecuteEvery interval, the last execution time, whether execution is due, and a
 * check-and-execute call.
 */
using hStorageManagementPCL;
using System;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    public interface IMaintenanceOperation 
        :
        IStorableBaseItem,
        INotifyPropertyChanged,
        IDisposable,
        IXElementSerializableItem,
        ISynchronizableBaseItem
    {
        IMaintenance Parent { get; }

        string Name { get; set; }

        TimeSpan ExecuteEvery { get; set; }

        bool ExecutionRequired { get; }

        DateTime LastExecutionDT { get; }

        bool CheckAndExecuteIfRequired();
    }
}
