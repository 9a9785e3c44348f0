
namespace hStorageManagementPCL
{
    /// <summary>
    /// <para>Validador de datos (checkdata) para la monitorización del valor anterior y la gestión del item (variable)</para>
    /// </summary>
    public class hAdvancedDataValidationMonitoredItem
    {
        /// <summary>Valor previo</summary>
        public object PreviousPropertyValue { get; set; }

        /// <summary>Definición de las acciones a realizar en función del valor</summary>
        public hAdvancedDataValidationItem AdvancedValidationItem { get; set; }
    }
}
