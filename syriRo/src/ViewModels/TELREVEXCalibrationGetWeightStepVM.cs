/*
 * Gets a weight reading for a calibration step, either straight from the dispenser's calibration
 * scale or by waiting for the user to enter it. The constructor stores the dispenser and the test
 * flag, then Initialize sets grams as the unit, creates an empty steady-weight result, selects
 * Automatic mode and builds the commands. Start runs GetWeight on a background task. GetWeight
 * either reads a steady weight from a scale in continuous mode and closes with a result, or
 * switches to Manual mode, where the Ok and Cancel commands set the outcome. While waiting, each
 * change to the result's Weight property calls WeightInsertedRequiredAction.
 */
using System;
using System.Threading.Tasks;
using hDefaultScalePCL;
using hDispenserInterfaces;
using syriRo.Dispenser;
using hUnitConverter;
using hSharedStringsPCL.Properties;
using System.Windows.Input;
using System.ComponentModel;
using P = hSharedStringsPCL.Properties;

namespace syriRo.ViewModels
{
	public class TELREVEXCalibrationGetWeightStepVM : BaseCloseablePageVM<IBasePageVM, E_TELREVEXCalibrationGetWeightStepVMResult>
	{
		#region Constructors

		/// <summary>
		/// Defaults to the calibration path, so GetWeight tries the scale before falling back to
		/// manual entry.
		/// </summary>
		public TELREVEXCalibrationGetWeightStepVM(SAETPCPRev1Dispenser pDispenserParent) : this(pDispenserParent, false) { }
		public TELREVEXCalibrationGetWeightStepVM(SAETPCPRev1Dispenser pDispenserParent, bool pIsForDispensesTest)
		{
			_DispenserParent = pDispenserParent;
			_IsForDispensesTest = pIsForDispensesTest;

			// Runs during construction so that DetectedSteadyWeight and both commands exist before
			// Start or any binding. Initialize logs and rethrows, so a failure there makes
			// construction fail.
			Initialize();
		}

		#endregion

		#region Properties

		public String Message
		{
			get
			{
				switch (_Mode)
				{
					case E_TELREVEXCalibrationGetWeightMode.Automatic:
						return P.Resources.WaitingForSteadyWeight;
					case E_TELREVEXCalibrationGetWeightMode.Manual:
						return P.Resources.InsertScaleWeight;
				}

				// Reached only for Undefined mode, which Initialize replaces with Automatic
				// straight away.
				return "";
			}
		}

		public Boolean IsInManualMode { get { return Mode == E_TELREVEXCalibrationGetWeightMode.Manual; } }

		public IUnit WeightUnit { get { return _WeightUnit; } }

		public E_TELREVEXCalibrationGetWeightMode Mode
		{
			get { return _Mode; }

			internal set
			{
				if (value != _Mode)
				{
					_Mode = value;
					// Message, IsInManualMode and PopupTitle are all derived from _Mode, so each
					// change must notify them too, or bound views show stale text.
					OnPropertyChanged("Mode");
					OnPropertyChanged("Message");
					OnPropertyChanged("IsInManualMode");
					OnPropertyChanged("PopupTitle");
				}
			}
		}

		public IGetSteadyWeightResult DetectedSteadyWeight
		{
			get { return _DetectedSteadyWeight; }

			internal set
			{
				if (_DetectedSteadyWeight != value)
				{
					// Unsubscribes the old result before replacing it, so only the current
					// object's Weight changes reach the handler, including when GetWeight swaps in
					// the scale's result.
					if (_DetectedSteadyWeight != null)
					{
						_DetectedSteadyWeight.PropertyChanged -= _DetectedSteadyWeight_PropertyChanged;
					}

					_DetectedSteadyWeight = value;

					if (_DetectedSteadyWeight != null)
					{
						_DetectedSteadyWeight.PropertyChanged += _DetectedSteadyWeight_PropertyChanged;
					}

					OnPropertyChanged("DetectedSteadyWeight");
				}
			}
		}

		public Action WeightInsertedRequiredAction
		{
			get { return _WeightInsertedRequiredAction; }
			set
			{
				if (value != _WeightInsertedRequiredAction)
				{
					_WeightInsertedRequiredAction = value;
					OnPropertyChanged(nameof(WeightInsertedRequiredAction));
				}
			}
		}

		public override string PopupTitle
		{
			get
			{
				switch (Mode)
				{
					case E_TELREVEXCalibrationGetWeightMode.Manual:
						return P.Resources.OperationRequired;

					case E_TELREVEXCalibrationGetWeightMode.Undefined:
					case E_TELREVEXCalibrationGetWeightMode.Automatic:
					default:
						return P.Resources.OperationInProgress;
				}
			}
		}

		#endregion

		#region Public methods

		public void Start()
		{
			try
			{
				// GetWeight runs on a thread-pool thread, so its Mode and Result changes and
				// notifications come from off the caller's thread. The catch below only covers
				// creating and starting the task; exceptions rethrown inside GetWeight stay in the
				// task.
				var lWeightGetTask = new Task(GetWeight);
				lWeightGetTask.Start();
			}
			catch (Exception lEx)
			{
				_Log.Error("Runtime error", lEx);
			}
		}

		#endregion

		#region Non-public
		private void Initialize()
		{
			try
			{
				_WeightUnit = _DispenserParent.BaseUnits.GramsUnit;

				DetectedSteadyWeight = new GetSteadyWeightResult();
				Mode = E_TELREVEXCalibrationGetWeightMode.Automatic;

				InitializeCommands();
			}
			catch (Exception lEx)
			{
				_Log.Error("Runtime error", lEx);
				throw;
			}
		}

		private void GetWeight()
		{
			try
			{
				// Checks run in order: the test flag forces manual entry before the scale is
				// looked at, then a missing driver, then continuous mode, and any other scale mode
				// falls back to manual.
				if (_IsForDispensesTest)
				{
					Mode = E_TELREVEXCalibrationGetWeightMode.Manual;
				}
				else if (_DispenserParent.CalibrationScaleDrv == null)
				{
					_Log.Info("Unable to get weight directly from scale (CalibrationScale = null)");
					Mode = E_TELREVEXCalibrationGetWeightMode.Manual;
				}
				else if (_DispenserParent.CalibrationScaleDrv.ScaleMode == E_ScaleMode.Continuous)
				{
					if (_DispenserParent.CalibrationScaleDrv.ScaleStatus == E_ScaleStatus.DataError)
					{
						Result = E_TELREVEXCalibrationGetWeightStepVMResult.DataError;
					}
					else
					{
						DetectedSteadyWeight = _DispenserParent.CalibrationScaleDrv.GetCurrentSteadyWeight();
						// For example, a reading whose IsSteady is false gives Failed rather than
						// Ok.
						Result = DetectedSteadyWeight.IsSteady ? E_TELREVEXCalibrationGetWeightStepVMResult.Ok : E_TELREVEXCalibrationGetWeightStepVMResult.Failed;
					}

					// Both scale outcomes close the step at once; the manual branches instead wait
					// for OkCommand or CancelCommand.
					OnCloseRequired();
				}
				else
				{
					_Log.Info("Unable to get weight directly from scale (not connected)");
					Mode = E_TELREVEXCalibrationGetWeightMode.Manual;
				}
			}
			catch (Exception lEx)
			{
				_Log.Error("Runtime error", lEx);
				throw;
			}
		}
		#endregion

		#region Commands

		public ICommand OkCommand { get; set; }
		public ICommand CancelCommand { get; set; }

		private void InitializeCommands()
		{
			try
			{
				OkCommand = new BaseCommandRelay(
					() =>
					{
						// Marks the current result as accepted and sets Result before requesting
						// close, so whatever reads them on close sees the final outcome.
						DetectedSteadyWeight.IsSteady = true;
						Result = E_TELREVEXCalibrationGetWeightStepVMResult.Ok;
						OnCloseRequired();
					}
				);

				CancelCommand = new BaseCommandRelay(
					() =>
					{
						DetectedSteadyWeight.IsSteady = false;
						Result = E_TELREVEXCalibrationGetWeightStepVMResult.Failed;
						OnCloseRequired();
					}
				);
			}
			catch (Exception lEx)
			{
				_Log.Error("Runtime error", lEx);
			}
		}
		#endregion

		#region Events

		private void _DetectedSteadyWeight_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				// Only Weight changes count as user input; other property changes on the result
				// are ignored.
				if (e.PropertyName.Equals("Weight"))
				{
					VMsUtilities.InvokeAction(WeightInsertedRequiredAction);
				}
			}
			catch (Exception lEx)
			{
				_Log.Error("Runtime error", lEx);
			}
		}
		#endregion

		#region Fields

		private SAETPCPRev1Dispenser _DispenserParent;
		private Boolean _IsForDispensesTest;

		private IUnit _WeightUnit;
		private IGetSteadyWeightResult _DetectedSteadyWeight;
		private E_TELREVEXCalibrationGetWeightMode _Mode;
		private Action _WeightInsertedRequiredAction;

		#endregion
	}
}
