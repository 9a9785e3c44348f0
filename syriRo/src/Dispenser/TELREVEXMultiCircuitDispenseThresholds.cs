/*
 * Holds two minimum volumes per circuit, one for volumetric and one for gravimetric dispensing,
 * each starting at 10 mL, and saves them to and loads them from XML. Each setter stores a new
 * value and raises a property-change notification only when it differs from the current one.
 * FromXElement finds both values by element name, so the order ToXElement writes them in does not
 * matter when they are read back.
 */
using hStorageManagementPCL;
using System;
using System.Xml.Linq;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Implements the threshold when doing dispenses by circuit. If you are expeding a 1.00mL/Circuit of a liquid, this settings
    /// will define how much the system can use to complete this volume from Water Liquid.
    /// Current threshold = 10mL
    /// </summary>
    public class TELREVEXMultiCircuitDispenseThresholds : hSynchronizableBaseItem, IXElementSerializableItem
    {
        private double _VolumetricMinMlPerCircuit = 10;
        /// <summary>
        /// Volumetric minimum threshold [mL/Circuit]
        /// </summary>
        public double VolumetricMinMlPerCircuit
        {
            get { return _VolumetricMinMlPerCircuit; }
            set
            {
                if (_VolumetricMinMlPerCircuit != value)
                {
                    _VolumetricMinMlPerCircuit = value;
                    OnPropertyChanged();
                }
            }
        }

        private double _GravimetricMinMlPerCircuit = 10;
        /// <summary>
        /// Gravimetric minimum threshold [mL/Circuit]
        /// </summary>
        public double GravimetricMinMlPerCircuit
        {
            get { return _GravimetricMinMlPerCircuit; }
            set
            {
                if (_GravimetricMinMlPerCircuit != value)
                {
                    _GravimetricMinMlPerCircuit = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool FromXElement(XElement pArgs)
        {
            bool lSts = false;
            try
            {
                // A null argument counts as nothing to load: the method reports success and both
                // thresholds keep their current values.
                if (pArgs != null)
                {
                    var lThis = pArgs;
                    // Accepts either this object's own element or a parent that contains it; if
                    // the parent has no such child, lThis is null, the next line throws, and the
                    // method returns false.
                    if (!pArgs.Name.LocalName.Equals(ClassName)) lThis = pArgs.Element(ClassName);
                    // The explicit cast throws when the element is missing or its text is not a
                    // number. If only the gravimetric element is bad, the volumetric value has
                    // already been updated by the time false is returned.
                    VolumetricMinMlPerCircuit = (double)lThis.Element(nameof(VolumetricMinMlPerCircuit));
                    GravimetricMinMlPerCircuit = (double)lThis.Element(nameof(GravimetricMinMlPerCircuit));
                    lSts = true;
                }
                else
                {
                    lSts = true;
                }
            }
            catch (Exception ex)
            {
                lSts = false;
                _Log.Error("Runtime error", ex);
            }
            return lSts;
        }
        public XElement ToXElement()
        {
            XElement lRet = null;
            try
            {
                lRet = new XElement(ClassName, new XElement(nameof(VolumetricMinMlPerCircuit), VolumetricMinMlPerCircuit),
                    new XElement(nameof(GravimetricMinMlPerCircuit), GravimetricMinMlPerCircuit));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
            // On an exception lRet was never assigned, so the caller gets null.
            return lRet;
        }
    }
}
