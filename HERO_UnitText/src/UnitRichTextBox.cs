using System;
using System.Drawing;
using System.Windows.Forms;

namespace HERO_UnitText
{
    /// <summary>
    /// How a UnitRichTextBox limits its value besides MinLimit and MaxLimit.
    /// </summary>
    public enum E_UnitLimitType
    {
        None
    }

    /// <summary>
    /// A text box that shows a number in a Unit (SetUnitFormat) and takes it back as typed.
    /// Number is the base value (grams for a unit by weight, millilitres by volume, or the base of
    /// any other unit); NumberG and NumberMl convert it through the specific weight SW. Typed text
    /// that parses and lies within the enabled limits sets Number; on leaving, the text shows
    /// Number again.
    /// </summary>
    public class UnitRichTextBox : RichTextBox
    {
        private Unit _Unit = new Unit();
        private double _Number;
        private double _SW = 1;
        private bool _Showing;
        private Font _NumbersFont;
        private Font _SymbolsFont;
        private Color _NumbersForeColor = SystemColors.WindowText;
        private Color _SymbolsForeColor = SystemColors.WindowText;

        public UnitRichTextBox()
        {
            Multiline = false;
        }

        public HorizontalAlignment Aligment { get; set; } = HorizontalAlignment.Left;
        public bool FixedHeight { get; set; }
        public E_UnitLimitType LimitType { get; set; } = E_UnitLimitType.None;
        public double MinLimit { get; set; }
        public bool MinLimitEnable { get; set; }
        public bool MinLimitIncluded { get; set; } = true;
        public double MaxLimit { get; set; }
        public bool MaxLimitEnable { get; set; }
        public bool MaxLimitIncluded { get; set; } = true;

        public Font NumbersFont
        {
            get { return _NumbersFont ?? Font; }
            set { _NumbersFont = value; ShowNumber(); }
        }

        public Font SymbolsFont
        {
            get { return _SymbolsFont ?? Font; }
            set { _SymbolsFont = value; ShowNumber(); }
        }

        public Color NumbersForeColor
        {
            get { return _NumbersForeColor; }
            set { _NumbersForeColor = value; ShowNumber(); }
        }

        public Color SymbolsForeColor
        {
            get { return _SymbolsForeColor; }
            set { _SymbolsForeColor = value; ShowNumber(); }
        }

        /// <summary>Sets the unit the value is shown and typed in.</summary>
        public void SetUnitFormat(Unit pUnit)
        {
            _Unit = pUnit ?? new Unit();
            ShowNumber();
        }

        public double Number
        {
            get { return _Number; }
            set { _Number = value; ShowNumber(); }
        }

        /// <summary>Specific weight (g/ml) between NumberG and NumberMl.</summary>
        public double SW
        {
            get { return _SW; }
            set { if (value > 0) _SW = value; }
        }

        public double NumberG
        {
            get { return _Unit.ByWeight ? Number : Number * SW; }
            set { Number = _Unit.ByWeight ? value : value / SW; }
        }

        public double NumberMl
        {
            get { return _Unit.ByWeight ? Number / SW : Number; }
            set { Number = _Unit.ByWeight ? value * SW : value; }
        }

        /// <summary>True when the value lies within the enabled limits.</summary>
        public bool IsInLimits(double pNumber)
        {
            if (MinLimitEnable && (pNumber < MinLimit || (!MinLimitIncluded && pNumber == MinLimit)))
                return false;
            if (MaxLimitEnable && (pNumber > MaxLimit || (!MaxLimitIncluded && pNumber == MaxLimit)))
                return false;
            return true;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            if (!_Showing)
            {
                try
                {
                    double myNumber = _Unit.GetNumberFromString(Text);
                    if (IsInLimits(myNumber))
                        _Number = myNumber;
                }
                catch (FormatException)
                {
                    // Not a number (yet): Number keeps its value and leaving shows it again.
                }
            }
            base.OnTextChanged(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            ShowNumber();
            base.OnLeave(e);
        }

        /// <summary>Writes Number as text, numbers and symbols in their own font and colour.</summary>
        private void ShowNumber()
        {
            _Showing = true;
            try
            {
                string myText = _Unit.GetString(_Number);
                Text = myText;
                for (int i = 0; i < myText.Length; i++)
                {
                    bool myIsNumber = char.IsDigit(myText[i]) || ".,-".IndexOf(myText[i]) >= 0;
                    int myStart = i;
                    while (i + 1 < myText.Length && (char.IsDigit(myText[i + 1]) || ".,-".IndexOf(myText[i + 1]) >= 0) == myIsNumber)
                        i++;
                    Select(myStart, i - myStart + 1);
                    SelectionFont = myIsNumber ? NumbersFont : SymbolsFont;
                    SelectionColor = myIsNumber ? NumbersForeColor : SymbolsForeColor;
                }
                SelectAll();
                SelectionAlignment = Aligment;
                Select(myText.Length, 0);
            }
            finally
            {
                _Showing = false;
            }
        }
    }
}
