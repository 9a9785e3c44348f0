namespace hDispenserInterfaces
{
    /// <summary>
    /// Enumeration for Alarm Source Type
    /// </summary>
    public enum E_AlarmSourceType
    {
        /// <summary>
        /// Alarms of this source are the only ones cleared by hAlarmList.ResetVolatileItems.
        /// </summary>
        Volatile,
        SoftwareManaged,
        FlagSource
    }

    /// <summary>
    /// Enumeration for alarm status
    /// </summary>
    public enum E_AlarmStatus
    {
        /// <summary>
        /// Off is the default value (zero) of a new alarm status.
        /// </summary>
        Off,
        ResettedNotRecognized,
        OnRecognized,
        On
    }

    /// <summary>
    /// Enumeration for alarm type
    /// </summary>
    public enum E_AlarmType
    {
        /// <summary>
        /// Undefined is the default value (zero) of a new alarm type.
        /// </summary>
        Undefined,
        Info,
        Warning,
        Critical
    }

    /// <summary>
    /// Enumeration for calibration type
    /// </summary>
    public enum E_CalibrationType
    {
        Volumetric,
        Gravimetric
    }

    /// <summary>
    /// Enumeration for canister fill-up default amount behaviour
    /// </summary>
    public enum E_CanisterFillUpDefaultAmountBehaviour
    {
        PreviousAmount,
        FixedAmount
    }

    /// <summary>
    /// Enumeration for canister fill-up type
    /// </summary>
    public enum E_CanisterFillUpType
    {
        FillUp,
        Set
    }

    /// <summary>
    /// Enumeration for canister level status
    /// </summary>
    public enum E_CanisterLevelStatus
    {
        Unknown,
        Ok,
        Warning,
        Alarm
    }


    /// <summary>
    /// Enumeration for circuit status
    /// </summary>
    public enum E_CircuitStatus
    {
        Unknown,
        PurgeAlert,
        FaultAlert,
        Ok
    }

    /// <summary>
    /// E_DispenserMode
    /// </summary>
    public enum E_DispenserMode
    {
        Disconnected,
        Standby,
        Maintenance,
        Dispensing
    }

    /// <summary>
    /// Enumeration for operation results
    /// </summary>
    public enum E_DispenserOperationResult
    {
        /// <summary>
        /// Ok is the default value (zero), so a result that is never assigned reads as success.
        /// </summary>
        Ok,
        Aborted,
        NotAbleToStart,
        CapSensorNeeded,
        CanSensorNeeded,
        UnableToConnectTheScale,
        UnableToTareTheScale,
        Alarm,
        MultiBoardSignalNotMatch,
        NotSupported,
        OperationTimeOut,
        CommunicationError,
        RunTimeError,
        /// <summary>
        /// Undefined is the last member, not the default.
        /// </summary>
        Undefined
    }

    /// <summary>
    /// Enumeration for dispensing canister item status
    /// </summary>
    public enum E_DispensingCanItemStatus
    {
        /// <summary>
        /// Undefined is the default value (zero) of a new item status.
        /// </summary>
        Undefined,
        WaitingStart,
        Dispensing,
        Completed,
        /// <summary>
        /// Item states that match E_DispensingCanStatus by name are separate members with different
        /// numeric values, so mapping between the two enums must go by name, not by cast.
        /// </summary>
        RefillAfterDispenseNeeded,
        UnableToConnectTheScale,
        UnableToTareTheScale,
        InterruptedByUser,
        InterruptedByCanSensor,
        InterruptedByCapSensor,
        InterruptedByGenericAlarm,
        InterruptedByCommunicationTimeout,
        InterruptedByCommunicationError,
        InterruptedByScaleError,
        InterruptedByRuntimeError,
        InterruptedByUndefinedError 
    }

    /// <summary>
    /// Enumeration for dispensing canister status
    /// </summary>
    public enum E_DispensingCanStatus
    {
        /// <summary>
        /// Undefined is the default value (zero) of a new canister status.
        /// </summary>
        Undefined,
        Initialized,
        NotDispensable,
        AssignedToDevice,
        DeviceModeNotSet,
        DeviceNotReadyToStart,
        Started,
        NotStarted,
        InProgress,
        UnableToConnectTheScale,
        UnableToTareTheScale,
        InterruptedByScaleError,
        InterruptedByUser,
        InterruptedByCanSensor,
        InterruptedByCapSensor,
        InterruptedByGenericAlarm,
        InterruptedByCommunicationTimeout,
        InterruptedByCommunicationError,
        InterruptedByRuntimeError,
        InterruptedByUndefinedError,

        // waiting refill completion
        RefillAfterDispenseNeeded,

        // wait completion
        CurrentDispenseComplete,

        // wait OK to start next
        ReadyToProceed,

        // job done
        Completed
    }

    /// <summary>
    /// Enumeration for dispensing order
    /// </summary>
    public enum E_DispensingOrder
    {
        VolumetricFirst,
        GravimetricFirst
    }

    /// <summary>
    /// Enumeration for dispensing type
    /// </summary>
    public enum E_DispensingType
    {
        /// <summary>
        /// Undefined is the default value (zero); Combined is the only member that covers both
        /// calibration types.
        /// </summary>
        Undefined,
        Volumetric,
        Gravimetric,
        Combined
    }

    /// <summary>
    /// Enumeration for fill Up during dispense reservation amount type
    /// </summary>
    public enum E_FillUpDuringDispenseReservationAmountType
    {
        Dynamic,
        Static
    }

    /// <summary>
    /// Enumeration for Formula Sort Mode
    /// </summary>
    public enum E_FormulaSortMode
    {
        /// <summary>
        /// None is the default value (zero), so a formula is left unsorted unless a mode is set.
        /// </summary>
        None,
        ByQuantityAscendent,
        ByQuantityDescendent 
    }

    /// <summary>
    /// Enumeration for In Place Can Open Cap Behaviour
    /// </summary>
    public enum E_InPlaceCanOpenCapBehaviour
    {
        BeforePlaceCanRequest,
        AfterPlaceCanRequest
    }

    /// <summary>
    /// Enumeration for In Production Cap Behaviour
    /// </summary>
    public enum E_InProductionCapBehaviour
    {
        OpenCloseOnce,
        OpenCloseEveryCan
    }

    /// <summary>
    /// Enumeration for In Production Elevator Move Down Behaviour
    /// </summary>
    public enum E_InProductionElevatorMoveDownBehaviour
    {
        /// <summary>
        /// DoNotMoveElevator is the default value (zero) of this enum.
        /// </summary>
        DoNotMoveElevator,
        MediumPosition,
        ToDownSensor
    }

    /// <summary>
    /// Enumeration for In Production Elevator Move Up Behaviour
    /// </summary>
    public enum E_InProductionElevatorMoveUpBehaviour
    {
        /// <summary>
        /// Here too DoNotMoveElevator is the default value (zero).
        /// </summary>
        DoNotMoveElevator,
        AfterInsertCan
    }

    /// <summary>
    /// Enumeration for In Remove Can Close Cap Behaviour
    /// </summary>
    public enum E_InRemoveCanCloseCapBehaviour
    {
        BeforeRemoveCanRequest,
        AfterRemoveCanExecuted
    }

    /// <summary>
    /// Enumeration for PrepareCanToDispense 
    /// </summary>
    public enum E_PrepareCanToDispenseResult
    {
        /// <summary>
        /// Ok is the default value (zero); Undefined is the last member, not the default.
        /// </summary>
        Ok,
        NoInvolvedItems,
        MaintenanceNeeded,
        CanisterLevel,
        NotAssociated,
        Undefined
    }
}
