/*
 * Carries the outcome of a firmware update check, and COM clients read it through
 * ICheckForUpdateFirmwareResultComInterop as five read-only values. The setters are internal, so
 * only code in this assembly, such as CheckForFirmwareUpdate, fills it in.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace HERO_MPUSBDrv
{
    [Guid("0FCCA338-EDCA-E669-965E-E7298764AB38")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CheckForUpdateFirmwareResult : ICheckForUpdateFirmwareResultComInterop
    {
        #region Private variables...
        /// <summary>
        /// Starts as CheckFailed, so a check that stops before reaching a verdict reports failure
        /// without setting anything.
        /// </summary>
        private E_CheckForUpdateFirmwareResult _Result = E_CheckForUpdateFirmwareResult.CheckFailed;
        private string _LatestFirmwareHexFileName = "";
        /// <summary>
        /// Each version starts as a fresh object rather than null, so when the check stops early,
        /// readers see a zero number and release.
        /// </summary>
        private TELREVEXVersion _CurrentVersion = new TELREVEXVersion();
        private TELREVEXVersion _HexFileFirmwareVersion = new TELREVEXVersion();
        private TELREVEXVersion _HardwareVersion = 
            new TELREVEXVersion();

        #endregion

        #region Public properties...
        public E_CheckForUpdateFirmwareResult Result
        {
            get { return _Result; }
            internal set { _Result = value; }
        }

        public string LatestFirmwareHexFileName
        {
            get { return _LatestFirmwareHexFileName; }
            internal set { _LatestFirmwareHexFileName = value; }
        }

        public TELREVEXVersion CurrentVersion
        {
            get { return _CurrentVersion; }
            internal set { _CurrentVersion = value; }
        }

        public TELREVEXVersion HexFileFirmwareVersion
        {
            get { return _HexFileFirmwareVersion; }
            internal set { _HexFileFirmwareVersion = value; }
        }

        public TELREVEXVersion HardwareVersion
        {
            get { return _HardwareVersion; }
            internal set { _HardwareVersion = value; }
        }
        #endregion
    }
}
