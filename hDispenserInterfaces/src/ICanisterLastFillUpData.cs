using hStorageManagementPCL;
using System;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Contains the data related with the last level set operation
    /// </summary>
    public interface ICanisterLastFillUpData : ISynchronizableWithDataValidationBaseItem, IXElementSerializableItem
    {

        /// <summary>
        /// Amount that has been set with the fillup
        /// </summary>
        double AmountMl { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        DateTime Date { get; set; }

        /// <summary>
        /// Gets or sets the previous batch.
        /// </summary>
        string PreviousBatch { get; set; }

        /// <summary>
        /// Gets or sets the type of the fill up.
        /// </summary>
        E_CanisterFillUpType FillUpType { get; set; }

        /// <summary>
        /// Gets or sets the amount ml for the next suggested fill up.
        /// </summary>
        double AmountMlForNextFillUp { get; set; }
    }
}
