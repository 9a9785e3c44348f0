using velveVex;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Members take implicit values from declaration order, so Unknown is 0 and the default of an
    /// unset field; inserting or reordering members changes every later value.
    /// </summary>
    public enum E_ScaleType
    {
        Unknown,
        Internal,
        ManagedByPC,
    }

    /// <summary>
    /// Used together with E_StorableItemSectionOwner to pick a storage path through
    /// IDispenser.GetPathForSection.
    /// </summary>
    public enum E_StorableItemSection
    {
        Local,
        Settings,
        Calibration,
    }

    public enum E_StorableItemSectionOwner
    {
        None,
        Dispenser,
        Canisters,
        Circuits,
        Maintenance
    }

    public enum E_PrintLabelMode
    {
        Never,
        BeforeEachDispense,
        AfterEachDispense,
        AllAtOnceBeforeToDispense,
        AllAtOnceAfterDispensed,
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
    }

    /// <summary>
    /// OneConditionEnough comes right after All; keep this order, since each member's value follows
    /// from its position.
    /// </summary>
    public enum E_ToleranceCalculationType
    {
        All,
        OneConditionEnough,
        OnlyPercent,
        OnlyAbsolute,
        OnlyPhysical,
    }
}
