using hDispenserInterfaces;
using hStorageManagementPCL;
using System;
using System.Linq;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    /// <summary>
    /// ViewModel behind the CanistersSettings page.
    /// </summary>
    public class TELREVEXCanistersSettingsVM : BaseCloseablePageVM<bool>
    {
        #region Fields
        private hVirtualDispenser _DispenserParent;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="pDispenserParent">Reference to dispenser driver.</param>
        public TELREVEXCanistersSettingsVM(hVirtualDispenser pDispenserParent)
        {
            // Assigning through the property builds the commands; a null driver leaves the
            // commands unset.
            this.DispenserParent = pDispenserParent;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets/Sets reference to dispenser driver.
        /// </summary>
        public hVirtualDispenser DispenserParent
        {
            get { return _DispenserParent; }
            internal set
            {
                if (_DispenserParent != value)
                {
                    _DispenserParent = value;
                    // Rebuilding here attaches CanExecute listeners to the canisters of the new
                    // driver; listeners on the old driver's canisters are not removed by this
                    // code.
                    InitializeCommands();
                }
            }
        }

        /// <summary>
        /// Gets the popup title.
        /// </summary>
        public override string PopupTitle
        {
            get
            {
                return hSharedStringsPCL.Properties.Resources.CanistersSettings;
            }
        }

        /// <summary>
        /// Gets if the close button needs to be visible.
        /// </summary>
        public override bool CloseButtonVisible
        {
            get
            {
                //This property should always return true because we want the user to always close this page because
                //this page does not have close buttons and without closing this page, the user cannot go back.
                return true;
            }
        }

        /// <summary>
        /// Gets/Sets bindable save command.
        /// </summary>
        public ICommand SaveCommand { get; set; }

        /// <summary>
        /// Gets/Sets bindable undo command.
        /// </summary>
        public ICommand UndoCommand { get; set; }
        #endregion

        #region Initialization
        private void InitializeCommands()
        {
            try
            {
                this.SaveCommand = new BaseCommandRelay(() =>
                {
                    // Save all settings.
                    if (this._DispenserParent?.Canisters != null)
                    {
                        // Result is true and the page closes even when there are no canisters to
                        // save.
                        this._DispenserParent.Canisters.SaveAll();
                    }

                    this.Result = true;
                    this.OnCloseRequired();
                }, () =>
                {
                    // Save is enabled only while at least one canister has unsaved settings or
                    // local data.
                    return SaveNeeded();
                });

                // Bind commands execution to properties value change not handled in the driver.
                this.AddCanExecuteItems(this.SaveCommand as BaseCommandRelay);

                this.UndoCommand = new BaseCommandRelay(() =>
                {
                    // Reload previous settings.
                    if (this._DispenserParent != null && this._DispenserParent.Canisters != null)
                    {
                        foreach (ICanister canister in this._DispenserParent.Canisters)
                        {
                            // Only canisters with pending changes are reloaded; unchanged ones are
                            // left alone.
                            if (canister.Settings.SaveNeeded || canister.LocalData.SaveNeeded)
                            {
                                // The flags are read before Load runs, so each part is reloaded
                                // only if that part had unsaved changes.
                                canister.Load(canister.Settings.SaveNeeded, canister.LocalData.SaveNeeded, false);
                            }
                        }
                    }

                    // False tells the caller that changes were discarded rather than saved.
                    this.Result= false;
                    this.OnCloseRequired();
                });

                // Closing via this button leaves Result unset and neither saves nor reverts
                // pending changes.
                this.CloseButtonCommand = new BaseCommandRelay(() =>
                {
                    // Close this page.
                    this.OnCloseRequired();
                });
            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Checks if a save is needed.
        /// </summary>
        /// <returns>True if save is needed.</returns>
        private bool SaveNeeded()
        {
            bool lNeeded = false;

            try
            {
                if (this._DispenserParent?.Canisters != null)
                {
                    // Canisters with null Settings or LocalData count as not needing a save
                    // instead of throwing; unlike Undo, both checks are null-guarded.
                    lNeeded = this._DispenserParent.Canisters.Count(item => (item.Settings != null && item.Settings.SaveNeeded) || (item.LocalData != null && item.LocalData.SaveNeeded)) > 0;
                }

            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
                // Any failure disables Save rather than enabling it.
                lNeeded = false;
            }

            return lNeeded;
        }

        /// <summary>
        /// Binds Canister SaveNeeded properties to Can Parameter Save Command.
        /// </summary>
        /// <param name="pCmd">Command to change.</param>
        private void AddCanExecuteItems(BaseCommandRelay pCmd)
        {
            try
            {
                if (pCmd != null)
                {
                    // Throws if the driver or its canister list is null; the exception is logged
                    // and no listeners are added.
                    foreach (ICanister canister in _DispenserParent.Canisters)
                    {
                        if (canister.Settings != null)
                        {
                            // Each listener re-queries SaveNeeded whenever that object raises a
                            // change for SaveNeeded.
                            pCmd.AddCanExecuteOnPropertyChanged(canister.Settings, "SaveNeeded");
                        }

                        if (canister.LocalData != null)
                        {
                            pCmd.AddCanExecuteOnPropertyChanged(canister.LocalData, "SaveNeeded");
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
            }
        }
        #endregion
    }
}
