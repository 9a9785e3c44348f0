/*
 * Data holders for a formula sent to the dispenser: a collection of required colorant components
 * plus can count, barcode, label and color details. DispensingFormula starts with an empty
 * component list, an empty barcode and no label printing, so a new instance can be filled in
 * without further setup.
 */
using System.Collections.Generic;

namespace BelvaNo
{
    public class RequiredFormulaComponent : IRequiredFormulaComponent
    {
        public RequiredFormulaComponent()
        {
            // Only the code gets a default; the amounts start at zero and PurgeNeeded at false.
            ColorantCode = "";
        }

        #region IRequiredFormulaComponent Members

        public int ColorantID { get; set; }
        public string ColorantCode { get; set; }
        public double RequiredMl { get; set; }
        public double RequiredG { get; set; }
        public bool PurgeNeeded { get; set; }

        #endregion IRequiredFormulaComponent Members
    }

    public class DispensingFormula : IDispensingFormula
    {
        private ICollection<IRequiredFormulaComponent> _Components;
        /// <summary>
        /// Set to 1 here and written nowhere else in this class.
        /// </summary>
        private int _CurrentCan = 1;

        public DispensingFormula()
        {
            _Components = new List<IRequiredFormulaComponent>();
            Barcode = "";
            LabelPrintMode = E_LabelPrintMode.Never;
        }

        #region IDispensingFormula Members

        public string Barcode { get; set; }

        public ICollection<IRequiredFormulaComponent> Components
        {
            get { return _Components; }
            // The given collection is stored by reference as it is, null included.
            set
            {
                if (_Components != value)
                {
                    _Components = value;
                }
            }
        }

        public int CurrentCan
        {
            get { return _CurrentCan; }
            // The setter discards the value, so CurrentCan always reads 1 whatever the caller
            // assigns.
            set { }
        }

        public string[] Keys { get; set; }

        public string[] Selections { get; set; }

        public int TotalCans { get; set; }

        public E_LabelPrintMode LabelPrintMode { get; set; }

        public bool HasColorInformation { get; set; }

        public int ColorARGB { get; set; }

        #endregion IDispensingFormula Members
    }
}
