/*
 * Holds a board's decoded version reply and derives display strings and feature flags from it.
 * FromTELREVEXByteArray fills the fields from a TelrevexSTMReadAreaResult at fixed offsets 0–13,
 * and SAETNOfBytes reports that length. The getters read only the fields, so until a reply is
 * parsed they show the defaults: zeros and an FPGA revision of -1. The FPGA revision word is split
 * into a 14-bit number and two flag bits, which decide the revision mode and the factory and
 * standard properties. TelrevexSTMReadAreaResultList collects several read results and locates the
 * first one that failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using velveVex;

namespace hCommunicationProtocol.TELREVEX
{
    #region TelrevexSTMGetVersionResult
    public class TelrevexSTMGetVersionResult
    {
        //********************************* Private data
        ILog _Log;

        //********************************* Private fields
        private int _SWMajor;
        private int _SWMinor;
        private int _PCBRevision;
        private int _HWMajor;
        private int _HWMinor;
        private E_BoardType _BoardType;
        /// <summary>
        /// Six zero bytes until a reply is parsed; FromTELREVEXByteArray then replaces the array
        /// with the one read from offsets 6–11.
        /// </summary>
        private byte[] _MACAddress = new byte[6];
        /// <summary>
        /// -1 sets every bit (0xFFFF). Before parsing, this makes FPGARevisionNumber 0x3FFF,
        /// FPGARevisionMode Failed and IsFactory false.
        /// </summary>
        private short _FPGARevision = -1;

        //********************************** Public propoerties
        public TelrevexSTMGetVersionResult()
        {
            // The logger is named after the runtime type and is used only by the feature-flag
            // getters when they catch an exception.
            _Log = LogManager.GetLogger(GetType().Name);
        }

        public int SWMajor { get => _SWMajor; set => _SWMajor = value; }
        public int SWMinor { get => _SWMinor; set => _SWMinor = value; }
        public string SWVersion
        {
            get
            {
                // The minor part is not padded: major 0 and minor 5 give "0.5".
                return _SWMajor.ToString() + "." + _SWMinor.ToString();
            }
        }
        public int PCBRevision { get => _PCBRevision; set => _PCBRevision = value; }
        public string PCBRevisionStr
        {
            get
            {
                string ret="";
                try
                {
                    // A revision of zero or below leaves the string empty.
                    if (_PCBRevision > 0)
                    {
                        // Revision 1 becomes 'A' (64 + 1 = 65), revision 2 becomes 'B', and so on.
                        ret = ((Char)(64 + PCBRevision)).ToString();
                    }
                }
                catch
                {
                    ret = "Err";
                }
                return ret;
            }
        }
        public int HWMajor { get => _HWMajor; set => _HWMajor = value; }
        public int HWMinor { get => _HWMinor; set => _HWMinor = value; }
        public string HWVersion
        {
            get
            {
                return _HWMajor.ToString() + "." + _HWMinor.ToString();
            }
        }
        public E_BoardType BoardType { get => _BoardType; set => _BoardType = value; }
        /// <summary>
        /// The cast accepts any int, so an unknown board byte such as 7 is kept as an unnamed
        /// E_BoardType. Every Has… flag then falls to its default branch and returns false.
        /// </summary>
        public int BoardTypeInt { get => (int)_BoardType; set => BoardType = (E_BoardType)value; }
        public byte[] MACAddress { get => _MACAddress; set => _MACAddress = value; }
        public Int16 FPGARevision { get => _FPGARevision; set => _FPGARevision = value; }

        public Int16 FPGARevisionNumber
        {
            // Keeps the low 14 bits; bits 15 and 14 are read separately by IsFactory and
            // IsMotorControllerStandard. Example: 0x8005 gives 5.
            get=> (Int16)(FPGARevision & (Int16)0x3FFF);
        }

        public bool IsFactory
        {
            // Bit 15 clear means factory. The short is widened to int with sign extension, which
            // keeps bit 15 set for negative words such as -1.
            get=>         ((FPGARevision & 0x8000) == 0)? true:false; 
        }
        public bool IsMotorControllerStandard
        {
            // True when bit 14 of the revision word is clear.
            get => ((FPGARevision & 0x4000) == 0) ? true : false;
        }
        public E_FPGARevisionMode FPGARevisionMode
        {
            get
            {
                // Switches on the masked 14-bit number. 0 gives None, 0x3FFF (all 14 bits set)
                // gives Failed, and any other number is Factory or User depending on bit 15.
                // Example: word 0x0005 gives Factory, while word 0x8005 (short -32763) gives User.
                switch(FPGARevisionNumber)
                {
                    case 0x0000: return E_FPGARevisionMode.None;
                    case 0x3fff:
                    case 0x7fff:
                    case unchecked((Int16)0xBFFF):
                    case unchecked((Int16)0xffff):
                        return E_FPGARevisionMode.Failed;
                    default:
                        {
                            if (IsFactory)
                                return E_FPGARevisionMode.Factory;
                            else
                                return E_FPGARevisionMode.User;                            
                        }
                }
            }
        }

        public bool HasTimers
        {
            get
            {
                bool IsOk = false;
                try
                {
                    switch (BoardType)
                    {
                        // TELREVEX_Board_Simultaneous has the same value, so it also matches this
                        // case.
                        case E_BoardType.PCPSimultaneous:
                            {
                                // Any major version above 0 qualifies; within major 0 the minor
                                // must be at least 11. So 0.10 gives false, while 0.11 and 1.0
                                // give true.
                                if ((SWMajor == 0 && SWMinor >= 11) || SWMajor > 0)
                                    IsOk = true;
                                break;
                            }
                        case E_BoardType.Undefined:
                        case E_BoardType.PCPSequential:
                        default:
                            break;
                    }
                }
                catch (Exception Ex)
                {
                    // Logs the error and reports false instead of throwing.
                    _Log.Error("Runtime error", Ex);
                    IsOk = false;
                }
                return IsOk;
            }
        }

        public bool HasRecirculation
        {
            get
            {
                bool IsOk = false;
                try
                {
                    switch (BoardType)
                    {
                        case E_BoardType.PCPSimultaneous:
                            {
                                // Uses the same firmware threshold (0.11) as HasTimers.
                                if ((SWMajor == 0 && SWMinor >= 11) || SWMajor > 0)
                                    IsOk = true;
                                break;
                            }
                        case E_BoardType.Undefined:
                        case E_BoardType.PCPSequential:
                        default:
                            break;
                    }
                }
                catch (Exception Ex)
                {
                    _Log.Error("Runtime error", Ex);
                    IsOk = false;
                }
                return IsOk;
            }
        }        

        public bool HasPumpsMotorPowerData
        {
            get
            {
                bool IsOk = false;
                try
                {
                    switch (BoardType)
                    {
                        case E_BoardType.PCPSimultaneous:
                            {
                                // Uses the same firmware threshold (0.11) as HasTimers.
                                if ((SWMajor == 0 && SWMinor >= 11) || SWMajor > 0)
                                    IsOk = true;
                                break;
                            }
                        case E_BoardType.Undefined:
                        case E_BoardType.PCPSequential:
                        default:
                            break;
                    }
                }
                catch (Exception Ex)
                {
                    _Log.Error("Runtime error", Ex);
                    IsOk = false;
                }
                return IsOk;
            }
        }        

        public bool HasInOverCurrentMotorsData
        {
            get
            {
                bool IsOk = false;
                try
                {
                    switch (BoardType)
                    {
                        case E_BoardType.PCPSimultaneous:
                            {
                                // The threshold here is 0.12: 0.11 gives false, 0.12 gives true.
                                if ((SWMajor == 0 && SWMinor >= 12) || SWMajor > 0)
                                    IsOk = true;
                                break;
                            }
                        case E_BoardType.Undefined:
                        case E_BoardType.PCPSequential:
                        default:
                            break;
                    }
                }
                catch (Exception Ex)
                {
                    _Log.Error("Runtime error", Ex);
                    IsOk = false;
                }
                return IsOk;
            }
        }

        public bool HasFPGACommands
        {
            get
            {
                bool IsOk = false;
                try
                {
                    switch (BoardType)
                    {
                        case E_BoardType.PCPSimultaneous:
                            {
                                // The threshold here is 0.16: 0.15 gives false, 0.16 and 1.0 give
                                // true.
                                if ((SWMajor == 0 && SWMinor >= 16) || SWMajor > 0)
                                    IsOk = true;
                                break;
                            }
                        case E_BoardType.Undefined:
                        case E_BoardType.PCPSequential:
                        default:
                            break;
                    }
                }
                catch (Exception Ex)
                {
                    _Log.Error("Runtime error", Ex);
                    IsOk = false;
                }
                return IsOk;
            }
        }



        /// <summary>
        /// Reads fixed offsets: bytes 0–4 go one each into the firmware, PCB and hardware fields,
        /// byte 5 into the board type, bytes 6–11 into the MAC address, and bytes 12–13 into the
        /// 16-bit FPGA revision. Any exception returns false, but fields assigned before it keep
        /// their new values, so a short reply can leave the object partly updated.
        /// </summary>
        public bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            bool IsOk;
            try
            {
                _SWMajor = pTELREVEXResult.GetIntFromSubByteArray(0, 1);
                _SWMinor = pTELREVEXResult.GetIntFromSubByteArray(1, 1);
                _PCBRevision = pTELREVEXResult.GetIntFromSubByteArray(2, 1);
                _HWMajor = pTELREVEXResult.GetIntFromSubByteArray(3, 1);
                _HWMinor = pTELREVEXResult.GetIntFromSubByteArray(4, 1);
                // Goes through the BoardTypeInt setter, which casts the value to E_BoardType.
                BoardTypeInt = pTELREVEXResult.GetIntFromSubByteArray(5, 1);
                _MACAddress = pTELREVEXResult.GetSubByteArray(6, 6);
                _FPGARevision = pTELREVEXResult.GetInt16FromSubByteArray(12, 2);
                IsOk = true;
            }
            catch
            {
                IsOk = false;
            }
            return IsOk;
        }
        /// <summary>
        /// Must stay equal to the reply length that FromTELREVEXByteArray reads.
        /// </summary>
        public static int SAETNOfBytes
        {
            get
            {
                // Offsets 12–13 end the layout, so the reply is 14 bytes long.
                return 14;
            }
        }

        public override string ToString()
        {
            // Uses the derived values, so a PCB revision of 0 shows as empty and an unparsed
            // object shows FPGARevisionMode=Failed.
            return string.Format("HardwareVersion={0}, FirmwareVersion={1}, PCBRevision={2}, BoardType={3}, FPGARevisionMode={4}, FPGARevisionNumber={5}",
                HWVersion, SWVersion, PCBRevisionStr, BoardType, FPGARevisionMode, FPGARevisionNumber);
        }
    }
    #endregion

    #region TelrevexSTMReadAreaResultList
    /// <summary>
    /// Extends List so callers can add read results and then ask for the first failure.
    /// </summary>
    public class TelrevexSTMReadAreaResultList : List<TelrevexSTMReadAreaResult>
    {
        public int NotOkIndex
        {
            get
            {
                // FirstOrDefault yields null when every item has NormalCompletation or the list is
                // empty, and IndexOf then returns -1. Otherwise it returns the position of the
                // first failing result.
                return base.IndexOf(this.FirstOrDefault(item => item.ErrorCode != E_TelrevexSTMErrorCodes.NormalCompletation));
            }
        }
    }

    #endregion
}
