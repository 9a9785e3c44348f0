/*
 * List of IVolumetricCalibrationData looked up by circuit, with a read-only path, VDispenser
 * parent and MultiCanisterSettings. It can be loaded optionally for a canister count and saved as
 * a whole.
 */
using System.Collections.Generic;

namespace VelvoVex {
    public interface IVolumetricCalibrationDataList : IList<IVolumetricCalibrationData> {
        string CalibrationPath { get; }
        VDispenser Parent { get; }
        MultiCanisterSettings MultiCanister { get; }

        bool LoadAll();
        bool LoadAll(int pNumberOfCanisters);
        bool SaveAll();
        IVolumetricCalibrationData GetItemFromCircuit(int pCircuit);


        double MaxSpeed { get; }
        double DefaultVolumetricCalibration { get; }
    }
}
