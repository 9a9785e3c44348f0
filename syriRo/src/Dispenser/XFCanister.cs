/*
 * Canister variant that builds XF settings and local data and computes how many ml can be drawn
 * before the level reaches the refill threshold.
 */
using System;
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    public class XFCanister : TELREVEXCanister
    {
        public XFCanister()
            : base()
        {
        }

        protected override ICanisterSettings GetNewSettingsInstance()
        {
            return new XFCanisterSettings();
        }

        protected override ICanisterLocalData GetNewLocalDataInstance()
        {
            return new XFCanisterLocalData();
        }

        public double GetMlToEmptyCanister()
        {
            try
            {
                double ret = 0;
                // Returns 0 when settings or local data are missing.
                if(Settings != null && LocalData != null)
                {
                    XFCanisterSettings lSettings = Settings as XFCanisterSettings;
                    // Level minus minimum, minus a percentage of the warning-to-minimum band; e.g.
                    // level 500, minimum 50, warning 150, 40%: 500-50-40 = 410. The result can be
                    // negative.
                    ret = (LocalData as XFCanisterLocalData).CurrentLevel - lSettings.MinimumLevel - ((lSettings.WarningLevel - lSettings.MinimumLevel) * lSettings.RefillDuringDispenseThresholdPerc / 100);
                }
                return ret;
            }
            catch (Exception ex1)
            {
                _Log.Error("Runtime error", ex1);
                throw;
            }
        }
    }
}
