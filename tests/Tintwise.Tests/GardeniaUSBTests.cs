using System;
using System.Collections.Generic;
using System.IO;
using TelbeLia;
using VelvoVex;
using hDispenserInterfaces;
using HERO_MPUSBDrv;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// GARDENIADispenser on the USB stand-in (stubs/MPUSBBoard), and autodetect over the port list, which
    /// counts the USB boards first. The USB board folder (MPUSB_BOARD_DIR) is
    /// process-wide, so this class joins the collection xunit gives MPUSBTests (named after that class).
    /// </summary>
    [Collection("Test collection for Tintwise.Tests.MPUSBTests")]
    public class GardeniaUSBTests
    {
        [Fact]
        public void Dispenser_on_USB_checks_for_a_firmware_update_in_a_hex_folder()
        {
            // MPUSBTests' static constructor lays the stand-in library beside the driver, once: copying it
            // again over the loaded library would crash the process.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(MPUSBTests).TypeHandle);
            string dir = Path.Combine(Path.GetTempPath(), "twusb" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            byte[] eeprom = new byte[0x200];
            eeprom[0x144] = 1; eeprom[0x146] = 1; eeprom[0x147] = 10; eeprom[0x148] = 0;
            File.WriteAllBytes(Path.Combine(dir, "board0.eep"), eeprom);
            Environment.SetEnvironmentVariable("MPUSB_BOARD_DIR", dir);

            GARDENIADispenser d = new GARDENIADispenser();
            string data = Path.Combine(Path.GetTempPath(), "gardeniadata" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Assert.True(d.OpenConnection(-1, false, data));
            try
            {
                string hex = Path.Combine(data, "hex");
                Directory.CreateDirectory(hex);
                File.WriteAllText(Path.Combine(hex, "sequential V1.10.hex"), "");
                Assert.Equal(E_CheckForUpdateFirmwareResult.CurrentVersionOk, d.CheckForFirmwareUpdate(hex).Result);
                File.WriteAllText(Path.Combine(hex, "simultaneous V1.90.hex"), "");
                File.WriteAllText(Path.Combine(hex, "sequential V1.12.hex"), "");
                CheckForTELREVEXUpdateFirmwareResult r = d.CheckForFirmwareUpdate(hex);
                Assert.Equal(E_CheckForUpdateFirmwareResult.UpdateRequired, r.Result);
                Assert.Equal(Path.Combine(hex, "sequential V1.12.hex"), r.LatestFirmwareHexFileName);
            }
            finally { d.CloseConnection(); }
        }

        [Fact]
        public void Dispenser_autodetects_its_board_over_the_port_list_and_keeps_the_port()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(MPUSBTests).TypeHandle);
            string none = Path.Combine(Path.GetTempPath(), "twusb" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(none);
            Environment.SetEnvironmentVariable("MPUSB_BOARD_DIR", none);   // no USB board attached
            using (GardeniaBoardStandIn board = new GardeniaBoardStandIn())
            {
                TelbeLia.Properties.Settings.Default.DefaultComPort = 1;   // the stored port: none there
                GARDENIADispenser d = new GARDENIADispenser();
                Assert.True(d.OpenConnectionWithAutodetect(false, GardeniaTests.NewDataPath()));
                try
                {
                    Assert.Equal(board.PortNumber, d.ComPortNumber);
                    Assert.Equal(E_TelrevexGardeniaBoardType.MSM01, d.BoardVersion.BoardType);
                    Assert.Equal(board.PortNumber, TelbeLia.Properties.Settings.Default.DefaultComPort);
                }
                finally { d.CloseConnection(); }
            }
        }
    }
}
