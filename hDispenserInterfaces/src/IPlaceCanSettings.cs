/*
 * Holds validated, serializable settings for placing a can: a timeout in seconds and read-only
 * can-sensor synchronisation settings.
 */
using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    public interface IPlaceCanSettings
        :
        IHasAdvancedDataValidationItem, IXElementSerializableItem
    {
        int TimeOutSec { get; set; }

        ICanSensorSynchSettings CanSensorSynchSettings { get; }
    }
}
