/*
 * Common outcome fields for a command: an executed flag, an E_MessageResult, NackErrorCode, any
 * runtime exception and a demo-mode flag.
 */
using System;

namespace VelvoVex{
    public interface IVCdmResult {
        bool CmdExecuted { get; set; }
        E_MessageResult eResult { get; set; }
        int NackErrorCode { get; set; }
        Exception RunTimeException { get; set; }
        bool InDemoMode { get; set; }
    }
}
