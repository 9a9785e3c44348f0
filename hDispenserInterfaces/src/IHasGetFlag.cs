/*
 * Lets callers query a flag chosen by an integer and observe property changes.
 */
using System.ComponentModel;

namespace hDispenserInterfaces
{
    public interface IHasGetFlag
        :
        INotifyPropertyChanged
    {
        bool GetFlag(int pFlag);
    }
}
