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
        FlagSource,
        // values the callers use
        Board,
        InMachine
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
        On,
        // names used by the callers for the same states
        OnIssued = On,
        OffIssued = Off,
        Activated = On,
        Disactivated = Off,
        Acknowledged = OnRecognized,
        WaitingPickup = ResettedNotRecognized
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
        Critical,
        // values the callers use
        Advise,
        Error,
        Hardware,
        // names the callers use for the same values
        Information = Info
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
        FixedAmount,
        // values the callers use
        LASTUSEDMLAMOUNT,
        SETTINGSMLAMOUNT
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
        Alarm,
        // values the callers use
        Alert,
        Empty,
        Low,
        Normal,
        // names the callers use for the same values
        Unkown = Unknown,
        Error_NotEnough = Alarm,
        Warning_GoingToFinish = Warning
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
        Dispensing,
        // values the callers use
        Agitation,
        ImmediateClosingValveProcessesActivation,
        NotInitialized,
        ServiceMode,
        Stabilization,
        Unknown,
        fault,
        // names the callers use for the same values
        Offline = Disconnected,
        Manual = Standby,
        Free = Standby,
        Idle = Standby,
        StandBy = Standby,
        normal = Standby,
        Automatic = Dispensing,
        Authorized = Dispensing,
        Dispense = Dispensing,
        Low = Dispensing,
        dispensing = Dispensing,
        Prime = Maintenance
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
        Undefined,
        // values the callers use
        AbortRequested,
        AbortedByDispenser,
        AnotherOperationInExecution,
        BlockedByGeneralAlarm,
        BoardCommunicationError,
        BoardError,
        BoardIsBusy,
        CanIsNotPresent,
        CanNotPresent,
        CanSensorInterrupted,
        Canceled,
        CapMoveFailed,
        CapOpened,
        CapSensorinterrupted,
        CmdAborted,
        CmdFailed,
        CmdObstacle,
        CmdUnsupported,
        CommandNotExecuted,
        CommunicationProblems,
        CommunicationTimeout,
        DemoMode,
        DevicePushedAlarmFlag,
        DispErrNoStatus,
        DispenserRunningNetworkTimeoutError,
        DriverCommunicationError,
        ERROR_CAP_SENSOR,
        ElevatorMoveFailed,
        Error,
        Failed,
        FailedDriversDisconnected,
        FailedDriversNotConnected,
        FailedRecirculationValveNotSwitched,
        FailedRecirculationValveStatusWrong,
        FailedRecirculationValveWrongCommunication,
        FailedSequenceLogicalStatusRefreshFailed,
        Generic,
        GenericCommunicationError,
        GenericDeviceError,
        GenericError,
        HardwareFault,
        HostCyclicNodeError,
        HostMissingStatusSupervisionEvent,
        ImmediateValveObstructed,
        ImpossibleToConnectWithHardware,
        InvalidCircuitCommand,
        LostCommunication,
        ManuallyInterruptedPartialDispense,
        MethodCalledWhileBusy,
        NONE,
        NO_WAITING_CAN,
        NotImplemented,
        NotSet,
        NotSupportedByDevice,
        OperationAbortedExternally,
        OperationActionNotAvailable,
        OperationFailed,
        OperationNoLongerInProgress,
        OperationNotPermittedInActualStatus,
        Passed,
        Processing,
        PuncherMoveFailed,
        RecirculationValveTimeout,
        RejectedByDevice,
        ReservedByAnotherSource,
        RetrivingDetailedStatusFailed,
        RetrivingGeneralStatusFailed,
        ScaleCommunicationError,
        ScaleConnectionError,
        ScaleTareError,
        ScaleTareTimeOut,
        TimedOut,
        TimeoutExpired,
        TimeoutOpenCap,
        UNKNOWN,
        UnknownCommand,
        UnprotectedRangeEventDetected,
        UserAborted,
        ValveObstructed,
        WaitingForQueueThread,
        eCancelled,
        eScaleBusy,
        // names the callers use for the same values
        CompletedOk = Ok,
        OK = Ok,
        RuntimeError = RunTimeError,
        SUCCESS = Ok,
        Success = Ok,
        eSuccess = Ok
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
        InterruptedByUndefinedError,
        // values the callers use
        Aborted,
        BoardCommunicationError,
        BoardError,
        CanNotPresent,
        Canceled,
        CapOpened,
        DispenserCommunicationProblems,
        DispenserScaleCommunicationProblems,
        DispensingInProgress,
        Empty,
        FillUpCan,
        Finish_Empty,
        Finish_Empty_Minus,
        Finish_Empty_Minus_Adjust,
        Finish_Minus,
        Finish_Minus_Adjust,
        Finish_Ok,
        Finsih_Plus,
        Finsih_Plus_Adjust,
        Generic,
        ImpossibleToConnectWithDriver,
        MUST_RESTART,
        NoEmpty,
        NoWeightIncreasingDuringGravimetricDispense,
        NotReady,
        OperationAbortedExternally,
        Present,
        Ready,
        ReadyButBottleRemoved,
        ReadyToBeDispense,
        ReadyToDispenseNext,
        ReservedByAnotherSource,
        ScaleTareProblems,
        ScaleTareTimeOut,
        Started,
        TimedOut,
        Unknown,
        eAlarm,
        eAlreadyDispensedError,
        eCIRRecalc,
        eError,
        eNoFlow,
        eOKButOverrun,
        eOperationCancelled,
        eOverrunCheck,
        eR8Overrun,
        eRecipeRenewed,
        eSTPRemix,
        eScaleBusy,
        eStopped,
        // names the callers use for the same values
        eWaiting = WaitingStart,
        WAITING = WaitingStart,
        eInProgress = Dispensing,
        Dispensed = Completed,
        TerminatedOk = Completed,
        eSuccess = Completed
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
        Completed,
        // values the callers use
        Aborted,
        AspirationTimeout,
        Canceled,
        ClosureTimeout,
        Dispensed,
        DispensedMaxAttempts,
        DispensedOverFlow,
        DispensedUnderFlow,
        DispenserCanSensorCheck,
        DispenserCapSensorCheck,
        DispenserReady,
        DispensingError_ConnectionNotAvailable,
        DispensingError_DeviceCommunicationError,
        DispensingError_EmptySupply,
        DispensingError_LinkError,
        DispensingError_PreviousDispenseWasNotRetired,
        DispensingError_UnknownHardwareError,
        DispensingInProgress,
        Error,
        ExecutingNetworkCommand,
        FastFilling,
        Finalization,
        Finish_Empty,
        Finish_Empty_Minus,
        Finish_Empty_Minus_Adjust,
        Finish_Minus,
        Finish_Minus_Adjust,
        Finish_Ok,
        Finish_Plus,
        Finish_Plus_Adjust,
        GenericError,
        Initializing,
        InterruptedByScaleFault,
        InterruptedByTareError,
        NoDispenseRunning,
        NotDispensedMaxAttempts,
        NotInitialized,
        Null,
        Ok,
        OperationError,
        OverpressionStandby,
        PressStew,
        Processed,
        PumpsMotion,
        Purged,
        ReadyForDispensing,
        RefillNeeded,
        Remained_More_Colorant,
        Removed,
        Repositioning,
        SpecialWaitMovementOnSlowZone,
        Stand_By,
        StirrerStarting,
        Terminated,
        Timeout,
        Unexpected,
        WaitingForNotification,
        WaitingForUserInteraction,
        WaitingMotionCommand,
        WaitingMotorsStop,
        WaitingMoveFromPosition,
        WaitingMoveToPosition,
        WaitingNextCommand,
        WaitingRFIDAssociation,
        WaitingValveMovement,
        abortedNotOut,
        abortedOnClose,
        abortedOut,
        completedDiscardedNotOut,
        completedOnClose,
        completedOut,
        discardedAffectedFromAbortNotOutOnClose,
        dispensing,
        doneJustDispensed,
        eCIRRecalculation,
        eError,
        eErrorNoFlow,
        eFailed,
        eIncomplete,
        eNothingToDispense,
        eOKButOverrun,
        eOverrunCheckError,
        ePaused,
        ePumpsStopBadMixture,
        eQuantityAlreadyDispensedError,
        eR8OverrunSucces,
        eScaleBusy,
        eStoppedByAdjust,
        eSwitchA,
        failedAlarmNotOut,
        failedAlarmOut,
        failedIvalidActuatorsConf,
        failedNeedToDiscard,
        failedVolTooHigh,
        failedVolTooHighFault,
        failedVolTooLow,
        failedVolTooLowFault,
        forcedNextFormula,
        forcedNextFormulaAbortedOnClose,
        forcedNextFormulaAbortedOut,
        noOperationsToDo,
        partialOut,
        readyToDispense,
        softwareExceptionFault,
        succeed,
        unknown,
        waitingCompletationCommand,
        waitingFormulaEnd,
        // names the callers use for the same values
        eSuccess = Completed,
        CanEmpty = Completed,
        Done = Completed,
        DispensingCompleted = Completed,
        DispensedCompleted = Completed
    }

    /// <summary>
    /// Enumeration for dispensing order
    /// </summary>
    public enum E_DispensingOrder
    {
        VolumetricFirst,
        GravimetricFirst,
        // values the callers use
        Standard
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
        Combined,
        // values the callers use
        Amount,
        GravimetricAndVolumetric,
        GravimetricLimitedToCan,
        GravimetricLimitedToScale,
        Mixed,
        NoLimited,
        NotConfigured,
        NotSet,
        Other,
        Percentage,
        Purge,
        ScaleInZeroVariation,
        SystemConfigured,
        Unknown,
        WithoutFlushing,
        // names the callers use for the same values
        None = Undefined,
        Volume = Volumetric,
        // the driver prepares volumetric items (and the drops calibration's dispense) as limited to the can
        VolumetricLimitedToCan = Volumetric,
        BaseCalibration = Volumetric,
        Weight = Gravimetric
    }

    /// <summary>
    /// Enumeration for fill Up during dispense reservation amount type
    /// </summary>
    public enum E_FillUpDuringDispenseReservationAmountType
    {
        Dynamic,
        Static,
        // values the callers use
        FillUpStaticAmount,
        Volume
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
        ByQuantityDescendent,
        // values the callers use
        OneDispensingCylinderAtTime,
        // names the callers use for the same values
        eDecreasingVolume = ByQuantityDescendent,
        eIncreasingVolume = ByQuantityAscendent,
        eNone = None
    }

    /// <summary>
    /// Enumeration for In Place Can Open Cap Behaviour
    /// </summary>
    public enum E_InPlaceCanOpenCapBehaviour
    {
        BeforePlaceCanRequest,
        AfterPlaceCanRequest,
        // values the callers use
        CAP_OPEN_AFTER,
        CAP_OPEN_BEFORE,
        DoNotOpen,
        LeaveCapUneffected,
        OpenCapBeforeDispense
    }

    /// <summary>
    /// Enumeration for In Production Cap Behaviour
    /// </summary>
    public enum E_InProductionCapBehaviour
    {
        OpenCloseOnce,
        OpenCloseEveryCan,
        // values the callers use
        LEAVE_CAP_IN_TRANSFER_POSITION,
        MOVE_CAP_TO_PARK_POSITION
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
        ToDownSensor,
        // values the callers use
        DO_NOTHING,
        MOVE_TO_PRIMARY_DISPENSING_POSITION,
        MOVE_TO_ZERO_POSITION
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
        AfterInsertCan,
        // values the callers use
        DO_NOTHING,
        ElevatorMovesUp,
        ElevatorNotMovesUp,
        MOVE_ELEVATOR_TO_TOP
    }

    /// <summary>
    /// Enumeration for In Remove Can Close Cap Behaviour
    /// </summary>
    public enum E_InRemoveCanCloseCapBehaviour
    {
        BeforeRemoveCanRequest,
        AfterRemoveCanExecuted,
        // values the callers use
        CAP_CLOSE_AFTER,
        CAP_CLOSE_BEFORE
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
        Undefined,
        // values the callers use
        CanStatusNotStable,
        CommandNotManaged,
        Error,
        ItemNotManaged,
        NoItemsAvailable,
        NoItemsAvailableForMaintenanceSettings,
        OkWithWarning,
        ProductNotEnough,
        Warning,
        WarningCanisterToPurge,
        // names the callers use for the same values
        NotDefined = Undefined,
        OK = Ok,
        AlreadyPrepared = Ok
    }
}
