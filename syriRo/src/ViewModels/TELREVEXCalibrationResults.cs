using hDefaultScalePCL;
using hDispenserInterfaces;

namespace syriRo.ViewModels
{
    /// <summary>
    /// What a calibration dispense gave: the dispensed can item circuit and the steady weight the
    /// calibration scale read afterwards.
    /// </summary>
    public class TELREVEXBaseCalibrationResult
    {
        public IDispensingCanItemCircuit DispenseData { get; set; }

        public IGetSteadyWeightResult DetectedSteadyWeight { get; set; }
    }

    /// <summary>
    /// A drops calibration result: also the drops the operator counted.
    /// </summary>
    public class TELREVEXVolumetricDropsCalibrationResult : TELREVEXBaseCalibrationResult
    {
        public double DispensedDrops { get; set; }
    }
}
