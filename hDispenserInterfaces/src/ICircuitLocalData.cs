using System;
using System.Collections.Generic;
using hStorageManagementPCL;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines the stored data for a circuit
    /// </summary>
    public interface ICircuitLocalData : IStorableBaseItem, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The parent ICircuit.
        /// </summary>
        ICircuit Parent { get; }

        /// <summary>
        /// Gets the last dispense date time.
        /// </summary>
        DateTime LastDispenseDateTime { get; }

        /// <summary>
        /// Gets the last movement date time.
        /// </summary>
        DateTime LastMovementDateTime { get; }

        /// <summary>
        /// Gets the circuit status.
        /// </summary>
        E_CircuitStatus CircuitStatus { get; }

        /// <summary>
        /// Gets the total dispensed amount.
        /// </summary>
        ICircuitLocalDataDispensedAmountItem TotalDispensedAmount { get; }

        /// <summary>
        /// Gets the list of the daily dispensed amounts.
        /// </summary>
        List<ICircuitLocalDataDispensedAmountItem> DailyDispensedAmountList { get; }

        /// <summary>
        /// Gets or sets the capacity of the daily dispensed amount list.
        /// </summary>
        int DailyDispensedAmountListCapacity { get; set; }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="pParent">The p parent.</param>
        void Initialize(ICircuit pParent);

        /// <summary>
        /// Updates the daily and total dispensed amount.
        /// </summary>
        /// <param name="pNewItem">The p new item.</param>
        void UpdateDailyAndTotalDispensedAmount(ICircuitLocalDataDispensedAmountItem pNewItem);

        /// <summary>
        /// Notifies a dispensed amount.
        /// </summary>
        /// <param name="pDispensedMl"></param>
        /// <param name="pDispensedG"></param>
        /// <param name="pDispensedSteps"></param>
        void HasDispensed(double pDispensedMl, double pDispensedG, uint pDispensedSteps);

        /// <summary>
        /// Notifies a dispensed amount.
        /// </summary>
        /// <param name="pDispensedMl"></param>
        /// <param name="pDispensedG"></param>
        /// <param name="pDispensedSteps"></param>
        /// <param name="pIsRecirculation"></param>
        void HasDispensed(double pDispensedMl, double pDispensedG, uint pDispensedSteps, bool pIsRecirculation);
    }
}
