/*
 * Describes an observable item that tracks a sync status, when that status last changed, and
 * whether it needs saving.
 */
using System;
using System.ComponentModel;

namespace hStorageManagementPCL
{
    public interface ISynchronizableBaseItem : INotifyPropertyChanged
    {

        bool SaveNeeded { get; }

        DateTime LatestItemStatusChangeDT { get; set; }

        hStorageManagementPCL.E_SynchronizableItemStatus Status { get; set; }

        void SetAllSynchronized();

    }

}
