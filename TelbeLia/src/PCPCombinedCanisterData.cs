/*
 * Holds one circuit's canister figures in public fields set by the constructor: the circuit, a
 * primary flag, total steps and the DispG and DispML amounts.
 */
namespace TelbeLia
{
  using System;

  [Serializable]
  public class PCPCombinedCanisterData
  {
    public int Circuit;
    public bool IsPrimary;
    public int TotalSteps;
    public double DispG;
    public double DispML;

    public PCPCombinedCanisterData(int pCircuit, bool pIsPrimary, int pTotalSteps, double pDispG, double pDispML)
    {
      Circuit = pCircuit;
      IsPrimary = pIsPrimary;
      TotalSteps = pTotalSteps;
      DispG = pDispG;
      DispML = pDispML;
    }
  }
}
