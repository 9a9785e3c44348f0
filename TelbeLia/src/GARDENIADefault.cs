using System;
using HERO_MPUSBDrv;

namespace TelbeLia
{
    /// <summary>Fixed values of the GARDENIA/TELREVEX pump boards.</summary>
    public static class GARDENIADefault
    {
        /// <summary>The speed field of a control word has 12 bits (Speed0..Speed11).</summary>
        public const int MaxSpeed = 4095;

        /// <summary>Pump steps a millilitre takes before a canister is calibrated (CalculateSteps multiplies
        /// the ml by it): the TELREVEX pumps' value, as syriRo's TELREVEXDefault has it.</summary>
        public const double DefaultVolumetricCalibration = 576.05345776088;

        /// <summary>The board weighs in hundredths of a gram.</summary>
        public static int ConvertGramsToTELREVEXDeviceWeight(double pGrams)
        {
            return (int)Math.Round(pGrams * 100.0);
        }

        public static double ConvertTELREVEXDeviceWeightToGrams(double pDeviceWeight)
        {
            return pDeviceWeight / 100.0;
        }

        public static double GetHardwareVersion(double pFileVersion, double pBoardHardwareVersion)
        {
            return MPUSBConstants.GetHardwareVersion(pFileVersion, pBoardHardwareVersion);
        }

        public static bool IsCompatibleHardwareVersion(double pFileHardwareVersion, double pBoardHardwareVersion)
        {
            return MPUSBConstants.IsCompatibleHardwareVersion(pFileHardwareVersion, pBoardHardwareVersion);
        }
    }
}
