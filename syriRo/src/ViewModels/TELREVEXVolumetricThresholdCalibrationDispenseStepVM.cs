/*
 * Runs a volumetric dispense of a fixed amount on one circuit, repeats it a set number of times,
 * and closes with Ok or Failed. Every constructor leads to the args constructor, and the shorter
 * overloads default to no calibration data and one repetition. Start runs Dispense on a background
 * task. Each repetition builds a one-item dispensing can, has the dispenser prepare it, may attach
 * a clone of the calculated calibration word, publishes the item as DispenseData, awaits the
 * dispense and checks the can's status. AbortCommand can stop the dispense while the dispenser
 * reports volumetric dispensing, or at any time in demo mode.
 */
using System.Windows.Input;
using System;
using hDispenserInterfaces;
using syriRo.Dispenser;
using syriRo.Protocol;
using System.Threading;

namespace syriRo.ViewModels
{
    #region Class TELREVEXVolumetricThresholdCalibrationDispenseStepVM

    public class TELREVEXVolumetricThresholdCalibrationDispenseStepVM : BaseCloseablePageVM<IBasePageVM, E_TELREVEXVolumetricThresholdCalibrationDispenseStepVMResult>
    {

        #region Private vars

        private SAETPCPRev1Dispenser _DispenserParent;
        private TELREVEXCircuit _Circuit;
        /// <summary>
        /// This amount is requested again on each repetition, so 5 ml with 3 repetitions asks for
        /// 15 ml in total if every repetition completes.
        /// </summary>
        private Double _RequiredMl;
        /// <summary>
        /// When null, nothing is attached to the prepared item. Otherwise each repetition receives
        /// its own clone.
        /// </summary>
        private TELREVEXVolumetricCompControlWord _CalculatedCalibrationData;
        private Int32 _DispenseRepetitions = 1;

        private SynchronizationContext _SynchronizationContext;
        private IDispensingCanItemCircuit _DispenseData;

        #endregion

        #region Constructor

        /// <summary>
        /// Overload with no calculated calibration data and a single repetition.
        /// </summary>
        public TELREVEXVolumetricThresholdCalibrationDispenseStepVM(SAETPCPRev1Dispenser pDispenserParent, TELREVEXCircuit pCircuit, Double pRequiredMl, SynchronizationContext pSynchronizationContext)
            : this(pDispenserParent, pCircuit, pRequiredMl, pSynchronizationContext, null, 1)
        {

        }

        public TELREVEXVolumetricThresholdCalibrationDispenseStepVM(SAETPCPRev1Dispenser pDispenserParent, TELREVEXCircuit pCircuit, Double pRequiredMl, SynchronizationContext pSynchronizationContext, TELREVEXVolumetricCompControlWord pCalculatedCalibrationData, Int32 pDispenseRepetitions)
            : this(new TELREVEXVolumetricThresholdCalibrationDispenseStepVMArgs() { DispenserParent = pDispenserParent, Circuit = pCircuit, RequiredMl = pRequiredMl, SynchronizationContext = pSynchronizationContext, CalculatedCalibrationData = pCalculatedCalibrationData, DispenseRepetitions = pDispenseRepetitions })
        {
        }

        #endregion

        #region Constructor

        /// <summary>
        /// All fields are copied before InitializeCommands, because the abort command's can-execute
        /// reads _DispenserParent.
        /// </summary>
        public TELREVEXVolumetricThresholdCalibrationDispenseStepVM(TELREVEXVolumetricThresholdCalibrationDispenseStepVMArgs pArgs)
        {

            this._DispenserParent = pArgs.DispenserParent;
            this._Circuit = pArgs.Circuit;
            this._RequiredMl = pArgs.RequiredMl;
            this._CalculatedCalibrationData = pArgs.CalculatedCalibrationData;
            this._DispenseRepetitions = pArgs.DispenseRepetitions;

            this._SynchronizationContext = pArgs.SynchronizationContext;

            this.InitializeCommands();

        }//TELREVEXVolumetricThresholdCalibrationDispenseStepVM


        #endregion

        #region Public Properties

        /// <summary>
        /// Set by Dispense to the single prepared item after each successful preparation, so bound
        /// views follow the current repetition.
        /// </summary>
        public IDispensingCanItemCircuit DispenseData
        {
            get
            {
                return this._DispenseData;
            }//_DispenseData
            internal set
            {
                if (this._DispenseData != value)
                {
                    this._DispenseData = value;
                    this.OnPropertyChanged("DispenseData");
                }//if (this._DispenseData != value)
            }//set
        }//DispenseData


        #endregion

        #region Commands

        public ICommand AbortCommand { get; set; }

        #endregion

        #region Private Methods

        private void InitializeCommands()
        {
            try
            {

                // In demo mode CanExecute returns true. Otherwise it returns true only while the
                // logical status reports volumetric dispensing.
                this.AbortCommand = new BaseCommandRelay(() =>
                {
                    this._DispenserParent.CastedDispenserCommands.Abort();
                },
                () =>
                {
                    return (this._DispenserParent.ConnectionSettings.IsDemoMode || this._DispenserParent.Status.GeneralStatus.LogicalStatus.VolumetricDispensing);
                },
                this._SynchronizationContext);

                // Outside demo mode, the command re-evaluates CanExecute when VolumetricDispensing
                // changes. In demo mode the result does not depend on that property, so no
                // subscription is made.
                if (!this._DispenserParent.ConnectionSettings.IsDemoMode)
                {
                    (this.AbortCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this._DispenserParent.Status.GeneralStatus.LogicalStatus, "VolumetricDispensing");
                }

            }
            catch (System.Exception ex)
            {
                this._Log.Error("Runtime error", ex);
            }
        }//InitializeCommands



        #endregion

        #region Public Methods

        public void Start()
        {
            try
            {

                // Start returns at once. The outcome arrives later through Result and
                // OnCloseRequired.
                new System.Threading.Tasks.Task(this.Dispense).Start();

            }
            catch (System.Exception ex)
            {
                this._Log.Error("Runtime error", ex);
            }
        }//Start

        /// <summary>
        /// async void: an exception here cannot be awaited by the caller, so the step closes as Failed. It is logged
        /// first, so the log keeps a record of it.
        /// </summary>
        private async void Dispense()
        {
            try
            {

                // The loop condition stops at the first failure: with 3 repetitions and a failure
                // on the second, the third never runs. With 0 repetitions the loop is skipped and
                // the step closes with Ok without dispensing.
                E_TELREVEXVolumetricThresholdCalibrationDispenseStepVMResult lResult = E_TELREVEXVolumetricThresholdCalibrationDispenseStepVMResult.Ok;

                Boolean lDontSetVolThresh = (this._CalculatedCalibrationData == null);

                for (int j = 0; j < this._DispenseRepetitions && (lResult.Equals (E_TELREVEXVolumetricThresholdCalibrationDispenseStepVMResult.Ok)); j++)
                {
                    TELREVEXCalibrationDispensingCan lDispensingCan = new TELREVEXCalibrationDispensingCan();

                    TELREVEXCalibrationDispensingCanItem lDispCanItem = new TELREVEXCalibrationDispensingCanItem();
                    lDispCanItem.CurrentCalibrationCircuit = this._Circuit;
                    lDispCanItem.DispensingType = E_DispensingType.Volume;
                    lDispCanItem.Amount.RequiredAmount.Ml = this._RequiredMl;
                    lDispCanItem.ComponentInfo.ColorantID = this._Circuit.ParentCanister.Association.ColorantID;
                    lDispCanItem.ComponentInfo.ColorantCode = this._Circuit.ParentCanister.Association.ColorantCode;
                    lDispensingCan.Add(lDispCanItem);

                    var lPrepareOperationResult = this._DispenserParent.PrepareCanToDispense(lDispensingCan, true, true, true);

                    // The clone is attached before the prepare result is checked, and only when
                    // preparation produced exactly one group holding one item.
                    if ((!lDontSetVolThresh) && lDispensingCan.Count == 1 && lDispensingCan[0].Count == 1)
                    {
                        lDispensingCan[0][0].DispenserCalibrationInfo = (TELREVEXVolumetricCompControlWord)this._CalculatedCalibrationData.Clone();
                    }//if


                    // A preparation that is not OK fails this repetition without dispensing.
                    if (lPrepareOperationResult == E_PrepareCanToDispenseResult.OK)
                    {

                        if (lDispensingCan.Count == 1 && lDispensingCan[0].Count == 1)
                        {
                            this.DispenseData = lDispensingCan[0][0];
                        }

                        // Completion is judged from the can's status after the await. Any status
                        // other than DispensingCompleted counts as a failure.
                        await this._DispenserParent.Commands.DispenseCanAsync(lDispensingCan);

                        if (lDispensingCan.Status != E_DispensingCanStatus.DispensingCompleted)
                        {
                            lResult = E_TELREVEXVolumetricThresholdCalibrationDispenseStepVMResult.Failed;
                        }//if (lDispensingCan.Status != E_DispensingCanStatus.DispensingCompleted)
                    }
                    else 
                    {
                        lResult = E_TELREVEXVolumetricThresholdCalibrationDispenseStepVMResult.Failed;
                    }//if (lPrepareOperationResult == E_PrepareCanToDispenseResult.OK)

                    lDispensingCan = null;

                }//for

                // Result is set before the close request so the close handler reads the final
                // outcome.
                this.Result = lResult;
                this.OnCloseRequired();

            }
            catch (System.Exception ex)
            {
                // An exception also skips any remaining repetitions.
                this._Log.Error("Runtime error", ex);
                this.Result = E_TELREVEXVolumetricThresholdCalibrationDispenseStepVMResult.Failed;
                this.OnCloseRequired();
            }
        }//Dispense

        #endregion

    }//TELREVEXVolumetricThresholdCalibrationDispenseStepVM

    #endregion

}
