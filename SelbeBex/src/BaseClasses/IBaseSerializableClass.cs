using System;

namespace SelbeBex.BaseClasses
{
    /// <summary>
    /// An object kept in an XML file: loaded from and saved to XmlFullFileName.
    /// </summary>
    public interface IBaseSerializableClass
    {
        String XmlPath { get; set; }
        String XmlFileName { get; set; }
        String XmlFullFileName { get; set; }
        Exception LastException { get; }
        bool Load();
        bool Save();
        bool CloneInfoFrom(Object pClone);
    }
}
