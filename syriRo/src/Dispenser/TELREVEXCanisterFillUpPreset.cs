/*
 * Gets the preset's fill-up unit by walking five Parent links up to the owning
 * SAETPCPRev1Dispenser and reading its customizable units.
 */
using System;
using hUnitConverter;

namespace syriRo.Dispenser
{
	public class TELREVEXCanisterFillUpPreset
		: hDispenserInterfaces.hCanisterFillUpPreset
	{
        public IUnit FillUpUnit
        {
            get
            {
                try
                {
                    // If any link is null or the top is not that dispenser type, the exception is
                    // logged and rethrown.
                    return (Parent.Parent.Parent.Parent.Parent as SAETPCPRev1Dispenser).CustomizablesUnits.FillUpUnit;
                }
                catch (Exception ex1)
                {
                    _Log.Error("Runtime error", ex1);
                    throw;
                }
            }
        }
    }
}
