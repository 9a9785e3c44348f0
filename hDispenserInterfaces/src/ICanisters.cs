using System;
using System.Collections.Generic;
using System.Linq;
using hStorageManagementPCL;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines an IDispenser that has the capability to manage canister.
    /// </summary>
    public interface ICanisters : IList<ICanister>, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// The related IDispenser.
        /// </summary>
        IDispenser Parent { get; set; }

        /// <summary>
        /// Returns a ICanister by his index. In this method the index is the same from ICanister.Index property.
        /// </summary>
        /// <param name="pIndex"></param>
        /// <returns></returns>
        ICanister GetCanisterByIndex(int pIndex);

        /// <summary>
        /// Returns the list of canister associated to the given colorant code.
        /// </summary>
        /// <param name="pColorantCode"></param>
        /// <returns></returns>
        IEnumerable<ICanister> GetCanistersByColorantCode(string pColorantCode);

        /// <summary>
        /// Returns the list of canister associated to the given colorant ID.
        /// </summary>
        /// <param name="pColorantID"></param>
        /// <returns></returns>
        IEnumerable<ICanister> GetCanistersByColorantID(int pColorantID);

        /// <summary>
        /// Returns the list of canister associated to the given colorant.
        /// </summary>
        /// <param name="pColorantID"></param>
        /// <returns></returns>
        IEnumerable<ICanister> GetCanistersByColorant(IColorantIdentification pColorantID);

        /// <summary>
        /// Initializes the canisters.
        /// </summary>
        /// <returns></returns>
        bool InitCanisters();

        /// <summary>
        /// Initializes the canisters.
        /// </summary>
        /// <returns></returns>
        bool InitCanisters(bool pSave);

        /// <summary>
        /// Initializes the canisters.
        /// </summary>
        /// <returns></returns>
        bool InitCanisters(int pNumberOfCanisters);

        /// <summary>
        /// Initializes the canisters.
        /// </summary>
        /// <returns></returns>
        bool InitCanisters(int pNumberOfCanisters, bool pSave);

        /// <summary>
        /// Loads all canister settings from a stored path.
        /// </summary>
        /// <returns></returns>
        bool LoadAll();

        /// <summary>
        /// Loads all canister settings from a stored path.
        /// </summary>
        /// <returns></returns>
        bool LoadAll(bool pSettings, bool pLocalData, bool pAssociation);

        /// <summary>
        /// Saves the all canister settings to a stored path.
        /// </summary>
        /// <returns></returns>
        bool SaveAll();

        /// <summary>
        /// Saves the all canister settings to a stored path.
        /// </summary>
        /// <returns></returns>
        bool SaveAll(bool pSettings, bool pLocalData, bool pAssociation);

        /// <summary>
        /// Gets the index from circuit index.
        /// </summary>
        /// <param name="pCircuitIndex">Index of the p circuit.</param>
        /// <returns></returns>
        int GetIndexFromCircuitIndex(int pCircuitIndex);
    }
}
