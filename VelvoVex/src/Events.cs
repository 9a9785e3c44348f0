/*
 * Delegate types for the library's events, each taking a sender and a matching event-argument
 * object. The three calibration delegates have the same shape as the first three members of
 * ComCalibrationDataEvents, so one handler method can serve both.
 */
namespace VelvoVex
{
    public delegate void AlarmFlagChangedEventHandler(object sender, AlarmFlagChangedEventArgs e);
    public delegate void AlarmGridItemEventHandler(object sender, AlarmGridItemEventArgs e);
    public delegate void AlarmStatusChangedEventHandler(object sender, AlarmStatusChangedEventArgs e);
    public delegate void AnomalousReportEventHandler(object sender, AnomalousReportEventArgs e);
    public delegate void AsyncControlAndDispenseFormulaResultEventHendler(object sender, AsyncControlAndDispenseFormulaResultEventArgs e);
    public delegate void AsyncDispenseFormulaResultEventHendler(object sender, AsyncDispenseFormulaResultEventArgs e);
    public delegate void CalibrationCanEventHandler(object sender, CalibrationCanEventArgs e);
    public delegate void CalibrationStartEventHandler(object sender, CalibrationStartEventArgs e);
    public delegate void CalibrationStopEventHandler(object sender, CalibrationStopEventArgs e);
    public delegate void CanHeightItemCheckFailedEventHandler(object sender, CanHeightItemCheckFailedEventArgs e);
    public delegate void CanHeightItemNotFoundEventHandler(object sender, CanHeightItemNotFoundEventArgs e);
}
