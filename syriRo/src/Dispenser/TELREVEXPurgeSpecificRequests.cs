/*
 * Carries a single flag telling whether a formula requires a purge.
 */
using velveVex;

using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    public class TELREVEXPurgeSpecificRequests
    {
        public bool IsPurgeRequiredByFormula { get; set; }
    }
}
