/*
 * Plain data holder for one dispensed component of a formula. It holds amounts in both millilitres
 * and grams, a flag for weight-based dispensing, and the number of the canister involved.
 */
namespace VelvoVex
{
    public class DispensedComponentReportArgs
    {
        public string ComponentItem { get; set; }
        public string Batch { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public bool DispensedByWeight { get; set; }
        public double DispensedMl { get; set; }
        public double DispensedG { get; set; }
        public int InvolvedCanister { get; set; }
    }
}
