using System;
using hStorageManagementPCL;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines the settings for a circuit
    /// </summary>
    public interface ICircuitSettings : IStorableBaseItem, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The related ICircuit.
        /// </summary>
        ICircuit Parent { get; }

        /// <summary>
        /// Gets or sets the dispensing type.
        /// </summary>
        E_DispensingType DispensingType { get; set; }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        int Index { get; set; }

        /// <summary>
        /// Gets or sets the board index.
        /// </summary>
        int BoardIndex { get; set; }

        /// <summary>
        /// Gets the board output index.
        /// </summary>
        int BoardOutputIndex { get; }

        /// <summary>
        /// Gets the pump index.
        /// </summary>
        int PumpIndex { get; }

        /// <summary>
        /// Gets the pump number.
        /// </summary>
        int PumpNumber { get; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets or sets the number of the parent canister.
        /// </summary>
        int ParentCanisterNumber { get; set; }

        /// <summary>
        /// Gets a value indicating whether this circuit is used.
        /// </summary>
        bool IsUsed { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this circuit is available.
        /// </summary>
        bool IsAvailable { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        object Type { get; set; }

        /// <summary>
        /// Gets or sets the dispenser specific settings.
        /// </summary>
        IXElementSerializableItem DispenserSpecificSettings { get; set; }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="pParent">The p parent.</param>
        void Initialize(ICircuit pParent);
    }
}
