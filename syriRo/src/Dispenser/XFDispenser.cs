/*
 * Dispenser variant that uses XF canisters. When their available levels cannot cover a dispense
 * alone, it shrinks the amount to what can be taken before refill and flags a refill afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using hDispenserInterfaces;
using hTELREVEXConnectionHelper;
using hUnitConverter;

namespace syriRo.Dispenser
{
	public class XFDispenser : SAETPCPRev1Dispenser
	{
		public XFDispenser()
			: base("", null)
		{
		}

		public XFDispenser(string pDataPath, TELREVEXConnectionHelper pPlatforSpecificConnectionHelper)
			: base(pDataPath, pPlatforSpecificConnectionHelper)
		{
		}

		protected override ICanisters GetCanistersNewInstance()
		{
			return new XFCanisters(this);
		}

		protected override void ManageCanItemRefillReservations(IDispensingCanItem pCanItem,
			IAmount pCurrentDispenseRequiredAmount)
		{
			try
			{
				List<ICanister> lAvailableCanisters = pCanItem.AvailableCanisters.Where(item => item is XFCanister).ToList();
				double lSW = pCurrentDispenseRequiredAmount.ColorantSW;
				// A non-positive specific weight is replaced by 1, so weight reservations are
				// never divided by zero.
				if (lSW <= 0)
					lSW = 1;

				double lAvailableLevels =
					lAvailableCanisters.Sum(item => item.LocalData.AvailableLevel);
				if (lAvailableLevels < pCurrentDispenseRequiredAmount.Ml)
				{
					// Only volume-type reservations count; weight-based static amounts are divided
					// by the specific weight to get ml.
					double lRemainingAfterFillUps = lAvailableCanisters
						.SelectMany(item => item.LocalData.GetFillUpDuringDispenseReservations(pCanItem)).ToList()
						.Where(item => item.AmountType == E_FillUpDuringDispenseReservationAmountType.Volume)
						.Sum(item => item.IsFillUpStaticAmountByWeight ? (item.FillUpStaticAmount / lSW) : item.FillUpStaticAmount);
					if ((lAvailableLevels + lRemainingAfterFillUps) >= pCurrentDispenseRequiredAmount.Ml)
					{
						// The largest ml-to-threshold value becomes the new amount, e.g. canisters
						// giving 410 and 120 yield 410. If no value is positive, the amount is
						// left unchanged.
						double lMl = lAvailableCanisters.Max(item => (item as XFCanister).GetMlToEmptyCanister());
						if (lMl > 0)
						{
							pCurrentDispenseRequiredAmount.Ml = lMl;
							pCanItem.RefillAfterNextDispenseNeeded = true;
						}
					}
				}
			}
			catch (Exception ex1)
			{
				_Log.Error("Runtime error", ex1);
				throw;
			}
		}
	}
}
