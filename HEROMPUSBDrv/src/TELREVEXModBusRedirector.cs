/*
 * Extends MPUSBDrv with register access by Modbus address. Each call looks the address up in the
 * TELREVEXAddressConverterList, adds the map's offset, builds an MPUSBSendPacketArgs and sends it
 * through the base SendPacket, then turns the reply bytes into a 32-bit value. The map must be
 * loaded with LoadFromXML, after XMLPath and XMLFileName are set, before any Modbus read or write
 * can find an entry. The class also reads the board version from a fixed address and compares it
 * with hex files in a folder to decide whether a firmware update is needed.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace HERO_MPUSBDrv
{
    [Guid("0DB5A3E8-E21A-C769-965E-E72A2064AB38")]
    [ClassInterface(ClassInterfaceType.None)]
    public class TELREVEXModBusRedirector : MPUSBDrv, ISAETModBusRedirectorComInterop
    {
        #region Private Variables...

        /// <summary>
        /// Starts with an empty list and empty path and name, so lookups fail until XMLPath,
        /// XMLFileName and LoadFromXML are used or AddressConverter is replaced.
        /// </summary>
        private TELREVEXAddressConverterList _AddressConverter = new TELREVEXAddressConverterList();
        
        #endregion

        #region Constructors...

        public TELREVEXModBusRedirector() { }

        public TELREVEXModBusRedirector(int pInstance)
        {
            // Only stores the instance number; this constructor opens nothing.
            _Instance = pInstance;
        }

        #endregion

        #region Properties...

        public TELREVEXAddressConverterList AddressConverter
        {
            get { return _AddressConverter; }
            set { _AddressConverter = value; }
        }

        /// <summary>
        /// Writes straight into the current converter list, so replacing AddressConverter
        /// afterwards discards these settings.
        /// </summary>
        public string XMLPath
        {
            get { return _AddressConverter.XMLPath; }
            set { _AddressConverter.XMLPath = value; }
        }

        public string XMLFileName
        {
            get { return _AddressConverter.XMLFileName; }
            set { _AddressConverter.XMLFileName = value; }
        }

        #endregion

        #region Public and Private Methods...

        public bool LoadFromXML()
        {
            bool vRet = false;

            try { vRet = _AddressConverter.LoadAll(); }
            catch { vRet = false; }

            return vRet;
        }

        public GetTELREVEXBoardVersionResult GetBoardVersion()
        {
            GetTELREVEXBoardVersionResult vRet = new GetTELREVEXBoardVersionResult();
            try
            {
                //Send packet
                MPUSBSendPacketArgs SendPacket = new MPUSBSendPacketArgs();
                // The board version is at the fixed board address 0x0144, which AddressesOffset
                // does not shift. Four bytes are read because Refresh accepts only a 4-byte reply.
                SendPacket.Address = 0x0144;
                SendPacket.Command = E_MPUSBCmd.READ;
                SendPacket.DataLenght = 4;

                // If SendPacket throws, vRet stays the empty result and the catch marks it
                // unsuccessful.
                vRet = new GetTELREVEXBoardVersionResult(base.SendPacket(SendPacket));
            }
            catch { vRet.Successful = false; }
            return vRet;
        }

        public CheckForUpdateFirmwareResult CheckForFirmwareUpdate(string pHexPath)
        {
            // Result stays CheckFailed unless every step succeeds and at least one compatible file
            // is found. An empty path, a closed device, a failed version read, a hardware number
            // outside 1 to 19, or no usable file all leave it so.
            CheckForUpdateFirmwareResult vRet = new CheckForUpdateFirmwareResult();

            try
            {
                //Valido il path
                if (pHexPath != "")
                {
                    //Se la device e' aperta posso richiedere la versione
                    if (base.IsOpened)
                    {
                        GetTELREVEXBoardVersionResult vBoardVersion =  GetBoardVersion();
                        if (vBoardVersion.Successful)
                        {
                            vRet.CurrentVersion = vBoardVersion.FirmwareVersion;
                            vRet.HardwareVersion = vBoardVersion.HardwareVersion;

                            string vLatestFile = "";
                            double vLastVersion = 0.0;

                            string[] vPathList = null;

                            // Any other hardware number, including 0, leaves vPathList null and
                            // the result CheckFailed. A missing folder makes Directory.GetFiles
                            // throw, which also ends in CheckFailed.
                            if (vBoardVersion.HardwareVersion.VersionNumber >= 1 && 
                                vBoardVersion.HardwareVersion.VersionNumber < 10)
                            {
                                //Hardware version from 1.xxx to 9.xxx: sequenzial basic card
                                vPathList = Directory.GetFiles(pHexPath, "sequential V*.hex");
                            }
                            else if (vBoardVersion.HardwareVersion.VersionNumber >= 10 && 
                                     vBoardVersion.HardwareVersion.VersionNumber < 20)
                            {
                                //Hardware version from 10.xxx to 19.xxx: simultaneous basic card
                                vPathList = Directory.GetFiles(pHexPath, "simultaneous V*.hex");
                            }

                            if (vPathList != null && vPathList.Length > 0)
                            {
                                for (int i = 0; i < vPathList.Length; i++)
                                {
                                    FileInfo vFileInfo = new FileInfo(vPathList[i]);
                                    


                                    // The version text lies between the first " V" and the first
                                    // ".hex" in the name, e.g. "sequential V2.15.hex" gives
                                    // "2.15".
                                    int vStart = vFileInfo.Name.IndexOf(" V",
                                        StringComparison.OrdinalIgnoreCase);

                                    int vEnd = vFileInfo.Name.IndexOf(".hex", 
                                        StringComparison.OrdinalIgnoreCase);

                                    //Il nuemro di versione puo' avere un separatore di decimali diverso tra le 
                                    //diverse impostazioni nazionali del OS, per cui forzo la virgola.
                                    System.Globalization.NumberFormatInfo vNumberFormat = 
                                        (System.Globalization.NumberFormatInfo)System.Globalization.NumberFormatInfo.CurrentInfo.Clone();
                                    vNumberFormat.NumberDecimalSeparator = ".";

                                    if (vStart >= 0 && vEnd > vStart)
                                    {
                                        string vTmpVersion = vFileInfo.Name.Substring(vStart + 2,
                                            vEnd - (vStart + 2));

                                        //La versione file deve avere il numero di cifre dopo la virgola uguale
                                        //a quello della versione letta dalla elettronica, altrimenti il confronto
                                        //tra i numero porta a risultati sbagliati.
                                        int vSeparator = vTmpVersion.IndexOf(".");
                                        // Pads the release to three digits so the text matches
                                        // GetVersion, e.g. 2.15 becomes 2.015 and 2.5 becomes
                                        // 2.005. A version text without a period throws here,
                                        // which ends the whole check as CheckFailed.
                                        vTmpVersion = vTmpVersion.Substring(0, vSeparator) + "." +
                                            vTmpVersion.Substring(vSeparator + 1, vTmpVersion.Length - 
                                            (vSeparator + 1)).PadLeft(3, '0');

                                        vSeparator = vTmpVersion.IndexOf(".");

                                        if (vSeparator >= 1 && vSeparator < vTmpVersion.Length - 1)
                                        {
                                            double vFileVersion = 0.0;
                                            double vFileVersionHardware = 0.0;

                                            //vFileversion e' la versione nel file
                                            //vFileVersionHardware e' la versione hardware richiesta per il file
                                            try 
                                            { 
                                                // A file rejected by IsCompatibleHardwareVersion, or
                                                // one whose text does not parse, counts as version 0
                                                // and is therefore never chosen below.
                                                vFileVersion = double.Parse(vTmpVersion, vNumberFormat); 

                                                //Devo aggiungere il 10xx.yyy per i software simultanei
                                                vFileVersionHardware = MPUSBConstants.GetHardwareVersion(vFileVersion,
                                                    vBoardVersion.HardwareVersion.GetVersion());
                                                if (!MPUSBConstants.IsCompatibleHardwareVersion(vFileVersionHardware,
                                                    vBoardVersion.HardwareVersion.GetVersion()))
                                                {
                                                    vFileVersion = 0.0;
                                                    vFileVersionHardware = 0.0;
                                                }
                                            }
                                            catch 
                                            { 
                                                vFileVersion = 0.0;
                                                vFileVersionHardware = 0.0;
                                            }

                                            // Keeps the highest version seen; because the test is
                                            // strict, a tie leaves the earlier file in GetFiles
                                            // order.
                                            if (vFileVersion > vLastVersion)
                                            {
                                                vLastVersion = vFileVersion;

                                                //Interpreto la stringa in v.vv
                                                vRet.HexFileFirmwareVersion.VersionNumber = byte.Parse(
                                                    vTmpVersion.Substring(0, vSeparator));

                                                vRet.HexFileFirmwareVersion.VersionRelease = byte.Parse(
                                                    vTmpVersion.Substring(vSeparator + 1, vTmpVersion.Length - 
                                                    (vSeparator + 1)));

                                                vLatestFile = vFileInfo.FullName;
                                            }
                                        }
                                    }
                                }

                                // vLastVersion above zero means at least one file passed. It is
                                // compared with the board firmware's GetVersion, which pads the
                                // release the same way, so file 2.015 against board 2.010 gives
                                // UpdateRequired.
                                if (vLatestFile != "" && vLastVersion > 0.0)
                                {
                                    if (vLastVersion > vBoardVersion.FirmwareVersion.GetVersion())
                                    {
                                        vRet.Result = E_CheckForUpdateFirmwareResult.UpdateRequired;
                                        vRet.LatestFirmwareHexFileName = vLatestFile;
                                    }
                                    else
                                        vRet.Result = E_CheckForUpdateFirmwareResult.CurrentVersionOk;
                                }
                            }
                        }
                    }
                }
            }
            catch { vRet.Result = E_CheckForUpdateFirmwareResult.CheckFailed; }

            return vRet;
        }

        /// <summary>
        /// in caso di eccezione imposto il valore di ritorno a false
        /// </summary>
        /// <param name="pValue"></param>
        /// <param name="pModBusAddress"></param>
        /// <returns></returns>
        public bool ModBusWriteRegister(int pValue, int pModBusAddress)
        {
            // An unknown address makes the lookup show its warning and return null, so nothing is
            // sent and false is returned.
            bool vRet = false;

            try
            {
                //Get TELREVEXAddress
                TELREVEXAddressConverter vTELREVEXAddress = _AddressConverter.GetItemFromGARDENIA(pModBusAddress);

                if (vTELREVEXAddress != null)
                {
                    //Send packet
                    MPUSBSendPacketArgs SendPacket = new MPUSBSendPacketArgs();
                    SendPacket.Command = E_MPUSBCmd.WRITE;
                    // The offset from the info file shifts every mapped board address, e.g.
                    // Address 0x0010 with offset 0x0100 is sent to 0x0110.
                    SendPacket.Address = vTELREVEXAddress.TELREVEX.Address + _AddressConverter.AddressesInfo.AddressesOffset;
                    SendPacket.AddressU = vTELREVEXAddress.TELREVEX.AddressU;
                    SendPacket.DataLenght = vTELREVEXAddress.TELREVEX.DataLenght;

                    SendPacket.RightLenghtDataArray = BitConverter.GetBytes(pValue);

                    // Reversed only when host and device byte orders differ, so the device
                    // receives the four bytes in its own order.
                    if (BitConverter.IsLittleEndian != _IsDeviceLittleEndian)
                    {
                        byte[] tmpByte = SendPacket.RightLenghtDataArray;
                        Array.Reverse(tmpByte);
                        SendPacket.RightLenghtDataArray = tmpByte;
                    }

                    MPUSBSendPacketResult vResult = base.SendPacket(SendPacket);

                    vRet = vResult.Successful;
                }
            }
            catch { vRet = false; }

            return vRet;
        }

        /// <summary>
        /// in caso di eccezione imposto il valore di ritorno a false
        /// </summary>
        /// <param name="pValue"></param>
        /// <param name="pModBusAddress"></param>
        /// <returns></returns>
        public bool ModBusWriteUnsignedRegister(double pValue, int pModBusAddress)
        {
            // Negative values return false without touching the device. Larger values are cast
            // through UInt32 so their bit pattern is kept, e.g. 4294967295 is sent as the int -1,
            // whose four bytes are all 0xFF; fractions are truncated.
            if (pValue >= 0)
                return ModBusWriteRegister((Int32)((UInt32)pValue), pModBusAddress);
            else
                return false;
        }

        /// <summary>
        /// in caso di eccezione imposto il ResultValue a -1 e Successful a False
        /// </summary>
        /// <param name="pModBusAddress">GARDENIA Modbus address</param>
        /// <returns></returns>
        public ModBusReadRegisterResult ModBusReadRegister(int pModBusAddress)
        {
            // A missing map entry shows the lookup's warning, then reading its TELREVEX throws,
            // and the catch returns -1 with Successful false.
            ModBusReadRegisterResult vResult = new ModBusReadRegisterResult();

            try
            {
                //Get TELREVEX Address
                TELREVEXAddressConverter vTELREVEXAddress = _AddressConverter.GetItemFromGARDENIA(pModBusAddress);

                //Read Data
                vResult = this.ReadRegisterFromTELREVEXAddress(vTELREVEXAddress.TELREVEX);
            }
            catch
            {
                vResult.ResultValue = -1;
                vResult.Successful = false;
            }
            
            return vResult;
        }

        public ModBusReadRegisterResult GetBoardIndex()
        {
            // The board index address comes from the info file and still has AddressesOffset
            // added.
            return this.ReadRegisterFromTELREVEXAddress(_AddressConverter.AddressesInfo.BoardIndexAddress, true);
        }

        public ModBusReadRegisterResult ReadRegisterFromTELREVEXAddress(TELREVEXAddress pTELREVEXAddress)
        {
            // The one-argument form always adds AddressesOffset.
            return ReadRegisterFromTELREVEXAddress(pTELREVEXAddress, true);
        }

        /// <summary>
        /// in caso di eccezione imposto il ResultValue a -1 e Successful a False
        /// </summary>
        /// <param name="pTELREVEXAddress">Board part of TELREVEX Address</param>
        /// <param name="pAddOffset">Add the address offset</param>
        /// <returns></returns>
        public ModBusReadRegisterResult ReadRegisterFromTELREVEXAddress(TELREVEXAddress pTELREVEXAddress, bool pAddOffset)
        {
            ModBusReadRegisterResult vResult = new ModBusReadRegisterResult();

            try
            {
                // A null address returns the default result, -1 and unsuccessful, without sending
                // anything.
                if (pTELREVEXAddress != null)
                {
                    //Send packet
                    MPUSBSendPacketArgs SendPacket = new MPUSBSendPacketArgs();
                    SendPacket.Command = E_MPUSBCmd.READ;
                    if (pAddOffset)
                        SendPacket.Address = pTELREVEXAddress.Address + _AddressConverter.AddressesInfo.AddressesOffset;
                    else
                        SendPacket.Address = pTELREVEXAddress.Address;

                    SendPacket.AddressU = pTELREVEXAddress.AddressU;
                    SendPacket.DataLenght = pTELREVEXAddress.DataLenght;

                    MPUSBSendPacketResult vPacketResult = base.SendPacket(SendPacket);

                    if (vPacketResult.Successful)
                    {
                        //Translate value from byte array to integer (32bit)
                        Byte[] vData = new Byte[4];

                        // Copies up to four reply bytes and fills the rest with zeros, e.g. a
                        // 2-byte reply 0x34, 0x12 becomes 0x34, 0x12, 0, 0; bytes beyond the
                        // fourth are dropped.
                        for (int i = 0; i < 4; i++)
                        {
                            if (i < vPacketResult.DataLenght)
                                vData[i] = vPacketResult.Data[i];
                            else
                                vData[i] = 0;
                        }
                        
                        // When byte orders differ, only the received bytes are reversed so the
                        // zero padding stays on the high side, e.g. 0x12, 0x34 becomes 0x34, 0x12,
                        // 0, 0 and reads as 0x1234.
                        if (BitConverter.IsLittleEndian != _IsDeviceLittleEndian)
                        {
                            if (vPacketResult.DataLenght < vData.Length)
                                Array.Reverse(vData, 0, vPacketResult.DataLenght);
                            else
                                Array.Reverse(vData);
                        }

                        // Four bytes with the top bit set give a negative int; all 0xFF gives -1,
                        // the same as the failure value, so only Successful tells them apart.
                        vResult.ResultValue = BitConverter.ToInt32(vData, 0);
                        vResult.Successful = true;
                    }
                    else
                    {
                        vResult.ResultValue = -1;
                        vResult.Successful = false;
                    }
                }
            }
            catch
            {
                vResult.ResultValue = -1;
                vResult.Successful = false;
            }

            return vResult;
        }

        /// <summary>
        /// in caso di eccezione imposto il ResultValue a -1 e Successful a False
        /// </summary>
        /// <param name="pModBusAddress"></param>
        /// <returns></returns>
        public ModBusReadUnsignedRegisterResult ModBusReadUnsignedRegister(int pModBusAddress)
        {
            ModBusReadUnsignedRegisterResult vResult = new ModBusReadUnsignedRegisterResult();

            try
            {
                ModBusReadRegisterResult vBaseResult = this.ModBusReadRegister(pModBusAddress);
                vResult.Successful = vBaseResult.Successful;
                if (vResult.Successful)
                {
                    // In the default unchecked context this reinterprets the int's bits as
                    // unsigned, e.g. -1 becomes 4294967295 and -2 becomes 4294967294.
                    vResult.ResultValue = (UInt32)vBaseResult.ResultValue;
                }
                else
                {
                    vResult.ResultValue = -1;
                }
            }
            catch 
            { 
                vResult.ResultValue = -1;
                vResult.Successful = false; 
            }
            
            return vResult;
        }

        #endregion

        #region Interfaces implementation...

        #region ISAETModBusRedirectorComInterop
        /// <summary>
        /// These explicit interface members forward to MPUSBDrv, so COM clients reach device
        /// handling through this class.
        /// </summary>
        int ISAETModBusRedirectorComInterop.Instance
        {
            get
            {
                return base.Instance;
            }
            set
            {
                base.Instance = value;
            }
        }

        bool ISAETModBusRedirectorComInterop.IsOpened
        {
            get { return base.IsOpened; }
        }

        int ISAETModBusRedirectorComInterop.GetDeviceCount()
        {
            return base.GetDeviceCount();
        }

        bool ISAETModBusRedirectorComInterop.OpenInstance(int pInstance)
        {
            return base.OpenInstance(pInstance);
        }

        bool ISAETModBusRedirectorComInterop.Open()
        {
            return base.Open();
        }

        bool ISAETModBusRedirectorComInterop.Close()
        {
            return base.Close();
        }

        bool ISAETModBusRedirectorComInterop.SaveOnEEProm()
        {
            return base.SaveOnEEProm();
        }

        bool ISAETModBusRedirectorComInterop.ProgramDevice(string pHexFileFullPath, 
            string pTurnOffDispenserMessage, string pTurnOnDispenserMessage, string pMessageTitle)
        {
            return base.ProgramDevice(pHexFileFullPath, pTurnOffDispenserMessage,
            pTurnOnDispenserMessage,  pMessageTitle);
        }

        #endregion

        #endregion
    }
}
