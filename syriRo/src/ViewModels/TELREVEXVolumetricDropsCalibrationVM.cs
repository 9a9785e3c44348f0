/*
 * Runs a volumetric drop calibration for one dispenser circuit as a chain of steps on a background
 * task. Start launches DoRunProcess. DoRunProcess first dispenses to recover suckback, then moves
 * CurrentStatus through InformOperator, Tare, Dispense, GetScaleWeight and ReportRequest, calling
 * WaitOne after each change before it reads that step's outcome from CurrentViewModel. Each status
 * change makes OnCurrentStatusChanged build the matching step view model, so the status must be
 * set before its result is read. The process stops at the first failed step; on success it turns
 * the steady weight and the operator's drop count into per-drop values and saves them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using hDispenserInterfaces;
using syriRo.Dispenser;
using syriRo.Protocol;
using hSharedStringsPCL;

namespace syriRo.ViewModels
{
	public class TELREVEXVolumetricDropsCalibrationVM : BasePageVMAndHost<E_TELREVEXCalibrationProcessStatus, E_TELREVEXVolumetricDropsCalibrationVMResult, IBasePageVM, E_TELREVEXVolumetricDropsCalibrationVMStatus>
	{
		#region Private fields
		/// <summary>
		/// Dispenser that runs the step view models, the suckback recovery dispense and the session
		/// log.
		/// </summary>
		private SAETPCPRev1Dispenser _DispenserParent;
		private TELREVEXCalibrationOptions _Options;
		private SynchronizationContext _SynchronizationContext;

		/// <summary>
		/// Filled step by step as results arrive, so dispense data or weight may be set even when a
		/// later step fails.
		/// </summary>
		private TELREVEXVolumetricDropsCalibrationResult _CalibrationResult;
		#endregion

		#region Constructor
		public TELREVEXVolumetricDropsCalibrationVM(
			SAETPCPRev1Dispenser pDispenserParent,
			TELREVEXCalibrationOptions pCalibrationOptions,
			SynchronizationContext pSynchronizationContext)
		{
			_DispenserParent = pDispenserParent;
			_Options = pCalibrationOptions;
			_SynchronizationContext = pSynchronizationContext;

			_CalibrationResult = new TELREVEXVolumetricDropsCalibrationResult();
		}
		#endregion

		#region Public properties
		public TELREVEXVolumetricDropsCalibrationResult CalibrationResult { get { return _CalibrationResult; } }
		#endregion

		#region Run process (private method)
		/// <summary>
		/// lResult stays Undefined, with no session recorded, when the process is entered with
		/// CurrentStatus already set.
		/// </summary>
		private void DoRunProcess()
		{
			var lResult = E_TELREVEXVolumetricDropsCalibrationVMResult.Undefined;

			try
			{
				_Log.InfoFormat("Circuit {0}: Volumetric drops calibration started", _Options.CircuitParent.Settings.Index + 1);

				if (CurrentStatus == E_TELREVEXVolumetricDropsCalibrationVMStatus.Undefined)
				{
					// Procedura di recupero suckback....
					this.RecoverSuckBackBeforeToStart();

					CurrentStatus = E_TELREVEXVolumetricDropsCalibrationVMStatus.InformOperator;
					// OnCurrentStatusChanged has already replaced CurrentViewModel by the time
					// WaitOne is called, so the cast below reads the step just created.
					WaitOne();

					// Every branch of this nested chain assigns exactly one result, and the first
					// non-success outcome decides it.
					if ((CurrentViewModel as TELREVEXVolumetricDropsCalibrationInformOperatorStepVM).Result == E_TELREVEXVolumetricDropsCalibrationInformOperatorStepVMResult.Proceed)
					{
						// step tara...
						CurrentStatus = E_TELREVEXVolumetricDropsCalibrationVMStatus.Tare;
						WaitOne();

						if ((CurrentViewModel as TELREVEXCalibrationTareStepVM).Result == E_TELREVEXCalibrationTareStepVMResult.Ok)
						{
							// step richiesta dosaggio
							CurrentStatus = E_TELREVEXVolumetricDropsCalibrationVMStatus.Dispense;
							WaitOne();

							var lCurrentDispenseStepViewModel = CurrentViewModel as TELREVEXVolumetricDropsCalibrationDispenseStepVM;
							var lDispenseResultOk = lCurrentDispenseStepViewModel.Result == E_TELREVEXVolumetricDropsCalibrationDispenseStepVMResult.Ok;

							// Stored before the Ok check, so a failed dispense still leaves its
							// data in CalibrationResult.
							_CalibrationResult.DispenseData = lCurrentDispenseStepViewModel.DispenseData;

							if (lDispenseResultOk)
							{
								// step lettura peso...
								CurrentStatus = E_TELREVEXVolumetricDropsCalibrationVMStatus.GetScaleWeight;
								WaitOne();

								// Stored before the IsSteady check, so an unsteady reading is kept
								// for inspection.
								_CalibrationResult.DetectedSteadyWeight = (CurrentViewModel as TELREVEXCalibrationGetWeightStepVM).DetectedSteadyWeight;

								if (_CalibrationResult.DetectedSteadyWeight.IsSteady)
								{
									// step report di richiesta numero gocce
									CurrentStatus = E_TELREVEXVolumetricDropsCalibrationVMStatus.ReportRequest;
									WaitOne();

									var lCurrentReportRequestStepViewModel = CurrentViewModel as TELREVEXVolumetricDropsCalibrationReportRequestStepVM;

									_CalibrationResult.DispensedDrops = lCurrentReportRequestStepViewModel.Drops;

									if (lCurrentReportRequestStepViewModel.Result == E_TELREVEXVolumetricDropsCalibrationReportRequestStepVMResult.Ok)
									{
										// Requiring at least one drop keeps both divisions below
										// from dividing by zero.
										if (_CalibrationResult.DispensedDrops > 0)
										{
											// calcolo calibrazione goccia...
											var lColorantSW = _Options.CircuitParent.ParentCanister.Association.ColorantSW;

											// A non-positive colorant SW is treated as 1, so the
											// weight is used directly as millilitres.
											if (lColorantSW <= 0)
												lColorantSW = 1;

											// Example: a steady weight of 2.4 with ColorantSW 1.2
											// and 20 drops gives 2.4 / 1.2 / 20 = 0.1 ml per drop.
											_Options.CircuitParent.CastedCalibration.DropCalibration.Ml = _CalibrationResult.DetectedSteadyWeight.Weight / lColorantSW / _CalibrationResult.DispensedDrops;
											// Steps per drop: with 1000 calibration steps and 20
											// drops this gives 1000 / 20 = 50.
											_Options.CircuitParent.CastedCalibration.DropCalibration.CalculatedSteps = _Options.CircuitParent.CastedCalibration.DropCalibration.CalibrationSteps / _CalibrationResult.DispensedDrops;
											// The suckback amount is recalculated only after the
											// new drop values are set, and everything is saved
											// last.
											_Options.CircuitParent.CastedCalibration.DropCalibration.LastCalibrationDateTime = DateTime.Now;

											// ricalcolo suckback...
											_Options.CircuitParent.CastedCalibration.SuckBack.CalculateAmount();

											// salvataggio...
											_Options.CircuitParent.CastedCalibration.Save();

											lResult = E_TELREVEXVolumetricDropsCalibrationVMResult.Completed;
										}
										else
										{
											_Log.Warn("Drops calibration failed: dispensed drops = 0");
											lResult = E_TELREVEXVolumetricDropsCalibrationVMResult.DispenseFailed;
										}
									}
									else
										lResult = E_TELREVEXVolumetricDropsCalibrationVMResult.DispensedDropsNumberInputAborted;
								}
								else
									lResult = E_TELREVEXVolumetricDropsCalibrationVMResult.GetSteadyWeightFailed;
							}
							else
								lResult = E_TELREVEXVolumetricDropsCalibrationVMResult.DispenseFailed;
						}
						else
							lResult = E_TELREVEXVolumetricDropsCalibrationVMResult.TareFailed;
					}
					else
						lResult = E_TELREVEXVolumetricDropsCalibrationVMResult.CountDropsRequestAborted;

					// Reached for every outcome except an exception, which skips the session entry
					// entirely.
					var lSessions = _DispenserParent.CalibrationSessions;

					var lSessionItem = new CalibrationSessionItem()
					{
						InvolvedCircuitIndex = _Options.CircuitParent.Settings.PumpIndex,								// indice del pompino 1...n
						InvolvedElement = E_CalibrationSessionInvolvedElement.DropCalibration,				// goccia
						InvolvedElementSpecificName = string.Format("{0} ({1})", hSharedStringsPCL.Properties.Resources.DropCalibration, SharedString.GetString(lResult.ToString())),			// stringa descrittiva
						Operation = lResult == E_TELREVEXVolumetricDropsCalibrationVMResult.Completed
							? E_CalibrationSessionExecutedOperation.Calibration
							: E_CalibrationSessionExecutedOperation.CalibrationFailed	// tipo operazione (sessione fallita o completata?)
					};

					lSessions.AddExecutedOperationInCurrentSession(lSessionItem);
				}
			}
			catch (Exception ex)
			{
				// Any exception inside the step chain or the session logging ends as RunTimeError.
				_Log.Error("Runtime error", ex);
				lResult = E_TELREVEXVolumetricDropsCalibrationVMResult.RunTimeError;
			}

			// Kept in its own try so a logging failure cannot stop Result from being set.
			try
			{
				_Log.InfoFormat("Circuit {0}: Volumetric drops calibration terminated (result = {1})", this._Options.CircuitParent.Settings.Index + 1, lResult);   
			}
			catch
			{}

			// Result is assigned last, after the session entry and the final log line.
			Result = lResult;
		}

		/// <summary>
		/// Dispenses twice the current suckback steps, converted to ml through
		/// TELREVEXDefault.DefaultVolumetricCalibration and rounded to three decimals. For example,
		/// 150 suckback steps give 300 divided by that default. Errors are logged and swallowed, so
		/// the calibration continues whatever happens here.
		/// </summary>
		private void RecoverSuckBackBeforeToStart()
		{
			try
			{
				var lParent = _Options.CircuitParent;

				var lDispensingCan = new TELREVEXCalibrationDispensingCan();

				var lDispensingCanItem = new TELREVEXCalibrationDispensingCanItem()
				{
					CurrentCalibrationCircuit = lParent,
					DispensingType = E_DispensingType.Volumetric,
					Amount =
					{
						RequiredAmount =
						{
							// dispenso doppio suckback perchè poi al successivo dosaggio viene ricalcolato...
							Ml = Math.Round((lParent.CastedCalibration.SuckBack.Steps*2d)/TELREVEXDefault.DefaultVolumetricCalibration, 3)
						}
					},
					ComponentInfo =
					{
						ColorantID = lParent.ParentCanister.Association.ColorantID,
						ColorantCode = lParent.ParentCanister.Association.ColorantCode
					}
				};

				lDispensingCan.Add(lDispensingCanItem);

				// A non-Ok result only logs a warning; the calibration steps run anyway.
				var lPrepareCanResult = _DispenserParent.PrepareCanToDispense(lDispensingCan, true, true, true);

				if (lPrepareCanResult == E_PrepareCanToDispenseResult.Ok)
				{
					// The control word of the first item is edited after preparation so this
					// recovery dispense itself adds no new suckback.
					var lTELREVEXVolumetricControlWord = lDispensingCan[0][0].DispenserCalibrationInfo as TELREVEXVolumetricCompControlWord;

					// do suckback minima...
					lTELREVEXVolumetricControlWord.SuckBackSpeedPerc = 0;
					lTELREVEXVolumetricControlWord.SuckBackSteps = 0;

					// The can is dispensed only after both suckback fields are zeroed.
					_DispenserParent.Commands.DispenseCan(lDispensingCan);
				}
				else
					_Log.WarnFormat("Prepare can to recover suckback failed (result = {0})", lPrepareCanResult);

			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}

		/// <summary>
		/// Returns as soon as the task is started; the outcome is available only through Result
		/// once DoRunProcess ends. The catch covers only creating and starting the task.
		/// </summary>
		public void Start()
		{
			try
			{
				var lTask = new Task(DoRunProcess);

				lTask.Start();
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
			}
		}
		#endregion

		#region IBasePageAndHostVM (override)
		/// <summary>
		/// A new empty list is returned on each read.
		/// </summary>
		public override System.Collections.Generic.IEnumerable<E_TELREVEXCalibrationProcessStatus> RelatedStatusList
		{
			get { return new List<E_TELREVEXCalibrationProcessStatus>(); }
		}

		/// <summary>
		/// Each status builds a fresh step view model with Parent set to this. Undefined leaves
		/// lViewModel null, which clears CurrentViewModel.
		/// </summary>
		protected override void OnCurrentStatusChanged()
		{
			try
			{
				IBasePageVM lViewModel = null;

				switch (CurrentStatus)
				{
					case E_TELREVEXVolumetricDropsCalibrationVMStatus.InformOperator:
						// The inform-operator step gets the synchronization context, like the
						// report-request step below, but no Start call afterwards.
						var lInformOperatorStepVMViewModel = new TELREVEXVolumetricDropsCalibrationInformOperatorStepVM(_SynchronizationContext);
						lInformOperatorStepVMViewModel.Parent = this;

						lViewModel = lInformOperatorStepVMViewModel;
						break;

					case E_TELREVEXVolumetricDropsCalibrationVMStatus.Tare:
						var lTareStepViewModel = new TELREVEXCalibrationTareStepVM(this._DispenserParent);
						lTareStepViewModel.Parent = this;

						lViewModel = lTareStepViewModel;
						break;

					case E_TELREVEXVolumetricDropsCalibrationVMStatus.Dispense:
						// The dispense step receives the circuit so it dispenses on the one being
						// calibrated.
						var lCurrentDispenseStepViewModel = new TELREVEXVolumetricDropsCalibrationDispenseStepVM(_DispenserParent, _Options.CircuitParent);
						lCurrentDispenseStepViewModel.Parent = this;

						lViewModel = lCurrentDispenseStepViewModel;
						break;

					case E_TELREVEXVolumetricDropsCalibrationVMStatus.GetScaleWeight:
						var lGetWeightStepViewModel = new TELREVEXCalibrationGetWeightStepVM(this._DispenserParent);
						lGetWeightStepViewModel.Parent = this;

						lViewModel = lGetWeightStepViewModel;
						break;

					case E_TELREVEXVolumetricDropsCalibrationVMStatus.ReportRequest:
						// The report-request step is where the operator's drop count comes from.
						var lReportRequestStepViewModel = new TELREVEXVolumetricDropsCalibrationReportRequestStepVM(_DispenserParent, _SynchronizationContext);
						lReportRequestStepViewModel.Parent = this;

						lViewModel = lReportRequestStepViewModel;
						break;

					case E_TELREVEXVolumetricDropsCalibrationVMStatus.Undefined:
						break;
				}

				CurrentViewModel = lViewModel;

				// Only the tare, dispense and weight steps are started here; the others are just
				// published as CurrentViewModel.
				if (CurrentViewModel != null)
				{
					if (CurrentViewModel is TELREVEXCalibrationTareStepVM)
					{
						var lCurrentViewModel = CurrentViewModel as TELREVEXCalibrationTareStepVM;

						lCurrentViewModel.Start();
					}
					else if (CurrentViewModel is TELREVEXVolumetricDropsCalibrationDispenseStepVM)
					{
						var lCurrentViewModel = CurrentViewModel as TELREVEXVolumetricDropsCalibrationDispenseStepVM;

						lCurrentViewModel.Start();
					}
					else if (CurrentViewModel is TELREVEXCalibrationGetWeightStepVM)
					{
						var lCurrentViewModel = CurrentViewModel as TELREVEXCalibrationGetWeightStepVM;

						lCurrentViewModel.Start();
					}
				}
			}
			catch (Exception ex)
			{
				// Errors while building or starting a step are logged and swallowed.
				_Log.Error("Runtime error", ex);
			}
		}
		#endregion
	}
}
