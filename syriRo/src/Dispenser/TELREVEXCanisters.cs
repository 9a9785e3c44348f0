/*
 * Canister collection for the TELREVEX dispenser; the base collection calls the factory override
 * so that each canister it creates is a TELREVEXCanister.
 */
using hDispenserInterfaces;
using hUnitConverter;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Canister collection that creates TELREVEX canisters.
    /// </summary>
    public class TELREVEXCanisters : hCanisters
    {
        public TELREVEXCanisters(IDispenser pParent)
            : base(pParent)
        {
        }

        public SAETPCPRev1Dispenser CastedParent
        {
            get
            {
                // Null when the parent is not an SAETPCPRev1Dispenser.
                return base.Parent as SAETPCPRev1Dispenser;
            }
        }

        protected override ICanister GetNewCanisterInstance()
        {
            return new TELREVEXCanister();
        }
    }
}
