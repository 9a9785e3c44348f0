/*
 * Stores a new canister level only when the fill-up check accepts it. The check takes either a
 * signed amount added to the current level or, when setting, an absolute level. When the first
 * circuit has a level sensor and fill-up by level sensor is not enabled, the result is capped at
 * the sensor target.
 */
using System.Linq;

namespace syriRo.Dispenser
{
    public class TELREVEXCanisterLocalData : hDispenserInterfaces.hCanisterLocalData
    {
        public override double CurrentLevel
        {
            get => base.CurrentLevel;
            set
            {
                // A rejected value is dropped without notice, and the level keeps its previous
                // value.
                if (IsAmountMlValidForFillUp(value, true))
                {
                    base.CurrentLevel = value;
                }
            }
        }

        public bool IsAmountMlValidForFillUp(double pMl, bool pIsSetAmount = false)
        {
            bool ret = false;
            try
            {
                // An absolute level always passes this stage. A delta passes only if the resulting
                // level stays within 0..Capacity; e.g. level 300, capacity 500: +150 passes, while
                // +250, -350 and 0 fail.
                if (pIsSetAmount)
                    ret = true;
                else
                    ret = (pMl > 0 && pMl != 0 && ((CurrentLevel + pMl) <= Parent.Settings.Capacity)) ||
                          (pMl < 0 && ((CurrentLevel + pMl) >= 0));

                if (ret)
                {
                    if (Parent?.Settings?.Circuits != null && Parent.Settings.Circuits.Count > 0)
                    {
                        // Only the first circuit's settings are consulted.
                        TELREVEXCircuit lCircuit = Parent.Settings.Circuits.First() as TELREVEXCircuit;
                        if (lCircuit?.Settings?.DispenserSpecificSettings != null &&
                            lCircuit.Settings.DispenserSpecificSettings is TELREVEXDispenserSpecificCircuitSettings)
                        {
                            TELREVEXDispenserSpecificCircuitSettings lTELREVEXDispenserSpecificCircuitSettings =
                                lCircuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings;
                            if (lTELREVEXDispenserSpecificCircuitSettings.HasLevelSensor && !FillUpEnabledByLevelSensor)
                            {
                                // For a set amount the value itself is compared with the target;
                                // for a delta the resulting level is compared.
                                if (pIsSetAmount)
                                    ret = (pMl <= lTELREVEXDispenserSpecificCircuitSettings.LevelSensorTarget);
                                else
                                    ret = ((pMl + CurrentLevel) <=
                                           lTELREVEXDispenserSpecificCircuitSettings.LevelSensorTarget);
                            }
                        }
                    }
                }
            }
            catch (global::System.Exception ex1)
            {
                _Log.Error("Runtime error", ex1);
                // On any error the amount is treated as valid, so the setter stores it.
                ret = true;
            }
            return ret;
        }
    }
}
