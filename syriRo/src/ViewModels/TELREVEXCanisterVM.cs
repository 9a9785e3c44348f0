/*
 * A view model wraps one canister and turns its association, settings, level and allowed
 * operations into bindable visibility flags and three commands: fill, purge and change
 * association. The commands do no work themselves; each one raises an event (FillCanisterRequired,
 * PurgeCanisterRequired, SetAssociationRequired) for the hosting view to handle. The constructors
 * only store their arguments and then call Initialize, which builds the commands and subscribes to
 * the operations object's PropertyChanged; Dispose removes that subscription. The visibility flags
 * are computed on every read, but bindings learn of changes only when CheckCommandsVisibility
 * raises their notifications.
 */
using hDispenserInterfaces;
using velveVex;
using syriRo.Dispenser;
using hSharedStringsPCL.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace syriRo.ViewModels
{
    /// <summary>
    /// Implements IDisposable only to unhook the PropertyChanged handler added in Initialize;
    /// callers should dispose each instance they create.
    /// </summary>
    public class TELREVEXCanisterVM : BaseModel, IDisposable
    {
        #region Properties

        /// <summary>
        /// Named after the runtime type in the constructor, so a subclass logs under its own name.
        /// </summary>
        private readonly ILog _Log;

        /// <summary>
        /// Canister
        /// </summary>
        private TELREVEXCanister _Parent;

        /// <summary>
        /// Agitation
        /// </summary>
        private TELREVEXAgitationGroupBindableItem _Agitation;

        /// <summary>
        /// Agitation
        /// </summary>
        public TELREVEXAgitationGroupBindableItem Agitation
        {
            get { return _Agitation; }
        }

        /// <summary>
        /// Expose Parent
        /// </summary>
        public TELREVEXCanister Parent { get { return _Parent; } }

        /// <summary>
        ///  _CanisterAvailableOperations
        /// </summary>
        private TELREVEXSingleCanisterAvailableOperations _CanisterAvailableOperations;

        /// <summary>
        /// The purge command should be hidden
        /// </summary>
        private bool _HidePurgeCommand;

        /// <summary>
        /// Retrieve IsAgitationManagementAvailable
        /// </summary>
        public bool IsAgitationManagementAvailable
        {
            get
            {
                // Starts false, so a missing agitation item or missing operations object leaves
                // agitation unavailable.
                bool retValue = false;
                try
                {
                    if (_Agitation != null && _CanisterAvailableOperations != null)
                    {
                        // Needs both the AgitationCommands permission and an associated canister
                        // before the settings check runs.
                        retValue = (_CanisterAvailableOperations.AgitationCommands && _Parent.Association.IsAssociated) ? true : false;

                        if (retValue == true)
                        {
                            // Agitation also needs canister settings of the TELREVEX type with
                            // HasAgitation set; other settings types turn it off.
                            retValue = _Parent?.Settings != null && _Parent.Settings is TELREVEXCanisterSettings &&
                                (_Parent.Settings as TELREVEXCanisterSettings).HasAgitation;
                        }

                    }
                }
                catch (Exception err)
                {
                    _Log.Error("Runtime error", err);
                    // Any exception, such as a null Association, is logged and reported as
                    // unavailable.
                    retValue = false;
                }

                return retValue;
            }
        }

        /// <summary>
        /// Retrieve AgitationStartCmdTooltip
        /// </summary>
        public string AgitationStartCmdTooltip
        {
            get
            {
                // The start label is used alone when there is no agitation item.
                var retValue = Resources.Start;
                try
                {
                    if (_Agitation != null)
                    {
                        // For group 3 the text is the Start resource, a space, the Group resource,
                        // then "3", with no space added between the Group resource and the number.
                        retValue += " " + Resources.Group + _Agitation.Configuration.AgitationGroupNumber.ToString();
                    }
                }
                catch (Exception err)
                {
                    _Log.Error("Runtime error", err);
                }

                return retValue;
            }
        }

        /// <summary>
        /// Retrieve AgitationStopCmdTooltip
        /// </summary>
        public string AgitationStopCmdTooltip
        {
            get
            {
                // Built like AgitationStartCmdTooltip, but with the Stop resource.
                var retValue = Resources.Stop;
                try
                {
                    if (_Agitation != null)
                    {
                        retValue += " " + Resources.Group + _Agitation.Configuration.AgitationGroupNumber.ToString();
                    }
                }
                catch (Exception err)
                {
                    _Log.Error("Runtime error", err);
                }

                return retValue;

            }
        }

        /// <summary>
        /// Retrieves if a canister requies a purge for the current day
        /// </summary>
        public bool IsPurgeNeeded
        {
            get
            {
                bool retValue = false;
                try
                {
                    // Each link is checked here, so a missing or unassociated canister gives false
                    // without throwing.
                    if (Parent != null && Parent.Settings != null && Parent.Settings.Circuits != null && Parent.Association != null && Parent.Association.IsAssociated)
                    {
                        // True as soon as any one circuit reports that a purge is needed, because
                        // FirstOrDefault stops at the first match.
                        retValue = (Parent.Settings.Circuits.FirstOrDefault(
                                    myItem => (((myItem.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.IsPurgeNeeded()))) != null) ? true : false;
                    }
                }
                catch (Exception err)
                {
                    // A circuit without TELREVEX-specific settings makes the cast throw, which ends
                    // here and reports no purge due.
                    retValue = false;
                    _Log.Error("Runtime error", err);
                }

                return retValue;
            }
        }

        public TELREVEXSingleCanisterAvailableOperations CanisterAvailableOperations
        {
            get
            {
                return _CanisterAvailableOperations;
            }
        }

        /// <summary>
        /// Combines association, the PurgeCommand permission, the constructor's hide flag and the
        /// circuits' PurgeEnabled settings.
        /// </summary>
        public bool IsPurgeCommandVisible
        {
            get
            {
                bool retValue = false;

                try
                {
                    // A null operations object counts as permission, so only an explicit
                    // PurgeCommand of false blocks the command. For example: associated,
                    // operations null and not hidden gives true.
                    retValue = _Parent.Association.IsAssociated && (_CanisterAvailableOperations == null || (_CanisterAvailableOperations != null && _CanisterAvailableOperations.PurgeCommand))
                       && !_HidePurgeCommand;

                    if (retValue)
                    {
                        var circuits = _Parent.Settings.Circuits;
                        // An empty or missing circuit list keeps the command visible; it is hidden
                        // only when every circuit is TELREVEX-specific and has purge disabled.
                        if (circuits != null && circuits.Count > 0)
                        {
                            // With two TELREVEX circuits that both have PurgeEnabled false the
                            // result becomes false; if either one has it true, or one circuit is
                            // not TELREVEX-specific, the command stays visible.
                            if (circuits.All(item => (item.Settings.DispenserSpecificSettings is TELREVEXDispenserSpecificCircuitSettings &&
                                     (item.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.PurgeEnabled == false)))
                            {
                                retValue = false;
                            }
                        }
                    }
                }
                catch
                {
                }

                return retValue;


            }
        }

        /// <summary>
        /// Shows refill only for an associated canister whose operations allow
        /// RefillCanisterAdvancedMode.
        /// </summary>
        public bool IsRefillCommandVisible
        {
            get
            {
                bool retValue = false;

                try
                {
                    // A null operations object hides refill, unlike purge visibility, where it
                    // counts as permission.
                    if (_Parent != null && _Parent.Association != null && _CanisterAvailableOperations != null)
                    {
                        retValue = (_Parent.Association.IsAssociated && _CanisterAvailableOperations.RefillCanisterAdvancedMode);
                    }
                }
                catch
                {
                }

                return retValue;


            }
        }

        /// <summary>
        /// Canister
        /// </summary>
        private IDispensingCan _Can;

        /// <summary>
        /// Canister
        /// </summary>
        public IDispensingCan Can
        {
            get { return _Can; }
            set
            {
                // Raises PropertyChanged only on a real change, so assigning the same instance
                // again notifies nothing.
                if (_Can != value)
                {
                    _Can = value;
                    OnPropertyChanged("Can");
                }
            }

        }

        /// <summary>
        /// Get or set the context
        /// </summary>
        private SynchronizationContext _SynchronizationContext;

        /// <summary>
        /// Assigned in Initialize; the public setters let a caller replace a command after
        /// construction.
        /// </summary>
        public System.Windows.Input.ICommand FillCommand { get; set; }

        public System.Windows.Input.ICommand PurgeCommand { get; set; }
        public System.Windows.Input.ICommand ChangeAssociationCommand { get; set; }
        #endregion Properties

        #region Construction and Initialization

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pCanister">The Canister</param>
        /// <param name="pAgitationItem">The agiattion item</param>
        /// <param name="pCanisterAvailableOperations">Available operations</param>
        /// <param name="pSynchronizationContext">The synchronization context if any</param>
        public TELREVEXCanisterVM(
            TELREVEXCanister pCanister,
            TELREVEXAgitationGroupBindableItem pAgitationItem,
            TELREVEXSingleCanisterAvailableOperations pCanisterAvailableOperations,
            SynchronizationContext pSynchronizationContext)
            : this(pCanister,
            pAgitationItem,
            pCanisterAvailableOperations, pSynchronizationContext, false, null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pCanister">The Canister</param>
        /// <param name="pAgitationItem">The agiattion item</param>
        /// <param name="pCanisterAvailableOperations">Available operations</param>
        /// <param name="pSynchronizationContext">The synchronization context if any</param>
        /// <param name="pHidePurgeCommand">Hide the purge command</param>
        public TELREVEXCanisterVM(
            TELREVEXCanister pCanister,
            TELREVEXAgitationGroupBindableItem pAgitationItem,
            TELREVEXSingleCanisterAvailableOperations pCanisterAvailableOperations,
            SynchronizationContext pSynchronizationContext, bool pHidePurgeCommand)
            : this(pCanister,
            pAgitationItem,
            pCanisterAvailableOperations, pSynchronizationContext, pHidePurgeCommand, null)
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pCanister">The Canister</param>
        /// <param name="pAgitationItem">The agiattion item</param>
        /// <param name="pCanisterAvailableOperations">Available operations</param>
        /// <param name="pSynchronizationContext">The synchronization context if any</param>
        /// <param name="pHidePurgeCommand">Hide the purge command</param>
        /// <param name="pCan">Dispencan</param>
        public TELREVEXCanisterVM(
            TELREVEXCanister pCanister,
            TELREVEXAgitationGroupBindableItem pAgitationItem,
            TELREVEXSingleCanisterAvailableOperations pCanisterAvailableOperations,
            SynchronizationContext pSynchronizationContext, bool pHidePurgeCommand, IDispensingCan pCan)
        {
            // Created first so that Initialize can log failures.
            _Log = LogManager.GetLogger(GetType().Name);

            _Parent = pCanister;
            _Can = pCan;
            _Agitation = pAgitationItem;
            _CanisterAvailableOperations = pCanisterAvailableOperations;
            _HidePurgeCommand = pHidePurgeCommand;
            _SynchronizationContext = pSynchronizationContext;

            // Runs last, because the commands it builds read the fields assigned above.
            Initialize();
        }

        /// <summary>
        /// Initialize the View Model
        /// </summary>
        private void Initialize()
        {
            try
            {
                // Execute only raises FillCanisterRequired; the second lambda decides whether
                // filling is allowed.
                FillCommand = new BaseCommandRelay(
                      () =>
                      {
                          OnFillCanisterRequired();
                      },
                         () =>
                         {
                             bool retValue = false;
                             try
                             {
                                 //We need to check if the canister can be filled to allow the fill process
                                 if (Parent?.Parent?.Parent != null && Parent.LocalData != null && Parent.Parent.Parent is XFDispenser)
                                 {

                                     // A Low or Empty level is enough to allow filling on an
                                     // XFDispenser.
                                     if (Parent.LocalData.LevelStatus == E_CanisterLevelStatus.Low || Parent.LevelStatus == E_CanisterLevelStatus.Empty)
                                     {
                                         retValue = true;
                                     }
                                     else if (_Can != null)
                                     {
                                         // Otherwise filling is allowed when a can listing this
                                         // canister failed to prepare because of ProductNotEnough.
                                         // For example, a canister at normal level that a pending
                                         // can cannot draw enough from still enables Fill.
                                         retValue = (_Can.FirstOrDefault(item => item.AvailableCanisters.Contains(Parent) && item.CurrentPrepareCanToDispenseResult == E_PrepareCanToDispenseResult.ProductNotEnough) != null ? true : false);
                                     }
                                 }
                                 else
                                 {
                                     // When the dispenser is not an XFDispenser, or the chain to
                                     // it is incomplete, filling is always allowed.
                                     retValue = true;
                                 }


                             }
                             catch (Exception err)
                             {
                                 // A failure while checking disables filling instead of leaving
                                 // the last value.
                                 retValue = false;
                                 _Log.Error("Runtime error", err);
                             }
                             return retValue;
                         } ,_SynchronizationContext) ;

                ((FillCommand as BaseCommandRelay)).AddCanExecuteOnPropertyChanged(_Parent.LocalData, "CurrentLevel");

                // Execute asks the dispenser's TELREVEXCircuits for this canister's purge can and
                // raises PurgeCanisterRequired with a list that holds only that can.
                PurgeCommand = new BaseCommandRelay(
          () =>
          {
              // Purge is requested through the dispenser's circuits, and only when they are
              // TELREVEXCircuits; any other circuits type makes the command do nothing.
              if (Parent?.Parent?.Parent?.Circuits != null && Parent.Parent.Parent.Circuits is TELREVEXCircuits)
              {

                  TELREVEXCircuits circuits = Parent.Parent.Parent.Circuits as TELREVEXCircuits;

                  TELREVEXPurgeDispensingCan soleCan = null;
                  PurgeCanistersRequiredEventArgs eventArgs = null;

                  // A null result means no purge can exists for this canister, and then no event
                  // is raised.
                  soleCan = circuits.GetCanisterPurgeDispensingCan(Parent);

                  if (soleCan != null)
                  {
                      try
                      {
                          // The caller shows where the purge was requested from: a canister VM
                          // built with a can is in a dispensing-failure flow, and one without a
                          // can is in the canister management window. If setting the caller fails,
                          // it is logged and the purge is still requested.
                          soleCan.CastedInfo.Caller = _Can != null ? E_TELREVEXPurgeCaller.CanisterDispensingFailure : E_TELREVEXPurgeCaller.CanisterManagementWindow;
                      }
                      catch (Exception err)
                      {
                          _Log.Error("Runtime error", err);
                      }
                      eventArgs = new PurgeCanistersRequiredEventArgs() { RequiredCans = new List<TELREVEXPurgeDispensingCan> { soleCan } };
                  }
                  if (eventArgs != null)
                  {
                      OnPurgeCanisterRequired(eventArgs);
                  }
              }
          },
              () =>
              {
                  // Purge is allowed only if a suitable circuit exists and the canister holds
                  // enough product for the purge amount.
                  bool retValue = false;
                  try
                  {
                      // Purge can run only for an associated canister that has at least one
                      // TELREVEXCircuit whose purge settings report PurgeAvailable.
                      if (Parent?.Settings?.Circuits != null && _Parent.Association.IsAssociated)
                      {
                          // The loop does not stop at the first match; it only sets the flag when
                          // a matching circuit is found.
                          foreach (var item in Parent.Settings.Circuits)
                          {
                              if (item is TELREVEXCircuit)
                              {
                                  var theCircuit = item as TELREVEXCircuit;

                                  if (theCircuit.Settings.DispenserSpecificSettings != null && theCircuit.Settings.DispenserSpecificSettings is TELREVEXDispenserSpecificCircuitSettings &&
                                      (theCircuit.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings.PurgeAvailable == true)
                                  {
                                      retValue = true;
                                  }
                              }
                          }

                          if (retValue)
                          {
                              // Reset so that the level check alone decides the final result.
                              retValue = false;
                              ////Check if the canister has enough level
                              if (Parent?.Parent?.Parent != null && Parent.Parent.Parent.Circuits is TELREVEXCircuits)
                              {
                                  var soleCan = (Parent.Parent.Parent.Circuits as TELREVEXCircuits).GetCanisterPurgeDispensingCan(Parent);
                                  // Compares the purge can's required millilitres with what the
                                  // canister can dispense.
                                  if (Parent.CanDispense(soleCan.TotalAmount.RequiredAmount.Ml))
                                  {
                                      retValue = true;
                                  }
                              }
                          }
                      }
                  }
                  catch (Exception err)
                  {
                      // Failures are logged and leave the command disabled.
                      _Log.Error("Runtime error", err);
                  }

                  return retValue;
              } ,_SynchronizationContext);


                (PurgeCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(_Parent.Association, "IsAssociated");
                (PurgeCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(_Parent.LocalData, "CurrentLevel");

                // Built without a can-execute check, so changing the association is always
                // available.
                ChangeAssociationCommand = new BaseCommandRelay(
                       () =>
                       {
                           OnSetAssociationRequired();
                       } );

                //Add listeners to _CanisterAvailableOperations
                if (_CanisterAvailableOperations != null)
                {
                    // Must be undone in Dispose, otherwise the operations object keeps this view
                    // model alive.
                    _CanisterAvailableOperations.PropertyChanged += _CanisterAvailableOperations_PropertyChanged;
                }
            }
            catch (Exception err)
            {
                _Log.Error("Runtime error", err);
            }

        }

        /// <summary>
        /// Check for the command visibility
        /// </summary>
        public void CheckCommandsVisibility()
        {
            // Call this after association, settings or operations change, so bindings re-read the
            // computed flags.
            try
            {
                //Update the required properties
                OnPropertyChanged("IsPurgeCommandVisible");
                OnPropertyChanged("IsAgitationManagementAvailable");
                OnPropertyChanged("IsRefillCommandVisible");
            }
            catch (Exception err)
            {
                _Log.Error("Runtime error", err);
            }
        }


        /// <summary>
        /// Needed when canister is bound to a can
        /// </summary>
        public event EventHandler FillCanisterRequired;
        /// <summary>
        /// Invoke <see cref="FillCanisterRequired"/> event
        /// </summary>
        private void OnFillCanisterRequired()
        {
            // Does nothing when there are no subscribers.
            if (FillCanisterRequired != null)
                FillCanisterRequired(this, EventArgs.Empty);
        }

        /// <summary>
        /// Notify that we need to run a Purge on a Canister
        /// </summary>
        public event PurgeCanistersRequiredEventHandler PurgeCanisterRequired;
        /// <summary>
        /// Invoke <see cref="PurgeCanisterRequired"/> event
        /// </summary>
        private void OnPurgeCanisterRequired(PurgeCanistersRequiredEventArgs pArgs)
        {
            if (PurgeCanisterRequired != null)
                PurgeCanisterRequired(this, pArgs);
        }


        /// <summary>
        /// Notify that canister association needs to be set
        /// </summary>
        public event EventHandler SetAssociationRequired;
        /// <summary>
        /// Invoke <see cref="SetAssociationRequired"/> event
        /// </summary>
        private void OnSetAssociationRequired()
        {
            if (SetAssociationRequired != null)
                SetAssociationRequired(this, EventArgs.Empty);
        }


        /// <summary>
        /// Raised when we need to update the cd list of available commands
        /// </summary>
        public event EventHandler RefreshUCNeeded;
        /// <summary>
        /// Public, unlike the other raisers, so outside code can trigger a refresh of the available
        /// commands.
        /// </summary>
        public void OnRefreshUCNeeded()
        {
            if (RefreshUCNeeded != null)
                RefreshUCNeeded(this, EventArgs.Empty);
        }





        /// <summary>
        /// Called when CanisterAvailableOperations changes
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The arguments</param>
        private void _CanisterAvailableOperations_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only AgitationCommands changes are forwarded; every other property name is
                // ignored.
                if (e.PropertyName.Equals("AgitationCommands"))
                {
                    //Let know about availability
                    OnPropertyChanged("AgitationAvailable");
                }
            }
            catch (Exception err)
            {
                _Log.Error("Runtime error", err);
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Dispose of the item
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Unhooks the handler added in Initialize; calling Dispose again does no harm,
                // because removing a handler that is not attached has no effect.
                if (_CanisterAvailableOperations != null)
                {
                    _CanisterAvailableOperations.PropertyChanged -= _CanisterAvailableOperations_PropertyChanged;
                }
            }
            catch (Exception err)
            {
                _Log.Error("Runtime error", err);
            }
        }

        #endregion

    }
}
