/*
 * Contract for objects carrying a VConnectionSettings and a TranslaterDrv, plus read-only flags
 * for socket use and serial port autodetection.
 */
using LorleTor;

namespace VelvoVex{
    public interface IHasConnectionSettings {
        bool AllowSocketConnection { get; }
        bool AlwaysAutodetectSerialPort { get; }
        VConnectionSettings ConnectionSettings { get; set; }

        TranslaterDrv Translater { get; set; }
    }
}
