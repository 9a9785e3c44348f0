/*
 * IDispatch-based COM interface that lists five calibration and scale callbacks, so COM clients
 * bind them late by name. The first three have the same shape as the calibration delegates in
 * Events.cs. TareScaleRequest reuses the steady-weight argument type.
 */
using System.Runtime.InteropServices;

namespace VelvoVex
{
    [Guid("6BD21146-DF8C-22A6-8F33-687FAA26F441")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ComCalibrationDataEvents
    {
        void CalibrationCan(object sender, CalibrationCanEventArgs e);

        void CalibrationStart(object sender, CalibrationStartEventArgs e);

        void CalibrationStop(object sender, CalibrationStopEventArgs e);

        void SteadyWeightRequest(object sender, SteadyWeightRequestEventArgs e);

        void TareScaleRequest(object sender, SteadyWeightRequestEventArgs e);
    }
}
