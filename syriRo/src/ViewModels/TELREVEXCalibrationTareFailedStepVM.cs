/*
 * A warning popup for calibration when taring the scale fails. Retry and Abort each store their
 * result and then request close, and the owner reads Result after the page closes. The message is
 * the single tare-failed resource string, set at construction. Dispose only clears the backing
 * text, without raising a change.
 */
using System;
using System.Windows.Input;
using hDispenserInterfaces;
using velveVex;
using hSharedStringsPCL.Properties;

namespace syriRo.ViewModels
{
  /// <summary>
  /// How to proceed when tare fails on calibration
  /// </summary>
  public class TELREVEXCalibrationTareFailedStepVM : BaseCloseablePageVM<E_TELREVEXCalibrationTareFailedStepVMResult>,
                                                 IDisposable
  {
    #region Constructors

    public TELREVEXCalibrationTareFailedStepVM()
    {
      Initialize();
    }
    #endregion

    #region public properties

    public string Message
    {
      get
      {
        return this._Message;
      }

      internal set
      {
        // Setting the same text again raises no notification.
        if (value != this._Message)
        {
          this._Message = value;
          OnPropertyChanged("Message");
        }
      }
    }

    public override string PopupTitle
    {
      get
      {
        return Resources.Warning;
      }
    }
    #endregion

    #region public commands

    public ICommand RetryCommand { get; set; }
    public ICommand AbortCommand { get; set; }
    #endregion

    #region private/internal properties

    string _Message = "";
    #endregion

    #region IDisposable interface

    void Initialize()
    {
      try
      {
        RetryCommand = new BaseCommandRelay(
         () =>
         {
           // The result must be stored before the close request, because close handlers read it.
           Result = E_TELREVEXCalibrationTareFailedStepVMResult.Retry;
           OnCloseRequired();
         });
        AbortCommand = new BaseCommandRelay(
          () =>
          {
            Result = E_TELREVEXCalibrationTareFailedStepVMResult.Abort;
            OnCloseRequired();
          });
        Message = Resources.TareFailed;

      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
      }
    }

    public void Dispose()
    {
      try
      {
        _Message = "";
      }
      catch (Exception ex)
      {
        _Log.Error("Runtime error", ex);
      }
    }
    #endregion

  }
}
