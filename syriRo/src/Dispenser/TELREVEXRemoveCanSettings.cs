/*
 * Holds the settings for a remove-can operation: a timeout in seconds, the seconds unit from the
 * owning features object, and a nested can-sensor settings object that starts enabled with a
 * 2-second filter. The XML layout is the timeout element followed by a CanSensorSynchSettings
 * wrapper around the nested object's own XML. Loading reads the elements in the same order, so the
 * timeout is set before the nested settings are read. The nested object is created and registered
 * as a child in the constructor.
 */
using System;
using System.Xml.Linq;
using hStorageManagementPCL;
using hDispenserInterfaces;
namespace syriRo.Dispenser
{
    /// <summary>
    /// Implements a Remove can operation need settings
    /// </summary>
    public class TELREVEXRemoveCanSettings : hSynchronizableBaseItem, IRemoveCanSettings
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
        public TELREVEXRemoveCanSettings(TELREVEXDispenserFeatures pParent)
        {
            //Store the units
            SecUnit = pParent.Parent.BaseUnits.SecondsUnit;
            //Create the can sensor synchsettings
            _CanSensorSynchSettings = new TELREVEXCanSensorSynchSettings() { Enabled = true, FilterSec = 2 };
            // Registers the instance whose Enabled and FilterSec the object initializer has
            // already changed from their field defaults of false and 5.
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
                // A null pArgs throws on pArgs.Name and ends in a false return. An element with
                // another name is searched for a child named by ClassName.
                if (!pArgs.Name.LocalName.Equals(ClassName)) lThis = pArgs.Element(ClassName);
                lSts = true;
                // TimeOutSec is written before the nested settings are read, so it keeps its new
                // value even when the nested load below fails.
                TimeOutSec = lThis.Element(nameof(TimeOutSec)) != null ? (int)lThis.Element(nameof(TimeOutSec)) : 0;
                // XML written by ToXElement restores the nested values. If the wrapper lacks
                // Enabled or FilterSec, they load as false and 0, which replaces the constructor's
                // true and 2 instead of keeping them.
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
                // The nested object's XML goes inside a wrapper element named after the property,
                // which is the element FromXElement passes down when reading back.
                lRet = new XElement(ClassName, new XElement(nameof(TimeOutSec), TimeOutSec),
                    new XElement(nameof(CanSensorSynchSettings), CanSensorSynchSettings.ToXElement()));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                lRet = null;
            }
            // lRet is still null when the constructor threw, so failure reaches the caller as a
            // null result.
            return lRet;
        }
    }
}
