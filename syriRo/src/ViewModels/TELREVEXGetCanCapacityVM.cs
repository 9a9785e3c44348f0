/*
 * Asks the user for a can capacity in liters and closes with a boolean result. The constructor
 * seeds the capacity with the previous value, then takes the liters unit from the dispenser's base
 * units and builds the commands. OK is enabled only while the capacity is positive, is re-checked
 * whenever CanCapacityLt changes, and closes with true; Undo zeroes the capacity and closes with
 * false.
 */
using hDispenserInterfaces;
using syriRo.Dispenser;
using hUnitConverter;
using System;
using System.Threading;
using System.Windows.Input;
using hSharedStringsPCL.Properties;

namespace syriRo.ViewModels
{
    public class TELREVEXGetCanCapacityVM : BaseCloseablePageVM<bool>
    {
        IUnit _LtUnit;
        SynchronizationContext _SynchronizationContext;
        SAETPCPRev1Dispenser _DispenserParent;
        double _CanCapacityLt;
        public TELREVEXGetCanCapacityVM(SAETPCPRev1Dispenser pDispenserParent, SynchronizationContext pSynchronizationContext, double pPreviousCanCapacityLt)
        {
            _DispenserParent = pDispenserParent;
            _SynchronizationContext = pSynchronizationContext;
            // Set before the commands exist, so no CanExecute hook reacts to this first value;
            // OK's predicate reads it directly when queried.
            CanCapacityLt = pPreviousCanCapacityLt;
            Initialize();
        }

        public SAETPCPRev1Dispenser DispenserParent => _DispenserParent;
        public IUnit LtUnit => _LtUnit;

        public double CanCapacityLt
        {
            get { return _CanCapacityLt; }
            // Only a real change notifies, and that notification is what re-evaluates OK's
            // CanExecute.
            set { if (value != _CanCapacityLt) { _CanCapacityLt = value; OnPropertyChanged(); } }
        }

        private void Initialize()
        {
            try
            {
                _LtUnit = _DispenserParent.BaseUnits.LitersUnit;

                InitializeCommands();
            }
            catch (Exception e)
            {

                _Log.Error("Runtime error", e);
                // Rethrown after logging, so construction fails rather than yielding a view model
                // without unit or commands.
                throw;
            }
        }

        public ICommand OkCommand { get; set; }
        public ICommand UndoCommand { get; set; }
        private void InitializeCommands()
        {
            try
            {
                OkCommand = new BaseCommandRelay(() => 
                {
                    Result = true;
                    OnCloseRequired();
                }, () => CanCapacityLt > 0, _SynchronizationContext);
                (OkCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, nameof(this.CanCapacityLt));

                UndoCommand = new BaseCommandRelay(() => 
                {
                    // A caller reading CanCapacityLt after a false result sees 0, not the value
                    // the user had typed.
                    CanCapacityLt = 0;
                    Result = false;
                    OnCloseRequired();
                });
            }
            catch (Exception e)
            {

                _Log.Error("Runtime error", e);
            }

        }

        public override string PopupTitle
        {
            get { return Resources.InsertCanCapacity; }
        }
    }
}
