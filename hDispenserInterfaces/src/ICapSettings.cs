using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines the settings of the dispenser cap
    /// </summary>
    public interface ICapSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the cap behaviour during production.
        /// </summary>
        E_InProductionCapBehaviour CapBehaviourDuringProduction { get; }

        /// <summary>
        /// Gets the open cap behaviour before dispense.
        /// </summary>
        E_InPlaceCanOpenCapBehaviour OpenCapBehaviourBeforeDispense { get; }
    }
}
