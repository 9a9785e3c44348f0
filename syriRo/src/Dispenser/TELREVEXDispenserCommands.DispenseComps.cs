/*
 * Runs volumetric and gravimetric dispenses across the dispenser's boards and reduces the
 * per-board outcomes to one result. For volumetric work, control words are grouped by board and
 * cut into batches of at most 24 components. A scale may then be reserved and tared. The batch
 * groups run in parallel, with recirculation valves set before each batch. Afterwards a steady
 * scale reading can rescale the dispensed amounts, and tolerance is recomputed per parent item.
 * Gravimetric work reserves the scale, optionally tares it, dispenses each board sub-item in
 * parallel, then updates tolerance and, in one case, the combined buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using hDefaultScalePCL;
using hDispenserInterfaces;
using velveVex;
using syriRo.Protocol;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Represents the "standard" implementation for the <see cref="hDispenserCommands" /> class.
    /// </summary>
    public partial class TELREVEXDispenserCommands : hDispenserCommands, IDisposable
    {
        /// <summary>
        /// Dispenses the specified <see cref="ISAETDispensingCanItem"/>.
        /// </summary>
        /// <param name="pArgs">The <see cref="ISAETDispensingCanItem"/> to be dispensed.</param>
        /// <returns>
        /// The result of the operation.
        /// </returns>
        public E_DispenserOperationResult DispenseVolumetricComps(IEnumerable<TELREVEXVolumetricCompControlWord> pArgs)
        {
            // Any exception is logged and rethrown unchanged, so callers still see the original
            // failure.
            try
            {
                // Undefined means no error has been found yet; the scale checks below replace it
                // with an error code, and any value other than Undefined skips the whole
                // dispensing block.
                E_DispenserOperationResult myAnswer = E_DispenserOperationResult.Undefined;
                // Each outer entry is a sequence of batches that one parallel worker runs in
                // order. Each inner batch holds at most 24 components of a single board.
                List<List<TELREVEXWriteVolumetricDispenseDataArgs>> myBoardsFormulas = new List<List<TELREVEXWriteVolumetricDispenseDataArgs>>();
                // One group per board index. Each group is cut into batches of
                // TELREVEXWriteVolumetricDispenseDataArgs in input order.
                foreach (var myItem in pArgs.GroupBy(myItem => myItem.BoardIndex))
                {
                    List<TELREVEXWriteVolumetricDispenseDataArgs> myCurrentBoardFormula = null;
                    // Without multi-board simultaneous dispense, every board's batches are
                    // appended to the first entry, so the boards run one after another on one
                    // worker. For example, boards 0 and 1 with the flag off give one entry: board
                    // 0's batches, then board 1's.
                    if (_Parent.CastedDispenserFeatures.AllowMultiBoardSimultaneousDispense || myBoardsFormulas.Count == 0)
                    {
                        myCurrentBoardFormula = new List<TELREVEXWriteVolumetricDispenseDataArgs>();
                        myBoardsFormulas.Add(myCurrentBoardFormula);
                    }
                    else
                    {
                        myCurrentBoardFormula = myBoardsFormulas[0];
                    }

                    // Splitting by circuit is needed only when this board's group mixes
                    // recirculation and non-recirculation components; otherwise batches are cut
                    // purely at 24 slots.
                    bool myIsCircuitSplittable = myItem.Any(myComp => myComp.IsRecirculation) && myItem.Any(myComp => !myComp.IsRecirculation);

                    // The index walks the board's group across all batches; each pass of the while
                    // loop fills one batch starting from where the previous one stopped.
                    int mySourceIndex = 0;
                    while (mySourceIndex < myItem.Count())
                    {
                        var myBoardFormula = new TELREVEXWriteVolumetricDispenseDataArgs { BoardIndex = myItem.Key, NumberOfComponents = 0 };
                        // 24 is the number of component slots per batch. With 50 components and no
                        // circuit split, the batches hold 24, 24 and 2.
                        for (int i = 0; i < 24; i++)
                        {
                            // The group ran out partway through this batch, so the batch is closed
                            // with fewer than 24 components.
                            if (mySourceIndex >= myItem.Count())
                            {
                                break;
                            }

                            bool myMustBreak = false;
                            // The check is skipped for slot 0, so each batch takes at least one
                            // component and the outer loop always advances.
                            if (i > 0 & myIsCircuitSplittable)
                            {
                                // The batch must close if it already holds a component on the same
                                // circuit whose recirculation flag differs from the next
                                // component's. For example, circuit 5 recirculating and then
                                // circuit 5 dispensing land in separate batches.
                                myMustBreak = myBoardFormula.CompsControlWord.Any(myComp => myComp.Circuit.Equals(myItem.ElementAt(mySourceIndex).Circuit) && !myComp.IsRecirculation == myItem.ElementAt(mySourceIndex).IsRecirculation);
                            }

                            // On a break the source index is not advanced, so the same component
                            // becomes slot 0 of the next batch.
                            if (myMustBreak)
                            {
                                break;
                            }

                            if (mySourceIndex < myItem.Count())
                            {
                                myBoardFormula.CompsControlWord[i] = myItem.ElementAt(mySourceIndex);
                                myBoardFormula.NumberOfComponents++;
                            }

                            mySourceIndex++;
                        }

                        // Every batch added here has at least one component, because the while
                        // condition ensures one is left and slot 0 never breaks.
                        myCurrentBoardFormula.Add(myBoardFormula);
                    }
                }

                // A purge is detected from the grandparent of any component's circuit item. Purges
                // bypass the scale entirely.
                bool myIsPurge = pArgs.Any(item => item?.RelatedDispensingCanItemCircuit?.Parent?.Parent != null && item.RelatedDispensingCanItemCircuit.Parent.Parent is TELREVEXPurgeDispensingCan);
                bool myWasScaleConnected = false;
                ScaleReservation myDispenseScaleReservation = null;
                double myTotalVolumetricInLiters = 0;
                if (!myIsPurge)
                {
                    // The scale is involved only if at least one component is not recirculation,
                    // the dispenser has a scale, and the features enable it for volumetric
                    // dispensing.
                    if (!pArgs.All(item => item.IsRecirculation) && _Parent.CastedDispenserFeatures.HasScale && _Parent.CastedDispenserFeatures.UseScaleForVolumetricDispensing)
                    {
                        // The expected total adds the remaining G amount of each non-recirculation
                        // component that has a circuit item. A total of zero leaves the scale
                        // unconnected.
                        myTotalVolumetricInLiters = pArgs.Sum(item => item.RelatedDispensingCanItemCircuit == null || item.IsRecirculation ? 0 : item.RelatedDispensingCanItemCircuit.Amount.RemainingToDispenseAmount.G);
                        myWasScaleConnected = myTotalVolumetricInLiters > 0;
                        if (myWasScaleConnected)
                        {
                            myDispenseScaleReservation = new ScaleReservation { ReservationType = ScaleReservation.E_ScaleReservationType.GenericConnection };
                            // The flag now reflects whether the reservation connected, and no
                            // longer only whether there is something to weigh.
                            myWasScaleConnected = _Parent.DispenseScaleReservationService.ConnectForNewReservation(myDispenseScaleReservation);

                            if (myWasScaleConnected)
                            {
                                // Tare success means the driver returned the enum's default value.
                                // On failure the reservation is released at once and the flag
                                // becomes false, so the release after dispensing is skipped.
                                myWasScaleConnected = _Parent.DispenseScaleReservationService.ScaleDrv.Tare() == default(E_TareResult);
                                if (!myWasScaleConnected)
                                {
                                    _Parent.DispenseScaleReservationService.RemoveReservation(myDispenseScaleReservation);
                                    myAnswer = E_DispenserOperationResult.ScaleTareError;
                                }
                            }
                            else
                            {
                                myAnswer = E_DispenserOperationResult.ScaleCommunicationError;
                            }

                            // A scale error marks every component's circuit item with the matching
                            // status. Because myAnswer is no longer Undefined, no dispensing
                            // happens and that error is returned.
                            if (myAnswer != E_DispenserOperationResult.Undefined)
                            {
                                foreach (TELREVEXVolumetricCompControlWord myComp in pArgs)
                                {
                                    if (myComp.RelatedDispensingCanItemCircuit != null)
                                    {
                                        if (myAnswer == E_DispenserOperationResult.ScaleCommunicationError)
                                        {
                                            myComp.RelatedDispensingCanItemCircuit.CanItemStatus = E_DispensingCanItemStatus.DispenserScaleCommunicationProblems;
                                        }
                                        else if (myAnswer == E_DispenserOperationResult.ScaleTareError)
                                        {
                                            myComp.RelatedDispensingCanItemCircuit.CanItemStatus = E_DispensingCanItemStatus.ScaleTareProblems;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (myAnswer == E_DispenserOperationResult.Undefined)
                {
                    // The max-simultaneous manager is built only for simultaneous dispensers whose
                    // settings list more than one board.
                    if (_Parent.CastedDispenserFeatures.IsSimultaneous)
                    {
                        if (_Parent?.CastedDispenserFeatures?.BoardSettings != null && _Parent.CastedDispenserFeatures.BoardSettings.Count > 1)
                        {
                            _MaxSimultaneousManager = new MaxSimultaneousManager(_Parent);
                            SimultaneousDispenseInvolvedBoard myCurrentBoard = null;
                            foreach (TELREVEXBoardSettings myBoard in _Parent.CastedDispenserFeatures.BoardSettings)
                            {
                                // This finds the entry whose first batch belongs to this board.
                                // When the entries were merged into one, only the board that
                                // starts that entry matches.
                                var myBoardFormula = myBoardsFormulas.FirstOrDefault(item => item.First()?.BoardIndex == myBoard.BoardIndex);
                                if (myBoardFormula != null)
                                {
                                    myCurrentBoard = new SimultaneousDispenseInvolvedBoard(_MaxSimultaneousManager) { BoardIndex = myBoard.BoardIndex, FromSettingsMaxAllowedMaxSimultaneous = myBoard.ActualMaxSimultaneous };
                                    // The board's remaining list gets 1..N, where N is the
                                    // component count summed over the entry's batches. For
                                    // example, batches of 24 and 3 give 1..27.
                                    for (int i = 0; i < myBoardFormula.Sum(item => item.NumberOfComponents); i++)
                                    {
                                        myCurrentBoard.RemainingComps.Add(i + 1);
                                    }

                                    _MaxSimultaneousManager.InvolvedBoards.Add(myCurrentBoard);
                                }
                            }

                            // Refresh runs once, after every involved board has been registered.
                            _MaxSimultaneousManager.Refresh();
                        }
                    }

                    // Each entry of myBoardsFormulas runs in parallel with the others, and its
                    // batches run in order. A batch whose valve setup or dispense does not return
                    // Ok stops that entry's later batches.
                    Parallel.ForEach(
                        myBoardsFormulas,
                        myItem =>
                        {
                            foreach (var myBoardFormula in myItem)
                            {
                                // Blocks the worker thread on the async valve-and-dispense
                                // sequence. Dispensing runs only if the valve step returned
                                // Ok.
                                if (Task.Run(async () =>
                                {
                                    E_DispenserOperationResult myResult = await SetRecirculationValvesBeforeVolumetricDispensingAsync(myBoardFormula);
                                    if (myResult == E_DispenserOperationResult.Ok)
                                    {
                                        myResult = await DispenseSingleBoardVolumetricFormulaAsync(myBoardFormula);
                                    }

                                    return myResult;
                                }).Result != E_DispenserOperationResult.Ok)
                                {
                                    // Only this entry stops; other entries in the parallel loop
                                    // keep going. Batches skipped here keep an Undefined
                                    // OperationResult.
                                    break;
                                }
                            }
                        });
                    // After all workers finish, each involved board's max simultaneous is restored
                    // to its settings value and saved to the board. The field is then cleared.
                    if (_MaxSimultaneousManager != null)
                    {
                        foreach (SimultaneousDispenseInvolvedBoard myItem in _MaxSimultaneousManager.InvolvedBoards)
                        {
                            myItem.CurrentMaxSimultaneous = myItem.FromSettingsMaxAllowedMaxSimultaneous;
                            myItem.SaveOnBoard();
                        }

                        _MaxSimultaneousManager = null;
                    }

                    // The overall result is the batch OperationResult with the largest integer
                    // value, ignoring Undefined. Results are read from the batch objects, not from
                    // the task return values. If every batch is still Undefined, the answer stays
                    // Undefined.
                    var myMaxStatus = myBoardsFormulas.Max(myItem => myItem.Max(myBoardFormula => myBoardFormula.OperationResult != E_DispenserOperationResult.Undefined ? (int)myBoardFormula.OperationResult : int.MinValue));

                    if (myMaxStatus > int.MinValue)
                    {
                        myAnswer = (E_DispenserOperationResult)myMaxStatus;
                    }

                    // Three digits is the tolerance precision used unless a steady scale reading
                    // supplies the scale's own digit count.
                    int myWeigherDigits = 3;
                    if (myWasScaleConnected)
                    {
                        if (myTotalVolumetricInLiters > 0)
                        {
                            // Scale correction applies only to Ok and the two valve-obstruction
                            // results. After an obstruction, the expected total is recomputed from
                            // what was actually recorded as dispensed, since not everything
                            // remaining went out.
                            if (myAnswer == E_DispenserOperationResult.Ok || myAnswer == E_DispenserOperationResult.ValveObstructed || myAnswer == E_DispenserOperationResult.ImmediateValveObstructed)
                            {
                                if (myAnswer != E_DispenserOperationResult.Ok)
                                {
                                    myTotalVolumetricInLiters = pArgs.Sum(item =>
                                    {
                                        if (item.RelatedDispensingCanItemCircuit?.Amount?.DispensedAmount != null && !item.IsRecirculation)
                                        {
                                            return item.RelatedDispensingCanItemCircuit.Amount.DispensedAmount.G;
                                        }

                                        return 0;
                                    });
                                }

                                if (myTotalVolumetricInLiters > 0)
                                {
                                    IGetSteadyWeightResult myFinalWeight = _Parent.DispenseScaleReservationService.ScaleDrv.GetCurrentSteadyWeight();
                                    if (myFinalWeight.IsSteady)
                                    {
                                        // The ratio compares the measured weight, taken relative
                                        // to the earlier tare, with the expected total, and scales
                                        // each non-recirculation dispensed amount. For example,
                                        // expected 200 and measured 190 give 0.95, so a recorded
                                        // 100 becomes 95.
                                        double myRatio = myFinalWeight.Weight / myTotalVolumetricInLiters;

                                        foreach (TELREVEXVolumetricCompControlWord comp in pArgs)
                                        {
                                            if (comp.RelatedDispensingCanItemCircuit?.Amount?.DispensedAmount != null && !comp.IsRecirculation)
                                            {
                                                comp.RelatedDispensingCanItemCircuit.Amount.DispensedAmount.G *= myRatio;
                                            }
                                        }

                                        // The scale's digit count is used only when the steady
                                        // reading was actually applied.
                                        myWeigherDigits = _Parent.DispenseScaleReservationService.ScaleDrv.ScaleDigits;
                                    }
                                }
                            }
                        }

                        // Here the reservation is released whenever the scale had connected and
                        // tared, whatever the dispense result was.
                        _Parent.DispenseScaleReservationService.RemoveReservation(myDispenseScaleReservation);
                    }

                    // Components are grouped by their parent item, so each parent's tolerance is
                    // evaluated once from its own required and dispensed totals. A parent with no
                    // Amount gets null tolerance data.
                    foreach (var myItem in pArgs.Where(item => item?.RelatedDispensingCanItemCircuit?.Parent != null).GroupBy(item => item.RelatedDispensingCanItemCircuit.Parent))
                    {
                        myItem.Key.IsInToleranceData = myItem.Key.Amount?.Tolerance.IsInTolerance(myItem.Key.Amount.RequiredAmount.G, myItem.Key.Amount.DispensedAmount.G, myWeigherDigits);
                    }
                }

                return myAnswer;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Sets the valves for recirculation before dispensing a volumetric component.
        /// </summary>
        /// <param name="pArgs">Binary data to be sent to the dispenser.</param>
        /// <returns>
        /// The result of the operation.
        /// </returns>
        public async Task<E_DispenserOperationResult> SetRecirculationValvesBeforeVolumetricDispensingAsync(TELREVEXWriteVolumetricDispenseDataArgs pArgs)
        {
            // A batch with no recirculation component needs no valve switching and counts as Ok.
            if (!pArgs.CompsControlWord.Any(write => write.IsRecirculation))
            {
                return E_DispenserOperationResult.Ok;
            }

            E_DispenserOperationResult result = await AutoRecirculationValveSwitch(pArgs);
            // The valve switch reports its success as OperationNoLongerInProgress.
            if (result == E_DispenserOperationResult.OperationNoLongerInProgress)
            {
                result = E_DispenserOperationResult.Ok;
            }
            if (result != E_DispenserOperationResult.Ok)
            {
                foreach (var myComp in pArgs.CompsControlWord.Where(write => write.RelatedDispensingCanItemCircuit != null))
                {
                    // Only communication and connection failures change the item status. Other
                    // non-Ok results are returned without changing it.
                    if (result == E_DispenserOperationResult.CommunicationProblems || result == E_DispenserOperationResult.DriverCommunicationError)
                    {
                        myComp.RelatedDispensingCanItemCircuit.CanItemStatus = E_DispensingCanItemStatus.DispenserCommunicationProblems;
                    }
                    else if (result == E_DispenserOperationResult.ImpossibleToConnectWithHardware)
                    {
                        myComp.RelatedDispensingCanItemCircuit.CanItemStatus = E_DispensingCanItemStatus.ImpossibleToConnectWithDriver;
                    }
                }
            }

            // A non-Ok result is returned to the caller, which then skips dispensing this batch
            // and stops the entry's remaining batches.
            return result;
        }

        /// <summary>
        /// Performs the suckback if needed.
        /// </summary>
        /// <param name="pArgs">The arguments to send to DPC (should be flow meter write args).</param>
        /// <param name="pCurrentResult">Previous result of the operation.</param>
        private async Task PerformSuckbackIfNeeded(object pArgs, E_DispenserOperationResult pCurrentResult)
        {
            // The volumetric formula or the gravimetric item: DoSuckBackAsync takes either.
            int myBoardIndex = pArgs is TELREVEXGravimetricDispensingItem ? ((TELREVEXGravimetricDispensingItem)pArgs).BoardIndex : ((TELREVEXWriteVolumetricDispenseDataArgs)pArgs).BoardIndex;

            // BoardSettings is indexed by board index, so its positions must line up with
            // BoardIndex values. Suckback runs only on boards configured for it and only after an
            // Ok result; otherwise this method does nothing.
            if (_Parent.CastedDispenserFeatures.BoardSettings[myBoardIndex].HasSuckback)
            {
                if (pCurrentResult == E_DispenserOperationResult.Ok)
                {
                    await DoSuckBackAsync(pArgs, pCurrentResult);
                }
            }
        }

        /// <summary>
        /// Dispenses the specified <see cref="TELREVEXGravimetricDispensingItem" /> on its board.
        /// </summary>
        /// <param name="pArgs">The <see cref="TELREVEXGravimetricDispensingItem" /> to be dispensed.</param>
        /// <returns>
        /// The result of the operation.
        /// </returns>
        public async Task<E_DispenserOperationResult> DispenseGravimetricDispensingItemAsync(TELREVEXGravimetricDispensingItem pArgs)
        {
            // The valves are set first, and the dispense runs only if that step returned Ok. A
            // valve failure result is returned unchanged.
            E_DispenserOperationResult result = await SetRecirculationValvesBeforeGravimetricDispensingAsync(pArgs);
            if (result == E_DispenserOperationResult.Ok)
            {
                result = await DispenseSingleBoardGravimetricCompAsync(pArgs);
            }

            return result;
        }

        /// <summary>
        /// Dispenses the specified <see cref="TELREVEXGravimetricDispensingItem" />.
        /// </summary>
        /// <param name="pArgs">The <see cref="TELREVEXGravimetricDispensingItem" /> to be dispensed.</param>
        /// <returns>
        /// The result of the operation.
        /// </returns>
        public E_DispenserOperationResult DispenseGravimetricDispensingItem(TELREVEXGravimetricDispensingItem pArgs)
        {
            try
            {
                E_DispenserOperationResult myAnswer = E_DispenserOperationResult.Undefined;
                // Board sub-items are computed and prepared only when none exist yet, so a
                // repeated call reuses the split already made.
                if (pArgs.BoardsCurrentSubItems == null || pArgs.BoardsCurrentSubItems.Count == 0)
                {
                    pArgs.CalculateBoardsWaitingStartDispensingItem();
                    pArgs.PrepareDispenseData();
                }

                // The gravimetric path always reserves the scale, even when no tare is requested.
                ScaleReservation myDispenseScaleReservation = new ScaleReservation { ReservationType = ScaleReservation.E_ScaleReservationType.GenericConnection };
                if (_Parent.DispenseScaleReservationService.ConnectForNewReservation(myDispenseScaleReservation))
                {
                    try
                    {
                    // With TareBeforeDispense false, the tare is skipped and dispensing proceeds.
                    // Otherwise the tare must return the enum's default value.
                    if (!pArgs.TareBeforeDispense || _Parent.DispenseScaleReservationService.ScaleDrv.Tare() == default(E_TareResult))
                    {
                        Parallel.ForEach(
                            pArgs.BoardsCurrentSubItems,
                            myItem =>
                            {
                                // Each board sub-item runs on its own worker, and Wait blocks that
                                // worker until the valve step and the dispense finish. Unlike the
                                // volumetric path, one board's failure does not stop the others.
                                Task.Run(async () => await DispenseGravimetricDispensingItemAsync(myItem)).Wait();
                            });

                        // The same reduction as the volumetric path applies: the largest
                        // non-Undefined result wins, and the answer stays Undefined if all
                        // sub-items are Undefined.
                        var myMaxStatus = pArgs.BoardsCurrentSubItems.Max(myItem => myItem.OperationResult != E_DispenserOperationResult.Undefined ? (int)myItem.OperationResult : int.MinValue);

                        if (myMaxStatus > int.MinValue)
                        {
                            myAnswer = (E_DispenserOperationResult)myMaxStatus;
                        }

                        if (pArgs.ParentDispensingCanItem != null)
                        {
                            // Precision is the smallest ScaleWeightDigits found among all circuits
                            // of all sub-items. The tolerated bound is the largest ToleratedG
                            // among them.
                            var myWeigherDigits = pArgs.BoardsCurrentSubItems.Min(item => item.Min(myCirc => myCirc.ExpectedAmount.ScaleWeightDigits));
                            var myMaxToleratedG = pArgs.BoardsCurrentSubItems.Max(item => item.Max(myCirc => myCirc.CalculatedCircuitCalibrationData.ToleratedG));
                            pArgs.ParentDispensingCanItem.IsInToleranceData = pArgs.ParentDispensingCanItem.Amount?.Tolerance.IsInTolerance(pArgs.ParentDispensingCanItem.Amount.RequiredAmount.G, pArgs.ParentDispensingCanItem.Amount.DispensedAmount.G, myWeigherDigits);
                            // Tolerance is forced true when data exists and the dispensed amount
                            // lies between the largest tolerated G and the required amount. For
                            // example, required 10, tolerated 9.8 and dispensed 9.9 passes even if
                            // the tolerance check said otherwise.
                            if (pArgs.ParentDispensingCanItem.IsInToleranceData != null && pArgs.ParentDispensingCanItem.Amount.DispensedAmount.G >= myMaxToleratedG && pArgs.ParentDispensingCanItem.Amount.DispensedAmount.G <= pArgs.ParentDispensingCanItem.Amount.RequiredAmount.G)
                            {
                                pArgs.ParentDispensingCanItem.IsInToleranceData.IsInTolerance = true;
                            }

                            //condizione aggiunta il 26022019, prima la gravimetrica sbagliata finiva nel buffer anche se il risultato complessivo era in errore.
                            if (myAnswer == E_DispenserOperationResult.Ok && pArgs.ParentDispensingCanItem.DispensingType == E_DispensingType.ScaleInZeroVariation && pArgs.ParentDispensingCanItem.IsInTolerance && pArgs.ParentDispensingCanItem.Parent.CompletationCounter == 0)
                            {
                                // Expired buffer entries are removed both before and after the new
                                // result is added.
                                _Parent.CombinedBuffer.DeleteExpiredItems();
                                _Parent.CombinedBuffer.AddGravimetricResultDispensingCanItem(pArgs.ParentDispensingCanItem);
                                _Parent.CombinedBuffer.DeleteExpiredItems();
                            }
                        }
                    }
                    else
                    {
                        // If the tare fails, nothing is dispensed, and only the parent item's
                        // status records the tare problem.
                        myAnswer = E_DispenserOperationResult.ScaleTareError;
                        if (pArgs.ParentDispensingCanItem != null)
                        {
                            pArgs.ParentDispensingCanItem.CanItemStatus = E_DispensingCanItemStatus.ScaleTareProblems;
                        }
                    }

                    }
                    finally
                    {
                    // Released on both the tare-success and tare-failure paths once the connection
                    // succeeded, and also when a dispense throws.
                    _Parent.DispenseScaleReservationService.RemoveReservation(myDispenseScaleReservation);
                    }
                }
                else
                {
                    // If the connection fails, nothing was reserved, so there is nothing to
                    // release, and the parent item is marked with the scale communication problem.
                    myAnswer = E_DispenserOperationResult.ScaleCommunicationError;
                    if (pArgs.ParentDispensingCanItem != null)
                    {
                        pArgs.ParentDispensingCanItem.CanItemStatus = E_DispensingCanItemStatus.DispenserScaleCommunicationProblems;
                    }
                }

                return myAnswer;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Sets the valves for recirculation before dispensing a gravimetric component.
        /// </summary>
        /// <param name="pArgs">The gravimetric dispensing can item to dispense.</param>
        /// <returns>
        /// The result of the operation.
        /// </returns>
        public async Task<E_DispenserOperationResult> SetRecirculationValvesBeforeGravimetricDispensingAsync(TELREVEXGravimetricDispensingItem pArgs)
        {
            E_DispenserOperationResult result = await RecirculationIfNecessary(pArgs);
            // The valve switch reports its success as Passed.
            if (result == E_DispenserOperationResult.Passed)
            {
                result = E_DispenserOperationResult.Ok;
            }
            // Unlike the volumetric valve step, any non-Ok result here, whatever its cause, marks
            // the parent item as a communication problem.
            if (result != E_DispenserOperationResult.Ok)
            {
                if (pArgs.ParentDispensingCanItem != null)
                {
                    pArgs.ParentDispensingCanItem.CanItemStatus = E_DispensingCanItemStatus.DispenserCommunicationProblems;
                }
            }

            return result;
        }

        /// <summary>
        /// Dispenses a single dispensing component. The dispenser will accept a dispensing can item before dispensing. The dispensing is allocated by the dispenser where it chose and the priority is defined by the dispenser.
        /// </summary>
        /// <param name="pArgs">The <see cref="TELREVEXGravimetricDispensingItem" /> to be dispensed.</param>
        /// <returns>
        /// The result of the operation.
        /// </returns>
        public async Task<E_DispenserOperationResult> DispenseSingleBoardGravimetricCompAsync(TELREVEXGravimetricDispensingItem pArgs)
        {
            E_DispenserOperationResult result = await DispenseGravimetricCompAsync(pArgs);
            // Results are saved before the outcome is checked, so amounts from a failed dispense
            // are saved as well.
            pArgs.SaveGravimetricResults();
            // Any non-Ok dispense result is reported as a communication problem on the parent
            // item.
            if (result != E_DispenserOperationResult.Ok)
            {
                if (pArgs.ParentDispensingCanItem != null)
                {
                    pArgs.ParentDispensingCanItem.CanItemStatus = E_DispensingCanItemStatus.DispenserCommunicationProblems;
                }
            }

            return result;
        }

        /// <summary>
        /// Executes a sequence of operations that should be executed before placing the can on the dispenser.
        /// </summary>
        /// <param name="pCan">The can to be deposited on the dispenser.</param>
        /// <returns>
        /// The result of the operations.
        /// </returns>
        public override async Task<E_DispenserOperationResult> PerformBeforePlaceCanOperationsAsync(IDispensingCan pCan)
        {
            // This override only forwards to the internal before-place sequence and returns its
            // result unchanged.
            return await BeforePlaceCanOperations(pCan);
        }

        /// <summary>
        /// Executes a sequence of operations that should be executed after placing the can on the dispenser.
        /// </summary>
        /// <param name="pCan">The can to be deposited on the dispenser.</param>
        /// <returns>
        /// The result of the operations.
        /// </returns>
        public override async Task<E_DispenserOperationResult> PerformAfterPlaceCanOperationsAsync(IDispensingCan pCan)
        {
            // This override only forwards to the internal after-place sequence and returns its
            // result unchanged.
            return await AfterPlaceCanOperations(pCan);
        }
    }
}
