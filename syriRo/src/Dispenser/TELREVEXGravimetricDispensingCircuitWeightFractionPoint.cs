/*
 * Pairs a starting point with a weight fraction that defaults to 1.
 */
namespace syriRo.Dispenser
{
    public class TELREVEXGravimetricDispensingCircuitWeightFractionPoint
    {
        public double StartingPointG { get; set; }

        public double WeightFraction { get; set; } = 1;
    }
}
