/*
 * Extends the generic process manager with per-instance settings, so the license and registration
 * state that decide whether a process may start come from those settings. The four-argument
 * constructor passes the executable, busy file, instance and arguments to the base. The
 * two-argument one relies on the base's parameterless constructor and only stores the settings and
 * arguments.
 */
using System;

namespace hTintwiseStarter
{
    public class LicensedProcessManager : HERO_ProcessManager.ProcessManager
    {
        public LicensedProcessManager(string pExeFullFileName, string pBusyFullFileName, InstanceSettings pSettings, string pArguments):
            base(pExeFullFileName, pBusyFullFileName, pSettings.Instance, pArguments)
        {
            _Settings = pSettings;
            _ExtraArguments = pArguments;
        }

        public LicensedProcessManager(InstanceSettings pSettings, string pArguments)
        {
            _Settings = pSettings;
            _ExtraArguments = pArguments;
        }

        private string _ExtraArguments = "";

        private InstanceSettings _Settings;

        private Hero_TintWiseCL.TintWiseCL _TintWiseCL;

        private Hero_TintWiseCL.TintWiseStartInfo _TintWiseStartInfo;

        public string ExtraArguments
        {
            get
            {
                return _ExtraArguments;
            }
            set
            {
                _ExtraArguments = value;
            }
        }

        public HERO_License.SoftwareLicenses.TintWisePosLicense License
        {
            get { return 
                _Settings.License; 
            }
        }

        public bool PreviousRegistered 
        {
            get 
            { 
                try
                {
                    return _Settings.PreviousLicenseRegistered; 
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public Hero_TintWiseCL.TintWiseCL TintWiseCL { get { return _TintWiseCL; } }

        public bool CanStart()
        {
            bool lCanStart = false;

            try
            {
                // && binds tighter than ||: start when the license is not Demo and its check
                // result is not BadProtection, or whenever a previous license was registered.
                // Example: a Demo license with PreviousLicenseRegistered true may start; any
                // exception yields false.
                if (License.LicenseType != HERO_License.E_SoftwareLicenseType.Demo && License.CheckLicenseResult != HERO_License.E_CheckLicenseResult.BadProtection || _Settings.PreviousLicenseRegistered)
                    lCanStart = true;
            }
            catch { }
            return lCanStart;
        }

    }
}
