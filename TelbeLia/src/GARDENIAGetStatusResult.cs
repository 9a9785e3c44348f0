/*
 * Decodes a dispenser status reply into a 32-flag status word, derived alarm flags and a single
 * status code, and can also stand for several boards at once. A single reply goes through
 * FromTelrevexGardeniaReadAreaResult, whose decoders feed the StatusWord setter; that setter
 * unpacks the flags and derives the alarms and the status. FromTelrevexGardeniaReadAreaResultList
 * instead fills Boards with one child result per reply. While Boards is non-empty, many getters
 * recompute their values from the children on each read. Every From method clears Boards first,
 * which turns the object back into a single-board result.
 */
namespace TelbeLia
{
    using HERO_MPUSBDrv;
    using VelvoVex;
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class GARDENIAGetStatusResult : GARDENIACmdResult, IGetStatusResult, ITelrevexGardeniaReadableArea, IGetTelrevexGardeniaAddress, IGetGARDENIAAddress, IGetTELREVEXAddress
    {
        private int _Status;
        private int _StatusWord;
        private int _AlarmFlags;
        /// <summary>
        /// Sized from the static counts at construction. The StatusWord and AlarmFlags setters
        /// replace these arrays wholesale.
        /// </summary>
        private bool[] _StatusWordFlag = new bool[FlagCount];
        private bool[] _AlarmFlag = new bool[AlarmFlagCount];
        /// <summary>
        /// Public and writable, so a changed value affects every array built from it later. 32
        /// flags fill the two 16-bit Modbus words read for the status.
        /// </summary>
        public static int FlagCount = 32;
        public static int AlarmFlagCount = 7;
        /// <summary>
        /// Per-board child results. When the list is non-empty, this object acts as an aggregate
        /// and the child-aware getters read from the list. HasChilds treats a null list as having
        /// no children.
        /// </summary>
        private List<GARDENIAGetStatusResult> _Boards = new List<GARDENIAGetStatusResult>();

        public int Status
        {
            get
            {
                // With children, the status is the highest numeric code among the boards, so
                // boards at 2 (cup opening) and 6 (alarm) give 6. Without children, the stored
                // value is returned as is.
                if (this.HasChilds)
                {
                    this._Status = 0;
                    foreach (GARDENIAGetStatusResult result in this.Boards)
                    {
                        if (result.Status > this._Status)
                        {
                            this._Status = result.Status;
                        }
                    }
                }
                return this._Status;
            }
            set
            {
                this._Status = value;
            }
        }

        public string StatusDescription()
        {
            try
            {
                // A status with no matching enum member gives its digits rather than a name, as
                // Enum.ToString does for undefined values.
                return this.StatusEnum.ToString();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        public string AlarmDescription()
        {
            try
            {
                string str = "";
                // Alarm names are matched to flags by position, so the order of E_GARDENIAAlarmFlags
                // must follow the bit order of AlarmFlag. A name beyond AlarmFlagCount would index
                // past the array and throw.
                string[] names = System.Enum.GetNames(typeof(E_GARDENIAAlarmFlags));
                // Reading AlarmFlags first refreshes the alarm array from the boards when this is
                // an aggregate. The names of the set flags are then joined with ", ", and no set
                // flag gives an empty string.
                this._AlarmFlags = this.AlarmFlags;
                for (int i = 0; i < names.Length; i++)
                {
                    if (this.AlarmFlag[i])
                    {
                        if (str != "")
                        {
                            str = str + ", ";
                        }
                        str = str + names[i];
                    }
                }
                return str;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        public int AlarmFlags
        {
            get
            {
                // Aggregate alarms are the bitwise OR of every board's alarms, so an alarm on any
                // board shows here; for example 1 from one board and 4 from another give 5. The
                // bool array is rebuilt from that integer so that both forms agree.
                if (this.HasChilds)
                {
                    this._AlarmFlags = 0;
                    foreach (GARDENIAGetStatusResult result in this.Boards)
                    {
                        this._AlarmFlags |= result.AlarmFlags;
                    }
                    this._AlarmFlag = VelvoVex.Conversion.IntToBoolBitArray(this._AlarmFlags, AlarmFlagCount);
                }
                return this._AlarmFlags;
            }
            set
            {
                // Setting the integer also rebuilds the bool array, but it does not change Status
                // or StatusWord.
                this._AlarmFlags = value;
                this._AlarmFlag = VelvoVex.Conversion.IntToBoolBitArray(this._AlarmFlags, AlarmFlagCount);
            }
        }

        public bool[] AlarmFlag
        {
            get
            {
                if (this.HasChilds)
                {
                    this._AlarmFlags = this.AlarmFlags;
                }
                return this._AlarmFlag;
            }
            set
            {
                // Assigning the array does not update the integer AlarmFlags.
                this._AlarmFlag = value;
            }
        }

        public bool CanSensor
        {
            get
            {
                // Goes through StatusWordFlag, so for an aggregate this is true only if every
                // board reports it, because CanSensor is an AND flag.
                return this.GetStatusWordFlag(E_GARDENIAStatusWordFlags.CanSensor);
            }
        }

        public bool CupSensor
        {
            get
            {
                return this.GetStatusWordFlag(E_GARDENIAStatusWordFlags.CupSensor);
            }
        }

        public override bool CmdExecuted
        {
            get
            {
                int i;
                // An aggregate counts as executed only when every board did. The loop's update
                // clause reads each board in turn and stops at the first false.
                if (!this.HasChilds)
                {
                    return base.CmdExecuted;
                }
                bool allExecuted = true;
                for (i = 0; (i < this._Boards.Count) && allExecuted; allExecuted = this._Boards[i].CmdExecuted, i++)
                {
                }
                return allExecuted;
            }
            set
            {
                // Changes only this object's own value, which the getter ignores while Boards is
                // non-empty.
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
                // With children, demo mode is taken from the first board only.
                return this._Boards[0].InDemoMode;
            }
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
                // Returns the first board's result unless that result is Ok and a later board's is
                // not. In that case the first later non-Ok board is returned, so Ok, Ok, failed,
                // failed gives the third board's result.
                VelvoVex.SendMessageResult result = this._Boards[0].SendMsgResult;
                if (this._Boards[0].eResult == VelvoVex.E_MessageResult.Ok)
                {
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
                if (!this.HasChilds)
                {
                    // Ignored for an aggregate, whose result always comes from its boards.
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
                // For an aggregate, eResult and RunTimeException both come from the same selected
                // board result, so they always describe one board.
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
                return this.SendMsgResult.RunTimeException;
            }
            set
            {
                base.RunTimeException = value;
            }
        }

        public E_GARDENIAStatus StatusEnum
        {
            get
            {
                // Casts the possibly aggregated Status. The setter writes the field directly, and
                // like the Status setter it is overridden on reads while Boards is non-empty.
                return (E_GARDENIAStatus) this.Status;
            }
            set
            {
                this._Status = (int) value;
            }
        }

        public int StatusWord
        {
            get
            {
                try
                {
                    // Combines the children's flags in three ways before packing. AND flags start
                    // true and are cleared by any board that lacks them, first-board flags are
                    // copied from Boards[0], and every other flag starts false and is set if any
                    // board has it. For example, CanSensor set on two of three boards gives false.
                    if (this.HasChilds)
                    {
                        this._StatusWord = 0;
                        for (int j = 0; j < this._StatusWordFlag.Length; j++)
                        {
                            this._StatusWordFlag[j] = IsANDStatusWordFlag(j);
                        }
                        foreach (GARDENIAGetStatusResult result in this.Boards)
                        {
                            // Each board's stored flag array is read directly rather than its
                            // StatusWord. An exception from one board skips that board without
                            // stopping the others.
                            try
                            {
                                for (int i = 0; i < this._StatusWordFlag.Length; i++)
                                {
                                    if (IsANDStatusWordFlag(i))
                                    {
                                        if (!result._StatusWordFlag[i])
                                        {
                                            this._StatusWordFlag[i] = false;
                                        }
                                    }
                                    else if (IsFirstBoardStatusWordFlag(i))
                                    {
                                        // For first-board flags, the value is copied from the
                                        // first board only.
                                        if (object.ReferenceEquals(result, this._Boards[0]))
                                        {
                                            this._StatusWordFlag[i] = result._StatusWordFlag[i];
                                        }
                                    }
                                    else if (result._StatusWordFlag[i])
                                    {
                                        this._StatusWordFlag[i] = true;
                                    }
                                }
                                continue;
                            }
                            catch
                            {
                            }
                        }
                    }
                    // For a single board this repacks the current flag array, so the returned word
                    // follows any array assigned through StatusWordFlag. Any exception leaves the
                    // last stored word.
                    this._StatusWord = VelvoVex.Conversion.BoolBitArrayToInt(this._StatusWordFlag);
                }
                catch
                {
                }
                return this._StatusWord;
            }
            set
            {
                // Unpacks all FlagCount bits, then clears the alarm flags and status and rebuilds
                // them from those bits. Boards is not touched, so on an aggregate these values are
                // replaced on the next read.
                this._StatusWord = value;
                try
                {
                    this._StatusWordFlag = VelvoVex.Conversion.IntToBoolBitArray(this._StatusWord, FlagCount);
                    this._AlarmFlags = 0;
                    this._AlarmFlag = VelvoVex.Conversion.IntToBoolBitArray(this._AlarmFlags, AlarmFlagCount);
                    // Maps status-word bits to alarm positions. These positions must match the
                    // E_GARDENIAAlarmFlags order used by AlarmDescription.
                    if (this.GetStatusWordFlag(E_GARDENIAStatusWordFlags.CupCanSensorAlarm))
                    {
                        this._AlarmFlag[0] = true;
                    }
                    if (this.GetStatusWordFlag(E_GARDENIAStatusWordFlags.DispenserInStop))
                    {
                        this._AlarmFlag[1] = true;
                    }
                    if (this.GetStatusWordFlag(E_GARDENIAStatusWordFlags.TimeOutClosingCupAlarm))
                    {
                        this._AlarmFlag[4] = true;
                    }
                    if (this.GetStatusWordFlag(E_GARDENIAStatusWordFlags.TimeOutElevatorDownAlarm))
                    {
                        this._AlarmFlag[5] = true;
                    }
                    if (this.GetStatusWordFlag(E_GARDENIAStatusWordFlags.TimeOutElevatorUpAlarm))
                    {
                        this._AlarmFlag[3] = true;
                    }
                    if (this.GetStatusWordFlag(E_GARDENIAStatusWordFlags.TimeOutOpeningCupAlarm))
                    {
                        this._AlarmFlag[2] = true;
                    }
                    if (this.GetStatusWordFlag(E_GARDENIAStatusWordFlags.GravimetricDispensingAlarm))
                    {
                        this._AlarmFlag[6] = true;
                    }
                    this._AlarmFlags = VelvoVex.Conversion.BoolBitArrayToInt(this._AlarmFlag);
                    // The status checks run in order and a later match overwrites an earlier one,
                    // so the priority is 1, 2, 3, 4, 5, then 7, and any alarm forces 6. For
                    // example, CupOpening plus AutomaticDosing gives 5, and adding DispenserInStop
                    // gives 6. With no matching flag the status stays 0.
                    this._Status = 0;
                    if (this.GetStatusWordFlag(E_GARDENIAStatusWordFlags.CupClosing))
                    {
                        this._Status = 1;
                    }
                    if (this.GetStatusWordFlag(E_GARDENIAStatusWordFlags.CupOpening))
                    {
                        this._Status = 2;
                    }
                    if (this.GetStatusWordFlag(E_GARDENIAStatusWordFlags.ElevatorMovingUp))
                    {
                        this._Status = 3;
                    }
                    if (this.GetStatusWordFlag(E_GARDENIAStatusWordFlags.ElevatorMovingDown))
                    {
                        this._Status = 4;
                    }
                    if (this.GetStatusWordFlag(E_GARDENIAStatusWordFlags.AutomaticDosing))
                    {
                        this._Status = 5;
                    }
                    if (this.GetStatusWordFlag(E_GARDENIAStatusWordFlags.GravimetricDosing))
                    {
                        this._Status = 7;
                    }
                    if (this._AlarmFlags > 0)
                    {
                        this._Status = 6;
                    }
                }
                catch (Exception exception)
                {
                    throw exception;
                }
            }
        }

        public List<GARDENIAGetStatusResult> Boards
        {
            get
            {
                // Returns the live list, so a caller that adds or removes boards switches this
                // object between single-board and aggregate behaviour.
                return this._Boards;
            }
            set
            {
                this._Boards = value;
            }
        }

        public bool HasChilds
        {
            get
            {
                // True only for a non-null list with at least one board.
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

        public bool[] StatusWordFlag
        {
            get
            {
                if (this.HasChilds)
                {
                    // For an aggregate, reading StatusWord first refreshes the flag array from the
                    // boards.
                    this._StatusWord = this.StatusWord;
                }
                return this._StatusWordFlag;
            }
            set
            {
                this._StatusWordFlag = value;
            }
        }

        public bool GetAlarmFlag(E_GARDENIAAlarmFlags pIndex)
        {
            try
            {
                // Reads through AlarmFlag, so aggregate alarms are refreshed first. An enum value
                // at or above AlarmFlagCount throws IndexOutOfRangeException.
                return this.AlarmFlag[(int) pIndex];
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        public bool GetStatusWordFlag(E_GARDENIAStatusWordFlags pIndex)
        {
            try
            {
                // Also aggregate-aware. The enum value is used directly as the array index, so it
                // must be below FlagCount.
                return this.StatusWordFlag[(int) pIndex];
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
                // Clears the children, then keeps only the low 24 bits before decoding, so
                // 0x12345678 is decoded as 0x345678.
                this._Boards.Clear();
                int pValue = (int) pWordList.UnsignedNumericValue;
                this.StatusWord = pValue & 0xffffff;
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
                // Reads the whole byte array as one integer and forces bit 0x800 on before
                // decoding; for example 0x0001 becomes 0x0801.
                int pValue = pMPUSBResult.GetIntFromSubByteArray(0, pMPUSBResult.ByteArray.Length);
                this.StatusWord = pValue | 0x800;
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
                // Clears the children first so that the decoded word belongs to this object alone.
                // A non-Ok reply still returns true, with only the outcome fields copied and the
                // status fields left as they were. An unrecognised communication type also returns
                // true without decoding.
                this._Boards.Clear();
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
                // Builds one child per reply in list order, so Boards[0] is the first reply and
                // supplies the first-board flags and the demo mode. A child that fails to decode
                // is still added and makes the result false. An empty list leaves no children and
                // returns true, and an exception partway through keeps the boards added so far.
                ok = true;
                this._Boards.Clear();
                for (int i = 0; i < pReadAreaResultList.Count; i++)
                {
                    GARDENIAGetStatusResult item = new GARDENIAGetStatusResult();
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

        public static bool IsANDStatusWordFlag(E_GARDENIAStatusWordFlags pFlagIndex)
        {
            bool isAND = false;
            try
            {
                // These five flags are combined with AND across boards, so they count only when
                // every board reports them.
                if ((((pFlagIndex == E_GARDENIAStatusWordFlags.AutomaticAgitationEnabled) || (pFlagIndex == E_GARDENIAStatusWordFlags.CanSensor)) || ((pFlagIndex == E_GARDENIAStatusWordFlags.CupSensor) || (pFlagIndex == E_GARDENIAStatusWordFlags.Presence24Vdc))) || (pFlagIndex == E_GARDENIAStatusWordFlags.CupOpenedSensor))
                {
                    isAND = true;
                }
                else
                {
                    isAND = false;
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
            return isAND;
        }

        public static bool IsANDStatusWordFlag(int pFlagIndex)
        {
            try
            {
                // Casting an int to the enum never throws, so an index with no matching member
                // simply returns false.
                return IsANDStatusWordFlag((E_GARDENIAStatusWordFlags) pFlagIndex);
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        public static bool IsFirstBoardStatusWordFlag(E_GARDENIAStatusWordFlags pFlagIndex)
        {
            bool isFirstBoard = false;
            try
            {
                // These five flags, the four time-out alarms and the temperature sensor, are taken
                // from the first board only. An aggregate's AlarmFlags still ORs every board, so
                // its time-out alarms can differ from these status-word flags.
                if ((((pFlagIndex == E_GARDENIAStatusWordFlags.TimeOutClosingCupAlarm) || (pFlagIndex == E_GARDENIAStatusWordFlags.TimeOutElevatorDownAlarm)) || ((pFlagIndex == E_GARDENIAStatusWordFlags.TimeOutElevatorUpAlarm) || (pFlagIndex == E_GARDENIAStatusWordFlags.TimeOutOpeningCupAlarm))) || pFlagIndex == E_GARDENIAStatusWordFlags.TemperatureSensorDetected)
                {
                    isFirstBoard = true;
                }
                else
                {
                    isFirstBoard = false;
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
            return isFirstBoard;
        }

        public static bool IsFirstBoardStatusWordFlag(int pFlagIndex)
        {
            try
            {
                return IsFirstBoardStatusWordFlag((E_GARDENIAStatusWordFlags) pFlagIndex);
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        public int ModBusStartingAddress
        {
            get
            {
                // The Modbus address is derived from GARDENIA-V address 8 through the conversion
                // helper.
                return GARDENIAModBusAddressConversion.GetModBusStartingAddress(this.ModBusAECVStartingAddress);
            }
        }

        public int ModBusNOfWords
        {
            get
            {
                // Two 16-bit Modbus words carry the 32-bit status word, the same four bytes as
                // SAETNOfBytes.
                return 2;
            }
        }

        public int ModBusAECVStartingAddress
        {
            get
            {
                return 8;
            }
        }

        public override string ToString()
        {
            // Gives the status name, aggregated from the boards when there are any.
            return this.StatusDescription();
        }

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
                return 0;
            }
        }

        public int SAETNOfBytes
        {
            get
            {
                return 4;
            }
        }
    }
}
