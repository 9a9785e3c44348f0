/*
 * Changes a purge operation's expiry test so that it depends on its stored purge results when they
 * have the expected shape, and otherwise keeps the base operation's answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using hStorageManagementPCL;

using hCommunicationProtocol.TELREVEX;
using hTimers;
using velveVex;

namespace syriRo.Dispenser
{
    #region TELREVEXMaintenancePurgeOperation
    /// <summary>
    /// Represents a specific maintenance to purge the dispensing cans
    /// </summary>
    public class TELREVEXMaintenancePurgeOperation : TELREVEXMaintenanceOperation
    {
        #region Constructor
        public TELREVEXMaintenancePurgeOperation(TELREVEXMaintenance pParent)
            : base(pParent)
        {
        }

        public override bool IsExpired 
        {
            get 
            {
                // The base value is the default, returned whenever CustomObject is not a two-entry
                // result list or an error occurs.
                bool bResult = base.IsExpired;
                try
                {
                    // The is test already fails on null, so the null check adds no further case.
                    if (CustomObject != null && CustomObject is List<IEnumerable<TELREVEXPurgeDispensingCan>>)
                    {
                        List<IEnumerable<TELREVEXPurgeDispensingCan>> lPurgeResults = CustomObject as List<IEnumerable<TELREVEXPurgeDispensingCan>>;
                        // Only a list of exactly two result sets overrides the base value; with
                        // two entries, the first being non-null gives true even if the base said
                        // false, and a null first entry gives false, whatever the second holds.
                        if (lPurgeResults.Count() == 2)
                        {
                            // Test for nozzle colors only!
                            bResult = lPurgeResults.ElementAt(0) != null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After a logged error the value returned is still the base result.
                    _Log.Error("Runtime error", ex);
                }
                return bResult;
            }
        }
        #endregion
    }
    #endregion
}
