/*
 * Defines a storable, serializable and synchronizable tolerance rule built from three pairs of
 * down/up limits: physical, percentage and absolute. Callers pass a required amount to get the
 * tolerated range as an IToleranceResult or as a single value. Passing required and dispensed
 * amounts to IsInTolerance returns an IIsInToleranceResult.
 */
using hStorageManagementPCL;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    public interface IDispensingTolerance
        :
        IStorableBaseItem,
        INotifyPropertyChanged,
        IXElementSerializableItem,
        ISynchronizableBaseItem
    {
        double PhysicalToleranceDownValue { get; set; }

        double PhysicalToleranceUpValue { get; set; }

        double PercToleranceDownValue { get; set; }

        double PercToleranceUpValue { get; set; }

        double AbsoluteToleranceDownValue { get; set; }

        double AbsoluteToleranceUpValue { get; set; }

        bool TruncateAvailable { get; set; }

        IToleranceResult GetToleranceResult(double pRequiredAmount);

        /// <summary>
        /// Overloads that take pRoundDecimals accept a nullable count, while the shorter overloads
        /// leave it out.
        /// </summary>
        IToleranceResult GetToleranceResult(double pRequiredAmount, int? pRoundDecimals);

        double GetToleranceValue(double pRequiredAmount);

        double GetToleranceValue(double pRequiredAmount, bool pOneConditionEnough);

        double GetToleranceValue(double pRequiredAmount, E_ToleranceCalculationType pType);

        IIsInToleranceResult IsInTolerance(double pRequiredAmount, double pDispensedAmount);

        IIsInToleranceResult IsInTolerance(
            double pRequiredAmount,
            double pDispensedAmount,
            int? pRoundDecimals);

        object Clone();
    }
}
