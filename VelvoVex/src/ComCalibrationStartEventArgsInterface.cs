/*
 * COM-exposed contract for the data of a calibration start. It holds the lower and upper bounds in
 * millilitres and in grams, and the E_DispensingType from hDispenserInterfaces that says which
 * kind of calibration runs.
 */
using hDispenserInterfaces;
using System.Runtime.InteropServices;

namespace VelvoVex
{
    [Guid("DBB5296A-61C9-4BC5-BC4B-9474A552C69F")]
    public interface ComCalibrationStartEventArgsInterface
    {
        double MinML
        {
            get;
            set;
        }

        double MaxML
        {
            get;
            set;
        }

        double MinG
        {
            get;
            set;
        }

        double MaxG
        {
            get;
            set;
        }

        E_DispensingType CalibrationType
        {
            get;
            set;
        }
    }
}
