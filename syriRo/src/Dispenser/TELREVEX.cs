/*
 * Holds one circuit's volumetric calibration settings and its volumetric threshold options, and
 * moves them to and from XML with LINQ to XML. TELREVEXVolumetricCalibrationParameters is the
 * storable root. It is built for one TELREVEXCircuit, names its file after the pump number, and
 * takes its folder and milliliter unit from the parent dispenser. It owns one intermediate-points
 * collection and one multiple-steps object as its children. Each class reads XML through
 * FromXElement, which accepts either its own element or a parent holding it, and writes XML
 * through ToXElement; these methods log errors and report them as false or null instead of
 * rethrowing, while the root's initialization rethrows. The threshold options form a separate
 * collection whose items keep their three flags consistent through setters that call each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;




using System.Xml.Linq;

using hStorageManagementPCL;


using hUnitConverter;

using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    #region volumetric threshold options object

    /// <summary>
    /// One threshold's choice between a fast and an advanced mode, plus whether it is selected at
    /// all; the three setters call each other so that a selected item keeps exactly one of FastMode
    /// and AdvancedMode set, and deselecting clears both.
    /// </summary>
    public class TELREVEXVolumetricThresholdOptions : 
        hSynchronizableBaseItem,
        IXElementSerializableItem
    {
        #region members and costructor

        private bool _AdvancedMode;
        /// <summary>
        /// The defaults are selected with fast mode on, which already satisfies the rule that the
        /// setters keep.
        /// </summary>
        private bool _Selected = true;
        private bool _FastMode = true;

        #endregion
        
        #region Public E_SyncBaseProperty interface

        public bool Selected
        {
            get
            {
                return _Selected;
            }
            set
            {
                if (value != _Selected)
                {
                    _Selected = value;
                    // The change is announced before the cascade below, so listeners of Selected
                    // can still see FastMode and AdvancedMode holding their old values.
                    OnPropertyChanged("Selected");
                    // Deselecting clears both modes; reselecting with neither mode set falls back
                    // to fast mode, so a selected item is not left without a mode.
                    if (false == value)
                    {
                        FastMode = false;
                        AdvancedMode = false;
                    }
                    else if (false == FastMode && false == AdvancedMode)
                    {
                        FastMode = true;
                    }
                }
            }
        }

        public bool FastMode
        {
            get
            {
                return _FastMode;
            }
            set
            {
                if (value != _FastMode)
                {
                    _FastMode = value;
                    OnPropertyChanged("FastMode");
                    // Fast and advanced exclude each other: turning fast on clears advanced, and
                    // turning it off on a selected item switches to advanced rather than leaving
                    // no mode. On a deselected item, turning fast off leaves both modes off.
                    if (value)
                    {
                        AdvancedMode = false;
                    }
                    else if (true == Selected && false == AdvancedMode)
                    {
                        AdvancedMode = true;
                    }
                }
            }
        }

        public bool AdvancedMode
        {
            get
            {
                return _AdvancedMode;
            }
            set
            {
                if (value != _AdvancedMode)
                {
                    _AdvancedMode = value;
                    OnPropertyChanged("AdvancedMode");
                    // Mirror of FastMode: turning advanced on clears fast, and turning it off on a
                    // selected item with fast also off switches back to fast. The nested setter
                    // calls end because each setter does nothing when the value is unchanged.
                    if (value)
                    {
                        FastMode = false;
                    }
                    else if (false == FastMode && true == Selected)
                    {
                        FastMode = true;
                    }
                }
            }
        }

        #endregion

        #region Serialization and Items

        public bool FromXElement( XElement pArgs )
        {
            bool ret = false;

            try
            {
                XElement xeContent = pArgs;
                // Accepts either this class's own element or a parent that holds it as a direct
                // child; if neither is the case, xeContent is null and the exception below turns
                // that into false.
                if (false == pArgs.Name.LocalName.Equals(ClassName))
                {
                    xeContent = pArgs.Element(ClassName);
                }

                // Values pass through the cascading setters, so order matters: Selected is applied
                // last so that a stored false clears any mode turned on by the earlier lines.
                // Example: stored false for all three on a default item turns FastMode off, which
                // switches AdvancedMode on, and then Selected false clears both, ending with all
                // three false. Missing elements fall back to the class defaults.
                AdvancedMode = ((bool?)xeContent.Element("AdvancedMode")) ?? false;
                FastMode = ((bool?)xeContent.Element("FastMode")) ?? true;
                Selected = ((bool?)xeContent.Element("Selected")) ?? true;

                ret = true;
            }
            catch (Exception e)
            {
                // Malformed text makes the bool conversion throw; properties assigned before that
                // point keep their new values.
                _Log.Error("Runtime error", e);
                ret = false;
            }

            return ret;
        }

        public XElement ToXElement(  )
        {
            XElement xeRet = null;
            
            try
            {

                // Writes the three flags as child elements under the same names that FromXElement
                // reads.
                xeRet = new XElement(ClassName,
                            new XElement( "AdvancedMode", AdvancedMode ),
                            new XElement( "FastMode", FastMode ),
                            new XElement( "Selected", Selected )
                            );
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                xeRet = null;
            }

            return xeRet;
        }

        #endregion
    }

    /// <summary>
    /// Collection of threshold options held as children of the synchronizable base item, with a
    /// copy method and an XML round trip.
    /// </summary>
    public class TELREVEXVolumetricThresholdsOptions : 
        hSynchronizableBaseItem<TELREVEXVolumetricThresholdOptions>,
        IXElementSerializableItem
    {
        #region Public methods

        public void GetDataFrom(TELREVEXVolumetricThresholdsOptions pSource)
        {
            try
            {
                // Each source item is copied into a new item; the existing children of this
                // collection are not cleared first, so the copies are appended.
                foreach (TELREVEXVolumetricThresholdOptions myThreshold in pSource.Childs)
                {
                    // The initializer assigns through the cascading setters in the order Advanced,
                    // Fast, Selected, the same order the item's FromXElement uses.
                    this.AddChild(
                        new TELREVEXVolumetricThresholdOptions()
                        {
                            AdvancedMode = myThreshold.AdvancedMode,
                            FastMode = myThreshold.FastMode,
                            Selected = myThreshold.Selected
                        }
                    );
                }
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
            }
        }       

        #endregion

        #region Serialization and Items

        public bool FromXElement( XElement pArgs )
        {
            bool ret = true;

            try
            {
                // A null argument is not treated as an error: the method returns true and leaves
                // the children untouched.
                if ( null != pArgs )
                {
                    XElement xeContent = pArgs;
                    if (false == pArgs.Name.LocalName.Equals(ClassName))
                    {
                        xeContent = pArgs.Element(ClassName);
                    }

                    // Every direct child element is treated as one threshold, whatever its name.
                    IEnumerable<XElement> xThresholds = xeContent.Elements();

                    // Children are cleared only after the container is found, so a missing
                    // container throws first and keeps the current children.
                    ResetChilds();

                    if (null != xThresholds)
                    {
                        List<TELREVEXVolumetricThresholdOptions> myThresholds = 
                            new List<TELREVEXVolumetricThresholdOptions>();
                        // All items are parsed before any is added; an item that fails to parse is
                        // still added with whatever it read, but it makes the method return false.
                        foreach (XElement myThresholdElement in xThresholds)
                        {
                            myThresholds.Add(new TELREVEXVolumetricThresholdOptions());
                            if (false == myThresholds.Last().FromXElement(myThresholdElement))
                            {
                                ret = false;
                            }
                        }

                        foreach (TELREVEXVolumetricThresholdOptions myThreshold in myThresholds)
                        {
                            AddChild( myThreshold );
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                ret = false;
            }

            return ret;
        }
        
        public XElement ToXElement( )
        {
            XElement myRet = null;

            try
            {
                // Each child writes its own element inside this class's element; a child that
                // returns null is dropped, because LINQ to XML ignores null content.
                myRet = new XElement(ClassName,
                    Childs.Select(myThreshold => myThreshold.ToXElement()));
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                myRet = null;
            }

            return myRet;
        }

        #endregion
    }

    #endregion

    #region volumetric calibration parameters collection

    /// <summary>
    /// Storable root of the volumetric calibration settings for one circuit; its two children, the
    /// intermediate points and the multiple steps, are created once in Initialize and reused on
    /// every load.
    /// </summary>
    public class TELREVEXVolumetricCalibrationParameters : hStorableBaseItem
    {
        #region Members and constructor


        private TELREVEXCircuit _CircuitParent;

        /// <summary>
        /// Instance of object containing parameters used in volumetric calibration, related to points selection
        /// </summary>
        private TELREVEXVolumetricCalibrationIntermediatePoints _PointsSettings;

        /// <summary>
        /// Instance of object containing parameters used in volumetric calibration
        /// </summary>
        private TELREVEXVolumetricCalibrationMultipleSteps _MultipleStepParameters;

        /// <summary>
        /// Maximum allowed diffrerence in percentage between intermediate check points and current linear calibration
        /// </summary>
        private double _CanManagementPerc = 10.0;

        /// <summary>
        /// Total number of dispenses allowed to complete the point calibration
        /// </summary>
        private int _PointCalibrationMaxDispenseNumber = 3;
        /// <summary>
        /// Limit of the recursion level number in recursion of the linearity management
        /// </summary>
        private int _LinearityManagementRecursionLevelLimit = 3;

        /// <summary>
        /// The parent must be stored before Initialize runs, because Initialize reads the pump
        /// number and the dispenser from it.
        /// </summary>
        public TELREVEXVolumetricCalibrationParameters(TELREVEXCircuit pCircuitParent)
        {
            this._CircuitParent = pCircuitParent;
            Initialize();
        }

        #endregion

        #region Public interface

        public TELREVEXCircuit CircuitParent { get { return _CircuitParent; } }


        public TELREVEXVolumetricCalibrationIntermediatePoints PointsSettings
        {
            get
            {
                return _PointsSettings;
            }
            set
            {
                SetProperty(ref _PointsSettings, value);
            }
        }

        public TELREVEXVolumetricCalibrationMultipleSteps MultipleStepParameters
        {
            get
            {
                return _MultipleStepParameters;
            }
            set
            {
                SetProperty(ref _MultipleStepParameters, value);
            }
        }

        public double CanManagementPerc
        {
            get
            {
                return _CanManagementPerc;
            }
            set
            {
                SetProperty(ref _CanManagementPerc, value);
            }
        }

        public int PointCalibrationMaxDispenseNumber
        {
            get
            {
                return _PointCalibrationMaxDispenseNumber;
            }
            set
            {
                SetProperty(ref _PointCalibrationMaxDispenseNumber, value);
            }
        }

        public int LinearityManagementRecursionLevelLimit
        {
            get
            {
                return _LinearityManagementRecursionLevelLimit;
            }
            set
            {
                SetProperty(ref _LinearityManagementRecursionLevelLimit, value);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Performs initial parameter settings for memebers
        /// </summary>
        private void Initialize()
        {
            try
            {
                // The file name carries the pump number, giving each pump its own file next to the
                // others in the pump section of the dispenser's TELREVEX path.
                FileName = string.Format("CAL_PAR{0}{1}", _CircuitParent.Settings.PumpNumber, _FileExtension);
                
                // The parent dispenser must be an hVirtualDispenser; otherwise myDispenser is
                // null, the next call throws, and the exception is rethrown out of the
                // constructor.
                hVirtualDispenser myDispenser = CircuitParent.ParentDispenser as hVirtualDispenser;
                
                // Find the file path from the corrent dispenser
                FilePath = myDispenser.GetPathForSection(E_StorableItemSection.TELREVEX, E_StorableItemSectionOwner.Pump, true);
                IUnit myMilliliterUnit = null;
                // try to fetch the milliliter unit from the dispenser
                try
                {
                    // A failure here is only logged, and the children are then built with a null
                    // unit.
                    myMilliliterUnit = myDispenser.BaseUnits.MillilitersUnit;
                }
                catch (Exception e)
                {
                    _Log.Error("Runtime error", e);
                }
                

                _PointsSettings = new TELREVEXVolumetricCalibrationIntermediatePoints(myMilliliterUnit);
                _MultipleStepParameters = new TELREVEXVolumetricCalibrationMultipleSteps(myMilliliterUnit);

                // Both children are registered here, so the item holds them even before any load.
                ResetChilds();
                AddChild(_PointsSettings);
                AddChild(_MultipleStepParameters);

                RestoreToDefaultDataIfLoadFailed = true;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                // Unlike the XML methods, setup errors are rethrown, so the constructor fails
                // instead of returning a half-built object.
                throw;
            }
        }



        #endregion

        #region Serialization and items

        override public bool FromXElement(XElement pArgs)
        {
            bool ret = false;

            try
            {
                XElement xThisElement = pArgs;
                if (pArgs.Name.LocalName.Equals(ClassName) == false)
                {
                    xThisElement = pArgs.Element(ClassName);
                }

                // The child list is rebuilt with the same two instances, so references to
                // PointsSettings and MultipleStepParameters obtained earlier see the loaded data.
                ResetChilds();

                // Both children read from this same element. The multiple steps are parsed only if
                // the points parsed, but both are re-added either way, so a failed load still
                // leaves two children.
                ret = _PointsSettings.FromXElement(xThisElement);
                AddChild( _PointsSettings );
                if ( ret == true )
                {
                    ret = _MultipleStepParameters.FromXElement(xThisElement);
                    
                }
                AddChild( _MultipleStepParameters );
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                ret = false;
            }
            return ret;
        }
       
        override public XElement ToXElement()
        {
            XElement ret = null;
            try
            {
                // Writes the points element first and the multiple steps element second inside one
                // element of this class; a child that returns null is left out.
                ret = new XElement(ClassName,
                            _PointsSettings.ToXElement()
                       );
                ret.Add(_MultipleStepParameters.ToXElement());
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                ret = null;
            }
            return ret;
        }



        #endregion

    }


    /// <summary>
    /// One intermediate point: GetRecursionLevelFromMl applies its RecursionLevel to required
    /// volumes at or below ThresholdMl and above the next smaller threshold.
    /// </summary>
    public class TELREVEXVolumetricCalibrationIntermediatePointParameters :
        hSynchronizableBaseItem,
        IXElementSerializableItem
    {
        #region Members and constructors

        /// <summary>
        /// The unit comes from the owning collection; this class only stores and exposes it and
        /// does not use it in any calculation.
        /// </summary>
        private IUnit _ThresholdMlUnit;
        private double _ThresholdMl = 1.0;
        private int _RecursionLevel = 1;
        public TELREVEXVolumetricCalibrationIntermediatePointParameters(IUnit pThresholdMlUnit)
        {
            _ThresholdMlUnit = pThresholdMlUnit;
        }
        #endregion
        
        #region Public interface

        public IUnit ThresholdMlUnit { get { return _ThresholdMlUnit; } }

        public double ThresholdMl
        {
            get
            {
                return _ThresholdMl;
            }
            set
            {
                SetProperty(ref _ThresholdMl, value);
            }
        }
        public int RecursionLevel
        {
            get
            {
                return _RecursionLevel;
            }
            set
            {
                SetProperty(ref _RecursionLevel, value);
            }
        }

        #endregion

        #region Private methods

        #endregion

        #region Serialization and items
        public bool FromXElement(XElement pArgs)
        {
            bool ret = false;
            try
            {
                XElement xThisElement = pArgs;
                if (pArgs.Name.LocalName.Equals(ClassName) == false)
                {
                    xThisElement = pArgs.Element(ClassName);
                }

                // Missing elements read as 0, not as the field defaults of 1.0 and 1; a point with
                // RecursionLevel 0 gives the same 0 that GetRecursionLevelFromMl returns when
                // nothing matches.
                ThresholdMl = (double?)xThisElement.Element("ThresholdMl") ?? 0;
                RecursionLevel = (int?)xThisElement.Element("RecursionLevel") ?? 0;

                ret = true;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                ret = false;
            }
            return ret;
        }

        public XElement ToXElement()
        {
            XElement xeRet = null;

            try
            {
                // The element names match those read by FromXElement; the unit is not written.
                xeRet = new XElement(ClassName,
                            new XElement("ThresholdMl", ThresholdMl),
                            new XElement("RecursionLevel", RecursionLevel)
                            
                            
                        );
            
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                xeRet = null;
            }

            return xeRet;
        }

        #endregion
    }

    /// <summary>
    /// Volumetric calibration settings collection, relative to  calibration settings
    /// </summary>
    public class TELREVEXVolumetricCalibrationIntermediatePoints :
        hSynchronizableBaseItem<TELREVEXVolumetricCalibrationIntermediatePointParameters>,
        IXElementSerializableItem
    {
        #region Members and constructors
        /// <summary>
        /// Multiplier unit for threshold volume
        /// </summary>
        private IUnit _ThresholdsUnit;

        /// <summary>
        /// The unit is passed to every point created while loading.
        /// </summary>
        public TELREVEXVolumetricCalibrationIntermediatePoints( IUnit pThresholdsUnit )
        {
            _ThresholdsUnit = pThresholdsUnit;
        }
        #endregion

        #region Public interface

        /// <summary>
        /// Returns the recursion level of the smallest threshold that is at least pRequiredMl, or 0
        /// when no threshold is that large, when the collection is empty, or when an error occurs.
        /// Example: points 0.5→1, 2.0→2 and 5.0→3 give 1 for 0.3 ml, 2 for 1.2 ml and for exactly
        /// 2.0 ml, and 0 for 6 ml.
        /// </summary>
        public int GetRecursionLevelFromMl(double pRequiredMl)
        {
            int ret = 0;

            try
            {
                bool found = false;
                TELREVEXVolumetricCalibrationIntermediatePointParameters[] myCollectionFromMl = null;

                // Children are sorted again here rather than relying on the order in which they
                // were added.
                myCollectionFromMl = Childs
                                       .OrderBy(item => item.ThresholdMl)
                                       .ToArray();
                // The loop stops at the first match, which after sorting is the smallest
                // qualifying threshold.
                for (int i = 0; i < myCollectionFromMl.Count() && !found; i++)
                {
                    if (myCollectionFromMl[i].ThresholdMl >= pRequiredMl)
                    {
                        ret = myCollectionFromMl[i].RecursionLevel;
                        found = true;
                    }
                }
            
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                ret = 0;
            }
            return ret;

        }

        #endregion

        #region Private methods

        #endregion

        #region Serialization and items
        
        public bool FromXElement(XElement pArgs)
        {
            bool myRet = false;

            try
            {
                XElement xeContent = pArgs;
                if (false == pArgs.Name.LocalName.Equals(ClassName))
                {
                    xeContent = pArgs.Element(ClassName);
                }

                // Points sit inside an IntermediatePoints element; if that element is absent, the
                // collection is just emptied and the load still succeeds.
                XElement xeContentPoints = xeContent.Element("IntermediatePoints");

                // A missing class element throws before this line, which leaves the current points
                // in place.
                ResetChilds();

                if ( null != xeContentPoints )
                {

                    List<TELREVEXVolumetricCalibrationIntermediatePointParameters> myPoints = new List<TELREVEXVolumetricCalibrationIntermediatePointParameters>();
                    foreach (XElement myPointElement in xeContentPoints.Elements())
                    {
                        myPoints.Add(new TELREVEXVolumetricCalibrationIntermediatePointParameters(_ThresholdsUnit));
                        // The point's own result is not checked, so a point that fails to parse is
                        // still added with the values it had read, and the load reports success.
                        myPoints.Last().FromXElement(myPointElement);
                    }

                    // Points are added in ascending ThresholdMl order; equal thresholds keep their
                    // file order because OrderBy is a stable sort.
                    foreach (TELREVEXVolumetricCalibrationIntermediatePointParameters myPoint in myPoints.OrderBy(myPoint => myPoint.ThresholdMl))
                    {
                        this.AddChild( myPoint );
                    }
                }
                myRet = true;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                myRet = false;
            }

            return myRet;
        }

        public XElement ToXElement( )
        {
            XElement myRet = null;

            try
            {
                // Both branches write the same IntermediatePoints container, so a file written
                // with no points reads back as an empty collection.
                if ( HasChilds )
                {
                    myRet = new XElement(ClassName,
                        new XElement("IntermediatePoints",
                            Childs.OrderBy(item => item.ThresholdMl)
                                  .Select(myThr => myThr.ToXElement())
                        )
                    );
                }
                else
                {
                    // Empty string content gives an element with no child elements, which
                    // FromXElement reads as zero points.
                    myRet = new XElement(ClassName,
                        new XElement("IntermediatePoints",
                            ""
                        )
                    );
                }
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                myRet = null;
            }

            return myRet;
        }

        #endregion
    }


    /// <summary>
    /// One multiple-step entry that pairs a volume threshold with a required number of dispenses;
    /// unlike the intermediate points, missing values load as 1, matching the field defaults.
    /// </summary>
    public class TELREVEXVolumetricCalibrationMultipleStepParameters :
        hSynchronizableBaseItem,
        IXElementSerializableItem
    {
        #region Members and constructors

        private IUnit _ThresholdMlUnit;
        private double _ThresholdMl = 1.0;
        private int _RequiredDispensesNumber = 1;
        public TELREVEXVolumetricCalibrationMultipleStepParameters(IUnit pThresholdMlUnit)
        {
            _ThresholdMlUnit = pThresholdMlUnit;
        }
        #endregion

        #region Public interface

        public IUnit ThresholdMlUnit { get { return _ThresholdMlUnit; } }

        public double ThresholdMl
        {
            get
            {
                return _ThresholdMl;
            }
            set
            {
                SetProperty(ref _ThresholdMl, value);
            }
        }

        public int RequiredDispensesNumber
        {
            get
            {
                return _RequiredDispensesNumber;
            }
            set
            {
                SetProperty(ref _RequiredDispensesNumber, value);
            }
        }
        #endregion

        #region Private methods

        #endregion

        #region Serialization and items
        public bool FromXElement(XElement pArgs)
        {
            bool ret = false;
            try
            {
                XElement xThisElement = pArgs;
                if (pArgs.Name.LocalName.Equals(ClassName) == false)
                {
                    xThisElement = pArgs.Element(ClassName);
                }

                // Missing values default to 1 ml and one dispense, so an incomplete entry loads as
                // the class's initial state; malformed text throws, and the method returns false.
                ThresholdMl = (double?)xThisElement.Element("ThresholdMl") ?? 1 ;
                RequiredDispensesNumber = (int?)xThisElement.Element("RequiredDispensesNumber") ?? 1;

                ret = true;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                ret = false;
            }
            return ret;
        }

        public XElement ToXElement()
        {
            XElement xeRet = null;

            try
            {
                // Writes the two values under the names that FromXElement reads; the unit is not
                // written.
                xeRet = new XElement(ClassName,
                    new XElement("ThresholdMl", ThresholdMl),
                    new XElement("RequiredDispensesNumber", RequiredDispensesNumber)


                );

            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                xeRet = null;
            }

            return xeRet;
        }

        #endregion
    }

    #endregion

}
