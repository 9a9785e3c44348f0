/*
 * A view model for a popup that edits the circuits of a dispenser and then saves, applies or
 * reverts those edits. Assigning CircuitsParent runs Initialize, which builds the OK, Apply, Undo
 * and Close commands over that collection, subscribes to each circuit's PropertyChanged, and ties
 * Apply's can-execute to the SaveNeeded flags of each circuit's settings and parent canister
 * settings. OK and Apply both go through SaveAll, which persists the circuits, the parent's
 * canisters and, for a SAETPCPRev1Dispenser parent, the board IO flags. SynchronizationContext
 * should be assigned before CircuitsParent, because Initialize hands its current value to the
 * commands. Dispose detaches the circuit handlers.
 */
using hDispenserInterfaces;
using velveVex;
using syriRo.Dispenser;
using hSharedStringsPCL.Properties;
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    /// <summary>
    /// Result is true after OK and false after Undo; the close button leaves it unchanged.
    /// </summary>
    public class TELREVEXCircuitsVM : hDispenserInterfaces.BaseCloseablePageVM<bool>, IDisposable
    {

        #region Fields

        /// <summary>
        /// The circuit collection being edited; assigning a different one rebuilds every command
        /// through Initialize.
        /// </summary>
        private TELREVEXCircuits _CircuitsParent;
        /// <summary>
        /// Needed in case of background thread webservice call that needs to refresh the UI
        /// </summary>
        private SynchronizationContext _SynchronizationContext;

        private TELREVEXCircuit _SelectedCircuit;

        #endregion   // Fields

        #region Construction

        /// <summary>
        /// Commands stay null until CircuitsParent is set to a non-null collection.
        /// </summary>
        public TELREVEXCircuitsVM()
        {

        }

        #endregion   //  Construction

        #region Properties

        public ICommand OkCommand { get; set; }

        public ICommand UndoCommand { get; set; }

        public ICommand ApplyCommand { get; set; }

        public TELREVEXCircuits CircuitsParent
        {
            get { return _CircuitsParent; }
            set
            {
                // Assigning the same collection again skips Initialize, so commands and handlers
                // are not built or attached a second time.
                if (_CircuitsParent != value)
                {
                    _CircuitsParent = value;
                    Initialize();
                    OnPropertyChanged("CircuitsParent");
                    // AvailableCircuits is computed from the collection on each read, so its
                    // change is raised here as well.
                    OnPropertyChanged("AvailableCircuits");
                }
            }
        }

        public List<ICircuit> AvailableCircuits
        {
            get
            {
                List<ICircuit> lRet = null;

                try
                {
                    // If CircuitsParent or any circuit's Settings is null, the exception is logged
                    // and the getter returns null rather than an empty list.
                    lRet =  CircuitsParent.Where(item => item.Settings.IsAvailable).ToList<ICircuit>();
                }
                catch (Exception e)
                {
                    _Log.Error("Runtime error", e);
                }
                return lRet;
            }
        }

        public SynchronizationContext SynchronizationContext
        {
            get { return _SynchronizationContext; }
            set
            {
                if (value != _SynchronizationContext)
                {
                    _SynchronizationContext = value;
                    OnPropertyChanged("SynchronizationContext");
                }
            }
        }

        public TELREVEXCircuit SelectedCircuit
        {
            get { return _SelectedCircuit; }
            set
            {
                if (_SelectedCircuit != value)
                {
                    _SelectedCircuit = value;
                    OnPropertyChanged("SelectedCircuit");
                }
            }
        }
        #endregion   //  Properties

        #region BaseCloseablePageVM Implementation

        public override string PopupTitle
        {
            get { return Resources.CircuitsSettings; }
        }

        public override bool CloseButtonVisible
        {
            get { return true; }
        }

        #endregion  // BaseCloseablePageVM Implementation

        #region Methods

        private void Initialize()
        {
            try
            {
                if (_CircuitsParent != null)
                {
                    // Saving comes before Result and close; if SaveAll throws, it rethrows, so the
                    // popup is not closed and Result is not set.
                    OkCommand = new BaseCommandRelay(() =>
                    {
                        SaveAll();
                        Result = true;
                        OnCloseRequired();
                    }, this._SynchronizationContext);

                    // The first circuit is preselected only when it is a TELREVEXCircuit;
                    // otherwise SelectedCircuit keeps its earlier value.
                    if (_CircuitsParent.Count > 0 && _CircuitsParent[0] is TELREVEXCircuit)
                    {
                        SelectedCircuit = _CircuitsParent[0] as TELREVEXCircuit;
                    }

                    // Apply saves without closing. The loop below registers the relevant
                    // SaveNeeded properties with this command, so its can-execute can follow them.
                    ApplyCommand = new BaseCommandRelay(() =>
                    {
                        SaveAll();
                    }, () => { return SaveNeeded(); }, this._SynchronizationContext);

                    // Undo reloads only settings flagged SaveNeeded, first on the circuits and
                    // then on every canister of the parent dispenser. This relay gets no
                    // synchronization context.
                    UndoCommand = new BaseCommandRelay(() =>
                    {
                        foreach (ICircuit circuit in _CircuitsParent)
                        {
                            if (circuit.Settings.SaveNeeded)
                            {
                                circuit.Settings.Load();
                            }
                        }

                        if (_CircuitsParent.Parent != null && _CircuitsParent.Parent.Canisters != null)
                        {
                            foreach (ICanister canister in _CircuitsParent.Parent.Canisters)
                            {
                                if (canister.Settings.SaveNeeded)
                                {
                                    canister.Settings.Load();
                                }
                            }
                        }
                        Result = false;
                        OnCloseRequired();

                    });

                    foreach (ICircuit item in _CircuitsParent)
                    {
                        // The handler catches later ParentCanister changes, which the
                        // registrations made at this point cannot foresee.
                        item.PropertyChanged += _Circuit_PropertyChanged;
                        (ApplyCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(item.Settings, "SaveNeeded");

                        if (item.ParentCanister != null && item.ParentCanister.Settings != null)
                        {
                            (ApplyCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(item.ParentCanister.Settings, "SaveNeeded");
                        }
                    }

                    // Close neither saves nor reloads, so pending edits stay in memory.
                    this.CloseButtonCommand = new BaseCommandRelay(() =>
                    {
                        this.OnCloseRequired();
                    }, this._SynchronizationContext);

                    if (_CircuitsParent.Count > 0 && _CircuitsParent[0] is TELREVEXCircuit)
                    {
                        SelectedCircuit = _CircuitsParent[0] as TELREVEXCircuit;
                    }

                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType().Name).Error("Runtime error", e);
                // Rethrowing makes the CircuitsParent setter fail, and its property-changed
                // notifications are then not raised.
                throw;
            }

        }

        /// <summary>
        /// In this way I need to subscribe to settings property change instead of listening to classname + " " + PropertyChanged",
        /// that contains also property like not visible selection, that do not require save command can execute
        /// </summary>
        void _Circuit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only a ParentCanister change matters. A circuit moved to another canister gets
                // that canister's settings registered, so Apply also reacts to them; earlier
                // registrations are not removed here.
                if (e.PropertyName.Equals("ParentCanister") && sender != null && sender is TELREVEXCircuit)
                {
                    TELREVEXCircuit lCircuit = sender as TELREVEXCircuit;
                    if (lCircuit.ParentCanister != null && lCircuit.ParentCanister.Settings != null)
                    {
                        (ApplyCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(lCircuit.ParentCanister.Settings, "SaveNeeded");

                    }
                }
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
            }
        }

        private bool SaveNeeded()
        {

            bool lSaveNeeded = false;

            try
            {
                // Example: with three clean circuits, one of whose parent canisters is dirty, the
                // count gives false, and the loop below ORs in true, so the result is true.
                lSaveNeeded = _CircuitsParent.Count(item => item.Settings.SaveNeeded) > 0;
                foreach (ICircuit circuit in _CircuitsParent)
                {
                    if (circuit.ParentCanister != null && circuit.ParentCanister.Settings != null)
                    {
                        lSaveNeeded |= circuit.ParentCanister.Settings.SaveNeeded;
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger(GetType().Name).Error("Runtime error", e);
                // On error it reports true, which leaves Apply enabled rather than hiding a
                // possible pending change.
                lSaveNeeded = true;
            }
            return lSaveNeeded;
        }

        private void SaveAll()
        {
            try
            {
                // Order is circuits, then canisters, then board IO settings, then the board
                // features save.
                _CircuitsParent.SaveAll();
                if (_CircuitsParent.Parent != null && _CircuitsParent.Parent.Canisters != null)
                {
                    foreach (ICanister canister in _CircuitsParent.Parent.Canisters)
                    {
                        // Every canister of the parent is saved with these flags, whether or not
                        // its SaveNeeded is set.
                        canister.Save(true, false, false);
                    }
                }

                // Update digital IO settings too
                if (_CircuitsParent.Parent != null && _CircuitsParent.Parent is SAETPCPRev1Dispenser)
                {
                    SAETPCPRev1Dispenser lDispenser = _CircuitsParent.Parent as SAETPCPRev1Dispenser;
                    // Each circuit picks its board by BoardIndex and its output by
                    // BoardOutputIndex. Example: BoardIndex 0, BoardOutputIndex 2 and
                    // HasLevelSensor true enable output 2 of board 0.
                    for (int i = 0; i < _CircuitsParent.Count; ++i)
                    {
                        ICircuit circuit = _CircuitsParent[i];
                        // Settings that are not TELREVEXDispenserSpecificCircuitSettings make the
                        // cast yield null, and the throw here is logged and rethrown.
                        lDispenser.CastedDispenserFeatures.BoardSettings[circuit.Settings.BoardIndex].IOConfiguration[circuit.Settings.BoardOutputIndex].IsEnabled =
                             (circuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).HasLevelSensor;
                    }

                    // Board features are saved once, after all circuits have written their flags.
                    lDispenser.CastedDispenserFeatures.Save();
                }

            }
            catch (Exception e)
            {
                 _Log.Error("Runtime error", e);
                 // Rethrown so that OK does not close and callers see the failure.
                 throw;
            }
        }

        #endregion   // Methods

        #region IDisposable

        public void Dispose()
        {
            try
            {
                // With no collection assigned there is nothing to detach.
                if (_CircuitsParent != null)
                {
                    foreach (ICircuit item in _CircuitsParent)
                    {
                        // Removes the handler that Initialize attached to the same circuits; any
                        // exception is logged and not rethrown.
                        item.PropertyChanged -= _Circuit_PropertyChanged;

                    }
                }
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
            }
        }
        #endregion
    }
}
