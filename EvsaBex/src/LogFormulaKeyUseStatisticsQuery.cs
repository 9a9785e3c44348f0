/*
 * Groups base usage by the formula's key codes. For each complete formula, a label is built from
 * one key chosen by KeyIndex, or from all keys joined with " - " when the index is negative. That
 * label is recorded with the starting row's base quantities, the dispensed-row count and the
 * period. A formula records nothing when it has no starting row, no key list, an out-of-range
 * index or an empty label.
 */
using System;

namespace EvsaBex
{
    public class LogFormulaKeyUseStatisticsQuery : LogUseStatisticsBaseQuery
    {
        #region Class members definitions
        /// <summary>
        /// The default of -1, like any negative value, joins all keys; a non-negative value selects
        /// a single key.
        /// </summary>
        private int _KeyIndex = -1;
        #endregion

        #region Initializers
        public LogFormulaKeyUseStatisticsQuery()
            : base()
        {
        }

        /// <summary>
        /// When only an index is given, manage-customers is passed as true.
        /// </summary>
        public LogFormulaKeyUseStatisticsQuery(int pKeyIndex)
            : this(pKeyIndex, true)
        {
        }

        public LogFormulaKeyUseStatisticsQuery(bool pManageCustomers)
            : base(pManageCustomers)
        {
        }

        public LogFormulaKeyUseStatisticsQuery(int pKeyIndex, bool pManageCustomers)
            : base(pManageCustomers)
        {
            _KeyIndex = pKeyIndex;
        }
        #endregion

        #region Public properties
        public int KeyIndex
        {
            get { return _KeyIndex; }
            set { _KeyIndex = value; }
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
                if (pCompleteFormula.StartFormulaRow != null && pCompleteFormula.StartFormulaRow.Keys != null)
                {
                    string KeyCode = "";

                    if (_KeyIndex >= 0 && _KeyIndex < pCompleteFormula.StartFormulaRow.Keys.Count)
                    {
                        KeyCode = pCompleteFormula.StartFormulaRow.Keys[_KeyIndex];
                    }
                    else if (_KeyIndex < 0)
                    {
                        // For example, keys A, B, C give "A - B - C", while keys "", B give "B",
                        // because the separator is added only once the label is non-empty.
                        for (int i = 0; i < pCompleteFormula.StartFormulaRow.Keys.Count; i++)
                        {
                            if (KeyCode != "")
                            {
                                KeyCode += " - ";
                            }
                            KeyCode += pCompleteFormula.StartFormulaRow.Keys[i];
                        }
                    }
                    if (KeyCode != "")
                    {
                        _Statistics.AddUse(KeyCode, pCompleteFormula.StartFormulaRow.BaseMl, pCompleteFormula.StartFormulaRow.BaseG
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
