/*
 * Result structures for a dispensing run: a report holds a collection of cans, and each can holds
 * its dispensed colorants with a success flag and a can number. DispensedFormulaComponent extends
 * the required component, so each entry carries the requested and the dispensed amounts side by
 * side.
 */
using System.Collections.Generic;

namespace BelvaNo
{
    /// <summary>
    /// Gets the empty colorant code default from the RequiredFormulaComponent constructor.
    /// </summary>
    public class DispensedFormulaComponent : RequiredFormulaComponent, IDispensedFormulaComponent
    {
        #region IDispensedFormulaComponent Members

        public double DispensedMl { get; set; }
        public double DispensedG { get; set; }
        public bool DispensedByWeight { get; set; }
        #endregion IDispensedFormulaComponent Members
    }

    public class DispensedCan : IDispensedCan
    {
        private ICollection<IDispensedFormulaComponent> _Colorants;

        /// <summary>
        /// Starting with an empty list lets callers add colorants right away without creating the
        /// collection.
        /// </summary>
        public DispensedCan()
        {
            _Colorants = new List<IDispensedFormulaComponent>();
        }

        #region IDispensedCan Members

        public ICollection<IDispensedFormulaComponent> Colorants
        {
            get { return _Colorants; }
            set
            {
                if (_Colorants != value)
                {
                    _Colorants = value;
                }
            }
        }

        public bool Result { get; set; }
        public int CanNumber { get; set; }

        #endregion IDispensedCan Members
    }

    public class DispensingReport : IDispensingReport
    {
        private ICollection<IDispensedCan> _Cans;

        /// <summary>
        /// An empty list from the start means a report with no cans is empty rather than null.
        /// </summary>
        public DispensingReport()
        {
            _Cans = new List<IDispensedCan>();
        }

        #region IDispensingReport Members

        public ICollection<IDispensedCan> Cans
        {
            get { return _Cans; }
            // Stored by reference, so later changes to the assigned list show through this report.
            set
            {
                if (_Cans != value)
                {
                    _Cans = value;
                }
            }
        }

        #endregion IDispensingReport Members
    }
}
