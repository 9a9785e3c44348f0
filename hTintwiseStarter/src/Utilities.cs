using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using HERO_UpgradeUtilities;
using System.Windows.Media.Animation;
using LorleTor;
using SelbeBex;
using SelbeBex.Statics;

namespace hTintwiseStarter
{
    /// <summary>
    /// Utilities funtions class contains the utilities functions to be called for the application
    /// </summary>
    public static class Utilities
    {
        #region Constants

        /// <summary>
        /// Autorestarted tag
        /// </summary>
        public const string AutoRestartedTag = "/AUTORESTARTED";

        /// <summary>
        /// Baloon timeout
        /// </summary>
        public const int BaloonTimeout = 3000;

        /// <summary>
        /// Automatic updates file name
        /// </summary>
        public const string AutomaticUpdatesFileName = "Update.xml";

        /// <summary>
        /// Automatic upload file name
        /// </summary>
        public const string AutomaticUploadFileName = "Upload.xml";

        /// <summary>
        /// Standard HERO TintWise update section name
        /// </summary>
        public const string StandardHEROTintWiseUpdateSectionName = "HERO_TintWise_POS";

        /// <summary>
        /// Silent update string
        /// </summary>
        public const string SilentUpdateString = "/SILENT";

        /// <summary>
        /// Automatic updates data path
        /// </summary>
        public const string AutomaticUpdatesDataPath = "\\UpdateData\\";

        #endregion

        #region Public methods

        /// <summary>
        /// Show an error message window to the user
        /// </summary>
        /// <param name="pEx">Instance containing the exception information</param>
        public static void ShowErrorMessage(Exception pEx)
        {
            // Any failure while reading the exception's message, a null exception included, is
            // swallowed, so the caller never gets a second exception out of its error path.
            try
            {
                ShowErrorMessage(pEx.Message);
            }
            catch
            {
                //catch all
            }
        }

        /// <summary>
        /// Show an error message window to the user
        /// </summary>
        /// <param name="pMessage">Message</param>
        public static void ShowErrorMessage(string pMessage)
        {
            // Showing the box can itself fail, for instance when no desktop is available. The
            // error is dropped so reporting a failure never throws.
            try
            {
                // The WinForms box is used by full name because the file also imports
                // System.Windows, which has its own MessageBox. The call blocks until the user
                // presses OK.
                System.Windows.Forms.MessageBox.Show(pMessage, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            catch
            {
                //catch all
            }
        }

        /// <summary>
        /// Get the dispenser for configuration
        /// </summary>
        /// <returns></returns>
        public static Int32 GetDispenserFamilyFromTintWise()
        {
            // -1 is returned when no machine type is configured or the type has no family in the
            // switch. It is not a member of E_TintWiseDispenserFamily, so callers must check for
            // it before casting.
            Int32 vDisp = -1;

            try
            {
                // The type is read only when the INI declares it, so an absent key gives -1 and
                // not a mapping of some default.
                if (GalraTo.IsTintWiseINIMachineTypeAvailable)
                {
                    // The enum orders differ between machine types and families. For example, MT3
                    // maps to Eureka (1) and NT3 to Newton (2), so the cases must be matched by
                    // name and never by number.
                    switch ((HE_MachineType)GalraTo.TintWiseINIMachineType)
                    {
                        case HE_MachineType.TintWisePCP:
                            vDisp = (Int32)E_TintWiseDispenserFamily.Archimede;
                            break;
                        case HE_MachineType.TintWiseNT3:
                            vDisp = (Int32)E_TintWiseDispenserFamily.Newton;
                            break;
                        case HE_MachineType.TintWiseMT3:
                            vDisp = (Int32)E_TintWiseDispenserFamily.Eureka;
                            break;
                        // Other machine types, including any manual type, leave -1. Manual and
                        // Unknown are never returned here.
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrowing the caught variable resets the stack trace to this method.
                throw (ex);
            }

            return vDisp;
        }

        #endregion
    }
}
