/*
 * Keeps a list of volumetric calibration thresholds for one calibration data owner, each with an
 * Ml value and a factor, plus the settings for a global fast calibration. Volume lookups sort the
 * thresholds by Ml and pick the first one whose Ml covers the requested volume, falling back to
 * the last. SetGlobalFactor rescales every other threshold by the ratio between the selected
 * threshold's old and new factor. The list is written to and read from XML sorted by Ml, and paste
 * uses the same XML round-trip for a copied instance plus the owner's calibration options and
 * parameters. Child changes pass through OnChilds_CollectionChanged, which sets each new item's
 * Parent and raises CollectionChanged.
 */
using hDispenserInterfaces;
using hSharedStringsPCL.Properties;
using hStorageManagementPCL;
using hUnitConverter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Exposes the base class's _Childs list through IList and forwards its change notifications as
    /// CollectionChanged. Most members log a failure and then either rethrow it or return a failure
    /// value.
    /// </summary>
    public class TELREVEXVolumetricCalibrationThresholds : hSynchronizableBaseItem<TELREVEXVolumetricCalibrationThreshold>, IList<TELREVEXVolumetricCalibrationThreshold>, INotifyCollectionChanged, IClipboardCopyPaste
    {
        /// <summary>
        /// Set from the constructor argument in Initialize. The LastCalibrationDateTime and
        /// CalibrationSessionOperationStatus setters only push values to it when it is not null.
        /// </summary>
        private TELREVEXCalibrationData _Parent = null;
        /// <summary>
        /// Both this unit and the next are set to the owner's BaseUnits.MillilitersUnit in
        /// Initialize. They stay null when the list is built without a parent.
        /// </summary>
        private IUnit _GlobalFastCalibrationMlUnit = null;
        private IUnit _MinMlToCalibrateUnit = null;
        private E_CalibrationSessionOperationStatus _CalibrationSessionOperationStatus = default(E_CalibrationSessionOperationStatus);
        /// <summary>
        /// Default volume for the global fast calibration. FromXElement and GetDataFrom replace it.
        /// </summary>
        private double _GlobalFastCalibrationMl = 50;
        private DateTime _LastCalibrationDateTime = DateTime.MinValue;
        private double _MinMlToCalibrate = 0.077;
        /// <summary>
        /// The float literal widens to exactly 0.5. FromXElement uses the same default when the
        /// FactorTolerance element is missing.
        /// </summary>
        private double _FactorTolerance = 0.5f;

        public TELREVEXVolumetricCalibrationThresholds(TELREVEXCalibrationData pParent)
        {
            // Initialize rethrows its exceptions, so a failure there makes the constructor throw.
            // For example, a parent whose BaseUnits is null makes the constructor throw.
            Initialize(pParent);
        }

        public IUnit GlobalFastCalibrationMlUnit
        {
            get { return _GlobalFastCalibrationMlUnit; }
        }

        public IUnit MinMlToCalibrateUnit
        {
            get { return _MinMlToCalibrateUnit; }
        }

        public TELREVEXCalibrationData Parent
        {
            get
            {
                return _Parent;
            }

            // Raises PropertyChanged only when the reference actually changes.
            internal set
            {
                if(_Parent != value)
                {
                    _Parent = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime LastCalibrationDateTime
        {
            get
            {
                return _LastCalibrationDateTime;
            }

            // After a real change, the new date is copied to the parent. An exception from the
            // parent is only logged, so this object keeps the new value.
            set
            {
                if(value != _LastCalibrationDateTime)
                {
                    _LastCalibrationDateTime = value;
                    OnPropertyChanged();
                    // The tooltip shows this date when the status is Calibrated.
                    OnPropertyChanged("LastOperationTooltip");
                    try
                    {
                        if (_Parent != null)
                        {
                            _Parent.LastCalibrationDateTime = LastCalibrationDateTime;
                        }
                    }
                    catch (Exception ex)
                    {
                        _Log.Error("Runtime error", ex);
                    }
                }
            }
        }

        public E_CalibrationSessionOperationStatus CalibrationSessionOperationStatus
        {
            get
            {
                return _CalibrationSessionOperationStatus;
            }

            set
            {
                // The change notification fires only on a real change, but the parent update below
                // runs on every assignment.
                if(value != _CalibrationSessionOperationStatus)
                {
                    _CalibrationSessionOperationStatus = value;
                    OnPropertyChanged();
                    OnPropertyChanged("LastOperationTooltip");
                }
                
                // Intentionally out of previous if, necessary to set also modified status in every set of this property
                try
                {
                    // Assigning the same status again still moves the parent to WorkInProgress.
                    // ChangeStatusToModifiedRequiredForThisProperty relies on this and skips these
                    // property names.
                    if (_Parent != null)
                    {
                        this._Parent.CurrentStatus = E_CalibrationDataStatus.WorkInProgress;
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
            }
        }

        /// <summary>
        /// Builds a status text from CalibrationSessionOperationStatus. Undefined, any value not
        /// listed, and any error all give an empty string.
        /// </summary>
        public string LastOperationTooltip
        {
            get
            {
                string rRes = "";
                try
                {
                    switch (CalibrationSessionOperationStatus)
                    {
                        case E_CalibrationSessionOperationStatus.Modified:
                            rRes = Resources.DataModified;
                            break;
                        case E_CalibrationSessionOperationStatus.Calibrated:
                            // The date uses the default DateTime string for the current culture,
                            // with the completion text on a second line after CRLF.
                            rRes = string.Format("{0}\r\n{1}",
                                this.LastCalibrationDateTime,
                                Resources.CalibrationCompleted);
                            break;
                        case E_CalibrationSessionOperationStatus.LastCalibrationFailed:
                            rRes = Resources.CalibrationFailed;
                            break;
                        case E_CalibrationSessionOperationStatus.Undefined:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return rRes;
            }
        }

        public double GlobalFastCalibrationMl
        {
            get
            {
                return _GlobalFastCalibrationMl;
            }

            set
            {
                // GlobalFastCalibrationG, GlobalThreshold and the combined ml/g string are all
                // computed from this value, so each one is notified as well.
                if(_GlobalFastCalibrationMl != value)
                {
                    _GlobalFastCalibrationMl = value;
                    OnPropertyChanged();
                    OnPropertyChanged("GlobalFastCalibrationG");
                    OnPropertyChanged("GlobalThreshold");
                    OnPropertyChanged("GlobalFastCalibrationMlAndGString");
                }
            }
        }

        /// <summary>
        /// Converts GlobalFastCalibrationMl to grams by multiplying it with the association's
        /// ColorantSW, found through Parent.Parent.ParentCanister. For example, 50 ml with
        /// ColorantSW 1.1 gives 55.00000000000001, which rounds to 55 at 2 digits. The result is 0
        /// when any link in that chain is null or an exception occurs.
        /// </summary>
        public double GlobalFastCalibrationG
        {
            get
            {
                double rRes = 0;
                try
                {
                    if (_Parent?.Parent?.ParentCanister?.Association != null)
                    {
                        // This fallback precision is used unless the dispenser's grams unit is a
                        // SingleBlockUnit.
                        int maxDigits = 2;

                        // The `as` cast yields null for any other dispenser type or a broken
                        // chain, which keeps the 2-digit default.
                        SAETPCPRev1Dispenser myDispenser = _Parent.Parent?.ParentCanister?.Parent?.Parent as SAETPCPRev1Dispenser;

                        if (myDispenser != null)
                        {
                            if (myDispenser.BaseUnits?.GramsUnit != null &&
                                myDispenser.BaseUnits.GramsUnit is SingleBlockUnit)
                            {
                                maxDigits = ((SingleBlockUnit)myDispenser.BaseUnits.GramsUnit).MaxDigits;
                            }
                        }

                        rRes = Math.Round(this.GlobalFastCalibrationMl * _Parent.Parent.ParentCanister.Association.ColorantSW, maxDigits);
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return rRes;
            }
        }

        /// <summary>
        /// Produces text such as "50 ml - 55 g". The gram part is left out whenever
        /// GlobalFastCalibrationG is 0, which includes a missing association or a failed
        /// computation.
        /// </summary>
        public string GlobalFastCalibrationMlAndGString
        {
            get
            {
                string rRes = string.Format("{0} ml", this.GlobalFastCalibrationMl);

                double myGCal = GlobalFastCalibrationG;
                if (myGCal != 0)
                {
                    rRes += string.Format(" - {0} g", myGCal);
                }
                return rRes;
            }
        }

        public double MinMlToCalibrate
        {
            get
            {
                return _MinMlToCalibrate;
            }

            set
            {
                if (_MinMlToCalibrate != value)
                {
                    _MinMlToCalibrate = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Returns the list element that GetThresholdFromMl selects for GlobalFastCalibrationMl. It
        /// returns null when GetIndexFromMl reports -1, for example when the list is empty.
        /// </summary>
        public TELREVEXVolumetricCalibrationThreshold GlobalThreshold
        {
            get
            {
                int index = GetIndexFromMl(this.GlobalFastCalibrationMl);

                if (index >= 0)
                {
                    return this.Childs[index];
                }
                return null;
            }
        }

        /// <summary>
        /// Initialize sets this to double.MinValue.
        /// </summary>
        public double LastDetectedGlobalFactor { get; set; }

        /// <summary>
        /// Setting the same value again raises no notification. FromXElement assigns it on every
        /// load, falling back to 0.5.
        /// </summary>
        public double FactorTolerance
        {
            get
            {
                return _FactorTolerance;
            }

            set
            {
                if(value != _FactorTolerance)
                {
                    _FactorTolerance = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Order matters here. Parent is assigned first, then the children are reset, and only then
        /// are the units read from pParent.BaseUnits. Errors are logged and rethrown to the
        /// constructor.
        /// </summary>
        private void Initialize(TELREVEXCalibrationData pParent)
        {
            try
            {
                this.LastDetectedGlobalFactor = double.MinValue;

                Parent = pParent;
                ResetChilds();
                if (pParent != null)
                {
                    hDispenserBaseUnits units = pParent.BaseUnits;
                    this._GlobalFastCalibrationMlUnit = units.MillilitersUnit;
                    this._MinMlToCalibrateUnit = units.MillilitersUnit;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Maps a volume to the position, in the list's current (unsorted) order, of the threshold
        /// that GetThresholdFromMl picks. Returns -1 when no threshold is found, when the picked
        /// threshold is not in the list, or on an error.
        /// </summary>
        public int GetIndexFromMl(double pMl)
        {
            int rRes = -1;
            try
            {
                TELREVEXVolumetricCalibrationThreshold myThreshold = GetThresholdFromMl(pMl);
                if(myThreshold != null)
                {
                    rRes = this.Childs.IndexOf(myThreshold);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                rRes = -1;
            }
            return rRes;
        }

        /// <summary>
        /// Rebuilds the child list in Ml order. Returns true on success and false after logging an
        /// exception.
        /// </summary>
        public bool OrderByML(E_SortingMode pSortingMode)
        {
            bool rRes = false;
            try
            {
                TELREVEXVolumetricCalibrationThreshold[] sortedItems = null;
                if (pSortingMode == E_SortingMode.Ascending)
                {
                    // ToArray materialises the sorted items before ResetChilds empties the list. A
                    // lazy query over `this` would otherwise enumerate an already cleared list.
                    sortedItems = (from myItem in this
                                   orderby myItem.Ml ascending
                                   select myItem).ToArray();
                }
                else if (pSortingMode == E_SortingMode.Descending)
                {
                    sortedItems = (from myItem in this
                                   orderby myItem.Ml descending
                                   select myItem).ToArray();
                }
                this.ResetChilds();

                // Re-adding goes through AddChild, so the collection-changed handler sees each
                // item again.
                foreach (TELREVEXVolumetricCalibrationThreshold myThr in sortedItems)
                {
                    this.AddChild(myThr);
                }

                rRes = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                rRes = false;
            }
            return rRes;
        }

        /// <summary>
        /// Sorts the thresholds by ascending Ml, then returns the first one whose Ml is at least
        /// pMl, or the last one when none qualifies. With Ml 1, 5 and 20: pMl 0.5 gives 1, pMl 3
        /// gives 5, and both pMl 10 and pMl 100 give 20. Returns null when there are no children or
        /// the inner catch fires.
        /// </summary>
        public TELREVEXVolumetricCalibrationThreshold GetThresholdFromMl(double pMl)
        {
            try
            {
                TELREVEXVolumetricCalibrationThreshold rRes = null;
                try
                {
                    if (this.HasChilds)
                    {
                        var orderedList = from myChild in this.Childs
                                          orderby myChild.Ml ascending
                                          select myChild;

                        // The loop stops at the first match because of the rRes == null condition.
                        for (int i = 0; i < orderedList.Count() && rRes == null; i++)
                        {
                            if (i == 0)
                            {
                                if (pMl <= orderedList.ElementAt(i).Ml)
                                {
                                    rRes = orderedList.ElementAt(i);
                                }
                            }
                            else if(i > 0 && 
                                i < orderedList.Count() - 1 &&
                                pMl > orderedList.ElementAt(i - 1).Ml &&
                                pMl <= orderedList.ElementAt(i).Ml)
                            {
                                rRes = orderedList.ElementAt(i);
                            }

                            // This check also runs when the list has a single threshold and
                            // overrides the first-element test. That single threshold is therefore
                            // returned for any pMl.
                            if(i == orderedList.Count() - 1)
                            {
                                // when this threshold will be returned, the function will return always this one variable's factor
                                rRes = orderedList.ElementAt(i);
                            }
                        }

                        if (rRes == null)
                        {
                            _Log.WarnFormat("No volumetric calibration thresholds found for Ml = {0}", pMl);
                            // The fallback threshold has this list as its parent but is not added
                            // to it. GetIndexFromMl therefore finds no position for it.
                            rRes = new TELREVEXVolumetricCalibrationThreshold(this);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    rRes = null;
                }
                return rRes;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Gives the global threshold the new factor and scales every other threshold by the same
        /// proportion. For example, if the global threshold goes from 1.0 to 1.25, the ratio is
        /// 0.8, and another threshold at 2.0 becomes 2.5. Every changed threshold gets the current
        /// time and the GlobalFastCalibration type. The method throws when there is no global
        /// threshold, when pFactor is not greater than 0 (including NaN), or when the ratio is not
        /// positive.
        /// </summary>
        public void SetGlobalFactor(double pFactor)
        {
            try
            {
                TELREVEXVolumetricCalibrationThreshold myThr = this.GlobalThreshold;
                if (myThr != null)
                {
                    if(pFactor > 0)
                    {
                        // The ratio has to be taken before the next line overwrites the global
                        // threshold's factor. Otherwise it would always be 1.
                        double ratio = GlobalThreshold.Factor / pFactor;
                        GlobalThreshold.Factor = pFactor;
                        GlobalThreshold.LastCalibrationDateTime = DateTime.Now;
                        GlobalThreshold.CalibrationType = E_VolumetricCalibrationType.GlobalFastCalibration;

                        // A non-positive ratio means the old global factor was zero or negative.
                        // Dividing by it would give meaningless factors.
                        if (ratio > 0)
                        {
                            // Items for which Equals(myThr) is true are skipped, so the global
                            // threshold is not divided a second time.
                            foreach (TELREVEXVolumetricCalibrationThreshold item in from myChild in this.Childs
                                                                                where !myChild.Equals(myThr)
                                                                                select myChild)
                            {
                                item.Factor = item.Factor / ratio;
                                item.LastCalibrationDateTime = DateTime.Now;
                                item.CalibrationType = E_VolumetricCalibrationType.GlobalFastCalibration;
                            }
                        }
                        else
                        {
                            Exception ex = new Exception(string.Format("Cannot apply global factor {0}, result factor is not a valid value", pFactor));
                            _Log.Warn("SetGlobalFactor failed", ex);
                            // The exception is logged as a warning here and again as an error by
                            // the outer catch, which rethrows it to the caller.
                            throw ex;
                        }
                    }
                    else
                    {
                        Exception ex = new Exception(string.Format("Cannot apply global factor {0}, it's not a valid value", pFactor));
                        _Log.Warn("SetGlobalFactor failed", ex);
                        throw ex;
                    }
                }
                else
                {
                    Exception ex = new Exception(string.Format("Cannot apply global factor {0}, cannot detect global threshold", pFactor));
                    _Log.Warn("SetGlobalFactor failed", ex);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Replaces this list's settings and thresholds with copies of pSource's. Each copied
        /// threshold gets the option at the same index in pOptions.Childs. pOptions needs at least
        /// as many children as pSource has thresholds. Otherwise the indexer throws, the error is
        /// only logged, and the list keeps the thresholds added so far.
        /// </summary>
        public void GetDataFrom(TELREVEXVolumetricCalibrationThresholds pSource, TELREVEXVolumetricThresholdsOptions pOptions)
        {
            try
            {
                this.GlobalFastCalibrationMl = pSource.GlobalFastCalibrationMl;
                this.MinMlToCalibrate = pSource.MinMlToCalibrate;

                this.Clear();

                for (int i = 0; i < pSource.Count; i++)
                {
                    TELREVEXVolumetricCalibrationThreshold pSourceThreshold = pSource[i];
                    // A fresh threshold is created for each source item, so this list never shares
                    // threshold objects with pSource.
                    TELREVEXVolumetricCalibrationThreshold destThr = new TELREVEXVolumetricCalibrationThreshold(this);
                    destThr.GetDataFrom(pSourceThreshold);

                    destThr.SetOption(pOptions.Childs[i]);

                    this.Add(destThr);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Disposes every threshold before emptying the list. An exception is logged and stops the
        /// loop before ResetChilds runs.
        /// </summary>
        public void Dispose()
        {
            try
            {
                foreach (TELREVEXVolumetricCalibrationThreshold myItem in this)
                {
                    myItem.Dispose();
                }

                this.ResetChilds();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Loads the list from XML. The argument may be this class's own element or an element that
        /// contains it. A null argument returns true without changing anything.
        /// GlobalFastCalibrationMl and MinMlToCalibrate must be present, because the explicit
        /// double casts throw on a missing element, and the method then returns false before the
        /// children are reset.
        /// </summary>
        public bool FromXElement(XElement pArgs)
        {
            bool rRes = false;
            try
            {
                if (pArgs != null)
                {
                    XElement myElement = pArgs;
                    if (!pArgs.Name.LocalName.Equals(ClassName))
                    {
                        // If the child element is also missing, myElement becomes null and the
                        // next line throws, which makes the method return false.
                        myElement = pArgs.Element(ClassName);
                    }

                    this.GlobalFastCalibrationMl = (double)myElement.Element("GlobalFastCalibrationMl");
                    this.MinMlToCalibrate = (double)myElement.Element("MinMlToCalibrate");
                    // The nullable cast yields null for a missing element, which is how an absent
                    // FactorTolerance falls back to 0.5.
                    this.FactorTolerance = (double?)myElement.Element("FactorTolerance") != null ? (double)myElement.Element("FactorTolerance") : 0.5f;

                    XElement thresholdsElement = myElement.Element("Thresholds");

                    this.ResetChilds();

                    if (thresholdsElement != null)
                    {
                        // All thresholds are parsed into a temporary list first, with this list as
                        // their parent, and then added in ascending Ml order whatever their order
                        // in the XML.
                        List<TELREVEXVolumetricCalibrationThreshold> lThr = new List<TELREVEXVolumetricCalibrationThreshold>();

                        foreach (XElement item in thresholdsElement.Elements())
                        {
                            lThr.Add(new TELREVEXVolumetricCalibrationThreshold(this));
                            lThr.Last().FromXElement(item);
                        }
                        foreach (var myThr in
                            from myPoint in lThr
                            orderby myPoint.Ml
                            select myPoint)
                        {
                            AddChild(myThr);
                        }
                    }

                    // LastCalibrationDateTime is optional. A missing or unparsable value is
                    // ignored and the previous date is kept.
                    try
                    {
                        this.LastCalibrationDateTime = (DateTime)myElement.Element("LastCalibrationDateTime");
                    }
                    catch { }
                }

                rRes = true;
            }
            catch (Exception ex)
            {
                rRes = false;
                _Log.Error("Runtime error", ex);
            }
            return rRes;
        }

        /// <summary>
        /// Writes the scalar settings followed by a Thresholds element holding the children sorted
        /// by Ml. This is the shape FromXElement reads back. Returns null if building the element
        /// fails.
        /// </summary>
        public XElement ToXElement()
        {
            XElement rRes = null;
            try
            {
                rRes = new XElement(ClassName,
                    new XElement("LastCalibrationDateTime", this.LastCalibrationDateTime),
                    new XElement("GlobalFastCalibrationMl", this.GlobalFastCalibrationMl),
                    new XElement("MinMlToCalibrate", this.MinMlToCalibrate),
                    new XElement("FactorTolerance", this.FactorTolerance)
                    );

                if (this.HasChilds)
                {
                    rRes.Add(new XElement("Thresholds",
                        from myThr in
                            from item in this.Childs
                            orderby item.Ml
                            select item
                        select myThr.ToXElement()
                    ));
                }
                else
                {
                    // An empty Thresholds element is still written, so a reload resets the
                    // children and adds none.
                    rRes.Add(new XElement("Thresholds", ""));
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                rRes = null;
            }
            return rRes;
        }

        #region Collection Members

        /// <summary>
        /// Returns 0 when HasChilds is false, without reading _Childs.
        /// </summary>
        public int Count
        {
            get
            {
                try
                {
                    if(HasChilds)
                    {
                        return _Childs.Count;
                    }
                    return 0;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public TELREVEXVolumetricCalibrationThreshold this[int index]
        {
            get
            {
                try
                {
                    // Indexes the stored order, which OrderByML and FromXElement can change.
                    return _Childs[index];
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }

            set
            {
                try
                {
                    _Childs[index] = value;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }

        public int IndexOf(TELREVEXVolumetricCalibrationThreshold item)
        {
            try
            {
                return _Childs.IndexOf(item);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Parent is set before insertion. The collection-changed handler sets it again for new
        /// items.
        /// </summary>
        public void Insert(int index, TELREVEXVolumetricCalibrationThreshold item)
        {
            try
            {
                item.Parent = this;
                _Childs.Insert(index, item);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public void RemoveAt(int index)
        {
            try
            {
                _Childs.RemoveAt(index);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Goes through AddChild rather than _Childs, unlike Insert.
        /// </summary>
        public void Add(TELREVEXVolumetricCalibrationThreshold item)
        {
            try
            {
                item.Parent = this;
                AddChild(item);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Uses the same ResetChilds path as loading and sorting.
        /// </summary>
        public void Clear()
        {
            try
            {
                ResetChilds();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public bool Contains(TELREVEXVolumetricCalibrationThreshold item)
        {
            try
            {
                return _Childs.Contains(item);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public void CopyTo(TELREVEXVolumetricCalibrationThreshold[] array, int arrayIndex)
        {
            try
            {
                _Childs.CopyTo(array, arrayIndex);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public bool Remove(TELREVEXVolumetricCalibrationThreshold item)
        {
            try
            {
                return _Childs.Remove(item);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public IEnumerator<TELREVEXVolumetricCalibrationThreshold> GetEnumerator()
        {
            try
            {
                return _Childs.GetEnumerator();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            try
            {
                return _Childs.GetEnumerator();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        #endregion

        #region INotifyCollectionChanged Members

        /// <summary>
        /// Raised from OnChilds_CollectionChanged with the same event arguments the child list
        /// produced.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        private void OnCollectionChanged(NotifyCollectionChangedEventArgs pArgs)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, pArgs);
            }
        }

        /// <summary>
        /// Sets Parent on every newly added threshold before the base handler and CollectionChanged
        /// subscribers run. Exceptions are logged and not passed on to the list that raised the
        /// event.
        /// </summary>
        public override void OnChilds_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if(e.NewItems != null)
                {
                    foreach(TELREVEXVolumetricCalibrationThreshold item in e.NewItems)
                    {
                        item.Parent = this;
                    }
                }
                base.OnChilds_CollectionChanged(sender, e);
                OnCollectionChanged(e);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion

        #region Clipboard Members
        /// <summary>
        /// Puts a three-item list on the clipboard: this list, the owner's parent's
        /// CastedCalibrationOptions, and its VolumetricCalibrationParameters, in that order, which
        /// is the layout CanPaste checks. The label joins the formatted pump number with the
        /// colorant code, or an empty code when there is no association. On error the clipboard is
        /// cleared and false is returned.
        /// </summary>
        public bool CopyToClipboard()
        {
            bool rRes = false;
            try
            {
                List<Object> l = new List<object>();
                l.Add(this);
                l.Add(this.Parent.Parent.CastedCalibrationOptions);
                l.Add(this.Parent.Parent.VolumetricCalibrationParameters);
                List<object> lObjsToCopy = l;

                hClipboard.CopyObject(lObjsToCopy, string.Format("{0}-{1}",
                    string.Format(Resources.VolumetricCalibrationCircuit, this.Parent.Parent.Settings.PumpNumber),
                    this.Parent.Parent.ParentCanister?.Association != null ? this.Parent.Parent.ParentCanister.Association.ColorantCode : ""));

                rRes = true;
            }
            catch (Exception ex)
            {
                hClipboard.Clear();
                rRes = false;
                _Log.Error("Runtime error", ex);
            }
            return rRes;
        }
        /// <summary>
        /// Returns true only when the clipboard holds a List&lt;object&gt; of exactly three
        /// non-null items that are, in order, thresholds, calibration options and volumetric
        /// calibration parameters.
        /// </summary>
        public bool CanPaste()
        {
            bool rRes = false;
            try
            {
                rRes = hClipboard.CopiedObject != null;
                if (rRes)
                {
                    List<object> l = hClipboard.CopiedObject as List<object>;

                    rRes = (l != null) && (l.Count == 3);
                    if (rRes)
                    {
                        rRes = l[0] != null && l[0] is TELREVEXVolumetricCalibrationThresholds;
                        if (rRes)
                        {
                            rRes = l[1] != null && l[1] is TELREVEXCalibrationOptions;
                            if (rRes)
                            {
                                rRes = l[2] != null && l[2] is TELREVEXVolumetricCalibrationParameters;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                rRes = false;
                _Log.Error("Runtime error", ex);
            }
            return rRes;
        }
        /// <summary>
        /// Applies the three clipboard items in order: thresholds, options, then parameters. Each
        /// step stops the chain when it returns false, and steps already applied are not undone.
        /// With pSave set, each part is saved right after it is loaded, and a failed save also
        /// stops the chain.
        /// </summary>
        public bool PasteFromClipboard(bool pSave)
        {
            bool rRes = false;
            try
            {
                if (CanPaste())
                {
                    List<object> l = hClipboard.CopiedObject as List<object>;

                    TELREVEXVolumetricCalibrationThresholds myThr = l[0] as TELREVEXVolumetricCalibrationThresholds;
                    // Copying through ToXElement/FromXElement transfers values into this list's
                    // own thresholds rather than sharing the copied objects.
                    rRes = this.FromXElement(myThr.ToXElement());
                    if (rRes)
                    {
                        if (pSave)
                        {
                            rRes = this.Parent.Save();
                        }

                        if (rRes)
                        {
                            TELREVEXCalibrationOptions myOptions = l[1] as TELREVEXCalibrationOptions;
                            rRes = this.Parent.Parent.CastedCalibrationOptions.FromXElement(myOptions.ToXElement());
                            if (rRes)
                            {
                                if (pSave)
                                {
                                    rRes = this.Parent.Parent.CastedCalibrationOptions.Save();
                                }

                                if (rRes)
                                {
                                    TELREVEXVolumetricCalibrationParameters myParams = l[2] as TELREVEXVolumetricCalibrationParameters;
                                    rRes = this.Parent.Parent.VolumetricCalibrationParameters.FromXElement(myParams.ToXElement());
                                    if (rRes)
                                    {
                                        if (pSave)
                                        {
                                            rRes = this.Parent.Parent.VolumetricCalibrationParameters.Save();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                rRes = false;
                _Log.Error("Runtime error", ex);
            }
            return rRes;
        }
        #endregion

        #region hSynchronizableObject Members
        /// <summary>
        /// Only ever turns a true result from the base into false. This covers the two
        /// status-related property names, and any exception also gives false.
        /// </summary>
        public override bool ChangeStatusToModifiedRequiredForThisProperty(string pPropertyName)
        {
            bool rRes = false;
            try
            {
                rRes = base.ChangeStatusToModifiedRequiredForThisProperty(pPropertyName);

                // Modified status muste be changed inside Set of CalibrationSessionOperationStatus property, then is not checked anymore in hStorableClass
                if(rRes == true)
                {
                    // Property names are compared exactly and case-sensitively.
                    if (pPropertyName.Equals("CalibrationSessionOperationStatus") ||
                        pPropertyName.Equals("LastOperationTooltip"))
                    {
                        rRes = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                rRes = false;
            }
            return rRes;
        }
        #endregion
    }
}
