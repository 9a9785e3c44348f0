/*
 * Circuit local data that also carries recirculation data. Initialize creates the recirculation
 * part, the XML conversion nests it under a RecirculationLocalData element, and dispense
 * notifications are forwarded to it. Dispenses that are not recirculation also clear two purge
 * flags in the parent circuit's specific settings.
 */
namespace syriRo.Dispenser
{
    using hDispenserInterfaces;
    using System;
    using System.Xml.Linq;

    public class TELREVEXCircuitLocalData : hCircuitLocalData
    {

        #region Variables
        
        private TELREVEXCircuitRecirculationLocalData _RecirculationLocalData;
        
        #endregion
        
        #region Properties

        public TELREVEXCircuitRecirculationLocalData RecirculationLocalData
        {
            get { return _RecirculationLocalData; }
            set
            {
                if (_RecirculationLocalData != value)
                {
                    _RecirculationLocalData = value;
                    OnPropertyChanged(nameof(RecirculationLocalData));
                }
            }
        }

        #endregion
        
        #region Methods

        public override void Initialize(ICircuit pParent)
        {
            base.Initialize(pParent);
            // Replaces any earlier recirculation object through the field, so no PropertyChanged
            // is raised.
            _RecirculationLocalData = new TELREVEXCircuitRecirculationLocalData(pParent);
            RestoreToDefaultDataIfLoadFailed = true;
        }
        
        public override bool FromXElement(XElement pArgs)
        {
            bool tToReturn = false;
            try
            {
                tToReturn = base.FromXElement(pArgs);
                if (tToReturn)
                {
                    // A missing RecirculationLocalData element is not an error: the base result
                    // stands and the recirculation data keeps its current values.
                    if (RecirculationLocalData != null && pArgs.Element("RecirculationLocalData") != null)
                    {
                        // Only reached after a successful base load, so the result is that of the
                        // recirculation load.
                        tToReturn = tToReturn && RecirculationLocalData.FromXElement(pArgs.Element("RecirculationLocalData"));
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                tToReturn = false;
            }
            return tToReturn;
        }
        
        public override XElement ToXElement()
        {
            XElement tToReturn = null;
            try
            {
                tToReturn = base.ToXElement();
                if (tToReturn != null && RecirculationLocalData != null)
                {
                    // Wraps the recirculation XML in the element name that FromXElement looks for.
                    tToReturn.Add(new XElement("RecirculationLocalData", RecirculationLocalData.ToXElement()));
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Any failure gives null rather than a partly built element.
                tToReturn = null;
            }
            return tToReturn;
        }

        public override void HasDispensed(double pDispensedMl, double pDispensedG, uint pDispensedSteps, bool pIsRecirculation)
        {
            try
            {
                base.HasDispensed(pDispensedMl, pDispensedG, pDispensedSteps, pIsRecirculation);

                // Purge flags are cleared only for regular dispenses; recirculation dispenses
                // still reach the recirculation data below.
                if (Parent != null && !pIsRecirculation)
                {
                    // Assumes the parent's specific settings are TELREVEX ones; otherwise the
                    // exception is logged and the recirculation update is skipped.
                    TELREVEXPurgeSettings tTempPurgeSettings = ((Parent.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).PurgeSettings);
                    tTempPurgeSettings.CapOpenedPurgeAlarm.IsNeeded = false; //Ogni volta che si dispensa posso chiudere il tappo quindi è stato eliminato l'allarme
                    tTempPurgeSettings.PurgeRequiredByFormula = false;//Ogni volta che si dispensa sfrutto questa formula in caso un dispense provochi la chiusura del tappo
                }

                if (RecirculationLocalData != null)
                {
                    // Only the dispensed millilitres are forwarded; grams and steps are not passed
                    // on.
                    RecirculationLocalData.HasDispensed(pDispensedMl);
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failure in the purge update also skips
                // the recirculation update.
                _Log.Error("Runtime error", ex);
            }
        }
        
        #endregion

    }

}
