/*
 * Enumerations shared across the dispenser interfaces, used to pick a scale kind, a storage
 * section and owner, label printing, tolerance handling and sorting. Several enums give extra
 * names to existing values, so those names compare equal and a switch can't list both.
 */
using velveVex;

namespace hDispenserInterfaces
{
    public enum E_ScaleType
    {
        /// <summary>
        /// Values follow declaration order from zero, so Unknown is 0 and OS2300PlusSample is 3;
        /// inserting a member renumbers every member after it.
        /// </summary>
        Unknown,
        Internal,
        ManagedByPC,
        // values the callers use
        OS2300PlusSample
    }

    public enum E_StorableItemSection
    {
        Local,
        Settings,
        Calibration,
        // values the callers use
        CircuitsConfiguration,
        Configuration,
        ConfigurationData,
        ConfigurationFiles,
        Device,
        ModifiableData,
        SaveAndLoad,
        Sessions,
        TELREVEX,
        TestSubFolder,
        Calibrations,
        Configurations
    }

    public enum E_StorableItemSectionOwner
    {
        None,
        Dispenser,
        Canisters,
        Circuits,
        Maintenance,
        // values the callers use
        DispenserImplementor,
        FileSystem,
        Project,
        Pump,
        Station,
        Circuit,
        ParentDispenser
    }

    public enum E_PrintLabelMode
    {
        Never,
        BeforeEachDispense,
        AfterEachDispense,
        AllAtOnceBeforeToDispense,
        AllAtOnceAfterDispensed,
        // values the callers use
        automatic,
        onDone,
        onOnlyFailed,
        onOnlySucceed,
        // names the callers use for the same values
        AfterDispensing = AfterEachDispense,
        BeforeDispensing = BeforeEachDispense,
        /// <summary>
        /// None and none both equal Never (0), so Enum.ToString on 0 may return any of the three
        /// names.
        /// </summary>
        None = Never,
        none = Never
    }

    public enum E_ToleranceMode
    {
        Symmetrical,
        NotSymmetrical,
    }

    public enum E_SortingMode
    {
        None,
        Ascendent,
        Descendent,
        // values the callers use
        ByBoardIndex,
        // names the callers use for the same values
        Ascending = Ascendent,
        Descending = Descendent,
        SortAscending = Ascendent,
        SortDescending = Descendent
    }

    public enum E_ToleranceCalculationType
    {
        All,
        OneConditionEnough,
        OnlyPercent,
        OnlyAbsolute,
        OnlyPhysical,
    }
}
