/*
 * Connection contract: open with or without an explicit port number, close, query IsOpen and read
 * an SPDiagnostic.
 */
namespace VelvoVex{
    public interface IMasterDrv {
        void CloseConnection();
        bool OpenConnection();
        bool OpenConnection(int pPortNumber);
        int PortNumber { get; set; }
        bool IsOpen { get; }
        SPDiagnostic MSGDiagnostic { get; }
    }
}
