/*
 * Pairs a gravimetric can item with a calculated can item and records creation and last-usage
 * times, both set to the current local time on construction.
 */
using hDefaultScalePCL;
using hDispenserInterfaces;
using System;

namespace syriRo.Dispenser
{
    public class TELREVEXCombinedItem
    {
        public TELREVEXCombinedItem()
        {
            this.CreationDateTime = DateTime.Now;
            this.LastUsageDateTime = DateTime.Now;
        }

        public DateTime CreationDateTime { get; set; }

        public DateTime LastUsageDateTime { get; set; }

        public IDispensingCanItem GravimetricCanItem { get; set; }

        public IDispensingCanItem CalculatedCanItem { get; set; }
    }
}
