/*
 * Exposes an area's TELREVEXAddress and its SAETNOfBytes count.
 */
namespace syriRo.Protocol
{
    public interface IGetTELREVEXAddress
    {
        int TELREVEXAddress { get; }
        int SAETNOfBytes { get; }
    }
}
