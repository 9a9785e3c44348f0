
namespace hStorageManagementPCL
{
    /// <summary>
    /// <para>Evento que se indica en el gestor de alarmas (no implementado en esta biblioteca)</para>
    /// </summary>
    public class hAdvancedDataValidationAdviseEventArgs
    {
        /// <summary>Item</summary>
        public hAdvancedDataValidationItem InvolvedItem { get; set; }

        /// <summary>Umbral</summary>
        public hAdvancedDataValidationThreshold InvolvedThreshold { get; set; }

        /// <summary>Nuevo valor</summary>
        public object NewValue { get; set; }

        /// <summary>Valor previo</summary>
        public object PreviousValue { get; set; }

        /// <summary>Ha sido gestionada la generación de avisos (Default => false)</summary>
        public bool Handled { get; set; }
    }
}
