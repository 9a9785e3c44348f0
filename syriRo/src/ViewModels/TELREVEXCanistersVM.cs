/*
 * Drives the canisters page: it builds one child view model per dispenser canister, turns their
 * fill, purge and association requests into popups, and offers page-wide refill, purge and save
 * commands. Assigning DispenserParent sets everything up. It builds the commands first, then the
 * agitation groups, then the canister view models, which look up their group and receive the can
 * and the purge-hiding flag. Only one popup is open at a time, held in PopupViewModel. Each
 * popup's close or terminate handler leads to DisposePopup, which detaches that handler and
 * refreshes the affected canisters. Dispose stops agitation, detaches every canister and switches
 * the dispenser to maintenance mode.
 */
using hCommunicationProtocol;
using hDispenserInterfaces;
using syriRo.Dispenser;
using hUnitConverter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using hSharedStringsPCL.Properties;
namespace syriRo.ViewModels
{
	/// <summary>
	/// Result is set to Ok only by SaveCommand, which the close button also runs.
	/// </summary>
	public class TELREVEXCanistersVM : hDispenserInterfaces.BaseCloseablePageVMWithPopup<E_TELREVEXCanistersVMResult>, IDisposable
	{
		#region Private Variables

		/// <summary>
		/// Built from the dispenser features. Every item shares this same list as its ParentList.
		/// It stays null when the features define no agitation groups, and then each canister gets
		/// a null group.
		/// </summary>
		List<TELREVEXAgitationGroupBindableItem> _AgitationGroups;
		/// <summary>
		/// Passed to each agitation group. The two-argument constructor leaves it true.
		/// </summary>
		bool _ManageAgitationTimer = true;
		System.Threading.SynchronizationContext _SynchronizationContext;
		hDispenserInterfaces.IDispensingCan _Can;
		/// <summary>
		/// True only when the can given to the constructor is a TELREVEXPurgeDispensingCan; a null
		/// can gives false. Each canister view model receives this flag when it is built.
		/// </summary>
		bool _HideSingleCanisterPurgeCommand;
		/// <summary>
		/// Holds the canister whose fill popup is open, so that only that canister refreshes
		/// IsPurgeNeeded when the popup closes.
		/// </summary>
		TELREVEXCanisterVM _LastFilledUpCanister;
		/// <summary>
		/// Chooses between the XF fill popup and the TELREVEX fill popup.
		/// </summary>
		bool _IsXFDispenser;
		List<TELREVEXCanisterVM> _Canisters;
		#endregion //Private Variables

		/// <summary>
		/// Builds the page with no can and with agitation timers managed.
		/// </summary>
		public TELREVEXCanistersVM(syriRo.Dispenser.SAETPCPRev1Dispenser pDispenserParent, System.Threading.SynchronizationContext pSynchronizationContext) : this(pDispenserParent, pSynchronizationContext, null, true)
        {
        }
        /// <summary>
        /// The flags, the context and Can are set before DispenserParent because its setter builds
        /// the canister view models. Those view models read _Can, _HideSingleCanisterPurgeCommand
        /// and _ManageAgitationTimer at creation. A null dispenser leaves the commands and
        /// canisters unbuilt.
        /// </summary>
        public TELREVEXCanistersVM(syriRo.Dispenser.SAETPCPRev1Dispenser pDispenserParent, System.Threading.SynchronizationContext pSynchronizationContext, hDispenserInterfaces.IDispensingCan pCan, bool pManageAgitationTimer)
		{
			_ManageAgitationTimer = pManageAgitationTimer;
			_HideSingleCanisterPurgeCommand = pCan != null && pCan is syriRo.Dispenser.TELREVEXPurgeDispensingCan;
			
			_SynchronizationContext = pSynchronizationContext;
			Can = pCan;

			DispenserParent = pDispenserParent;
			// Evaluated after the setter has run, and read only when a fill request arrives.
			_IsXFDispenser = DispenserParent is syriRo.Dispenser.XFDispenser;
		}

#region Public Properties
		public List<syriRo.ViewModels.TELREVEXCanisterVM> Canisters
		{
			get { return _Canisters; }
		}

        /// <summary>
        /// Null when there is no dispenser or it has no user operations management.
        /// </summary>
        public syriRo.Dispenser.TELREVEXCanistersAvailableOperations CanistersAvailableOperations
        {
            get
            {
                syriRo.Dispenser.TELREVEXCanistersAvailableOperations pToRet = null;

                if (_DispenserParent != null
                    && _DispenserParent.UserAvailableOperationsManagement != null
                )
                {
                    pToRet = _DispenserParent.UserAvailableOperationsManagement.CanistersAvailableOperations;
                }
                
                return pToRet;
            }
        }
		private syriRo.Dispenser.SAETPCPRev1Dispenser _DispenserParent;
		public syriRo.Dispenser.SAETPCPRev1Dispenser DispenserParent
		{
			get
			{

				return _DispenserParent;
			}
			internal set
			{
				// Runs only on a real change, so assigning the same dispenser again rebuilds
				// nothing.
				if (_DispenserParent != value)
				{
					_DispenserParent = value;
					OnPropertyChanged("Parent");

					if (_DispenserParent != null)
					{
						InitializeCommands();

						// The groups must exist before InitializeCanisters runs, because each
						// canister finds its group by number in this list.
						if (_DispenserParent.CastedDispenserFeatures?.AgitationGroups != null)
						{
							this._AgitationGroups = new List<TELREVEXAgitationGroupBindableItem>();
							foreach (Dispenser.TELREVEXAgitationItemConfiguration item in _DispenserParent.CastedDispenserFeatures.AgitationGroups)
								this._AgitationGroups.Add(new TELREVEXAgitationGroupBindableItem(_DispenserParent, item, _ManageAgitationTimer) { RequiredTimerValueS = _DispenserParent.CastedDispenserFeatures.FromCanistersPageAgitationDurationSec, ParentList = this._AgitationGroups });
						}

						InitializeCanisters();

					}
				}
			}
		}

		/// <summary>
		/// Canister view models receive _Can when they are built, so changing Can later does not
		/// reach the existing ones.
		/// </summary>
		public hDispenserInterfaces.IDispensingCan Can
		{
			get
			{
				return _Can;
			}
			internal set
			{
				if (_Can != value)
				{
					_Can = value;
					OnPropertyChanged("Can");
				}
			}
		}

		/// <summary>
		/// Set when the commands are built and again after each purge run. PurgeAllInAlarmCommand
		/// re-queries its can-execute whenever this property changes.
		/// </summary>
		private bool _PurgeAllInAlarmsCanistersRequired;
		public bool PurgeAllInAlarmsCanistersRequired
		{
			get
			{
				return _PurgeAllInAlarmsCanistersRequired;
			}
			set
			{
				if (_PurgeAllInAlarmsCanistersRequired != value)
				{
					_PurgeAllInAlarmsCanistersRequired = value;
					OnPropertyChanged("PurgeAllInAlarmsCanistersRequired");
				}
			}
		}

		/// <summary>
		/// True when no operations configuration exists. Otherwise it follows the PurgeAllCanisters
		/// flag, and it turns false only when every canister-linked circuit has purge disabled.
		/// Example: three such circuits all with PurgeEnabled false give false; if one is enabled
		/// the flag stands; with no canister circuits the flag stands too.
		/// </summary>
		public bool PurgeAllVisible
		{
			get
			{
				Boolean pToRet = true;
                
                if (_DispenserParent?.UserAvailableOperationsManagement?.CanistersAvailableOperations != null)
                {
                    pToRet = _DispenserParent.UserAvailableOperationsManagement.CanistersAvailableOperations.PurgeAllCanisters;

                    if (pToRet)
                    {
                        var pItems = _DispenserParent.Circuits.Where(item => item.ParentCanister != null);
                        if (pItems != null && pItems.Count() > 0)
                        {
                            // Every canister-linked circuit needs
                            // TELREVEXDispenserSpecificCircuitSettings here, and this getter has
                            // no catch.
                            if (pItems.All(item => !(item.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.PurgeEnabled))
                                pToRet = false;
                        }
                    }
                }
				return pToRet;
			}
		}

		/// <summary>
		/// Same test as PurgeAllVisible, but the starting value comes from the
		/// PurgeInAlarmCanisters flag.
		/// </summary>
		public bool PurgeAllInAlarmVisible
		{
			get
			{
				Boolean pToRet = true;
				if (_DispenserParent?.UserAvailableOperationsManagement?.CanistersAvailableOperations != null)
				{
					pToRet = _DispenserParent.UserAvailableOperationsManagement.CanistersAvailableOperations.PurgeInAlarmCanisters;

					if (pToRet)
					{
						var pItems = _DispenserParent.Circuits.Where(item => item.ParentCanister != null);
						if (pItems != null && pItems.Count() > 0)
						{
							if (pItems.All(item => !(item.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.PurgeEnabled))
								pToRet = false;
						}
					}
				}
				return pToRet;
			}
		}

		/// <summary>
		/// Invoked through VMsUtilities.InvokeAction when the set-amounts popup is closed.
		/// </summary>
		private Action _RefillAllCompletedRequiredAction;
		public Action RefillAllCompletedRequiredAction
		{
			get
			{
				return _RefillAllCompletedRequiredAction;
			}
			set
			{
				if (value != _RefillAllCompletedRequiredAction)
				{
					_RefillAllCompletedRequiredAction = value;
					OnPropertyChanged("RefillAllCompletedRequiredAction");
				}
			}
		}

		/// <summary>
		/// Invoked after any purge production popup closes, whether the purge was single or
		/// page-wide.
		/// </summary>
		private Action _PurgeAllCompletedRequiredAction;
		public Action PurgeAllCompletedRequiredAction
		{
			get
			{
				return _PurgeAllCompletedRequiredAction;
			}
			set
			{
				if (value != _PurgeAllCompletedRequiredAction)
				{
					_PurgeAllCompletedRequiredAction = value;
					OnPropertyChanged("PurgeAllCompletedRequiredAction");
				}
			}
		}

		public override string WindowTitle
		{
			get
			{
				return hSharedStringsPCL.Properties.Resources.Canisters;
			}
		}

		/// <summary>
		/// Starts false, and HideCloseButton, its only writer, sets it false again.
		/// </summary>
		bool _CloseButtonVisible = false;
		public override bool CloseButtonVisible
		{
			get
			{
				return _CloseButtonVisible;
			}
		}
		#endregion


		#region Private Methods

		/// <summary>
		/// Replaces the list and includes only canisters that have at least one circuit. Each view
		/// model gets its matching agitation group and subscribes to three events, which Dispose
		/// detaches. On an exception the list is reset to empty, change is notified and false is
		/// returned; the DispenserParent setter ignores this result.
		/// </summary>
		bool InitializeCanisters()
		{
			Boolean pToRet = true;

			_Canisters = new List<TELREVEXCanisterVM>();

			try
			{
				if (_DispenserParent != null)
				{
					foreach (var myItem in _DispenserParent.Canisters.Where(item => item.Settings.Circuits.Count > 0))
					{
						// A group is used only when exactly one matches. Example: a canister in
						// group 2 with groups 1, 2 and 3 gets group 2; zero matches or two groups
						// numbered 2 give null.
						var x = _AgitationGroups?.Where(item => item.Configuration.AgitationGroupNumber == myItem.Settings.AgitationGroup);
						_Canisters.Add(
							new TELREVEXCanisterVM(myItem as TELREVEXCanister,
								(x != null && x.Count() == 1 ? x.ElementAt(0) : null),
							         _DispenserParent.UserAvailableOperationsManagement.CanisterAvailableOperations, _SynchronizationContext, _HideSingleCanisterPurgeCommand, _Can)
						);

						// Last() is the view model just added in this loop pass.
						_Canisters.Last().FillCanisterRequired += _CanisterVM_FillCanisterRequired;
						_Canisters.Last().PurgeCanisterRequired += _CanisterVM_PurgeCanisterRequired;
						_Canisters.Last().SetAssociationRequired += _CanisterVM_SetAssociationRequired;
					}

                    OnPropertyChanged("Canisters");
                }
			}
			catch (Exception ex)
			{
				pToRet = false;
				_Log.Error("Runtime error", ex);
				_Canisters = new List<TELREVEXCanisterVM>();
				OnPropertyChanged("Canisters");
			}
			return pToRet;
		}

		/// <summary>
		/// Collects the cans into one production and tags each can with this view model as
		/// GenericObject. It then shows the production host as the popup and starts it. A null list
		/// opens nothing; errors are only logged.
		/// </summary>
		void Purge(List<syriRo.Dispenser.TELREVEXPurgeDispensingCan> pRequiredCans)
		{
			try
			{
				if (pRequiredCans != null)
				{
					hDispenserInterfaces.hDispensingProduction pDispensingProduction = new hDispenserInterfaces.hDispensingProduction();
					foreach (var item in pRequiredCans)
					{
						item.GenericObject = this;
						pDispensingProduction.Add(item);
					}

					TELREVEXDispenseProductionPageHostVM pVM = new TELREVEXDispenseProductionPageHostVM(_DispenserParent, pDispensingProduction, true, true, _SynchronizationContext);
					pVM.Terminated += _DispenseProductionVM_Terminated;

					// The popup is assigned before Start, so it is already in place when the
					// production begins running.
					PopupViewModel = pVM;
					pVM.Start();
				}
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}

		/// <summary>
		/// Hides the popup and detaches the handler that matches its type, then refreshes whatever
		/// that popup may have changed. Finally it clears PopupViewModel. Errors are logged, and
		/// then PopupViewModel is not cleared.
		/// </summary>
		void DisposePopup()
		{
			try
			{
				this.IsPopupVisible = false;

                if (PopupViewModel != null)
				{
                    // Gestione di Dispose pagine popup
					if (PopupViewModel is TELREVEXSetCanistersAmountVM)
					{
						(PopupViewModel as TELREVEXSetCanistersAmountVM).CloseRequired -= Popup_CloseRequired;

                        // A refill can change the amount in any canister, so every canister
                        // re-evaluates IsPurgeNeeded.
                        foreach (var item in Canisters)
                        {
                            item.OnPropertyChanged("IsPurgeNeeded");
                        }

                        VMsUtilities.InvokeAction(RefillAllCompletedRequiredAction);
					}
					else if (PopupViewModel is TELREVEXFillUpCanisterVM)
					{
						(PopupViewModel as TELREVEXFillUpCanisterVM).CloseRequired -= Popup_CloseRequired;

						// Only the canister whose fill was requested refreshes, and the reference
						// is dropped so a later popup cannot reuse it.
						if (_LastFilledUpCanister != null)
						{
							_LastFilledUpCanister.OnPropertyChanged("IsPurgeNeeded");
							_LastFilledUpCanister = null;
						}

						this.OnSingleCanisterOperationTerminated();
					}
					else if (PopupViewModel is XFFillUpCanisterVM)
					{
						(PopupViewModel as XFFillUpCanisterVM).CloseRequired -= Popup_CloseRequired;

						if (_LastFilledUpCanister != null)
						{
							_LastFilledUpCanister.OnPropertyChanged("IsPurgeNeeded");
							_LastFilledUpCanister = null;
						}

						this.OnSingleCanisterOperationTerminated();
					}
					else if (PopupViewModel is TELREVEXDispenseProductionPageHostVM)
					{
						(PopupViewModel as TELREVEXDispenseProductionPageHostVM).Terminated -= _DispenseProductionVM_Terminated;
						// Single-canister purges and page-wide purges both reach this branch, so
						// both the terminated event and the purge-all action fire after either
						// kind.
						this.OnSingleCanisterOperationTerminated();
						VMsUtilities.InvokeAction(PurgeAllCompletedRequiredAction);
					}
					else if (PopupViewModel is TELREVEXChangeCanisterAssociationVM)
					{
						var pVM = PopupViewModel as TELREVEXChangeCanisterAssociationVM;
						pVM.CloseRequired -= Popup_CloseRequired;

                        // Finds the view model whose Parent equals the canister that was edited,
                        // then refreshes its command visibility and its control.
                        var canisterVM = Canisters.FirstOrDefault(item => item.Parent.Equals(pVM.Canister));
                        if (canisterVM != null)
                        {
                            canisterVM.CheckCommandsVisibility();
                            canisterVM.OnRefreshUCNeeded();
                        }
					}
				}

				PopupViewModel = null;
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
		#endregion //Private

		#region Process
		#endregion //Process

		#region Commands
		/// <summary>
		/// True when at least one canister-linked circuit both has purge available and reports
		/// IsPurgeNeeded. It is false when Circuits is not TELREVEXCircuits, and also when anything
		/// throws, including a null dispenser.
		/// </summary>
		bool CheckIfPurgeInAlarmsRequired()
		{
			Boolean pToRet = false;

			try
			{
				if (_DispenserParent.Circuits != null && _DispenserParent.Circuits is syriRo.Dispenser.TELREVEXCircuits)
				{
					pToRet = (_DispenserParent.Circuits as syriRo.Dispenser.TELREVEXCircuits).Count(item => item.ParentCanister != null
                        && (item.Settings.DispenserSpecificSettings as syriRo.Dispenser.TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.PurgeAvailable
                        && (item.Settings.DispenserSpecificSettings as syriRo.Dispenser.TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.IsPurgeNeeded()) > 0;
				}
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
				pToRet = false;
			}

			return pToRet;
		}


		public void HideCloseButton()
		{
			try
			{
				// Devo nascondere la X di chiusura
				_CloseButtonVisible = false;
				// The base class reads this through the CloseButtonVisible override.
				OnPropertyChanged("CloseButtonVisible");
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}

		public ICommand PurgeAllCommand { get; set; }
		public ICommand PurgeAllInAlarmCommand { get; set; }
		public ICommand RefillAllCommand { get; set; }
		public ICommand SaveCommand { get; set; }
		/// <summary>
		/// Runs each time a new dispenser is assigned. The lambdas read _DispenserParent when they
		/// run, not when they are built.
		/// </summary>
		void InitializeCommands()
		{
			try
			{
				RefillAllCommand = new BaseCommandRelay(() =>
                {
                    IsPopupVisible = true;
                    // The popup's Owner is the whole canister collection, not a single canister.
                    PopupViewModel = new TELREVEXSetCanistersAmountVM(this._SynchronizationContext) { Owner = this._DispenserParent.Canisters };
                    (PopupViewModel as TELREVEXSetCanistersAmountVM).CloseRequired += Popup_CloseRequired;
                }
                );

				SaveCommand = new BaseCommandRelay(() =>
                {
                    // Persists all canisters, marks the result Ok and asks the host to close the
                    // page.
                    _DispenserParent.Canisters.SaveAll();
                    this.Result = E_TELREVEXCanistersVMResult.Ok;
                    OnCloseRequired();
                }
                );

				// Closing with the X takes the same path as Save, so edits are kept.
				this.CloseButtonCommand = new BaseCommandRelay(() =>
                {
                    SaveCommand.Execute(null);
                }
                );

				PurgeAllCommand = new BaseCommandRelay(
					() =>
					{
						if (_DispenserParent.Circuits != null && _DispenserParent.Circuits is syriRo.Dispenser.TELREVEXCircuits)
						{
							// Passes false here, while PurgeAllInAlarmCommand passes true.
							var pItems = (_DispenserParent.Circuits as syriRo.Dispenser.TELREVEXCircuits).GetPurgeDispensingCans(false);
							if (pItems != null && pItems.Count() > 0)
							{
								try
								{
									foreach (var item in pItems)
									{
										// If tagging the caller fails, the error is logged and the
										// purge still goes ahead.
										item.CastedInfo.Caller = E_TELREVEXPurgeCaller.User_AllCanisters;
									}
								}
								catch (Exception ex)
								{
									_Log.Error("Runtime error", ex);
								}
								IsPopupVisible = true;

								Purge(pItems.ToList());
							}
						}
					},
					() =>
					{
						try
						{
							// Enabled when any canister-linked circuit has purge available. Any
							// exception returns true and leaves the command enabled.
							var pItems = _DispenserParent.Circuits.Where(item => (item.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.PurgeAvailable)
							                                     .Where(item => item.ParentCanister != null);
							return pItems != null && pItems.Count() > 0;
						}
						catch
						{
							return true;
						}
					}
					, _SynchronizationContext);
				
				PurgeAllInAlarmCommand = new BaseCommandRelay(
					() =>
					{
						if (_DispenserParent.Circuits != null && _DispenserParent.Circuits is syriRo.Dispenser.TELREVEXCircuits)
						{

							// A null result is logged as a warning; an empty result does nothing.
							var pItems = (_DispenserParent.Circuits as syriRo.Dispenser.TELREVEXCircuits).GetPurgeDispensingCans(true);
							if (pItems != null)
							{
								if (pItems.Count() > 0)
								{
									try
									{
										foreach (var item in pItems)
										{
											item.CastedInfo.Caller = E_TELREVEXPurgeCaller.User_OnlyInAlmCanisters;
										}
									}
									catch (Exception ex)
									{
										_Log.Error("Runtime error", ex);
									}
									IsPopupVisible = true;

									Purge(pItems.ToList());
								}
							}
							else
							{
								_Log.Warn("Unable to load purge dispensing cans from circuits");
							}
						}
					},
					() =>
					{
						// Evaluated again each time PurgeAllInAlarmsCanistersRequired changes.
						return CheckIfPurgeInAlarmsRequired();
					}
					, _SynchronizationContext);

				// Sets the initial state so the in-alarm command starts with a correct enabled
				// state before any purge runs.
				PurgeAllInAlarmsCanistersRequired = CheckIfPurgeInAlarmsRequired();
				(PurgeAllInAlarmCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "PurgeAllInAlarmsCanistersRequired");
				
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
		#endregion //Commands

		#region Events
		/// <summary>
		/// Raises the starting event before opening the production popup for the cans listed in the
		/// event data.
		/// </summary>
		void _CanisterVM_PurgeCanisterRequired(object sender, PurgeCanistersRequiredEventArgs e)
		{
			try
			{
				OnSingleCanisterOperationStarting();

				IsPopupVisible = true;
				Purge(e.RequiredCans);
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}

		/// <summary>
		/// The sender's canister becomes the popup Owner. If the sender is not a
		/// TELREVEXCanisterVM, the Owner is null and no canister is remembered.
		/// </summary>
		void _CanisterVM_FillCanisterRequired(object sender, EventArgs e)
		{
			try
			{
				OnSingleCanisterOperationStarting();

				syriRo.Dispenser.TELREVEXCanister pToSelect = null;
				if (sender != null && sender is syriRo.ViewModels.TELREVEXCanisterVM)
				{
					pToSelect = (sender as syriRo.ViewModels.TELREVEXCanisterVM).Parent;
					_LastFilledUpCanister = sender as TELREVEXCanisterVM;
				}

				IsPopupVisible = true;

				if (this._IsXFDispenser)
				{
					// Only the XF popup receives the page's can.
					PopupViewModel = new XFFillUpCanisterVM(_SynchronizationContext, this._Can) { Owner = pToSelect };
					(PopupViewModel as XFFillUpCanisterVM).CloseRequired += Popup_CloseRequired;	
				}
				else
				{
					PopupViewModel = new TELREVEXFillUpCanisterVM(_SynchronizationContext) { Owner = pToSelect };
					(PopupViewModel as TELREVEXFillUpCanisterVM).CloseRequired += Popup_CloseRequired;	
				}
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}

		/// <summary>
		/// Requests from senders other than a canister view model are ignored.
		/// </summary>
		void _CanisterVM_SetAssociationRequired(object sender, EventArgs e)
		{
			try
			{
				if (sender != null && sender is TELREVEXCanisterVM)
				{
					syriRo.ViewModels.TELREVEXCanisterVM pSender = sender as syriRo.ViewModels.TELREVEXCanisterVM;
					IsPopupVisible = true;
					PopupViewModel = new TELREVEXChangeCanisterAssociationVM(this.DispenserParent, pSender.Parent, _SynchronizationContext);
					(PopupViewModel as TELREVEXChangeCanisterAssociationVM).CloseRequired += Popup_CloseRequired;
				}
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}

		/// <summary>
		/// Runs when a purge production ends. Each canister refreshes IsPurgeNeeded and saves, then
		/// the popup is removed. The in-alarm flag is recomputed last, which updates the in-alarm
		/// command.
		/// </summary>
		void _DispenseProductionVM_Terminated(object sender, EventArgs e)
		{
			try
			{
                if (Canisters != null)
                {
                    foreach (var item in Canisters)
                    {
                        item.OnPropertyChanged("IsPurgeNeeded");
                        item.Parent.Save();
                    }
                }
				DisposePopup();
				PurgeAllInAlarmsCanistersRequired = CheckIfPurgeInAlarmsRequired();
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}

		/// <summary>
		/// The shared close handler for refill, fill and association popups; production popups end
		/// through _DispenseProductionVM_Terminated instead.
		/// </summary>
		void Popup_CloseRequired(object sender, EventArgs e)
		{
			try
			{
				DisposePopup();
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}


		/// <summary>
		/// Raised when a fill popup or a production popup closes.
		/// </summary>
		public event System.EventHandler SingleCanisterOperationTerminated;
		void OnSingleCanisterOperationTerminated()
		{
			if (this.SingleCanisterOperationTerminated != null)
				this.SingleCanisterOperationTerminated(this, EventArgs.Empty);
		}


		/// <summary>
		/// Raised only for single fill and purge requests, not for association changes or page-wide
		/// commands.
		/// </summary>
		public event System.EventHandler SingleCanisterOperationStarting;
		void OnSingleCanisterOperationStarting()
		{
			if (this.SingleCanisterOperationStarting != null)
				this.SingleCanisterOperationStarting(this, EventArgs.Empty);
		}
		#endregion //Events



        #region IDisposable implementation

        /// <summary>
        /// Stops agitation and releases the groups, then detaches and disposes each canister view
        /// model, then switches the dispenser to maintenance mode. An exception at any step is
        /// logged and skips the steps after it.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (this._AgitationGroups != null)
                {
                    for (int i = 0; i < _AgitationGroups.Count; i++)
                    {
                        // Only groups still working are stopped, before their timer is zeroed and
                        // they are disposed.
                        if (_AgitationGroups[i].BindingBool.IsWorking)
                            _AgitationGroups[i].StopCmd.Execute(null);

                        _AgitationGroups[i].RequiredTimerValueS = 0;
                        _AgitationGroups[i].Dispose();
                    }
                    _AgitationGroups = null;

                }

                if (this._Canisters != null)
                {
                    foreach (var item in _Canisters)
                    {
                        item.FillCanisterRequired -= _CanisterVM_FillCanisterRequired;
                        item.PurgeCanisterRequired -= _CanisterVM_PurgeCanisterRequired;
                        item.SetAssociationRequired -= _CanisterVM_SetAssociationRequired;
                        item.Dispose();
                    }
                    for (int i = 0; i < _Canisters.Count; i++)
                    {
                        _Canisters[i] = null;
                    }
                    _Canisters = null;
                }


                // Runs on every Dispose that gets this far. With no dispenser the call throws and
                // is logged.
                this._DispenserParent.ChangeDispenserMode(E_DispenserMode.Maintenance);

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

    }
}
