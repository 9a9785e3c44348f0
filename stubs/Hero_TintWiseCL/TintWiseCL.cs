// Stand-in for the TintWise point-of-sale COM library (Hero_TintWiseCL), an outside host program that
// is not rebuilt: it keeps the start info and the window state, reports its UI started from StartUI as
// the host does, and raises its other events when a caller (a test) asks through the Raise* methods.
using System;
using System.Runtime.InteropServices;

namespace Hero_TintWiseCL
{
    // The library's own event delegates (_TintWiseCL.cs) carry [TypeIdentifier] and can't be bound
    // from another assembly (CS1748): the stand-in's events take plain delegates of the same shape.
    public delegate void TintWiseCL_IsBusyChangedEventHandler(ref bool pIsBusy);
    public delegate void __TintWiseCL_CheckAssociationRequestEventHandler(ref TWCheckAssociationsArgs pArgs);
    public delegate void __TintWiseCL_CheckMaintenanceRequestEventHandler(ref TWCheckMaintenanceArgs pArgs);
    public delegate void __TintWiseCL_DispenseFormulaRequestEventHandler(ref TWDispenseRequestArgs pFormula);
    public delegate void __TintWiseCL_ExportationISSFileRequestEventHandler(ref TWStringRequestArgs pArgs);
    public delegate void __TintWiseCL_ExternalCommandRequestEventHandler(ref TWExtCmdArgs pArgs);
    public delegate void __TintWiseCL_InformationClickedEventHandler(ref TWBooleanRequestArgs pArgs);
    public delegate void __TintWiseCL_IsDriverConnectedRequestEventHandler(ref TWBooleanRequestArgs pArgs);
    public delegate void __TintWiseCL_LogRequestEventHandler(string pFamily, string pType, string pInformation, string pArgument);
    public delegate void __TintWiseCL_LoginChangedEventHandler(ref NIT_PrjLogin.NIT_Login CurrentLogin);

    public enum POSDriverTypes : short
    {
        POSDrv_INTERNAL = 0,
        POSDrv_MANUAL = 1,
        POSDrv_MECHANIC = 2,
        POSDrv_EXTERNAL = 3
    }

    public class TintWiseStartInfo : _TintWiseStartInfo
    {
        public string LicenseKey { get; set; }
        public bool ForceDemoMode { get; set; }
        public short DispenserDriverType { get; set; }
        public bool ExternalCommandsSilent { get; set; }
        public string TintWiseVersion { get; set; }
    }

    public class Class_Config
    {
        public string Language = "en";
        public int UnitIDComponents;
    }

    public class TWExternalDrvInfo
    {
        public string pDriverName;
        public string pDriverVersion;
    }

    public class TWDispenseRequestArgs
    {
        public string pFormula = "";
        public string rReport = "";
    }

    public class TWCheckAssociationsArgs
    {
        public string pFormula = "";
        public bool rIsOk;
        public string rNotAssociatedString = "";
    }

    public class TWCheckMaintenanceArgs
    {
        public bool pShowOnlyIfNeeded;
        public bool rMaintenanceOk;
    }

    public class TWStringRequestArgs
    {
        public string rResult = "";
    }

    public class TWBooleanRequestArgs
    {
        public bool rResult;
    }

    public class TWExtCmdArgs
    {
        public string pFormula = "";
        public string pInputFile = "";
        public string rOutputFile = "";
        public string rReport = "";
    }

    public class TWPrintOneLabelArgs
    {
        public bool pHasReport;
        public string pReportOneLine = "";
        public string pReportMoreLines = "";
    }

    public class TintWiseCL : _TintWiseCL
    {
        /// <summary>
        /// This stub raises only TintWiseUIStarted (from StartUI), Terminated (from CloseTintWise)
        /// and the five events behind the Raise* methods; nothing here raises the others, which the
        /// host raises on its own.
        /// </summary>
        public event Action TintWiseUIStarted;
        public event Action Terminated;
        public event Action ConfigurationChanged;
        public event Action<bool> ComponentsChanged;
        public event Action<short> MainPageWindowStateChanged;
        public event Action ShowWaitWindowRequest;
        public event Action CancelWaitWindowRequest;
        public event TintWiseCL_IsBusyChangedEventHandler IsBusyChanged;
        public event Action DispenserSettingsClicked;
        public event Action DispenserTestClicked;
        public event Action ComponentsClicked;
        public event Action CanistersClicked;
        public event Action CalibrationClicked;
        public event Action ManualCommandsClicked;
        public event Action ReportsClicked;
        public event Action LicenseClicked;
        public event Action AutodiagnosticClicked;
        public event __TintWiseCL_CheckAssociationRequestEventHandler CheckAssociationRequest;
        public event __TintWiseCL_CheckMaintenanceRequestEventHandler CheckMaintenanceRequest;
        public event __TintWiseCL_DispenseFormulaRequestEventHandler DispenseFormulaRequest;
        public event __TintWiseCL_ExportationISSFileRequestEventHandler ExportationISSFileRequest;
        public event __TintWiseCL_ExternalCommandRequestEventHandler ExternalCommandRequest;
        public event __TintWiseCL_InformationClickedEventHandler InformationClicked;
        public event __TintWiseCL_IsDriverConnectedRequestEventHandler IsDriverConnectedRequest;
        public event __TintWiseCL_LogRequestEventHandler LogRequest;
        public event __TintWiseCL_LoginChangedEventHandler LoginChanged;

        /// <summary>What PrepareToStart was given (null before).</summary>
        public TintWiseStartInfo StartInfo { get; private set; }
        public bool UIStarted { get; private set; }
        public bool Closed { get; private set; }
        public Class_Config Config { get; } = new Class_Config();
        public NIT_DBDrv.NIT_Db DB { get; } = new NIT_DBDrv.NIT_Db();
        public NIT_DBDrv.NIT_CustomDB CustomDB { get; } = new NIT_DBDrv.NIT_CustomDB();
        public TWExternalDrvInfo ExternalDriverInfo { get; private set; }
        public TWPrintOneLabelArgs LastPrintedLabel { get; private set; }

        public bool IsBusy { get; set; }
        public short CurrentWindowState { get; set; }

        public bool PrepareToStart(ref TintWiseStartInfo pStartInfo)
        {
            StartInfo = pStartInfo;
            return pStartInfo != null;
        }

        public bool StartUI()
        {
            if (StartInfo == null) return false;
            UIStarted = true;
            TintWiseUIStarted?.Invoke();
            return true;
        }

        /// <summary>
        /// The confirmation flag is ignored: the stub closes at once, clears UIStarted and raises
        /// Terminated.
        /// </summary>
        public void CloseTintWise(bool bExitWithoutConfirmation)
        {
            Closed = true;
            UIStarted = false;
            Terminated?.Invoke();
        }

        /// <summary>
        /// In this stub the config comes back only while the UI is started, and is null before
        /// StartUI and after CloseTintWise.
        /// </summary>
        public Class_Config GetCurrentTintWiseConfig() { return UIStarted ? Config : null; }
        public NIT_DBDrv.NIT_Db GetCurrentTintWiseDBDrv() { return DB; }
        public NIT_DBDrv.NIT_CustomDB GetCurrentTintWiseCustomDBDrv() { return CustomDB; }

        /// <summary>
        /// The stub only sets CurrentWindowState, 2 for visible and 0 for hidden, and always
        /// returns a boxed true.
        /// </summary>
        public object SetMainPageVisible(bool pIsVisible)
        {
            CurrentWindowState = (short)(pIsVisible ? 2 : 0);
            return true;
        }

        /// <summary>
        /// A fixed true here; the stub does nothing on a changed database folder.
        /// </summary>
        public bool ManageDatabaseFolderChanged() { return true; }

        /// <summary>
        /// No label is printed here: the arguments are only kept in LastPrintedLabel, and the
        /// result is always true.
        /// </summary>
        public bool PrintOneDispensingLabel(ref TWPrintOneLabelArgs pArgs)
        {
            LastPrintedLabel = pArgs;
            return true;
        }

        public void SetExternalDriverInfo(ref TWExternalDrvInfo pExternalDriverInfo)
        {
            ExternalDriverInfo = pExternalDriverInfo;
        }

        // What the host raises on its own; a test asks for it here.
        public void RaiseConfigurationChanged() { ConfigurationChanged?.Invoke(); }
        public void RaiseCheckAssociationRequest(ref TWCheckAssociationsArgs pArgs) { CheckAssociationRequest?.Invoke(ref pArgs); }
        public void RaiseDispenseFormulaRequest(ref TWDispenseRequestArgs pFormula) { DispenseFormulaRequest?.Invoke(ref pFormula); }
        public void RaiseIsDriverConnectedRequest(ref TWBooleanRequestArgs pArgs) { IsDriverConnectedRequest?.Invoke(ref pArgs); }
        public void RaiseLoginChanged(ref NIT_PrjLogin.NIT_Login pLogin) { LoginChanged?.Invoke(ref pLogin); }
    }
}
