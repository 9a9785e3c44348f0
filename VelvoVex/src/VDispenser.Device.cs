using System.Windows.Forms;

namespace VelvoVex
{
    /// <summary>
    /// The device half of VDispenser: what each dispenser driver does on its own board. The base
    /// class runs formulas, queues and connection settings through these members.
    /// </summary>
    public abstract partial class VDispenser
    {
        /// <summary>Dispenses one formula on the device and reports what was dispensed.</summary>
        public abstract DispensingFormulaReport DispenseFormula(DispensingFormula pFormula);

        /// <summary>Opens the serial connection on COM pPortNumber (or in demo mode).</summary>
        public abstract bool OpenConnection(int pPortNumber, bool pDemoMode);

        /// <summary>Opens the socket connection; drivers that allow sockets override it.</summary>
        public virtual bool OpenConnection(VSocketSettings pSocketSettings)
        {
            return false;
        }

        /// <summary>Opens the connection trying pPortNumber first, then the other ports.</summary>
        public abstract bool OpenConnectionWithAutodetect(int pPortNumber, bool pDemoMode);

        public abstract void CloseConnection();

        /// <summary>Reads the status from the device into _Status.</summary>
        public abstract bool RefreshStatus();

        public abstract bool IsReadyToDispense(bool pRefreshStatus);

        public abstract bool IsInAlarm(bool pRefreshStatus);

        public abstract bool RestoreAlarm();

        public abstract bool Abort();

        public abstract bool WaitForStandBy();

        /// <summary>Communication counters of the driver's link.</summary>
        public abstract SPDiagnostic CommunicationDiagnostic { get; }

        /// <summary>Not all drivers have an advanced settings window.</summary>
        public virtual void ShowAdvancedSettings(bool pAllowEditCode)
        {
        }

        /// <summary>Not all drivers have a manual commands window.</summary>
        public virtual void ShowManualCommands()
        {
            ShowManualCommands(NumberOfCanisters);
        }

        public virtual void ShowManualCommands(int pCircuits)
        {
            ShowManualCommands(pCircuits, null);
        }

        public virtual void ShowManualCommands(int pCircuits, Form pOwnerForm)
        {
        }
    }
}
