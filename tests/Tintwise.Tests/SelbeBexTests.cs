/*
 * Tests the shared library against real resources: registry-backed data paths, INI files, XML
 * settings saved through a temporary file, a TCP command protocol over loopback, zip archives,
 * process checks, version comparison, binary serialization and WinForms dialogs. xUnit creates a
 * new instance for each test, so the constructor gives every test its own temporary folder.
 * Dispose deletes that folder and clears the three registry values the path tests write. Socket
 * tests take a free loopback port and poll with WaitFor, because connections and events arrive on
 * other threads. Modal forms are answered by a UI timer that finds the shown form and clicks one
 * of its buttons.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using SelbeBex.BaseClasses;
using SelbeBex.HeroMessageBox;
using SelbeBex.HeroSocket;
using SelbeBex.Statics;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>Tests that set HKLM\Software\HERO_SW\Path (GalraTo's data paths) run one at a time.</summary>
    [CollectionDefinition("HERO_SW registry")]
    public class HeroSwRegistryCollection { }

    /// <summary>
    /// Classes in the same xUnit collection never run in parallel, so tests that write the same
    /// machine-wide registry values cannot see each other's paths.
    /// </summary>
    [Collection("HERO_SW registry")]
    public class SelbeBexTests : IDisposable
    {
        /// <summary>
        /// A new GUID in each instance gives every test a separate folder, so file-based tests
        /// never share or clash over files.
        /// </summary>
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "selbebex" + Guid.NewGuid().ToString("N"));

        public SelbeBexTests()
        {
            Directory.CreateDirectory(_Dir);
        }

        /// <summary>
        /// Removing the three values makes the next test start from the default paths, whatever
        /// this test wrote. Folder deletion errors are ignored, for example when a file is still
        /// held open.
        /// </summary>
        public void Dispose()
        {
            SetHeroPath("PData", null);
            SetHeroPath("PFile", null);
            SetHeroPath("TintWise", null);
            try { Directory.Delete(_Dir, true); } catch { }
        }

        /// <summary>
        /// A null value deletes the named value. The false argument makes a value that is already
        /// missing no error. Any other string is written, including an empty one, and that is how
        /// the fallback test stores "". CreateSubKey opens the key or creates it first.
        /// </summary>
        internal static void SetHeroPath(string pName, string pValue)
        {
            using (RegistryKey vKey = Registry.LocalMachine.CreateSubKey(@"Software\HERO_SW\Path"))
            {
                if (pValue == null) vKey.DeleteValue(pName, false);
                else vKey.SetValue(pName, pValue);
            }
        }

        // ---- GalraTo ----

        [Fact]
        public void GalraToPathsComeFromTheRegistryAndFallBackToTheDefaults()
        {
            // All three locations are read straight back from these values, so each assertion
            // below expects exactly the string written here.
            SetHeroPath("PData", _Dir);
            SetHeroPath("PFile", Path.Combine(_Dir, "Bin"));
            SetHeroPath("TintWise", Path.Combine(_Dir, "Main.exe"));
            Assert.Equal(_Dir, GalraTo.HERODataPath);
            Assert.Equal(Path.Combine(_Dir, "Bin"), GalraTo.HEROBinPath);
            Assert.Equal(Path.Combine(_Dir, "Main.exe"), GalraTo.TintWiseExePath);

            // The instance files all live in a TWITmp subfolder of the data path. Busy files are
            // named by instance index, and the parameterless call gives index 0.
            string vTmp = Path.Combine(_Dir, "TWITmp");
            Assert.Equal(Path.Combine(vTmp, "2.bsy"), GalraTo.TintWiseInstanceBusyFileFullPath(2));
            Assert.Equal(Path.Combine(vTmp, "0.bsy"), GalraTo.TintWiseInstanceBusyFileFullPath());
            Assert.Equal(Path.Combine(vTmp, "license.dat"), GalraTo.TintWiseInstanceLicenseFileFullPath);
            Assert.Equal(Path.Combine(vTmp, "Exit.cmd"), GalraTo.TintWiseInstanceExitFileFullPath);

            // The login index is the first line of login.dat; 65535 when missing or not a number.
            Assert.Equal(65535, GalraTo.GetCurrentLoginIndex());
            // The folder has to exist before WriteAllText, which does not create folders.
            Directory.CreateDirectory(vTmp);
            // Only the first line is used, and its surrounding spaces are ignored: " 3 " gives 3,
            // and the 7 on the next line is never read.
            File.WriteAllText(GalraTo.TintWiseInstanceLoginFileFullPath, " 3 \r\n7\r\n");
            Assert.Equal(3, GalraTo.GetCurrentLoginIndex());
            // A first line that is not a number gives 65535, just as a missing file does.
            File.WriteAllText(GalraTo.TintWiseInstanceLoginFileFullPath, "x");
            Assert.Equal(65535, GalraTo.GetCurrentLoginIndex());

            // An empty value and a deleted value both fall back to the fixed C: defaults checked
            // on the next two lines.
            SetHeroPath("PData", "");
            SetHeroPath("PFile", null);
            Assert.Equal(@"C:\HERO_SW\Data", GalraTo.HERODataPath);
            Assert.Equal(@"C:\HERO_SW\Bin", GalraTo.HEROBinPath);
        }

        [Fact]
        public void GalraToCurrentDatabaseIsTheSelectedOneOfNitAvdbWhenItsMainMdbExists()
        {
            // In NIT_AVDB.ini, General/SelectedIndex = 2 points at section DB2, and that section
            // supplies the folder name and the description read below.
            SetHeroPath("PData", _Dir);
            string vDB = Path.Combine(_Dir, "DB");
            Directory.CreateDirectory(Path.Combine(vDB, "Second"));
            INIFile.WriteINIValue(Path.Combine(vDB, "NIT_AVDB.ini"), "General", "SelectedIndex", "2");
            INIFile.WriteINIValue(Path.Combine(vDB, "NIT_AVDB.ini"), "DB2", "DBName", "Second");
            INIFile.WriteINIValue(Path.Combine(vDB, "NIT_AVDB.ini"), "DB2", "CompleteDescription", "Second base");

            // HDB.ini's Count gates the lookup.
            Assert.Equal("", GalraTo.TintWiseCurrentStandardDBPath);
            // Count is written to the Path section of HDB.ini, in the same DB folder as
            // NIT_AVDB.ini.
            INIFile.WriteINIValue(Path.Combine(vDB, "HDB.ini"), "Path", "Count", "2");
            // The selection counts only once its main.mdb exists.
            Assert.Equal("", GalraTo.TintWiseCurrentStandardDBName);
            // An empty file is enough: the assertions that follow show that only the existence of
            // main.mdb is required.
            File.WriteAllText(Path.Combine(Path.Combine(vDB, "Second"), "main.mdb"), "");

            StandardDBInfo vInfo = GalraTo.TintWiseCurrentStandardDBInfo;
            Assert.Equal("Second", vInfo.CurrentDBName);
            Assert.Equal("Second base", vInfo.CurrentDBDescription);
            // The expected paths join with a literal backslash instead of Path.Combine, matching
            // what the properties return on every platform.
            Assert.Equal(GalraTo.TintWiseDBPath + @"\Second", GalraTo.TintWiseCurrentStandardDBPath);
            Assert.Equal(GalraTo.TintWiseCustomDBPath + @"\Second", GalraTo.TintWiseCurrentCustomDBPath);
        }

        [Fact]
        public void GalraToIniSettingsAreReadAndWrittenInNitConfigAndTheArchiDriverIni()
        {
            SetHeroPath("PData", _Dir);
            // The machine type and form settings are stored under MAIN\AppData and the Eureka flag
            // under Driver\ARCHI\Settings. The folders are created because an INI write fails
            // where its folder is missing, as the INIFile test shows.
            Directory.CreateDirectory(Path.Combine(Path.Combine(_Dir, "MAIN"), "AppData"));
            Directory.CreateDirectory(Path.Combine(Path.Combine(Path.Combine(_Dir, "Driver"), "ARCHI"), "Settings"));

            // Availability reports whether the key is present, so it becomes true only after the
            // first write.
            Assert.False(GalraTo.IsTintWiseINIMachineTypeAvailable);
            GalraTo.TintWiseINIMachineType = 4;
            Assert.True(GalraTo.IsTintWiseINIMachineTypeAvailable);
            Assert.Equal(4, GalraTo.TintWiseINIMachineType);

            // With nothing written yet, the form name reads back as its default, "TintWise".
            Assert.Equal("TintWise", GalraTo.TintWiseINIConfigurationFormName);
            GalraTo.TintWiseINIConfigurationLanguage = "Italiano";
            GalraTo.TintWiseINIConfigurationFormName = "Shop";
            Assert.Equal("Italiano", GalraTo.TintWiseINIConfigurationLanguage);
            Assert.Equal("Shop", GalraTo.TintWiseINIConfigurationFormName);

            // This flag is stored in the driver's own INI, not in the main configuration. True is
            // written as "1" under Parameters/IsEureka, as the raw read at the end checks.
            Assert.False(GalraTo.TintWiseINIIsEureka);
            GalraTo.TintWiseINIIsEureka = true;
            Assert.True(GalraTo.TintWiseINIIsEureka);
            Assert.Equal("1", INIFile.ReadINIValue(Path.Combine(Path.Combine(Path.Combine(Path.Combine(_Dir, "Driver"), "ARCHI"), "Settings"), "NIT_MLArchimede.INI"), "Parameters", "IsEureka", ""));
        }

        // ---- INIFile (kernel32 through the stubs/WinApi stand-in) ----

        [Fact]
        public void IniFileWritesAndReadsValuesKeepingTheOtherSectionsAndKeys()
        {
            string vFile = Path.Combine(_Dir, "test.ini");
            // The starting file has a comment line, a blank line and spaces around "=", to show
            // that writes leave that layout in place.
            File.WriteAllText(vFile, "; settings\r\n[Units]\r\nComponents = 2\r\n\r\n[Other]\r\nA=1\r\n");

            // The section and key are found despite different letter case, and the spaces around
            // "=" are trimmed, so "Components = 2" reads as "2".
            Assert.Equal("2", INIFile.ReadINIValue(vFile, "units", "COMPONENTS", "0"));
            // These three writes add a key to an existing section, replace an existing value, and
            // create a new section.
            Assert.True(INIFile.WriteINIValue(vFile, "Units", "Bases", "5"));
            Assert.True(INIFile.WriteINIValue(vFile, "Units", "Components", "3"));
            Assert.True(INIFile.WriteINIValue(vFile, "New", "Key", "v"));

            Assert.Equal("3", INIFile.ReadINIValue(vFile, "Units", "Components", "0"));
            Assert.Equal("5", INIFile.ReadINIValue(vFile, "Units", "Bases", "0"));
            // The untouched section and the leading comment must survive the rewrites.
            Assert.Equal("1", INIFile.ReadINIValue(vFile, "Other", "A", "0"));
            Assert.Equal("v", INIFile.ReadINIValue(vFile, "New", "Key", "0"));
            Assert.Contains("; settings", File.ReadAllText(vFile));
        }

        [Fact]
        public void IniFileReadsGiveTheDefaultOrEmptyAndWritesFailWhereTheFolderIsMissing()
        {
            string vFile = Path.Combine(_Dir, "missing.ini");
            // A missing file returns the supplied default, and the overload without a default
            // returns "".
            Assert.Equal("dflt", INIFile.ReadINIValue(vFile, "S", "K", "dflt"));
            Assert.Equal("", INIFile.ReadINIValue(vFile, "S", "K"));
            // A value longer than the buffer comes back cut to the buffer less two characters.
            Assert.True(INIFile.WriteINIValue(vFile, "S", "K", "abcdefghij"));
            // Traced: "abcdefghij" has 10 characters, the buffer here is 9, so 9 - 2 = 7
            // characters come back, "abcdefg".
            Assert.Equal("abcdefg", INIFile.ReadINIValue(vFile, "S", "K", "", 9));
            // Writing into a folder that does not exist returns false rather than throwing.
            Assert.False(INIFile.WriteINIValue(Path.Combine(Path.Combine(_Dir, "nofolder"), "x.ini"), "S", "K", "v"));
        }

        // ---- BaseSerializableClass ----

        public class SavedSettings : BaseSerializableClass
        {
            /// <summary>
            /// Both public fields round-trip through Save and Load in the tests below.
            /// </summary>
            public string Name;
            public int Count;

            /// <summary>
            /// The base data is copied first, then this class's own fields. The cast assumes pClone
            /// is a SavedSettings and throws if it is any other type.
            /// </summary>
            protected override void DoCloneInfoFrom(object pClone)
            {
                base.DoCloneInfoFrom(pClone);
                SavedSettings vClone = (SavedSettings)pClone;
                Name = vClone.Name;
                Count = vClone.Count;
            }

            /// <summary>
            /// These are the values Load assigns when the settings file does not exist, which
            /// overwrites whatever the fields held before.
            /// </summary>
            protected override void SetDefaultData()
            {
                base.SetDefaultData();
                Name = "default";
                Count = 1;
            }
        }

        [Fact]
        public void BaseSerializableClassSavesThroughTheTmpFileAndLoadsBack()
        {
            // The Starter folder does not exist beforehand, and the next assertion shows that Save
            // creates it along with the file.
            SavedSettings vSaved = new SavedSettings { XmlPath = Path.Combine(_Dir, "Starter") + "\\", XmlFileName = "Settings.xml", Name = "shop", Count = 7 };
            Assert.True(vSaved.Save());
            Assert.True(File.Exists(Path.Combine(Path.Combine(_Dir, "Starter"), "Settings.xml")));
            // The .tmp file used during saving must be gone once Save succeeds.
            Assert.False(File.Exists(Path.Combine(Path.Combine(_Dir, "Starter"), "Settings.xml.tmp")));

            // The loader gets only the full file name produced by the saver, so path and name must
            // combine the same way in both directions.
            SavedSettings vLoaded = new SavedSettings { XmlFullFileName = vSaved.XmlFullFileName };
            Assert.True(vLoaded.Load());
            Assert.Equal("shop", vLoaded.Name);
            Assert.Equal(7, vLoaded.Count);
        }

        [Fact]
        public void BaseSerializableClassLoadsDefaultsWithoutFileAndFailsOnABrokenOne()
        {
            // Name is set to "x" first so the assertion can prove that Load replaced it with the
            // default.
            SavedSettings vSettings = new SavedSettings { XmlPath = _Dir, XmlFileName = "none.xml", Name = "x" };
            Assert.True(vSettings.Load());
            Assert.Equal("default", vSettings.Name);

            // Truncated XML makes Load return false and keep the exception in LastException
            // instead of throwing.
            File.WriteAllText(Path.Combine(_Dir, "broken.xml"), "<SavedSettings><Count>");
            vSettings.XmlFileName = "broken.xml";
            Assert.False(vSettings.Load());
            Assert.NotNull(vSettings.LastException);
        }

        // ---- Sockets ----

        private static int FreePort()
        {
            // Port 0 lets the operating system pick an unused port. Stopping the listener releases
            // it for the server under test.
            TcpListener vListener = new TcpListener(IPAddress.Loopback, 0);
            vListener.Start();
            int vPort = ((IPEndPoint)vListener.LocalEndpoint).Port;
            vListener.Stop();
            return vPort;
        }

        private static SocketCommunicationServer NewServer(int pPort)
        {
            // RaiseReservedCommandDataReceive lets protocol-internal commands reach DataReceived
            // as well, which is why the handlers below test IsReservedCommand before acting.
            return new SocketCommunicationServer { LocalEndPoint = new IPEndPoint(IPAddress.Loopback, pPort), StandardReceiveTimeOut = 3000, RaiseReservedCommandDataReceive = true };
        }

        private static SocketCommunicationClient NewClient(int pPort)
        {
            return new SocketCommunicationClient { ServerEndPoint = new IPEndPoint(IPAddress.Loopback, pPort), StandardReceiveTimeOut = 3000, RaiseReservedCommandDataReceive = true };
        }

        private static void WaitFor(Func<bool> pCondition)
        {
            // The condition is polled up to 200 times at 25 ms, about 5 s. It is then asserted
            // once more, so a timeout shows up as a failed assertion.
            for (int i = 0; i < 200 && !pCondition(); i++) Thread.Sleep(25);
            Assert.True(pCondition());
        }

        [Fact]
        public void SocketClientAndServerExchangeCommandsWithAckAndReplyAndLeave()
        {
            int vPort = FreePort();
            SocketCommunicationServer vServer = NewServer(vPort);
            SocketCommunicationClient vClient = NewClient(vPort);
            List<string> vEvents = new List<string>();
            List<string> vClientReceived = new List<string>();
            // The events are raised on socket threads, so every list access goes through a lock.
            vServer.ClientConnected += (s, e) => { lock (vEvents) vEvents.Add("connected " + e.ClientListIndex); };
            vServer.ClientDisconnecting += (s, e) => { lock (vEvents) vEvents.Add("disconnecting " + e.ClientListIndex); };
            vServer.ClientDisconnected += (s, e) => { lock (vEvents) vEvents.Add("disconnected " + e.ClientListIndex); };
            vServer.AliveCommandReceived += (s, e) => { lock (vEvents) vEvents.Add("alive"); };
            vServer.DataReceived += (s, e) =>
            {
                // Only ordinary commands that request a reply are answered. The reply carries the
                // ASCII payload reversed, so "ping" becomes "gnip".
                if (!e.Command.IsReservedCommand && e.Command.CheckPacketTypeFlag(E_SocketPacketType.ReplyRequired))
                    vServer.SendToClient(e.FromSocket, e.Command.GetReplyResponse(Encoding.ASCII.GetBytes(new string(Encoding.ASCII.GetString(e.Command.Data).Reverse().ToArray()))));
            };
            // Each ordinary command received is recorded as "code:data". The server's command 9
            // with "hello" therefore appears as "9:hello".
            vClient.DataReceived += (s, e) => { if (!e.Command.IsReservedCommand) lock (vClientReceived) vClientReceived.Add(e.Command.CommandCode + ":" + Encoding.ASCII.GetString(e.Command.Data)); };
            try
            {
                Assert.True(vServer.Connect());
                Assert.True(vClient.Connect());
                // Client Connect returns before the server has added the client to its list, so
                // the test waits for the list to fill.
                WaitFor(() => vServer.Clients.Count == 1);

                Assert.True(vClient.IsAlive());
                Assert.True(vServer.IsClientAlive(0));

                // Command code 7 asks for both an acknowledgement and a reply, and Send returns
                // both in its result.
                SocketCmdBaseClass vCmd = new SocketCmdBaseClass(7, Encoding.ASCII.GetBytes("ping"), E_SocketPacketType.AckRequired | E_SocketPacketType.ReplyRequired);
                SocketCmdSendResult vResult = vClient.Send(vCmd);
                Assert.Equal(E_SocketSendResult.Done, vResult.Result);
                Assert.NotNull(vResult.AckCommand);
                Assert.Equal("gnip", Encoding.ASCII.GetString(vResult.ReplyCommand.Data));
                // Send assigns the packet ID. Client IDs fall in 129–255 and server IDs in 0–128,
                // as the two range checks show, so the two directions never share an ID.
                Assert.InRange(vCmd.PacketID, 129, 255);

                SocketCmdBaseClass vServerCmd = new SocketCmdBaseClass(9, Encoding.ASCII.GetBytes("hello"), E_SocketPacketType.AckRequired);
                Assert.Equal(E_SocketSendResult.Done, vServer.Send(vServerCmd).Result);
                Assert.InRange(vServerCmd.PacketID, 0, 128);
                WaitFor(() => { lock (vClientReceived) return vClientReceived.Contains("9:hello"); });

                Assert.True(vClient.Disconnect());
                // The "alive" entry comes from the liveness checks above. The index is -1 in the
                // disconnected event because the client has already left the list by then.
                WaitFor(() => { lock (vEvents) return vEvents.Contains("disconnected -1"); });
                lock (vEvents)
                    Assert.Equal(new[] { "connected 0", "alive", "disconnecting 0", "disconnected -1" }, vEvents.ToArray());
                // Left clients are removed automatically unless
                // RemoveClientsAutomaticallyWhenDisconnected is false, as in the slot test below.
                Assert.Empty(vServer.Clients);
            }
            finally
            {
                vClient.Disconnect();
                vServer.Disconnect();
            }
        }

        [Fact]
        public void SocketClientLearnsThatTheServerLeavesAndAStoppedServerIsNotAlive()
        {
            int vPort = FreePort();
            SocketCommunicationServer vServer = NewServer(vPort);
            SocketCommunicationClient vClient = NewClient(vPort);
            List<string> vEvents = new List<string>();
            vClient.ServerDisconnecting += (s, e) => { lock (vEvents) vEvents.Add("disconnecting"); };
            vClient.ServerDisconnected += (s, e) => { lock (vEvents) vEvents.Add("disconnected"); };
            try
            {
                // Connecting before any server listens returns false instead of throwing.
                Assert.False(vClient.Connect());
                Assert.True(vServer.Connect());
                Assert.True(vClient.Connect());
                WaitFor(() => vServer.Clients.Count == 1);

                // Stopping the server tells the connected client, which raises disconnecting and
                // then disconnected, and afterwards reports itself neither connected nor alive.
                Assert.True(vServer.Disconnect());
                WaitFor(() => { lock (vEvents) return vEvents.Count == 2; });
                Assert.Equal(new[] { "disconnecting", "disconnected" }, vEvents.ToArray());
                Assert.False(vClient.IsConnected);
                Assert.False(vClient.IsAlive());
            }
            finally
            {
                vClient.Disconnect();
                vServer.Disconnect();
            }
        }

        [Fact]
        public void SocketServerWithOneClientSlotListensAgainWhenTheClientLeaves()
        {
            int vPort = FreePort();
            SocketCommunicationServer vServer = NewServer(vPort);
            // With one slot, the server stops accepting as soon as the first client is in.
            vServer.MaxConnectedClientAccepted = 1;
            SocketCommunicationClient vFirst = NewClient(vPort);
            SocketCommunicationClient vSecond = NewClient(vPort);
            try
            {
                Assert.True(vServer.Connect());
                Assert.True(vFirst.Connect());
                WaitFor(() => !vServer.AcceptingNewClients);

                Assert.True(vFirst.Disconnect());
                WaitFor(() => vServer.AcceptingNewClients);
                // Once Connect has succeeded, IsConnected short-circuits, so Connect is not called
                // again while waiting.
                WaitFor(() => vSecond.IsConnected || vSecond.Connect());   // the flag is up before the server listens
                Assert.True(vSecond.IsAlive());
            }
            finally
            {
                vFirst.Disconnect();
                vSecond.Disconnect();
                vServer.Disconnect();
            }
        }

        [Fact]
        public void SocketServerKeepsAcceptingWhenAClientConnectedHandlerThrows()
        {
            int vPort = FreePort();
            SocketCommunicationServer vServer = NewServer(vPort);
            // Only the first client's handler throws. The assertions check that accepting
            // continues and that this client's link still works.
            vServer.ClientConnected += (s, e) => { if (e.ClientListIndex == 0) throw new InvalidOperationException("handler failed"); };
            SocketCommunicationClient vFirst = NewClient(vPort);
            SocketCommunicationClient vSecond = NewClient(vPort);
            try
            {
                Assert.True(vServer.Connect());
                Assert.True(vFirst.Connect());
                WaitFor(() => vServer.Clients.Count == 1);
                Assert.True(vSecond.Connect());
                WaitFor(() => vServer.Clients.Count == 2);
                Assert.True(vFirst.IsAlive());
            }
            finally
            {
                vFirst.Disconnect();
                vSecond.Disconnect();
                vServer.Disconnect();
            }
        }

        [Fact]
        public void SocketServerKeepingLeftClientSlotsAcceptsAgainIntoThem()
        {
            int vPort = FreePort();
            SocketCommunicationServer vServer = NewServer(vPort);
            // Two slots with left clients kept in the list: the clients that reconnect reuse those
            // entries, so the count is still 2 after four connections.
            vServer.MaxConnectedClientAccepted = 2;
            vServer.RemoveClientsAutomaticallyWhenDisconnected = false;
            int vConnected = 0, vDisconnected = 0;
            vServer.ClientConnected += (s, e) => Interlocked.Increment(ref vConnected);
            vServer.ClientDisconnected += (s, e) => Interlocked.Increment(ref vDisconnected);
            SocketCommunicationClient[] vClients = { NewClient(vPort), NewClient(vPort), NewClient(vPort), NewClient(vPort) };
            try
            {
                Assert.True(vServer.Connect());
                Assert.True(vClients[0].Connect());
                WaitFor(() => vConnected == 1);
                Assert.True(vClients[1].Connect());
                WaitFor(() => !vServer.AcceptingNewClients);

                Assert.True(vClients[0].Disconnect());
                Assert.True(vClients[1].Disconnect());
                WaitFor(() => vDisconnected == 2);
                WaitFor(() => vClients[2].IsConnected || vClients[2].Connect());
                // The third connection raises ClientConnected again, bringing the count to 3 even
                // though it takes a slot a left client held.
                WaitFor(() => vConnected == 3);
                WaitFor(() => vClients[3].IsConnected || vClients[3].Connect());
                Assert.True(vClients[3].IsAlive());
                Assert.Equal(2, vServer.Clients.Count);
            }
            finally
            {
                foreach (SocketCommunicationClient vClient in vClients) vClient.Disconnect();
                vServer.Disconnect();
            }
        }

        [Fact]
        public void SocketServerLearnsThatAClientClosedItsConnection()
        {
            int vPort = FreePort();
            SocketCommunicationServer vServer = NewServer(vPort);
            int vDisconnected = 0;
            vServer.ClientDisconnected += (s, e) => Interlocked.Increment(ref vDisconnected);
            try
            {
                Assert.True(vServer.Connect());
                // A raw TcpClient speaks none of the command protocol. Disposing it closes the
                // socket without the leaving command, and the server must still notice, raise
                // ClientDisconnected and drop the client.
                using (TcpClient vPeer = new TcpClient())
                {
                    vPeer.Connect(IPAddress.Loopback, vPort);
                    WaitFor(() => vServer.Clients.Count == 1);
                }   // closed without the leaving command
                WaitFor(() => vDisconnected == 1);
                Assert.Empty(vServer.Clients);
            }
            finally
            {
                vServer.Disconnect();
            }
        }

        // ---- ZipFileCompression (ZipStorer stand-in) ----

        [Fact]
        public void ZipFileCompressionCompressesAFolderAndExtractsIt()
        {
            string vSource = Path.Combine(_Dir, "Update");
            Directory.CreateDirectory(Path.Combine(vSource, "Sub"));
            File.WriteAllText(Path.Combine(vSource, "a.txt"), "first");
            File.WriteAllText(Path.Combine(Path.Combine(vSource, "Sub"), "b.txt"), "second");
            // The Zips folder is never created by the test, so the compressor has to create it.
            string vZip = Path.Combine(Path.Combine(_Dir, "Zips"), "update.zip");

            // The folder is stored under its own name, which is why extraction puts the files in
            // Out/Update.
            ZipFileCompression.CompressFolder(vZip, vSource);
            // Both calls target the same archive. The second call, with true, keeps the first
            // entry, because both files appear after extraction. The files are stored without
            // folders, so both land directly in Flat.
            ZipFileCompression.CompressFiles(Path.Combine(_Dir, "files.zip"), Path.Combine(vSource, "a.txt"));
            ZipFileCompression.CompressFiles(Path.Combine(_Dir, "files.zip"), true, Path.Combine(Path.Combine(vSource, "Sub"), "b.txt"));

            string vOut = Path.Combine(_Dir, "Out");
            ZipFileCompression.DecompressZipFile(vZip, vOut);
            Assert.Equal("first", File.ReadAllText(Path.Combine(Path.Combine(vOut, "Update"), "a.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(Path.Combine(Path.Combine(vOut, "Update"), "Sub"), "b.txt")));

            ZipFileCompression.DecompressZipFile(Path.Combine(_Dir, "files.zip"), Path.Combine(_Dir, "Flat"));
            Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(Path.Combine(_Dir, "Flat")).Select(Path.GetFileName).OrderBy(f => f).ToArray());
        }

        [Fact]
        public void ZipFileCompressionRefusesAnEntryOutsideTheDestination()
        {
            string vZip = Path.Combine(_Dir, "evil.zip");
            File.WriteAllText(Path.Combine(_Dir, "evil.txt"), "x");
            // The archive is built directly with an entry name that begins with "..\", pointing
            // outside any extraction folder.
            ZipStorer vStorer = ZipStorer.Create(vZip, "");
            vStorer.AddFile(ZipStorer.Compression.Deflate, Path.Combine(_Dir, "evil.txt"), @"..\Out2\evil.txt", "");
            vStorer.Close();

            // Extraction throws IOException, and the next line checks that nothing was written to
            // the folder the entry named.
            Assert.Throws<IOException>(() => ZipFileCompression.DecompressZipFile(vZip, Path.Combine(_Dir, "Out")));
            Assert.False(File.Exists(Path.Combine(Path.Combine(_Dir, "Out2"), "evil.txt")));
        }

        // ---- The other statics, as their callers use them ----

        [Fact]
        public void CheckProcessTellsNeverStartedRunningAndExited()
        {
            // A Process object that was never started is reported as NeverStarted.
            Assert.Equal(CheckProcess.E_ProcessAliveStatus.NeverStarted, CheckProcess.GetProcessAliveStatus(new Process()));
            // A 30 second sleep keeps the process running during the check. It is killed and
            // waited for in finally so the next check sees Exited.
            Process vProcess = Process.Start(new ProcessStartInfo("/bin/sleep", "30") { UseShellExecute = false });
            try
            {
                Assert.Equal(CheckProcess.E_ProcessAliveStatus.Alive, CheckProcess.GetProcessAliveStatus(vProcess));
            }
            finally
            {
                vProcess.Kill();
                vProcess.WaitForExit();
            }
            Assert.Equal(CheckProcess.E_ProcessAliveStatus.Exited, CheckProcess.GetProcessAliveStatus(vProcess));

            // The test's own process is always running, and a name carrying a new GUID matches no
            // process.
            Assert.True(CheckProcess.IsProcessRunning(Process.GetCurrentProcess().ProcessName));
            Assert.False(CheckProcess.IsProcessRunning("NoSuchProcess" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void FileVersionsCompareByPartsAndNumbersParseWithAPoint()
        {
            FileVersion vCurrent = new FileVersion("2.10.5");
            // Versions are compared part by part as numbers: 10 > 9 in the second part, so 2.10.5
            // >= 2.9.7. Against 2.10.6 the last part decides, 5 < 6.
            Assert.True(vCurrent >= new FileVersion(2, 9, 7));
            Assert.False(vCurrent >= new FileVersion(2, 10, 6));
            Assert.True(vCurrent == new FileVersion(2, 10, 5));
            Assert.Equal("2.10.5", vCurrent.ToString());
            // NFI parses with a point as the decimal separator, whatever the current culture uses.
            Assert.Equal(1.5, double.Parse("1.5", StringConversions.NFI));
        }

        [Fact]
        public void ClassSerializationRoundTripsAnObject()
        {
            Dictionary<string, int> vData = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } };
            // The bytes produced by ObjectToByteArray turn back into a dictionary with the same
            // key/value pairs.
            Dictionary<string, int> vBack = (Dictionary<string, int>)ClassSerialization.ByteArrayToObject(ClassSerialization.ObjectToByteArray(vData));
            Assert.Equal(vData, vBack);
        }

        // ---- WinForms on Xvfb ----

        /// <summary>Runs pAct on the first open form of type T once it is shown, through a UI timer.</summary>
        private static System.Windows.Forms.Timer OnForm<T>(Action<T> pAct) where T : Form
        {
            // A WinForms timer ticks on the message loop that ShowDialog runs, so it can act on a
            // modal form while the test thread is blocked inside Show.
            System.Windows.Forms.Timer vTimer = new System.Windows.Forms.Timer { Interval = 100 };
            vTimer.Tick += (s, e) =>
            {
                // Only a visible form counts, so a form that exists but is not yet shown is
                // skipped until a later tick.
                T vForm = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (vForm == null) return;
                // Stopping before the action ensures it runs once, even if the form stays open.
                vTimer.Stop();
                // A form the action can't answer is closed, so its test fails instead of hanging.
                try { pAct(vForm); }
                catch { vForm.Close(); }
            };
            vTimer.Start();
            // The caller disposes the returned timer with using, which stops it if the form never
            // appeared.
            return vTimer;
        }

        /// <summary>
        /// Searches the control tree depth first and returns the first visible button whose text
        /// matches exactly, mnemonic "&amp;" included, or null if none matches.
        /// </summary>
        private static Button FindButton(Control pParent, string pText)
        {
            foreach (Control vChild in pParent.Controls)
            {
                if (vChild is Button && vChild.Visible && vChild.Text == pText) return (Button)vChild;
                Button vFound = FindButton(vChild, pText);
                if (vFound != null) return vFound;
            }
            return null;
        }

        [Fact]
        public void HMessageBoxOpensAndReturnsTheButtonPressed()
        {
            string vShown = null;
            // The shown message and caption are captured before No is clicked, so the check after
            // the dialog sees exactly what was displayed.
            using (OnForm<frmMsg>(f => { vShown = f.lblText.Text + "|" + f.Text; FindButton(f, "&No").PerformClick(); }))
            {
                // Show blocks until a button closes the form and returns that button's
                // DialogResult.
                Assert.Equal(DialogResult.No, SHMessageBox.Show("Save the changes?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question));
            }
            Assert.Equal("Save the changes?|Question", vShown);

            // Escape answers with the cancel button.
            using (OnForm<frmMsg>(f => f.CancelButton.PerformClick()))
            {
                Assert.Equal(DialogResult.Cancel, SHMessageBox.Show("Retry?", "Warning", MessageBoxButtons.RetryCancel));
            }
            // Without buttons its own OK button answers.
            using (OnForm<frmMsg>(f => FindButton(f, "OK").PerformClick()))
            {
                // An instance Show given only a message offers an OK button that returns
                // DialogResult.OK.
                Assert.Equal(DialogResult.OK, new HMessageBox().Show("Done"));
            }
        }

        [Fact]
        public void SafeThreadServicesWriteToAControlFromAnotherThread()
        {
            Form vForm = new Form();
            Label vLabel = new Label();
            vForm.Controls.Add(vLabel);
            // The worker starts only once the form is shown, so its handle exists for the
            // cross-thread calls.
            vForm.Shown += (s, e) => new Thread(() =>
            {
                // The finally block closes the form even if the write throws, so ShowDialog always
                // returns and the assertion runs.
                try { SafeThreadServices.WriteText(vLabel, "from worker"); }
                finally { SafeThreadServices.CloseForm(vForm); }
            }).Start();
            vForm.ShowDialog();
            Assert.Equal("from worker", vLabel.Text);
        }
    }
}
