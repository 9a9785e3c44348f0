using System;

/*
 * This file declares all enumeration for the hDefaultScalePCL project
 */

namespace hDefaultScalePCL
{
    public enum E_ScaleMode
    {
        Disconnected,
        Connected
    }

    public enum E_ScaleStatus
    {
        Connecting,
        StandBy,
        TareInProgress,
        WaitingForSteadyWeight,
        CommunicationTimeOut,
        DataError,
        /// <summary>
        /// Pinned to UInt16.MaxValue so that adding new states never changes its value.
        /// </summary>
        Unknown = UInt16.MaxValue
    }

    /// <summary>
    /// Only Ok and Failed are reported; the reason for a failure is not carried.
    /// </summary>
    public enum E_TareResult
    {
        Ok,
        Failed
    }
}
