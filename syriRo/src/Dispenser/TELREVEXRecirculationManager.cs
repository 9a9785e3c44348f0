/*
 * Picks which dispenser circuits need recirculation and splices the matching recirculation lines
 * into a dispensing formula. LoadRecirculatedCircuits narrows the parent's circuits to those whose
 * recirculation settings are enabled and complete. RefreshItems rebuilds Items with one can item
 * per circuit that meets the criteria for a given purpose. AddRecirculationToDispensingFormula
 * calls RefreshItems and inserts those lines into a copy of the formula. A ReaderWriterLockSlim
 * guards Items: it is rebuilt under the write lock and read under the read lock, while
 * RestoreDefaultPositions separately resets valve flags in the parent's agitation control words.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Threading;

namespace syriRo.Dispenser
{
    public class TELREVEXRecirculationManager : INotifyPropertyChanged
    {
        private readonly velveVex.ILog _Log;
        /// <summary>
        /// Source of the circuits and of the agitation commands used by RestoreDefaultPositions.
        /// </summary>
        private SAETPCPRev1Dispenser _Parent;
        /// <summary>
        /// While true, RefreshItems leaves Items as it is and returns false;
        /// AddRecirculationToDispensingFormula sets it to true.
        /// </summary>
        private bool _IsInProgress;
        /// <summary>
        /// Recirculation can items built by the last successful RefreshItems, one per qualifying
        /// circuit, each holding one or more formula lines.
        /// </summary>
        private List<hDispenserInterfaces.IDispensingCanItem> _Items;
        /// <summary>
        /// Snapshot taken by LoadRecirculatedCircuits; it is null rather than empty when no circuit
        /// qualifies.
        /// </summary>
        private List<hDispenserInterfaces.ICircuit> _RecirculatedCircuits;
        /// <summary>
        /// Write-locked while RefreshItems rebuilds Items and read-locked while
        /// AddRecirculationToDispensingFormula walks it.
        /// </summary>
        private ReaderWriterLockSlim _Locker = new ReaderWriterLockSlim();

        /// <summary>
        /// Builds the circuit list at once, so HasRecirculatedCircuits reflects the parent's
        /// circuits as they are at construction.
        /// </summary>
        public TELREVEXRecirculationManager(SAETPCPRev1Dispenser pParent)
        {
            _Log = velveVex.LogManager.GetLogger(this.GetType().Name);

            _Parent = pParent;

            LoadRecirculatedCircuits();
        }

        public SAETPCPRev1Dispenser Parent
        {
            get
            {
                return this._Parent;
            }
            set
            {
                if (this._Parent != value)
                {
                    this._Parent = value;
                    this.OnPropertyChanged("Parent");
                }
            }
        }

        public bool IsInProgress
        {
            get
            {
                return this._IsInProgress;
            }
            set
            {
                if (this._IsInProgress != value)
                {
                    this._IsInProgress = value;
                    this.OnPropertyChanged("IsInProgress");
                }
            }
        }

        public List<hDispenserInterfaces.IDispensingCanItem> Items
        {
            get
            {
                return this._Items;
            }
            set
            {
                if (this._Items != value)
                {
                    this._Items = value;
                    this.OnPropertyChanged("Items");
                }
            }
        }

        public List<hDispenserInterfaces.ICircuit> RecirculatedCircuits
        {
            get
            {
                return this._RecirculatedCircuits;
            }
            set
            {
                if (this._RecirculatedCircuits != value)
                {
                    this._RecirculatedCircuits = value;
                    this.OnPropertyChanged("RecirculatedCircuits");
                    // HasRecirculatedCircuits is computed from this list, so listeners are told
                    // that it may have changed as well.
                    this.OnPropertyChanged("HasRecirculatedCircuits");
                }
            }
        }

        public bool HasRecirculatedCircuits
        {
            get
            {
                // False when there is no parent, the parent has no circuit collection, or the
                // snapshot is null or empty; RefreshItems, AddRecirculationToDispensingFormula and
                // RestoreDefaultPositions do nothing when it is false.
                return (this._Parent?.Circuits != null && this.RecirculatedCircuits != null && this.RecirculatedCircuits.Count > 0);
            }
        }

        /// <summary>
        /// Rebuilds the snapshot from the parent's current circuits; a null parent or circuit
        /// collection yields null.
        /// </summary>
        public void LoadRecirculatedCircuits()
        {
            try
            {
                if (this._Parent?.Circuits != null)
                {
                    IEnumerable<hDispenserInterfaces.ICircuit> myCircuits = this._Parent.Circuits.Where(item =>
                    {
                        // Circuits without settings, or with settings of another dispenser type,
                        // are left out.
                        if (item.Settings?.DispenserSpecificSettings is TELREVEXDispenserSpecificCircuitSettings)
                        {
                            if ((item.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings)?.RecirculationSettings != null)
                            {
                                return (item.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).RecirculationSettings.IsEnableAndHasAllData;
                            }
                        }

                        return false;
                    });
                    // No match is stored as null, which HasRecirculatedCircuits treats the same as
                    // empty.
                    if (myCircuits != null && myCircuits.Count() > 0)
                    {
                        this.RecirculatedCircuits = myCircuits.ToList();
                    }
                    else
                    {
                        this.RecirculatedCircuits = null;
                    }
                }
                else
                {
                    this.RecirculatedCircuits = null;
                }
            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Passes no formula, so under DuringDispense every circuit's formula amount stays 0 and
        /// only circuits allowing recirculation outside the formula can qualify.
        /// </summary>
        public bool RefreshItems(E_RecirculationPurpose pPurpose)
        {
            try
            {
                return this.RefreshItems(pPurpose, null);
            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns true only if at least one can item was added to Items. It returns false without
        /// touching Items when there are no recirculated circuits or recirculation is in progress.
        /// It also returns false, leaving Items as it was, when the write lock is not obtained.
        /// </summary>
        public bool RefreshItems(E_RecirculationPurpose pPurpose, List<hDispenserInterfaces.IDispensingCanItemCircuit> pDispensingFormula)
        {
            try
            {
                bool myReturn = false;

                if (HasRecirculatedCircuits)
                {
                    if (!this.IsInProgress)
                    {
                        // Waits at most 250 ms for the write lock instead of blocking the caller.
                        if (this._Locker.TryEnterWriteLock(250))
                        {
                            // Items is replaced before the loop, so earlier contents are dropped
                            // even when no circuit qualifies.
                            this.Items = new List<hDispenserInterfaces.IDispensingCanItem>();

                            try
                            {
                                foreach (hDispenserInterfaces.ICircuit myCirc in this.RecirculatedCircuits)
                                {
                                    try
                                    {
                                        double myCircuitAmountInFormula = 0;
                                        // A circuit whose LocalData or recirculation data is not
                                        // of the expected form throws here and reaches the inner
                                        // catch, which logs and skips only that circuit.
                                        TELREVEXCircuitRecirculationLocalData myRecLocalData = (myCirc.LocalData as TELREVEXCircuitLocalData).RecirculationLocalData;
                                        // Its boolean result is the circuit's base recirculation
                                        // flag used by every purpose below.
                                        bool myIsToRecirculate = myRecLocalData.RefreshCurrentSeparationPerc();

                                        bool myCircuitFindedInThisLoop = false;

                                        //проверяем критерии для рециркуляции
                                        switch (pPurpose)
                                        {
                                            // During purges a circuit also qualifies when its
                                            // current separation percentage has reached the purge
                                            // threshold, even if the base flag is false.
                                            case E_RecirculationPurpose.DuringPurges:
                                                //рециркуляция во время пурги
                                                myCircuitFindedInThisLoop = myIsToRecirculate || myRecLocalData.CurrentSeparationPerc >= myRecLocalData.Settings.SeparationPercPurgeThreshold;
                                                break;

                                            case E_RecirculationPurpose.DuringDispense:
                                                //рециркуляция во время налива
                                                if (pDispensingFormula != null)
                                                {
                                                    try
                                                    {
                                                        // Total required millilitres of all formula lines
                                                        // for this circuit, e.g. lines of 2.5 and 1.0 ml
                                                        // give 3.5; any error while summing leaves it at 0.
                                                        myCircuitAmountInFormula = pDispensingFormula.Where(item => item.Circuit.Equals(myCirc)).Sum(item => item.Amount.RequiredAmount.Ml);
                                                    }
                                                    catch { }
                                                }
                                                myCircuitFindedInThisLoop = myIsToRecirculate;
                                                // A circuit absent from the formula (total 0) is
                                                // dropped unless its settings allow recirculation
                                                // outside the formula.
                                                if (myCircuitAmountInFormula <= 0 && !myRecLocalData.Settings.AllowRecirculationIfNotInFormula)
                                                {
                                                    myCircuitFindedInThisLoop = false;
                                                }
                                                break;

                                            case E_RecirculationPurpose.StandBy:
                                                //рециркуляция ожидания
                                                myCircuitFindedInThisLoop = myIsToRecirculate;
                                                break;
                                        }


                                        //если нужна рециркуляция, аггигируем в массив на рециркуляцию
                                        if (myCircuitFindedInThisLoop)
                                        {
                                            // The formula amount is passed on; for purges and
                                            // standby it is always 0. A null result adds nothing
                                            // and does not count toward the return value.
                                            TELREVEXPurgeDispensingCanItem myPurgeItem = myRecLocalData.Settings.GetDispensingCanItem(false, myCircuitAmountInFormula);
                                            if (myPurgeItem != null)
                                            {
                                                this.Items.Add(myPurgeItem);
                                                myReturn = true;
                                            }

                                        }
                                    }
                                    catch (Exception myIn)
                                    {
                                        this._Log.Error("Error refreshing circuit recirculation local data", myIn);
                                    }
                                }
                            }
                            finally
                            {
                                // Released in finally so that a failure inside the loop never
                                // leaves the write lock held.
                                this._Locker.ExitWriteLock();
                            }
                        }
                        else
                        {
                            this._Log.Debug("Cannot enter WriteLock");
                        }
                    }
                    else
                    {
                        this._Log.Debug("Cannot refresh CurrentRecirculation Items, recirculation is in progress");
                    }
                }

                return myReturn;

            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns a new list containing the formula lines plus recirculation lines. An empty
        /// formula, or none recirculated, returns the given instance unchanged. If RefreshItems
        /// finds nothing, it returns an unchanged copy. Any exception, including a null formula, is
        /// logged and the given formula is returned.
        /// </summary>
        public List<hDispenserInterfaces.IDispensingCanItemCircuit> AddRecirculationToDispensingFormula(List<hDispenserInterfaces.IDispensingCanItemCircuit> pDispensingFormula)
        {
            List<hDispenserInterfaces.IDispensingCanItemCircuit> myReturn = null;

            try
            {
                if (pDispensingFormula.Count > 0 && this.HasRecirculatedCircuits)
                {
                    // The list is copied but its line objects are the same instances, so flags set
                    // on them below are visible to the caller.
                    myReturn = new List<hDispenserInterfaces.IDispensingCanItemCircuit>(pDispensingFormula);
                    E_RecirculationPurpose myPurpose = E_RecirculationPurpose.DuringDispense;
                    // The purpose comes from the first line only. A formula whose canister is a
                    // TELREVEXPurgeDispensingCan counts as a purge.
                    if (pDispensingFormula[0].Parent?.Parent != null && pDispensingFormula[0].Parent.Parent is TELREVEXPurgeDispensingCan)
                    {
                        // Only the first line decides the purpose for the whole formula.
                        myPurpose = E_RecirculationPurpose.DuringPurges;
                    }


                    // RefreshItems takes and releases the write lock itself, so it must finish
                    // before the read lock is taken; the default lock policy rejects a write
                    // request from a thread already holding the read lock.
                    if (this.RefreshItems(myPurpose, pDispensingFormula))
                    {
                        _Locker.EnterReadLock();

                        try
                        {
                            // From here on, further RefreshItems calls leave Items alone.
                            this.IsInProgress = true;

                            // Only simultaneous-capable hardware doing a purge places each
                            // circuit's recirculation lines right before its last formula line;
                            // every other case puts them at the front.
                            if (myPurpose == E_RecirculationPurpose.DuringPurges && this.Parent.Features.IsSimultaneous)
                            {
                                //se il motore suporta la simultanealità parte subito, e connettore si muove nella posizione di ricircolo subito prima di ogni riempimento
                                foreach (hDispenserInterfaces.IDispensingCanItem myItem in this.Items)
                                {
                                    // Empty can items are skipped; the first line's circuit
                                    // identifies the whole item.
                                    if (myItem != null && myItem.Count > 0)
                                    {
                                        //cerco nel formula la canister con la stessa circ
                                        hDispenserInterfaces.IDispensingCanItemCircuit mySameCirc = myReturn.LastOrDefault(item => item != myItem[0] && item.Circuit.Equals(myItem[0].Circuit));

                                        if(mySameCirc != null)
                                        {
                                            // Example: formula [p1(C), p2(D), p3(C)] and item [x0,
                                            // x1] for C: p3 is the last C line, x0 and x1 go in at
                                            // its index giving [p1, p2, x0, x1, p3], and p3 is
                                            // moved to the end.
                                            int myIndex = myReturn.IndexOf(mySameCirc);
                                            myReturn.InsertRange(myIndex, myItem);
                                            myReturn.Remove(mySameCirc);
                                            myReturn.Add(mySameCirc);

                                            // The remaining lines of the same circuit, e.g. p1
                                            // above, are the ones dispensed earlier in the
                                            // formula.
                                            IEnumerable<hDispenserInterfaces.IDispensingCanItemCircuit> myAlreadyRecirculatedCircuit = myReturn.Where(item => item != mySameCirc
                                                                                                                                    && item.Circuit.Equals(myItem[0].Circuit)
                                                                                                                                    && !myItem.Contains(item));
                                            if(myAlreadyRecirculatedCircuit != null)
                                            {
                                                foreach (hDispenserInterfaces.IDispensingCanItemCircuit myAlreadyRecirculatedCirc in myAlreadyRecirculatedCircuit)
                                                {
                                                    //queste sono i canister già erogati, vanno comunque segnati come ricircoli
                                                    myAlreadyRecirculatedCirc.IsRecirculation = true;
                                                    if(myAlreadyRecirculatedCirc.DispenserCalibrationInfo != null && myAlreadyRecirculatedCirc.DispenserCalibrationInfo is Protocol.TELREVEXVolumetricCompControlWord)
                                                    {
                                                        (myAlreadyRecirculatedCirc.DispenserCalibrationInfo as Protocol.TELREVEXVolumetricCompControlWord).IsRecirculation = true;
                                                    }
                                                    // The canister reservation of each such line is
                                                    // committed after it is flagged as recirculation.
                                                    myAlreadyRecirculatedCirc.CommitCanisterReservation();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // No formula line uses this circuit, so its
                                            // recirculation lines are appended at the end.
                                            myReturn.AddRange(myItem);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //prima aggiungo tutte le circuit nel primo ordine
                                int myIndex2 = 0;
                                // First pass puts each item's first line at the front in Items
                                // order: with items A[a0, a1] and B[b0] and formula [f1, f2] it
                                // yields [a0, b0, f1, f2] and index 2.
                                foreach (hDispenserInterfaces.IDispensingCanItem myItem in this.Items)
                                {
                                    if (myItem.Count > 0)
                                    {
                                        myReturn.Insert(myIndex2, myItem[0]);
                                        myIndex2 += 1;

                                        // On simultaneous hardware the last formula line of the
                                        // same circuit is moved to the end, e.g. [a0, f1(A), f2]
                                        // becomes [a0, f2, f1].
                                        if (this.Parent.Features.IsSimultaneous)
                                        {
                                            //cerco nel formula la canister con la stessa circ
                                            hDispenserInterfaces.IDispensingCanItemCircuit mySameCirc = myReturn.LastOrDefault(item => item != myItem[0] && item.Circuit.Equals(myItem[0].Circuit));

                                            if (mySameCirc != null)
                                            {
                                                //la metto sotto a questa
                                                myReturn.Remove(mySameCirc);
                                                myReturn.Add(mySameCirc);
                                            }
                                        }
                                    }
                                }

                                //poi le aggiungo quelle dopo ad ognuna delle prime
                                foreach (hDispenserInterfaces.IDispensingCanItem myItem in this.Items.Where(item => item.Count > 1))
                                {
                                    // Second pass inserts the remaining lines after the first
                                    // lines, e.g. a1 at index 2 giving [a0, b0, a1, f1, f2].
                                    for (int i = 1; i < myItem.Count; i++)
                                    {
                                        myReturn.Insert(myIndex2, myItem[i]);
                                        myIndex2 += 1;
                                    }
                                }
                            }

                            // Every added line is expected to carry a
                            // TELREVEXVolumetricCompControlWord. Any exception in this method makes it
                            // return the formula it was given.
                            foreach (hDispenserInterfaces.IDispensingCanItemCircuit myAdded in this.Items.SelectMany(myCanItem => myCanItem))
                            {
                                // One log entry is written for each recirculation line in Items,
                                // whichever branch placed it.
                                this._Log.Info(string.Format("Recirculation added to formula: type={0}, Circuit={1}, Ml={2:F3}, SpeedRPM={3}", myPurpose, myAdded.Circuit.Settings.PumpNumber, myAdded.Amount.RequiredAmount.Ml, (myAdded.DispenserCalibrationInfo as Protocol.TELREVEXVolumetricCompControlWord).DispenseSpeedRpm));
                            }
                        }
                        finally
                        {
                            // Released in finally even when logging or insertion throws.
                            _Locker.ExitReadLock();
                        }
                    }
                }
                else
                {
                    //niente ricircolo
                    myReturn = pDispensingFormula;
                }


            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
                // Falls back to the formula as given, so dispensing continues without
                // recirculation.
                myReturn = pDispensingFormula;
            }

            return myReturn;
        }

        /// <summary>
        /// For circuits whose settings demand a return to the valve default position, clears their
        /// valve flag in the agitation control word of their board. With pWriteIfNeeded, every
        /// agitation control word that reports a pending change is then written to the device, not
        /// only those touched here.
        /// </summary>
        public void RestoreDefaultPositions(bool pWriteIfNeeded)
        {
            try
            {
                if (this.HasRecirculatedCircuits)
                {
                    foreach (hDispenserInterfaces.ICircuit myCircuit in this.RecirculatedCircuits)
                    {
                        TELREVEXCircuitRecirculationSettings myRecSettings = (myCircuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).RecirculationSettings;
                        if (myRecSettings.AlwaysComeBackToValveDefaultPosition)
                        {
                            // The circuit's board index selects the control word, and the
                            // recirculation valve command selects the flag to clear.
                            this.Parent.CastedDispenserCommands.AgitationCW.CastedChilds[myCircuit.Settings.BoardIndex].SetFlag(myRecSettings.RecirculationValveCommand.Value, false);
                        }
                    }

                    if (pWriteIfNeeded)
                    {
                        // Writing only words that report NeedToWrite avoids device writes for
                        // unchanged boards.
                        foreach (Protocol.TELREVEXWriteAgitationControlWordArgs myCmdAgit in this.Parent.CastedDispenserCommands.AgitationCW.CastedChilds)
                        {
                            if (myCmdAgit.NeedToWrite)
                            {
                                myCmdAgit.WriteOnDevice();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
                throw;
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is checked for null first so that raising with no subscribers does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(string pPropertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }

        /// <summary>
        /// Selects the recirculation criteria in RefreshItems: purges also use the separation
        /// threshold, dispense also needs the circuit in the formula unless allowed otherwise, and
        /// standby uses the base flag alone.
        /// </summary>
        public enum E_RecirculationPurpose
        {
            DuringPurges,
            DuringDispense,
            StandBy
        }
    }

}
