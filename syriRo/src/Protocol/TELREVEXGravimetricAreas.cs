using System;
using hCommunicationProtocol.TELREVEX;

namespace syriRo.Protocol
{
    /// <summary>
    /// Data of a gravimetric dispense on one board: the pumps, the three speeds (high, low, drops)
    /// with the weights at which the board changes from one to the next, and the weights of the
    /// end of the dispense. Weights are in board units (see TELREVEXDefault.ConvertGToBoardWeight).
    /// The board dispenses from these data when the StartGravimetricDispense command bit is set.
    /// </summary>
    public class TELREVEXWriteGravimetricDispenseDataArgs : TELREVEXBaseRefreshableWriteableArea<TELREVEXWriteGravimetricDispenseDataArgs>
    {
        public TELREVEXWriteGravimetricDispenseDataArgs() : base() { }

        public int PrimaryPumpsWord { get; set; }
        public int SecondaryPumpsWord { get; set; }
        public Int16 HighSpeedRpm { get; set; }
        public int HighSpeedIncreaseMinWeight { get; set; }
        public int HighSpeedIncreaseTimeOutDsec { get; set; }
        public Int16 LowSpeedRpm { get; set; }
        public int LowSpeedIncreaseMinWeight { get; set; }
        public int LowSpeedIncreaseTimeOutDsec { get; set; }
        public int StartRampWeight { get; set; }
        public int StopRampWeight { get; set; }
        public int StartDropsWeight { get; set; }
        public int ToleratedWeight { get; set; }
        public Int16 DropsSpeedRpm { get; set; }
        public int DropsSteps { get; set; }
        public Int16 WaitingTimeAfterDropsDsec { get; set; }
        public Int16 MinTimeToChangeDispenseStepDsec { get; set; }
        public int StableThresholdWeight { get; set; }

        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            PrimaryPumpsWord = pTELREVEXResult.GetIntFromSubByteArray(0, 3);
            SecondaryPumpsWord = pTELREVEXResult.GetIntFromSubByteArray(3, 3);
            HighSpeedRpm = pTELREVEXResult.GetInt16FromSubByteArray(6, 2);
            HighSpeedIncreaseMinWeight = pTELREVEXResult.GetIntFromSubByteArray(8, 4);
            HighSpeedIncreaseTimeOutDsec = pTELREVEXResult.GetIntFromSubByteArray(12, 2);
            LowSpeedRpm = pTELREVEXResult.GetInt16FromSubByteArray(14, 2);
            LowSpeedIncreaseMinWeight = pTELREVEXResult.GetIntFromSubByteArray(16, 4);
            LowSpeedIncreaseTimeOutDsec = pTELREVEXResult.GetIntFromSubByteArray(20, 2);
            StartRampWeight = pTELREVEXResult.GetIntFromSubByteArray(22, 4);
            StopRampWeight = pTELREVEXResult.GetIntFromSubByteArray(26, 4);
            StartDropsWeight = pTELREVEXResult.GetIntFromSubByteArray(30, 4);
            ToleratedWeight = pTELREVEXResult.GetIntFromSubByteArray(34, 4);
            DropsSpeedRpm = pTELREVEXResult.GetInt16FromSubByteArray(38, 2);
            DropsSteps = pTELREVEXResult.GetIntFromSubByteArray(40, 4);
            WaitingTimeAfterDropsDsec = pTELREVEXResult.GetInt16FromSubByteArray(44, 2);
            MinTimeToChangeDispenseStepDsec = pTELREVEXResult.GetInt16FromSubByteArray(46, 2);
            StableThresholdWeight = pTELREVEXResult.GetIntFromSubByteArray(48, 4);
            return true;
        }

        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            pArgs.SetIntInSubByteArray(PrimaryPumpsWord, 0, 3);
            pArgs.SetIntInSubByteArray(SecondaryPumpsWord, 3, 3);
            pArgs.SetInt16InSubByteArray(HighSpeedRpm, 6, 2);
            pArgs.SetIntInSubByteArray(HighSpeedIncreaseMinWeight, 8, 4);
            pArgs.SetIntInSubByteArray(HighSpeedIncreaseTimeOutDsec, 12, 2);
            pArgs.SetInt16InSubByteArray(LowSpeedRpm, 14, 2);
            pArgs.SetIntInSubByteArray(LowSpeedIncreaseMinWeight, 16, 4);
            pArgs.SetIntInSubByteArray(LowSpeedIncreaseTimeOutDsec, 20, 2);
            pArgs.SetIntInSubByteArray(StartRampWeight, 22, 4);
            pArgs.SetIntInSubByteArray(StopRampWeight, 26, 4);
            pArgs.SetIntInSubByteArray(StartDropsWeight, 30, 4);
            pArgs.SetIntInSubByteArray(ToleratedWeight, 34, 4);
            pArgs.SetInt16InSubByteArray(DropsSpeedRpm, 38, 2);
            pArgs.SetIntInSubByteArray(DropsSteps, 40, 4);
            pArgs.SetInt16InSubByteArray(WaitingTimeAfterDropsDsec, 44, 2);
            pArgs.SetInt16InSubByteArray(MinTimeToChangeDispenseStepDsec, 46, 2);
            pArgs.SetIntInSubByteArray(StableThresholdWeight, 48, 4);
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        ///  Byte 0-2 primary pumps, 3-5 secondary pumps (bit n = pump n+1), 6-7 high speed rpm,
        ///  8-11 high speed increase min weight, 12-13 its time-out dsec, 14-15 low speed rpm,
        ///  16-19 low speed increase min weight, 20-21 its time-out dsec, 22-25 start ramp weight,
        ///  26-29 stop ramp weight, 30-33 start drops weight, 34-37 tolerated weight,
        ///  38-39 drops speed rpm, 40-43 drops steps, 44-45 wait after drops dsec,
        ///  46-47 min time to change dispense step dsec, 48-51 stable threshold weight.
        ///  The board's gravimetric area starts here (TELREVEXDefault.GravimetricDispenseInitialAddress)
        ///  and ends before FreeEEPromBytesInitialAddress: these data, the suck-back, the report, the weight.
        /// </summary>
        public override int TELREVEXAddress { get { return TELREVEXDefault.GravimetricDispenseInitialAddress; } }

        public override int SAETNOfBytes { get { return 52; } }
    }

    /// <summary>
    /// Suck-back of one pump after a gravimetric dispense: the pump on its board, then its data.
    /// </summary>
    public class TELREVEXWriteGravimetricSuckBackDataArgs : TELREVEXBaseRefreshableWriteableArea<TELREVEXWriteGravimetricSuckBackDataArgs>
    {
        private readonly TELREVEXBoardIndexCircuits _Circuit = new TELREVEXBoardIndexCircuits(1);

        public TELREVEXWriteGravimetricSuckBackDataArgs() : base() { }

        /// <summary>
        /// 1-based circuit over all boards; it gives the board and the pump written in the area.
        /// </summary>
        public int Circuit
        {
            get { return _Circuit.Circuit; }
            set { _Circuit.Circuit = value; }
        }

        public override int BoardIndex
        {
            get { return _Circuit.BoardIndex; }
            set { }
        }

        public uint SuckBackSteps { get; set; }
        public E_TELREVEXMotorDirection SuckBackDirection { get; set; }
        public Int16 SuckBackSpeedRpm { get; set; }
        public double SuckBackSpeedPerc
        {
            get { return TELREVEXDefault.GetSpeedPercFromRpm(SuckBackSpeedRpm); }
            set { SuckBackSpeedRpm = TELREVEXDefault.GetSpeedRpmFromPerc(value); }
        }
        public int WaitingTimeBeforeSuckBackDsec { get; set; }

        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            SuckBackSteps = pTELREVEXResult.GetUIntFromSubByteArray(1, 4);
            Int16 mySpeed = pTELREVEXResult.GetInt16FromSubByteArray(5, 2);
            SuckBackDirection = mySpeed < 0 ? E_TELREVEXMotorDirection.Reverse : E_TELREVEXMotorDirection.Forward;
            SuckBackSpeedRpm = (Int16)Math.Abs((int)mySpeed);
            WaitingTimeBeforeSuckBackDsec = pTELREVEXResult.GetIntFromSubByteArray(7, 2);
            return true;
        }

        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            pArgs.SetIntInSubByteArray(_Circuit.PumpNumberOnBoard, 0, 1);
            pArgs.SetUIntInSubByteArray(SuckBackSteps, 1, 4);
            pArgs.SetInt16InSubByteArray(SuckBackDirection == E_TELREVEXMotorDirection.Reverse ? -SuckBackSpeedRpm : SuckBackSpeedRpm, 5, 2);
            pArgs.SetIntInSubByteArray(WaitingTimeBeforeSuckBackDsec, 7, 2);
        }

        /// <summary>
        ///  After the dispense data: pump number on the board (1), steps (4), speed rpm, negative for
        ///  reverse (2), wait dsec (2); the board keeps what is written for the pump named.
        /// </summary>
        public override int TELREVEXAddress { get { return TELREVEXDefault.GravimetricDispenseInitialAddress + 52; } }

        public override int SAETNOfBytes { get { return 9; } }
    }

    /// <summary>
    /// What the board reports after a gravimetric dispense: the weight reached and the steps done,
    /// in all and where the final ramp started and ended.
    /// </summary>
    public class TELREVEXGetGravimetricDispenseReportResult : TELREVEXBaseRefreshableWriteableArea<TELREVEXGetGravimetricDispenseReportResult>
    {
        public TELREVEXGetGravimetricDispenseReportResult() : base() { }

        public int TotalWeight { get; set; }
        public uint TotalSteps { get; set; }
        public uint StartingRampSteps { get; set; }
        public uint EndRampSteps { get; set; }

        /// <summary>
        /// Set by the driver from the logical status (GravimetricReportNotOkForCombined).
        /// </summary>
        public bool AnomalyDuringDispense { get; set; }

        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            TotalWeight = pTELREVEXResult.GetIntFromSubByteArray(0, 4);
            TotalSteps = pTELREVEXResult.GetUIntFromSubByteArray(4, 4);
            StartingRampSteps = pTELREVEXResult.GetUIntFromSubByteArray(8, 4);
            EndRampSteps = pTELREVEXResult.GetUIntFromSubByteArray(12, 4);
            return true;
        }

        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            pArgs.SetIntInSubByteArray(TotalWeight, 0, 4);
            pArgs.SetUIntInSubByteArray(TotalSteps, 4, 4);
            pArgs.SetUIntInSubByteArray(StartingRampSteps, 8, 4);
            pArgs.SetUIntInSubByteArray(EndRampSteps, 12, 4);
        }

        /// <summary>
        ///  Byte 0-3 total weight, 4-7 total steps, 8-11 steps at the start of the final ramp,
        ///  12-15 steps at its end.
        /// </summary>
        public override int TELREVEXAddress { get { return TELREVEXDefault.GravimetricDispenseInitialAddress + 61; } }

        public override int SAETNOfBytes { get { return 16; } }
    }

    /// <summary>
    /// The scale's weight handed to the board while it dispenses gravimetrically.
    /// </summary>
    public class TELREVEXWriteScaleWeightArgs : TELREVEXBaseRefreshableWriteableArea<TELREVEXWriteScaleWeightArgs>
    {
        public TELREVEXWriteScaleWeightArgs() : base() { }

        public int ScaleWeight { get; set; }

        public bool IsWeightSteady { get; set; }

        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            ScaleWeight = pTELREVEXResult.GetIntFromSubByteArray(0, 4);
            IsWeightSteady = pTELREVEXResult.GetIntFromSubByteArray(4, 1) != 0;
            return true;
        }

        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            pArgs.SetIntInSubByteArray(ScaleWeight, 0, 4);
            pArgs.SetIntInSubByteArray(IsWeightSteady ? 1 : 0, 4, 1);
        }

        /// <summary>
        ///  Byte 0-3 weight in board units, byte 4 steady (1) or not (0).
        /// </summary>
        public override int TELREVEXAddress { get { return TELREVEXDefault.GravimetricDispenseInitialAddress + 77; } }

        public override int SAETNOfBytes { get { return 5; } }
    }
}
