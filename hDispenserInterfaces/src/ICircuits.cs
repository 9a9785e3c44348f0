using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines the list of circuits of a dispenser.
    /// </summary>
    public interface ICircuits : IList<ICircuit>, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// The related IDispenser.
        /// </summary>
        IDispenser Parent { get; }

        /// <summary>
        /// Returns the circuits of the given type.
        /// </summary>
        /// <param name="pType"></param>
        /// <returns></returns>
        ObservableCollection<ICircuit> GetCircuitsByType(object pType);

        /// <summary>
        /// Returns a ICircuit by his index.
        /// </summary>
        /// <param name="pIndex"></param>
        /// <returns></returns>
        ICircuit GetCircuitByIndex(int pIndex);

        /// <summary>
        /// Initializes the circuits.
        /// </summary>
        /// <returns></returns>
        bool InitCircuits();

        /// <summary>
        /// Initializes the circuits.
        /// </summary>
        /// <returns></returns>
        bool InitCircuits(bool pSave);

        /// <summary>
        /// Initializes the circuits.
        /// </summary>
        /// <returns></returns>
        bool InitCircuits(int pNumberOfCircuits);

        /// <summary>
        /// Initializes the circuits.
        /// </summary>
        /// <returns></returns>
        bool InitCircuits(int pNumberOfCircuits, bool pSave);

        /// <summary>
        /// Gets a new instance of ICircuit.
        /// </summary>
        /// <returns></returns>
        ICircuit GetNewInstance();

        /// <summary>
        /// Loads all circuits.
        /// </summary>
        /// <returns></returns>
        bool LoadAll();

        /// <summary>
        /// Saves all circuits.
        /// </summary>
        /// <returns></returns>
        bool SaveAll();
    }
}
