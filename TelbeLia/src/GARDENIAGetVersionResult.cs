/*
 * Decodes a board's version reply into firmware version, hardware version and board type, taking
 * either a Modbus word list or a USB byte array, and can also stand for several boards at once.
 * FromTelrevexGardeniaReadAreaResult records the transport outcome and then picks a decoder by the
 * reply's communication type. FromTelrevexGardeniaReadAreaResultList builds one child result per
 * reply. Once Boards has entries, the version, hardware, type and communication getters read board
 * 0, while CmdExecuted, SendMsgResult, eResult and RunTimeException are combined from all
 * children. The address properties tell the caller where the 4-byte or 2-word version area is
 * read.
 */
namespace TelbeLia
{
    using HERO_MPUSBDrv;
    using VelvoVex;
    using System;
    using System.Collections.Generic;
using System.Globalization;

    /// <summary>
    /// Version data for one board, or the merged result of several boards when Boards is non-empty.
    /// </summary>
    public class GARDENIAGetVersionResult : GARDENIACmdResult, IGetVersionResult, IVCdmResult, ITelrevexGardeniaReadableArea, IGetTelrevexGardeniaAddress, IGetGARDENIAAddress, IGetTELREVEXAddress
    {
        /// <summary>
        /// These fields hold one board's decoded bytes. On a merged result they keep whatever they
        /// held before, because every getter returns board 0's value instead.
        /// </summary>
        private byte _VersionNumber;
        private byte _VersionRelease;
        private byte _VersionDay;
        private byte _VersionMonth;
        private byte _VersionYear;

        /// <summary>
        /// A result that was never decoded, or whose reply was not Ok, keeps this default. It
        /// therefore reports EUR16V, and IsSimultaneous returns true for it.
        /// </summary>
        private E_TelrevexGardeniaBoardType _BoardType = E_TelrevexGardeniaBoardType.TELREVEX_EUR16V;
        private byte _HardwareVersionNumber;
        private byte _HardwareVersionRelease;
        /// <summary>
        /// The list starts empty, so a new instance acts as a single board. The setter accepts
        /// null, which HasChilds treats the same as an empty list.
        /// </summary>
        private List<GARDENIAGetVersionResult> _Boards = new List<GARDENIAGetVersionResult>();
        /// <summary>
        /// Only the setter changes this field. The decoders read the communication type from the
        /// reply itself and never store it here.
        /// </summary>
        private E_TelrevexGardeniaCommunicationType _CommunicationType = E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB;

        public byte VersionNumber
        {
            get
            {
                if (this.HasChilds)
                {
                    // When merged, the version getters read the first board only. Use
                    // IsAllChildsSameVersion to check that the other boards match.
                    return this._Boards[0].VersionNumber;
                }
                return this._VersionNumber;
            }
            set
            {
                this._VersionNumber = value;
            }
        }

        public byte VersionRelease
        {
            get
            {
                if (this.HasChilds)
                {
                    return this._Boards[0].VersionRelease;
                }
                return this._VersionRelease;
            }
            set
            {
                this._VersionRelease = value;
            }
        }

        public byte VersionDay
        {
            get
            {
                if (this.HasChilds)
                {
                    return this._Boards[0].VersionDay;
                }
                return this._VersionDay;
            }
            set
            {
                this._VersionDay = value;
            }
        }

        public byte VersionMonth
        {
            get
            {
                if (this.HasChilds)
                {
                    return this._Boards[0].VersionMonth;
                }
                return this._VersionMonth;
            }
            set
            {
                this._VersionMonth = value;
            }
        }

        public byte VersionYear
        {
            get
            {
                if (this.HasChilds)
                {
                    return this._Boards[0].VersionYear;
                }
                return this._VersionYear;
            }
            set
            {
                this._VersionYear = value;
            }
        }

        /// <summary>
        /// Reads through the merged-aware getters, so a merged result returns board 0's date. An
        /// invalid date does not throw to the caller: month 13, day 0, or 31 in a 30-day month all
        /// give the default DateTime.
        /// </summary>
        public DateTime GetDate()
        {
            try
            {
                // A two-digit year byte is expanded to a four-digit year by the calendar. Year 0,
                // or an invalid day or month, throws ArgumentOutOfRangeException, which is turned
                // into a default DateTime.
                int year = this.VersionYear;
                if (year > 0)
                {
                    year = CultureInfo.InvariantCulture.Calendar.ToFourDigitYear(year);
                }
                return new DateTime(year, this.VersionMonth, this.VersionDay);
            }
            catch (Exception exception)
            {
                if (exception is ArgumentOutOfRangeException)
                {
                    return new DateTime();
                }
                throw exception;
            }
        }

        /// <summary>
        /// An invalid date falls back to the default DateTime, and ToOADate turns that into 0. A
        /// result of 0 therefore means the date bytes could not form a date.
        /// </summary>
        public long GetDateAsLong()
        {
            try
            {
                DateTime time = this.GetDate();
                // Truncates the OLE Automation date to whole days.
                return (long) time.ToOADate();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// A byte release is at most 255, so PadLeft always yields exactly three digits. For
        /// example, version 3 with release 12 gives the text "3.012", which parses to 3.012.
        /// </summary>
        public double GetVersion()
        {
            try
            {
                NumberFormatInfo info = (NumberFormatInfo) NumberFormatInfo.CurrentInfo.Clone();
                // Uses a "." decimal separator so parsing does not depend on the current culture.
                info.NumberDecimalSeparator = ".";
                // The release is padded to 3 digits so versions compare correctly as numbers. For
                // example, 2.5 becomes 2.005 and 2.50 becomes 2.050, so 2.050 > 2.005.
                return Double.Parse(this.VersionNumber.ToString() + "." + this.VersionRelease.ToString().PadLeft(3, '0'), info);
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// On a merged result this returns board 0's GetVersion. Since the version getters also
        /// read board 0, the value matches GetVersion called on the merged object itself.
        /// </summary>
        public double GetPrimaryBoardVersion()
        {
            try
            {
                NumberFormatInfo currentInfo = (NumberFormatInfo) NumberFormatInfo.CurrentInfo.Clone();
                currentInfo.NumberDecimalSeparator = ".";
                if (this.HasChilds)
                {
                    return this._Boards[0].GetVersion();
                }
                return this.GetVersion();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        public string GetVersionString()
        {
            try
            {
                // The release is not padded here: 2.5 prints as "2.5", while GetVersion returns
                // 2.005.
                return (this.VersionNumber.ToString() + "." + this.VersionRelease.ToString());
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Single-board results pass through to the base value. Merged results ignore the base
        /// value and read every child.
        /// </summary>
        public override bool CmdExecuted
        {
            get
            {
                int i;
                if (!this.HasChilds)
                {
                    return base.CmdExecuted;
                }
                // Trace: with children true, false, true, the step after i = 0 keeps true, and the
                // step after i = 1 stores false, so the condition stops the loop and false is
                // returned. With no children the merged branch is never reached.
                bool allExecuted = true;
                // All boards must have executed. The loop stops at the first false.
                for (i = 0; (i < this._Boards.Count) && allExecuted; allExecuted = this._Boards[i].CmdExecuted, i++)
                {
                }
                return allExecuted;
            }
            // On a merged result the stored base value is written, but the getter ignores it while
            // children exist.
            set
            {
                base.CmdExecuted = value;
            }
        }

        public override bool InDemoMode
        {
            get
            {
                if (!this.HasChilds)
                {
                    return base.InDemoMode;
                }
                // Demo mode is taken from the first board only.
                return this._Boards[0].InDemoMode;
            }
            // As with CmdExecuted, a value set on a merged result only matters again once Boards
            // is empty.
            set
            {
                base.InDemoMode = value;
            }
        }

        public override VelvoVex.SendMessageResult SendMsgResult
        {
            get
            {
                if (!this.HasChilds)
                {
                    return base.SendMsgResult;
                }
                // Returns the first non-Ok board's result, or the first board's result when all
                // are Ok. A failed first board is returned without checking the rest.
                VelvoVex.SendMessageResult result = this._Boards[0].SendMsgResult;
                if (this._Boards[0].eResult == VelvoVex.E_MessageResult.Ok)
                {
                    // Trace with boards Ok, Timeout, Error: board 0 is Ok, then i = 1 replaces the
                    // result with board 1's. The loop condition then fails, so board 1's result is
                    // returned and board 2 is never examined.
                    for (int i = 1; (i < this._Boards.Count) && (result.eResult == VelvoVex.E_MessageResult.Ok); i++)
                    {
                        if (this._Boards[i].eResult != VelvoVex.E_MessageResult.Ok)
                        {
                            result = this._Boards[i].SendMsgResult;
                        }
                    }
                }
                return result;
            }
            set
            {
                // Ignored on a merged result, because the getter derives it from the children.
                if (!this.HasChilds)
                {
                    base.SendMsgResult = value;
                }
            }
        }

        public override VelvoVex.E_MessageResult eResult
        {
            get
            {
                if (!this.HasChilds)
                {
                    return base.eResult;
                }
                // Follows the board chosen by SendMsgResult, so the merged eResult is Ok only when
                // every child is Ok. Otherwise it is the first non-Ok child's result.
                return this.SendMsgResult.eResult;
            }
            set
            {
                base.eResult = value;
            }
        }

        public override Exception RunTimeException
        {
            get
            {
                if (!this.HasChilds)
                {
                    return base.RunTimeException;
                }
                // Comes from the same board SendMsgResult picks. When all boards are Ok, that is
                // board 0's exception.
                return this.SendMsgResult.RunTimeException;
            }
            set
            {
                base.RunTimeException = value;
            }
        }

        /// <summary>
        /// Modbus decoding fills only the number from word 1. The USB decoder fills both number and
        /// release from bytes 0 and 1.
        /// </summary>
        public byte HardwareVersionNumber
        {
            get
            {
                if (this.HasChilds)
                {
                    return this._Boards[0].HardwareVersionNumber;
                }
                return this._HardwareVersionNumber;
            }
            set
            {
                this._HardwareVersionNumber = value;
            }
        }

        public byte HardwareVersionRelease
        {
            get
            {
                if (this.HasChilds)
                {
                    return this._Boards[0].HardwareVersionRelease;
                }
                return this._HardwareVersionRelease;
            }
            set
            {
                this._HardwareVersionRelease = value;
            }
        }

        public E_TelrevexGardeniaCommunicationType CommunicationType
        {
            get
            {
                if (this.HasChilds)
                {
                    return this._Boards[0].CommunicationType;
                }
                return this._CommunicationType;
            }
            set
            {
                this._CommunicationType = value;
            }
        }

        /// <summary>
        /// True for a single-board result and for a merged result with one child, because the
        /// comparison loop starts at index 1. A mismatch on any board stops the loop and gives
        /// false.
        /// </summary>
        public bool IsAllChildsSameVersion
        {
            get
            {
                bool sameVersion;
                try
                {
                    if (!this.HasChilds)
                    {
                        sameVersion = true;
                    }
                    else
                    {
                        bool allSame = true;
                        // Compares each later board with this object's getters, which read board
                        // 0. Board type, firmware version and date are checked; hardware version
                        // is not.
                        for (int i = 1; (i < this._Boards.Count) && allSame; allSame = ((((this.BoardType == this._Boards[i].BoardType) && (this.VersionDay == this._Boards[i].VersionDay)) && ((this.VersionMonth == this._Boards[i].VersionMonth) && (this.VersionNumber == this._Boards[i].VersionNumber))) && (this.VersionRelease == this._Boards[i].VersionRelease)) && (this.VersionYear == this._Boards[i].VersionYear), i++)
                        {
                        }
                        sameVersion = allSame;
                    }
                }
                catch (Exception exception)
                {
                    throw exception;
                }
                return sameVersion;
            }
        }

        public E_TelrevexGardeniaBoardType BoardType
        {
            get
            {
                if (this.HasChilds)
                {
                    return this._Boards[0].BoardType;
                }
                return this._BoardType;
            }
            set
            {
                this._BoardType = value;
            }
        }

        public List<GARDENIAGetVersionResult> Boards
        {
            get
            {
                return this._Boards;
            }
            set
            {
                this._Boards = value;
            }
        }

        /// <summary>
        /// Any child at all, even one, switches every overriding getter to merged mode. Decoders
        /// call Clear on the list to switch back.
        /// </summary>
        public bool HasChilds
        {
            get
            {
                bool hasChilds = false;
                try
                {
                    if (( this._Boards != null) && ( this._Boards.Count > 0))
                    {
                        hasChilds = true;
                    }
                }
                catch
                {
                    hasChilds = false;
                }
                return hasChilds;
            }
        }

        /// <summary>
        /// SMSW03, ARC1216V and PCPPumpDriver give false. On a merged result only board 0's type is
        /// checked.
        /// </summary>
        public bool IsSimultaneous
        {
            get
            {
                try
                {
                    // Only TELREVEX_EUR16V and MSM01 boards count as simultaneous.
                    return ((this.BoardType == E_TelrevexGardeniaBoardType.TELREVEX_EUR16V) || (this.BoardType == E_TelrevexGardeniaBoardType.MSM01));
                }
                catch (Exception exception)
                {
                    throw exception;
                }
            }
        }

        /// <summary>
        /// Uses the same three-digit padding as GetVersion. A Modbus-decoded result always has
        /// release 0, so word 1 equal to 4 gives 4.000.
        /// </summary>
        public double GetHardwareVersion()
        {
            try
            {
                NumberFormatInfo info = (NumberFormatInfo) NumberFormatInfo.CurrentInfo.Clone();
                info.NumberDecimalSeparator = ".";
                return Double.Parse(this.HardwareVersionNumber.ToString() + "." + this.HardwareVersionRelease.ToString().PadLeft(3, '0'), info);
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        public string GetHardwareVersionString()
        {
            try
            {
                return (this.HardwareVersionNumber.ToString() + "." + this.HardwareVersionRelease.ToString());
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// On a merged result this delegates to board 0, which matches what the hardware getters
        /// return anyway.
        /// </summary>
        public double GetPrimaryHardwareVersion()
        {
            try
            {
                NumberFormatInfo currentInfo = (NumberFormatInfo) NumberFormatInfo.CurrentInfo.Clone();
                currentInfo.NumberDecimalSeparator = ".";
                if (this.HasChilds)
                {
                    return this._Boards[0].GetHardwareVersion();
                }
                return this.GetHardwareVersion();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        public bool FromMemoryWordList(MemoryWordList pWordList)
        {
            bool ok = false;
            try
            {
                // Clearing the children first makes this object a single board, so the fields set
                // below are the ones the getters return.
                this._Boards.Clear();
                try
                {
                    // The hardware number is word 1 cast to a byte. A failed read gives 0.
                    this._HardwareVersionNumber =  (byte)pWordList[1].NumericValue;
                }
                catch
                {
                    this._HardwareVersionNumber = 0;
                }
                // Modbus replies carry no hardware release, so it is always 0.
                this._HardwareVersionRelease = 0;
                // A word 1 value of exactly 1 means MSM01. Any other value means SMSW03.
                if (pWordList[1].NumericValue == 1)
                {
                    this._BoardType = E_TelrevexGardeniaBoardType.MSM01;
                }
                else
                {
                    this._BoardType = E_TelrevexGardeniaBoardType.SMSW03;
                }
                // The firmware number is the high byte of word 0, and the release is the low byte.
                this._VersionNumber = pWordList[0].GetMSB();
                this._VersionRelease = pWordList[0].GetLSB();
                ok = true;
            }
            catch
            {
                ok = false;
            }
            return ok;
        }

        public bool FromMPUSBByteArray(MPUSBReadAreaResult pMPUSBResult)
        {
            bool ok = false;
            try
            {
                this._Boards.Clear();
                // Fields are written in order, so a short array that throws partway keeps whatever
                // was already set, such as the hardware bytes and board type.
                this._HardwareVersionNumber = pMPUSBResult.ByteArray[0];
                this._HardwareVersionRelease = pMPUSBResult.ByteArray[1];
                // The board type comes from the hardware version byte range. Below 10 is ARC1216V,
                // 10 to 19 is EUR16V, and 20 or more is the pump driver. For example, 12 gives
                // EUR16V.
                if (pMPUSBResult.ByteArray[0] < 10)
                {
                    this._BoardType = E_TelrevexGardeniaBoardType.TELREVEX_ARC1216V;
                }
                else if (pMPUSBResult.ByteArray[0] < 20)
                {
                    this._BoardType = E_TelrevexGardeniaBoardType.TELREVEX_EUR16V;
                }
                else
                {
                    this._BoardType = E_TelrevexGardeniaBoardType.TELREVEX_PCPPumpDriver;
                }
                // Bytes 2 and 3 hold the firmware version. An array shorter than 4 bytes throws,
                // and the method returns false.
                this._VersionNumber = pMPUSBResult.ByteArray[2];
                this._VersionRelease = pMPUSBResult.ByteArray[3];
                ok = true;
            }
            catch
            {
                ok = false;
            }
            return ok;
        }

        public bool FromTelrevexGardeniaReadAreaResult(TelrevexGardeniaReadAreaResult pReadAreaResult)
        {
            bool ok = false;
            try
            {
                // A non-Ok reply leaves the version, hardware and type fields from any earlier
                // decode in place, since only the transport fields are updated.
                this._Boards.Clear();
                // A non-Ok reply, or an unhandled communication type, still returns true without
                // decoding. Callers must check eResult or CmdExecuted.
                this._SendMsgResult = pReadAreaResult;
                this._eResult = this._SendMsgResult.eResult;
                base._NACKErrorCode = this._SendMsgResult.NackErrorCode;
                this._RunTimeException = this._SendMsgResult.RunTimeException;
                this._CmdExecuted = this._SendMsgResult.eResult == VelvoVex.E_MessageResult.Ok;
                ok = true;
                if (pReadAreaResult.eResult == VelvoVex.E_MessageResult.Ok)
                {
                    switch (pReadAreaResult.CommunicationType)
                    {
                        case E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus:
                            ok = this.FromMemoryWordList(pReadAreaResult.WordList);
                            break;

                        case E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB:
                            ok = this.FromMPUSBByteArray(pReadAreaResult.TelrevexResult);
                            break;
                    }
                }
            }
            catch
            {
                ok = false;
            }
            return ok;
        }

        public bool FromTelrevexGardeniaReadAreaResultList(TelrevexGardeniaReadAreaResultList pReadAreaResultList)
        {
            bool ok = false;
            try
            {
                ok = true;
                // An empty list adds no children and returns true. The object then acts as a
                // single board with its own, possibly stale, fields.
                this._Boards.Clear();
                // One child is added per reply, even when decoding fails, so indices match the
                // list. The return value is false if any decode failed.
                for (int i = 0; i < pReadAreaResultList.Count; i++)
                {
                    // Each child records its own reply's transport result, which the merged
                    // SendMsgResult, eResult and CmdExecuted getters later combine.
                    GARDENIAGetVersionResult item = new GARDENIAGetVersionResult();
                    if (!item.FromTelrevexGardeniaReadAreaResult(pReadAreaResultList[i]))
                    {
                        ok = false;
                    }
                    this._Boards.Add(item);
                }
            }
            catch
            {
                ok = false;
            }
            return ok;
        }

        public override string ToString()
        {
            // Only the firmware version is shown. On a merged result it is board 0's.
            return this.GetVersionString();
        }

        public int ModBusStartingAddress
        {
            get
            {
                // This fixed Modbus address is used as is, not passed through the conversion
                // helper.
                return 0xf3;
            }
        }

        /// <summary>
        /// Two words match what FromMemoryWordList reads: word 0 for the firmware version and word
        /// 1 for the hardware number.
        /// </summary>
        public int ModBusNOfWords
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Returns -1, unlike the counter and status results, whose Modbus address is derived from
        /// this value. Here ModBusStartingAddress does not depend on it.
        /// </summary>
        public int ModBusAECVStartingAddress
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// Both links are reported available, so callers may request the version over Modbus or
        /// over USB.
        /// </summary>
        public bool GARDENIAAvailable
        {
            get
            {
                return true;
            }
        }

        public bool TELREVEXAvailable
        {
            get
            {
                return true;
            }
        }

        public int TELREVEXAddress
        {
            get
            {
                // On the USB link, 4 bytes are read from 0x144: hardware number, hardware release,
                // firmware number and firmware release.
                return 0x144;
            }
        }

        /// <summary>
        /// Four bytes match the indices 0 to 3 that FromMPUSBByteArray reads. A shorter reply makes
        /// that decoder return false.
        /// </summary>
        public int SAETNOfBytes
        {
            get
            {
                return 4;
            }
        }
    }
}
