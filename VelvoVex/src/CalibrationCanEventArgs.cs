/*
 * Carries the capacity and dispensed volume of a calibration can, in millilitres, and a flag that
 * an event handler can set to ask for the calibration to be undone. ClassInterfaceType.None means
 * COM clients reach the object only through the interface it implements.
 */
using System;
using System.Runtime.InteropServices;

namespace VelvoVex
{
    [Serializable, Guid("1D56AAE8-E51A-69C7-944E-E72A6664F988"), ClassInterface(ClassInterfaceType.None)]
    public class CalibrationCanEventArgs : ComCalibrationCanEventArgsInterface
    {

        double _CapacityML;
        double _DispensedML;
        /// <summary>
        /// Both constructors leave this false, so only the setter can turn it on.
        /// </summary>
        bool _UndoCalibration;

        public CalibrationCanEventArgs()
        {

        }

        public CalibrationCanEventArgs(double pCapacityML, double pDispensedML)
        {
            _CapacityML = pCapacityML;
            _DispensedML = pDispensedML;

        }

        public double CapacityML
        {
            get { return _CapacityML; }
            set { _CapacityML = value; }
        }

        public double DispensedML
        {
            get { return _DispensedML; }
            set { _DispensedML = value; }
        }

        public bool UndoCalibration
        {
            get { return _UndoCalibration; }
            set { _UndoCalibration = value; }
        }

    }
}
