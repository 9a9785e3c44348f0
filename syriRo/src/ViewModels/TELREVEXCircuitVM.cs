/*
 * Exposes one circuit to a page and opens a popup that changes its canister association.
 * ChangeAssociationCommand shows the popup, builds the association view model for the circuit's
 * parent dispenser, subscribes to its close request and sets it as the popup content. The close
 * handler unsubscribes, hides the popup and clears it, so each use of the command gets a new view
 * model.
 */
using hDispenserInterfaces;
using syriRo.Dispenser;
using System;
using System.Threading;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    public class TELREVEXCircuitVM : BasePageVMWithPopup<object>
    {
        private TELREVEXCircuit _Circuit;
        private SynchronizationContext _SynchronizationContext;

        public TELREVEXCircuitVM(TELREVEXCircuit pCircuit, SynchronizationContext pSynchronizationContext)
        {
            _Circuit = pCircuit;
            _SynchronizationContext = pSynchronizationContext;
            Initialize();
        }

        public TELREVEXCircuit Circuit { get { return _Circuit; } }

        public hVirtualDispenser DispenserParent
        {
            get
            {
                hVirtualDispenser lValue = null;
                try
                {
                    // `as` gives null when the parent dispenser is not an hVirtualDispenser. Any
                    // exception is logged and also gives null.
                    lValue = _Circuit.ParentDispenser as hVirtualDispenser;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    lValue = null;
                }
                return lValue;
            }
        }

        public ICommand ChangeAssociationCommand { get; set; }

        private void Initialize()
        {
            try
            {
                ChangeAssociationCommand = new BaseCommandRelay(() =>
                {
                    base.IsPopupVisible = true;
                    // If the parent is not an hVirtualDispenser, the popup gets a null dispenser
                    // and therefore has no commands and no choice list.
                    TELREVEXChangeCircuitAssociationVM tmpChangeAssociationVM = new TELREVEXChangeCircuitAssociationVM(_Circuit.ParentDispenser as hVirtualDispenser, _Circuit, _SynchronizationContext);
                    tmpChangeAssociationVM.CloseRequired += _ChangeAssociationVM_CloseRequired;
                    base.PopupViewModel = tmpChangeAssociationVM;
                });
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        private void _ChangeAssociationVM_CloseRequired(object sender, EventArgs e)
        {
            try
            {
                (base.PopupViewModel as TELREVEXChangeCircuitAssociationVM).CloseRequired -= _ChangeAssociationVM_CloseRequired;
                base.IsPopupVisible = false;
                base.PopupViewModel = null;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
    }
}
