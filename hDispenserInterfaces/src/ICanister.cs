using System;
using System.Linq;
using hStorageManagementPCL;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines a canister. This is the Top Level of all canisters parameters, settings and definitions.
    /// </summary>
    public interface ICanister : IStorableItemList , INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The parent ICanisters that contains this canister.
        /// </summary>
        ICanisters Parent { get; set; }

        /// <summary>
        /// Low Warning, Low, Empty , Normal
        /// </summary>
        E_CanisterLevelStatus LevelStatus { get; }

        /// <summary>
        /// Index used by the progammer in the dispenser implementation.
        /// </summary>
        int Index { get; set; }

        /// <summary>
        /// Index calculated. Circuit Index + 1 etc.
        /// </summary>
        int Number { get; }

        /// <summary>
        /// Stores and retrieves instant data about this canister: i.e Current level and Last movement date
        /// </summary>
        ICanisterLocalData LocalData { get; set; }

        /// <summary>
        /// Defines a canister. This is collection that defines WHAT the canister contains.
        /// </summary>
        ICanisterAssociation Association { get; set; }

        /// <summary>
        /// Contains settings, i.e Circuits and Agitation definition.
        /// </summary>
        ICanisterSettings Settings { get; set; }

        /// <summary>
        /// Returns a clone of this ICanister
        /// </summary>
        /// <returns></returns>
        ICanister Clone();

        /// <summary>
        /// Sets the IStorableItemList owner.
        /// </summary>
        /// <param name="pParent">The p parent.</param>
        bool Initialize(ICanisters pParent);

        /// <summary>
        /// Loads the Local Data from xml serialization. Local data need 3 (THREE) different seriealization.
        /// </summary>
        /// <param name="pSettings"></param>
        /// <param name="pLocalData"></param>
        /// <param name="pAssociation"></param>
        /// <returns></returns>
        bool Load(bool pSettings, bool pLocalData, bool pAssociation);

        /// <summary>
        /// Saves the local data to xml serialization. Local data need 3 (THREE) different seriealization.
        /// </summary>
        /// <param name="pSettings"></param>
        /// <param name="pLocalData"></param>
        /// <param name="pAssociation"></param>
        /// <returns></returns>
        bool Save(bool pSettings, bool pLocalData, bool pAssociation);

        /// <summary>
        /// Returns True if the canister can dispense, False if is empty / or is not associated to any Colorant.
        /// </summary>
        /// <returns></returns>
        bool CanDispense();

        /// <summary>
        /// Returns True if the canister can dispense the given amount, False if not or if is not associated to any Colorant.
        /// </summary>
        /// <returns></returns>
        bool CanDispense(double pMl);
    }
}
