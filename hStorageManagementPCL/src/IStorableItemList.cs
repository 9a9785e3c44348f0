/*
 * Describes a disposable, observable list that loads and saves, and that sets its children's
 * status and can restore the previous one.
 */
using System.ComponentModel;

namespace hStorageManagementPCL
{

    public interface IStorableItemList : INotifyPropertyChanged, System.IDisposable
    {

        bool Load();

        bool Save();

        void SetChildrenStatus(E_SynchronizableItemStatus pStatus);

        void RestorePreviousChildrenStatus();

    }

}
