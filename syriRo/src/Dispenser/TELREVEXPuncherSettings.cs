/*
 * Holds the puncher settings of a TELREVEX dispenser, which here consist only of a delay applied
 * after the punched sensor. The settings serialize to XML by nesting that delay's own element
 * inside a named wrapper.
 */
using velveVex;
using hStorageManagementPCL;
using System;
using System.Xml.Linq;

namespace syriRo.Dispenser
{
    public class TELREVEXPuncherSettings : hSynchronizableBaseItem, IXElementSerializableItem
    {
        public TELREVEXPuncherSettings(): base()
        {
            // The field initializer below runs before this body, so a non-null delay object is
            // passed to AddChild.
            AddChild(DelayAfterPunchedSensorSettings);
        }

        /// <summary>
        /// Defaults to no delay: zero hundredths of a second and zero steps.
        /// </summary>
        private TELREVEXDelayAfterSensorSettings _DelayAfterPunchedSensorSettings = new TELREVEXDelayAfterSensorSettings(){DelayCSec = 0, DelaySteps = 0};
        public TELREVEXDelayAfterSensorSettings DelayAfterPunchedSensorSettings
        {
            get
            {
                return _DelayAfterPunchedSensorSettings;
            }
            set
            {
                if (_DelayAfterPunchedSensorSettings != value)
                {
                    _DelayAfterPunchedSensorSettings = value;
                    OnPropertyChanged("DelayAfterPunchedSensorSettings");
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

                // Accepts either this object's own element or a parent element that contains it as
                // a child named ClassName.
                if (!pArgs.Name.LocalName.Equals(ClassName))
                {
                    elementValue = pArgs.Element(ClassName);
                }

                result = true;

                // Passes the wrapper element to the child, which descends to its own element
                // inside it. If the wrapper is missing, the child gets null and returns false, and
                // so does this method.
                result = result && DelayAfterPunchedSensorSettings.FromXElement(elementValue.Element("DelayAfterPunchedSensorSettings"));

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
                // The wrapper name matches the one FromXElement looks up. If the child returns
                // null, the wrapper is written empty.
                result = new XElement(ClassName,
                    new XElement("DelayAfterPunchedSensorSettings", DelayAfterPunchedSensorSettings.ToXElement())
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
