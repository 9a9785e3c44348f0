/*
 * Describes an item that owns an observable list of children, which can be added one at a time or
 * reset.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace hStorageManagementPCL
{

    public interface IAbstractWithChildsClass<T> where T : INotifyPropertyChanged
    {

        ObservableCollection<T> Childs { get; }

        bool HasChilds { get; }

        void AddChild(T pChild);

        void ResetChilds();
    }

}
