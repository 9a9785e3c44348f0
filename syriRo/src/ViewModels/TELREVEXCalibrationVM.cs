using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using hDispenserInterfaces;
using velveVex;
using syriRo.Dispenser;
using hSharedStringsPCL.Properties;
using System.Threading;

namespace syriRo.ViewModels
{
  /// <summary>
  /// Calibration page: lists the circuits to calibrate and handles copy, paste and apply to all
  /// of their calibration data.
  /// </summary>
  public class TELREVEXCalibrationVM : BaseCloseablePageVMWithPopup<bool>  
  {
    #region Constructors

    public TELREVEXCalibrationVM(SAETPCPRev1Dispenser pDispenserParent,
                             System.Threading.SynchronizationContext pSynchronizationContext)
    {
      _DispenserParent = pDispenserParent;
      _SynchronizationContext = pSynchronizationContext;

      Initialize();
    }
    #endregion

    #region public properties

    public SAETPCPRev1Dispenser DispenserParent
    {
      get
      {
        return this._DispenserParent;
      }

    }
    
    /// <summary>
    /// Re-queried on every access. It lists only used circuits whose canister has an association
    /// that is marked associated, ordered by canister number. The null checks keep circuits without
    /// a canister or association out of the list.
    /// </summary>
    public IEnumerable<ICircuit> Circuits
    {
      get
      {
        return
          (from item in DispenserParent.Circuits
           where item.Settings.IsUsed && item.ParentCanister?.Association != null && item.ParentCanister.Association.IsAssociated
           orderby item.ParentCanister.Number
           select item);
      }
    }

    public bool CircuitsEnabled
    {
      get
      {
        return this._CircuitsEnabled;
      }

      internal set
      {
        if (value != this._CircuitsEnabled)
        {
          this._CircuitsEnabled = value;
          OnPropertyChanged("CircuitsEnabled");
        }
      }
    }

    public SynchronizationContext SynchronizationContext
    {
      get
      {
        return this._SynchronizationContext;
      }
    }

    /// <summary>
    /// Gets the text that will be displayed as a window title
    /// </summary>
    public override string WindowTitle
    {
      get
      {
        return Resources.Calibration;
      }
    }

    public TELREVEXCircuit SelectedCircuit
    {
      get
      {
        return this._SelectedCircuit;
      }

      set
      {
        if (value != this._SelectedCircuit)
        {
          // The copy, paste and apply-to-all flags depend on the selection, so they are re-raised
          // with it.
          this._SelectedCircuit = value;
          // The selected circuit's calibration options page (its control disposes it when unloaded).
          SelectedCircuitOptions = value == null ? null : new TELREVEXCalibrationOptionsVM(_DispenserParent, value.CastedCalibrationOptions, _SynchronizationContext);
          OnPropertyChanged("SelectedCircuit");
          OnPropertyChanged("SelectedCircuitOptions");
          OnPropertyChanged("IsCopyEnabled");
          OnPropertyChanged("IsPasteEnabled");
          OnPropertyChanged("IsApplyToAllEnabled");
        }
      }
    }

    public TELREVEXCalibrationOptionsVM SelectedCircuitOptions { get; private set; }

    /// <summary>
    /// Gets whether or not copy to clipboard is enabled for calibration.
    /// </summary>
    public bool IsCopyEnabled
    {
      get
      {
        return (SelectedCircuit != null);
      }
    }
    /// <summary>
    /// Gets whether or not paste from clipboard is enabled for calibration.
    /// </summary>
    public bool IsPasteEnabled
    {
      get
      {
        bool ret = false;

        try
        {
          // Paste is enabled only when a circuit with calibration data is selected and that data
          // accepts the current clipboard. Any exception counts as not enabled.
          ret = (SelectedCircuit != null &&
                 SelectedCircuit.CastedCalibration != null &&
                 SelectedCircuit.CastedCalibration.CanPaste());
        }
        catch (Exception ex)
        {
          ret = false;
          _Log.Error("Runtime error", ex);
        }

        return ret;
      }
    }
    /// <summary>
    /// Gets whether or not apply to all is enabled for calibration.
    /// </summary>
    public bool IsApplyToAllEnabled
    {
      get
      {
        return (SelectedCircuit != null);
      }
    }
    #endregion

    #region public commands

    public ICommand ExitCommand { get; set; }
    #endregion

    #region private/internal properties

    // Almost all pages will have a reference to the Parent so it's safe to make it private.
    // It will be done in all pages and will be omitted from now on.
    SAETPCPRev1Dispenser _DispenserParent;

    SynchronizationContext _SynchronizationContext;

    TELREVEXCircuit _SelectedCircuit;

    bool _CircuitsEnabled = true;
    #endregion

    #region private/internal methods
    /// <summary>
    /// Generates copy to clipboard for calibration.
    /// </summary>
    public bool CopyToClipboard()
    {
      try
      {
        bool ret = false;

        if (IsCopyEnabled)
        {
          ret = SelectedCircuit.CastedCalibration.CopyToClipboard();
        }

        return ret;
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
        throw;
      }
    }
    /// <summary>
    /// Reads clipboard and generates paste for calibration
    /// </summary>
    public bool PasteFromClipboard()
    {
      try
      {
        bool ret = false;

        if (IsPasteEnabled)
        {
          ret = SelectedCircuit.CastedCalibration.PasteFromClipboard(true);
          // A paste can change whether a further paste is possible, so the flag is re-raised.
          OnPropertyChanged("IsPasteEnabled");
        }

        return ret;
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
        throw;
      }
    }

    /// <summary>
    /// Copies the selected circuit's calibration to the clipboard, then pastes it into every other
    /// listed circuit. Nothing is pasted if the copy fails. The returned value is the outcome of
    /// the last paste.
    /// </summary>
    public bool ApplyToAll()
    {
      try
      {
        bool ret = false;

        if (IsApplyToAllEnabled)
        {
          ret = SelectedCircuit.CastedCalibration.CopyToClipboard();
          if (ret)
          {
            foreach (ICircuit item in Circuits)
            {
              if (item != SelectedCircuit)
              {
                // The cast assumes every listed circuit is an TELREVEXCircuit.
                ret = (item as TELREVEXCircuit).CastedCalibration.PasteFromClipboard(true);
              }
            }
          }
        }

        return ret;
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
        throw;
      }
    }
    /// <summary>
    /// Shows a vm as popup to display calibration detailed information about the selected circuit
    /// </summary>
    public void ShowCircuitCalibrationSessionDetailsPopup()
    {
      try
      {
        // Calibration stuff will be done by popup,
        // popup NEEDS to signal close by itself but WILL NOT
        // escape event to its parent!
        IsPopupVisible = true;
        // The handler is attached before the popup is exposed, so its close request is always seen
        // here.
        var _ShowDetailsVM = new TELREVEXShowCircuitCalibrationSessionDetailsVM(SelectedCircuit, _SynchronizationContext);
        _ShowDetailsVM.CloseRequired += new EventHandler(_ShowDetailsVM_CloseRequired);
        PopupViewModel = _ShowDetailsVM;
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);

      }
    }



    void Initialize()
    {
      try
      {
        // Exit detaches the calibration handlers from the circuits before closing, so the circuits
        // no longer hold references to this page.
        ExitCommand = new BaseCommandRelay(
         () =>
         {
           if (Circuits != null)
           {
             foreach (var item in Circuits)
             {
               (item as TELREVEXCircuit).CalibrationStarting -= TELREVEXCalibrationVM_CalibrationStarting;
               (item as TELREVEXCircuit).CalibrationTerminated -= TELREVEXCalibrationVM_CalibrationTerminated;
             }
           }
           OnCloseRequired();
         });
        // While any listed circuit is calibrating, the circuit list is disabled. It is enabled
        // again when that calibration terminates.
        if (Circuits != null && Circuits.Count() > 0)
        {
          foreach (var item in Circuits)
          {
            (item as TELREVEXCircuit).CalibrationStarting += TELREVEXCalibrationVM_CalibrationStarting;
            (item as TELREVEXCircuit).CalibrationTerminated += TELREVEXCalibrationVM_CalibrationTerminated;
          }
        }
      }
      catch (Exception ex)
      {
        LogManager.GetLogger(GetType().Name).Error("Runtime error", ex);
        throw;
      }
    }

    private void TELREVEXCalibrationVM_CalibrationTerminated(object sender, EventArgs e)
    {
      CircuitsEnabled = true;
    }

    private void TELREVEXCalibrationVM_CalibrationStarting(object sender, EventArgs e)
    {
      CircuitsEnabled = false;
    }

    private void _ShowDetailsVM_CloseRequired(object sender, EventArgs e)
    {
      try
      {
        // As popup will not escape the event to parent (because this panel is not visible as of now)
        // a popup that has this flag off must hide and kill himself by itslef.
        // Anyway, to ononcentrate all functions in a single place, this handler that erase
        // the popup will be the same for all popup children of this object
        IsPopupVisible = false;
        // Clearing the popup view model drops the last reference this page holds to it.
        PopupViewModel = null;

      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
      }
    }


    #endregion

  }
}
