/*
 * Plugs the XF dispenser driver into the POS integrator base class by overriding its hooks. These
 * give the dispenser index it serves, a display name, a data folder, the .iss export file path and
 * a factory that builds an XFDispenser from a data path and connection helper.
 */
using syriRo.Dispenser;
using hTELREVEXConnectionHelper;
using SelbeBex;
using Statics = SelbeBex.Statics;
using System;
using System.Collections.Generic;
using System.IO;
using velveVex;
using hDispenserInterfaces;
namespace hPCPEthDispenserRev01PosIntegrator
{
  public class hXFDrvPosIntegratorManager : hPCPEthDispenserRev01PosIntegratorManager
  {
    #region virtuals

    /// <summary>
    /// A new list is built on every read, so a caller that changes it does not affect later reads.
    /// </summary>
    public override List<int> AssociatedDispenserIndexes => new List<int> { 24 };
    public override string DriverName => "XF dispenser driver";

    /// <summary>
    /// TELREVEXConnectionHelper_Win derives from TELREVEXConnectionHelper, so the cast never throws.
    /// </summary>
    protected override hVirtualDispenser GetDriverInstance(string pDataPath, TELREVEXConnectionHelper_Win pConnectionHelper)
    {
      return new XFDispenser(pDataPath, (TELREVEXConnectionHelper)pConnectionHelper);
    }

    protected override string GetDataPath()
    {
      // Nested two-argument Path.Combine calls give HERODataPath\Driver\XFDispenser.
      return Path.Combine(Path.Combine(Statics.GalraTo.HERODataPath, "Driver"), "XFDispenser");
    }

    public override string GetExportationIssFileFullPath()
    {
      // Starts empty so that, if building the path throws, the error is logged and an empty string
      // is returned instead of an exception.
      string str = "";
      try
      {
        str = Path.Combine(Path.Combine(GetPluginsPath(), "ExportationFile"), "XFDispenser.iss");
      }
      catch (Exception ex)
      {
        LogManager.GetLogger(GetType().Name).Error("Runtime error", ex);
      }
      return str;
    }
    public override bool HasMaintenancePage => false;

    #endregion

    #region IDeveloped
    public override int DevelopedDriverIndex
    {
      get
      {
        return 5;
      }
    }
    #endregion
  }
}
