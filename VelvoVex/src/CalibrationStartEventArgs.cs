/*
 * Holds the limits a calibration run is checked against: a millilitre range, a gram range, and the
 * dispensing type that decides which range applies. CalibrationStopEventArgs keeps one of these
 * objects. Its tolerance check reads MinML and MaxML for volumetric runs and MinG for every other
 * type, and it does not read MaxG.
 */
using System;
using hDispenserInterfaces;
using System.Runtime.InteropServices;

namespace VelvoVex
{
    [Serializable, Guid("1D967BE8-E51A-69C7-944C-E72A3234F938"), ClassInterface(ClassInterfaceType.None)]
    public class CalibrationStartEventArgs : ComCalibrationStartEventArgsInterface
    {

        double _MinML;
        double _MaxML;
        double _MinG;
        double _MaxG;

        /// <summary>
        /// After the parameterless constructor this keeps the enum's default value.
        /// </summary>
        E_DispensingType _CalibrationType;

        public CalibrationStartEventArgs()
        {

        }

        /// <summary>
        /// The arguments come in a different order from the fields: the type first, then the
        /// millilitre bounds, then the gram bounds.
        /// </summary>
        public CalibrationStartEventArgs(E_DispensingType pCalibrationType, double pMinML, double pMaxML, double pMinG, double pMaxG)
        {
            _MinML = pMinML;
            _MaxML = pMaxML;
            _MinG = pMinG;
            _MaxG = pMaxG;

            _CalibrationType = pCalibrationType;
        }

        public double MinML
        {
            get { return _MinML; }
            set { _MinML = value; }
        }

        public double MaxML
        {
            get { return _MaxML; }
            set { _MaxML = value; }
        }

        public double MinG
        {
            get { return _MinG; }
            set { _MinG = value; }
        }

        public double MaxG
        {
            get { return _MaxG; }
            set { _MaxG = value; }
        }

        public E_DispensingType CalibrationType
        {
            get { return _CalibrationType; }
            set { _CalibrationType = value; }
        }
    }
}
