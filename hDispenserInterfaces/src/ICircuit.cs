using System;
using hStorageManagementPCL;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines a circuit of the dispenser.
    /// </summary>
    public interface ICircuit : IStorableItemList, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets the local data of this circuit.
        /// </summary>
        ICircuitLocalData LocalData { get; }

        /// <summary>
        /// Gets the settings of this circuit.
        /// </summary>
        ICircuitSettings Settings { get; }

        /// <summary>
        /// Gets the parent dispenser.
        /// </summary>
        IDispenser ParentDispenser { get; }

        /// <summary>
        /// Gets or sets the parent canister.
        /// </summary>
        ICanister ParentCanister { get; set; }

        /// <summary>
        /// Gets or sets the calibration.
        /// </summary>
        IStorableBaseItem Calibration { get; set; }

        /// <summary>
        /// Initializes the circuit.
        /// </summary>
        /// <param name="pDispenserParent">The p dispenser parent.</param>
        /// <param name="pCircuitIndex">Index of the p circuit.</param>
        void Initialize(IDispenser pDispenserParent, int pCircuitIndex);

        /// <summary>
        /// Loads the circuit data.
        /// </summary>
        /// <param name="pSettings"></param>
        /// <param name="pLocalData"></param>
        /// <returns></returns>
        bool Load(bool pSettings, bool pLocalData);

        /// <summary>
        /// Loads the circuit data.
        /// </summary>
        /// <param name="pSettings"></param>
        /// <param name="pLocalData"></param>
        /// <param name="pCalibration"></param>
        /// <returns></returns>
        bool Load(bool pSettings, bool pLocalData, bool pCalibration);

        /// <summary>
        /// Saves the circuit data.
        /// </summary>
        /// <param name="pSettings"></param>
        /// <param name="pLocalData"></param>
        /// <returns></returns>
        bool Save(bool pSettings, bool pLocalData);

        /// <summary>
        /// Saves the circuit data.
        /// </summary>
        /// <param name="pSettings"></param>
        /// <param name="pLocalData"></param>
        /// <param name="pCalibration"></param>
        /// <returns></returns>
        bool Save(bool pSettings, bool pLocalData, bool pCalibration);
    }
}
