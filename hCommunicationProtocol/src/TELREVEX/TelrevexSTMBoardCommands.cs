/*
 * Defines the numeric codes used when talking to the board: board types, byte-sized command codes,
 * EEPROM section numbers, error codes, and CAN and FPGA command kinds. It also defines status
 * values for a read-CAN queue and its service. Several enums give extra names to one value, so the
 * extra names compare equal to the value they point at.
 */
using velveVex;

namespace hCommunicationProtocol.TELREVEX
{
    #region E_BoardType
    /// <summary>
    /// Values 0, 1 and 2 are the board-type byte that TelrevexSTMGetVersionResult casts into this
    /// enum.
    /// </summary>
    public enum E_BoardType
    {
        Undefined,
        PCPSequential,
        PCPSimultaneous,
        /// <summary>
        /// This name has the same value as PCPSimultaneous, so switches and comparisons treat the
        /// two names as one board type.
        /// </summary>
        TELREVEX_Board_Simultaneous = PCPSimultaneous,
    }
    #endregion

    #region E_TelrevexSTMCmds
    /// <summary>
    /// Backed by byte, so each command code fits in a single byte.
    /// </summary>
    public enum E_TelrevexSTMCmds : byte
    {
        READ_VERSION = 0x00,        // R-VERSION
        READ_RAM = 0x10,            // R-RAM,
        WRITE_RAM = 0x20,           // W-RAM
        SAVE_DATA = 0x30,           // SAVE
        BOOT_EN = 0x40,             // BOOT-EN
        WRITE_CAN = 0x50,           // W-CAN
        READ_CAN = 0x60,            // R-CAN
        FPGA_CMD = 0x70,            // FPGA-CMD
        FPGA_DATA = 0x71, 
        READ_TELREVEX_TEST = 0x80,      // R-TEST
        WRITE_TELREVEX_TEST = 0x90,     // W-TEST
        RESET_BOARD = 0xFF,
    }
    #endregion

    #region E_StmEEPromSections
    /// <summary>
    /// Sections 1–7 each have several names, and All and Broadcast are both 255. Because names
    /// share values, a switch cannot list two names of one value as separate cases. ToString on
    /// such a value may return any of its names.
    /// </summary>
    public enum E_TelrevexSTMEEPromSections : byte
    {
        IOAndAgitation = 1,
        CapAndElevator = 2,
        AnalogInputAndPumps = 3,
        EthernetSettings = 4,
        AnalogDataAndFreeRunningCounter = 5,
        FreeBytes = 6,
        MotorsPowerData = 7,
        // The same sections under the names the callers use
        AA40_MAIN = IOAndAgitation,
        AA40_CAL20V = CapAndElevator,
        AA40_CAL20V1 = AnalogInputAndPumps,
        AA40_CAL40V = EthernetSettings,
        AA40_CAL40V1 = AnalogDataAndFreeRunningCounter,
        AA40_CAL200V = FreeBytes,
        AA40_CAL200V1 = MotorsPowerData,
        Section1 = IOAndAgitation,
        MixerConfigAndCalibration = IOAndAgitation,
        General_TELREVEX_STM_Configurations = CapAndElevator,
        ConfigProducts = AnalogInputAndPumps,
        Setup = AnalogInputAndPumps,
        CONTROLLER_CONFIGURATION = EthernetSettings,
        Sensors = AnalogDataAndFreeRunningCounter,
        DISPENSER_GENERIC_ARGS = AnalogDataAndFreeRunningCounter,
        Dispensing = MotorsPowerData,
        /// <summary>
        /// All refers forward to Broadcast, which C# allows, so it is 255 too.
        /// </summary>
        All = Broadcast,
        Broadcast = 255
    }   
    #endregion

    #region E_TelrevexSTMErrorCode

    /// <summary>
    /// Backed by int, unlike the byte-backed command enum. Ok, OK, NoError and Successful all equal
    /// NormalCompletation, so TelrevexSTMReadAreaResultList.NotOkIndex treats any of them as
    /// success.
    /// </summary>
    public enum E_TelrevexSTMErrorCodes
    {
        NormalCompletation = 0x0000,
        CRCError = 0x0001,
        UnrecognizedCommand = 0x0002,
        DataFormatError = 0x0003,
        NoCommunicationChannel = 0x0004,
        ReplyNotMatch = 0x0005,
        NoAnswerReceived = 0x0006,
        CommunicationLost = 0x0007,
        GenericError = 0x0008,
        SectionOutdated = 0x0009,
        // The same codes under the names the callers use
        Ok = NormalCompletation,
        OK = NormalCompletation,
        NoError = NormalCompletation,
        Successful = NormalCompletation,
        NO_RESPONSE = NoAnswerReceived,
        /// <summary>
        /// Refers forward to RunTimeError, so both names are 0x0FFF.
        /// </summary>
        RuntimeError = RunTimeError,
        RunTimeError = 0x0FFF,
        Undefined = 0xFFFF,
    }
    #endregion

    #region E_CANPacketIdCategory
    public enum E_CanPacketIdCategory : byte
    {
        Status,
        Command
    }


    #endregion

    #region E_ReadCanQueueElementStatus
    public enum E_ReadCanQueueElementStatus
    {
        New =0,
        AddedToQueue,
        WaitingForReply,
        ReplyReadyOnBoard,
        ProperlyManaged,
        FailedForTimedOut
    }
    public enum E_ReadCanServiceStatus
    {
        Undefined = 0,
        ReInitializing,
        ManagingRequests,
        ReadingFlags,
        ReadingData,
    }

    #region E_FPGACMDType
    /// <summary>
    /// No member is 0, so default(E_FPGACMDType) has no name.
    /// </summary>
    public enum E_FPGACMDType : byte
    {
        FPGA_REQ_UPDATE     = 0x01,
        FPGA_ERASE_USER     = 0x02,
        FPGA_CHECK_BUSY     = 0x03,
        FPGA_WRITE_PAGE     = 0x04,
        FPGA_REQ_REINIT     = 0x05,
    }
    #endregion

    #region E_FPGARevisionUpdateStatus
    
    /// <summary>
    /// Derived from the FPGA revision word by TelrevexSTMGetVersionResult.FPGARevisionMode.
    /// </summary>
    public enum E_FPGARevisionMode
    {
        None,
        Failed,
        Factory,
        User
    }
    #endregion
    #endregion

}
