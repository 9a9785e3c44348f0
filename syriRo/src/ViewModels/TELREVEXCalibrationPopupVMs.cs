/*
 * Three popup page models for calibration and canisters. The result page keeps how a calibration
 * process and its drops, thresholds and minimum and maximum gravimetric speed parts ended. The
 * details page gathers, across the dispenser's calibration sessions, the executed operations that
 * involved one circuit. The association page lets the operator pick a colorant for a canister and
 * writes it into the canister's association. The two closeable pages report through Result and a
 * close request; the result page only sets Result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using hDispenserInterfaces;
using syriRo.Dispenser;

namespace syriRo.ViewModels
{
    /// <summary>
    /// The last page of a calibration process: how the process and each of its parts ended.
    /// Its OK sets the Result, which releases the process waiting on this page.
    /// </summary>
    public class TELREVEXShowCalibrationResultVM : BasePageVM<E_TELREVEXCalibrationProcessStatus, bool>
    {
        public TELREVEXShowCalibrationResultVM(E_TELREVEXCalibrationProcessVMResult pProcessResult,
            E_TELREVEXVolumetricDropsCalibrationVMResult pDropCalibrationResult,
            E_TELREVEXVolumetricThresholdCalibrationVMResult pThresholdsCalibrationResult,
            E_TELREVEXGravimetricSpeedCalibrationVMResult pGravimetricMinSpeedCalibrationResult,
            E_TELREVEXGravimetricSpeedCalibrationVMResult pGravimetricMaxSpeedCalibrationResult)
        {
            ProcessResult = pProcessResult;
            DropCalibrationResult = pDropCalibrationResult;
            ThresholdsCalibrationResult = pThresholdsCalibrationResult;
            GravimetricMinSpeedCalibrationResult = pGravimetricMinSpeedCalibrationResult;
            GravimetricMaxSpeedCalibrationResult = pGravimetricMaxSpeedCalibrationResult;
            // OK only sets Result; no close request is raised from this page model.
            OkCommand = new BaseCommandRelay(() => Result = true);
        }

        public override IEnumerable<E_TELREVEXCalibrationProcessStatus> RelatedStatusList
        {
            // A new one-element list is built on each read, so the page belongs only to the
            // ShowResult status.
            get { return new List<E_TELREVEXCalibrationProcessStatus> { E_TELREVEXCalibrationProcessStatus.ShowResult }; }
        }

        public E_TELREVEXCalibrationProcessVMResult ProcessResult { get; private set; }
        public E_TELREVEXVolumetricDropsCalibrationVMResult DropCalibrationResult { get; private set; }
        public E_TELREVEXVolumetricThresholdCalibrationVMResult ThresholdsCalibrationResult { get; private set; }
        public E_TELREVEXGravimetricSpeedCalibrationVMResult GravimetricMinSpeedCalibrationResult { get; private set; }
        public E_TELREVEXGravimetricSpeedCalibrationVMResult GravimetricMaxSpeedCalibrationResult { get; private set; }

        /// <summary>
        /// Set by the page's control (it puts the focus on its OK button).
        /// </summary>
        public Action InitializationExecutedRequiredAction { get; set; }

        public ICommand OkCommand { get; private set; }
    }

    /// <summary>
    /// The operations of the calibration sessions that touched one circuit, newest first.
    /// </summary>
    public class TELREVEXShowCircuitCalibrationSessionDetailsVM : BaseCloseablePageVM<bool>
    {
        public TELREVEXShowCircuitCalibrationSessionDetailsVM(TELREVEXCircuit pCircuit, SynchronizationContext pSynchronizationContext)
        {
            Circuit = pCircuit;
            // The sessions come only from a parent dispenser of type SAETPCPRev1Dispenser; a null
            // circuit or another dispenser type gives null here and so an empty list.
            TELREVEXCalibrationSessions mySessions = (pCircuit?.ParentDispenser as SAETPCPRev1Dispenser)?.CalibrationSessions;
            // Settings supplies the index to filter on; without it the list stays empty instead of
            // failing in the filter.
            if (mySessions != null && pCircuit.Settings != null)
            {
                // Example: session A ran operations on circuits 2 and 5, and session B later ran
                // one on circuit 5; for circuit 5 the list holds B's operation, then A's.
                Items = new ObservableCollection<CalibrationSessionItem>(mySessions
                    .SelectMany(mySession => mySession.ExecutedOperations)
                    .Where(myItem => myItem.InvolvedCircuitIndex == pCircuit.Settings.Index)
                    .OrderByDescending(myItem => myItem.ExecutionDateTime));
            }
            else
            {
                Items = new ObservableCollection<CalibrationSessionItem>();
            }
        }

        public TELREVEXCircuit Circuit { get; private set; }

        public ObservableCollection<CalibrationSessionItem> Items { get; private set; }
    }

    /// <summary>
    /// Changes the colorant a canister holds: the colorant is picked among the dispenser's
    /// available colorants and saved with the canister's association.
    /// </summary>
    public class TELREVEXChangeCanisterAssociationVM : BaseCloseablePageVM<bool>
    {
        private readonly SAETPCPRev1Dispenser _DispenserParent;
        private IColorantInfo _SelectedColorant;

        public TELREVEXChangeCanisterAssociationVM(SAETPCPRev1Dispenser pDispenserParent, ICanister pCanister, SynchronizationContext pSynchronizationContext)
        {
            _DispenserParent = pDispenserParent;
            Canister = pCanister;
            if (pCanister?.Association != null && _DispenserParent?.AvailableColorants != null)
            {
                // Preselects the colorant whose code equals the canister's current one; with no
                // match nothing is selected and Save stays disabled until the operator picks one.
                _SelectedColorant = _DispenserParent.AvailableColorants.FirstOrDefault(myItem => myItem.ColorantCode == pCanister.Association.ColorantCode);
            }

            // Save runs before Result and the close request, so whoever handles the close finds
            // the association already written.
            SaveCommand = new BaseCommandRelay(() =>
            {
                Save();
                Result = true;
                OnCloseRequired();
            }, () => SelectedColorant != null, pSynchronizationContext);
            (SaveCommand as BaseCommandRelay).AddCanExecuteOnPropertyChanged(this, nameof(SelectedColorant));
        }

        public ICanister Canister { get; private set; }

        public IEnumerable<IColorantInfo> AvailableColorants
        {
            get { return _DispenserParent?.AvailableColorants; }
        }

        public IColorantInfo SelectedColorant
        {
            get { return _SelectedColorant; }
            set { if (value != _SelectedColorant) { _SelectedColorant = value; OnPropertyChanged("SelectedColorant"); } }
        }

        public ICommand SaveCommand { get; private set; }

        /// <summary>
        /// The null check repeats the command's condition, so a direct call with no colorant picked
        /// does nothing.
        /// </summary>
        public void Save()
        {
            if (SelectedColorant != null)
            {
                // ID, code, description and SW of the picked colorant all go into the association
                // before the canister is saved.
                Canister.Association.SetAssociation(SelectedColorant.ColorantID, SelectedColorant.ColorantCode, SelectedColorant.ColorantDescription, SelectedColorant.ColorantSW);
                Canister.Save(false, false, true);
            }
        }
    }
}
