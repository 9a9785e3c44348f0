using VelvoVex;
using ALNONOR_MPUSBDrv;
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
        bool GARDENIAAvailable { get; set; }
        bool TELREVEXAvailable { get; set; }

        int ModBusStartingAddress { get; set; }
        int ModBusNOfWords { get; }
        byte[] ModBusWordsToByteArray();
        MemoryWordList ToGARDENIAMemoryWordList();
        MemoryWordList ToGARDENIAMemoryWordList(int pOffset);
        ModBusWriteAreaArgs ModBusWriteAreaArgs { get; }

        int TELREVEXAddress { get; set; }
        int SAETNOfBytes { get; set; }
        byte[] TelrevexByteArray { get; set; }
        byte[] TELREVEXByteArray { get; }
        MPUSBWriteAreaArgs ToMPUSBWriteAreaArgs();
        MPUSBWriteAreaArgs TelrevexArgs { get; }
    }

    /// <summary>
    /// Adds the flags that say which of the two address sets is meaningful.
    /// </summary>
    public interface IGetTelrevexGardeniaAddress : IGetGARDENIAAddress, IGetTELREVEXAddress
    {
        bool GARDENIAAvailable { get; set; }
        bool TELREVEXAvailable { get; set; }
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
