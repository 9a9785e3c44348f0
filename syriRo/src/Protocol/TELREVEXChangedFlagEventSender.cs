using System;

namespace syriRo.Protocol
{
    /// <summary>
    /// Sender of a FlagChanged event: which flag of which board changed, its new value and the
    /// status word it was read from.
    /// </summary>
    public class TELREVEXChangedFlagEventSender
    {
        public Enum Flag { get; set; }

        public int BoardIndex { get; set; }

        public bool Value { get; set; }

        public byte[] ByteArray { get; set; }
    }
}
