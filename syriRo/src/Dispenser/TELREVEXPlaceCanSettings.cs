/*
 * Holds the settings for a place-can operation: a timeout in seconds, the seconds unit taken from
 * the owning features object, and a nested can-sensor settings object. The constructor creates the
 * nested object and registers it as a child item. ToXElement writes the timeout and wraps the
 * nested object's XML in an element named CanSensorSynchSettings. FromXElement reads the timeout
 * and then hands that wrapper to the nested object's own FromXElement.
 */
using hDispenserInterfaces;
using hStorageManagementPCL;
using System;
using System.Xml.Linq;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Implements a place can operation need settings
    /// </summary>
    public class TELREVEXPlaceCanSettings : hSynchronizableBaseItem, IPlaceCanSettings
    {
        //Seconds Unit
        private hUnitConverter.IUnit _SecUnit = null;
        /// <summary>
        /// Seconds unit
        /// </summary>
        public hUnitConverter.IUnit SecUnit
        {
            get { return _SecUnit; }
            private set
            {
                if (_SecUnit != value)
                {
                    _SecUnit = value;
                    OnPropertyChanged();
                }
            }
        }

        private ICanSensorSynchSettings _CanSensorSynchSettings;
        public ICanSensorSynchSettings CanSensorSynchSettings
        {
            get { return _CanSensorSynchSettings; }
            set
            {
                if (value != _CanSensorSynchSettings)
                {
                    _CanSensorSynchSettings = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public TELREVEXPlaceCanSettings(TELREVEXDispenserFeatures pParent)
        {
            //Store the units
            SecUnit = pParent.Parent.BaseUnits.SecondsUnit;
            //Create the can sensor synchsettings
            _CanSensorSynchSettings = new TELREVEXCanSensorSynchSettings();
            // Registers the same instance that CanSensorSynchSettings returns, still holding its
            // field defaults of Enabled false and FilterSec 5.
            AddChild((ISynchronizableWithDataValidationBaseItem)_CanSensorSynchSettings);
        }

        /// <summary>
        /// Time Out [Units]
        /// </summary>
        private int _TimeOutSec = 0;
        public int TimeOutSec
        {
            get { return _TimeOutSec; }
            set
            {
                if (value != _TimeOutSec)
                {
                    _TimeOutSec = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Loads the settings from a xelement.
        /// </summary>
        /// <param name="pArgs">Input xelement.</param>
        /// <returns>true on success, false on error.</returns>
        public bool FromXElement(XElement pArgs)
        {
            bool lSts = false;
            try
            {
                var lThis = pArgs;
                // Accepts this object's element or a parent that holds it. A null pArgs throws on
                // pArgs.Name here, and the method returns false.
                if (!pArgs.Name.LocalName.Equals(ClassName)) lThis = pArgs.Element(ClassName);
                lSts = true;
                // A missing TimeOutSec element loads as 0, the same as the field default.
                TimeOutSec = lThis.Element(nameof(TimeOutSec)) != null ? (int)lThis.Element(nameof(TimeOutSec)) : 0;
                // Passes the wrapper element. When its name differs from the nested object's
                // ClassName, the nested FromXElement steps into the child element of that name. If
                // the wrapper is missing, the nested call gets null, fails inside its own try and
                // returns false, so this method returns false even though TimeOutSec is already
                // set. A missing Enabled or FilterSec inside loads as false or 0, not as the field
                // default of 5.
                lSts = lSts && CanSensorSynchSettings.FromXElement(lThis.Element(nameof(CanSensorSynchSettings)));
            }
            catch (Exception ex)
            {
                lSts = false;
                _Log.Error("Runtime error", ex);
            }
            return lSts;
        }
        /// <summary>
        /// Returns an xelement object.
        /// </summary>
        /// <returns>the xml on success, null on error.</returns>
        public XElement ToXElement()
        {
            XElement lRet = null;
            try
            {
                // The nested XML sits inside a wrapper named after the property, which is the
                // element FromXElement looks up when it reads the settings back.
                lRet = new XElement(ClassName, new XElement(nameof(TimeOutSec), TimeOutSec),
                    new XElement(nameof(CanSensorSynchSettings), CanSensorSynchSettings.ToXElement()));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                lRet = null;
            }
            return lRet;
        }
    }
}
