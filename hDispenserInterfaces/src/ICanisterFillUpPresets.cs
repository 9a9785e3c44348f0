using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines a fill-up preset
    /// </summary>
    public interface ICanisterFillUpPreset : ISynchronizableWithDataValidationBaseItem, IXElementSerializableItem
    {
        /// <summary>
        /// The display name of this preset
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Amount, in Ml, that is used by the dispenser to fillup specific Canister. (i.e 500).
        /// </summary>
        double AmountMl { get; set; }

        /// <summary>
        /// Canister Barcode
        /// </summary>
        string Barcode { get; set; }

        /// <summary>
        /// Gets or sets the parent of this instance.
        /// </summary>
        ICanisterFillUpPresets Parent { get; set; }
    }

    /// <summary>
    /// Defines a list of ICanisterFillUpPreset
    /// </summary>
    public interface ICanisterFillUpPresets : IAbstractWithChildsClass<ICanisterFillUpPreset>, ISynchronizableWithDataValidationBaseItem
    {
        /// <summary>
        /// Gets or sets the parent of this instance.
        /// </summary>
        new ICanisterSettings Parent { get; set; }

        /// <summary>
        /// Gets a new instance of ICanisterFillUpPreset.
        /// </summary>
        /// <returns></returns>
        ICanisterFillUpPreset GetNewPresetInstance();
    }
}
