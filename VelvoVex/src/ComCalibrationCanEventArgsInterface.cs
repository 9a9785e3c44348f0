/*
 * COM-exposed contract, identified by a fixed GUID, for calibration-can event data. It holds a
 * capacity and a dispensed volume in millilitres, plus an undo flag.
 */
using System.Runtime.InteropServices;

namespace VelvoVex
{
    [Guid("DBA4976A-61C6-4BC5-BA4B-94581332CC68")]
    public interface ComCalibrationCanEventArgsInterface
    {
        double CapacityML { get; set; }

        double DispensedML { get; set; }

        bool UndoCalibration { get; set; }
    }
}
