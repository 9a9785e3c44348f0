/*
 * Describes an item that can be versioned, cloned, loaded and saved, reading itself from and
 * writing itself to an XDocument.
 */
using System.Xml.Linq;

using velveVex;

namespace hStorageManagementPCL
{
    public interface IStorableBaseItem : IXElementSerializableItem
    {

        int ClassVersion { get; }

        int OnFileClassVersion { get; }

        object Clone();

        bool Load();

        bool Save();

        bool LoadClassFromXDocument(XDocument pXDoc);

        XDocument GetXDocumentToSave();

    }

}
