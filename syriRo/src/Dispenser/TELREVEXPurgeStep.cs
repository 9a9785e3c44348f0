/*
 * Holds the editable amounts and speeds of one purge step and keeps the ml and step forms of each
 * amount matched through the circuit's volumetric calibration. It also turns the step into one
 * volumetric dispense item per repetition, and saves and loads it as XML. The circuit and its
 * calibration are reached through Parent, the settings item, each time they are needed. A step
 * without that parent chain therefore falls back to the default volumetric factor and yields no
 * dispense items. Changing an amount type recalculates at once; changing an amount alone does not,
 * so CalculateForward and then CalculateBackward bring the other form up to date before
 * GetDispensingCanItemCircuit reads the stored steps.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using hDispenserInterfaces;
using hStorageManagementPCL;
using syriRo.Protocol;

namespace syriRo.Dispenser
{
    /// <summary>
    /// One step of a purge program: a forward movement (in steps or ml) at a speed, then a
    /// backward one (in steps or ml, the forward amount again, or the circuit's suck-back), done
    /// Repetitions times. Ml and steps are converted through the circuit's volumetric calibration.
    /// </summary>
    public class TELREVEXPurgeStep : hSynchronizableBaseItem, IXElementSerializableItem
    {
        private String _Name = "";
        private int _Repetitions = 1;
        private E_PurgeForwardAmountType _ForwardAmountType = E_PurgeForwardAmountType.Ml;
        private uint _ForwardSteps;
        private double _ForwardMl;
        /// <summary>
        /// These defaults are the same ones FromXElement falls back to when an element is missing.
        /// </summary>
        private double _ForwardSpeedPerc = 25;
        private E_PurgeBackwardAmountType _BackwardAmountType = E_PurgeBackwardAmountType.UseSuckback;
        private uint _BackwardSteps;
        private double _BackwardMl;
        private double _BackwardSpeedPerc = 0.6;

        public TELREVEXPurgeStep()
        {
        }

        public TELREVEXPurgeStep(TELREVEXPurgeSettingsItem pParent)
        {
            Parent = pParent;
        }

        public TELREVEXPurgeSettingsItem Parent { get; set; }

        public String Name { get { return _Name; } set { if (_Name != value) { _Name = value; OnPropertyChanged("Name"); } } }

        public int Repetitions { get { return _Repetitions; } set { if (_Repetitions != value) { _Repetitions = value; OnPropertyChanged("Repetitions"); } } }

        /// <summary>
        /// Only a change of type recalculates; setting ForwardSteps or ForwardMl below just stores
        /// and notifies, leaving the other form stale until CalculateForward runs.
        /// </summary>
        public E_PurgeForwardAmountType ForwardAmountType { get { return _ForwardAmountType; } set { if (_ForwardAmountType != value) { _ForwardAmountType = value; OnPropertyChanged("ForwardAmountType"); CalculateForward(); } } }

        public uint ForwardSteps { get { return _ForwardSteps; } set { if (_ForwardSteps != value) { _ForwardSteps = value; OnPropertyChanged("ForwardSteps"); } } }

        public double ForwardMl { get { return _ForwardMl; } set { if (_ForwardMl != value) { _ForwardMl = value; OnPropertyChanged("ForwardMl"); } } }

        /// <summary>
        /// Raises ForwardBindedSpeedPerc too, because that property is derived from this one and
        /// stores nothing of its own.
        /// </summary>
        public double ForwardSpeedPerc { get { return _ForwardSpeedPerc; } set { if (_ForwardSpeedPerc != value) { _ForwardSpeedPerc = value; OnPropertyChanged("ForwardSpeedPerc"); OnPropertyChanged("ForwardBindedSpeedPerc"); } } }

        /// <summary>
        /// The forward speed as the settings page shows it (the reduced percentage).
        /// </summary>
        public double ForwardBindedSpeedPerc
        {
            get { return TELREVEXDefault.GetReducedSpeedPercFromSpeedPerc(ForwardSpeedPerc); }
            set { ForwardSpeedPerc = TELREVEXDefault.GetSpeedPercFromReducedSpeedPercValue(value); }
        }

        /// <summary>
        /// Choosing a backward type fills the backward amount at once; for example, UseSuckback
        /// copies the calibration's suck-back steps, ml and speed.
        /// </summary>
        public E_PurgeBackwardAmountType BackwardAmountType { get { return _BackwardAmountType; } set { if (_BackwardAmountType != value) { _BackwardAmountType = value; OnPropertyChanged("BackwardAmountType"); CalculateBackward(); } } }

        public uint BackwardSteps { get { return _BackwardSteps; } set { if (_BackwardSteps != value) { _BackwardSteps = value; OnPropertyChanged("BackwardSteps"); } } }

        public double BackwardMl { get { return _BackwardMl; } set { if (_BackwardMl != value) { _BackwardMl = value; OnPropertyChanged("BackwardMl"); } } }

        public double BackwardSpeedPerc { get { return _BackwardSpeedPerc; } set { if (_BackwardSpeedPerc != value) { _BackwardSpeedPerc = value; OnPropertyChanged("BackwardSpeedPerc"); OnPropertyChanged("BackwardBindedSpeedPerc"); } } }

        public double BackwardBindedSpeedPerc
        {
            get { return TELREVEXDefault.GetReducedSpeedPercFromSpeedPerc(BackwardSpeedPerc); }
            set { BackwardSpeedPerc = TELREVEXDefault.GetSpeedPercFromReducedSpeedPercValue(value); }
        }

        private ICircuit Circuit
        {
            // Climbs from the settings item through two more parents to the circuit; a null
            // anywhere yields null, which Calibration, the conversions and
            // GetDispensingCanItemCircuit all tolerate.
            get { return Parent?.Parent?.Parent; }
        }

        private TELREVEXCalibrationData Calibration
        {
            // Null when the circuit has no calibration or it is of another type; the conversions
            // then use the default factor.
            get { return Circuit?.Calibration as TELREVEXCalibrationData; }
        }

        /// <summary>
        /// Works out the forward amount that is not the input: steps from ml, or ml from steps.
        /// </summary>
        public void CalculateForward()
        {
            // The type tells which form was entered: in Ml mode the steps follow from ForwardMl,
            // otherwise ForwardMl follows from ForwardSteps.
            if (ForwardAmountType == E_PurgeForwardAmountType.Ml)
            {
                ForwardSteps = MlToSteps(ForwardMl);
            }
            else
            {
                ForwardMl = StepsToMl(ForwardSteps);
            }
        }

        /// <summary>
        /// Works out the backward amount from its type.
        /// </summary>
        public void CalculateBackward()
        {
            switch (BackwardAmountType)
            {
                case E_PurgeBackwardAmountType.Ml:
                    BackwardSteps = MlToSteps(BackwardMl);
                    break;
                case E_PurgeBackwardAmountType.RecoverForwardAmount:
                    // Copies the stored forward values, so CalculateForward has to run first or a
                    // stale forward amount is recovered.
                    BackwardSteps = ForwardSteps;
                    BackwardMl = ForwardMl;
                    break;
                case E_PurgeBackwardAmountType.UseSuckback:
                    // Without a calibration or its suck-back the backward values are left as they
                    // are.
                    if (Calibration?.SuckBack != null)
                    {
                        BackwardSteps = Calibration.SuckBack.Steps;
                        BackwardMl = Calibration.SuckBack.Ml;
                        BackwardSpeedPerc = Calibration.SuckBack.SpeedPerc;
                    }
                    break;
                default:
                    // Any other type takes BackwardSteps as the input and derives BackwardMl from
                    // it.
                    BackwardMl = StepsToMl(BackwardSteps);
                    break;
            }
        }

        /// <summary>
        /// One purge circuit a repetition: the forward amount, then the backward one as its
        /// suck-back.
        /// </summary>
        public IEnumerable<TELREVEXPurgeDispensingCanItemCircuit> GetDispensingCanItemCircuit()
        {
            List<TELREVEXPurgeDispensingCanItemCircuit> retVal = new List<TELREVEXPurgeDispensingCanItemCircuit>();
            ICircuit myCircuit = Circuit;
            // Without a circuit the list comes back empty.
            if (myCircuit != null)
            {
                double myColorantSW = 1.0;
                // ColorantSW comes from the canister's association only when the canister is
                // associated; otherwise it stays 1.0.
                if (myCircuit.ParentCanister != null && !myCircuit.ParentCanister.Association.IsNotAssociated)
                {
                    myColorantSW = myCircuit.ParentCanister.Association.ColorantSW;
                }

                // Repetitions of zero or less give an empty list; each pass builds a separate
                // item, amount and control word, so Repetitions 3 gives three identical items.
                for (int i = 0; i < Repetitions; i++)
                {
                    TELREVEXPurgeDispensingCanItemCircuit myItem = new TELREVEXPurgeDispensingCanItemCircuit() { Circuit = myCircuit, DispensingType = E_DispensingType.Purge };
                    myItem.Amount = new hDispensingAmount() { ColorantSW = myColorantSW };
                    // The control word points back at its item; the forward amount runs forward
                    // and the backward amount runs in reverse as the suck-back, both taken from
                    // the stored step counts.
                    myItem.DispenserCalibrationInfo = new TELREVEXVolumetricCompControlWord()
                    {
                        CircuitIndex = myCircuit.Settings.PumpIndex,
                        RelatedDispensingCanItemCircuit = myItem,
                        DispenseDirection = E_TELREVEXMotorDirection.Forward,
                        DispenseSteps = ForwardSteps,
                        DispenseSpeedPerc = ForwardSpeedPerc,
                        SuckBackDirection = E_TELREVEXMotorDirection.Reverse,
                        SuckBackSteps = BackwardSteps,
                        SuckBackSpeedPerc = BackwardSpeedPerc,
                    };
                    // The required amount is volumetric and holds only the forward ml; the
                    // backward amount is not counted in it.
                    myItem.Amount.RequiredAmount.IsAmountByWeight = false;
                    myItem.Amount.RequiredAmount.Ml = ForwardMl;
                    retVal.Add(myItem);
                }
            }

            return retVal;
        }

        private uint MlToSteps(double pMl)
        {
            TELREVEXVolumetricCalibrationThreshold myThreshold = Calibration?.VolumetricThresholds?.GetThresholdFromMl(pMl);
            // Thresholds are looked up by ml; with no calibration or no matching threshold the
            // steps are ml times the default factor, rounded by Math.Round's default to-even rule,
            // so a product of 12.5 gives 12.
            return myThreshold != null ? myThreshold.CalculateActualPumpSteps(pMl) : (uint)Math.Round(pMl * TELREVEXDefault.DefaultVolumetricCalibration);
        }

        private double StepsToMl(uint pSteps)
        {
            // Thresholds are keyed by ml, so the steps are first turned into a nominal ml with the
            // default factor just to choose the threshold; that nominal value is also the result
            // when no threshold is found.
            double myNominalMl = pSteps / TELREVEXDefault.DefaultVolumetricCalibration;
            TELREVEXVolumetricCalibrationThreshold myThreshold = Calibration?.VolumetricThresholds?.GetThresholdFromMl(myNominalMl);
            return myThreshold != null ? myThreshold.CalculateActualPumpMl(pSteps) : myNominalMl;
        }

        public bool FromXElement(XElement pArgs)
        {
            try
            {
                XElement data = pArgs;
                // Accepts either the step's own element or a parent holding it as a child named
                // ClassName.
                if (!pArgs.Name.LocalName.Equals(ClassName)) data = pArgs.Element(ClassName);
                Name = (String)data.Element("Name") ?? "";
                Repetitions = (int?)data.Element("Repetitions") ?? 1;
                // Each type is set before its amounts, so any recalculation its setter triggers
                // runs on the old amounts and is then overwritten by the loaded values; the saved
                // amounts, and the saved backward speed even after a suck-back copy, are what
                // remain.
                ForwardAmountType = (E_PurgeForwardAmountType)Enum.Parse(typeof(E_PurgeForwardAmountType), (String)data.Element("ForwardAmountType") ?? "Ml");
                ForwardSteps = (uint?)data.Element("ForwardSteps") ?? 0;
                ForwardMl = (double?)data.Element("ForwardMl") ?? 0;
                ForwardSpeedPerc = (double?)data.Element("ForwardSpeedPerc") ?? 25;
                BackwardAmountType = (E_PurgeBackwardAmountType)Enum.Parse(typeof(E_PurgeBackwardAmountType), (String)data.Element("BackwardAmountType") ?? "UseSuckback");
                BackwardSteps = (uint?)data.Element("BackwardSteps") ?? 0;
                BackwardMl = (double?)data.Element("BackwardMl") ?? 0;
                BackwardSpeedPerc = (double?)data.Element("BackwardSpeedPerc") ?? 0.6;
                return true;
            }
            catch (Exception e)
            {
                // A missing child element, an unknown enum name or an unparsable number ends here;
                // properties set before the failure keep their new values.
                _Log.Error("Runtime error", e);
                return false;
            }
        }

        public XElement ToXElement()
        {
            // Enums are written as their names and each element name matches what FromXElement
            // reads, so a saved step loads back.
            return new XElement(ClassName,
                new XElement("Name", Name),
                new XElement("Repetitions", Repetitions),
                new XElement("ForwardAmountType", ForwardAmountType),
                new XElement("ForwardSteps", ForwardSteps),
                new XElement("ForwardMl", ForwardMl),
                new XElement("ForwardSpeedPerc", ForwardSpeedPerc),
                new XElement("BackwardAmountType", BackwardAmountType),
                new XElement("BackwardSteps", BackwardSteps),
                new XElement("BackwardMl", BackwardMl),
                new XElement("BackwardSpeedPerc", BackwardSpeedPerc));
        }
    }
}
