/*
 * Read-write settings for an Ethernet link: IP address, TCP port and receive timeout.
 */
namespace hTELREVEXConnectionHelper
{
    public interface ISAETEthernetConnectionSettings
    {
        string IPAddress { get; set; }
        int TCPPort { get; set; }
        int ReceiveTimeout { get; set; }
    }
}
