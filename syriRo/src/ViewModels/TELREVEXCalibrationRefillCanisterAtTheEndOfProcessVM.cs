/*
 * Offers two choices at the end of a calibration run: record that the circuit's parent canister
 * was refilled, or skip it. FillUp adds the dispensed millilitres from the options to the
 * canister's local data, saves it and sets Result to FilledUp, while Ignore only sets Result to
 * None. Neither command asks for the page to close. Assigning a new non-null
 * InitializationExecutedRequiredAction runs it at once.
 */
using System.Windows.Input;
using hDispenserInterfaces;
using syriRo.Dispenser;

namespace syriRo.ViewModels
{

    public class TELREVEXCalibrationRefillCanisterAtTheEndOfProcessVM : BasePageVM<E_TELREVEXCalibrationTerminatedCanManagementVMResult>
    {

        #region Private Properties

        /// <summary>
        /// Holds the circuit, canister and DispensedMl values, which are read when FillUp runs
        /// rather than at construction, so later changes to these options are picked up.
        /// </summary>
        private TELREVEXCalibrationOptions _Options;
        private System.Action _InitializationExecutedRequiredAction;

        #endregion

        #region Constructors

        public TELREVEXCalibrationRefillCanisterAtTheEndOfProcessVM(TELREVEXCalibrationOptions pOptions)
        {
            this._Options = pOptions;
            this.Initialize();
        }//TELREVEXCalibrationRefillCanisterAtTheEndOfProcessVM

        #endregion

        #region Public Properties

        public System.Action InitializationExecutedRequiredAction
        {
            get { return this._InitializationExecutedRequiredAction; }
            set
            {
                // Assigning the same delegate again does nothing. A different non-null delegate is
                // announced and then run at once through VMsUtilities.InvokeAction, so the
                // assignment itself is the trigger. Assigning null only raises the notification.
                if (value != this._InitializationExecutedRequiredAction)
                {
                    this._InitializationExecutedRequiredAction = value;
                    this.OnPropertyChanged("InitializationExecutedRequiredAction");
                    if (this._InitializationExecutedRequiredAction != null)
                    {
                        VMsUtilities.InvokeAction(this.InitializationExecutedRequiredAction);
                    }//if (this._InitializationExecutedRequiredAction != null)
                }//if (value != this._InitializationExecutedRequiredAction)
            }//set
        }//InitializationExecutedRequiredAction

        public ICommand FillUpCommand
        {
            get;
            set;
        }//FillUpCommand

        public ICommand IgnoreCommand
        {
            get;
            set;
        }//IgnoreCommand

        #endregion

        #region Private Methods

        private void Initialize()
        {
            try
            {

                // The amount is added before Save so the stored data includes it, for example 12.5
                // ml dispensed adds 12.5 ml. Result is set only after both calls return.
                this.FillUpCommand = new BaseCommandRelay(() =>
                {
                    this._Options.CircuitParent.ParentCanister.LocalData.FillUp(this._Options.DispensedMl);
                    this._Options.CircuitParent.ParentCanister.LocalData.Save();

                    this.Result = E_TELREVEXCalibrationTerminatedCanManagementVMResult.FilledUp;
                });

                // Leaves the canister data untouched and records only that no refill was made.
                this.IgnoreCommand = new BaseCommandRelay(() =>
                {
                    this.Result = E_TELREVEXCalibrationTerminatedCanManagementVMResult.None;
                });

            }
            catch (System.Exception ex)
            {
                this._Log.Error("Runtime error", ex);
            }//try..catch
        }//Initialize

        #endregion

    }//TELREVEXCalibrationRefillCanisterAtTheEndOfProcessVM

}//syriRo.ViewModels
