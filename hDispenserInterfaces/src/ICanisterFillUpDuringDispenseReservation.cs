namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines a canister reservation for a filling during a dispense
    /// </summary>
    public interface ICanisterFillUpDuringDispenseReservation
    {
        /// <summary>
        /// Gets or sets the reserved canitem.
        /// </summary>
        IDispensingCanItem ReservedCanItem { get; set; }

        /// <summary>
        /// Gets or sets the type of the amount.
        /// </summary>
        E_FillUpDuringDispenseReservationAmountType AmountType { get; set; }
         
        /// <summary>
        /// Gets or sets a static amount to be filled.
        /// </summary>
        double FillUpStaticAmount { get; set; }

        /// <summary>
        /// Parameter used to check if the static amount to be filled is by weight
        /// </summary>
        bool IsFillUpStaticAmountByWeight { get; set; }
    }
}
