/*
 * Exposes which board EEPROM section an item belongs to.
 */
namespace syriRo.Protocol
{
    using hCommunicationProtocol.TELREVEX;

    public interface IHasEEPromSection
    {
        E_TelrevexSTMEEPromSections EEPromSection { get; }
    }
}
