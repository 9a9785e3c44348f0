/*
 * Can info that adds a recover-product-after-purge flag and the purge caller.
 */
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    public class TELREVEXPurgeDispensingCanInfo : hDispensingCanInfo
    {
        public bool RecoverProductAfterPurgeRequired { get; set; }
        public E_TELREVEXPurgeCaller Caller { get; set; }

    }
}
