/*
 * Holds one calibration point that pairs a millilitre volume with a default pump step count, and
 * can be written to and read back from XML. ActualPumpSteps converts between the stored default
 * steps and actual steps by dividing or multiplying by the Factor of the Parent threshold, so
 * Parent must be set before it is used. ToXElement writes Ml and DefaultPumpSteps, and adds
 * ActualPumpSteps only when a Parent exists. FromXElement reads back only Ml and DefaultPumpSteps,
 * through their notifying setters.
 */
using hStorageManagementPCL;
using System;
using System.Xml.Linq;

namespace syriRo.Dispenser
{
    public class TELREVEXVolumetricCalibrationPoint : hSynchronizableBaseItem, IXElementSerializableItem
    {
        double _Ml;
        double _DefaultPumpSteps;

        #region contructor
        public TELREVEXVolumetricCalibrationPoint()
        {

        }

        /// <summary>
        /// The int step count is widened to double. The fields are assigned directly, so no change
        /// notification is raised.
        /// </summary>
        public TELREVEXVolumetricCalibrationPoint(double pMl, int pDefaultPumpSteps)
        {
            _Ml = pMl;
            _DefaultPumpSteps = pDefaultPumpSteps;
        }
        #endregion

        public TELREVEXVolumetricCalibrationThreshold Parent { get; set; }

        public double Ml
        {
            get
            {
                return _Ml;
            }

            set
            {
                if (value != _Ml)
                {
                    _Ml = value;
                    OnPropertyChanged("Ml");
                }
            }
        }

        public double RoundedMl
        {
            get
            {
                // Rounds to three decimals for display, so 1.23456 becomes 1.235.
                return Math.Round(_Ml, 3);
            }
        }

        public double DefaultPumpSteps
        {
            get
            {
                return _DefaultPumpSteps;
            }

            set
            {
                if (value != _DefaultPumpSteps)
                {
                    _DefaultPumpSteps = value;
                    OnPropertyChanged("DefaultPumpSteps");
                }
            }
        }

        public double RoundedDefaultPumpSteps
        {
            get
            {
                return Math.Round(_DefaultPumpSteps, 3);
            }
        }

        public uint ActualPumpSteps
        {
            get
            {
                try
                {
                    // Divides the default steps by Parent.Factor and rounds to a whole step, so
                    // 1000 / 0.8 gives 1250. A null Parent throws; the error is logged and
                    // rethrown.
                    return (uint)Math.Round((_DefaultPumpSteps / Parent.Factor), 0);
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
            set
            {
                try
                {
                    // The field is written directly, so no DefaultPumpSteps notification is
                    // raised. With Factor 0.8, setting 1250 actual steps stores 1000.
                    _DefaultPumpSteps = value * Parent.Factor;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }

        #region IXElementSerializableItem Methods
        public bool FromXElement(XElement pArgs)
        {
            bool lReturnValue = false;

            try
            {
                if (pArgs != null)
                {
                    XElement _XPanelConfiguration = pArgs;

                    // Accepts either the item's own element or a container that holds a child
                    // named ClassName. A missing child or value throws; that is caught, so the
                    // call returns false, and Ml may already have been applied.
                    if (pArgs.Name.LocalName.Equals(ClassName) == false)
                        _XPanelConfiguration = pArgs.Element(ClassName);
                    Ml = (double)_XPanelConfiguration.Element("Ml");
                    DefaultPumpSteps = (double)_XPanelConfiguration.Element("DefaultPumpSteps");
                }
                // A null argument changes nothing and still returns true.
                lReturnValue = true;
            }
            catch (Exception ex)
            {
                lReturnValue = false;
                _Log.Error("Runtime error", ex);
            }

            return lReturnValue;
        }

        public XElement ToXElement()
        {
            XElement lXObj = null;

            try
            {
                lXObj = new XElement(ClassName, new XElement("Ml", Ml), new XElement("DefaultPumpSteps", DefaultPumpSteps));
                // Skipped without a Parent, because the ActualPumpSteps getter needs
                // Parent.Factor.
                if (this.Parent != null)
                    lXObj.Add(new XElement("ActualPumpSteps", ActualPumpSteps));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                lXObj = null;
            }

            return lXObj;
        } 
        #endregion IXElementSerializableItem Methods
    }
}
