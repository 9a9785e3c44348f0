// Stand-in for the TELREVEX STM board as a dispenser: what the board does with its command word
// (RAM 770). It dispenses the volumetric dispense data it holds (847: the pumps' step counters
// take the steps, the dispense is flagged terminated), pours the gravimetric dispense data (1208)
// as the scale weight the driver writes to it (1285) grows, opens and closes the cap, moves the
// elevator with its position and end sensors, clears its alarms, and drives the physical outputs
// OExt01-03 from the agitation word. Every answer comes from its RAM map. Flag n of an area is
// byte n/8, bit n%8.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace TelrevexBoardStandIn
{
    public partial class TelrevexBoard
    {
        public const int CommandWord = 770, LogicalStatus = 453, PhysicalInputs = 457, Alarms = 467, CurrentComp = 477, PumpsData = 478,
            ElevatorPosition = 718, VolumetricData = 847, AgitationWord = 11, PhysicalOutputs = 462, ElevatorTopSteps = 2000,
            GravimetricData = 1208, GravimetricSuckBack = 1260, GravimetricReport = 1269, ScaleWeight = 1285;
        // Command word, logical status, physical input/output, agitation and alarm flags.
        private const int CmdStartVolumetric = 0, CmdStartGravimetric = 1, CmdOpenCap = 3, CmdCloseCap = 4, CmdElevatorUp = 5, CmdElevatorDown = 6, CmdResetAlarms = 10,
            StCanSensorDispenseEnable = 0, StCapOpenedDispenseEnable = 1, StElevatorMovingUp = 17, StElevatorMovingDown = 18,
            StVolumetricDispensing = 23, StGravimetricDispensing = 24, StCumulativeBlockingAlarms = 26, StDispenseTerminated = 27,
            InCapOpened = 24, InCapClosed = 25, InElevatorDown = 27, InElevatorUp = 28, OutExt01 = 3, AgitationExtOut1 = 4, AlarmNoWeightIncrease = 56;
        public int VolumetricDispenses;
        /// <summary>A started volumetric dispense runs until the command word clears it.</summary>
        public bool HoldDispense;
        /// <summary>Raised (pump index, steps) for each component when a volumetric dispense ends.</summary>
        public event Action<int, uint> Dispensed;
        private bool _StartWasSet;
        /// <summary>What the gravimetric dispense pours (grams) is written here, for a scale stand-in to follow.</summary>
        public string PouredFile;
        public double GramsPerStep = 0.0125;
        public int GravimetricDispenses;
        private readonly uint[] _SuckBackSteps = new uint[24];
        private bool _GravimetricWasSet;

        public TelrevexBoard()
        {
            SetBit(LogicalStatus, StCanSensorDispenseEnable, true);
            SetBit(PhysicalInputs, InCapClosed, true);
        }

        public bool GetBit(int pAddress, int pFlag)
        {
            return (Ram[pAddress + pFlag / 8] & (1 << (pFlag % 8))) != 0;
        }

        public void SetBit(int pAddress, int pFlag, bool pValue)
        {
            if (pValue) Ram[pAddress + pFlag / 8] |= (byte)(1 << (pFlag % 8));
            else Ram[pAddress + pFlag / 8] &= (byte)~(1 << (pFlag % 8));
        }

        private uint GetUInt(int pAddress)
        {
            return (uint)(Ram[pAddress] | Ram[pAddress + 1] << 8 | Ram[pAddress + 2] << 16 | Ram[pAddress + 3] << 24);
        }

        private void SetUInt(int pAddress, uint pValue)
        {
            for (int i = 0; i < 4; i++) Ram[pAddress + i] = (byte)(pValue >> (8 * i));
        }

        public uint PumpDispensedSteps(int pPumpIndex)
        {
            return GetUInt(PumpsData + 10 * pPumpIndex);
        }

        public int ElevatorSteps { get { return Ram[ElevatorPosition] | Ram[ElevatorPosition + 1] << 8; } }

        /// <summary>
        /// The elevator runs to the top or the bottom, 200 steps each 30 ms, flagged moving meanwhile;
        /// its end sensor goes on when it gets there.
        /// </summary>
        private void MoveElevator(bool pUp)
        {
            int l_Moving = pUp ? StElevatorMovingUp : StElevatorMovingDown;
            SetBit(LogicalStatus, l_Moving, true);
            SetBit(PhysicalInputs, InElevatorUp, false);
            SetBit(PhysicalInputs, InElevatorDown, false);
            ThreadPool.QueueUserWorkItem(state =>
            {
                for (bool l_There = false; !l_There; )
                {
                    Thread.Sleep(30);
                    lock (Sync)
                    {
                        int l_Steps = pUp ? Math.Min(ElevatorTopSteps, ElevatorSteps + 200) : Math.Max(0, ElevatorSteps - 200);
                        Ram[ElevatorPosition] = (byte)l_Steps;
                        Ram[ElevatorPosition + 1] = (byte)(l_Steps >> 8);
                        l_There = l_Steps == (pUp ? ElevatorTopSteps : 0);
                    }
                }
                lock (Sync)
                {
                    SetBit(LogicalStatus, l_Moving, false);
                    SetBit(PhysicalInputs, pUp ? InElevatorUp : InElevatorDown, true);
                }
            });
        }

        /// <summary>Called after a WRITE_RAM has stored pCount bytes at pAddress.</summary>
        protected virtual void OnRamWritten(int pAddress, int pCount)
        {
            OnGravimetricRamWritten(pAddress);
            // The agitation word's external outputs 1-3 drive the physical outputs OExt01-03 (valves).
            for (int i = 0; i < 3; i++)
                SetBit(PhysicalOutputs, OutExt01 + i, GetBit(AgitationWord, AgitationExtOut1 + i));
            if (pAddress > CommandWord + 1 || pAddress + pCount <= CommandWord) return;

            // A dispense starts when the start bit goes from 0 to 1; the driver clears the bit when
            // it has seen the dispense terminated.
            bool l_Start = GetBit(CommandWord, CmdStartVolumetric);
            bool l_Rising = l_Start && !_StartWasSet;
            // Cleared with the start bit, the flag never tells the next dispense this one's end.
            if (!l_Start && _StartWasSet) SetBit(LogicalStatus, StDispenseTerminated, false);
            _StartWasSet = l_Start;
            if (HoldDispense)
            {
                SetBit(LogicalStatus, StVolumetricDispensing, l_Start);
            }
            else if (l_Rising)
            {
                // The dispense runs for a moment: the pumps' counters take the steps and the
                // dispense is flagged terminated when it ends.
                int n = Ram[VolumetricData];
                List<uint[]> l_Comps = new List<uint[]>();
                for (int i = 0; i < n; i++)
                {
                    int l_Comp = VolumetricData + 1 + 15 * i;
                    l_Comps.Add(new uint[] { (uint)(Ram[l_Comp] - 1), GetUInt(l_Comp + 1), GetUInt(l_Comp + 9) });
                }
                Ram[CurrentComp] = (byte)n;
                VolumetricDispenses++;
                SetBit(LogicalStatus, StDispenseTerminated, false);
                SetBit(LogicalStatus, StVolumetricDispensing, true);
                ThreadPool.QueueUserWorkItem(state =>
                {
                    Thread.Sleep(300);
                    lock (Sync)
                    {
                        foreach (uint[] l_Comp in l_Comps)
                        {
                            SetUInt(PumpsData + 10 * (int)l_Comp[0], l_Comp[1]);
                            SetUInt(PumpsData + 10 * (int)l_Comp[0] + 4, l_Comp[2]);
                            Dispensed?.Invoke((int)l_Comp[0], l_Comp[1]);
                        }
                        SetBit(LogicalStatus, StVolumetricDispensing, false);
                        SetBit(LogicalStatus, StDispenseTerminated, true);
                    }
                });
            }
            if (GetBit(CommandWord, CmdOpenCap))
            {
                SetBit(LogicalStatus, StCapOpenedDispenseEnable, true);
                SetBit(PhysicalInputs, InCapOpened, true);
                SetBit(PhysicalInputs, InCapClosed, false);
                SetBit(CommandWord, CmdOpenCap, false);
            }
            if (GetBit(CommandWord, CmdCloseCap))
            {
                SetBit(LogicalStatus, StCapOpenedDispenseEnable, false);
                SetBit(PhysicalInputs, InCapOpened, false);
                SetBit(PhysicalInputs, InCapClosed, true);
                SetBit(CommandWord, CmdCloseCap, false);
            }
            foreach (bool l_Up in new[] { true, false })
                if (GetBit(CommandWord, l_Up ? CmdElevatorUp : CmdElevatorDown) && ElevatorSteps != (l_Up ? ElevatorTopSteps : 0)
                    && !GetBit(LogicalStatus, StElevatorMovingUp) && !GetBit(LogicalStatus, StElevatorMovingDown))
                    MoveElevator(l_Up);
            if (GetBit(CommandWord, CmdResetAlarms))
            {
                Array.Clear(Ram, Alarms, 10);
                SetBit(CommandWord, CmdResetAlarms, false);
            }
        }

        /// <summary>
        /// The gravimetric dispense: on the start bit it runs the pumps of the gravimetric data at the
        /// high, then low speed, then drop by drop, as the scale weight the driver writes to it grows;
        /// what it pours goes to PouredFile. When the weight is steady at the tolerated weight it fills
        /// the report and the pump counters (suck-back included) and flags the dispense terminated. A
        /// weight that does not grow by the data's minimum increase within its time-out (a zero one:
        /// none) raises the no-weight-increase alarm.
        /// </summary>
        private void OnGravimetricRamWritten(int pAddress)
        {
            if (pAddress == GravimetricSuckBack)
                _SuckBackSteps[Ram[pAddress] - 1] = GetUInt(pAddress + 1);
            bool l_Start = GetBit(CommandWord, CmdStartGravimetric);
            if (l_Start && !_GravimetricWasSet)
            {
                GravimetricDispenses++;
                SetBit(LogicalStatus, StDispenseTerminated, false);
                SetBit(LogicalStatus, StGravimetricDispensing, true);
                new Thread(DispenseGravimetrically) { IsBackground = true }.Start();
            }
            else if (!l_Start && _GravimetricWasSet)
                SetBit(LogicalStatus, StDispenseTerminated, false);
            _GravimetricWasSet = l_Start;
        }

        private int Int16At(int pAddress)
        {
            return Math.Abs((int)(short)(Ram[pAddress] | Ram[pAddress + 1] << 8));
        }

        private void DispenseGravimetrically()
        {
            int pumps, high, low, dropSteps, dropWaitMSec, startRamp, stopRamp, startDrops, tolerated, highIncrease, highMSec, lowIncrease, lowMSec;
            lock (Sync)
            {
                pumps = Ram[GravimetricData] | Ram[GravimetricData + 1] << 8 | Ram[GravimetricData + 2] << 16;
                high = Int16At(GravimetricData + 6);
                low = Int16At(GravimetricData + 14);
                highIncrease = (int)GetUInt(GravimetricData + 8);
                highMSec = 100 * Int16At(GravimetricData + 12);
                lowIncrease = (int)GetUInt(GravimetricData + 16);
                lowMSec = 100 * Int16At(GravimetricData + 20);
                startRamp = (int)GetUInt(GravimetricData + 22);
                stopRamp = (int)GetUInt(GravimetricData + 26);
                startDrops = (int)GetUInt(GravimetricData + 30);
                tolerated = (int)GetUInt(GravimetricData + 34);
                dropSteps = (int)GetUInt(GravimetricData + 40);
                dropWaitMSec = Math.Max(500, 100 * Int16At(GravimetricData + 44));
            }
            uint steps = 0, rampStart = 0, rampEnd = 0;
            double poured = 0;
            int lastIncrease = 0;
            DateTime lastIncreaseDT = DateTime.Now;
            for (bool drop = false; true; Thread.Sleep(drop ? dropWaitMSec : 50))
            {
                lock (Sync)
                {
                    if (!GetBit(CommandWord, CmdStartGravimetric))
                    {
                        SetBit(LogicalStatus, StGravimetricDispensing, false);
                        return;
                    }
                    int weight = (int)GetUInt(ScaleWeight);
                    bool steady = Ram[ScaleWeight + 4] != 0;
                    if (weight >= startRamp && rampStart == 0) rampStart = steps;
                    if (weight >= stopRamp && rampEnd == 0) rampEnd = steps;
                    if (weight >= tolerated && steady)
                    {
                        SetUInt(GravimetricReport, (uint)weight);
                        SetUInt(GravimetricReport + 4, steps);
                        SetUInt(GravimetricReport + 8, rampStart);
                        SetUInt(GravimetricReport + 12, rampEnd);
                        for (int i = 0; i < 24; i++)
                        {
                            if ((pumps & (1 << i)) == 0) continue;
                            SetUInt(PumpsData + 10 * i, steps);
                            SetUInt(PumpsData + 10 * i + 4, _SuckBackSteps[i]);
                        }
                        SetBit(LogicalStatus, StGravimetricDispensing, false);
                        SetBit(LogicalStatus, StDispenseTerminated, true);
                        return;
                    }
                    drop = weight >= startDrops;
                    int timeOutMSec = weight >= startRamp ? lowMSec : highMSec;
                    if (weight >= lastIncrease + (weight >= startRamp ? lowIncrease : highIncrease))
                    {
                        lastIncrease = weight;
                        lastIncreaseDT = DateTime.Now;
                    }
                    else if (!drop && timeOutMSec > 0 && (DateTime.Now - lastIncreaseDT).TotalMilliseconds > timeOutMSec)
                    {
                        SetBit(Alarms, AlarmNoWeightIncrease, true);
                        SetBit(LogicalStatus, StCumulativeBlockingAlarms, true);
                        SetBit(LogicalStatus, StGravimetricDispensing, false);
                        return;
                    }
                    if (weight >= tolerated || (drop && !steady))
                        continue;
                    // Full speed, the ramp's low speed, then one drop at a time on a steady weight
                    // (25 rpm make a step in 50 ms).
                    int n = drop ? dropSteps : Math.Max(1, (weight >= startRamp ? low : high) / 25);
                    steps += (uint)n;
                    poured += n * GramsPerStep;
                    if (PouredFile != null) File.WriteAllText(PouredFile, poured.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Starts a board by itself: arguments TCP port (default 9600, 0 a free one), a folder for its
        /// socat pty pair, a file for what it pours. Prints where it listens and runs until stdin closes.
        /// </summary>
        public static void Main(string[] pArgs)
        {
            using (TelrevexBoard l_Board = new TelrevexBoard())
            {
                Console.WriteLine("TCP 127.0.0.1:" + l_Board.StartTcp(pArgs.Length > 0 ? int.Parse(pArgs[0]) : 9600));
                if (pArgs.Length > 1) Console.WriteLine("serial " + l_Board.StartSerial(pArgs[1]));
                if (pArgs.Length > 2) l_Board.PouredFile = pArgs[2];
                while (Console.ReadLine() != null) { }
            }
        }
    }
}
