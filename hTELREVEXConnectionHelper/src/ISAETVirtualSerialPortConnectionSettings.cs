/*
 * Read-write settings for a virtual serial port: autodetect flag, port name and receive timeout.
 */
namespace hTELREVEXConnectionHelper
{
    public interface ISAETVirtualSerialPortConnectionSettings
    {
        bool AllowAutodetect { get; set; }
        string PortName { get; set; }
        int ReceiveTimeout { get; set; }
    }
}
