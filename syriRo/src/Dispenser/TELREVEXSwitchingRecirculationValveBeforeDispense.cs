/*
 * Plain data holder that pairs a calculated agitation control word with a list of valve-switching
 * items.
 */
using System.Collections.Generic;

namespace syriRo.Dispenser
{
    
    class TELREVEXSwitchingRecirculationValveBeforeDispense
    {
        public Protocol.TELREVEXWriteAgitationControlWordArgs CalculatedAgitationCW { get; set; }
        /// <summary>
        /// Starts as an empty list, so entries can be added without creating the list first.
        /// </summary>
        public List<TELREVEXSwitchingRecirculationValveBeforeDispenseItem> Items { get; set; } = new List<TELREVEXSwitchingRecirculationValveBeforeDispenseItem>();
    }
}
