/*
 * Report data for a whole dispensed formula: the received header, the total in grams and one entry
 * per component. Components stays null until assigned.
 */
using System.Collections.Generic;

namespace VelvoVex
{
    public class DispensedFormulaReportArgs
    {
        public string ReceivedFormulaHeader { get; set; }
        public double TotDispensedG { get; set; }
        public List<DispensedComponentReportArgs> Components { get; set; }
    }
}
