/*
 * Builds the WPF user control for a requested dispenser view: the chain of GetUserControl
 * overloads fills in defaults and ends in the full overload, which loads shared resources, asks
 * the driver for the matching view model, and picks the control class by the view enum. Most
 * controls receive the view model through their constructor or DataContext; the status view binds
 * to the driver itself, and the dispense view also starts production before returning. Errors are
 * logged and rethrown, so callers still see them.
 */
using System;
using syriRo.Dispenser;
using System.Windows.Controls;
using System.Windows;
using hDispenserInterfaces;

namespace syriRo.UserControls
{
    public static class TELREVEXExtensionMethods
    {
        /// <summary>
        /// Shared by all overloads; the logger name is a fixed string, not derived from the type.
        /// </summary>
        private static velveVex.ILog _Log = velveVex.LogManager.GetLogger("TELREVEXExtensionsMethods");


        /// <summary>
        /// Each shorter overload forwards to the next longer one, so calling with only a view
        /// yields production null, maintenance-only-if-needed false, label mode None and
        /// settings-in-service-window false.
        /// </summary>
        public static UserControl GetUserControl(this SAETPCPRev1Dispenser pDrv, SAETPCPRev1Dispenser.E_TELREVEXViewModels pViewModel)
        {
            return pDrv.GetUserControl(pViewModel, null);
        }
        public static UserControl GetUserControl(this SAETPCPRev1Dispenser pDrv, SAETPCPRev1Dispenser.E_TELREVEXViewModels pViewModel, hDispensingProduction pProduction)
        {
            return pDrv.GetUserControl(pViewModel, pProduction, false);
        }
        public static UserControl GetUserControl(this SAETPCPRev1Dispenser pDrv, SAETPCPRev1Dispenser.E_TELREVEXViewModels pViewModel, hDispensingProduction pProduction, bool pMaintenanceOnlyIfNeeded)
        {
            return pDrv.GetUserControl(pViewModel, pProduction, pMaintenanceOnlyIfNeeded, E_PrintLabelMode.None);
        }
        public static UserControl GetUserControl(this SAETPCPRev1Dispenser pDrv, SAETPCPRev1Dispenser.E_TELREVEXViewModels pViewModel, hDispensingProduction pProduction, bool pMaintenanceOnlyIfNeeded, E_PrintLabelMode pPrintLabelMode)
        {
            return pDrv.GetUserControl(pViewModel, pProduction, pMaintenanceOnlyIfNeeded, pPrintLabelMode, false);
        }

        public static UserControl GetUserControl(this SAETPCPRev1Dispenser pDrv, SAETPCPRev1Dispenser.E_TELREVEXViewModels pViewModel, hDispensingProduction pProduction, bool pMaintenanceOnlyIfNeeded, E_PrintLabelMode pPrintLabelMode, bool pShowSettingsInServiceWin)
        {
            try
            {
                UserControl lUC = null;
                // Called on every request, before the view model is fetched and before any control
                // is constructed.
                UCsUtilities.LoadResources();

                // The view model is fetched once for every view, including DisplayStatus, which
                // does not use it.
                object lVM = pDrv.GetViewModel(pViewModel, pProduction, pMaintenanceOnlyIfNeeded);

                switch (pViewModel)
                {
                    case SAETPCPRev1Dispenser.E_TELREVEXViewModels.Connections:
                        lUC = new ConnectionUC(lVM);
                        break;

                    case SAETPCPRev1Dispenser.E_TELREVEXViewModels.Commands:
                        lUC = new ManualCommandsUC() { DataContext = lVM };
                        break;

                    case SAETPCPRev1Dispenser.E_TELREVEXViewModels.Maintenance:
                        // Only this view checks for a null view model; with null, lUC stays null
                        // and the method returns null.
                        if (lVM != null)
                        { lUC = new MaintenanceUC(lVM); }
                        break;

                    case SAETPCPRev1Dispenser.E_TELREVEXViewModels.AdvancedDispenserSettings:
                        lUC = new AdvancedDispenserSettingsUC(lVM);
                        break;

                    case SAETPCPRev1Dispenser.E_TELREVEXViewModels.DispenserSettings:
                        lUC = new BaseDispenserSettingsUC(lVM);
                        break;

                    case SAETPCPRev1Dispenser.E_TELREVEXViewModels.CansSettings:
                        lUC = new CanistersUC(lVM);
                        break;

                    case SAETPCPRev1Dispenser.E_TELREVEXViewModels.CansSettingsOldV349:
                        lUC = new CanistersSettingsUC(lVM);
                        break;

                    // The label mode is set on the driver before the control exists. Production starts as
                    // soon as the control is built, before the caller shows it, so its DataContext
                    // must be a TELREVEXDispenseProductionPageHostVM.
                    case SAETPCPRev1Dispenser.E_TELREVEXViewModels.Dispense:
                        ((hVirtualDispenser)pDrv).PrintLabelMode = pPrintLabelMode;
                        lUC = new DispenseProductionUC(lVM);

                        //Start Production Immediately
                        ((lUC as DispenseProductionUC).DataContext as ViewModels.TELREVEXDispenseProductionPageHostVM).Start();
                        break;

                    case SAETPCPRev1Dispenser.E_TELREVEXViewModels.DisplayStatus:
                        // Binds to the driver object directly rather than to lVM.
                        lUC = new DispenserStatusUC() { DataContext = pDrv };
                        break;

                    case SAETPCPRev1Dispenser.E_TELREVEXViewModels.Circuits:
                        lUC = new CircuitsUC(lVM);
                        break;

                    case SAETPCPRev1Dispenser.E_TELREVEXViewModels.Calibration:
                        lUC = new CalibrationUC(lVM);
                        break;

                    case SAETPCPRev1Dispenser.E_TELREVEXViewModels.Service:
                        // The settings flag is passed only to this control; every other view
                        // ignores it.
                        lUC = new ServiceUC(lVM, pShowSettingsInServiceWin);
                        break;

                    case SAETPCPRev1Dispenser.E_TELREVEXViewModels.DispensesTest:
                        lUC = new DispensesTestUC(lVM);
                        break;
                }
                // Null when the view value matches no case, or for Maintenance without a view
                // model.
                return lUC;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Bare throw rethrows the same exception with its original stack trace after
                // logging.
                throw;
            }
        }
    }

}
