/*
 * Turns generic dispenser log rows into one class per formula step and reads each step's raw text
 * columns into typed values. FromLogRowBase picks the step class from the row's Type. Each step
 * class fills its typed fields from the information or addition text in
 * OnProcessingAdditionalInformation, writes them back in the same format in
 * OnCalculatingAdditionalInformation, and empties them in OnResettingAll.
 * LogRowsDispenserCompleteFormula then sorts a formula's rows into its start row, dispensed rows,
 * event rows and end row.
 */
using System;
using System.Collections.Generic;
using SelbeBex.Statics;

namespace EvsaBex
{
    /// <summary>
    /// Dispenser row; the type tells which formula step it is (start, dispensed, dispensing event,
    /// end) and FromLogRowBase gives the class of that step.
    /// </summary>
    public class LogRowDispenserFamily : LogRowBase
    {
        public LogRowDispenserFamily() : base() { }

        public LogRowDispenserFamily(LogRowBase pLogRowBase) : this()
        {
            GetFromLogRowBase(pLogRowBase);
        }

        public static LogRowDispenserFamily FromLogRowBase(LogRowBase pLogRowBase)
        {
            // For example, a row typed Dispensed becomes a LogRowDispenserDispensed. Unknown and
            // every other type stay a plain LogRowDispenserFamily.
            switch (pLogRowBase.Type)
            {
                case E_TWLogType.StartFormula:
                    return new LogRowDispenserStartFormula(pLogRowBase);
                case E_TWLogType.Dispensed:
                    return new LogRowDispenserDispensed(pLogRowBase);
                case E_TWLogType.DispensingEvent:
                    return new LogRowDispenserDispensingEvent(pLogRowBase);
                case E_TWLogType.EndFormula:
                    return new LogRowDispenserEndFormula(pLogRowBase);
                default:
                    return new LogRowDispenserFamily(pLogRowBase);
            }
        }

        /// <summary>
        /// Commas become dots before parsing, so "12,5" and "12.5" both give 12.5. Text that does
        /// not parse gives 0, because TryParse sets the out value to 0 on failure and its return
        /// value is ignored here.
        /// </summary>
        internal static double ParseQty(string pValue)
        {
            double Result = 0;
            double.TryParse(pValue.Replace(',', '.'), System.Globalization.NumberStyles.Float, StringConversions.NFI, out Result);
            return Result;
        }
    }

    /// <summary>
    /// Start of a formula: information is the base code, addition is
    /// "ML=&lt;base ml&gt;;G=&lt;base g&gt;;KEYS=k1|k2;SF=s1|s2".
    /// </summary>
    public class LogRowDispenserStartFormula : LogRowDispenserFamily
    {
        private string _BaseCode = "";
        private double _BaseMl;
        private double _BaseG;
        /// <summary>
        /// Keys and SF levels keep their order in the file. Each parse puts new lists in these
        /// fields, so a list taken from the getter earlier keeps its old contents.
        /// </summary>
        private List<string> _Keys = new List<string>();
        private List<string> _SFLevels = new List<string>();

        public LogRowDispenserStartFormula() : base() { }
        public LogRowDispenserStartFormula(LogRowBase pLogRowBase) : base(pLogRowBase) { }

        public string BaseCode { get { return _BaseCode; } set { _BaseCode = value; } }
        public double BaseMl { get { return _BaseMl; } set { _BaseMl = value; } }
        public double BaseG { get { return _BaseG; } set { _BaseG = value; } }
        public List<string> Keys { get { return _Keys; } set { _Keys = value; } }
        public List<string> SFLevels { get { return _SFLevels; } set { _SFLevels = value; } }

        protected override void OnProcessingAdditionalInformation()
        {
            base.OnProcessingAdditionalInformation();
            _BaseCode = _OnFileInformation;
            _Keys = new List<string>();
            _SFLevels = new List<string>();
            // For example, "ML=100;G=130,5;KEYS=a|b;SF=1" gives BaseMl 100, BaseG 130.5, Keys a
            // and b, and SFLevels 1. Empty items and items without '=' are skipped, and unknown
            // keys are ignored. ML and G only change when present, whereas the lists always start
            // empty.
            foreach (string Item in _OnFileAddition.Split(';'))
            {
                // The first '=' splits key from value, so a value may itself contain '='.
                int Eq = Item.IndexOf('=');
                if (Eq < 0)
                {
                    continue;
                }
                string Value = Item.Substring(Eq + 1).Trim();
                // Keys are trimmed and upper-cased, so " ml " and "Ml" both match "ML".
                switch (Item.Substring(0, Eq).Trim().ToUpper())
                {
                    case "ML":
                        _BaseMl = ParseQty(Value);
                        break;
                    case "G":
                        _BaseG = ParseQty(Value);
                        break;
                    case "KEYS":
                        // Empty entries are removed, so "KEYS=" gives no keys and "a||b" gives
                        // two.
                        _Keys.AddRange(Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    case "SF":
                        _SFLevels.AddRange(Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                }
            }
        }

        protected override void OnCalculatingAdditionalInformation()
        {
            base.OnCalculatingAdditionalInformation();
            _OnFileInformation = _BaseCode;
            // All four keys are always written, even with empty lists ("KEYS=;SF="). That text
            // parses back to empty lists, so a write and a read give the same values.
            _OnFileAddition = "ML=" + _BaseMl.ToString(StringConversions.NFI) + ";G=" + _BaseG.ToString(StringConversions.NFI)
                + ";KEYS=" + String.Join("|", _Keys) + ";SF=" + String.Join("|", _SFLevels);
        }

        protected override void OnResettingAll()
        {
            base.OnResettingAll();
            _BaseCode = "";
            _BaseMl = 0;
            _BaseG = 0;
            _Keys = new List<string>();
            _SFLevels = new List<string>();
        }
    }

    /// <summary> One colorant of a dispensed formula </summary>
    public class FormulaComponent
    {
        public string Code = "";
        public double QtyMl;
        public double QtyG;

        public FormulaComponent() { }

        public FormulaComponent(string pCode, double pMl, double pG)
        {
            Code = pCode;
            QtyMl = pMl;
            QtyG = pG;
        }
    }

    /// <summary>
    /// One dispensed can: information is the formula, "code=ml/g" per colorant joined by ";".
    /// </summary>
    public class LogRowDispenserDispensed : LogRowDispenserFamily
    {
        private List<FormulaComponent> _DispensedFormula = new List<FormulaComponent>();

        public LogRowDispenserDispensed() : base() { }
        public LogRowDispenserDispensed(LogRowBase pLogRowBase) : base(pLogRowBase) { }

        public List<FormulaComponent> DispensedFormula
        {
            get { return _DispensedFormula; }
            set { _DispensedFormula = value; }
        }

        protected override void OnProcessingAdditionalInformation()
        {
            base.OnProcessingAdditionalInformation();
            _DispensedFormula = new List<FormulaComponent>();
            // Empty entries are removed, so a trailing ';' adds no component.
            foreach (string Item in _OnFileInformation.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The last '=' splits code from quantities, so a code containing '=' stays whole.
                int Eq = Item.LastIndexOf('=');
                if (Eq < 0)
                {
                    continue;
                }
                string[] Qty = Item.Substring(Eq + 1).Split('/');
                // For example, "W1=12.5/15.2" gives code W1 with 12.5 ml and 15.2 g, and "W1=12.5"
                // gives 0 g. Split always returns at least one element, so Qty[0] exists.
                _DispensedFormula.Add(new FormulaComponent(Item.Substring(0, Eq).Trim(), ParseQty(Qty[0]), Qty.Length > 1 ? ParseQty(Qty[1]) : 0));
            }
        }

        protected override void OnCalculatingAdditionalInformation()
        {
            base.OnCalculatingAdditionalInformation();
            List<string> Items = new List<string>();
            foreach (FormulaComponent Component in _DispensedFormula)
            {
                // Grams are written even when 0, so a component read from "W1=12.5" is written
                // back as "W1=12.5/0".
                Items.Add(Component.Code + "=" + Component.QtyMl.ToString(StringConversions.NFI) + "/" + Component.QtyG.ToString(StringConversions.NFI));
            }
            _OnFileInformation = String.Join(";", Items);
        }

        protected override void OnResettingAll()
        {
            base.OnResettingAll();
            _DispensedFormula = new List<FormulaComponent>();
        }
    }

    /// <summary> An event while a formula is dispensed (information: the event text) </summary>
    public class LogRowDispenserDispensingEvent : LogRowDispenserFamily
    {
        public LogRowDispenserDispensingEvent() : base() { }
        public LogRowDispenserDispensingEvent(LogRowBase pLogRowBase) : base(pLogRowBase) { }
    }

    public class LogRowDispenserEndFormula : LogRowDispenserFamily
    {
        public LogRowDispenserEndFormula() : base() { }
        public LogRowDispenserEndFormula(LogRowBase pLogRowBase) : base(pLogRowBase) { }
    }

    /// <summary> The rows of one formula: its start row, the dispensed cans, the events and the end row </summary>
    public class LogRowsDispenserCompleteFormula
    {
        private LogRowDispenserStartFormula _StartFormulaRow;
        private LogRowDispenserEndFormula _EndFormulaRow;
        private List<LogRowDispenserDispensed> _DispensedFormulaRows = new List<LogRowDispenserDispensed>();
        private List<LogRowDispenserDispensingEvent> _DispensingEventRows = new List<LogRowDispenserDispensingEvent>();

        /// <summary>
        /// Rows are sorted by their runtime class. The four step classes are siblings, so at most
        /// one test matches. A plain LogRowDispenserFamily row matches none and is dropped. With
        /// several start or end rows the last one wins, and with none the property stays null.
        /// Dispensed and event rows keep their input order.
        /// </summary>
        public LogRowsDispenserCompleteFormula(List<LogRowDispenserFamily> pRows)
        {
            foreach (LogRowDispenserFamily Row in pRows)
            {
                if (Row is LogRowDispenserStartFormula)
                {
                    _StartFormulaRow = (LogRowDispenserStartFormula)Row;
                }
                else if (Row is LogRowDispenserDispensed)
                {
                    _DispensedFormulaRows.Add((LogRowDispenserDispensed)Row);
                }
                else if (Row is LogRowDispenserDispensingEvent)
                {
                    _DispensingEventRows.Add((LogRowDispenserDispensingEvent)Row);
                }
                else if (Row is LogRowDispenserEndFormula)
                {
                    _EndFormulaRow = (LogRowDispenserEndFormula)Row;
                }
            }
        }

        public LogRowDispenserStartFormula StartFormulaRow { get { return _StartFormulaRow; } }
        public LogRowDispenserEndFormula EndFormulaRow { get { return _EndFormulaRow; } }
        public List<LogRowDispenserDispensed> DispensedFormulaRows { get { return _DispensedFormulaRows; } }
        public List<LogRowDispenserDispensingEvent> DispensingEventRows { get { return _DispensingEventRows; } }
    }
}
