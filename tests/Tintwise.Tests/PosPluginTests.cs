// Tests of the point-of-sale dispenser plug-in's parts (029, 008, 033): scale selection on the serial scale stand-in, the dispense-test
// checksum, the starter helper's formula/report conversion. The plug-in class itself holds a WPF window field, so Mono cannot create it (no test does).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using hDispenserInterfaces;
using hPCPEthDispenserRev01PosIntegrator;
using hSharedStringsPCL.Properties;
using hTELREVEXConnectionHelper;
using hWinStoreableStreamService;
using syriRo.Dispenser;
using Xunit;
using ZalbeTro;
using ZalbeTro.Scales;

namespace Tintwise.Tests
{
    public class PosPluginTests : IDisposable
    {
        private readonly string _DataPath = Path.Combine(Path.GetTempPath(), "twpos" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(_DataPath, true); } catch { }
        }

        private static bool WaitUntil(Func<bool> pCondition, int pTimeoutMSec = 15000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(pTimeoutMSec);
            while (!pCondition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// The export's last line: the byte sum of all lines, encrypted (3DES, the library's key) —
        /// bytes checked against openssl des-ede3-cbc; unencrypted it is the plain sum.
        /// </summary>
        [Fact]
        public void DispenseTestChecksumIsTheEncryptedByteSumOfTheLines()
        {
            byte[] checksum = calviRen.Utilities.CalculateCheckSum(new List<string> { "Dat", "e" }, true);
            Assert.Equal("D079146A107C9306", BitConverter.ToString(checksum).Replace("-", ""));
            Assert.Equal(382, new calviRen.Crypting().DecodeInt(checksum));
            Assert.Equal(BitConverter.GetBytes(382), calviRen.Utilities.CalculateCheckSum("Date", false));
        }

        /// <summary>
        /// The starter's helper (033): TintWise's formula text becomes the driver's formula (VB6
        /// colour turned into opaque ARGB), the database's colorants the driver's list, and the
        /// driver's report goes back as text into the request.
        /// </summary>
        [Fact]
        public void TintWiseFormulaBecomesTheDriverFormulaAndTheReportGoesBack()
        {
            hTintwiseHelper.hTintWiseExternalDrvConverter converter = new hTintwiseHelper.hTintWiseExternalDrvConverter();
            Assert.True(converter.Initialize());
            Hero_TintWiseCL.TWDispenseRequestArgs request = new Hero_TintWiseCL.TWDispenseRequestArgs
            {
                pFormula = "[FORMULA]\r\nCANS=2\r\nBARCODE=8001\r\nCOLOR=3153936\r\nLABELPRINTMODE=6\r\nKEYS=RAL;9010\r\n" +
                           "[COMPONENTS]\r\nNUMBER=2\r\n01_ID=4\r\n01_CODE=KX\r\n01_ML=12,5\r\n01_G=15.25\r\n01_PURGE=1\r\n02_ID=7\r\n02_CODE=RN\r\n02_ML=3\r\n02_G=4\r\n"
            };
            BelvaNo.DispensingFormula formula = converter.GetDispensingFormula(request);
            Assert.Equal(2, formula.TotalCans);
            Assert.Equal("8001", formula.Barcode);
            Assert.Equal(BelvaNo.E_LabelPrintMode.OnDone, formula.LabelPrintMode);
            Assert.Equal(new[] { "RAL", "9010" }, formula.Keys);
            Assert.True(formula.HasColorInformation);
            Assert.Equal(unchecked((int)0xFF102030), formula.ColorARGB);
            Assert.Equal(new[] { "KX", "RN" }, formula.Components.Select(item => item.ColorantCode));
            BelvaNo.IRequiredFormulaComponent first = formula.Components.First();
            Assert.Equal(4, first.ColorantID);
            Assert.Equal(12.5, first.RequiredMl);
            Assert.Equal(15.25, first.RequiredG);
            Assert.True(first.PurgeNeeded);
            Assert.Null(converter.GetDispensingFormula(new Hero_TintWiseCL.TWDispenseRequestArgs { pFormula = "[FORMULA]\r\nCANS=1\r\n" }));

            ICollection<BelvaNo.IAvailableColorant> colorants = converter.GetAvailableColorants(new List<NIT_DBDrv.Class_Component>
            {
                new NIT_DBDrv.Class_Component { Code = "KX", Description = "Oxide yellow" },
                new NIT_DBDrv.Class_Component { Code = "RN", Description = "Red" }
            });
            Assert.Equal(new[] { 1, 2 }, colorants.Select(item => item.ColorantID));
            Assert.Equal("Red", colorants.Last().ColorantDescription);

            BelvaNo.DispensingReport report = new BelvaNo.DispensingReport();
            BelvaNo.DispensedCan can = new BelvaNo.DispensedCan { CanNumber = 1, Result = true };
            can.Colorants.Add(new BelvaNo.DispensedFormulaComponent { ColorantCode = "KX", RequiredMl = 12.5, DispensedMl = 12.4, RequiredG = 15.25, DispensedG = 15.1, DispensedByWeight = true });
            report.Cans.Add(can);
            Assert.False(converter.UpdateReport(request, null));
            Assert.True(converter.UpdateReport(request, report));
            Assert.Equal("[REPORT]\r\nCANS=1\r\n[CAN01]\r\nRESULT=1\r\nNUMBER=1\r\n01_CODE=KX\r\n01_REQUIREDML=12.5\r\n01_DISPENSEDML=12.4\r\n" +
                         "01_REQUIREDG=15.25\r\n01_DISPENSEDG=15.1\r\n01_BYWEIGHT=1\r\n", request.rReport);
        }

        /// <summary>
        /// The scale page as the plug-in opens it (driver data path, the Scales folder with the scale
        /// plug-ins and ScalesSettings.xml): ports listed, the stand-in Mettler scale connected and
        /// tared by the page's test, saved to the driver and to the XML, read back by a new manager.
        /// </summary>
        [Fact]
        public void ScaleSelectionConnectsAndTaresTheScaleOnTheListedPortAndSavesIt()
        {
            hStorageManagementPCL.Common.SetSpecificPlatformStreamManager(new hWinStreamManager());
            SAETPCPRev1Dispenser drv = new SAETPCPRev1Dispenser(_DataPath, new TELREVEXConnectionHelper_Win());
            string scalesFolder = drv.GetPathForSection(E_StorableItemSection.Device, E_StorableItemSectionOwner.Project, true, "Scales");
            Directory.CreateDirectory(scalesFolder);
            foreach (string dll in new[] { "HERODefaultScalesPlugin.dll", "NorleNor.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll), Path.Combine(scalesFolder, dll), true);
            SerialScalePluginSelector selector = new SerialScalePluginSelector() { PluginPath = scalesFolder };
            ScalesManager manager = new ScalesManager(scalesFolder);
            manager.DispensesScaleEnabled = true;

            using (ScaleStandIn standIn = new ScaleStandIn("mettler"))
            {
                // The machine's serial ports are listed from /dev: the stand-in's end is linked there
                // when the test may write /dev, else it is added to the listed ports.
                string link = "/dev/ttyUSBtw" + Guid.NewGuid().ToString("N").Substring(0, 6);
                bool linked = false;
                try { linked = CreateLink(standIn.Port, link); } catch { }
                try
                {
                    TELREVEXScaleSelectionVM vm = new TELREVEXScaleSelectionVM(drv, selector, manager, E_ScalePurpose.Dispenses, null);
                    string port = linked ? link : standIn.Port;
                    if (!linked)
                        vm.AvailablePortsName.Add(port);
                    Assert.Contains(port, vm.AvailablePortsName);
                    vm.SelectedPortIndex = vm.AvailablePortsName.IndexOf(port);
                    vm.SelectedScaleIndex = vm.AvailableScales.FindIndex(item => item is MettlerScale);
                    Assert.False(vm.SaveCommand.CanExecute(null));

                    standIn.Send("load 120");
                    vm.TestCommand.Execute(null);
                    FieldInfo testScale = typeof(TELREVEXScaleSelectionVM).GetField("_ScaleForComunicationTest", BindingFlags.NonPublic | BindingFlags.Instance);
                    Assert.True(WaitUntil(() => testScale.GetValue(vm) != null));
                    StartDataReceivedPump(((VSerialScale)testScale.GetValue(vm)).Port, () => vm.TestExecuted);
                    Assert.True(WaitUntil(() => vm.TestStep == Resources.CheckWeightAndTareScale), vm.TestStep);
                    // While the test holds the port, Save waits for it to end.
                    Assert.False(vm.SaveCommand.CanExecute(null));
                    Assert.True(vm.TareCommand.CanExecute(null));
                    vm.TareCommand.Execute(null);
                    Assert.True(WaitUntil(() => vm.TestExecuted), vm.TestStep);
                    Assert.Contains("tares=1", standIn.Status());

                    Assert.True(vm.SaveCommand.CanExecute(null));
                    vm.SaveCommand.Execute(null);
                    Assert.Equal(E_TELREVEXScaleSelectionVMResult.Ok, vm.Result);
                    Assert.IsType<MettlerScale>(drv.DispenseScaleDrv);
                    Assert.Equal(port, ((VSerialScale)drv.DispenseScaleDrv).Port.PortName);
                }
                finally
                {
                    if (linked) File.Delete(link);
                }
            }

            ScalesManager reloaded = new ScalesManager(scalesFolder);
            Assert.True(reloaded.Load());
            Assert.True(reloaded.DispensesScaleEnabled);
            Assert.Equal(new MettlerScale().ScaleCode, reloaded.DispensesScaleCode);
            Assert.StartsWith("/dev/", reloaded.DispensesScalePortName);
        }

        /// <summary>
        /// Mono's SerialPort never raises DataReceived: while bytes wait on the already opened
        /// port, this raises the port's event, as Windows' event thread does (see ScaleStandIn).
        /// </summary>
        private static void StartDataReceivedPump(System.IO.Ports.SerialPort pPort, Func<bool> pStop)
        {
            MethodInfo raise = typeof(System.IO.Ports.SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance,
                null, new[] { typeof(System.IO.Ports.SerialDataReceivedEventArgs) }, null);
            object args = Activator.CreateInstance(typeof(System.IO.Ports.SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance,
                null, new object[] { System.IO.Ports.SerialData.Chars }, null);
            new Thread(() =>
            {
                DateTime end = DateTime.Now.AddSeconds(60);
                while (!pStop() && DateTime.Now < end)
                {
                    try
                    {
                        if (pPort.IsOpen && pPort.BytesToRead > 0)
                            raise.Invoke(pPort, new[] { args });
                    }
                    catch (Exception) { }
                    Thread.Sleep(10);
                }
            }) { IsBackground = true }.Start();
        }

        private static bool CreateLink(string pTarget, string pLink)
        {
            using (System.Diagnostics.Process ln = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ln", "-s \"" + pTarget + "\" \"" + pLink + "\"") { UseShellExecute = false }))
            {
                ln.WaitForExit();
                return ln.ExitCode == 0;
            }
        }
    }
}
