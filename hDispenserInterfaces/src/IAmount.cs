using hStorageManagementPCL;
using System.ComponentModel;
using System.Linq;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines an amount
    /// </summary>
    public interface IAmount : INotifyPropertyChanged, IAbstractWithChildsClass<IAmount>
    {
        /// <summary>
        /// Gets the parent.
        /// </summary>
        new IDispensingAmount Parent { get; set; }

        /// <summary>
        /// Amount in ml/g
        /// </summary>
        double Amount { get; set; }

        /// <summary>
        /// Parameter that can be used to drive the dispenser to dispense by weight
        /// </summary>
        bool IsAmountByWeight { get; set; }

        /// <summary>
        /// Gets or sets the colorant sw.
        /// </summary>
        double ColorantSW { get; set; }

        /// <summary>
        /// Gets or sets the ml.
        /// </summary>
        double Ml { get; set; }

        /// <summary>
        /// Gets or sets the g.
        /// </summary>
        double G { get; set; }

        /// <summary>
        /// set/get if amount inherits values from childs
        /// </summary>
        bool InheritChildsAmount { get; set; }

        /// <summary>
        /// Initialize an amount class from another amount
        /// </summary>
        /// <param name="pAmount"></param>
        void FromAmount(IAmount pAmount);

        /// <summary>
        /// Returns a Clone of this IAmount class.
        /// </summary>
        /// <returns></returns>
        object Clone();
    }
}
