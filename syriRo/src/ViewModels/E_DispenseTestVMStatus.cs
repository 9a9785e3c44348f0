namespace syriRo.ViewModels
{
    /// <summary>
    /// <c>DispenseTestVM</c> main status.
    /// </summary>
    public enum E_DispenseTestVMStatus
    {
        None,
        StandBy,
        TestInProgress,
        ShowingResults,
    }
}
