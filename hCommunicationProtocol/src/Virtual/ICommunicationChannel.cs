using System;
using System.Linq;

namespace hCommunicationProtocol.Virtual
{
    /// <summary>
    /// Transport contract for talking to the board, independent of the physical link.
    /// </summary>
    public interface ICommunicationChannel
    {
        Object ChannelSettings { get; set; }
        bool IsOpen { get; }
        bool ConnectionLost { get; }
        /// <summary>
        /// The overload without parameters uses the current ChannelSettings.
        /// </summary>
        bool OpenConnection();
        bool OpenConnection(Object pSettings);
        bool CloseConnection();

        /// <summary>
        /// Write-only operation
        /// </summary>
        /// <param name="pByteArray">Buffer containing the bytes to write</param>
        /// <returns>True or false</returns>
        bool Send(byte[] pByteArray);

        /// <summary>
        /// Write and read mode
        /// </summary>
        /// <param name="pByteArray">Buffer containing the bytes to write</param>
        /// <returns>Bytes read from device</returns>
        byte[] SendAndReceive(byte[] pByteArray);
    }
}
