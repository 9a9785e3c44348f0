/*
 * Declares the COM-visible interfaces of the driver, each with a fixed Guid that COM clients bind
 * to. ISAETModBusRedirectorComInterop is the main entry point. It covers device handling, register
 * reads and writes by Modbus address, the board version, the firmware update check and the
 * settings of the XML address map. The other interfaces are what the result and version classes
 * expose to COM, some read-only and some with setters.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace HERO_MPUSBDrv
{
    #region ISAETModBusRedirectorComInterop

    [Guid("EAA4CA69-43C3-4615-B69B-E4769454329A")]
    public interface ISAETModBusRedirectorComInterop
    {
        #region MPUSB

        int Instance { get; set; }

        bool IsOpened { get; }

        int GetDeviceCount();

        bool OpenInstance(int pInstance);

        bool Open();

        bool Close();

        bool SaveOnEEProm();

        bool ProgramDevice(string pHexFileFullPath, string pTurnOffDispenserMessage,
            string pTurnOnDispenserMessage,  string pMessageTitle);
        
        #endregion

        #region Redirector

        /// <summary>
        /// Writes take a Modbus address, which the implementation maps through the loaded XML
        /// address list, so LoadFromXML must succeed first or no write is sent.
        /// </summary>
        bool ModBusWriteRegister(int pValue, int pModBusAddress);
        /// <summary>
        /// Takes a double, which allows values above int.MaxValue; negative values return false.
        /// </summary>
        bool ModBusWriteUnsignedRegister(double pValue, int pModBusAddress);

        ModBusReadRegisterResult ModBusReadRegister(int pModBusAddress);
        ModBusReadUnsignedRegisterResult ModBusReadUnsignedRegister(int pModBusAddress);

        /// <summary>
        /// Reads from the board index address stored in the info file, not from a Modbus map entry.
        /// </summary>
        ModBusReadRegisterResult GetBoardIndex();
        GetTELREVEXBoardVersionResult GetBoardVersion();

        /// <summary>
        /// pHexPath is a folder searched for hex files, not the path of a single file.
        /// </summary>
        CheckForUpdateFirmwareResult CheckForFirmwareUpdate(string pHexPath);
        #endregion

        #region Address converter list

        /// <summary>
        /// XML path, property for "_AddressConverter.XMLPath"
        /// </summary>
        string XMLPath { get; set; }

        /// <summary>
        /// XML file name, property for "_AddressConverter.XMLFileName"
        /// </summary>
        string XMLFileName { get; set; }
		
        bool LoadFromXML();

        #endregion
    }
    #endregion

    #region IModBusReadRegisterResultComInterop
    [Guid("E234CA69-43C3-4615-B69B-E4769987329A")]
    public interface IModBusReadRegisterResultComInterop
    {
        bool Successful { get; set; }
        int ResultValue { get; set; }
    }
    #endregion

    #region ISModBusReadUnsignedRegisterResultComInterop
    [Guid("EBB4CA69-43C3-4615-739B-E4778954329A")]
    public interface ISModBusReadUnsignedRegisterResultComInterop
    {
        bool Successful { get; set; }
        double ResultValue { get; set; }
    }
    #endregion

    #region IGetTELREVEXBoardVersionResultComInterop
    [Guid("EBB4C619-4349-6295-B69B-E4DDA454329A")]
    public interface IGetTELREVEXBoardVersionResultComInterop
    {
        bool Successful { get; }
        TELREVEXVersion HardwareVersion { get; }
        TELREVEXVersion FirmwareVersion { get; }
    }
    #endregion

    #region ISAETVersionComInterop
    [Guid("EBB4CA69-4349-4615-B69B-E4769454329A")]
    public interface ISAETVersionComInterop
    {
        byte VersionNumber { get; }
        byte VersionRelease { get; }
        double GetVersion();
        string GetVersionString();

    }
    #endregion

    #region ICheckForUpdateFirmwareResultComInterop
    [Guid("EBB4CA21-4249-4675-B69B-E476AB74329A")]
    public interface ICheckForUpdateFirmwareResultComInterop
    {
        E_CheckForUpdateFirmwareResult Result { get; }

        string LatestFirmwareHexFileName { get; }

        TELREVEXVersion CurrentVersion { get; }

        TELREVEXVersion HexFileFirmwareVersion { get; }

        TELREVEXVersion HardwareVersion { get; }
    }
    #endregion
}
