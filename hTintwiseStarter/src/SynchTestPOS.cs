using System;
using System.Collections.Generic;
using HERO_MPUSBDrv;

namespace HERO_SynchTestPOS
{
    public enum E_ReadWriteResult
    {
        Ok,
        Nothing,
        NakDetected,
        NoSyncByte,
        DecryptionFailed,
        PortNotOpen
    }

    /// <summary>
    /// The licence data a TELREVEX board holds (canisters, dispenser type, serial number).
    /// </summary>
    public class SynchTestPOSData
    {
        public int CanistersNumber;
        public int DispenserType;
        public string SerialNumber = "";
    }

    /// <summary>
    /// Reads the dispenser's licence data from the plugged TELREVEX USB boards (through 016's MPUSBDrv).
    /// The boards' licence data area is not known here: a board that opens gives Nothing.
    /// </summary>
    public class SynchTestPOS : IDisposable
    {
        private readonly MPUSBDrv _Drv = new MPUSBDrv();
        private readonly int _CanistersCount;
        private readonly string _SynchDataDir;

        public List<SynchTestPOSData> DataList { get; } = new List<SynchTestPOSData>();
        public int PluggedTELREVEXBoardsCount { get; private set; }

        public SynchTestPOS(int pCanistersCount, string pSynchDataDir)
        {
            _CanistersCount = pCanistersCount;
            _SynchDataDir = pSynchDataDir;
        }

        public bool OpenConnection()
        {
            PluggedTELREVEXBoardsCount = _Drv.GetDeviceCount();
            return true;
        }

        public List<E_ReadWriteResult> Read()
        {
            List<E_ReadWriteResult> cResults = new List<E_ReadWriteResult>();
            DataList.Clear();
            for (int i = 0; i < PluggedTELREVEXBoardsCount; i++)
            {
                cResults.Add(_Drv.OpenInstance(i) ? E_ReadWriteResult.Nothing : E_ReadWriteResult.PortNotOpen);
                DataList.Add(new SynchTestPOSData());
                _Drv.Close();
            }
            return cResults;
        }

        public void Dispose()
        {
            _Drv.Close();
        }
    }
}
