using System;
using System.Xml.Linq;
using hStorageManagementPCL;
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Implements the can sensor synch settings
    /// </summary>
    public class TELREVEXCanSensorSynchSettings : hSynchronizableBaseItem, ICanSensorSynchSettings
    {
        /// <summary>
        /// Enables/disables can presence detection on this pump
        /// </summary>
        private bool _Enabled = false;
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                if (value != _Enabled)
                {
                    _Enabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Filter [Sec] in order to detect the can sensor changes
        /// </summary>
        public int FilterSec
        {
            get { return _FilterSec; }
            set
            {
                if (value != _FilterSec)
                {
                    _FilterSec = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Default 5 seconds applies only to new instances; a load with no FilterSec element sets
        /// 0, not 5.
        /// </summary>
        private int _FilterSec = 5;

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
                // A parent element that lacks this class's element leaves lThis null, the reads
                // throw, and the load returns false.
                if (!pArgs.Name.LocalName.Equals(ClassName)) lThis = pArgs.Element(ClassName);
                // Missing elements fall back to disabled detection and a 0 second filter, so
                // loading an empty element discards the constructor values, such as those set for
                // can removal.
                Enabled = lThis.Element(nameof(Enabled)) != null ? (bool)lThis.Element(nameof(Enabled)) : false;
                FilterSec = lThis.Element(nameof(FilterSec)) != null ? (int)lThis.Element(nameof(FilterSec)) : 0;
                // Set only after both reads succeed; a value that fails to parse, such as text in
                // FilterSec, returns false after Enabled has already been changed.
                lSts = true;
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
                lRet = new XElement(ClassName, new XElement(nameof(Enabled), Enabled),
                    new XElement(nameof(FilterSec), FilterSec));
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
