namespace hPCPEthDispenserRev01PosIntegrator
{
    /// <summary>
    /// __(.NET type E)
    /// </summary>
    public enum E_MaintenanceResult
    {
        /// <summary>
        /// The explicit values fix each member's number, so stored or exchanged numbers keep their
        /// meaning if members are reordered.
        /// </summary>
        Ok = 0,
        Failed = 1,
        NotRequired = 2


    }
    /// <summary>
    /// __(.NET type E)
    /// </summary>
    public enum E_TELREVEXManageConnectionLostVMResult
    {
        /// <summary>
        /// Undo is 0, the default value of an unset result.
        /// </summary>
        Undo = 0,
        TryToRestore = 1


    }

    /// <summary>
    /// __(.NET type E)
    /// </summary>
    public enum E_TELREVEXScaleSelectionVMResult
    {
        /// <summary>
        /// Here Ok is 0 and Undo is 1, the reverse of the connection-lost result's numbering.
        /// </summary>
        Ok = 0,
        Undo = 1


    }

    /// <summary>
    /// __(.NET type E)
    /// </summary>
    public enum E_ScalePurpose
    {
        Dispenses = 0,
        Calibration = 1,
        DispensesTest = 2


    }

}
