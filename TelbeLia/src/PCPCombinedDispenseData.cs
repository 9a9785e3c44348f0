/*
 * Turns a weighed dispense into motor step lists for PCPCombinedVolumetricData. The constructors
 * fill either gravimetric inputs (calibration, device report, dispense args, canisters) or
 * weight-control inputs (first- and second-step volumetric calibration), and the flag set by the
 * weight-control constructor picks which branch GetVolumetricData takes. That method lowers the
 * requested dispense type to what the data supports and builds one to three step lists with one
 * entry per canister; on the gravimetric path only the primary canister gets entries in later
 * stages. It then spreads DispML over the entries as ExpectedMl, and SetFormulaIndexes tags each
 * entry with its position in an optional formula.
 */
namespace TelbeLia
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using VelvoVex;

  /// <summary>
  /// Dispense data used to split a weighed dispense into speed-staged motor steps, from either
  /// gravimetric calibration or volumetric-with-weight-control data.
  /// </summary>
  [Serializable]
  public class PCPCombinedDispenseData
  {
    /// <summary>
    /// Supplies the suck-back speed, steps and waiting time for every gravimetric-path entry that
    /// ends with suck-back, and the amount trimmed from the last stage.
    /// </summary>
    public PCPGetGravimetricCalibrationResult CalibrationData;
    /// <summary>
    /// StepsStartRamp and StepsStartDrops are step positions within a canister's TotalSteps where
    /// the stop-ramp and drop stages begin.
    /// </summary>
    public PCPGetGravimetricReportResult DeviceReport;
    /// <summary>
    /// A zero StartRampWeight or StartDropsWeight removes that stage; StartSpeed, StopRampSpeed and
    /// DropSpeed set the stage speeds.
    /// </summary>
    public PCPWriteGravimetricDispenseDataArgs DispenseDataArgs;
    /// <summary>
    /// IsMultiCanister and the component's own CanisterList fix how many entries CanisterList here
    /// must hold, and whether entries get a multi-canister index.
    /// </summary>
    public DispensingFormulaComp FormulaComp;
    public double DispG;
    /// <summary>
    /// Total volume spread over the entries as ExpectedMl and also copied to the result's
    /// ExpectedMl.
    /// </summary>
    public double DispML;
    public DateTime LastDateTime;
    /// <summary>
    /// Position i here also indexes the per-canister lists of the weight-control calibration
    /// results.
    /// </summary>
    public List<PCPCombinedCanisterData> CanisterList = new List<PCPCombinedCanisterData>();
    public bool IsVolumetricWithWeightControlDispense = false;
    /// <summary>
    /// Its SpeedPercList, StepsList and ThresholdDataList are read by canister position; null makes
    /// a weight-control GetVolumetricData return null.
    /// </summary>
    public GARDENIAGetVolumetricCalibrationResult GravimetricWithWeightControlFirstStep = null;
    /// <summary>
    /// Optional; when null, a weight-control dispense always runs as one step.
    /// </summary>
    public GARDENIAGetVolumetricCalibrationResult GravimetricWithWeightControlSecondStep = null;

    /// <summary>
    /// Gravimetric form: the weight-control flag stays false and both weight-control results stay
    /// null.
    /// </summary>
    public PCPCombinedDispenseData(PCPGetGravimetricCalibrationResult pCalibrationData, PCPWriteGravimetricDispenseDataArgs pDispenseDataArgs, PCPGetGravimetricReportResult pDeviceReport, 
                                    DispensingFormulaComp pFormulaComp, double pDispG, double pDispML, List<PCPCombinedCanisterData> pCanisterList)
    {
      CalibrationData = pCalibrationData;
      DispenseDataArgs = pDispenseDataArgs;
      DeviceReport = pDeviceReport;
      FormulaComp = pFormulaComp;
      DispG = pDispG;
      DispML = pDispML;
      LastDateTime = DateTime.Now;
      // Keeps the caller's list object itself, so canisters added to it later are seen by
      // GetVolumetricData.
      CanisterList = pCanisterList;
    }

    /// <summary>
    /// Starts with an empty canister list; for a single-canister component GetVolumetricData
    /// returns null until exactly one canister is added.
    /// </summary>
    public PCPCombinedDispenseData(PCPGetGravimetricCalibrationResult pCalibrationData, PCPWriteGravimetricDispenseDataArgs pDispenseDataArgs, PCPGetGravimetricReportResult pDeviceReport,
                                    DispensingFormulaComp pFormulaComp, double pDispG, double pDispML) : this(pCalibrationData, pDispenseDataArgs, pDeviceReport, pFormulaComp, pDispG, pDispML, new List<PCPCombinedCanisterData>())
    {
    }

    /// <summary>
    /// Weight-control form: the canister list stays empty, so the step loops below produce no
    /// entries unless CanisterList is filled later.
    /// </summary>
    public PCPCombinedDispenseData(GARDENIAGetVolumetricCalibrationResult pGravimetricWithWeightControlFirstStep, GARDENIAGetVolumetricCalibrationResult pGravimetricWithWeightControlSecondStep,
                                    DispensingFormulaComp pFormulaComp, double pDispG, double pDispML)
    {
      GravimetricWithWeightControlFirstStep = pGravimetricWithWeightControlFirstStep;
      GravimetricWithWeightControlSecondStep = pGravimetricWithWeightControlSecondStep;
      // Routes GetVolumetricData to the weight-control branch, which never reads CalibrationData,
      // DeviceReport or DispenseDataArgs; those stay null here.
      IsVolumetricWithWeightControlDispense = true;
      FormulaComp = pFormulaComp;
      DispG = pDispG;
      DispML = pDispML;
      LastDateTime = DateTime.Now;
    }

    /// <summary>
    /// Overload without a formula: every entry keeps its default formula indexes, because
    /// SetFormulaIndexes does nothing for a null formula.
    /// </summary>
    internal PCPCombinedVolumetricData GetVolumetricData(E_PCPCombinedDispenseType pType)
    {
      try
      {
        return GetVolumetricData(pType, null, -1);
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    /// <summary>
    /// Returns null when the canister list does not match the formula component: one canister for a
    /// single-canister component, or as many as the component lists.
    /// </summary>
    internal PCPCombinedVolumetricData GetVolumetricData(E_PCPCombinedDispenseType pType, DispensingFormula pFormula, int pFormulaIndex)
    {
      try
      {
        PCPCombinedVolumetricData vdRetorno = null;
        if (IsVolumetricWithWeightControlDispense == false)
        {
          // E.g. a multi-canister component listing three canisters needs exactly three entries
          // here; a single-canister one needs exactly one, else the result is null.
          if ((!FormulaComp.IsMultiCanister && CanisterList.Count == 1) || (FormulaComp.IsMultiCanister && FormulaComp.CanisterList.Count == CanisterList.Count))
          {
            vdRetorno = new PCPCombinedVolumetricData();
            vdRetorno.StepsCount = 0;

            // A zero weight marks that stage as absent. Only a missing ramp weight lowers the type
            // below; with a ramp weight the requested type is kept even when the drops weight is
            // zero.
            bool bHasRampWeight = DispenseDataArgs.StartRampWeight != 0;
            int iStartRampSpeed = DispenseDataArgs.StartSpeed;
            bool bHasDropsWeight = DispenseDataArgs.StartDropsWeight != 0;
            int iStopRampSpeed = DispenseDataArgs.StopRampSpeed;
            int iDropsSpeed = DispenseDataArgs.DropSpeed;

            // Without a start ramp weight the ramp stage cannot exist, so the requested type is
            // reduced; with no drops weight either, only one step remains.
            if (!bHasRampWeight)
            {
              if (!bHasDropsWeight)
              {
                pType = E_PCPCombinedDispenseType.OneStep;
              }
              else
              {
                // E.g. no ramp but drops: ThreeSteps becomes TwoStepsWithDropSpeed,
                // TwoStepsWithoutDropSpeed becomes OneStep, and TwoStepsWithDropSpeed is kept.
                if (pType == E_PCPCombinedDispenseType.OneStep)
                {
                  //Nothing to change
                }
                else if (pType == E_PCPCombinedDispenseType.TwoStepsWithoutDropSpeed)
                {
                  pType = E_PCPCombinedDispenseType.OneStep;
                }
                else if (pType == E_PCPCombinedDispenseType.ThreeSteps)
                {
                  pType = E_PCPCombinedDispenseType.TwoStepsWithDropSpeed;
                }
              }
            }

            // First-stage speed follows the first stage that exists: ramp, then stop-ramp speed
            // before drops, else drop speed.
            int iSpeed = 0;
            if (bHasRampWeight)
            {
              iSpeed = iStartRampSpeed;
            }
            else if (bHasDropsWeight)
            {
              iSpeed = iStopRampSpeed;
            }
            else
            {
              iSpeed = iDropsSpeed;
            }

            // Every canister, primary or not, gets a single entry carrying the full suck-back.
            if (pType == E_PCPCombinedDispenseType.OneStep)
            {
              vdRetorno.StepsCount = 1;
              for (int i = 0; i < CanisterList.Count; i++)
              {
                PCPCombinedVolumetricStepData vsdStep = new PCPCombinedVolumetricStepData();
                vsdStep.Circuit = CanisterList[i].Circuit;
                vsdStep.Speed = iSpeed;
                // Suck-back steps are taken out of the total so the motion plus suck-back matches
                // the calibrated total.
                vsdStep.Steps = CanisterList[i].TotalSteps - CalibrationData.SuckBackData.SuckBackSteps;
                vsdStep.SuckBackSpeed = CalibrationData.SuckBackData.SuckBackSpeed;
                vsdStep.SuckBackSteps = CalibrationData.SuckBackData.SuckBackSteps;
                vsdStep.SuckBackWaitingTime = CalibrationData.SuckBackData.SuckBackWaitingTime;
                // The multi-canister index is the canister position i only for multi-canister
                // components; -1 otherwise.
                SetFormulaIndexes(ref vsdStep, pFormula, pFormulaIndex, FormulaComp.IsMultiCanister ? i : -1);
                vdRetorno.Step1.Add(vsdStep);
              }
            }
            else if ((pType == E_PCPCombinedDispenseType.TwoStepsWithoutDropSpeed) || (pType == E_PCPCombinedDispenseType.TwoStepsWithDropSpeed))
            {
              // For the primary canister these stages add up to TotalSteps; after the loops,
              // SuckBackSteps is taken off entry 0 of the last stage list (not below zero), so the
              // primary moves TotalSteps minus SuckBackSteps, as non-primary canisters do.
              vdRetorno.StepsCount = 2;

              for (int i = 0; i < CanisterList.Count; i++)
              {
                PCPCombinedVolumetricStepData vsd1 = new PCPCombinedVolumetricStepData();
                SetFormulaIndexes(ref vsd1, pFormula, pFormulaIndex, FormulaComp.IsMultiCanister ? i : -1);
                vsd1.Circuit = CanisterList[i].Circuit;
                vsd1.Speed = iSpeed;

                // Only the primary canister gets the slower later stages; the others dispense all
                // their steps in step 1 with suck-back.
                if (CanisterList[i].IsPrimary)
                {
                  PCPCombinedVolumetricStepData vsd2 = new PCPCombinedVolumetricStepData();
                  vsd2.Circuit = CanisterList[i].Circuit; ;
                  // The stop-ramp stage is chosen only when a ramp exists and the type is
                  // TwoStepsWithoutDropSpeed; otherwise the second stage is the drop stage,
                  // counted from StepsStartDrops.
                  if (bHasRampWeight && pType == E_PCPCombinedDispenseType.TwoStepsWithoutDropSpeed)
                  {
                    vsd2.Speed = DispenseDataArgs.StopRampSpeed;
                    // Later stage covers the steps after the device-reported start point; step 1
                    // gets the rest, so both add up to TotalSteps.
                    vsd2.Steps = CanisterList[i].TotalSteps - DeviceReport.StepsStartRamp;
                  }
                  else
                  {
                    vsd2.Speed = DispenseDataArgs.DropSpeed;
                    vsd2.Steps = CanisterList[i].TotalSteps - DeviceReport.StepsStartDrops;
                  }
                  vsd2.SuckBackSpeed = CalibrationData.SuckBackData.SuckBackSpeed;
                  vsd2.SuckBackSteps = CalibrationData.SuckBackData.SuckBackSteps;
                  vsd2.SuckBackWaitingTime = CalibrationData.SuckBackData.SuckBackWaitingTime;
                  SetFormulaIndexes(ref vsd2, pFormula, pFormulaIndex, FormulaComp.IsMultiCanister ? i : -1);
                  vdRetorno.Step2.Add(vsd2);

                  // E.g. TotalSteps 1000 and StepsStartDrops 850: step 2 gets 150 and step 1 gets
                  // 850. Step 1 has no suck-back since suck-back belongs to the canister's final
                  // stage.
                  vsd1.Steps = CanisterList[i].TotalSteps - vsd2.Steps;
                  vsd1.SuckBackSpeed = 0;
                  vsd1.SuckBackSteps = 0;
                  vsd1.SuckBackWaitingTime = 0;
                }
                else
                {
                  // Non-primary canisters get no later-stage entry, so their whole amount goes in
                  // step 1 with suck-back, as in one-step mode.
                  vsd1.Steps = CanisterList[i].TotalSteps - CalibrationData.SuckBackData.SuckBackSteps;
                  vsd1.SuckBackSpeed = CalibrationData.SuckBackData.SuckBackSpeed;
                  vsd1.SuckBackSteps = CalibrationData.SuckBackData.SuckBackSteps;
                  vsd1.SuckBackWaitingTime = CalibrationData.SuckBackData.SuckBackWaitingTime;
                }
                vdRetorno.Step1.Add(vsd1);
              }
            }
            else if (pType == E_PCPCombinedDispenseType.ThreeSteps)
            {
              // ThreeSteps survives the reduction only when a ramp weight exists, so step 1 always
              // runs at StartSpeed here.
              vdRetorno.StepsCount = 3;
              for (int i = 0; i < CanisterList.Count; i++)
              {
                PCPCombinedVolumetricStepData vsd1 = new PCPCombinedVolumetricStepData();
                vsd1.Circuit = CanisterList[i].Circuit;
                vsd1.Speed = iSpeed;
                SetFormulaIndexes(ref vsd1, pFormula, pFormulaIndex, FormulaComp.IsMultiCanister ? i : -1);

                if (CanisterList[i].IsPrimary)
                {
                  PCPCombinedVolumetricStepData vsd2 = new PCPCombinedVolumetricStepData();
                  vsd2.Circuit = CanisterList[i].Circuit;
                  vsd2.Speed = DispenseDataArgs.StopRampSpeed;
                  // The stop-ramp stage spans from the ramp start to the drops start reported by
                  // the device.
                  vsd2.Steps = DeviceReport.StepsStartDrops - DeviceReport.StepsStartRamp;
                  vsd2.SuckBackSpeed = 0;
                  vsd2.SuckBackSteps = 0;
                  vsd2.SuckBackWaitingTime = 0;
                  SetFormulaIndexes(ref vsd2, pFormula, pFormulaIndex, FormulaComp.IsMultiCanister ? i : -1);
                  vdRetorno.Step2.Add(vsd2);

                  PCPCombinedVolumetricStepData vsd3 = new PCPCombinedVolumetricStepData();
                  vsd3.Circuit = CanisterList[i].Circuit;
                  vsd3.Speed = DispenseDataArgs.DropSpeed;
                  vsd3.Steps = CanisterList[i].TotalSteps - DeviceReport.StepsStartDrops;
                  vsd3.SuckBackSpeed = CalibrationData.SuckBackData.SuckBackSpeed;
                  vsd3.SuckBackSteps = CalibrationData.SuckBackData.SuckBackSteps;
                  vsd3.SuckBackWaitingTime = CalibrationData.SuckBackData.SuckBackWaitingTime;
                  SetFormulaIndexes(ref vsd3, pFormula, pFormulaIndex, FormulaComp.IsMultiCanister ? i : -1);
                  vdRetorno.Step3.Add(vsd3);

                  // E.g. TotalSteps 1000, ramp from 700, drops from 900: step 2 = 200, step 3 =
                  // 100, step 1 = 700. Step 2 ends where step 3 starts, so the three add up to
                  // TotalSteps.
                  vsd1.Steps = CanisterList[i].TotalSteps - vsd2.Steps - vsd3.Steps;
                  // Suck-back is kept only on step 3, the primary canister's final stage.
                  vsd1.SuckBackSpeed = 0;
                  vsd1.SuckBackSteps = 0;
                  vsd1.SuckBackWaitingTime = 0;
                }
                else
                {
                  vsd1.Steps = CanisterList[i].TotalSteps - CalibrationData.SuckBackData.SuckBackSteps;
                  vsd1.SuckBackSpeed = CalibrationData.SuckBackData.SuckBackSpeed;
                  vsd1.SuckBackSteps = CalibrationData.SuckBackData.SuckBackSteps;
                  vsd1.SuckBackWaitingTime = CalibrationData.SuckBackData.SuckBackWaitingTime;
                }
                vdRetorno.Step1.Add(vsd1);
              }
            }

            //Si es un formula de dos o tres steps quitar el suckback al ultimo step
            if (pType != E_PCPCombinedDispenseType.OneStep)
              vdRetorno.Step[vdRetorno.StepsCount - 1][0].Steps = Math.Max(vdRetorno.Step[vdRetorno.StepsCount - 1][0].Steps - CalibrationData.SuckBackData.SuckBackSteps, 0);

            //Calcular el total de steps de la dispensación para calcular el valor esperado
            int iTotalDispStep = 0;
            // Expected volume is split in proportion to steps; e.g. 10 ml over 600/300/100 steps
            // gives 6, 3 and 1 ml. With zero total steps the per-step values stay unset.
            for (int s = 0; s < vdRetorno.StepsCount; s++)
            {
              // Counted after the last-stage trim, so the proportional ExpectedMl shares follow
              // the reduced step counts.
              for (int c = 0; c < vdRetorno.Step[s].Count; c++)
                iTotalDispStep += vdRetorno.Step[s][c].Steps;
            }

            vdRetorno.ExpectedMl = DispML;
            if (iTotalDispStep > 0)
            {
              //Calcular el esperado de cada step
              for (int s = 0; s < vdRetorno.StepsCount; s++)
              {
                // DispML is a double, so integer step counts don't truncate each share.
                for (int c = 0; c < vdRetorno.Step[s].Count; c++)
                  vdRetorno.Step[s][c].ExpectedMl = DispML * vdRetorno.Step[s][c].Steps / iTotalDispStep;
              }
            }
          }
          else
          {
            // Canister count does not match the component; callers get null rather than a partial
            // result.
            vdRetorno = null;
          }
        }
        else
        {
          // Without first-step data no result is built and null is returned; CanisterList, not the
          // calibration lists, sets how many entries each step has.
          if (GravimetricWithWeightControlFirstStep != null)
          {
            vdRetorno = new PCPCombinedVolumetricData();

            // Weight-control data supports at most two steps; the second only when second-step
            // data exists.
            if (pType != E_PCPCombinedDispenseType.OneStep)
            {
              if ((pType == E_PCPCombinedDispenseType.TwoStepsWithoutDropSpeed) || (pType == E_PCPCombinedDispenseType.TwoStepsWithDropSpeed) || (pType == E_PCPCombinedDispenseType.ThreeSteps))
              {
                if (GravimetricWithWeightControlSecondStep != null)
                  pType = E_PCPCombinedDispenseType.TwoStepsWithoutDropSpeed;
                else
                  pType = E_PCPCombinedDispenseType.OneStep;
              }
              else
              {
                // Any other type value also falls back to one step.
                pType = E_PCPCombinedDispenseType.OneStep;
              }
            }

            if (pType == E_PCPCombinedDispenseType.OneStep)
            {
              vdRetorno.StepsCount = 1;
              for (int i = 0; i < CanisterList.Count; i++)
              {
                PCPCombinedVolumetricStepData vsdStep = new PCPCombinedVolumetricStepData();
                vsdStep.Circuit = CanisterList[i].Circuit;
                // This path sets SpeedPerc, a percentage, rather than the absolute Speed used on
                // the gravimetric path; the first-step lists must hold an entry for every canister
                // position.
                vsdStep.SpeedPerc = GravimetricWithWeightControlFirstStep.SpeedPercList[i];
                vsdStep.Steps = GravimetricWithWeightControlFirstStep.StepsList[i];
                // Suck-back speed comes as a percentage of the maximum; e.g. 50% of a 2000 max
                // gives 1000.
                vsdStep.SuckBackSpeed = (int)((((GARDENIACalibrationData)(GravimetricWithWeightControlFirstStep.ThresholdDataList[i].Parent.Parent)).SuckBackSpeedPerc * GARDENIADefault.MaxSpeed) / 100.0);
                // Suck-back steps come from the GARDENIACalibrationData two Parent levels above
                // each threshold entry; the waiting time comes from the threshold entry itself.
                vsdStep.SuckBackSteps = ((GARDENIACalibrationData)(GravimetricWithWeightControlFirstStep.ThresholdDataList[i].Parent.Parent)).SuckBackSteps;
                vsdStep.SuckBackWaitingTime = GravimetricWithWeightControlFirstStep.ThresholdDataList[i].SuckBackWaitingTimeMSec;
                if (GravimetricWithWeightControlSecondStep != null)
                {
                  // In one-step mode the second-step steps are folded into the first when that
                  // canister has second-step data.
                  if (i < GravimetricWithWeightControlSecondStep.Count)
                  {
                    // E.g. 400 first-step steps plus 100 second-step steps give one entry of 500.
                    vsdStep.Steps = vsdStep.Steps + GravimetricWithWeightControlSecondStep.StepsList[i];
                  }
                }
                SetFormulaIndexes(ref vsdStep, pFormula, pFormulaIndex, FormulaComp.IsMultiCanister ? i : -1);
                vdRetorno.Step1.Add(vsdStep);
              }
            }
            else if (pType == E_PCPCombinedDispenseType.TwoStepsWithoutDropSpeed)
            {
              // Both lists get one entry per canister, primary or not, and each entry keeps its
              // own suck-back; unlike the gravimetric path, no last-stage trim follows.
              vdRetorno.StepsCount = 2;
              for (int i = 0; i < CanisterList.Count; i++)
              {
                PCPCombinedVolumetricStepData vsdStep = new PCPCombinedVolumetricStepData();
                vsdStep.Circuit = CanisterList[i].Circuit;
                vsdStep.SpeedPerc = GravimetricWithWeightControlFirstStep.SpeedPercList[i];
                vsdStep.Steps = GravimetricWithWeightControlFirstStep.StepsList[i];
                vsdStep.SuckBackSpeed = (int)((((GARDENIACalibrationData)(GravimetricWithWeightControlFirstStep.ThresholdDataList[i].Parent.Parent)).SuckBackSpeedPerc * GARDENIADefault.MaxSpeed) / 100.0);
                vsdStep.SuckBackSteps = ((GARDENIACalibrationData)(GravimetricWithWeightControlFirstStep.ThresholdDataList[i].Parent.Parent)).SuckBackSteps;
                vsdStep.SuckBackWaitingTime = GravimetricWithWeightControlFirstStep.ThresholdDataList[i].SuckBackWaitingTimeMSec;
                SetFormulaIndexes(ref vsdStep, pFormula, pFormulaIndex, FormulaComp.IsMultiCanister ? i : -1);
                vdRetorno.Step1.Add(vsdStep);
              }
              for (int i = 0; i < CanisterList.Count; i++)
              {
                PCPCombinedVolumetricStepData vsdStep = new PCPCombinedVolumetricStepData();
                vsdStep.Circuit = CanisterList[i].Circuit;
                // Second-step values are read by the same canister position i as the first-step
                // lists.
                vsdStep.SpeedPerc = GravimetricWithWeightControlSecondStep.SpeedPercList[i];
                vsdStep.Steps = GravimetricWithWeightControlSecondStep.StepsList[i];
                vsdStep.SuckBackSpeed = (int)((((GARDENIACalibrationData)(GravimetricWithWeightControlSecondStep.ThresholdDataList[i].Parent.Parent)).SuckBackSpeedPerc * GARDENIADefault.MaxSpeed) / 100.0);
                vsdStep.SuckBackSteps = ((GARDENIACalibrationData)(GravimetricWithWeightControlSecondStep.ThresholdDataList[i].Parent.Parent)).SuckBackSteps;
                vsdStep.SuckBackWaitingTime = GravimetricWithWeightControlSecondStep.ThresholdDataList[i].SuckBackWaitingTimeMSec;
                SetFormulaIndexes(ref vsdStep, pFormula, pFormulaIndex, FormulaComp.IsMultiCanister ? i : -1);
                vdRetorno.Step2.Add(vsdStep);
              }
            }

            vdRetorno.ExpectedMl = DispML;
            for (int s = 0; s < vdRetorno.StepsCount; s++)
            {
              for (int c = 0; c < vdRetorno.Step[s].Count; c++)
                vdRetorno.Step[s][c].ExpectedMl = DispML / vdRetorno.StepsCount / vdRetorno.Step[s].Count;
            }
          }
        }

        // Null when the canister count does not match or, on the weight-control path, when
        // first-step data is missing.
        return vdRetorno;
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    /// <summary>
    /// Leaves the indexes unset when no formula is given or the index is out of range; any error is
    /// ignored.
    /// </summary>
    private void SetFormulaIndexes(ref PCPCombinedVolumetricStepData pData, DispensingFormula pFormula, int pFormulaIndex, int pMulticanisterIndex)
    {
      try
      {
        if(pFormula != null)
        {
          if(pFormulaIndex >= 0 && pFormulaIndex < pFormula.Count)
          {
            DispensingFormulaComp dfc = pFormula[pFormulaIndex];            
            pData.FormulaIndex = pFormulaIndex;
            // OriginaFormulaIndex takes the component's OriginalIndex, while FormulaIndex keeps
            // the position in this formula.
            pData.OriginaFormulaIndex = pFormula[pFormulaIndex].OriginalIndex;
            // -1 for single-canister components, as GetVolumetricData passes it.
            pData.MultiCanisterIndex = pMulticanisterIndex;
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Tags the entry as not multi-canister by passing -1.
    /// </summary>
    private void SetFormulaIndexes(ref PCPCombinedVolumetricStepData pData, DispensingFormula pFormula, int pFormulaIndex)
    {
      try
      {
        SetFormulaIndexes(ref pData, pFormula, pFormulaIndex, -1);
      }
      catch
      {
      }
    }
  }
}
