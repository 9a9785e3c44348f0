/*
 * Holds the fill-up presets of one canister settings object and creates new preset instances
 * already linked back to this collection.
 */
using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    public class hCanisterFillUpPresets : hSynchronizableBaseItem<ICanisterFillUpPreset>, ICanisterFillUpPresets
    {
        private ICanisterSettings _Parent;
        public ICanisterSettings Parent
        {
            set
            {
                if (value != _Parent)
                {
                    _Parent = value;
                    OnPropertyChanged("Parent");
                }
            }
            get
            {
                return _Parent;
            }
        }
        /// <summary>
        /// Sets the new preset's Parent to this collection; the method itself does not add the
        /// preset to the collection.
        /// </summary>
        public virtual ICanisterFillUpPreset GetNewPresetInstance()
        {
            hCanisterFillUpPreset lNewPreset = new hCanisterFillUpPreset();
            lNewPreset.Parent = this;
            return lNewPreset;

        }
    }
}
