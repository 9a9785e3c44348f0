/*
 * Reuses the TintWise POS license for the UDCP driver and differs only in the software ID it sets.
 * ActivateClass calls the parent's activation, which sets TintWise_POS, and then overwrites the ID
 * with UDCPDriver, so after a successful activation OnInitialize loads
 * UDCPDriver_PendingRequest.xml.
 */
using System;
using System.ComponentModel;

using hAMSLicense;

namespace HERO_License.SoftwareLicenses
{
    /// <summary>
    /// Custom License class for UDCP Driver Software License Management
    /// </summary>
    public class UDCPLicense : TintWisePosLicense
    {
        #region Class Initialization

        /// <summary>
        /// base() has already run OnInitialize once, and this call repeats the trial-day and
        /// pending-request loading.
        /// </summary>
        public UDCPLicense()
            : base()
        {
            try
            {
                OnInitialize();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public UDCPLicense(byte pDispenserIndex)
        {
            try
            {
                OnInitialize();

                //
                // Dispenser index must be valued after init otherwise will be written over
                //
                DispenserIndex = pDispenserIndex;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public UDCPLicense(byte[] pActivationKey)
        {
            try
            {
                // Activation comes before OnInitialize so the pending-request file is looked up
                // under the UDCPDriver name; the parent's parameterless constructor has already
                // initialised once under the earlier ID.
                ActivateClass(pActivationKey);

                OnInitialize();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public UDCPLicense(byte[] pActivationKey, byte pDispenserIndex)
        {
            try
            {
                ActivateClass(pActivationKey);

                OnInitialize();

                //
                // Dispenser index must be valued after init otherwise will be written over
                //
                DispenserIndex = pDispenserIndex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override bool ActivateClass(byte[] pActivationKeys)
        {
            try
            {
                bool RetVal = false;

                if (base.ActivateClass(pActivationKeys))
                {
                    // Set only after the parent's activation succeeds, replacing TintWise_POS.
                    ManagedSoftwareID = E_SoftwareID.UDCPDriver;

                    RetVal = true;
                }

                return RetVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }
}
