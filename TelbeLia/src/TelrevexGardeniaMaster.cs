using VelvoVex;
using HERO_MPUSBDrv;

namespace TelbeLia
{
    /// <summary>One board's driver in TelrevexGardeniaDrvList: GARDENIAMasterDrv (ModBus RTU) or TELREVEXMasterDrv (USB).</summary>
    public interface ITelrevexGardeniaMasterDrv : IMasterDrv
    {
        E_TelrevexGardeniaCommunicationType CommunicationType { get; }
        TelrevexGardeniaReadAreaResult ReadArea(TelrevexGardeniaReadAreaArgs pReadArea);
        SendMessageResult WriteArea(TelrevexGardeniaWriteAreaArgs pWriteArea);
    }

    /// <summary>A result filled from either board's read.</summary>
    public interface ITelrevexGardeniaReadableArea : IGetTelrevexGardeniaAddress
    {
        bool FromMemoryWordList(MemoryWordList pWordList);
        bool FromMPUSBByteArray(MPUSBReadAreaResult pMPUSBResult);
        bool FromTelrevexGardeniaReadAreaResult(TelrevexGardeniaReadAreaResult pReadAreaResult);
    }

    /// <summary>
    /// AECV addresses count double words; the board's ModBus map holds them from register 1001 on,
    /// two registers each (registers below 1001, such as the version at 243, are used directly).
    /// </summary>
    public static class GARDENIAModBusAddressConversion
    {
        public const int AECVBaseRegister = 1001;

        public static int GetModBusStartingAddress(int pAECVStartingAddress)
        {
            return pAECVStartingAddress < 0 ? pAECVStartingAddress : AECVBaseRegister + 2 * pAECVStartingAddress;
        }

        public static int GetAECVStartingAddress(int pModBusStartingAddress)
        {
            return pModBusStartingAddress < AECVBaseRegister ? -1 : (pModBusStartingAddress - AECVBaseRegister) / 2;
        }
    }
}
