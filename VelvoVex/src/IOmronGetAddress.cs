/*
 * Describes a PLC memory region by area type, starting address and word count.
 */
namespace VelvoVex {
    public interface IOmronGetAddress{
        int StartingAddress { get; }

        int NOfWords { get; }

        E_PLCAreaType PLCAreaType { get; }
    }
}
