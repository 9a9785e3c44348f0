using System;
using hStorageManagementPCL;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines a dispensed amount of a circuit
    /// </summary>
    public interface ICircuitLocalDataDispensedAmountItem : IXElementSerializableItem, ISynchronizableBaseItem, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the date time.
        /// </summary>
        DateTime DateTime { get; set; }

        /// <summary>
        /// Gets or sets the g.
        /// </summary>
        double G { get; set; }

        /// <summary>
        /// Gets or sets the ml.
        /// </summary>
        double Ml { get; set; }

        /// <summary>
        /// Gets or sets the steps.
        /// </summary>
        ulong Steps { get; set; }

        /// <summary>
        /// Returns a clone of this item.
        /// </summary>
        /// <returns></returns>
        object Clone();
    }
}
