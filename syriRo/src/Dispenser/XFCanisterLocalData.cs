/*
 * Adds a rule to the base dispense check: a canister whose level status is Empty cannot dispense,
 * even when the base check passes.
 */
using System;
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    public class XFCanisterLocalData : TELREVEXCanisterLocalData
    {
        public override bool CanDispense(double pML)
        {
            try
            {
                bool lRet = base.CanDispense(pML);
                if (lRet)
                {
                    if (LevelStatus == E_CanisterLevelStatus.Empty)
                        lRet = false;
                }

                return lRet;
            }
            catch (Exception ex1)
            {
                _Log.Error("Runtime error", ex1);
                throw;
            }
        }
    }
}
