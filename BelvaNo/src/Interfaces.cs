using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BelvaNo
{
    /// <summary>
    /// Represents a colorant set in the internal available colorants list
    /// </summary>
    public interface IAvailableColorant
    {
        int ColorantID { get; set; }
        string ColorantCode { get; set; }
        string ColorantDescription { get; set; }
        double ColorantSW { get; set; }
        int ColorantColorARGB { get; set; }
        string ExternalCode { get; set; }
    }

    /// <summary>
    /// Represents a single canister's local data showing current estimated amount of colorant in the tank
    /// </summary>
    public interface ICanisterLocalData
    {
        double CurrentLevelMl { get; set; }
    }

    /// <summary>
    /// Represents an association between a canister and a colorant code
    /// </summary>
    public interface ICanisterAssociation
    {
        int ColorantID { get; set; }
        string ColorantCode { get; set; }
        double SpecificWeight { get; set; }
    }

    /// <summary>
    /// Represents a single canister's settings in the dispenser
    /// </summary>
    public interface ICanisterSettings
    {
        double Capacity { get; set; }
        double AdviseLevel { get; set; }
        double MinimumLevel { get; set; }
        int PumpNumber { get; set; }
    }

    /// <summary>
    /// Represents a single canister of the dispenser
    /// </summary>
    public interface ICanister
    {
        ICanisterLocalData LocalData { get; set; }
        ICanisterAssociation Association { get; set; }
        ICanisterSettings Settings { get; set; }
    }

    /// <summary>
    /// Represents a required information to prepare a formula to dispense
    /// </summary>
    public interface IRequiredFormulaComponent
    {
        int ColorantID { get; set; }
        string ColorantCode { get; set; }
        double RequiredMl { get; set; }
        double RequiredG { get; set; }
        bool PurgeNeeded { get; set; }
    }

    /// <summary>
    /// Represents a"dispensed" colorant information to show that in the "Dispense report"
    /// </summary>
    public interface IDispensedFormulaComponent : IRequiredFormulaComponent
    {
        double DispensedMl { get; set; }
        double DispensedG { get; set; }
        bool DispensedByWeight { get; set; }
    }

    /// <summary>
    /// Represents all information to prepare a formula with the dispenser
    /// </summary>
    public interface IDispensingFormula
    {
        ICollection<IRequiredFormulaComponent> Components { get; set; }
        int TotalCans { get; set; }
        int CurrentCan { get; set; }
        string[] Selections { get; set; }
        string[] Keys { get; set; }
        string Barcode { get; set; }
        E_LabelPrintMode LabelPrintMode { get; set; }
        bool HasColorInformation { get; set; }
        int ColorARGB { get; set; }
    }

    /// <summary>
    /// Represents information about a done single can
    /// </summary>
    public interface IDispensedCan
    {
        bool Result { get; set; }
        ICollection<IDispensedFormulaComponent> Colorants { get; set; }
        int CanNumber { get; set; }
    }

    /// <summary>
    /// Represents information about a formula dispensation
    /// </summary>
    public interface IDispensingReport
    {
        ICollection<IDispensedCan> Cans { get; set; }
    }

    /// <summary>
    /// Represents POS shared settings
    /// </summary>
    public interface IPOSSharedSettings
    {
        /// <summary>
        /// Unit values are typed object, so each driver must know the concrete type the host
        /// stores.
        /// </summary>
        object CanisterLevelUnit { get; set; }
        object ColorantsUnit { get; set; }
        object BaseUnit { get; set; }
        object FillUnit { get; set; }
        object CanistersCapacityUnit { get; set; }
        string LanguageID { get; set; }
        /// <summary>
        /// SynchUnitsRequired asks listeners to reread these unit settings.
        /// </summary>
        event EventHandler LanguageChanged;
        event EventHandler SynchUnitsRequired;
    }

    /// <summary>
    /// Represents the class to instantiate to implement specific method to manage a dispenser type
    /// </summary>
    public interface IGenericDriverForPOS
    {
        /// <summary>
        /// One driver instance may serve several dispensers, listed here by index.
        /// </summary>
        List<int> AssociatedDispenserIndexes { get; }

        short POSDriverType { get; }

        string DriverName { get; }
        bool IsInternal { get; }
        int DevelopedDriverIndex { get; }
    }

    /// <summary>
    /// Represents a Login information
    /// </summary>
    public interface ILoginInfo : INotifyPropertyChanged
    {
        string CurrentLevelName { get; set; }
        int CurrentLevelId { get; set; }
        string CurrentOperatorName { get; set; }
        int CurrentOperatorId { get; set; }
        /// <summary>
        /// One flag per E_LoginPermissions value, in declaration order; an array shorter than the
        /// enum leaves later permissions unreadable.
        /// </summary>
        bool[] LoginAvailableOptions { get; set; }
        bool IsLogoutLevel { get; set; }
    }

    /// <summary>
    /// Represents the current POS dispenser driver state in VB 6 (Active, Not active)
    /// </summary>
    public interface CyleLia : IGenericDriverForPOS
    {
        E_ReportManagementMode ReportManagement { get; }
        E_DriverUnitMode UnitMode { get; }

        /// <summary>
        /// Holds the logged-in operator's permissions, which the driver's pages use to decide what
        /// to show or allow.
        /// </summary>
        ILoginInfo CurrentLoginAvailableOptions { get; set; }

        /// <summary>
        /// Gets or sets the available colorants from self database.
        /// </summary>
        /// <value>The available colorants.</value>
        ICollection<IAvailableColorant> AvailableColorants { get; set; }

        ICollection<ICanister> Canisters { get; }

        IPOSSharedSettings POSSharedSettings { get; set; }
        string FirmwareVersion { get; }

        #region Platform supported functions

        /// <summary>
        /// The page flags tell the host which Show methods this driver supports; calling one whose
        /// flag is false has no defined result here.
        /// </summary>
        bool HasAutoDiagnosticPage { get; }
        bool HasDispenserSettingsPage { get; }
        bool HasExportationISS { get; }
        bool HasMaintenancePage { get; }
        bool HasManualCommandsPage { get; }
        bool HasReportPage { get; }
        bool HasSeparatedCalibrationPage { get; }
        bool HasTestPage { get; }
        bool HasStatusPage { get; }

        #endregion Platform supported functions

        E_ConnectionState ConnectionState { get; }
        /// <summary>
        /// When false, the GetExternalCommandsOutputFile overloads are not meant to be used.
        /// </summary>
        bool CanManageExternalCommands { get; }

        /// <summary>
        /// IsSilent and IsInvisible let the host run the driver without its own messages or
        /// windows.
        /// </summary>
        bool IsSilent { get; set; }
        bool IsInvisible { get; set; }

        event PrintLabelRequiredEventHandler PrintLabelRequired;

        event EventHandler RestartApplicationNeeded;

        /// <summary>
        /// Speeds are given as percentages, one cap for normal dispensing and one for calibration.
        /// </summary>
        void SetDispenserMaximumSpeeds(double pMaxDefaultSpeedPerc, double pMaxCalibrationSpeedPerc);

        /// <summary>
        /// Initialize is expected before OpenConnection; passing true to OpenConnection asks for
        /// demo mode instead of real hardware.
        /// </summary>
        bool Initialize();
        bool OpenConnection(bool pDemoMode);

        /// <summary>
        /// Closes connection with dispenser
        /// </summary>
        /// <returns>True if operation succeded, false otherwise</returns>
        bool CloseConnection();

        /// <summary>
        /// Returns a report with one entry per can; LabelPrintMode on the formula decides when
        /// PrintLabelRequired is raised.
        /// </summary>
        IDispensingReport DispenseFormula(IDispensingFormula pDispensingFormula);

        void ShowCanisters();

        /// <summary>
        /// Shows the maintenance.
        /// </summary>
        /// <returns>True if the maintenance started</returns>
        bool ShowMaintenance(bool pOnlyIfNeeded);

        void ShowManualCommands();
        void ShowSettings();
        void ShowSettings(int pDispenserIndex);
        void ShowDispenserTests();
        /// <summary>
        /// With pHideAutomatically true, the status window closes by itself; otherwise call
        /// HideDispenserStatus.
        /// </summary>
        void ShowDispenserStatus(bool pHideAutomatically);
        void HideDispenserStatus();
        string GetExportationIssFileFullPath();
        void ShowReport();
        string GetExternalCommandsOutputFile(string pInputFile);
        string GetExternalCommandsOutputFile(string pInputFile, IDispensingFormula pFormula);
        /// <summary>
        /// The report is passed by reference so the driver can replace it with the result of the
        /// commands.
        /// </summary>
        string GetExternalCommandsOutputFile(string pInputFile, IDispensingFormula pFormula, ref IDispensingReport pReport);
        void ShowAutodiagnosticPage();
        void ShowCalibrationPage();

        /// <summary>
        /// Declared here rather than through IDisposable, so using blocks cannot call it; hosts
        /// must call Dispose explicitly.
        /// </summary>
        void Dispose();
    }
}
