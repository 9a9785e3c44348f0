using System;
using System.Linq;
using hStorageManagementPCL;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines the settings for a canister
    /// </summary>
    public interface ICanisterSettings : IStorableBaseItem, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The related ICanister.
        /// </summary>
        ICanister Parent { get; set; }

        /// <summary>
        /// Capacity in Ml
        /// </summary>
        double Capacity { get; set; }

        /// <summary>
        /// Specifies the warning level in ml. When the canister level is lower that this value, it signals a WarningLevel as LevelCanister canister logic sensor status.
        /// </summary>
        double WarningLevel { get; set; }

        /// <summary>
        /// Defines the warning level expressed in percentage related to the defined capacity.
        /// </summary>
        double WarningLevelPerc { get; set; }

        /// <summary>
        /// Defines the minimum level for the canister. 
        /// When the canister level is lower that the value minimum, it signals a MinimumLevel as LevelCanister canister logic sensor status.
        /// </summary>
        double MinimumLevel { get; set; }

        /// <summary>
        /// Defines the minimum level expressed in percentage related to the defined capacity.
        /// </summary>
        double MinimumLevelPerc { get; set; }

        /// <summary>
        /// The canister name, used to operators.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Normally this is the string that make the canister univocal. 
        /// Internally the application computes a hash code from this string and save this hash code in the physical card.
        /// So you can use an univoque text tag (i.e: serial number) or the CircuitAssociationString.
        /// In this way, the firmware can check if the canister has been connected agains the correct dispenser board.
        /// </summary>
        string Tag { get; set; }

        /// <summary>
        /// This is a string used to find the Canister in web service.
        /// Crimped with 25 char display width
        /// </summary>
        string Barcode { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// Name of antoher Sotrable ITem that defines tolerances
        /// </summary>
        IDispensingTolerance Tolerance { get; set; }

        /// <summary>
        /// If is symmetrical, then the Tollerance item has to be used as a simmetrical at start.
        /// </summary>
        E_ToleranceMode ToleranceMode { get; set; }

        /// <summary>
        /// Contains the list of assigned circuits to this collection.
        /// </summary>
        ObservableCollection<ICircuit> Circuits { get; set; }

        /// <summary>
        /// Gets the index of the agitation group.
        /// </summary>
        int AgitationGroupIndex { get; set; }

        /// <summary>
        /// Gets the agitation group.
        /// </summary>
        int AgitationGroup { get; set; }

        /// <summary>
        /// Gets if this canister has agitation
        /// </summary>
        bool HasAgitation { get; }

        /// <summary>
        /// Gets or sets a value indicating whether Canister has to use batch management.
        /// </summary>
        bool ManageBatches { get; set; }

        /// <summary>
        /// Fillup settings
        /// </summary>
        ICanisterFillUpSettings FillUpSettings { get; set; }

        /// <summary>
        /// Fillup presets
        /// </summary>
        ICanisterFillUpPresets FillUpPresets { get; set; }
    }
}
