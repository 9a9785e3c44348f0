using System;
using hStorageManagementPCL;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines a canister. This is collection that defines WHAT the related canister contains.
    /// </summary>
    public interface ICanisterAssociation : IStorableBaseItem, INotifyPropertyChanged, IDisposable, IColorantInfo
    {
        /// <summary>
        /// The related ICanister.
        /// </summary>
        ICanister Parent { get; set; }

        /// <summary>
        /// False if canister has a Colorant associated
        /// </summary>
        bool IsNotAssociated { get; }

        /// <summary>
        /// True if canister has a Colorant associated
        /// </summary>
        bool IsAssociated { get; }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        void Reset();

        /// <summary>
        /// Resets the data.
        /// </summary>
        /// <param name="pSetLevelEmpty">if set to <c>true</c> [p set level empty].</param>
        void Reset(bool pSetLevelEmpty);

        /// <summary>
        /// Sets the association.
        /// </summary>
        /// <param name="pColorantID">The p colorant identifier.</param>
        void SetAssociation(int pColorantID);

        /// <summary>
        /// Sets the association.
        /// </summary>
        /// <param name="pColorantID">The p colorant identifier.</param>
        /// <param name="pColorantCode">The p colorant code.</param>
        void SetAssociation(int pColorantID, string pColorantCode);

        /// <summary>
        /// Sets the association.
        /// </summary>
        /// <param name="pColorantID">The p colorant identifier.</param>
        /// <param name="pColorantCode">The p colorant code.</param>
        /// <param name="pColorantDescription">The p colorant description.</param>
        /// <param name="pColorantSW">The p colorant sw.</param>
        void SetAssociation(int pColorantID, string pColorantCode, string pColorantDescription, double pColorantSW);

        /// <summary>
        /// Sets the association.
        /// </summary>
        /// <param name="pColorantInfo">The p colorant information.</param>
        void SetAssociation(IColorantInfo pColorantInfo);
    }

}
