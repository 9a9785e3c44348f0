using System;
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Raised while the driver tries to restore a lost connection: a listener sets TryToRestore to
    /// have it try again.
    /// </summary>
    public class ConnectionLostDetectedEventArgs : EventArgs
    {
        public bool TryToRestore { get; set; }
    }

    /// <summary>
    /// A dispense test asked from the calibration page: the production to dispense.
    /// </summary>
    public class DispenseTestFromCalibrationEventArgs : EventArgs
    {
        public hDispensingProduction Production { get; set; }
    }

    /// <summary>
    /// Asks the host to save one canister's dispense test results in a text file and in a file
    /// for a spreadsheet.
    /// </summary>
    public class SaveCanisterDispensesTestOnFilesEventArgs : EventArgs
    {
        public CanisterDispensesTestResults CanisterTestResults { get; set; }

        public ICanister InvolvedCanister { get; set; }

        public String TxtFilePath { get; set; }

        public String ExcelFilePath { get; set; }

        /// <summary>
        /// The spreadsheet file is written as standard CSV (comma separated) rather than with the
        /// list separator.
        /// </summary>
        public bool ExcelOnCsvStandard { get; set; }
    }

    /// <summary>
    /// Asks the host to save the dispense test results of every canister.
    /// </summary>
    public class SaveAllCanistersDispensesTestOnFilesEventArgs : EventArgs
    {
        public DispenseTestResults TestResults { get; set; }

        public String TxtFilePath { get; set; }

        public String ExcelFilePath { get; set; }

        public bool ExcelOnCsvStandard { get; set; }
    }
}
