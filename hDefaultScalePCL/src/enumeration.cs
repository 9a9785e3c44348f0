/*
 * Declares the scale mode, status and tare result enums. Many of their names are aliases that
 * share one underlying value, so code comparing them sees aliases as equal.
 */
using System;

/*
 * This file declares all enumeration for the hDefaultScalePCL project
 */

namespace hDefaultScalePCL
{
    public enum E_ScaleMode
    {
        Disconnected,
        Connected,
        /// <summary>
        /// Every alias here equals Disconnected (0) or Connected (1), so a switch can hold only one
        /// case per value, and formatting a value yields one of its alias names, not necessarily
        /// the one that was assigned.
        /// </summary>
        NotConnected = Disconnected,
        NotAssigned = Disconnected,
        WithDevice = Connected,
        ConnectedMode = Connected,
        Operational = Connected,
        Continuous = Connected,
        Poll = Connected,
        Serial = Connected,
        Silver = Connected,
        UsedForDispensing = Connected
    }

    public enum E_ScaleStatus
    {
        Connecting,
        StandBy,
        TareInProgress,
        WaitingForSteadyWeight,
        CommunicationTimeOut,
        DataError,
        Ready = StandBy,
        Normal = StandBy,
        Stopped = StandBy,
        SettingZero = TareInProgress,
        GettingSteadyWeight = WaitingForSteadyWeight,
        COMunication_Error = CommunicationTimeOut,
        Data_Error = DataError,
        /// <summary>
        /// Unknown is 65535, well outside the run 0 to 5 of the other statuses, so a range check
        /// over those values does not include it.
        /// </summary>
        Unknown = UInt16.MaxValue,
        Unknow = Unknown
    }

    public enum E_TareResult
    {
        Ok,
        Failed,
        OK = Ok,
        Ack = Ok,
        Success = Ok,
        Successful = Ok,
        TareDone = Ok,
        AutoTare = Ok,
        /// <summary>
        /// Nak equals Failed (1), so a rejected tare and a failed one cannot be told apart.
        /// </summary>
        Nak = Failed
    }
}
