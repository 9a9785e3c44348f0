/*
 * Holds the dispenser's circuits and turns their purge settings into purge cans.
 * GetPurgeDispensingCans picks associated circuits with enabled purge items and builds one generic
 * can for purges that neither recover product nor need a minimum scheduled dispense, plus one can
 * per colorant for the rest, then numbers the cans. GetCanisterPurgeDispensingCan builds a single
 * can for one canister, and IsPurgeNeed reports whether any associated circuit needs a purge.
 * These methods read each circuit's specific settings as TELREVEX settings.
 */
namespace syriRo.Dispenser
{
    using System;
    using System.Collections.Generic;
    using hDispenserInterfaces;
    using System.Linq;
    using syriRo.Protocol;
    using hSharedStringsPCL.Properties;

    /// <summary>
    /// Circuit collection of a TELREVEX dispenser: builds purge cans and checks whether any purge
    /// is needed.
    /// </summary>
    public class TELREVEXCircuits : hCircuits
    {
        public TELREVEXCircuits(hVirtualDispenser pParent) : base(pParent)
        {
            this._Parent = pParent;
        }

        /// <summary>
        /// Null when the parent is not an SAETPCPRev1Dispenser.
        /// </summary>
        public SAETPCPRev1Dispenser CastedParent => this._Parent as SAETPCPRev1Dispenser;

        /// <summary>
        /// All purge cans, whether or not a purge is currently needed; the result can be null when
        /// no can is built.
        /// </summary>
        public IEnumerable<TELREVEXPurgeDispensingCan> GetPurgeDispensingCans()
        {
            try
            {
                return GetPurgeDispensingCans(false);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when no circuit qualifies; exceptions are logged and
        /// rethrown.
        /// </summary>
        public IEnumerable<TELREVEXPurgeDispensingCan> GetPurgeDispensingCans(bool pOnlyInAlarm)
        {
            try
            {
                List<TELREVEXPurgeDispensingCan> tToReturn = null;
                // A circuit qualifies when its canister is associated, its purge settings have
                // items and are enabled, and, if pOnlyInAlarm is true, a purge is currently
                // needed.
                var tCircuitsToUse = (from myItem in this
                                      where myItem.ParentCanister != null &&
                                      myItem.ParentCanister.Association.IsAssociated == true &&
                                      (myItem.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.HasChilds == true &&
                                      (myItem.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.PurgeEnabled == true &&
                                      (pOnlyInAlarm == false || (myItem.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.IsPurgeNeeded())
                                      select myItem).ToList();

                if (tCircuitsToUse != null && tCircuitsToUse.Count > 0)
                {

                    // Groups the purge settings by whether the current item recovers product or a
                    // minimum scheduled dispense is needed; key false holds purges that need no
                    // recovery, and key true holds the others.
                    var tGroupedPurgeSettings = from myItem in from myItem in tCircuitsToUse select (myItem.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings
                                                group myItem by (myItem.CurrentPurgeSettingsItem.RecoverProduct || myItem.MinimumScheduledDispense.IsNeeded);

                    // Every false-key setting adds its current item to one shared generic can.
                    var tQuickPurgeRequired = tGroupedPurgeSettings.FirstOrDefault(myItem => myItem.Key == false);
                    if (tQuickPurgeRequired != null)
                    {
                        var tTempGenericCan = new TELREVEXPurgeDispensingCan();
                        tTempGenericCan.Info.CanDisplayName = Resources.GenericPurgeCan;

                        foreach (TELREVEXPurgeSettings itemInAlarm in tQuickPurgeRequired)
                        {
                            tTempGenericCan.Add(itemInAlarm.CurrentPurgeSettingsItem.GetDispensingCanItem());
                        }

                        if (tToReturn == null)
                        {
                            tToReturn = new List<TELREVEXPurgeDispensingCan>();
                        }
                        tToReturn.Add(tTempGenericCan);
                    }

                    var tTempPurgeRequired = tGroupedPurgeSettings.FirstOrDefault(myItem => myItem.Key == true);
                    if (tTempPurgeRequired != null)
                    {

                        // Recovery purges are split by colorant ID and code, so circuits of the
                        // same colorant share one can. For each setting the can gets the current
                        // item and, when needed, the minimum scheduled dispense item, and it
                        // always asks for product recovery after the purge.
                        var tGroupedPurgeSettingsInAlarmByProduct = from myItem in tTempPurgeRequired
                                                                    group myItem by $"ID={myItem.Parent.ParentCanister.Association.ColorantID}, Code={myItem.Parent.ParentCanister.Association.ColorantCode}";
                        foreach (var itemGroupedPurgeSettingsInAlarmByProduct in tGroupedPurgeSettingsInAlarmByProduct)
                        {
                            var tTempCustomPurgeCan = new TELREVEXPurgeDispensingCan();
                            tTempCustomPurgeCan.CastedInfo.RecoverProductAfterPurgeRequired = true;

                            if (itemGroupedPurgeSettingsInAlarmByProduct.Count() > 0)
                            {
                                // The name comes from the first setting in the group; every member
                                // has the same colorant key.
                                tTempCustomPurgeCan.Info.CanDisplayName = $"{Resources.PurgeCanForColorant} {itemGroupedPurgeSettingsInAlarmByProduct.ElementAt(0).Parent.ParentCanister.Association.ColorantFullAssociationString}";
                            }

                            foreach (TELREVEXPurgeSettings itemInAlarm in itemGroupedPurgeSettingsInAlarmByProduct)
                            {
                                tTempCustomPurgeCan.Add(itemInAlarm.CurrentPurgeSettingsItem.GetDispensingCanItem());
                                if (itemInAlarm.MinimumScheduledDispense.IsNeeded)
                                {
                                    tTempCustomPurgeCan.Add(itemInAlarm.MinimumScheduledDispense.GetDispensingCanItem());
                                }
                            }
                            if (tToReturn == null)
                            {
                                tToReturn = new List<TELREVEXPurgeDispensingCan>();
                            }
                            tToReturn.Add(tTempCustomPurgeCan);
                        }
                    }
                }

                if (tToReturn != null && tToReturn.Count > 0)
                {
                    // Numbers the cans by list position, generic can first when present. For
                    // example, a generic can and two colorant cans become 1 of 3, 2 of 3 and 3 of
                    // 3.
                    foreach (var item in tToReturn)
                    {
                        item.Info.CurrentCan = tToReturn.IndexOf(item) + 1;
                        item.Info.TotalCan = tToReturn.Count;
                    }
                }

                return tToReturn;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds one can from every circuit of the canister, without checking whether purge is
        /// enabled or needed. Returns null for a null canister or a canister without circuits, and
        /// asks for product recovery when any current item recovers product or any minimum
        /// scheduled dispense is needed.
        /// </summary>
        public TELREVEXPurgeDispensingCan GetCanisterPurgeDispensingCan(ICanister pCanister)
        {
            try
            {
                TELREVEXPurgeDispensingCan tToReturn = null;
                if (pCanister != null && pCanister.Settings != null && pCanister.Settings.Circuits != null && pCanister.Settings.Circuits.Count > 0)
                {
                    tToReturn = new TELREVEXPurgeDispensingCan();
                    // An associated canister names the can after its colorant; otherwise the
                    // generic purge can name is used.
                    if (pCanister.Association.IsAssociated)
                    {
                        tToReturn.Info.CanDisplayName = $"{Resources.PurgeCanForColorant} {pCanister.Association.ColorantFullAssociationString}";
                    }
                    else
                    {
                        tToReturn.Info.CanDisplayName = Resources.GenericPurgeCan;
                    }
                    foreach (var tempItemCircuit in pCanister.Settings.Circuits)
                    {
                        var tTemp = (tempItemCircuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings;
                        if (tTemp.CurrentPurgeSettingsItem != null)
                        {
                            tToReturn.Add(tTemp.CurrentPurgeSettingsItem.GetDispensingCanItem());
                            if (tTemp.CurrentPurgeSettingsItem.RecoverProduct)
                            {
                                tToReturn.CastedInfo.RecoverProductAfterPurgeRequired = true;
                            }
                        }
                        // Checked even when the circuit has no current purge item.
                        if (tTemp.MinimumScheduledDispense.IsNeeded)
                        {
                            tToReturn.Add(tTemp.MinimumScheduledDispense.GetDispensingCanItem());
                            tToReturn.CastedInfo.RecoverProductAfterPurgeRequired = true;
                        }
                    }
                }
                return tToReturn;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }

        }

        public bool IsPurgeNeed()
        {
            try
            {
                // Unlike GetPurgeDispensingCans, this does not check HasChilds or PurgeEnabled and
                // only asks IsPurgeNeeded; the whole list is built before it is counted.
                var tTemp = (from myItem in this
                             where myItem.ParentCanister != null &&
                             myItem.ParentCanister.Association.IsAssociated == true &&
                             (myItem.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.IsPurgeNeeded()
                             select myItem).ToList();

                if (tTemp != null && tTemp.Count > 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public override ICircuit GetNewInstance()
        {
            // The current Count becomes the new circuit's index, so circuits added one by one get
            // 0, 1, 2 and so on.
            return new TELREVEXCircuit(this._Parent, this.Count);
        }

        /// <summary>
        /// With TELREVEX features, the number of circuits comes from the number of boards;
        /// otherwise the base rule applies.
        /// </summary>
        public override bool InitCircuits(bool pSave)
        {
            bool tToReturn = false;
            try
            {
                if (Parent?.Features != null && Parent.Features is TELREVEXDispenserFeatures)
                {
                    // Passes the board-based circuit count to the overload that takes an explicit
                    // number.
                    tToReturn = InitCircuits((Parent.Features as TELREVEXDispenserFeatures).MaxNOfReservedCircuitsBasedOnNOfBoards, pSave);
                }
                else
                {
                    tToReturn = base.InitCircuits(pSave);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as false instead of being rethrown.
                _Log.Error("Runtime error", ex);
                tToReturn = false;
            }
            return tToReturn;
        }
    }
}
