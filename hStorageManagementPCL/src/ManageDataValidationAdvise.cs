/*
 * Delegate signature for handlers that receive data-validation advice arguments.
 */
namespace hStorageManagementPCL
{
    public delegate void ManageDataValidationAdvise(object sender, hAdvancedDataValidationAdviseEventArgs e);
}
