/*
 * COM-exposed contract for a calibration stop: the volume and weight dispensed, the start data it
 * refers back to, and a tolerance check.
 */
using System.Runtime.InteropServices;

namespace VelvoVex
{
    [Guid("DBB4976A-AABB-4BC5-CDCD-9474A332C69F")]
    public interface ComCalibrationStopEventArgsInterface
    {
        double DispensedML { get; set; }

        double DispensedG { get; set; }

        CalibrationStartEventArgs ReferredCalibration { get; set; }

        bool IsInTolerance();
    }
}
