namespace hTintwiseStarter
{
    /// <summary>
    /// E_TintWiseDispenser family
    /// </summary>
    public enum E_TintWiseDispenserFamily : int
    {
        /// <summary>
        /// Archimede family
        /// </summary>
        Archimede = 0,

        /// <summary>
        /// Eureka family
        /// </summary>
        Eureka = 1,

        /// <summary>
        /// Newton family
        /// </summary>
        Newton = 2,

        /// <summary>
        /// Manual family
        /// </summary>
        Manual = 3,

        /// <summary>
        /// Unknown family
        /// </summary>
        Unknown = 4
    }
}
