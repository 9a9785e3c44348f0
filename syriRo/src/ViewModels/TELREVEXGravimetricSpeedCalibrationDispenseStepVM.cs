/*
 * Runs one gravimetric dispense of a speed's calibration amount on a single circuit and measures
 * the tail left beyond the requested weight. The constructor wires Abort, and Start then runs
 * Dispense on a new task so the caller is not blocked. Dispense builds a can with one item and one
 * circuit, attaches a gravimetric sequence prepared from the speed's calibration data, and
 * publishes it as DispenseData before sending it to the board. When the dispense ends, Result is
 * set, DetectedTailG is filled on success, and close is requested. In demo mode nothing is sent
 * and the result is Ok with a tail of 0.
 */
using System;
using System.Linq;
using System.Windows.Input;
using hDispenserInterfaces;
using velveVex;
using System.Threading;
using System.Threading.Tasks;
using syriRo.Dispenser;
using hUnitConverter;
using syriRo.Protocol;
using hSharedStringsPCL.Properties;

namespace syriRo.ViewModels
{
  /// <summary>
  /// Performs the gravimetric dispense used to calibrate a circuit speed and detects the resulting tail.
  /// </summary>
  public class TELREVEXGravimetricSpeedCalibrationDispenseStepVM :
    BaseCloseablePageVM<IBasePageVM, E_TELREVEXGravimetricSpeedCalibrationDispenseStepVMResult>
  {
    #region Constructors

    public TELREVEXGravimetricSpeedCalibrationDispenseStepVM(SAETPCPRev1Dispenser pDispenserParent,
                                                         TELREVEXCircuit pCircuit,
                                                         TELREVEXGravimetricSpeedInfo pSpeedToCalibrate,
                                                         SynchronizationContext pSynchronizationContext)
    {
      _DispenserParent = pDispenserParent;
      _Circuit = pCircuit;
      _SpeedToCalibrate = pSpeedToCalibrate;
      _SynchronizationContext = pSynchronizationContext;

      InitializeCommands();
    }
    #endregion

    #region public properties

    public IDispensingCanItem DispenseData
    {
      get
      {
        return this._DispenseData;
      }

      internal set
      {
        if (this._DispenseData != value)
        {
          this._DispenseData = value;
          OnPropertyChanged("DispenseData");
        }
      }
    }

    /// <summary>
    /// Gets the detected tail amount in G
    /// </summary>
    public double DetectedTailG
    {
      get
      {
        return this._DetectedTailG;
      }
    }
    #endregion

    #region public commands

    public ICommand AbortCommand { get; set; }
    #endregion

    #region private/internal properties

    // Almost all pages will have a reference to the Parent so it's safe to make it private.
    // It will be done in all pages and will be omitted from now on.
    SAETPCPRev1Dispenser _DispenserParent;

    TELREVEXCircuit _Circuit;
    TELREVEXGravimetricSpeedInfo _SpeedToCalibrate;

    SynchronizationContext _SynchronizationContext;

    IDispensingCanItem _DispenseData;
    double _DetectedTailG;
    #endregion

    #region private/internal methods

    void InitializeCommands()
    {
      try
      {
        // Abort forwards to the dispenser's abort. It can run in demo mode, or otherwise only
        // while the status reports a gravimetric dispense in progress.
        AbortCommand = new BaseCommandRelay(
          () =>
          {
            _DispenserParent.CastedDispenserCommands.Abort();
          },
          () =>
          {
            return (_DispenserParent.ConnectionSettings.IsDemoMode ||
                    _DispenserParent.Status.GeneralStatus.LogicalStatus.GravimetricDispensing);
          },
          _SynchronizationContext);

        // Outside demo mode, the command's can-execute state is re-evaluated each time
        // GravimetricDispensing changes.
        if (!_DispenserParent.ConnectionSettings.IsDemoMode)
        {
          (AbortCommand as BaseCommandRelay)
            .AddCanExecuteOnPropertyChanged(_DispenserParent.Status.GeneralStatus.LogicalStatus, "GravimetricDispensing");
        }
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
      }
    }

    /// <summary>
    /// Dispense catches its own exceptions, so a failure in it closes the page with DispenseFailed
    /// rather than reaching this catch.
    /// </summary>
    public void Start()
    {
      try
      {
        (new Task(() => { Dispense(); })).Start();
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
      }
    }

    async void Dispense()
    {
      try
      {
        E_TELREVEXGravimetricSpeedCalibrationDispenseStepVMResult result = E_TELREVEXGravimetricSpeedCalibrationDispenseStepVMResult.DispenseFailed;

        hDispensingCan _Can = new hDispensingCan();
        hDispensingCanItem _CanItem = new hDispensingCanItem(_Can);
        _CanItem.ComponentInfo.ColorantID = _Circuit.ParentCanister.Association.ColorantID;
        _CanItem.ComponentInfo.ColorantCode = _Circuit.ParentCanister.Association.ColorantCode;
        _CanItem.Amount.RequiredAmount.IsAmountByWeight = true;
        // If reading MaxDigits from the first grams block throws, for example because there are no
        // blocks, the value stays at 3.
        int maxWeightDecimals = 3; // safe def from technical documents
        try
        {
          maxWeightDecimals = _DispenserParent.BaseUnits.GramsUnit.Blocks[0].MaxDigits;
        }
        catch
        {
        }

        // The requested weight is rounded to that many decimals, so 12.34567 G with 3 decimals
        // becomes 12.346 G.
        _CanItem.Amount.RequiredAmount.G = Math.Round(_SpeedToCalibrate.CalibrationAmountG, maxWeightDecimals);
        _CanItem.DispensingType = E_DispensingType.Gravimetric;
        hDispensingCanItemCircuit canCircuit = new hDispensingCanItemCircuit(_CanItem);
        canCircuit.Circuit = _Circuit;
        _CanItem.Add(canCircuit);
        _Can.Add(_CanItem);

        // prepare gravimetric sequence for the board.
        // gravim comp is created singly and then gravimetric seq is created from it
        TELREVEXGravimetricDispensingItemCircuit gravimComp = new TELREVEXGravimetricDispensingItemCircuit()
        {
          GravimetricType = E_TELREVEXGravimetricItemCircuitType.StandardPrimaryCircuit,
          IsSameBoardThanPrimary = true,
          ParentDispensingCanItemCircuit = canCircuit
        };
        // Setup expectedmount data
        gravimComp.ExpectedAmount.ExpectedStopPointG = _SpeedToCalibrate.CalibrationAmountG;
        // Refresh and weight sending are both kept on past the stop point.
        gravimComp.ExpectedAmount.StopRefreshAfterStopPoint = false;
        gravimComp.ExpectedAmount.StopSendWeightAfterStopPoint = false;
        gravimComp.ExpectedAmount.ScaleWeightDigits = 2;
        // A single fraction point starting at 0 G with fraction 1 applies one fraction across the
        // whole amount.
        gravimComp.ExpectedAmount.WeightFractionPoints.Add(new TELREVEXGravimetricDispensingCircuitWeightFractionPoint() 
                                                                                    { StartingPointG = 0, WeightFraction = 1 });

        var calibrationData = _SpeedToCalibrate.GetCalibrationGravimetricDispenseDataResult();

        TELREVEXGravimetricDispensingItem seq = new TELREVEXGravimetricDispensingItem();
        seq.Add(gravimComp);
        // The calibration data is attached after the component is added and before
        // PrepareDispenseData runs.
        gravimComp.SingleCircuitCalibrationData = calibrationData;
        seq.PrepareDispenseData();
        // After setting the gravimetric sequencer data, we save it to CanItem and CanItemBoard cells for later use
        _CanItem.DispenserCalibrationInfo = seq;
        canCircuit.DispenserCalibrationInfo = gravimComp;
        // DispenseData is published before the dispense starts, so a bound view can show it while
        // waiting.
        DispenseData = _CanItem;
        if (_DispenserParent.ConnectionSettings.IsDemoMode)
        {
          result = E_TELREVEXGravimetricSpeedCalibrationDispenseStepVMResult.Ok;
        }
        else
        {
          E_DispenserOperationResult dispRes = await _DispenserParent.CastedDispenserCommands.DispenseSingleBoardGravimetricCompAsync(seq);

          switch (dispRes)
          {
            case E_DispenserOperationResult.OK:
              result = E_TELREVEXGravimetricSpeedCalibrationDispenseStepVMResult.Ok;
              int decs = _DispenserParent.CalibrationScaleDrv.ScaleDigits;
              // The tail is the dispensed amount minus the requested amount after it is converted
              // to board weight and back with the scale's digits. For example, 10.05 G dispensed
              // against a round trip of 10.00 G gives 0.05 G.
              _DetectedTailG = gravimComp.Amount.DispensedAmount.G - 
                               TELREVEXDefault.ConvertBoardWeightToG(
                                      TELREVEXDefault.ConvertGToBoardWeight(_SpeedToCalibrate.CalibrationAmountG, decs), decs);
              // A tail of zero or less is replaced by one unit of the last scale digit, so 2
              // digits gives 0.01 G and the result is always positive.
              if (_DetectedTailG <= 0)
              {
                _DetectedTailG = Math.Pow(10, -decs);
              }
              break;
            case E_DispenserOperationResult.DispErrNoStatus: // Comunication error
            case E_DispenserOperationResult.AbortRequested:
            case E_DispenserOperationResult.AbortedByDispenser:
            case E_DispenserOperationResult.WaitingForQueueThread:
            case E_DispenserOperationResult.UnprotectedRangeEventDetected:
            case E_DispenserOperationResult.HostMissingStatusSupervisionEvent:
            case E_DispenserOperationResult.HostCyclicNodeError:
            case E_DispenserOperationResult.Failed:
            case E_DispenserOperationResult.InvalidCircuitCommand:
            default:
              result = E_TELREVEXGravimetricSpeedCalibrationDispenseStepVMResult.DispenseFailed;
              break;

            // Scale connection and tare errors keep results of their own so the caller can react
            // to them. Every other outcome, including the listed ones, becomes DispenseFailed.
            case E_DispenserOperationResult.ScaleConnectionError:
              result = E_TELREVEXGravimetricSpeedCalibrationDispenseStepVMResult.ScaleConnectionError;
              break;
            case E_DispenserOperationResult.ScaleTareError:
              result = E_TELREVEXGravimetricSpeedCalibrationDispenseStepVMResult.ScaleTareError;
              break;
          }

        }

        // Result is stored before the close request so that the close handler can read it.
        Result = result;
        OnCloseRequired();
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
        // After logging, the page is closed with a failed dispense result.
        try
        {
          Result = E_TELREVEXGravimetricSpeedCalibrationDispenseStepVMResult.DispenseFailed;
          OnCloseRequired();
        }
        catch (Exception closeEx)
        {
          _Log.Error("Runtime error", closeEx);
        }
      }
    }
    #endregion
  }
}
