namespace hStorageManagementPCL
{
    /// <summary>
    /// Modello di classe contenente elementi sincronizzabili esplicitamente
    /// </summary>
    public class hSynchronizableBaseItem : hSynchronizableBaseItem<ISynchronizableWithDataValidationBaseItem>
    {
    }
}
