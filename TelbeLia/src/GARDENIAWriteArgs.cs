/*
 * Describes each writable board area as an args object that can be serialized two ways: as double
 * words for the ModBus (GARDENIA) side, and as a byte area for the USB (TELREVEX) side. Each
 * subclass supplies its two addresses, its USB byte count and an ordered Values array. The base
 * turns those values into either form, so the Values order is the wire order. A negative address
 * marks a side where the write does not exist, which makes the PCP args and the two TELREVEX args
 * USB-only. The volumetric component control word packs pump, speed and direction into one int by
 * itself.
 */
using System;
using HERO_MPUSBDrv;
using VelvoVex;

namespace TelbeLia
{
    /// <summary>
    /// Base of the board writes that have no args class of their own: BoardIndex (negative = every
    /// board), the AECV double-word address of the ModBus side, and the byte address of the USB side.
    /// </summary>
    public abstract class GARDENIAWriteArgsBase : ITelrevexGardeniaWriteableArea
    {
        private int _BoardIndex = -1;

        public int BoardIndex { get { return _BoardIndex; } set { _BoardIndex = value; } }

        public abstract int ModBusAECVStartingAddress { get; }
        public abstract int TELREVEXAddress { get; }
        public abstract int SAETNOfBytes { get; }
        /// <summary>
        /// A negative address turns off that side. GARDENIAAvailable gates
        /// ToGARDENIAMemoryWordList, while ToMPUSBWriteAreaArgs does not check TELREVEXAvailable.
        /// </summary>
        public virtual bool GARDENIAAvailable { get { return ModBusAECVStartingAddress >= 0; } }
        public virtual bool TELREVEXAvailable { get { return TELREVEXAddress >= 0; } }
        /// <summary>
        /// Converted from the double-word address by GARDENIAModBusAddressConversion. For USB-only
        /// args the input is -1.
        /// </summary>
        public int ModBusStartingAddress { get { return GARDENIAModBusAddressConversion.GetModBusStartingAddress(ModBusAECVStartingAddress); } }
        /// <summary>
        /// Counted from the built list, so it is 0 whenever the ModBus side is unavailable.
        /// </summary>
        public int ModBusNOfWords { get { return ToGARDENIAMemoryWordList().Count; } }

        /// <summary>The values written, each a double word on ModBus and SAETNOfBytes / count bytes on USB.</summary>
        protected abstract int[] Values { get; }

        /// <summary>
        /// Each value becomes one double word, in Values order. An unavailable side gives an empty
        /// list, not an error.
        /// </summary>
        public virtual MemoryWordList ToGARDENIAMemoryWordList()
        {
            MemoryWordList wML = new MemoryWordList();
            if (GARDENIAAvailable)
                foreach (int v in Values) wML.AddDoubleWord(v);
            return wML;
        }

        public virtual MPUSBWriteAreaArgs ToMPUSBWriteAreaArgs()
        {
            MPUSBWriteAreaArgs wArgs = new MPUSBWriteAreaArgs(TELREVEXAddress, SAETNOfBytes);
            int[] v = Values;
            // Each value gets an equal share of the area by integer division. The agitation time
            // args have 4 bytes and 2 values, so each value takes 2 bytes, at offsets 0 and 2. A
            // byte count that does not divide evenly leaves the trailing bytes unset. An empty
            // Values gives size 0 and no writes.
            int size = v.Length == 0 ? 0 : SAETNOfBytes / v.Length;
            for (int i = 0; i < v.Length; i++) wArgs.SetIntInSubByteArray(v[i], i * size, size);
            return wArgs;
        }
    }

    /// <summary>
    /// The four flags are ORed into one value, each at the bit number held by its
    /// E_GARDENIAAgitationControlWord member. The value goes out as one byte on USB and as a double
    /// word on ModBus.
    /// </summary>
    public class GARDENIAWriteAgitationControlWordArgs : GARDENIAWriteArgsBase
    {
        public bool IsInAutomaticMode, ManualEnabled, AutomaticEnabled, UnlockPumpUtilityEnabled;
        public override int ModBusAECVStartingAddress { get { return 0; } }
        public override int TELREVEXAddress { get { return 92; } }
        public override int SAETNOfBytes { get { return 1; } }
        protected override int[] Values
        {
            get
            {
                return new int[] { (IsInAutomaticMode ? 1 << (int)E_GARDENIAAgitationControlWord.IsInAutomaticMode : 0)
                    | (ManualEnabled ? 1 << (int)E_GARDENIAAgitationControlWord.ManualEnabled : 0)
                    | (AutomaticEnabled ? 1 << (int)E_GARDENIAAgitationControlWord.AutomaticEnabled : 0)
                    | (UnlockPumpUtilityEnabled ? 1 << (int)E_GARDENIAAgitationControlWord.UnlockPumpUtilityEnabled : 0) };
            }
        }
    }

    public class GARDENIAWriteSettingsControlWordArgs : GARDENIAWriteArgsBase
    {
        /// <summary>
        /// Sixteen flags indexed by E_GARDENIASettingsControlWord. An enum value of 16 or more
        /// makes the indexer throw IndexOutOfRangeException.
        /// </summary>
        private bool[] _Flags = new bool[16];
        public bool this[E_GARDENIASettingsControlWord pFlag] { get { return _Flags[(int)pFlag]; } set { _Flags[(int)pFlag] = value; } }
        public override int ModBusAECVStartingAddress { get { return 22; } }
        public override int TELREVEXAddress { get { return 90; } }
        public override int SAETNOfBytes { get { return 2; } }
        /// <summary>
        /// The flags are packed into one int by MemoryWord.GetIntFromBitArray and written as 2
        /// bytes on USB.
        /// </summary>
        protected override int[] Values { get { return new int[] { MemoryWord.GetIntFromBitArray(_Flags) }; } }
    }

    public class GARDENIAWriteAgitationTimeArgs : GARDENIAWriteArgsBase
    {
        public int TimeOnMSec, TimeOffMSec;
        public override int ModBusAECVStartingAddress { get { return 24; } }
        public override int TELREVEXAddress { get { return 84; } }
        public override int SAETNOfBytes { get { return 4; } }
        /// <summary>
        /// On time comes before off time. 4 bytes for 2 values gives each 2 bytes on USB, while
        /// ModBus gets two double words.
        /// </summary>
        protected override int[] Values { get { return new int[] { TimeOnMSec, TimeOffMSec }; } }
    }

    public class GARDENIAWriteManualPumpControlWordArgs : GARDENIAWriteArgsBase
    {
        public int PumpNumberOnBoard;
        public bool PumpMovement;
        public E_GARDENIAMotorDirection Direction;
        public override int ModBusAECVStartingAddress { get { return 27; } }
        public override int TELREVEXAddress { get { return 88; } }
        public override int SAETNOfBytes { get { return 1; } }
        protected override int[] Values
        {
            get
            {
                // Only the low 4 bits of PumpNumberOnBoard pass the mask, so 17 is written as 1.
                // The number is used as given, with no shift from 1-based.
                return new int[] { (PumpNumberOnBoard & 0xF) | (PumpMovement ? 1 << (int)E_GARDENIAManualPumpControlWord.PumpMovement : 0)
                    | (Direction == E_GARDENIAMotorDirection.Reverse ? 1 << (int)E_GARDENIAManualPumpControlWord.PumpDirection : 0) };
            }
        }
    }

    public class GARDENIAWriteManualPumpSpeedArgs : GARDENIAWriteArgsBase
    {
        public int Speed;
        public override int ModBusAECVStartingAddress { get { return 60; } }
        public override int TELREVEXAddress { get { return 86; } }
        public override int SAETNOfBytes { get { return 2; } }
        protected override int[] Values { get { return new int[] { Speed }; } }
    }

    public class TELREVEXWriteRampsStartStopSpeedArgs : GARDENIAWriteArgsBase
    {
        public int AccelerationRamp, DecelerationRamp, StartStopSpeed;
        /// <summary>
        /// ModBus address -1 makes GARDENIAAvailable false, so this write has an empty word list
        /// and exists only on USB. Its 6 bytes are split 2 each across the three values.
        /// </summary>
        public override int ModBusAECVStartingAddress { get { return -1; } }
        public override int TELREVEXAddress { get { return 72; } }
        public override int SAETNOfBytes { get { return 6; } }
        protected override int[] Values { get { return new int[] { AccelerationRamp, DecelerationRamp, StartStopSpeed }; } }
    }

    /// <summary>
    /// Also USB-only, with one 2-byte value.
    /// </summary>
    public class TELREVEXWriteDefaultBoostTimeArgs : GARDENIAWriteArgsBase
    {
        public int DefaultBoostTime;
        public override int ModBusAECVStartingAddress { get { return -1; } }
        public override int TELREVEXAddress { get { return 78; } }
        public override int SAETNOfBytes { get { return 2; } }
        protected override int[] Values { get { return new int[] { DefaultBoostTime }; } }
    }

    /// <summary>One component's control word: pump on the board (Sel0..3), speed (Speed0..11) and direction.</summary>
    public class GARDENIAVolumetricCompControlWord
    {
        /// <summary>
        /// Only the Circuit setter keeps _Circuit, BoardIndex and PumpNumberOnBoard in step.
        /// Writing the two public fields directly leaves Circuit at its old value.
        /// </summary>
        private int _Circuit;
        public int BoardIndex;
        public int PumpNumberOnBoard;
        public int Speed;
        public E_GARDENIAMotorDirection Direction = E_GARDENIAMotorDirection.Forward;

        /// <summary>Circuits count from 1, sixteen a board; the pump on the board counts from 1 too.</summary>
        public int Circuit
        {
            get { return _Circuit; }
            // BoardIndex and PumpNumberOnBoard are derived from the circuit number by
            // GARDENIABoardIndexCircuits.
            set { _Circuit = value; GARDENIABoardIndexCircuits b = new GARDENIABoardIndexCircuits(value); BoardIndex = b.BoardIndex; PumpNumberOnBoard = b.PumpNumberOnBoard; }
        }

        public double SpeedPerc
        {
            // Speed as a percent of GARDENIADefault.MaxSpeed. The setter rounds the scaled value
            // with Math.Round, whose default rounds midpoints to the even integer.
            get { return Speed * 100.0 / GARDENIADefault.MaxSpeed; }
            set { Speed = (int)Math.Round(value * GARDENIADefault.MaxSpeed / 100.0); }
        }

        public int ToMPUSBControlWord()
        {
            // Bits 0..3 hold the 0-based pump (pump 1 gives 0, pump 16 gives 15), bits 4..15 hold
            // the speed capped at 4095, and bit 16 holds reverse. For pump 3, speed 1000, reverse:
            // 2 | 16000 | 65536 = 81538.
            return ((PumpNumberOnBoard - 1) & 0xF) | ((Math.Min(Speed, 0xFFF) & 0xFFF) << 4) | (Direction == E_GARDENIAMotorDirection.Reverse ? 1 << 16 : 0);
        }

        public MemoryWordList ToGARDENIAMemoryWordList()
        {
            MemoryWordList wML = new MemoryWordList();
            // The same packed int as the USB form, as one double word, with no availability check.
            wML.AddDoubleWord(ToMPUSBControlWord());
            return wML;
        }
    }

    /// <summary>PCP writes: only the USB (TELREVEX) boards have them.</summary>
    public abstract class PCPBaseWriteJustTelrevexArgs : GARDENIAWriteArgsBase
    {
        /// <summary>
        /// -1 makes every PCP write USB-only. The default size is 2 bytes per value, and subclasses
        /// with wider values override it.
        /// </summary>
        public override int ModBusAECVStartingAddress { get { return -1; } }
        public override int SAETNOfBytes { get { return 2 * Values.Length; } }
    }

    public class PCPWriteFreeBytesArgs : PCPBaseWriteJustTelrevexArgs
    {
        /// <summary>
        /// One value per byte: 100 bytes over 100 values gives size 1. If the array is replaced,
        /// the byte count follows its length.
        /// </summary>
        public byte[] FreeBytes = new byte[100];
        public override int TELREVEXAddress { get { return 143; } }
        public override int SAETNOfBytes { get { return FreeBytes.Length; } }
        protected override int[] Values { get { return Array.ConvertAll(FreeBytes, b => (int)b); } }
    }

    public class PCPWriteExternalAgitationGroupsTimeArgs : PCPBaseWriteJustTelrevexArgs
    {
        public int[] TimeOnSec = new int[4], TimeOffSec = new int[4];
        public override int TELREVEXAddress { get { return 30; } }
        /// <summary>
        /// Eight values: the four on-times, then the four off-times, at 2 bytes each for 16 bytes
        /// in all.
        /// </summary>
        protected override int[] Values { get { int[] v = new int[8]; TimeOnSec.CopyTo(v, 0); TimeOffSec.CopyTo(v, 4); return v; } }
    }

    public class PCPWritePumpExternalOutputAssociationArgs : PCPBaseWriteJustTelrevexArgs
    {
        public int[] ExternalOutput = new int[16];
        public override int TELREVEXAddress { get { return 46; } }
        /// <summary>
        /// 16 bytes over 16 values gives each output association one byte. Values returns the
        /// ExternalOutput array itself.
        /// </summary>
        public override int SAETNOfBytes { get { return 16; } }
        protected override int[] Values { get { return ExternalOutput; } }
    }

    public class PCPWriteScaleWeightArgs : PCPBaseWriteJustTelrevexArgs
    {
        public int DeviceWeight;
        public bool IsWeightSteady;
        public PCPWriteScaleWeightArgs() { }
        public PCPWriteScaleWeightArgs(int pBoardIndex) { BoardIndex = pBoardIndex; }
        public override int TELREVEXAddress { get { return 62; } }
        public override int SAETNOfBytes { get { return 8; } }
        /// <summary>
        /// Weight, then steadiness as 1 or 0, each taking 4 of the 8 bytes.
        /// </summary>
        protected override int[] Values { get { return new int[] { DeviceWeight, IsWeightSteady ? 1 : 0 }; } }
    }

    /// <summary>A gravimetric dispense on the board's own scale input: speeds, ramps and weights (board unit).</summary>
    public class PCPWriteGravimetricDispenseDataArgs : PCPBaseWriteJustTelrevexArgs
    {
        /// <summary>
        /// Bit n set means pump n on the board takes part. The setters only add bits, so setting a
        /// second primary pump keeps the first one's bit.
        /// </summary>
        private int _PumpMask;
        public uint TotalWeight, ToleratedWeigh, StartRampWeight, StopRampWeight, StartDropsWeight;
        public int StartSpeed, StopRampSpeed, DropSpeed, DropMinSteps, DropWaitingTime, DropSteadyWeightNeededThreshold;
        public int HighSpeedIncreaseMinWeight, HighSpeedIncreaseTimeOutSec, LowSpeedIncreaseMinWeight, LowSpeedIncreaseTimeOutSec;
        /// <summary>
        /// Stays -1 until SetPrimaryPump is called.
        /// </summary>
        public int PrimaryPump = -1;

        public PCPWriteGravimetricDispenseDataArgs() { }
        public PCPWriteGravimetricDispenseDataArgs(int pBoardIndex) { BoardIndex = pBoardIndex; }

        /// <summary>The pump (from 0 on the board) that dispenses; it is also in the pump mask.</summary>
        public void SetPrimaryPump(int pPump) { PrimaryPump = pPump; _PumpMask |= 1 << pPump; }
        /// <summary>A further pump of the same colorant that runs with the primary one.</summary>
        public void SetSecondaryPump(int pPump) { _PumpMask |= 1 << pPump; }
        public int PumpMask { get { return _PumpMask; } }

        /// <summary>Puts the weights in falling order and the speeds within the board's range.</summary>
        public void ValidateData()
        {
            // Limits run from the total downward, each step using the value clamped before it.
            // With TotalWeight 1000, weights of 1200, 1100 and 1500 for start-drops, stop-ramp and
            // start-ramp all end at 1000. Weights of 900, 950 and 800 become 900, 900 and 800.
            ToleratedWeigh = Math.Min(ToleratedWeigh, TotalWeight);
            StartDropsWeight = Math.Min(StartDropsWeight, TotalWeight);
            // A zero StartDropsWeight is read as unset, so StopRampWeight is bounded by
            // TotalWeight instead. The next line treats a zero StopRampWeight the same way.
            StopRampWeight = Math.Min(StopRampWeight, StartDropsWeight == 0 ? TotalWeight : StartDropsWeight);
            StartRampWeight = Math.Min(StartRampWeight, StopRampWeight == 0 ? TotalWeight : StopRampWeight);
            // Speeds are clamped to 0..MaxSpeed. The drop, threshold and timeout fields are left
            // as set.
            StartSpeed = Math.Max(0, Math.Min(StartSpeed, GARDENIADefault.MaxSpeed));
            StopRampSpeed = Math.Max(0, Math.Min(StopRampSpeed, GARDENIADefault.MaxSpeed));
            DropSpeed = Math.Max(0, Math.Min(DropSpeed, GARDENIADefault.MaxSpeed));
        }

        public override int TELREVEXAddress { get { return 100; } }
        /// <summary>
        /// Seventeen values of 4 bytes each.
        /// </summary>
        public override int SAETNOfBytes { get { return 4 * 17; } }
        protected override int[] Values
        {
            get
            {
                // This order is the board layout. The uint weights are cast to int, which in an
                // unchecked context keeps their 32-bit pattern.
                return new int[] { _PumpMask, PrimaryPump, (int)TotalWeight, (int)ToleratedWeigh, (int)StartRampWeight, (int)StopRampWeight, (int)StartDropsWeight,
                    StartSpeed, StopRampSpeed, DropSpeed, DropMinSteps, DropWaitingTime, DropSteadyWeightNeededThreshold,
                    HighSpeedIncreaseMinWeight, HighSpeedIncreaseTimeOutSec, LowSpeedIncreaseMinWeight, LowSpeedIncreaseTimeOutSec };
            }
        }
    }

    public class PCPWriteGravimetricStartDispenseArgs : PCPBaseWriteJustTelrevexArgs
    {
        public bool Enable;
        public PCPWriteGravimetricStartDispenseArgs() { }
        public PCPWriteGravimetricStartDispenseArgs(int pBoardIndex, bool pEnable) { BoardIndex = pBoardIndex; Enable = pEnable; }
        public override int TELREVEXAddress { get { return 120; } }
        public override int SAETNOfBytes { get { return 1; } }
        /// <summary>
        /// One byte: 1 enables, 0 disables.
        /// </summary>
        protected override int[] Values { get { return new int[] { Enable ? 1 : 0 }; } }
    }

    public class PCPWriteGravimetricSuckBackDataArgs : PCPBaseWriteJustTelrevexArgs
    {
        public int SuckBackSteps, SuckBackSpeed, SuckBackWaitingTime;
        public override int TELREVEXAddress { get { return 122; } }
        /// <summary>
        /// 12 bytes over three values, 4 each.
        /// </summary>
        public override int SAETNOfBytes { get { return 12; } }
        protected override int[] Values { get { return new int[] { SuckBackSteps, SuckBackSpeed, SuckBackWaitingTime }; } }
    }

    /// <summary>
    /// Uses the base size of 2 bytes for its one value.
    /// </summary>
    public class PCPWriteExtOutputsControlWordArgs : PCPBaseWriteJustTelrevexArgs
    {
        public int ControlWord;
        public override int TELREVEXAddress { get { return 134; } }
        protected override int[] Values { get { return new int[] { ControlWord }; } }
    }

    public class PCPWriteManualExtOutputArgs : PCPBaseWriteJustTelrevexArgs
    {
        public int OutputMask;
        public override int TELREVEXAddress { get { return 136; } }
        protected override int[] Values { get { return new int[] { OutputMask }; } }
    }

    public class PCPWriteExtGroupsMinTimeOffArgs : PCPBaseWriteJustTelrevexArgs
    {
        public int MinTimeOff;
        public PCPWriteExtGroupsMinTimeOffArgs() { }
        public PCPWriteExtGroupsMinTimeOffArgs(int pMinTimeOff) { MinTimeOff = pMinTimeOff; }
        public override int TELREVEXAddress { get { return 138; } }
        protected override int[] Values { get { return new int[] { MinTimeOff }; } }
    }

    public class PCPWriteTemperatureMaxMinTrhesholdArgs : PCPBaseWriteJustTelrevexArgs
    {
        public int MaxTemperature, MinTemperature;
        public override int TELREVEXAddress { get { return 10; } }
        /// <summary>
        /// Max comes before min, 2 bytes each.
        /// </summary>
        protected override int[] Values { get { return new int[] { MaxTemperature, MinTemperature }; } }
    }

    public class PCPWriteTemperatureReportArgs : PCPBaseWriteJustTelrevexArgs
    {
        public int MaxTemperature, MinTemperature;
        public PCPWriteTemperatureReportArgs() { }
        public PCPWriteTemperatureReportArgs(int pMaxTemperature, int pMinTemperature) { MaxTemperature = pMaxTemperature; MinTemperature = pMinTemperature; }
        public override int TELREVEXAddress { get { return 8; } }
        /// <summary>
        /// Min comes before max here, the reverse of the threshold args.
        /// </summary>
        protected override int[] Values { get { return new int[] { MinTemperature, MaxTemperature }; } }
    }

    public class PCPWriteElevatorEncoderTimeOutArgs : PCPBaseWriteJustTelrevexArgs
    {
        public int TimeOutMSec;
        public override int TELREVEXAddress { get { return 16; } }
        /// <summary>
        /// One 2-byte value, by the base size.
        /// </summary>
        protected override int[] Values { get { return new int[] { TimeOutMSec }; } }
    }

    public class PCPWriteElevatorGoToPositionValueArgs : PCPBaseWriteJustTelrevexArgs
    {
        public int Steps;
        public override int TELREVEXAddress { get { return 18; } }
        /// <summary>
        /// 4 bytes for one value, wider than the base 2; the two elevator step args below do the
        /// same.
        /// </summary>
        public override int SAETNOfBytes { get { return 4; } }
        protected override int[] Values { get { return new int[] { Steps }; } }
    }

    public class PCPWriteElevatorMaxHeightStepsArgs : PCPBaseWriteJustTelrevexArgs
    {
        public int Steps;
        public override int TELREVEXAddress { get { return 22; } }
        public override int SAETNOfBytes { get { return 4; } }
        protected override int[] Values { get { return new int[] { Steps }; } }
    }

    public class PCPWriteElevatorStepsDelayOnCanSensorArgs : PCPBaseWriteJustTelrevexArgs
    {
        public int Steps;
        public override int TELREVEXAddress { get { return 26; } }
        public override int SAETNOfBytes { get { return 4; } }
        protected override int[] Values { get { return new int[] { Steps }; } }
    }
}
