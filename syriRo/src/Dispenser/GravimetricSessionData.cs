/*
 * Models forbidden value ranges for gravimetric calibration data. Each DoubleValueRange stores
 * From and To bounds and shows them through TELREVEXDefault conversions as reduced percentages and
 * rpm. ForbiddenDoubleValueRanges owns these ranges as children and maps a desired value out of
 * any range that strictly contains it. Both types serialize to and from XElement, and the
 * collection rebuilds its children from the XML. Clamping in the range setters runs only when the
 * parent collection has a child list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using velveVex;


using hStorageManagementPCL;

using syriRo.Protocol;


namespace syriRo.Dispenser
    {
    public class DoubleValueRange : hSynchronizableBaseItem, IXElementSerializableItem
        {
        /// <summary>
        /// These defaults do not restrict whichever bound is set first.
        /// </summary>
        double _FromValue = double.MinValue;
        double _ToValue = double.MaxValue;
        ForbiddenDoubleValueRanges _Parent;
        hUnitConverter.IUnit _PercUnit;
        hUnitConverter.IUnit _RpmUnit;

        public DoubleValueRange(ForbiddenDoubleValueRanges pParent)
            : base()
            {
            _Parent = pParent;
            Initialize();
            }

        public ForbiddenDoubleValueRanges Parent { get { return _Parent; } }

        public hUnitConverter.IUnit PercUnit
            {
            get
                {
                return _PercUnit;
                }
            }

        public hUnitConverter.IUnit RpmUnit
            {
            get
                {
                return _RpmUnit;
                }
            }

        public double FromValue
            {
            get
                {
                return _FromValue;
                }

            set
                {
                if (_FromValue != value)
                    {
                    // With clamping active, a value above ToValue drops to ToValue and a negative
                    // one becomes 0. A value above TELREVEXDefault.MaxSpeedRpm keeps the previous
                    // FromValue. The bound views and the rpm view are notified as well.
                    if (_Parent?.Childs != null)
                        {
                        if (value > _ToValue) value = _ToValue;
                        else if (value < 0) value = 0;
                        else if (value > TELREVEXDefault.MaxSpeedRpm) value = _FromValue;
                        }

                    _FromValue = value;

                    OnPropertyChanged("FromValue");
                    OnPropertyChanged("FromBindedValue");
                    OnPropertyChanged("FromBindedValueRpm");
                    }
                }
            }

        /// <summary>
        /// The setter validates and converts back, then assigns through FromValue so the clamping
        /// and notifications above still apply.
        /// </summary>
        public double FromBindedValue
            {
            get 
                { 
                return TELREVEXDefault.GetReducedSpeedPercFromSpeedPerc(FromValue); 
                }

            set 
                { 
                value = TELREVEXDefault.ValidatePercValue(value);

                FromValue = TELREVEXDefault.GetSpeedPercFromReducedSpeedPercValue(value); 
                }
            }

        public int FromBindedValueRpm
            {
            get 
                {
                return TELREVEXDefault.GetSpeedRpmFromPerc(FromValue); 
                }

            set 
                {
                value = TELREVEXDefault.ValidateRpmValue(value);

                FromValue = TELREVEXDefault.GetSpeedPercFromRpm(value); 
                }
            }

        public double ToValue
            {
            get
                {
                return _ToValue;
                }

            set
                {
                if (_ToValue != value)
                    {
                    if (_Parent?.Childs != null)
                        {
                        // With clamping active, a value below FromValue is raised to it: with
                        // FromValue 30, setting 20 stores 30. Negative values become 0, and values
                        // above TELREVEXDefault.MaxSpeedRpm are capped at it.
                        if (value < _FromValue) value = _FromValue;
                        else if (value < 0) value = 0;
                        else if (value > TELREVEXDefault.MaxSpeedRpm) value = TELREVEXDefault.MaxSpeedRpm;
                        }

                    _ToValue = value;

                    OnPropertyChanged("ToValue");
                    OnPropertyChanged("ToBindedValue");
                    OnPropertyChanged("ToBindedValueRpm");
                    }
                }
            }

        /// <summary>
        /// Mirrors FromBindedValue for the upper bound.
        /// </summary>
        public double ToBindedValue
            {
            get 
                { 
                return TELREVEXDefault.GetReducedSpeedPercFromSpeedPerc(ToValue);
                }

            set 
                {
                value = TELREVEXDefault.ValidatePercValue(value);

                ToValue = TELREVEXDefault.GetSpeedPercFromReducedSpeedPercValue(value); 
                }
            }

        public int ToBindedValueRpm
            {
            get 
                { 
                return TELREVEXDefault.GetSpeedRpmFromPerc(ToValue);
                }

            set 
                { 
                value = TELREVEXDefault.ValidateRpmValue(value);

                ToValue = TELREVEXDefault.GetSpeedPercFromRpm(value); 
                }
            }

        /// <summary>
        /// Takes the units from three levels up the parent chain. If any link is missing, both
        /// units stay null.
        /// </summary>
        private void Initialize()
            {
            try
                {
                if (_Parent?.Parent?.Parent != null)
                    {
                    var lUnits = _Parent.Parent.Parent.BaseUnits;
                    _PercUnit = lUnits.PercUnit;
                    _RpmUnit = lUnits.RpmUnit;
                    }
                }
            catch (Exception e)
                {
                _Log.Error("Runtime error", e);
                }
            }

        /// <summary>
        /// Both ends are excluded: with bounds 10 and 20, 15 is in range while 10 and 20 are not.
        /// </summary>
        public bool IsInRange(double pValue)
            {
            try
                {
                bool lReturn = false;

                if (pValue.CompareTo(FromValue) > 0 && 
                    pValue.CompareTo(ToValue) < 0) lReturn = true;

                return lReturn;
                }
            catch
                {
                throw;
                }
            }

        /// <summary>
        /// FromValue is loaded before ToValue, so ToValue is clamped against the loaded FromValue.
        /// A missing element makes the cast throw, which is logged and returns false.
        /// </summary>
        public bool FromXElement(XElement pArgs)
            {
            bool lReturn = false;

            try
                {
                if (pArgs != null)
                    {
                    XElement lArgs = pArgs;
                    if (!pArgs.Name.LocalName.Equals(ClassName))
                        lArgs = pArgs.Element(ClassName);

                    FromValue = (double)lArgs.Element("FromValue");
                    ToValue = (double)lArgs.Element("ToValue");

                    lReturn = true;
                    }
                }
            catch (Exception e)
                {
                lReturn = false;
                _Log.Error("Runtime error", e);
                }

            return lReturn;
            }

        public XElement ToXElement()
            {
            XElement lReturn = null;

            try
                {
                lReturn = new XElement(ClassName,
                new XElement("FromValue", FromValue),
                new XElement("ToValue", ToValue)
                );
                }
            catch (Exception e)
                {
                _Log.Error("Runtime error", e);
                lReturn = null;
                }

            return lReturn;
            }
        }

    public class ForbiddenDoubleValueRanges : hSynchronizableBaseItem<DoubleValueRange>
        {
        TELREVEXGravimetricCalibrationData _Parent;
        bool _SetDefaultsRequired;

        public ForbiddenDoubleValueRanges(TELREVEXGravimetricCalibrationData pParent)
            : base()
            {
            _Parent = pParent;
            }

        public TELREVEXGravimetricCalibrationData Parent { get { return _Parent; } }

        public bool SetDefaultsRequired { get { return _SetDefaultsRequired; } }

        /// <summary>
        /// Returns the FromValue of the first child, in child order, that strictly contains the
        /// desired value. Otherwise it returns the value unchanged: with a range of 40 to 60, 50
        /// gives 40, while 60 gives 60.
        /// </summary>
        public double GetAllowedValue(double pDesiredValue)
            {
            try
                {
                double lReturn = pDesiredValue;

                var lFoundItem = Childs?.FirstOrDefault(item => item.IsInRange(pDesiredValue) == true);

                if (lFoundItem != null) lReturn = lFoundItem.FromValue;

                return lReturn;
                }
            catch
                {
                throw;
                }
            }

        /// <summary>
        /// A null argument returns true without touching the children and sets SetDefaultsRequired,
        /// which nothing here clears. Otherwise the children are reset first. A missing collection
        /// element then leaves an empty list and returns true.
        /// </summary>
        public bool FromXElement(XElement pArgs)
            {
            bool lReturn = false;

            try
                {
                if (pArgs != null)
                    {
                    XElement lArgs = pArgs;
                    if (!pArgs.Name.LocalName.Equals(ClassName))
                        lArgs = pArgs.Element(ClassName);

                    var lItems = lArgs?.Elements();

                    ResetChilds();

                    if (lItems != null)
                        {
                        lReturn = true;

                        List<DoubleValueRange> lRanges = new List<DoubleValueRange>();

                        // Each child element is passed whole, so it must be named as the range
                        // class or the range's load fails. The result is the AND of all loads, and
                        // ranges that failed are still added.
                        foreach (var l in lItems)
                            {
                            lRanges.Add(new DoubleValueRange(this));

                            lReturn &= lRanges.Last().FromXElement(l);
                            }

                        // Children are added only after every range has been parsed.
                        foreach (var l in lRanges)
                            {
                            AddChild(l);
                            }
                        }
                    else lReturn = true;
                    }
                else
                    {
                    lReturn = true;
                    _SetDefaultsRequired = true;
                    }
                }
            catch (Exception e)
                {
                lReturn = false;
                _Log.Error("Runtime error", e);
                }

            return lReturn;
            }

        /// <summary>
        /// Returns null when there is no child list. Null results from child ranges are ignored
        /// when the element is built.
        /// </summary>
        public XElement ToXElement()
            {
            XElement lReturn = null;

            try
                {
                if (Childs != null)
                    lReturn = new XElement(ClassName, Childs.Select(myRange => myRange.ToXElement()));
                }
            catch (Exception e)
                {
                _Log.Error("Runtime error", e);
                lReturn = null;
                }

            return lReturn;
            }
        }
    }
