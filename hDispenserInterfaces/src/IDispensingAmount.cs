using hStorageManagementPCL;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines a dispensing amount
    /// </summary>
    public interface IDispensingAmount : INotifyPropertyChanged, IAbstractWithChildsClass<IDispensingAmount>
    {
        /// <summary>
        /// Gets or sets the required amount.
        /// </summary>
        IAmount RequiredAmount { get; set; }

        /// <summary>
        /// Gets or sets the dispensed amount.
        /// </summary>
        IAmount DispensedAmount { get; set; }

        /// <summary>
        /// Gets the amount remaining to dispense.
        /// </summary>
        IAmount RemainingToDispenseAmount { get; }

        /// <summary>
        /// Gets the deviation amount.
        /// </summary>
        IAmount DeviationAmount { get; }

        /// <summary>
        /// Gets or sets the tolerance.
        /// </summary>
        IDispensingTolerance Tolerance { get; set; }

        /// <summary>
        /// True if the default tolerance is used.
        /// </summary>
        bool HasDefaultTolerance { get; }

        /// <summary>
        /// Gets or sets the colorant sw.
        /// </summary>
        double ColorantSW { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the colorant sw has to be calculated.
        /// </summary>
        bool CalculateColorantSW { get; set; }

        /// <summary>
        /// Returns a Clone of this IDispensingAmount.
        /// </summary>
        /// <returns></returns>
        object Clone();
    }
}
