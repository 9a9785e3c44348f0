/*
 * One volumetric threshold: a volume, speed and tolerance percentages, a factor and optional
 * calibration points, linked to its parent list. CalculateSteps maps a requested ml to an integer
 * step count.
 */
namespace VelvoVex {
    public interface IVolumetricThresholdData {
        double ML { get; set; }
        double SpeedPerc { get; set; }
        double TolerancePerc { get; set; }
        double Factor { get; set; }
        bool HasPoints { get; set; }
        VolumetricCalibrationPointList Points { get; set; }
        IVolumetricThresholdDataList Parent { get; set; }
        int CalculateSteps(double pReqML);


        double MaxSpeed { get; }
        double DefaultVolumetricCalibration { get; }
    }
}
