namespace hWPFControls
{
    /// <summary>
    /// Associação de tipo
    /// </summary>
    public enum E_UnitAssociationType
    {
        /// <summary>
        /// Sem relação entre unidades
        /// </summary>
        Number,
        /// <summary>
        /// Relação de volume
        /// </summary>
        NumberVolume,
        /// <summary>
        /// Relação entre peso
        /// </summary>
        NumberWeight
    }
}
