/*
 * Mirrors the place-can settings for removing a can: a timeout in seconds plus read-only
 * can-sensor synchronisation settings.
 */
using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    public interface IRemoveCanSettings
        :
        IHasAdvancedDataValidationItem, IXElementSerializableItem
    {
        int TimeOutSec { get; set; }

        ICanSensorSynchSettings CanSensorSynchSettings{ get; }
    }
}
