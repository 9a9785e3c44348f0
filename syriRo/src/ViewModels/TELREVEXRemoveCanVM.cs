/*
 * Shows a closeable popup asking the operator to remove a can from the dispenser, and closes it
 * with an Ok result once the proceed command runs the after-removal operations. On construction a
 * background task runs the before-removal operations and then enables the command. For purge cans
 * it may also change the message to ask for a canister to be filled with the purged product. When
 * the dispenser has a can sensor with synchronization enabled, the popup either proceeds at once
 * or waits for the sensor flag to drop, using a 500 ms status refresh and an alarm. Dispose undoes
 * that refresh and alarm.
 */
using hDispenserInterfaces;
using syriRo.Dispenser;
using syriRo.Protocol;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

using hSharedStringsPCL.Properties;

namespace syriRo.ViewModels
{
    /// <summary>
    /// Result keeps its default value until the proceed command sets Ok. The sensor filter loop
    /// treats a zero Result as meaning the popup is still open.
    /// </summary>
    public class TELREVEXRemoveCanVM : BaseCloseablePageVM<E_TELREVEXRemoveCanVMResult>, IDisposable
    {
        /// <summary>
        /// Created only on the can sensor synchronization path, together with _ARRequest. Dispose
        /// uses this field being non-null to decide whether to remove that request.
        /// </summary>
        hAlarm _CheckCanSensorSynch;
        /// <summary>
        /// Added to the dispenser's AutomaticRefreshList so the status is polled while the popup
        /// waits. Dispose takes it out again.
        /// </summary>
        TELREVEXAutomaticRefreshRequest _ARRequest;

        /// <summary>
        /// Given to the command relay so the proceed command runs through this context.
        /// </summary>
        System.Threading.SynchronizationContext _SynchronizationContext;

        /// <summary>
        /// Same as the full constructor with the report and can number shown.
        /// </summary>
        public TELREVEXRemoveCanVM(SAETPCPRev1Dispenser pDispenserParent, hDispensingCan pCan, System.Threading.SynchronizationContext pSynchronizationContext)
            : this(pDispenserParent, pCan, pSynchronizationContext, true)
        {
        }

        /// <summary>
        /// Initialize runs last, so the dispenser, can and context are all set before the
        /// background task reads them.
        /// </summary>
        public TELREVEXRemoveCanVM(SAETPCPRev1Dispenser pDispenserParent, hDispensingCan pCan, System.Threading.SynchronizationContext pSynchronizationContext, bool pDisplayReportAndCanNumber)
        {
            this.DispenserParent = pDispenserParent;

            this.Can = pCan;

            this.DisplayReportAndCanNumber = pDisplayReportAndCanNumber;

            this._SynchronizationContext = pSynchronizationContext;

            this.Initialize();
        }

        SAETPCPRev1Dispenser _DispenserParent;
        public SAETPCPRev1Dispenser DispenserParent
        {
            get { return _DispenserParent; }
            set
            {
                if (value != _DispenserParent)
                {
                    _DispenserParent = value;
                    this.OnPropertyChanged("DispenserParent");
                }
            }
        }

        hDispensingCan _Can;
        public hDispensingCan Can
        {
            get { return _Can; }
            set
            {
                if (_Can != value)
                {
                    _Can = value;
                    this.OnPropertyChanged("Can");
                }
            }
        }

        bool _DisplayReportAndCanNumber = true;
        public bool DisplayReportAndCanNumber
        {
            get
            {
                return this._DisplayReportAndCanNumber;
            }
            internal set
            {
                if (this._DisplayReportAndCanNumber != value)
                {
                    this._DisplayReportAndCanNumber = value;
                    this.OnPropertyChanged("DisplayReportAndCanNumber");
                }
            }
        }

        bool _ProceedCommandEnabled;
        public bool ProceedCommandEnabled
        {
            get { return _ProceedCommandEnabled; }
            private set
            {
                if (value != _ProceedCommandEnabled)
                {
                    _ProceedCommandEnabled = value;
                    this.OnPropertyChanged("ProceedCommandEnabled");
                }
            }
        }

        /// <summary>
        /// Built on every read. It stays RemoveCanMsg unless both recover flags are true, in which
        /// case it names the target canister's number. If that canister is null, the exception is
        /// logged and the default text is returned, because lRes was never reassigned.
        /// </summary>
        public string Message
        {
            get
            {
                string lRes = Resources.RemoveCanMsg;

                try
                {
                    if (RecoverProductEnabled && RecoverProductRequired)
                    {
                        lRes = String.Format(Resources.FillUpCanisterXUsingLastPurgeDispensedComponent, LastPurgeWithProductRecoverInvolvedCanister.Number);
                    }
                }
                catch (Exception ex)
                {
                    this._Log.Error("Runtime error", ex);
                }

                return lRes;
            }
        }

        /// <summary>
        /// Setting this to true also forces RecoverProductRequired to true. Setting it to false
        /// leaves RecoverProductRequired unchanged. Message is notified because it depends on both
        /// flags.
        /// </summary>
        bool _RecoverProductEnabled;
        public bool RecoverProductEnabled
        {
            get { return _RecoverProductEnabled; }
            internal set
            {
                if (value != this._RecoverProductEnabled)
                {
                    this._RecoverProductEnabled = value;
                    this.OnPropertyChanged("RecoverProductEnabled");
                    this.OnPropertyChanged("Message");

                    if (RecoverProductEnabled)
                    {
                        this.RecoverProductRequired = true;
                    }
                }
            }
        }

        bool _RecoverProductRequired;
        /// <summary>
        /// The setter is public, so the user can clear this to skip the fill-up while recovery
        /// stays enabled.
        /// </summary>
        public bool RecoverProductRequired
        {
            get { return _RecoverProductRequired; }
            set
            {
                if (value != this._RecoverProductRequired)
                {
                    this._RecoverProductRequired = value;
                    this.OnPropertyChanged("RecoverProductRequired");
                    this.OnPropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// Taken from the first element of the purge can. The proceed command fills it with the
        /// can's dispensed millilitres.
        /// </summary>
        ICanister _LastPurgeWithProductRecoverInvolvedCanister;
        public ICanister LastPurgeWithProductRecoverInvolvedCanister
        {
            get { return _LastPurgeWithProductRecoverInvolvedCanister; }
            internal set
            {
                if (value != _LastPurgeWithProductRecoverInvolvedCanister)
                {
                    _LastPurgeWithProductRecoverInvolvedCanister = value;
                    this.OnPropertyChanged("LastPurgeWithProductRecoverInvolvedCanister");
                    this.OnPropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// Invoked once by the background task, after the recovery properties are set and before
        /// the sensor setup.
        /// </summary>
        Action _InitializationCompletedRequiredAction;
        public Action InitializationCompletedRequiredAction
        {
            get { return _InitializationCompletedRequiredAction; }
            set
            {
                if (value != this._InitializationCompletedRequiredAction)
                {
                    this._InitializationCompletedRequiredAction = value;
                    this.OnPropertyChanged("InitializationCompletedRequiredAction");
                }
            }
        }

        public override string PopupTitle
        {
            get { return hSharedStringsPCL.Properties.Resources.OperationRequired; }
        }

        public ICommand ProceedCommand { get; set; }

        void Initialize()
        {
            try
            {
                // The proceed action can run from the button, from the immediate sensor path, or
                // from the filter check.
                this.ProceedCommand = new BaseCommandRelay(
                    () =>
                    {
                        // The after-removal operations run first, before any fill-up and before
                        // closing.
                        this.DispenserParent.Commands.PerformAfterRemoveCanOperations(this.Can);

                        if (RecoverProductEnabled && RecoverProductRequired)
                        {
                            try
                            {
                                // Adds the can's total dispensed amount in ml to the canister's
                                // local data and saves it. If this fails, the error is logged and
                                // the popup still closes with Ok.
                                this.LastPurgeWithProductRecoverInvolvedCanister.LocalData.FillUp(this.Can.TotalAmount.DispensedAmount.Ml);
                                this.LastPurgeWithProductRecoverInvolvedCanister.LocalData.Save();
                            }
                            catch (Exception ex)
                            {
                                _Log.Error("Unable to find canister source for last purge with product recover enabled - Fill up failed", ex);
                            }
                        }

                        // Result is set before OnCloseRequired so the close handler sees Ok.
                        this.Result = E_TELREVEXRemoveCanVMResult.Ok;
                        this.OnCloseRequired();
                    },
                    () => this.ProceedCommandEnabled,
                    this._SynchronizationContext);

                (this.ProceedCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, "ProceedCommandEnabled");

                        // Only starting the task is inside the try below. An exception thrown
                        // while the task runs is stored in the task instead of reaching that
                        // catch.
                        System.Threading.Tasks.Task.Run(
                        () =>
                 {
                     this.DispenserParent.Commands.PerformBeforeRemoveCanOperations(this.Can);
                     // Enabled only after the before-removal operations finish, so the user cannot
                     // proceed early.
                     this.ProceedCommandEnabled = true;

                     TELREVEXPurgeDispensingCan lPurgeCan = this.Can as TELREVEXPurgeDispensingCan;
                     if (lPurgeCan != null)
                     {
                         // The purge can's info decides whether the purged product must be put
                         // back into a canister.
                         RecoverProductEnabled = lPurgeCan.CastedInfo.RecoverProductAfterPurgeRequired;
                         if (RecoverProductEnabled)
                         {
                             try
                             {
                                 // If the indexed element or its circuit is missing, the error is
                                 // logged, the canister stays null and Message falls back to the
                                 // default text.
                                 LastPurgeWithProductRecoverInvolvedCanister = lPurgeCan[0][0].Circuit.ParentCanister;
                             }
                             catch (Exception ex)
                             {
                                 _Log.Error("Runtime error", ex);
                             }
                         }
                     }

                     // Runs after the recovery properties are set, so the action sees the final
                     // Message.
                     VMsUtilities.InvokeAction(InitializationCompletedRequiredAction);

                     // Sensor handling happens only when the dispenser reports a can sensor and
                     // has remove-can settings.
                     if (this.DispenserParent.Features.HasCanSensor && this.DispenserParent.Features.RemoveCanSettings != null && this.DispenserParent != null)
                     {
                         SAETPCPRev1Dispenser lParent = this.DispenserParent;

                         // While CanSensorDispenseEnable is true, the popup waits for the flag to
                         // clear through the alarm. When it is already false and synchronization
                         // is enabled, the popup proceeds straight away.
                         if (lParent.Status.GeneralStatus.LogicalStatus.CanSensorDispenseEnable)
                         {
                             if (lParent.Features.RemoveCanSettings.CanSensorSynchSettings.Enabled)
                             {
                                 // The 500 ms refresh keeps the logical status updated so the
                                 // alarm can notice the flag changing.
                                 this._ARRequest = new TELREVEXAutomaticRefreshRequest()
                                 {
                                     IntervalMSec = 500
                                 };

                                 lParent.Status.GeneralStatus.AutomaticRefreshList.Add(this._ARRequest);

                                 this._CheckCanSensorSynch = new hAlarm()
                                 {
                                     Code = "CanSensorSynch",
                                     SourceType = E_AlarmSourceType.InMachine
                                 };

                                 // Watches flag 0 of the logical status StatusWord property.
                                 this._CheckCanSensorSynch.AddFlagSource(new hAlarmFlagSource()
                                 {
                                     Flag = 0,
                                     PropertyName = "StatusWord",
                                     Source = lParent.Status.GeneralStatus.LogicalStatus
                                 });

                                 // Seeded with the current flag value so that a later change to
                                 // off triggers the IsOff method.
                                 this._CheckCanSensorSynch.IsOn = lParent.Status.GeneralStatus.LogicalStatus.GetFlag(E_TELREVEXStatusFlags.CanSensorDispenseEnable);

                                 // Each switch to off starts a filtered check instead of
                                 // proceeding directly.
                                 this._CheckCanSensorSynch.AddIsOffMethod((myItem) => this.CheckCanSensorSynch());
                             }
                         }
                         else
                         {
                             if (lParent.Features.RemoveCanSettings.CanSensorSynchSettings.Enabled)
                             {
                                // The flag is already false, so the command runs without waiting
                                // or creating the alarm.
                                this.ProceedCommand.Execute(null);
                             }
                         }
                     }
                 }
                );
            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
            }
        }

        private void CheckCanSensorSynch()
        {
            try
            {
                // Runs on the thread pool so the alarm callback returns immediately.
                System.Threading.Tasks.Task.Run(() => this.VerifyCanSensorOffFilterAsync());
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Polls every 250 ms for up to FilterSec seconds. It stops early if Result becomes nonzero
        /// or the flag turns back on, and proceeds only if the flag is still off and Result is
        /// still zero. For example, with FilterSec 2 it makes about 8 polls; if the flag comes back
        /// on after 1 s, the loop stops and nothing happens. The time limit is read from
        /// CastedDispenserFeatures.
        /// </summary>
        private async void VerifyCanSensorOffFilterAsync()
        {
            try
            {
                var lInitialTime = DateTime.Now;

                while (
                    ((DateTime.Now - lInitialTime).TotalSeconds < this.DispenserParent.CastedDispenserFeatures.RemoveCanSettings.CanSensorSynchSettings.FilterSec)
                    && this.Result == 0
                    && !this.DispenserParent.Status.GeneralStatus.LogicalStatus.CanSensorDispenseEnable)
                {
                    await System.Threading.Tasks.Task.Delay(250);
                }

                if (!this.DispenserParent.Status.GeneralStatus.LogicalStatus.CanSensorDispenseEnable
                    && this.Result == 0)
                {
                    this.ProceedCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// The refresh request is removed only when the alarm exists, because both are created
        /// together. Setting the alarm to null makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_CheckCanSensorSynch != null)
                {
                    DispenserParent.Status.GeneralStatus.AutomaticRefreshList.Remove(_ARRequest);

                    _CheckCanSensorSynch.Dispose();
                    _CheckCanSensorSynch = null;
                }
            }
            catch(Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
    }
}
