using System;
using hStorageManagementPCL;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines the features of a dispenser.
    /// </summary>
    public interface IDispenserFeatures : IStorableBaseItem, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// True if the dispenser has a can sensor.
        /// </summary>
        bool HasCanSensor { get; }

        /// <summary>
        /// Gets the place can settings.
        /// </summary>
        IPlaceCanSettings PlaceCanSettings { get; }

        /// <summary>
        /// Gets the remove can settings.
        /// </summary>
        IRemoveCanSettings RemoveCanSettings { get; }

        /// <summary>
        /// True if the dispenser has a cap.
        /// </summary>
        bool HasCap { get; }

        /// <summary>
        /// Gets the cap settings.
        /// </summary>
        ICapSettings CapSettings { get; }

        /// <summary>
        /// True if the dispenser has an elevator.
        /// </summary>
        bool HasElevator { get; }

        /// <summary>
        /// Gets the elevator features.
        /// </summary>
        IElevatorFeatures ElevatorFeatures { get; }

        /// <summary>
        /// True if the dispenser has a puncher.
        /// </summary>
        bool HasPuncher { get; }

        /// <summary>
        /// True if the dispenser is simultaneous.
        /// </summary>
        bool IsSimultaneous { get; }

        /// <summary>
        /// Gets the max number of simultaneous circuits.
        /// </summary>
        int MaxSimultaneous { get; }

        /// <summary>
        /// True if the barcode is managed.
        /// </summary>
        bool IsBarcodeManaged { get; }

        /// <summary>
        /// True if the dispenser has a scale.
        /// </summary>
        bool HasScale { get; }

        /// <summary>
        /// Gets the current scale.
        /// </summary>
        int CurrentScale { get; }

        /// <summary>
        /// Gets the scale features.
        /// </summary>
        ObservableCollection<IScaleFeatures> ScaleFeatures { get; }

        /// <summary>
        /// Gets the default dispensing type.
        /// </summary>
        E_DispensingType DefaultDispensingType { get; }

        /// <summary>
        /// Returns True if the dispenser has the given dispensing type.
        /// </summary>
        /// <param name="pDispensingType"></param>
        /// <returns></returns>
        bool HasDispensingType(E_DispensingType pDispensingType);

        /// <summary>
        /// Gets the min dispensable amount in ml.
        /// </summary>
        double MinDispensableAmountMl { get; }

        /// <summary>
        /// Gets the max flow rate in lt/sec.
        /// </summary>
        double MaxFlowRateLtSec { get; }

        /// <summary>
        /// Gets the max dispensable can capacity in lt.
        /// </summary>
        double MaxDispensableCanCapacityLt { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the number of circuits.
        /// </summary>
        int NOfCircuits { get; }

        /// <summary>
        /// Gets the number of canisters.
        /// </summary>
        int NOfCanisters { get; }
    }
}
