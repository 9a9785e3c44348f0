using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines a canister available for a can item.
    /// </summary>
    public interface IDispensingCanAvailableCanisters : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the can item.
        /// </summary>
        IDispensingCanItem CanItem { get; set; }

        /// <summary>
        /// Gets or sets the canister.
        /// </summary>
        ICanister Canister { get; set; }
    }
}
