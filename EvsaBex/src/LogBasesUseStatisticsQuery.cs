/*
 * Records base usage per dispensed formula. For each complete formula that has a starting row, it
 * passes the base code, the base millilitres and grams, the number of dispensed rows and the
 * source period to the shared statistics object. OnInitialize sets the formula-processing flag
 * after the base setup has run.
 */
using System;

namespace EvsaBex
{
    public class LogBasesUseStatisticsQuery : LogUseStatisticsBaseQuery
    {
        #region Initializers
        public LogBasesUseStatisticsQuery()
            : base()
        {
        }
        public LogBasesUseStatisticsQuery(bool pManageCustomers)
            : base(pManageCustomers)
        {
        }
        #endregion

        #region Overrideds

        protected override void OnInitialize()
        {
            base.OnInitialize();

            _ProcessFormulas = true;
        }

        protected override void OnProcessingFormulas(LogRowsDispenserCompleteFormula pCompleteFormula, LogPeriod pFile)
        {
            try
            {
                // A formula without a starting row records nothing, because the base code and
                // quantities come only from that row.
                if (pCompleteFormula.StartFormulaRow != null)
                {
                    _Statistics.AddUse(pCompleteFormula.StartFormulaRow.BaseCode, pCompleteFormula.StartFormulaRow.BaseMl, pCompleteFormula.StartFormulaRow.BaseG, pCompleteFormula.DispensedFormulaRows.Count, pFile);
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
