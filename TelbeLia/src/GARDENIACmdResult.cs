/*
 * Fills a command result from a lower-level send result. The outcome, exception and NACK code are
 * copied across, and the command counts as executed only when the outcome is Ok. Each converter
 * reports failure by returning false instead of throwing.
 */
namespace TelbeLia
{
    using VelvoVex;
    using System;

    [Serializable]
    public class GARDENIACmdResult : VelvoVex.VCmdResult
    {
        private E_ModBusNackErrorCodes _NACKErrorCode;

        public GARDENIACmdResult()
        {
        }

        public GARDENIACmdResult(VelvoVex.E_MessageResult pInitMsgResult)
        {
            this._eResult = pInitMsgResult;
        }

        public E_ModBusNackErrorCodes NACKErrorCode
        {
            get
            {
                return this._NACKErrorCode;
            }
            set
            {
                this._NACKErrorCode = value;
            }
        }

        public bool FromSendMessageResultList(SendMessageResultList pSendMessageResultList)
        {
            bool ok = false;
            try
            {
                // Only the entry at NotOkIndex is converted, and any exception from the lookup or
                // the conversion yields false.
                return this.FromSendMessageResult(pSendMessageResultList[pSendMessageResultList.NotOkIndex]);
            }
            catch
            {
                ok = false;
            }
            return ok;
        }

        public bool FromSendMessageResult(VelvoVex.SendMessageResult pSendMessageResult)
        {
            bool ok = false;
            try
            {
                this._SendMsgResult = pSendMessageResult;
                this._eResult = this._SendMsgResult.eResult;
                // The numeric NACK code is cast into E_ModBusNackErrorCodes with no range check,
                // so a code with no matching member keeps its number.
                this._NACKErrorCode = (E_ModBusNackErrorCodes) this._SendMsgResult.NackErrorCode;
                this._RunTimeException = this._SendMsgResult.RunTimeException;
                this._CmdExecuted = this._SendMsgResult.eResult == VelvoVex.E_MessageResult.Ok;
                ok = true;
            }
            catch
            {
                ok = false;
            }
            return ok;
        }
    }
}
