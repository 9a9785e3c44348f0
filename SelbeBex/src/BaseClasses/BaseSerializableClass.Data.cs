using System;

namespace SelbeBex.BaseClasses
{
    public partial class BaseSerializableClass
    {
        /// <summary>
        /// Copies the data of a loaded clone into this object; a subclass copies its own fields.
        /// </summary>
        protected virtual void DoCloneInfoFrom(Object pClone)
        {
        }

        /// <summary>
        /// Sets the data used when there is no file to load; a subclass sets its own fields.
        /// </summary>
        protected virtual void SetDefaultData()
        {
        }
    }
}
