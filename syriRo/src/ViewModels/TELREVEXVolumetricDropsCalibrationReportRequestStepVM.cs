/*
 * Collects the number of drops the operator counted after the calibration dispense. The view binds
 * Drops, formatted with the dispenser's double drops unit. Two action properties let the view hook
 * in: one is invoked as soon as it is assigned, the other on each change of Drops. OkCommand and
 * CancelCommand only store the answer in Result; unlike the closeable step popups, this class
 * requests no close.
 */
using hDispenserInterfaces;
using syriRo.Dispenser;
using hUnitConverter;
using System;
using System.Threading;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    #region Page

    public class TELREVEXVolumetricDropsCalibrationReportRequestStepVM : BasePageVM<IBasePageVM, E_TELREVEXVolumetricDropsCalibrationReportRequestStepVMResult>
    {
        #region Instances

        private IUnit _DropsUnit;
        private SynchronizationContext _SynchronizationContext;

        private double _Drops;

        #endregion

        #region Constructors

        public TELREVEXVolumetricDropsCalibrationReportRequestStepVM(SAETPCPRev1Dispenser pDispenserParent, SynchronizationContext pSynchronizationContext)
        {
            // Only the drops unit is kept from the dispenser; the constructor stores no other
            // reference to it.
            _DropsUnit = pDispenserParent.BaseUnits.DoubleDropsUnit;
            _SynchronizationContext = pSynchronizationContext;

            InitializeCommands();
        }

        #endregion

        #region Public properties

        public IUnit DropsUnit
        {
            get { return _DropsUnit; }
        }

        public double Drops
        {
            get { return _Drops; }
            // Setting the same value again raises nothing and does not call
            // DropsNumberInsertedRequiredAction; each new value calls it once, after the change
            // notification.
            set
            {
                if (value != _Drops)
                {
                    _Drops = value;

                    OnPropertyChanged("Drops");
                    VMsUtilities.InvokeAction(DropsNumberInsertedRequiredAction);
                }
            }
        }

        #endregion

        #region Actions

        private Action _InitializationCompletedRequiredAction;
        public Action InitializationCompletedRequiredAction
        {
            get { return _InitializationCompletedRequiredAction; }
            // Assigning a non-null action invokes it at once, so assigning it is itself the
            // initialization-complete signal. Assigning null only raises the change event.
            set
            {
                if (value != _InitializationCompletedRequiredAction)
                {
                    _InitializationCompletedRequiredAction = value;

                    OnPropertyChanged("InitializationCompletedRequiredAction");

                    if (_InitializationCompletedRequiredAction != null)
                        VMsUtilities.InvokeAction(InitializationCompletedRequiredAction);
                }
            }
        }

        private Action _DropsNumberInsertedRequiredAction;
        public Action DropsNumberInsertedRequiredAction
        {
            get { return _DropsNumberInsertedRequiredAction; }
            set
            {
                // Only stored here; the Drops setter is what invokes it.
                if (value != _DropsNumberInsertedRequiredAction)
                {
                    _DropsNumberInsertedRequiredAction = value;
                    OnPropertyChanged("DropsNumberInsertedRequiredAction");
                }
            }
        }

        #endregion

        #region Gui bindings

        public override string PopupTitle
        {
            get
            {
                return hSharedStringsPCL.Properties.Resources.OperationRequired;
            }
        }

        #endregion

        #region Commands

        public ICommand OkCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        private void InitializeCommands()
        {
            try
            {
                OkCommand = new BaseCommandRelay((Action)(() =>
                {                    
                    // Result is this command's only output; the counted number stays in Drops for
                    // the caller to read.
                    Result = E_TELREVEXVolumetricDropsCalibrationReportRequestStepVMResult.Ok;
                }), _SynchronizationContext);

                CancelCommand = new BaseCommandRelay((Action)(() =>
                {                    
                    // Cancel likewise only sets Result and leaves Drops as entered.
                    Result = E_TELREVEXVolumetricDropsCalibrationReportRequestStepVMResult.Cancel;
                }), _SynchronizationContext);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion
    }

    #endregion
}
