/*
 * Holds the cap settings of a TELREVEX dispenser and converts them to and from XML. Each setter
 * stores a new value and raises a property-change notification only when the value differs. The
 * movement timeout is stored in tenths of a second and also exposed in seconds. FromXElement
 * treats the timeout as a required entry but reads the four behaviour entries one at a time, so a
 * missing or unreadable behaviour entry is only logged. ToXElement writes the same element names
 * that FromXElement reads.
 */
using velveVex;
using hStorageManagementPCL;
using hUnitConverter;
using System;
using System.Xml.Linq;
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    public class TELREVEXCapSettings : hSynchronizableBaseItem, IXElementSerializableItem, ICapSettings
    {
        #region Properties

        /// <summary>
        /// Used only in the constructor, to reach the shared base units through its Parent.
        /// </summary>
        private TELREVEXDispenserFeatures _Parent;

        private IUnit _SecondsUnit;

        private E_InProductionCapBehaviour _CapBehaviourDuringProduction;
        /// <summary>
        /// Starts at DoNotOpen; the other two behaviour fields and the command behaviour start at
        /// their enum's zero value.
        /// </summary>
        private E_InPlaceCanOpenCapBehaviour _OpenCapBehaviourBeforeDispense = E_InPlaceCanOpenCapBehaviour.DoNotOpen;
        private E_InRemoveCanCloseCapBehaviour _CloseCapBehaviourAfterDispense;


        private E_TELREVEXCapCommandBehaviour _CapCommandBehaviour;

        /// <summary>
        /// Tenths of a second, so the default 30 means 3.0 seconds.
        /// </summary>
        private Int16 _MovementTimeoutDSec = 30;

        #endregion Properties

        #region Ctor

        public TELREVEXCapSettings(TELREVEXDispenserFeatures pParent)
            : base()
        {
            _Parent = pParent;
            // Needs pParent, its Parent and BaseUnits to be non-null; nothing here catches an
            // exception, so a broken chain makes the constructor throw.
            _SecondsUnit = _Parent.Parent.BaseUnits.SecondsUnit;
        }

        #endregion Ctor

        #region Capa Behavior

        public E_InProductionCapBehaviour CapBehaviourDuringProduction
        {
            get
            {
                return _CapBehaviourDuringProduction;
            }
            set
            {
                // The setters here share one pattern: compare, store, then notify, so setting an
                // equal value raises no event.
                if (value != _CapBehaviourDuringProduction)
                {
                    _CapBehaviourDuringProduction = value;
                    OnPropertyChanged("CapBehaviourDuringProduction");
                }
            }
        }

        public E_InPlaceCanOpenCapBehaviour OpenCapBehaviourBeforeDispense
        {
            get
            {
                return _OpenCapBehaviourBeforeDispense;
            }
            set
            {
                if (value != _OpenCapBehaviourBeforeDispense)
                {
                    _OpenCapBehaviourBeforeDispense = value;
                    OnPropertyChanged("OpenCapBehaviourBeforeDispense");
                }
            }
        }

        public E_InRemoveCanCloseCapBehaviour CloseCapBehaviourAfterDispense
        {
            get
            {
                return _CloseCapBehaviourAfterDispense;
            }
            set
            {
                if (value != _CloseCapBehaviourAfterDispense)
                {
                    _CloseCapBehaviourAfterDispense = value;
                    OnPropertyChanged("CloseCapBehaviourAfterDispense");
                }
            }
        }

        #endregion Capa Behavior

        #region Timeout

        public Int16 MovementTimeoutDSec
        {
            get { return _MovementTimeoutDSec; }
            set
            {
                if (_MovementTimeoutDSec != value)
                {
                    _MovementTimeoutDSec = value;
                    OnPropertyChanged("MovementTimeoutDSec");
                    // MovementTimeoutSec is derived from this field and has no field of its own,
                    // so it is notified here as well.
                    OnPropertyChanged("MovementTimeoutSec");
                }
            }
        }

        public Double MovementTimeoutSec
        {
            // Divides by 10.0 so the result is fractional: 30 becomes 3.0 and 25 becomes 2.5.
            get { return _MovementTimeoutDSec / 10.0; }
            // Multiplies by ten and truncates toward zero: 2.57 becomes 25.7 and is stored as 25.
            // Going through MovementTimeoutDSec raises both notifications. Seconds above 3276.7 do
            // not fit in an Int16.
            set { MovementTimeoutDSec = (Int16)(value * 10); }
        }

        #endregion Timeout

        #region Commands

        public E_TELREVEXCapCommandBehaviour CapCommandBehaviour
        {
            get { return _CapCommandBehaviour; }
            set
            {
                if (_CapCommandBehaviour != value)
                {
                    _CapCommandBehaviour = value;
                    OnPropertyChanged("CapCommandBehaviour");
                }
            }
        }

        public Boolean ManagesCommandBehaviour
        {
            // Returns true for every instance of this class.
            get { return true; }
        }

        #endregion Commands

        #region Units

        /// <summary>
        /// Fetched once in the constructor and not refreshed afterwards.
        /// </summary>
        public IUnit SecondsUnit {  get { return _SecondsUnit; } }

        #endregion Units

        #region IXElementSerializableItem Members

        public Boolean FromXElement(XElement pArgs)
        {
            Boolean result = false;
            try
            {
                XElement elementValue = pArgs;

                // Accepts either this object's own element or a parent element that contains it as
                // a child named ClassName.
                if (!pArgs.Name.LocalName.Equals(ClassName))
                {
                    elementValue = pArgs.Element(ClassName);
                }

                // Required entry. If it is missing, the explicit XElement conversion throws. The
                // outer catch then returns false, and none of the later entries are read, so they
                // keep their previous values.
                MovementTimeoutDSec = (Int16)elementValue.Element("MovementTimeoutDSec");

                // En el firmware 088803C se agregan las siguientes entradas, se agregan como seriables (no se consultan al inicio de la conexion)
                string sValue = null;
                // Optional entry. If the element is missing, reading .Value on null throws. The
                // catch logs the text, here null, and leaves the property unchanged. Enum.Parse is
                // case-sensitive and also accepts a numeric string.
                try
                {
                    sValue = elementValue.Element("CapCommandBehaviour").Value;
                    CapCommandBehaviour = (E_TELREVEXCapCommandBehaviour)Enum.Parse(typeof(E_TELREVEXCapCommandBehaviour), sValue);
                }
                catch
                {
                    _Log.WarnFormat("CapCommandBehaviour not recognized: {0}", sValue);
                }

                // En el firmware 108406A se agregan las siguientes entradas, se agregan como seriables (no se consultan al inicio de la conexion)
                try
                {
                    // Cleared before each read so that a failed lookup logs null rather than the
                    // text of the previous entry.
                    sValue = null;
                    sValue = elementValue.Element("CapBehaviourDuringProduction").Value;
                    CapBehaviourDuringProduction = (E_InProductionCapBehaviour)Enum.Parse(typeof(E_InProductionCapBehaviour), sValue);
                }
                catch
                {
                    _Log.WarnFormat("CapBehaviourDuringProduction not recognized: {0}", sValue);
                }

                try
                {
                    sValue = null;
                    sValue = elementValue.Element("OpenCapBehaviourBeforeDispense").Value;
                    OpenCapBehaviourBeforeDispense = (E_InPlaceCanOpenCapBehaviour)Enum.Parse(typeof(E_InPlaceCanOpenCapBehaviour), sValue);
                }
                catch
                {
                    _Log.WarnFormat("OpenCapBehaviourBeforeDispense not recognized: {0}", sValue);
                }

                try
                {
                    sValue = null;
                    sValue = elementValue.Element("CloseCapBehaviourAfterDispense").Value;
                    CloseCapBehaviourAfterDispense = (E_InRemoveCanCloseCapBehaviour)Enum.Parse(typeof(E_InRemoveCanCloseCapBehaviour), sValue);
                }
                catch
                {
                    _Log.WarnFormat("CloseCapBehaviourAfterDispense not recognized: {0}", sValue);
                }

                // Reached even when some optional entries only logged a warning; only a failure on
                // the timeout returns false.
                result = true;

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
                // Enum values are written with their names through ToString, which is the form
                // Enum.Parse reads back in FromXElement.
                result = new XElement(ClassName,
                        new XElement("MovementTimeoutDSec", MovementTimeoutDSec),
                        // En el firmware 088803C se agrega la siguiente entrada, se agrega como seriable (no se consulta al inicio de la conexion)
                        new XElement("CapCommandBehaviour", CapCommandBehaviour),
                        // En el firmware 108406A se agregan las siguientes entradas, se agregan como seriables (no se consultan al inicio de la conexion)
                        new XElement("CapBehaviourDuringProduction", CapBehaviourDuringProduction),
                        new XElement("OpenCapBehaviourBeforeDispense", OpenCapBehaviourBeforeDispense),
                        new XElement("CloseCapBehaviourAfterDispense", CloseCapBehaviourAfterDispense)
                    );
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Callers get null rather than a partly built element when construction fails.
                result = null;
            }

            return result;
        }

        #endregion
    }
}
