namespace syriRo.Protocol
{
    using System;
    using hCommunicationProtocol.TELREVEX;

    /// <summary>
    /// An area read from the board. FromTELREVEXReadAreaResult loads the read result and returns a
    /// Boolean.
    /// </summary>
    public interface ISAETReadableArea : ISAETCmdResult, IGetTELREVEXAddress
    {
        Boolean IsRefreshingVariablesAfterReadDevice { get; set; }

        Boolean FromTELREVEXReadAreaResult(TelrevexSTMReadAreaResult pTELREVEXResult);
        Boolean IsAvailableOnThisBoard { get; }
    }
}
