/*
 * Shows a one-shot information popup in the calibration flow that lets the operator proceed or
 * abort. Each command stores its answer in Result before requesting the close, so whoever reacts
 * to the close can already read the choice.
 */
using hDispenserInterfaces;
using syriRo.Dispenser;
using System;
using System.Threading;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    #region Page

    public class TELREVEXVolumetricDropsCalibrationInformOperatorStepVM : BaseCloseablePageVM<IBasePageVM, E_TELREVEXVolumetricDropsCalibrationInformOperatorStepVMResult>
    {
        #region Instances

        /// <summary>
        /// Handed to both command relays at construction and not used anywhere else in this class.
        /// </summary>
        private SynchronizationContext _SynchronizationContext;

        #endregion

        #region Constructors

        public TELREVEXVolumetricDropsCalibrationInformOperatorStepVM(SynchronizationContext pSynchronizationContext)
        {
            _SynchronizationContext = pSynchronizationContext;
            InitializeCommands();
        }

        #endregion

        #region Gui bindings

        public override string PopupTitle
        {
            get
            {
                return hSharedStringsPCL.Properties.Resources.Information;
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
                // The Action cast selects the relay constructor overload that takes an Action
                // together with the synchronization context.
                OkCommand = new BaseCommandRelay((Action)(() =>
                {                    
                    Result = E_TELREVEXVolumetricDropsCalibrationInformOperatorStepVMResult.Proceed;

                    OnCloseRequired();
                }), _SynchronizationContext);

                CancelCommand = new BaseCommandRelay((Action)(() =>
                { 
                    // Abort is set before OnCloseRequired for the same reason as Proceed.
                    Result = E_TELREVEXVolumetricDropsCalibrationInformOperatorStepVMResult.Abort;

                    OnCloseRequired();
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
