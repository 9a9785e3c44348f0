/*
 * Creates new fill-up presets for this collection, setting each one's Parent to the collection.
 */
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    public class TELREVEXCanisterFillUpPresets
        : hCanisterFillUpPresets
    {
        public override ICanisterFillUpPreset GetNewPresetInstance()
        {
            return new TELREVEXCanisterFillUpPreset(){Parent = this};
        }
    }
}
