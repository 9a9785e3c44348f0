/*
 * Numbering for the TELREVEX board protocol: cap and dispense status codes, and enums that number
 * bits within the board's command, status, alarm, input/output, agitation, FPGA, feature and
 * optional words. None of these enums has the [Flags] attribute, and their values count up from 0
 * rather than doubling. They therefore read as bit positions, where member n stands for the mask 1
 * << n, not the value n. E_SAETIOFlags repeats the input positions of
 * E_TELREVEXPhysicalInputStatusFlags and places its own outputs from 40.
 */
namespace syriRo.Protocol
{
    using System;

    /// <summary>Enum <c>E_CapStatus</c> represents the cap management status</summary>
    public enum E_CapStatus
    {
        /// <summary>
        /// Undefined is 0, so an unset status reads as Undefined.
        /// </summary>
        Undefined = 0,
        Closed = 1,
        Opening = 2,
        Closing = 3,
        Opened = 4,
        StoppedAtMiddlePosition = 5,
        /// <summary>
        /// MiddlePosition is a second name for 5, so ToString on that value may give either name;
        /// compare values.
        /// </summary>
        MiddlePosition = StoppedAtMiddlePosition,
    }

    public enum E_DispensingCompStatus
    {
        NotStarted = 0,
        InProgress = 1,
        /// <summary>
        /// Values 2 to 9 are the interrupted outcomes, so a check of InterruptedByUser &lt;= status
        /// &lt;= InterruptedByUndefinedError catches every interruption, while InProgress (1) and
        /// Complete (10) fall outside it.
        /// </summary>
        InterruptedByUser = 2,
        InterruptedByCanSensor = 3,
        InterruptedByCapSensor = 4,
        InterruptedByGenericAlarm = 5,
        InterruptedByCommunicationTimeout = 6,
        InterruptedByCommunicationError = 7,
        InterruptedByRuntimeError = 8,
        InterruptedByUndefinedError = 9,
        Complete = 10,
    }

    /// <summary>
    /// Bit flags relative to Agitation System
    /// </summary>
    public enum E_TELREVEXAgitationFlags : Int32
    {
        /// <summary>
        /// Used as masks, these values would collide: for example, 1 | 2 gives 3, which is
        /// CmdManualOptionalBoardAgitationGr3. Each member is a position, so AgitationMode is bit 0
        /// with mask 1.
        /// </summary>
        AgitationMode = 0,
        CmdStartManualStdAgitationGr1 = 1,
        CmdStartManualStdAgitationGr2 = 2,
        CmdManualOptionalBoardAgitationGr3 = 3,
        /// <summary>
        /// The command for external output n is at position n + 3, for example
        /// CmdManualAgitationExtOut10 at 13.
        /// </summary>
        CmdManualAgitationExtOut1 = 4,
        CmdManualAgitationExtOut2 = 5,
        CmdManualAgitationExtOut3 = 6,
        CmdManualAgitationExtOut4 = 7,
        CmdManualAgitationExtOut5 = 8,
        CmdManualAgitationExtOut6 = 9,
        CmdManualAgitationExtOut7 = 10,
        CmdManualAgitationExtOut8 = 11,
        CmdManualAgitationExtOut9 = 12,
        CmdManualAgitationExtOut10 = 13,
    }

    /// <summary>
    /// These values are bit indexes running up to 69, which is past the 32 bits of Int32. Use them
    /// as positions, never as mask values.
    /// </summary>
    public enum E_TELREVEXAlarmFlags : Int32
    {
        CanSensorErrorDuringDispense = 0,
        CapOpenErrorDuringDispense = 1,
        TimeOutOpeningCap = 2,
        TimeOutClosingCap = 3,
        TimeOutElevatorUp = 4,
        TimeOutElevatorDown = 5,

        AnalogicInputUnderMinimumThreshold = 6,
        AnalogicInputAboveMaximumThreshold = 7,

        /// <summary>
        /// The blocked bit of pump n is 7 + n, and its level-failure bit below is 31 + n. For pump
        /// 3 that gives 10 and 34.
        /// </summary>
        Pump1Blocked = 8,
        Pump2Blocked = 9,
        Pump3Blocked = 10,
        Pump4Blocked = 11,
        Pump5Blocked = 12,
        Pump6Blocked = 13,
        Pump7Blocked = 14,
        Pump8Blocked = 15,
        Pump9Blocked = 16,
        Pump10Blocked = 17,
        Pump11Blocked = 18,
        Pump12Blocked = 19,
        Pump13Blocked = 20,
        Pump14Blocked = 21,
        Pump15Blocked = 22,
        Pump16Blocked = 23,
        Pump17Blocked = 24,
        Pump18Blocked = 25,
        Pump19Blocked = 26,
        Pump20Blocked = 27,
        Pump21Blocked = 28,
        Pump22Blocked = 29,
        Pump23Blocked = 30,
        Pump24Blocked = 31,

        /// <summary>
        /// Adding 24 to a pump's blocked position gives the same pump's level-failure position, for
        /// example Pump24Blocked 31 to LevelFailureMovingPump24 55.
        /// </summary>
        LevelFailureMovingPump1 = 32,
        LevelFailureMovingPump2 = 33,
        LevelFailureMovingPump3 = 34,
        LevelFailureMovingPump4 = 35,
        LevelFailureMovingPump5 = 36,
        LevelFailureMovingPump6 = 37,
        LevelFailureMovingPump7 = 38,
        LevelFailureMovingPump8 = 39,
        LevelFailureMovingPump9 = 40,
        LevelFailureMovingPump10 = 41,
        LevelFailureMovingPump11 = 42,
        LevelFailureMovingPump12 = 43,
        LevelFailureMovingPump13 = 44,
        LevelFailureMovingPump14 = 45,
        LevelFailureMovingPump15 = 46,
        LevelFailureMovingPump16 = 47,
        LevelFailureMovingPump17 = 48,
        LevelFailureMovingPump18 = 49,
        LevelFailureMovingPump19 = 50,
        LevelFailureMovingPump20 = 51,
        LevelFailureMovingPump21 = 52,
        LevelFailureMovingPump22 = 53,
        LevelFailureMovingPump23 = 54,
        LevelFailureMovingPump24 = 55,

        NoWeightIncreasingDuringGravimetricDispense = 56,

        StdAgitatorGr1ElectricalFault = 57,
        StdAgitatorGr2ElectricalFault = 58,
        Out2OptAgitatorGr3ElectricalFault = 59,
        Out3ElectricalFault = 60,
        Out4ElectricalFault = 61,
        Out5ElectricalFault = 62,

        /// <summary>
        /// CapElectricalFault at 63 is the top bit of a 64-bit word; positions 64 to 69 lie past
        /// it, so no single ulong holds all 70 positions.
        /// </summary>
        CapElectricalFault = 63,
        ElevatorElectricalFault = 64,


        InconsistentCmdGenericAlarm = 65,
        ECUFaultGenericAlarm = 66,
        HWValidationFailed = 67,
        SomeMotorsInOverCurrent = 68,
        FPGAAlarm = 69,
    }

    /// <summary>
    /// Bit flags byte for indicating commands for TELREVEX board.
    /// </summary>
    public enum E_TELREVEXCmdFlags
    {
        /// <summary>
        /// Each member is a position: for example, OpenCap (3) has mask 8 and CloseCap (4) has mask
        /// 16, so they are separate bits of the same word.
        /// </summary>
        StartVolumetricDispense = 0,
        StartGravimetricDispense = 1,
        AbortSW = 2,

        OpenCap = 3,
        CloseCap = 4,

        MoveElevatorUp = 5,
        MoveElevatorDown = 6,
        StartPuncherProcedure = 7,
        ElevatorGoToPosition = 8,

        ResetAgitation = 9,

        ResetAlarms = 10,
        IsCumulativePumpAlarmBlocker = 11,
        IsLevelAlarmBlocker = 12,
        IsAnalogicInputAlarmBlocker = 13,

        ResetInitializationRequired = 14,

        ForceDispenseEnabled = 15,
        AutomaticSync = 16,
    }

    /// <summary>
    /// Flags represents the available optionals that could be installed on a TELREVEX Board.
    /// </summary>
    public enum E_TELREVEXDispenserOptionals
    {
        /// <summary>
        /// The only member is position 0, mask 1.
        /// </summary>
        EightPumpsOptionalBoard = 0,
    }

    /// <summary>
    /// Bit flags byte used by FPGA management.
    /// </summary>
    public enum E_SAETFPGACmdFlags
    {
        /// <summary>
        /// Reset is bit 0 (mask 1) and StartFactoryBitStream is bit 1 (mask 2).
        /// </summary>
        Reset = 0,
        StartFactoryBitStream = 1,
    }

    public enum E_TELREVEXFeaturesFlags
    {
        /// <summary>
        /// The only member is position 0, mask 1.
        /// </summary>
        ExcludeCanSensorInElevatorManagement = 0,
    }

    /// <summary>
    /// Bit flags word with related meaning for input and output physical connections, and related logic status.
    /// </summary>
    public enum E_SAETIOFlags
    {
        /// <summary>
        /// Positions 0 to 35 match E_TELREVEXPhysicalInputStatusFlags name for name and number for
        /// number, so an input index carries over between the two by cast.
        /// </summary>
        ILevelSensor1 = 0,
        ILevelSensor2 = 1,
        ILevelSensor3 = 2,
        ILevelSensor4 = 3,
        ILevelSensor5 = 4,
        ILevelSensor6 = 5,
        ILevelSensor7 = 6,
        ILevelSensor8 = 7,
        ILevelSensor9 = 8,
        ILevelSensor10 = 9,
        ILevelSensor11 = 10,
        ILevelSensor12 = 11,
        ILevelSensor13 = 12,
        ILevelSensor14 = 13,
        ILevelSensor15 = 14,
        ILevelSensor16 = 15,
        ILevelSensor17 = 16,
        ILevelSensor18 = 17,
        ILevelSensor19 = 18,
        ILevelSensor20 = 19,
        ILevelSensor21 = 20,
        ILevelSensor22 = 21,
        ILevelSensor23 = 22,
        ILevelSensor24 = 23,

        /// <summary>
        /// Opened and closed are separate bits, so each cap sensor is read on its own.
        /// </summary>
        ICapOpened = 24,
        ICapClosed = 25,

        ICanSensor = 26,

        IElevatorDownSensor = 27,
        IElevatorUpSensor = 28,
        IElevatorUpCmdButton = 29,
        IElevatorDownCmdButton = 30,

        IElevatorEncoderPhaseB = 31,

        IPuncherSensor = 32,
        IPuncherButton = 33,

        IAvailable1 = 34,
        IElevatorEncoderPhaseA = 35,

        /// <summary>
        /// This is the last input index. Output indexes start at 40.
        /// </summary>
        IAnalogin = 36,

        /// <summary>
        /// No member has 37 to 39, so Enum.IsDefined is false for them. These output numbers differ
        /// from E_TELREVEXPhysicalOutputFlags, where the cap command is 6, so output indexes do not
        /// carry over by cast.
        /// </summary>
        OCap = 40,
        OElevator = 41,
        OOptAgitation = 42,


    }

    public enum E_TELREVEXMotorDirection
    {
        /// <summary>
        /// Implicitly numbered, Forward is 0 and Reverse is 1.
        /// </summary>
        Forward,
        Reverse,
    }

    /// <summary>
    /// Bit flags relative to digital inputs managed on TELREVEX board.
    /// </summary>
    public enum E_TELREVEXPhysicalInputStatusFlags
    {
        /// <summary>
        /// Level sensor n sits at position n - 1, for example ILevelSensor24 at 23. Positions 32 to
        /// 35 lie past 32 bits, so all the inputs need more than one 32-bit word.
        /// </summary>
        ILevelSensor1 = 0,
        ILevelSensor2 = 1,
        ILevelSensor3 = 2,
        ILevelSensor4 = 3,
        ILevelSensor5 = 4,
        ILevelSensor6 = 5,
        ILevelSensor7 = 6,
        ILevelSensor8 = 7,
        ILevelSensor9 = 8,
        ILevelSensor10 = 9,
        ILevelSensor11 = 10,
        ILevelSensor12 = 11,
        ILevelSensor13 = 12,
        ILevelSensor14 = 13,
        ILevelSensor15 = 14,
        ILevelSensor16 = 15,
        ILevelSensor17 = 16,
        ILevelSensor18 = 17,
        ILevelSensor19 = 18,
        ILevelSensor20 = 19,
        ILevelSensor21 = 20,
        ILevelSensor22 = 21,
        ILevelSensor23 = 22,
        ILevelSensor24 = 23,

        ICapOpened = 24,
        ICapClosed = 25,

        ICanSensor = 26,

        IElevatorDownSensor = 27,
        IElevatorUpSensor = 28,
        IElevatorUpCmdButton = 29,
        IElevatorDownCmdButton = 30,

        IElevatorEncoderPhaseB = 31,

        IPuncherSensor = 32,
        IPuncherButton = 33,

        IAvailable1 = 34,
        IElevatorEncoderPhaseA = 35,
    }

    /// <summary>
    /// Bit flags relative to digital outputs managed on TELREVEX board.
    /// </summary>
    public enum E_TELREVEXPhysicalOutputFlags
    {
        /// <summary>
        /// Positions 0 to 15 fill exactly one 16-bit word.
        /// </summary>
        OAgitationGr1 = 0,
        OAgitationGr2 = 1,
        OAgitationGr3 = 2,

        OExt01 = 3,
        OExt02 = 4,
        OExt03 = 5,

        OCapCmd = 6,
        OCapDirection = 7,

        OElevatorCmd = 8,
        OElevatorDirection = 9,
        IIAlarm = 10,
        OCircuitBoardActive = 11,
        OAlarmsPage = 12,
        OTimersPagVolumetricControlWordeNum = 13,
        ODispensePage = 14,
        OAdcChannel = 15,
    }

    /// <summary>
    /// Bit flags indicating the status of TELREVEX board.
    /// </summary>
    public enum E_TELREVEXStatusFlags
    {
        /// <summary>
        /// Positions 0 to 28 fit in one 32-bit word. External output n in progress is at 4 + n, for
        /// example ExtOut10InProgress at 14.
        /// </summary>
        CanSensorDispenseEnable = 0,
        CapOpenedDispenseEnable = 1,

        AgitationGr1InProgress = 2,
        AgitationGr2InProgress = 3,
        AgitationGr3InProgress = 4,

        ExtOut1InProgress = 5,
        ExtOut2InProgress = 6,
        ExtOut3InProgress = 7,
        ExtOut4InProgress = 8,
        ExtOut5InProgress = 9,
        ExtOut6InProgress = 10,
        ExtOut7InProgress = 11,
        ExtOut8InProgress = 12,
        ExtOut9InProgress = 13,
        ExtOut10InProgress = 14,

        CapOpening = 15,
        CapClosing = 16,

        ElevatorMovingUp = 17,
        ElevatorMovingDown = 18,

        PuncherProcedureInProgress = 19,
        PuncherProcedureCompleted = 20,

        ElevatorGoToProcedureInProgress = 21,

        AtLeastOnePumpWorking = 22,

        VolumetricDispensing = 23,
        GravimetricDispensing = 24,

        InitializationRequired = 25,

        CumulativeBlockingAlarms = 26,

        DispenseTerminated = 27,

        GravimetricReportNotOkForCombined = 28,
    }
}
