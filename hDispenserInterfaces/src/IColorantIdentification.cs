namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines the identification of a colorant.
    /// </summary>
    public interface IColorantIdentification
    {
        /// <summary>
        /// Gets or sets the colorant identifier.
        /// </summary>
        int ColorantID { get; set; }

        /// <summary>
        /// Gets or sets the colorant code.
        /// </summary>
        string ColorantCode { get; set; }
    }
}
