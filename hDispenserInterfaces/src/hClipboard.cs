using System.Xml.Linq;
using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    /// <summary>
    /// The driver's own clipboard for copying settings (a calibration, suck-back data…) from one
    /// circuit to another: one object at a time, with a title, and its XML form when it has one.
    /// </summary>
    public static class hClipboard
    {
        private static readonly object _Lock = new object();

        public static object CopiedObject { get; private set; }

        public static string Title { get; private set; }

        /// <summary>
        /// The copied object's XML when it was IXElementSerializableItem, taken at copy time.
        /// </summary>
        public static XElement ToXElementResult { get; private set; }

        public static void CopyObject(object pObject, string pTitle)
        {
            lock (_Lock)
            {
                CopiedObject = pObject;
                Title = pTitle;
                ToXElementResult = (pObject as IXElementSerializableItem)?.ToXElement();
            }
        }

        public static void Clear()
        {
            lock (_Lock)
            {
                CopiedObject = null;
                Title = null;
                ToXElementResult = null;
            }
        }
    }
}
