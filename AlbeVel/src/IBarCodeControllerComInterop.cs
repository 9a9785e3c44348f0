namespace AlbeVel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// What COM clients see of BarCodeController.
    /// </summary>
    [Guid("0679A3E8-E56A-69C7-933E-E72A6421F939")]
    public interface IBarCodeControllerComInterop
    {
        string GetBarCode();
        E_BarCodeResult CheckBarCode(string pExpectedBarCode);
        E_BarCodeResult CheckBarCode(string pExpectedBarCode, string pDescription);
    }
}
