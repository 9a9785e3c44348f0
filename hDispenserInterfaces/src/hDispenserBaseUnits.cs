/*
 * Holds one shared set of display units for dispenser quantities, each a hUnitConverter unit
 * object set up with a factor, digit bounds and a symbol. The constructor fills every property
 * through its public setter. Each setter stores the new reference and raises PropertyChanged with
 * the public property name, so a bound view can refresh when a caller replaces a unit. To change a
 * unit, assign a new object, because nothing in this class edits a unit's fields after
 * construction.
 */
using hUnitConverter;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    public class hDispenserBaseUnits : INotifyPropertyChanged
    {
        /// <summary>
        /// The assignments go through the setters, so each one raises PropertyChanged, but no
        /// handler can be attached yet and nobody is notified. A unit whose initializer omits
        /// MinDigits or MaxDigits keeps whatever its unit class gives by default.
        /// </summary>
        public hDispenserBaseUnits()
        {
            // Most units use Factor 1. Only DSecondsUnit, CSecondsUnit, DaysUnit and the three
            // FractionUnit entries set another Factor.
            StepsUnit = new SingleBlockUnit { Factor = 1, MinDigits = 0, MaxDigits = 0, Symbol = "steps" };
            DegreesUnit = new SingleBlockUnit { Factor = 1, Symbol = "°C" };
            PercUnit = new SingleBlockUnit { Factor = 1, MinDigits = 0, MaxDigits = 2, Symbol = "%" };
            SecondsUnit = new SingleBlockUnit { Factor = 1, MinDigits = 0, MaxDigits = 2, Symbol = "sec" };
            // DSecondsUnit and CSecondsUnit share the "sec" symbol with SecondsUnit but differ in
            // Factor (10 and 100). Each also pins MinDigits equal to MaxDigits, at 1 and 1 and at
            // 2 and 2.
            DSecondsUnit = new SingleBlockUnit { Factor = 10, Symbol = "sec", MinDigits = 1, MaxDigits = 1 };
            CSecondsUnit = new SingleBlockUnit { Factor = 100, Symbol = "sec", MinDigits = 2, MaxDigits = 2 };
            MillisecondsUnit = new SingleBlockUnit { Factor = 1, Symbol = "msec" };
            IntWithoutSymbolUnit = new SingleBlockUnit { Factor = 1, MinDigits = 0, MaxDigits = 0 };
            // IntWithoutSymbolUnit and DoubleWithoutSymbolUnit both leave Symbol unset and differ
            // only in MaxDigits, 0 against 3.
            DoubleWithoutSymbolUnit = new SingleBlockUnit { Factor = 1, MinDigits = 0, MaxDigits = 3 };
            LitersUnit = new SingleBlockUnit { Factor = 1, MinDigits = 0, MaxDigits = 3, Symbol = "lt" };
            MillilitersUnit = new SingleBlockUnit { Factor = 1, MinDigits = 1, MaxDigits = 5, Symbol = "ml" };
            // GramsUnit is the only unit in this set with IsByWeight set to true; every other
            // initializer leaves it unset.
            GramsUnit = new SingleBlockUnit { Factor = 1, MinDigits = 1, MaxDigits = 5, Symbol = "g", IsByWeight = true };
            AccelerationDecelerationUnit = new SingleBlockUnit { Factor = 1, Symbol = "steps/sec^2" };
            MillimitersUnit = new SingleBlockUnit { Factor = 1, Symbol = "mm" };
            RpmUnit = new SingleBlockUnit { Factor = 1, Symbol = "r.p.m." };
            FlowrateUnit = new SingleBlockUnit { Factor = 1, MinDigits = 0, MaxDigits = 3, Symbol = "lt/min" };
            // The large Factor values depend on each other. 3600000 is 60 × 60000, which is
            // MinutesSecondsUnit's Factor times this unit's Fraction of 60. 86400000 is 24 ×
            // 3600000, which matches DaysHoursUnit's Fraction of 24. DaysUnit reuses 86400000, so
            // it and DaysHoursUnit share one Factor. Changing one of these numbers alone breaks
            // those relations.
            HoursMinutesUnit = new FractionUnit { Factor = 3600000, Fraction = 60, IntegerSymbol = "h", Symbol = "min" };
            DaysUnit = new SingleBlockUnit { Factor = 86400000, Symbol = "d" };
            DaysHoursUnit = new FractionUnit { Factor = 86400000, Fraction = 24, IntegerSymbol = "d", Symbol = "h" };
            MinutesSecondsUnit = new FractionUnit { Factor = 60000, Fraction = 60, IntegerSymbol = "min", Symbol = "sec" };
            // IntDropsUnit sets no digit bounds, while DoubleDropsUnit sets 0 to 2. Both use
            // Factor 1 and the "drops" symbol.
            IntDropsUnit = new SingleBlockUnit { Factor = 1, Symbol = "drops" };
            DoubleDropsUnit = new SingleBlockUnit { Factor = 1, MinDigits = 0, MaxDigits = 2, Symbol = "drops" };
            // MinutesUnit uses Factor 1, not the 60000 of MinutesSecondsUnit, even though both
            // carry the "min" symbol.
            MinutesUnit = new SingleBlockUnit { Factor = 1, Symbol = "min", MinDigits = 0, MaxDigits = 0 };
        }

        #region StepsUnit
        /// <summary>
        /// Every property here follows one pattern. The setter compares with != on the IUnit
        /// interface, which is a reference comparison. Reassigning the same object is therefore
        /// ignored, while a new object with identical settings still raises PropertyChanged. Null
        /// is accepted and stored.
        /// </summary>
        private IUnit _StepsUnit;
        public IUnit StepsUnit
        {
            get { return _StepsUnit; }
            set
            {
                if (value != _StepsUnit)
                {
                    _StepsUnit = value;
                    // This string must match the public property name exactly for bindings to
                    // refresh, and nothing checks it at compile time.
                    OnPropertyChanged("StepsUnit");
                }
            }
        }
        #endregion
        #region DegreesUnit
        private IUnit _DegreesUnit;
        public IUnit DegreesUnit
        {
            get { return _DegreesUnit; }
            set
            {
                if (value != _DegreesUnit)
                {
                    _DegreesUnit = value;
                    OnPropertyChanged("DegreesUnit");
                }
            }
        }
        #endregion
        #region PercUnit
        private IUnit _PercUnit;
        public IUnit PercUnit
        {
            get { return _PercUnit; }
            set
            {
                if (value != _PercUnit)
                {
                    _PercUnit = value;
                    OnPropertyChanged("PercUnit");
                }
            }
        }
        #endregion
        #region SecondsUnit
        private IUnit _SecondsUnit;
        public IUnit SecondsUnit
        {
            get { return _SecondsUnit; }
            set
            {
                if (value != _SecondsUnit)
                {
                    _SecondsUnit = value;
                    OnPropertyChanged("SecondsUnit");
                }
            }
        }
        #endregion
        #region DSecUnit
        private IUnit _DSecondsUnit;
        public IUnit DSecondsUnit
        {
            get { return _DSecondsUnit; }
            set
            {
                if (value != _DSecondsUnit)
                {
                    _DSecondsUnit = value;
                    OnPropertyChanged("DSecondsUnit");
                }
            }
        }
        #endregion
        #region CSecUnit
        private IUnit _CSecondsUnit;
        public IUnit CSecondsUnit
        {
            get { return _CSecondsUnit; }
            set
            {
                if (value != _CSecondsUnit)
                {
                    _CSecondsUnit = value;
                    OnPropertyChanged("CSecondsUnit");
                }
            }
        }
        #endregion
        #region MSecUnit
        /// <summary>
        /// The backing field's name differs from the property's. The notification carries
        /// "MillisecondsUnit", the name listeners see.
        /// </summary>
        private IUnit _MSecUnit;
        public IUnit MillisecondsUnit
        {
            get { return _MSecUnit; }
            set
            {
                if (value != _MSecUnit)
                {
                    _MSecUnit = value;
                    OnPropertyChanged("MillisecondsUnit");
                }
            }
        }
        #endregion
        #region IntWithoutSymbolUnit
        private IUnit _IntWithoutSymbolUnit;
        public IUnit IntWithoutSymbolUnit
        {
            get { return _IntWithoutSymbolUnit; }
            set
            {
                if (value != _IntWithoutSymbolUnit)
                {
                    _IntWithoutSymbolUnit = value;
                    OnPropertyChanged("IntWithoutSymbolUnit");
                }
            }
        }
        #endregion
        #region DoubleWithoutSymbolUnit
        private IUnit _DoubleWithoutSymbolUnit;
        public IUnit DoubleWithoutSymbolUnit
        {
            get { return _DoubleWithoutSymbolUnit; }
            set
            {
                if (value != _DoubleWithoutSymbolUnit)
                {
                    _DoubleWithoutSymbolUnit = value;
                    OnPropertyChanged("DoubleWithoutSymbolUnit");
                }
            }
        }
        #endregion
        #region LitersUnit
        private IUnit _LitersUnit;
        public IUnit LitersUnit
        {
            get { return _LitersUnit; }
            set
            {
                if (value != _LitersUnit)
                {
                    _LitersUnit = value;
                    OnPropertyChanged("LitersUnit");
                }
            }
        }
        #endregion
        #region MillilitersUnit
        private IUnit _MillilitersUnit;
        public IUnit MillilitersUnit
        {
            get { return _MillilitersUnit; }
            set
            {
                if (value != _MillilitersUnit)
                {
                    _MillilitersUnit = value;
                    OnPropertyChanged("MillilitersUnit");
                }
            }
        }
        #endregion

        private IUnit _GramsUnit;
        public IUnit GramsUnit
        {
            get { return _GramsUnit; }
            set
            {
                if (value != _GramsUnit)
                {
                    _GramsUnit = value;
                    OnPropertyChanged("GramsUnit");
                }
            }
        }

        /// <summary>
        /// The notification uses the property name "AccelerationDecelerationUnit", not the shorter
        /// backing field name.
        /// </summary>
        private IUnit _AccelerationUnit;
        public IUnit AccelerationDecelerationUnit
        {
            get { return _AccelerationUnit; }
            set
            {
                if (value != _AccelerationUnit)
                {
                    _AccelerationUnit = value;
                    OnPropertyChanged("AccelerationDecelerationUnit");
                }
            }
        }

        #region MillimitersUnit
        private IUnit _MillimitersUnit;
        public IUnit MillimitersUnit
        {
            get { return _MillimitersUnit; }
            set
            {
                if (value != _MillimitersUnit)
                {
                    _MillimitersUnit = value;
                    OnPropertyChanged("MillimitersUnit");
                }
            }
        }
        #endregion
        #region RpmUnit
        private IUnit _RpmUnit;
        public IUnit RpmUnit
        {
            get { return _RpmUnit; }
            set
            {
                if (value != _RpmUnit)
                {
                    _RpmUnit = value;
                    OnPropertyChanged("RpmUnit");
                }
            }
        }
        #endregion

        #region IntDropsUnit
        private IUnit _IntDropsUnit;
        public IUnit IntDropsUnit
        {
            get { return _IntDropsUnit; }
            set
            {
                if (value != _IntDropsUnit)
                {
                    _IntDropsUnit = value;
                    OnPropertyChanged("IntDropsUnit");
                }
            }
        }
        #endregion
        #region DoubleDropsUnit
        private IUnit _DoubleDropsUnit;
        public IUnit DoubleDropsUnit
        {
            get { return _DoubleDropsUnit; }
            set
            {
                if (value != _DoubleDropsUnit)
                {
                    _DoubleDropsUnit = value;
                    OnPropertyChanged("DoubleDropsUnit");
                }
            }
        }
        #endregion

        #region FlowrateUnit
        private IUnit _FlowrateUnit;
        public IUnit FlowrateUnit
        {
            get { return _FlowrateUnit; }
            set
            {
                if (value != _FlowrateUnit)
                {
                    _FlowrateUnit = value;
                    OnPropertyChanged("FlowrateUnit");
                }
            }
        }
        #endregion
        #region HoursMinutesUnit
        /// <summary>
        /// The property is declared as IUnit, so the constructor can store a FractionUnit here and
        /// a SingleBlockUnit elsewhere, and callers may assign either kind.
        /// </summary>
        private IUnit _HoursMinutesUnit;
        public IUnit HoursMinutesUnit
        {
            get { return _HoursMinutesUnit; }
            set
            {
                if (value != _HoursMinutesUnit)
                {
                    _HoursMinutesUnit = value;
                    OnPropertyChanged("HoursMinutesUnit");
                }
            }
        }
        #endregion
        #region MinutesSecondsUnit
        private IUnit _MinutesSecondsUnit;
        public IUnit MinutesSecondsUnit
        {
            get { return _MinutesSecondsUnit; }
            set
            {
                if (value != _MinutesSecondsUnit)
                {
                    _MinutesSecondsUnit = value;
                    OnPropertyChanged("MinutesSecondsUnit");
                }
            }
        }
        #endregion
        #region MinutesUnit
        private IUnit _MinutesUnit;
        public IUnit MinutesUnit
        {
            get { return _MinutesUnit; }
            set
            {
                if (value != _MinutesUnit)
                {
                    _MinutesUnit = value;
                    OnPropertyChanged("MinutesUnit");
                }
            }
        }
        #endregion
        #region DaysUnit
        private IUnit _DaysUnit;
        public IUnit DaysUnit
        {
            get { return _DaysUnit; }
            set
            {
                if (value != _DaysUnit)
                {
                    _DaysUnit = value;
                    OnPropertyChanged("DaysUnit");
                }
            }
        }
        #endregion
        #region DaysHoursUnit
        private IUnit _DaysHoursUnit;
        public IUnit DaysHoursUnit
        {
            get { return _DaysHoursUnit; }
            set
            {
                if (value != _DaysHoursUnit)
                {
                    _DaysHoursUnit = value;
                    OnPropertyChanged("DaysHoursUnit");
                }
            }
        }
        #endregion


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name when at least one handler is attached and does
        /// nothing otherwise. It is private, so only the setters in this class can raise it, and
        /// subclasses cannot.
        /// </summary>
        private void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }
    }
}
