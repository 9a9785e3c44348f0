using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using velveVex;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Class rappresent a board with maximum simultaneous circuits running at time
    /// </summary>	
    public class SimultaneousDispenseInvolvedBoard : INotifyPropertyChanged
    {
        /// <summary>
        /// General logger object
        /// </summary>		
        private ILog _Log = null;

        /// <summary>
        /// The current max simultaneous manager parent object
        /// </summary>	
        private MaxSimultaneousManager _Parent = null;


        /// <summary>
        /// Boarrd is changed 
        /// </summary>	
        private bool _NeedToWriteOnBoard = false;

        private int _BoardIndex = 0;
        /// <summary>
        /// The board index
        /// </summary>		
        public int BoardIndex
        {
            get { return _BoardIndex; }
            set
            {
                if (value != _BoardIndex)
                {
                    _BoardIndex = value;
                    OnPropertyChanged("BoardIndex");
                }
            }
        }
        /// <summary>
        /// Upper bound used by Refresh: it never raises CurrentMaxSimultaneous above this value.
        /// </summary>
        private int _FromSettingsMaxAllowedMaxSimultaneous = 0;
        /// <summary>
        /// From setted boards with empty rollers the maximu number of simultaneous
        /// </summary>		
        public int FromSettingsMaxAllowedMaxSimultaneous
        {
            get { return _FromSettingsMaxAllowedMaxSimultaneous; }
            set
            {
                if (value != _FromSettingsMaxAllowedMaxSimultaneous)
                {
                    _FromSettingsMaxAllowedMaxSimultaneous = value;
                    OnPropertyChanged("FromSettingsMaxAllowedMaxSimultaneous");
                }
            }
        }

        /// <summary>
        /// Only an actual change marks the board for writing; assigning the same value sends
        /// nothing.
        /// </summary>
        private int _CurrentMaxSimultaneous = 0;
        /// <summary>
        /// The actual setted simultaneous maximum parameter on board
        /// </summary>	
        public int CurrentMaxSimultaneous
        {
            get { return _CurrentMaxSimultaneous; }
            set
            {
                if (value != _CurrentMaxSimultaneous)
                {
                    _CurrentMaxSimultaneous = value;
                    // Set here so SaveOnBoard writes only changed values. It is cleared only after
                    // the board confirms execution.
                    _NeedToWriteOnBoard = true;
                    OnPropertyChanged("CurrentMaxSimultaneous");
                }
            }
        }

        /// <summary>
        /// Component indexes still to finish. Removing items through the list raises no
        /// notification; only replacing the list does.
        /// </summary>
        private List<int> _RemainingComps = new List<int>();
        public List<int> RemainingComps
        {
            get { return _RemainingComps; }
            set
            {
                if (value != _RemainingComps)
                {
                    _RemainingComps = value;
                    OnPropertyChanged("RemainingComps");
                    OnPropertyChanged("HasRemainingComps");
                }
            }
        }

        /// <summary>
        /// A null or empty list counts as nothing remaining, and Refresh then leaves this board
        /// out.
        /// </summary>
        public bool HasRemainingComps
        {
            get
            {
                return (RemainingComps != null && RemainingComps.Count > 0);
            }
        }

        /// <summary>
        /// Class constructor
        /// </summary>	
        public SimultaneousDispenseInvolvedBoard(MaxSimultaneousManager pParent)
        {
            _Log = LogManager.GetLogger(this.GetType().Name);
            _Parent = pParent;

        }

        /// <summary>
        /// Manage a dispensing data listener filtered and fired for only the component index here present,
        /// if the command is COMP_END, remove the compoennt from the to do list, and check the the maximum simultaneour is
        /// not minor than the componenr rimaining in the todo list (IF minor set the maximum simultaneou equals to remainingcomps to do)
        /// </summary>
        /// <param name="pComp"></param>
        /// <param name="pPumpNumber"></param>
        public void ManageCompletedComp(int pComp, int pPumpNumber)
        {
            try
            {
                bool _needsRefresh = false;
                try
                {
                    // Takes the manager's static write lock, the same one Refresh uses, so list
                    // changes and slot redistribution never interleave.
                    _Parent.Locker.EnterWriteLock();


                    if (this.RemainingComps != null)
                    {

                        // A component not in the list, including a repeated completion already
                        // removed, changes nothing and triggers no Refresh.
                        if (RemainingComps.Contains(pComp))
                        {

                            _needsRefresh = true;

                            // List.Remove drops only the first occurrence if an index appears
                            // twice.
                            RemainingComps.Remove(pComp);


                            // Keeps the slots no higher than the components left. Example: 3
                            // remaining with max 3; one completes, leaving 2, so max drops to 2
                            // and one slot returns to the machine-wide pool.
                            if (RemainingComps.Count < this.CurrentMaxSimultaneous)
                            {
                                this.CurrentMaxSimultaneous = RemainingComps.Count;
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                finally
                {
                    _Parent.Locker.ExitWriteLock();
                }


                // Refresh runs only after the lock is released, because it takes the same write
                // lock and a default ReaderWriterLockSlim throws on recursion.
                if (_needsRefresh)
                {
                    if(this._Parent!=null)
                    {
                        this._Parent.Refresh();
                    }
                }

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        public void SaveOnBoard()
        {
            try
            {
                // A write that throws or is not executed leaves the flag set, so the next
                // SaveOnBoard sends it again.
                if (this._NeedToWriteOnBoard)
                {
                    syriRo.Protocol.TELREVEXWriteMaxSimultaneousCircuitsNumberArgs _command = new Protocol.TELREVEXWriteMaxSimultaneousCircuitsNumberArgs()
                    {
                        BoardIndex = this.BoardIndex,
                        Value = this.CurrentMaxSimultaneous
                    };

                    // When called from Refresh, this runs while the write lock is held.
                    var cmdRetVal = this._Parent.DispenserParent.BoardCmdDrv.WriteArea(_command);

                    if (cmdRetVal.CmdExecuted)
                    {
                        _NeedToWriteOnBoard = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }

        #endregion

    }
}
