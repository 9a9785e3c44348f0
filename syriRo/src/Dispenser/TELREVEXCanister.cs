/*
 * Canister type for the TELREVEX dispenser that exposes measurement units taken from the
 * hVirtualDispenser two parent steps up (Parent.Parent). The customizable units are fetched again
 * on every read. The base units, and the percentage and grams units drawn from them, are cached in
 * fields after the first successful lookup. The two factory overrides let the base canister create
 * TELREVEX-specific settings and local data objects.
 */
using hDispenserInterfaces;
using hUnitConverter;
using System;

namespace syriRo.Dispenser
{
    public class TELREVEXCanister : hCanister
    {
        /// <summary>
        /// Lazily filled caches; null means the lookup has not succeeded yet, and it is retried on
        /// the next read.
        /// </summary>
        private IUnit _GramsUnit;
        private IUnit _PercUnit;
        private hDispenserBaseUnits _BaseUnits;

        public TELREVEXCanister()
            : base()
        {
        }

        protected hDispenserCustomizableUnits CustomizablesUnits
        {
            get
            {
                // Default result: when the grandparent is not an hVirtualDispenser, or the lookup
                // throws, callers get a fresh empty units object rather than null. Nothing is
                // cached, so each read repeats the lookup.
                hDispenserCustomizableUnits res = new hDispenserCustomizableUnits();
                try
                {
                    if (base.Parent?.Parent is hVirtualDispenser)
                    {
                        res = (base.Parent.Parent as hVirtualDispenser).CustomizablesUnits;
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return res;
            }
        }

        protected hDispenserBaseUnits BaseUnits
        {
            get
            {
                hDispenserBaseUnits res = this._BaseUnits;
                // Cached only on success; while the grandparent is not a virtual dispenser, null
                // is returned and the lookup is repeated next time.
                if (res == null)
                {
                    try
                    {
                        if (base.Parent?.Parent is hVirtualDispenser)
                        {
                            this._BaseUnits = (base.Parent.Parent as hVirtualDispenser).BaseUnits;
                            res = this._BaseUnits;
                        }
                    }
                    catch (Exception ex)
                    {
                        _Log.Error("Runtime error", ex);
                    }
                }
                return res;
            }
        }

        protected override ICanisterSettings GetNewSettingsInstance()
        {
            return new TELREVEXCanisterSettings();
        }

        protected override ICanisterLocalData GetNewLocalDataInstance()
        {
            return new TELREVEXCanisterLocalData();
        }

        public IUnit CurrentLevelUnit
        {
            get
            {
                try
                {
                    return this.CustomizablesUnits.CurrentLevelUnit;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    // Logged and rethrown, so callers still see the failure.
                    throw;
                }
            }
        }

        public IUnit CapacityUnit
        {
            get
            {
                try
                {
                    return this.CustomizablesUnits.CapacityUnit;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }

        public IUnit FillUpUnit
        {
            get
            {
                try
                {
                    return this.CustomizablesUnits.FillUpUnit;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }

        public IUnit PercUnit
        {
            get
            {
                // Depends on BaseUnits being reachable; while it is null, reading its PercUnit
                // throws and nothing is cached, and GramsUnit below behaves the same way.
                if (this._PercUnit == null)
                {
                    this._PercUnit = this.BaseUnits.PercUnit;
                }
                return this._PercUnit;
            }
        }

        public IUnit GramsUnit
        {
            get
            {
                if (this._GramsUnit == null)
                {
                    this._GramsUnit = this.BaseUnits.GramsUnit;
                }
                return this._GramsUnit;
            }
        }
    }
}
