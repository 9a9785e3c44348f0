/*
 * Describes one colorant entry of a dispensing can as a list of per-circuit items, together with
 * its amount, status, tolerance outcome and dispensing options. It raises property-change
 * notifications and links up to its IDispensingCan through Parent, while each circuit item links
 * back to it through its own Parent.
 */
using hStorageManagementPCL;
using System.Collections.Generic;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// IList of the same element type already includes ICollection, so listing both adds no extra
    /// members.
    /// </summary>
    public interface IDispensingCanItem
        :
        System.Collections.Generic.ICollection<IDispensingCanItemCircuit>,
        System.Collections.Generic.IList<IDispensingCanItemCircuit>,
        System.ComponentModel.INotifyPropertyChanged  
    {
       IColorantIdentification ComponentInfo { get; set; }

       IDispensingAmount Amount { get; set; }

       E_DispensingCanItemStatus CanItemStatus { get; set; }

       bool IsDispensing { get; }

       IDispensingCan Parent { get;set; }

       E_DispensingType DispensingType { get; set; }

       object DispenserCalibrationInfo { get; set; }

       object[] ApplicationSpecificInfo { get; set; }

       bool DispenseExternally { get; set; }

       bool RefillAfterNextDispenseNeeded { get; set; }

       bool IsRecirculation { get; set; }

       List<object> InvolvedDevices { get; set; }

       E_PrepareCanToDispenseResult CurrentPrepareCanToDispenseResult { get; set; }

       IEnumerable<ICanister> AvailableCanisters { get; }

       IIsInToleranceResult IsInToleranceData { get; set; }

       bool IsInTolerance { get; }
    }
}
