// Tests of the syriRo driver (027); SyriRoBoard below is a stand-in: the TELREVEX board stand-in grown with dispenser behaviour.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using hDispenserInterfaces;
using hTELREVEXConnectionHelper;
using hWinStoreableStreamService;
using syriRo.Dispenser;
using syriRo.Protocol;
using syriRo.ViewModels;
using TelrevexBoardStandIn;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// The stand-in TELREVEX board (stubs/TelrevexBoard) grown with what a dispenser board does
    /// with its command word: it dispenses the volumetric dispense data it holds (the pumps' step
    /// counters take the steps, the dispense is flagged terminated), opens and closes the cap,
    /// moves the elevator and clears its alarms. Every answer comes from its RAM map.
    /// </summary>
    public class SyriRoBoard : TelrevexBoard
    {
        public const int CommandWord = 770, LogicalStatus = 453, PhysicalInputs = 457, Alarms = 467, CurrentComp = 477, PumpsData = 478,
            ElevatorPosition = 718, VolumetricData = 847;
        public int VolumetricDispenses;

        public SyriRoBoard()
        {
            SetBit(LogicalStatus, (int)E_TELREVEXStatusFlags.CanSensorDispenseEnable, true);
            SetBit(PhysicalInputs, (int)E_TELREVEXPhysicalInputStatusFlags.ICapClosed, true);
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

        protected override void OnRamWritten(int pAddress, int pCount)
        {
            if (pAddress > CommandWord + 1 || pAddress + pCount <= CommandWord) return;

            if (GetBit(CommandWord, (int)E_TELREVEXCmdFlags.StartVolumetricDispense))
            {
                int n = Ram[VolumetricData];
                for (int i = 0; i < n; i++)
                {
                    int l_Comp = VolumetricData + 1 + 15 * i;
                    int l_Pump = Ram[l_Comp] - 1;
                    SetUInt(PumpsData + 10 * l_Pump, GetUInt(l_Comp + 1));
                    SetUInt(PumpsData + 10 * l_Pump + 4, GetUInt(l_Comp + 9));
                }
                Ram[CurrentComp] = (byte)n;
                VolumetricDispenses++;
                SetBit(LogicalStatus, (int)E_TELREVEXStatusFlags.DispenseTerminated, true);
                SetBit(CommandWord, (int)E_TELREVEXCmdFlags.StartVolumetricDispense, false);
            }
            if (GetBit(CommandWord, (int)E_TELREVEXCmdFlags.OpenCap))
            {
                SetBit(LogicalStatus, (int)E_TELREVEXStatusFlags.CapOpenedDispenseEnable, true);
                SetBit(PhysicalInputs, (int)E_TELREVEXPhysicalInputStatusFlags.ICapOpened, true);
                SetBit(PhysicalInputs, (int)E_TELREVEXPhysicalInputStatusFlags.ICapClosed, false);
                SetBit(CommandWord, (int)E_TELREVEXCmdFlags.OpenCap, false);
            }
            if (GetBit(CommandWord, (int)E_TELREVEXCmdFlags.CloseCap))
            {
                SetBit(LogicalStatus, (int)E_TELREVEXStatusFlags.CapOpenedDispenseEnable, false);
                SetBit(PhysicalInputs, (int)E_TELREVEXPhysicalInputStatusFlags.ICapOpened, false);
                SetBit(PhysicalInputs, (int)E_TELREVEXPhysicalInputStatusFlags.ICapClosed, true);
                SetBit(CommandWord, (int)E_TELREVEXCmdFlags.CloseCap, false);
            }
            if (GetBit(CommandWord, (int)E_TELREVEXCmdFlags.ResetAlarms))
            {
                Array.Clear(Ram, Alarms, 10);
                SetBit(CommandWord, (int)E_TELREVEXCmdFlags.ResetAlarms, false);
            }
        }
    }

    /// <summary>
    /// The syriRo driver (027) as 029's manager creates it, on the stand-in board over TCP.
    /// </summary>
    public class SyriRoDriverTests : IDisposable
    {
        private readonly string _DataPath = Path.Combine(Path.GetTempPath(), "syriro" + Guid.NewGuid().ToString("N"));
        private readonly List<SyriRoBoard> _Boards = new List<SyriRoBoard>();
        private SAETPCPRev1Dispenser _Drv;

        public void Dispose()
        {
            try { _Drv?.CloseConnection(); } catch { }
            foreach (SyriRoBoard board in _Boards) board.Dispose();
        }

        /// <summary>
        /// Starts the boards, makes the driver as 029's manager does and points its connection
        /// settings at the boards.
        /// </summary>
        private SAETPCPRev1Dispenser MakeDriver(int pBoards, bool pXF = false)
        {
            hStorageManagementPCL.Common.SetSpecificPlatformStreamManager(new hWinStreamManager());
            _Drv = pXF ? new XFDispenser(_DataPath, new TELREVEXConnectionHelper_Win()) : new SAETPCPRev1Dispenser(_DataPath, new TELREVEXConnectionHelper_Win());
            for (int i = 0; i < pBoards; i++)
            {
                SyriRoBoard board = new SyriRoBoard();
                _Boards.Add(board);
                int port = board.StartTcp(0);
                if (i >= _Drv.ConnectionSettings.BoardSettings.Count)
                    _Drv.ConnectionSettings.BoardSettings.Add(new TELREVEXBoardConnectionSettings { Parent = _Drv.ConnectionSettings });
                TELREVEXBoardConnectionSettings settings = _Drv.ConnectionSettings.BoardSettings[i];
                settings.ConnectionType = E_TELREVEXConnectionType.Ethernet;
                settings.EthernetSettings.IPAddress = "127.0.0.1";
                settings.EthernetSettings.TCPPort = port;
            }
            return _Drv;
        }

        private bool Connect()
        {
            TELREVEXDriverOpeningConnectionVM vm = new TELREVEXDriverOpeningConnectionVM(_Drv);
            vm.Start().Wait(60000);
            return vm.IsDriverConnected;
        }

        [Fact]
        public void OpensTheConnectionReadsTheVersionAndClosesIt()
        {
            MakeDriver(1);
            Assert.True(Connect());
            Assert.Equal(_Boards[0].MacAddress, _Drv.BoardCmdDrv.SPDrv[0].Version.MACAddress);
            Assert.True(_Boards[0].RequestCount > 1);
            _Drv.CloseConnection();
        }

        [Fact]
        public void OpensTheConnectionToTwoBoards()
        {
            MakeDriver(2);
            Assert.True(Connect());
            Assert.Equal(2, _Drv.BoardCmdDrv.SPDrv.Count);
            Assert.True(_Boards[0].RequestCount > 1);
            Assert.True(_Boards[1].RequestCount > 1);
        }

        private static bool WaitUntil(Func<bool> pCondition, int pTimeoutMSec = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(pTimeoutMSec);
            while (!pCondition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        [Fact]
        public void TheTimerRefreshesTheStatusFromTheBoard()
        {
            MakeDriver(1);
            Assert.True(Connect());
            Assert.False(_Drv.Status.GeneralStatus.LogicalStatus.GetFlag(0, E_TELREVEXStatusFlags.CapOpenedDispenseEnable));
            lock (_Boards[0].Sync)
            {
                _Boards[0].SetBit(SyriRoBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.CapOpenedDispenseEnable, true);
                _Boards[0].SetBit(SyriRoBoard.PhysicalInputs, (int)E_TELREVEXPhysicalInputStatusFlags.ICapOpened, true);
            }
            Assert.True(WaitUntil(() => _Drv.Status.GeneralStatus.LogicalStatus.GetFlag(0, E_TELREVEXStatusFlags.CapOpenedDispenseEnable)));
            Assert.True(WaitUntil(() => _Drv.Status.GeneralStatus.PhysicalInput.GetFlag(0, E_TELREVEXPhysicalInputStatusFlags.ICapOpened)));
        }

        [Fact]
        public void OpensAndClosesTheCapThroughTheCommandWord()
        {
            MakeDriver(1);
            _Drv.CastedDispenserFeatures.HasCap = true;
            Assert.True(Connect());

            Assert.Equal(E_DispenserOperationResult.Success, _Drv.Commands.OpenCapAsync().Result);
            Assert.True(_Boards[0].GetBit(SyriRoBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.CapOpenedDispenseEnable));
            Assert.False(_Boards[0].GetBit(SyriRoBoard.CommandWord, (int)E_TELREVEXCmdFlags.OpenCap));

            Assert.Equal(E_DispenserOperationResult.Success, _Drv.Commands.CloseCapAsync().Result);
            Assert.False(_Boards[0].GetBit(SyriRoBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.CapOpenedDispenseEnable));
        }

        [Fact]
        public void DispensesAVolumetricFormulaAndReportsTheStepsDone()
        {
            MakeDriver(1);
            Assert.True(Connect());
            lock (_Boards[0].Sync)
                _Boards[0].SetBit(SyriRoBoard.LogicalStatus, (int)E_TELREVEXStatusFlags.CapOpenedDispenseEnable, true);
            TELREVEXWriteVolumetricDispenseDataArgs formula = new TELREVEXWriteVolumetricDispenseDataArgs { BoardIndex = 0, NumberOfComponents = 2 };
            formula.CompsControlWord[0].Circuit = 3;
            formula.CompsControlWord[0].DispenseSteps = 1200;
            formula.CompsControlWord[0].DispenseSpeedPerc = 50;
            formula.CompsControlWord[0].SuckBackSteps = 30;
            formula.CompsControlWord[1].Circuit = 5;
            formula.CompsControlWord[1].DispenseSteps = 400;
            formula.CompsControlWord[1].DispenseSpeedPerc = 20;

            E_DispenserOperationResult result = _Drv.CastedDispenserCommands.DispenseSingleBoardVolumetricFormulaAsync(formula).Result;

            Assert.Equal(E_DispenserOperationResult.Ok, result);
            Assert.Equal(1, _Boards[0].VolumetricDispenses);
            Assert.Equal(1200u, _Boards[0].PumpDispensedSteps(2));
            Assert.Equal(400u, _Boards[0].PumpDispensedSteps(4));
            Assert.Equal(1200u, formula.CompsControlWord[0].DispensedSteps);
            Assert.Equal(400u, formula.CompsControlWord[1].DispensedSteps);
        }

        [Fact]
        public void AnXFDispenserListsXFCanisters()
        {
            MakeDriver(1, true);
            Assert.True(Connect());
            Assert.NotEmpty(_Drv.Canisters);
            Assert.All(_Drv.Canisters, canister => Assert.IsType<XFCanister>(canister));
        }
    }
}
