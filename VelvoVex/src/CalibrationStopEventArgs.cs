/*
 * Reports what a calibration run actually dispensed, in millilitres and grams, together with the
 * start arguments it refers to. IsInTolerance compares the two. Referred and ReferredCalibration
 * read and write the same field, so setting either one changes both.
 */
using System;
using hDispenserInterfaces;
using System.Runtime.InteropServices;

namespace VelvoVex
{
    [Serializable, Guid("1D56D8E8-E51A-69C7-944E-E72A8884F988"), ClassInterface(ClassInterfaceType.None)]
    public class CalibrationStopEventArgs : ComCalibrationStopEventArgsInterface
    {

        double _DispensedML;
        double _DispensedG;

        /// <summary>
        /// Starts as an empty start object so that IsInTolerance still has limits to read after the
        /// parameterless constructor. The three-argument constructor replaces it with whatever the
        /// caller passes.
        /// </summary>
        CalibrationStartEventArgs _ReferredCalibration = new CalibrationStartEventArgs();

        public CalibrationStopEventArgs()
        {
        }

        public CalibrationStopEventArgs(double pDispensedML, double pDispensedG, CalibrationStartEventArgs pReferred)
        {
            _DispensedML = pDispensedML;
            _DispensedG = pDispensedG;

            _ReferredCalibration = pReferred;
        }

        public CalibrationStartEventArgs Referred
        {
            get { return _ReferredCalibration; }
            set { _ReferredCalibration = value; }
        }

        public double DispensedML
        {
            get { return _DispensedML; }
            set { _DispensedML = value; }
        }

        public double DispensedG
        {
            get { return _DispensedG; }
            set { _DispensedG = value; }
        }

        public CalibrationStartEventArgs ReferredCalibration
        {
            get { return _ReferredCalibration; }
            set { _ReferredCalibration = value; }
        }


        /// <summary>
        /// A volumetric run passes when DispensedML lies inside MinML to MaxML, both ends included.
        /// Every other type passes only when DispensedG is strictly above MinG, with no upper
        /// limit. For example, with MinG 10, a DispensedG of 10 fails and 10.01 passes.
        /// </summary>
        public bool IsInTolerance()
        {
            try
            {
                if (_ReferredCalibration.CalibrationType == E_DispensingType.Volumetric)
                {
                    return (_DispensedML >= _ReferredCalibration.MinML && _DispensedML <= _ReferredCalibration.MaxML);
                }
                else
                {
                    return (_DispensedG > _ReferredCalibration.MinG);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }


    }
}
