/*
 * Runs a guided canister refill on a scale as a status machine. Setting a TELREVEXCanister as
 * Owner makes InitializeCommands pick a refill type and set CurrentStatus, and each status change
 * runs one step in OnCurrentStatusChanged. The steps reserve the scale connection, wait for the
 * user to empty the scale, tare, wait for the container, then read a steady weight and subtract
 * the container tare weight. A net weight within range is either booked on the canister at once
 * with FillUpG or turned into fill-up-during-dispense reservations for waiting can items.
 * NextCommand advances, retries or saves by status, UndoCommand reloads the canister data and
 * cancels, and closing releases the scale reservation.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Input;
using System.Threading;
using hDispenserInterfaces;
using hStorageManagementPCL;
using hUnitConverter;
using hDefaultScalePCL;

using hSharedStringsPCL;

namespace syriRo.ViewModels
{
    /// <summary>
    /// CurrentStatus, Result, CloseButtonCommand, OnCurrentStatusChanged and OnCloseRequired, used
    /// throughout, come from this popup base class; status and error context both use
    /// E_XFFillUpCanisterVMStatus.
    /// </summary>
    public class XFFillUpCanisterVM : hDispenserInterfaces.BaseCloseablePageVMAndHostWithPopup<
                                                                 E_XFFillUpCanisterVMStatus,
                                                                 E_TELREVEXFillUpCanisterVMResult, 
                                                                 hDispenserInterfaces.IBasePageVM,
                                                                 E_XFFillUpCanisterVMStatus>
    {
        /// <summary>
        /// Meaning of the single forward button, derived from CurrentStatus in NextCommandMeaning
        /// and turned into a label by NextCommandText.
        /// </summary>
        public enum E_NextCommandMeaning
        {
            Next,
            Retry,
            Save,
            /// <summary>
            /// Forward and Redo are aliases with the same values as Next and Retry, so any switch
            /// case on Next or Retry also matches them.
            /// </summary>
            Forward = Next,
            Redo = Retry,
        }
        /// <summary>
        /// How the measured amount is applied: RefillNow books it on the canister right after
        /// weighing, CreateRefillDuringDispenseReservation turns it into reservations that are
        /// added on save. The value also chooses the picture and the wording shown at
        /// SaveAvailable.
        /// </summary>
        public enum E_XFFillUpCanisterVMRefillType
        {
            RefillNow,
            CreateRefillDuringDispenseReservation,
            CommitRefillDuringDispenseReservation
        }

        /// <summary>
        /// Handed to both command relays built in InitializeCommands.
        /// </summary>
        SynchronizationContext _SynchronizationContext;
        /// <summary>
        /// Scale connection reservation obtained in the ScaleConnection step and removed in
        /// OnCloseRequired; it is null when the connection was refused.
        /// </summary>
        Dispenser.ScaleReservation _ScaleReservation;
        /// <summary>
        /// Can items waiting on this canister; set only when InitializeCommands finds the level
        /// neither Normal nor Low, and each item gets one reservation after weighing.
        /// </summary>
        IEnumerable<IDispensingCanItem> _ReservationInvolvedCanItem;
        /// <summary>
        /// Reservations built in the DetectingWeight step and added to the canister's local data
        /// only when the user saves.
        /// </summary>
        List<ICanisterFillUpDuringDispenseReservation> _CreatedReservations;
        /// <summary>
        /// Reservation supplied by the caller; when it is set, InitializeCommands skips the whole
        /// scale sequence and applies the reservation's stored amount.
        /// </summary>
        ICanisterFillUpDuringDispenseReservation _ReservationToCommit;
        
        /// <summary>
        /// Starts a normal refill with no reservation to commit.
        /// </summary>
        public XFFillUpCanisterVM(SynchronizationContext pSynchronizationContext, IDispensingCan pCan) : this(pSynchronizationContext, pCan, null)
        {
        }
        /// <summary>
        /// Only stores its arguments; nothing runs until Owner is set.
        /// </summary>
        public XFFillUpCanisterVM(SynchronizationContext pSynchronizationContext, IDispensingCan pCan, ICanisterFillUpDuringDispenseReservation pReservation)
        {
            try
            {
                _SynchronizationContext = pSynchronizationContext;
                _ReservationToCommit = pReservation;
                // Assigns the field directly, so no Can change notification is raised during
                // construction.
                _Can = pCan;

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        object _Owner;
        Dispenser.TELREVEXCanister _CastedParent;
        /// <summary>
        /// Setting this is what starts the screen, so it has to happen after construction; an owner
        /// that is not a TELREVEXCanister is stored but starts nothing.
        /// </summary>
        public virtual object Owner
        {
            get { return _Owner; }
            set
            {
                if (_Owner != value)
                {
                    _Owner = value;
                    this.OnPropertyChanged("Parent");
                    // Setting an owner of type TELREVEXCanister builds the commands and starts the
                    // flow. Setting the same owner again does nothing.
                    if (_Owner != null && _Owner is Dispenser.TELREVEXCanister)
                    {
                        _CastedParent = _Owner as Dispenser.TELREVEXCanister;
                        this.OnPropertyChanged("CastedParent");
                        InitializeCommands();
                    }
                }
            }
        }
        /// <summary>
        /// Null until an owner of type TELREVEXCanister is set.
        /// </summary>
        public Dispenser.TELREVEXCanister CastedParent
        {
            get { return _CastedParent; }
        }

        private IDispensingCan _Can;
        /// <summary>
        /// Dispensing can whose items are searched for entries waiting on this canister; when it is
        /// null, InitializeCommands falls back to an immediate refill.
        /// </summary>
        public IDispensingCan Can
        {
            get { return _Can; }
            internal set 
            {
                if (_Can != value)
                {
                    _Can = value;
                    this.OnPropertyChanged("Can");
                }
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, because IsBatchInputOk compares it with the
        /// empty string and FillUpG receives it as the batch.
        /// </summary>
        private string _Batch="";

        /// <summary>
        /// Net grams to add, set from the scale reading or from a committed reservation, and shown
        /// with two decimals in the SaveAvailable message.
        /// </summary>
        protected double _FillAmountG;
        public double FillAmountG
        {
            get 
            {
                return _FillAmountG;
            }
            set 
            {
                if (value != _FillAmountG)
                {
                    _FillAmountG = value;
                    // The overridable validation hook runs on every real change, before listeners
                    // are notified.
                    ValidateFillAmountValue();
                    this.OnPropertyChanged("FillAmountG");
                }
            }
        }
        public string Batch
        {
            get
            {
                return _Batch;
            }
            set
            {
                if (value != _Batch)
                {
                    _Batch = value;
                    this.OnPropertyChanged("Batch");
                }
            }
        }

        private E_XFFillUpCanisterVMRefillType _RefillType;
        public E_XFFillUpCanisterVMRefillType RefillType
        {
            get
            {
                return _RefillType;
            }
            set
            {
                if (_RefillType != value)
                {
                    _RefillType = value;
                    this.OnPropertyChanged("RefillType");
                    // RequiredImage depends on the refill type when the status is SaveAvailable,
                    // so it is raised as well.
                    this.OnPropertyChanged("RequiredImage");
                }
            }
        }

        /// <summary>
        /// Picks the instruction picture from the status, or from ErrorContext while in Error, so
        /// an error shows the picture of the step that failed. Example: Error with context
        /// DetectedWeightNotStable gives BottleOnScale, while Error after a failed tare gives
        /// Scale.
        /// </summary>
        public E_XFFillUpImage RequiredImage
        {
            get 
            {
                // Any status not listed, including Error with a context not listed, keeps the
                // scale picture.
                E_XFFillUpImage ret = E_XFFillUpImage.Scale;
                try
                {
                    var status = this.CurrentStatus;
                    if(IsInError)
                    {
                        status = this.ErrorContext;
                    }
                    
                    switch(status)
                    {
                        case E_XFFillUpCanisterVMStatus.Initialining:
                        case E_XFFillUpCanisterVMStatus.ScaleConnection:
                        case E_XFFillUpCanisterVMStatus.EmptyScaleRequest:
                        case E_XFFillUpCanisterVMStatus.TareInProgress:
                            ret = E_XFFillUpImage.Scale;
                            break;
                        
                        case E_XFFillUpCanisterVMStatus.PlaceTheContainer:
                        case E_XFFillUpCanisterVMStatus.DetectingWeight:
                        case E_XFFillUpCanisterVMStatus.NoDetectedWeight:
                        case E_XFFillUpCanisterVMStatus.DetectedWeightUnderMinimum:
                        case E_XFFillUpCanisterVMStatus.DetectedWeightAfterMaximum:
                        case E_XFFillUpCanisterVMStatus.DetectedWeightNotStable:
                            ret = E_XFFillUpImage.BottleOnScale;
                            break;

                        case E_XFFillUpCanisterVMStatus.SaveAvailable:
                            // At save, CreateRefillDuringDispenseReservation shows NoFillUp
                            // because nothing is booked now; the other refill types show DoFillUp.
                            switch (this.RefillType)
                            {
                                case E_XFFillUpCanisterVMRefillType.RefillNow:
                                case E_XFFillUpCanisterVMRefillType.CommitRefillDuringDispenseReservation:
                                    ret = E_XFFillUpImage.DoFillUp;
                                    break;
                                case E_XFFillUpCanisterVMRefillType.CreateRefillDuringDispenseReservation:
                                    ret = E_XFFillUpImage.NoFillUp;
                                    break;
                            }
                            break;
                    }

                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return ret;
            }
        }

        /// <summary>
        /// Virtual so a subclass can label the amount field differently.
        /// </summary>
        public virtual string CommandDescription
        {
            get
            {
                return hSharedStringsPCL.Properties.Resources.FillAmount;
            }
        }

        /// <summary>
        /// False when no canister owner is set; otherwise follows the canister's ManageBatches
        /// setting.
        /// </summary>
        public virtual bool IsBatchManagementVisible
        {
            get
            {
                return _CastedParent != null ? _CastedParent.Settings.ManageBatches : false;
            }
        }

        /// <summary>
        /// Only the Error status counts as an error; which step failed is kept in ErrorContext.
        /// </summary>
        public bool IsInError
        {
            get 
            {
                return this.CurrentStatus == E_XFFillUpCanisterVMStatus.Error;
            }
        }

        private E_XFFillUpCanisterVMStatus _ErrorContext;
        /// <summary>
        /// Status of the step that failed, set just before CurrentStatus becomes Error;
        /// RequiredImage, GetStatusMessage and the retry logic in NextCommand all read it.
        /// </summary>
        public E_XFFillUpCanisterVMStatus ErrorContext
        {
            get
            {
                return _ErrorContext;
            }
            set
            {
                if (_ErrorContext != value)
                {
                    _ErrorContext = value;
                    this.OnPropertyChanged("ErrorContext");
                }
            }
        }

        /// <summary>
        /// Label for the forward button; since Forward and Redo share the values of Next and Retry,
        /// the three cases cover every value of the enum.
        /// </summary>
        public string NextCommandText
        {
            get 
            {
                string ret = "";
                switch (this.NextCommandMeaning)
                {
                    case E_NextCommandMeaning.Next:
                        ret = hSharedStringsPCL.Properties.Resources.Next;
                        break;
                    case E_NextCommandMeaning.Retry:
                        ret = hSharedStringsPCL.Properties.Resources.Retry;
                        break;
                    case E_NextCommandMeaning.Save:
                        ret = hSharedStringsPCL.Properties.Resources.Save;
                        break;
                }
                return ret;
            }
        }

        /// <summary>
        /// Error maps to Retry and SaveAvailable to Save; every other status, listed or not, falls
        /// back to Next.
        /// </summary>
        public E_NextCommandMeaning NextCommandMeaning
        {
            get 
            {
                E_NextCommandMeaning ret=E_NextCommandMeaning.Next;
                switch (this.CurrentStatus)
                {
                    case E_XFFillUpCanisterVMStatus.Initialining:
                    case E_XFFillUpCanisterVMStatus.ScaleConnection:
                    case E_XFFillUpCanisterVMStatus.EmptyScaleRequest:
                    case E_XFFillUpCanisterVMStatus.TareInProgress:
                    case E_XFFillUpCanisterVMStatus.PlaceTheContainer:
                    case E_XFFillUpCanisterVMStatus.DetectingWeight:
                        ret = E_NextCommandMeaning.Next;
                        break;
                    case E_XFFillUpCanisterVMStatus.Error:
                        ret = E_NextCommandMeaning.Retry;
                        break;
                    case E_XFFillUpCanisterVMStatus.SaveAvailable:
                        ret = E_NextCommandMeaning.Save;
                        break;
                }
                return ret;
            }
        }

        /// <summary>
        /// Walks two Parent levels up from the canister; yields null when there is no canister
        /// owner, a level is missing or the top is not an SAETPCPRev1Dispenser.
        /// </summary>
        public Dispenser.SAETPCPRev1Dispenser ParentDispenser
        {
            get
            {
                try
                {
                    return this._CastedParent?.Parent?.Parent as Dispenser.SAETPCPRev1Dispenser;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Null when any link in the chain is missing; a null driver makes the tare or weight step
        /// throw, which OnCurrentStatusChanged turns into Error for that step.
        /// </summary>
        public IDefaultScale ScaleDriver
        {
            get
            {
                return this.ParentDispenser?.DispenseScaleReservationService?.ScaleDrv;
            }
        }

        /// <summary>
        /// Instruction text, refreshed from GetStatusMessage at the start of every status change.
        /// </summary>
        private string _CurrentMessage = "";
        public string CurrentMessage
        {
            get
            {
                return _CurrentMessage;
            }
            set
            {
                if (_CurrentMessage != value)
                {
                    _CurrentMessage = value;
                    this.OnPropertyChanged("CurrentMessage");
                }
            }
        }
        
        /// <summary>
        /// Fill-up unit of the owning dispenser; after logging, it rethrows when no canister owner
        /// is set or the grandparent is not an SAETPCPRev1Dispenser.
        /// </summary>
        public virtual hUnitConverter.IUnit FillUpUnit
        {
            get 
            {
                try
                {
                    if (_CastedParent != null)
                    {
                        if (_CastedParent != null)
                            return (_CastedParent.Parent.Parent as Dispenser.SAETPCPRev1Dispenser).CustomizablesUnits.FillUpUnit;
                        else
                            throw new NullReferenceException();
                    }
                    else
                        throw new NullReferenceException();
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds the title from the shared caption, then the canister display name, then the
        /// colorant code, each joined with " - "; with no settings only the caption is shown, and
        /// with no association the code is left off.
        /// </summary>
        public override string PopupTitle
        {
            get
            {
                string ret = hSharedStringsPCL.Properties.Resources.FillCanister;
                if (_CastedParent != null && _CastedParent.Settings != null)
                {
                    ret += " - " + _CastedParent.Settings.DisplayName;
                    if (_CastedParent.Association != null)
                        ret += " - " + _CastedParent.Association.ColorantCode;
                }

                return ret;
            }
        }

        /// <summary>
        /// The close button is hidden, although CloseButtonCommand is still bound to UndoCommand,
        /// so the user leaves through Undo or Save.
        /// </summary>
        public override bool CloseButtonVisible
        {
            get 
            {
                return false;
            } 
        }

        /// <summary>
        /// Removes the scale reservation from the dispenser service if one was obtained; any
        /// failure there is swallowed so the base close still runs.
        /// </summary>
        public override void OnCloseRequired()
        {
            try
            {
                if (_ScaleReservation != null)
                    this.ParentDispenser.DispenseScaleReservationService.RemoveReservation(_ScaleReservation);
            }
            catch
            {
            }
            base.OnCloseRequired();
        }

        /// <summary>
        /// Each status runs its step here, and the step sets the next status, which calls this
        /// method again. Initialining leads to ScaleConnection, then EmptyScaleRequest. Tare and
        /// detection run in the same way. Being async void, any exception is logged, and a fault
        /// during an automatic step moves the screen to Error with that step as ErrorContext.
        /// </summary>
        protected async override void OnCurrentStatusChanged()
        {
            try
            {
                // Raises every property derived from CurrentStatus, including CurrentStatus
                // itself, which the command relays watch to re-evaluate CanExecute.
                base.OnCurrentStatusChanged();
                this.OnPropertyChanged("CurrentStatus");
                this.OnPropertyChanged("NextCommandText");
                this.OnPropertyChanged("NextCommandMeaning");
                this.OnPropertyChanged("IsInError");
                this.OnPropertyChanged("RequiredImage");

                // The message is set before the step runs, so it describes the status being
                // entered; for SaveAvailable it formats FillAmountG, which is why that value is
                // set before the status changes.
                this.CurrentMessage = this.GetStatusMessage(this.CurrentStatus);
                switch (this.CurrentStatus)
                {
                    case E_XFFillUpCanisterVMStatus.Initialining:
                        this.CurrentStatus = E_XFFillUpCanisterVMStatus.ScaleConnection;
                        break;
                    case E_XFFillUpCanisterVMStatus.ScaleConnection:
                        // A new GenericConnection reservation is made on each entry, including a
                        // retry after a connection error.
                        _ScaleReservation = new Dispenser.ScaleReservation()
                        {
                            ReservationType = Dispenser.ScaleReservation.E_ScaleReservationType.GenericConnection
                        };
                        // A false result is the ordinary connection failure; an exception thrown
                        // here is also turned into Error by the catch below.
                        if (this.ParentDispenser.DispenseScaleReservationService.ConnectForNewReservation(_ScaleReservation))
                        {
                            this.CurrentStatus = E_XFFillUpCanisterVMStatus.EmptyScaleRequest;
                        }
                        else
                        {
                            // Cleared so OnCloseRequired does not try to remove a reservation that
                            // was never granted.
                            _ScaleReservation = null;
                            this.ErrorContext = E_XFFillUpCanisterVMStatus.ScaleConnection;
                            this.CurrentStatus = E_XFFillUpCanisterVMStatus.Error;
                        }
                        break;
                    case E_XFFillUpCanisterVMStatus.TareInProgress:
                        // Any result other than Success, like a thrown exception, ends in Error
                        // with TareInProgress as context, which NextCommand retries by taring
                        // again.
                        switch (await this.ScaleDriver.TareAsync())
                        {
                            case E_TareResult.Success:
                                // Only a successful tare moves on to asking for the container.
                                this.CurrentStatus = E_XFFillUpCanisterVMStatus.PlaceTheContainer;
                                break;
                            default:
                                this.ErrorContext = E_XFFillUpCanisterVMStatus.TareInProgress;
                                this.CurrentStatus = E_XFFillUpCanisterVMStatus.Error;
                                break;
                        }
                        break;
                    case E_XFFillUpCanisterVMStatus.DetectingWeight:
                            // Waits for a steady reading; an unsteady one becomes
                            // DetectedWeightNotStable, which NextCommand retries by reading again
                            // without a new tare.
                            var getweight = await this.ScaleDriver.GetCurrentSteadyWeightAsync();
                            if (getweight.IsSteady)
                            {
                                // This cast assumes XFCanisterSettings. Other settings types make
                                // settings null, and the resulting exception is handled by the
                                // catch below.
                                var settings = this.CastedParent.Settings as Dispenser.XFCanisterSettings;
                                // detectedWeight holds the container tare weight from the
                                // settings; a reading that is not above it ends in
                                // NoDetectedWeight.
                                var detectedWeight = settings.ContainerTareWeightG;
                                if (getweight.Weight > detectedWeight)
                                {
                                    // detected net weight
                                    double netweight = 0;
                                    netweight = getweight.Weight - detectedWeight;
                                    // Minimum is Capacity × MinAllowedFillUpCapacityPerc ×
                                    // ColorantSW / 100. Example: Capacity 1000, 10 percent and
                                    // ColorantSW 1.2 give a minimum of 120; a reading of 650 with
                                    // a tare of 150 gives a net of 500, which passes. A net equal
                                    // to a bound is accepted.
                                    if (netweight < (this.CastedParent.Settings.Capacity * settings.MinAllowedFillUpCapacityPerc * this.CastedParent.Association.ColorantSW / 100))
                                    {
                                        this.ErrorContext = E_XFFillUpCanisterVMStatus.DetectedWeightUnderMinimum;
                                        this.CurrentStatus = E_XFFillUpCanisterVMStatus.Error;
                                    }
                                    else if (netweight > (this.CastedParent.Settings.Capacity * this.CastedParent.Association.ColorantSW))
                                    {
                                        this.ErrorContext = E_XFFillUpCanisterVMStatus.DetectedWeightAfterMaximum;
                                        this.CurrentStatus = E_XFFillUpCanisterVMStatus.Error;
                                    }
                                    else
                                    {
                                        // Set before SaveAvailable so the save message shows this
                                        // amount.
                                        this.FillAmountG = netweight;

                                        switch (this.RefillType)
                                        {
                                            case E_XFFillUpCanisterVMRefillType.RefillNow:
                                                // RefillNow books the amount on the canister right
                                                // away with the current batch; Save then writes it
                                                // with LocalData.Save, while Undo calls Load
                                                // instead.
                                                this._CastedParent.LocalData.FillUpG(netweight, this._Batch);
                                                break;

                                            case E_XFFillUpCanisterVMRefillType.CreateRefillDuringDispenseReservation:
                                                // With no waiting items no reservation is built, yet
                                                // the flow still reaches SaveAvailable; an empty
                                                // item list gives an empty reservation list.
                                                if (this._ReservationInvolvedCanItem != null)
                                                {
                                                    this._CreatedReservations = new List<ICanisterFillUpDuringDispenseReservation>();
                                                    foreach (var item in this._ReservationInvolvedCanItem)
                                                    {
                                                        // Each waiting item gets its own reservation for the
                                                        // whole net weight, as a static amount by weight.
                                                        var newReservation = new hDispenserInterfaces.hCanisterFillUpDuringDispenseReservation() 
                                                                                { 
                                                                                    AmountType = E_FillUpDuringDispenseReservationAmountType.FillUpStaticAmount, 
                                                                                    FillUpStaticAmount = netweight,                                                                            
                                                                                    IsFillUpStaticAmountByWeight = true,
                                                                                    ReservedCanItem = item,
                                                                                };
                                                        this._CreatedReservations.Add(newReservation);
                                                    }
                                                }
                                                break;
                                        }
                                        this.CurrentStatus = E_XFFillUpCanisterVMStatus.SaveAvailable;
                                    }
                                }
                                else
                                {
                                    // A reading at or below the container tare weight ends here.
                                    this.ErrorContext = E_XFFillUpCanisterVMStatus.NoDetectedWeight;
                                    this.CurrentStatus = E_XFFillUpCanisterVMStatus.Error;
                                }
                            }
                            else
                            {
                                this.ErrorContext = E_XFFillUpCanisterVMStatus.DetectedWeightNotStable;
                                this.CurrentStatus = E_XFFillUpCanisterVMStatus.Error;
                            }
                        break;
                    // Error and SaveAvailable wait for a command; EmptyScaleRequest and
                    // PlaceTheContainer have no case and wait for a command too.
                    case E_XFFillUpCanisterVMStatus.Error:
                    case E_XFFillUpCanisterVMStatus.SaveAvailable:
                        break;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Only the three automatic steps turn an exception into Error; a fault in any
                // other status is only logged, and the status stays as it was.
                var failedStatus = this.CurrentStatus;
                if (failedStatus == E_XFFillUpCanisterVMStatus.ScaleConnection
                    || failedStatus == E_XFFillUpCanisterVMStatus.TareInProgress
                    || failedStatus == E_XFFillUpCanisterVMStatus.DetectingWeight)
                {
                    this.ErrorContext = failedStatus;
                    this.CurrentStatus = E_XFFillUpCanisterVMStatus.Error;
                }
            }
        }

        /// <summary>
        /// Bound by the view; built in InitializeCommands, with CanExecute re-evaluated whenever
        /// CurrentStatus is raised.
        /// </summary>
        public ICommand NextCommand { get; set; }
        public ICommand UndoCommand { get; set; }

        /// <summary>
        /// Chooses the refill type and first status from the canister state, then builds the
        /// commands. It is called from the Owner setter, so CastedParent is already set when the
        /// owner is a TELREVEXCanister.
        /// </summary>
        protected virtual void InitializeCommands()
        {
            try
            {
                if (this._Can != null)
                {
                    if (this.CastedParent?.LocalData != null)
                    {
                        // Committing an existing reservation skips the scale: its stored amount is
                        // committed and booked, and the screen opens at SaveAvailable with
                        // RefillNow as the refill type for save and picture.
                        if (this._ReservationToCommit != null)
                        {
                            this.RefillType = E_XFFillUpCanisterVMRefillType.RefillNow;
                            this.FillAmountG = this._ReservationToCommit.FillUpStaticAmount;
                            this._CastedParent.LocalData.CommitFillUpDuringDispenseReservation(this._ReservationToCommit);
                            this._CastedParent.LocalData.FillUpG(this.FillAmountG, this._Batch);
                            // SaveAvailable has no automatic step, so the screen waits for Save or
                            // Undo.
                            this.CurrentStatus = E_XFFillUpCanisterVMStatus.SaveAvailable;
                        }
                        else
                        {
                            // A Normal or Low level allows an immediate refill; any other level
                            // prepares reservations for the items waiting on this canister
                            // instead.
                            if (this.CastedParent.LocalData.LevelStatus == E_CanisterLevelStatus.Normal
                                            || this.CastedParent.LocalData.LevelStatus == E_CanisterLevelStatus.Low)
                            {
                                this.RefillType = E_XFFillUpCanisterVMRefillType.RefillNow;
                            }
                            else
                            {
                                // Keeps only items whose preparation reported CanStatusNotStable
                                // and that list this canister as available; ToList fixes the set
                                // at this moment.
                                this._ReservationInvolvedCanItem = this._Can.Where((item) => 
                                item.CurrentPrepareCanToDispenseResult == E_PrepareCanToDispenseResult.CanStatusNotStable &&
                                    item.AvailableCanisters.Contains(this.CastedParent)).ToList();

                                this.RefillType = E_XFFillUpCanisterVMRefillType.CreateRefillDuringDispenseReservation;
                            }
                            // Setting the status here starts the scale connection step before the
                            // commands below exist.
                            this.CurrentStatus = E_XFFillUpCanisterVMStatus.ScaleConnection;
                        }
                    }
                    else
                    {
                        // Without local data a plain immediate refill is run.
                        this.RefillType = E_XFFillUpCanisterVMRefillType.RefillNow;
                        this.CurrentStatus = E_XFFillUpCanisterVMStatus.ScaleConnection;
                    }
                }
                else
                {
                    // Without a can, a plain immediate refill is run as well.
                    this.RefillType = E_XFFillUpCanisterVMRefillType.RefillNow;
                    this.CurrentStatus = E_XFFillUpCanisterVMStatus.ScaleConnection;
                }

                // Commands are built only when the owner is a TELREVEXCanister. With any other owner,
                // NextCommand and UndoCommand stay null.
                if (_CastedParent != null)
                {
                    _CastedParent.Save(false, true, false);

                    // The relay receives an execute action, a can-execute check and the
                    // synchronization context given to the constructor.
                    NextCommand = new BaseCommandRelay(
                        () =>
                        {
                            // Moves the flow forward from the waiting statuses, retries after
                            // errors, or applies the result at SaveAvailable.
                            switch (this.CurrentStatus)
                            {
                                case E_XFFillUpCanisterVMStatus.EmptyScaleRequest:
                                    this.CurrentStatus = E_XFFillUpCanisterVMStatus.TareInProgress;
                                    break;
                                case E_XFFillUpCanisterVMStatus.PlaceTheContainer:
                                    this.CurrentStatus = E_XFFillUpCanisterVMStatus.DetectingWeight;
                                    break;
                                case E_XFFillUpCanisterVMStatus.Error:
                                    // Weight errors restart from EmptyScaleRequest, so the scale
                                    // is emptied and tared again; an unstable reading only reads
                                    // again; any other context re-enters the failed step, so
                                    // ScaleConnection reconnects and TareInProgress tares again.
                                    switch (this.ErrorContext)
                                    {
                                        case E_XFFillUpCanisterVMStatus.NoDetectedWeight:
                                        case E_XFFillUpCanisterVMStatus.DetectedWeightUnderMinimum:
                                        case E_XFFillUpCanisterVMStatus.DetectedWeightAfterMaximum:
                                            this.CurrentStatus = E_XFFillUpCanisterVMStatus.EmptyScaleRequest;
                                            break;
                                        case E_XFFillUpCanisterVMStatus.DetectedWeightNotStable:
                                            this.CurrentStatus = E_XFFillUpCanisterVMStatus.DetectingWeight;
                                            break;
                                        default:
                                            this.CurrentStatus = this.ErrorContext;
                                            break;
                                    }
                                    break;
                                case E_XFFillUpCanisterVMStatus.SaveAvailable:
                                    // A required but empty batch blocks saving without any
                                    // message; the user fills in Batch and presses again.
                                    if (!this.IsBatchInputOk())
                                        break;
                                    switch (this.RefillType)
                                    {
                                        case E_XFFillUpCanisterVMRefillType.RefillNow:
                                        case E_XFFillUpCanisterVMRefillType.CommitRefillDuringDispenseReservation:
                                            // Before saving, the dispenser's combined buffer
                                            // removes expired items for this canister, given
                                            // whether the batch changed; this needs
                                            // hCanisterLocalData and an SAETPCPRev1Dispenser
                                            // grandparent with a buffer.
                                            if (this._CastedParent?.Parent?.Parent != null && this._CastedParent.LocalData is hCanisterLocalData)
                                            {
                                                var dispenser = this._CastedParent.Parent.Parent as Dispenser.SAETPCPRev1Dispenser;
                                                if (dispenser?.CombinedBuffer != null)
                                                    dispenser.CombinedBuffer.DeleteExpiredItems(this._CastedParent, (this._CastedParent.LocalData as hCanisterLocalData).BatchChanged);
                                            }
                                            // Here local data and settings are written; Undo loads
                                            // them back instead.
                                            this._CastedParent.LocalData.Save();
                                            this._CastedParent.Settings.Save();
                                            break;
                                        case E_XFFillUpCanisterVMRefillType.CreateRefillDuringDispenseReservation:
                                            if (this._CreatedReservations != null)
                                            {
                                                foreach (var item in this._CreatedReservations)
                                                {
                                                    // Reservations reach local data only here, so
                                                    // undoing after weighing adds none of them.
                                                    this.CastedParent.LocalData.AddFillUpDuringDispenseReservation(item);
                                                }
                                            }
                                            break;
                                    }
                                    // Result is set before closing so it is in place when the
                                    // popup closes; closing also removes the scale reservation.
                                    this.Result = E_TELREVEXFillUpCanisterVMResult.Ok;
                                    this.OnCloseRequired();
                                    break;

                            }
                        }
                        , () =>
                        {
                            // Disabled while an automatic step runs; enabled in the waiting
                            // statuses and for every error context that NextCommand can retry. A
                            // status or context not listed gives false.
                            var ret = false;
                            switch (this.CurrentStatus)
                            {
                                case E_XFFillUpCanisterVMStatus.Initialining:
                                case E_XFFillUpCanisterVMStatus.ScaleConnection:
                                case E_XFFillUpCanisterVMStatus.TareInProgress:
                                case E_XFFillUpCanisterVMStatus.DetectingWeight:
                                    ret = false;
                                    break;
                                case E_XFFillUpCanisterVMStatus.EmptyScaleRequest:
                                case E_XFFillUpCanisterVMStatus.PlaceTheContainer:
                                case E_XFFillUpCanisterVMStatus.SaveAvailable:
                                    ret = true;
                                    break;
                                case E_XFFillUpCanisterVMStatus.Error:
                                    switch (this.ErrorContext)
                                    {
                                        case E_XFFillUpCanisterVMStatus.ScaleConnection:
                                        case E_XFFillUpCanisterVMStatus.TareInProgress:
                                        case E_XFFillUpCanisterVMStatus.DetectingWeight:
                                        case E_XFFillUpCanisterVMStatus.NoDetectedWeight:
                                        case E_XFFillUpCanisterVMStatus.DetectedWeightUnderMinimum:
                                        case E_XFFillUpCanisterVMStatus.DetectedWeightAfterMaximum:
                                        case E_XFFillUpCanisterVMStatus.DetectedWeightNotStable:
                                            ret = true;
                                            break;
                                        default:
                                            ret = false;
                                            break;
                                    }
                                    break;
                            }
                            return ret;
                        }, this._SynchronizationContext);
                    ((BaseCommandRelay)this.NextCommand).AddCanExecuteOnPropertyChanged(this, "CurrentStatus");
                    // Undo is offered whenever the flow waits for the user, including Error and
                    // SaveAvailable, and blocked while the scale is busy.
                    UndoCommand = new BaseCommandRelay(
                         () =>
                         {
                             this.ExecuteUndo();
                         }
                        , () =>
                        {
                            var ret = false;
                            switch (this.CurrentStatus)
                            {
                                case E_XFFillUpCanisterVMStatus.Initialining:
                                case E_XFFillUpCanisterVMStatus.ScaleConnection:
                                case E_XFFillUpCanisterVMStatus.TareInProgress:
                                case E_XFFillUpCanisterVMStatus.DetectingWeight:
                                    ret = false;
                                    break;
                                case E_XFFillUpCanisterVMStatus.EmptyScaleRequest:
                                case E_XFFillUpCanisterVMStatus.PlaceTheContainer:
                                case E_XFFillUpCanisterVMStatus.Error:
                                case E_XFFillUpCanisterVMStatus.SaveAvailable:
                                    ret = true;
                                    break;
                            }
                            return ret;
                        }, _SynchronizationContext);
                    ((BaseCommandRelay)this.UndoCommand).AddCanExecuteOnPropertyChanged(this, "CurrentStatus");

                    // The base close command runs the same undo action.
                    this.CloseButtonCommand = UndoCommand;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Reloads local data and settings from storage, then closes with Cancel. Direct casts are
        /// used, so an object that is not storable throws; the error is logged and the popup stays
        /// open.
        /// </summary>
        private void ExecuteUndo()
        {
            try
            {
                ((IStorableBaseItem)_CastedParent.LocalData).Load();
                ((IStorableBaseItem)_CastedParent.Settings).Load();
                this.Result = E_TELREVEXFillUpCanisterVMResult.Cancel;
                this.OnCloseRequired();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// True unless the settings are hCanisterSettings with BatchInputRequired set and Batch is
        /// empty. Other settings types, no owner, or an exception, such as Equals on a null Batch,
        /// all give true.
        /// </summary>
        private bool IsBatchInputOk()
        {
            bool isok = false;
            try
            {
                if (this._CastedParent != null &&
                        this._CastedParent.Settings != null &&
                        this._CastedParent.Settings is hDispenserInterfaces.hCanisterSettings)
                {
                    hDispenserInterfaces.hCanisterSettings sett = this._CastedParent.Settings as hDispenserInterfaces.hCanisterSettings;

                    isok = !sett.BatchInputRequired || (sett.BatchInputRequired && !_Batch.Equals(""));
                }
                else
                    isok = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                isok = true;
            }
            return isok;
        }

        /// <summary>
        /// Overridable hook run on every change of FillAmountG; it does nothing here.
        /// </summary>
        protected virtual void ValidateFillAmountValue()
        {
        }

        /// <summary>
        /// Normal wording for a status; the error wording is requested only when ErrorContext is
        /// described.
        /// </summary>
        private string GetStatusMessage(E_XFFillUpCanisterVMStatus pStatus)
        {
            return this.GetStatusMessage(pStatus, false);
        }
        private string GetStatusMessage(E_XFFillUpCanisterVMStatus pStatus, bool pGetErrorSubStatus)
        {
            // A status without a case falls back to its enum name.
            string ret = pStatus.ToString();

            switch (pStatus)
            {
                case E_XFFillUpCanisterVMStatus.Initialining:
                    ret = "";
                    break;
                case E_XFFillUpCanisterVMStatus.ScaleConnection:
                    // Only ScaleConnection and TareInProgress have a separate error wording; other
                    // error contexts reuse their normal text.
                    if (pGetErrorSubStatus)
                            ret = hSharedStringsPCL.Properties.Resources.ScaleConnectionError;
                        else
                            ret = hSharedStringsPCL.Properties.Resources.ConnectingScale;
                    break;
                case E_XFFillUpCanisterVMStatus.EmptyScaleRequest:
                    ret = hSharedStringsPCL.Properties.Resources.EmptyScaleRequest;
                    break;
                case E_XFFillUpCanisterVMStatus.TareInProgress:
                    if (pGetErrorSubStatus)
                            ret = hSharedStringsPCL.Properties.Resources.TareFailed;
                    else
                            ret = hSharedStringsPCL.Properties.Resources.TareInProgress;
                    break;
                case E_XFFillUpCanisterVMStatus.PlaceTheContainer:
                    ret = hSharedStringsPCL.Properties.Resources.PlaceTheContainer;
                    break;
                case E_XFFillUpCanisterVMStatus.DetectingWeight:
                    ret = hSharedStringsPCL.Properties.Resources.DetectingWeight;
                    break;
                case E_XFFillUpCanisterVMStatus.DetectedWeightAfterMaximum:
                    ret = hSharedStringsPCL.Properties.Resources.DetectedWeightAfterMaximum;
                    break;
                case E_XFFillUpCanisterVMStatus.DetectedWeightNotStable:
                    ret = hSharedStringsPCL.Properties.Resources.DetectedWeightNotStable;
                    break;
                case E_XFFillUpCanisterVMStatus.DetectedWeightUnderMinimum:
                    ret = hSharedStringsPCL.Properties.Resources.DetectedWeightUnderMinimum;
                    break;
                case E_XFFillUpCanisterVMStatus.NoDetectedWeight:
                    ret = hSharedStringsPCL.Properties.Resources.NoDetectedWeight;
                    break;

                case E_XFFillUpCanisterVMStatus.Error:
                    // Error recurses once, with ErrorContext and the error flag; after a failed
                    // tare this gives the ErrorDuringOperation text, a colon, a line break, then
                    // the TareFailed text.
                    ret = string.Format("{0}:\r\n{1}", hSharedStringsPCL.Properties.Resources.ErrorDuringOperation, GetStatusMessage(this.ErrorContext, true));
                    break;
                case E_XFFillUpCanisterVMStatus.SaveAvailable:
                    // Reads the field directly. With FillAmountG at 500, the first line gives the
                    // DetectedAmountForRefill text followed by ": 500.00 g" in the current
                    // culture's number format; the second line either asks the user to put the
                    // container back before saving or says they will be notified.
                    switch (this._RefillType)
                    {
                        case E_XFFillUpCanisterVMRefillType.RefillNow:
                        case E_XFFillUpCanisterVMRefillType.CommitRefillDuringDispenseReservation:
                            ret = string.Format("{0}: {1:F2} g\r\n{2}", hSharedStringsPCL.Properties.Resources.DetectedAmountForRefill, this.FillAmountG, hSharedStringsPCL.Properties.Resources.PleaseReplaceTheProductContainerOnTheMachineBeforeToSave);
                            break;
                        case E_XFFillUpCanisterVMRefillType.CreateRefillDuringDispenseReservation:
                            ret = string.Format("{0}: {1:F2} g\r\n{2}", hSharedStringsPCL.Properties.Resources.DetectedAmountForRefill, this.FillAmountG, hSharedStringsPCL.Properties.Resources.YouWillBeNotifiedWhenToReplaceContainer);
                            break;
                    }
                    break;

            }
            return ret;
        }
    }
}
