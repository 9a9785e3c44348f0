using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines a canister filling settings
    /// </summary>
    public interface ICanisterFillUpSettings : ISynchronizableWithDataValidationBaseItem, IXElementSerializableItem
    {
        /// <summary>
        /// Gets or sets the type of the last used FillUpInfo.DefaultAmount.
        /// This indicates where the default amount must be updated or not when a fillup occurs.
        /// </summary>
        E_CanisterFillUpDefaultAmountBehaviour DefaultAmountBehaviour { get; set; }

        /// <summary>
        /// Gets or sets the default amount that must be set for this canister in the fillup page.
        /// </summary>
        double DefaultAmount { get; set; }

        /// <summary>
        /// Defines a percentage of the canister capacity that automatically will be added when a fillup is performed.
        /// </summary>
        double AutomaticReductionPerc { get; set; }

        /// <summary>
        /// Defines an amount that is automatically added during the fill-up operation.
        /// </summary>
        double AutomaticReduction { get; set; }
    }
}
