/*
 * Marks a readable area that carries its own list of automatic refresh requests.
 */
namespace syriRo.Protocol
{
    public interface IAutomaticRefreshSupported : ISAETReadableArea
    {
        TELREVEXAutomaticRefreshRequestList AutomaticRefreshList { get; }
    }
}
