/*
 * Drives TelrevexSTMCommDrv against a TelrevexBoard that each test starts either on a TCP port or
 * on a serial endpoint under the temp folder. TELREVEXConnectionHelper_Win builds each channel
 * from the small settings classes below. A test first sets board fields, opens a driver through
 * Open, then checks the driver's Version and error codes against what the board exposes:
 * RequestCount, Ram, ResetCount, SavedSections and FpgaUserImage. Fault fields such as
 * WrongEchoNextReplies and MuteNextRequests are set right before the call they target. xUnit
 * builds a new instance per test, so the board and the driver list belong to one test, and Dispose
 * closes every listed driver before disposing the board.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using hCommunicationProtocol.TELREVEX;
using hCommunicationProtocol.Virtual;
using hTELREVEXConnectionHelper;
using TelrevexBoardStandIn;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// TelrevexSTMCommDrv (007) on the DravaRia channels (039) that TELREVEXConnectionHelper_Win
    /// (030) builds from the settings, against the stand-in board in stubs/TelrevexBoard.
    /// </summary>
    public class TelrevexCommTests : IDisposable
    {
        private class EthernetSettings : ISAETEthernetConnectionSettings
        {
            public string IPAddress { get; set; }
            public int TCPPort { get; set; }
            public int ReceiveTimeout { get; set; }
        }

        private class SerialSettings : ISAETVirtualSerialPortConnectionSettings
        {
            /// <summary>
            /// AllowAutodetect is left false; SerialChannel fills only PortName and ReceiveTimeout.
            /// </summary>
            public bool AllowAutodetect { get; set; }
            public string PortName { get; set; }
            public int ReceiveTimeout { get; set; }
        }

        private readonly TelrevexBoard _Board = new TelrevexBoard();
        /// <summary>
        /// Each driver that Open creates is added here before its open is checked, so Dispose still
        /// closes it when the open fails.
        /// </summary>
        private readonly List<TelrevexSTMCommDrv> _Drivers = new List<TelrevexSTMCommDrv>();

        public void Dispose()
        {
            foreach (TelrevexSTMCommDrv drv in _Drivers) drv.CloseConnection();
            _Board.Dispose();
        }

        /// <summary>
        /// Builds the channel without opening it; the no-image test passes such a channel straight
        /// to the driver's OpenConnection and expects true.
        /// </summary>
        private ICommunicationChannel TcpChannel(int pPort)
        {
            return new TELREVEXConnectionHelper_Win().GetCommunicationChannel(
                new EthernetSettings { IPAddress = "127.0.0.1", TCPPort = pPort, ReceiveTimeout = 300 });
        }

        private ICommunicationChannel SerialChannel()
        {
            // The GUID makes the endpoint path unique per call; StartSerial returns the port name
            // that the serial settings then carry.
            string port = _Board.StartSerial(Path.Combine(Path.GetTempPath(), "twboard" + Guid.NewGuid().ToString("N")));
            return new TELREVEXConnectionHelper_Win().GetCommunicationChannel(
                new SerialSettings { PortName = port, ReceiveTimeout = 300 });
        }

        /// <summary>
        /// Fails the test at once if the driver does not open.
        /// </summary>
        private TelrevexSTMCommDrv Open(ICommunicationChannel pChannel)
        {
            TelrevexSTMCommDrv drv = new TelrevexSTMCommDrv();
            _Drivers.Add(drv);
            Assert.True(drv.OpenConnection(pChannel));
            return drv;
        }

        [Fact]
        public void OpenOverTcpReadsTheVersionAndWaitsForTheFpgaOfASimultaneousBoard()
        {
            // Board type 2 is expected back as PCPSimultaneous, and 0x8000 | 12 as FPGA revision
            // 12 in User mode. The 700 ms FPGA boot must hold up OpenConnection, which is why the
            // stopwatch must show at least 600 ms.
            _Board.BoardType = 2;
            _Board.FPGARevision = 0x8000 | 12;
            _Board.FpgaBootMSec = 700;
            Stopwatch sw = Stopwatch.StartNew();
            // StartTcp returns the port the board listens on, and that port goes into the channel
            // settings.
            TelrevexSTMCommDrv drv = Open(TcpChannel(_Board.StartTcp(0)));

            Assert.True(sw.ElapsedMilliseconds >= 600);
            Assert.Equal(E_BoardType.PCPSimultaneous, drv.Version.BoardType);
            Assert.Equal("0.16", drv.Version.SWVersion);
            Assert.Equal("B", drv.Version.PCBRevisionStr);
            Assert.Equal(_Board.MacAddress, drv.Version.MACAddress);
            Assert.Equal(12, drv.Version.FPGARevisionNumber);
            Assert.Equal(E_FPGARevisionMode.User, drv.Version.FPGARevisionMode);
            Assert.True(drv.Version.HasFPGACommands);
        }

        [Fact]
        public void OpenReturnsForASimultaneousBoardWhoseFpgaHasNoImage()
        {
            _Board.BoardType = 2;
            // Revision 0 reads back as mode None, and the open must still return true rather than
            // wait for an FPGA boot.
            _Board.FPGARevision = 0;
            ICommunicationChannel channel = TcpChannel(_Board.StartTcp(0));
            TelrevexSTMCommDrv drv = new TelrevexSTMCommDrv();
            _Drivers.Add(drv);
            // Opening on a worker task lets Wait(30000) fail the test instead of blocking the run
            // if OpenConnection never returns.
            System.Threading.Tasks.Task<bool> open = System.Threading.Tasks.Task.Run(() => drv.OpenConnection(channel));

            Assert.True(open.Wait(30000));
            Assert.True(open.Result);
            Assert.Equal(E_FPGARevisionMode.None, drv.Version.FPGARevisionMode);
        }

        [Fact]
        public void OpenOverSerialReadsTheVersionOfASequentialBoard()
        {
            _Board.BoardType = 1;
            _Board.SWMinor = 9;
            _Board.FPGARevision = 0;
            ICommunicationChannel channel = SerialChannel();
            Assert.True(channel.OpenConnection());
            // The channel is opened by hand and set through CommChannel, so the driver has a
            // channel but no Version yet.
            TelrevexSTMCommDrv drv = new TelrevexSTMCommDrv { CommChannel = channel };
            _Drivers.Add(drv);
            // Until the version is read only READ_VERSION may be sent.
            Assert.Equal(E_TelrevexSTMErrorCodes.DataFormatError, drv.ReadArea(new TelrevexSTMReadAreaArgs(0, 4)).ErrorCode);
            // A RequestCount of 0 shows that the refused ReadArea never reached the board.
            Assert.Equal(0, _Board.RequestCount);

            // Without an argument, OpenConnection uses the CommChannel already set.
            Assert.True(drv.OpenConnection());
            Assert.Equal(E_BoardType.PCPSequential, drv.Version.BoardType);
            Assert.Equal("0.9", drv.Version.SWVersion);
            Assert.False(drv.Version.HasTimers);
            Assert.True(drv.CloseConnection());
            // Closing clears Version, and later calls fail as NoCommunicationChannel instead of
            // DataFormatError.
            Assert.Null(drv.Version);
            Assert.Equal(E_TelrevexSTMErrorCodes.NoCommunicationChannel, drv.ReadArea(new TelrevexSTMReadAreaArgs(0, 4)).ErrorCode);
        }

        [Fact]
        public void AreasLongerThanOnePacketAreWrittenAndReadInPackets()
        {
            TelrevexSTMCommDrv drv = Open(SerialChannel());
            // The 130 bytes at address 45 are filled with i * 7 cut to a byte. The Int16 -300 then
            // overwrites bytes 0 and 1, and the int 123456 overwrites bytes 126 to 129.
            TelrevexSTMWriteAreaArgs area = new TelrevexSTMWriteAreaArgs(45, 130);
            for (int i = 0; i < 130; i++) area.ByteArray[i] = (byte)(i * 7);
            area.SetInt16InSubByteArray(-300, 0, 2);
            area.SetIntInSubByteArray(123456, 126, 4);
            int before = _Board.RequestCount;

            Assert.Equal(E_TelrevexSTMErrorCodes.NormalCompletation, drv.WriteArea(area));
            // The write must take exactly three requests, so one packet holds fewer than 130 bytes
            // and the area is split.
            Assert.Equal(before + 3, _Board.RequestCount);
            Assert.Equal(area.ByteArray, _Board.Ram.Skip(45).Take(130).ToArray());

            // Changing the board's RAM behind the driver shows that the read fetches from the
            // board: byte 60 of the area is address 105.
            _Board.Ram[45 + 60] = 0xAB;
            TelrevexSTMReadAreaResult read = drv.ReadArea(new TelrevexSTMReadAreaArgs(45, 130));
            Assert.True(read.Successful);
            // All 130 bytes come back in one result, although they travelled in packets.
            Assert.Equal(130, read.SAETNOfBytes);
            Assert.Equal(0xAB, read.GetIntFromSubByteArray(60, 1));
            Assert.Equal(-300, read.GetInt16FromSubByteArray(0, 2));
            Assert.Equal(123456, read.GetIntFromSubByteArray(126, 4));
        }

        [Fact]
        public void SavedSectionsSurviveAResetAndTheBootloaderIsEnabled()
        {
            TelrevexSTMCommDrv drv = Open(TcpChannel(_Board.StartTcp(0)));
            // Two bytes at address 199 are set to 500 and saved in the CapAndElevator section,
            // then changed to 900 without a save.
            TelrevexSTMWriteAreaArgs area = new TelrevexSTMWriteAreaArgs(199, 2);
            area.SetInt16InSubByteArray(500, 0, 2);
            Assert.Equal(E_TelrevexSTMErrorCodes.Ok, drv.WriteArea(area));
            Assert.Equal(E_TelrevexSTMErrorCodes.Ok, drv.SaveDataOnEEProm(E_TelrevexSTMEEPromSections.CapAndElevator));
            area.SetInt16InSubByteArray(900, 0, 2);
            Assert.Equal(E_TelrevexSTMErrorCodes.Ok, drv.WriteArea(area));

            Assert.Equal(E_TelrevexSTMErrorCodes.Ok, drv.ResetBoard());
            Assert.Equal(1, _Board.ResetCount);
            // After the reset the board shows the saved 500, not the unsaved 900.
            Assert.Equal(500, drv.ReadArea(new TelrevexSTMReadAreaArgs(199, 2)).GetInt16FromSubByteArray(0, 2));

            // All sections: each of the seven once, in order.
            _Board.SavedSections.Clear();
            Assert.Equal(E_TelrevexSTMErrorCodes.Ok, drv.SaveDataOnEEProm(E_TelrevexSTMEEPromSections.All));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7 }, _Board.SavedSections);

            Assert.Equal(E_TelrevexSTMErrorCodes.Ok, drv.EnableBootloader());
            Assert.True(_Board.BootloaderEnabled);
        }

        [Fact]
        public async System.Threading.Tasks.Task CanPacketsAreWrittenAndTheirRepliesReadDirectlyAndThroughTheQueue()
        {
            TelrevexSTMCommDrv drv = Open(TcpChannel(_Board.StartTcp(0)));
            drv.InterCanbusPacketReadWriteOperationMinTimeMsec = 50;
            TelrevexWriteCanPacketArgs cmd = new TelrevexWriteCanPacketArgs();
            // A Command to device address 3 with message type 5 and eight data bytes.
            cmd.CanId.DeviceAddress = 3;
            cmd.CanId.MessageType = 5;
            cmd.CanId.PacketCategory = E_CanPacketIdCategory.Command;
            cmd.CanMessage = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };

            Assert.Equal(E_TelrevexSTMErrorCodes.Ok, drv.WriteCanPacket(cmd));
            TelrevexReadCanMessageReadyFlagsResult flags = drv.ReadCanMessageReadyFlags();
            Assert.True(flags.Successful);
            // The board has a reply ready for device 3 and none for device 2.
            Assert.True(flags.IsMessageReadyForDevice(3));
            Assert.False(flags.IsMessageReadyForDevice(2));
            // One message comes back with the same address, type and data, and its category turned
            // from Command to Status.
            TelrevexReadCanMessageDataResult data = drv.ReadCanMessageData(3, 3, 2);
            Assert.True(data.Successful);
            TelrevexCanPacketMessage msg = Assert.Single(data.MessageData);
            Assert.Equal(3, msg.DeviceAddress);
            Assert.Equal(5, msg.MessageType);
            Assert.Equal(E_CanPacketIdCategory.Status, msg.PacketCategory);
            Assert.Equal(cmd.CanMessage, msg.CanMessage);
            // Five arguments are refused as DataFormatError, where the three above are accepted.
            Assert.Equal(E_TelrevexSTMErrorCodes.DataFormatError, drv.ReadCanMessageData(1, 2, 3, 4, 5).ErrorCode);

            cmd.CanMessage = new byte[] { 9, 9, 9, 9, 0, 0, 0, 1 };
            // The queued path writes the packet and returns the reply message itself, which
            // carries its own ErrorCode.
            TelrevexCanPacketMessage managed = await drv.ManagedReadCanMessageDataAsync(cmd);
            Assert.Equal(E_TelrevexSTMErrorCodes.Ok, managed.ErrorCode);
            Assert.Equal(cmd.CanMessage, managed.CanMessage);
            // Once the managed read has taken the reply, device 3 no longer shows a ready message.
            Assert.False(drv.ReadCanMessageReadyFlags().IsMessageReadyForDevice(3));
        }

        [Fact]
        public void FpgaImageFromAFileIsWrittenIn256BytePages()
        {
            // Revision 4, without the 0x8000 bit of the first test, is expected back as Factory
            // mode.
            _Board.FPGARevision = 4;
            TelrevexSTMCommDrv drv = Open(TcpChannel(_Board.StartTcp(0)));
            Assert.Equal(E_FPGARevisionMode.Factory, drv.Version.FPGARevisionMode);
            string file = Path.GetTempFileName();
            byte[] image = new byte[600];
            // The seeded Random gives the same 600 bytes on every run.
            new Random(5).NextBytes(image);
            File.WriteAllBytes(file, image);

            // A command counts only when the call succeeds and the board has set Ack on the args.
            Func<E_FPGACMDType, int, bool> command = (type, page) =>
            {
                TelrevexWriteFPGACMDArgs args = new TelrevexWriteFPGACMDArgs(type, page);
                return drv.WriteFPGACommand(args).Successful && args.Ack;
            };
            // Writing a page before an update is requested is not acknowledged.
            Assert.False(command(E_FPGACMDType.FPGA_WRITE_PAGE, 0));
            Assert.True(command(E_FPGACMDType.FPGA_REQ_UPDATE, -1));
            Assert.True(command(E_FPGACMDType.FPGA_ERASE_USER, -1));
            List<TelrevexWriteFPGADataPageArgs> pages = new TelrevexWriteFPGADataPages(File.ReadAllBytes(file).ToList()).GetPages();
            // The 600 bytes make three 256-byte pages: 256, 256 and a last one of 88.
            Assert.Equal(3, pages.Count);
            for (int p = 0; p < pages.Count; p++)
            {
                // Each page goes as data packets first, then a busy check, then the write of that
                // page number.
                foreach (TelrevexWriteFPGADataPacketArgs packet in pages[p].GetPackets())
                    Assert.Equal(E_TelrevexSTMErrorCodes.Ok, drv.WriteFPGADataPacket(packet));
                Assert.True(command(E_FPGACMDType.FPGA_CHECK_BUSY, -1));
                Assert.True(command(E_FPGACMDType.FPGA_WRITE_PAGE, p));
            }
            Assert.True(command(E_FPGACMDType.FPGA_REQ_REINIT, -1));

            // The pages the board stored, joined and cut to 600 bytes, must equal the file.
            Assert.Equal(image, _Board.FpgaUserImage.Values.SelectMany(b => b).Take(600).ToArray());
            // RefreshVersion(true) reads the version again, and it now reports User mode.
            Assert.True(drv.RefreshVersion(true));
            Assert.Equal(E_FPGARevisionMode.User, drv.Version.FPGARevisionMode);
        }

        [Fact]
        public void SerialRepliesThatDoNotRepeatTheRequestOrDoNotComeAreErrors()
        {
            TelrevexSTMCommDrv drv = Open(SerialChannel());
            TelrevexSTMReadAreaArgs area = new TelrevexSTMReadAreaArgs(13, 20);

            _Board.WrongEchoNextReplies = 1;
            // Over serial, a reply with the wrong echo fails the call as ReplyNotMatch.
            Assert.Equal(E_TelrevexSTMErrorCodes.ReplyNotMatch, drv.ReadArea(area).ErrorCode);

            int before = _Board.RequestCount;
            // Two unanswered requests followed by an answer: the read still succeeds, after three
            // requests in total.
            _Board.MuteNextRequests = 2;
            Assert.True(drv.ReadArea(area).Successful);
            Assert.Equal(before + 3, _Board.RequestCount);

            // Three unanswered requests use up all the attempts and end in NoAnswerReceived.
            _Board.MuteNextRequests = 3;
            Assert.Equal(E_TelrevexSTMErrorCodes.NoAnswerReceived, drv.ReadArea(area).ErrorCode);
        }

        [Fact]
        public void TcpDropsRepliesThatDoNotRepeatTheRequestAndRetriesOnTimeout()
        {
            TelrevexSTMCommDrv drv = Open(TcpChannel(_Board.StartTcp(0)));
            TelrevexSTMReadAreaArgs area = new TelrevexSTMReadAreaArgs(770, 2);
            _Board.Ram[770] = 0x21;

            // Over TCP, a reply with the wrong echo is dropped and the call still returns the
            // data.
            _Board.WrongEchoNextReplies = 1;
            TelrevexSTMReadAreaResult read = drv.ReadArea(area);
            Assert.True(read.Successful);
            Assert.Equal(0x21, read.GetIntFromSubByteArray(0, 2));

            // One lost request is retried and succeeds; two lost requests end in NoAnswerReceived.
            _Board.MuteNextRequests = 1;
            Assert.True(drv.ReadArea(area).Successful);
            _Board.MuteNextRequests = 2;
            Assert.Equal(E_TelrevexSTMErrorCodes.NoAnswerReceived, drv.ReadArea(area).ErrorCode);
        }

        [Fact]
        public void ARefusedTcpConnectionDoesNotOpen()
        {
            int port = _Board.StartTcp(0);
            // Disposing the board right after StartTcp leaves a port that nothing listens on.
            _Board.Dispose();
            TelrevexSTMCommDrv drv = new TelrevexSTMCommDrv();
            Assert.False(drv.OpenConnection(TcpChannel(port)));
            // After the failed open the channel stays set on the driver, but closed.
            Assert.False(drv.CommChannel.IsOpen);
        }
    }
}
