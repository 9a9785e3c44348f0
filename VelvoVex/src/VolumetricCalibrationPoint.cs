/*
 * Pairs a volume in millilitres with a motor step count to form one calibration point, exposed to
 * COM only through its interface. It also provides two comparison functions for sorting points by
 * volume, ascending or descending.
 */
using System;
using System.Runtime.InteropServices;

namespace VelvoVex
{
    [Serializable, Guid("1D53A3E8-E51A-96C7-944E-E72A2963F938"), ClassInterface(ClassInterfaceType.None)]
    public class VolumetricCalibrationPoint : ComVolumetricCalibrationPointInterface
    {
        double _ML;
        double _Steps;

        public VolumetricCalibrationPoint()
        {

        }

        public VolumetricCalibrationPoint(double pML, double pSteps)
        {
            _ML = pML;
            _Steps = pSteps;
        }

        public double ML
        {
            get { return _ML; }
            set { _ML = value; }
        }

        public double Steps
        {
            get { return _Steps; }
            set { _Steps = value; }
        }

        /// <summary>
        /// Returns -1, 0 or 1 by comparing ML alone. Equal volumes give 0, and because List.Sort is
        /// not stable, the order of such points after sorting is not fixed. A null argument throws.
        /// </summary>
        public static int CompareByMLASC(VolumetricCalibrationPoint x, VolumetricCalibrationPoint y)
        {
            try
            {
                int result = 0;
                if (x.ML < y.ML)
                {
                    result = -1;
                }
                else if (x.ML > y.ML)
                {
                    result = 1;
                }
                else
                {
                    result = 0;
                }

                return result;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Negates the ascending result, so equal volumes still compare as 0.
        /// </summary>
        public static int CompareByMLDESC(VolumetricCalibrationPoint x, VolumetricCalibrationPoint y)
        {
            return -CompareByMLASC(x, y);
        }

    }


}
