/*
 * Builds the parameters for a weight-controlled dispense and suck-back on one pump board from a
 * formula component and the driver's calibration data. A constructor stores the formula component,
 * and CalculateData is then called with the driver. It reads the circuit's calibration, volumetric
 * thresholds and scale settings, and fills GravimetricDispenseData, SuckBackData and
 * IsDispensable. It plans a fast ramp phase and a slower drop phase, each with its own speed and
 * stop weight. When the expected overshoot of a phase exceeds the requested grams, it merges or
 * drops that phase.
 */
using VelvoVex;
using hDispenserInterfaces;
using velveVex;
using System;
using System.Collections.Generic;

namespace TelbeLia
{
    [Serializable]
	public class PCPGetGravimetricCalibrationResult
	{
		/// <summary>
		/// Stays false unless CalculateData completes and the requested grams exceed the minimum
		/// dose it derived.
		/// </summary>
		public bool IsDispensable;

		public DispensingFormulaComp FormulaComp = new DispensingFormulaComp();

		public PCPWriteGravimetricDispenseDataArgs GravimetricDispenseData = new PCPWriteGravimetricDispenseDataArgs();

		public PCPWriteGravimetricSuckBackDataArgs SuckBackData = new PCPWriteGravimetricSuckBackDataArgs();

		public PCPGetGravimetricCalibrationResult()
			: this(new DispensingFormulaComp())
		{
		}

		public PCPGetGravimetricCalibrationResult(int pCircuit)
			: this(new DispensingFormulaComp(pCircuit))
		{
		}

		/// <summary>
		/// Builds the formula component for a circuit and a requested gram amount.
		/// </summary>
		public PCPGetGravimetricCalibrationResult(int pCircuit, double pReqG)
			: this(new DispensingFormulaComp(pCircuit, pReqG, true))
		{
		}

		private void InitClass()
		{
			FormulaComp.DispensingType = E_DispensingType.Gravimetric;
		}

		public PCPGetGravimetricCalibrationResult(DispensingFormulaComp pFormulaComp)
		{
			InitClass();
			FormulaComp = pFormulaComp;
		}

		/// <summary>
		/// Fills both argument objects from FormulaComp and the driver's calibration. FormulaComp
		/// is changed in place: Sw gets a default and MaximumTolerance may be filled in.
		/// </summary>
		public void CalculateData(GARDENIADispenser pDrv)
		{
			try
			{
				IsDispensable = false;
				GARDENIABoardIndexCircuits GARDENIABoardIndex = new GARDENIABoardIndexCircuits(FormulaComp.Circuit);
				GravimetricDispenseData.BoardIndex = GARDENIABoardIndex.BoardIndex;
				SuckBackData.BoardIndex = GARDENIABoardIndex.BoardIndex;
				List<GARDENIABoardIndexCircuits> SecondaryPumps = null;
				int pumpsOnBoard = 1;
				// A specific weight of zero or less would make every gram figure derived from
				// millilitres zero or negative, so 1.0 is used instead.
				if (FormulaComp.Sw <= 0.0)
				{
					FormulaComp.Sw = 1.0;
				}
				// Other canisters whose circuits share the primary's board count as extra pumps,
				// and their tails are later added to the expected overshoot.
				if(FormulaComp.IsMultiCanister)
				{
					for (int i = 0; i < FormulaComp.CanisterList.Count; i++)
					{
						GARDENIABoardIndexCircuits GARDENIABoardIndexCandidate = new GARDENIABoardIndexCircuits(((List<DispensingCanister>)FormulaComp.CanisterList)[i].Circuit);
						if (GARDENIABoardIndexCandidate.BoardIndex == GARDENIABoardIndex.BoardIndex && GARDENIABoardIndexCandidate.Circuit != FormulaComp.Circuit)
						{
							pumpsOnBoard++;
							if (SecondaryPumps == null)
							{
								SecondaryPumps = new List<GARDENIABoardIndexCircuits>();
							}
							SecondaryPumps.Add(GARDENIABoardIndexCandidate);
						}
					}
				}
				GravimetricDispenseData = new PCPWriteGravimetricDispenseDataArgs(GARDENIABoardIndex.BoardIndex);
				GARDENIACalibrationData Calibration = pDrv.Calibration.GetItemFromCircuit(GARDENIABoardIndex.Circuit);
				// Tolerance falls back from the formula to the circuit calibration, then to a
				// default DispensingTolerance.
				if (FormulaComp.MaximumTolerance == null)
				{
					if (Calibration.MaximumTolerance != null)
					{
						FormulaComp.MaximumTolerance = Calibration.MaximumTolerance;
					}
					else
					{
						FormulaComp.MaximumTolerance = new DispensingTolerance();
					}
				}
				double DispensingTolerance = FormulaComp.MaximumTolerance.GetToleranceG(FormulaComp.ReqG);
				double TotalWeight = FormulaComp.ReqG;
				// When the tolerance is wide, the drop targets aim at the middle of the band. For
				// example, with a tolerance of 1.0 g and Physical of 0.2, 1.0 > 0.8, so drop
				// targets use ReqG + 0.5. TotalWeight sent to the device still uses ReqG.
				if (DispensingTolerance > FormulaComp.MaximumTolerance.Physical * 4.0)
				{
					TotalWeight += DispensingTolerance / 2.0;
				}
				GravimetricDispenseData.SetPrimaryPump(GARDENIABoardIndex.PumpNumberOnBoard - 1);
				GravimetricDispenseData.TotalWeight = (uint)GARDENIADefault.ConvertGramsToTELREVEXDeviceWeight(FormulaComp.ReqG);
				// The lower acceptance limit is clamped at zero so a tolerance larger than the
				// request cannot go negative.
				GravimetricDispenseData.ToleratedWeigh = (uint)GARDENIADefault.ConvertGramsToTELREVEXDeviceWeight(Math.Max(FormulaComp.ReqG - DispensingTolerance, 0.0));
				bool ShouldStartDrops = true;
				int Index = Calibration.VolumetricThresholds.GetIndexFromML(FormulaComp.ReqMl);
				bool IsFound = false;
				GARDENIAVolumetricThresholdData VolumetricThresholdData = null;
				double TailTotal = 0.0;
				// Searches downward from the threshold matching the requested volume. It takes the
				// first threshold whose tail times security factor is below ReqG. Index 0 is not
				// checked by this loop.
				for (int i = Index; i > 0 && !IsFound; i--)
				{
					VolumetricThresholdData = Calibration.VolumetricThresholds[i];
					if (FormulaComp.ReqG > VolumetricThresholdData.GravimetricCalibrationData.Tail * VolumetricThresholdData.GravimetricCalibrationData.SecurityFactor)
					{
						Index = i;
						IsFound = true;
					}
				}
				if (IsFound)
				{
					TailTotal = 0.0;
					// The tail is the weight still expected to arrive after the pump stops. The
					// fast phase must stop early by the sum of the tails of all pumps on the
					// board.
					TailTotal += VolumetricThresholdData.GravimetricCalibrationData.Tail * VolumetricThresholdData.GravimetricCalibrationData.SecurityFactor;
					GravimetricDispenseData.HighSpeedIncreaseMinWeight = GARDENIADefault.ConvertGramsToTELREVEXDeviceWeight(VolumetricThresholdData.GravimetricCalibrationData.IncreaseMinML * FormulaComp.Sw);
					GravimetricDispenseData.HighSpeedIncreaseTimeOutSec = VolumetricThresholdData.GravimetricCalibrationData.IncreaseTimeOutSec;
					// Speeds are percentages of MaxSpeed. For example, a MaxSpeed of 1000 and a
					// SpeedPerc of 35 give 350.
					GravimetricDispenseData.StartSpeed = (int)Math.Round((double)GARDENIADefault.MaxSpeed * VolumetricThresholdData.SpeedPerc / 100.0);

					// SecondaryPumps is non-null here because pumpsOnBoard only rises when a pump
					// is added.
					if (pumpsOnBoard > 1)
					{
						for (int i = 0; i < SecondaryPumps.Count; i++)
						{
							GravimetricDispenseData.SetSecondaryPump(SecondaryPumps[i].PumpNumberOnBoard - 1);
							VolumetricThresholdData = pDrv.Calibration.GetItemFromCircuit(SecondaryPumps[i].Circuit).VolumetricThresholds.GetThresholdFromML(FormulaComp.ReqMl);
							TailTotal += VolumetricThresholdData.GravimetricCalibrationData.Tail * VolumetricThresholdData.GravimetricCalibrationData.SecurityFactor;
						}
					}
					// If the combined tails exceed the request, the fast phase cannot stop in time
					// and is cancelled.
					if (TailTotal > FormulaComp.ReqG)
					{
						IsFound = false;
					}
					else
					{
						GravimetricDispenseData.StartRampWeight = (uint)GARDENIADefault.ConvertGramsToTELREVEXDeviceWeight(FormulaComp.ReqG - TailTotal);
						GravimetricDispenseData.StopRampWeight = GravimetricDispenseData.StartRampWeight;
					}
				}
				else
				{
					IsFound = false;
				}
				// Threshold 0 is the default for the slow phase. Automatic mode replaces it with
				// the highest threshold below Index whose tail fits within the tolerance divided
				// by the selector factor.
				GARDENIAVolumetricThresholdData VolumetricThresholdData2 = Calibration.VolumetricThresholds[0];
				if (Calibration.GravimetricCalibrationData.LowSpeedSelectionMode == GARDENIAGravimetricCalibrationData.E_LowSpeedSelectionMode.AutomaticMode)
				{
					bool Done = false;
					double DispensingToleranceInRange = DispensingTolerance / Calibration.GravimetricCalibrationData.LowSpeedThresholdSelectorFactor;
					for (int i = Index - 1; i > 0 && !Done; i--)
					{
						GARDENIAVolumetricThresholdData VolumetricThresholdData3 = Calibration.VolumetricThresholds[i];
						if (VolumetricThresholdData3.GravimetricCalibrationData.Tail <= DispensingToleranceInRange)
						{
							Done = true;
							VolumetricThresholdData2 = VolumetricThresholdData3;
						}
					}
				}
				TailTotal = VolumetricThresholdData2.GravimetricCalibrationData.Tail * VolumetricThresholdData2.GravimetricCalibrationData.SecurityFactor;
				// If even the slow phase's tail exceeds the request, the dispense falls back to
				// drops only.
				if (TailTotal > FormulaComp.ReqG)
				{
					ShouldStartDrops = false;
					IsFound = false;
				}
				else
				{
					GravimetricDispenseData.StartDropsWeight = (uint)GARDENIADefault.ConvertGramsToTELREVEXDeviceWeight(TotalWeight - TailTotal);
					GravimetricDispenseData.LowSpeedIncreaseMinWeight = GARDENIADefault.ConvertGramsToTELREVEXDeviceWeight(VolumetricThresholdData2.GravimetricCalibrationData.IncreaseMinML * FormulaComp.Sw);
					GravimetricDispenseData.LowSpeedIncreaseTimeOutSec = VolumetricThresholdData2.GravimetricCalibrationData.IncreaseTimeOutSec;
					GravimetricDispenseData.StopRampSpeed = (int)Math.Round((double)GARDENIADefault.MaxSpeed * VolumetricThresholdData2.SpeedPerc / 100.0);
					// With ramping enabled, the fast phase slows down between StartRampWeight and
					// StopRampWeight. The stop point subtracts the slow tail times the ramp factor
					// once for each pump on the board.
					if (IsFound && VolumetricThresholdData.GravimetricCalibrationData.IsRampEnabled)
					{
						GravimetricDispenseData.StopRampWeight = (uint)GARDENIADefault.ConvertGramsToTELREVEXDeviceWeight(TotalWeight - VolumetricThresholdData2.GravimetricCalibrationData.Tail * VolumetricThresholdData2.GravimetricCalibrationData.RampSecurityFactor * (double)pumpsOnBoard);
					}
				}
				GravimetricDispenseData.DropSpeed = (int)Math.Round((double)GARDENIADefault.MaxSpeed * Calibration.GravimetricCalibrationData.SpeedPerc / 100.0);
				// Diff is how many drops fit inside the tolerance, scaled by the selector factor
				// and floored at 1. For example, 0.2 g / (0.05 ml × Sw 1) / 2 gives 2. That
				// doubles DropStepsMin, capped at DropStepsMax, and halves TimeOffMax, floored at
				// TimeOffMin.
				double Diff = DispensingTolerance / (Calibration.OneDropMl * FormulaComp.Sw) / Calibration.GravimetricCalibrationData.MinMaxSelectorFactor;
				if (Diff <= 1.0)
				{
					Diff = 1.0;
				}
				GravimetricDispenseData.DropSteadyWeightNeededThreshold = Math.Max(GARDENIADefault.ConvertGramsToTELREVEXDeviceWeight(TotalWeight - Calibration.GravimetricCalibrationData.WaitForSteadyWeightSecurityMl * FormulaComp.Sw), 0);
				GravimetricDispenseData.DropMinSteps = (int)((double)Calibration.GravimetricCalibrationData.DropStepsMin * Diff);
				if (GravimetricDispenseData.DropMinSteps > (int)Calibration.GravimetricCalibrationData.DropStepsMax)
				{
					GravimetricDispenseData.DropMinSteps = (int)Calibration.GravimetricCalibrationData.DropStepsMax;
				}
				GravimetricDispenseData.DropWaitingTime = (int)((double)Calibration.GravimetricCalibrationData.TimeOffMax / Diff);
				if (GravimetricDispenseData.DropWaitingTime < (int)Calibration.GravimetricCalibrationData.TimeOffMin)
				{
					GravimetricDispenseData.DropWaitingTime = (int)Calibration.GravimetricCalibrationData.TimeOffMin;
				}
				SuckBackData.SuckBackSpeed = (int)Math.Round((double)GARDENIADefault.MaxSpeed * Calibration.SuckBackSpeedPerc / 100.0);
				SuckBackData.SuckBackSteps = Calibration.SuckBackSteps;
				SuckBackData.SuckBackWaitingTime = VolumetricThresholdData2.SuckBackWaitingTimeMSec;
				// In drop-only mode every phase runs at drop speed with zero switch weights. The
				// 1000-second increase timeouts keep the speed increase from firing.
				if (!ShouldStartDrops)
				{
					GravimetricDispenseData.StartSpeed = GravimetricDispenseData.DropSpeed;
					GravimetricDispenseData.HighSpeedIncreaseMinWeight = 0;
					GravimetricDispenseData.HighSpeedIncreaseTimeOutSec = 1000;
					GravimetricDispenseData.StartRampWeight = 0u;
					GravimetricDispenseData.StopRampWeight = 0u;
					GravimetricDispenseData.StartDropsWeight = 0u;
					GravimetricDispenseData.LowSpeedIncreaseMinWeight = 0;
					GravimetricDispenseData.LowSpeedIncreaseTimeOutSec = 1000;
					GravimetricDispenseData.StopRampSpeed = GravimetricDispenseData.DropSpeed;
				}
				else if (!IsFound)
				{
					GravimetricDispenseData.StartSpeed = GravimetricDispenseData.StopRampSpeed;
					GravimetricDispenseData.HighSpeedIncreaseMinWeight = 0;
					GravimetricDispenseData.HighSpeedIncreaseTimeOutSec = 1000;
					GravimetricDispenseData.StartRampWeight = 0u;
					GravimetricDispenseData.StopRampWeight = 0u;
				}
				// The minimum dose is half the tolerance. With the Silver scale mode, it is also
				// at least half a scale digit, e.g. 0.0005 g for 3 digits.
				double MinG = DispensingTolerance / 2.0;
				if (pDrv.ScaleDrv != null && pDrv.ScaleDrv.ScaleMode == hDefaultScalePCL.E_ScaleMode.Silver)
				{
					try
					{
						double ScaleResolution = Math.Pow(10.0, -pDrv.ScaleDrv.ScaleDigits);
						MinG = Math.Max(MinG, ScaleResolution / 2.0);
					}
					catch
					{
					}
				}
				IsDispensable = (FormulaComp.ReqG > MinG);
				// Validation runs after all fields are set, including the fallback overrides
				// above.
				GravimetricDispenseData.ValidateData();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
}
