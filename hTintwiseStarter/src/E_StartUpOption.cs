namespace hTintwiseStarter
{
    /// <summary>
    /// StartUp options enum
    /// </summary>
    public enum E_StartUpOption : int
    {
        /// <summary>
        /// NOTHING
        /// </summary>
        Nothing = 0,

        /// <summary>
        /// RUN ALL
        /// </summary>
        RunAll = 1,

        /// <summary>
        /// RUN LAST INSTANCE
        /// </summary>
        RunLastInstance = 2,

        /// <summary>
        /// RUN DEFAULT INSTANCE
        /// </summary>
        RunDefaultInstance = 3
    }
}
