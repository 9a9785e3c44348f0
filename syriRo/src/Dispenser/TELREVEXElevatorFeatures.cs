/*
 * Holds the elevator settings of a TELREVEX dispenser: encoder presence and resolution, automatic
 * mode, maximum height, timeouts, behaviour when cans are placed and removed, and a nested delay
 * applied after the can sensor. Setters notify only when a value changes. The constructor adds the
 * nested delay object with AddChild and then resolves time, step and millimetre units from the
 * parent's base units. FromXElement reads six required scalars, then three optional behaviour
 * entries that are only logged when they fail, and then passes a wrapper element to the nested
 * delay. ToXElement writes the same layout in the same order.
 */
using velveVex;
using hStorageManagementPCL;
using hUnitConverter;
using System;
using System.Xml.Linq;
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    public class TELREVEXElevatorFeatures : hSynchronizableBaseItem, IElevatorFeatures, IXElementSerializableItem
    {
        /// <summary>
        /// El encoder del elevador esta presente
        /// Si no está presente, los comandos de subida, bajar y 
        /// Movimiento se deshabilitan
        /// </summary>
        private Boolean _HasEncoder = false;
        private double _EncoderResolutionMm = 1;
        private bool _IsAutomatic = true;
        private double _MaxHeightMm = 180;
        /// <summary>
        /// Tenths of a second: 200 means 20.0 seconds.
        /// </summary>
        private Int16 _MovementTimeoutDSec = 200;
        /// <summary>
        /// Stored and serialized as milliseconds; no conversion property is given for it.
        /// </summary>
        private Int16 _EncoderTimeoutMSec = 250;
        /// <summary>
        /// The default can-sensor delay is 25 hundredths, which is 0.25 seconds, and zero steps.
        /// </summary>
        private TELREVEXDelayAfterSensorSettings _DelayAfterCanSensorSettings = new TELREVEXDelayAfterSensorSettings(){DelayCSec = 25, DelaySteps = 0  };
        private TELREVEXDispenserFeatures _Parent;

        public TELREVEXElevatorFeatures(TELREVEXDispenserFeatures pParent)
            : base()
        {
            // Uses the object created by the field initializer. Field initializers run before this
            // body, so the object already exists even though _Parent has not been assigned yet.
            AddChild(DelayAfterCanSensorSettings);

            _Parent = pParent;
            // Must come after _Parent is assigned, because InitializeUnits reads through it.
            InitializeUnits();
        }

        public double EncoderResolutionMm
        {
            get { return _EncoderResolutionMm; }
            set
            {
                if (_EncoderResolutionMm != value)
                {
                    _EncoderResolutionMm = value;
                    OnPropertyChanged("EncoderResolutionMm");
                }
            }
        }

        public Boolean HasEncoder
        {
            get { return _HasEncoder; }
            set
            {
                if (value != _HasEncoder)
                {
                    _HasEncoder = value;
                    OnPropertyChanged("HasEncoder");
                }
            }
        }

        /// <summary>
        /// Has no field or setter of its own; it reports whatever HasEncoder holds.
        /// </summary>
        public Boolean HasMoveAtCommand
        {
            get { return _HasEncoder; }
        }

        public Boolean IsAutomatic
        {
            get { return _IsAutomatic; }
            set
            {
                if (_IsAutomatic != value)
                {
                    _IsAutomatic = value;
                    OnPropertyChanged("IsAutomatic");
                }
            }
        }

        public Double MaxHeightMm
        {
            get { return _MaxHeightMm; }
            set
            {
                if (value != _MaxHeightMm)
                {
                    _MaxHeightMm = value;
                    OnPropertyChanged("MaxHeightMm");
                }
            }
        }

        /// <summary>
        /// Zero is the enum's default value; the two move-down fields below also start at zero.
        /// </summary>
        private E_InProductionElevatorMoveUpBehaviour _BeforePlaceCanElevatorMoveUpBehaviour = 0;
        public E_InProductionElevatorMoveUpBehaviour BeforePlaceCanElevatorMoveUpBehaviour
        {
            get
            {
                return _BeforePlaceCanElevatorMoveUpBehaviour;
            }
            set
            {
                if (value != _BeforePlaceCanElevatorMoveUpBehaviour)
                {
                    _BeforePlaceCanElevatorMoveUpBehaviour = value;
                    OnPropertyChanged("BeforePlaceCanElevatorMoveUpBehaviour");
                }
            }
        }

        private E_InProductionElevatorMoveDownBehaviour _AfterRemoveCanElevatorMoveDownBehaviour;
        public E_InProductionElevatorMoveDownBehaviour AfterRemoveCanElevatorMoveDownBehaviour
        {
            get
            {
                return _AfterRemoveCanElevatorMoveDownBehaviour;
            }
            set
            {
                if (value != _AfterRemoveCanElevatorMoveDownBehaviour)
                {
                    _AfterRemoveCanElevatorMoveDownBehaviour = value;
                    OnPropertyChanged("AfterRemoveCanElevatorMoveDownBehaviour");
                }
            }
        }

        private E_InProductionElevatorMoveDownBehaviour _AfterLastRemoveCanElevatorMoveDownBehaviour;
        public E_InProductionElevatorMoveDownBehaviour AfterLastRemoveCanElevatorMoveDownBehaviour
        {
            get
            {
                return _AfterLastRemoveCanElevatorMoveDownBehaviour;
            }
            set
            {
                if (value != _AfterLastRemoveCanElevatorMoveDownBehaviour)
                {
                    _AfterLastRemoveCanElevatorMoveDownBehaviour = value;
                    OnPropertyChanged("AfterLastRemoveCanElevatorMoveDownBehaviour");
                }
            }
        }


        public Int16 MovementTimeoutDSec
        {
            get { return _MovementTimeoutDSec; }
            set
            {
                if (_MovementTimeoutDSec != value)
                {
                    _MovementTimeoutDSec = value;
                    OnPropertyChanged("MovementTimeoutDSec");
                    // MovementTimeoutSec is computed from this field, so both names are notified.
                    OnPropertyChanged("MovementTimeoutSec");
                }
            }
        }

        public Double MovementTimeoutSec
        {
            get { return _MovementTimeoutDSec / 10.0; }
            // Multiplies by ten and truncates toward zero: 1.25 becomes 12.5 and is stored as 12,
            // which reads back as 1.2.
            set { MovementTimeoutDSec = (Int16)(value * 10.0); }
        }

        public Int16 EncoderTimeoutMSec
        {
            get { return _EncoderTimeoutMSec; }
            set
            {
                if (_EncoderTimeoutMSec != value)
                {
                    _EncoderTimeoutMSec = value;
                    OnPropertyChanged("EncoderTimeoutMSec");
                }
            }
        }

        public TELREVEXDelayAfterSensorSettings DelayAfterCanSensorSettings
        {
            get
            {
                return _DelayAfterCanSensorSettings;
            }
            set
            {
                if (_DelayAfterCanSensorSettings != value)
                {
                    _DelayAfterCanSensorSettings = value;
                    OnPropertyChanged("DelayAfterCanSensorSettings");
                }
            }
        }

        #region Units

        public IUnit SecUnit { get { return _SecUnit; } }
        public IUnit StepsUnit { get { return _StepsUnit; } }
        public IUnit MmUnit { get { return _MmUnit; } }
        private IUnit _SecUnit;
        private IUnit _StepsUnit;
        private IUnit _MmUnit;


        #endregion Units

        /// <summary>
        /// Exceptions are logged and not rethrown, so if the parent chain is incomplete the unit
        /// properties stay null and the constructor still completes.
        /// </summary>
        private void InitializeUnits()
        {
            try
            {
                _SecUnit = _Parent.Parent.BaseUnits.SecondsUnit;
                _StepsUnit = _Parent.Parent.BaseUnits.StepsUnit;
                _MmUnit = _Parent.Parent.BaseUnits.MillimitersUnit;

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }


        #region IXElementSerializableItem Members

        public Boolean FromXElement(XElement pArgs)
        {
            Boolean result = false;

            try
            {
                XElement elementValue = pArgs;

                if (!pArgs.Name.LocalName.Equals(ClassName))
                {
                    elementValue = pArgs.Element(ClassName);
                }

                // Set to true before the reads, so the && further down always calls the nested
                // FromXElement; only an exception or a false result from that call turns it false.
                result = true;

                // The six scalar entries are required and are read in order. A missing or
                // malformed one throws into the outer catch, and the values set before it stay
                // applied. The XElement conversions parse XML forms, so "true" and "1" both read
                // as true.
                IsAutomatic = (Boolean)elementValue.Element("IsAutomatic");
                MovementTimeoutDSec = (Int16)elementValue.Element("MovementTimeoutDSec");
                HasEncoder = (Boolean)elementValue.Element("HasEncoder");
                EncoderResolutionMm = (double)elementValue.Element("EncoderResolutionMm");
                EncoderTimeoutMSec = (Int16)elementValue.Element("EncoderTimeoutMSec");
                MaxHeightMm = (double)elementValue.Element("MaxHeightMm");

                // Las siguietes entradas se agregaron en el firmware 108407 A
                string sValue = null;
                try
                {
                    // Optional entry. A missing element or unknown name is logged with its text,
                    // and the property keeps its current value.
                    sValue = elementValue.Element("BeforePlaceCanElevatorMoveUpBehaviour").Value;
                    BeforePlaceCanElevatorMoveUpBehaviour = (E_InProductionElevatorMoveUpBehaviour)Enum.Parse(typeof(E_InProductionElevatorMoveUpBehaviour), sValue);
                }
                catch
                {
                    _Log.WarnFormat("BeforePlaceCanElevatorMoveUpBehaviour not recognized: {0}", sValue);
                }

                try
                {
                    sValue = null;
                    // sValue is cleared first so that a failure on this entry does not log the
                    // previous entry's text.
                    sValue = elementValue.Element("AfterRemoveCanElevatorMoveDownBehaviour").Value;
                    AfterRemoveCanElevatorMoveDownBehaviour = (E_InProductionElevatorMoveDownBehaviour)Enum.Parse(typeof(E_InProductionElevatorMoveDownBehaviour), sValue);
                }
                catch
                {
                    _Log.WarnFormat("AfterRemoveCanElevatorMoveDownBehaviour not recognized: {0}", sValue);
                }

                try
                {
                    sValue = null;
                    sValue = elementValue.Element("AfterLastRemoveCanElevatorMoveDownBehaviour").Value;
                    AfterLastRemoveCanElevatorMoveDownBehaviour = (E_InProductionElevatorMoveDownBehaviour)Enum.Parse(typeof(E_InProductionElevatorMoveDownBehaviour), sValue);
                }
                catch
                {
                    _Log.WarnFormat("AfterLastRemoveCanElevatorMoveDownBehaviour not recognized: {0}", sValue);
                }

                // ToXElement writes a wrapper named DelayAfterCanSensorSettings around the child's
                // own element. That wrapper is passed here. The child descends into it when the
                // wrapper's name differs from its ClassName. If the wrapper is missing, the child
                // receives null, catches its own exception and returns false.
                result = result && DelayAfterCanSensorSettings.FromXElement(elementValue.Element("DelayAfterCanSensorSettings"));

            }
            catch (Exception ex)
            {
                result = false;
                _Log.Error("Runtime error", ex);
            }

            return result;
        }

        public XElement ToXElement()
        {
            XElement result;

            result = null;

            try
            {
                // Behaviour enums are written by name, which Enum.Parse accepts on reading. If the
                // nested ToXElement returns null, the wrapper is written empty, and a later
                // FromXElement of that XML returns false.
                result = new XElement(ClassName,
                        new XElement("IsAutomatic", IsAutomatic),
                        new XElement("MovementTimeoutDSec", MovementTimeoutDSec),
                        new XElement("HasEncoder", HasEncoder),
                        new XElement("EncoderResolutionMm", EncoderResolutionMm),
                        new XElement("EncoderTimeoutMSec", EncoderTimeoutMSec),
                        new XElement("MaxHeightMm", MaxHeightMm),
                        // Las siguietes entradas se agregaron en el firmware 108407 A
                        new XElement("BeforePlaceCanElevatorMoveUpBehaviour", BeforePlaceCanElevatorMoveUpBehaviour),
                        new XElement("AfterRemoveCanElevatorMoveDownBehaviour", AfterRemoveCanElevatorMoveDownBehaviour),
                        new XElement("AfterLastRemoveCanElevatorMoveDownBehaviour", AfterLastRemoveCanElevatorMoveDownBehaviour),
                        new XElement("DelayAfterCanSensorSettings", DelayAfterCanSensorSettings.ToXElement())
                    );
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // A null result tells the caller that no element could be built.
                result = null;
            }

            return result;
        }


        #endregion
    }
}
