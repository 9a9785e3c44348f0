using System;

namespace HERO_MPUSBDrv
{
    /// <summary>
    /// USB identity, pipes and packet layout of the TELREVEX board, and the rule that matches a
    /// firmware file to the board's hardware.
    /// </summary>
    public static class MPUSBConstants
    {
        public const string VID_PID = "vid_04d8&pid_000c";
        public const string OUT_PIPE = "\\MCHP_EP1";
        public const string IN_PIPE = "\\MCHP_EP1";
        public const uint MP_WRITE = 0;
        public const uint MP_READ = 1;
        public const uint TimeOutMSec = 1000;

        /// <summary>
        /// Packet: [0] command, [1] data length, [2..4] address L, H, U, then the data.
        /// </summary>
        public const int PacketSize = 64;
        public const int HeaderSize = 5;
        public const int MaxDataLenght = PacketSize - HeaderSize;

        /// <summary>
        /// Hardware version a firmware file is meant for: the file's version on a sequential board
        /// (1.xxx to 9.xxx), 10 more on a simultaneous one (10.xxx to 19.xxx).
        /// </summary>
        public static double GetHardwareVersion(double pFileVersion, double pBoardHardwareVersion)
        {
            return pBoardHardwareVersion >= 10.0 ? pFileVersion + 10.0 : pFileVersion;
        }

        /// <summary>
        /// A file fits the board when both hardware versions have the same number (the part
        /// before the point).
        /// </summary>
        public static bool IsCompatibleHardwareVersion(double pFileHardwareVersion, double pBoardHardwareVersion)
        {
            return Math.Floor(pFileHardwareVersion) == Math.Floor(pBoardHardwareVersion);
        }
    }
}
