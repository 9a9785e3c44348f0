namespace AlbeVel
{
    /// <summary>
    /// Outcome of a bar code check; FAILED is the default, so a form closed without a decision
    /// reads as failed.
    /// </summary>
    public enum E_BarCodeResult
    {
        FAILED = 0,
        SCAN_DETECTED_OK,
        MANUAL_DETECTED_OK,
        OVERRIDEN,
    }
}
