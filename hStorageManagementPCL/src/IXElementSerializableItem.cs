/*
 * Describes a synchronizable item that converts itself to and from a single XElement.
 */
using System.ComponentModel;
using System.Xml.Linq;

namespace hStorageManagementPCL
{

    public interface IXElementSerializableItem : ISynchronizableBaseItem, INotifyPropertyChanged
    {

        bool FromXElement(XElement pArgs);

        XElement ToXElement();

    }

}
