/*
 * Canister settings for the TELREVEX dispenser that decide which agitation group a canister
 * belongs to. The group index is either the stored base value or, depending on the owning
 * SAETPCPRev1Dispenser's association mode, a value derived from the pump index of the canister's
 * first circuit. Turning agitation on assigns a group from the canister number in blocks of eight.
 * Fill-up presets are created with these settings as their parent.
 */
using hDispenserInterfaces;
using hStorageManagementPCL;
using System;

namespace syriRo.Dispenser
{
    public class TELREVEXCanisterSettings : hCanisterSettings
    {
        public override int AgitationGroupIndex
        {
            get
            {
                try
                {
                    int res = base.AgitationGroupIndex;
                    // The dispenser is three parent steps up; if any step is missing, or the
                    // dispenser is another type or has no features, the stored base value is
                    // returned unchanged.
                    if (base.Parent != null && base.Parent.Parent != null && base.Parent.Parent.Parent != null)
                    {
                        IDispenser dispenser = base.Parent.Parent.Parent;
                        if (dispenser is SAETPCPRev1Dispenser && dispenser.Features != null)
                        {
                            switch ((dispenser as SAETPCPRev1Dispenser).CastedDispenserFeatures.CanistersAgitationGroupAssociationMode)
                            {
                                case E_CanisterAgitationGroupsAssociationMode.DefaultFromCircuit:
                                    res = this.DefaultAgitationGroupIndex;
                                    break;
                                // Custom is the only mode that keeps the stored value; every other
                                // mode uses the circuit-derived default.
                                case E_CanisterAgitationGroupsAssociationMode.Custom:
                                    break;
                                default:
                                    res = this.DefaultAgitationGroupIndex;
                                    break;
                            }
                        }
                    }
                    return res;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
            set
            {
                base.AgitationGroupIndex = value;
            }
        }

        public override ICanisterFillUpPresets GetNewFillUpPresetsInstance()
        {
            return new TELREVEXCanisterFillUpPresets()
            {
                Parent = this
            };
        }

        public override bool HasAgitation
        {
            get
            {
                return base.HasAgitation;
            }
            set
            {
                if (value)
                {
                    // Rounds up: canister number 8 gives group 1, 9 gives group 2, and 0 gives
                    // group 0.
                    int groupSize = 8;
                    bool reminder = (base.Parent.Number % groupSize) != 0;
                    int group = base.Parent.Number / groupSize;
                    if (reminder)
                    {
                        group++;
                    }
                    base.AgitationGroup = group;
                }
                else
                {
                    base.AgitationGroup = 0;
                }
            }
        }

        public int DefaultAgitationGroupIndex
        {
            get
            {
                int res = -1;
                try
                {
                    if (base.Circuits != null && base.Circuits.Count > 0)
                    {
                        // Integer division of the first circuit's pump index, so index 13 gives
                        // group 1. No circuits, or any failure, gives -1.
                        res = base.Circuits[0].Settings.PumpIndex / 8;
                    }
                }
                catch (Exception ex)
                {
                    res = -1;
                    _Log.Error("Runtime error", ex);
                }
                return res;
            }
        }

        public string NumberToString
        {
            get
            {
                string res = "";
                try
                {
                    // Any failure, such as a missing parent, yields an empty string instead of an
                    // exception.
                    res = string.Format("{0} {1}", new object[] { hSharedStringsPCL.Properties.Resources.Canister, base.Parent.Number });
                }
                catch
                {
                    res = "";
                }
                return res;
            }
        }
    }
}
