/*
 * Holds the TELREVEX-specific part of one circuit's settings: pump type, level sensor target,
 * external output association, a combined-dispense threshold, and three child settings objects for
 * pump tuning, purge routines and recirculation. The constructor creates the children against the
 * circuit reached through the owning TELREVEXCircuitSettings and registers them with the base as
 * children. Setters raise PropertyChanged only on a real change, and also for the computed
 * properties that depend on the changed value. FromXElement and ToXElement map the values to and
 * from one element named after the class, and each child reads and writes its own content.
 */
using hDispenserInterfaces;
using hStorageManagementPCL;
using System;
using System.ComponentModel;
using System.Xml.Linq;

namespace syriRo.Dispenser
{
    /// <summary>
    /// TELREVEX part of a circuit's settings: pump type and tuning, purge routines, recirculation,
    /// level sensor and external output association.
    /// </summary>
    public class TELREVEXDispenserSpecificCircuitSettings : hSynchronizableBaseItem, IXElementSerializableItem, ISynchronizableBaseItem, INotifyPropertyChanged, IDisposable
    {
        private TELREVEXCircuitSettings _Parent;
        private TELREVEXPurgeSettings _PurgeSettings;
        private TELREVEXPumpItemConfiguration _PumpSettings;
        private bool _HasLevelSensor;
        /// <summary>
        /// Starts at 8 percent; out-of-range assignments leave the current value in place.
        /// </summary>
        private double _LevelSensorTargetPerc = 8d;
        /// <summary>
        /// -1 means no external output is associated; HasExtOutAssociation tests for 0 or more.
        /// </summary>
        private int _AssociatedExtOutIndex = -1;
        private E_PumpsType _PumpType;
        private double _CombinedDispenseMinThresholdMl;
        private TELREVEXCircuitRecirculationSettings _RecirculationSettings;

        public TELREVEXDispenserSpecificCircuitSettings(TELREVEXCircuitSettings pParent)
        {
            // Must be assigned first: ParentCircuit reads it, and the children are built against
            // that circuit, which is null if the owner has no parent yet.
            this._Parent = pParent;
            this.PurgeSettings = new TELREVEXPurgeSettings(this.ParentCircuit);
            this.PumpSettings = new TELREVEXPumpItemConfiguration(this.ParentCircuit);
            this.RecirculationSettings = new TELREVEXCircuitRecirculationSettings(this.ParentCircuit);
            base.AddChild(this.PumpSettings);
            base.AddChild(this.PurgeSettings);
            base.AddChild(this.RecirculationSettings);
        }

        /// <summary>
        /// The setter only swaps the reference and notifies; the children keep the circuit they
        /// were built with.
        /// </summary>
        public TELREVEXCircuitSettings Parent
        {
            get
            {
                return this._Parent;
            }
            set
            {
                if (this._Parent != value)
                {
                    this._Parent = value;
                    base.OnPropertyChanged("Parent");
                }
            }
        }

        public ICircuit ParentCircuit
        {
            get
            {
                // Null when there is no owner, which LevelSensorTarget treats as zero.
                if (this._Parent != null)
                {
                    return this._Parent.Parent;
                }
                return null;
            }
        }

        public TELREVEXPurgeSettings PurgeSettings
        {
            get
            {
                return this._PurgeSettings;
            }
            set
            {
                if (value != this._PurgeSettings)
                {
                    this._PurgeSettings = value;
                    base.OnPropertyChanged("PurgeSettings");
                }
            }
        }

        public TELREVEXPumpItemConfiguration PumpSettings
        {
            get
            {
                return this._PumpSettings;
            }
            set
            {
                if (this._PumpSettings != value)
                {
                    this._PumpSettings = value;
                    base.OnPropertyChanged("PumpSettings");
                }
            }
        }

        public bool HasLevelSensor
        {
            get
            {
                return this._HasLevelSensor;
            }
            set
            {
                if (this._HasLevelSensor != value)
                {
                    this._HasLevelSensor = value;
                    base.OnPropertyChanged("HasLevelSensor");
                }
            }
        }

        public double LevelSensorTargetPerc
        {
            get
            {
                return this._LevelSensorTargetPerc;
            }
            set
            {
                // Values outside 0 to 100 are silently ignored. NaN is ignored too, because every
                // comparison with NaN is false.
                if (value != this._LevelSensorTargetPerc && value >= 0d && value <= 100d)
                {
                    this._LevelSensorTargetPerc = value;
                    base.OnPropertyChanged("LevelSensorTargetPerc");
                    // LevelSensorTarget is computed from this percentage, so its listeners are
                    // notified as well.
                    base.OnPropertyChanged("LevelSensorTarget");
                }
            }
        }

        public double LevelSensorTarget
        {
            get
            {
                if (this.ParentCircuit != null && this.ParentCircuit.ParentCanister != null)
                {
                    // Converts the percentage into an absolute amount of the canister's capacity:
                    // capacity 2000 at 8 percent gives 160.
                    return this.ParentCircuit.ParentCanister.Settings.Capacity * this.LevelSensorTargetPerc / 100d;
                }
                return 0d;
            }
            set
            {
                try
                {
                    if (this.ParentCircuit != null && this.ParentCircuit.ParentCanister != null)
                    {
                        // Inverse of the getter: 160 with capacity 2000 gives 8. With capacity 0
                        // the double division gives infinity or NaN, which the percentage setter
                        // rejects, so the value stays unchanged.
                        this.LevelSensorTargetPerc = value * 100d / this.ParentCircuit.ParentCanister.Settings.Capacity;
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
            }
        }

        public int AssociatedExtOutIndex
        {
            get
            {
                return this._AssociatedExtOutIndex;
            }
            set
            {
                if (this._AssociatedExtOutIndex != value)
                {
                    this._AssociatedExtOutIndex = value;
                    base.OnPropertyChanged("AssociatedExtOutIndex");
                    // HasExtOutAssociation is derived from the index, so its listeners are
                    // notified too.
                    base.OnPropertyChanged("HasExtOutAssociation");
                }
            }
        }

        public bool HasExtOutAssociation
        {
            get
            {
                return this.AssociatedExtOutIndex >= 0;
            }
            set
            {
                // Acts only on a real change, so switching on an existing association keeps its
                // index; a new association starts at index 0.
                if (this.HasExtOutAssociation != value)
                {
                    if (value)
                    {
                        this.AssociatedExtOutIndex = 0;
                    }
                    else
                    {
                        this.AssociatedExtOutIndex = -1;
                    }
                }
            }
        }

        public E_PumpsType PumpType
        {
            get
            {
                return this._PumpType;
            }
            set
            {
                if (this._PumpType != value)
                {
                    this._PumpType = value;
                    base.OnPropertyChanged("PumpType");
                    // The calibration factor depends on the pump type, so its listeners are
                    // notified as well.
                    base.OnPropertyChanged("ThreoreticalCalibrationFactor");
                }
            }
        }

        public double ThreoreticalCalibrationFactor
        {
            get
            {
                double res = 1d;
                try
                {
                    // HF pump types give 2; every other type, including Undefined, gives 1.
                    switch (this.PumpType)
                    {
                        case E_PumpsType.Undefined:
                            {
                                break;
                            }
                        case E_PumpsType.Std_Water_HEROFENE_TP1:
                        case E_PumpsType.Std_Water_HEROFENE_F1:
                        case E_PumpsType.Std_Solvent_HEROFENE_XF1:
                            res = 1d;
                            break;
                        case E_PumpsType.HF_Water_HEROFENE_TP1:
                        case E_PumpsType.HF_Water_HEROFENE_F1:
                        case E_PumpsType.HF_Solvent_HEROFENE_XF1:
                            res = 2d;
                            break;
                        default:
                            res = 1d;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    res = 1d;
                }
                return res;
            }
        }

        public double CombinedDispenseMinThresholdMl
        {
            get
            {
                return this._CombinedDispenseMinThresholdMl;
            }
            set
            {
                if (value != this._CombinedDispenseMinThresholdMl)
                {
                    this._CombinedDispenseMinThresholdMl = value;
                    base.OnPropertyChanged("CombinedDispenseMinThresholdMl");
                }
            }
        }

        public TELREVEXCircuitRecirculationSettings RecirculationSettings
        {
            get
            {
                return this._RecirculationSettings;
            }
            set
            {
                if (this._RecirculationSettings != value)
                {
                    this._RecirculationSettings = value;
                    base.OnPropertyChanged("RecirculationSettings");
                }
            }
        }

        public bool FromXElement(XElement pArgs)
        {
            bool res = false;
            try
            {
                XElement node = pArgs;
                // Accepts either the class element itself or a parent element that contains it.
                if (!pArgs.Name.LocalName.Equals(base.ClassName))
                {
                    node = pArgs.Element(base.ClassName);
                }
                // Starts true and ANDs in each child result. Once one child fails, short-circuit
                // evaluation skips the later children, but the plain values below are still read.
                res = true;
                // Purge settings are skipped when the child is null, whereas PumpSettings is read
                // unconditionally.
                if (this.PurgeSettings != null)
                {
                    res = res && this.PurgeSettings.FromXElement(node.Element("PurgeSettings"));
                }
                res = res && this.PumpSettings.FromXElement(node.Element("PumpSettings"));
                // These explicit XElement conversions throw when the element is missing, so the
                // method returns false after the children have already been loaded.
                this.AssociatedExtOutIndex = (int)node.Element("AssociatedExtOutIndex");
                this.HasLevelSensor = (bool)node.Element("HasLevelSensor");
                this.LevelSensorTargetPerc = (double)node.Element("LevelSensorTargetPerc");
                try
                {
                    // A missing or unrecognised pump type leaves the current value; a warning is
                    // logged only when the element exists with an unknown value.
                    this.PumpType = (E_PumpsType)Enum.Parse(typeof(E_PumpsType), node.Element("PumpType").Value);
                }
                catch
                {
                    if (node.Element("PumpType") != null)
                    {
                        _Log.WarnFormat("PumpType not recognized: {0}", node.Element("PumpType").Value);
                    }
                }
                // A missing threshold reads as 0.
                this.CombinedDispenseMinThresholdMl = (node.Element("CombinedDispenseMinThresholdMl") != null) ? ((double)node.Element("CombinedDispenseMinThresholdMl")) : 0d;
                // Recirculation is read only when both the child and its element exist, so data
                // without that element still loads.
                if (this.RecirculationSettings != null && node.Element("RecirculationSettings") != null)
                {
                    res = res && this.RecirculationSettings.FromXElement(node.Element("RecirculationSettings"));
                }
            }
            catch (Exception ex)
            {
                res = false;
                _Log.Error("Runtime error", ex);
            }
            return res;
        }

        public XElement ToXElement()
        {
            try
            {
                XElement res = new XElement(base.ClassName);
                // The two layouts differ only in whether a PurgeSettings element is appended after
                // PumpType; FromXElement looks elements up by name, so their order does not matter
                // to it.
                if (this.PurgeSettings == null)
                {
                    res = new XElement(base.ClassName, new object[] { new XElement("PumpSettings", this.PumpSettings.ToXElement()), new XElement("AssociatedExtOutIndex", this.AssociatedExtOutIndex), new XElement("HasLevelSensor", this.HasLevelSensor), new XElement("LevelSensorTargetPerc", this.LevelSensorTargetPerc), new XElement("CombinedDispenseMinThresholdMl", this.CombinedDispenseMinThresholdMl), new XElement("PumpType", this.PumpType) });
                }
                else
                {
                    res = new XElement(base.ClassName, new object[] { new XElement("PumpSettings", this.PumpSettings.ToXElement()), new XElement("AssociatedExtOutIndex", this.AssociatedExtOutIndex), new XElement("HasLevelSensor", this.HasLevelSensor), new XElement("LevelSensorTargetPerc", this.LevelSensorTargetPerc), new XElement("CombinedDispenseMinThresholdMl", this.CombinedDispenseMinThresholdMl), new XElement("PumpType", this.PumpType), new XElement("PurgeSettings", this.PurgeSettings.ToXElement()) });
                }
                if (this.RecirculationSettings != null)
                {
                    // Recirculation is added last, and only when the child exists.
                    res.Add(new XElement("RecirculationSettings", this.RecirculationSettings.ToXElement()));
                }
                return res;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Unlike FromXElement, a failure here is rethrown after logging rather than
                // reported through a return value.
                throw;
            }
        }

        public void Dispose()
        {
            try
            {
                // Dispose only drops the references to the children. Purge and pump are cleared
                // through their fields without notification, while recirculation goes through its
                // property and raises PropertyChanged. Any exception is swallowed.
                if (this._PurgeSettings != null)
                {
                    this._PurgeSettings = null;
                }
                if (this._PumpSettings != null)
                {
                    this._PumpSettings = null;
                }
                if (this.RecirculationSettings != null)
                {
                    this.RecirculationSettings = null;
                }
            }
            catch
            {
            }
        }
    }
}
