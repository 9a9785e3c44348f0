/*
 * Extends canister settings with a container tare weight, a minimum fill-up capacity percentage
 * and a refill-during-dispense threshold percentage. Each raises a change notification only when
 * its value actually changes. FromXElement lets the base class read its part first, then reads
 * these three elements, falling back to the defaults when an element is absent. ToXElement appends
 * the same three elements to the base output. The class name is reported as the base settings
 * class name, so saved data carries that name.
 */
using System;
using System.Xml.Linq;
using hStorageManagementPCL;

namespace syriRo.Dispenser
{
    public class XFCanisterSettings : TELREVEXCanisterSettings
    {
        /// <summary>
        /// These defaults serve both new instances and elements missing from the stored XML.
        /// </summary>
        public const double CDefaultContainerTareWeightG = 187.25;
        public const double CDefaultMinAllowedFillUpCapacityPerc = 40;
        public const double CDefaultRefillDuringDispenseThresholdPerc = 40;

        private double _ContainerTareWeightG = CDefaultContainerTareWeightG;
        private double _MinAllowedFillUpCapacityPerc = CDefaultMinAllowedFillUpCapacityPerc;
        private double _RefillDuringDispenseThresholdPerc = CDefaultRefillDuringDispenseThresholdPerc;

        /// <summary>
        /// Reports the base TELREVEXCanisterSettings class name, so the stored type name matches the
        /// base type.
        /// </summary>
        public XFCanisterSettings()
        {
            // A throwaway base instance supplies the name, so it follows whatever the base class
            // reports.
            TELREVEXCanisterSettings lDummy = new TELREVEXCanisterSettings();
            _ClassName = lDummy.ClassName;
        }

        /// <summary>
        /// Returns the name captured in the constructor instead of one derived from this type.
        /// </summary>
        public override string ClassName => _ClassName;

        public double ContainerTareWeightG
        {
            get => _ContainerTareWeightG;
            set
            {
                // Assigning an equal value raises no PropertyChanged event.
                if (_ContainerTareWeightG != value)
                {
                    _ContainerTareWeightG = value;
                    OnPropertyChanged(nameof(ContainerTareWeightG));
                }
            }
        }

        public double MinAllowedFillUpCapacityPerc
        {
            get => _MinAllowedFillUpCapacityPerc;
            set
            {
                if (_MinAllowedFillUpCapacityPerc != value)
                {
                    _MinAllowedFillUpCapacityPerc = value;
                    OnPropertyChanged(nameof(MinAllowedFillUpCapacityPerc));
                }
            }
        }

        public double RefillDuringDispenseThresholdPerc
        {
            get => _RefillDuringDispenseThresholdPerc;
            set
            {
                if (value != _RefillDuringDispenseThresholdPerc)
                {
                    _RefillDuringDispenseThresholdPerc = value;
                    OnPropertyChanged(nameof(RefillDuringDispenseThresholdPerc));
                }
            }
        }

        public override bool FromXElement(XElement pArgs)
        {
            bool Result = false;

            try
            {
                Result = base.FromXElement(pArgs);
                bool b = false;
                // The explicit double conversion throws on text that is not a valid number. The
                // inner catch swallows that exception and leaves b false, so the method reports
                // failure, but properties assigned before the bad element keep their new values.
                try
                {
                    ContainerTareWeightG = pArgs.Element("ContainerTareWeightG") != null
                        ? (double) pArgs.Element("ContainerTareWeightG")
                        : CDefaultContainerTareWeightG;
                    MinAllowedFillUpCapacityPerc = pArgs.Element("MinAllowedFillUpCapacityPerc") != null
                        ? (double) pArgs.Element("MinAllowedFillUpCapacityPerc")
                        : CDefaultMinAllowedFillUpCapacityPerc;
                    RefillDuringDispenseThresholdPerc = pArgs.Element("RefillDuringDispenseThresholdPerc") != null
                        ? (double) pArgs.Element("RefillDuringDispenseThresholdPerc")
                        : CDefaultRefillDuringDispenseThresholdPerc;
                    b = true;
                }
                catch
                {
                }

                // The result is true only if both the base read and the three elements here
                // succeeded.
                Result &= b;
            }
            catch (Exception ex1)
            {
                _Log.Error("Runtime error", ex1);
                // Exceptions from the base read are logged and reported as false.
                Result = false;
            }

            return Result;
        }

        public override XElement ToXElement()
        {
            XElement Result = null;
            try
            {
                Result = base.ToXElement();
                // If the base produced no element, nothing is added and null is returned.
                if (Result != null)
                {
                    Result.Add(new XElement("ContainerTareWeightG", ContainerTareWeightG));
                    Result.Add(new XElement("MinAllowedFillUpCapacityPerc", MinAllowedFillUpCapacityPerc));
                    Result.Add(new XElement("RefillDuringDispenseThresholdPerc", RefillDuringDispenseThresholdPerc));
                }
            }
            catch (Exception ex1)
            {
                _Log.Error("Runtime error", ex1);
                // Errors yield null rather than a partially built element.
                Result = null;
            }

            return Result;
        }
    }
}
