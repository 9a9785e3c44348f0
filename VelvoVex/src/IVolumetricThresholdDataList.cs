/*
 * List of thresholds linked to an IVolumetricCalibrationData, sortable by ML with an
 * E_SortingMode. It has a fast calibration volume, a global threshold and global factor, and
 * lookups of a threshold or its index from a volume.
 */
using hDispenserInterfaces;
using System.Collections.Generic;

namespace VelvoVex {
    public interface IVolumetricThresholdDataList : IList<IVolumetricThresholdData> {
        bool OrderByML(E_SortingMode pSortingMode);
        IVolumetricCalibrationData Parent { get; set; }
        double FastCalibrationML { get; set; }

        IVolumetricThresholdData GlobalThreshold { get; }
        void SetGlobalFactor(double pGlobalFactor);
        int GetIndexFromML(double pML);
        IVolumetricThresholdData GetThresholdFromML(double pML);
        void ValidateData();

        double MaxSpeed { get; }
        double DefaultVolumetricCalibration { get; }

    }
}
