/*
 * Declares the two controller communication types, which TelrevexGardeniaDrvList uses to choose
 * between GARDENIAMasterDrv and TELREVEXMasterDrv. It also declares interfaces that describe a
 * memory area by a ModBus start address and word count, and by a TELREVEX address and byte count.
 * The Available flags tell which of the two descriptions applies, and
 * ITelrevexGardeniaWriteableArea adds conversions to each side's write arguments.
 */
using VelvoVex;
using HERO_MPUSBDrv;
using System.Windows.Forms;
using SelbeBex;

namespace TelbeLia
{
    #region ------------- ENUMERAZIONI -------------
    /// <summary>
    /// TELREVEX_MPUSB is the only type that never shares a port in TelrevexGardeniaDrvList.
    /// </summary>
    public enum E_TelrevexGardeniaCommunicationType
    {
        GARDENIA_ModBus,
        TELREVEX_MPUSB
    }
    #endregion ------------- ENUMERAZIONI -------------

    #region ------------- INTERFACCE -------------
    public interface ITelrevexGardeniaWriteableArea
    {
        bool GARDENIAAvailable { get; }
        bool TELREVEXAvailable { get; }

        int ModBusStartingAddress { get; }
        int ModBusNOfWords { get; }
        MemoryWordList ToGARDENIAMemoryWordList();

        int TELREVEXAddress { get; }
        int SAETNOfBytes { get; }
        MPUSBWriteAreaArgs ToMPUSBWriteAreaArgs();
    }

    public interface IGetTelrevexGardeniaAddress : IGetGARDENIAAddress, IGetTELREVEXAddress
    {
        bool GARDENIAAvailable { get; }
        bool TELREVEXAvailable { get; }
    }

    public interface IGetGARDENIAAddress
    {
        int ModBusStartingAddress { get; }
        int ModBusNOfWords { get; }
    }

    public interface IGetTELREVEXAddress
    {
        int TELREVEXAddress { get; }
        int SAETNOfBytes { get; }
    }
    #endregion ------------- INTERFACCE -------------
}
