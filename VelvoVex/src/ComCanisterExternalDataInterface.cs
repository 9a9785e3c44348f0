/*
 * Declares the COM contract for canister capacity, level, minimum level and pump-rate values, plus
 * members for dispense checks, data validation, time-to-full estimates and cloning. Only
 * signatures appear here, so the implementing class decides how the values relate.
 */
using System;
using hDispenserInterfaces;
using System.Runtime.InteropServices;

namespace VelvoVex
{
    /// <summary>
    /// COM view of canister level and pump data, with both absolute and percentage level
    /// properties.
    /// </summary>
    [Guid("DAA4976A-13B8-4345-BC4B-9474A617C83F")]
    public interface ComCanisterExternalDataInterface
    {
        double InternalCapacity { get; set; }

        int AgitationGroup { get; set; }

        double InternalCurrentLevel { get; set; }

        double InternalCurrentLevelPerc { get; set; }

        double InternalMinimumLevelPerc { get; set; }

        double InternalMinimumLevel { get; set; }

        double PumpMlPerSec { get; set; }

        double PumpLtPerMin { get; set; }

        CanisterSettings Parent { get; set; }

        /// <summary>
        /// The only property here without a setter, so COM callers can read this status but not
        /// assign it.
        /// </summary>
        E_CanisterLevelStatus LevelStatus { get; }

        bool CanDispense();
        bool CanDispense(double pML);

        bool ValidateData();

        int SecondsToFull();

        int MillisecondsToFull();

        object Clone();
    }
}
