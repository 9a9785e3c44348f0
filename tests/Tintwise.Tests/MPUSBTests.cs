/*
 * Exercises TELREVEXModBusRedirector against the libmpusbapi.so stub from stubs/MPUSBBoard, which
 * the static constructor builds if it is absent and copies beside the driver assembly. Each test
 * first calls NewBoards, which writes one 512-byte EEPROM image per board into a fresh temp folder
 * and points MPUSB_BOARD_DIR at it, so board count, versions and index come from those files.
 * OpenRedirector then loads TELREVEXAddressConverter.xml and opens the redirector. Writes are
 * checked by reading the board files (board0.eep, board0.flash) in the same folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HERO_MPUSBDrv;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// TELREVEXModBusRedirector on the stand-in USB board (stubs/MPUSBBoard): each test lays its
    /// boards' EEPROM images in a folder of its own.
    /// </summary>
    public class MPUSBTests
    {
        static MPUSBTests()
        {
            // The native library sits beside the driver, as mpusbapi.dll does on Windows.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the output folder to the repository root, recognised by Tintwise.sln.
            while (!File.Exists(Path.Combine(dir, "Tintwise.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            string stub = Path.Combine(dir, "stubs", "MPUSBBoard");
            // Builds the stub only when no compiled library exists yet; WaitForExit keeps the copy
            // below from running before the build ends.
            if (!File.Exists(Path.Combine(stub, "libmpusbapi.so")))
                Process.Start("bash", Path.Combine(stub, "build.sh")).WaitForExit();
            // Overwrite is on, so a rebuilt library replaces a copy left by an earlier run.
            File.Copy(Path.Combine(stub, "libmpusbapi.so"),
                Path.Combine(Path.GetDirectoryName(typeof(MPUSBDrv).Assembly.Location), "libmpusbapi.so"), true);
        }

        /// <summary>
        /// Defaults give firmware 1 release 3 and board index 2 unless a test overrides them.
        /// </summary>
        private static string NewBoards(int count, byte hwNumber = 1, byte fwNumber = 1, byte fwRelease = 3, byte boardIndex = 2)
        {
            string dir = Path.Combine(Path.GetTempPath(), "twusb" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            for (int i = 0; i < count; i++)
            {
                // All other bytes stay zero, so registers read before any write return 0.
                byte[] eeprom = new byte[0x200];
                eeprom[0x144] = hwNumber;
                eeprom[0x146] = fwNumber;
                eeprom[0x147] = fwRelease;
                eeprom[0x148] = boardIndex;
                // Files are named board0.eep, board1.eep and so on; the file count is the device
                // count the driver reports.
                File.WriteAllBytes(Path.Combine(dir, "board" + i + ".eep"), eeprom);
            }
            // The variable is process-wide: the latest NewBoards call decides which folder the
            // stub reads.
            Environment.SetEnvironmentVariable("MPUSB_BOARD_DIR", dir);
            return dir;
        }

        private static TELREVEXModBusRedirector OpenRedirector()
        {
            TELREVEXModBusRedirector drv = new TELREVEXModBusRedirector(0);
            // TrimEnd drops the trailing separator of the base directory before the driver joins
            // it with the file name.
            drv.XMLPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
            drv.XMLFileName = "TELREVEXAddressConverter.xml";
            Assert.True(drv.LoadFromXML());
            Assert.True(drv.Open());
            return drv;
        }

        [Fact]
        public void BoardsAreCountedOpenedAndClosed()
        {
            NewBoards(2);
            TELREVEXModBusRedirector drv = new TELREVEXModBusRedirector();
            Assert.Equal(2, drv.GetDeviceCount());
            Assert.True(drv.OpenInstance(1));
            Assert.True(drv.IsOpened);
            Assert.True(drv.Close());
            Assert.False(drv.IsOpened);
            // With two board files, instance 2 is refused after instance 1 opened; GetBoardVersion
            // then fails since nothing is open.
            Assert.False(drv.OpenInstance(2));
            Assert.False(drv.GetBoardVersion().Successful);
        }

        [Fact]
        public void RegistersAreWrittenAndReadThroughTheAddressConverter()
        {
            NewBoards(1);
            TELREVEXModBusRedirector drv = OpenRedirector();

            // Register 8 keeps a negative 32-bit value unchanged.
            Assert.True(drv.ModBusWriteRegister(-123456, 8));
            ModBusReadRegisterResult status = drv.ModBusReadRegister(8);
            Assert.True(status.Successful);
            Assert.Equal(-123456, status.ResultValue);

            // A 2-byte board register keeps the low 16 bits.
            Assert.True(drv.ModBusWriteRegister(0x12345, 114));
            Assert.Equal(0x2345, drv.ModBusReadRegister(114).ResultValue);

            // 4294967295 is 0xFFFFFFFF: read unsigned it comes back whole, read signed it is -1,
            // and a negative unsigned write is refused.
            Assert.True(drv.ModBusWriteUnsignedRegister(4294967295.0, 113));
            ModBusReadUnsignedRegisterResult counter = drv.ModBusReadUnsignedRegister(113);
            Assert.True(counter.Successful);
            Assert.Equal(4294967295.0, counter.ResultValue);
            Assert.Equal(-1, drv.ModBusReadRegister(113).ResultValue);
            Assert.False(drv.ModBusWriteUnsignedRegister(-1, 113));
            drv.Close();
        }

        [Fact]
        public void AnAddressTheConverterLacksWarnsAndFails()
        {
            NewBoards(1);
            TELREVEXModBusRedirector drv = OpenRedirector();
            int warnings = 0;
            // A Windows Forms timer ticks on the thread's message loop, so it can find and close
            // each "Warning" box shown while the failing call waits on it.
            Timer closer = new Timer { Interval = 200 };
            closer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Warning");
                if (box != null) { warnings++; box.Close(); }
            };
            closer.Start();
            try
            {
                ModBusReadRegisterResult read = drv.ModBusReadRegister(999);
                Assert.False(read.Successful);
                Assert.Equal(-1, read.ResultValue);
                Assert.False(drv.ModBusWriteRegister(1, 999));
            }
            finally { closer.Stop(); drv.Close(); }
            // One warning each for the failed read and the failed write of address 999.
            Assert.Equal(2, warnings);
        }

        [Fact]
        public void BoardVersionAndIndexAreRead()
        {
            NewBoards(1, hwNumber: 12, fwNumber: 2, fwRelease: 5, boardIndex: 3);
            TELREVEXModBusRedirector drv = OpenRedirector();
            GetTELREVEXBoardVersionResult version = drv.GetBoardVersion();
            Assert.True(version.Successful);
            // Hardware 12 reads as "12.0"; firmware 2 with release 5 reads as 2.005.
            Assert.Equal("12.0", version.HardwareVersion.GetVersionString());
            Assert.Equal(2.005, version.FirmwareVersion.GetVersion());
            ModBusReadRegisterResult index = drv.GetBoardIndex();
            Assert.True(index.Successful);
            Assert.Equal(3, index.ResultValue);
            drv.Close();
        }

        [Fact]
        public void FirmwareUpdateIsFoundInTheHexFolder()
        {
            // The board reports firmware 1.10.
            NewBoards(1, hwNumber: 1, fwNumber: 1, fwRelease: 10);
            TELREVEXModBusRedirector drv = OpenRedirector();
            string hex = Path.Combine(Path.GetTempPath(), "twhex" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(hex);

            // An empty hex folder gives CheckFailed rather than CurrentVersionOk.
            Assert.Equal(E_CheckForUpdateFirmwareResult.CheckFailed, drv.CheckForFirmwareUpdate(hex).Result);

            // V1.9 is ignored beside V1.10, so releases compare as numbers (10 > 9), not as text.
            File.WriteAllText(Path.Combine(hex, "sequential V1.10.hex"), "");
            File.WriteAllText(Path.Combine(hex, "sequential V1.9.hex"), "");
            CheckForUpdateFirmwareResult same = drv.CheckForFirmwareUpdate(hex);
            Assert.Equal(E_CheckForUpdateFirmwareResult.CurrentVersionOk, same.Result);
            Assert.Equal("1.10", same.HexFileFirmwareVersion.GetVersionString());

            // V2.x is for other hardware and simultaneous files for other boards.
            File.WriteAllText(Path.Combine(hex, "sequential V2.50.hex"), "");
            // Only sequential V1.x files count here, so V1.12 is the newest and the full path of
            // its file is returned.
            File.WriteAllText(Path.Combine(hex, "simultaneous V1.90.hex"), "");
            File.WriteAllText(Path.Combine(hex, "sequential V1.12.hex"), "");
            CheckForUpdateFirmwareResult newer = drv.CheckForFirmwareUpdate(hex);
            Assert.Equal(E_CheckForUpdateFirmwareResult.UpdateRequired, newer.Result);
            Assert.Equal(Path.Combine(hex, "sequential V1.12.hex"), newer.LatestFirmwareHexFileName);

            drv.Close();
            // Once closed, the redirector cannot check for updates.
            Assert.Equal(E_CheckForUpdateFirmwareResult.CheckFailed, drv.CheckForFirmwareUpdate(hex).Result);
        }

        [Fact]
        public void SaveOnEEPromKeepsTheWrittenRegister()
        {
            string dir = NewBoards(1);
            TELREVEXModBusRedirector drv = OpenRedirector();
            Assert.True(drv.ModBusWriteRegister(0x01020304, 8));
            // The write alone leaves the EEPROM file untouched; only SaveOnEEProm stores it.
            Assert.Equal(0, File.ReadAllBytes(Path.Combine(dir, "board0.eep"))[0]);
            Assert.True(drv.SaveOnEEProm());
            // 0x01020304 lands little-endian at offset 0 as 4, 3, 2, 1.
            Assert.Equal(new byte[] { 4, 3, 2, 1 }, File.ReadAllBytes(Path.Combine(dir, "board0.eep")).Take(4).ToArray());
            drv.Close();
            Assert.False(drv.SaveOnEEProm());
        }

        [Fact]
        public void ProgramDeviceSendsTheHexFileToTheBoard()
        {
            string dir = NewBoards(1);
            TELREVEXModBusRedirector drv = OpenRedirector();
            string hex = Path.Combine(dir, "sequential V1.12.hex");
            // Upper address 0x0001, then 4 bytes at 0x0010 (so 0x010010), then the end record.
            File.WriteAllLines(hex, new[] { ":020000040001F9", ":04001000DEADBEEFB4", ":00000001FF" });
            Assert.True(drv.ProgramDevice(hex));
            byte[] flash = File.ReadAllBytes(Path.Combine(dir, "board0.flash"));
            // The data lands at (0x0001 << 16) + 0x0010 = 0x010010 in the flash file.
            Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, flash.Skip(0x010010).ToArray());

            // B5 no longer matches the record's sum, so programming is refused.
            File.WriteAllLines(hex, new[] { ":04001000DEADBEEFB5" });
            Assert.False(drv.ProgramDevice(hex));
            // A missing hex file throws FileNotFoundException instead of returning false.
            Assert.Throws<FileNotFoundException>(() => drv.ProgramDevice(Path.Combine(dir, "none.hex")));
            drv.Close();
        }
    }
}
