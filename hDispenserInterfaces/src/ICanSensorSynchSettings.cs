using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines the synchronization settings of the can sensor
    /// </summary>
    public interface ICanSensorSynchSettings : ISynchronizableWithDataValidationBaseItem, IXElementSerializableItem
    {
        /// <summary>
        /// Gets or sets a value indicating whether this setting is enabled.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the filter, in seconds.
        /// </summary>
        int FilterSec { get; set; }
    }
}
