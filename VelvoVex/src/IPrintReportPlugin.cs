/*
 * Printing plugin contract holding PrinterSettings and a VDispenser, with PrintReport overloads
 * for one DispensingFormulaReport or a list of them.
 */
using System.Collections.Generic;
using VelvoVex;
using System.Drawing.Printing;
namespace VelvoVex{
    public interface IPrintReportPlugin {
        PrinterSettings PrinterSettings { get; set; }
        VDispenser Drv { get; set; }

        void PrintReport(DispensingFormulaReport pReport);
        void PrintReport(List<DispensingFormulaReport> pReportList);
    }
}
