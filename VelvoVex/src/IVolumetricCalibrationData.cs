/*
 * Per-circuit volumetric calibration holding tolerances, minimum volume and steps, a threshold
 * list, gravimetric settings, can capacity, dispensed volume and shared-component rules. It loads
 * and saves through an XML file, copies from another instance and validates its data.
 * PrepareToCalibrate, EndOfCalibration and ResetCalibrationDispensed sit beside Calibrate methods
 * that each take a pSW double, and a threshold can be calibrated by index or by instance.
 */
namespace VelvoVex {
    public interface IVolumetricCalibrationData {
        int Circuit{get;set;}
        DispensingTolerance MaximumTolerance {get;set;}
        DispensingTolerance AdviseTolerance { get; set; }

        double VolumetricMinML {get;set;}

        IVolumetricThresholdDataList VolumetricThresholds {get;set;}


        double GravimetricVolumetricSecurityPerc {get;set;}
        double GravimetricAutoCalibrationThrG {get;set;}
        DispensingTolerance GravimetricAutocalibrationTolerance { get; set; }

        int VolumetricMinSteps {get;set;}


        double CanCapacityML{get;set;}
        double DispensedML{get;set;}

        SharedComponentDispensingRules SharedComponentRules {get;set;}

        bool Load();
        bool Save();
        string GetXmlFullFileName();
        void CloneInfoFrom(IVolumetricCalibrationData pSource);
        void ValidateData();
        void PrepareToCalibrate();
        void EndOfCalibration();
        void ResetCalibrationDispensed();

        bool CalibrateFastVolumetric(double pSW);
        bool CalibrateDrop(double pSW);
        bool CalibrateVolumetricThr(int pIndex, double pSW);
        bool CalibrateVolumetricThr(IVolumetricThresholdData pData, double pSW);



        /// <summary>
        /// MaxSpeed and DefaultVolumetricCalibration are read-only here, and the same pair also
        /// appears on the list and threshold interfaces.
        /// </summary>
        double MaxSpeed {get;}
        double DefaultVolumetricCalibration {get;}
    }
}
