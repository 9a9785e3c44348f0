/*
 * Holds a scale's serial-port settings (baud rate, data bits, handshake, parity, stop bits)
 * together with its weighing settings for steady detection, tare tolerance and displayed digits.
 * Each setter raises a change notification only when the value really changes. ToXElement writes
 * every setting into an element named after the runtime type, and FromXElement reads the same
 * shape back. FromXElement falls back to the field initial values for any element that is missing,
 * and for an enum element that is unreadable. Because those fallbacks equal the initial values,
 * AreAllDefaultData can tell whether an instance still holds only the default values.
 */
using hStorageManagementPCL;
using System;
using System.IO.Ports;
using System.Linq;
using System.Xml.Linq;

namespace hPCPEthDispenserRev01PosIntegrator
{
    /// <summary>
    /// Scale communication parameters structure
    /// </summary>
    public class ScaleParameters : hSynchronizableBaseItem
    {
        #region Attributes
        /// <summary>
        /// These fields start at 0 and at each enum's None member. FromXElement falls back to the
        /// same values and AreAllDefaultData tests for them, so a change to one of these starting
        /// values has to be made in all three places.
        /// </summary>
        private int _BaudRate;
        private int _DataBits;
        private Handshake _HandShake;
        private Parity _Parity;
        private StopBits _StopBits;
        #endregion

        #region Properties
        /// <summary>
        /// Baud rate property
        /// </summary>
        public int BaudRate
        {
            get
            {
                return _BaudRate;
            }
            set
            {
                // The equality test stops a repeated assignment of the same value from raising a
                // notification, so the synchronize helpers can copy every setting without
                // notifying for values that did not change. Every setter below follows this
                // pattern.
                if (value != _BaudRate)
                {
                    _BaudRate = value;
                    OnPropertyChanged("BaudRate");
                }
            }
        }
        /// <summary>
        /// DataBits property
        /// </summary>
        public int DataBits
        {
            get
            {
                return _DataBits;
            }
            set
            {
                if (value != _DataBits)
                {
                    _DataBits = value;
                    OnPropertyChanged("DataBits");
                }
            }
        }
        /// <summary>
        /// Handshake property
        /// </summary>
        public Handshake Handshake
        {
            get
            {
                return _HandShake;
            }
            set
            {
                if (value != _HandShake)
                {
                    _HandShake = value;
                    OnPropertyChanged("Handshake");
                }
            }
        }
        /// <summary>
        /// Parity property
        /// </summary>
        public Parity Parity
        {
            get
            {
                return _Parity;
            }
            set
            {
                if (value != _Parity)
                {
                    _Parity = value;
                    OnPropertyChanged("Parity");
                }
            }
        }
        /// <summary>
        /// Stop bits property
        /// </summary>
        public StopBits StopBits
        {
            get
            {
                return _StopBits;
            }
            set
            {
                if (value != _StopBits)
                {
                    _StopBits = value;
                    OnPropertyChanged("StopBits");
                }
            }
        }

        /// <summary>
        /// The 0.01 defaults are repeated as literals in AreAllDefaultData and in FromXElement.
        /// Exact double comparison works there because the same literal is stored and compared, and
        /// a double written by ToXElement reads back as the same double.
        /// </summary>
        private double _SteadyToleranceG = 0.01;
        /// <summary>
        /// Steady tolerance
        /// </summary>
        public double SteadyToleranceG
        {
            get
            {
                return _SteadyToleranceG;
            }

            set
            {
                if (value != _SteadyToleranceG)
                {
                    _SteadyToleranceG = value;
                    OnPropertyChanged("SteadyToleranceG");
                }
            }
        }

        private double _TareToleranceG = 0.01;
        /// <summary>
        /// Tare Tolerance
        /// </summary>
        public double TareToleranceG
        {
            get
            {
                return _TareToleranceG;
            }

            set
            {
                if (value != _TareToleranceG)
                {
                    _TareToleranceG = value;
                    OnPropertyChanged("TareToleranceG");
                }
            }
        }

        /// <summary>
        /// The defaults 6, 2000 and 6 here and below are likewise repeated in AreAllDefaultData and
        /// in the FromXElement fallbacks.
        /// </summary>
        private int _SteadyInformationFromScaleMinCounter = 6;
        /// <summary>
        /// Steady information from scale min counter
        /// </summary>
        public int SteadyInformationFromScaleMinCounter
        {
            get
            {
                return _SteadyInformationFromScaleMinCounter;
            }

            set
            {
                if (value != _SteadyInformationFromScaleMinCounter)
                {
                    _SteadyInformationFromScaleMinCounter = value;
                    OnPropertyChanged("SteadyInformationFromScaleMinCounter");
                }
            }
        }

        private int _SteadyMinTimeMSec = 2000;
        /// <summary>
        /// Steady min time msec
        /// </summary>
        public int SteadyMinTimeMSec
        {
            get
            {
                return _SteadyMinTimeMSec;
            }

            set
            {
                if (value != _SteadyMinTimeMSec)
                {
                    _SteadyMinTimeMSec = value;
                    OnPropertyChanged("SteadyMinTimeMSec");
                }
            }
        }

        private int _SteadyMinCount = 6;
        /// <summary>
        /// Steady min count
        /// </summary>
        public int SteadyMinCount
        {
            get
            {
                return _SteadyMinCount;
            }

            set
            {
                if (value != _SteadyMinCount)
                {
                    _SteadyMinCount = value;
                    OnPropertyChanged("SteadyMinCount");
                }
            }
        }


        private int _ScaleDigits = 2;
        /// <summary>
        /// Scale digits
        /// </summary>
        public int ScaleDigits
        {
            get { return _ScaleDigits; }
            set
            {
                if (value != _ScaleDigits)
                {
                    _ScaleDigits = value;
                    OnPropertyChanged("ScaleDigits");
                }
            }
        }

        private bool _AutodetectScaleDigits = true;
        /// <summary>
        /// Autodetect scale digits
        /// </summary>
        public bool AutodetectScaleDigits
        {
            get { return _AutodetectScaleDigits; }
            set
            {
                if (value != _AutodetectScaleDigits)
                {
                    _AutodetectScaleDigits = value;
                    OnPropertyChanged("AutodetectScaleDigits");
                    // ScaleDigitsEditEnabled is computed from this flag and has no setter of its
                    // own, so its notification must be raised here. Without it, anything bound to
                    // it would keep the old enabled state.
                    OnPropertyChanged("ScaleDigitsEditEnabled");
                }
            }
        }

        /// <summary>
        /// Scaledigits edit enabled
        /// </summary>
        public bool ScaleDigitsEditEnabled
        {
            // Editing the digit count is allowed only when autodetection is off.
            // AutodetectScaleDigits = true gives false here.
            get { return !AutodetectScaleDigits; }
        }

        /// <summary>
        /// Are all default data
        /// </summary>
        public bool AreAllDefaultData
        {
            get
            {
                bool result = false;
                try
                {
                                      // True only when all twelve settings equal their initial
                                      // values. For example, a freshly constructed instance gives
                                      // true, as does one loaded from an element with no child
                                      // settings, while setting BaudRate to 9600 alone makes it
                                      // false.
                                      result = (BaudRate == 0 &&
                           DataBits == 0 &&
                           Handshake == Handshake.None &&
                           Parity == Parity.None &&
                           StopBits == StopBits.None &&
                           SteadyToleranceG == 0.01 &&
                           TareToleranceG == 0.01 &&
                           SteadyInformationFromScaleMinCounter == 6 &&
                           SteadyMinTimeMSec == 2000 &&
                           SteadyMinCount == 6 &&
                           AutodetectScaleDigits == true &&
                           ScaleDigits == 2);
                }
                catch
                {
                    result = false;
                }

                return result;
            }
        }

        #endregion

        #region Methods IO

        /// <summary>
        /// Fills the current instance from a XElement
        /// </summary>
        /// <param name="pArgs"></param>
        public bool FromXElement(XElement pArgs)
        {
            // A null argument also returns true, with nothing changed. The result is false only
            // when an exception was caught and logged.
            bool result = false;

            try
            {
                if (pArgs != null)
                {
                    XElement aInfo = pArgs;
                    // The argument may be the settings element itself, named after the runtime
                    // type as ToXElement writes it, or a parent that contains it. If the parent
                    // has no such child, aInfo is null and the next line throws, so the method
                    // returns false with no setting changed.
                    if (!pArgs.Name.LocalName.Equals(this.GetType().Name))
                    {
                        aInfo = pArgs.Element(this.GetType().Name);
                    }

                    // Casting an XElement to int? gives null for a missing element, which selects
                    // the default. Text that is not a valid number throws instead and aborts the
                    // rest, so settings assigned before the bad element keep their new values
                    // while later ones keep their old ones.
                    BaudRate = (((int?)aInfo.Element("BaudRate")).HasValue) ? (int)aInfo.Element("BaudRate") : 0;
                    DataBits = (((int?)aInfo.Element("DataBits")).HasValue) ? (int)aInfo.Element("DataBits") : 0;

                    SteadyToleranceG = (((double?)aInfo.Element("SteadyToleranceG")).HasValue) ? (double)aInfo.Element("SteadyToleranceG") : 0.01;
                    TareToleranceG = (((double?)aInfo.Element("TareToleranceG")).HasValue) ? (double)aInfo.Element("TareToleranceG") : 0.01;
                    SteadyInformationFromScaleMinCounter = (((int?)aInfo.Element("SteadyInformationFromScaleMinCounter")).HasValue) ? (int)aInfo.Element("SteadyInformationFromScaleMinCounter") : 6;
                    SteadyMinTimeMSec = (((int?)aInfo.Element("SteadyMinTimeMSec")).HasValue) ? (int)aInfo.Element("SteadyMinTimeMSec") : 2000;
                    SteadyMinCount = (((int?)aInfo.Element("SteadyMinCount")).HasValue) ? (int)aInfo.Element("SteadyMinCount") : 6;

                    // The bool cast accepts the XML forms true/false and 1/0. A missing element
                    // keeps autodetection on, and ScaleDigits then falls back to 2.
                    AutodetectScaleDigits = (((bool?)aInfo.Element("AutodetectScaleDigits")).HasValue) ? (bool)aInfo.Element("AutodetectScaleDigits") : true;
                    ScaleDigits = (((int?)aInfo.Element("ScaleDigits")).HasValue) ? (int)aInfo.Element("ScaleDigits") : 2;

                    try
                    {
                        // Enum values are read by name, as ToXElement writes them, and Enum.Parse
                        // also accepts a numeric string. A missing element makes the Value access
                        // throw, and an unknown name makes Parse throw; either way the setting
                        // falls back to None without failing the whole load.
                        Handshake = (Handshake)Enum.Parse(typeof(Handshake), aInfo.Element("Handshake").Value);
                    }
                    catch
                    {
                        Handshake = System.IO.Ports.Handshake.None;
                    }

                    try
                    {
                        Parity = (Parity)Enum.Parse(typeof(Parity), aInfo.Element("Parity").Value);
                    }
                    catch
                    {
                        Parity = System.IO.Ports.Parity.None;
                    }

                    try
                    {
                        StopBits = (StopBits)Enum.Parse(typeof(StopBits), aInfo.Element("StopBits").Value);
                    }
                    catch
                    {
                        StopBits = System.IO.Ports.StopBits.None;
                    }
                               
                }

                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                _Log.Error("Runtime error", ex);
            }

            return result;
        }
        /// <summary>
        /// Fills and creates a XElement to save the current configuration
        /// </summary>
        public XElement ToXElement()
        {
            XElement result = null;

            try
            {
                // Enums are stored by name, and doubles and bools in their XML forms, which are
                // the forms FromXElement parses. Child order does not matter when reading, because
                // each child is looked up by name.
                result = new XElement(this.GetType().Name,
                    new XElement("BaudRate", BaudRate),
                    new XElement("DataBits", DataBits),
                    new XElement("Handshake", Handshake),
                    new XElement("Parity", Parity),
                    new XElement("StopBits", StopBits),
                    new XElement("SteadyToleranceG", SteadyToleranceG),
                    new XElement("TareToleranceG", TareToleranceG),
                    new XElement("SteadyInformationFromScaleMinCounter", SteadyInformationFromScaleMinCounter),
                    new XElement("SteadyMinTimeMSec", SteadyMinTimeMSec),
                    new XElement("SteadyMinCount", SteadyMinCount),
                    new XElement("ScaleDigits", ScaleDigits),
                    new XElement("AutodetectScaleDigits", AutodetectScaleDigits));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Null on failure, so a caller must check the result before saving it.
                result = null;
            }

            return result;
        }

        #endregion
    }
}
