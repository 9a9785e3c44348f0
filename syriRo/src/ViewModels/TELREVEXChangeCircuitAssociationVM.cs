/*
 * Lets the user choose which canister a circuit belongs to, or pick no canister, from a popup. The
 * constructor stores the dispenser, the circuit and the synchronization context, then Initialize
 * builds the save and undo commands and fills the choice list. Saving turns the chosen text into a
 * canister number, stores it in the circuit settings, saves the settings, then raises the close
 * request so the hosting page can drop the popup. Undo raises the same close request without
 * writing anything.
 */
using hDispenserInterfaces;
using syriRo.Dispenser;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    public class TELREVEXChangeCircuitAssociationVM : BaseCloseablePageVMWithPopup<object>
    {
        private TELREVEXCircuit _Circuit;
        private hVirtualDispenser _DispenserParent;
        private List<string> _AvailableCircuits;
        /// <summary>
        /// Starts empty, so the save command cannot run until the user picks an entry.
        /// </summary>
        private string _CurrentAssociation = "";
        private SynchronizationContext _SynchronizationContext;

        public TELREVEXChangeCircuitAssociationVM(hVirtualDispenser pDispenserParent, TELREVEXCircuit pCircuit,
            SynchronizationContext pSynchronizationContext)
        {
            _SynchronizationContext = pSynchronizationContext;
            _DispenserParent = pDispenserParent;
            _Circuit = pCircuit;

            Initialize();
        }

        public hVirtualDispenser DispenserParent { get { return _DispenserParent; } }

        public TELREVEXCircuit Circuit { get { return _Circuit; } }

        public List<string> AvailableCircuits { get { return _AvailableCircuits; } }

        public ICommand SaveCommand { get; set; }

        public ICommand UndoCommand { get; set; }

        public string CurrentAssociation
        {
            get { return _CurrentAssociation; }
            set
            {
                // The save command is registered in Initialize to re-check its can-execute on this
                // notification, so raising it only on a real change avoids needless re-checks.
                if (value != _CurrentAssociation)
                {
                    _CurrentAssociation = value;
                    OnPropertyChanged("CurrentAssociation");
                }
            }
        }

        public override string PopupTitle { get { return hSharedStringsPCL.Properties.Resources.CircuitCanisterAssociation; } }

        private void Initialize()
        {
            try
            {
                // With a null dispenser, both commands and the choice list stay null.
                if (_DispenserParent != null)
                {
                    SaveCommand = new BaseCommandRelay(() =>
                    {
                        // The "not associated" label maps to 0. Every other entry was built from a
                        // canister Number, so int.Parse reads it back: choosing "3" stores 3.
                        if (CurrentAssociation.Equals(hSharedStringsPCL.Properties.Resources.NotAssociated))
                        {
                            _Circuit.Settings.ParentCanisterNumber = 0;
                        }
                        else
                        {
                            _Circuit.Settings.ParentCanisterNumber = int.Parse(CurrentAssociation);
                        }
                        _Circuit.Settings.Save();
                        // If the circuit resolves a parent canister that has settings, only those
                        // settings are saved. Otherwise every canister of the circuit's parent
                        // dispenser is saved.
                        if ((_Circuit.ParentCanister != null) && (_Circuit.ParentCanister.Settings != null))
                        {
                            _Circuit.ParentCanister.Settings.Save();
                        }
                        else
                        {
                            _Circuit.ParentDispenser.Canisters.SaveAll(true, false, false);
                        }
                        OnCloseRequired();
                    }, () =>
                    {
                        // Can-execute: the user has picked an entry.
                        return !string.IsNullOrEmpty(CurrentAssociation);
                    }, _SynchronizationContext);

                    (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "CurrentAssociation");

                    UndoCommand = new BaseCommandRelay(() =>
                    {
                        OnCloseRequired();
                    }, _SynchronizationContext);

                    // The first entry is the "not associated" label, followed by one entry per
                    // canister, in the dispenser's order.
                    _AvailableCircuits = new List<string>();
                    _AvailableCircuits.Add(hSharedStringsPCL.Properties.Resources.NotAssociated);

                    foreach (ICanister tmpCanister in _DispenserParent.Canisters)
                    {
                        _AvailableCircuits.Add(tmpCanister.Number.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown after logging, so a failure here leaves the
                // constructor with an exception.
                _Log.Error("Runtime error", ex);
                throw ex;
            }
        }
    }
}
