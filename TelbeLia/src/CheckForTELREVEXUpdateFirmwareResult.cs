/*
 * Holds the outcome of a firmware update check as a serializable value object: a result code, the
 * current and hex-file firmware versions, the latest hex file name, and an optional nested list of
 * per-board results of this same type.
 */
namespace TelbeLia
{
  using System;
  using System.Collections.Generic;
  using HERO_MPUSBDrv;

  /// <summary>
  /// Result of a firmware update check; Boards holds one result per board when the machine has
  /// several.
  /// </summary>
  [Serializable]
  public class CheckForTELREVEXUpdateFirmwareResult
  {
    //Campos
    private E_CheckForUpdateFirmwareResult _Result;
    /// <summary>
    /// Null until set; HasMoreThenOneBoard is true only when this holds two or more entries.
    /// </summary>
    private List<CheckForTELREVEXUpdateFirmwareResult> _Boards;
    private string _LatestFirmwareHexFileName = "";
    /// <summary>
    /// Both versions start as empty objects rather than null, so callers can read them before they
    /// are set.
    /// </summary>
    private GARDENIAGetVersionResult _CurrentVersion = new GARDENIAGetVersionResult();
    private GARDENIAGetVersionResult _HexFileFirmwareVersion = new GARDENIAGetVersionResult();

    //Propiedades
    public bool HasMoreThenOneBoard { get { bool bResult = false; try { if (_Boards != null && _Boards.Count > 1) bResult = true; } catch { bResult = false; } return bResult; } }
    public List<CheckForTELREVEXUpdateFirmwareResult> Boards { get { return _Boards; } set { _Boards = value; } }
    public E_CheckForUpdateFirmwareResult Result { get { return _Result; } set { _Result = value; } }
    public string LatestFirmwareHexFileName { get { return _LatestFirmwareHexFileName; } set { _LatestFirmwareHexFileName = value; } }
    public GARDENIAGetVersionResult CurrentVersion { get { return _CurrentVersion; } set { _CurrentVersion = value; } }
    public GARDENIAGetVersionResult HexFileVersion { get { return _HexFileFirmwareVersion; } set { _HexFileFirmwareVersion = value; } }

    //Constructor
    public CheckForTELREVEXUpdateFirmwareResult() { }
  }
}
