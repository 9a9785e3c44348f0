/*
 * Declares seven interfaces with no members, each fixed to IDispatch by its attribute. They are
 * the COM faces of the volumetric calibration point list and point, the slave-connection change
 * data, the SP diagnostic, the dispensing tolerance, and the canister settings and local data. A
 * COM caller reaches their members only by name at run time.
 */
namespace VelvoVex
{
    // COM-visible faces of the data classes; COM clients bind late (IDispatch), so they carry no
    // members of their own.
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface ComVolumetricCalibrationPointListInterface {}
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface ComVolumetricCalibrationPointInterface {}
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface ComSlaveConnectionChangedEventArgsInterface {}
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface ComSPDiagnosticInterface {}
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface ComDispensingToleranceInterface {}
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface ComCanisterSettingsInterface {}
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface ComCanisterLocalDataInterface {}
}
