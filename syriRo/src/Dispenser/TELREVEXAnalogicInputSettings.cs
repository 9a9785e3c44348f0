/*
 * Holds the settings and live conversion of one analog board input, and writes those settings to
 * and reads them from XML. Assigning FromBoardValue converts the raw reading to degrees, using the
 * loaded table or two-point interpolation, and rounds it to a half degree. The result is published
 * through ConvertedTemperatureValue and its text form. The alarm thresholds are kept in degrees,
 * and their raw counterparts are looked up on demand in the same table through
 * GetConvertedValueFromTemperature. Loading a table or new settings does not recompute the current
 * reading; only a new, different FromBoardValue does.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using hSharedStringsPCL;
using hStorageManagementPCL;
using hUnitConverter;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Settings for the analog input. Each raw board reading is turned into a temperature, either
    /// from a loaded table of Bit/Temperature pairs or by straight-line interpolation between two
    /// calibration points. The alarm thresholds are given in degrees.
    /// </summary>
    public class TELREVEXAnalogicInputSettings : hSynchronizableBaseItem
    {

        /// <summary>
        /// Created once in the constructor and read on every conversion and threshold lookup, so a
        /// table loaded into it takes effect on the next reading or threshold read.
        /// </summary>
        TELREVEXAnalogicInputValueConverter _Converter;
        IUnit _DegreesUnit;
        TELREVEXBoardSettings _Parent;

        /// <summary>
        /// Table mode is the default until FromXElement or a caller sets the mode.
        /// </summary>
        E_AnalogicInputValueManagementMode _AnalogicInputValueManagementMode = E_AnalogicInputValueManagementMode.FromCsv;
        /// <summary>
        /// The defaults of 15 and 40 degrees hold only until FromXElement runs, which replaces
        /// both, using an extreme value when an element is missing.
        /// </summary>
        int _AlarmMinDegreesTemperatureThreshold = 15;
        int _MinInterpolationAbsValue;
        int _AlarmMaxDegreesTemperatureThreshold = 40;
        int _MaxInterpolationAbsValue;
        int _MinInterpolationTemperatureValue;
        int _MaxInterpolationTemperatureValue;
        string _Symbol = "°C";
        bool _Enabled;

        /// <summary>
        /// The raw reading last assigned; the interpolation formula and the row predicate both read
        /// it directly.
        /// </summary>
        double _FromBoardValue;
        /// <summary>
        /// Written only through the private setter, and only from the FromBoardValue setter.
        /// </summary>
        double _ConvertedTemperatureValue;

        public TELREVEXAnalogicInputSettings(TELREVEXBoardSettings pParent)
        {
            _Converter = new TELREVEXAnalogicInputValueConverter();
            // Needs a full parent chain; a null parent at any level throws here.
            _DegreesUnit = pParent.Parent.Parent.BaseUnits.DegreesUnit;
            _Parent = pParent;
        }

        public TELREVEXBoardSettings BoardParent { get { return _Parent; } }

        public IUnit DegreesUnit { get { return _DegreesUnit; } }

        public E_AnalogicInputValueManagementMode AnalogicInputValueManagementMode
        {
            get { return _AnalogicInputValueManagementMode; }
            set
            {
                if (_AnalogicInputValueManagementMode != value)
                {
                    _AnalogicInputValueManagementMode = value;
                    OnPropertyChanged();
                    // The two Is* flags derive from the mode, so their change notifications are
                    // raised along with it.
                    OnPropertyChanged("IsAnalogicInputManagedByCsvValues");
                    OnPropertyChanged("IsAnalogicInputManagedByInterpolation");
                }
            }
        }

        public bool IsAnalogicInputManagedByCsvValues { get { return AnalogicInputValueManagementMode == E_AnalogicInputValueManagementMode.FromCsv; } }

        public bool IsAnalogicInputManagedByInterpolation { get { return AnalogicInputValueManagementMode == E_AnalogicInputValueManagementMode.Interpolation; } }

        public int AlarmMinDegreesTemperatureThreshold
        {
            get { return _AlarmMinDegreesTemperatureThreshold; }
            set
            {
                if (_AlarmMinDegreesTemperatureThreshold != value)
                {
                    _AlarmMinDegreesTemperatureThreshold = value;
                    OnPropertyChanged();
                }
            }
        }
        public int AlarmMinConvertedValueThreshold
        {
            get
            {
                int ret = 0;
                try
                {
                    // Only in table mode is a degree threshold mapped back to a raw value.
                    // Interpolation mode returns 0.
                    switch (_AnalogicInputValueManagementMode)
                    {
                        case E_AnalogicInputValueManagementMode.Interpolation:
                            break;
                        case E_AnalogicInputValueManagementMode.FromCsv:
                        default:
                            ret = GetConvertedValueFromTemperature(_AlarmMinDegreesTemperatureThreshold);
                            break;
                    }
                }
                catch (Exception ex) { _Log.Error("Runtime error", ex); }
                return ret;
            }
        }

        public int AlarmMaxDegreesTemperatureThreshold
        {
            get { return _AlarmMaxDegreesTemperatureThreshold; }
            set
            {
                if (_AlarmMaxDegreesTemperatureThreshold != value)
                {
                    _AlarmMaxDegreesTemperatureThreshold = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Mirrors AlarmMinConvertedValueThreshold for the upper limit. It returns the Bit of the
        /// table row nearest to the max degree threshold, or 0 in interpolation mode, on an empty
        /// table or after a logged error. No change notification is raised when the table or the
        /// threshold changes, so bound views must re-read it.
        /// </summary>
        public int AlarmMaxConvertedValueThreshold
        {
            get
            {
                int ret = 0;
                try
                {
                    switch (_AnalogicInputValueManagementMode)
                    {
                        case E_AnalogicInputValueManagementMode.Interpolation:
                            break;
                        case E_AnalogicInputValueManagementMode.FromCsv:
                        default:
                            ret = GetConvertedValueFromTemperature(_AlarmMaxDegreesTemperatureThreshold);
                            break;
                    }
                }
                catch (Exception ex) { _Log.Error("Runtime error", ex); }
                return ret;
            }
        }
        
        public int MinInterpolationAbsValue
        {
            get { return _MinInterpolationAbsValue; }
            set
            {
                if (_MinInterpolationAbsValue != value)
                {
                    _MinInterpolationAbsValue = value;
                    OnPropertyChanged();
                }
            }
        }

        public int MaxInterpolationAbsValue
        {
            get { return _MaxInterpolationAbsValue; }
            set
            {
                if (_MaxInterpolationAbsValue != value)
                {
                    _MaxInterpolationAbsValue = value;
                    OnPropertyChanged();
                }
            }
        }

        public int MinInterpolationTemperatureValue
        {
            get { return _MinInterpolationTemperatureValue; }
            set
            {
                if (_MinInterpolationTemperatureValue != value)
                {
                    _MinInterpolationTemperatureValue = value;
                    OnPropertyChanged();
                }
            }
        }

        public int MaxInterpolationTemperatureValue
        {
            get { return _MaxInterpolationTemperatureValue; }
            set
            {
                if (_MaxInterpolationTemperatureValue != value)
                {
                    _MaxInterpolationTemperatureValue = value;
                    OnPropertyChanged();
                }
            }
        }
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (value != _Symbol)
                {
                    _Symbol = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                if (value != _Enabled)
                {
                    _Enabled = value;
                    OnPropertyChanged();
                }
            }
        }

        public double FromBoardValue
        {
            get { return _FromBoardValue; }
            set
            {
                // The exact double comparison means that assigning the same reading again skips
                // the conversion, even if the mode, table or interpolation bounds changed since.
                if (value != _FromBoardValue)
                {
                    _FromBoardValue = value;
                    // The raw value is announced before the conversion runs, so listeners may
                    // briefly see the new reading next to the previous temperature.
                    OnPropertyChanged();
                    // This outer catch covers the assignment to ConvertedTemperatureValue and its
                    // change notifications. Errors inside the conversion itself are caught by the
                    // inner block, which leaves val at 0.
                    try
                    {
                        double val = 0;
                        try
                        {
                            switch (_AnalogicInputValueManagementMode)
                            {
                                case E_AnalogicInputValueManagementMode.Interpolation:
                                    // Two-point line: (min raw, min temp) and (max raw, max temp).
                                    // Example: raw 100 gives 0 degrees and raw 900 gives 80
                                    // degrees, so a reading of 500 gives 40. If the min and max
                                    // raw values are equal, the double division yields infinity or
                                    // NaN instead of throwing.
                                    val = (_FromBoardValue - _MaxInterpolationAbsValue) / (_MinInterpolationAbsValue - _MaxInterpolationAbsValue) * _MinInterpolationTemperatureValue;
                                    val -= (_FromBoardValue - _MinInterpolationAbsValue) / (_MinInterpolationAbsValue - _MaxInterpolationAbsValue) * _MaxInterpolationTemperatureValue;
                                    break;
                                case E_AnalogicInputValueManagementMode.FromCsv:
                                default:
                                    // With a null table val stays 0. With an empty table,
                                    // FirstOrDefault gives null and Last() throws, which the inner
                                    // catch logs. Both cases publish 0.
                                    if (_Converter != null && _Converter.Items != null)
                                    {
                                        // Takes the first row whose Bit is not above the reading.
                                        // This expects rows ordered by falling Bit, so the row
                                        // just before it brackets the reading from above.
                                        var item = _Converter.Items.FirstOrDefault(IsBitNotAboveBoardValue);
                                        if (item != null)
                                        {
                                            int index = _Converter.Items.IndexOf(item);
                                            // For the first row or an exact Bit match, the
                                            // temperature is taken as is, with no interpolation.
                                            if (index.Equals(0))
                                                val = item.Temperature;
                                            else if (item.Bit.Equals((int)_FromBoardValue))
                                                val = item.Temperature;
                                            else
                                            {
                                                // A nonzero index guarantees that a previous row
                                                // exists. Its Bit is higher than the reading, so the
                                                // divisor is not zero while Bits are distinct.
                                                var PrevItem = _Converter.Items.ElementAt(index - 1);
                                                // Linear step between the previous row (higher Bit)
                                                // and this row. Example: rows (600,20) then (500,30)
                                                // with a reading of 550 give 25.
                                                val = PrevItem.Temperature + ((item.Temperature - PrevItem.Temperature) / ((double)PrevItem.Bit - (double)item.Bit)) * (PrevItem.Bit - _FromBoardValue);
                                            }
                                        }
                                        else
                                            val = _Converter.Items.Last().Temperature;
                                    }
                                    break;
                            }
                        }
                        catch (Exception ex) { _Log.Error("Runtime error", ex); }
                        // Rounds to the nearest half degree, e.g. 23.26 becomes 23.5 and 23.2
                        // becomes 23.0.
                        ConvertedTemperatureValue = Math.Round(Math.Round(val / .5, 0) * .5, 1);
                    }
                    catch (Exception ex) { _Log.Error("Runtime error", ex); }
                }
            }
        }

        /// <summary>
        /// The text form ConvertedTemperatureValueStr is notified together with this value, because
        /// it is built from the same field.
        /// </summary>
        public double ConvertedTemperatureValue
        {
            get { return _ConvertedTemperatureValue; }
            private set
            {
                if (_ConvertedTemperatureValue != value)
                {
                    _ConvertedTemperatureValue = value;
                    OnPropertyChanged();
                    OnPropertyChanged("ConvertedTemperatureValueStr");
                }
            }
        }

        public string ConvertedTemperatureValueStr
        {
            get
            {
                // The number is formatted with the current culture, so 23.5 may appear as "23.5°C"
                // or "23,5°C". A change to Symbol alone does not raise a notification for this
                // property.
                return string.Format("{0}{1}", _ConvertedTemperatureValue, _Symbol);
            }
        }

        /// <summary>
        /// Returns whatever the converter reports, or false after a logged exception. The current
        /// ConvertedTemperatureValue is not recomputed until a different reading is assigned.
        /// </summary>
        public bool LoadConverterDataFromXDocument(string pFullFilePath)
        {
            bool ret = false;
            try
            {
                ret = _Converter.LoadFromXDocument(pFullFilePath);
            }
            catch (Exception ex)
            {
                ret = false;
                _Log.Error("Runtime error", ex);
            }
            return ret;
        }

        /// <summary>
        /// Returns the Bit of the row whose temperature is closest to the one given. On a tie, the
        /// earlier row wins because only a strictly smaller difference replaces it. An empty or
        /// missing table returns 0.
        /// </summary>
        public int GetConvertedValueFromTemperature(int pTemperature)
        {
            int ret = 0;
            try
            {
                if (_Converter != null && _Converter.Items != null && _Converter.Items.Count > 0)
                {
                    // Starting diff at Int32.MaxValue lets the first row with any smaller
                    // difference take the lead. Example: rows (600,20) and (500,30) with 26
                    // degrees give differences 6 then 4, so Bit 500 is returned.
                    int index = 0; int diff = Int32.MaxValue;
                    foreach (var x in _Converter.Items)
                    {
                        var d = Math.Abs(x.Temperature - pTemperature);
                        if (d < diff)
                        {
                            // IndexOf returns the first equal element, which maps back to x as
                            // long as rows compare by reference or are distinct.
                            diff = d; index = _Converter.Items.IndexOf(x);
                        }
                    }
                    ret = _Converter.Items.ElementAt(index).Bit;
                }
            }
            catch (Exception ex) { _Log.Error("Runtime error", ex); }
            return ret;
        }

        /// <summary>
        /// Predicate for the first row at or below the current reading.
        /// </summary>
        private bool IsBitNotAboveBoardValue(TELREVEXAnalogicInputValueConverterItem item)
        {
            // It reads the field rather than taking the reading as a parameter, so it is only
            // valid while the FromBoardValue setter is running.
            return item.Bit <= _FromBoardValue;
        }

        #region IXElementSerializableItem Membri di

        public bool FromXElement(XElement pArgs)
        {
            bool ret = false;
            try
            {
                XElement X = pArgs;
                // Accepts either the class element itself or a parent that contains it. If neither
                // matches, X is null and the first X.Element call throws, so the method returns
                // false without setting anything.
                if (!pArgs.Name.LocalName.Equals(this.ClassName))
                    X = pArgs.Element(this.ClassName);

                // A missing alarm limit loads as MinValue or MaxValue, which effectively disables
                // that limit. Each interpolation bound likewise falls back to an extreme value.
                AlarmMinDegreesTemperatureThreshold = (X.Element("AlarmMinDegreesTemperatureThreshold") != null) ? (int)X.Element("AlarmMinDegreesTemperatureThreshold") : Int32.MinValue;
                AlarmMaxDegreesTemperatureThreshold = (X.Element("AlarmMaxDegreesTemperatureThreshold") != null) ? (int)X.Element("AlarmMaxDegreesTemperatureThreshold") : Int32.MaxValue;
                MinInterpolationAbsValue            = (X.Element("MinInterpolationAbsValue")            != null) ? (int)X.Element("MinInterpolationAbsValue"           ) : Int32.MaxValue;
                MaxInterpolationAbsValue            = (X.Element("MaxInterpolationAbsValue")            != null) ? (int)X.Element("MaxInterpolationAbsValue"           ) : Int32.MaxValue;
                MinInterpolationTemperatureValue    = (X.Element("MinInterpolationTemperatureValue")    != null) ? (int)X.Element("MinInterpolationTemperatureValue"   ) : Int32.MinValue;
                MaxInterpolationTemperatureValue    = (X.Element("MaxInterpolationTemperatureValue")    != null) ? (int)X.Element("MaxInterpolationTemperatureValue"   ) : Int32.MaxValue;

                // A missing or unknown mode falls back to table mode.
                try { AnalogicInputValueManagementMode = (E_AnalogicInputValueManagementMode)Enum.Parse(typeof (E_AnalogicInputValueManagementMode), X.Element("AnalogicInputValueManagementMode").Value); }
                catch (Exception) { AnalogicInputValueManagementMode = E_AnalogicInputValueManagementMode.FromCsv; }

                // A missing symbol falls back to "°C".
                try { Symbol = X.Element("Symbol").Value; }
                catch (Exception ex) { _Log.Error("Runtime error", ex); Symbol = "°C"; }

                // True is returned even when the mode or symbol fell back to a default, because
                // those failures are caught locally.
                ret = true;
            }
            catch (Exception ex) { ret = false; _Log.Error("Runtime error", ex); }
            return ret;
        }

        public XElement ToXElement()
        {
            XElement ret = null;
            try
            {
                // Writes the six numeric settings, the mode as its enum name and the symbol, which
                // is the form FromXElement reads back. Enabled and the live reading values are not
                // part of the element.
                ret = new XElement(this.ClassName,
                    new XElement("AlarmMinDegreesTemperatureThreshold", AlarmMinDegreesTemperatureThreshold),
                    new XElement("AlarmMaxDegreesTemperatureThreshold", AlarmMaxDegreesTemperatureThreshold),
                    new XElement("MinInterpolationAbsValue"           , MinInterpolationAbsValue),
                    new XElement("MaxInterpolationAbsValue"           , MaxInterpolationAbsValue),
                    new XElement("MinInterpolationTemperatureValue"   , MinInterpolationTemperatureValue),
                    new XElement("MaxInterpolationTemperatureValue"   , MaxInterpolationTemperatureValue),
                    new XElement("AnalogicInputValueManagementMode"   , AnalogicInputValueManagementMode),
                    new XElement("Symbol"                             , Symbol)
                    );
            }
            catch (Exception ex) { _Log.Error("Runtime error", ex); ret = null; }
            // The result is null when building the element threw; callers must check for that
            // before adding it to a document.
            return ret;
        }

        #endregion
    }
}
