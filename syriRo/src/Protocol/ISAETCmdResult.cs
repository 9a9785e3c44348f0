/*
 * Defines the shared contract for a board command result: whether it ran, the board index, error
 * code, demo mode, broadcast flag and last sync time. It also provides property-change
 * notification and the parent/child structure from IAbstractWithChildsClass.
 */
namespace syriRo.Protocol
{
    using System;
    using System.ComponentModel;
    using hCommunicationProtocol.TELREVEX;
    using hStorageManagementPCL;

    public interface ISAETCmdResult : INotifyPropertyChanged, IAbstractWithChildsClass<ISAETCmdResult>
    {
        bool CmdExecuted { get; set; }
        Int32 BoardIndex { get; set; }
        E_TelrevexSTMErrorCodes ErrorCode { get; set; }
        Boolean InDemoMode { get; set; }
        Boolean IsBroadcast { get; }
        DateTime LastSync { get; set; }

        void PrepareChilds(int pCount);
        bool OnPropertyChanged(String pPropertyName);
    }
}
