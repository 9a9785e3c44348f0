using System;
using System.Globalization;

namespace HERO_UnitText
{
    /// <summary>
    /// How a Unit shows a number.
    /// </summary>
    public enum E_UnitShowType
    {
        /// <summary>One number of parts (Factor / FirstFraction), followed by Symbol.</summary>
        Single,
        /// <summary>One number of minutes from a millisecond value (Factor 60000), followed by EntireSymbol.</summary>
        Single_FromMstoMin,
        /// <summary>One decimal number of parts, as Single.</summary>
        unit_integer,
        /// <summary>The whole units with EntireSymbol, then the rest in FirstFraction parts with Symbol.</summary>
        unit_fraction
    }

    /// <summary>
    /// A measuring unit: converts a base number (grams for a unit by weight, millilitres for one by
    /// volume, or the base of any other quantity such as milliseconds) to its text and back.
    /// One whole unit is Factor base numbers and holds FirstFraction parts; Single and
    /// unit_integer count parts, so one shown part is Factor / FirstFraction base numbers.
    /// </summary>
    public class Unit
    {
        public long ID { get; set; }
        public string Code { get; set; } = "";
        /// <summary>Symbol of the counted part (of the fraction in a fraction unit).</summary>
        public string Symbol { get; set; } = "";
        /// <summary>Symbol of the whole unit, shown by unit_fraction and Single_FromMstoMin.</summary>
        public string EntireSymbol { get; set; } = "";
        public E_UnitShowType UnitShowType { get; set; } = E_UnitShowType.Single;
        /// <summary>Base numbers in one whole unit.</summary>
        public double Factor { get; set; } = 1;
        /// <summary>Parts in one whole unit.</summary>
        public int FirstFraction { get; set; } = 1;
        public int SecondFraction { get; set; }
        public int MinDigitsShown { get; set; }
        public int MaxDigitsShown { get; set; }
        public bool ByWeight { get; set; }
        public bool ShowSymbol { get; set; } = true;

        /// <summary>FirstFraction, where a fraction of 0 or less counts as 1.</summary>
        private int Parts
        {
            get { return FirstFraction > 0 ? FirstFraction : 1; }
        }

        public Unit()
        {
        }

        public Unit(long pID, string pCode, string pSymbol, double pFactor, int pMinDigitsShown, int pMaxDigitsShown, bool pByWeight, bool pShowSymbol)
            : this(pID, pCode, pSymbol, E_UnitShowType.Single, pFactor, 1, 0, "", pMinDigitsShown, pMaxDigitsShown, pByWeight, pShowSymbol)
        {
        }

        public Unit(long pID, string pCode, string pSymbol, E_UnitShowType pUnitShowType, double pFactor, int pFirstFraction, int pSecondFraction, string pEntireSymbol, int pMinDigitsShown, int pMaxDigitsShown, bool pByWeight, bool pShowSymbol)
        {
            ID = pID;
            Code = pCode;
            Symbol = pSymbol;
            UnitShowType = pUnitShowType;
            Factor = pFactor;
            FirstFraction = pFirstFraction;
            SecondFraction = pSecondFraction;
            EntireSymbol = pEntireSymbol;
            MinDigitsShown = pMinDigitsShown;
            MaxDigitsShown = pMaxDigitsShown;
            ByWeight = pByWeight;
            ShowSymbol = pShowSymbol;
        }

        /// <summary>Text of a weight in grams (the caller picks it for a unit by weight).</summary>
        public string GetStringFromG(double pG)
        {
            return GetString(pG);
        }

        /// <summary>Text of a volume in millilitres (the caller picks it for a unit by volume).</summary>
        public string GetStringFromMl(double pMl)
        {
            return GetString(pMl);
        }

        /// <summary>Text of a base number in this unit, e.g. 1500 in a unit of Factor 1000 and symbol "Kg" gives "1.5 Kg".</summary>
        public string GetString(double pNumber)
        {
            double myWhole = pNumber / Factor;
            if (UnitShowType == E_UnitShowType.Single_FromMstoMin)
                return AddSymbol(FormatDigits(myWhole), EntireSymbol);
            if (UnitShowType != E_UnitShowType.unit_fraction)
                return AddSymbol(FormatDigits(myWhole * Parts), Symbol);

            string mySign = myWhole < 0 ? "-" : "";
            myWhole = Math.Abs(myWhole);
            double myEntire = Math.Truncate(myWhole);
            double myRest = Math.Round((myWhole - myEntire) * Parts, MaxDigitsShown);
            if (myRest >= Parts)
            {
                myEntire += 1;
                myRest -= Parts;
            }
            return mySign + AddSymbol(myEntire.ToString("0", CultureInfo.CurrentCulture), EntireSymbol) + " " + AddSymbol(FormatDigits(myRest), Symbol);
        }

        /// <summary>
        /// Base number of a text written in this unit (its symbols may be left out); "1 Y 24" in a
        /// fraction unit of 48 parts and Factor 29.57 gives 1.5 × 29.57. Throws FormatException
        /// when the text holds no number.
        /// </summary>
        public double GetNumberFromString(string pText)
        {
            string myText = (pText ?? "").Trim();
            if (UnitShowType == E_UnitShowType.Single_FromMstoMin)
                return ParseNumber(RemoveSymbol(myText, EntireSymbol)) * Factor;
            if (UnitShowType != E_UnitShowType.unit_fraction)
                return ParseNumber(RemoveSymbol(myText, Symbol)) * Factor / Parts;

            bool myNegative = myText.StartsWith("-");
            if (myNegative)
                myText = myText.Substring(1);
            string myEntireText = myText;
            string myRestText = "";
            int myIndex = EntireSymbol == "" ? -1 : myText.IndexOf(EntireSymbol, StringComparison.OrdinalIgnoreCase);
            if (myIndex >= 0)
            {
                myEntireText = myText.Substring(0, myIndex);
                myRestText = myText.Substring(myIndex + EntireSymbol.Length);
            }
            else
            {
                // Without the whole symbol, a second number is the rest: "1 24".
                string[] myParts = RemoveSymbol(myText, Symbol).Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                myEntireText = myParts.Length > 0 ? myParts[0] : "";
                myRestText = myParts.Length > 1 ? myParts[1] : "";
            }
            myRestText = RemoveSymbol(myRestText, Symbol);
            double myWhole = ParseNumber(myEntireText) + (myRestText == "" ? 0 : ParseNumber(myRestText) / Parts);
            return (myNegative ? -myWhole : myWhole) * Factor;
        }

        private string FormatDigits(double pValue)
        {
            int myMin = Math.Max(0, MinDigitsShown);
            int myMax = Math.Max(myMin, MaxDigitsShown);
            string myFormat = "0" + (myMax > 0 ? "." + new string('0', myMin) + new string('#', myMax - myMin) : "");
            return Math.Round(pValue, myMax).ToString(myFormat, CultureInfo.CurrentCulture);
        }

        private string AddSymbol(string pNumber, string pSymbol)
        {
            return (ShowSymbol && !string.IsNullOrEmpty(pSymbol)) ? pNumber + " " + pSymbol : pNumber;
        }

        private static string RemoveSymbol(string pText, string pSymbol)
        {
            if (string.IsNullOrEmpty(pSymbol))
                return pText.Trim();
            int myIndex = pText.IndexOf(pSymbol, StringComparison.OrdinalIgnoreCase);
            return (myIndex >= 0 ? pText.Remove(myIndex, pSymbol.Length) : pText).Trim();
        }

        private static double ParseNumber(string pText)
        {
            // Either separator is taken as the decimal point: "1,5" and "1.5" are both 1.5.
            string myText = pText.Trim().Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".").Replace(',', '.');
            return double.Parse(myText, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
