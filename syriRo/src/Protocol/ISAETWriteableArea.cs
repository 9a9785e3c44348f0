/*
 * Marks a board area that can turn itself into write arguments for the board.
 */
namespace syriRo.Protocol
{
    using hCommunicationProtocol.TELREVEX;

    public interface ISAETWriteableArea : ISAETCmdResult, IGetTELREVEXAddress
    {
        TelrevexSTMWriteAreaArgs ToTELREVEXWriteAreaArgs();
    }
}
