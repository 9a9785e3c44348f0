namespace hTintwiseStarter
{
    /// <summary>
    /// E_TintWise driver ID enum
    /// </summary>
    public enum E_TintWiseDriverID : int
    {
        /// <summary>
        /// PCP DRIVER ID
        /// </summary>
        PCP = 0,

        /// <summary>
        /// MANUAL DRIVER ID
        /// </summary>
        Manual = 1,

        /// <summary>
        /// NEWTON DRIVER ID
        /// </summary>
        Newton = 2,

        /// <summary>
        /// EXTERNAL DRIVER ID
        /// </summary>
        External = 3
    }
}
