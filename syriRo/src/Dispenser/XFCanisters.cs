/*
 * Canister collection for the XF dispenser that creates an XFCanister for each new entry.
 */
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
	public class XFCanisters : TELREVEXCanisters
	{
		public XFCanisters(IDispenser pParent) : base(pParent)
		{
		}

		protected override ICanister GetNewCanisterInstance()
		{
			return new XFCanister();
		}
	}
}
