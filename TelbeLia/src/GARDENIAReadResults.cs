/*
 * Results of reading fixed register areas from GARDENIA boards over ModBus, kept as word lists, or
 * from TELREVEX boards over USB, kept as byte arrays. Each subclass only declares its area's
 * address and length for each link and decodes fields through the shared Value and BoardBit
 * helpers. A negative address marks a link that lacks the area. FromTelrevexGardeniaReadAreaResult
 * fills one result from one board's read. FromTelrevexGardeniaReadAreaResultList fills it from a
 * read of all boards and also keeps each board's words, so pump and level bits can be addressed
 * across boards sixteen at a time.
 */
using System;
using System.Collections.Generic;
using HERO_MPUSBDrv;
using VelvoVex;

namespace TelbeLia
{
    /// <summary>
    /// Base of the board reads that have no result class of their own: keeps the words (ModBus) or
    /// bytes (USB) read, one entry a board when read from every board.
    /// </summary>
    public abstract class GARDENIAReadResultBase : GARDENIACmdResult, ITelrevexGardeniaReadableArea
    {
        /// <summary>
        /// _Words and _Bytes exclude each other: each From method fills one and empties the other,
        /// and Value picks its source by whether _Words has entries.
        /// </summary>
        protected MemoryWordList _Words = new MemoryWordList();
        protected byte[] _Bytes = new byte[0];
        /// <summary>
        /// Holds one word list per board and is filled only by the list read. After a single-board
        /// read it is empty, and BoardBit then treats the data as board 0 alone.
        /// </summary>
        protected List<MemoryWordList> _BoardWords = new List<MemoryWordList>();

        public abstract int ModBusAECVStartingAddress { get; }
        public abstract int ModBusNOfWords { get; }
        public abstract int TELREVEXAddress { get; }
        public abstract int SAETNOfBytes { get; }
        /// <summary>
        /// An area is available on a link only when its address is not negative; the PCP reads give
        /// -1 for ModBus.
        /// </summary>
        public virtual bool GARDENIAAvailable { get { return ModBusAECVStartingAddress >= 0; } }
        public virtual bool TELREVEXAvailable { get { return TELREVEXAddress >= 0; } }
        public int ModBusStartingAddress { get { return GARDENIAModBusAddressConversion.GetModBusStartingAddress(ModBusAECVStartingAddress); } }

        /// <summary>The value of the read, least significant word (ModBus, as MemoryWordList keeps them) or byte (USB) first.</summary>
        protected long Value(int pWord, int pNOfWords)
        {
            long v = 0;
            // Builds the number from the most significant unit down. For example, words [0x0001,
            // 0x0002] read with pWord 0 and two words give 0x0002 << 16 | 0x0001 = 0x20001. With
            // bytes, word k is bytes 2k and 2k+1, low byte first: [0x34, 0x12] gives 0x1234. Any
            // byte past the end of the array reads as 0.
            if (_Words.Count > 0)
                for (int i = pNOfWords - 1; i >= 0; i--) v = (v << 16) | (long)(_Words[pWord + i].NumericValue & 0xFFFF);
            else
                for (int i = 2 * pNOfWords - 1; i >= 0; i--) v = (v << 8) | (2 * pWord + i < _Bytes.Length ? _Bytes[2 * pWord + i] : 0);
            return v;
        }

        public virtual bool FromMemoryWordList(MemoryWordList pWordList)
        {
            // The word list replaces the bytes of any earlier read; a null list returns false.
            _Words = pWordList;
            _Bytes = new byte[0];
            return pWordList != null;
        }

        public virtual bool FromMPUSBByteArray(MPUSBReadAreaResult pMPUSBResult)
        {
            _Words = new MemoryWordList();
            // A result object is required, and a null ByteArray returns false.
            _Bytes = pMPUSBResult.ByteArray;
            return _Bytes != null;
        }

        public bool FromTelrevexGardeniaReadAreaResult(TelrevexGardeniaReadAreaResult pReadAreaResult)
        {
            // The base class takes the message status first. The data are decoded only when the
            // message result is Ok, with the link type choosing word or byte decoding.
            bool ok = FromSendMessageResult(pReadAreaResult);
            if (ok && pReadAreaResult.eResult == E_MessageResult.Ok)
                ok = pReadAreaResult.CommunicationType == E_TelrevexGardeniaCommunicationType.GARDENIA_ModBus
                    ? FromMemoryWordList(pReadAreaResult.WordList) : FromMPUSBByteArray(pReadAreaResult.TelrevexResult);
            return ok;
        }

        /// <summary>Each board's words are kept in BoardWords; the value read is the first board's.</summary>
        public bool FromTelrevexGardeniaReadAreaResultList(TelrevexGardeniaReadAreaResultList pList)
        {
            _BoardWords.Clear();
            bool ok = pList.Count > 0;
            // Walks the boards from last to first, so that after the loop _Words or _Bytes hold
            // board 0's data, which Value reads. Insert(0) keeps BoardWords in board order. An
            // empty list returns false, and a failing board ends the loop early with false.
            for (int i = pList.Count - 1; i >= 0 && ok; i--)
            {
                ok = FromTelrevexGardeniaReadAreaResult(pList[i]);
                // USB bytes are turned into words, so BoardWords has one form for both links.
                _BoardWords.Insert(0, _Words.Count > 0 ? _Words : BytesToWords(_Bytes));
            }
            return ok;
        }

        static MemoryWordList BytesToWords(byte[] pBytes)
        {
            MemoryWordList l = new MemoryWordList();
            // Pairs bytes low first, so [0x34, 0x12] becomes 0x1234; an odd last byte is dropped.
            for (int i = 0; i + 1 < pBytes.Length; i += 2) l.Add(new MemoryWord(pBytes[i] | (pBytes[i + 1] << 8)));
            return l;
        }

        /// <summary>A bit over all boards, 16 a board (pumps or levels).</summary>
        protected bool BoardBit(int pIndex)
        {
            // Bit pIndex lives on board pIndex/16 at bit pIndex%16. For example, index 19 is bit 3
            // of board 1's first word.
            int b = pIndex / 16;
            // After a single-board read only board 0 exists, so indexes of 16 and up give false.
            if (_BoardWords.Count == 0) return ((Value(0, 1) >> (pIndex % 16)) & 1) != 0 && b == 0;
            // A board past the list, or one with no words, reads as false.
            return b < _BoardWords.Count && _BoardWords[b].Count > 0 && ((_BoardWords[b][0].NumericValue >> (pIndex % 16)) & 1) != 0;
        }
    }

    public class GARDENIAGetPumpsStatusWordResult : GARDENIAReadResultBase
    {
        public override int ModBusAECVStartingAddress { get { return 1; } }
        public override int ModBusNOfWords { get { return 2; } }
        public override int TELREVEXAddress { get { return 94; } }
        public override int SAETNOfBytes { get { return 2; } }
        /// <summary>Whether the pump of a circuit (from 1, sixteen a board) is running.</summary>
        public bool GetPumpStatus(int pCircuit) { return BoardBit(pCircuit - 1); }

        public int GetPumpsRunningCount(int pBoardIndex)
        {
            int n = 0;
            // Counts the set bits among one board's sixteen pumps; a board that was not read
            // counts 0.
            for (int i = 0; i < 16; i++) if (BoardBit(pBoardIndex * 16 + i)) n++;
            return n;
        }
    }

    public class GARDENIAGetLevelsStatusWordResult : GARDENIAReadResultBase
    {
        public override int ModBusAECVStartingAddress { get { return 2; } }
        public override int ModBusNOfWords { get { return 2; } }
        public override int TELREVEXAddress { get { return 96; } }
        public override int SAETNOfBytes { get { return 2; } }
        public bool GetLevelStatus(int pCanisterIndex) { return BoardBit(pCanisterIndex); }
    }

    public class GARDENIAGetBoardIndexResult : GARDENIAReadResultBase
    {
        public override int ModBusAECVStartingAddress { get { return 3; } }
        public override int ModBusNOfWords { get { return 2; } }
        public override int TELREVEXAddress { get { return 126; } }
        /// <summary>
        /// Over USB only one byte is read, and Value takes the missing second byte as 0.
        /// </summary>
        public override int SAETNOfBytes { get { return 1; } }
        public int BoardIndex { get { return (int)Value(0, 1); } }
    }

    public class GARDENIAGetActualDispensingCompResult : GARDENIAReadResultBase
    {
        public override int ModBusAECVStartingAddress { get { return 6; } }
        public override int ModBusNOfWords { get { return 2; } }
        public override int TELREVEXAddress { get { return 247; } }
        public override int SAETNOfBytes { get { return 1; } }
        public int ActualDispensingComp { get { return (int)Value(0, 1); } }
    }

    public class GARDENIAGetActualDispensingPumpStepsResult : GARDENIAReadResultBase
    {
        public override int ModBusAECVStartingAddress { get { return 7; } }
        public override int ModBusNOfWords { get { return 2; } }
        public override int TELREVEXAddress { get { return 252; } }
        /// <summary>
        /// Two units, low first, make a 32-bit count that is then cast to int.
        /// </summary>
        public override int SAETNOfBytes { get { return 4; } }
        public int ActualDispensingPumpSteps { get { return (int)Value(0, 2); } }
    }

    public class GARDENIAGetPumpStepsResult : GARDENIAReadResultBase
    {
        public override int ModBusAECVStartingAddress { get { return 136; } }
        /// <summary>
        /// The area holds two words for each of sixteen pumps (32 words, or 64 bytes), so
        /// PumpSteps(3) reads words 4 and 5.
        /// </summary>
        public override int ModBusNOfWords { get { return 32; } }
        public override int TELREVEXAddress { get { return 180; } }
        public override int SAETNOfBytes { get { return 64; } }
        /// <summary>The steps counted by a pump of the board (from 1).</summary>
        public int PumpSteps(int pPumpNumberOnBoard) { return (int)Value(2 * (pPumpNumberOnBoard - 1), 2); }
    }

    /// <summary>PCP reads: only the USB (TELREVEX) boards have them.</summary>
    public abstract class PCPReadJustTelrevexResultBase : GARDENIAReadResultBase
    {
        /// <summary>
        /// -1 makes GARDENIAAvailable false for every PCP result.
        /// </summary>
        public override int ModBusAECVStartingAddress { get { return -1; } }
        public override int ModBusNOfWords { get { return 0; } }
    }

    public class PCPGetFreeBytesResult : PCPReadJustTelrevexResultBase
    {
        public override int TELREVEXAddress { get { return 143; } }
        public override int SAETNOfBytes { get { return 100; } }
        /// <summary>
        /// Returns the stored array itself, which stays empty until a USB read fills it.
        /// </summary>
        public byte[] FreeBytes { get { return _Bytes; } }
    }

    public class PCPGetExtOutputOnMaskResult : PCPReadJustTelrevexResultBase
    {
        public override int TELREVEXAddress { get { return 4; } }
        public override int SAETNOfBytes { get { return 2; } }
        public int ExtOutputOnMask { get { return (int)Value(0, 1); } }
    }

    public class PCPGetCurrentTemperatureResult : PCPReadJustTelrevexResultBase
    {
        public override int TELREVEXAddress { get { return 6; } }
        public override int SAETNOfBytes { get { return 2; } }
        /// <summary>
        /// The cast to short reads the 16-bit value as signed, so raw 0xFFF6 gives -10.
        /// </summary>
        public int CurrentTemperature { get { return (short)Value(0, 1); } }
    }

    public class PCPGetTemperatureReportResult : PCPReadJustTelrevexResultBase
    {
        public override int TELREVEXAddress { get { return 8; } }
        public override int SAETNOfBytes { get { return 6; } }
        /// <summary>
        /// Three signed 16-bit values at words 0, 1 and 2: minimum, maximum, then current.
        /// </summary>
        public int MinTemperature { get { return (short)Value(0, 1); } }
        public int MaxTemperature { get { return (short)Value(1, 1); } }
        public int CurrentTemperature { get { return (short)Value(2, 1); } }
    }

    public class PCPGetCurrentElevatorPositionResult : PCPReadJustTelrevexResultBase
    {
        public override int TELREVEXAddress { get { return 14; } }
        public override int SAETNOfBytes { get { return 4; } }
        public int Steps { get { return (int)Value(0, 2); } }
    }

    public class PCPGetGravimetricReportResult : PCPReadJustTelrevexResultBase
    {
        public override int TELREVEXAddress { get { return 21; } }
        public override int SAETNOfBytes { get { return 16; } }
        /// <summary>Weight dispensed, in the board's weight unit (see GARDENIADefault).</summary>
        public int WeightTotal { get { return (int)Value(0, 2); } }
        /// <summary>
        /// Each total takes two words, so the four totals sit at words 0, 2, 4 and 6 of the 16-byte
        /// area.
        /// </summary>
        public int StepsTotal { get { return (int)Value(2, 2); } }
        public int StepsStartRamp { get { return (int)Value(4, 2); } }
        public int StepsStartDrops { get { return (int)Value(6, 2); } }
    }

    /// <summary>A plain ModBus address and length (IGetGARDENIAAddress).</summary>
    public class GetGARDENIAAddressResult : IGetGARDENIAAddress
    {
        private int _ModBusAECVStartingAddress;
        private int _ModBusNOfWords;

        public GetGARDENIAAddressResult(int pAECVStartingAddress, int pNOfWords)
        {
            // The address is kept as given, and ModBusStartingAddress converts it on every read.
            _ModBusAECVStartingAddress = pAECVStartingAddress;
            _ModBusNOfWords = pNOfWords;
        }

        public int ModBusAECVStartingAddress { get { return _ModBusAECVStartingAddress; } }
        public int ModBusStartingAddress { get { return GARDENIAModBusAddressConversion.GetModBusStartingAddress(_ModBusAECVStartingAddress); } }
        public int ModBusNOfWords { get { return _ModBusNOfWords; } }
    }
}
