/*
 * Turns the reply packet of a board version read into a hardware version and a firmware version.
 * The copying constructor takes over the fields of an MPUSBSendPacketResult and then calls
 * Refresh. Refresh decodes the data bytes and clears Successful when the reply does not have the
 * expected shape. Callers should check Successful before trusting either version.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace HERO_MPUSBDrv
{
    [Guid("098BA3E8-10DA-EE69-965E-E72FFF64DD38")]
    [ClassInterface(ClassInterfaceType.None)]
    public class GetTELREVEXBoardVersionResult : MPUSBSendPacketResult, IGetTELREVEXBoardVersionResultComInterop
    {
        #region Private variables...
        TELREVEXVersion _HardwareVersion = new TELREVEXVersion();
        TELREVEXVersion _FirmwareVersion = new TELREVEXVersion();
        #endregion

        #region Constructors...

        public GetTELREVEXBoardVersionResult() { }

        public GetTELREVEXBoardVersionResult(MPUSBSendPacketResult pSendPacketResult)
        {
            try
            {
                this.Address = pSendPacketResult.Address;
                _Command = pSendPacketResult.Command;
                _DataLenght = pSendPacketResult.DataLenght;
                _Data = pSendPacketResult.Data;
                this.Successful = pSendPacketResult.Successful;
                // Refresh must run after every field is copied, because it reads Successful,
                // DataLenght, Command and Data.
                Refresh();
            }
            catch (Exception ex) { throw ex; }
        }

        #endregion

        #region Public properties...
        public TELREVEXVersion HardwareVersion
        {
            get { return _HardwareVersion; }
        }

        public TELREVEXVersion FirmwareVersion
        {
            get { return _FirmwareVersion; }
        }

        #endregion

        public void Refresh()
        {
            try
            {
                // New objects on each call mean a failed or malformed reply leaves both versions
                // at number 0 and release 0, not at earlier values.
                _HardwareVersion = new TELREVEXVersion();
                _FirmwareVersion = new TELREVEXVersion();

                if (this.Successful)
                {
                    // The reply is four bytes: hardware number and release, then firmware number
                    // and release, so bytes 2, 5, 1, 12 give hardware "2.5" and firmware "1.12".
                    if (this.DataLenght == 4 && this.Command == E_MPUSBCmd.READ)
                    {
                        _HardwareVersion.VersionNumber = this.Data[0];
                        _HardwareVersion.VersionRelease = this.Data[1];
                        _FirmwareVersion.VersionNumber = this.Data[2];
                        _FirmwareVersion.VersionRelease = this.Data[3];
                    }
                    else
                    {
                        this.Successful = false;
                    }
                }
            }
            catch (Exception ex) { throw ex; }
        }

        bool IGetTELREVEXBoardVersionResultComInterop.Successful
        {
            get { return base.Successful; }
        }
    }
}
