/*
 * Groups base usage by the starting row's SFLevels. The label is either one level chosen by
 * SFIndex, or every level joined with " - " when SFIndex is negative. It is recorded with the base
 * millilitres and grams, the number of dispensed rows and the period. The flag set in OnInitialize
 * puts the query in formula mode, which OnProcessingFormulas serves.
 */
using System;

namespace EvsaBex
{
    public class LogSFUseStatisticsQuery : LogUseStatisticsBaseQuery
    {
        #region Class members definitions
        /// <summary>
        /// -1 by default, meaning all levels; a value at or beyond the level count makes every
        /// formula record nothing.
        /// </summary>
        private int _SFIndex = -1;
        #endregion

        #region Initializers
        public LogSFUseStatisticsQuery()
            : base()
        {
        }

        /// <summary>
        /// Passes true for manage-customers.
        /// </summary>
        public LogSFUseStatisticsQuery(int pSFIndex)
            : this(pSFIndex, true)
        {
        }

        public LogSFUseStatisticsQuery(bool pManageCustomers)
            : base(pManageCustomers)
        {
        }

        public LogSFUseStatisticsQuery(int pSFIndex, bool pManageCustomers)
            : base(pManageCustomers)
        {
            _SFIndex = pSFIndex;
        }
        #endregion

        #region Public properties
        public int SFIndex
        {
            get { return _SFIndex; }
            set { _SFIndex = value; }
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
                if (pCompleteFormula.StartFormulaRow != null && pCompleteFormula.StartFormulaRow.SFLevels != null)
                {
                    string SFCode = "";

                    // For example, with levels X and Y, index 1 gives "Y", index -1 gives "X - Y",
                    // and index 2 gives an empty code, so no use is added.
                    if (_SFIndex >= 0 && _SFIndex < pCompleteFormula.StartFormulaRow.SFLevels.Count)
                    {
                        SFCode = pCompleteFormula.StartFormulaRow.SFLevels[_SFIndex];
                    }
                    else if (_SFIndex < 0)
                    {
                        for (int i = 0; i < pCompleteFormula.StartFormulaRow.SFLevels.Count; i++)
                        {
                            if (SFCode != "")
                            {
                                SFCode += " - ";
                            }
                            SFCode += pCompleteFormula.StartFormulaRow.SFLevels[i];
                        }
                    }
                    if (SFCode != "")
                    {
                        _Statistics.AddUse(SFCode, pCompleteFormula.StartFormulaRow.BaseMl, pCompleteFormula.StartFormulaRow.BaseG
                            , pCompleteFormula.DispensedFormulaRows.Count, pFile);
                    }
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
