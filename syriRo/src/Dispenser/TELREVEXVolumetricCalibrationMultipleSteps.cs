/*
 * Keeps a set of threshold steps and maps a required volume in millilitres to a number of dispense
 * repetitions. Each child step holds a ThresholdMl and a RequiredDispensesNumber. Lookup, loading
 * and saving all work on the children sorted by ascending threshold. The thresholds unit given to
 * the constructor is passed on to every child created while loading.
 */
using syriRo.Protocol;
using hStorageManagementPCL;
using hUnitConverter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace syriRo.Dispenser
{
    public class TELREVEXVolumetricCalibrationMultipleSteps : hSynchronizableBaseItem<TELREVEXVolumetricCalibrationMultipleStepParameters>
    {
        private IUnit _ThresholdsUnit;

        #region Public Methods -------------------------------------------------
        public TELREVEXVolumetricCalibrationMultipleSteps(IUnit pThresholdsUnit)
        {
            _ThresholdsUnit = pThresholdsUnit;
        }

        public int GetRepetitionsNumberFromMl(double pRequiredMl)
        {
            int result = 1;
            try
            {
                bool findDone = false;
                TELREVEXVolumetricCalibrationMultipleStepParameters[] orderedChilds = (from item in this.Childs 
                                                                                   orderby item.ThresholdMl ascending 
                                                                                   select item).ToArray();
                // Walks the sorted thresholds and stops at the first one strictly above the
                // required volume. Example: for steps 0.5→3 and 2.0→2, a request of 0.3 gives 3
                // and a request of 0.5 gives 2. A request of 5 matches none and keeps the default
                // of 1, which is also returned on error.
                for (int i=0; i<orderedChilds.Count() && !findDone; i++)
                {
                    if (orderedChilds.ElementAt(i).ThresholdMl > pRequiredMl)
                    {
                        result = orderedChilds[i].RequiredDispensesNumber;
                        findDone = true;
                    }
                }                
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                result = 1;
            }
            return result;
        }

        #region IXElementSerializableItem --------------------------------------
        public bool FromXElement(System.Xml.Linq.XElement pArgs)
        {
            bool result = false;
            try
            {
                System.Xml.Linq.XElement baseElement = pArgs;                
                if (!pArgs.Name.LocalName.Equals(ClassName))
                {
                    baseElement = pArgs.Element(ClassName);                    
                }

                System.Xml.Linq.XElement stepsElement = baseElement.Element("Steps");
                // The existing children are cleared before reading, so a missing Steps element
                // leaves the set empty. A null pArgs throws and returns false.
                ResetChilds();
                if (stepsElement != null)
                {
                    List<TELREVEXVolumetricCalibrationMultipleStepParameters> readSteps = new List<TELREVEXVolumetricCalibrationMultipleStepParameters>();
                    foreach (System.Xml.Linq.XElement item in stepsElement.Elements())
                    {
                        readSteps.Add(new TELREVEXVolumetricCalibrationMultipleStepParameters(this._ThresholdsUnit));
                        readSteps.Last().FromXElement(item);
                    }
                    // Each child is parsed before it is added, so the threshold it was given is
                    // used to add the children in ascending order.
                    foreach (TELREVEXVolumetricCalibrationMultipleStepParameters item in readSteps.OrderBy(myPoint => myPoint.ThresholdMl))
                    {
                        this.AddChild(item);
                    }
                }
                result = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                result = false;
            }
            return result;
        }

        public System.Xml.Linq.XElement ToXElement()
        {
            System.Xml.Linq.XElement result = null;
            try
            {
                if (this.HasChilds)
                {
                    // Children are written sorted by threshold. With no children an empty Steps
                    // element is written, which FromXElement reads back as an empty set.
                    result = new System.Xml.Linq.XElement(this.ClassName, new System.Xml.Linq.XElement("Steps", (from item in this.Childs orderby item.ThresholdMl select item).Select(myThr => myThr.ToXElement())));
                }
                else
                {
                    result = new System.Xml.Linq.XElement(this.ClassName, new System.Xml.Linq.XElement("Steps", ""));
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                result = null;
            }
            return result;
        }
        #endregion IXElementSerializableItem
        #endregion Public Methods
    }
}
