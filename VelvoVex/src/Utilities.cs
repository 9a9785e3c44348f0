/*
 * Checks a dispensing formula against the dispenser before dispensing and returns a
 * ControlFormulaResult. The result lists the components and circuits that are in level alarm, in
 * purge alarm or in data error. The check also writes into the formula: it sets each component's
 * circuit, fills in a missing colorant code, ID and specific weight from the canister association,
 * and builds a canister list when a component's quantity is split over several canisters. Each
 * status is applied only when it ranks above the current eResult, so the numeric order of
 * E_ControlFormulaResult decides which status is reported overall.
 */
using System;
using hDispenserInterfaces;
using System.Collections.Generic;

using LorleTor;


namespace VelvoVex
{
    public static class Utilities
    {

        static public ControlFormulaResult ControlFormula(DispensingFormula pFormula, VDispenser pDrv)
        {
            try
            {
                ControlFormulaResult fr = new ControlFormulaResult();
                int circ, i;

                // Runs before any component is examined. The split logic further down switches on
                // pFormula.DispensingType.
                pDrv.ManageDispensingType(pFormula);

                fr.eResult = E_ControlFormulaResult.Ok;
                // With canister management on, every component is mapped to canisters and then
                // checked for level and purge alarms. With it off, the only check is that each
                // component has a positive circuit number.
                if (pDrv.ManageCanisters)
                {
                    CanisterList clist = pDrv.Canisters;

                    for (i = 0; i < pFormula.Count; i++)
                    {
                        // Components dispensed externally are skipped completely: they are not
                        // changed and they appear in no result list.
                        if (!pFormula[i].DispenseExternally)
                        {

                            // reset canisterlist
                            if (pFormula[i].CanisterList != null)
                            {
                                pFormula[i].CanisterList.Clear();
                            }

                            circ = 0;
                            bool bAsociated = false;
                            List<int> associated = new List<int>();

                            // Canisters are looked up by colorant code first, and that match is
                            // narrowed by ID when both a code and an ID are given. If the code
                            // finds nothing, the ID is used instead. When narrowing, a canister
                            // whose association has no ID (0 or less) is kept, so a code match
                            // with an unset ID still counts.
                            if (pFormula[i].ColorantCode != "" || pFormula[i].ColorantID > 0)
                            {
                                if (pFormula[i].ColorantCode != "")
                                {
                                    associated = clist.GetAssociatedCanisters(pFormula[i].ColorantCode);
                                    if (associated.Count > 0 && pFormula[i].ColorantID > 0)
                                    {
                                        // Walks the list backwards so that RemoveAt does not shift
                                        // indexes that have not been visited yet.
                                        for (int k = associated.Count - 1; k >= 0; k--)
                                        {
                                            if (clist[associated[k]].Association.ColorantID > 0 && clist[associated[k]].Association.ColorantID != pFormula[i].ColorantID)
                                            {
                                                associated.RemoveAt(k);
                                            }
                                        }
                                    }
                                }

                                if (associated.Count == 0 && pFormula[i].ColorantID > 0)
                                {
                                    associated = clist.GetAssociatedCanisters(pFormula[i].ColorantID);
                                }


                                bAsociated = (associated.Count > 0);
                            }

                            // This is the fallback when no association matched. Circuit numbers
                            // start at 1 and list indexes at 0, so circuit 3 becomes index 2. The
                            // circuit is used only if it lies in 1..clist.Count.
                            if (!bAsociated && pFormula[i].Circuit > 0 && pFormula[i].Circuit <= clist.Count)
                            {
                                associated.Add(pFormula[i].Circuit - 1);
                            }

                            if (associated.Count > 0)
                            {
                                double kML = 0.0;
                                // A specific weight that is zero, negative or exactly 1 counts as
                                // unset. It is replaced by the first associated canister's weight,
                                // but only if that weight is positive.
                                if (pFormula[i].Sw <= 0.0 || pFormula[i].Sw == 1.0)
                                {
                                    if (clist[associated[0]].Association.ColorantSW > 0)
                                    {
                                        pFormula[i].Sw = clist[associated[0]].Association.ColorantSW;
                                    }
                                }

                                if (pFormula[i].ColorantCode == "")
                                {
                                    pFormula[i].ColorantCode = clist[associated[0]].Association.ColorantCode;
                                }

                                if (pFormula[i].ColorantID <= 0)
                                {
                                    pFormula[i].ColorantID = clist[associated[0]].Association.ColorantID;
                                }

                                // With a single canister, the component is bound to that
                                // canister's circuit. It goes into level alarm if the canister
                                // cannot dispense the requested millilitres.
                                if (associated.Count == 1)
                                {
                                    circ = clist[associated[0]].Circuit;
                                    pFormula[i].Circuit = circ;
                                    if (!(clist[associated[0]].LocalData.CanDispense(pFormula[i].ReqMl)))
                                    {
                                        fr.CircuitsInLevelAlarm.Add(circ);
                                        fr.CompsInLevelAlarm.Add(i);
                                        if (fr.eResult < E_ControlFormulaResult.NotAvailable)
                                        {
                                            fr.eResult = E_ControlFormulaResult.NotAvailable;
                                        }
                                    }
                                }
                                else
                                {
                                    // The driver gets the first chance to choose among several
                                    // canisters. If it returns false, the default strategy below
                                    // runs. That strategy starts by making the canister with the
                                    // highest available level the main circuit; on a tie the first
                                    // one found is kept.
                                    if (!pDrv.DispenserMultiCanisterCustomOptimization(pDrv, pFormula, i, ref circ, associated))
                                    {
                                        double maxLevel = double.MinValue;
                                        int index = 0;
                                        for (int j = 0; j < associated.Count; j++)
                                        {
                                            if (clist[associated[j]].LocalData.AvailableLevel > maxLevel)
                                            {
                                                maxLevel = clist[associated[j]].LocalData.AvailableLevel;
                                                index = j;
                                                circ = clist[associated[j]].Circuit;
                                            }
                                        }

                                        // Splitting is tried only when the calibration settings
                                        // allow it for this quantity and dispensing type.
                                        // Otherwise the whole quantity must come from the
                                        // highest-level canister.
                                        if (pDrv.Calibration.MultiCanister.CanDispenseMultiCanister(pFormula[i].ReqMl, pFormula.DispensingType))
                                        {
                                            double tolerableVolume = 0.0;
                                            // For gravimetric dispensing a security volume is held
                                            // back from the split and later added to the main
                                            // canister only. For example, ReqMl 100 with security
                                            // 5 over three canisters gives 95/3 ≈ 31.67 ml each,
                                            // and the main canister is checked and loaded with
                                            // 36.67 ml.
                                            switch (pFormula.DispensingType)
                                            {
                                                case E_DispensingType.Volumetric:
                                                case E_DispensingType.Combined:
                                                case E_DispensingType.Other:
                                                case E_DispensingType.NotSet:
                                                    tolerableVolume = pFormula[i].ReqMl;
                                                    break;

                                                case E_DispensingType.Gravimetric:
                                                    tolerableVolume = pFormula[i].ReqMl - pDrv.Calibration.MultiCanister.GravimetricSecurityML;
                                                    break;
                                            }

                                            bool bCanDispense = false;
                                            List<int> originalAssociated = new List<int>();
                                            List<int> notUsedAssociated = new List<int>();
                                            for (int k = 0; k < associated.Count; k++)
                                            {
                                                originalAssociated.Add(associated[k]);
                                            }

                                            // First tries to split over all n canisters. If any
                                            // canister cannot supply its share, the lowest-level
                                            // canister is dropped and the split is retried over
                                            // n-1. This repeats until every remaining canister can
                                            // cope or none are left. For example, 100 ml over four
                                            // canisters tries 25 ml each, then 33.33 ml over the
                                            // three that remain.
                                            for (int n = originalAssociated.Count; n > 0 && !bCanDispense; n--)
                                            {
                                                kML = tolerableVolume / n;
                                                bCanDispense = true;

                                                for (int j = 0; j < originalAssociated.Count & bCanDispense; j++)
                                                {
                                                    Canister can = pDrv.Canisters[originalAssociated[j]];
                                                    double formulaKML = kML;
                                                    if (pFormula[i].DispensingType == E_DispensingType.Gravimetric && circ == clist[originalAssociated[j]].Circuit)
                                                    {
                                                        formulaKML += pDrv.Calibration.MultiCanister.GravimetricSecurityML;
                                                    }

                                                    // A linked secondary canister must be able to hold
                                                    // the whole requested quantity, not just its share.
                                                    if (can.Settings.IsLinkedSecondaryCanister)
                                                    {
                                                        formulaKML = pFormula[i].ReqMl;
                                                    }

                                                    if (!can.LocalData.CanDispense(formulaKML))
                                                    {
                                                        bCanDispense = false;
                                                    }
                                                }

                                                if (!bCanDispense)
                                                {
                                                    // Finds the canister with the lowest available level
                                                    // to drop. Because the test uses <=, the last of
                                                    // several equal levels is the one chosen. The
                                                    // dropped canister moves to notUsedAssociated.
                                                    maxLevel = double.MaxValue;
                                                    index = 0;
                                                    for (int j = 0; j < originalAssociated.Count; j++)
                                                    {
                                                        if (clist[originalAssociated[j]].LocalData.AvailableLevel <= maxLevel)
                                                        {
                                                            maxLevel = clist[originalAssociated[j]].LocalData.AvailableLevel;
                                                            index = j;
                                                        }
                                                    }

                                                    notUsedAssociated.Add(originalAssociated[index]);
                                                    originalAssociated.RemoveAt(index);
                                                }
                                            }

                                            if (bCanDispense)
                                            {

                                                // Using fewer canisters than were associated is
                                                // reported as not optimized, but only when the
                                                // driver asks for that warning.
                                                if (originalAssociated.Count < associated.Count)
                                                {
                                                    if (pDrv.AdviseIfNotOptimizedMultiCanister)
                                                    {
                                                        fr.CompsNotOptimized.Add(i);
                                                        if (fr.eResult < E_ControlFormulaResult.NotOptimized)
                                                            fr.eResult = E_ControlFormulaResult.NotOptimized;
                                                    }
                                                }

                                                // A canister list is built only when two or more
                                                // canisters share the quantity. The main canister
                                                // goes in first with its share plus any gravimetric
                                                // security, then the others with the plain share.
                                                if (originalAssociated.Count != 1)
                                                {
                                                    if (pFormula[i].CanisterList == null)
                                                    {
                                                        pFormula[i].CanisterList = new DispensingCanisterList(pFormula[i]);
                                                    }

                                                    pFormula[i].CanisterList.Clear();

                                                    // Finds the position of the main circuit among the
                                                    // canisters that were kept. If it is not among them,
                                                    // the first kept canister is used.
                                                    index = 0;
                                                    for (int j = 0; j < originalAssociated.Count; j++)
                                                    {
                                                        if (circ == clist[originalAssociated[j]].Circuit)
                                                        {
                                                            index = j;
                                                            break;
                                                        }
                                                    }

                                                    double mainKML = kML;
                                                    if (pFormula[i].DispensingType == E_DispensingType.Gravimetric && circ == clist[originalAssociated[index]].Circuit)
                                                    {
                                                        mainKML += pDrv.Calibration.MultiCanister.GravimetricSecurityML;
                                                    }
                                                    pFormula[i].CanisterList.Add(new DispensingCanister(pFormula[i].CanisterList, clist[originalAssociated[index]].Circuit, mainKML));

                                                    for (int j = 0; j < originalAssociated.Count; j++)
                                                    {
                                                        if (j != index)
                                                        {
                                                            pFormula[i].CanisterList.Add(new DispensingCanister(pFormula[i].CanisterList, clist[originalAssociated[j]].Circuit, kML));
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // When no set of canisters can supply the quantity,
                                                // the component and every originally associated
                                                // circuit go into level alarm, not only the
                                                // canisters tried last.
                                                fr.CompsInLevelAlarm.Add(i);
                                                for (int j = 0; j < associated.Count; j++)
                                                {
                                                    fr.CircuitsInLevelAlarm.Add(clist[associated[j]].Circuit);
                                                }

                                                if (fr.eResult < E_ControlFormulaResult.NotAvailable)
                                                    fr.eResult = E_ControlFormulaResult.NotAvailable;
                                            }
                                        }
                                        else
                                        {
                                            // Splitting is not allowed here, so the chosen
                                            // highest-level canister must hold the full quantity
                                            // on its own.
                                            if (!clist.GetItemFromCircuit(circ).LocalData.CanDispense(pFormula[i].ReqMl))
                                            {
                                                fr.CircuitsInLevelAlarm.Add(circ);
                                                fr.CompsInLevelAlarm.Add(i);
                                                if (fr.eResult < E_ControlFormulaResult.NotAvailable)
                                                {
                                                    fr.eResult = E_ControlFormulaResult.NotAvailable;
                                                }
                                            }
                                        }


                                    }


                                    // In the multi-canister case this sets the component's circuit
                                    // to circ. That is the circuit the driver picked, or the
                                    // highest-level one the default strategy started from.
                                    pFormula[i].Circuit = circ;
                                }
                            }
                            else
                            {
                                // No canister matched by code, by ID or by circuit, so the
                                // component is a data error.
                                fr.CompsDataError.Add(i);
                                if (fr.eResult < E_ControlFormulaResult.DataError)
                                    fr.eResult = E_ControlFormulaResult.DataError;
                            }
                        }
                    }


                    // Purge alarms are checked only when purge settings exist, no component had a
                    // data error and the formula is not itself a purge formula. A single-canister
                    // component checks its own circuit. A split component checks every circuit in
                    // its canister list and reports each one that is in alarm, while its index is
                    // added only once.
                    if (pDrv.PurgeSettings != null && fr.CompsDataError.Count == 0)
                    {
                        if (!pFormula.IsPurgeFormula)
                        {
                            for (i = 0; i < pFormula.Count; i++)
                            {
                                if (!pFormula[i].DispenseExternally)
                                {
                                    if (!pFormula[i].IsMultiCanister)
                                    {
                                        if (pDrv.PurgeSettings.GetItemFromCircuit(pFormula[i].Circuit).IsInAlarm())
                                        {
                                            if (fr.eResult < E_ControlFormulaResult.InPurgeAlarm)
                                            {
                                                fr.eResult = E_ControlFormulaResult.InPurgeAlarm;
                                            }
                                            fr.CompsInPurgeAlarm.Add(i);
                                            fr.CircuitsInPurgeAlarm.Add(pFormula[i].Circuit);
                                        }
                                    }
                                    else
                                    {
                                        bool bPurgeAlarm = false;
                                        for (int j = 0; j < pFormula[i].CanisterList.Count; j++)
                                        {
                                            if (pDrv.PurgeSettings.GetItemFromCircuit(pFormula[i].CanisterList[j].Circuit).IsInAlarm())
                                            {
                                                fr.CircuitsInPurgeAlarm.Add(pFormula[i].CanisterList[j].Circuit);
                                                bPurgeAlarm = true;
                                            }
                                        }
                                        if (bPurgeAlarm)
                                        {
                                            fr.CompsInPurgeAlarm.Add(i);
                                            if (fr.eResult < E_ControlFormulaResult.InPurgeAlarm)
                                            {
                                                fr.eResult = E_ControlFormulaResult.InPurgeAlarm;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without canister management, each component that is not dispensed externally
                    // must already have a positive circuit. A failure sets DataError directly and
                    // records no component index.
                    for (i = 0; i < pFormula.Count; i++)
                    {
                        if (!pFormula[i].DispenseExternally)
                        {
                            if (pFormula[i].Circuit <= 0)
                            {
                                fr.eResult = E_ControlFormulaResult.DataError;
                            }
                        }
                    }
                }
                // The combined lists are built by concatenation, so a component or circuit that
                // falls in more than one category appears more than once.
                fr.CompsInAlarm.AddRange(fr.CompsInLevelAlarm);
                fr.CompsInAlarm.AddRange(fr.CompsInPurgeAlarm);
                fr.CompsInAlarm.AddRange(fr.CompsDataError);

                fr.CircuitsInAlarm.AddRange(fr.CircuitsInLevelAlarm);
                fr.CircuitsInAlarm.AddRange(fr.CircuitsInPurgeAlarm);

                return fr;

            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Public mutable statics, in seconds, shared by every caller. ControlFormula does not read
        /// them.
        /// </summary>
        static public double SharedCanisterRequestOkIntervalSeconds = 150.0;
        static public double SharedCanisterRequestFailedIntervalSeconds = 10.0;
    }

}
