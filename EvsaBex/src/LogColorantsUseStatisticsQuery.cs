/*
 * Sums colorant usage row by row. Formula processing is switched off, and the formula components
 * of each dispensed row are added to the shared statistics as code, millilitres, grams and source
 * period. Rows of any other kind add nothing.
 */
using System;

namespace EvsaBex
{
    public class LogColorantsUseStatisticsQuery : LogUseStatisticsBaseQuery
    {
        #region Initializers
        public LogColorantsUseStatisticsQuery() : base() {
        }
        public LogColorantsUseStatisticsQuery(bool pManageCustomers)
            : base(pManageCustomers)
        {
        }
        #endregion

        #region Overrideds

        protected override void OnInitialize()
        {
            base.OnInitialize();

            _ProcessFormulas = false;
        }

        protected override void OnProcessingRow(LogRowBase pRow, LogPeriod pFile)
        {
            try
            {
                if (pRow is LogRowDispenserDispensed)
                {
                    #region if LogRowDispenserDispensed

                    LogRowDispenserDispensed DispRow = (LogRowDispenserDispensed)pRow;

                    // A dispensed row with no formula is skipped, and each component counts as one
                    // use with its own quantities.
                    if (DispRow.DispensedFormula != null)
                    {
                        foreach (FormulaComponent Component in DispRow.DispensedFormula)
                        {
                            _Statistics.AddUse(Component.Code, Component.QtyMl, Component.QtyG, pFile);
                        }
                    }

                    #endregion
                }
            }
            catch (System.Exception ex)
            {
                throw (ex);
            }
        }
        #endregion
    }
}
