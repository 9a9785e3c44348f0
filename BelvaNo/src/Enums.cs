/*
 * Enumerations shared by the host and the driver plug-ins: unit modes, driver type and known
 * driver ids, label printing moments, connection state, login permissions and report handling.
 * Several enums define alias names equal to earlier members, so two names compare equal and share
 * one number. Turning such a value into text gives back only one of its names, which matters when
 * values are stored or shown by name.
 */
namespace BelvaNo
{
    #region External interface enums

    public enum E_DriverUnitMode
    {
        /// <summary>
        /// The numbers are explicit, so the values stay fixed even if members are reordered.
        /// </summary>
        UnitText = 0,
        hUnit = 1,
        Millilitres = 2,
        DrivenSystem = 3
    }

    /// <summary>
    /// The driver type a plug-in reports to the host; the host reads 3 as an external driver.
    /// </summary>
    public enum E_POSDriverType : short
    {
        DriverV2 = 3
    }

    public enum E_POSDevelopedDrivers
    {
        PCPInternalDriver = 0,
        NewtonInternalDriver = 1,
        ManualInternalDriver = 2,
        TextFileInternalDriver = 3,
        PCPEthernetDriver = 4,
        XF100Driver = 5,
        /// <summary>
        /// The upper-case names alias the first four drivers; PCPEthernetDriver and XF100Driver
        /// have no alias.
        /// </summary>
        PCP = PCPInternalDriver,
        NEWTON = NewtonInternalDriver,
        MANUAL = ManualInternalDriver,
        TEXTFILE = TextFileInternalDriver
    }

    public enum E_LabelPrintMode
    {
        Never = 0,
        BeforeEachDispensing = 1,
        AfterEachDispensing = 2,
        AllAtOnceBeforeDispensing = 3,
        AllAtOnceAfterDispensing = 4,
        /// <summary>
        /// None is the same value as Never (0); the members from Automatic on carry on the
        /// numbering from 5.
        /// </summary>
        None = Never,
        Automatic = 5,
        OnDone = 6,
        OnOnlySucceed = 7,
        OnOnlyFailed = 8
    }

    #endregion External interface enums

    public enum E_ConnectionState
    {
        /// <summary>
        /// No explicit values, so Connected is 0, Disconnected 1 and SimulationMode 2; ON, OFF,
        /// Demo and DEMO reuse these.
        /// </summary>
        Connected,
        Disconnected,
        SimulationMode,
        Demo = SimulationMode,
        ON = Connected,
        OFF = Disconnected,
        DEMO = SimulationMode
    };

    /// <summary>
    /// Members are numbered implicitly from 0 in declaration order, so inserting or reordering one
    /// shifts every later value.
    /// </summary>
    public enum E_LoginPermissions
    {
        ShowMachineParameters,
        AllowChangeMachineParameters,
        ShowManualCommands,
        ShowMaintenance,
        ShowData,
        ShowOptions,
        CanistersAllowChangeLevelDirectly,
        CanistersAllowChangeLevelsAlarms,
        CanistersShowFullEmptyButtons,
        CanistersShowAdvancedOptions,
        CanistersAllowCalibration,
        CanistersAllowChangeComponentTankAssociation,
        CanistersAllowChangeTankCapacity,
        CanistersAllowChangeStepsAlarm,
        CanistersAllowChangePurgeAlarm,
        AllowIgnorePurgeAlarm,
        AllowManageCustomFormulas,
        ShowNewEditFormulaButtons,
        AllowChangeLogoInformations,
        AllowCustomizeComponents,
        AllowCustomizePails,
        AllowAdvancedSettings,
        AllowExportData,
        ShowPriceButton,
        ShowLabelButton,
        AllowManageDispenseQueue,
        AllowDispenseWithGravimetricAutocalibration,
        AllowCreateAdvancedSearch,
        AllowUseAdvancedSearch,
        AllowStandardDatabaseManagement,
        AllowManagePurgeAdvancedSettings,
        AllowPriceCostSelection,
        AllowDoublePriceSelection,
        AllowEditStandardFormulaButton,
        showFullRangeSpeed,
        showPackAvailabilityOnCansDelete,
        activeAllStepsOfCanisterManipulation,
        /// <summary>
        /// From here on the names are aliases and add no new values; for example setLevel equals
        /// CanistersAllowChangeLevelDirectly, which is 6.
        /// </summary>
        canistersSetAssociation = CanistersAllowChangeComponentTankAssociation,
        allowIgnorePurgeAlarm = AllowIgnorePurgeAlarm,
        showCompleteEmptyButtonsInRefillWin = CanistersShowFullEmptyButtons,
        showPurgeModeSettings = AllowManagePurgeAdvancedSettings,
        showCanistersAdvancedSettings = CanistersShowAdvancedOptions,
        setLevel = CanistersAllowChangeLevelDirectly
    }

    public enum E_ReportManagementMode
    {
        /// <summary>
        /// TintWise_Mode is 0 and Driver_Mode is 1; External and DriverSelfManaged are other names
        /// for them.
        /// </summary>
        TintWise_Mode,
        Driver_Mode,
        External = TintWise_Mode,
        DriverSelfManaged = Driver_Mode
    }
}
