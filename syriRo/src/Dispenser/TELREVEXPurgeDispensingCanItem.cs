/*
 * Lists the parent canisters of the circuits in this can item, with each canister given once;
 * after logging, it returns null if building the list fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using velveVex;

using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    public class TELREVEXPurgeDispensingCanItem : hDispensingCanItem
    {
        public override IEnumerable<ICanister> AvailableCanisters
        {
            get
            {
                try
                {
                    // GroupBy keeps first-appearance order, so each canister appears in the order
                    // its first circuit does.
                    return this.GroupBy(item => item.Circuit.ParentCanister).Select(item => item.Key);
                }
                catch(Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    return null;
                }
            }
        }

    }
}
