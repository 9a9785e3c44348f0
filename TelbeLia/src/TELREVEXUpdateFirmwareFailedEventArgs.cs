/*
 * Carries a failed firmware update check result and the index of the board it concerns to event
 * handlers. Retry starts false and is settable, so a handler can pass a value back through the
 * same object.
 */
namespace TelbeLia
{
  using System;

  [Serializable]
  public class TELREVEXUpdateFirmwareFailedEventArgs : EventArgs
  {
    //Campos
    private CheckForTELREVEXUpdateFirmwareResult _FailedUpdate;
    private int _BoardIndex;
    private Boolean _Retry;

    //Constructores
    public TELREVEXUpdateFirmwareFailedEventArgs() : base() { }

    /// <summary>
    /// The parameterless constructor leaves FailedUpdate at its default and BoardIndex at 0.
    /// </summary>
    public TELREVEXUpdateFirmwareFailedEventArgs(CheckForTELREVEXUpdateFirmwareResult pFailedUpdate, int pBoardIndex) : base()
    {
      _FailedUpdate = pFailedUpdate;
      _BoardIndex = pBoardIndex;
    }

    //Propiedades
    public CheckForTELREVEXUpdateFirmwareResult FailedUpdate { get { return _FailedUpdate; } set { _FailedUpdate = value; } }
    public int BoardIndex { get { return _BoardIndex; } set { _BoardIndex = value; } }
    public Boolean Retry { get { return _Retry; } set { _Retry = value; } }
  }
}
