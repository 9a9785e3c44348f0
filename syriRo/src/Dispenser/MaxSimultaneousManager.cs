/*
 * Shares the dispenser-wide maximum of simultaneously running circuits among the boards that still
 * have components left to dispense. Refresh takes the write side of a static lock, so every
 * manager instance, and each SimultaneousDispenseInvolvedBoard through Locker, serializes on the
 * same object. It hands out spare slots one per board per pass, then asks each active board to
 * write its value to the hardware. A board that finishes a component lowers its own value under
 * this lock and releases it before calling Refresh, because the lock is created without recursion
 * support and Refresh enters it again.
 */
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using velveVex;
using System.Threading;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Class manage all maximum simultaneous circuit dispensing during refill status if there is the option enabled
    /// </summary>	
    public class MaxSimultaneousManager : INotifyPropertyChanged
    {
        /// <summary>
        /// General logger object
        /// </summary>		
        private ILog _Log = null;

        /// <summary>
        /// Dispenser parent object that contains all managed circuits
        /// </summary>	
        private SAETPCPRev1Dispenser _DispenserParent = null;
        /// <summary>
        /// Dispenser parent
        /// </summary>		
        public SAETPCPRev1Dispenser DispenserParent
        {
            // Read-only; boards reach the hardware command driver through it when saving.
            get { return _DispenserParent; }
        }

        /// <summary>
        /// Internal thread safe locker
        /// </summary>	
        private static ReaderWriterLockSlim _Locker = new ReaderWriterLockSlim();
        /// <summary>
        /// Internal thread safe locker
        /// </summary>		
        public ReaderWriterLockSlim Locker
        {
            // Returns the static lock, so code holding any instance locks the same object that
            // Refresh uses.
            get { return MaxSimultaneousManager._Locker; }
        }

        /// <summary>
        /// List of boards involved into the simultaneous dispensing feature
        /// </summary>	
        private List<SimultaneousDispenseInvolvedBoard> _InvolvedBoards = new List<SimultaneousDispenseInvolvedBoard>();
        /// <summary>
        /// List of boards involved into the simultaneous dispensing feature
        /// </summary>		
        public List<SimultaneousDispenseInvolvedBoard> InvolvedBoards
        {
            get { return _InvolvedBoards; }
            set
            {
                // Notifies only when a different list object is assigned; adding or removing items
                // in the current list raises no event.
                if (value != _InvolvedBoards)
                {
                    _InvolvedBoards = value;
                    OnPropertyChanged("InvolvedBoards");
                }
            }
        }


        /// <summary>
        /// Class constructor
        /// </summary>	
        public MaxSimultaneousManager(SAETPCPRev1Dispenser pDispenserParent)
        {
            _Log = LogManager.GetLogger(this.GetType().Name);
            _DispenserParent = pDispenserParent;

        }

        /// <summary>
        /// Refresh every board max simultaneous maximum, override the automatic circuit start queue if there is need to increase a max simultaneous
        /// </summary>
        public void Refresh()
        {
            try
            {
                _Locker.EnterWriteLock();


                // A null list makes Refresh a no-op apart from taking and releasing the lock.
                if (this.InvolvedBoards != null)
                {
                    // Lazy query: it is evaluated again on every Count(), Sum and foreach below
                    // rather than once.
                    var boardsWithRemainingComps = this.InvolvedBoards.Where(item => item.HasRemainingComps);

                    if (boardsWithRemainingComps != null && boardsWithRemainingComps.Count() > 0)
                    {

                        // Spare slots are the dispenser maximum minus what the active boards
                        // already hold, e.g. 6 − (1 + 1) = 4; at zero or below the loop is skipped
                        // and only the save step runs.
                        int availableMaxSimultaneous = this.DispenserParent.CastedDispenserFeatures.MaxSimultaneous;
                        availableMaxSimultaneous -= boardsWithRemainingComps.Sum(item => item.CurrentMaxSimultaneous);

                        // Indexes of boards that cannot take another slot, because their value
                        // already covers their remaining components or has reached the settings
                        // cap.
                        List<int> _tentativesLoopExcededBoardIndexes = new List<int>();

                        // Each pass either gives a slot away or records a board, so the loop ends.
                        // Example: A (current 1, 5 remaining, cap 3) and B (current 1, 1
                        // remaining) with 4 spare: pass 1 raises A to 2 and records B; pass 2
                        // raises A to 3; pass 3 records A; 2 slots stay unused.
                        while (availableMaxSimultaneous > 0 && _tentativesLoopExcededBoardIndexes.Count < boardsWithRemainingComps.Count())
                        {
                            foreach (SimultaneousDispenseInvolvedBoard currentBoard in boardsWithRemainingComps)
                            {
                                // A board never gets more slots than it has components left.
                                if (currentBoard.RemainingComps.Count > currentBoard.CurrentMaxSimultaneous)
                                {
                                    // The per-board cap from settings bounds the value as well.
                                    if (currentBoard.CurrentMaxSimultaneous + 1 <= currentBoard.FromSettingsMaxAllowedMaxSimultaneous)
                                    {
                                        currentBoard.CurrentMaxSimultaneous++;
                                        availableMaxSimultaneous--;

                                        // Leaves only the foreach; the while condition then fails
                                        // because no slots remain.
                                        if (availableMaxSimultaneous == 0)
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Prevents the same board from being counted twice, since
                                        // the count is compared with the number of active boards.
                                        if (!_tentativesLoopExcededBoardIndexes.Contains(currentBoard.BoardIndex))
                                        {
                                            _tentativesLoopExcededBoardIndexes.Add(currentBoard.BoardIndex);
                                        }
                                    }
                                }
                                else
                                {
                                    if (!_tentativesLoopExcededBoardIndexes.Contains(currentBoard.BoardIndex))
                                    {
                                        _tentativesLoopExcededBoardIndexes.Add(currentBoard.BoardIndex);
                                    }
                                }
                            }
                        }

                        // Every active board is asked to save, even if unchanged here; SaveOnBoard
                        // writes only when CurrentMaxSimultaneous changed since its last
                        // successful write.
                        foreach (SimultaneousDispenseInvolvedBoard board in boardsWithRemainingComps)
                        {
                            board.SaveOnBoard();
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown; boards raised before the error keep their new
                // value and their pending write.
                _Log.Error("Runtime error", ex);
            }
            finally
            {
                // Releases the lock on both the normal and the error path.
                _Locker.ExitWriteLock();
            }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }
        #endregion

    }
}
