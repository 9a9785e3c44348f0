using hStorageManagementPCL;
using System;
using System.Xml.Linq;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Implements the interface for the automatic refresh interval feature.
    /// Verify each property description for details.
    /// </summary>
    public class TELREVEXAutomaticRefreshIntervals : hSynchronizableBaseItem, IXElementSerializableItem
    {
        /// <summary>
        /// Defaults, in ms: refresh check 100, operation status 250, pump status 500, standby
        /// status 5000, miscellaneous 60000. The recommended ranges in the property comments are
        /// not enforced by the setters.
        /// </summary>
        private int _CheckForRefreshNeededIntervalMSec = 100;
        /// <summary>
        /// Interval for checking if a refresh is needed. Use large values when the communication speed is low
        /// Use small values if a faster response is needed. Minimum recommended value = 100 mSec; Maximum recommended value = 5000 mSec.
        /// </summary>
        public int CheckForRefreshNeededIntervalMSec
        {
            get { return _CheckForRefreshNeededIntervalMSec; }
            set
            {
                if (_CheckForRefreshNeededIntervalMSec != value)
                {
                    _CheckForRefreshNeededIntervalMSec = value;
                    OnPropertyChanged();
                }
            }
        }

        private int _GeneralStatusDuringOperationIntervalMSec = 250;
        /// <summary>
        /// Defines the interval for updating the values defined inside ALLSTATUSDATA when the pump is on progress.
        /// Minimum recommended value = 250 mSec; Maximum recommended value = 10000 mSec.
        /// </summary>
        public int GeneralStatusDuringOperationIntervalMSec
        {
            get { return _GeneralStatusDuringOperationIntervalMSec; }
            set
            {
                if (_GeneralStatusDuringOperationIntervalMSec != value)
                {
                    _GeneralStatusDuringOperationIntervalMSec = value;
                    OnPropertyChanged();
                }
            }
        }

        private int _PumpStatusDuringOperationIntervalMSec = 500;
        /// <summary>
        /// Defines the interval for updating the PumpState property during the liquid dispense.
        /// Use large values  when the communication speed is low
        /// Use small values if a faster response is needed. Minimum recommended value = 250 mSec; Maximum recommended value = 5000 mSec.
        /// </summary>
        public int PumpStatusDuringOperationIntervalMSec
        {
            get { return _PumpStatusDuringOperationIntervalMSec; }
            set
            {
                if (_PumpStatusDuringOperationIntervalMSec != value)
                {
                    _PumpStatusDuringOperationIntervalMSec = value;
                    OnPropertyChanged();
                }
            }
        }

        private int _GeneralStatusDuringStandByIntervalMSec = 5000;
        /// <summary>
        /// Defines the interval for updating the values defined inside ALLSTATUSDATA when the pump is not in operation.
        /// Minimum recommended value = 1000 mSec; Maximum recommended value = 60000 mSec.
        /// </summary>
        public int GeneralStatusDuringStandByIntervalMSec
        {
            get { return _GeneralStatusDuringStandByIntervalMSec; }
            set
            {
                if (_GeneralStatusDuringStandByIntervalMSec != value)
                {
                    _GeneralStatusDuringStandByIntervalMSec = value;
                    OnPropertyChanged();
                }
            }
        }

        private int _MiscellaneusStatusDuringStandByMSec = 60000;
        /// <summary>
        /// Defines the interval for updating the misecllaneous possible pump values that require slow reading. 
        /// Recommended value = 60000.
        /// </summary>
        public int MiscellaneusStatusDuringStandByMSec
        {
            get { return _MiscellaneusStatusDuringStandByMSec; }
            set
            {
                if (_MiscellaneusStatusDuringStandByMSec != value)
                {
                    _MiscellaneusStatusDuringStandByMSec = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// A null element returns true and leaves every interval unchanged; this is the only
        /// tolerated absence.
        /// </summary>
        public bool FromXElement(XElement pArgs)
        {
            bool lSts = false;
            try
            {
                if (pArgs != null)
                {
                    var lThis = pArgs;
                    // Reads the class's own element or looks for it one level down; if it is not
                    // there the first cast throws and the load returns false.
                    if (!pArgs.Name.LocalName.Equals(ClassName)) lThis = pArgs.Element(ClassName);
                    // Each cast to int throws when its element is missing or not an integer. The
                    // properties are assigned one by one, so a failure part way leaves the earlier
                    // intervals updated and the later ones at their old values.
                    CheckForRefreshNeededIntervalMSec = (int)lThis.Element(nameof(CheckForRefreshNeededIntervalMSec));
                    // The read order matches the write order in ToXElement but does not depend on
                    // it, since elements are found by name.
                    GeneralStatusDuringStandByIntervalMSec = (int)lThis.Element(nameof(GeneralStatusDuringStandByIntervalMSec));
                    MiscellaneusStatusDuringStandByMSec = (int)lThis.Element(nameof(MiscellaneusStatusDuringStandByMSec));
                    GeneralStatusDuringOperationIntervalMSec = (int)lThis.Element(nameof(GeneralStatusDuringOperationIntervalMSec));
                    PumpStatusDuringOperationIntervalMSec = (int)lThis.Element(nameof(PumpStatusDuringOperationIntervalMSec));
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
                // Element names come from nameof, so renaming a property changes the XML tag, and
                // files written earlier no longer load.
                lRet = new XElement(ClassName, new XElement(nameof(CheckForRefreshNeededIntervalMSec), CheckForRefreshNeededIntervalMSec),
                    new XElement(nameof(GeneralStatusDuringStandByIntervalMSec), GeneralStatusDuringStandByIntervalMSec),
                    new XElement(nameof(MiscellaneusStatusDuringStandByMSec), MiscellaneusStatusDuringStandByMSec),
                    new XElement(nameof(GeneralStatusDuringOperationIntervalMSec), GeneralStatusDuringOperationIntervalMSec),
                    new XElement(nameof(PumpStatusDuringOperationIntervalMSec), PumpStatusDuringOperationIntervalMSec));

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // null signals failure to the caller in place of a partial element.
                lRet = null;
            }
            return lRet;
        }
    }
}
