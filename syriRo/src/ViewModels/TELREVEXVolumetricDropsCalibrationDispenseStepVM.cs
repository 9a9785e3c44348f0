/*
 * Runs the dispense phase of a drop-based volumetric calibration for one circuit. Start launches
 * Dispense on a new task, so the caller returns at once and learns the outcome only through
 * Result. Dispense builds a one-item calibration can and asks the parent dispenser to prepare it
 * with its amount, volumetric and density checks relaxed. It then replaces the item's motor
 * settings with a calibration control word, exposes the item as DispenseData for the view, and
 * awaits the dispense. AbortCommand goes straight to the dispenser's command layer and can be used
 * while that await is pending.
 */
using hDispenserInterfaces;
using syriRo.Dispenser;
using syriRo.Protocol;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    #region Page

    public class TELREVEXVolumetricDropsCalibrationDispenseStepVM : BasePageVM<IBasePageVM, E_TELREVEXVolumetricDropsCalibrationDispenseStepVMResult>
    {
        #region Instances

        private SAETPCPRev1Dispenser _DispenserParent;
        /// <summary>
        /// Null until Dispense publishes a prepared item.
        /// </summary>
        private IDispensingCanItemCircuit _DispenseData;
        private TELREVEXCircuit _Circuit;

        #endregion

        #region Constructors
        
        public TELREVEXVolumetricDropsCalibrationDispenseStepVM(SAETPCPRev1Dispenser pDispenserParent, TELREVEXCircuit pCircuit)
        {
            _DispenserParent = pDispenserParent;
            _Circuit = pCircuit;

            InitializeCommands();
        }

        #endregion

        #region Public properties

        public IDispensingCanItemCircuit DispenseData
        {
            get { return _DispenseData; }
            // A change is raised only when a different reference is assigned.
            internal set
            {
                if (_DispenseData != value)
                {
                    _DispenseData = value;
                    OnPropertyChanged("DispenseData");
                }
            }
        }

        #endregion

        #region Commands

        public ICommand AbortCommand { get; set; }

        private void InitializeCommands()
        {
            try
            {
                AbortCommand = new BaseCommandRelay(() =>
                {
                    // This does not touch Result; the outcome still comes from the can status that
                    // Dispense checks after its await.
                    _DispenserParent.CastedDispenserCommands.Abort();
                });
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion

        #region Utilities

        public void Start()
        {
            try
            {
                // Dispense is async void, so the started task completes at Dispense's first await,
                // not when dispensing ends; Result is the only completion signal.
                Task l_Task = new Task(Dispense);
                l_Task.Start();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        private async void Dispense()
        {
            try
            {
                TELREVEXCalibrationDispensingCan l_DispensingCanPrepared = new TELREVEXCalibrationDispensingCan();
                TELREVEXCalibrationDispensingCanItem l_DispensingCanItem = new TELREVEXCalibrationDispensingCanItem();

                l_DispensingCanItem.CurrentCalibrationCircuit = _Circuit;
                l_DispensingCanItem.DispensingType = E_DispensingType.BaseCalibration;

                // The required volume is the calibration step count divided by
                // TELREVEXDefault.DefaultVolumetricCalibration, rounded to three decimals: a
                // quotient of 2.34567 becomes 2.346.
                l_DispensingCanItem.Amount.RequiredAmount.Ml = Math.Round(_Circuit.CastedCalibration.DropCalibration.CalibrationSteps / TELREVEXDefault.DefaultVolumetricCalibration, 3);

                l_DispensingCanItem.ComponentInfo.ColorantID = _Circuit.ParentCanister.Association.ColorantID;
                l_DispensingCanItem.ComponentInfo.ColorantCode = _Circuit.ParentCanister.Association.ColorantCode;

                l_DispensingCanPrepared.Add(l_DispensingCanItem);

                // The named flags allow a high amount and skip the volumetric and density checks
                // for this item. Any result other than Ok ends the step as Failed without
                // dispensing.
                E_PrepareCanToDispenseResult l_Result = _DispenserParent.PrepareCanToDispense(l_DispensingCanPrepared, highAmount: true, ignoreVolumetricCheck: true, ignoreDensityCheck: true);

                if (l_Result == E_PrepareCanToDispenseResult.Ok)
                {
                    // The control word overrides how the motor runs: the calibration steps (400 a
                    // round) forward at the calibration speed, with no suck-back. Circuit numbering
                    // in it is one-based, hence Index + 1.
                    l_DispensingCanPrepared[0][0].DispenserCalibrationInfo = new TELREVEXVolumetricCompControlWord
                    {
                        Circuit = _Circuit.Settings.Index + 1,
                        DispenseDirection = E_TELREVEXMotorDirection.Forward,
                        DispenseSpeedPerc = _Circuit.CastedCalibration.DropCalibration.CalibrationSpeedPerc,
                        DispenseSteps = _Circuit.CastedCalibration.DropCalibration.CalibrationSteps,
                        SuckBackSpeedPerc = 0,
                        SuckBackSteps = 0
                    };

                    // DispenseData is published only when the prepared can holds exactly one entry
                    // with one item; otherwise it keeps its previous value.
                    if (l_DispensingCanPrepared.Count == 1 && l_DispensingCanPrepared[0].Count == 1)
                        DispenseData = l_DispensingCanPrepared[0][0];

                    await _DispenserParent.Commands.DispenseCanAsync(l_DispensingCanPrepared);

                    // Any final can status other than Done is logged and reported as Failed.
                    if(l_DispensingCanPrepared.Status == E_DispensingCanStatus.Done)
                        Result = E_TELREVEXVolumetricDropsCalibrationDispenseStepVMResult.Ok;
                    else
                    {
                        _Log.WarnFormat("Dispense failed (can status = {0})", l_DispensingCanPrepared.Status);
                        Result = E_TELREVEXVolumetricDropsCalibrationDispenseStepVMResult.Failed;
                    }                       
                }
                else
                {
                    _Log.WarnFormat("Prepare can to dispense failed (result = {0})", l_Result);
                    Result = E_TELREVEXVolumetricDropsCalibrationDispenseStepVMResult.Failed;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // An exception in an async void method cannot be caught by Start; it is reported
                // through Result.
                Result = E_TELREVEXVolumetricDropsCalibrationDispenseStepVMResult.Failed;
            }
        }

        #endregion
    }

    #endregion
}
