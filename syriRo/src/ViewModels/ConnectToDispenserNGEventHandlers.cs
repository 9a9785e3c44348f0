/*
 * Declares two event-handler delegates, each taking a sender and its own event-arguments type.
 */
using syriRo.ViewModels;

namespace syriRo.ViewModels
{
    public delegate void MaintenanceOperationRequiredEventHandler(object sender, MaintenanceOperationRequiredEventArgs e);

    public delegate void PurgeCanistersRequiredEventHandler(object sender, PurgeCanistersRequiredEventArgs e);
}
