using System.Windows;

namespace hPCPEthDispenserRev01PosIntegrator
{
    /// <summary>
    /// __(.NET type Cls)
    /// </summary>
    public class ContainerWindowArgs
    {
        /// <summary>
        /// pUserControl is required by wContainerWindow. pDrv may be null unless the control is
        /// DispenserStatusUC, whose setup uses the driver directly.
        /// </summary>
        public ContainerWindowArgs(System.Windows.Controls.UserControl pUserControl, syriRo.Dispenser.SAETPCPRev1Dispenser pDrv, bool pIsIntegratorInvisible = false)
        {
            UserControl = pUserControl;
            Drv = pDrv;
            IsIntegratorInvisible = pIsIntegratorInvisible;
        }

        public System.Windows.Controls.UserControl UserControl { get; set; }
        public syriRo.Dispenser.SAETPCPRev1Dispenser Drv { get; set; }
        public bool IsIntegratorInvisible { get; set; }
    }
}
