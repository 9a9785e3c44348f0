namespace hTintwiseStarter
{
    /// <summary>
    /// The machine type TintWise keeps in its INI file (eMachineType). The starter writes the driver's
    /// E_TintWiseDriverID there, so PCP and Newton keep those values; a Eureka PCP is written as MT3.
    /// </summary>
    public enum HE_MachineType
    {
        TintWisePCP = 0,
        TintWiseNT3 = 2,
        TintWiseMT3 = 4
    }
}
