/*
 * Holds a delay made of a time in hundredths of a second and a step count, and converts both to
 * and from XML. It follows the same pattern as the other settings: setters notify only on change,
 * and FromXElement reports failure by returning false.
 */
using velveVex;
using hStorageManagementPCL;
using System;
using System.Xml.Linq;

namespace syriRo.Dispenser
{
    public class TELREVEXDelayAfterSensorSettings : hSynchronizableBaseItem, IXElementSerializableItem
    {
        /// <summary>
        /// Hundredths of a second; DelaySec divides it by 100.
        /// </summary>
        private short _DelayCSec;
        public short DelayCSec
        {
            get { return _DelayCSec; }
            set
            {
                if (_DelayCSec != value)
                {
                    _DelayCSec = value;
                    OnPropertyChanged("DelayCSec");
                    // DelaySec is derived from this field, so both names are notified.
                    OnPropertyChanged("DelaySec");
                }
            }
        }

        public double DelaySec
        {
            get { return _DelayCSec / 100.0; }
            // Multiplies by 100 and truncates toward zero: 0.257 becomes 25.7 and is stored as 25,
            // which reads back as 0.25.
            set { DelayCSec = (Int16)(value * 100); }
        }

        private short _DelaySteps;
        public short DelaySteps
        {
            get { return _DelaySteps; }
            set
            {
                if (_DelaySteps != value)
                {
                    _DelaySteps = value;
                    OnPropertyChanged("DelaySteps");
                }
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

                // Both entries are required. If DelaySteps is missing, DelayCSec has already been
                // changed when the method returns false.
                DelayCSec = (Int16)elementValue.Element("DelayCSec");
                DelaySteps = (Int16)elementValue.Element("DelaySteps");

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
                // The element names match the ones FromXElement reads.
                result = new XElement(ClassName,
                        new XElement("DelayCSec", DelayCSec),
                        new XElement("DelaySteps", DelaySteps)
                    );
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                result = null;
            }

            return result;
        }
        #endregion
    }
}
