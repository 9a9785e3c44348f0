namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines the information of a colorant.
    /// </summary>
    public interface IColorantInfo : IColorantIdentification, IHasDisplayColor
    {
        /// <summary>
        /// Gets or sets the colorant description.
        /// </summary>
        string ColorantDescription { get; set; }

        /// <summary>
        /// Gets or sets the colorant sw.
        /// </summary>
        double ColorantSW { get; set; }

        /// <summary>
        /// Gets or sets the colorant barcode.
        /// </summary>
        string ColorantBarcode { get; set; }

        /// <summary>
        /// Gets or sets the external codes.
        /// </summary>
        string ExtCodes { get; set; }

        /// <summary>
        /// Gets the colorant full association string.
        /// </summary>
        string ColorantFullAssociationString { get; }
    }
}
