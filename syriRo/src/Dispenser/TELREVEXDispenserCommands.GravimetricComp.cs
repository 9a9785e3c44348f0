/*
 * Runs one gravimetric dispense on a single board. It prepares the dispense parameters, checks
 * that the board is idle, writes the parameters and each circuit's suck-back data, reserves and
 * optionally tares the scale, then sets the start flag in the command control word and polls the
 * board status until the dispense terminates, raises an alarm, is aborted or times out. Dispensed
 * grams come from the board report on success, or from a steady scale reading otherwise. Each can
 * item circuit then gets a status mapped from the result, the start flag is cleared, suck-back
 * runs and local dispensed totals are updated.
 */
#region Using directives

using System;
using hDispenserInterfaces;
using hDefaultScalePCL;
using System.Linq;
using System.Threading.Tasks;
using syriRo.Protocol;
using System.Collections.Generic;

#endregion

namespace syriRo.Dispenser {
	public partial class TELREVEXDispenserCommands : hDispenserCommands, IDisposable {

		#region DispenseGravimetricComp

		/// <summary>
		/// Dispense and execute gravimetric compensation. Before paramenter are wrote on device, and board status must be not VolumetricDispensing && not GravimetricDispensing
		/// </summary>		
		public async Task<E_DispenserOperationResult> DispenseGravimetricCompAsync( TELREVEXGravimetricDispensingItem pArgs ) {
			try {
				// The result starts as Generic, and the polling loop below runs only while it
				// stays Generic, so each exit from that loop must assign another value.
				// OperationResult is also set now, so callers see Generic if an exception escapes.
				E_DispenserOperationResult pRet = E_DispenserOperationResult.Generic;
				pArgs.OperationResult = pRet;
				if( pArgs.DispenseData == null ) {
					pArgs.PrepareDispenseData();
				}
				TELREVEXWriteGravimetricDispenseDataArgs pGravimetricDispenseData = pArgs.DispenseData;
				// When a separate BeginningDispenseData exists, it is the block written before the
				// start and its BoardIndex selects the board. DispenseData is held back for the
				// single rewrite during dispensing.
				if( pArgs.BeginningDispenseData != null ) {
					pGravimetricDispenseData = pArgs.BeginningDispenseData;
				}
				// Valves are set before the demo-mode check, so this also runs in demo mode.
				await SetRecirculationValvesBeforeGravimetricDispensingAsync( pArgs );
				_Log.Debug( string.Concat( "Dispense gravimetric comp (BoardIndex = ", pArgs.BoardIndex, ", DemoMode = ", _Parent.ConnectionSettings.IsDemoMode, "): Start" ) );
				if( _Parent.ConnectionSettings.IsDemoMode ) {
					pRet = E_DispenserOperationResult.DemoMode;
				}
				else {
					// Any speed left at zero is raised to 1 rpm before writing, so a LowSpeedRpm
					// of 0 goes to the board as 1.
					if( pGravimetricDispenseData.DropsSpeedRpm == 0 ) {
						pGravimetricDispenseData.DropsSpeedRpm = 1;
					}
					if( pGravimetricDispenseData.HighSpeedRpm == 0 ) {
						pGravimetricDispenseData.HighSpeedRpm = 1;
					}
					if( pGravimetricDispenseData.LowSpeedRpm == 0 ) {
						pGravimetricDispenseData.LowSpeedRpm = 1;
					}
					// DispenseData gets the same zero-to-1 rpm rule, because the polling loop may
					// write it to the board later.
					if( pArgs.BeginningDispenseData != null ) {
						if( pArgs.DispenseData.DropsSpeedRpm == 0 ) {
							pArgs.DispenseData.DropsSpeedRpm = 1;
						}
						if( pArgs.DispenseData.HighSpeedRpm == 0 ) {
							pArgs.DispenseData.HighSpeedRpm = 1;
						}
						if( pArgs.DispenseData.LowSpeedRpm == 0 ) {
							pArgs.DispenseData.LowSpeedRpm = 1;
						}
					}
					TELREVEXWriteCommandsControlWordArgs pCmdCW = (TELREVEXWriteCommandsControlWordArgs)CommandsCW.Childs[pGravimetricDispenseData.BoardIndex];
					// This request is added to the board's automatic refresh list and is removed
					// on the normal path after the dispense, or in the catch block if an exception
					// occurs while the scale is reserved.
					TELREVEXAutomaticRefreshRequest pAutomaticRefreshRequest = new TELREVEXAutomaticRefreshRequest() { IntervalMSec = _Parent.CastedDispenserFeatures.AutomaticRefreshIntervals.GeneralStatusDuringOperationIntervalMSec, RefreshOnceAsap = true };
					TELREVEXGetAllGeneralStatusResult pStatus = _Parent.Status.GeneralStatus.Childs[pGravimetricDispenseData.BoardIndex] as TELREVEXGetAllGeneralStatusResult;
					pStatus.AutomaticRefreshList.Add( pAutomaticRefreshRequest );
					// Waits for a fresh status for up to three refresh intervals, for example 600
					// ms when the interval is 200 ms. The result of the wait is not checked, so
					// the code continues with the latest status it has.
					await pStatus.WaitForNextRefreshAsync( 3 * pAutomaticRefreshRequest.IntervalMSec );
					// Continues only if the board reports no volumetric or gravimetric dispensing
					// and the control word has no start or abort flag set. Otherwise the result is
					// DemoMode.
					if( !( pStatus.LogicalStatus.VolumetricDispensing || pStatus.LogicalStatus.GravimetricDispensing || pCmdCW.GetFlag( E_TELREVEXCmdFlags.StartVolumetricDispense ) || pCmdCW.GetFlag( E_TELREVEXCmdFlags.StartGravimetricDispense ) || pCmdCW.GetFlag( E_TELREVEXCmdFlags.AbortSW ) ) ) {
						// The pump step and speed counters are reset before the new dispense.
						await ( _Parent.Status.PumpsStatus.Childs[pGravimetricDispenseData.BoardIndex] as TELREVEXGetPumpStepsAndSpeedResult ).ResetAllAsync( true );
						// The main parameters are written first, then each circuit's suck-back
						// data. The loop stops at the first failed write, and pCmdResult then
						// carries that failure, which gives BoardCommunicationError.
						ISAETCmdResult pCmdResult = _Parent.BoardCmdDrv.WriteArea( pGravimetricDispenseData );
						if( pCmdResult.CmdExecuted ) {
							foreach( TELREVEXGravimetricDispensingItemCircuit pItem in pArgs ) {
								pCmdResult = _Parent.BoardCmdDrv.WriteArea( pItem.SuckBackDataArgs );
								if( !pCmdResult.CmdExecuted ) {
									break;
								}
							}
						}
						if( pCmdResult.CmdExecuted ) {
							// The can sensor and cap checks use the status that was refreshed
							// above, and they give CanNotPresent or CapOpened when they fail.
							if( pStatus.LogicalStatus.CanSensorDispenseEnable ) {
								if( pStatus.LogicalStatus.CapOpenedDispenseEnable ) {
									ScaleReservation pScaleReservation = new ScaleReservation { ReservationType = ScaleReservation.E_ScaleReservationType.BoardConnection, SingleBoardGravimetricDispensingItem = pArgs };
									// The finally block releases the reservation after it has been
									// granted, whether the dispense succeeds or throws.
									if( _Parent.DispenseScaleReservationService.ConnectForNewReservation( pScaleReservation ) ) {
										try {
										// If TareBeforeDispense is false, pTareResult starts as
										// true and no tare is done. Otherwise the tare must return
										// Ok, or the result is ScaleTareTimeOut.
										Boolean pTareResult = !pArgs.TareBeforeDispense;
										if( !pTareResult )
											pTareResult = await _Parent.DispenseScaleReservationService.ScaleDrv.TareAsync() == E_TareResult.Ok;
										if( pTareResult ) {
											// A single timestamp marks the start of every circuit.
											// It is also the base for the elapsed milliseconds
											// passed to the parameter-update check.
											DateTime pDispenseStarted = DateTime.Now;
											foreach( TELREVEXGravimetricDispensingItemCircuit pItem in pArgs ) {
												pItem.ParentDispensingCanItemCircuit.CanItemStatus = E_DispensingCanItemStatus.Started;
												pItem.ParentDispensingCanItemCircuit.StartedDateTime = pDispenseStarted;
											}
											// If writing the start flag does not execute, the code
											// skips polling and sets the result to
											// BoardCommunicationError.
											pCmdCW.SetFlag( E_TELREVEXCmdFlags.StartGravimetricDispense, true );
											await pCmdCW.WriteOnDeviceAsync();
											if( pCmdCW.CmdExecuted ) {
												// Parameters are rewritten on the board at most
												// once, and only when a separate
												// BeginningDispenseData was written first. The flag
												// is cleared at the first refresh that finds the
												// update conditions met, once the write is tried.
												Boolean pDispensing = pArgs.BeginningDispenseData != null;
												// Each pass waits up to three refresh intervals for
												// a new logical status, and a missed refresh gives
												// TimedOut. The checks run in a fixed order:
												// termination wins over blocking alarms, and alarms
												// win over an abort.
												while( pRet == E_DispenserOperationResult.Generic ) {
													if( await pStatus.LogicalStatus.WaitForNextRefreshAsync( 3 * pAutomaticRefreshRequest.IntervalMSec ) ) {
														if( pStatus.LogicalStatus.GetFlag( pGravimetricDispenseData.BoardIndex, E_TELREVEXStatusFlags.DispenseTerminated ) ) {
															pRet = E_DispenserOperationResult.Ok;
														}
														else if( pStatus.LogicalStatus.CumulativeBlockingAlarms ) {
															pRet = E_DispenserOperationResult.BoardError;
														}
														else if( pCmdCW.GetFlag( E_TELREVEXCmdFlags.AbortSW ) || !pCmdCW.GetFlag( E_TELREVEXCmdFlags.StartGravimetricDispense ) ) {
															pRet = E_DispenserOperationResult.OperationAbortedExternally;
														}
														else if( pDispensing ) {
															// The current scale weight and the elapsed time
															// decide when DispenseData replaces the beginning
															// parameters. A failed write is only logged, and
															// pDispensing is cleared anyway, so no second
															// attempt is made.
															if( pArgs.AreDispensingConditionOkForUpdateParametersOnBoard( _Parent.DispenseScaleReservationService.ScaleDrv.CurrentScaleWeight, ( DateTime.Now - pDispenseStarted ).TotalMilliseconds ) ) {
																if( !_Parent.BoardCmdDrv.WriteArea( pArgs.DispenseData ).CmdExecuted ) {
																	_Log.WarnFormat( "Unable to update IncreaseTimeOutDsec values on board {0}", pArgs.DispenseData.BoardIndex );
																}
																pDispensing = false;
															}
														}
													}
													else {
														pRet = E_DispenserOperationResult.TimedOut;
													}
												}
												// When this is true, the dispensed grams are taken
												// from a steady scale reading instead of the board
												// report. That happens when the result is not Ok or
												// when the report read fails.
												Boolean pReadReportRet = false;
												if( pRet == E_DispenserOperationResult.Ok ) {
													TELREVEXGetGravimetricDispenseReportResult pBoardReport = new TELREVEXGetGravimetricDispenseReportResult { BoardIndex = pGravimetricDispenseData.BoardIndex };
													if( _Parent.BoardCmdDrv.ReadArea( pBoardReport ).CmdExecuted ) {
														// The anomaly flag is copied from the current
														// logical status into the report before it is stored
														// on pArgs.
														pBoardReport.AnomalyDuringDispense = pStatus.LogicalStatus.GetFlag( E_TELREVEXStatusFlags.GravimetricReportNotOkForCombined );
														pArgs.SetReportRead( pBoardReport );
														foreach( TELREVEXGravimetricDispensingItemCircuit pItem in pArgs ) {
															// The board's total weight is converted to grams
															// using each circuit's own scale digits. Every
															// circuit receives the same total weight.
															Double pWeight = TELREVEXDefault.ConvertBoardWeightToG( pBoardReport.TotalWeight, pItem.ExpectedAmount.ScaleWeightDigits );
															if( pItem != null && pItem.ParentDispensingCanItemCircuit != null ) {
																pItem.ParentDispensingCanItemCircuit.Amount.DispensedAmount.G = pItem.ExpectedAmount.GetDispensedAmountG( pWeight );
															}
														}
													}
													else {
														pReadReportRet = true;
													}
												}
												else {
													pReadReportRet = true;
												}
												if( pReadReportRet ) {
													try {
														// If no steady weight can be read, the exception is
														// logged and each DispensedAmount.G keeps its
														// previous value.
														IGetSteadyWeightResult pResult = await _Parent.DispenseScaleReservationService.ScaleDrv.GetCurrentSteadyWeightAsync();
														foreach( TELREVEXGravimetricDispensingItemCircuit pItem in pArgs ) {
															Double pWeight = pResult.Weight;
															if( pItem != null && pItem.ParentDispensingCanItemCircuit != null ) {
																pItem.ParentDispensingCanItemCircuit.Amount.DispensedAmount.G = pItem.ExpectedAmount.GetDispensedAmountG( pWeight );
															}
														}
													}
													catch( Exception pE ) {
														_Log.Error( "Cannot read a steady weight from scale, the latest read value will be kept", pE );
													}
												}
											}
											else {
												pRet = E_DispenserOperationResult.BoardCommunicationError;
											}
											// TerminatedDateTime is set only when it is earlier
											// than StartedDateTime, so a termination time already
											// recorded after the start is kept.
											DateTime pTermineted = DateTime.Now;
											foreach( IDispensingCanItemCircuit pItem in from myItem in pArgs select myItem.ParentDispensingCanItemCircuit ) {
												if( pItem.TerminatedDateTime < pItem.StartedDateTime ) {
													pItem.TerminatedDateTime = pTermineted;
												}
												// Maps the operation result to the item status. For
												// BoardError the alarms refine the status in order:
												// a can sensor error, then an open cap, then no
												// weight increase. Results not listed leave the
												// status unchanged.
												switch( pRet ) {
													case E_DispenserOperationResult.Ok:
														pItem.CanItemStatus = E_DispensingCanItemStatus.TerminatedOk;
														break;
													case E_DispenserOperationResult.OperationAbortedExternally:
														pItem.CanItemStatus = E_DispensingCanItemStatus.OperationAbortedExternally;
														break;
													case E_DispenserOperationResult.DemoMode:
														pItem.CanItemStatus = E_DispensingCanItemStatus.Ready;
														break;
													case E_DispenserOperationResult.CapOpened:
														pItem.CanItemStatus = E_DispensingCanItemStatus.CapOpened;
														break;
													case E_DispenserOperationResult.CanNotPresent:
														pItem.CanItemStatus = E_DispensingCanItemStatus.CanNotPresent;
														break;
													case E_DispenserOperationResult.BoardError:
														if( pStatus.Alarms.GetFlag( E_TELREVEXAlarmFlags.CanSensorErrorDuringDispense ) ) {
															pItem.CanItemStatus = E_DispensingCanItemStatus.CanNotPresent;
														}
														else if( pStatus.Alarms.GetFlag( E_TELREVEXAlarmFlags.CapOpenErrorDuringDispense ) ) {
															pItem.CanItemStatus = E_DispensingCanItemStatus.CapOpened;
														}
														else if( pStatus.Alarms.GetFlag( E_TELREVEXAlarmFlags.NoWeightIncreasingDuringGravimetricDispense ) ) {
															pItem.CanItemStatus = E_DispensingCanItemStatus.NoWeightIncreasingDuringGravimetricDispense;
														}
														else {
															pItem.CanItemStatus = E_DispensingCanItemStatus.BoardError;
														}
														break;
													case E_DispenserOperationResult.ReservedByAnotherSource:
														pItem.CanItemStatus = E_DispensingCanItemStatus.ReservedByAnotherSource;
														break;
													case E_DispenserOperationResult.ScaleTareTimeOut:
														pItem.CanItemStatus = E_DispensingCanItemStatus.ScaleTareTimeOut;
														break;
													case E_DispenserOperationResult.TimeoutOpenCap:
														pItem.CanItemStatus = E_DispensingCanItemStatus.BoardError;
														break;
													case E_DispenserOperationResult.NotSupported:
														pItem.CanItemStatus = E_DispensingCanItemStatus.Generic;
														break;
													case E_DispenserOperationResult.TimedOut:
														pItem.CanItemStatus = E_DispensingCanItemStatus.TimedOut;
														break;
													case E_DispenserOperationResult.BoardCommunicationError:
														pItem.CanItemStatus = E_DispensingCanItemStatus.BoardCommunicationError;
														break;
													case E_DispenserOperationResult.Canceled:
														pItem.CanItemStatus = E_DispensingCanItemStatus.Canceled;
														break;
													case E_DispenserOperationResult.Generic:
														pItem.CanItemStatus = E_DispensingCanItemStatus.Generic;
														break;
												}
											}
											// The start flag is cleared on the board after the
											// statuses are set. Suck-back then runs with the final
											// result.
											pCmdCW.SetFlag( pGravimetricDispenseData.BoardIndex, E_TELREVEXCmdFlags.StartGravimetricDispense, false );
											await pCmdCW.WriteOnDeviceAsync();
											await PerformSuckbackIfNeeded( pArgs, pRet );
										}
										else {
											pRet = E_DispenserOperationResult.ScaleTareTimeOut;
										}
										}
										catch {
											// On an exception, the refresh request is removed and
											// the start flag is cleared on the board, with any
											// write failure only logged. The exception is then
											// rethrown, and the finally block still releases the
											// scale reservation.
											pStatus.AutomaticRefreshList.Remove( pAutomaticRefreshRequest );
											pCmdCW.SetFlag( pGravimetricDispenseData.BoardIndex, E_TELREVEXCmdFlags.StartGravimetricDispense, false );
											try {
												await pCmdCW.WriteOnDeviceAsync();
											}
											catch( Exception pWriteE ) {
												_Log.Error( "Unable to reset start gravimetric dispense flag on board", pWriteE );
											}
											throw;
										}
										finally {
										_Parent.DispenseScaleReservationService.RemoveReservation( pScaleReservation );
										}
									}
									else {
										pRet = E_DispenserOperationResult.ReservedByAnotherSource;
									}
									pScaleReservation = null;
								}
								else {
									pRet = E_DispenserOperationResult.CapOpened;
								}
							}
							else {
								pRet = E_DispenserOperationResult.CanNotPresent;
							}
						}
						else {
							pRet = E_DispenserOperationResult.BoardCommunicationError;
						}
						// Stops the extra status refreshing once the dispense attempt is over on
						// the normal path.
						pStatus.AutomaticRefreshList.Remove( pAutomaticRefreshRequest );
						pCmdCW = null;
						pAutomaticRefreshRequest = null;
						pStatus = null;
					}
					else {
						pRet = E_DispenserOperationResult.DemoMode;
					}
				}
				// Local dispensed totals are updated only for circuits with a parent item, an
				// amount, and a status other than Ready or ReadyButBottleRemoved. Steps come from
				// the board report only when this circuit's report was read, and are 0 otherwise.
				foreach( TELREVEXGravimetricDispensingItemCircuit pCircuit in pArgs ) {
					if( pCircuit.ParentDispensingCanItemCircuit != null && pCircuit.ParentDispensingCanItemCircuit.CanItemStatus != E_DispensingCanItemStatus.Ready && pCircuit.ParentDispensingCanItemCircuit.CanItemStatus != E_DispensingCanItemStatus.ReadyButBottleRemoved && pCircuit.ParentDispensingCanItemCircuit.Amount != null ) {
						UInt32 pSteps = 0;
						if( pCircuit.ReportRead && pArgs.BoardReport != null ) {
							pSteps = pArgs.BoardReport.TotalSteps;
						}
						pCircuit.ParentDispensingCanItemCircuit.Circuit.LocalData.HasDispensed( pCircuit.ParentDispensingCanItemCircuit.Amount.DispensedAmount.Ml, pCircuit.ParentDispensingCanItemCircuit.Amount.DispensedAmount.G, pSteps );
					}
				}
				if( pRet == E_DispenserOperationResult.Ok ) {
					_Log.Debug( string.Concat( "Dispense gravimetric comp (BoardIndex = ", pArgs.BoardIndex, ", DemoMode = ", _Parent.ConnectionSettings.IsDemoMode, "): Result = Ok" ) );
				}
				else {
					_Log.Warn( string.Concat( "Dispense gravimetric comp (BoardIndex = ", pArgs.BoardIndex, ", DemoMode = ", _Parent.ConnectionSettings.IsDemoMode, "): Result = ", pRet ) );
				}
				// The final result is stored on pArgs as well as returned, so callers holding the
				// item can read it.
				pArgs.OperationResult = pRet;
				return pRet;
			}
			catch( Exception pE ) {
				// Any exception is logged and rethrown unchanged. Cleanup here covers only what
				// the inner catch already handled.
				_Log.Error( "Runtime error", pE );
				throw;
			}
		}

		#endregion
	}
}
