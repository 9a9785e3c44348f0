/*
 * A closeable page view model that holds the board connection settings given to its constructor
 * and exposes them read-only for a view to bind to.
 */
using hDispenserInterfaces;
using syriRo.Dispenser;

namespace syriRo.ViewModels
{
  public class TELREVEXBoardConnectionSettingsVM : BaseCloseablePageVM<bool>
  {
    private TELREVEXBoardConnectionSettings _BoardConnectionSettings;

    public TELREVEXBoardConnectionSettingsVM(TELREVEXBoardConnectionSettings pBoardConnectionSettings)
    {
      _BoardConnectionSettings = pBoardConnectionSettings;
    }

    public TELREVEXBoardConnectionSettings BoardConnectionSettings
    {
      get
      {
        return _BoardConnectionSettings;
      }
    }
  }
}
