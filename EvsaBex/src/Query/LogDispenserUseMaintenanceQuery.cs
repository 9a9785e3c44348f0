/*
 * Gathers every row of the maintenance family seen during a log query into one list, with formula
 * processing turned off; rows of any other kind are passed over.
 */
using System.Collections.Generic;

namespace EvsaBex.Query
{
    /// <summary> Collects the maintenance rows of the log files </summary>
    public class LogDispenserUseMaintenanceQuery : LogBaseQuery
    {
        private List<LogRowMaintenanceFamily> _MaintenanceRows = new List<LogRowMaintenanceFamily>();

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // This runs after the base initialisation, so this value wins over whatever the base
            // assigns.
            _ProcessFormulas = false;
        }

        public List<LogRowMaintenanceFamily> MaintenanceRows
        {
            get { return _MaintenanceRows; }
        }

        protected override void OnProcessingRow(LogRowBase pRow, LogPeriod pFile)
        {
            if (pRow is LogRowMaintenanceFamily)
            {
                // Rows are added in the order they are processed, and MaintenanceRows hands out
                // this same list, not a copy.
                _MaintenanceRows.Add((LogRowMaintenanceFamily)pRow);
            }
        }
    }
}
