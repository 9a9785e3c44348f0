namespace hStorageManagementPCL
{
    /// <summary>
    /// Contract for a synchronizable item whose values are also watched by advanced data validation.
    /// </summary>
    public interface ISynchronizableWithDataValidationBaseItem : ISynchronizableBaseItem, IHasAdvancedDataValidationItem
    {
    }
}
