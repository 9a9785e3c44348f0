/*
 * Dispenses one can on this dispenser and turns the outcome into a can status. ManageCanDispensing
 * picks the circuits still waiting or in progress, orders them, and may add recirculation entries.
 * For a simultaneous purge can it interleaves them by circuit. It then marks their parent items in
 * progress and calls DispenseCanItemCircuitsAsync. That method runs volumetric circuits first and
 * gravimetric items second, using a shared flag so that the second stage is skipped after a
 * failure. Afterwards the caller adds dispensed amounts to the parent items, maps the highest
 * circuit status to pCan.Status, and clears the recirculation manager's in-progress flag in a
 * finally block.
 */
namespace syriRo.Dispenser
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using hDefaultScalePCL;
    using hDispenserInterfaces;
    using velveVex;
    using syriRo.Protocol;
    using hStorageManagementPCL;
    using hUnitConverter;

    public partial class TELREVEXDispenserCommands : hDispenserCommands, IDisposable
    {
        /// <summary>
        /// Exceptions are logged and rethrown. pCan.Status is only set when the body runs to the
        /// end.
        /// </summary>
        public override async Task ManageCanDispensing(IDispensingCan pCan)
        {
            try
            {
                // The can itself is the item sequence, so for eNone and for purge cans the items
                // keep their stored order.
                IEnumerable<IDispensingCanItem> myList = ((IEnumerable<IDispensingCanItem>) pCan);
                bool myIsPurgeCan = pCan is TELREVEXPurgeDispensingCan;

                // Purge cans keep their own order
                if (!myIsPurgeCan)
                {
                    switch (_Parent.CastedDispenserFeatures.FormulaSortMode)
                    {
                        case E_FormulaSortMode.eNone:
                            break;
                        case E_FormulaSortMode.eIncreasingVolume:
                            // OrderBy is stable, so items with equal required amounts keep their
                            // relative order: amounts 5, 2, 5 become 2, 5 (first), 5 (second).
                            // ToList sorts once, so the filter below does not sort again.
                            myList = pCan.OrderBy(item => item.Amount.RequiredAmount.Amount).ToList();
                            break;
                        case E_FormulaSortMode.eDecreasingVolume:
                            myList = pCan.OrderByDescending(item => item.Amount.RequiredAmount.Amount).ToList();
                            break;
                    }
                }

                // Only circuits on this dispenser, with TELREVEX volumetric or gravimetric calibration
                // data, and not yet finished (waiting or in progress) are kept. Items already
                // finished or failed are skipped on a resume.
                IEnumerable<IDispensingCanItemCircuit> tempList = myList.SelectMany(item => item).Where(myItem => _Parent.Circuits.Contains(myItem.Circuit) && myItem.DispenserCalibrationInfo != null && ((myItem.DispenserCalibrationInfo is TELREVEXVolumetricCompControlWord) || (myItem.DispenserCalibrationInfo is TELREVEXGravimetricDispensingItemCircuit)) && (myItem.CanItemStatus == E_DispensingCanItemStatus.eWaiting || myItem.CanItemStatus == E_DispensingCanItemStatus.eInProgress));
                // Materialised so that the recirculation step and the grouping below work on a
                // fixed list.
                List<IDispensingCanItemCircuit> myToDispenseList = tempList.ToList();

                if (_Parent.RecirculationManager != null)
                {
                    if (_Parent.RecirculationManager.HasRecirculatedCircuits)
                    {
                        // The manager's returned list replaces the filtered one. Entries it marks
                        // IsRecirculation are left out of the amount totals further down.
                        myToDispenseList = _Parent.RecirculationManager.AddRecirculationToDispensingFormula(myToDispenseList);
                    }
                }

                if (myIsPurgeCan && _Parent.CastedDispenserFeatures.IsSimultaneous)
                {
                    // GroupBy keeps circuits in the order they first appear in the list.
                    IEnumerable<IGrouping<ICircuit, IDispensingCanItemCircuit>> newList = myToDispenseList.GroupBy(item => item.Circuit);
                    myToDispenseList = new List<IDispensingCanItemCircuit>();
                    // Descending on a bool puts groups that contain a recirculation entry first.
                    // Other groups keep their order because the sort is stable.
                    newList = newList.OrderByDescending(item => item.Any(item2 => item2.IsRecirculation));

                    // An empty sequence gives zero here, so a purge can with no circuit left after
                    // filtering reaches the empty check further down.
                    int myCountMax = newList.Select(item => item.Count()).DefaultIfEmpty(0).Max();

                    // Round-robin over the groups: pass i takes the i-th entry of each group that
                    // has one. Groups A:[a1,a2] and B:[b1] give a1, b1, a2.
                    for (int i = 0; i < myCountMax; i++)
                    {
                        for (int j = 0; j < newList.Count(); j++)
                        {
                            if (i < newList.ElementAt(j).Count())
                            {
                                myToDispenseList.Add(newList.ElementAt(j).ElementAt(i));
                            }
                        }
                    }
                }

                // Logged before the empty check, so a can with nothing to dispense is logged as
                // starting too.
                LogCanDispenseStarting(pCan);

                if (myToDispenseList.Count > 0)
                {
                    foreach (IDispensingCanItemCircuit myItem in myToDispenseList)
                    {
                        // Circuits without a parent item are skipped when marking items in
                        // progress.
                        if (myItem.Parent != null)
                        {
                            myItem.Parent.CanItemStatus = E_DispensingCanItemStatus.eInProgress;
                        }
                    }

                    // Circuit statuses are updated during this call, and the loops below read them
                    // back.
                    E_DispenserOperationResult myDispenseWorkingResult = await DispenseCanItemCircuitsAsync(myToDispenseList);

                    foreach (IDispensingCanItemCircuit myItem in myToDispenseList)
                    {
                        // A circuit still in progress after the call did not finish. Its parent
                        // goes back to waiting, so the waiting/in-progress filter above picks it
                        // up again on a resume.
                        if (myItem.CanItemStatus == E_DispensingCanItemStatus.eInProgress)
                        {
                            myItem.Parent.CanItemStatus = E_DispensingCanItemStatus.eWaiting;
                        }
                    }

                    // Each item has dispensed what it had plus what its circuits dispensed in this run
                    // (in grams when they have them: weighed, or converted by the specific weight).
                    foreach (IGrouping<IDispensingCanItem, IDispensingCanItemCircuit> myItemCircuits in myToDispenseList.Where(myItem => myItem.Parent != null && !myItem.IsRecirculation).GroupBy(myItem => myItem.Parent))
                    {
                        // The dispensed amount object is changed in place, so the totals land on
                        // the parent item.
                        IAmount myDispensed = myItemCircuits.Key.Amount.DispensedAmount;
                        double myG = myItemCircuits.Sum(myItem => myItem.Amount.DispensedAmount.G);
                        // Grams take priority. Circuits that dispensed 3 g and 2 g add 5 g. Only
                        // when the gram sum is zero are the millilitre amounts added instead. When
                        // some circuits report grams, the millilitres of the others are ignored.
                        if (myG > 0) myDispensed.G += myG;
                        else myDispensed.Ml += myItemCircuits.Sum(myItem => myItem.Amount.DispensedAmount.Ml);
                    }

                    // Max compares the enum's underlying values. The circuit status declared with
                    // the highest value therefore decides the case below for the whole can.
                    E_DispensingCanItemStatus myInternalStatus = myToDispenseList.Max(myItem => myItem.CanItemStatus);

                    switch (myInternalStatus)
                    {
                        case E_DispensingCanItemStatus.eWaiting:
                            // Waiting and in progress both mean the run did not finish, so the can
                            // stays incomplete.
                            pCan.Status = E_DispensingCanStatus.eIncomplete;
                            break;
                        case E_DispensingCanItemStatus.eInProgress:
                            pCan.Status = E_DispensingCanStatus.eIncomplete;
                            break;
                        case E_DispensingCanItemStatus.eOperationCancelled:
                            pCan.Status = E_DispensingCanStatus.eFailed;
                            break;
                        case E_DispensingCanItemStatus.eStopped:
                            // For stopped circuits the overall dispense result decides the status.
                            // Success means the stop came from an adjustment, cancellation pauses
                            // the can, and any other result fails it.
                            switch (myDispenseWorkingResult)
                            {
                                case E_DispenserOperationResult.eSuccess:
                                    pCan.Status = E_DispensingCanStatus.eStoppedByAdjust;
                                    break;
                                case E_DispenserOperationResult.eCancelled:
                                    pCan.Status = E_DispensingCanStatus.ePaused;
                                    break;
                                default:
                                    pCan.Status = E_DispensingCanStatus.eFailed;
                                    break;
                            }
                            break;
                        case E_DispensingCanItemStatus.eSuccess:
                            // An item cut short at its canister's refill point (XF) still waits for the rest.
                            pCan.Status = pCan.Any(item => item.RefillAfterNextDispenseNeeded) ? E_DispensingCanStatus.RefillAfterDispenseNeeded : E_DispensingCanStatus.eSuccess;
                            break;
                        case E_DispensingCanItemStatus.eScaleBusy:
                            pCan.Status = E_DispensingCanStatus.eScaleBusy;
                            break;
                        case E_DispensingCanItemStatus.eError:
                            pCan.Status = E_DispensingCanStatus.eError;
                            break;
                        case E_DispensingCanItemStatus.eNoFlow:
                            pCan.Status = E_DispensingCanStatus.eErrorNoFlow;
                            break;
                        case E_DispensingCanItemStatus.eAlarm:
                            // An alarm pauses the can rather than failing it.
                            pCan.Status = E_DispensingCanStatus.ePaused;
                            break;
                        case E_DispensingCanItemStatus.eOKButOverrun:
                            pCan.Status = E_DispensingCanStatus.eOKButOverrun;
                            break;
                        case E_DispensingCanItemStatus.eR8Overrun:
                            pCan.Status = E_DispensingCanStatus.eR8OverrunSucces;
                            break;
                        case E_DispensingCanItemStatus.eOverrunCheck:
                            pCan.Status = E_DispensingCanStatus.eOverrunCheckError;
                            break;
                        case E_DispensingCanItemStatus.eAlreadyDispensedError:
                            pCan.Status = E_DispensingCanStatus.eQuantityAlreadyDispensedError;
                            break;
                        case E_DispensingCanItemStatus.eSTPRemix:
                            pCan.Status = E_DispensingCanStatus.ePumpsStopBadMixture;
                            break;
                        case E_DispensingCanItemStatus.eCIRRecalc:
                            pCan.Status = E_DispensingCanStatus.eCIRRecalculation;
                            break;
                        case E_DispensingCanItemStatus.eRecipeRenewed:
                            pCan.Status = E_DispensingCanStatus.eFailed;
                            break;
                        // Any status not listed above fails the can.
                        default:
                            pCan.Status = E_DispensingCanStatus.eFailed;
                            break;
                    }
                }
                else
                {
                    // Reached when the filter left nothing, for example when every item had
                    // already finished on a resume. DispenseCanItemCircuitsAsync is not called in
                    // that case.
                    pCan.Status = E_DispensingCanStatus.eNothingToDispense;
                }
                LogCanDispenseTerminated(pCan);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
            finally
            {
                // Has its own try with an empty catch, so an error while clearing the flag cannot
                // replace the exception being rethrown or turn a normal completion into an
                // exception.
                try
                {
                    if (_Parent.RecirculationManager != null)
                    {
                        if (_Parent.RecirculationManager.HasRecirculatedCircuits)
                        {
                            // Cleared only when the manager reports recirculated circuits, the
                            // same condition under which recirculation was added above.
                            _Parent.RecirculationManager.IsInProgress = false;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        #region TELREVEX-S200 algo functions

        /// <summary>
        /// Returns the result of the last stage that ran, or eSuccess when neither stage had
        /// anything to dispense. Circuits with other calibration types are ignored. Exceptions are
        /// logged and rethrown.
        /// </summary>
        public override async Task<E_DispenserOperationResult> DispenseCanItemCircuitsAsync(IEnumerable<IDispensingCanItemCircuit> pArgs)
        {
            E_DispenserOperationResult myReturn = E_DispenserOperationResult.eSuccess;

            // Captured by both lambdas. A failed volumetric stage leaves it false, and the
            // gravimetric stage then does nothing.
            bool myCanProceed = true;
            try
            {
                List<IDispensingCanItemCircuit> myMyToDispenseList = pArgs.ToList();

                // 1) Dispense volumetrics first
                Func<Task<bool>> myDispenseVolumetrics = async () =>
                {
                    if (myCanProceed)
                    {
                        List<TELREVEXVolumetricCompControlWord> myVolumetrics;
                        // Where(...).ToList() always returns a list, so the pattern only fails
                        // when no volumetric circuit exists.
                        if (myMyToDispenseList.Where(item => item.DispenserCalibrationInfo is TELREVEXVolumetricCompControlWord)?.ToList() is List<IDispensingCanItemCircuit> myVolumetricsToDispenses && myVolumetricsToDispenses.Count > 0)
                        {
                            // Each calibration object gets a back-reference to its circuit before
                            // the list is passed on. This changes the object held by the circuit,
                            // not a copy.
                            myVolumetrics = myVolumetricsToDispenses.Select(myItem => { TELREVEXVolumetricCompControlWord myNew = myItem.DispenserCalibrationInfo as TELREVEXVolumetricCompControlWord; myNew.RelatedDispensingCanItemCircuit = myItem; return myNew; }).ToList();

                            myReturn = await ShowStackedComps(myVolumetrics);

                            // Any result other than eSuccess stops the gravimetric stage.
                            myCanProceed = myReturn == E_DispenserOperationResult.eSuccess;
                        }
                    }

                    return myCanProceed;
                };

                // 2) Dispense gravios
                Func<Task<bool>> myDispenseGravios = async () =>
                {
                    if (myCanProceed)
                    {
                        if (myMyToDispenseList.Where(item => item.DispenserCalibrationInfo is TELREVEXGravimetricDispensingItemCircuit)?.ToList() is List<IDispensingCanItemCircuit> myGraviosToDispenses && myGraviosToDispenses.Count > 0)
                        {
                            // Finds the can through the first gravimetric circuit's parent item.
                            // If either parent link is null, the status change below is skipped.
                            IDispensingCan myCanTest = myGraviosToDispenses?.ElementAt(0)?.Parent?.Parent;

                            if (myCanTest != null)
                            {
                                myGraviosToDispenses.ElementAt(0).Parent.Parent.Status = E_DispensingCanStatus.eSwitchA;
                            }

                            ScaleReservation myReservation = new ScaleReservation();
                            myReservation.ReservationType = ScaleReservation.E_ScaleReservationType.GenericConnection;

                            // The scale must be reserved before any gravimetric item runs. If the
                            // reservation is refused, nothing is dispensed by weight.
                            if (_Parent.DispenseScaleReservationService.ConnectForNewReservation(myReservation))
                            {
                                try
                                {
                                    // Gravimetric dispensing works per parent item, not per circuit,
                                    // so circuits are grouped by their parent. Items whose parent
                                    // lacks TELREVEXGravimetricDispensingItem data are skipped.
                                    foreach (IGrouping<IDispensingCanItem, IDispensingCanItemCircuit> myCanItemCircuit in myGraviosToDispenses.Where(item => item.Parent.DispenserCalibrationInfo is TELREVEXGravimetricDispensingItem).GroupBy(item => item.Parent))
                                    {
                                        // One call per parent item. The first non-success result
                                        // stops the loop, and later items are not dispensed.
                                        myReturn = await DispenseGravimetricDispensingItemAsync(myCanItemCircuit.Key.DispenserCalibrationInfo as TELREVEXGravimetricDispensingItem);
                                        myCanProceed = myReturn == E_DispenserOperationResult.eSuccess;

                                        if (!myCanProceed)
                                        {
                                            break;
                                        }
                                    }
                                }
                                finally
                                {
                                    // Runs even if a dispense call throws, so the reservation is
                                    // always released.
                                    _Parent.DispenseScaleReservationService.RemoveReservation(myReservation);
                                }
                            }
                            else
                            {
                                // Every gravimetric circuit is marked scale-busy, including those
                                // whose parent lacks gravimetric data.
                                foreach (IDispensingCanItemCircuit myItem in myGraviosToDispenses)
                                {
                                    myItem.CanItemStatus = E_DispensingCanItemStatus.eScaleBusy;
                                }

                                myReturn = E_DispenserOperationResult.eScaleBusy;
                            }

                            // Also covers the refused-reservation path, where eScaleBusy makes the
                            // flag false.
                            myCanProceed = myReturn == E_DispenserOperationResult.eSuccess;
                        }
                    }

                    return myCanProceed;
                };

                // The order is fixed: volumetric circuits run before gravimetric ones. The second
                // call sees the flag left by the first.
                myCanProceed = await myDispenseVolumetrics();
                myCanProceed = await myDispenseGravios();

                // myReturn holds the last result that either stage assigned.
                return myReturn;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        #endregion
    }
}
