/*
 * Drives the licence classes through program starts: NewLicence makes each TintWisePosLicense with
 * the library key and a serial and records it, and a second object built with the same serial
 * stands for the next start, reading back what the first one stored. The constructor points the
 * registry value PData at the run's temp folder before any test makes a licence, and Dispose
 * resets every recorded licence after the test. StoreTrialValue rewrites one encoded trial value
 * in the licence file and in both registry hives at once, which is how the tests simulate days
 * passing, a clock set back or a lowered day count. The remaining tests check Crypting's bytes,
 * the saved online request, and the starter's launch token, argument splitting and language list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using hAMSLicense;
using hAMSLicenseDataModel;
using HERO_License;
using HERO_License.SoftwareLicenses;
using HERO_StarterUtilities;
using Microsoft.Win32;
using SelbeBex.Statics;
using Xunit;

namespace Tintwise.Tests
{
    /// <summary>
    /// Licence (012), AMS data model (006) and starter utilities (019), through the real licence
    /// classes as the starter creates them: TintWisePosLicense with the library key, data under
    /// HERODataPath\Licenses (registry PData pointed at a temp folder), registry copies in Mono's
    /// emulated registry. Each licence gets a random serial (Matricola), so its request code, and
    /// with it its .lic file and registry keys, are new on every run.
    /// </summary>
    [Collection("HERO_SW registry")]
    public class LicenseTests : IDisposable
    {
        /// <summary>
        /// One folder per process, shared by every test of the class; the GUID in the name keeps
        /// separate runs from reading each other's licence files.
        /// </summary>
        private static readonly string DataDir = Path.Combine(Path.GetTempPath(), "tw-licence-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Serials come from 1 to int.MaxValue - 1 (Next excludes its upper bound), so tests in one
        /// run almost never share a serial and with it a licence file and registry keys.
        /// </summary>
        private static readonly Random Rnd = new Random();
        /// <summary>
        /// xunit builds a new instance for each test, so this list holds only the licences of the
        /// running test and Dispose resets just those.
        /// </summary>
        private readonly List<TintWisePosLicense> _Made = new List<TintWisePosLicense>();

        /// <summary>
        /// Runs before each test, so the registry value is written before any NewLicence call; the
        /// collection keeps this class from running in parallel with any other class in the same
        /// collection, which would see the same key.
        /// </summary>
        public LicenseTests()
        {
            Directory.CreateDirectory(DataDir);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\HERO_SW\Path", "PData", DataDir);
        }

        /// <summary>
        /// ResetLicense removes the licence file and the registry copies (the last test shows a
        /// reset serial starting as a first start again), so a test's trial state does not survive
        /// the test.
        /// </summary>
        public void Dispose()
        {
            foreach (TintWisePosLicense lic in _Made)
            {
                lic.ResetLicense();
            }
        }

        /// <summary>
        /// The second constructor argument is passed as 0 everywhere in these tests. A fresh object
        /// with an earlier serial behaves as the next start of the same installation.
        /// </summary>
        private TintWisePosLicense NewLicence(int pMatricola)
        {
            TintWisePosLicense lic = new TintWisePosLicense(Common.ActivationKey, 0);
            lic.Matricola = pMatricola;
            _Made.Add(lic);
            return lic;
        }

        /// <summary>Writes one trial value, encoded as the licence stores it, to all three stores.</summary>
        private static void StoreTrialValue(TintWisePosLicense pLic, string pName, byte[] pEncoded)
        {
            // The same hex string goes to every store; the INI file keeps the bare name under
            // section Trial, while both registry hives prefix it with "Trial_".
            string value = Common.GetStringFromByteArray(pEncoded);
            INIFile.WriteINIValue(pLic.LicenseFileCompletePath, "Trial", pName, value);
            Registry.SetValue(pLic.RegistryCurrentUserFullPath, "Trial_" + pName, value);
            Registry.SetValue(pLic.RegistryLocalMachineFullPath, "Trial_" + pName, value);
        }

        /// <summary>
        /// Counts both a false return and any exception as a refusal, so a test passes whichever
        /// way Register rejects a code.
        /// </summary>
        private static bool Refused(Func<bool> pRegister)
        {
            try { return !pRegister(); }
            catch (Exception) { return true; }
        }

        [Fact]
        public void FirstStartCreatesTrialAndDaysCountDown()
        {
            // A new serial has nothing stored: the first check reports FirstTime, creates the .lic
            // file under DataDir\Licenses and starts the trial at 120 days.
            int serial = Rnd.Next(1, int.MaxValue);
            TintWisePosLicense lic = NewLicence(serial);

            Assert.Equal(E_CheckLicenseResult.FirstTime, lic.CheckLicense());
            Assert.Equal(E_SoftwareLicenseType.Trial, lic.LicenseType);
            Assert.Equal(120, lic.TrialDaysLeft);
            Assert.True(File.Exists(Path.Combine(DataDir, "Licenses", lic.LicenseFileName)));

            // Five days later: the last check date is five days back in every store.
            StoreTrialValue(lic, "TLCD", new Crypting(Common.ActivationKey).EncodeDateTime(DateTime.Now.AddDays(-5)));
            // The next start sees the last check five days back and charges them: 120 - 5 = 115,
            // with the result Normal because the data is consistent.
            TintWisePosLicense next = NewLicence(serial);
            Assert.Equal(E_CheckLicenseResult.Normal, next.CheckLicense());
            Assert.Equal(E_SoftwareLicenseType.Trial, next.LicenseType);
            Assert.Equal(115, next.TrialDaysLeft);
        }

        [Fact]
        public void ExpiredTrialIsRefused()
        {
            int serial = Rnd.Next(1, int.MaxValue);
            TintWisePosLicense lic = NewLicence(serial);
            lic.CheckLicense();

            Crypting crypting = new Crypting(Common.ActivationKey);
            // Two days left, last check three days ago: 2 - 3 falls below zero, so the next start
            // makes the licence Expired with 0 days and NeedToAdvise true.
            StoreTrialValue(lic, "TDL", crypting.EncodeInt(2));
            StoreTrialValue(lic, "TLCD", crypting.EncodeDateTime(DateTime.Now.AddDays(-3)));

            TintWisePosLicense next = NewLicence(serial);
            next.CheckLicense();
            Assert.Equal(E_SoftwareLicenseType.Expired, next.LicenseType);
            Assert.Equal(0, next.TrialDaysLeft);
            Assert.True(next.NeedToAdvise());
            // The expired state is what is stored: a further start is still refused.
            TintWisePosLicense again = NewLicence(serial);
            again.CheckLicense();
            Assert.Equal(E_SoftwareLicenseType.Expired, again.LicenseType);
        }

        [Fact]
        public void TrialCannotBeRewoundByClockOrByDeletingTheLicenceFile()
        {
            int serial = Rnd.Next(1, int.MaxValue);
            TintWisePosLicense lic = NewLicence(serial);
            lic.CheckLicense();

            // Clock set back: the last check lies in the future, three days are charged.
            StoreTrialValue(lic, "TLCD", new Crypting(Common.ActivationKey).EncodeDateTime(DateTime.Now.AddDays(5)));
            TintWisePosLicense back = NewLicence(serial);
            // UnexpectedDataFixed reports that the future date was noticed and corrected; the
            // count is 120 - 3 = 117.
            Assert.Equal(E_CheckLicenseResult.UnexpectedDataFixed, back.CheckLicense());
            Assert.Equal(117, back.TrialDaysLeft);

            // Licence file deleted: the registry copies keep the trial, no new first start.
            File.Delete(back.LicenseFileCompletePath);
            TintWisePosLicense noFile = NewLicence(serial);
            Assert.NotEqual(E_CheckLicenseResult.FirstTime, noFile.CheckLicense());
            Assert.Equal(117, noFile.TrialDaysLeft);
        }

        [Fact]
        public void WrongActivationCodeIsRefusedStoredLicenceReadBackAndReset()
        {
            int serial = Rnd.Next(1, int.MaxValue);
            TintWisePosLicense lic = NewLicence(serial);
            lic.CheckLicense();

            // Typed text that is no code, a code of the wrong length, and the request code itself.
            Assert.True(Refused(() => lic.Register(Common.GetByteArrayFromString("0123456789ABCDEF0123456789ABCDEF"))));
            Assert.True(Refused(() => lic.Register(new byte[] { 1, 2, 3 })));
            Assert.True(Refused(() => lic.Register(lic.RequestCode)));
            Assert.Equal(E_SoftwareLicenseType.Trial, lic.LicenseType);
            // A refused code writes nothing to the Code value of section License, and the licence
            // stays Trial.
            Assert.Equal("", INIFile.ReadINIValue(lic.LicenseFileCompletePath, "License", "Code", ""));

            // The stored licence is read back and checked by the next start.
            TintWisePosLicense next = NewLicence(serial);
            // No time has passed since the first check, so the second start reads the stored trial
            // back unchanged: Normal, Trial, 120 days.
            Assert.Equal(E_CheckLicenseResult.Normal, next.CheckLicense());
            Assert.Equal(E_SoftwareLicenseType.Trial, next.LicenseType);
            Assert.Equal(120, next.TrialDaysLeft);

            // After the reset the same serial starts as FirstTime, which with the earlier test
            // (file deleted, registry copies kept the trial) shows the reset also clears the
            // registry copies.
            next.ResetLicense();
            Assert.False(File.Exists(next.LicenseFileCompletePath));
            Assert.Equal(E_CheckLicenseResult.FirstTime, NewLicence(serial).CheckLicense());
        }

        [Fact]
        public void LicenceFlagsAreReadAndCannotBeRaisedInTheFile()
        {
            int serial = Rnd.Next(1, int.MaxValue);
            TintWisePosLicense lic = NewLicence(serial);
            lic.CheckLicense();
            Assert.False(lic.GetFlag(E_TintWisePosLicenseFlags.Update));
            Assert.False(lic.GetFlag(E_TintWisePosLicenseFlags.UpdateDownload));

            // Update and UpdateDownload written into the licence file by hand.
            int raised = (1 << (int)E_TintWisePosLicenseFlags.Update) | (1 << (int)E_TintWisePosLicenseFlags.UpdateDownload);
            INIFile.WriteINIValue(lic.LicenseFileCompletePath, "License", "Flags",
                Common.GetStringFromByteArray(new Crypting(Common.ActivationKey).EncodeInt(raised)));

            TintWisePosLicense next = NewLicence(serial);
            // The raised bits in the file are noticed (UnexpectedDataFixed) and not taken over:
            // both flags read false again.
            Assert.Equal(E_CheckLicenseResult.UnexpectedDataFixed, next.CheckLicense());
            Assert.False(next.GetFlag(E_TintWisePosLicenseFlags.Update));
            Assert.False(next.GetFlag(E_TintWisePosLicenseFlags.UpdateDownload));
        }

        [Fact]
        public void ClassesWorkOnlyWithTheLibraryKey()
        {
            byte[] wrongKey = { 1, 2, 3, 4, 5, 6, 7, 8 };
            // With a key that is not the library key, the two-argument constructor throws
            // TypeLoadException.
            Assert.Throws<TypeLoadException>(() => new TintWisePosLicense(wrongKey, 0));

            // The one-argument constructor still builds an object, but an inactive Expired one
            // whose CheckLicense throws; Crypting with that key throws on first use.
            TintWisePosLicense lic = new TintWisePosLicense(wrongKey);
            Assert.False(lic.IsActive);
            Assert.Equal(E_SoftwareLicenseType.Expired, lic.LicenseType);
            Assert.Throws<TypeLoadException>(() => lic.CheckLicense());
            Assert.Throws<TypeLoadException>(() => new Crypting(wrongKey).EncodeInt(1));
        }

        [Fact]
        public void CryptingGivesStandardTripleDesBytes()
        {
            // Reference bytes from openssl des-ede3-cbc with the class's key 1..24 and IV 1..8.
            Crypting crypting = new Crypting(Common.ActivationKey);
            Assert.Equal("791425AAC51B270F", Common.GetStringFromByteArray(crypting.EncodeInt(1)));
            Assert.Equal(1, crypting.DecodeInt(Common.GetByteArrayFromString("791425AAC51B270F")));
            Assert.Equal("1202FCE74192BA0D3A018C823C0594DA", Common.GetStringFromByteArray(crypting.EncodeDouble(45000.5)));
            Assert.Equal(45000.5, crypting.DecodeDouble(Common.GetByteArrayFromString("1202FCE74192BA0D3A018C823C0594DA")));
            // Twenty bytes are not a multiple of the 8-byte Triple DES block, so this round trip
            // also covers the padding.
            byte[] plain = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20 };
            Assert.Equal(plain, crypting.DecodeBytes(crypting.EncodeBytes(plain)));
        }

        [Fact]
        public void OnlineRequestIsRefusedSavedAsXmlAndItsStatusRead()
        {
            int serial = Rnd.Next(1, int.MaxValue);
            TintWisePosLicense lic = NewLicence(serial);
            lic.CheckLicense();

            // Login and sending both report true, yet the request saved below has status Failed;
            // the test relies only on the request file being written.
            Assert.True(lic.AMSLicenseLogin("vendor@example.com", "secret").Result);
            Assert.True(lic.SendOnlineRequest("new licence", (int)E_PendingRequestType.Online, "shop@example.com", "").Result);
            Assert.True(lic.PendingRequestFileExists);

            // The next start loads the saved request.
            TintWisePosLicense next = NewLicence(serial);
            // PedingReq is filled from the saved file when the object is built, without
            // CheckLicense; the serial is stored as its decimal string.
            PendingRequest saved = next.PedingReq;
            Assert.Equal(lic.PedingReq.Id, saved.Id);
            Assert.Equal(serial.ToString(), saved.DispenserSerialNumber);
            Assert.Equal((int)E_SoftwareID.TintWise_POS, saved.SwId);
            Assert.Equal((int)E_RequestStatus.Failed, saved.RequestStatus);
            Assert.Equal((int)E_PendingRequestType.Online, saved.RequestType);
            Assert.Equal("new licence", saved.RequestNotes);

            // Asking for the status keeps Failed, and a later CheckLicense leaves the trial
            // untouched.
            PendingRequestStatusResult status = next.CheckOnlineLicenseStatus().Result;
            Assert.Equal((int)E_RequestStatus.Failed, status.requestStatus);
            next.CheckLicense();
            Assert.Equal(E_SoftwareLicenseType.Trial, next.LicenseType);
        }

        [Fact]
        public void LaunchTokenIsValidWithinItsTimeOnly()
        {
            // The token is built from the library key; the second argument acts as the allowed
            // age: valid at once within 5000, a random string is refused, and after about 2.1 s a
            // limit of 1000 refuses the same token.
            string token = StarterUtilities.StaticGetValidationArgumentsString(Common.ActivationKey);
            Assert.True(StarterUtilities.StaticValidateArgumentsString(token, 5000));
            Assert.False(StarterUtilities.StaticValidateArgumentsString("00112233", 5000));
            Thread.Sleep(2100);
            Assert.False(StarterUtilities.StaticValidateArgumentsString(token, 1000));
        }

        [Fact]
        public void ArgumentsStringIsSplitWithQuotes()
        {
            // Runs of spaces separate like one space, and a quoted part becomes one element
            // without its quotes, keeping its inner space.
            Assert.Equal(new[] { "/S", @"C:\Program Files\x", "ONLYDEMO:1" },
                StarterUtilities.StaticGetArgumentsArray(@"/S  ""C:\Program Files\x"" ONLYDEMO:1"));
        }

        [Fact]
        public void TintWiseLanguageListIsRead()
        {
            // Tab-separated columns with a header row; the header is skipped, so two data rows
            // give two languages in file order.
            string file = Path.Combine(DataDir, "TintWiseLanguageCodes.txt");
            File.WriteAllText(file, "Name\tNativeName\tEnglishName\tDisplayName\tTintWiseName\r\n"
                + "it-IT\titaliano (Italia)\tItalian (Italy)\tItaliano\tITA\r\n"
                + "en-GB\tEnglish (UK)\tEnglish (United Kingdom)\tEnglish\tENG\r\n");
            List<TintWiseLanguage> languages = StarterUtilities.StaticGetTintWiseLanguages(file);
            Assert.Equal(2, languages.Count);
            Assert.Equal("it-IT", languages[0].Name);
            Assert.Equal("ITA", languages[0].TintWiseName);
            Assert.Equal("English (United Kingdom)", languages[1].EnglishName);
        }
    }
}
