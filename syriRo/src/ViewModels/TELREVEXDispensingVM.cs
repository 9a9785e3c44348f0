using System;
using System.Threading.Tasks;
using hDispenserInterfaces;
using syriRo.Dispenser;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    /// <summary>
    /// View Model behind Dispensing Page for TELREVEX PCP Rev1 Dispenser
    /// </summary>
    public class TELREVEXDispensingVM : BasePageVM<E_TELREVEXDispensingVMResult>
    {
        #region Fields
        private SAETPCPRev1Dispenser _DispenserParent;
        private hDispensingCan _Can;
        #endregion

        #region Properties
        /// <summary>
        /// Reference to parent object.
        /// </summary>
        public SAETPCPRev1Dispenser DispenserParent
        {
            get { return _DispenserParent; }
            set
            {
                if (_DispenserParent != value)
                {
                    _DispenserParent = value;
                    // Commands capture the parent through the field, so they are rebuilt whenever
                    // the parent changes; the command raises no change notification of its own.
                    InitializeCommands();
                    OnPropertyChanged("DispenserParent");
                }
            }
        }

        /// <summary>
        /// Reference to can given for dispensing.
        /// </summary>
        public hDispensingCan Can
        {
            get { return _Can; }
            set
            {
                if (_Can != value)
                {
                    _Can = value;
                    OnPropertyChanged("Can");
                }
            }
        }

        /// <summary>
        /// Command invoking dispensing abort.
        /// </summary>
        public ICommand AbortDispenseCommand { get; set; }
        #endregion

        #region Initialization
        /// <summary>
        /// Initializes bindable commands.
        /// </summary>
        private void InitializeCommands()
        {
            try
            {
                this.AbortDispenseCommand = new BaseCommandRelay(() =>
                {
                    // The abort is sent first; only in demo mode is the result forced to Failed
                    // here, otherwise the outcome is left to the running dispense.
                    this._DispenserParent.Commands.Abort();

                    if (this._DispenserParent.ConnectionSettings.IsDemoMode)
                    {
                        this.Result = E_TELREVEXDispensingVMResult.Failed;
                    }
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Requests
        /// <summary>
        /// Dispenses the given can.
        /// </summary>
        /// <returns>Task object.</returns>
        public async Task StartDispense()
        {
            try
            {
                // With no can or no parent nothing happens and Result is left unchanged.
                if (this.Can != null && this.DispenserParent != null)
                {
                    // Indicate user to print the label.
                    if (this.DispenserParent.PrintLabelMode == E_PrintLabelMode.BeforeDispensing)
                    {
                        // The label request is raised before the completed-can check, so it fires
                        // even when nothing will be dispensed.
                        this.DispenserParent.OnPrintLabelRequired(new PrintLabelEventArgs());
                    }

                    // If can is already completed, there is nothing to dispense.
                    if (this.Can.Status == E_DispensingCanStatus.Completed)
                    {
                        // An already completed can counts as success without contacting the
                        // dispenser.
                        this.Result = E_TELREVEXDispensingVMResult.Ok;
                        return;
                    }

                    // Start dispensing.
                    this._DispenserParent.ChangeDispenserMode(E_DispenserMode.Low);
                    // The dispenser stays in Low mode for the whole awaited dispense; if the call
                    // throws, the Idle switch below is skipped.
                    await this.DispenserParent.Commands.DispenseCanAsync(this.Can);
                    this._DispenserParent.ChangeDispenserMode(E_DispenserMode.Idle);

                    // Check to see if there was a problem dispensing.
                    if (this.Can.Status == E_DispensingCanStatus.CanEmpty)
                    {
                        // CanEmpty, the same value as Completed, is the success status; any other
                        // status ends as Failed.
                        this.Result = E_TELREVEXDispensingVMResult.Ok;
                        return;
                    }
                    else
                    {
                        this.Result = E_TELREVEXDispensingVMResult.Failed;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // The error is logged and then rethrown with its original stack so the caller
                // still sees the failure.
                throw;
            }
        }
        #endregion
    }
}
