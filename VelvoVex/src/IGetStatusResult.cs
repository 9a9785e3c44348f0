/*
 * Status result contract with raw status and alarm integers, the alarms also as a bool array, two
 * sensor booleans and text descriptions.
 */
namespace VelvoVex{
    public interface IGetStatusResult {
        string StatusDescription();
        string AlarmDescription();

        int Status { get; }
        int AlarmFlags { get; }
        bool[] AlarmFlag { get; }
        bool CanSensor { get; }
        bool CupSensor { get; }
    }
}
