/*
 * Bundles a user's available-operation sets for canisters, a single canister, a single circuit,
 * dispensing, maintenance and manual commands into one object. The constructor creates every set
 * at once, so none of the properties starts out null.
 */
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    public class TELREVEXUserAvailableOperationsManagement
    {
        public TELREVEXUserAvailableOperationsManagement(hVirtualDispenser pParent)
        {
            // Only the canisters set receives the parent dispenser; the other five sets are built
            // without arguments.
            CanistersAvailableOperations = new TELREVEXCanistersAvailableOperations(pParent);
            CanisterAvailableOperations = new TELREVEXSingleCanisterAvailableOperations();
            CircuitAvailableOperations = new TELREVEXSingleCircuitAvailableOperations();
            DispensingAvailableOperations = new TELREVEXUserDispensingAvailableOperations();
            MaintenanceAvailableOperations = new TELREVEXUserMaintenanceAvailableOperations();
            ManualCommandsAvailableOperations = new TELREVEXUserManualCommandsAvailableOperations();
        }

        /// <summary>
        /// Setters are public, so a caller can replace any set after construction, including with
        /// null.
        /// </summary>
        public TELREVEXSingleCanisterAvailableOperations CanisterAvailableOperations { get; set; }
        public TELREVEXCanistersAvailableOperations CanistersAvailableOperations { get; set; }
        public TELREVEXSingleCircuitAvailableOperations CircuitAvailableOperations { get; set; }
        public TELREVEXUserDispensingAvailableOperations DispensingAvailableOperations { get; set; }
        public TELREVEXUserMaintenanceAvailableOperations MaintenanceAvailableOperations { get; set; }
        public TELREVEXUserManualCommandsAvailableOperations ManualCommandsAvailableOperations { get; set; }
    }
}
