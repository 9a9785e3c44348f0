namespace hTintwiseStarter
{
    /// <summary>
    /// Baloon information enum
    /// </summary>
    public enum E_BaloonInformation : int
    {
        /// <summary>
        /// NONE
        /// </summary>
        None = 0,

        /// <summary>
        /// LICENSE
        /// </summary>
        License = 1,

        /// <summary>
        /// CLOSE FOR UPDATE
        /// </summary>
        CloseForUpdate = 2
    }
}
