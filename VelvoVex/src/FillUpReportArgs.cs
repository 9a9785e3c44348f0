/*
 * Plain data holder for one canister refill record. It holds when the refill happened, the product
 * and batch, the amount in millilitres and grams, whether it was measured by weight, and the
 * canister number.
 */
using System;

namespace VelvoVex
{
    public class FillUpReportArgs
    {
        public DateTime DateTime { get; set; }
        public string ProductCode { get; set; }
        public string ProductDescription { get; set; }
        public string Batch { get; set; }
        public bool FillUpByWeight { get; set; }
        public double FillUpAmountMl { get; set; }
        public double FillUpAmountG { get; set; }
        public int InvolvedCanisterNumber { get; set; }
    }
}
