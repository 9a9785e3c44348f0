/*
 * Starts one licensed TintWise instance inside this process and links it to a dispenser driver
 * plug-in. RunInstance creates the shared TintWiseCL and driver only while they are missing, fills
 * a start info from the instance licence and the command-line flags, then prepares and starts the
 * UI. The shared settings sync copies the POS configuration's language and components unit into
 * that same driver, and the production log line reads its connection state, so both work on the
 * driver RunInstance set.
 */
using System;
using BelvaNo;
using Hero_TintWiseCL;
using hTintwiseHelper;

namespace hTintwiseStarter
{
    /// <summary>
    /// The instance half of the starter: TintWise (Hero_TintWiseCL) is prepared and started for an
    /// instance, its events are bridged to the selected driver plug-in (_TwDrv).
    /// </summary>
    internal partial class TintWiseStarter
    {
        private hTintWiseExternalDrvConverter _Converter;

        /// <summary>
        /// Starts the instance when its licence allows it: the selected plug-in driver becomes _TwDrv
        /// (initialised and connected, in demo mode with ONLYDEMO:1), TintWise gets its start info and
        /// its events, then its UI is started and the licence balloon shown.
        /// </summary>
        private bool RunInstance(int pIndex)
        {
            bool cReturn = false;
            try
            {
                LicensedProcessManager cInstance = _Instances[pIndex];
                // A licence that refuses the start ends here with false, before any TintWise or
                // driver object is created.
                if (!cInstance.CanStart())
                {
                    _Log.WarnFormat("Instance {0} not started: licence {1}", pIndex, cInstance.License.LicenseType);
                    return false;
                }

                // TintWiseCL and its handlers are made only on the first call; later calls reuse
                // them, so nothing is attached twice, and the Terminated handler keeps the
                // instance of that first call.
                if (_TintWiseCL == null)
                {
                    _TintWiseCL = new TintWiseCL();
                    _TintWiseCL.AutodiagnosticClicked += _TintWiseCL_AutodiagnosticClicked;
                    _TintWiseCL.CalibrationClicked += _TintWiseCL_CalibrationClicked;
                    _TintWiseCL.CanistersClicked += _TintWiseCL_CanistersClicked;
                    _TintWiseCL.CheckAssociationRequest += _TintWiseCL_CheckAssociationRequest;
                    _TintWiseCL.CheckMaintenanceRequest += _TintWiseCL_CheckMaintenanceRequest;
                    _TintWiseCL.ComponentsChanged += _TintWiseCL_ComponentsChanged;
                    _TintWiseCL.ConfigurationChanged += _TintWiseCL_ConfigurationChanged;
                    _TintWiseCL.DispenseFormulaRequest += _TintWiseCL_DispenseFormulaRequest;
                    _TintWiseCL.DispenserSettingsClicked += _TintWiseCL_DispenserSettingsClicked;
                    _TintWiseCL.DispenserTestClicked += _TintWiseCL_DispenserTestClicked;
                    _TintWiseCL.ExportationISSFileRequest += _TintWiseCL_ExportationISSFileRequest;
                    _TintWiseCL.ExternalCommandRequest += _TintWiseCL_ExternalCommandRequest;
                    _TintWiseCL.InformationClicked += _TintWiseCL_InformationClicked;
                    _TintWiseCL.IsBusyChanged += _TintWiseCL_IsBusyChanged;
                    _TintWiseCL.IsDriverConnectedRequest += _TintWiseCL_IsDriverConnectedRequest;
                    _TintWiseCL.LicenseClicked += _TintWiseCL_LicenseClicked;
                    _TintWiseCL.LoginChanged += _TintWiseCL_LoginChanged;
                    _TintWiseCL.LogRequest += _TintWiseCL_LogRequest;
                    _TintWiseCL.MainPageWindowStateChanged += _TintWiseCL_MainPageWindowStateChanged;
                    _TintWiseCL.ManualCommandsClicked += _TintWiseCL_ManualCommandsClicked;
                    _TintWiseCL.ReportsClicked += _TintWiseCL_ReportsClicked;
                    _TintWiseCL.ShowWaitWindowRequest += _TintWiseCL_ShowWaitWindowRequest;
                    _TintWiseCL.CancelWaitWindowRequest += _TintWiseCL_CancelWaitWindowRequest;
                    _TintWiseCL.TintWiseUIStarted += _TintWiseCL_TintWiseUIStarted;
                    // TintWise runs in this process: its end stands for the instance's process exit (restart or exit).
                    _TintWiseCL.Terminated += () => Instance_ProcessExited(cInstance, EventArgs.Empty);
                }

                if (_TwDrv == null)
                {
                    // The driver is taken from this instance's settings only while none is set; a
                    // selected driver that is not a CyleLia leaves _TwDrv null and nothing is
                    // hooked.
                    _TwDrv = _Settings.Instances[pIndex].SelectedDriver as CyleLia;
                    if (_TwDrv != null)
                    {
                        _TwDrv.PrintLabelRequired += _TwDrv_PrintLabelRequired;
                        _TwDrv.RestartApplicationNeeded += _TwDrv_RestartApplicationNeeded;
                        _TwDrv.IsSilent = _IsSilentArgument;
                        _TwDrv.IsInvisible = _IsInvisibleArgument;
                        // The connection is opened only after Initialize succeeds, in demo mode
                        // when _IsOnlyDemoArgument is set.
                        if (_TwDrv.Initialize())
                            _TwDrv.OpenConnection(_IsOnlyDemoArgument);
                    }
                }

                // A fresh start info is built on every call, so nothing from an earlier start
                // carries over.
                _TintWiseStartInfo = new TintWiseStartInfo();
                _TintWiseStartInfo.LicenseKey = HERO_License.Common.GetStringFromByteArray(cInstance.License.RequestCode);
                _TintWiseStartInfo.ForceDemoMode = _IsOnlyDemoArgument;
                _TintWiseStartInfo.DispenserDriverType = GetDriverFromLicense(_TwDrv);
                _TintWiseStartInfo.ExternalCommandsSilent = _IsSilentArgument;
                _TintWiseStartInfo.TintWiseVersion = System.Windows.Forms.Application.ProductVersion;

                // The status moves to StartingUI before StartUI runs and is not reset here if the
                // start fails; the licence balloon is shown only after a successful start.
                if (_TintWiseCL.PrepareToStart(ref _TintWiseStartInfo))
                {
                    _TintWiseStartStatus = E_TintWiseCLStartStatus.StartingUI;
                    cReturn = _TintWiseCL.StartUI();
                    if (cReturn)
                        ShowLicenseBaloon(pIndex);
                }
            }
            catch (Exception cExcError)
            {
                // Any exception is logged, not thrown; the result is false unless StartUI had
                // already returned true.
                _Log.Error("Runtime error", cExcError);
            }
            return cReturn;
        }

        /// <summary>
        /// Hands the POS configuration's language and components unit to the driver.
        /// </summary>
        private void SynchExternalDrvSharedSettings()
        {
            try
            {
                // Without a driver or a POS configuration nothing is copied and the synchronized
                // flag keeps its value.
                if (_TwDrv != null && _CurrentPOSConfig != null)
                {
                    if (_TwDrv.POSSharedSettings == null)
                        _TwDrv.POSSharedSettings = new POSSharedSettings();
                    _TwDrv.POSSharedSettings.LanguageID = _CurrentPOSConfig.Language;
                    // The unit is looked up in the current TintWise database by the
                    // configuration's components unit ID; when none is found the driver keeps its
                    // previous colorants unit.
                    NIT_DBDrv.Class_Unit cUnit = _TintWiseCL.GetCurrentTintWiseCustomDBDrv().cUnits.FindUnit(_CurrentPOSConfig.UnitIDComponents);
                    if (cUnit != null)
                        _TwDrv.POSSharedSettings.ColorantsUnit = GetConvertedHUnit(cUnit);
                    // The flag is set even when no unit was found, but not when an exception
                    // stopped the copy earlier.
                    _IsTintWisePOSConfigurationSynchronized = true;
                }
            }
            catch (Exception cExcError)
            {
                _Log.Error("Runtime error", cExcError);
            }
        }

        private void LogProductionStartingOnMainLog(string pFormula)
        {
            try
            {
                // Builds a tab-separated main-log line; for formula F1 in demo mode the fields are
                // MainLogEntry, Dispenser, DispenseProductionStarting, F1 and -DEMOMODE-.
                string cLogLine = "MainLogEntry\tDispenser\tDispenseProductionStarting\t" + pFormula;
                cLogLine += (_TwDrv.ConnectionState == BelvaNo.E_ConnectionState.DEMO) ? "\t-DEMOMODE-" : "";
                _Log.Info(cLogLine);
            }
            catch (Exception cExcError)
            {
                // A missing driver or any other failure is logged here instead of reaching the
                // caller.
                _Log.Error("Runtime error", cExcError);
            }
        }
    }
}
